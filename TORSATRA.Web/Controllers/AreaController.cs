/*
 * Returns the default Area view with no model and no ViewData.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class AreaController : BaseController
    {
        // GET: Area
        public ActionResult Index()
        {
            return View();
        }
    }
}
