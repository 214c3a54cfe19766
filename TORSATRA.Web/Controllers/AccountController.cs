/*
 * Handles the sign-in form and sign-out. A posted sign-in is checked by the membership provider,
 * and the chosen company must then be open to the user. The user's roles go into an encrypted
 * Forms cookie, the company into the session, and the session is recorded at the profile's
 * facility and VISN. On failure the form is shown again with the company list.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using TORSATRA.Authentication;
using TORSATRA.BL;
using TORSATRA.Facade;
using TORSATRA.ServicesWrapper.Security;
using TORSATRA.Web.Models;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Sign-in and sign-out. Signing in chooses the company (tenant) whose database the session's
    /// requests use.
    /// </summary>
    public class AccountController : Controller
    {
        public ActionResult LogOn(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            // The form lists every company so the user can pick one to sign in to.
            ViewBag.Entities = new EntityMgt().GetAll();
            return View(new LogOnModel());
        }

        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            if (ModelState.IsValid && Membership.ValidateUser(model.UserName, model.Password))
            {
                // First throws when UserMgt lists no user of that name, even though validation
                // passed.
                var user = new UserMgt().GetAll().First(x => x.UserName == model.UserName);
                // A missing EntityId is passed as 0; the sign-in goes on only if a company comes
                // back.
                var entity = new EntityMgt().GetByUserRoles(user.Id, model.EntityId ?? 0);
                if (entity != null)
                {
                    SignIn(user.Id, user.UserName, entity.Id, model.RememberMe);
                    Session[TORSATRA.Entity.Key.Entity] = entity;
                    // The national view counts the signed-in sessions per VISN.
                    var profile = FacadeManager.ConfigurationInterface.GetUserProfile(user.UserName, SecurityFactory.InstanceWindows.GetCurrentDomain());
                    FacadeManager.UserInterface.InsertLoggedUser(Session.SessionID, user.UserName, profile.Facility, profile.Visn);
                    // Only local return URLs are followed, otherwise the site root, so the sign-in
                    // does not redirect to another site.
                    if (Url.IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }
                    return Redirect("~/");
                }
                ModelState.AddModelError("", "No company is open to this user.");
            }
            else
            {
                ModelState.AddModelError("", "The user name or password provided is incorrect.");
            }
            ViewBag.ReturnUrl = returnUrl;
            ViewBag.Entities = new EntityMgt().GetAll();
            return View(model);
        }

        public ActionResult LogOff()
        {
            // Both the cookie and the session, with its chosen company, are cleared.
            FormsAuthentication.SignOut();
            Session.Abandon();
            return RedirectToAction("LogOn");
        }

        /// <summary>
        /// The ticket names the user's roles in the chosen company, and SAdmin when the user is
        /// SAdmin in any company, as EntityMgt treats it.
        /// </summary>
        void SignIn(string userId, string userName, int entityId, bool persistent)
        {
            var userRoles = new UserRoleMgt();
            var inEntity = userRoles.GetByCompanyUserId(entityId, userId).Select(x => x.RoleId);
            var elsewhere = userRoles.GetByNonCompanyUserId(entityId, userId).Select(x => x.RoleId);
            var names = new RoleMgt().GetAll().ToDictionary(x => x.Id, x => x.Name);
            // Example: Clerk in this company and SAdmin in another give Clerk,SAdmin. Other roles
            // from other companies are dropped, and Union removes duplicates.
            var roles = inEntity.Select(x => names[x])
                .Union(elsewhere.Select(x => names[x]).Where(x => x == TORSATRA.Entity.Role.SAdmin))
                .ToArray();
            var data = new AccountTicket { UserId = userId, EntityId = entityId, Roles = roles };
            // The ticket lasts the configured Forms timeout from now and carries the packed
            // account data.
            var ticket = new FormsAuthenticationTicket(1, userName, DateTime.Now, DateTime.Now.Add(FormsAuthentication.Timeout), persistent, data.Write(), FormsAuthentication.FormsCookiePath);
            var cookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true, Path = FormsAuthentication.FormsCookiePath };
            // Without Expires the cookie is a session cookie that the browser drops on close.
            if (persistent)
            {
                cookie.Expires = ticket.Expiration;
            }
            Response.Cookies.Add(cookie);
        }
    }
}
