using System.Linq;
using System.Net;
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
        const string Galle = "8b3c4d5e-6f7a-4b2c-9d3e-4f5a6b7c8d9e";
        readonly Browser browser;

        public AdministrationTests(WebApp app)
        {
            browser = new Browser(app);
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
            browser.Open("Admin");
        }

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
            var found = browser.Submit("Admin/SearchUser", "SelectedDomain=TORSATRA", "SearchText=silva");
            Assert.Contains("value=\"jsilva\"", found);
            Assert.DoesNotContain("value=\"nperera\"", found);
            Assert.Contains("User profile: jsilva", browser.Submit("Admin/SelectUser", "SelectedUserId=jsilva"));

            // a site user's write access button ticks the chosen facility only
            var filled = browser.Submit("Admin/AddEditUser", Profile("ButtonWriteAccess=1", "DisplayOnlySelectedFacilities=true"));
            Assert.Matches("GALLE \\(502, GAL\\)\\s*<input[^>]*value=\"TORSATRA\" />\\s*<input[^>]*value=\"" + Galle + "\" />\\s*</td>\\s*<td><input[^>]*checked /></td>\\s*<td><input[^>]*checked /></td>", filled);
            Assert.DoesNotContain("KANDY (501", filled);

            // read access is needed where write access is given
            Assert.Contains("Read Access is required for facilities with Write Access.", browser.Submit("Admin/AddEditUser", Profile(
                "PermissionsFacilities[0].Facility.Id.root=TORSATRA", "PermissionsFacilities[0].Facility.Id.extension=" + Galle, "PermissionsFacilities[0].WriteAccess=true")));

            Assert.Contains("The profile of jsilva was saved.", browser.Submit("Admin/AddEditUser", Profile(
                "PermissionsFacilities[0].Facility.Id.root=TORSATRA", "PermissionsFacilities[0].Facility.Id.extension=" + Galle,
                "PermissionsFacilities[0].ReadAccess=true", "PermissionsFacilities[0].WriteAccess=true")));
            browser.Open("Admin/SelectUser");
            var saved = browser.Submit("Admin/SelectUser", "SelectedUserId=jsilva");
            Assert.Contains("<option selected=\"selected\" value=\"region-2\">", saved);
            Assert.Contains("<option selected=\"selected\" value=\"" + Galle + "\">GAL - ", saved);
            Assert.Matches("GALLE \\(502, GAL\\)(.|\\n)*?checked(.|\\n)*?checked", saved);
        }

        [Fact]
        public void A_sister_site_group_is_saved_and_an_unknown_code_is_reported()
        {
            browser.Open(browser.Link("Sister sites"));
            Assert.Contains("Sister site group 2 was saved with the codes KDY, GAL.", browser.Submit("Admin/SisterSiteAddEdit", "SisterSiteNumber=0", "RecordNumber=2", "SisterSiteCodes=kdy, gal"));
            Assert.Contains("<option value=\"2\">2: KDY, GAL</option>", browser.Open("Admin/SisterSiteAddEdit"));
            Assert.Matches("the following codes do not exist in the TORSATRA database:\\s+XYZ", browser.Submit("Admin/SisterSiteAddEdit", "SisterSiteNumber=2", "RecordNumber=2", "SisterSiteCodes=KDY, XYZ"));
        }

        [Fact]
        public void A_facility_edit_is_saved_and_shown_again()
        {
            browser.Open(browser.Link("Facility edit"));
            browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnSelectFacilityEdit=1");
            string[] facility =
            {
                "FacilityIdentifier=" + Galle, "FacilityCode=GAL", "FacilityName=Galle Depot", "IsAliveSite.code=Yes", "VISNCode=3",
                "FacilityAddress1=9 Lighthouse Street", "FacilityCity=Galle", "FacilityState=SP", "FacilitySiteTimeZoneCode=UTC", "EMSUserName=ems",
            };
            Assert.Contains("EMS Password is required!", browser.Submit("Admin/FacilityEdit", facility));
            Assert.Contains("The facility GAL was saved.", browser.Submit("Admin/FacilityEdit", facility.Concat(new[] { "EMSPassword=Ems@123" }).ToArray()));
            var shown = browser.Open(browser.Link("Show it again"));
            Assert.Contains("value=\"9 LIGHTHOUSE STREET\"", shown);
            Assert.Contains("<option selected=\"selected\" value=\"UTC\">", shown);
            Assert.Contains("value=\"ems\"", shown);
        }

        [Fact]
        public void Access_at_a_facility_is_granted_to_ticked_users_and_revoked()
        {
            browser.Open("Admin/FacilityEdit");
            browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnSelectFacilityEdit=1");
            Assert.DoesNotContain("nperera", browser.Page);
            browser.Open(browser.Link("Grant access to users"));
            Assert.Contains("Perera", browser.Submit("Admin/SearchUsers", "FacilityId=" + Galle, "SelectedDomain=TORSATRA", "SearchText=perera"));
            var granted = browser.Submit("Admin/AddUserOperations", "FacilityId=" + Galle, "Users[0].Item.UserName=nperera", "Users[0].IsChecked=true");
            Assert.Matches("nperera<input[^>]*value=\"nperera\" /><input[^>]*/></td>\\s*<td><input[^>]*checked /></td>\\s*<td><input[^>]*checked /></td>", granted);

            Assert.Contains("These users lose their access", browser.Submit("Admin/FacilityEdit", "FacilityIdentifier=" + Galle, "BtnRemoveUsers=1",
                "UsersOperations[0].IsChecked=true", "UsersOperations[0].Item.UserId=nperera", "UsersOperations[0].Item.UserName=nperera"));
            Assert.DoesNotContain("nperera", browser.Submit("Admin/RemoveUserOperations", "FacilityId=" + Galle, "UserOperations[0].UserId=nperera", "UserOperations[0].UserName=nperera"));
        }

        [Fact]
        public void Clearing_the_caches_is_confirmed()
        {
            Assert.Contains("were cleared", browser.Open(browser.Link("Clear caches")));
        }

        [Fact]
        public void The_national_view_counts_sign_ins_per_visn_and_filters_the_waiting_patients()
        {
            var page = browser.Open(browser.Link("National and regional view"));
            Assert.Matches("<th colspan=\"2\">Region 1</th></tr>\\s*<tr><td>VISN 1</td><td>[1-9][0-9]*</td></tr>\\s*<tr><td>VISN 2</td><td>[0-9]+</td>", page);
            Assert.Matches("<td>2</td><td>KDY</td><td>Perera, Kamal</td><td>MEDICINE</td>", page);
            Assert.DoesNotContain("Silva, Anoma", page);
            Assert.Contains("href=\"/Reports/ReportViewer.aspx?p=", page);

            var surgery = browser.Submit("NationalAndRegional", "SelectedRegionExtension=ALL", "SelectedVisnExtension=ALL", "SelectedSpeciality.code=SURG",
                "SelectedWaitingTime.code=CURR", "SelectedWaitingView.code=Standard", "SelectedNationalPatient=Display only national patients");
            Assert.DoesNotContain("Perera, Kamal", surgery);
            Assert.Contains("<td>GAL</td><td>Dias, Ruwan</td>", surgery);
        }
    }
}
