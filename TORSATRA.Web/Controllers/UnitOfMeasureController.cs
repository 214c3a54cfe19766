/*
 * Serves the unit of measure page. Index returns its default view with no model and no ViewData,
 * unlike the pages that preload lookup lists.
 */
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System.Data.Entity;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using TORSATRA.BL;

namespace TORSATRA.Web.Controllers
{
    public class UnitOfMeasureController : BaseController
    {
        // GET: UnitOfMeasure
        public ActionResult Index()
        {
            return View();
        }
    }
}
