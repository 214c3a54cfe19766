using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class DashboardMgt {

        /// <summary>
        /// The sales figures come from a stored procedure in the master database, run for the named
        /// tenant database.
        /// </summary>
        public List<TORSATRA.Entity.TORSATRAMaster.sp_SalesDashboard_Result> GetSalesDashboard(string databaseName, DateTime from, DateTime to) {
            using (var context = new TORSATRAMasterEntities()) {
                return context.sp_SalesDashboard( databaseName, from, to ).ToList();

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
        /// Cheque figures come from a master-database stored procedure keyed by the tenant database
        /// name.
        /// </summary>
        public List<TORSATRA.Entity.TORSATRAMaster.sp_ChequeDashboard_Result> GetChequeDashboard(string databaseName) {
            using (var context = new TORSATRAMasterEntities()) {
                return context.sp_ChequeDashboard( databaseName ).ToList();
            }
        }


    }
}
