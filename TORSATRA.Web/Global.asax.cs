using System;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using TORSATRA.Authentication;
using TORSATRA.BL;
using TORSATRA.Facade;

namespace TORSATRA.Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // The databases' folder: the TORSATRA_DATA setting of the start script, else App_Data.
            AppDomain.CurrentDomain.SetData("DataDirectory", Environment.GetEnvironmentVariable("TORSATRA_DATA") ?? Server.MapPath("~/App_Data"));
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>
        /// A session that ends is no longer counted as signed in at a VISN.
        /// </summary>
        public static void SessionEnd(HttpSessionState session)
        {
            FacadeManager.UserInterface.InsertLoggedUser(session.SessionID, null, null, null);
        }

        /// <summary>
        /// A session abandoned (log off) or timed out.
        /// </summary>
        protected void Session_End(object sender, EventArgs e)
        {
            SessionEnd(Session);
        }

        /// <summary>
        /// The Forms ticket carries the user's id, chosen company and role names (see
        /// AccountController); the request's principal gets them as claims, so GetUserId() and
        /// [Authorize(Roles = ...)] work.
        /// </summary>
        protected void Application_PostAuthenticateRequest()
        {
            var cookie = Request.Cookies[FormsAuthentication.FormsCookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return;
            }
            FormsAuthenticationTicket ticket;
            try
            {
                ticket = FormsAuthentication.Decrypt(cookie.Value);
            }
            catch (ArgumentException)
            {
                return;
            }
            if (ticket == null || ticket.Expired)
            {
                return;
            }
            var data = AccountTicket.Read(ticket);
            var identity = new ClaimsIdentity("Forms");
            identity.AddClaim(new Claim(ClaimTypes.Name, ticket.Name));
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, data.UserId));
            foreach (var role in data.Roles)
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, role));
            }
            Context.User = new ClaimsPrincipal(identity);
        }

        /// <summary>
        /// A signed-in user whose session has expired gets the company of the ticket back, so the
        /// tenant context never falls back to the default database.
        /// </summary>
        protected void Application_PostAcquireRequestState()
        {
            if (Context.Session != null && Context.Session[TORSATRA.Entity.Key.Entity] == null && User is ClaimsPrincipal && User.Identity.IsAuthenticated)
            {
                var ticket = FormsAuthentication.Decrypt(Request.Cookies[FormsAuthentication.FormsCookieName].Value);
                var data = AccountTicket.Read(ticket);
                Context.Session[TORSATRA.Entity.Key.Entity] = new EntityMgt().GetByUserRoles(data.UserId, data.EntityId);
            }
        }
    }
}
