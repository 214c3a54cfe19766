/*
 * Web API endpoints for payment methods behind [Authorize]: a Kendo grid read, a plain list, a
 * single fetch and a create. Reads build new PaymentMethod objects from PaymentMethodMgt results
 * holding only Id, ShortName and FullName, so other properties reach the client at their defaults.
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
    public class PaymentMethodsController : ApiController
    {
        public DataSourceResult GetPaymentMethods([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // ToDataSourceResult applies the grid request's paging, sorting and filtering to the
            // projected rows.
            return new PaymentMethodMgt().GetAll().Select(x => new PaymentMethod
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName,
            }).ToDataSourceResult(request);
        }

        public List<PaymentMethod> GetAll()
        {
            return new PaymentMethodMgt().GetAll().Select(x => new PaymentMethod
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName,
            }).ToList();
        }

        public PaymentMethod GetPaymentMethod(int id)
        {
            PaymentMethod item = new PaymentMethodMgt().GetById(id);
            if (item == null)
            {
                // A missing id becomes a 404 response rather than a null body.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }

        public HttpResponseMessage PostPaymentMethod(PaymentMethod item)
        {
            if (ModelState.IsValid)
            {
                // The creator is taken from the authenticated identity, overriding any
                // CreatedUserId the client sent.
                item.CreatedUserId = User.Identity.GetUserId<string>();
                item = new PaymentMethodMgt().Add(item);
                var result = new DataSourceResult()
                {
                    Data = new[] { item },
                    Total = 1
                };

                var response = Request.CreateResponse(HttpStatusCode.Created, result);

                // Url.Link builds an absolute URL from the DefaultApi route for the Location
                // header of the 201 reply.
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
