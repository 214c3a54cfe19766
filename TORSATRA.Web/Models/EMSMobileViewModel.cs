using System.Collections.Generic;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The EMS logon at a facility (by its code), the staff member chosen and the PIN entered.
    /// </summary>
    public class EMSMobileViewModel : BaseViewModel
    {
        public string FacilityCode { get; set; }
        public Facility Facility { get; set; }
        public List<EmsStaff> EMSUserList { get; set; }
        public string SelectedUserName { get; set; }
        public string SelectedUserId { get; set; }
        public string PIN { get; set; }
        public string LogonErrorMessage { get; set; }
        public bool DisplayFacilityMissingMessage { get; set; }
        public bool DisplayFacilityNotFoundMessage { get; set; }
        public bool DisplayEMSModuleInactive { get; set; }
        public bool DisplayFacilityUserNotFoundMessage { get; set; }
    }

    /// <summary>
    /// An EMS staff member's worklist: the bed cleans accepted by the member and those waiting.
    /// </summary>
    public class EMSMobileMainViewModel : BaseViewModel
    {
        public string FacilityCode { get; set; }
        public Facility Facility { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public List<BedCleanInfo> AssignedBedCleanList { get; set; }
        public List<BedCleanInfo> PendingBedCleanList { get; set; }
        public string SelectedBedCleanId { get; set; }
        public string ButtonAcceptBedClean { get; set; }
        public string ButtonCompleteBedClean { get; set; }
    }
}
