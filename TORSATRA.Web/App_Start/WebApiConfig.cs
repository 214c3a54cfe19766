using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using Newtonsoft.Json;

namespace TORSATRA.Web
{
    public static class WebApiConfig
    {
        /// <summary>
        /// One route that names the action, since most controllers have several GETs; the
        /// controllers build their Location headers from it by name.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }).RouteHandler = new SessionRouteHandler();

            // JSON only. Entities come back as EF proxies with navigations, so loops are cut and
            // lazy loads after the context is gone are skipped rather than failing the reply.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            var json = config.Formatters.JsonFormatter.SerializerSettings;
            json.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            json.Error = (sender, args) => args.ErrorContext.Handled =
                args.ErrorContext.Error is System.ObjectDisposedException || args.ErrorContext.Error.InnerException is System.ObjectDisposedException;
        }
    }

    /// <summary>
    /// Web API requests get the session: the tenant context reads the chosen company from it.
    /// </summary>
    public class SessionRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new SessionControllerHandler(requestContext.RouteData);
        }
    }

    public class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionControllerHandler(RouteData routeData) : base(routeData)
        {
        }
    }
}
