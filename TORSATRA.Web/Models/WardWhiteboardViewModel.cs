/*
 * Carries the whiteboard page's data: the divisions and display choices offered, the chosen
 * settings as posted back, and the bed rows as WhiteboardBedInfo.
 */
using System.Collections.Generic;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The ward whiteboard: its display settings, as the whiteboard kiosk posts them back, the
    /// division shown and its beds.
    /// </summary>
    public class WardWhiteboardViewModel : BaseViewModel
    {
        public List<Division> DivisionList { get; set; }
        public Division SelectedDivision { get; set; }
        public string DivisionName { get; set; }
        public CDList StrictDecisionList { get; set; }
        public CDList DisplayPTList { get; set; }
        /// <summary>
        /// DisplayPT and DisplayPTCode, and likewise GenderColor and GenderColorCode, are separate
        /// strings. GetWhiteboardData tests a display code against "Code" and a gender colour code
        /// against "Yes".
        /// </summary>
        public string DisplayPT { get; set; }
        public CDList GenderColorList { get; set; }
        public string GenderColor { get; set; }
        public List<IconInfo> IconFlagsList { get; set; }
        public List<WhiteboardBedInfo> WhiteboardList { get; set; }
        public string LastUpdatedDate { get; set; }
        public string FacilitySiteCodeTimeZone { get; set; }
        public string IsFromWhiteboardKiosk { get; set; }
        public string FacilityCode { get; set; }
        public string DivisionExtension { get; set; }
        public string SplitScreen { get; set; }
        public string DisplayPTCode { get; set; }
        public string GenderColorCode { get; set; }
        public string SortBySelected { get; set; }
        public string DisplayFooterCensus { get; set; }
        public string DisplayStaffAttendingSelected { get; set; }
        /// <summary>
        /// This is the only numeric setting. It reads 0 when not posted, while the other posted
        /// settings are strings that stay null.
        /// </summary>
        public int ScrollRateSelected { get; set; }
    }
}
