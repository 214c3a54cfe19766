/*
 * Serves categories over an authorized Web API. Both read endpoints copy each record from
 * CategoryMgt into a new Category that carries only Id, ShortName and FullName: one shapes the
 * result for a Kendo grid request and the other returns a plain list. Lookup by id returns the
 * stored record or a 404. Creation stamps the caller's user id, saves through CategoryMgt and
 * answers 201 with the saved row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class CategoriesController : ApiController
    {
        public DataSourceResult GetCategories([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // The grid request's paging, sorting and filtering act on the projected objects, so
            // only Id, ShortName and FullName hold real values to filter or sort on.
            return new CategoryMgt().GetAll().Select(x => new Category { Id = x.Id, ShortName = x.ShortName, FullName = x.FullName }).ToDataSourceResult(request);
        }
        public List<Category> GetAll()
        {
            return new CategoryMgt().GetAll().Select(x => new Category { Id = x.Id, ShortName = x.ShortName, FullName = x.FullName }).ToList();
        }
        public Category GetCategoryById(int id)
        {
            var item = new CategoryMgt().GetById(id);
            if (item == null)
            {
                // A missing id becomes a 404 response rather than a null body.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostCategory(Category item)
        {
            if (ModelState.IsValid)
            {
                // The creator is always taken from the signed-in identity, replacing any value the
                // client posted.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new CategoryMgt().Add(item);
                // The saved entity, now carrying its assigned Id, is wrapped as a one-row
                // DataSourceResult so a Kendo data source create call gets the new row back.
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult { Data = new[] { item }, Total = 1 });
                response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                // An invalid model is answered with 400 and the ModelState errors.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
