// Stand-in for the facility side's back-end services (not available): the store they share, held
// in memory and loaded from facade-data.json beside this assembly. Reads hand out copies, so a
// caller's changes reach the store only through the services' writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MinoTia.HL7.ITS;
using Newtonsoft.Json;
using TORSATRA.Facade.Data;
using TORSATRA.VistaIntegration.FacadeContracts;

namespace TORSATRA.Facade.Services
{
    public class FacadeStore
    {
        public string Domain { get; set; }
        public List<Region> Regions { get; set; }
        /// <summary>Each VISN's region by its id.</summary>
        public List<Visn> Visns { get; set; }
        /// <summary>The VistA sites (entity); each site's VISN by its id.</summary>
        public List<VistaSite> Sites { get; set; }
        /// <summary>Each facility's VistA site by its id.</summary>
        public List<Facility> Facilities { get; set; }
        public Dictionary<string, FacilitySettings> FacilitySettings { get; set; }
        /// <summary>The divisions of each facility, by its id.</summary>
        public Dictionary<string, List<Division>> Divisions { get; set; }
        public List<SisterSitesGroup> SisterSites { get; set; }
        public Dictionary<string, VistASettings> VistASettings { get; set; }
        /// <summary>The domain's directory of users.</summary>
        public List<User> Users { get; set; }
        public User DefaultProfile { get; set; }
        /// <summary>The saved profiles; each profile's facility by its id.</summary>
        public List<User> Profiles { get; set; }
        /// <summary>The VISN extension of each signed-in session.</summary>
        public Dictionary<string, string> LoggedUsers { get; set; }
        public List<Patient> Patients { get; set; }
        /// <summary>The transfer requests; each request's patient and facilities by their ids.</summary>
        public List<Transfer> Transfers { get; set; }
        public List<EmsStaff> EmsStaff { get; set; }
        /// <summary>The user names in each role, by role and facility id.</summary>
        public Dictionary<string, Dictionary<string, List<string>>> RoleMembers { get; set; }
        /// <summary>The modules of each facility, by its id.</summary>
        public Dictionary<string, List<Module>> Modules { get; set; }
        /// <summary>The wards of each facility, by its id.</summary>
        public Dictionary<string, List<Ward>> Wards { get; set; }
        /// <summary>The beds of each ward, by its id.</summary>
        public Dictionary<string, List<Bed>> Beds { get; set; }
        /// <summary>The beds' unavailabilities; each one's bed by its id.</summary>
        public List<BedUnavailable> BedUnavailables { get; set; }
        public List<BedUnavailableHistory> BedUnavailableHistory { get; set; }
        /// <summary>Whether each facility (by its id) is in evacuation mode.</summary>
        public Dictionary<string, bool> Evacuations { get; set; }
        /// <summary>The patients admitted in each ward, by its id; each patient by its id.</summary>
        public Dictionary<string, List<EvacuationPatient>> Admissions { get; set; }
        /// <summary>The patients in beds; each one's bed and patient by their ids.</summary>
        public List<BedOccupant> Occupants { get; set; }
        /// <summary>The bed-status rows of each facility, by its id.</summary>
        public Dictionary<string, List<BedStatusInfo>> BedStatus { get; set; }
        /// <summary>The diversions of each facility, by its id.</summary>
        public Dictionary<string, List<Diversion>> Diversions { get; set; }
        /// <summary>The bed-clean requests; each request's ward by its id.</summary>
        public List<BedClean> BedCleans { get; set; }
        public List<ReportInfo> Reports { get; set; }
        /// <summary>Read and write access per user name ("Default" for users with no entry).</summary>
        public Dictionary<string, List<PermissionFacility>> Permissions { get; set; }
        /// <summary>The concepts of each vocabulary by its name; the bed-unavailable reasons under "UnavailableReason".</summary>
        public Dictionary<string, List<CDWithProperties>> Vocabularies { get; set; }
        /// <summary>The icon catalogue with each icon's defaults.</summary>
        public List<IconInfo> Icons { get; set; }
        /// <summary>The facilities' own settings of icons: the icon's id with the facility.</summary>
        public List<IconDetail> IconDetails { get; set; }
        /// <summary>The scrolling marquee of each domain.</summary>
        public Dictionary<string, string> Marquees { get; set; }
        public List<VistASite> VistaSites { get; set; }
        public List<JobCalendar> Calendars { get; set; }
        public List<NumiEntry> NumiEntries { get; set; }
        public List<WhiteboardReportConfigEntry> WhiteboardReportEntries { get; set; }
        public int RecordsNumberPerPage { get; set; }
        /// <summary>The runs of the integration jobs.</summary>
        public List<JobLogInfo> JobLog { get; set; }
        public List<WaitingListItem> WaitingList { get; set; }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, Converters = { new TimeZoneConverter() } };
        static readonly object gate = new object();
        static FacadeStore current;

        /// <summary>The store of this process, loaded on first use.</summary>
        public static FacadeStore Current
        {
            get
            {
                lock (gate)
                {
                    if (current == null)
                    {
                        var file = Path.Combine(Path.GetDirectoryName(typeof(FacadeStore).Assembly.Location), "facade-data.json");
                        current = JsonConvert.DeserializeObject<FacadeStore>(File.ReadAllText(file), settings);
                    }
                    return current;
                }
            }
        }

        /// <summary>A deep copy, so callers cannot change the store through what they read.</summary>
        public static T Copy<T>(T value)
        {
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, settings), settings);
        }

        public T Read<T>(Func<FacadeStore, T> read)
        {
            lock (gate)
            {
                return Copy(read(this));
            }
        }

        public void Write(Action<FacadeStore> write)
        {
            lock (gate)
            {
                write(this);
            }
        }

        /// <summary>A copy of the facility with its VistA site, VISN and region.</summary>
        public Facility FullFacility(II id)
        {
            var facility = Copy(Facilities.FirstOrDefault(x => Same(x.Id, id)));
            if (facility != null && facility.VistaSite != null)
            {
                facility.VistaSite = FullSite(facility.VistaSite.Id);
            }
            return facility;
        }

        public VistaSite FullSite(II id)
        {
            var site = Copy(Sites.FirstOrDefault(x => Same(x.Id, id)));
            if (site != null && site.Visn != null)
            {
                site.Visn = FullVisn(site.Visn.Id);
            }
            return site;
        }

        public Visn FullVisn(II id)
        {
            var visn = Copy(Visns.FirstOrDefault(x => Same(x.Id, id)));
            if (visn != null && visn.Region != null)
            {
                visn.Region = Copy(Regions.FirstOrDefault(x => Same(x.Id, visn.Region.Id)));
            }
            return visn;
        }

        /// <summary>A copy of the transfer request with its patient and facilities.</summary>
        public Transfer FullTransfer(Transfer transfer)
        {
            var full = Copy(transfer);
            full.Patient = Copy(Patients.First(x => Same(x.Id, transfer.Patient.Id)));
            full.FacilityFrom = FullFacility(transfer.FacilityFrom.Id);
            full.FacilityTo = transfer.FacilityTo == null ? null : FullFacility(transfer.FacilityTo.Id);
            return full;
        }

        /// <summary>
        /// A copy of the user's saved profile, or of the default profile (as last saved) under the
        /// user's name; its places are those of its facility.
        /// </summary>
        public User FullProfile(string userName)
        {
            var profile = Copy(Profiles.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase)));
            if (profile == null)
            {
                profile = Copy(Profiles.FirstOrDefault(x => string.Equals(x.UserName, DefaultProfile.UserName, StringComparison.OrdinalIgnoreCase)) ?? DefaultProfile);
                profile.Id = new II(Domain, userName);
                profile.UserName = userName;
            }
            profile.Facility = FullFacility(profile.Facility.Id);
            profile.DefaultFacility = profile.DefaultFacility == null ? Copy(profile.Facility) : FullFacility(profile.DefaultFacility.Id);
            profile.VistaSite = profile.Facility.VistaSite;
            profile.Visn = profile.VistaSite.Visn;
            profile.Region = profile.Visn.Region;
            return profile;
        }

        /// <summary>The user's own access rows, or the default profile's for a user with none.</summary>
        public List<PermissionFacility> PermissionsOf(string userName)
        {
            List<PermissionFacility> permissions;
            if (!Permissions.TryGetValue(userName.ToLowerInvariant(), out permissions))
            {
                Permissions.TryGetValue(DefaultProfile.UserName, out permissions);
            }
            return permissions ?? new List<PermissionFacility>();
        }

        /// <summary>What the store keeps by an id (a facility's, a ward's): its entry for the id, or a new one.</summary>
        public static T ById<T>(Dictionary<string, T> entries, II id) where T : new()
        {
            T entry;
            return entries.TryGetValue(id.extension.ToLowerInvariant(), out entry) ? entry : new T();
        }

        public static bool Same(II left, II right)
        {
            return left != null && right != null && string.Equals(left.extension, right.extension, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A patient in a bed, since when in the hospital and on the ward, with the staff and icons.</summary>
    public class BedOccupant
    {
        public II BedId { get; set; }
        public II PatientId { get; set; }
        public DateTime AdmissionDate { get; set; }
        public DateTime WardAdmissionDate { get; set; }
        public string Staff { get; set; }
        public string Attending { get; set; }
        public CD TreatingSpecialty { get; set; }
        public List<int> IconIds { get; set; }
    }

    /// <summary>A time zone kept as its system id.</summary>
    class TimeZoneConverter : JsonConverter<TimeZoneInfo>
    {
        public override void WriteJson(JsonWriter writer, TimeZoneInfo value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        public override TimeZoneInfo ReadJson(JsonReader reader, Type objectType, TimeZoneInfo existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : TimeZoneInfo.FindSystemTimeZoneById((string)reader.Value);
        }
    }
}
