/*
 * Header of an invoice with its number and date, a finalized flag with who and when, and the lines
 * that belong to it.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class InvoiceHeader
    {
        /// <summary>
        /// Starts the line collection empty so lines can be added to a new invoice without a null
        /// check.
        /// </summary>
        public InvoiceHeader()
        {
            this.InvoiceLines = new HashSet<InvoiceLine>();
        }

        public int Id { get; set; }
        public string InvoiceNo { get; set; }
        public System.DateTime Date { get; set; }
        /// <summary>
        /// Stored flag, paired with a nullable FinalizedDateTime and a user id string that can both
        /// be left empty.
        /// </summary>
        public bool Finalized { get; set; }
        public string FinalizedUserId { get; set; }
        public Nullable<System.DateTime> FinalizedDateTime { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual ICollection<InvoiceLine> InvoiceLines { get; set; }
    }
}
