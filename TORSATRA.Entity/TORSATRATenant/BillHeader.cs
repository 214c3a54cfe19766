/*
 * Header of one bill, linking a customer, an area, a vehicle and a status through int foreign keys
 * and holding the bill-level discount, deduction, amount, value and paid amount. Its payments and
 * lines hang off it as collections that are keyed back by BillHeaderId. A group of NotMapped
 * properties carries names and a finalized flag alongside the stored columns.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillHeader
    {
        /// <summary>
        /// Starts the payment and line collections empty so a new bill can take children at once
        /// without a null check.
        /// </summary>
        public BillHeader()
        {
            this.BillPayments = new HashSet<BillPayment>();
            this.BillLines = new HashSet<BillLine>();
        }

        /// <summary>
        /// A long key, which is why BillLine.BillHeaderId, BillPayment.BillHeaderId and
        /// BillLine.GoodReturnReferenceBillHeaderId are also long.
        /// </summary>
        public long Id { get; set; }
        public int BillStatusId { get; set; }
        public string BillNo { get; set; }
        public System.DateTime BillingDate { get; set; }
        public int CustomerId { get; set; }
        public int AreaId { get; set; }
        public int VehicleId { get; set; }
        /// <summary>
        /// The money columns are decimal, so sums of them keep exact cents instead of binary
        /// floating-point rounding.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// Nullable, unlike BillingDate, so a bill can exist with no delivery date set.
        /// </summary>
        public Nullable<System.DateTime> DeliveryDate { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        public string BarCode { get; set; }

        /// <summary>
        /// Navigation properties are virtual so Entity Framework proxies can override them to load
        /// related rows.
        /// </summary>
        public virtual Area Area { get; set; }
        public virtual BillStatu BillStatu { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual ICollection<BillPayment> BillPayments { get; set; }
        public virtual Vehicle Vehicle { get; set; }
        public virtual ICollection<BillLine> BillLines { get; set; }

        #region unmapped
        /// <summary>
        /// NotMapped tells Entity Framework to leave these properties out of the table. Their
        /// values live only as long as the object and are not read back from the database.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string CustomerName { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string AreaName { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string VehicleNo { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string CreatedUserName { get; set; }

        /// <summary>
        /// Unlike InvoiceHeader.Finalized, this flag is not a stored column.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool Finalized { get; set; }
        #endregion
    }
}
