#region Using Directives
using System.Collections.Generic;
#endregion

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// Ward Occupancy View Model for MVC view binding. 
    /// </summary>
    public class WardOccupancyViewModel : BaseViewModel
    {
        /// <summary>
        /// Defines the Division
        /// </summary>
        public string Division { get; set; }

        public string LastUpdatedDate { get; set; }

        public string FacilitySiteCodeTimeZone { get; set; }

        /// <summary>
        /// Defines the BedInfoList
        /// </summary>
        public IList<WardOccupancyBedViewModel> BedInfoList { get; set; }

        /// <summary>
        /// Defines the BedStatusCode
        /// </summary>
        public string BedStatusCode { get; set; }

        /// <summary>
        /// Defines the RootDivisionId
        /// </summary>
        public string RootDivisionId { get; set; }

        /// <summary>
        /// Defines the ExtensionDivisionId
        /// </summary>
        public string ExtensionDivisionId { get; set; }

        /// <summary>
        /// Defines the IsFromSummaryReport
        /// </summary>
        public bool IsFromSummaryReport { get; set; }

        /// <summary>
        /// Defines the SummaryReportReturnPath
        /// </summary>
        public string SummaryReportReturnPath { get; set; }

        /// <summary>
        /// Defines the SummaryReportReturnText
        /// </summary>
        public string SummaryReportReturnText { get; set; }

        /// <summary>
        /// Root part of the VISN identifier; paired with VisnExtension, like the division root and
        /// extension ids above.
        /// </summary>
        public string VisnRoot { get; set; }

        public string VisnExtension { get; set; }

        /// <summary>
        /// Bed Summary Report Url to call back summary report from ward occupancy page
        /// </summary>
        public string BedSummaryReportUrl { get; set; }

        /// <summary>
        /// Full icon catalogue for the page. Each bed view model picks its icons from this list by
        /// group and code or by icon id, so it must be filled before bed view models are built.
        /// </summary>
        public List<TORSATRA.Facade.Data.IconInfo> IconFlagsList { get; set; }

        /// <summary>
        /// Ward length-of-stay total for the page, held as display text.
        /// </summary>
        public string TotalLOSWard { get; set; }

        public string TotalLosAdmin { get; set; }

        /// <summary>
        /// Bed Wrd Occupancy Report Url
        /// </summary>
        public string WardOccupancyReportUrl { get; set; }
    }
}
