/*
 * Web API endpoints for cheques behind [Authorize]: Kendo grid reads of all cheques or of one
 * customer's, a plain list, a single fetch and a create. The list reads copy nine fields from each
 * ChequeMgt result into new Cheque objects, so any other property goes out at its default. The
 * single fetch returns the object as ChequeMgt gives it. Create stamps the caller's user id, saves
 * through ChequeMgt.Add and answers 201 with the saved row in DataSourceResult form and a Location
 * link.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class ChequesController : ApiController
    {
        public DataSourceResult GetCheques([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // Sorting by ChequeDate descending before ToDataSourceResult gives newest-first rows
            // when the grid sends no sort of its own.
            return new ChequeMgt().GetAll().Select(x => new Cheque
            {
                Id = x.Id,
                Bank = x.Bank,
                Branch = x.Branch,
                Number = x.Number,
                ChequeDate = x.ChequeDate,
                Amount = x.Amount,
                CustomerId = x.CustomerId,
                ChequeStatusId = x.ChequeStatusId,
                UtilizedAmount = x.UtilizedAmount
            }).OrderByDescending(x => x.ChequeDate).ToDataSourceResult(request);
        }

        /// <summary>
        /// Web API selects this overload when the request also carries customerId; the rows come
        /// from GetByCustomerId but are shaped and ordered as above.
        /// </summary>
        public DataSourceResult GetCheques([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request, int customerId)
        {
            return new ChequeMgt().GetByCustomerId(customerId).Select(x => new Cheque
            {
                Id = x.Id,
                Bank = x.Bank,
                Branch = x.Branch,
                Number = x.Number,
                ChequeDate = x.ChequeDate,
                Amount = x.Amount,
                CustomerId = x.CustomerId,
                ChequeStatusId = x.ChequeStatusId,
                UtilizedAmount = x.UtilizedAmount
            }).OrderByDescending(x => x.ChequeDate).ToDataSourceResult(request);
        }

        public List<Cheque> GetAll()
        {
            // Unlike the grid reads, this list is returned in whatever order ChequeMgt.GetAll
            // yields.
            return new ChequeMgt().GetAll().Select(x => new Cheque
            {
                Id = x.Id,
                Bank = x.Bank,
                Branch = x.Branch,
                Number = x.Number,
                ChequeDate = x.ChequeDate,
                Amount = x.Amount,
                CustomerId = x.CustomerId,
                ChequeStatusId = x.ChequeStatusId,
                UtilizedAmount = x.UtilizedAmount
            }).ToList();
        }

        public Cheque GetCheque(int id)
        {
            Cheque item = new ChequeMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }

        public HttpResponseMessage PostCheque(Cheque item)
        {
            // Invalid input skips the save and returns 400 with the ModelState errors.
            if (ModelState.IsValid)
            {
                item.CreatedUserId = User.Identity.GetUserId<string>();
                item = new ChequeMgt().Add(item);
                var result = new DataSourceResult()
                {
                    Data = new[] { item },
                    Total = 1
                };

                var response = Request.CreateResponse(HttpStatusCode.Created, result);

                // The Location header points at the DefaultApi route with the saved item's Id.
                string uri = Url.Link("DefaultApi", new { id = item.Id });
                response.Headers.Location = new System.Uri(uri);
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
