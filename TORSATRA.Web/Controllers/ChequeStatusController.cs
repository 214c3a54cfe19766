/*
 * Web API endpoints for cheque statuses behind [Authorize]: a Kendo grid read, a plain list, a
 * single fetch and a create. Each list read builds new ChequeStatu objects from ChequeStatusMgt
 * results that hold only Id, ShortName and FullName. The single fetch returns the object as
 * ChequeStatusMgt gives it. Create stamps the caller's user id before saving and replies in the
 * Kendo DataSourceResult shape.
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
    public class ChequeStatusController : ApiController
    {
        public DataSourceResult GetChequeStatus([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // ToDataSourceResult applies the request's paging, sorting and filtering to the
            // projected list.
            return new ChequeStatusMgt().GetAll().Select(x => new ChequeStatu
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName,
            }).ToDataSourceResult(request);
        }

        public List<ChequeStatu> GetAll()
        {
            return new ChequeStatusMgt().GetAll().Select(x => new ChequeStatu
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName,
            }).ToList();
        }

        public ChequeStatu GetChequeStatu(int id)
        {
            ChequeStatu item = new ChequeStatusMgt().GetById(id);
            if (item == null)
            {
                // Throwing HttpResponseException ends the request with a 404 instead of returning
                // null.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }

        public HttpResponseMessage PostChequeStatu(ChequeStatu item)
        {
            if (ModelState.IsValid)
            {
                item.CreatedUserId = User.Identity.GetUserId<string>();
                item = new ChequeStatusMgt().Add(item);
                // Wrapping the saved item with Total 1 lets a Kendo data source read back the row
                // as Add returned it.
                var result = new DataSourceResult()
                {
                    Data = new[] { item },
                    Total = 1
                };

                var response = Request.CreateResponse(HttpStatusCode.Created, result);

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
