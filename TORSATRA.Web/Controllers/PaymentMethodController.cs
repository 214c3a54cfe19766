/*
 * Renders the payment method page view, only for authenticated users.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class PaymentMethodController : BaseController
    {
        // GET: PaymentMethod
        [Authorize]
        public ActionResult Index()
        {
            return View();
        }
    }
}
