/*
 * Manages EMS staff accounts for the logged-in user's facility through the facade. Index lists
 * them, the Edit pair shows and saves a create-or-update form, and the Delete pair shows a
 * confirmation and then removes the record. Every action records tracing entry and exit around its
 * body, with exit placed in finally so it is logged on both return and exception. An id taken from
 * the query string decides the mode: a missing or non-positive id means a new account, and "-1" is
 * the id extension that marks a new record when it is handed to the facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MinoTia.HL7.ITS;
using MinoTia.Tracing;
using Microsoft.Web.Mvc;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Web.Controllers.Shared;
using TORSATRA.Web.Models;
using System.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// ValidateInput(false) turns off ASP.NET request validation for every action here, so posted
    /// fields containing markup-like text are bound instead of rejected.
    /// </summary>
    [ValidateInput(false)]
    public class EmsStaffController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // The start time is captured once so that the exit trace measures elapsed time against
            // the same instant that was logged at entry.
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                var model = new EmsStaffViewModel();
                // The list holds only staff belonging to the logged-in user's facility.
                model.EmsUserList = FacadeManager.UserInterface.FilterEmsStaff(loggedUser.Facility);
                model.LoggedUser = loggedUser;
                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        [ReadPermissionAuthFilter]
        public ActionResult Edit(string p)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                var model = new EmsStaffViewModel();

                // The id comes from the query string key "id", not from the method parameter.
                model.EmsStaffId = QueryStrings["id"];
                model.EMSUsers = GetEMSUsers();
                // A blank entry at index 0 gives the dropdown an empty first choice, e.g.
                // ["amy","bob"] becomes ["","amy","bob"].
                model.EMSUsers.Insert(0, string.Empty);
                // Only a positive id loads a stored record; "0" or "-1" leaves the name and PIN
                // empty for a new account.
                if (!string.IsNullOrEmpty(model.EmsStaffId) && int.Parse(model.EmsStaffId) > 0)
                {
                    var emsStaff = FacadeManager.UserInterface.GetEmsStaff(
                        new II(loggedUser.Domain, model.EmsStaffId));
                    model.EmsUserName = emsStaff.UserName;
                    model.Pin = emsStaff.Pin;
                }

                // Clearing "-1" to null makes the posted form carry an empty id, which sends the
                // POST down its create path.
                if (model.EmsStaffId.Equals("-1"))
                {
                    model.EmsStaffId = null;
                }
                model.RadioCheckedValue = "Yes";
                model.LoggedUser = loggedUser;
                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Edit(EmsStaffViewModel input)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                // Clearing ModelState discards the binder's errors, so only the uniqueness checks
                // below decide whether the save goes ahead.
                ModelState.Clear();
                input.LoggedUser = loggedUser;
                // The staff list is reloaded from the facade rather than taken from the post, so
                // the checks run against current data.
                input.EmsUserList = FacadeManager.UserInterface.FilterEmsStaff(loggedUser.Facility);   

       		// On create, any existing entry with the same name or PIN, ignoring case, is a
       		// conflict: "Medic1" collides with "medic1". Both errors can be reported together.
       		if (string.IsNullOrEmpty(input.EmsStaffId) || int.Parse(input.EmsStaffId) <= 0)
                {
                    if (input.EmsUserList.Where(a => a.UserName.Equals(input.EmsUserName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        ModelState.AddModelError(string.Empty, "The EMS User name already exists!");
                    }
                    if (input.EmsUserList.Where(a => a.Pin.Equals(input.Pin, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        ModelState.AddModelError(string.Empty, "The PIN is already used by another user!");
                    }
                }
                else
                {
                    // On update the account's own name and PIN are skipped by comparing its id
                    // extension, so keeping the same ones is allowed.
                    if (input.EmsUserList.Where(a => a.UserName.Equals(input.EmsUserName, StringComparison.InvariantCultureIgnoreCase) && !a.Id.extension.Equals(input.EmsStaffId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        ModelState.AddModelError(string.Empty, "The EMS User name already exists!");
                    }
                    if (input.EmsUserList.Where(a => a.Pin.Equals(input.Pin, StringComparison.InvariantCultureIgnoreCase) && !a.Id.extension.Equals(input.EmsStaffId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        ModelState.AddModelError(string.Empty, "The PIN is already used by another user!");
                    }
                }

                if (!ModelState.IsValid)
                {
                    // The dropdown source is rebuilt before the form is shown again; no blank
                    // first entry is inserted here.
                    input.EMSUsers = GetEMSUsers();
                    return View(input);
                }

                var emsStaff = new EmsStaff();
                // Loading the stored record keeps any of its fields not on this form. A new record
                // gets the id extension "-1", which the check below uses to choose between create
                // and update.
                if (!string.IsNullOrEmpty(input.EmsStaffId) && int.Parse(input.EmsStaffId) > 0)
                {
                    emsStaff = FacadeManager.UserInterface.GetEmsStaff(
                        new II(loggedUser.Domain, input.EmsStaffId));
                }
                else
                {
                    emsStaff.Id = new II(loggedUser.Domain, "-1");
                }
                // The facility is always set to the logged-in user's facility, whatever the record
                // held before.
                emsStaff.Facility = loggedUser.Facility;
                emsStaff.Pin = input.Pin;
                emsStaff.UserName = input.EmsUserName;

                if (emsStaff.Id.extension.Equals("-1"))
                {
                    FacadeManager.UserInterface.CreateEmsStaff(emsStaff);
                }
                else
                {
                    FacadeManager.UserInterface.UpdateEmsStaff(emsStaff);
                }

                // The redirect makes the browser issue a GET for Index, so refreshing the list
                // does not resubmit the form.
                return this.RedirectToAction(act => act.Index() );
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        [ReadPermissionAuthFilter]
        public ActionResult Delete(string p)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                var model = new EmsStaffViewModel();

                // This only loads the record to show its name for confirmation; nothing is deleted
                // until the POST.
                model.EmsStaffId = QueryStrings["id"];
                var emsStaff = FacadeManager.UserInterface.GetEmsStaff(
                        new II(loggedUser.Domain, model.EmsStaffId));
                model.EmsUserName = emsStaff.UserName;
                model.LoggedUser = loggedUser;
                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
                }
            }
        }

        /// <summary>
        /// Deletion itself needs update permission, while the confirmation page needs only read
        /// permission.
        /// </summary>
        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult Delete(EmsStaffViewModel input)
        {
            var start = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
            }
            try
            {
                // The record is removed by the posted id within the logged-in user's domain.
                FacadeManager.UserInterface.DeleteEmsStaff(new II(loggedUser.Domain, input.EmsStaffId));
                return this.RedirectToAction(act => act.Index());
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodBase.GetCurrentMethod(),
                        DateTime.UtcNow, start);
                }
            }
        }

        private List<string> GetEMSUsers()
        {
            // Returns the user names with role "EmsStaff" at the user's facility, sorted and
            // de-duplicated, e.g. ["bob","amy","bob"] becomes ["amy","bob"].
            var users = FacadeManager.UserInterface.GetUsersByRoleAndFacility("EmsStaff", loggedUser.Facility.Id);

            return users.OrderBy(a => a.UserName).Select(a => a.UserName).Distinct().ToList();
        }
    }
}
