/*
 * Payment made against one bill, with its method, amount and payment date, plus the cheque links
 * that cover it.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillPayment
    {
        /// <summary>
        /// Starts the cheque-link collection empty so links can be added to a new payment without a
        /// null check.
        /// </summary>
        public BillPayment()
        {
            this.BillPaymentCheques = new HashSet<BillPaymentCheque>();
        }

        public long Id { get; set; }
        public long BillHeaderId { get; set; }
        public int PaymentMethodId { get; set; }
        public decimal Amount { get; set; }
        public System.DateTime PaymentDate { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedDateTime, so a payment can have no deletion stamp.
        /// </summary>
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual BillHeader BillHeader { get; set; }
        public virtual PaymentMethod PaymentMethod { get; set; }
        public virtual ICollection<BillPaymentCheque> BillPaymentCheques { get; set; }
    }
}
