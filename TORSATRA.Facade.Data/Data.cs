using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace TORSATRA.Facade.Data
{
    /// <summary>
    /// A named place (facility, region, VISN); every id's root is the domain.
    /// </summary>
    public class Place
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A facility; its id's extension is a GUID. The state of its address is kept in the county.
    /// </summary>
    public class Facility : Place
    {
        public string Code { get; set; }
        public string SiteNumber { get; set; }
        public bool IsAlive { get; set; }
        public VistaSite VistaSite { get; set; }
        public AD Address1 { get; set; }
        public AD Address2 { get; set; }
        public ST PersonContactName { get; set; }
        public TEL PersonContactEmail { get; set; }
        public TEL PersonContactPhone { get; set; }
    }

    /// <summary>
    /// The VistA site a facility belongs to, in its VISN.
    /// </summary>
    public class VistaSite
    {
        public II Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Number { get; set; }
        public Visn Visn { get; set; }
    }

    public class Region : Place
    {
        public int Number { get; set; }
    }

    /// <summary>
    /// A VISN (veterans integrated service network) of a region.
    /// </summary>
    public class Visn : Place
    {
        public string Number { get; set; }
        public Region Region { get; set; }
    }

    public class Division
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }

    public class Ward
    {
        public II Id { get; set; }
        public string Name { get; set; }
        public IList<Division> DivisionList { get; set; }
    }

    public class Bed
    {
        public II Id { get; set; }
        public string Name { get; set; }
        /// <summary>The bed's comment for each division that shows it.</summary>
        public IList<BedComment> CommentList { get; set; }
    }

    public class BedComment
    {
        public Division Division { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// A bed out of use: its type is DND (do not disturb) or OOS (out of service), with a reason;
    /// cancelled when the bed is back.
    /// </summary>
    public class BedUnavailable : Act
    {
        public Act Parent { get; set; }
        public Bed Bed { get; set; }
        public Patient Patient { get; set; }
        public II PatientId { get; set; }
        public CD Type { get; set; }
        public CD Reason { get; set; }
        public VistaSite VistaSite { get; set; }
        public bool OutOfServiceVistA { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreationDate { get; set; }
        public string EditedBy { get; set; }
        public DateTime? EditedDate { get; set; }
        public string CanceledBy { get; set; }
        public DateTime? CanceledDate { get; set; }
        public DateTime? ExpectedCompletedDate { get; set; }
    }

    /// <summary>
    /// A change of a bed's unavailability, as its history keeps it.
    /// </summary>
    public class BedUnavailableHistory : BedUnavailable
    {
        public string Comment { get; set; }
        public Division Division { get; set; }
        public bool IsChangedOnlyComment { get; set; }
        public bool IsClearAll { get; set; }
    }

    /// <summary>
    /// A patient admitted at a facility, in the patient's flow, as an evacuation moves them.
    /// </summary>
    public class EvacuationPatient
    {
        public Patient Patient { get; set; }
        public Guid FlowId { get; set; }
    }

    /// <summary>
    /// A request to clean a bed, accepted and then completed by an EMS staff member (whose name is
    /// kept HTML-encoded).
    /// </summary>
    public class BedClean
    {
        public II Id { get; set; }
        public Bed Bed { get; set; }
        public Ward Ward { get; set; }
        /// <summary>How it was asked for: "Manual", "Manual STAT" (urgent) or "Automatic".</summary>
        public string TypeOfRequest { get; set; }
        public DateTime RequestedDate { get; set; }
        public string AcceptedBy { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public string CompletedBy { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string LastEditedBy { get; set; }
        public DateTime? LastEditDate { get; set; }
    }

    /// <summary>
    /// A bed as the whiteboards and occupancy reports show it: its state, and its patient with the
    /// lengths of stay (empty texts for an empty bed).
    /// </summary>
    public class BedInfo
    {
        public II BedId { get; set; }
        public II PatientId { get; set; }
        public string BedName { get; set; }
        public string WardName { get; set; }
        public IList<Division> DivisionList { get; set; }
        public string PatientLastName { get; set; }
        public string PatientGender { get; set; }
        public string DisplayPatientGender { get; set; }
        public string SSN { get; set; }
        public CD PatientTreatingSpecialty { get; set; }
        public string Staff { get; set; }
        public string Attending { get; set; }
        public TimeSpan LosAdmin { get; set; }
        public TimeSpan LosWard { get; set; }
        public string WaitingListInfo { get; set; }
        public string Comment { get; set; }
        public string Reason { get; set; }
        public string BedAvailabilityStatusCode { get; set; }
        public string DischargeStatusCode { get; set; }
        public string BedCleaningStatusCode { get; set; }
        public string LevelOfCareCode { get; set; }
        public int LevelOfCareDays { get; set; }
        public bool HasMultipleComments { get; set; }
        public bool HasMultipleDivisionsAssigned { get; set; }
        public bool IsBedHold { get; set; }
        public IEnumerable<int> IconFlagIdsOfBedList { get; set; }
        public IEnumerable<int> IconFlagIdsOfPatientList { get; set; }
        public IEnumerable<int> IconFlagFacilityIdsOfPatientList { get; set; }
        public IEnumerable<int> IconFlagFacilityIdsOfBedList { get; set; }
    }

    /// <summary>
    /// A patient's stay on the bed-status list, with the columns that a bed-status filter names.
    /// </summary>
    public class BedStatusInfo
    {
        public string PatientName { get; set; }
        public string Gender { get; set; }
        public DateTime? EnteredDate { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? RemovedDate { get; set; }
        public string WaitingAreaCode { get; set; }
        public string ServiceReceivingFeeCode { get; set; }
        public string ContractFeeCode { get; set; }
        public string ReasonUsingFeeCode { get; set; }
        public string FeeDispositionCode { get; set; }
        public string AuthorizedFeeCode { get; set; }
        public bool InHouse { get; set; }
        public DateTime? BedRequestedDate { get; set; }
        public DateTime? BedAssignedDate { get; set; }
        public string FeeComments { get; set; }
        public string PresentingProblem { get; set; }
        public string BedAssignedUid { get; set; }
        public string TypeOfBedWard { get; set; }
    }

    /// <summary>
    /// A time a facility turns patients of a kind away, from its start to its end.
    /// </summary>
    public class Diversion
    {
        public II Id { get; set; }
        public string Type { get; set; }
        public string Comment { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string EnteredBy { get; set; }
    }

    /// <summary>
    /// A bed-clean request as the EMS worklist shows it.
    /// </summary>
    public class BedCleanInfo
    {
        public II Id { get; set; }
        public string AcceptedBy { get; set; }
        public string WardName { get; set; }
        public string TypeOfRequest { get; set; }
        public Bed Bed { get; set; }
    }

    /// <summary>
    /// A member of a facility's EMS (bed-cleaning) staff, who confirms with a PIN.
    /// </summary>
    public class EmsStaff
    {
        /// <summary>The extension is a number; "-1" for a new one.</summary>
        public II Id { get; set; }
        public string UserName { get; set; }
        public string Pin { get; set; }
        public Facility Facility { get; set; }
    }

    /// <summary>
    /// A module of the application and whether a facility uses it (StrictDecision Yes or No).
    /// </summary>
    public class Module
    {
        public string Code { get; set; }
        public CD CurrentlyInUse { get; set; }
    }

    /// <summary>
    /// A user's profile: who, in which domain, at which facility, in which roles (each role a
    /// StrictDecision Yes or No); Salt keys the encrypted links and the anti-forgery tokens of the
    /// session.
    /// </summary>
    public class User
    {
        public II Id { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Salt { get; set; }
        public Facility Facility { get; set; }
        public Facility DefaultFacility { get; set; }
        public VistaSite VistaSite { get; set; }
        public Visn Visn { get; set; }
        public Region Region { get; set; }
        public bool IsSuperUser { get; set; }
        public CD SupportUser { get; set; }
        public CD NationalUser { get; set; }
        public CD GuestUser { get; set; }
        public CD RegionalUser { get; set; }
        public CD VisnUser { get; set; }
        public CD SiteUser { get; set; }
        public CD EMSUser { get; set; }
        public CD EMSSupervisorUser { get; set; }
        public CD AdminUser { get; set; }
        public CD ReadAccess { get; set; }
        public CD WriteAccess { get; set; }
    }

    /// <summary>
    /// A user's read and write access at one facility.
    /// </summary>
    public class PermissionFacility
    {
        public Facility Facility { get; set; }
        public bool ReadAccess { get; set; }
        public bool WriteAccess { get; set; }
    }

    /// <summary>
    /// A user's access at one facility, as the facility lists its users.
    /// </summary>
    public class UserOperations
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public bool TorsatraRead { get; set; }
        public bool TorsatraWrite { get; set; }
    }

    public class FacilitySettings
    {
        /// <summary>The code of the facility's entry in the TimeZone vocabulary.</summary>
        public CD FacilitySiteTimeZone { get; set; }
        public int LocalTimeAdjust { get; set; }
        public string TORSATRAServerTimeZone { get; set; }
        public string WardPrefix { get; set; }
        public string ADTPrefix { get; set; }
        public string WardSuffix { get; set; }
        public string ADTSuffix { get; set; }
        public string EMSMailSender { get; set; }
        public string EventMailSender { get; set; }
        public string SiteAlias1 { get; set; }
        public string SiteAlias2 { get; set; }
        public string SiteAlias3 { get; set; }
        /// <summary>The sister-site groups the facility is in (facility ids).</summary>
        public IList<SisterSitesGroup> SisterSitesGroups { get; set; }
        public int IntegratedSiteSisterGroupId { get; set; }
        /// <summary>The ids of the integrated sister sites, joined by ", ".</summary>
        public string IntegratedSiteSisterList { get; set; }
        public CD IntegratedFacility { get; set; }
        public CD AutoRemovalWaitingList { get; set; }
        public string MedicalCenterID { get; set; }
        public string EMSDefaultUserName { get; set; }
        /// <summary>Encrypted with Encryptor.</summary>
        public string EMSDefaultPassword { get; set; }
        public string KioskDefaultUserName { get; set; }
        /// <summary>Encrypted with Encryptor.</summary>
        public string KioskDefaultPassword { get; set; }
    }

    /// <summary>
    /// A VistA site's time settings.
    /// </summary>
    public class VistASettings
    {
        public int LocalTimeAdjust { get; set; }
        public CD SiteTimeZone { get; set; }
    }

    /// <summary>
    /// A group of sister facilities: their ids (as stored) or codes (as shown), comma separated.
    /// </summary>
    public class SisterSitesGroup
    {
        public int RecordNumber { get; set; }
        public string SiteCodeList { get; set; }
    }

    /// <summary>
    /// A report of the report server; Url opens it in the report viewer with its parameters.
    /// </summary>
    public class ReportInfo
    {
        public string Name { get; set; }
        public string ReportServerUrl { get; set; }
        public string ReportPath { get; set; }
        /// <summary>The user the report is shown to.</summary>
        public string UserId { get; set; }
        public IDictionary<string, string> Parameters { get; set; }

        public string Url
        {
            get
            {
                return "~/Reports/ReportViewer.aspx?p=" + TORSATRA.Web.Controllers.Shared.ReportUtil.Encrypt(new TORSATRA.Web.Controllers.Shared.ReportUtil { ReportServerUrl = ReportServerUrl, ReportPath = ReportPath, ReportName = Name, UserId = UserId, Parameters = new Dictionary<string, string>(Parameters ?? new Dictionary<string, string>()) });
            }
        }
    }

    /// <summary>
    /// Something that happened to a patient, as the workflows record it.
    /// </summary>
    public class Act
    {
        public II Id { get; set; }
    }

    /// <summary>
    /// A request to transfer a patient from a facility, and its disposition: a transfer whose
    /// Parent is the request.
    /// </summary>
    public class Transfer : Act
    {
        public Act Parent { get; set; }
        public Patient Patient { get; set; }
        public Facility FacilityFrom { get; set; }
        public Facility FacilityTo { get; set; }
        public CD Era { get; set; }
        public CD Contract { get; set; }
        public CD Speciality { get; set; }
        public CD Disposition { get; set; }
        public string Diagnosis { get; set; }
        public string CurrentLocation { get; set; }
        public string Comment { get; set; }
        public string DischargeComment { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime Edited { get; set; }
        public DateTime? CanceledDate { get; set; }
        public DateTime? AdmissionDate { get; set; }
        public DateTime? RequestedDate { get; set; }
        public DateTime? DispositionDate { get; set; }
        public string EnteredBy { get; set; }
        public string LastEditBy { get; set; }
        public bool IsNationalWaitList { get; set; }
    }

    /// <summary>
    /// A patient waiting in a community hospital, as the national view lists them.
    /// </summary>
    public class TransferInfo
    {
        public II Id { get; set; }
        public string PatientName { get; set; }
        public int RegionNumber { get; set; }
        public string VisnNumber { get; set; }
        public string FacilityCode { get; set; }
        public string Speciality { get; set; }
        public string CurrentLocation { get; set; }
        public string Diagnosis { get; set; }
        public DateTime? RequestedDate { get; set; }
        public bool IsNationalWaitList { get; set; }
    }

    /// <summary>
    /// The patients of a VISN waiting in community hospitals, counted per requested day.
    /// </summary>
    public class DateView
    {
        public string VisnNumber { get; set; }
        public DateTime RequestedDate { get; set; }
        public int PatientsCount { get; set; }
    }

    /// <summary>
    /// An icon of the icon library, with its image as base64 text.
    /// </summary>
    public class IconInfo
    {
        public int IconId { get; set; }
        public string IconName { get; set; }
        public int OrderIndex { get; set; }
        public bool Active { get; set; }
        /// <summary>'P' for a patient icon, 'R' for a room or bed icon.</summary>
        public char PatientOrRoomBed { get; set; }
        public string Group { get; set; }
        public string Subgroup { get; set; }
        public CD IconType { get; set; }
        public string ImageBytes { get; set; }
        public string ImageName { get; set; }
        public string MouseOverText { get; set; }
    }

    /// <summary>
    /// An icon as a facility configures it: the icon's defaults, and the facility's own texts,
    /// order and state (Facility is null while the facility has none).
    /// </summary>
    public class IconDetail
    {
        public int Id { get; set; }
        public int IconFlagId { get; set; }
        public string IconName { get; set; }
        public string ShortDescription { get; set; }
        public string ImageBytes { get; set; }
        public string ImageBytesInactive { get; set; }
        public string ImageName { get; set; }
        public int OrderIndex { get; set; }
        public bool IsAssociated { get; set; }
        public Place Facility { get; set; }
        public bool FacilityActive { get; set; }
        public string FacilityComment { get; set; }
        public string FacilityDescription { get; set; }
        public string FacilityIconName { get; set; }
        public string FacilityMouseOverText { get; set; }
        public int FacilityOrderIndex { get; set; }
        public char FacilityPatientOrRoomBed { get; set; }
        public string EnteredBy { get; set; }
        public DateTime EnteredDate { get; set; }
        public string LastEditBy { get; set; }
        public DateTime LastEditDate { get; set; }
    }

    /// <summary>
    /// A patient; SSN's root is "SSN" and its extension is written 123-45-6789. IENList holds the
    /// patient's ids in VistA, each rooted in its VistA site's code.
    /// </summary>
    public class Patient
    {
        public II Id { get; set; }
        public II SSN { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public CD Gender { get; set; }
        public bool IsVistaValidated { get; set; }
        public string ServiceConnectedPercentage { get; set; }
        public IList<II> IENList { get; set; }
        public string AdmittingDiagnosis { get; set; }
    }

    public class WaitingListItem
    {
        public II Id { get; set; }
        public DateTime CreationDate { get; set; }
        public Patient Patient { get; set; }
        public string LastEditBy { get; set; }
        public bool IsEvacuationPatient { get; set; }
        public Guid FlowId { get; set; }
        public Facility Facility { get; set; }
        public VistaSite VistaSite { get; set; }
        public CD WaitingArea { get; set; }
        public string Problem { get; set; }
        public CD EvacuationDispositionStatus { get; set; }
        public CD EvacuationTransportationProvider { get; set; }
    }
}

namespace TORSATRA.Facade.Data.Util
{
    /// <summary>
    /// The vocabularies the program reads.
    /// </summary>
    public enum Vocabulary
    {
        STANDARD_COMMENTS,
        TimeZone,
        StrictDecision,
        State,
        VistaDivision,
        Integer_015,
        WaitingTimes,
        WaitingView,
        WaitingArea,
        DepartmentReasonsForNotPerforming,
        ConceptDomain,
        Contract,
        ClosingReason,
        EnrollmentPriority,
        SpecialtyAdd,
        HL7AdminstrativeGender,
        VA11_EvacuationMode,
        WaitingListType,
        RegionVaFacility,
        YesNoList,
        DisplayStaffAttending,
        GenderSpecific,
    }
}
