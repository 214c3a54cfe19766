using System;
using System.Collections.Generic;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;
using TORSATRA.VistaIntegration.FacadeContracts.Admin.ConfigurationType;

namespace TORSATRA.VistaIntegration.FacadeContracts
{
    /// <summary>
    /// A VistA site's integration settings; Id is the extension of the site's id. How each kind of
    /// data is fetched is kept per data type; a site saved without them (its connection) keeps those
    /// stored.
    /// </summary>
    public class VistASite
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string OdbcConnectionString { get; set; }
        public string OdbcUser { get; set; }
        public string OdbcPassword { get; set; }
        /// <summary>The key of the MDWS endpoint's address among the application's settings.</summary>
        public string MdwsEndpointConfigKey { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public Dictionary<VistaDataType, DataRetrieval> DataRetrievalDetails { get; set; }
    }

    /// <summary>
    /// How one kind of data of a VistA site is fetched, and when.
    /// </summary>
    public class DataRetrieval
    {
        public DataRetrievalMethod DataRetrievalMethod { get; set; }
        public bool IsHL7Enabled { get; set; }
        public JobCalendar JobCalendar { get; set; }
    }

    /// <summary>
    /// When integration jobs run: once, weekly or monthly, from the start time to the end time
    /// every run interval, in the calendar's time zone (a system time zone id).
    /// </summary>
    public class JobCalendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public OccurrenceInterval Occurs { get; set; }
        public int Recurs { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int RunInterval { get; set; }
        public TORSATRA.VistaIntegration.FacadeContracts.Admin.ConfigurationType.RunInterval RunIntervalUnit { get; set; }
        public List<RunOnDay> RunOnDays { get; set; }
        public string TimeZoneId { get; set; }
    }

    /// <summary>
    /// A day a calendar runs on: a week day, or the day of the month (the index of the week day in
    /// the month when IsDayOfWeekIndexSpecified).
    /// </summary>
    public class RunOnDay
    {
        public bool IsDayOfWeekIndexSpecified { get; set; }
        public int DayIndex { get; set; }
        public DayOfWeek Day { get; set; }
    }

    /// <summary>A NUMI job, run by its calendar.</summary>
    public class NumiEntry
    {
        public JobCalendar Calendar { get; set; }
    }

    /// <summary>A whiteboard report job, run by its calendar.</summary>
    public class WhiteboardReportConfigEntry
    {
        public JobCalendar Calendar { get; set; }
    }

    /// <summary>A page of a list: its number (from 1) and size.</summary>
    public class PagingContext
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>A refusal of the VistA integration service.</summary>
    public class VistAException
    {
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// One run of an integration job, as the audit log shows it.
    /// </summary>
    public class JobLogInfo
    {
        public string VistaId { get; set; }
        public string VistaName { get; set; }
        public string ErrorMessage { get; set; }
        public string Details { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public JobLaunchType LaunchType { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
        public DataRetrievalMethod RetrievalMethod { get; set; }
        public VistaDataType RetrievedDataType { get; set; }
        public int RetrievedEntriesNumber { get; set; }
        public JobStatus Status { get; set; }
        public int TotalCount { get; set; }
        public int Index { get; set; }
    }
}

namespace TORSATRA.VistaIntegration.FacadeContracts.Admin
{
    [Flags]
    public enum VistaDataType
    {
        None = 0,
        HospitalLocation = 1,
        Patient = 2,
        RoomBed = 4,
        WardLocation = 8,
        OrderableItem = 16,
        Specialty = 32,
        TreatingSpecialty = 64,
        FacilityMovementType = 128,
        ADT = 256,
        MedicalCenterDivision = 512,
        WaitingList = 1024,
    }

    public enum DataRetrievalMethod
    {
        None,
        MDWS,
        ODBC,
        ALL,
    }

    public enum JobStatus
    {
        Queued,
        Running,
        Succeeded,
        Failed,
        FailedRetryScheduled,
    }

    public enum JobLaunchType
    {
        Scheduled,
        OnDemand,
    }
}

namespace TORSATRA.VistaIntegration.FacadeContracts.Admin.ConfigurationType
{
    public enum OccurrenceInterval
    {
        OccursOnce,
        Monthly,
        Weekly,
    }

    public enum RunInterval
    {
        Minute,
        Hour,
    }
}
