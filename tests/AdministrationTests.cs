/*
 * Drives the facility-side administration pages through a Browser over the WebApp, one page flow
 * per test. Each test opens a menu entry, posts forms and asserts on the HTML that comes back. The
 * constructor signs in and opens the Admin menu, so every test starts signed in on that page.
 * Profile supplies the fixed form fields of a user profile, which several tests extend or rewrite.
 * Tests in the web collection share the app and do not run in parallel with each other, so saved
 * changes such as the default profile remain visible to the tests that run after them.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The administration pages of the facility side, from the menu at /Admin, as a signed-in user
    /// with read and write access at the profile's facility (facade-data.json).
    /// </summary>
    [Collection("web")]
    public class AdministrationTests
    {
        /// <summary>
        /// Facility identifiers posted in forms: Galle is the profile's facility, and HeadOffice is
        /// the facility the default profile is moved to.
        /// </summary>
        const string Galle = "8b3c4d5e-6f7a-4b2c-9d3e-4f5a6b7c8d9e";
        const string HeadOffice = "6f1c2a9e-3b4d-4e5f-8a7b-1c2d3e4f5a6b";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test has its own browser.
        /// </summary>
        readonly Browser browser;

        public AdministrationTests(WebApp app)
        {
            browser = new Browser(app);
            // A successful sign-in answers with a 302 redirect; any other status stops the test
            // here.
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
            // Tests that follow a menu link start from this page.
            browser.Open("Admin");
        }

        /// <summary>
        /// Form fields of a full profile for one user: a site user with read and write access, in
        /// region-2 and visn-3, at the Galle facility. Fields passed in more are appended after
        /// these, such as facility rows or button names.
        /// </summary>
        static string[] Profile(params string[] more)
        {
            var fields = new[]
            {
                "Data.Id.root=TORSATRA", "Data.Id.extension=jsilva", "Data.UserName=jsilva", "Data.Domain=TORSATRA",
                "Data.SupportUser.code=No", "Data.NationalUser.code=No", "Data.GuestUser.code=No", "Data.RegionalUser.code=No", "Data.VisnUser.code=No",
                "Data.SiteUser.code=Yes", "Data.EMSUser.code=No", "Data.EMSSupervisorUser.code=No", "Data.AdminUser.code=No",
                "Data.ReadAccess.code=Yes", "Data.WriteAccess.code=Yes", "RegionId=region-2", "VisnId=visn-3", "FacilityId=" + Galle,
            };
            return fields.Concat(more).ToArray();
        }

        [Fact]
        public void A_users_profile_and_facility_access_are_saved_and_read_back()
        {
            browser.Open(browser.Link("User profiles and facility access"));
            // The search looks for the text within the chosen domain, so only the matching user
            // appears as an option value.
            var found = browser.Submit("Admin/SearchUser", "SelectedDomain=TORSATRA", "SearchText=silva");
            Assert.Contains("value=\"jsilva\"", found);
            Assert.DoesNotContain("value=\"nperera\"", found);
            // Selecting the user opens the profile form for it.
            Assert.Contains("User profile: jsilva", browser.Submit("Admin/SelectUser", "SelectedUserId=jsilva"));

            // a site user's write access button ticks the chosen facility only
            var filled = browser.Submit("Admin/AddEditUser", Profile("ButtonWriteAccess=1", "DisplayOnlySelectedFacilities=true"));
            // The Galle row carries hidden inputs for the facility's root and extension, followed
            // by two ticked checkbox cells.
            Assert.Matches("GALLE \\(502, GAL\\)\\s*<input[^>]*value=\"TORSATRA\" />\\s*<input[^>]*value=\"" + Galle + "\" />\\s*</td>\\s*<td><input[^>]*checked /></td>\\s*<td><input[^>]*checked /></td>", filled);
            // DisplayOnlySelectedFacilities leaves facilities that are not ticked, such as Kandy,
            // out of the list.
            Assert.DoesNotContain("KANDY (501", filled);

            // read access is needed where write access is given
            Assert.Contains("Read Access is required for facilities with Write Access.", browser.Submit("Admin/AddEditUser", Profile(
                "PermissionsFacilities[0].Facility.Id.root=TORSATRA", "PermissionsFacilities[0].Facility.Id.extension=" + Galle, "PermissionsFacilities[0].WriteAccess=true")));

            // With read and write both ticked for Galle, the profile passes validation and is
            // saved.
            Assert.Contains("The profile of jsilva was saved.", browser.Submit("Admin/AddEditUser", Profile(
                "PermissionsFacilities[0].Facility.Id.root=TORSATRA", "PermissionsFacilities[0].Facility.Id.extension=" + Galle,
                "PermissionsFacilities[0].ReadAccess=true", "PermissionsFacilities[0].WriteAccess=true")));
            // The select form is opened again so that the next submit posts from that page.
            browser.Open("Admin/SelectUser");
            var saved = browser.Submit("Admin/SelectUser", "SelectedUserId=jsilva");
            // The saved region, facility and both ticks are read back on a fresh selection.
            Assert.Contains("<option selected=\"selected\" value=\"region-2\">", saved);
            Assert.Contains("<option selected=\"selected\" value=\"" + Galle + "\">GAL - ", saved);
            // The lazy (.|\n)*? lets the match run across lines up to the first two checked marks
            // after the Galle row.
            Assert.Matches("GALLE \\(502, GAL\\)(.|\\n)*?checked(.|\\n)*?checked", saved);
        }

        [Fact]
        public void A_saved_default_profile_is_the_profile_of_a_user_without_one()
        {
            // Rewrites each Profile field for the Default user, with region-1, visn-1 and the
            // HeadOffice facility, and sets the EMS supervisor code to the value passed in.
            Func<string, string[]> profile = supervisor => Profile().Select(f => f.Replace("jsilva", "Default").Replace("EMSSupervisorUser.code=No", "EMSSupervisorUser.code=" + supervisor)
                .Replace("region-2", "region-1").Replace("visn-3", "visn-1").Replace(Galle, HeadOffice)).ToArray();
            browser.Open(browser.Link("The default user profile"));
            // Saves the default profile with the supervisor code Yes.
            Assert.Contains("The profile of Default was saved.", browser.Submit("Admin/AddEditUser", profile("Yes")));
            browser.Open("Admin/SelectUser");
            // The selected user has no profile of its own, so the form shows the default's
            // supervisor code Yes.
            Assert.Contains("name=\"Data.EMSSupervisorUser.code\"><option selected=\"selected\" value=\"Yes\">", browser.Submit("Admin/SelectUser", "SelectedUserId=sales"));
            browser.Open("Admin/AddEditUser");
            // Sets the default's supervisor code back to No; the result is not asserted.
            browser.Submit("Admin/AddEditUser", profile("No"));
        }

        [Fact]
        public void A_sister_site_group_is_saved_and_an_unknown_code_is_reported()
        {
            browser.Open(browser.Link("Sister sites"));
            // Codes typed in lower case and separated by spaces are saved upper-cased and listed
            // as KDY, GAL for group 2.
            Assert.Contains("Sister site group 2 was saved with the codes KDY, GAL.", browser.Submit("Admin/SisterSiteAddEdit", "SisterSiteNumber=0", "RecordNumber=2", "SisterSiteCodes=kdy, gal"));
            // The saved group appears in the selector as its number followed by its codes.
            Assert.Contains("<option value=\"2\">2: KDY, GAL</option>", browser.Open("Admin/SisterSiteAddEdit"));
            // Editing group 2 with a code the database lacks is reported, and the message names
            // the unknown code.
            Assert.Matches("the following codes do not exist in the TORSATRA database:\\s+XYZ", browser.Submit("Admin/SisterSiteAddEdit", "SisterSiteNumber=2", "RecordNumber=2", "SisterSiteCodes=KDY, XYZ"));
        }

        [Fact]
        public void A_facility_edit_is_saved_and_shown_again()
        {
            browser.Open(browser.Link("Facility edit"));
            // BtnSelectFacilityEdit loads Galle into the edit form before the edit fields are
            // posted.
            browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnSelectFacilityEdit=1");
            // Edit fields that carry an EMS user name but no password.
            string[] facility =
            {
                "FacilityIdentifier=" + Galle, "FacilityCode=GAL", "FacilityName=Galle Depot", "IsAliveSite.code=Yes", "VISNCode=3",
                "FacilityAddress1=9 Lighthouse Street", "FacilityCity=Galle", "FacilityState=SP", "FacilitySiteTimeZoneCode=UTC", "EMSUserName=ems",
            };
            // An EMS user name without a password fails validation.
            Assert.Contains("EMS Password is required!", browser.Submit("Admin/FacilityEdit", facility));
            // Adding the password lets the same fields save.
            Assert.Contains("The facility GAL was saved.", browser.Submit("Admin/FacilityEdit", facility.Concat(new[] { "EMSPassword=Ems@123" }).ToArray()));
            var shown = browser.Open(browser.Link("Show it again"));
            // The address is shown upper-cased, unlike the way it was posted.
            Assert.Contains("value=\"9 LIGHTHOUSE STREET\"", shown);
            Assert.Contains("<option selected=\"selected\" value=\"UTC\">", shown);
            Assert.Contains("value=\"ems\"", shown);
        }

        [Fact]
        public void Access_at_a_facility_is_granted_to_ticked_users_and_revoked()
        {
            browser.Open("Admin/FacilityEdit");
            browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnSelectFacilityEdit=1");
            // Before the grant, the user is not among the facility's users.
            Assert.DoesNotContain("nperera", browser.Page);
            browser.Open(browser.Link("Grant access to users"));
            Assert.Contains("Perera", browser.Submit("Admin/SearchUsers", "FacilityId=" + Galle, "SelectedDomain=TORSATRA", "SearchText=perera"));
            // Ticking the found user grants it access, and its new row shows two ticked cells.
            var granted = browser.Submit("Admin/AddUserOperations", "FacilityId=" + Galle, "Users[0].Item.UserName=nperera", "Users[0].IsChecked=true");
            Assert.Matches("nperera<input[^>]*value=\"nperera\" /><input[^>]*/></td>\\s*<td><input[^>]*checked /></td>\\s*<td><input[^>]*checked /></td>", granted);

            // Removal first asks for confirmation and lists the users who lose access.
            Assert.Contains("These users lose their access", browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnRemoveUsers=1",
                "UsersOperations[0].IsChecked=true", "UsersOperations[0].Item.UserId=nperera", "UsersOperations[0].Item.UserName=nperera"));
            // Posting the confirmation removes the user from the facility's list.
            Assert.DoesNotContain("nperera", browser.Submit("Admin/RemoveUserOperations", "FacilityId=" + Galle, "UserOperations[0].UserId=nperera", "UserOperations[0].UserName=nperera"));
        }

        [Fact]
        public void A_national_waiting_area_is_added_renamed_and_deleted()
        {
            browser.Open(browser.Link("National waiting areas"));
            // An empty name is refused with a message.
            Assert.Contains("You did not enter a waiting area.", browser.Submit("AdminWaitingArea", "WaitingAreaName="));
            // The name is saved upper-cased.
            Assert.Contains("DAY SURGERY was saved.", browser.Submit("AdminWaitingArea", "WaitingAreaName=Day Surgery"));
            // The duplicate check ignores case: the lower-case name matches the saved one.
            Assert.Contains("This waiting area already exists.", browser.Submit("AdminWaitingArea", "WaitingAreaName=day surgery"));
            browser.Open("AdminWaitingArea");
            // Follows the edit link in the DAY SURGERY row.
            browser.Open(browser.RowLink("DAY SURGERY", "AdminWaitingArea/Edit"));
            // The posted code stays the row's code; only the name changes to Day Care.
            Assert.Contains("The waiting area was saved.", browser.Submit("AdminWaitingArea/Edit", "Code=NATIONAL_DAY_SURGERY", "WaitingAreaName=Day Care"));
            browser.Open("AdminWaitingArea");
            browser.Open(browser.RowLink("DAY CARE", "AdminWaitingArea/Delete"));
            // The delete page's form action carries more than DeleteAction in its path, so it is
            // read from the page. The group leaves out the leading slash, since Submit takes paths
            // without one.
            Assert.Contains("The waiting area was deleted.", browser.Submit(Regex.Match(browser.Page, "action=\"/(AdminWaitingArea/DeleteAction[^\"]+)\"").Groups[1].Value));
            Assert.DoesNotContain("DAY CARE", browser.Open("AdminWaitingArea"));
        }

        [Fact]
        public void A_bed_unavailable_reason_is_added_with_its_type_edited_and_deleted()
        {
            browser.Open(browser.Link("Bed unavailable reasons"));
            // The reason is saved upper-cased, and its type OOS is shown as OUT OF SERVICE.
            Assert.Contains("FLOODED (OUT OF SERVICE) was added.", browser.Submit("UnavailableReason", "UnavailableReasonText=Flooded", "UnavailableReasonType=OOS"));
            // A text that matches an existing reason is refused.
            Assert.Contains("This unavailable reason already exists.", browser.Submit("UnavailableReason", "UnavailableReasonText=broken bed", "UnavailableReasonType=OOS"));
            Assert.Contains("<td>FLOODED</td><td>OUT OF SERVICE</td>", browser.Open("UnavailableReason"));
            browser.Open(browser.RowLink("FLOODED</td><td>OUT OF SERVICE", "UnavailableReason/Edit"));
            // Changes both the text and the type, from OOS to DND, for the row's code.
            Assert.Contains("The unavailable reason was saved.", browser.Submit("UnavailableReason/Edit", "UnavailableReasonCode=CMB_HQ_FLOODED", "UnavailableReasonText=Flooded room", "UnavailableReasonType=DND"));
            // DND is shown as DO NOT DISTURB.
            Assert.Contains("<td>FLOODED ROOM</td><td>DO NOT DISTURB</td>", browser.Open("UnavailableReason"));
            browser.Open(browser.RowLink("FLOODED ROOM</td><td>DO NOT DISTURB", "UnavailableReason/Delete"));
            Assert.Contains("The unavailable reason was deleted.", browser.Submit("UnavailableReason/Delete", "UnavailableReasonCode=CMB_HQ_FLOODED"));
            // Neither the original nor the renamed reason remains.
            Assert.DoesNotContain("FLOODED", browser.Open("UnavailableReason"));
        }

        [Fact]
        public void Icons_are_swapped_edited_under_the_rules_and_reset()
        {
            browser.Open(browser.Link("Icon library"));
            // Posts the order indexes of the first three icons together with icon ids 10 and 11 to
            // switch.
            var swapped = browser.Submit("IconLibrary", "SiteConfigurableIconList[0].OrderIndexView=1", "SiteConfigurableIconList[1].OrderIndexView=2", "SiteConfigurableIconList[2].OrderIndexView=3", "SwitchIconId1=10", "SwitchIconId2=11");
            // Fall Risk must now come before Isolation; the page text is the assertion's message,
            // so a failure prints the list.
            Assert.True(swapped.IndexOf("<td>Fall Risk</td>") < swapped.IndexOf("<td>Isolation</td>"), swapped);

            browser.Open(browser.RowLink("Telemetry", "IconLibrary/Edit"));
            // Fields shared by every edit of icon 12; each submit adds its own name.
            string[] icon = { "IconId=12", "IconShortDescription=Telemetry", "OrderIndex=3", "Active=true", "ButtonSave=Save" };
            // A name containing DNR is refused.
            Assert.Contains("DNR and DNI are not allowed", browser.Submit("IconLibrary/Edit", icon.Concat(new[] { "IconName=DNR watch" }).ToArray()));
            // Uniqueness ignores case: isolation clashes with the Isolation icon.
            Assert.Contains("The Facility Icon Name field must be unique!", browser.Submit("IconLibrary/Edit", icon.Concat(new[] { "IconName=isolation" }).ToArray()));
            // A valid name is saved together with its mouse-over text.
            Assert.Contains("The icon Heart Monitor was saved.", browser.Submit("IconLibrary/Edit", icon.Concat(new[] { "IconName=Heart Monitor", "MouseOverText=On a monitor" }).ToArray()));
            Assert.Contains("<td>Heart Monitor</td>", browser.Open("IconLibrary"));

            browser.Open(browser.RowLink("Heart Monitor", "IconLibrary/Edit"));
            // The mouse-over text was stored and is shown on the edit form.
            Assert.Contains("value=\"On a monitor\"", browser.Page);
            browser.Open(browser.Link("Reset to the defaults"));
            // Confirming the reset of icon 12 returns the edit form with the icon's default short
            // description and an empty name.
            var reset = browser.Submit("IconLibrary/ResetConfirmation", "IconId=12");
            Assert.Contains("Edit an icon: Telemetry", reset);
            Assert.Contains("name=\"IconName\" type=\"text\" value=\"\"", reset);
            // saved active as the reset leaves it, with the icon's default texts
            Assert.Contains("The icon Telemetry was saved.", browser.Submit("IconLibrary/Edit", icon));
            Assert.Contains("<td>Telemetry</td>", browser.Open("IconLibrary"));
            // After the reset and the save, the custom mouse-over text is gone.
            Assert.DoesNotContain("On a monitor", browser.Page);
        }

        [Fact]
        public void The_marquee_is_saved_without_its_script_and_shown_on_the_next_visit()
        {
            browser.Open(browser.Link("Marquee"));
            // The posted text mixes italic markup with a script element.
            var saved = browser.Submit("MaintainMarquee/ChangeMarquee", "MarqueeText=<i>Stock count</i> on Friday<script>alert(1)</script>");
            // The italic markup is kept and rendered, while the script is removed.
            Assert.Contains("<div id=\"marquee\"><i>Stock count</i> on Friday</div>", saved);
            var shown = browser.Open("MaintainMarquee");
            // Inside the textarea the saved text is HTML-encoded, so the markup shows as text.
            Assert.Contains("&lt;i&gt;Stock count&lt;/i&gt; on Friday</textarea>", shown);
            // Nothing of the script reaches the page.
            Assert.DoesNotContain("alert", shown);
        }

        [Fact]
        public void The_evacuation_mode_is_switched_on_and_off_with_its_confirmation()
        {
            browser.Open(browser.Link("Site options"));
            // The first post asks for confirmation; the switch is made by posting that
            // confirmation.
            Assert.Contains("switch the evacuation mode on", browser.Submit("SiteOptions", "IsEvacuation=true", "ButtonSubmitEvacuation=1"));
            Assert.Contains("The evacuation mode is on.", browser.Submit("SiteOptions/EvacuationConfirmation", "IsEvacuation=True"));
            Assert.Contains("The facility is in evacuation mode.", browser.Open("SiteOptions"));
            // Without IsEvacuation, the post asks to switch the mode off.
            Assert.Contains("switch the evacuation mode off", browser.Submit("SiteOptions", "ButtonSubmitEvacuation=1"));
            Assert.Contains("The evacuation mode is off.", browser.Submit("SiteOptions/EvacuationConfirmation", "IsEvacuation=False"));
            Assert.Contains("The facility is not in evacuation mode.", browser.Open("SiteOptions"));
        }

        [Fact]
        public void A_reset_summary_clears_a_divisions_dnd_beds_and_leaves_its_oos_beds()
        {
            browser.Open(browser.Link("Site options"));
            // Fields shared by the reset posts for one division; each post adds the unavailable
            // type to clear.
            string[] reset = { "DivisionSelectedId=c3d5e7f9-2a4b-4c6d-8e0f-1a3b5c7d9e2f", "ButtonSubmitResetSummary=1", "FacilityDateTime=2026-12-14T10:00:00" };
            // Another division with no DND beds reports None Found.
            Assert.Contains("<p id=\"reset\">None Found</p>", browser.Submit("SiteOptions", "DivisionSelectedId=div-hq-2", "ResetSummaryUnavailableSelected=DND", "ButtonSubmitResetSummary=1"));
            // The first DND reset clears this division's DND beds.
            Assert.Contains("<p id=\"reset\">Done</p>", browser.Submit("SiteOptions", reset.Concat(new[] { "ResetSummaryUnavailableSelected=DND" }).ToArray()));
            // Run again, the same reset finds nothing, because the first run already cleared them.
            Assert.Contains("<p id=\"reset\">None Found</p>", browser.Submit("SiteOptions", reset.Concat(new[] { "ResetSummaryUnavailableSelected=DND" }).ToArray()));
            // The OOS beds are still present after the DND resets, so their reset reports Done.
            Assert.Contains("<p id=\"reset\">Done</p>", browser.Submit("SiteOptions", reset.Concat(new[] { "ResetSummaryUnavailableSelected=OOS" }).ToArray()));
        }

        [Fact]
        public void A_users_write_access_at_the_facility_is_saved_and_the_default_user_is_refused()
        {
            browser.Open(browser.Link("User configuration at this facility"));
            Assert.Contains("value=\"cleaner3\"", browser.Submit("UserConfiguration/SearchUser", "SelectedDomain=TORSATRA", "SearchText=cleaner3"));
            Assert.Contains("cleaner3 at HQ - Head Office", browser.Submit("UserConfiguration/SelectUser", "SelectedUserId=cleaner3"));
            // Keeps the Profile fields under Data. except the id, the user name and the access
            // codes, then adds the identity of cleaner3. RegionId, VisnId and FacilityId are
            // dropped because they do not start with Data.
            var user = Profile().Where(f => !f.StartsWith("Data.Id") && !f.StartsWith("Data.UserName") && !f.StartsWith("Data.ReadAccess") && !f.StartsWith("Data.WriteAccess") && f.StartsWith("Data."))
                .Concat(new[] { "Data.Id.root=TORSATRA", "Data.Id.extension=cleaner3", "Data.UserName=cleaner3" }).ToArray();
            // Read access No is refused for the facility.
            Assert.Contains("Read Access is required for this facility.", browser.Submit("UserConfiguration", user.Concat(new[] { "Data.ReadAccess.code=No", "Data.WriteAccess.code=No" }).ToArray()));
            // Read access without write access is accepted.
            Assert.Contains("were saved", browser.Submit("UserConfiguration", user.Concat(new[] { "Data.ReadAccess.code=Yes", "Data.WriteAccess.code=No" }).ToArray()));
            browser.Open("UserConfiguration/SelectUser");
            // The saved write access No is selected when the user is read back.
            Assert.Matches("name=\"Data.WriteAccess.code\"><option value=\"Yes\">Yes</option>\\s*<option selected=\"selected\" value=\"No\">", browser.Submit("UserConfiguration/SelectUser", "SelectedUserId=cleaner3"));

            browser.Open("UserConfiguration");
            // Default is not an existing user name, so the post is refused.
            var refused = browser.Submit("UserConfiguration", "Data.UserName=Default", "Data.ReadAccess.code=Yes");
            Assert.Contains("Select an existing NT User Name.", refused);
            // The refused form is shown again for Default at the head office, still with its write
            // access field.
            Assert.Contains("Default at HQ - Head Office (VISN 1", refused);
            Assert.Contains("name=\"Data.WriteAccess.code\"", refused);
        }

        [Fact]
        public void Clearing_the_caches_is_confirmed()
        {
            // Opening the link clears the caches, and the page that comes back confirms it.
            Assert.Contains("were cleared", browser.Open(browser.Link("Clear caches")));
        }

        [Fact]
        public void The_national_view_counts_sign_ins_per_visn_and_filters_the_waiting_patients()
        {
            var page = browser.Open(browser.Link("National and regional view"));
            // Region 1 lists VISN 1 with a count of at least one, and VISN 2 with any count, zero
            // included.
            Assert.Matches("<th colspan=\"2\">Region 1</th></tr>\\s*<tr><td>VISN 1</td><td>[1-9][0-9]*</td></tr>\\s*<tr><td>VISN 2</td><td>[0-9]+</td>", page);
            // The default view lists a MEDICINE patient waiting at KDY and leaves another patient
            // out.
            Assert.Matches("<td>2</td><td>KDY</td><td>Perera, Kamal</td><td>MEDICINE</td>", page);
            Assert.DoesNotContain("Silva, Anoma", page);
            // Report links point to the report viewer with a p parameter.
            Assert.Contains("href=\"/Reports/ReportViewer.aspx?p=", page);

            // Filters on the SURG speciality and on national patients only, across all regions and
            // VISNs.
            var surgery = browser.Submit("NationalAndRegional", "SelectedRegionExtension=ALL", "SelectedVisnExtension=ALL", "SelectedSpeciality.code=SURG",
                "SelectedWaitingTime.code=CURR", "SelectedWaitingView.code=Standard", "SelectedNationalPatient=Display only national patients");
            // The MEDICINE patient drops out, while a patient at GAL who passes the filter is
            // listed.
            Assert.DoesNotContain("Perera, Kamal", surgery);
            Assert.Contains("<td>GAL</td><td>Dias, Ruwan</td>", surgery);
        }
    }
}
