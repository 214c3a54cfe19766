/*
 * Serves the role page view and the _Roles partial view, neither given model data.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class RoleController : BaseController
    {
        // GET: Role
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult _Roles()
        {
            return PartialView();
        }
    }
}
