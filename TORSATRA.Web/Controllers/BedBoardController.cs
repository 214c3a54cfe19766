using System.Web.Mvc;
using TORSATRA.Facade;
using MinoTia.HL7.ITS;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Where the transfer forms return to: the VISN and facility that they were opened for.
    /// </summary>
    public class BedBoardController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index(string p)
        {
            ViewBag.Visn = FacadeManager.EntityInterface.GetVisn(new II(loggedUser.Domain, QueryStrings["visn"]));
            ViewBag.Facility = FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, QueryStrings["facility"]));
            ViewBag.TransferLink = EncryptQueryString(new[] { "visn", "facility", "isGoBackHomePage" }, new[] { QueryStrings["visn"], QueryStrings["facility"], "false" }, loggedUser.Salt);
            return View();
        }
    }
}
