// Stand-in for the facility side's back-end services (not available): each service does its work
// on the in-memory FacadeStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Facade.Fault;
using TORSATRA.FaultContracts;
using TORSATRA.ServicesWrapper.Proxy.WF;
using TORSATRA.VistaIntegration.FacadeContracts;

namespace TORSATRA.Facade.Services
{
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
        /// name; kept in the session so every call of the session gets the same object.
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
                profile = store.Read(s => s.Profiles.FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase)));
                if (profile == null)
                {
                    profile = GetDefaultUserProfile();
                    profile.Id = new II(store.Domain, userName);
                    profile.UserName = userName;
                }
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
            return store.Read(s => s.Profiles.FirstOrDefault(x => x.Id.extension == id));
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
            return store.Read(s =>
            {
                List<PermissionFacility> permissions;
                if (!s.Permissions.TryGetValue(user.UserName.ToLowerInvariant(), out permissions))
                {
                    s.Permissions.TryGetValue(s.DefaultProfile.UserName, out permissions);
                }
                return permissions == null ? null : permissions.FirstOrDefault(x => FacadeStore.Same(x.Facility.Id, facilityId));
            });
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
            return store.Read(s => s.Facilities.FirstOrDefault(x => FacadeStore.Same(x.Id, id)));
        }

        public Facility GetFacilityByCode(string code)
        {
            return store.Read(s => s.Facilities.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class ConfigurationService : IConfigurationFacade
    {
        readonly FacadeStore store;

        public ConfigurationService(FacadeStore store)
        {
            this.store = store;
        }

        public FacilitySettings GetFacilitySettings(II facilityId)
        {
            return store.Read(s =>
            {
                FacilitySettings settings;
                return facilityId != null && s.FacilitySettings.TryGetValue(facilityId.extension.ToLowerInvariant(), out settings) ? settings : null;
            });
        }

        public User GetUserProfile(string userName, string domain)
        {
            return store.Read(s => s.Profiles.FirstOrDefault(x => x.UserName == userName && x.Domain == domain)
                ?? (s.DefaultProfile.UserName == userName ? s.DefaultProfile : null));
        }

        public IList<VistASite> GetVistaSites(string domain)
        {
            return store.Read(s => domain == s.Domain ? s.VistaSites : new List<VistASite>());
        }

        public IEnumerable<JobCalendar> GetDefinedCalendars(string domain)
        {
            return store.Read(s => domain == s.Domain ? s.Calendars : new List<JobCalendar>());
        }
    }

    public class VocabularyService : IVocabularyFacade
    {
        readonly FacadeStore store;

        public VocabularyService(FacadeStore store)
        {
            this.store = store;
        }

        public CDList GetVocabulary(Vocabulary name)
        {
            return store.Read(s =>
            {
                CDList list;
                return s.Vocabularies.TryGetValue(name.ToString(), out list) ? list : new CDList();
            });
        }
    }

    /// <summary>
    /// The workflows, reached through their client as the program's own services are.
    /// </summary>
    public class WorkflowService : IWorkflowFacade
    {
        readonly TORSATRAWorkflowsWFIWaitingListFlowClient waitingList;

        public WorkflowService(FacadeStore store)
        {
            waitingList = new TORSATRAWorkflowsWFIWaitingListFlowClient(store);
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
    }
}
