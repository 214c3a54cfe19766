/*
 * Serves the role function permission page view with no model data.
 */
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class RoleFunctionPermissionController : BaseController
    {
        // GET: RoleFunctionPermission
        public ActionResult Index()
        {
            return View();
        }
    }
}
