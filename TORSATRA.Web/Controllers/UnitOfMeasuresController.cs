/*
 * Web API endpoints for units of measure, built on UnitOfMeasureMgt in the same shape as the area
 * endpoints. Reads copy only Id, ShortName and FullName into new objects, either paged and
 * filtered by a Kendo DataSourceRequest or as a plain list. A single read returns the stored
 * record or a 404. A valid post stamps the creator, adds the record and returns 201 with it inside
 * a one-item DataSourceResult.
 */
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
using TORSATRA.BL;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class UnitOfMeasuresController : ApiController
    {
        public DataSourceResult GetUnitOfMeasures([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            return new UnitOfMeasureMgt().GetAll().Select(x => new UnitOfMeasure
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName
            }).ToDataSourceResult(request);
        }
        public List<UnitOfMeasure> GetAll()
        {
            return new UnitOfMeasureMgt().GetAll().Select(x => new UnitOfMeasure
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName
            }).ToList();
        }
        public UnitOfMeasure GetUnitOfMeasure(int id)
        {
            UnitOfMeasure item = new UnitOfMeasureMgt().GetById(id);
            if (item == null)
            {
                // A null from GetById becomes a 404. The thrown HttpResponseException is sent as
                // the response instead of a return value.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostUnitOfMeasure(UnitOfMeasure item)
        {
            if (ModelState.IsValid)
            {
                // The creator is always taken from the signed-in user, whatever the client posted.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new UnitOfMeasureMgt().Add(item);
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult() { Data = new[] { item }, Total = 1 });
                // Location is built after Add, so it uses the Id on the record that Add returned.
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
