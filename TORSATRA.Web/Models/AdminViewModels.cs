/*
 * View models for the administration pages: a user's profile and facility access, sister-site
 * groups, a facility's record and settings, and adding, removing or picking domain users. The page
 * models derive from BaseViewModel, so each also carries the signed-in user.
 * SisterSiteGroupViewModel and FacilitySisterSitesGroupViewModel are entries of the lists those
 * pages hold. Nearly all members are plain settable properties that a view fills and the model
 * binder reads back.
 */
using System.Collections.Generic;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Web.Models.Shared;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A user's profile and per-facility access, with the region, VISN and facility choices.
    /// </summary>
    public class AdminUserAddEditViewModel : BaseViewModel
    {
        /// <summary>
        /// The user being added or edited. IsDefaultUser also treats null here as the default
        /// profile.
        /// </summary>
        public User Data { get; set; }
        /// <summary>The default profile, which holds no facility access.</summary>
        public bool IsDefaultUser { get { return Data == null || Data.UserName == "Default"; } }
        /// <summary>
        /// The selected region, VISN and facility are kept as strings, apart from the Regions,
        /// Visns and Facilities lists that supply the choices.
        /// </summary>
        public string RegionId { get; set; }
        public string VisnId { get; set; }
        public string FacilityId { get; set; }
        public bool DisplayOnlySelectedFacilities { get; set; }
        public List<PermissionFacility> PermissionsFacilities { get; set; }
        public CDList StrictDecisions { get; set; }
        public IList<Region> Regions { get; set; }
        public IList<Visn> Visns { get; set; }
        /// <summary>
        /// Facilities are Site pairs of an II and a name, not full Facility objects.
        /// </summary>
        public List<Site> Facilities { get; set; }
        public string ButtonCancel { get; set; }
        public string ButtonReturnToMenu { get; set; }
        public string ButtonLogout { get; set; }
        public string ButtonReturnToRegional { get; set; }
        public string FillControls { get; set; }
        public string ButtonReadAccess { get; set; }
        public string ButtonWriteAccess { get; set; }
    }

    /// <summary>
    /// Both the chosen group (SisterSiteNumber) and RecordNumber are kept, and only RecordNumber
    /// may be null.
    /// </summary>
    public class AdminSisterSiteAddEditViewModel : BaseViewModel
    {
        /// <summary>
        /// The list may hold an entry with no Model, which stands for a new group.
        /// </summary>
        public List<SisterSiteGroupViewModel> SisterSitesGroups { get; set; }
        public string BtnSelectSisterSite { get; set; }
        /// <summary>The group chosen in the list; 0 for a new group.</summary>
        public int SisterSiteNumber { get; set; }
        public int? RecordNumber { get; set; }
        public string SisterSiteCodes { get; set; }
        public string MessageForSisterSiteEditSaved { get; set; }
    }

    /// <summary>
    /// A sister-site group of a list; the entry with no group stands for a new one.
    /// </summary>
    public class SisterSiteGroupViewModel
    {
        public SisterSitesGroup Model { get; set; }
        /// <summary>
        /// It follows Model and gives 0 when Model is null. That is the same number
        /// SisterSiteNumber uses for a new group, so the list's empty entry and a new-group
        /// selection match.
        /// </summary>
        public int RecordNumber { get { return Model == null ? 0 : Model.RecordNumber; } }
    }

    /// <summary>
    /// One facility of a sister-site group, flagged when it is the integrated site.
    /// AdminFacilityEditViewModel.IntegratedSiteList holds these.
    /// </summary>
    public class FacilitySisterSitesGroupViewModel
    {
        public Facility Site { get; set; }
        public bool IsIntegratedSite { get; set; }
    }

    /// <summary>
    /// A facility's record and settings, and the users with access there.
    /// </summary>
    public class AdminFacilityEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Code lists (CDList) that supply the page's drop-down choices, next to the facility's
        /// fields as flat strings.
        /// </summary>
        public CDList StrictDecisions { get; set; }
        public CDList States { get; set; }
        public CDList TimeZones { get; set; }
        public IList<Facility> Facilities { get; set; }
        /// <summary>
        /// The same SisterSiteGroupViewModel entries as on the sister-site page, with the same 0
        /// for an entry with no group.
        /// </summary>
        public List<SisterSiteGroupViewModel> SisterSitesGroups { get; set; }
        public List<CD> VistaDivisionList { get; set; }
        public string FacilityCode { get; set; }
        public string FacilityName { get; set; }
        public string FacilityPOCContact { get; set; }
        public string FacilityPOCEmail { get; set; }
        public string FacilityPOCTelephone { get; set; }
        public string FacilityAddress1 { get; set; }
        public string FacilityAddress2 { get; set; }
        public string FacilityCity { get; set; }
        public string FacilityState { get; set; }
        public string FacilityZip { get; set; }
        public string FacilityIdentifier { get; set; }
        public string FacilityShortName { get; set; }
        public string VISNCode { get; set; }
        public string RegionCode { get; set; }
        /// <summary>
        /// Unlike the other flags of this model, this is a coded value (CD), not a bool.
        /// </summary>
        public CD IsAliveSite { get; set; }
        public string TORSATRAServerTimeZone { get; set; }
        public int LocalTimeAdjust { get; set; }
        public string WardPrefix { get; set; }
        public string ADTPrefix { get; set; }
        public string WardSuffix { get; set; }
        public string ADTSuffix { get; set; }
        public string EMSMailSender { get; set; }
        public string EventMailSender { get; set; }
        public string SiteAlias1 { get; set; }
        public string SiteAlias2 { get; set; }
        public string SiteAlias3 { get; set; }
        /// <summary>
        /// A facility settings' FacilitySiteTimeZone code is what
        /// FacadeUtil.GetFacilityTimeZoneInfo looks up in the TimeZone vocabulary. A facility with
        /// no code, or a code with no vocabulary entry, falls back to the server's local zone, and
        /// DateTimeConverter then turns that facility's times into UTC from that zone.
        /// </summary>
        public string FacilitySiteTimeZoneCode { get; set; }
        public int IntegratedSisterSiteId { get; set; }
        public string IntegratedFacilityCode { get; set; }
        public string AutoRemovalWaitingListCode { get; set; }
        public bool ShowAllowedAccessSites { get; set; }
        /// <summary>
        /// One entry per facility of the integrated group, each flagged with IsIntegratedSite.
        /// </summary>
        public IList<FacilitySisterSitesGroupViewModel> IntegratedSiteList { get; set; }
        public string MedicalCenterID { get; set; }
        public string EMSUserName { get; set; }
        public string EMSPassword { get; set; }
        public string KioskUserName { get; set; }
        public string KioskPassword { get; set; }
        /// <summary>
        /// Each user's operations at the facility with a tick box (CheckItem), so several users can
        /// be marked at once.
        /// </summary>
        public List<CheckItem<UserOperations>> UsersOperations { get; set; }
        public string BtnSelectFacilityEdit { get; set; }
        public string BtnRemoveUsers { get; set; }
    }

    /// <summary>
    /// Domain users to grant access at a facility.
    /// </summary>
    public class AddUserOperationsModel : BaseViewModel
    {
        /// <summary>
        /// The facility is kept as an id string and a name for display. The search runs over
        /// SelectedDomain with SearchText.
        /// </summary>
        public string FacilityId { get; set; }
        public string FacilityName { get; set; }
        public IList<string> Domains { get; set; }
        public string SelectedDomain { get; set; }
        public string SearchText { get; set; }
        /// <summary>
        /// Search results, each with a tick box marking the users to grant access.
        /// </summary>
        public List<CheckItem<User>> Users { get; set; }
    }

    /// <summary>
    /// The users whose access at a facility is to be taken back.
    /// </summary>
    public class RemoveUserOperationsModel : BaseViewModel
    {
        /// <summary>
        /// The same facility id and name pair as AddUserOperationsModel, with the operations to
        /// take back.
        /// </summary>
        public string FacilityId { get; set; }
        public string FacilityName { get; set; }
        public IList<UserOperations> UserOperations { get; set; }
    }

    /// <summary>
    /// A domain user to pick, found by a search text.
    /// </summary>
    public class SelectUserModel : BaseViewModel
    {
        /// <summary>
        /// Same domain and search fields as AddUserOperationsModel, but the choice is a single user
        /// id instead of tick boxes.
        /// </summary>
        public IList<string> Domains { get; set; }
        public string SelectedDomain { get; set; }
        public string SearchText { get; set; }
        public string SelectedUserId { get; set; }
        public IList<User> Users { get; set; }
    }
}
