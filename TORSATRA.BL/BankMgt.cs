/*
 * Reads bank rows from the master database, with each call using its own short-lived context.
 */
using TORSATRA.Entity.TORSATRAMaster;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    public class BankMgt {

        public List<Bank> GetAll() {
            using (var context = new TORSATRAMasterEntities()) {
                return context.Banks.ToList();
            }
        }

        public Bank GetById(int id) {
            using (var context = new TORSATRAMasterEntities()) {
                // Returns null when no bank has the id, so callers must check.
                return context.Banks.FirstOrDefault( x => x.Id == id );
            }
        }
    }
}
