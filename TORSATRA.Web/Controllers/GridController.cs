/*
 * MVC controller whose single action renders the default Index view.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class GridController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

    }
}
