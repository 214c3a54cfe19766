/*
 * Renders the Brand page view, setting its ViewBag title to "Brand".
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class BrandController : BaseController
    {
        // GET: Brand
        public ActionResult Index()
        {
            ViewBag.Title = "Brand";
            return View();
        }
    }
}
