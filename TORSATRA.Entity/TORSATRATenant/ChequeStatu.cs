/*
 * Lookup row naming a cheque status, which cheques reference through Cheque.ChequeStatusId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class ChequeStatu
    {
        /// <summary>
        /// Starts the cheque collection empty so it is never null on a new status.
        /// </summary>
        public ChequeStatu()
        {
            this.Cheques = new HashSet<Cheque>();
        }

        public int Id { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual ICollection<Cheque> Cheques { get; set; }
    }
}
