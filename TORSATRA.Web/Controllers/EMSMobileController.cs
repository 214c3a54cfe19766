/*
 * Runs a mobile bed-cleaning flow for staff. On the user screen, a chosen staff member confirms
 * who they are with a PIN. The list screen then shows the bed cleans that staff member has
 * accepted and those still open, and its post accepts or completes one. The chosen staff name and
 * id pass between requests in TempData, which keeps a value for the next request only, so each
 * action that redirects puts them back first. When they are missing, an action sends the browser
 * to the logon controller's Index for the same facility. A correct PIN also stores the staff
 * member in Session, and the list post acts only when the posted name and id match it.
 */
namespace TORSATRA.Web.Controllers
{
    using TORSATRA.Facade;
    using TORSATRA.Facade.Data;
    using TORSATRA.Facade.Translators;
    using TORSATRA.ServicesWrapper.BMService;
    using TORSATRA.Utils;
    using TORSATRA.Web.Models;
    using MinoTia.HL7.ITS;
    using MinoTia.Tracing;
    using Microsoft.Web.Mvc;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Web.Mvc;
    using TORSATRA.ServicesWrapper.EIS;
    using TORSATRA.Web.Controllers.Shared;

    [ValidateInput(false)]
    public class EMSMobileController : BaseController
    {
        /// <summary>
        /// Shows the PIN screen for the staff member chosen earlier. The facility code is read from
        /// this.QueryStrings under "code", not from p directly.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult Users(string p)
        {
            // The entry time is taken first so the exit trace in finally can pass it with the exit
            // time, even on early redirects or thrown exceptions.
            DateTime enterTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), enterTime);
            }

            try
            {
                EMSMobileViewModel model = new EMSMobileViewModel();

                model.SelectedUserName = TempData.Get<string>("SelectedUserName");
                model.SelectedUserId = TempData.Get<string>("SelectedUserId");
                model.FacilityCode = this.QueryStrings["code"];

                // A missing name or id means TempData no longer holds the choice, for example on a
                // direct link, so no PIN screen can be built.
                if (string.IsNullOrEmpty(model.SelectedUserName) || string.IsNullOrEmpty(model.SelectedUserId))
                {
                    //
                    // ORSG-296 - for deep link functionality
                    //
                    return this.RedirectToAction<EMSMobileLogonController>(act => act.Index(model.FacilityCode));
                }

                //ORSG-516: Get timeZone info of the facility from the EIS Facade. Instead of using code from IWInfrastructure. 
                model.Facility = EISFactory.Instance.GetFacilityByCode(model.FacilityCode);

                model.LoggedUser = this.loggedUser;

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, enterTime);
                }
            }
        }

        /// <summary>
        /// Checks the posted PIN against the stored PIN of the selected staff member, either
        /// redisplaying the form with an error or moving on to the list.
        /// </summary>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Users(EMSMobileViewModel input)
        {
            DateTime enterTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), enterTime);
            }

            try
            {
                //
                // ORSG-296 - for deep link functionality
                //
                if (string.IsNullOrEmpty(input.SelectedUserName) || string.IsNullOrEmpty(input.SelectedUserId))
                {
                    return this.RedirectToAction<EMSMobileLogonController>(act => act.Index(input.FacilityCode));
                }

                // The staff member is looked up by an id whose root is the logged user's domain
                // and whose extension is the posted id.
                var selectedUser = FacadeManager.UserInterface.GetEmsStaff(new II(loggedUser.Domain, input.SelectedUserId));
                input.LoggedUser = this.loggedUser;

                // Both failure branches reload the facility for the view and return the same view
                // with a model error instead of redirecting, so the posted name and id stay in the
                // form.
                if (string.IsNullOrEmpty(input.PIN))
                {
                    input.Facility = FacadeManager.EntityInterface.GetFacilityByCode(input.FacilityCode);
                    this.ModelState.AddModelError("PIN", "Please enter a PIN!");
                    return View(input);
                }

                // The comparison ignores case, so "ab12" matches a stored "AB12".
                if (!input.PIN.Equals(selectedUser.Pin, StringComparison.InvariantCultureIgnoreCase))
                {
                    input.Facility = FacadeManager.EntityInterface.GetFacilityByCode(input.FacilityCode);
                    this.ModelState.AddModelError("PIN", "The supplied PIN is not correct!");
                    return View(input);
                }

                // The staff member whose PIN was checked; the bed-clean posts act in this name only.
                Session["EmsStaffId"] = input.SelectedUserId;
                // The name comes from the looked-up record, not the posted input, and the EMSList
                // post compares against this stored value.
                Session["EmsStaffName"] = selectedUser.UserName;
                // TempData is refilled because the redirected EMSList GET reads these values and
                // returns to logon without them.
                TempData.Put("SelectedUserName", selectedUser.UserName);
                TempData.Put("SelectedUserId", input.SelectedUserId);
                // The facility code is packed into an encrypted query string using the logged
                // user's salt.
                return this.RedirectToAction<EMSMobileController>(act => act.EMSList(EncryptQueryString(new string[] { "code" }, new string[] { input.FacilityCode }, this.loggedUser.Salt)));
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, enterTime);
                }
            }
        }

        /// <summary>
        /// Builds the two bed-clean lists for the selected staff member across every ward of the
        /// facility.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult EMSList(string p)
        {
            DateTime enterTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), enterTime);
            }

            try
            {
                EMSMobileMainViewModel model = new EMSMobileMainViewModel();

                model.FacilityCode = this.QueryStrings["code"];
                model.UserName = TempData.Get<string>("SelectedUserName");
                model.UserId = TempData.Get<string>("SelectedUserId");

                if (string.IsNullOrEmpty(model.UserName) || string.IsNullOrEmpty(model.UserId))
                {
                    //
                    // ORSG-296 - for deep link functionality
                    //
                    return this.RedirectToAction<EMSMobileLogonController>(act => act.Index(model.FacilityCode));
                }

                //ORSG-516: Get timeZone info of the facility from the EIS Facade. Instead of using code from IWInfrastructure. 
                model.Facility = EISFactory.Instance.GetFacilityByCode(model.FacilityCode);

                // GetWardsByFacility uses model.Facility, which must already be loaded from the
                // code.
                List<Ward> wards = FacadeManager.EntityInterface.GetWardsByFacility(model.Facility.Id).ToList<Ward>();

                AntiXssEncoder xss = new AntiXssEncoder();
                List<BedCleanInfo> bedCleanList = FacadeManager.BedInterface.FilterBedCleanAssignedAndPending(wards, xss.Encode(model.UserName), model.Facility.Id);

                // AcceptedBy is saved in encoded form by the accept post, so it is compared with
                // the encoded name. A name the encoder rewrites would otherwise never match. The
                // null check runs before Equals.
                model.AssignedBedCleanList = bedCleanList
                                            .Where(a => !string.IsNullOrEmpty(a.AcceptedBy) && a.AcceptedBy.Equals(xss.Encode(model.UserName), StringComparison.InvariantCultureIgnoreCase)).ToList();
                // Pending means nobody has accepted it yet. Cleans accepted by someone else appear
                // in neither list.
                model.PendingBedCleanList = bedCleanList.Where(a => string.IsNullOrEmpty(a.AcceptedBy)).ToList();

                // Sorts by ward name, then bed name. Ward A bed 2, ward A bed 1 and ward B bed 1
                // come out as A/1, A/2, B/1.
                model.AssignedBedCleanList = model.AssignedBedCleanList.OrderBy(a => a.WardName).ThenBy(a => a.Bed.Name).ToList();
                model.PendingBedCleanList = model.PendingBedCleanList.OrderBy(a => a.WardName).ThenBy(a => a.Bed.Name).ToList();

                model.LoggedUser = this.loggedUser;

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, enterTime);
                }
            }
        }

        /// <summary>
        /// Applies an accept or complete action to one bed clean, then redirects back to the list
        /// GET so a refresh does not repost.
        /// </summary>
        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult EMSList(EMSMobileMainViewModel input)
        {
            DateTime enterTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), enterTime);
            }

            // The posted name and id must be non-empty and equal the Session values set by a
            // correct PIN. An expired session casts to null, which never equals a non-empty input,
            // so that case also goes to logon.
            try
            {
                //
                // ORSG-296 - for deep link functionality
                //
                if (string.IsNullOrEmpty(input.UserName) || string.IsNullOrEmpty(input.UserId)
                    || input.UserId != (string)Session["EmsStaffId"] || input.UserName != (string)Session["EmsStaffName"])
                {
                    return this.RedirectToAction<EMSMobileLogonController>(act => act.Index(input.FacilityCode));
                }

                input.Facility = FacadeManager.EntityInterface.GetFacilityByCode(input.FacilityCode);
                // The current time is converted to the facility's time zone and used for both the
                // edit date and the accepted or completed date.
                DateTime dateTimeNow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, FacadeUtil.GetFacilityTimeZoneInfo(input.Facility.Id));
                AntiXssEncoder xss = new AntiXssEncoder();

                // If both buttons are posted, accept wins. If neither is posted, nothing is saved
                // and the user is just redirected.
                if (!string.IsNullOrEmpty(input.ButtonAcceptBedClean))
                {
                    var currentBedClean = FacadeManager.BedInterface.GetBedCleanById(new II(input.Facility.Id.root, input.SelectedBedCleanId), input.Facility.Id);
                    currentBedClean.AcceptedBy = xss.Encode(input.UserName);
                    // LastEditedBy records the logged-in account, while AcceptedBy records the
                    // staff member who passed the PIN check.
                    currentBedClean.LastEditedBy = this.loggedUser.UserName;
                    // The chained assignment gives LastEditDate and AcceptedDate the same value.
                    currentBedClean.LastEditDate = currentBedClean.AcceptedDate = dateTimeNow;
                    // ConvertDateToUTC gets the record and facility id after the facility-time
                    // dates are set and before the update is sent.
                    DateTimeConverter.ConvertDateToUTC<BedClean>(currentBedClean, input.Facility.Id);
                    TORSATRAFactory.BedManagerOperationsClient.UpdateBedCleaningOperation(currentBedClean.ToDataContract());
                }
                else if (!string.IsNullOrEmpty(input.ButtonCompleteBedClean))
                {
                    var currentBedClean = FacadeManager.BedInterface.GetBedCleanById(new II(input.Facility.Id.root, input.SelectedBedCleanId), input.Facility.Id);
                    currentBedClean.CompletedBy = xss.Encode(input.UserName);
                    currentBedClean.LastEditedBy = this.loggedUser.UserName;
                    currentBedClean.LastEditDate = currentBedClean.CompletedDate = dateTimeNow;

                    DateTimeConverter.ConvertDateToUTC<BedClean>(currentBedClean, input.Facility.Id);
                    TORSATRAFactory.BedManagerOperationsClient.UpdateBedCleaningOperation(currentBedClean.ToDataContract());
                    // Only completion sends clean/dirty notifications, and it does so after the
                    // update call returns.
                    FacadeManager.BedInterface.SendCleanDirtyBedNotifications(currentBedClean);
                }

                // The name and id are put back so the redirected GET still finds the selected
                // staff member.
                TempData.Put("SelectedUserName", input.UserName);
                TempData.Put("SelectedUserId", input.UserId);

                return this.RedirectToAction<EMSMobileController>(act => act.EMSList(EncryptQueryString(new string[] { "code" }, new string[] { input.FacilityCode }, this.loggedUser.Salt)));
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, enterTime);
                }
            }
        }
    }
}
