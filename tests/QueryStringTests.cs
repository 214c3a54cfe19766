/*
 * Checks the round trip of encrypted link parameters without a web server. The test builds two
 * requests of one session by hand and sets a salt on the first request's profile. It encrypts two
 * names and values with that salt and runs the logged-user filter on the second request. The
 * decrypted values are then read by reflection from the base controller's private QueryStrings
 * dictionary.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using TORSATRA.Facade;
using TORSATRA.Web.Controllers;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// Links with parameters carry them encrypted as "?p=", with the session's salt; every page
    /// decrypts them before its action runs.
    /// </summary>
    public class QueryStringTests : TestDatabase
    {
        [Fact]
        public void An_encrypted_link_decrypts_to_its_values()
        {
            var admin = new Claim(ClaimTypes.Name, "admin");
            var first = Request("http://localhost/Area", null, admin);
            HttpContext.Current = first;
            var profile = FacadeManager.UserInterface.GetProfile();
            // The salt is set on the profile object the facade returned; the second request can
            // find it only because it shares the first request's session.
            profile.Salt = "admin:salt";
            // the next request of the same session follows the link
            var link = "http://localhost/Area?p=" + BaseController.EncryptQueryString(new[] { "headerId", "note" }, new[] { "5", "a&b" }, profile.Salt);
            // The second request takes the first one's session state, so the profile with its salt
            // is found again.
            HttpContext.Current = Request(link, SessionStateUtility.GetHttpSessionStateFromContext(first), admin);

            var controller = new AreaController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
            var action = new ReflectedControllerDescriptor(typeof(AreaController)).FindAction(controller.ControllerContext, "Index");
            new BaseController.LoggedUserFilterAttribute().OnActionExecuting(new ActionExecutingContext(controller.ControllerContext, action, new Dictionary<string, object>()));

            var values = (Dictionary<string, string>)typeof(BaseController).GetField("QueryStrings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Assert.Equal("5", values["headerId"]);
            // "a&b" comes back whole because the values travel encrypted inside p rather than as
            // separate query parameters.
            Assert.Equal("a&b", values["note"]);
            Assert.Equal("Head Office", controller.ViewBag.FacilityName);
        }
    }
}
