using System.Collections.Generic;
using System.Web;
using MinoTia.HL7.ITS;
using TORSATRA.Web.Models;
using MinoTia.EVS.CTSMAPI;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    public class NationalAndRegionalViewModel : BaseViewModel
    {
        public string VisibilityControlsForCurrentUser { get; set; }

        /// <summary>
        /// Description: The Information of current TORSATRA user.
        /// </summary>
        public User CurrentUser { get; set; }

        /// <summary>
        /// Description: A collection of regions with their respective Visns.
        /// </summary>
        public Dictionary<Region, List<VisnItemModel>> RegionsAndVisns { get; set; }

        /// <summary>
        /// Description: A collection of regions.
        /// </summary>
        public List<RegionModel> Regions { get; set; }

        /// <summary>
        /// Description: The selected region extension.
        /// </summary>
        public string SelectedRegionExtension { get; set; }

        /// <summary>
        /// Description: The selected visn extension.
        /// </summary>
        public string SelectedVisnExtension { get; set; }

        /// <summary>
        /// Description: A collection of visns.
        /// </summary>
        public List<VisnModel> Visns { get; set; }

        /// <summary>
        /// Description: A collection of specialties or services.
        /// </summary>
        public List<CD> Specialities { get; set; }

        /// <summary>
        /// Description: The selected service or specialty.
        /// </summary>
        public CD SelectedSpeciality { get; set; }

        /// <summary>
        /// Description: A collection of waiting times.
        /// </summary>
        public CDList WaitingTimes { get; set; }

        /// <summary>
        /// Description: The selected waiting time.
        /// </summary>
        public CD SelectedWaitingTime { get; set; }

        /// <summary>
        /// Description: A collection of waiting views, this could be DateView or StandardQuery
        /// </summary>
        public CDList WaitingViews { get; set; }

        /// <summary>
        /// Description: A list to fill the select item for patient.
        /// </summary>
        public IList<string> DisplayNationalPatientsList { get; set; }

        /// <summary>
        /// Description: The Selected national patient.
        /// </summary>
        public string SelectedNationalPatient { get; set; }

        /// <summary>
        /// Description: The selected view, weather dateview or standard query.
        /// </summary>
        public CD SelectedWaitingView { get; set; }

        /// <summary>
        /// Description: A hidden field which indicates if the visns list should be filled by region or show all..
        /// </summary>
        public string FillVisnsByRegion { get; set; }

        /// <summary>
        /// Description: A hidden field which indicates if the filter button was pressed.
        /// </summary>
        public string FilterOperation { get; set; }

        /// <summary>
        /// Description: A default time group id.
        /// </summary>
        public II DefaultII { get; set; }

        /// <summary>
        /// Description: A list that agroups standard queries and associated waiting times to the selected parameters.
        /// </summary>
        public IList<TransferInfo> StandardPatientWaiting { get; set; }

        /// <summary>
        /// Description: A list that agroups dateviews and associated waiting times to the selected parameters.
        /// </summary>
        public IList<DateView> DataViewPatientWaiting { get; set; }

        /// <summary>
        /// Description: THe url to the national bed availability report.
        /// </summary>
        public string NationalBedAvailabilityReportUrl { get; set; }

        /// <summary>
        /// Description: A variable used to hold the number of columns that will be merged in the title.
        /// </summary>
        public int ThColspanCount { get; set; }
    }
}
