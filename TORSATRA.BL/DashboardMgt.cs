using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class DashboardMgt {

        /// <summary>
        /// The sales figures come from the stored procedure of the session's tenant database.
        /// </summary>
        public List<sp_SalesDashboard_Result> GetSalesDashboard(DateTime from, DateTime to) {
            using (var context = new TORSATRATenantEntities()) {
                return context.sp_SalesDashboard( from, to ).ToList();

            }
        }

        public List<BillPayment> GetBillPayments(DateTime from, DateTime to) {
            using (var context = new TORSATRATenantEntities()) {
                // Both ends are inclusive, so a payment dated exactly at from or to is counted,
                // and results are in date order.
                return context.BillPayments.Where( x => x.PaymentDate <= to && x.PaymentDate >= from ).OrderBy( x => x.PaymentDate ).ToList();

            }
        }

        /// <summary>
        /// Cheque figures come from the stored procedure of the session's tenant database.
        /// </summary>
        public List<sp_ChequeDashboard_Result> GetChequeDashboard() {
            using (var context = new TORSATRATenantEntities()) {
                return context.sp_ChequeDashboard().ToList();
            }
        }


    }
}
