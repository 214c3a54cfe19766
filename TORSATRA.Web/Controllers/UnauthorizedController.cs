using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// The page shown when the user may not do what was asked.
    /// </summary>
    public class UnauthorizedController : Controller
    {
        public ActionResult PermissionAuth(string message)
        {
            // Also made with new by other controllers, so the view's path is given in full.
            return View("~/Views/Unauthorized/PermissionAuth.cshtml", (object)message);
        }
    }
}
