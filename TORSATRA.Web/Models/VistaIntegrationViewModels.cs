/*
 * Carries the data of the VistA integration admin pages. VistaSitesViewModel covers a site's
 * connection settings and SchedulersViewModel a job calendar. CategoriesViewModel covers how each
 * data type is fetched and an on-demand fetch. All three are auto-property containers on
 * BaseViewModel. Their only rules are the [Required] attributes, which model binding checks; other
 * checks, parsing and saving happen in the code that uses them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MinoTia.HL7.ITS;
using TORSATRA.VistaIntegration.FacadeContracts;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;
using TORSATRA.Web.Models.Shared;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A VistA site's connection settings, among the configured sites.
    /// </summary>
    public class VistaSitesViewModel : BaseViewModel
    {
        public List<VistASite> VistaSites { get; set; }
        /// <summary>
        /// The type is written in full because this file does not import TORSATRA.Facade.Data. This
        /// VistaSite is a different type from VistASite above, since C# names are case-sensitive.
        /// </summary>
        public List<TORSATRA.Facade.Data.VistaSite> VistaEntities { get; set; }
        public CDList TimeZoneList { get; set; }
        /// <summary>The MDWS endpoints of the settings (MdwsEndpointUrl*): key, and key with address.</summary>
        public Dictionary<string, string> MdwsEndpointConfigKeyList { get; set; }
        public string TestResultMDWSConnection { get; set; }
        /// <summary>
        /// With [Required], MVC model validation marks the model invalid when the posted value is
        /// null, empty or only whitespace.
        /// </summary>
        [Required]
        public string VistaSiteId { get; set; }
        public string VistaSiteName { get; set; }
        public string VistASiteNumber { get; set; }
        [Required]
        public string VistaSiteTimeZone { get; set; }
        public string VistaOdbcConnectionString { get; set; }
        public string VistaOdbcUser { get; set; }
        public string VistaOdbcPassword { get; set; }
        [Required]
        public string MdwsEndpointConfigKey { get; set; }
    }

    /// <summary>
    /// A job calendar: when and how often it runs, among the defined calendars.
    /// </summary>
    public class SchedulersViewModel : BaseViewModel
    {
        public List<JobCalendar> Calendars { get; set; }
        public CDList TimeZoneList { get; set; }
        public List<string> DaysOfWeek { get; set; }
        public List<string> OccurrenceIntervals { get; set; }
        public List<string> RunIntervals { get; set; }
        public List<string> RetrievalMethods { get; set; }
        public string CalendarId { get; set; }
        [Required]
        public string CalendarName { get; set; }
        [Required]
        public string OccurrenceInterval { get; set; }
        /// <summary>
        /// Recurs and RunInterval are ints, so they read 0 when never set. Nothing here checks that
        /// they are positive.
        /// </summary>
        public int Recurs { get; set; }
        /// <summary>
        /// Times are kept as separate hour and minute strings. Nothing here checks their range or
        /// that the end falls after the start.
        /// </summary>
        public string StartHour { get; set; }
        public string StartMinute { get; set; }
        public string EndHour { get; set; }
        public string EndMinute { get; set; }
        public bool OccursOnce { get; set; }
        public int RunInterval { get; set; }
        public string RunIntervalUnit { get; set; }
        public bool SpecificDayOfSpecificWeek { get; set; }
        public int IndexOfWeekday { get; set; }
        public string Weekday { get; set; }
        public int IndexOfDayInMonth { get; set; }
        /// <summary>
        /// These are seven independent weekday flags, separate from the Weekday string, and nothing
        /// here keeps them consistent with it.
        /// </summary>
        public bool MondaySelected { get; set; }
        public bool TuesdaySelected { get; set; }
        public bool WednesdaySelected { get; set; }
        public bool ThursdaySelected { get; set; }
        public bool FridaySelected { get; set; }
        public bool SaturdaySelected { get; set; }
        public bool SundaySelected { get; set; }
        [Required]
        public string TimeZone { get; set; }
    }

    /// <summary>
    /// How a VistA site's data types are fetched (method, HL7, calendar), and an on-demand fetch of
    /// chosen data types over a period.
    /// </summary>
    public class CategoriesViewModel : BaseViewModel
    {
        public List<VistASite> VistaSites { get; set; }
        public VistASite SelectedVistaSite { get; set; }
        public List<JobCalendar> Calendars { get; set; }
        public List<SelectableEnum<DataRetrievalMethod>> RetrievalMethods { get; set; }
        public List<string> OnDemandRetrievalMethods { get; set; }
        public string VistaSiteId { get; set; }
        /// <summary>The data type's name, split into words.</summary>
        public string SelectedDataType { get; set; }
        public string RetrievalMethod { get; set; }
        public bool HL7Checked { get; set; }
        public string SelectedSchedulerId { get; set; }
        public string RetrievalMethodRun { get; set; }
        /// <summary>
        /// Both this DateTime pair and the hour and minute strings describe the on-demand period.
        /// This class neither combines them nor checks that the start precedes the end.
        /// </summary>
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string StartHour { get; set; }
        public string StartMinute { get; set; }
        public string EndHour { get; set; }
        public string EndMinute { get; set; }
        public string RunOnDemandResult { get; set; }
        /// <summary>
        /// There is one flag per data type for the on-demand fetch, eleven in all, each false until
        /// set.
        /// </summary>
        public bool RetrieveHospitalLocation { get; set; }
        public bool RetrievePatient { get; set; }
        public bool RetrieveRoomBed { get; set; }
        public bool RetrieveWardLocation { get; set; }
        public bool RetrieveOrderableItem { get; set; }
        public bool RetrieveSpecialty { get; set; }
        public bool RetrieveTreatingSpecialty { get; set; }
        public bool RetrieveFacilityMovementType { get; set; }
        public bool RetrieveADT { get; set; }
        public bool RetrieveMedicalCenterDivision { get; set; }
        public bool RetrieveWaitingList { get; set; }
        public string InvisibleButton { get; set; }
        public string SaveButton { get; set; }
        public string RemoveButton { get; set; }
        public string RunButton { get; set; }
    }
}
