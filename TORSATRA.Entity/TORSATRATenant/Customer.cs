/*
 * Customer with names and contact fields, placed in one area, and holding the bills and cheques
 * that reference it by CustomerId. An unmapped AreaName carries the area's name next to the stored
 * AreaId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Customer
    {
        /// <summary>
        /// Starts the bill and cheque collections empty so a new customer can take them without a
        /// null check.
        /// </summary>
        public Customer()
        {
            this.BillHeaders = new HashSet<BillHeader>();
            this.Cheques = new HashSet<Cheque>();
        }

        public int Id { get; set; }
        /// <summary>
        /// A non-nullable int, so every customer row carries an area id.
        /// </summary>
        public int AreaId { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual ICollection<BillHeader> BillHeaders { get; set; }
        public virtual Area Area { get; set; }
        public virtual ICollection<Cheque> Cheques { get; set; }

        #region unmapped

        /// <summary>
        /// Not stored by Entity Framework, so it is empty on a loaded customer until code fills it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string AreaName { get; set; }

        #endregion
    }
}
