/*
 * Row shape of one bill line, with its quantities, prices and audit fields, extended with the item
 * name and details of a referenced good-return bill header.
 */
namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    
    public partial class v_BillLinesWithGoodReturnBillHeader
    {
        public long Id { get; set; }
        public long BillHeaderId { get; set; }
        public int ItemId { get; set; }
        public decimal UnitPrice { get; set; }
        public bool WholeSale { get; set; }
        public int Sale { get; set; }
        public int FreeIssue { get; set; }
        public int Damage { get; set; }
        public int Expire { get; set; }
        public int GoodReturn { get; set; }
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        /// <summary>
        /// These reference fields are nullable, so a line with no referenced header reads null
        /// here; check the id before using the number, date or amount.
        /// </summary>
        public Nullable<long> GoodReturnReferenceBillHeaderId { get; set; }
        public string GoodReturnReferenceBillNo { get; set; }
        public Nullable<System.DateTime> GoodReturnReferenceBillingDate { get; set; }
        public Nullable<decimal> GoodReturnReferenceBillAmount { get; set; }
        public Nullable<System.Guid> uid { get; set; }
        public string ItemName { get; set; }
    }
}
