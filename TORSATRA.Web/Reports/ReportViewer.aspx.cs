/*
 * Shows a server-side report in a Reporting Services viewer, set up from one encrypted
 * query-string value. Page_Load decrypts that value with ReportUtil.Decrypt, then sets the return
 * link and the title, and points the viewer at the report server and path. For six admin reports
 * it first checks the facility's module list, and it can hide the viewer and show a message
 * instead. On the first request it sets credentials and builds the report parameter list; on
 * postbacks it only registers a client resize script. Report server errors, whether caught in
 * Page_Load or passed to the ReportError handler, go through OnError, which stores the message in
 * session and redirects.
 */
namespace TORSATRA.Web.Reports
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using TORSATRA.Facade;
    using Microsoft.Reporting.WebForms;
    using TORSATRA.Web.Controllers.Shared;
    using System.Reflection;
    using MinoTia.Tracing;
    using TORSATRA.ServicesWrapper.Security;
    using TORSATRA.Facade.Data;
    using MinoTia.HL7.ITS;
    using TORSATRA.Web.App_GlobalResource;

    #endregion

    /// <summary>
    ///     ReportViewer.
    /// </summary>
    public class ReportViewer : System.Web.UI.Page
    {
        #region Controls

        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected HyperLink homeLink;
        protected HyperLink HyperLink1;
        protected HtmlGenericControl reportName;
        /// <summary>
        /// Page_Load treats any non-empty InnerHtml here, after the module check, as the signal to
        /// stop before credentials or parameters are set.
        /// </summary>
        protected HtmlGenericControl txtInactive;
        /// <summary>
        /// The Reporting Services viewer; Page_Load fills its ServerReport settings, and the module
        /// check may set its Visible flag to false.
        /// </summary>
        protected Microsoft.Reporting.WebForms.ReportViewer ReportViewerControl;
        protected ScriptManager scriptM;
        protected HyperLink facilityHomeLink;
        protected HyperLink iconsHomeLink;
        protected HyperLink informationHomeLink;

        #endregion

        #region Protected Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            // The start time is taken before the try so the finally block can pass it to
            // IWTrace.Exit and report the elapsed span.
            DateTime start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), start);
            }

            // The try/finally makes the exit trace run on every early return below, and also when
            // an exception leaves the method.
            try
            {
                facilityHomeLink.Text = App_GlobalResource.Strings.TORSATRA_Home;
                iconsHomeLink.Text = App_GlobalResource.Strings.IconLegend;
                informationHomeLink.Text = App_GlobalResource.Strings.Information;
                homeLink.Text = App_GlobalResource.Strings.ReturnToMainPage;
                // The home link defaults to the application root; it is replaced or hidden once
                // the decrypted parameters are read.
                homeLink.NavigateUrl = "~";
                // With no query string the page renders with only the localized link texts and an
                // unconfigured viewer.
                if (Request == null || Request.QueryString == null || Request.QueryString.Count == 0)
                {
                    return;
                }
                // Only the first query-string value is decrypted, whatever its key; other
                // query-string entries are read later only as fallback report parameter values.
                string encryptedParameter = Request.QueryString[0];
                if (string.IsNullOrEmpty(encryptedParameter))
                {
                    return;
                }
                ReportUtil parameters = ReportUtil.Decrypt(encryptedParameter);

                string returnPath = parameters.Parameters["ReturnPath"];
                string returnText = HttpContext.Current.Server.UrlDecode(parameters.Parameters["ReturnText"]);
                string title = HttpContext.Current.Server.UrlDecode(parameters.Parameters["Title"]);
                // The return link needs both a path and a text. For example, a non-empty
                // ReturnPath with an empty ReturnText still ends with the link hidden by the
                // second check.
                if (!string.IsNullOrEmpty(returnPath))
                {
                    homeLink.NavigateUrl = returnPath;
                }
                else
                {
                    homeLink.Visible = false;
                }
                if (!string.IsNullOrEmpty(returnText))
                {
                    homeLink.Text = returnText;
                }
                else
                {
                    homeLink.Visible = false;
                }
                if (!string.IsNullOrEmpty(title))
                {
                    // The title has already been URL-decoded above and is decoded again by the
                    // encoder; InnerText then HTML-encodes it when it renders.
                    AntiXssEncoder encoder = new AntiXssEncoder();
                    reportName.InnerText = encoder.Decode(title);
                }

                // new Uri throws on a null or malformed server URL, and nothing here catches it,
                // so the exception leaves Page_Load after the exit trace runs.
                ReportViewerControl.ServerReport.ReportServerUrl = new Uri(parameters.ReportServerUrl);
                ReportViewerControl.ServerReport.ReportPath = parameters.ReportPath;                

                // Admin reports that are hidden when the corresponding module is inactive
                if (parameters.ReportName == "Active Admission Orders Report" ||
                    parameters.ReportName == "Active Discharge Orders Report" ||
                    parameters.ReportName == "Antic Discharge Orders Report"  ||
                    parameters.ReportName == "Patients w/ Discharge Appointments"  ||
                    parameters.ReportName == "EMS Bed Status Report (Admin)" ||
                    parameters.ReportName == "Active Transfer Orders Report"
                    )
                {
                    // The module list is fetched for the current security domain and for the
                    // facility identified by an II built from that domain and the
                    // FacilityExtension parameter.
                    ISecurityFacade facade = SecurityFactory.Instance;
                    string domain = facade.GetCurrentDomain();
                    List<TORSATRA.Facade.Data.Module> modules = FacadeManager.ConfigurationInterface.GetModules(domain, 
                        new II(domain, parameters.Parameters["FacilityExtension"])).ToList();

                    // Each admin report maps to one module code; the viewer is hidden only when
                    // that module's CurrentlyInUse code equals "No", compared without regard to
                    // case, or when the facility's list has no such module. Any other value leaves
                    // the viewer as the markup set it.
                    switch (parameters.ReportName)
                    {
                        case "Active Admission Orders Report":
                            // Example: an ADM_ORD module whose CurrentlyInUse code is "NO" hides
                            // the viewer, "Yes" leaves it alone, and no ADM_ORD entry at all
                            // becomes "No" through the ?? and also hides it.
                            if ((modules.Where(a => a.Code.Equals("ADM_ORD", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The Admission Orders Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        case "Active Discharge Orders Report":
                            if ((modules.Where(a => a.Code.Equals("DISCH_ORD", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The Discharge Orders Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        case "Antic Discharge Orders Report":
                            if ((modules.Where(a => a.Code.Equals("ANTIC_DISCH", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The Anticipated Discharge Orders Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        case "Patients w/ Discharge Appointments":
                            if ((modules.Where(a => a.Code.Equals("DISCH_APP", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The Discharge Appointment Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        case "EMS Bed Status Report (Admin)":
                            if ((modules.Where(a => a.Code.Equals("BED_CLN", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The EMS Bed Cleaning Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        case "Active Transfer Orders Report":
                            if ((modules.Where(a => a.Code.Equals("TRSF_ORD", 
                                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No")
                                .Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtInactive.InnerHtml = "The Transfer Orders Module is currently inactivated.";
                                this.ReportViewerControl.Visible = false;
                            }
                            break;
                        default:
                            this.txtInactive.InnerHtml = string.Empty;
                            this.ReportViewerControl.Visible = true;
                            break;
                    }
                    
                }

                // Returning here skips GetParameters and SetParameters, so a report for an
                // inactive module never has credentials or parameters sent to the server.
                if (!string.IsNullOrEmpty(this.txtInactive.InnerHtml))
                    return;

                // Credentials and parameters are set only on the first request; a postback only
                // registers a client resize script.
                if (IsPostBack)
                {
                    // The comparison uses the URL-decoded title, not the encoder-decoded text
                    // shown in reportName.
                    if (title == "Audit Log Report")
                    {
                        ReportParameterInfoCollection reportParameters = null;                        
                            reportParameters = ReportViewerControl.ServerReport.GetParameters();
                            // The SelectReport parameter's first selected value is mapped to its
                            // valid-value label. For example, value "3" labelled "Admissions"
                            // registers ResizeFormPostBack('Admissions Report').
                            ReportParameterInfo selectedIcon = reportParameters.FirstOrDefault(p => String.Equals(p.Name, "SelectReport", StringComparison.InvariantCultureIgnoreCase));
                            if (selectedIcon != null && selectedIcon.Values.Count > 0)
                            {
                                string selectedReportName = selectedIcon.ValidValues.Where(a => a.Value == selectedIcon.Values[0]).Select(a => a.Label).FirstOrDefault();
                                if (!string.IsNullOrWhiteSpace(selectedReportName))
                                {
                                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "key", "ResizeFormPostBack('" + selectedReportName + " Report');", true);
                                }
                            }
                        
                    }
                    else
                    {
                        // Both branches use the key "key" with this page type, so only one resize
                        // script block is emitted per request.
                        ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "key", "ResizeForm();", true);
                    }
                }
                else
                {
                    // The three-argument credentials are used only when the decrypted domain is
                    // non-empty; otherwise only user name and password are passed.
                    ReportViewerControl.ServerReport.ReportServerCredentials = string.IsNullOrEmpty(parameters.Domain) ? new Reporting.CustomReportCredentials(parameters.UserName, parameters.Password) : new Reporting.CustomReportCredentials(parameters.UserName, parameters.Password, parameters.Domain); //If domain has a value or null

                    // The list is filled in order of priority: the hidden UserID, then decrypted
                    // values, then query-string values for names still missing, and finally
                    // ApplicationURL, which replaces any earlier entry.
                    List<ReportParameter> reportParameterList = new List<ReportParameter>();

                    ReportParameterInfoCollection reportParameters = null;
                    try
                    {
                        // GetParameters contacts the report server, so it sits inside the try that
                        // turns ReportServerException into a redirect through OnError.
                        reportParameters = ReportViewerControl.ServerReport.GetParameters();
                        // UserID is sent only if the report declares it; the false argument marks
                        // it as not visible in the parameter prompt area.
                        if (reportParameters.FirstOrDefault(p => String.Equals(p.Name, Strings.UserID, StringComparison.InvariantCultureIgnoreCase)) != null)
                            reportParameterList.Add(new ReportParameter(Strings.UserID, parameters.UserId, false));

                        // Each decrypted key, including ReturnPath, ReturnText and Title, is sent
                        // only when the report declares a parameter of that name, compared without
                        // regard to case.
                        foreach (string paramName in parameters.Parameters.Keys)
                        {
                            if (reportParameters.FirstOrDefault(p => String.Equals(p.Name, paramName, StringComparison.InvariantCultureIgnoreCase)) != null)
                                reportParameterList.Add(new ReportParameter(paramName, parameters.Parameters[paramName], true));
                        }

                        // A query-string value fills a declared parameter only when no decrypted
                        // value has already supplied it, so encrypted values win over same-named
                        // query-string entries.
                        foreach (ReportParameterInfo paramName in reportParameters)
                        {
                            if (reportParameters.FirstOrDefault(p => String.Equals(p.Name, paramName.Name, StringComparison.InvariantCultureIgnoreCase)) != null &&
                                Request.QueryString[paramName.Name] != null &&
                                !reportParameterList.Any(p => String.Equals(p.Name, paramName.Name, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                reportParameterList.Add(new ReportParameter(paramName.Name, Request.QueryString[paramName.Name], true));
                            }
                        }


                        if (reportParameters.FirstOrDefault(p => String.Equals(p.Name, Strings.ApplicationURL, StringComparison.InvariantCultureIgnoreCase)) != null)
                        {
                            string application_url = HttpContext.Current.Request.Url.ToString();
                            int position = application_url.IndexOf("/" + Strings.ReportsFolder);
                            // If the folder segment is not found, any ApplicationURL value already
                            // added from the decrypted or query-string parameters is kept as it
                            // is.
                            if (position > -1)
                            {
                                application_url = application_url.Substring(0, position);
                                // Earlier entries named ApplicationURL are removed first, so the
                                // report receives exactly one value, marked not visible.
                                reportParameterList.RemoveAll(p => String.Equals(p.Name, Strings.ApplicationURL, StringComparison.InvariantCultureIgnoreCase));
                                reportParameterList.Add(new ReportParameter(Strings.ApplicationURL, application_url, false));
                            }
                        }

                        // All collected values are sent in one call; declared parameters with no
                        // entry in the list are not set here.
                        ReportViewerControl.ServerReport.SetParameters(reportParameterList);
                    }
                    catch (ReportServerException ex)
                    {
                        // The error code and message are joined with a tab into the single string
                        // that OnError stores.
                        OnError(ex.ErrorCode + "\t" + ex.Message);
                    }
                }

            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        /// <summary>
        /// OnError stores the message in session under ReportsErrorMsg for the error page and
        /// redirects there. Response.Redirect ends the response, so no code after an OnError call
        /// in Page_Load runs, though finally blocks still do.
        /// </summary>
        protected void OnError(string message)
        {
            DateTime start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), start);
            }

            try
            {
                Session["ReportsErrorMsg"] = message;
                Response.Redirect("~/Reporting/ReportError.aspx");
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        /// <summary>
        /// Handles viewer errors only when the exception is nested at least two levels deep. In
        /// that case it marks the event handled and passes the message of the second-level inner
        /// exception to OnError. For shallower exceptions Handled is left unchanged, so the
        /// viewer's own error handling applies.
        /// </summary>
        protected void ReportViewerControl_ReportError(object sender, ReportErrorEventArgs e)
        {
            DateTime start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), start);
            }

            try
            {
                // Each InnerException link is checked for null before the chain is walked, so a
                // shallower exception never reaches OnError.
                if (e.Exception != null && e.Exception.InnerException != null && e.Exception.InnerException.InnerException != null)
                {
                    e.Handled = true;
                    OnError(e.Exception.InnerException.InnerException.Message);
                }
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        #endregion
    }
}
