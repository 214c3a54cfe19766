/*
 * Renders the user role page for signed-in users only, passing no model to the view.
 */
using TORSATRA.Entity;
using Kendo.Mvc.UI;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using TORSATRA.Entity.Model;
using Kendo.Mvc.Extensions;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class UserRoleController : BaseController
    {
        // GET: /UserRole/
        [Authorize]
        public ActionResult Index()
        {
            // With no arguments, View() looks up the view named after this action, Index.
            return View();
        }
    }
}
