/*
 * Holds one vehicle with its number, description, creation and optional deletion audit fields,
 * plus the bills and road distribution records linked to it.
 */
namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    using System.Collections.Generic;
    
    public partial class Vehicle
    {
        public Vehicle()
        {
            // Both collections start empty, so new bills or distribution rows can be added without
            // a null check.
            this.BillHeaders = new HashSet<BillHeader>();
            this.RoadDistributions = new HashSet<RoadDistribution>();
        }
    
        public int Id { get; set; }
        public string No { get; set; }
        public string Description { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual ICollection<BillHeader> BillHeaders { get; set; }
        public virtual ICollection<RoadDistribution> RoadDistributions { get; set; }
    }
}
