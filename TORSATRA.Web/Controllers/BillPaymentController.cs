/*
 * Renders the bill payment page after loading customers, payment methods and cheque statuses into
 * ViewData for the view.
 */
using TORSATRA.BL;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class BillPaymentController : BaseController
    {
        // GET: BillPayment
        public ActionResult Index()
        {
            ViewData["Customers"] = new CustomerMgt().GetAll();
            ViewData["PaymentMethods"] = new PaymentMethodMgt().GetAll();
            ViewData["ChequeStatuses"] = new ChequeStatusMgt().GetAll();
            return View();
        }
    }
}
