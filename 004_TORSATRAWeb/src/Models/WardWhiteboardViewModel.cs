namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The ward whiteboard's display settings, as the whiteboard kiosk posts them back.
    /// </summary>
    public class WardWhiteboardViewModel
    {
        public string IsFromWhiteboardKiosk { get; set; }
        public string FacilityCode { get; set; }
        public string DivisionExtension { get; set; }
        public string SplitScreen { get; set; }
        public string DisplayPTCode { get; set; }
        public string GenderColorCode { get; set; }
        public string SortBySelected { get; set; }
        public string DisplayFooterCensus { get; set; }
        public string DisplayStaffAttendingSelected { get; set; }
        public int ScrollRateSelected { get; set; }
    }
}
