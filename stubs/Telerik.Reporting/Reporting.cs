// Stand-in for Telerik Reporting's REST service (not served): the members the program's reports
// service uses. A report is found by its resolvers (a .trdx file in a folder, or a report type);
// its parameters are read from the definition. The stand-in renders no documents, so the document
// and resource calls answer that there is none.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Xml.Linq;
using Telerik.Reporting.Cache.Interfaces;
using Telerik.Reporting.Services.Engine;

namespace Telerik.Reporting.Cache.Interfaces
{
    /// <summary>Where the service keeps rendered documents.</summary>
    public interface IStorage
    {
    }
}

namespace Telerik.Reporting.Cache.File
{
    /// <summary>Rendered documents kept in files of the temporary folder.</summary>
    public class FileStorage : IStorage
    {
        public FileStorage()
        {
            Folder = Path.Combine(Path.GetTempPath(), "Telerik Reporting");
        }

        public string Folder { get; private set; }
    }
}

namespace Telerik.Reporting.Services.Engine
{
    /// <summary>Finds a report's definition by the name a client gives.</summary>
    public interface IReportResolver
    {
        XDocument Resolve(string report);
    }
}

namespace Telerik.Reporting.Services
{
    public class ReportServiceConfiguration
    {
        public string HostAppId { get; set; }
        public IStorage Storage { get; set; }
        public IReportResolver ReportResolver { get; set; }
    }
}

namespace Telerik.Reporting.Services.WebApi
{
    /// <summary>A resolver that asks the next one when it does not find the report.</summary>
    public abstract class ReportResolverBase : IReportResolver
    {
        IReportResolver fallback;

        public ReportResolverBase AddFallbackResolver(IReportResolver resolver)
        {
            fallback = resolver;
            return this;
        }

        public XDocument Resolve(string report)
        {
            return ResolveReport(report) ?? (fallback == null ? null : fallback.Resolve(report));
        }

        protected abstract XDocument ResolveReport(string report);
    }

    /// <summary>Reports as .trdx definition files of a folder.</summary>
    public class ReportFileResolver : ReportResolverBase
    {
        readonly string folder;

        public ReportFileResolver(string folder)
        {
            this.folder = folder;
        }

        protected override XDocument ResolveReport(string report)
        {
            var file = Path.Combine(folder, Path.GetFileName(report ?? string.Empty));
            return report != null && System.IO.File.Exists(file) ? XDocument.Load(file) : null;
        }
    }

    /// <summary>Reports as report classes by type name; the stand-in has no report classes.</summary>
    public class ReportTypeResolver : ReportResolverBase
    {
        protected override XDocument ResolveReport(string report)
        {
            return null;
        }
    }

    /// <summary>The report a client asks for.</summary>
    public class ClientReportSource
    {
        public string Report { get; set; }
    }

    /// <summary>The REST service of the HTML5 report viewer.</summary>
    public abstract class ReportsControllerBase : ApiController
    {
        public ReportServiceConfiguration ReportServiceConfiguration { get; set; }

        /// <summary>The report's parameters, by name, as its definition declares them.</summary>
        [HttpPost]
        public virtual HttpResponseMessage GetParameters(string clientID, [FromBody] ClientReportSource reportSource)
        {
            var report = reportSource == null ? null : reportSource.Report;
            var definition = ReportServiceConfiguration.ReportResolver.Resolve(report);
            if (definition == null)
            {
                return Request.CreateResponse(HttpStatusCode.NotFound, new { message = "The report '" + report + "' was not found." });
            }
            return Request.CreateResponse(HttpStatusCode.OK, definition.Descendants().Where(x => x.Name.LocalName == "ReportParameter").Select(x => new { name = (string)x.Attribute("Name") }).ToList());
        }

        public virtual HttpResponseMessage GetDocument(string clientID, string instanceID, string documentID)
        {
            return NoDocument(documentID);
        }

        public virtual HttpResponseMessage GetDocumentInfo(string clientID, string instanceID, string documentID)
        {
            return NoDocument(documentID);
        }

        public virtual HttpResponseMessage GetResource(string clientID, string instanceID, string documentID, string resourceID)
        {
            return NoDocument(documentID);
        }

        public virtual HttpResponseMessage GetResource(string folder, string resourceName)
        {
            return Request.CreateResponse(HttpStatusCode.NotFound, new { message = "There is no resource " + folder + "/" + resourceName + "." });
        }

        HttpResponseMessage NoDocument(string documentID)
        {
            return Request.CreateResponse(HttpStatusCode.NotFound, new { message = "There is no document " + documentID + ": this service renders none." });
        }
    }
}
