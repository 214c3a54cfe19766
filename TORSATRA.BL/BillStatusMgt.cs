/*
 * Loads bill status rows from the tenant database, using one short-lived context per call.
 */
using TORSATRA.Entity.TORSATRATenant;

using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class BillStatusMgt
    {
        /// <summary>
        /// Returns only statuses that are not soft-deleted.
        /// </summary>
        public List<BillStatu> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // ToList runs the query before the context is disposed, so callers get an already
                // loaded list.
                return context.BillStatus.Where(x => x.DeletedDateTime == null).ToList();
            }


        }
    }
}
