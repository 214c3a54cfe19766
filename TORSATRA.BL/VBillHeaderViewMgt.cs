/*
 * Reads rows of the bill header view from the tenant database, with the option to hide bills whose
 * paid amount matches the amount.
 */
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class VBillHeaderViewMgt {

        public List<TORSATRA.Entity.TORSATRATenant.v_BillHeaderView> GetAll() {
            using (var context = new TORSATRA.Entity.TORSATRATenant.TORSATRATenantEntities()) {
                return context.v_BillHeaderView.ToList();
            }
        }

        public List<TORSATRA.Entity.TORSATRATenant.v_BillHeaderView> GetAll(bool showAllBills) {
            using (var context = new TORSATRA.Entity.TORSATRATenant.TORSATRATenantEntities()) {
                if (showAllBills) {
                    return context.v_BillHeaderView.ToList();
                } else {
                    // With showAllBills false, bills whose PaidAmount exactly equals Amount are
                    // hidden and all others are kept.
                    return context.v_BillHeaderView.Where( x => x.Amount != x.PaidAmount ).ToList();
                }
            }
        }
    }
}
