/*
 * Opens the report pages over the report definitions under ReportServer/, with a new browser per
 * test that the constructor signs in as admin. Report links are built in two ways. Link encrypts a
 * ReportUtil holding the server URL, path, name, user and parameters. Local encrypts name-value
 * pairs with a profile salt, as the base controller does for query strings. The checks read the
 * parameters and rows the viewers render as HTML tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using TORSATRA.Web.Controllers;
using TORSATRA.Web.Controllers.Shared;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The report pages over the report server's stand-in (its definitions under ReportServer/):
    /// the viewer of the national and regional page's link, the evacuation report with its prompt,
    /// the error page, and the reports service.
    /// </summary>
    [Collection("web")]
    public class ReportPageTests
    {
        readonly WebApp app;
        readonly Browser browser;

        public ReportPageTests(WebApp app)
        {
            this.app = app;
            browser = new Browser(app);
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
        }

        /// <summary>A report link as the application makes them (with its key, in the tests' settings).</summary>
        static string Link(string page, string path, Dictionary<string, string> parameters, string name = "Evacuation")
        {
            // The encrypted ReportUtil is the whole query string after the page name, and the
            // viewer decrypts it to find the report and its parameters.
            return "Reports/" + page + "?" + ReportUtil.Encrypt(new ReportUtil { ReportServerUrl = "http://localhost/ReportServer", ReportPath = path, ReportName = name, UserId = "admin", Parameters = parameters });
        }

        [Fact]
        public void The_national_views_report_link_shows_the_report_with_its_parameters_and_return_link()
        {
            browser.Open("NationalAndRegional");
            // The viewer opened from the national page's link lists the parameters it passes,
            // UserID and the application's URL among them, and links back to that page.
            var report = browser.Open(browser.Link("Bed Availability Status Report"));
            Assert.Contains("<h2 id=\"reportName\">Bed Availability Status Report</h2>", report);
            Assert.Contains("<h3>/TORSATRA/BedAvailabilityStatusReport</h3>", report);
            Assert.Contains("<tr><td>UserID</td><td>admin</td></tr>", report);
            Assert.Contains("<tr><td>Title</td><td>Bed Availability Status Report</td></tr>", report);
            Assert.Contains("<tr><td>ApplicationURL</td><td>http://127.0.0.1:18080</td></tr>", report);
            Assert.Contains("NationalAndRegional\">Return to the national and regional page</a>", report);

            // an admin report whose module the facility does not list is hidden
            var orders = browser.Open(Link("ReportViewer.aspx", "/TORSATRA/BedAvailabilityStatusReport", new Dictionary<string, string>
            {
                { "ReturnPath", "/" }, { "ReturnText", "Home" }, { "Title", "Orders" }, { "FacilityExtension", "6f1c2a9e-3b4d-4e5f-8a7b-1c2d3e4f5a6b" },
            }, "Active Admission Orders Report"));
            Assert.Contains("The Admission Orders Module is currently inactivated.", orders);
        }

        [Fact]
        public void The_evacuation_report_reloads_with_the_title_of_the_division_and_type_submitted()
        {
            var link = Link("EvacuationPatientReportViewer.aspx", "/TORSATRA/EvacuationPatientReport", new Dictionary<string, string>
            {
                { "ReturnPath", "/SiteOptions" }, { "ReturnText", "Site options" }, { "Title", "Evacuation" }, { "PageTitle", "Evacuation" }, { "FacilityCode", "HQ" },
            });
            Assert.Contains("<select name=\"ReportViewerControl$ReportType\">", browser.Open(link));
            // Posts the viewer's form with a division and report type, as if the view button were
            // pressed. The reloaded title joins the facility code, the type and the division's
            // name.
            var reloaded = browser.Submit(link, browser.Form("form1", "ReportViewerControl$DivisionId=div-hq-2", "ReportViewerControl$ReportType=Manifest", "ReportViewerControl$view=1"));
            Assert.Contains("<h2 id=\"reportName\">HQ Manifest report for Outpatients</h2>", reloaded);
            Assert.Contains("<tr><td>DIVISION_NAME</td><td>Outpatients</td></tr>", reloaded);
        }

        [Fact]
        public void A_report_the_server_does_not_have_lands_on_the_error_page_once()
        {
            var error = browser.Open(Link("ReportViewer.aspx", "/TORSATRA/NoSuchReport", new Dictionary<string, string> { { "ReturnPath", "/" }, { "ReturnText", "Home" }, { "Title", "None" } }));
            // The server's error for the missing report is shown once: opening the error page
            // again no longer carries it.
            Assert.Contains("rsItemNotFound\tThe item '/TORSATRA/NoSuchReport' cannot be found.", error);
            Assert.DoesNotContain("rsItemNotFound", browser.Open("Reporting/ReportError.aspx"));
            // with no link, no report and no error
            Assert.Contains("Icon legend</a>", browser.Open("Reports/ReportViewer.aspx"));
            Assert.Contains("Icon legend</a>", browser.Open("Reports/EvacuationPatientReportViewer.aspx"));
        }

        /// <summary>The local report page of that kind, for clerk (whose stored profile carries its salt), with a token as the code makes it.</summary>
        static string Local(Browser clerk, string kind, params string[] parameters)
        {
            // Splits each "name=value" at its first "=" into a name and a value and encrypts them
            // with the salt "clerk:report-links". The report kind follows the token after "*".
            var token = BaseController.EncryptQueryString(parameters.Select(p => p.Substring(0, p.IndexOf('='))).ToArray(), parameters.Select(p => p.Substring(p.IndexOf('=') + 1)).ToArray(), "clerk:report-links");
            return clerk.Open("Reporting/LocalReportViewer.aspx?" + token + "*" + kind);
        }

        [Fact]
        public void The_local_reports_show_the_rows_their_choices_imply()
        {
            var clerk = new Browser(app);
            Assert.Equal(HttpStatusCode.Found, clerk.SignIn("clerk", "Clerk@123").StatusCode);
            // With no token, the local viewer shows no report data, only the page frame with its
            // legend link.
            Assert.DoesNotContain("report-data", clerk.Open("Reporting/LocalReportViewer.aspx"));
            Assert.Contains("Icon legend</a>", clerk.Page);

            // Whiteboard choices shared by the next two calls, which differ only in divisionId.
            string[] whiteboard = { "genderColorCode=Yes", "displayPTCode=Code", "sortBy=Staff/Attending (ascending)", "displayStaffAttending=Staff", "facilityCode=HQ" };
            var all = Local(clerk, "ww", whiteboard.Concat(new[] { "divisionId=" + System.Guid.Empty }).ToArray());
            Assert.Contains("<td>WARD 1 GENERAL</td><td>1-C</td><td>S6666</td><td>Male</td><td>Blue</td><td>Nurse Mala</td>", all);
            Assert.Matches("<td>1-C</td>.*<td>Isolation</td></tr>", all);
            // With the division div-hq-2, bed 1-C is left out, though the first call lists it.
            var outpatients = Local(clerk, "ww", whiteboard.Concat(new[] { "divisionId=div-hq-2" }).ToArray());
            Assert.Contains("<td>2-A</td><td>S1234</td><td>Female</td><td>Pink</td><td>Nurse Kumari</td>", outpatients);
            Assert.DoesNotContain("<td>1-C</td>", outpatients);

            // Fields and filters are "*"-separated; filtering Presenting Problem on "Diab" keeps
            // the diabetes patient and drops the other.
            var diabetes = Local(clerk, "bs", "displayFields=Presenting Problem*Room/Bed Assigned", "filterFields=Presenting Problem*Diab", "filterPatientName=", "filterGender=");
            Assert.Contains("<td>Silva, Anoma</td><td>Female</td>", diabetes);
            Assert.Contains("<td>Diabetes</td>", diabetes);
            Assert.DoesNotContain("Senaratne", diabetes);
            // a first filter that asks nothing of the removal is left out
            Assert.Contains("<td>Diabetes</td>", Local(clerk, "bs", "displayFields=Presenting Problem*Room/Bed Assigned", "filterFields=Removed From List****Presenting Problem*Diab", "filterPatientName=", "filterGender="));

            // Kind "wo" for one division with bed status OCCUPIED lists 1-C but not 1-A.
            var occupied = Local(clerk, "wo", "divisionId=c3d5e7f9-2a4b-4c6d-8e0f-1a3b5c7d9e2f", "bedStatusCode=OCCUPIED");
            Assert.Contains("<td>1-C</td>", occupied);
            Assert.DoesNotContain("<td>1-A</td>", occupied);

            // Kind "fd" with the current-diversions button shows "ICU full" and leaves out
            // "Flooding", which the all-diversions button includes.
            Assert.Contains("<td>ICU full</td>", Local(clerk, "fd", "currentButton=Current Diversions"));
            Assert.DoesNotContain("<td>Flooding</td>", clerk.Page);
            Assert.Contains("<td>Flooding</td>", Local(clerk, "fd", "currentButton=All Diversions"));
        }

        [Fact]
        public void The_reports_service_answers_for_a_report_it_does_not_have()
        {
            // The reports service answers a report it has no definition for with 404 and a message
            // that names the report.
            var answer = browser.Send(HttpMethod.Post, "api/Reports/GetParameters?clientID=c1", new StringContent("{\"Report\":\"Billing.trdx\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
            Assert.Contains("The report 'Billing.trdx' was not found.", browser.Text(answer));
        }
    }
}
