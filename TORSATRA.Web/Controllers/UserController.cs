/*
 * Renders the user page with ViewData Roles holding the roles from RoleMgt.GetAll, reduced to Id
 * and Name.
 */
using TORSATRA.BL;
using System.Linq;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class UserController : BaseController
    {
        public ActionResult Index()
        {
            ViewData["Roles"] = new RoleMgt().GetAll().Select(x => new Entity.TORSATRAMaster.Role
            {
                Id = x.Id,
                Name = x.Name
            });

            return View();
        }
    }
}
