// Stand-in for the Reporting Services viewer control (Microsoft.Reporting.WebForms, not served).
// A report is its definition (RDL): a server report's lies under ReportServer/ beside this assembly
// by its path, a local report's at its file path. The viewer renders, as plain HTML, the report's
// path, a prompt for its visible parameters, the parameters set and a local report's data sources'
// rows; a report without a definition raises ReportError, and a viewer with no report shows nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public class ReportViewer : WebControl
    {
        public ReportViewer()
        {
            ServerReport = new ServerReport(this);
            LocalReport = new LocalReport(this);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        public ServerReport ServerReport { get; private set; }
        public LocalReport LocalReport { get; private set; }
        public ProcessingMode ProcessingMode
        {
            get { return (ProcessingMode)(ViewState["ProcessingMode"] ?? ProcessingMode.Remote); }
            set { ViewState["ProcessingMode"] = value; }
        }

        public event EventHandler<ReportErrorEventArgs> ReportError;
        public event ReportParametersEventHandler SubmittingParameters;

        internal Report Report
        {
            get { return ProcessingMode == ProcessingMode.Local ? (Report)LocalReport : ServerReport; }
        }

        internal string State(string key)
        {
            return (string)ViewState[key];
        }

        internal void State(string key, string value)
        {
            ViewState[key] = value;
        }

        /// <summary>The prompt's "View Report" posts the visible parameters' values.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page.IsPostBack && Page.Request.Form[UniqueID + "$view"] != null && SubmittingParameters != null)
            {
                var parameters = new ReportParameterCollection();
                foreach (var info in Report.GetParameters().Where(p => p.Visible))
                {
                    parameters.Add(new ReportParameter(info.Name, Page.Request.Form[UniqueID + "$" + info.Name], true));
                }
                SubmittingParameters(this, new ReportParametersEventArgs(parameters));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Report.Definition == null && !string.IsNullOrEmpty(Report.Name))
            {
                var args = new ReportErrorEventArgs(new Exception("An error occurred during report processing.",
                    new ReportServerException("The report " + Report.Name + " cannot be processed.", "rsItemNotFound", new FileNotFoundException("The report definition " + Report.Name + " was not found."))));
                if (ReportError != null)
                {
                    ReportError(this, args);
                }
                error = args.Handled ? null : args.Exception.InnerException.InnerException.Message;
            }
        }

        string error;

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(Report.Name))
            {
                return;
            }
            writer.Write("<h3>" + HttpUtility.HtmlEncode(Report.Name) + "</h3>");
            if (error != null || Report.Definition == null)
            {
                writer.Write("<p class=\"error\">" + HttpUtility.HtmlEncode(error) + "</p>");
                return;
            }
            var parameters = Report.GetParameters();
            var prompts = parameters.Where(p => p.Visible).ToList();
            if (prompts.Count > 0)
            {
                writer.Write("<p class=\"report-prompt\">");
                foreach (var p in prompts)
                {
                    var name = UniqueID + "$" + p.Name;
                    var value = p.Values.Count > 0 ? p.Values[0] : null;
                    writer.Write("<label>" + HttpUtility.HtmlEncode(p.Prompt) + " ");
                    if (p.ValidValues.Count > 0)
                    {
                        writer.Write("<select name=\"" + name + "\">" + string.Concat(p.ValidValues.Select(v => "<option value=\"" + HttpUtility.HtmlAttributeEncode(v.Value) + "\"" + (v.Value == value ? " selected" : "") + ">" + HttpUtility.HtmlEncode(v.Label) + "</option>")) + "</select>");
                    }
                    else
                    {
                        writer.Write("<input name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" />");
                    }
                    writer.Write("</label> ");
                }
                writer.Write("<button type=\"submit\" name=\"" + UniqueID + "$view\" value=\"1\">View Report</button></p>");
            }
            writer.Write("<table class=\"report-parameters\"><tr><th>Parameter</th><th>Value</th></tr>");
            foreach (var p in parameters.Where(p => p.Values.Count > 0))
            {
                writer.Write("<tr><td>" + HttpUtility.HtmlEncode(p.Name) + "</td><td>" + HttpUtility.HtmlEncode(string.Join(", ", p.Values)) + "</td></tr>");
            }
            writer.Write("</table>");
            // This stub writes each local data source as a plain table of its items' public
            // properties, one column per property, and does not lay the data out by the report
            // definition as the real viewer does.
            if (ProcessingMode == ProcessingMode.Local)
            {
                foreach (var source in LocalReport.DataSources)
                {
                    Render(writer, source);
                }
            }
        }

        /// <summary>A data source's rows, a column a public property of its items.</summary>
        static void Render(HtmlTextWriter writer, ReportDataSource source)
        {
            var rows = ((source.Value as IEnumerable) ?? new object[0]).Cast<object>().ToList();
            var columns = rows.Count == 0 ? new System.Reflection.PropertyInfo[0] : rows[0].GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0).ToArray();
            writer.Write("<table class=\"report-data\" id=\"" + HttpUtility.HtmlAttributeEncode(source.Name) + "\"><tr>" + string.Concat(columns.Select(c => "<th>" + c.Name + "</th>")) + "</tr>");
            foreach (var row in rows)
            {
                writer.Write("<tr>" + string.Concat(columns.Select(c => "<td>" + HttpUtility.HtmlEncode(Convert.ToString(c.GetValue(row))) + "</td>")) + "</tr>");
            }
            writer.Write("</table>");
        }
    }

    public enum ProcessingMode
    {
        Local,
        Remote,
    }

    /// <summary>A report: its definition's parameters, and the values set, kept by the viewer.</summary>
    public abstract class Report
    {
        readonly string prefix;
        internal readonly ReportViewer Viewer;

        protected Report(ReportViewer viewer, string prefix)
        {
            Viewer = viewer;
            this.prefix = prefix;
        }

        public string ReportPath
        {
            get { return Viewer.State(prefix + "Path"); }
            set { Viewer.State(prefix + "Path", value); }
        }

        internal abstract string DefinitionFile { get; }

        internal virtual string Name
        {
            get { return ReportPath; }
        }

        internal XDocument Definition
        {
            get { return DefinitionFile != null && File.Exists(DefinitionFile) ? XDocument.Load(DefinitionFile) : null; }
        }

        /// <summary>The report's parameters, with the values set; the report server's refusal when it has no such report.</summary>
        public ReportParameterInfoCollection GetParameters()
        {
            var definition = Definition;
            if (definition == null)
            {
                throw new ReportServerException("The item '" + Name + "' cannot be found.", "rsItemNotFound", null);
            }
            var values = Values();
            return new ReportParameterInfoCollection(definition.Descendants().Where(x => x.Name.LocalName == "ReportParameter").Select(x => new ReportParameterInfo
            {
                Name = (string)x.Attribute("Name"),
                Prompt = Child(x, "Prompt"),
                Visible = Child(x, "Hidden") != "true" && Child(x, "Prompt") != null,
                Values = values.ContainsKey((string)x.Attribute("Name")) ? values[(string)x.Attribute("Name")] : new List<string>(),
                ValidValues = x.Descendants().Where(v => v.Name.LocalName == "ParameterValue").Select(v => new ValidValue(Child(v, "Label") ?? Child(v, "Value"), Child(v, "Value"))).ToList(),
            }).ToList());
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            var values = Values();
            foreach (var parameter in parameters)
            {
                values[parameter.Name] = parameter.Values.Cast<string>().ToList();
            }
            Viewer.State(prefix + "Parameters", string.Join("&", values.Select(x => HttpUtility.UrlEncode(x.Key) + "=" + string.Join(",", x.Value.Select(HttpUtility.UrlEncode)))));
        }

        Dictionary<string, List<string>> Values()
        {
            var state = Viewer.State(prefix + "Parameters");
            return string.IsNullOrEmpty(state) ? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
                : state.Split('&').Select(x => x.Split('=')).ToDictionary(x => HttpUtility.UrlDecode(x[0]), x => x[1].Split(',').Select(HttpUtility.UrlDecode).ToList(), StringComparer.OrdinalIgnoreCase);
        }

        static string Child(XElement element, string name)
        {
            return element.Elements().Where(x => x.Name.LocalName == name).Select(x => x.Value).FirstOrDefault();
        }
    }

    /// <summary>A report of the report server; this stand-in's server keeps its definitions under ReportServer/.</summary>
    public class ServerReport : Report
    {
        internal ServerReport(ReportViewer viewer) : base(viewer, "Server")
        {
        }

        /// <summary>
        /// ReportServerUrl and ReportServerCredentials are stored but never read in this stub,
        /// which takes the definition from the ReportServer folder beside the assembly; the real
        /// ServerReport fetches the report from the report server at ReportServerUrl and signs in
        /// with those credentials.
        /// </summary>
        public Uri ReportServerUrl { get; set; }
        public IReportServerCredentials ReportServerCredentials { get; set; }

        internal override string DefinitionFile
        {
            get
            {
                return string.IsNullOrEmpty(ReportPath) ? null
                    : Path.Combine(Path.GetDirectoryName(typeof(ServerReport).Assembly.Location), "ReportServer", ReportPath.Trim('/').Replace('/', Path.DirectorySeparatorChar) + ".rdl");
            }
        }
    }

    /// <summary>A report processed here from its definition file and the data sources given.</summary>
    public class LocalReport : Report
    {
        internal LocalReport(ReportViewer viewer) : base(viewer, "Local")
        {
            DataSources = new ReportDataSourceCollection();
        }

        public ReportDataSourceCollection DataSources { get; private set; }

        internal override string DefinitionFile
        {
            get { return string.IsNullOrEmpty(ReportPath) ? null : ReportPath.Replace('\\', Path.DirectorySeparatorChar); }
        }

        internal override string Name
        {
            get { return ReportPath == null ? null : Path.GetFileNameWithoutExtension(DefinitionFile); }
        }

        /// <summary>The definitions run in this process: there is no sandbox to set up.</summary>
        public void SetBasePermissionsForSandboxAppDomain(PermissionSet permissions)
        {
        }

        /// <summary>The data is read when the viewer renders.</summary>
        public void Refresh()
        {
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value, bool visible)
        {
            Name = name;
            Values = new StringCollection { value };
            Visible = visible;
        }

        public string Name { get; set; }
        public StringCollection Values { get; private set; }
        public bool Visible { get; set; }
    }

    public class ReportParameterCollection : Collection<ReportParameter>
    {
    }

    public class ReportParameterInfo
    {
        public string Name { get; internal set; }
        public string Prompt { get; internal set; }
        public bool Visible { get; internal set; }
        public IList<string> Values { get; internal set; }
        public IList<ValidValue> ValidValues { get; internal set; }
    }

    public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
    {
        public ReportParameterInfoCollection(IList<ReportParameterInfo> list) : base(list)
        {
        }
    }

    public class ValidValue
    {
        public ValidValue(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>How the viewer signs in to the report server.</summary>
    public interface IReportServerCredentials
    {
        ICredentials NetworkCredentials { get; }
    }

    /// <summary>The report server's refusal, with its error code (such as rsItemNotFound).</summary>
    public class ReportServerException : Exception
    {
        public ReportServerException(string message, string errorCode, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }

    public class ReportErrorEventArgs : EventArgs
    {
        public ReportErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class ReportParametersEventArgs : EventArgs
    {
        public ReportParametersEventArgs(ReportParameterCollection parameters)
        {
            Parameters = parameters;
        }

        public ReportParameterCollection Parameters { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void ReportParametersEventHandler(object sender, ReportParametersEventArgs e);
}
