using System;
using System.Collections.Generic;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;

namespace TORSATRA.VistaIntegration.FacadeContracts
{
    /// <summary>
    /// A VistA site's integration settings; Id is the extension of the site's id.
    /// </summary>
    public class VistASite
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// When integration jobs run.
    /// </summary>
    public class JobCalendar
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public TimeSpan EndTime { get; set; }
        public int Recurs { get; set; }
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
