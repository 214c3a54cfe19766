// Stand-in for MVC Futures' typed redirects (not served): the action, its controller and its
// arguments are read from the call the expression writes.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Web.Routing;

namespace Microsoft.Web.Mvc
{
    public static class ControllerExtensions
    {
        /// <summary>Redirects to an action of the same controller, e.g. <c>act => act.Index()</c>.</summary>
        public static RedirectToRouteResult RedirectToAction<T>(this T controller, Expression<Action<T>> action) where T : Controller
        {
            return Redirect(action);
        }

        /// <summary>Redirects to an action of another controller.</summary>
        public static RedirectToRouteResult RedirectToAction<T>(this Controller controller, Expression<Action<T>> action) where T : Controller
        {
            return Redirect(action);
        }

        static RedirectToRouteResult Redirect<T>(Expression<Action<T>> action)
        {
            var call = action.Body as MethodCallExpression;
            if (call == null)
            {
                throw new ArgumentException("The expression must call an action of " + typeof(T).Name, "action");
            }
            var name = typeof(T).Name;
            var values = new RouteValueDictionary
            {
                { "controller", name.EndsWith("Controller") ? name.Substring(0, name.Length - "Controller".Length) : name },
                { "action", call.Method.Name },
            };
            var parameters = call.Method.GetParameters();
            foreach (var argument in call.Arguments.Select((a, i) => new { Name = parameters[i].Name, Value = Expression.Lambda(a).Compile().DynamicInvoke() }))
            {
                if (argument.Value != null)
                {
                    values[argument.Name] = argument.Value;
                }
            }
            return new RedirectToRouteResult(values);
        }
    }
}
