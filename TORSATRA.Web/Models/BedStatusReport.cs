/*
 * Builds the rows of the bed-status report. It asks the bed service for the facility's rows under
 * the filter, then keeps those matching the optional patient name and gender. Each kept row gets
 * the patient's name and gender, and then one setter per requested display field, looked up by
 * name in a fixed table. Fields that were not requested are left null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoTia.HL7.ITS;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A row of the bed-status report: the patient, and the fields chosen for display (the others stay
    /// empty).
    /// </summary>
    public class BedStatusReport
    {
        /// <summary>
        /// PatientName and Gender are always filled. Every other property is set only when its
        /// display name is requested.
        /// </summary>
        public string PatientName { get; set; }
        public string Gender { get; set; }
        public string EventTime { get; set; }
        public string RequestDT { get; set; }
        public string RemovedFromList { get; set; }
        public string CurrentWaitArea { get; set; }
        public string CommunityServices { get; set; }
        public string Contracted { get; set; }
        public string ReasonUsingFee { get; set; }
        public string Acute { get; set; }
        public string AuthorizedFee { get; set; }
        public string InHouseTransfer { get; set; }
        public string BedRequestDate { get; set; }
        public string BedAssignedDate { get; set; }
        public string FeeComments { get; set; }
        public string PresentingProblem { get; set; }
        public string RoomBedAssigned { get; set; }
        public string TypeOfBedWard { get; set; }

        /// <summary>Each display field's name, and how a row shows it.</summary>
        static readonly Dictionary<string, Action<BedStatusReport, BedStatusInfo>> fields = new Dictionary<string, Action<BedStatusReport, BedStatusInfo>>
        {
            { "Event Time", (r, b) => r.EventTime = Format(b.EnteredDate) },
            { "Request DT", (r, b) => r.RequestDT = Format(b.RequestedDate) },
            { "Removed From List", (r, b) => r.RemovedFromList = Format(b.RemovedDate) },
            { "Current Wait Area", (r, b) => r.CurrentWaitArea = b.WaitingAreaCode },
            { "Community Services", (r, b) => r.CommunityServices = b.ServiceReceivingFeeCode },
            { "Contracted", (r, b) => r.Contracted = b.ContractFeeCode },
            { "Reason Using Fee", (r, b) => r.ReasonUsingFee = b.ReasonUsingFeeCode },
            { "Acute", (r, b) => r.Acute = b.FeeDispositionCode },
            { "Authorized Fee", (r, b) => r.AuthorizedFee = b.AuthorizedFeeCode },
            { "In House Transfer", (r, b) => r.InHouseTransfer = b.InHouse ? "Yes" : "No" },
            { "Date/Time of Bed Request", (r, b) => r.BedRequestDate = Format(b.BedRequestedDate) },
            { "Date/Time of Bed Assigned", (r, b) => r.BedAssignedDate = Format(b.BedAssignedDate) },
            { "Fee Comments", (r, b) => r.FeeComments = b.FeeComments },
            { "Presenting Problem", (r, b) => r.PresentingProblem = b.PresentingProblem },
            { "Room/Bed Assigned", (r, b) => r.RoomBedAssigned = b.BedAssignedUid },
            { "Type of Bed/Ward Required", (r, b) => r.TypeOfBedWard = b.TypeOfBedWard },
        };

        /// <summary>
        /// The facility's bed-status rows that the filter (a WHERE clause) keeps, of the patients whose
        /// name contains the text and of the gender (each when given), with the display fields.
        /// </summary>
        public static List<BedStatusReport> GetViewModel(II facilityId, string filter, string[] displayFields, string patientName, string gender)
        {
            // The name test is a substring match that ignores case, and the gender test is a whole
            // match that ignores case. A null or empty argument skips its test. A row whose
            // PatientName is null throws NullReferenceException when a name is given.
            return FacadeManager.BedInterface.GetBedStatus(facilityId, filter)
                .Where(b => (string.IsNullOrEmpty(patientName) || b.PatientName.IndexOf(patientName, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (string.IsNullOrEmpty(gender) || string.Equals(b.Gender, gender, StringComparison.OrdinalIgnoreCase)))
                .Select(b =>
                {
                    // Rows are built only when ToList runs. A null displayFields throws
                    // ArgumentNullException only once some row passes the tests; with no rows it
                    // goes unnoticed.
                    var row = new BedStatusReport { PatientName = b.PatientName, Gender = b.Gender };
                    // Names must match a table key exactly, with case counted, and unknown names
                    // are skipped silently. Example: { "Acute", "Bed Color" } sets only Acute,
                    // from FeeDispositionCode. A name given twice just runs its setter twice, with
                    // the same result.
                    foreach (var field in displayFields.Where(fields.ContainsKey))
                    {
                        fields[field](row, b);
                    }
                    return row;
                }).ToList();
        }

        /// <summary>
        /// Shows a time as stored, with no zone conversion, and drops the seconds: 7:05:42 in the
        /// morning gives "... 07:05". The ':' takes the current culture's time separator. A null
        /// gives an empty string, so a requested date field with no value reads "" while an
        /// unrequested one stays null.
        /// </summary>
        static string Format(DateTime? value)
        {
            return value == null ? string.Empty : value.Value.ToString("yyyy-MM-dd HH:mm");
        }
    }
}
