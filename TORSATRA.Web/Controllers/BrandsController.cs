/*
 * Exposes brands over Web API to signed-in users. BrandMgt is the source for every read and for
 * the create. Reads copy Id, ShortName and FullName into new Brand objects, either for a Kendo
 * grid request or as a full list. POST stamps the caller's user id and saves the brand. It then
 * returns the object Add hands back, wrapped as a one-row DataSourceResult with a Location link.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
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
    public class BrandsController : ApiController
    {
        // GET: api/Brands
        public DataSourceResult GetBrands([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // No ordering is applied here, so rows keep BrandMgt's order until the grid request
            // sorts them.
            return new BrandMgt().GetAll()
                .Select(x => new Brand()
                {
                    Id = x.Id,
                    ShortName = x.ShortName,
                    FullName = x.FullName,
                })
                .ToDataSourceResult(request);
        }

        // /api/Brands
        public List<Brand> GetAll()
        {
            // Unpaged and unfiltered: every brand, with the same three fields as the grid read.
            return new BrandMgt().GetAll()
                .Select(x => new Brand()
                {
                    Id = x.Id,
                    ShortName = x.ShortName,
                    FullName = x.FullName,
                })
                .ToList();
        }

        // GET: api/Brands/5
        public Brand GetBrand(int id)
        {
            // Returns the stored entity unprojected; a null result becomes a 404 response.
            Brand Brand = new BrandMgt().GetById(id);
            if (Brand == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return Brand;
        }

        // POST: api/Brands
        public HttpResponseMessage PostBrand(Brand item)
        {
            if (ModelState.IsValid)
            {
                item.CreatedUserId = User.Identity.GetUserId();
                // The object Add returns replaces item, so the response body and Location header
                // reflect the saved state.
                item = new BrandMgt().Add(item);

                var result = new DataSourceResult();
                result.Data = new[] { item };
                result.Total = 1;

                var response = Request.CreateResponse(HttpStatusCode.Created, result);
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
