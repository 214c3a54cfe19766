/*
 * Holds one unit of measure with short and full names, creation audit fields, optional deletion
 * fields, and the items that use it.
 */
namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    using System.Collections.Generic;
    
    public partial class UnitOfMeasure
    {
        public UnitOfMeasure()
        {
            // An empty set lets items be added straight away without a null check.
            this.Items = new HashSet<Item>();
        }
    
        public int Id { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual ICollection<Item> Items { get; set; }
    }
}
