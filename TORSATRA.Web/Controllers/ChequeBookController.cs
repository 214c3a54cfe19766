/*
 * Serves the cheque book MVC view after putting the complete bank list and branch list into
 * ViewData under "Banks" and "Branches", with neither list filtered.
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
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.Web.Controllers
{
    public class ChequeBookController : BaseController
    {
        public ActionResult Index()
        {
            ViewData["Banks"] = new BankMgt().GetAll();
            ViewData["Branches"] = new BankBranchMgt().GetAll();
            return View();
        }
    }
}
