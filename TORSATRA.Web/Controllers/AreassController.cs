/*
 * Web API endpoints over the tenant database's Areas set, shaped for a Kendo grid. GetAreas
 * projects all areas and lets Kendo apply the request's paging, sorting and filtering; GetArea
 * looks one up by key; PostArea inserts a validated area and returns it as a one-row grid result.
 * One context per controller instance is shared by every action and released in Dispose.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;

namespace TORSATRA.Web.Controllers
{
    public class AreassController : ApiController
    {
        private TORSATRATenantEntities db = new TORSATRATenantEntities();

        public DataSourceResult GetAreas([ModelBinderAttribute(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // ToList loads the whole table before Select and ToDataSourceResult run, so filtering
            // and paging happen in memory rather than in the database query.
            return db.Areas.ToList().Select(x => new Area()
            {
                Id = x.Id,
                ShortName = x.ShortName,
                FullName = x.FullName,
                FromDate = x.FromDate,
                ThruDate = x.ThruDate
            }).ToDataSourceResult(request);
        }

        public Area GetArea(int id)
        {
            Area area = db.Areas.Find(id);
            if (area == null)
            {
                // An unknown id becomes a 404 response rather than a null body.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return area;
        }

        /// <summary>
        /// Saves the submitted area and wraps it in a one-item DataSourceResult so the grid can read
        /// it back.
        /// </summary>
        public HttpResponseMessage PostArea(Area area)
        {
            if (ModelState.IsValid)
            {
                db.Areas.Add(area);
                db.SaveChanges();
                DataSourceResult result = new DataSourceResult()
                {
                    Data = new Area[1] { area },
                    Total = 1
                };

                HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Created, result);

                // Built after SaveChanges, through the DefaultApi route, from the saved area's Id.
                response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = area.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
