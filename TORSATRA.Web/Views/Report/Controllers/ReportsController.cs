/*
 * Hosts the Telerik Reporting REST service for signed-in users. One configuration is built in the
 * static constructor and shared by every controller instance. It keeps rendered data in file
 * storage and resolves reports first from files in the site's Reports folder, then by type. The
 * overridden actions only forward to the base service.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Telerik.Reporting.Cache.File;
using Telerik.Reporting.Services.Engine;
using Telerik.Reporting.Services.WebApi;
using Telerik.Reporting.Services;
using System.Net.Http.Headers;
using Telerik.Reporting.Cache.Interfaces;
using System.IO;

namespace TORSATRA.Web.Views.Report.Controllers
{
    [Authorize]
    public class ReportsController : ReportsControllerBase
    {
        private static ReportServiceConfiguration configurationInstance;

        /// <summary>
        /// Runs once, on first use of the type, and reads HttpContext.Current to map the site root,
        /// so it has to run while a request is in progress.
        /// </summary>
        static ReportsController()
        {
            var reportsPath = Path.Combine(HttpContext.Current.Server.MapPath("~/"), "Reports");
            // Create the ReportServiceConfiguration object.
            configurationInstance = new ReportServiceConfiguration
            {
                HostAppId = "Html5App", //The key used by the service to recognize this host
                Storage = new FileStorage(),
                ReportResolver = new ReportFileResolver(reportsPath)
                    .AddFallbackResolver(new ReportTypeResolver())
            };
        }

        public ReportsController()
        {
            // Every controller instance gets the shared configuration, so all requests use the
            // same storage and resolvers.
            this.ReportServiceConfiguration = configurationInstance;
        }

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
        }

        public override HttpResponseMessage GetDocument(string clientID, string instanceID, string documentID)
        {
            return base.GetDocument(clientID, instanceID, documentID);
        }

        public override HttpResponseMessage GetResource(string folder, string resourceName)
        {
            return base.GetResource(folder, resourceName);
        }

        public override HttpResponseMessage GetDocumentInfo(string clientID, string instanceID, string documentID)
        {
            return base.GetDocumentInfo(clientID, instanceID, documentID);
        }

        public override HttpResponseMessage GetParameters(string clientID, ClientReportSource reportSource)
        {
            return base.GetParameters(clientID, reportSource);
        }

        public override HttpResponseMessage GetResource(string clientID, string instanceID, string documentID, string resourceID)
        {
            return base.GetResource(clientID, instanceID, documentID, resourceID);
        }
    }
}
