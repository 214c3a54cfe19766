/*
 * Lookup row naming a bill status, which bills reference through BillHeader.BillStatusId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillStatu
    {
        /// <summary>
        /// Starts the bill collection empty so it is never null on a new object.
        /// </summary>
        public BillStatu()
        {
            this.BillHeaders = new HashSet<BillHeader>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable here, while most other entities use a non-nullable creation time.
        /// </summary>
        public Nullable<System.DateTime> CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual ICollection<BillHeader> BillHeaders { get; set; }
    }
}
