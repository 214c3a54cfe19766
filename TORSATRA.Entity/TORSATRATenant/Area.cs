/*
 * Area row with short and full names, creation and deletion stamps, an optional FromDate and
 * ThruDate range, and the bills and customers that point back to it through their AreaId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Area
    {
        /// <summary>
        /// Starts both collections as empty HashSets so bills or customers can be added to a new
        /// area without a null check. Entries compare by reference, since these classes do not
        /// override Equals.
        /// </summary>
        public Area()
        {
            this.BillHeaders = new HashSet<BillHeader>();
            this.Customers = new HashSet<Customer>();
        }

        public int Id { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the range can be left open.
        /// </summary>
        public Nullable<System.DateTime> FromDate { get; set; }
        public Nullable<System.DateTime> ThruDate { get; set; }

        public virtual ICollection<BillHeader> BillHeaders { get; set; }
        public virtual ICollection<Customer> Customers { get; set; }
    }
}
