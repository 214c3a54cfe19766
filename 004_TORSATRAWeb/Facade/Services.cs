using System.Collections.Generic;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.VistaIntegration.FacadeContracts;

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
    }

    /// <summary>Facilities and the places around them.</summary>
    public interface IEntityFacade
    {
        Facility GetFacility(II id);
        Facility GetFacilityByCode(string code);
    }

    /// <summary>Settings of facilities, users and the VistA integration.</summary>
    public interface IConfigurationFacade
    {
        FacilitySettings GetFacilitySettings(II facilityId);
        User GetUserProfile(string userName, string domain);
        IList<VistASite> GetVistaSites(string domain);
        IEnumerable<JobCalendar> GetDefinedCalendars(string domain);
    }

    public interface IVocabularyFacade
    {
        CDList GetVocabulary(Vocabulary name);
    }

    /// <summary>The patient flows: waiting lists.</summary>
    public interface IWorkflowFacade
    {
        void CreateWaitingListItem(WaitingListItem item, Facility facility);
        void ModifyWaitingListItem(WaitingListItem item, Facility facility);
    }

    /// <summary>Admissions, discharges and transfers.</summary>
    public interface IADTFacade
    {
        WaitingListItem GetWaitingListItem(II id, string patientExtension);
    }
}
