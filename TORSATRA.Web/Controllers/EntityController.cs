/*
 * Renders the entity management view for SAdmin users only. The attribute is written with its full
 * namespace because both System.Web.Mvc and System.Web.Http supply an Authorize attribute.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRAMaster;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using Microsoft.AspNet.Identity;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class EntityController : BaseController
    {
        [System.Web.Mvc.Authorize(Roles = "SAdmin")]
        public ActionResult Index()
        {
            return View();
        }
    }
}
