/*
 * Holds one bill header together with display names for its area, vehicle, customer and user, as a
 * plain property bag with no logic of its own.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillHeaderView
    {

        public System.Int64 Id { get; set; }
        public System.Int32 BillStatusId { get; set; }
        public System.String BillNo { get; set; }
        public System.DateTime BillingDate { get; set; }
        /// <summary>
        /// Nullable, so a bill can carry no delivery date.
        /// </summary>
        public System.Nullable<System.DateTime> DeliveryDate { get; set; }
        public System.Int32 CustomerId { get; set; }
        public System.Int32 AreaId { get; set; }
        public System.Int32 VehicleId { get; set; }
        /// <summary>
        /// No code here links Discount, Deduction, Amount, Value and PaidAmount, so whatever fills
        /// the object must keep them consistent.
        /// </summary>
        public System.Decimal Discount { get; set; }
        public System.Decimal Deduction { get; set; }
        public System.Decimal Amount { get; set; }
        public System.Decimal Value { get; set; }
        public System.Decimal PaidAmount { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public System.String CreatedUserId { get; set; }

        public System.Nullable<System.DateTime> DeletedDateTime { get; set; }
        public System.String DeletedUserId { get; set; }

        /// <summary>
        /// Nothing here ties these names to AreaId, VehicleId or CustomerId.
        /// </summary>
        public string AreaShortName { get; set; }
        public string AreaFullName { get; set; }
        public string VehicleNo { get; set; }
        public string  VehicleDescription { get; set; }
        public string CustomerShortName  { get; set; }
        public string CustomerFullName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Nullable, so it has three states: true, false or unset.
        /// </summary>
        public bool? Finalized { get; set; }


    }
}
