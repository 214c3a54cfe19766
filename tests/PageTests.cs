/*
 * Requests pages of the started application over HTTP through Browser, with each test signing in
 * its own browsers through SignedIn. The tests follow the base controller's paths: the redirect to
 * sign-in, the anti-forgery check and its error page, the sign-in count a log-off lowers, and the
 * permission page. One test first writes a user and a role mapping straight into the master
 * database, then signs in as that user.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The pages behind BaseController, through the started application.
    /// </summary>
    [Collection("web")]
    public class PageTests
    {
        readonly WebApp app;

        public PageTests(WebApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// Signs a new browser in as the given user and requires the 302 redirect of a successful
        /// sign-in.
        /// </summary>
        Browser SignedIn(string user = "admin")
        {
            var browser = new Browser(app);
            Assert.Equal(HttpStatusCode.Found, browser.SignIn(user).StatusCode);
            return browser;
        }

        [Fact]
        public void An_anonymous_visitor_is_sent_to_sign_in()
        {
            // A fresh browser has no cookies, so the page answers with a redirect to LogOn instead
            // of content.
            var response = new Browser(app).Send(HttpMethod.Get, "Area");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.EndsWith("/Account/LogOn", response.Headers.Location.ToString());
        }

        [Fact]
        public void The_area_page_shows_the_facility_and_works_through_the_areas_service()
        {
            var browser = SignedIn();
            // The empty path is the home page: the area page, with the facility's name in its
            // header.
            var page = browser.Text(browser.Send(HttpMethod.Get, ""));
            Assert.Contains("<span id=\"facility\">Head Office</span>", page);
            Assert.Contains("grid('list', 'Areas/GetAreas'", page);
            Assert.Contains("submitTo($('add'), 'POST', 'Areas/PostArea'", page);
        }

        [Fact]
        public void A_post_to_a_page_needs_the_salted_token_and_the_refusal_shows_the_error_page()
        {
            var browser = SignedIn();
            var page = browser.Text(browser.Send(HttpMethod.Get, "Area"));
            // Takes the page's hidden anti-forgery token from the markup with a regex.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // The action reads displayName as base64 text. "SHO" matches the standard comment
            // "SHORT SUPPLY", which the accepted post returns as a JSON array.
            var comment = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("SHO"));

            var accepted = browser.Send(HttpMethod.Post, "Area/LoadStandardComments", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "__RequestVerificationToken", token }, { "displayName", comment },
            }));
            Assert.Equal("[\"SHORT SUPPLY\"]", browser.Text(accepted));

            // Without the token, the post is redirected to the error page, which shows the
            // anti-forgery message on the next GET.
            var refused = browser.Send(HttpMethod.Post, "Area/LoadStandardComments", new FormUrlEncodedContent(new Dictionary<string, string> { { "displayName", comment } }));
            Assert.Equal(HttpStatusCode.Found, refused.StatusCode);
            Assert.EndsWith("/Exception/Index", refused.Headers.Location.ToString());
            Assert.Contains("A required anti-forgery token was not supplied or was invalid.", browser.Text(browser.Send(HttpMethod.Get, "Exception/Index")));

            // another user's token does not pass either
            var other = SignedIn();
            // The second admin browser loads the page to get its own session and token cookie, and
            // the first browser's token still fails with them.
            other.Send(HttpMethod.Get, "Area");
            var foreign = other.Send(HttpMethod.Post, "Area/LoadStandardComments", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "__RequestVerificationToken", token }, { "displayName", comment },
            }));
            Assert.Equal(HttpStatusCode.Found, foreign.StatusCode);
        }

        [Fact]
        public void A_pages_own_form_is_accepted_on_the_first_page_after_sign_in()
        {
            var browser = SignedIn();
            browser.Open("AdminWaitingArea");
            // Submitting the form the page itself served must pass the token check and reach the
            // action's own check of the empty name.
            Assert.Contains("You did not enter a waiting area.", browser.Submit("AdminWaitingArea", "WaitingAreaName="));
        }

        [Fact]
        public void A_log_off_takes_the_session_out_of_its_visns_sign_in_count()
        {
            var admin = SignedIn();
            // Reads the number shown for VISN 1 on the national page each time it is called.
            Func<int> visn1 = () => int.Parse(Regex.Match(admin.Open("NationalAndRegional"), "<td>VISN 1</td><td>([0-9]+)</td>").Groups[1].Value);
            var clerk = new Browser(app);
            clerk.SignIn("clerk", "Clerk@123");
            // The count is taken while clerk is signed in; after clerk logs off, the number must
            // be one lower.
            var signedIn = visn1();
            clerk.Open("Account/LogOff");
            Assert.Equal(signedIn - 1, visn1());
        }

        [Fact]
        public void A_user_without_read_access_at_the_facility_gets_the_permission_page()
        {
            // Adds a guest user that copies admin's password hash, then maps it to a role in
            // company 1. The NOT EXISTS conditions keep a second run on the same database from
            // adding the rows again.
            app.Scalar("TORSATRAMaster", "INSERT INTO User (Id, UserName, PasswordHash, EmailConfirmed, PhoneNumberConfirmed, TwoFactorEnabled, LockoutEnabled, AccessFailedCount) " +
                "SELECT 'guest-id', 'guest', PasswordHash, 0, 0, 0, 0, 0 FROM User WHERE UserName = 'admin' AND NOT EXISTS (SELECT 1 FROM User WHERE UserName = 'guest')");
            app.Scalar("TORSATRAMaster", "INSERT INTO UserRole (UserId, RoleId, EntityId) SELECT 'guest-id', '0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0004', 1 WHERE NOT EXISTS (SELECT 1 FROM UserRole WHERE UserId = 'guest-id')");
            var guest = SignedIn("guest");
            var page = guest.Text(guest.Send(HttpMethod.Get, "Exception/Index"));
            // The guest signs in, but the error page then carries the permission message.
            Assert.Contains("<p class=\"error\" id=\"permission-message\">You are not allowed to open", page);
        }
    }
}
