/*
 * Exposes invoice lines over Web API to signed-in users, all through InvoiceLineMgt. The grid read
 * takes lines for one headerId, orders them newest-created first, copies quantity fields and
 * builds a readable item name. It then applies the Kendo request. POST stamps the caller's user
 * id, adds the line, and answers 201 with a one-row DataSourceResult and a Location link.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class InvoiceLinesController : ApiController
    {
        // GET: api/InvoiceLines
        public DataSourceResult GetInvoiceLines([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int headerId)
        {
            // headerId comes from the query string and limits rows to one invoice. ItemName is
            // built in the same format as the Invoice page's item labels, so Item and its Brand,
            // Product, Category and UnitOfMeasure must be loaded.
            return new InvoiceLineMgt().GetByHeaderId(headerId)
                .OrderByDescending(x => x.CreatedDateTime)
                .Select(x => new InvoiceLine()
                {
                    Id = x.Id,
                    ItemId = x.ItemId,
                    Case = x.Case,
                    Piece = x.Piece,
                    FreeCase = x.FreeCase,
                    FreePiese = x.FreePiese,
                    CurrentStockQuantity = x.CurrentStockQuantity,
                    ItemName = x.Item.Brand.ShortName + " " + x.Item.Product.ShortName + " " + x.Item.Category.ShortName + " " + x.Item.UOMValue.ToString("N3") + x.Item.UnitOfMeasure.ShortName + " " + x.Item.SalesPrice.ToString("N2"),
                })
                .ToDataSourceResult(request);
        }

        // GET: api/InvoiceLines/5
        public InvoiceLine GetInvoiceLine(int id)
        {
            // Returns the stored line unprojected; null becomes a 404 response.
            InvoiceLine InvoiceLine = new InvoiceLineMgt().GetById(id);
            if (InvoiceLine == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return InvoiceLine;
        }

        // POST: api/InvoiceLines
        public HttpResponseMessage PostInvoiceLine(InvoiceLine InvoiceLine)
        {
            if (ModelState.IsValid)
            {
                // Replaces any client-supplied CreatedUserId with the authenticated user's id.
                InvoiceLine.CreatedUserId = User.Identity.GetUserId();
                // The return value of Add is not used; the posted object itself goes into the
                // response.
                new InvoiceLineMgt().Add(InvoiceLine);

                var result = new DataSourceResult();
                result.Data = new[] { InvoiceLine };
                result.Total = 1;

                var response = Request.CreateResponse(HttpStatusCode.Created, result);
                // The link uses the DefaultApi route and the line's Id as it stands after Add.
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = InvoiceLine.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
