using TORSATRA.Entity.TORSATRATenant;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;

namespace TORSATRA.BL
{
   public class BillHeaderViewMgt
    {
        public List<BillHeaderView> GetAll()
        {
            // ToList runs the query before the context is disposed.
            using (var dataContext = new TORSATRATenantEntities())
            {
                return dataContext.BillHeaderViews.ToList();
            }
        }
        public List<BillHeaderView> GetAll(bool showAllBills)
        {
            using (var dataContext = new TORSATRATenantEntities())
            {
                if (showAllBills == false)
                {
                    // Filter runs in the database; as in VBillHeaderViewMgt, a bill paid in full drops
                    // out and partly paid, unpaid and overpaid bills come back.
                    return dataContext.BillHeaderViews.Where(x => x.Amount != x.PaidAmount).ToList();
                }
                else
                    return dataContext.BillHeaderViews.ToList();
            }

        }
    }

}
