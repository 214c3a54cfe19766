/*
 * Web API over FunctionMgt for functions. It offers flat reads as a Kendo grid result or a plain
 * list, a single lookup that returns 404 when the id is unknown, and creation. It also offers
 * child lookups by parent id for a tree, optionally with a role's view, add, edit and delete
 * flags. Every read copies rows into new Function objects holding only the fields that action
 * needs.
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
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class FunctionsController : ApiController
    {
        [System.Web.Http.ActionName("GetFunctions")]
        public DataSourceResult GetFunctions([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // Only Id and Name are copied, and ToDataSourceResult then applies the request's
            // filter, sort and paging.
            return new FunctionMgt().GetAll().Select(x => new Function()
            {
                Id = x.Id,
                Name = x.Name,
            }).ToDataSourceResult(request);
        }

        [System.Web.Http.ActionName("GetAll")]
        public List<Function> GetAll()
        {
            return new FunctionMgt().GetAll().Select(x => new Function()
            {
                Id = x.Id,
                Name = x.Name,
            }).ToList();
        }

        [System.Web.Http.ActionName("GetFunction")]
        public Function GetFunction(int id)
        {
            // The object from GetById is returned as it is, and an unknown id becomes a 404.
            Function t = new FunctionMgt().GetById(id);
            if (t == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return t;
        }

        [System.Web.Http.ActionName("GetFunctionByParentId")]
        public List<Function> GetFunctionByParentId(int? id)
        {
            // A null id is passed to GetByParentId unchanged. Id and lowercase id are both copied,
            // along with hasChildren and ParentId, so a tree client can key each node and tell
            // whether it expands.
            var functions = new FunctionMgt().GetByParentId(id).Select(x => new Function()
            {
                Id = x.Id,
                id = x.id,
                Name = x.Name,
                hasChildren = x.hasChildren,
                ParentId = x.ParentId,
            }).ToList();

            if (functions == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return functions;
        }

        [System.Web.Http.ActionName("GetFunctionByParentIdRoleId")]
        public List<Function> GetFunctionByParentIdRoleId(int? id, string roleId)
        {
            // Copies the same node fields as GetFunctionByParentId, plus the four permission flags
            // that GetByParentIdRoleId reports for roleId.
            var functions = new FunctionMgt().GetByParentIdRoleId(id, roleId).Select(x => new Function()
            {
                Id = x.Id,
                id = x.id,
                Name = x.Name,
                hasChildren = x.hasChildren,
                ParentId = x.ParentId,
                hasView = x.hasView,
                hasAdd = x.hasAdd,
                hasEdit = x.hasEdit,
                hasDelete = x.hasDelete,
            }).ToList();

            if (functions == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return functions;
        }

        [System.Web.Http.ActionName("PostFunction")]
        public HttpResponseMessage PostFunction(Function item)
        {
            if (ModelState.IsValid)
            {
                // The creator id goes to Add as a separate argument instead of being set on the
                // item. The returned item supplies the Id used in the Location header.
                item = new FunctionMgt().Add(item, User.Identity.GetUserId());
                DataSourceResult dataSource = new DataSourceResult()
                {
                    Data = new Function[] { item },
                    Total = 1
                };
                HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Created, dataSource);
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                // A failed binding gets a 400 with the ModelState errors, and nothing is added.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
