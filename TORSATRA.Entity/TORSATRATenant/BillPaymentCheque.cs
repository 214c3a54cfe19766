/*
 * Link row that joins one bill payment to one cheque. It allows a payment to draw on several
 * cheques and a cheque to back several payments.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillPaymentCheque
    {
        /// <summary>
        /// The key is an int, while BillPaymentId is a long to match BillPayment.Id.
        /// </summary>
        public int Id { get; set; }
        public long BillPaymentId { get; set; }
        public int ChequeId { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual BillPayment BillPayment { get; set; }
        public virtual Cheque Cheque { get; set; }
    }
}
