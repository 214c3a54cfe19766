/*
 * Row shape of a bill header flattened with area, vehicle and customer names, so listings can show
 * those names without loading the related entities.
 */
namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    
    public partial class v_BillHeaderView
    {
        /// <summary>
        /// Id is a long here, while the foreign keys below are int.
        /// </summary>
        public long Id { get; set; }
        public int BillStatusId { get; set; }
        public string BillNo { get; set; }
        public System.DateTime BillingDate { get; set; }
        public int CustomerId { get; set; }
        public int AreaId { get; set; }
        public int VehicleId { get; set; }
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public decimal PaidAmount { get; set; }
        public Nullable<System.DateTime> DeliveryDate { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        public string AreaShortName { get; set; }
        public string AreaFullName { get; set; }
        public string VehicleNo { get; set; }
        public string VehicleDescription { get; set; }
        public string CustomerShortName { get; set; }
        public string CustomerFullName { get; set; }
        /// <summary>
        /// Finalized is nullable, so a header with no finalization value reads as null rather than
        /// false; handle null explicitly when filtering.
        /// </summary>
        public Nullable<bool> Finalized { get; set; }
    }
}
