/*
 * Reads rows of the bill-lines view from the tenant database and always leaves out rows that have
 * a deletion time, whether it lists all rows, fetches one by id or fetches the lines of one bill
 * header.
 */
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class VBillLinesWithGoodReturnBillHeaderMgt {
        public List<TORSATRA.Entity.TORSATRATenant.v_BillLinesWithGoodReturnBillHeader> GetAll() {
            using (var context = new TORSATRA.Entity.TORSATRATenant.TORSATRATenantEntities()) {
                return context.v_BillLinesWithGoodReturnBillHeader.Where( x => x.DeletedDateTime == null ).ToList();
            }
        }

        public TORSATRA.Entity.TORSATRATenant.v_BillLinesWithGoodReturnBillHeader GetById(long id) {
            using (var context = new TORSATRA.Entity.TORSATRATenant.TORSATRATenantEntities()) {
                // Returns null both for an unknown id and for a soft-deleted row.
                return context.v_BillLinesWithGoodReturnBillHeader.FirstOrDefault( x => x.DeletedDateTime == null && x.Id == id );
            }
        }

        public List<TORSATRA.Entity.TORSATRATenant.v_BillLinesWithGoodReturnBillHeader> GetByHeaderId(long id) {
            using (var context = new TORSATRA.Entity.TORSATRATenant.TORSATRATenantEntities()) {
                // An unknown header id gives an empty list, not null.
                return context.v_BillLinesWithGoodReturnBillHeader.Where( x => x.DeletedDateTime == null && x.BillHeaderId == id ).ToList();
            }
        }
    }
}
