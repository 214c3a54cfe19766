/*
 * Drives the VistA integration pages through a signed-in Browser on the shared web application:
 * site connections, schedulers, data categories with on-demand runs, and the audit of runs. The
 * site ids are fixed constants that the posts use. Several tests read values back from the page
 * they posted to, such as a hidden calendar id or a site's index in the audit form, and post them
 * on. On-demand runs are only queued here, which the audit shows through their Queued status.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The VistA integration pages: site connections, schedulers, data categories with on-demand
    /// runs, and the audit of the job log (the VistA host is the stand-in's: runs are queued).
    /// </summary>
    [Collection("web")]
    public class VistaIntegrationTests
    {
        const string Colombo = "b2a4c6d8-1e3f-4a5b-9c7d-2e4f6a8b0c1d", Kandy = "c3b5d7e9-2f4a-4b6c-8d0e-3f5a7b9c1d2e", Galle = "d4c6e8fa-3a5b-4c7d-9e1f-4a6b8c0d2e3f";
        readonly Browser browser;

        public VistaIntegrationTests(WebApp app)
        {
            browser = new Browser(app);
            // Sign-in answers with a redirect before the admin menu and the integration page are
            // opened.
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
            browser.Open("Admin");
            browser.Open(browser.Link("VistA integration"));
        }

        [Fact]
        public void A_sites_connection_is_saved_and_its_odbc_test_answers()
        {
            browser.Open(browser.Link("Kandy - 501"));
            // Kandy's connection fields without an MDWS endpoint key: the save is refused until
            // the key is added.
            string[] site = { "VistaSiteId=" + Kandy, "VistaOdbcConnectionString=DSN=VISTA501", "VistaOdbcUser=kandy", "VistaSiteTimeZone=UTC" };
            Assert.Contains("The MdwsEndpointConfigKey field is required.", browser.Submit("VistaIntegration/VistASites", site));
            var saved = browser.Submit("VistaIntegration/VistASites", site.Concat(new[] { "MdwsEndpointConfigKey=MdwsEndpointUrl1" }).ToArray());
            Assert.Contains("value=\"DSN=VISTA501\"", saved);
            Assert.Contains("<option selected=\"selected\" value=\"UTC\">", saved);
            // The ODBC test answers with a JSON string. For a site whose connection string is
            // empty it answers with a message naming the site, and for Kandy's saved string it
            // reports success.
            Assert.Equal("\"The ODBC connection string of Galle is empty.\"", browser.Submit("VistaIntegration/TestODBCConnection", "model={\"VistaSiteId\":\"" + Galle + "\",\"VistaOdbcConnectionString\":\"\",\"VistaSiteTimeZone\":\"IST\"}"));
            browser.Open("VistaIntegration/VistASites");
            Assert.Equal("\"The ODBC connection was tested successfully.\"", browser.Submit("VistaIntegration/TestODBCConnection", "model={\"VistaSiteId\":\"" + Kandy + "\",\"VistaOdbcConnectionString\":\"DSN=VISTA501\"}"));
        }

        [Fact]
        public void A_connection_save_keeps_the_sites_data_categories_and_the_last_one_is_removed()
        {
            browser.Open(browser.Link("Data categories"));
            // An ADT category for Galle, by MDWS with HL7 and the daytime scheduler, saved first
            // so the later connection save has a category to keep.
            string[] adt = { "VistaSiteId=" + Galle, "SelectedDataType=ADT", "RetrievalMethod=MDWS", "HL7Checked=true", "SelectedSchedulerId=daytime" };
            browser.Submit("VistaIntegration/Categories", adt.Concat(new[] { "SaveButton=1" }).ToArray());
            browser.Open("VistaIntegration/VistASites");
            browser.Open(browser.Link("Galle - 502"));
            browser.Submit("VistaIntegration/VistASites", "VistaSiteId=" + Galle, "VistaOdbcConnectionString=DSN=VISTA502", "VistaSiteTimeZone=IST", "MdwsEndpointConfigKey=MdwsEndpointUrl1");
            browser.Open("VistaIntegration/Categories");
            // After the connection save, the listing still shows ADT with MDWS, HL7 Yes and
            // Daytime.
            Assert.Matches(">ADT</a></td>\\s*<td>MDWS</td><td>Yes</td><td>Daytime</td>", browser.Submit("VistaIntegration/Categories", "VistaSiteId=" + Galle, "SelectedDataType=ADT", "InvisibleButton=1"));
            // Removing the category keeps its row but empties the method, HL7 and scheduler cells.
            Assert.Matches(">ADT</a></td>\\s*<td></td><td></td><td></td>", browser.Submit("VistaIntegration/Categories", adt.Concat(new[] { "RemoveButton=1" }).ToArray()));
        }

        [Fact]
        public void A_calendar_is_added_renamed_and_deleted_and_one_in_use_is_kept()
        {
            browser.Open(browser.Link("Schedulers"));
            // A weekly calendar on Saturday and Sunday from 06:00 to 10:00, running every hour in
            // UTC.
            var added = browser.Submit("VistaIntegration/Schedulers", "CalendarName=Weekend", "OccurrenceInterval=Weekly", "Recurs=1", "StartHour=06", "StartMinute=00", "EndHour=10", "EndMinute=00",
                "RunInterval=1", "RunIntervalUnit=Hour", "SaturdaySelected=true", "SundaySelected=true", "TimeZone=UTC");
            Assert.Contains("name=\"SaturdaySelected\" value=\"true\" checked", added);
            // The new calendar's id is read from its hidden field and is needed for the delete
            // post.
            var id = Regex.Match(added, "name=\"CalendarId\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // Posting the schedule form with a new name lists the renamed calendar, and posting it
            // with an empty time zone is refused.
            Assert.Contains(">Weekends</a>", browser.Submit("VistaIntegration/Schedulers", browser.Form("schedule", "CalendarName=Weekends")));
            Assert.Contains("The TimeZone field is required.", browser.Submit("VistaIntegration/Schedulers", browser.Form("schedule", "TimeZone=")));

            // Nightly is used by a category, so its delete page shows a refusal. Weekends is not
            // used, and posting its id deletes it.
            browser.Open(browser.RowLink("Nightly", "VistaIntegration/DeleteScheduler"));
            Assert.Contains("Cannot delete scheduler beceause is used by VistA Integration.", browser.Page);
            browser.Open(browser.RowLink("Weekends", "VistaIntegration/DeleteScheduler"));
            Assert.DoesNotContain("Weekends", browser.Submit("VistaIntegration/DeleteScheduler", "CalendarId=" + id));
        }

        [Fact]
        public void A_data_categorys_method_and_scheduler_are_saved_and_a_fetch_runs_on_demand()
        {
            browser.Open(browser.Link("Data categories"));
            // The type is posted with a space and listed without one; with ODBC the HL7 cell stays
            // empty.
            var saved = browser.Submit("VistaIntegration/Categories", "VistaSiteId=" + Colombo, "SelectedDataType=Room Bed", "RetrievalMethod=ODBC", "SelectedSchedulerId=daytime", "SaveButton=1");
            Assert.Matches(">RoomBed</a></td>\\s*<td>ODBC</td><td></td><td>Daytime</td>", saved);
            // Run fields shared by both run posts; with no Retrieve box ticked the run is refused.
            string[] run = { "RetrievalMethodRun=MDWS", "StartDateTime=2026-12-01", "EndDateTime=2026-12-02", "RunButton=1" };
            Assert.Contains("Choose the data types to fetch.", browser.Submit("VistaIntegration/Categories", browser.Form("category", run)));
            // the page after a run lists the site's categories, as the form posts it
            var ran = browser.Submit("VistaIntegration/Categories", browser.Form("category", run.Concat(new[] { "RetrieveADT=true", "RetrieveRoomBed=true" }).ToArray()));
            Assert.Contains("Fetch operation started successfully at", ran);
            Assert.Matches(">RoomBed</a></td>\\s*<td>ODBC</td><td></td><td>Daytime</td>", ran);
        }

        [Fact]
        public void The_audit_finds_the_runs_by_site_and_status_and_pages_through_them()
        {
            browser.Open(browser.Link("Data categories"));
            // The current time in the Asia/Colombo zone, formatted as the audit shows Galle's
            // times and followed by IST. It is taken before and after the run so that a change of
            // minute between the two still matches.
            Func<string> galleTime = () => TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Asia/Colombo").ToString("MM/dd/yyyy HH:mm") + " IST";
            var before = galleTime();
            // One ODBC run asks for seven data types.
            browser.Submit("VistaIntegration/Categories", "VistaSiteId=" + Galle, "RetrievalMethodRun=ODBC", "StartDateTime=2026-12-01", "EndDateTime=2026-12-02", "RunButton=1",
                "RetrievePatient=true", "RetrieveRoomBed=true", "RetrieveWardLocation=true", "RetrieveSpecialty=true", "RetrieveADT=true", "RetrieveWaitingList=true", "RetrieveOrderableItem=true");

            browser.Open(browser.Link("Audit"));
            // Finds Galle's position in the audit form's site list, captured as a single digit, so
            // its box can be ticked.
            var index = Regex.Match(browser.Page, "name=\"VistaSites\\[(\\d)\\].Id\" value=\"" + Galle).Groups[1].Value;
            var first = browser.Submit("VistaIntegration/Audit", browser.Form("audit", "VistaSites[" + index + "].IsSelected=true", "SelectedPeriod=Today", "FilterButton=1"));
            // The first page holds 5 of the seven queued runs, and the second page holds the other
            // 2.
            Assert.Equal(5, Regex.Matches(first, "<td>Galle</td><td>On Demand</td><td>ODBC</td><td>[^<]+</td><td>Queued</td>").Count);
            // the run's start in the site's time, with its zone
            Assert.Contains(Regex.Match(first, "<td>Queued</td><td>([^<]+)</td>").Groups[1].Value, new[] { before, galleTime() });
            var second = browser.Submit("VistaIntegration/Audit", browser.Form("audit", "CurrentPage=2", "OtherPageButton=1"));
            Assert.Equal(2, Regex.Matches(second, "<td>Galle</td><td>On Demand</td>").Count);

            browser.Open("VistaIntegration/Audit");
            // Same filter, but every status box is dropped and only Status[2] is ticked. No Galle
            // run appears, since all of them are queued.
            var succeeded = browser.Form("audit", "VistaSites[" + index + "].IsSelected=true", "SelectedPeriod=Today", "FilterButton=1")
                .Where(f => !Regex.IsMatch(f, "^Status\\[\\d\\]\\.IsSelected=")).Concat(new[] { "Status[2].IsSelected=true" }).ToArray();
            Assert.DoesNotContain("<td>Galle</td>", browser.Submit("VistaIntegration/Audit", succeeded));
            // no site ticked: the runs of every site
            browser.Open("VistaIntegration/Audit");
            // With no site ticked, the filter returns the runs of every site.
            Assert.Contains("<td>Galle</td>", browser.Submit("VistaIntegration/Audit", browser.Form("audit", "SelectedPeriod=Today", "FilterButton=1")));
        }
    }
}
