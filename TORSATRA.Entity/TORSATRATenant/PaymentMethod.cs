/*
 * Payment method lookup with short and full names, audit stamps and the bill payments that
 * reference it.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class PaymentMethod
    {
        /// <summary>
        /// Starts the payment collection empty so it is never null on a new method.
        /// </summary>
        public PaymentMethod()
        {
            this.BillPayments = new HashSet<BillPayment>();
        }

        public int Id { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual ICollection<BillPayment> BillPayments { get; set; }
    }
}
