using System.Collections.Generic;
using System.IO;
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
    public class QueryStringTests
    {
        [Fact]
        public void An_encrypted_link_decrypts_to_its_values()
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/Area", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("q", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "admin") }, "Test"));
            HttpContext.Current = context;
            var profile = FacadeManager.UserInterface.GetProfile();
            profile.Salt = "admin:salt";
            var link = "http://localhost/Area?p=" + BaseController.EncryptQueryString(new[] { "headerId", "note" }, new[] { "5", "a&b" }, profile.Salt);
            HttpContext.Current = new HttpContext(new HttpRequest("", link, link.Substring(link.IndexOf('?') + 1)), new HttpResponse(new StringWriter())) { User = context.User };
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, SessionStateUtility.GetHttpSessionStateFromContext(context));

            var controller = new AreaController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
            var action = new ReflectedControllerDescriptor(typeof(AreaController)).FindAction(controller.ControllerContext, "Index");
            new BaseController.LoggedUserFilterAttribute().OnActionExecuting(new ActionExecutingContext(controller.ControllerContext, action, new Dictionary<string, object>()));

            var values = (Dictionary<string, string>)typeof(BaseController).GetField("QueryStrings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            Assert.Equal("5", values["headerId"]);
            Assert.Equal("a&b", values["note"]);
            Assert.Equal("Head Office", controller.ViewBag.FacilityName);
        }
    }
}
