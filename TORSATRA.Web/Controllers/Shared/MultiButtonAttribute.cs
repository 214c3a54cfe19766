/*
 * Picks an action method when the request carries a field named after that method, so each submit
 * button on a shared form can route to its own action.
 */
using System.Web.Mvc;
using System.Reflection;
using MinoTia.Tracing;
using System;

namespace TORSATRA.Web.Controllers.Shared
{
    public class MultiButtonAttribute : ActionNameSelectorAttribute
    {
        public override bool IsValidName(ControllerContext controllerContext,
            string actionName, MethodInfo methodInfo)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                var request = controllerContext.RequestContext.HttpContext.Request;
                // The request indexer searches the query string, form, cookies and server
                // variables; a posted button named "Save" with any value makes the method Save
                // eligible, whatever actionName is.
                return (request[methodInfo.Name] != null);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(),
                        DateTime.UtcNow, start);
                }
            }
        }
    }
}
