using System.Web.Mvc;
using TORSATRA.Facade;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Lets the action run only when the signed-in user may read at the user's facility.
    /// </summary>
    public class ReadPermissionAuthFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var user = FacadeManager.UserInterface.GetProfile();
            if (!FacadeManager.UserInterface.CheckTORSATRAReadPermission(user, user.Facility.Id))
            {
                filterContext.Result = BaseController.UnauthorizedUrlRequestResult(filterContext.HttpContext);
            }
        }
    }

    /// <summary>
    /// Lets the action run only when the signed-in user may write at the user's facility.
    /// </summary>
    public class UpdatePermissionAuthFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var user = FacadeManager.UserInterface.GetProfile();
            if (!FacadeManager.UserInterface.CheckTORSATRAWritePermission(user, user.Facility.Id))
            {
                filterContext.Result = BaseController.UnauthorizedWriteRequestResult(user.Facility.Name);
            }
        }
    }
}
