/*
 * Signs a mobile device in under a facility's configured default EMS account, found by facility
 * code, and then offers that facility's EMS staff for selection. The GET action looks up the
 * facility, checks that its bed-cleaning module is in use and reads the default credentials from
 * the facility settings. It then calls TryLogon, which ends any existing session, validates the
 * account, records the logged user, checks the EMS role and facility permissions, and sets the
 * forms cookie. The POST action stores the chosen staff member in TempData and redirects to
 * EMSMobileController.Users with the facility code encrypted. Every method is wrapped in entry and
 * exit tracing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Utils;
using MinoTia.HL7.ITS;
using MinoTia.Tracing;
using System.Reflection;
using System.Web.Security;
using TORSATRA.Authentication;
using System.Web.SessionState;
using TORSATRA.ServicesWrapper.EIS;
using TORSATRA.Web.Models;
using Microsoft.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Request validation is off for every action here, so posted values reach the actions without
    /// ASP.NET's input check.
    /// </summary>
    [ValidateInput(false)]
    public class EMSMobileLogonController : Controller
    {
        public ActionResult Index(string code)
        {
            // The start time is passed to Exit so the trace can report duration, and the finally
            // block logs the exit on both return and exception.
            DateTime startTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            try
            {
                EMSMobileViewModel input = new EMSMobileViewModel();
                input.FacilityCode = code;
                if (string.IsNullOrEmpty(code))
                    input.DisplayFacilityMissingMessage = true;
                else
                {
                    // A missing facility and a facility without an Id are both reported as not
                    // found.
                    input.Facility = EISFactory.InstanceWindows.GetFacilityByCode(code);
                    if (input.Facility==null || input.Facility.Id == null)
                        input.DisplayFacilityNotFoundMessage = true;
                    else
                    {
                        input.EMSUserList = new List<EmsStaff>();
                        // A missing BED_CLN module makes FirstOrDefault return null, so the chain
                        // yields "No" and the module counts as inactive. A module whose
                        // CurrentlyInUse code is "yes", in any case, lets the logon continue.
                        List<TORSATRA.Facade.Data.Module> moduleList = FacadeManager.ConfigurationInterface.GetModules(input.Facility.Id.root, input.Facility.Id).ToList(); 
                        // A facility whose list has no bed-cleaning module does not use it.
                        if ((moduleList.Where(a => a.Code.Equals("BED_CLN", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.CurrentlyInUse.code ?? "No").Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            input.DisplayEMSModuleInactive = true;                        
                        else
                        {
                            FacilitySettings settings = FacadeManager.ConfigurationInterface.GetFacilitySettings(input.Facility.Id);
                            // If either credential is empty, no logon is tried and
                            // LogonErrorMessage stays null, so the staff list below is still
                            // loaded.
                            if (string.IsNullOrEmpty(settings.EMSDefaultUserName) || string.IsNullOrEmpty(settings.EMSDefaultPassword))
                                input.DisplayFacilityUserNotFoundMessage = true;
                            else
                                input.LogonErrorMessage = TryLogon(settings, input.Facility.Id);

                            // TryLogon returns null on success, so only a successful or skipped
                            // logon loads the staff.
                            if (string.IsNullOrEmpty(input.LogonErrorMessage))
                            {
                                input.EMSUserList = FacadeManager.UserInterface.FilterEmsStaff(input.Facility);
                                input.EMSUserList = input.EMSUserList.OrderBy(a => a.UserName).ToList();
                            }
                        }
                    }
                }

                return View(input);
            }
            finally { if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime); }
        }

        [HttpPost]
        public ActionResult Index(EMSMobileViewModel input)
        {
            DateTime startTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            try
            {
                // TempData keeps these values across the redirect until the next request reads
                // them.
                TempData.Put("SelectedUserName", input.SelectedUserName);
                TempData.Put("SelectedUserId", input.SelectedUserId);

                User user = FacadeManager.UserInterface.GetProfile(); 

                // The profile's Salt keys the encryption of the code parameter, so Users receives
                // the facility code only in encrypted form.
                return this.RedirectToAction<EMSMobileController>(act => act.Users(BaseController.EncryptQueryString(new string[] { "code" }, new string[] { input.FacilityCode }, user.Salt)));
            }
            finally { if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime); }
        }

        private string TryLogon(FacilitySettings settings, II facilityId)
        {
            DateTime startTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodBase.GetCurrentMethod(), startTime);
            try
            {
                // Any signed-in user is fully logged out first, ending and clearing the session,
                // so their session data does not carry into the default account's logon.
                if (HttpContext.User.Identity.IsAuthenticated)
                {
                    HttpSessionState Session = System.Web.HttpContext.Current.Session;
                    MvcApplication.SessionEnd(Session);
                    Session.Clear();
                    FormsAuthentication.SignOut();
                }

                try
                {
                    // The stored default password is encrypted and is decrypted only for this
                    // check.
                    if (Membership.ValidateUser(settings.EMSDefaultUserName, Encryptor.Decrypt(settings.EMSDefaultPassword)))
                    {
                        User user = FacadeManager.UserInterface.GetProfile();

                        Facade.Data.Facility facility=FacadeManager.EntityInterface.GetFacility(facilityId);
                        // The logged-user record is written before the role and permission checks,
                        // so it exists even when those checks reject the user.
                        FacadeManager.UserInterface.InsertLoggedUser(ProxyManager.GetCurrentSessionID2(), user.UserName, facility, facility.VistaSite.Visn);

                        if (user.EMSUser.code.Equals("No", StringComparison.InvariantCultureIgnoreCase))
                            return "The user does not have the EMS Role associated!";
                        else
                        {
                            // The user needs both read and write permission on the facility to
                            // pass.
                            if (!FacadeManager.UserInterface.CheckTORSATRAReadPermission(user, facilityId) || !FacadeManager.UserInterface.CheckTORSATRAWritePermission(user, facilityId))
                                return "The user does not have permissions for the selected facility!";


                            // The false argument makes the auth cookie non-persistent, so it ends
                            // with the browser session.
                            FormsAuthentication.SetAuthCookie(settings.EMSDefaultUserName, false);
                            user.Facility = user.DefaultFacility = facility;
                            user.VistaSite = facility.VistaSite;
                            user.Visn = facility.VistaSite.Visn;

                            return null;
                        }
                    }
                    else
                        return "The user name or password provided is incorrect!";

                }
                catch (UserHasNoProfileException)
                {
                    // Each failure becomes a message string for the view rather than an exception.
                    // The more specific profile and role cases are caught before the general one.
                    return "The user does not have a profile. Please contact the administrator!";
                }
                catch (UserHasNoRoleException)
                {
                    return "The user does not have a role associated. Please contact the administrator!";
                }
                catch (Exception ex)
                {
                    return "There was an error when trying to login: " + ex.Message;
                }
            }
            finally { if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, startTime); }
        }
    }
}
