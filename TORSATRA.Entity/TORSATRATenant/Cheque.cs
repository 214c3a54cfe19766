/*
 * Cheque received from a customer, with bank, branch, number, date, status and amount. It is
 * linked to the bill payments it covers through BillPaymentCheque rows.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Cheque
    {
        /// <summary>
        /// Starts the payment-link collection empty so links can be added without a null check.
        /// </summary>
        public Cheque()
        {
            this.BillPaymentCheques = new HashSet<BillPaymentCheque>();
        }

        public int Id { get; set; }
        public int CustomerId { get; set; }
        public string Bank { get; set; }
        public string Branch { get; set; }
        /// <summary>
        /// Held as a string, so the number is kept as text rather than as a numeric value.
        /// </summary>
        public string Number { get; set; }
        public DateTime ChequeDate { get; set; }
        public int ChequeStatusId { get; set; }
        /// <summary>
        /// Amount and UtilizedAmount are separate stored decimals. Nothing in this class computes
        /// one from the other or from the payment links.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal UtilizedAmount { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual Customer Customer { get; set; }
        public virtual ICollection<BillPaymentCheque> BillPaymentCheques { get; set; }
        public virtual ChequeStatu ChequeStatu { get; set; }
    }
}
