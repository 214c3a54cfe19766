/*
 * Web API endpoints for a user's role assignments within one entity. A Kendo grid read lists them,
 * and a post maps a role to the user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.BL;
using System.Linq.Expressions;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class UserRolesController : ApiController
    {
        public DataSourceResult GetUserRoles([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int entityId, string userId)
        {
            List<UserRole> userRoles = new UserRoleMgt().GetByCompanyUserId(entityId, userId);

            // Only Id, EntityId, UserId and RoleId are copied, so any other property of the stored
            // assignment is left at its default.
            var result = userRoles.Select(x => new UserRole
            {
                Id = x.Id,
                EntityId = x.EntityId,
                UserId = x.UserId,
                RoleId = x.RoleId
            }
                            );
            return result.ToDataSourceResult(request);
        }

        /// <summary>
        /// On top of the class-level Authorize, only callers in the SAdmin role can create a
        /// mapping. The result is whatever UserRoleMgt.Map returns.
        /// </summary>
        [Authorize(Roles = "SAdmin")]
        public UserRole PostUserRole(int entityId, string userId, string roleId)
        {
            return new UserRoleMgt().Map(entityId,userId,roleId);
        }   
                
    }
}
