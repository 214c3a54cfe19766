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
        public List<Facility> Facilities { get; set; }
        public Dictionary<string, FacilitySettings> FacilitySettings { get; set; }
        public List<Division> Divisions { get; set; }
        public User DefaultProfile { get; set; }
        public List<User> Profiles { get; set; }
        /// <summary>Read and write access per user name ("Default" for users with no entry).</summary>
        public Dictionary<string, List<PermissionFacility>> Permissions { get; set; }
        public Dictionary<string, CDList> Vocabularies { get; set; }
        public List<VistASite> VistaSites { get; set; }
        public List<JobCalendar> Calendars { get; set; }
        public List<WaitingListItem> WaitingList { get; set; }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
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
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value), settings);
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

        public static bool Same(II left, II right)
        {
            return left != null && right != null && string.Equals(left.extension, right.extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
