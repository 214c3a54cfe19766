/*
 * Renders the Invoice page with a sorted list of items, each with an Id and a readable label,
 * placed in ViewData under "Items".
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using System.Linq;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class InvoiceController : BaseController
    {
        // GET: Invoice
        public ActionResult Index()
        {
            // Each label joins the brand, product and category short names, UOMValue with three
            // decimals followed directly by the unit, then SalesPrice with two decimals. For
            // example, 0.5 and 12 appear as "0.500" and "12.00". Brand, Product, Category and
            // UnitOfMeasure must be loaded on each item.
            ViewData["Items"] = new ItemMgt().GetAll()
                .Select(x => new
                {
                    Id = x.Id,
                    Value = x.Brand.ShortName + " " + x.Product.ShortName + " " + x.Category.ShortName + " " + x.UOMValue.ToString("N3") + x.UnitOfMeasure.ShortName + " " + x.SalesPrice.ToString("N2")
                })
                .OrderBy(x => x.Value)
                .ToList();

            ViewBag.Title = "Invoice";    
            return View();
        }
    }
}
