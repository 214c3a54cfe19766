/*
 * Serves the permission page view and the _Permissions partial view, neither given model data.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class PermissionController : BaseController
    {
        // GET: Permission
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult _Permissions()
        {
            return PartialView();
        }
    }
}
