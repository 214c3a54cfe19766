/*
 * Reads bank branch rows from the master database; each call opens and disposes its own context,
 * so the rows it returns are detached.
 */
using TORSATRA.Entity.TORSATRAMaster;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class BankBranchMgt {

        public List<BankBranch> GetAll() {
            using (var context = new TORSATRAMasterEntities()) {
                return context.BankBranches.ToList();
            }
        }

        public BankBranch GetById(int id) {
            using (var context = new TORSATRAMasterEntities()) {
                // Returns null when no branch has the id, so callers must check.
                return context.BankBranches.FirstOrDefault( x => x.Id == id );
            }
        }
    }
}
