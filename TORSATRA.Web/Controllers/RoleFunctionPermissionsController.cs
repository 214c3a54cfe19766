/*
 * Web API actions for posting or deleting role function permissions: each passes a
 * RoleFunctionPermissionsModel and the caller's user id to RoleFunctionPermissionMgt and returns
 * its boolean result.
 */
using System.Web.Http;
using TORSATRA.BL;
using Microsoft.AspNet.Identity;
using TORSATRA.Entity.Model;


namespace TORSATRA.Web.Controllers {

    public class RoleFunctionPermissionsController : ApiController
    {
        [HttpPost]
        [ActionName("PostRoleFunctionPermissions")]
        public bool PostRoleFunctionPermissions(RoleFunctionPermissionsModel model)
        {
            return new RoleFunctionPermissionMgt().PostRoleFunctionPermissions(model, User.Identity.GetUserId<string>());
        }

        /// <summary>
        /// The model arrives in the DELETE request body, bound the same way as in the POST.
        /// </summary>
        [HttpDelete]
        [ActionName("DeleteRoleFunctionPermissions")]
        public bool DeleteRoleFunctionPermissions(RoleFunctionPermissionsModel model)
        {
            return new RoleFunctionPermissionMgt().DeleteRoleFunctionPermissions(model, User.Identity.GetUserId<string>());
        }
    }
}
