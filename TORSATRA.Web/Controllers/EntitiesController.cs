/*
 * Web API for the master list of entities. Grid reads, lookup and creation also require the SAdmin
 * role on top of the class-level sign-in requirement, while GetAll serves any signed-in user. Each
 * read copies Id, Name, DatabaseName and ConnectionString into a new Entity. Creation stamps the
 * caller's id and replies with a one-item DataSourceResult.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRAMaster;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class EntitiesController : ApiController
    {
        /// <summary>
        /// The method-level role and the class-level Authorize both apply, so a caller must be
        /// signed in and also be in SAdmin.
        /// </summary>
        [Authorize(Roles = "SAdmin")]
        public DataSourceResult GetEntities([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            return new EntityMgt().GetAll().Select(x => new TORSATRA.Entity.TORSATRAMaster.Entity()
            {
                Id = x.Id,
                Name = x.Name,
                DatabaseName = x.DatabaseName,
                ConnectionString = x.ConnectionString,
            }).ToDataSourceResult(request);
        }

        /// <summary>
        /// Web API picks this overload when an entityId value is supplied, and the result holds the
        /// one matching entity or none.
        /// </summary>
        [Authorize(Roles = "SAdmin")]
        public DataSourceResult GetEntities([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request, int entityId)
        {
            return new EntityMgt().GetAll().Where(x => x.Id == entityId).Select(x => new TORSATRA.Entity.TORSATRAMaster.Entity()
            {
                Id = x.Id,
                Name = x.Name,
                DatabaseName = x.DatabaseName,
                ConnectionString = x.ConnectionString,
            }).ToDataSourceResult(request);
        }

        /// <summary>
        /// The companies for the pages' company lists; the connection strings for SAdmin only.
        /// </summary>
        public List<TORSATRA.Entity.TORSATRAMaster.Entity> GetAll()
        {
            return new EntityMgt().GetAll().Select(x => new TORSATRA.Entity.TORSATRAMaster.Entity()
            {
                Id = x.Id,
                Name = x.Name,
                DatabaseName = x.DatabaseName,
                ConnectionString = User.IsInRole("SAdmin") ? x.ConnectionString : null,
            }).ToList();
        }

        [Authorize(Roles = "SAdmin")]
        public TORSATRA.Entity.TORSATRAMaster.Entity GetEntity(int id)
        {
            // The fetched entity is returned without the copy step, with every property it
            // carries, and an unknown id produces a 404.
            TORSATRA.Entity.TORSATRAMaster.Entity t = new EntityMgt().GetById(id);
            if (t == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return t;
        }

        [Authorize(Roles = "SAdmin")]
        public HttpResponseMessage PostEntity(TORSATRA.Entity.TORSATRAMaster.Entity item)
        {
            if (ModelState.IsValid)
            {
                // The creator is taken from the signed-in identity, replacing any posted value,
                // and an invalid model gets a 400 with ModelState and is not saved.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new EntityMgt().Add(item);
                DataSourceResult dataSource = new DataSourceResult()
                {
                    Data = new TORSATRA.Entity.TORSATRAMaster.Entity[] { item },
                    Total = 1
                };
                HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Created, dataSource);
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
