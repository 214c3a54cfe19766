using System;
using System.Collections.Generic;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.VistaIntegration.FacadeContracts;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;

namespace TORSATRA.Facade
{
    /// <summary>Users, their profiles and their access to facilities.</summary>
    public interface IUserFacade
    {
        /// <summary>The signed-in user's profile, one object for the whole session.</summary>
        User GetProfile();
        User GetDefaultUserProfile();
        User GetUser(string id);
        bool CheckTORSATRAReadPermission(User user, II facilityId);
        bool CheckTORSATRAWritePermission(User user, II facilityId);
        /// <summary>Fills in the user's names and e-mail from the domain's directory.</summary>
        void FillUserData(User user);
        /// <summary>The user's access at those of the facilities where the user may read or write.</summary>
        List<PermissionFacility> GetFacilitiesForReadAndWrite(string userName, List<Facility> facilities);
        /// <summary>Replaces the user's access with the rows given.</summary>
        void SaveUserData(User user, List<PermissionFacility> permissions);
        /// <summary>Sets the user's access at one facility.</summary>
        void SaveUserData(User user, PermissionFacility permission);
        /// <summary>The users with access at the facility.</summary>
        IList<UserOperations> GetUserOperations(II facilityId);
        IList<string> GetUserDomains();
        /// <summary>The domain's users whose name contains the text; all of them for no text.</summary>
        IList<User> SearchUsers(string domain, string searchText);
        /// <summary>Grants the read and write access given.</summary>
        void AddUserOperations(string userName, List<PermissionFacility> permissions);
        /// <summary>Takes back the read and write access given.</summary>
        void RemoveUserOperations(string userName, List<PermissionFacility> permissions);
        /// <summary>Records a session's sign-in at a facility of a VISN.</summary>
        void InsertLoggedUser(string sessionId, string userName, Facility facility, Visn visn);
        /// <summary>The signed-in sessions per VISN, keyed by the VISN id's extension in lower case.</summary>
        IDictionary<string, int> GetLoggedUsersCount(string domain, string visnNumber);
        /// <summary>The facility's EMS staff.</summary>
        List<EmsStaff> FilterEmsStaff(Facility facility);
        EmsStaff GetEmsStaff(II id);
        /// <summary>Adds the staff member under a new number.</summary>
        void CreateEmsStaff(EmsStaff staff);
        void UpdateEmsStaff(EmsStaff staff);
        void DeleteEmsStaff(II id);
        /// <summary>The domain's users in the role at the facility.</summary>
        IEnumerable<User> GetUsersByRoleAndFacility(string role, II facilityId);
        /// <summary>Those of the facilities where the user may read.</summary>
        List<Facility> GetFacilitiesWithReadAccess(User user, List<Facility> facilities);
    }

    /// <summary>Facilities and the places around them.</summary>
    public interface IEntityFacade
    {
        Facility GetFacility(II id);
        Facility GetFacilityByCode(string code);
        IList<Facility> GetFacilities();
        IEnumerable<Facility> GetFacilitiesByVisn(II visnId);
        IList<VistaSite> GetVistaSites();
        IList<Region> GetRegions();
        Region GetRegion(II id);
        IList<Visn> GetVisns(II regionId);
        IList<Visn> GetVisns();
        Visn GetVisn(II id);
        /// <summary>Saves the facility's record and the VISN of its VistA site.</summary>
        void SaveFacility(Facility facility);
        IList<Ward> GetWardsByFacility(II facilityId);
        IList<Ward> GetWardsByDivisionId(II divisionId);
        List<Division> GetDivisions(II facilityId);
        Division GetDivisionById(II id);
        VistaSite GetVistaSite(II id);
        /// <summary>The patient of that SSN (root "SSN", extension 123-45-6789), or null.</summary>
        Patient GetPatientBySsn(II ssn);
        Patient GetPatientById(II id);
        /// <summary>The patients by the initial of the last name and the last four digits of the SSN ("S1234").</summary>
        IList<Patient> GetPatientsByLastNameInitialAndLastFourSSN(string search);
        /// <summary>The patients whose last name starts with the text.</summary>
        IList<Patient> GetPatientsByLastName(string lastName);
        /// <summary>Adds the patient under a new id.</summary>
        void CreatePatient(Patient patient);
        void UpdatePatient(Patient patient);
    }

    /// <summary>Settings of facilities, users and the VistA integration.</summary>
    public interface IConfigurationFacade
    {
        FacilitySettings GetFacilitySettings(II facilityId);
        User GetUserProfile(string userName, string domain);
        IList<VistASite> GetVistaSites(string domain);
        IEnumerable<JobCalendar> GetDefinedCalendars(string domain);
        void SaveVistASite(VistASite site, string domain);
        /// <summary>Saves the calendar; a new one (no id) gets its id.</summary>
        void SaveCalendar(JobCalendar calendar, string domain);
        void DeleteCalendar(string calendarId, string domain);
        IList<NumiEntry> GetNumiEntries(string domain);
        List<WhiteboardReportConfigEntry> GetWhiteboardReportEntries(string domain);
        /// <summary>How many rows a page of the job log shows.</summary>
        int GetRecordsNumberPerPage(string domain);
        /// <summary>Saves the facility's settings; its sister-site groups are saved with SaveSisterSites.</summary>
        void SaveFacilitySettings(II facilityId, FacilitySettings settings);
        void SaveVistASettings(VistASettings settings, II vistaSiteId);
        IList<SisterSitesGroup> GetSisterSites();
        /// <summary>Saves a group over the group of that record number, or as a new group for 0.</summary>
        void SaveSisterSites(int recordNumber, SisterSitesGroup group);
        void SaveUserProfile(User user);
        /// <summary>The domain's scrolling marquee (HTML).</summary>
        string GetMarquee(string domain);
        void SaveMarquee(string html, string domain);
        /// <summary>The application's modules and whether the facility uses each.</summary>
        IEnumerable<Module> GetModules(string domain, II facilityId);
        /// <summary>Whether the facility is in evacuation mode.</summary>
        bool GetIsEvacuation(string domain, string facilityExtension);
        void SaveIsEvacuation(bool isEvacuation, string domain, string facilityExtension);
    }

    public interface IVocabularyFacade
    {
        CDList GetVocabulary(Vocabulary name);
        /// <summary>The concepts of a vocabulary that belong to a VistA site, by the site's code.</summary>
        IEnumerable<CD> GetVocabularyByVistaCode(Vocabulary name, string vistaSiteCode);
        /// <summary>The WaitingArea vocabulary.</summary>
        IList<CD> GetWaitingAreas();
        /// <summary>Adds a concept to the vocabulary its code system name names.</summary>
        void InsertConcept(CD concept);
        void UpdateConcept(CD concept);
        void DeleteConcept(CD concept);
        /// <summary>The bed-unavailable reasons, each with its "Type" property.</summary>
        IEnumerable<CDWithProperties> GetReasons();
    }

    /// <summary>The patient flows: waiting lists.</summary>
    public interface IWorkflowFacade
    {
        void CreateWaitingListItem(WaitingListItem item, Facility facility);
        void ModifyWaitingListItem(WaitingListItem item, Facility facility);
        /// <summary>Starts a transfer request from the facility; gives its new id.</summary>
        II CreateTransferRequest(Transfer transfer, Facility facilityFrom);
        /// <summary>Changes the request's patient, places, dates and texts.</summary>
        void UpdateTransferRequest(Transfer transfer, Facility facilityFrom);
        /// <summary>Records the disposition of the request that is the transfer's Parent.</summary>
        void CreateTransferEvent(Transfer disposition, Facility facility);
        /// <summary>Cancels the bed's unavailability, as the object says by whom and when.</summary>
        void CancelBedUnavailable(BedUnavailable bedUnavailable, Facility facility);
    }

    /// <summary>Admissions, discharges and transfers.</summary>
    public interface IADTFacade
    {
        WaitingListItem GetWaitingListItem(II id, string patientExtension);
        /// <summary>The transfer request with its patient and disposition.</summary>
        Transfer GetTransferById(II id, User user);
        /// <summary>The patients admitted in the wards (ids, each followed by a comma).</summary>
        IList<EvacuationPatient> GetEvacuationPatients(II facilityId, string wardIds);
        /// <summary>
        /// The transfer requests waiting, with no disposition (current), or requested since the date;
        /// a null region, VISN or specialty code does not filter.
        /// </summary>
        IList<TransferInfo> GetPatientsInCommunityHospitalsStandardView(bool onlyNational, string regionNumber, string visnNumber, CD speciality, bool current, DateTime fromDate);
        /// <summary>The same requests counted per VISN and requested day.</summary>
        IList<DateView> GetPatientsInCommunityHospitalsDateView(bool onlyNational, string regionNumber, string visnNumber, CD speciality, bool current, DateTime fromDate);
    }

    /// <summary>Beds and their cleaning.</summary>
    public interface IBedFacade
    {
        /// <summary>The open bed-clean requests of the wards that nobody or that user has accepted.</summary>
        List<BedCleanInfo> FilterBedCleanAssignedAndPending(List<Ward> wards, string encodedUserName, II facilityId);
        BedClean GetBedCleanById(II id, II facilityId);
        /// <summary>Tells the facility's EMS mail sender's recipients that a bed was cleaned.</summary>
        void SendCleanDirtyBedNotifications(BedClean bedClean);
        /// <summary>The beds of the wards (ids, each followed by a comma) that are unavailable with that type (DND, OOS).</summary>
        List<II> GetBedsDNDOrOOS(string wardIds, string unavailableType);
        Bed GetBed(II id, II vistaSiteId);
        /// <summary>The bed's unavailability that is not cancelled, or null.</summary>
        BedUnavailable GetBedUnavailable(II bedId, II facilityId);
        void InsertBedUnavailableHistory(BedUnavailableHistory history, II facilityId);
        void UpdateBed(Bed bed);
        /// <summary>
        /// The beds of the wards, with their patients, of a bed status (OCCUPIED, EMPTY, an unavailable
        /// type; all for none), in ward and bed order or by the whiteboard's sort choice.
        /// </summary>
        IList<BedInfo> GetBedOccupancy(List<Ward> wards, II divisionId, Facility facility, CD bedStatus, bool forWhiteboard, string sortBy);
        /// <summary>
        /// The facility's bed-status rows that the filter (a SQL WHERE clause over the BED_STATUS columns,
        /// or empty) keeps.
        /// </summary>
        IList<BedStatusInfo> GetBedStatus(II facilityId, string filter);
    }

    /// <summary>The icons of the whiteboards and bed boards, as each facility configures them.</summary>
    public interface IIconFacade
    {
        /// <summary>The icons a facility configures, with its names, states and order.</summary>
        List<IconInfo> GetSiteConfigurableIcons(Guid facilityId);
        IconInfo GetIconByCode(string code);
        /// <summary>Saves the order of the icons at the facility; gives the icons in their new order.</summary>
        List<IconInfo> UpdateIconOrderBulk(List<IconInfo> icons, Facility facility);
        /// <summary>The icon's defaults with the facility's settings, or the defaults alone for no facility.</summary>
        IconDetail GetIconDetail(int iconId, Facility facility);
        void CreateIconDetail(IconDetail detail);
        void UpdateIconDetail(IconDetail detail);
        /// <summary>All the icons, with the facility's own names, states and order.</summary>
        IEnumerable<IconInfo> GetAllIconsByFacility(Guid facilityId);
    }

    /// <summary>The VistA integration: connections, on-demand fetches and the job log.</summary>
    public interface IVistAIntegrationFacade
    {
        /// <summary>Empty when the site can be reached with the method, else what is wrong.</summary>
        string TestConnection(VistASite site, DataRetrievalMethod method);
        /// <summary>Starts a fetch of the data types (flags) of the period with the method.</summary>
        void RunOnDemand(VistASite site, VistaDataType dataTypes, DateTime start, DateTime end, DataRetrievalMethod method);
        /// <summary>
        /// The job runs of the sites, methods, data types and statuses (all where a list is empty)
        /// started in the period, newest first, or only the last of each site and data type; one page
        /// of them, each with the total count.
        /// </summary>
        IEnumerable<JobLogInfo> FilterLogData(IList<string> vistaIds, IList<DataRetrievalMethod> methods, IList<VistaDataType> dataTypes, DateTime start, DateTime? end, IList<JobStatus> statuses, PagingContext paging, bool isLastOccurrence);
    }

    /// <summary>The facilities' diversions.</summary>
    public interface IDiversionFacade
    {
        IEnumerable<Diversion> GetDiversions(II facilityId);
    }

    /// <summary>The reports of the report server.</summary>
    public interface IReportsFacade
    {
        IEnumerable<ReportInfo> GetOtherReports();
    }
}
