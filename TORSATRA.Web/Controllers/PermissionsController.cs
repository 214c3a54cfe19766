/*
 * Web API endpoints for Permission entities from the TORSATRAMaster namespace behind [Authorize]:
 * a Kendo grid read, a plain list, a single fetch and a create. The grid read copies Id, Name and
 * fa_Class into new objects. GetAll copies only Id and Name, so fa_Class stays at its default
 * there.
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
    public class PermissionsController : ApiController
    {
        public DataSourceResult GetPermissions([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // ToDataSourceResult pages, sorts and filters the projected rows as the grid request
            // asks.
            return new PermissionMgt().GetAll().Select(x => new Entity.TORSATRAMaster.Permission
            {
                Id = x.Id,
                Name = x.Name,
                fa_Class = x.fa_Class,
            }).ToDataSourceResult(request);
        }

        public List<Entity.TORSATRAMaster.Permission> GetAll()
        {
            return new PermissionMgt().GetAll().Select(x => new Entity.TORSATRAMaster.Permission
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();
        }

        public Entity.TORSATRAMaster.Permission GetPermission(int id)
        {
            Entity.TORSATRAMaster.Permission item = new PermissionMgt().GetById(id);
            if (item == null)
            {
                // An unknown id ends the request with 404 through HttpResponseException.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }

        public HttpResponseMessage PostPermission(Entity.TORSATRAMaster.Permission item)
        {
            if (ModelState.IsValid)
            {
                item = new PermissionMgt().Add(item);
                // The saved item goes back with Total 1 in DataSourceResult form so a Kendo data
                // source can read it as the created row.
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
                // Validation failures return 400 carrying the ModelState errors.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
