/*
 * Renders the item page after loading every brand, category, product and unit of measure into
 * ViewData for the view to use.
 */
using System;
using System.Web;
using System.Web.Mvc;
using TORSATRA.BL;
namespace TORSATRA.Web.Controllers
{
    public class ItemController : BaseController
    {
        // GET: Item
        public ActionResult Index()
        {
            ViewData["Brands"] = new BrandMgt().GetAll();
            ViewData["Categories"] = new CategoryMgt().GetAll();
            ViewData["Products"] = new ProductMgt().GetAll();
            ViewData["UnitOfMeasures"] = new UnitOfMeasureMgt().GetAll();
            ViewBag.Title = "Item";
            return View();
        }
    }
}
