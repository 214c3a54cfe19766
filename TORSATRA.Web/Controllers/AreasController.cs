/*
 * Web API endpoints for areas, all going through AreaMgt. List reads copy only Id, ShortName and
 * FullName into new Area objects, either paged and filtered by a Kendo DataSourceRequest or as a
 * plain list. A single read returns the stored entity or a 404. A post with a valid model stamps
 * the creator, adds the area and answers 201.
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
    public class AreasController : ApiController
    {
        public DataSourceResult GetAreas([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // Only these three fields are copied; every other Area property in the response keeps
            // its default value.
            return new AreaMgt().GetAll().Select(x => new Area
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName
            }).ToDataSourceResult(request);
        }
        public List<Area> GetAll()
        {
            return new AreaMgt().GetAll().Select(x => new Area
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName
            }).ToList();
        }
        public Area GetArea(int id)
        {
            Area item = new AreaMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostArea(Area item)
        {
            if (ModelState.IsValid)
            {
                // The creator id comes from the authenticated identity and overrides any value the
                // client posted.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new AreaMgt().Add(item);
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult() { Data = new[] { item }, Total = 1 });
                // The Location URI is built from the DefaultApi route using the Id of the record
                // that Add returned.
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
