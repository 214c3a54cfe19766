/*
 * Lets a user behind the read or update permission filters pick a user account and set its profile
 * and its read and write access at the signed-in user's facility. SelectUser and SearchUser list
 * accounts by domain and search text, and posting a choice redirects to Index with the user id in
 * an encrypted query value. Index loads that user and maps the stored access flags to Yes or No
 * vocabulary entries. The posted Index checks the choice, saves the profile and, for users that
 * are not the default user, saves the facility permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Web.Models;
using TORSATRA.Facade;
using MinoTia.HL7.ITS;
using Microsoft.Web.Mvc;
using System.Reflection;
using MinoTia.Tracing;
using TORSATRA;
using TORSATRA.Web.Controllers.Shared;

namespace TORSATRA.Web.Controllers
{
    [ValidateInput(false)]
    public class UserConfigurationController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index(string p)
        {
            var result = new UserConfigurationViewModel();
            // Only when p is non-empty is the id entry of QueryStrings passed; an empty or missing
            // p gives GetUser null.
            result.Data = GetUser(string.IsNullOrEmpty(p) ? null : QueryStrings["id"]);
            // With facility code 500 and name Main this yields "500 - Main".
            result.SiteName = loggedUser.Facility.Code + " - " + loggedUser.Facility.Name;
            result.VISNNo = loggedUser.Visn.Number;
            result.RegionNo = loggedUser.Visn.Region.Number.ToString();
            result.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.StrictDecision);

            if (!result.IsDefaultUser)
            {
                FacadeManager.UserInterface.FillUserData(result.Data);
                // The lookup is limited to a one-element list holding the signed-in user's
                // facility; FirstOrDefault yields null when nothing comes back.
                var permissionFacility = FacadeManager.UserInterface.GetFacilitiesForReadAndWrite(result.Data.UserName
                                                                                                      , new List<Facility>(1)
                                                                                                            {loggedUser.Facility}).FirstOrDefault();
                if (permissionFacility != null)
                {
                    // Each flag picks the Yes or No entry of the vocabulary by a case-insensitive
                    // code match; if that entry is missing, the field becomes null.
                    result.Data.ReadAccess =
                        permissionFacility.ReadAccess ?
                            result.StrictDecisions.Where(a => a.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() :
                            result.StrictDecisions.Where(a => a.code.Equals("No", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    result.Data.WriteAccess =
                        permissionFacility.WriteAccess ?
                            result.StrictDecisions.Where(a => a.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() :
                            result.StrictDecisions.Where(a => a.code.Equals("No", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                }
                else
                {
                    // With no permission entry, the user is shown as having neither read nor write
                    // access.
                    result.Data.ReadAccess = result.StrictDecisions.Where(a => a.code.Equals("No", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    result.Data.WriteAccess = result.StrictDecisions.Where(a => a.code.Equals("No", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                }
            }

            result.LoggedUser = loggedUser;         
            return View(result);
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Index(UserConfigurationViewModel model)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {

                model.LoggedUser = loggedUser;
                // The placeholder user name Default is rejected, and the display fields are
                // refilled before the form is shown again with the error.
                if (model.Data.UserName == "Default")
                {
                    ModelState.AddModelError(string.Empty, "Select an existing NT User Name.");
                    model.SiteName = loggedUser.Facility.Code + " - " + loggedUser.Facility.Name;
                    model.VISNNo = loggedUser.Visn.Number;
                    model.RegionNo = loggedUser.Visn.Region.Number.ToString();
                    model.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.StrictDecision);
                    return View(model);
                }

                // Here the code check is case-sensitive, unlike the lookup in the GET Index, and a
                // missing selection counts as no read access.
                if (model.Data.ReadAccess == null || model.Data.ReadAccess.code == "No")
                {
                    ModelState.AddModelError(string.Empty, "Read Access is required for this facility.");                    
                    model.SiteName = loggedUser.Facility.Code + " - " + loggedUser.Facility.Name;
                    model.VISNNo = loggedUser.Visn.Number;
                    model.RegionNo = loggedUser.Visn.Region.Number.ToString();
                    model.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.StrictDecision);                    

                    return View(model);
                }

                // The facility is reloaded by an identifier built from the signed-in user's domain
                // and facility extension before the profile is saved.
                model.Data.Facility = FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, loggedUser.Facility.Id.extension));

                // The profile is saved for every user that passes the checks, while the
                // permissions below are saved only when IsDefaultUser is false.
                FacadeManager.ConfigurationInterface.SaveUserProfile(model.Data);

                if (!model.IsDefaultUser)
                {
                    var permissionFacility = new PermissionFacility();
                    permissionFacility.Facility = loggedUser.Facility;
                    permissionFacility.ReadAccess = true;
                    // Read access is stored as true because the check above already rejected
                    // anything else; write access is true only for a code of exactly Yes, so null
                    // or any other code saves false.
                    permissionFacility.WriteAccess = (model.Data.WriteAccess != null && model.Data.WriteAccess.code == "Yes") ? true : false;
                    FacadeManager.UserInterface.SaveUserData(model.Data, permissionFacility);
                }

                return View("UserEditHasSaved", model);                
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        [ReadPermissionAuthFilter]
        public ActionResult SelectUser()
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                var model = new SelectUserModel();

                model.Domains = FacadeManager.UserInterface.GetUserDomains();
                // First throws if GetUserDomains returns an empty list; the first domain is the
                // default selection.
                model.SelectedDomain = model.Domains.First();
                model.Users = FacadeManager.UserInterface.SearchUsers(model.SelectedDomain, model.SearchText);
                model.LoggedUser = loggedUser;

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        [ReadPermissionAuthFilter]
        [HttpPost]
        public ActionResult SearchUser(SelectUserModel model)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                model.Domains = FacadeManager.UserInterface.GetUserDomains();
                // Non-empty search text is trimmed, so " smith " searches for "smith"; null or
                // empty text is passed unchanged.
                model.Users = FacadeManager.UserInterface.SearchUsers(model.SelectedDomain, !string.IsNullOrEmpty(model.SearchText) ? model.SearchText.Trim() : model.SearchText);
                model.LoggedUser = loggedUser;

                // The results reuse the SelectUser view, keeping the posted domain and search text
                // on the model.
                return View("SelectUser", model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        [HttpPost]
        [ReadPermissionAuthFilter]
        public ActionResult SelectUser(SelectUserModel model)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            try
            {
                // The chosen user id is encrypted with the signed-in user's salt into the query
                // value that the GET Index receives as p.
                return this.RedirectToAction(act => act.Index(EncryptQueryString(new string[] { "id" }, new string[] { model.SelectedUserId }, loggedUser.Salt)));
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }
    }
}
