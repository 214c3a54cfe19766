/*
 * MVC actions for the bill screen. Index loads lookup lists into ViewData, and for items,
 * vehicles, areas and customers it includes deleted records. The partial actions render the bill
 * form, the header and the lines for a header id.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using System.Linq;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    public class BillController : BaseController
    {
        // GET: Bill
        public ActionResult Index()
        {
            // Each item's text is built from the brand, product and category short names, then the
            // measure value to three decimals followed by the unit, then the sale and wholesale
            // prices to two decimals joined by '|'.
            ViewData["Items"] = new TORSATRA.BL.ItemMgt().GetAllWithDeleted().Select(x => new { Id = x.Id, Name = x.Brand.ShortName + " " + x.Product.ShortName + " " + x.Category.ShortName + " " + x.UOMValue.ToString("N3") + x.UnitOfMeasure.ShortName + " " + x.SalesPrice.ToString("N2") + "|" + x.WholesalePrice.ToString("N2") });
            ViewData["Vehicles"] = new VehicleMgt().GetAllWithDeleted();
            ViewData["Areas"] = new AreaMgt().GetAllWithDeleted();
            ViewData["Customers"] = new TORSATRA.BL.CustomerMgt().GetAllWithDeleted();
            ViewData["Statuses"] = new BillStatusMgt().GetAll();
            return View();
        }
        public ActionResult _BillForm(long headerId = 0)
        {
            // A header id of 0 means a new bill, so the form gets an empty BillHeader and no
            // lookup is made.
            BillHeader billHeader = headerId == 0 ? new BillHeader() : new BillHeaderMgt().GetById(headerId);
            return PartialView(billHeader);
        }
        public ActionResult _BillHeader(long headerId)
        {
            return PartialView(new BillHeaderMgt().GetById(headerId));
        }
        public ActionResult _BillLine(long headerId)
        {
            return PartialView(headerId);
        }
    }
}
