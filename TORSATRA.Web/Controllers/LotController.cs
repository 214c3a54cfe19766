/*
 * Renders the lot page and its lot partial. The partial receives a list of id and name pairs for
 * items, with each name built the same way as ItemsController's ItemName.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TORSATRA.BL;
namespace TORSATRA.Web.Controllers
{
    public class LotController : BaseController
    {
        // GET: Lot
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult _Lot()
        {
            // This list includes deleted items, so lots that refer to them still get a name.
            ViewData["Items"] = new ItemMgt().GetAllWithDeleted().Select(x => new { Id = x.Id, Name = x.Brand.ShortName + " " + x.Product.ShortName + " " + x.Category.ShortName + " " + x.UOMValue.ToString("N3") + x.UnitOfMeasure.ShortName + " " + x.SalesPrice.ToString("N2")+"|"+x.WholesalePrice.ToString("N2") });

            return PartialView();
        }
        public ActionResult _LotByItem(int itemId)
        {
            ViewData["Items"] = new ItemMgt().GetAllWithDeleted().Select(x => new { Id = x.Id, Name = x.Brand.ShortName + " " + x.Product.ShortName + " " + x.Category.ShortName + " " + x.UOMValue.ToString("N3") + x.UnitOfMeasure.ShortName + " " + x.SalesPrice.ToString("N2") + "|" + x.WholesalePrice.ToString("N2") });

            // The item id is passed to the shared _Lot partial through ViewBag. This lets the same
            // partial serve the case where one item's lots are shown.
            ViewBag.ItemId = itemId;
            return PartialView("_Lot");
        }
    }
}
