/*
 * Turns a stored diversion into a row of the diversions report. Status is worked out from the
 * moment the caller passes in.
 */
using System;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A facility's diversion as the diversions report shows it; Status is "Yes" while it is on.
    /// </summary>
    public class DiversionViewModel
    {
        public string Type { get; set; }
        public string Comment { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string EnteredBy { get; set; }
        public string Status { get; set; }

        public static DiversionViewModel GetViewModel(Diversion diversion, DateTime now)
        {
            // Status is "Yes" from StartDate onward, and until EndDate when one is set. Example: a
            // diversion starting exactly at now is "Yes", and one ending exactly at now is already
            // "No". The dates are compared directly, so now must be in the same zone as the stored
            // dates.
            return new DiversionViewModel
            {
                Type = diversion.Type,
                Comment = diversion.Comment,
                StartDateTime = diversion.StartDate,
                EndDateTime = diversion.EndDate,
                EnteredBy = diversion.EnteredBy,
                Status = diversion.StartDate <= now && (diversion.EndDate == null || diversion.EndDate > now) ? "Yes" : "No",
            };
        }
    }
}
