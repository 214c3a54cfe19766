// Stand-in for the facility side's back-end services (not available): each service does its work
// on the in-memory FacadeStore.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Linq;
using System.ServiceModel;
using System.Web;
using MinoTia.HL7.ITS;
using Newtonsoft.Json;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Facade.Fault;
using TORSATRA.FaultContracts;
using TORSATRA.ServicesWrapper.Proxy.WF;
using TORSATRA.Utils;
using TORSATRA.VistaIntegration.FacadeContracts;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;

namespace TORSATRA.Facade.Services
{
    /// <summary>
    /// Back-end facade services for users, places, settings, vocabularies, workflows, admissions,
    /// beds, icons, VistA jobs, diversions and reports, each given a FacadeStore in its
    /// constructor: queries go through store.Read with a lambda over the store, and changes go
    /// through store.Write. Many writes save a FacadeStore.Copy of the caller's object rather than
    /// the object itself, and many lookups either key on an identifier extension lowered to
    /// invariant case or compare identifiers with FacadeStore.Same. The services also call one
    /// another: ConfigurationService.SaveUserProfile runs UserService.FillUserData, and
    /// WorkflowService hands each of its calls to workflow clients built over the same store.
    /// GetBedStatus loads a facility's rows into an in-memory SQLite table and runs the given
    /// filter text against it to choose which rows to return.
    /// </summary>
    public class UserService : IUserFacade
    {
        const string SessionKey = "TORSATRA.Facade.Profile";
        readonly FacadeStore store;

        public UserService(FacadeStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// The signed-in user's stored profile, or a copy of the default profile under the user's
        /// name, with its salt (the stored one, or a new one for the session); kept in the session so
        /// every call of the session gets the same object.
        /// </summary>
        public User GetProfile()
        {
            var context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
            {
                throw new UserProfileEmptyException();
            }
            var userName = context.User.Identity.Name;
            var session = context.Session;
            var profile = session == null ? null : session[SessionKey] as User;
            if (profile == null || profile.UserName != userName)
            {
                profile = store.Read(s => s.FullProfile(userName));
                profile.Salt = profile.Salt ?? CustomEncryption.GetRandomSalt(userName);
                if (session != null)
                {
                    session[SessionKey] = profile;
                }
            }
            return profile;
        }

        public User GetDefaultUserProfile()
        {
            return store.Read(s => s.DefaultProfile);
        }

        public User GetUser(string id)
        {
            return store.Read(s => s.Users.FirstOrDefault(x => x.Id.extension == id));
        }

        public bool CheckTORSATRAReadPermission(User user, II facilityId)
        {
            var permission = Permission(user, facilityId);
            return permission != null && permission.ReadAccess;
        }

        public bool CheckTORSATRAWritePermission(User user, II facilityId)
        {
            var permission = Permission(user, facilityId);
            return permission != null && permission.WriteAccess;
        }

        PermissionFacility Permission(User user, II facilityId)
        {
            return store.Read(s => s.PermissionsOf(user.UserName).FirstOrDefault(x => FacadeStore.Same(x.Facility.Id, facilityId)));
        }

        public void FillUserData(User user)
        {
            var entry = store.Read(s => s.Users.FirstOrDefault(x => string.Equals(x.UserName, user.UserName, StringComparison.OrdinalIgnoreCase)));
            if (entry != null)
            {
                user.FirstName = entry.FirstName;
                user.LastName = entry.LastName;
                user.Email = entry.Email;
            }
        }

        public List<PermissionFacility> GetFacilitiesForReadAndWrite(string userName, List<Facility> facilities)
        {
            var permissions = store.Read(s => s.PermissionsOf(userName));
            return facilities.SelectMany(f => permissions.Where(p => FacadeStore.Same(p.Facility.Id, f.Id) && (p.ReadAccess || p.WriteAccess))
                .Select(p => new PermissionFacility { Facility = FacadeStore.Copy(f), ReadAccess = p.ReadAccess, WriteAccess = p.WriteAccess })).ToList();
        }

        public void SaveUserData(User user, List<PermissionFacility> permissions)
        {
            store.Write(s => s.Permissions[user.UserName.ToLowerInvariant()] = (permissions ?? new List<PermissionFacility>())
                .Where(p => p.ReadAccess || p.WriteAccess)
                .Select(p => new PermissionFacility { Facility = new Facility { Id = p.Facility.Id }, ReadAccess = p.ReadAccess, WriteAccess = p.WriteAccess }).ToList());
        }

        public void SaveUserData(User user, PermissionFacility permission)
        {
            var permissions = store.Read(s => s.PermissionsOf(user.UserName)).Where(p => !FacadeStore.Same(p.Facility.Id, permission.Facility.Id)).ToList();
            permissions.Add(permission);
            SaveUserData(user, permissions);
        }

        public IList<UserOperations> GetUserOperations(II facilityId)
        {
            return store.Read(s => s.Permissions.Where(x => x.Key != s.DefaultProfile.UserName)
                .SelectMany(x => x.Value.Where(p => FacadeStore.Same(p.Facility.Id, facilityId)).Select(p => new UserOperations
                {
                    UserId = s.Users.Where(u => string.Equals(u.UserName, x.Key, StringComparison.OrdinalIgnoreCase)).Select(u => u.Id.extension).FirstOrDefault() ?? x.Key,
                    UserName = x.Key,
                    TorsatraRead = p.ReadAccess,
                    TorsatraWrite = p.WriteAccess,
                })).OrderBy(x => x.UserName).ToList());
        }

        public IList<string> GetUserDomains()
        {
            return new List<string> { store.Read(s => s.Domain) };
        }

        public IList<User> SearchUsers(string domain, string searchText)
        {
            return store.Read(s => s.Users.Where(x => x.Domain == domain && (string.IsNullOrEmpty(searchText)
                || new[] { x.UserName, x.FirstName, x.LastName }.Any(n => n != null && n.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0))).ToList());
        }

        public void AddUserOperations(string userName, List<PermissionFacility> permissions)
        {
            ChangeOperations(userName, permissions, (stored, given) =>
            {
                stored.ReadAccess |= given.ReadAccess;
                stored.WriteAccess |= given.WriteAccess;
            });
        }

        public void RemoveUserOperations(string userName, List<PermissionFacility> permissions)
        {
            ChangeOperations(userName, permissions, (stored, given) =>
            {
                stored.ReadAccess &= !given.ReadAccess;
                stored.WriteAccess &= !given.WriteAccess;
            });
        }

        /// <summary>Changes the user's own row at each facility given; rows with no access go.</summary>
        void ChangeOperations(string userName, List<PermissionFacility> permissions, Action<PermissionFacility, PermissionFacility> change)
        {
            store.Write(s =>
            {
                List<PermissionFacility> rows;
                if (!s.Permissions.TryGetValue(userName.ToLowerInvariant(), out rows))
                {
                    rows = s.Permissions[userName.ToLowerInvariant()] = new List<PermissionFacility>();
                }
                foreach (var given in permissions)
                {
                    var stored = rows.FirstOrDefault(x => FacadeStore.Same(x.Facility.Id, given.Facility.Id));
                    if (stored == null)
                    {
                        rows.Add(stored = new PermissionFacility { Facility = new Facility { Id = given.Facility.Id } });
                    }
                    change(stored, given);
                }
                rows.RemoveAll(x => !x.ReadAccess && !x.WriteAccess);
            });
        }

        public void InsertLoggedUser(string sessionId, string userName, Facility facility, Visn visn)
        {
            store.Write(s => s.LoggedUsers[sessionId] = visn == null ? string.Empty : visn.Id.extension.ToLowerInvariant());
        }

        public List<EmsStaff> FilterEmsStaff(Facility facility)
        {
            return store.Read(s => s.EmsStaff.Where(x => FacadeStore.Same(x.Facility.Id, facility.Id)).ToList());
        }

        public EmsStaff GetEmsStaff(II id)
        {
            return store.Read(s => s.EmsStaff.FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public void CreateEmsStaff(EmsStaff staff)
        {
            store.Write(s =>
            {
                var stored = FacadeStore.Copy(staff);
                stored.Id = new II(s.Domain, (s.EmsStaff.Select(x => int.Parse(x.Id.extension)).DefaultIfEmpty(0).Max() + 1).ToString());
                s.EmsStaff.Add(stored);
            });
        }

        public void UpdateEmsStaff(EmsStaff staff)
        {
            var stored = FacadeStore.Copy(staff);
            store.Write(s => s.EmsStaff[s.EmsStaff.FindIndex(x => FacadeStore.Same(x.Id, staff.Id))] = stored);
        }

        public void DeleteEmsStaff(II id)
        {
            store.Write(s => s.EmsStaff.RemoveAll(x => FacadeStore.Same(x.Id, id)));
        }

        public IEnumerable<User> GetUsersByRoleAndFacility(string role, II facilityId)
        {
            return store.Read(s =>
            {
                Dictionary<string, List<string>> members;
                var names = s.RoleMembers.TryGetValue(role, out members) ? FacadeStore.ById(members, facilityId) : new List<string>();
                return s.Users.Where(x => names.Contains(x.UserName, StringComparer.OrdinalIgnoreCase)).ToList();
            });
        }

        public List<Facility> GetFacilitiesWithReadAccess(User user, List<Facility> facilities)
        {
            return facilities.Where(x => CheckTORSATRAReadPermission(user, x.Id)).ToList();
        }

        public IDictionary<string, int> GetLoggedUsersCount(string domain, string visnNumber)
        {
            return store.Read(s => s.Visns.Where(v => visnNumber == null || v.Number == visnNumber)
                .ToDictionary(v => v.Id.extension.ToLowerInvariant(), v => s.LoggedUsers.Values.Count(x => x == v.Id.extension.ToLowerInvariant())));
        }
    }

    public class EntityService : IEntityFacade
    {
        readonly FacadeStore store;

        public EntityService(FacadeStore store)
        {
            this.store = store;
        }

        public Facility GetFacility(II id)
        {
            return store.Read(s => s.FullFacility(id));
        }

        public Facility GetFacilityByCode(string code)
        {
            return store.Read(s => s.Facilities.Where(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase)).Select(x => s.FullFacility(x.Id)).FirstOrDefault());
        }

        public IList<Facility> GetFacilities()
        {
            return store.Read(s => s.Facilities.Select(x => s.FullFacility(x.Id)).ToList());
        }

        public IEnumerable<Facility> GetFacilitiesByVisn(II visnId)
        {
            return GetFacilities().Where(x => x.VistaSite != null && x.VistaSite.Visn != null && FacadeStore.Same(x.VistaSite.Visn.Id, visnId)).ToList();
        }

        public IList<VistaSite> GetVistaSites()
        {
            return store.Read(s => s.Sites.Select(x => s.FullSite(x.Id)).ToList());
        }

        public IList<Region> GetRegions()
        {
            return store.Read(s => s.Regions);
        }

        public Region GetRegion(II id)
        {
            return store.Read(s => s.Regions.FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public IList<Visn> GetVisns(II regionId)
        {
            return GetVisns().Where(x => x.Region != null && FacadeStore.Same(x.Region.Id, regionId)).ToList();
        }

        public IList<Visn> GetVisns()
        {
            return store.Read(s => s.Visns.Select(x => s.FullVisn(x.Id)).ToList());
        }

        public Visn GetVisn(II id)
        {
            return store.Read(s => s.FullVisn(id));
        }

        public IList<Ward> GetWardsByFacility(II facilityId)
        {
            return store.Read(s => FacadeStore.ById(s.Wards, facilityId));
        }

        public IList<Ward> GetWardsByDivisionId(II divisionId)
        {
            return store.Read(s => s.Wards.Values.SelectMany(x => x).Where(x => x.DivisionList.Any(d => FacadeStore.Same(d.Id, divisionId))).ToList());
        }

        public List<Division> GetDivisions(II facilityId)
        {
            return store.Read(s => FacadeStore.ById(s.Divisions, facilityId));
        }

        public Division GetDivisionById(II id)
        {
            return store.Read(s => s.Divisions.Values.SelectMany(x => x).FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public VistaSite GetVistaSite(II id)
        {
            return store.Read(s => s.FullSite(id));
        }

        public Patient GetPatientBySsn(II ssn)
        {
            return store.Read(s => s.Patients.FirstOrDefault(x => x.SSN.extension == ssn.extension));
        }

        public Patient GetPatientById(II id)
        {
            return store.Read(s => s.Patients.FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public IList<Patient> GetPatientsByLastNameInitialAndLastFourSSN(string search)
        {
            return store.Read(s => s.Patients.Where(x => x.LastName.StartsWith(search.Substring(0, 1), StringComparison.OrdinalIgnoreCase) && x.SSN.extension.EndsWith(search.Substring(1))).ToList());
        }

        public IList<Patient> GetPatientsByLastName(string lastName)
        {
            return store.Read(s => s.Patients.Where(x => x.LastName.StartsWith(lastName, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        public void CreatePatient(Patient patient)
        {
            var stored = FacadeStore.Copy(patient);
            store.Write(s =>
            {
                stored.Id = new II(s.Domain, Guid.NewGuid().ToString());
                s.Patients.Add(stored);
            });
        }

        public void UpdatePatient(Patient patient)
        {
            var stored = FacadeStore.Copy(patient);
            store.Write(s => s.Patients[s.Patients.FindIndex(x => FacadeStore.Same(x.Id, patient.Id))] = stored);
        }

        public void SaveFacility(Facility facility)
        {
            store.Write(s =>
            {
                var stored = FacadeStore.Copy(facility);
                stored.VistaSite = new VistaSite { Id = facility.VistaSite.Id };
                s.Facilities[s.Facilities.FindIndex(x => FacadeStore.Same(x.Id, facility.Id))] = stored;
                s.Sites.First(x => FacadeStore.Same(x.Id, facility.VistaSite.Id)).Visn = facility.VistaSite.Visn == null ? null : new Visn { Id = facility.VistaSite.Visn.Id };
            });
        }
    }

    public class ConfigurationService : IConfigurationFacade
    {
        readonly FacadeStore store;

        public ConfigurationService(FacadeStore store)
        {
            this.store = store;
        }

        /// <summary>The facility's settings with the sister-site groups it is in.</summary>
        public FacilitySettings GetFacilitySettings(II facilityId)
        {
            return store.Read(s =>
            {
                FacilitySettings settings;
                if (facilityId == null || !s.FacilitySettings.TryGetValue(facilityId.extension.ToLowerInvariant(), out settings))
                {
                    return null;
                }
                settings = FacadeStore.Copy(settings);
                settings.SisterSitesGroups = s.SisterSites.Where(g => g.SiteCodeList.Split(',').Any(x => string.Equals(x.Trim(), facilityId.extension, StringComparison.OrdinalIgnoreCase))).ToList();
                return settings;
            });
        }

        public void SaveFacilitySettings(II facilityId, FacilitySettings settings)
        {
            var stored = FacadeStore.Copy(settings);
            stored.SisterSitesGroups = null;
            store.Write(s => s.FacilitySettings[facilityId.extension.ToLowerInvariant()] = stored);
        }

        public void SaveVistASettings(VistASettings settings, II vistaSiteId)
        {
            var stored = FacadeStore.Copy(settings);
            store.Write(s => s.VistASettings[vistaSiteId.extension.ToLowerInvariant()] = stored);
        }

        public IList<SisterSitesGroup> GetSisterSites()
        {
            return store.Read(s => s.SisterSites.OrderBy(x => x.RecordNumber).ToList());
        }

        public void SaveSisterSites(int recordNumber, SisterSitesGroup group)
        {
            var stored = FacadeStore.Copy(group);
            store.Write(s =>
            {
                s.SisterSites.RemoveAll(x => x.RecordNumber == (recordNumber == 0 ? group.RecordNumber : recordNumber));
                s.SisterSites.Add(stored);
            });
        }

        /// <summary>The user's saved profile, or the default profile under the user's name.</summary>
        public User GetUserProfile(string userName, string domain)
        {
            return store.Read(s => domain == s.Domain ? s.FullProfile(userName) : null);
        }

        public string GetMarquee(string domain)
        {
            return store.Read(s =>
            {
                string html;
                return s.Marquees.TryGetValue(domain, out html) ? html : string.Empty;
            });
        }

        public void SaveMarquee(string html, string domain)
        {
            store.Write(s => s.Marquees[domain] = html);
        }

        public bool GetIsEvacuation(string domain, string facilityExtension)
        {
            return store.Read(s =>
            {
                bool isEvacuation;
                return s.Evacuations.TryGetValue(facilityExtension.ToLowerInvariant(), out isEvacuation) && isEvacuation;
            });
        }

        public void SaveIsEvacuation(bool isEvacuation, string domain, string facilityExtension)
        {
            store.Write(s => s.Evacuations[facilityExtension.ToLowerInvariant()] = isEvacuation);
        }

        public IEnumerable<Module> GetModules(string domain, II facilityId)
        {
            return store.Read(s => FacadeStore.ById(s.Modules, facilityId));
        }

        public void SaveUserProfile(User user)
        {
            new UserService(store).FillUserData(user);
            var stored = FacadeStore.Copy(user);
            stored.Facility = new Facility { Id = user.Facility.Id };
            stored.DefaultFacility = null;
            stored.VistaSite = null;
            stored.Visn = null;
            stored.Region = null;
            store.Write(s =>
            {
                s.Profiles.RemoveAll(x => string.Equals(x.UserName, user.UserName, StringComparison.OrdinalIgnoreCase));
                s.Profiles.Add(stored);
            });
        }

        public IList<VistASite> GetVistaSites(string domain)
        {
            return store.Read(s => domain == s.Domain ? s.VistaSites : new List<VistASite>());
        }

        public IEnumerable<JobCalendar> GetDefinedCalendars(string domain)
        {
            return store.Read(s => domain == s.Domain ? s.Calendars : new List<JobCalendar>());
        }

        public void SaveVistASite(VistASite site, string domain)
        {
            var stored = FacadeStore.Copy(site);
            store.Write(s =>
            {
                var old = s.VistaSites.FirstOrDefault(x => x.Id == site.Id);
                stored.DataRetrievalDetails = stored.DataRetrievalDetails ?? (old == null ? new Dictionary<VistaDataType, DataRetrieval>() : old.DataRetrievalDetails);
                s.VistaSites.RemoveAll(x => x.Id == site.Id);
                s.VistaSites.Add(stored);
            });
        }

        public void SaveCalendar(JobCalendar calendar, string domain)
        {
            if (string.IsNullOrEmpty(calendar.Id))
            {
                calendar.Id = Guid.NewGuid().ToString();
            }
            var stored = FacadeStore.Copy(calendar);
            store.Write(s =>
            {
                s.Calendars.RemoveAll(x => x.Id == calendar.Id);
                s.Calendars.Add(stored);
            });
        }

        public void DeleteCalendar(string calendarId, string domain)
        {
            store.Write(s => s.Calendars.RemoveAll(x => x.Id == calendarId));
        }

        public IList<NumiEntry> GetNumiEntries(string domain)
        {
            return store.Read(s => s.NumiEntries);
        }

        public List<WhiteboardReportConfigEntry> GetWhiteboardReportEntries(string domain)
        {
            return store.Read(s => s.WhiteboardReportEntries);
        }

        public int GetRecordsNumberPerPage(string domain)
        {
            return store.Read(s => s.RecordsNumberPerPage);
        }
    }

    public class VocabularyService : IVocabularyFacade
    {
        /// <summary>The code system name of the bed-unavailable reasons, under which they are kept.</summary>
        const string Reasons = "UnavailableReason";
        readonly FacadeStore store;

        public VocabularyService(FacadeStore store)
        {
            this.store = store;
        }

        public CDList GetVocabulary(Vocabulary name)
        {
            var key = name == Vocabulary.DepartmentReasonsForNotPerforming ? Reasons : name.ToString();
            return store.Read(s =>
            {
                var list = new CDList();
                List<CDWithProperties> concepts;
                if (s.Vocabularies.TryGetValue(key, out concepts))
                {
                    list.AddRange(concepts);
                }
                return list;
            });
        }

        public IEnumerable<CD> GetVocabularyByVistaCode(Vocabulary name, string vistaSiteCode)
        {
            return GetVocabulary(name).Where(x => x.code.StartsWith(vistaSiteCode + "_", StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public IList<CD> GetWaitingAreas()
        {
            return GetVocabulary(Vocabulary.WaitingArea);
        }

        public void InsertConcept(CD concept)
        {
            store.Write(s => s.Vocabularies[concept.codeSystemName].Add(Stored(concept)));
        }

        public void UpdateConcept(CD concept)
        {
            store.Write(s =>
            {
                var concepts = s.Vocabularies[concept.codeSystemName];
                concepts[concepts.FindIndex(x => x.code == concept.code)] = Stored(concept);
            });
        }

        public void DeleteConcept(CD concept)
        {
            store.Write(s => s.Vocabularies[concept.codeSystemName].RemoveAll(x => x.code == concept.code));
        }

        public IEnumerable<CDWithProperties> GetReasons()
        {
            return store.Read(s => s.Vocabularies[Reasons]);
        }

        /// <summary>A copy of the concept, with its properties if it has any.</summary>
        static CDWithProperties Stored(CD concept)
        {
            return JsonConvert.DeserializeObject<CDWithProperties>(JsonConvert.SerializeObject(concept));
        }
    }

    /// <summary>
    /// The workflows, reached through their client as the program's own services are.
    /// </summary>
    public class WorkflowService : IWorkflowFacade
    {
        readonly TORSATRAWorkflowsWFIWaitingListFlowClient waitingList;
        readonly TORSATRAWorkflowsWFITransferFlowClient transfers;
        readonly TORSATRAWorkflowsWFIBedUnavailableFlowClient bedUnavailables;

        public WorkflowService(FacadeStore store)
        {
            bedUnavailables = new TORSATRAWorkflowsWFIBedUnavailableFlowClient(store);
            waitingList = new TORSATRAWorkflowsWFIWaitingListFlowClient(store);
            transfers = new TORSATRAWorkflowsWFITransferFlowClient(store);
        }

        public II CreateTransferRequest(Transfer transfer, Facility facilityFrom)
        {
            return transfers.CreateTransferRequest(transfer, facilityFrom);
        }

        public void UpdateTransferRequest(Transfer transfer, Facility facilityFrom)
        {
            transfers.UpdateTransferRequest(transfer, facilityFrom);
        }

        public void CreateTransferEvent(Transfer disposition, Facility facility)
        {
            transfers.CreateTransferEvent(disposition, facility);
        }

        public void CancelBedUnavailable(BedUnavailable bedUnavailable, Facility facility)
        {
            bedUnavailables.CancelBedUnavailable(bedUnavailable, facility);
        }

        public void CreateWaitingListItem(WaitingListItem item, Facility facility)
        {
            waitingList.CreateWaitingListItem(item, facility);
        }

        public void ModifyWaitingListItem(WaitingListItem item, Facility facility)
        {
            waitingList.ModifyWaitingListItem(item, facility);
        }
    }

    public class ADTService : IADTFacade
    {
        readonly FacadeStore store;

        public ADTService(FacadeStore store)
        {
            this.store = store;
        }

        public WaitingListItem GetWaitingListItem(II id, string patientExtension)
        {
            return store.Read(s => s.WaitingList.FirstOrDefault(x => (id != null && FacadeStore.Same(x.Id, id))
                || (x.Patient != null && x.Patient.Id != null && x.Patient.Id.extension == patientExtension)));
        }

        public Transfer GetTransferById(II id, User user)
        {
            return store.Read(s => s.Transfers.Where(x => FacadeStore.Same(x.Id, id)).Select(s.FullTransfer).FirstOrDefault());
        }

        public IList<EvacuationPatient> GetEvacuationPatients(II facilityId, string wardIds)
        {
            var wards = wardIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return store.Read(s => wards.SelectMany(w => FacadeStore.ById(s.Admissions, new II(null, w)))
                .Select(x => new EvacuationPatient { FlowId = x.FlowId, Patient = s.Patients.First(p => FacadeStore.Same(p.Id, x.Patient.Id)) }).ToList());
        }

        public IList<TransferInfo> GetPatientsInCommunityHospitalsStandardView(bool onlyNational, string regionNumber, string visnNumber, CD speciality, bool current, DateTime fromDate)
        {
            return store.Read(s => s.Transfers.Select(s.FullTransfer).Select(t => new { Transfer = t, Visn = t.FacilityFrom.VistaSite.Visn, Code = t.FacilityFrom.Code })
                .Where(x => (!onlyNational || x.Transfer.IsNationalWaitList)
                    && (regionNumber == null || x.Visn.Region.Number.ToString() == regionNumber)
                    && (visnNumber == null || x.Visn.Number == visnNumber)
                    && (speciality == null || speciality.code == null || (x.Transfer.Speciality != null && x.Transfer.Speciality.code == speciality.code))
                    && (current ? x.Transfer.DispositionDate == null : x.Transfer.RequestedDate >= fromDate))
                .OrderBy(x => x.Transfer.RequestedDate)
                .Select(x => new TransferInfo
                {
                    Id = x.Transfer.Id,
                    PatientName = x.Transfer.Patient.LastName + ", " + x.Transfer.Patient.FirstName,
                    RegionNumber = x.Visn.Region.Number,
                    VisnNumber = x.Visn.Number,
                    FacilityCode = x.Code,
                    Speciality = x.Transfer.Speciality == null ? null : x.Transfer.Speciality.displayName,
                    CurrentLocation = x.Transfer.CurrentLocation,
                    Diagnosis = x.Transfer.Diagnosis,
                    RequestedDate = x.Transfer.RequestedDate,
                    IsNationalWaitList = x.Transfer.IsNationalWaitList,
                }).ToList());
        }

        public IList<DateView> GetPatientsInCommunityHospitalsDateView(bool onlyNational, string regionNumber, string visnNumber, CD speciality, bool current, DateTime fromDate)
        {
            return GetPatientsInCommunityHospitalsStandardView(onlyNational, regionNumber, visnNumber, speciality, current, fromDate)
                .GroupBy(x => new { x.VisnNumber, Date = x.RequestedDate.GetValueOrDefault().Date })
                .Select(x => new DateView { VisnNumber = x.Key.VisnNumber, RequestedDate = x.Key.Date, PatientsCount = x.Count() }).ToList();
        }
    }

    public class BedService : IBedFacade
    {
        readonly FacadeStore store;

        public BedService(FacadeStore store)
        {
            this.store = store;
        }

        public List<BedCleanInfo> FilterBedCleanAssignedAndPending(List<Ward> wards, string encodedUserName, II facilityId)
        {
            return store.Read(s => s.BedCleans.Where(x => x.CompletedDate == null && wards.Any(w => FacadeStore.Same(w.Id, x.Ward.Id))
                    && (string.IsNullOrEmpty(x.AcceptedBy) || string.Equals(x.AcceptedBy, encodedUserName, StringComparison.OrdinalIgnoreCase)))
                .Select(x => new BedCleanInfo { Id = x.Id, AcceptedBy = x.AcceptedBy, Bed = x.Bed, TypeOfRequest = x.TypeOfRequest, WardName = wards.First(w => FacadeStore.Same(w.Id, x.Ward.Id)).Name }).ToList());
        }

        public BedClean GetBedCleanById(II id, II facilityId)
        {
            return store.Read(s => s.BedCleans.FirstOrDefault(x => FacadeStore.Same(x.Id, id) && FacadeStore.ById(s.Wards, facilityId).Any(w => FacadeStore.Same(w.Id, x.Ward.Id))));
        }

        public List<II> GetBedsDNDOrOOS(string wardIds, string unavailableType)
        {
            var wards = wardIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return store.Read(s => wards.SelectMany(w => FacadeStore.ById(s.Beds, new II(null, w)))
                .Where(b => s.BedUnavailables.Any(u => FacadeStore.Same(u.Bed.Id, b.Id) && u.CanceledDate == null && u.Type.code == unavailableType))
                .Select(b => b.Id).ToList());
        }

        public Bed GetBed(II id, II vistaSiteId)
        {
            return store.Read(s => s.Beds.Values.SelectMany(x => x).FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public BedUnavailable GetBedUnavailable(II bedId, II facilityId)
        {
            return store.Read(s => s.BedUnavailables.FirstOrDefault(x => FacadeStore.Same(x.Bed.Id, bedId) && x.CanceledDate == null));
        }

        public void InsertBedUnavailableHistory(BedUnavailableHistory history, II facilityId)
        {
            var stored = FacadeStore.Copy(history);
            store.Write(s => s.BedUnavailableHistory.Add(stored));
        }

        public void UpdateBed(Bed bed)
        {
            var stored = FacadeStore.Copy(bed);
            store.Write(s =>
            {
                var beds = s.Beds.Values.First(x => x.Any(b => FacadeStore.Same(b.Id, bed.Id)));
                beds[beds.FindIndex(x => FacadeStore.Same(x.Id, bed.Id))] = stored;
            });
        }

        public IList<BedInfo> GetBedOccupancy(List<Ward> wards, II divisionId, Facility facility, CD bedStatus, bool forWhiteboard, string sortBy)
        {
            var now = DateTime.UtcNow;
            var beds = store.Read(s => wards.SelectMany(w => FacadeStore.ById(s.Beds, w.Id).Select(b =>
            {
                var occupant = s.Occupants.FirstOrDefault(x => FacadeStore.Same(x.BedId, b.Id));
                var patient = occupant == null ? null : s.Patients.First(x => FacadeStore.Same(x.Id, occupant.PatientId));
                var unavailable = s.BedUnavailables.FirstOrDefault(x => FacadeStore.Same(x.Bed.Id, b.Id) && x.CanceledDate == null);
                var comments = b.CommentList.Where(x => !string.IsNullOrEmpty(x.Comment)).ToList();
                return new BedInfo
                {
                    BedId = b.Id,
                    BedName = b.Name,
                    WardName = w.Name,
                    DivisionList = w.DivisionList.Select(d => s.Divisions.Values.SelectMany(x => x).First(x => FacadeStore.Same(x.Id, d.Id))).ToList(),
                    PatientId = patient == null ? new II() : patient.Id,
                    PatientLastName = patient == null ? string.Empty : patient.LastName,
                    PatientGender = patient == null || patient.Gender == null ? null : patient.Gender.displayName,
                    DisplayPatientGender = patient == null || patient.Gender == null ? null : patient.Gender.code,
                    SSN = patient == null ? string.Empty : patient.SSN.extension,
                    PatientTreatingSpecialty = occupant == null ? null : occupant.TreatingSpecialty,
                    Staff = occupant == null ? null : occupant.Staff,
                    Attending = occupant == null ? null : occupant.Attending,
                    LosAdmin = occupant == null ? TimeSpan.Zero : now - occupant.AdmissionDate,
                    LosWard = occupant == null ? TimeSpan.Zero : now - occupant.WardAdmissionDate,
                    Comment = comments.Select(x => x.Comment).FirstOrDefault(),
                    HasMultipleComments = comments.Count > 1,
                    HasMultipleDivisionsAssigned = w.DivisionList.Count > 1,
                    Reason = unavailable == null ? null : unavailable.Reason.displayName,
                    BedAvailabilityStatusCode = unavailable == null ? null : unavailable.Type.code,
                    BedCleaningStatusCode = s.BedCleans.Any(x => FacadeStore.Same(x.Bed.Id, b.Id) && x.CompletedDate == null) ? "BED_CLEAN_PENDING" : null,
                    IconFlagIdsOfPatientList = occupant == null ? new List<int>() : occupant.IconIds,
                    IconFlagIdsOfBedList = new List<int>(),
                    IconFlagFacilityIdsOfPatientList = new List<int>(),
                    IconFlagFacilityIdsOfBedList = new List<int>(),
                };
            })).ToList());
            var code = bedStatus == null ? null : bedStatus.code;
            beds = beds.Where(x => string.IsNullOrEmpty(code) || code == "ALL" || (code == "OCCUPIED" ? x.SSN != string.Empty : code == "EMPTY" ? x.SSN == string.Empty : x.BedAvailabilityStatusCode == code)).ToList();
            Func<BedInfo, string> key = x => x.WardName + " " + x.BedName;
            if (sortBy != null && sortBy.StartsWith("Staff"))
            {
                key = x => x.Staff;
            }
            else if (sortBy != null && sortBy.StartsWith("Attending"))
            {
                key = x => x.Attending;
            }
            return (sortBy != null && sortBy.Contains("descending") ? beds.OrderByDescending(key) : beds.OrderBy(key)).ToList();
        }

        public IList<BedStatusInfo> GetBedStatus(II facilityId, string filter)
        {
            var rows = store.Read(s => FacadeStore.ById(s.BedStatus, facilityId));
            var columns = new[] { "ENTERED_DATE", "REQUESTED_DATE", "REMOVED_DATE", "WAITING_AREA_CODE", "SERVICE_RECEIVING_FEE_CODE", "CONTRACT_FEE_CODE", "REASON_USING_FEE_CODE",
                "FEE_DISPOSITION_CODE", "AUTHORIZED_FEE_CODE", "IN_HOUSE", "BED_REQUESTED_DATE", "BED_ASSIGNED_DATE", "FEE_COMMENTS", "PRESENTING_PROBLEM", "BED_ASSIGNED_UID", "TYPE_OF_BED_WARD" };
            using (var connection = new SQLiteConnection("data source=:memory:"))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE BED_STATUS (ROW INTEGER, " + string.Join(", ", columns) + ")", connection).ExecuteNonQuery();
                for (var i = 0; i < rows.Count; i++)
                {
                    var row = rows[i];
                    var insert = new SQLiteCommand("INSERT INTO BED_STATUS VALUES (@ROW, " + string.Join(", ", columns.Select(c => "@" + c)) + ")", connection);
                    object[] values = { i, Date(row.EnteredDate), Date(row.RequestedDate), Date(row.RemovedDate), row.WaitingAreaCode, row.ServiceReceivingFeeCode, row.ContractFeeCode, row.ReasonUsingFeeCode,
                        row.FeeDispositionCode, row.AuthorizedFeeCode, row.InHouse ? 1 : 0, Date(row.BedRequestedDate), Date(row.BedAssignedDate), row.FeeComments, row.PresentingProblem, row.BedAssignedUid, row.TypeOfBedWard };
                    insert.Parameters.AddWithValue("@ROW", values[0]);
                    for (var c = 0; c < columns.Length; c++)
                    {
                        insert.Parameters.AddWithValue("@" + columns[c], values[c + 1] ?? DBNull.Value);
                    }
                    insert.ExecuteNonQuery();
                }
                var kept = new List<BedStatusInfo>();
                using (var reader = new SQLiteCommand("SELECT ROW FROM BED_STATUS " + filter + " ORDER BY ROW", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        kept.Add(rows[reader.GetInt32(0)]);
                    }
                }
                return kept;
            }
        }

        /// <summary>A date as the filter's literals write it, so BETWEEN compares it as text.</summary>
        static string Date(DateTime? value)
        {
            return value == null ? null : value.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>There is no mail server here: the notification is traced.</summary>
        public void SendCleanDirtyBedNotifications(BedClean bedClean)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("Bed {0} was cleaned by {1} at {2:u}.", bedClean.Bed.Name, bedClean.CompletedBy, bedClean.CompletedDate));
        }
    }

    /// <summary>
    /// The icon catalogue; a facility's own names, states and order override an icon's defaults.
    /// </summary>
    public class IconService : IIconFacade
    {
        /// <summary>The group of the icons that each facility configures.</summary>
        const string SiteConfigurable = "SITE_CONFIGURABLE";
        readonly FacadeStore store;

        public IconService(FacadeStore store)
        {
            this.store = store;
        }

        public List<IconInfo> GetSiteConfigurableIcons(Guid facilityId)
        {
            var facility = new II(null, facilityId.ToString());
            return store.Read(s => s.Icons.Where(x => x.Group == SiteConfigurable).Select(x => AtFacility(s, x, facility)).OrderBy(x => x.OrderIndex).ToList());
        }

        public IEnumerable<IconInfo> GetAllIconsByFacility(Guid facilityId)
        {
            var facility = new II(null, facilityId.ToString());
            return store.Read(s => s.Icons.Select(x => AtFacility(s, x, facility)).ToList());
        }

        public IconInfo GetIconByCode(string code)
        {
            return store.Read(s => s.Icons.FirstOrDefault(x => x.IconType != null && x.IconType.code == code));
        }

        public List<IconInfo> UpdateIconOrderBulk(List<IconInfo> icons, Facility facility)
        {
            store.Write(s =>
            {
                foreach (var icon in icons)
                {
                    var detail = Detail(s, icon.IconId, facility.Id);
                    if (detail == null)
                    {
                        detail = Defaults(s.Icons.First(x => x.IconId == icon.IconId));
                        detail.Facility = new Place { Id = facility.Id, Name = facility.Name };
                        s.IconDetails.Add(detail);
                    }
                    detail.FacilityOrderIndex = icon.OrderIndex;
                }
            });
            return GetSiteConfigurableIcons(Guid.Parse(facility.Id.extension));
        }

        public IconDetail GetIconDetail(int iconId, Facility facility)
        {
            return store.Read(s =>
            {
                var detail = Defaults(s.Icons.First(x => x.IconId == iconId));
                var own = facility == null ? null : Detail(s, iconId, facility.Id);
                if (own != null)
                {
                    own = FacadeStore.Copy(own);
                    own.IconName = detail.IconName;
                    own.ShortDescription = detail.ShortDescription;
                    own.ImageBytes = detail.ImageBytes;
                    own.ImageName = detail.ImageName;
                    own.OrderIndex = detail.OrderIndex;
                }
                return own ?? detail;
            });
        }

        public void CreateIconDetail(IconDetail detail)
        {
            var stored = FacadeStore.Copy(detail);
            store.Write(s => s.IconDetails.Add(stored));
        }

        public void UpdateIconDetail(IconDetail detail)
        {
            var stored = FacadeStore.Copy(detail);
            store.Write(s => s.IconDetails[s.IconDetails.FindIndex(x => x.Id == detail.Id && FacadeStore.Same(x.Facility.Id, detail.Facility.Id))] = stored);
        }

        static IconDetail Detail(FacadeStore s, int iconId, II facilityId)
        {
            return s.IconDetails.FirstOrDefault(x => x.Id == iconId && FacadeStore.Same(x.Facility.Id, facilityId));
        }

        /// <summary>The icon's defaults, as no facility has changed them.</summary>
        static IconDetail Defaults(IconInfo icon)
        {
            return new IconDetail
            {
                Id = icon.IconId,
                IconFlagId = icon.IconId,
                IconName = icon.IconName,
                ShortDescription = icon.IconName,
                ImageBytes = icon.ImageBytes,
                ImageName = icon.ImageName,
                OrderIndex = icon.OrderIndex,
                FacilityActive = icon.Active,
                FacilityPatientOrRoomBed = icon.PatientOrRoomBed,
            };
        }

        /// <summary>A copy of the icon with the facility's own name, state and order, where it has them.</summary>
        static IconInfo AtFacility(FacadeStore s, IconInfo icon, II facilityId)
        {
            var result = FacadeStore.Copy(icon);
            var own = Detail(s, icon.IconId, facilityId);
            if (own != null)
            {
                result.IconName = string.IsNullOrEmpty(own.FacilityIconName) ? icon.IconName : own.FacilityIconName;
                result.MouseOverText = string.IsNullOrEmpty(own.FacilityMouseOverText) ? icon.MouseOverText : own.FacilityMouseOverText;
                result.Active = own.FacilityActive;
                result.OrderIndex = own.FacilityOrderIndex > 0 ? own.FacilityOrderIndex : icon.OrderIndex;
                result.PatientOrRoomBed = own.FacilityPatientOrRoomBed;
            }
            return result;
        }
    }

    /// <summary>
    /// The VistA integration. No VistA host is reachable from here: a connection is judged by its
    /// settings, and an on-demand fetch is queued in the job log, one run a data type.
    /// </summary>
    public class VistAIntegrationService : IVistAIntegrationFacade
    {
        readonly FacadeStore store;

        public VistAIntegrationService(FacadeStore store)
        {
            this.store = store;
        }

        public string TestConnection(VistASite site, DataRetrievalMethod method)
        {
            if (method == DataRetrievalMethod.ODBC)
            {
                return string.IsNullOrWhiteSpace(site.OdbcConnectionString) ? "The ODBC connection string of " + site.Name + " is empty." : string.Empty;
            }
            return string.IsNullOrEmpty(site.MdwsEndpointConfigKey) || ConfigurationManager.AppSettings[site.MdwsEndpointConfigKey] == null
                ? "There is no MDWS endpoint under the key '" + site.MdwsEndpointConfigKey + "'." : string.Empty;
        }

        public void RunOnDemand(VistASite site, VistaDataType dataTypes, DateTime start, DateTime end, DataRetrievalMethod method)
        {
            var types = ((VistaDataType[])Enum.GetValues(typeof(VistaDataType))).Where(x => x != VistaDataType.None && dataTypes.HasFlag(x)).ToList();
            if (types.Count == 0)
            {
                throw new FaultException<VistAException>(new VistAException { ErrorMessage = "Choose the data types to fetch." });
            }
            store.Write(s => s.JobLog.AddRange(types.Select(x => new JobLogInfo
            {
                VistaId = site.Id,
                VistaName = site.Name,
                StartDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, site.TimeZone),
                LaunchType = JobLaunchType.OnDemand,
                Parameters = new Dictionary<string, object> { { "StartDate", start }, { "EndDate", end } },
                RetrievalMethod = method,
                RetrievedDataType = x,
                Status = JobStatus.Queued,
            })));
        }

        public IEnumerable<JobLogInfo> FilterLogData(IList<string> vistaIds, IList<DataRetrievalMethod> methods, IList<VistaDataType> dataTypes, DateTime start, DateTime? end, IList<JobStatus> statuses, PagingContext paging, bool isLastOccurrence)
        {
            return store.Read(s =>
            {
                var rows = s.JobLog.Where(x => (vistaIds.Count == 0 || vistaIds.Contains(x.VistaId, StringComparer.OrdinalIgnoreCase))
                    && (methods.Count == 0 || methods.Contains(DataRetrievalMethod.ALL) || methods.Contains(x.RetrievalMethod))
                    && (dataTypes.Count == 0 || dataTypes.Contains(x.RetrievedDataType))
                    && (statuses.Count == 0 || statuses.Contains(x.Status)))
                    .OrderByDescending(x => StartUtc(s, x)).ToList();
                rows = isLastOccurrence
                    ? rows.GroupBy(x => new { x.VistaId, x.RetrievedDataType }).Select(x => x.First()).ToList()
                    : rows.Where(x => StartUtc(s, x) >= start && (end == null || StartUtc(s, x) <= end)).ToList();
                var page = rows.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize).ToList();
                for (var i = 0; i < page.Count; i++)
                {
                    page[i] = FacadeStore.Copy(page[i]);
                    page[i].TotalCount = rows.Count;
                    page[i].Index = (paging.PageNumber - 1) * paging.PageSize + i;
                }
                return page;
            });
        }

        /// <summary>A run's start in UTC, the time the filter's bounds are in; the log keeps it in its site's time zone.</summary>
        static DateTime StartUtc(FacadeStore s, JobLogInfo job)
        {
            var site = s.VistaSites.FirstOrDefault(x => string.Equals(x.Id, job.VistaId, StringComparison.OrdinalIgnoreCase));
            return site == null || site.TimeZone == null ? job.StartDate : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(job.StartDate, DateTimeKind.Unspecified), site.TimeZone);
        }
    }

    public class DiversionService : IDiversionFacade
    {
        readonly FacadeStore store;

        public DiversionService(FacadeStore store)
        {
            this.store = store;
        }

        public IEnumerable<Diversion> GetDiversions(II facilityId)
        {
            return store.Read(s => FacadeStore.ById(s.Diversions, facilityId));
        }
    }

    public class ReportsService : IReportsFacade
    {
        readonly FacadeStore store;

        public ReportsService(FacadeStore store)
        {
            this.store = store;
        }

        /// <summary>The reports, for the signed-in user.</summary>
        public IEnumerable<ReportInfo> GetOtherReports()
        {
            var reports = store.Read(s => s.Reports);
            reports.ForEach(x => x.UserId = HttpContext.Current.User.Identity.Name);
            return reports;
        }
    }
}
