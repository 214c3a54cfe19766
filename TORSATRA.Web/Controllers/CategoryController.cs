/*
 * Renders the Category page view, setting the page title to "Category" through ViewBag.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class CategoryController : BaseController
    {
        // GET: Category
        public ActionResult Index()
        {
            ViewBag.Title = "Category";
            return View();
        }
    }    
}
