/*
 * Shows a server report inside a ReportViewer, configured from an encrypted ReportUtil string
 * passed as the first query-string value. On the first load the page decrypts it and sets the
 * server URL, path, credentials, return link and title. It fills the report parameters from the
 * decrypted values, the query string and a computed application URL. When the user submits
 * parameters, the handler rebuilds that string with the chosen division and report type and
 * redirects back here, so the next first load applies them. Report server failures are stored in
 * session and sent to ReportError.aspx, which shows and clears them.
 */
using TORSATRA.Facade;
using TORSATRA.Web;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using TORSATRA.Web.Controllers.Shared;
using TORSATRA.Web.Reporting;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using StringsResources = TORSATRA.Web.App_GlobalResource.Strings;

namespace TORSATRA.Web.Reports
{
    public class EvacuationPatientReportViewer : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected HiddenField pageTitle;
        protected HyperLink homeLink;
        protected HyperLink HyperLink1;
        protected HtmlGenericControl reportName;
        protected Microsoft.Reporting.WebForms.ReportViewer ReportViewerControl;
        protected ScriptManager scriptM;
        protected HyperLink facilityHomeLink;
        protected HyperLink iconsHomeLink;
        protected HyperLink informationHomeLink;

        protected void Page_Load(object sender, EventArgs e)
        {
            facilityHomeLink.Text = StringsResources.TORSATRA_Home;
            iconsHomeLink.Text = StringsResources.IconLegend;
            informationHomeLink.Text = StringsResources.Information;
            homeLink.Text = StringsResources.ReturnToMainPage;
            homeLink.NavigateUrl = "~";

            if ((Request == null
              || Request.QueryString == null
              || Request.QueryString.Count == 0))
            {
                return;
            }

            // The report settings come from the first query-string value by position, not by key,
            // so that value must be the encrypted ReportUtil string.
            string reportString = Request.QueryString[0];
            if (string.IsNullOrEmpty(reportString))
            {
                return;
            }

            ReportUtil rUtil = ReportUtil.Decrypt(reportString);
            // The server URL is set on every request, postbacks included. Path, credentials and
            // parameters are set only on the first load.
            ReportViewerControl.ServerReport.ReportServerUrl = new Uri(rUtil.ReportServerUrl);

            if (IsPostBack)
            {
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "key", "ResizeForm();", true); // Resize for the postback

            }
            else
            {
                string returnPath = rUtil.Parameters["ReturnPath"];
                string returnText = HttpContext.Current.Server.UrlDecode(rUtil.Parameters["ReturnText"]);
                string title = HttpContext.Current.Server.UrlDecode(rUtil.Parameters["Title"]);
                string pageTitle = HttpContext.Current.Server.UrlDecode(rUtil.Parameters["PageTitle"]);

                if (!string.IsNullOrEmpty(pageTitle))
                {
                    this.pageTitle.Value = pageTitle;
                }
                
                // The return link shows only when both a return path and a return text were
                // supplied; if either is missing, the link is hidden.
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
                    AntiXssEncoder antiXSS = new AntiXssEncoder();
                    // InnerText is HTML-encoded when rendered, so the decoded title is shown as
                    // plain text.
                    reportName.InnerText = antiXSS.Decode(title);
                }
                ReportViewerControl.ServerReport.ReportPath = rUtil.ReportPath;
                // A domain is passed to the credentials only when the decrypted settings contain
                // one.
                ReportViewerControl.ServerReport.ReportServerCredentials = string.IsNullOrEmpty(rUtil.Domain) ? (IReportServerCredentials)new CustomReportCredentials(rUtil.UserName, rUtil.Password) : new CustomReportCredentials(rUtil.UserName, rUtil.Password, rUtil.Domain);

                List<ReportParameter> rParameters = new List<ReportParameter>();
                ReportParameterInfoCollection reportParamInfoCollection = null;
                try
                {
                    // GetParameters asks the report server which parameters the report declares.
                    // Each step below adds a value only for a declared name, compared ignoring
                    // case.
                    reportParamInfoCollection = (Microsoft.Reporting.WebForms.ReportParameterInfoCollection)((Microsoft.Reporting.WebForms.Report)(ReportViewerControl.ServerReport)).GetParameters();

                    if (reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, StringsResources.UserNameID, StringComparison.InvariantCultureIgnoreCase)) != null)
                    {
                        // The user id is sent hidden, through the false visible argument, so the
                        // viewer's prompt area does not show it.
                        rParameters.Add(new ReportParameter(StringsResources.UserNameID, rUtil.UserId, false));
                    }

                    // Decrypted values are added first, so when the same name also appears in the
                    // plain query string, the decrypted value wins.
                    foreach (string paramName in rUtil.Parameters.Keys)
                    {
                        if (reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, paramName, StringComparison.InvariantCultureIgnoreCase)) != null)
                        {
                            rParameters.Add(new ReportParameter(paramName, rUtil.Parameters[paramName], true));
                        }
                    }

                    foreach (ReportParameterInfo paramName in reportParamInfoCollection)
                    {
                        // Plain query-string values fill declared parameters that are not yet set.
                        // The application URL is excluded here because it is only computed below,
                        // never taken from the request.
                        if (reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, paramName.Name, StringComparison.InvariantCultureIgnoreCase)) != null && Request.QueryString[paramName.Name] != null
                            && !string.Equals(paramName.Name, StringsResources.ApplicationURL, StringComparison.InvariantCultureIgnoreCase)
                            && !rParameters.Any(r => string.Equals(r.Name, paramName.Name, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            rParameters.Add(new ReportParameter(paramName.Name, Request.QueryString[paramName.Name], true));
                        }
                    }

                    if (reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, StringsResources.ApplicationURL, StringComparison.InvariantCultureIgnoreCase)) != null)
                    {
                        string appUrl = HttpContext.Current.Request.Url.ToString();

                        // The application URL is the request URL cut just before "/" plus the
                        // reports folder name. For a folder named Reports, a request to
                        // .../app/Reports/EvacuationPatientReportViewer.aspx?x gives .../app. If
                        // the folder name is not in the URL, the parameter is not sent.
                        int appPositon = appUrl.IndexOf("/" + StringsResources.ReportsFolder);

                        if (appPositon > -1)
                        {
                            appUrl = appUrl.Substring(0, appPositon);

                            rParameters.Add(new ReportParameter(StringsResources.ApplicationURL, appUrl, false));
                        }
                    }

                    // All collected values go to the server in one call. A ReportServerException
                    // from this call or from GetParameters ends in OnError.
                    ReportViewerControl.ServerReport.SetParameters(rParameters);


                }
                catch (ReportServerException ex)
                {
                    OnError(ex.ErrorCode + "\t" + ex.Message);
                }
            }
        }

        protected void OnError(string message)
        {
            // The message travels in session because the redirect starts a new request;
            // ReportError.aspx reads it and then clears it.
            Session["ReportsErrorMsg"] = message;
            Response.Redirect("~/Reporting/ReportError.aspx");
        }

        protected void ReportViewerControl_ReportError(object sender, ReportErrorEventArgs e)
        {
            // Only errors nested at least two levels deep are taken over and redirected, reporting
            // the message of the exception two levels below the one raised. Any other error is
            // left for the viewer to display.
            if (e.Exception != null
              && e.Exception.InnerException != null
              && e.Exception.InnerException.InnerException != null)
            {
                e.Handled = true;
                OnError(e.Exception.InnerException.InnerException.Message);
            }
        }

        protected void Viewer_SubmittingParameters(object sender, ReportParametersEventArgs e)
        {
            // The same encrypted string is decrypted again so the new choices can be written into
            // it and re-encrypted.
            string reportString = Request.QueryString[0];
            if (string.IsNullOrEmpty(reportString))
            {
                return;
            }

            ReportUtil rUtil = ReportUtil.Decrypt(reportString);
            ReportViewerControl.ServerReport.ReportServerUrl = new Uri(rUtil.ReportServerUrl);


            ReportParameterInfoCollection reportParamInfoCollection = null;
            reportParamInfoCollection = ((Microsoft.Reporting.WebForms.Report)(ReportViewerControl.ServerReport)).GetParameters();
            var divisionIdParameter = reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, StringsResources.DivisionId, StringComparison.InvariantCultureIgnoreCase));
            var facilityCodeParameter = reportParamInfoCollection.FirstOrDefault(p => string.Equals(p.Name, StringsResources.FacilityCode, StringComparison.InvariantCultureIgnoreCase));

            string selectedDivisionId = e.Parameters[0].Values[0];// Need to lookup selected diision id which is used in printing report, because  viewer  doesn't return the display the parameter used when printing report.
            // The label shown for that division is looked up among the division parameter's valid
            // values, ignoring case, and it is null when no value matches.
            string divisionName = divisionIdParameter.ValidValues.Where(a => a.Value.Equals(selectedDivisionId, StringComparison.InvariantCultureIgnoreCase)).Select(a => a.Label).FirstOrDefault();
            // The second submitted parameter is read as the report type. Like the division at
            // index 0, this relies on the order of the report's parameters.
            string reportType = e.Parameters[1].Values[0].ToString();
            string reportTitle = string.Empty;
            // Each known type sets its own IS_*_REPORT flag to True, sets the other two to False
            // and sets REPORT_TYPE. The title joins facility code, type, the ReportFor text and
            // the division name with spaces: facility code F1, Manifest and division North give
            // "F1 Manifest <ReportFor> North". Any other type leaves the flags unchanged and the
            // title empty.
            switch (reportType)
            {
                case "Roster":
                    reportTitle = string.Format(@"{0} {1} {2} {3}", facilityCodeParameter.Values[0], "Roster", StringsResources.ReportFor, divisionName);
                    rUtil.Parameters["IS_ROSTER_REPORT"] = true.ToString();
                    rUtil.Parameters["IS_REGULATE_REPORT"] = false.ToString();
                    rUtil.Parameters["IS_MANIFEST_REPORT"] = false.ToString();
                    rUtil.Parameters["REPORT_TYPE"] = "Roster";
                    break;
                case "Regulate":
                    reportTitle = string.Format(@"{0} {1} {2} {3}", facilityCodeParameter.Values[0], "Regulate", StringsResources.ReportFor, divisionName);
                    rUtil.Parameters["IS_REGULATE_REPORT"] = true.ToString();
                    rUtil.Parameters["IS_ROSTER_REPORT"] = false.ToString();
                    rUtil.Parameters["IS_MANIFEST_REPORT"] = false.ToString();
                    rUtil.Parameters["REPORT_TYPE"] = "Regulate";
                    break;
                case "Manifest":
                    reportTitle = string.Format(@"{0} {1} {2} {3}", facilityCodeParameter.Values[0], "Manifest", StringsResources.ReportFor, divisionName);
                    rUtil.Parameters["IS_MANIFEST_REPORT"] = true.ToString();
                    rUtil.Parameters["IS_ROSTER_REPORT"] = false.ToString();
                    rUtil.Parameters["IS_REGULATE_REPORT"] = false.ToString();
                    rUtil.Parameters["REPORT_TYPE"] = "Manifest";
                    break;
            }

            rUtil.Parameters["DEFAULT_SELECTED_DIVISION_ID"] = selectedDivisionId;
            rUtil.Parameters["DIVISION_NAME"] = divisionName;
            rUtil.Parameters["Title"] = reportTitle;

            // Redirecting to this page with the re-encrypted settings makes the next load a first
            // load. That load passes the new flags and title to the report as decrypted
            // parameters, wherever the report declares them.
            string encrytedStringForParameters = ReportUtil.Encrypt(rUtil);
            Response.Redirect("EvacuationPatientReportViewer.aspx?" + encrytedStringForParameters);
        }
    }
}
