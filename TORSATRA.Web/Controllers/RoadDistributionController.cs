/*
 * Serves the road distribution page and gives its view a list of items, each with an Id and a
 * display name built from several item fields.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using TORSATRA.BL;
using System.Linq.Expressions;

namespace TORSATRA.Web.Controllers
{
    public class RoadDistributionController : BaseController
    {
        public ActionResult Index()
        {

            // The name joins the brand, product and category short names with spaces. Then comes
            // UOMValue to three decimals with the unit short name right after it, then the sales
            // price to two decimals. For example, 0.5 becomes "0.500" followed by the unit.
            var items = new ItemMgt().GetAll().Select(x => new { Id = x.Id, Name = x.Brand.ShortName + " " + x.Product.ShortName + " " + x.Category.ShortName + " " + x.UOMValue.ToString("N3") + x.UnitOfMeasure.ShortName + " " + x.SalesPrice.ToString("N2") });
            ViewData["Items"] = items;

            return View();
        }

    }
}
