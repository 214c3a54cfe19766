/*
 * Serves the cheque MVC page with status and customer lookup lists, and a partial view for one
 * cheque.
 */
using TORSATRA.BL;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class ChequeController : BaseController
    {
        // GET: Cheque
        public ActionResult Index()
        {
            ViewData["ChequeStatuses"] = new ChequeStatusMgt().GetAll();
            ViewData["Customers"] = new CustomerMgt().GetAll();

            return View();
        }

        public ActionResult _Cheque(int id, int customerId)
        {
            var cheque = new ChequeMgt().GetById(id);
            // When no cheque matches id, the partial gets a blank one preset to customerId.
            return PartialView(cheque ?? new Entity.TORSATRATenant.Cheque { CustomerId = customerId });
        }
    }
}
