/*
 * Brand lookup with short and full names, audit stamps and the items that reference it through
 * BrandId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Brand
    {
        /// <summary>
        /// Starts the item collection empty so it is never null on a new brand.
        /// </summary>
        public Brand()
        {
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
