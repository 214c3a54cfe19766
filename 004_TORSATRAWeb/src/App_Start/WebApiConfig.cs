using System.Web.Http;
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
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional });

            // JSON only. Entities come back as EF proxies with navigations, so loops are cut and
            // lazy loads after the context is gone are skipped rather than failing the reply.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            var json = config.Formatters.JsonFormatter.SerializerSettings;
            json.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            json.Error = (sender, args) => args.ErrorContext.Handled =
                args.ErrorContext.Error is System.ObjectDisposedException || args.ErrorContext.Error.InnerException is System.ObjectDisposedException;
        }
    }
}
