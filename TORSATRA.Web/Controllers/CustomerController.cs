/*
 * Renders the Customer page view and gives it every area from AreaMgt through ViewData under the
 * key "Areas".
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class CustomerController : BaseController
    {
        // GET: Customer
        public ActionResult Index()
        {
            ViewData["Areas"] = new AreaMgt().GetAll();
            return View();
        }
    }
}
