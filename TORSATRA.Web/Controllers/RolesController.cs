/*
 * Web API endpoints for Role entities behind [Authorize]: Kendo grid reads of all roles or of
 * roles from GetAllNotMapped, a plain list, a single fetch by string id and a create. Each list
 * read copies only Id and Name into new Role objects.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRAMaster;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class RolesController : ApiController
    {
        public DataSourceResult GetRoles([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            return new RoleMgt().GetAll().Select(x => new Role
            {
                Id = x.Id,
                Name = x.Name
            }).ToDataSourceResult(request);
        }

        /// <summary>
        /// Roles come from RoleMgt.GetAllNotMapped for the given entityId and userId, then get the
        /// same Id and Name shape and the grid's paging, sorting and filtering.
        /// </summary>
        public DataSourceResult GetNonUserRoles([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request, int entityId, string userId)
        {
            return new RoleMgt().GetAllNotMapped(entityId, userId).Select(x => new Role
            {
                Id = x.Id,
                Name = x.Name
            }).ToDataSourceResult(request);
        }

        public List<Role> GetAll()
        {
            return new RoleMgt().GetAll().Select(x => new Role
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();
        }

        /// <summary>
        /// Role ids are strings here, so the route id is bound as a string.
        /// </summary>
        public Role GetRole(string id)
        {
            Role item = new RoleMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }

        public HttpResponseMessage PostRole(Role item)
        {
            if (ModelState.IsValid)
            {
                // Add's return value replaces item, so the response and the Location link use the
                // object RoleMgt hands back.
                item = new RoleMgt().Add(item);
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
                // A failed validation returns 400 with the ModelState errors and saves nothing.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
