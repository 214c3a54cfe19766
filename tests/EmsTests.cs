/*
 * Plays a phone through the bed-cleaning logon for facility code KDY. The logon page shows staff
 * as submit buttons, and picking one leads to a PIN page. The PIN opens a worklist whose rows can
 * be accepted and then completed. Every test starts a new Browser on the shared WebApp, so no
 * session carries over between tests. PinPage does the first two steps, and Pin builds the fields
 * the PIN page posts. The last test edits the staff list as the signed-in admin.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The EMS pages: the phone's logon with a facility code (Kandy Depot's seeded EMS account), the
    /// PIN, the bed-cleaning worklist, and the staff list of the signed-in user's facility.
    /// </summary>
    [Collection("web")]
    public class EmsTests
    {
        readonly WebApp app;

        public EmsTests(WebApp app)
        {
            this.app = app;
        }

        /// <summary>A phone at the facility's logon, where the staff member picks a name.</summary>
        Browser PinPage(string id, string name)
        {
            // Opening the logon with the code shows a button for each staff member. Submitting the
            // chosen id and name moves to the PIN page, titled with the facility and that name.
            var phone = new Browser(app);
            Assert.Contains("<button type=\"submit\">" + name + "</button>", phone.Open("EMSMobileLogon?code=KDY"));
            Assert.Contains("Kandy Depot, " + name, phone.Submit("EMSMobileLogon", "FacilityCode=KDY", "SelectedUserId=" + id, "SelectedUserName=" + name));
            return phone;
        }

        /// <summary>
        /// The PIN page's fields as "name=value" strings for Submit: the facility code, the chosen
        /// user's id and name, and the PIN.
        /// </summary>
        static string[] Pin(string id, string name, string pin)
        {
            return new[] { "FacilityCode=KDY", "SelectedUserId=" + id, "SelectedUserName=" + name, "PIN=" + pin };
        }

        [Fact]
        public void The_logon_signs_in_with_the_facilitys_ems_account_and_lists_its_staff()
        {
            var phone = PinPage("1", "cleaner1");
            // The same phone then tries an unknown code and the head office's code; each answers
            // with a message instead of a staff list.
            Assert.Contains("There is no facility with the code XYZ.", phone.Open("EMSMobileLogon?code=XYZ"));
            Assert.Contains("Bed cleaning is not used at Head Office.", phone.Open("EMSMobileLogon?code=HQ"));
        }

        [Fact]
        public void A_wrong_pin_is_refused_and_the_right_one_opens_the_worklist()
        {
            var phone = PinPage("1", "cleaner1");
            // An empty PIN and a wrong PIN are each refused with their own message, and 1111 opens
            // the list of beds to clean.
            Assert.Contains("Please enter a PIN!", phone.Submit("EMSMobile/Users", Pin("1", "cleaner1", "")));
            Assert.Contains("The supplied PIN is not correct!", phone.Submit("EMSMobile/Users", Pin("1", "cleaner1", "2222")));
            var worklist = phone.Submit("EMSMobile/Users", Pin("1", "cleaner1", "1111"));
            Assert.Contains("Beds to clean", worklist);
            // The first row is ward 1 medical, bed 102-B, with the red row class. The \s* lets
            // whitespace fall between the tags.
            Assert.Matches("<tr class=\"colorRed alignCenter\">\\s*<td>WARD 1 MEDICAL</td>\\s*<td>102-B</td>", worklist);
        }

        [Fact]
        public void A_bed_clean_is_accepted_and_then_completed()
        {
            var phone = PinPage("2", "cleaner2");
            phone.Submit("EMSMobile/Users", Pin("2", "cleaner2", "2222"));
            // The worklist fields for "bedclean-3" are posted twice, with a different button field
            // each time: first to accept the clean, then to complete it.
            string[] row = { "FacilityCode=KDY", "UserName=cleaner2", "UserId=2", "SelectedBedCleanId=bedclean-3" };
            var accepted = phone.Submit("EMSMobile/EMSList", row.Concat(new[] { "ButtonAcceptBedClean=1" }).ToArray());
            // Once accepted, the bed is listed under the complete button, without the red class.
            Assert.Matches("id=\"ButtonCompleteBedClean\">\\s*<tr class=\"alignCenter\">\\s*<td>WARD 2 SURGICAL</td>\\s*<td>201-A</td>", accepted);
            var completed = phone.Submit("EMSMobile/EMSList", row.Concat(new[] { "ButtonCompleteBedClean=1" }).ToArray());
            Assert.Contains("Beds to clean", completed);
            // Once completed, the bed is gone from the list.
            Assert.DoesNotContain("201-A", completed);
        }

        [Fact]
        public void Ems_staff_are_added_edited_and_deleted_and_a_pin_in_use_is_refused()
        {
            var browser = new Browser(app);
            browser.SignIn();
            browser.Open("Admin");
            browser.Open(browser.Link("EMS staff"));
            browser.Open(browser.Link("Add a staff member"));
            Assert.Contains("<option>cleaner3</option>", browser.Page);
            // cleaner3 is saved with PIN 3333, so adding cleaner1 with the same PIN is then
            // refused.
            Assert.Contains("<td>cleaner3</td>", browser.Submit("EmsStaff/Edit", "EmsUserName=cleaner3", "Pin=3333"));
            browser.Open(browser.Link("Add a staff member"));
            Assert.Contains("The PIN is already used by another user!", browser.Submit("EmsStaff/Edit", "EmsUserName=cleaner1", "Pin=3333"));

            // The edit link carries its parameters encrypted as p= in upper-case hex; the regex
            // takes the link from cleaner3's row.
            var id = Regex.Match(browser.Open("EmsStaff"), "cleaner3</td><td><a href=\"/(EmsStaff/Edit\\?p=[0-9A-F]+)\"").Groups[1].Value;
            Assert.Contains("value=\"3333\"", browser.Open(id));
            // Sending the staff id from the hidden field makes the next Edit post update that row
            // instead of adding one.
            var staffId = Regex.Match(browser.Page, "name=\"EmsStaffId\" type=\"hidden\" value=\"(\\d+)\"").Groups[1].Value;
            browser.Submit("EmsStaff/Edit", "EmsStaffId=" + staffId, "EmsUserName=cleaner3", "Pin=3334");
            Assert.Contains("value=\"3334\"", browser.Open(id));
            // Delete answers with the staff list, now without cleaner3.
            Assert.DoesNotContain("cleaner3", browser.Submit("EmsStaff/Delete", "EmsStaffId=" + staffId));
        }
    }
}
