/*
 * Exposes invoice headers over Web API to signed-in users, all through InvoiceHeaderMgt. The grid
 * read orders invoices newest-created first and returns only Id, InvoiceNo, Date and Finalized.
 * POST stamps the caller's user id and adds the header, then answers 201 with a one-row
 * DataSourceResult and a Location link. PUT passes the whole header and the caller's user id to
 * Update and returns whatever Update gives back.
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
    public class InvoiceHeadersController : ApiController
    {
        // GET: api/InvoiceHeaders
        public DataSourceResult GetInvoiceHeaders([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // Ordering runs on the stored records before projection, because CreatedDateTime is
            // not copied into the returned objects.
            return new InvoiceHeaderMgt().GetAll()
                .OrderByDescending(x => x.CreatedDateTime)
                .Select(x => new InvoiceHeader()
                {
                    Id = x.Id,
                    InvoiceNo = x.InvoiceNo,
                    Date = x.Date,
                    Finalized = x.Finalized
                })
                .ToDataSourceResult(request);
        }

        // GET: api/InvoiceHeaders/5
        public InvoiceHeader GetInvoiceHeader(int id)
        {
            // Returns the stored entity unprojected; null becomes a 404 response.
            InvoiceHeader InvoiceHeader = new InvoiceHeaderMgt().GetById(id);
            if (InvoiceHeader == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return InvoiceHeader;
        }

        // POST: api/InvoiceHeaders
        public HttpResponseMessage PostInvoiceHeader(InvoiceHeader InvoiceHeader)
        {
            if (ModelState.IsValid)
            {
                InvoiceHeader.CreatedUserId = User.Identity.GetUserId();
                // The return value of Add is not used; the response carries InvoiceHeader, and its
                // Id as it stands after Add.
                new InvoiceHeaderMgt().Add(InvoiceHeader);

                var result = new DataSourceResult();
                result.Data = new[] { InvoiceHeader };
                result.Total = 1;

                var response = Request.CreateResponse(HttpStatusCode.Created, result);
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = InvoiceHeader.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }

        /// <summary>
        /// Edits the invoice; sent with Finalized set, it finalizes the invoice into stock lots.
        /// </summary>
        public InvoiceHeader PutInvoiceHeader(InvoiceHeader InvoiceHeader)
        {
            // The user id travels as a separate argument rather than on the header; no model-state
            // check runs before Update.
            return new InvoiceHeaderMgt().Update(InvoiceHeader, User.Identity.GetUserId());
        }
    }
}
