using System;
using System.Collections.Generic;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The facility's evacuation mode, and the reset of a division's DND or OOS beds.
    /// </summary>
    public class SiteOptionsViewModel : BaseViewModel
    {
        public DateTime FacilityDateTime { get; set; }
        public string VISN { get; set; }
        public string VISNExtension { get; set; }
        public string Region { get; set; }
        public string RegionExtension { get; set; }
        public string FacilityExtension { get; set; }
        public bool IsEvacuation { get; set; }
        public bool IsEvacConfirmationSureQuestionVisible { get; set; }
        public List<Division> DivisionList { get; set; }
        public string DivisionSelectedId { get; set; }
        /// <summary>The unavailable type to reset: DND or OOS.</summary>
        public string ResetSummaryUnavailableSelected { get; set; }
        public string ResetSummaryResultText { get; set; }
        public string ButtonSubmitEvacuation { get; set; }
        public string ButtonSubmitResetSummary { get; set; }
    }
}
