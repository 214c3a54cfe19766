/*
 * Serves the administration pages: editing a user's profile and per-facility read and write
 * permissions, editing sister-site groups, editing facility details and settings, granting and
 * removing a facility's user operations, clearing caches and picking a user to edit. GET actions
 * build a view model from facade calls. POST actions first check which submit-button field is
 * non-empty, then either redirect, re-render with refreshed lists, or validate and save. The user
 * pages share FillAddEditUserModel for the cascading region, VISN and facility lists, and
 * GetUserPermissions and ManageUserPermissions for the per-facility checkbox rows. The inherited
 * loggedUser supplies the domain for built identifiers and the salt for encrypted query strings,
 * and it is attached to most view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Web.App_GlobalResource;
using TORSATRA.Web.Models;
using TORSATRA.Web.Models.Shared;
using Microsoft.Web.Mvc;
using MinoTia.HL7.ITS;
using TORSATRA.Utils;
using TORSATRA.Web.Views;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Turns off ASP.NET request validation for every action in this controller, so posted fields
    /// that contain markup-like text reach the model binder instead of being rejected before the
    /// action runs.
    /// </summary>
    [ValidateInput(false)]
    public class AdminController : BaseController
    {
        /// <summary>
        /// Renders the admin menu; the model carries only the logged user.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // One timestamp serves as the entry time and as the baseline handed to the exit trace,
            // so the exit record can span the whole call.
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            // The try/finally pairs every entry trace with an exit trace, even when the body
            // returns early or throws.
            try {

            BaseViewModel model = new BaseViewModel();
            model.LoggedUser = loggedUser;

            return View(model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Parameter p is only tested for presence; the user id itself is read from
        /// QueryStrings["id"]. When p is null or empty, GetUser receives null.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult AddEditUser(string p)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            AdminUserAddEditViewModel model = new AdminUserAddEditViewModel();
            // model.Data and user are the same object, so anything FillUserData writes below is
            // visible when Region, Visn and Facility are read afterwards.
            User user = GetUser(string.IsNullOrEmpty(p) ? null : QueryStrings["id"]);
            model.Data = user;

            // The extra user data is only loaded for non-default users; default users skip both
            // this call and the permission list below.
            if(!model.IsDefaultUser)
                FacadeManager.UserInterface.FillUserData(model.Data);

            // Region and Visn are cast to Place to reach Id.extension. A null leaves the id null,
            // and FillAddEditUserModel then replaces it with the first region or VISN.
            model.RegionId = user.Region != null ? ((Place)user.Region).Id.extension : null;
            model.VisnId = user.Visn != null ? ((Place)user.Visn).Id.extension : null;
            // DefaultFacility wins over Facility. For example, with DefaultFacility null and
            // Facility extension "F1", FacilityId becomes "F1". With both null it stays null and
            // is defaulted later.
            model.FacilityId = user.DefaultFacility != null ? ((Place)user.DefaultFacility).Id.extension : (user.Facility != null ? ((Place)user.Facility).Id.extension : null);
            // On a first load this makes GetUserPermissions keep only facilities where the user
            // already has read or write access.
            model.DisplayOnlySelectedFacilities = true;

            // Must run before GetUserPermissions, which reads model.StrictDecisions to default the
            // user-level ReadAccess and WriteAccess.
            FillAddEditUserModel(model);

            if(!model.IsDefaultUser)
            {
                // GetUserPermissions appends into this list, so it must exist before the call.
                model.PermissionsFacilities = new List<PermissionFacility>();
                GetUserPermissions(model);
            }

            model.LoggedUser = loggedUser;

            return View(model);
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Which button was pressed is known from which button field posted a non-empty value.
        /// Navigation buttons are handled first, then form refreshes, then validation and saving.
        /// </summary>
        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult AddEditUser(AdminUserAddEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            // Cancel and Return to Menu both leave without saving anything.
            if(!String.IsNullOrEmpty(model.ButtonCancel) || !String.IsNullOrEmpty(model.ButtonReturnToMenu))
                return this.RedirectToAction(act => act.Index());

            if(!String.IsNullOrEmpty(model.ButtonLogout))
                return this.RedirectToAction<AccountController>(act => act.LogOff());

            // The null cast picks the Index overload that takes a string.
            if(!String.IsNullOrEmpty(model.ButtonReturnToRegional))
                return this.RedirectToAction<NationalAndRegionalController>(act => act.Index((string)null));

            model.LoggedUser = loggedUser;

            // A refresh request (changed dropdown or read/write access button) re-renders the form
            // with recomputed lists and nothing saved.
            if(!String.IsNullOrEmpty(model.FillControls) || !string.IsNullOrEmpty(model.ButtonReadAccess) || !string.IsNullOrEmpty(model.ButtonWriteAccess))
            {
                // MVC input helpers prefer ModelState's posted values over model properties.
                // Clearing it lets the recomputed RegionId, VisnId, FacilityId and permission rows
                // show instead of the stale posted ones.
                ModelState.Clear();

                FillAddEditUserModel(model);

                // For non-default users the checkbox rows are rebuilt from the user's role flags.
                // Default users get an empty list.
                if(!model.IsDefaultUser)
                    ManageUserPermissions(model);
                else
                    model.PermissionsFacilities = new List<PermissionFacility>();

                return View(model);
            }

            // Enforces that write access implies read access at each facility.
            if(model.PermissionsFacilities != null && model.PermissionsFacilities.Count > 0)
            {
                // Example: rows (Read false, Write true) and (Read true, Write true) give countWA
                // 1, which adds the error.
                int countWA = model.PermissionsFacilities.Where(a => a.WriteAccess && !a.ReadAccess).Count();

                if(countWA > 0)
                    ModelState.AddModelError(string.Empty, "Read Access is required for facilities with Write Access.");
            }

            // Dropdown sources are not posted back, so they are reloaded before re-rendering. The
            // posted permission rows are shown as they came in.
            if(!ModelState.IsValid)
            {
                FillAddEditUserModel(model);
                return View(model);
            }

            // The facility is rebuilt from the selected FacilityId within the logged user's domain
            // and stored on the user before any save.
            model.Data.Facility = FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, model.FacilityId));

            //This methods has to be invoked first because sets up some properties in the user like FirstName, LastName, Email that are used in the SaveUserData method
            FacadeManager.ConfigurationInterface.SaveUserProfile(model.Data);

            // Default users are saved through the profile call alone.
            if(!model.IsDefaultUser)
            {
                // Only rows with some access are sent. Example: rows (T,F), (F,F), (T,T) send two
                // rows.
                if (model.PermissionsFacilities != null && model.PermissionsFacilities.Count > 0)
                    model.PermissionsFacilities = model.PermissionsFacilities.Where(a => a.ReadAccess || a.WriteAccess).ToList();

                FacadeManager.UserInterface.SaveUserData(model.Data, model.PermissionsFacilities);
            }

            // A successful save renders the confirmation view with the same model.
            return View("UserEditHasSaved", model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Builds model.PermissionsFacilities: the user's existing grants first, then every other
        /// facility as an unchecked row, sorted by city, optionally filtered to granted rows, then
        /// projected to light Facility objects with a display name. Along the way it defaults the
        /// user-level ReadAccess and WriteAccess. Requires a non-null PermissionsFacilities and
        /// loaded StrictDecisions.
        /// </summary>
        private void GetUserPermissions(AdminUserAddEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            //get the sites wich the user has access
            List<Facility> facilities = FacadeManager.EntityInterface.GetFacilities().ToList();
            // Returns the user's read/write rows for the given facilities.
            List<PermissionFacility> permissionsFacilities = FacadeManager.UserInterface.GetFacilitiesForReadAndWrite(model.Data.UserName, facilities);
            List<VistaSite> vistaSites = FacadeManager.EntityInterface.GetVistaSites().ToList();

            //complete the foreign data of the sites retrieved previously, this effect is done because of a bug in the wcf serialization
            foreach(var pf in permissionsFacilities)
            {
                // Each row's VistaSite is swapped for the full one from GetVistaSites, matched by
                // Id.extension ignoring case. FirstOrDefault leaves null when no site matches.
                pf.Facility.VistaSite = vistaSites.Where(a => a.Id.extension.Equals(pf.Facility.VistaSite.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                model.PermissionsFacilities.Add(pf);
            }

            //The places that we can add to the user
            var userFacilities = facilities.Where(item => !model.PermissionsFacilities.Select(f => f.Facility.Id.extension).Contains(item.Id.extension)).ToList();

            // Facilities whose Id.extension is not already in the list become rows with both flags
            // false, so facilities without a grant can still be ticked. Their VistaSite is swapped
            // in place on the objects from the facilities list.
            foreach(var f in userFacilities)
            {
                f.VistaSite = vistaSites.Where(a => a.Id.extension.Equals(f.VistaSite.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                model.PermissionsFacilities.Add(
                    new PermissionFacility()
                        {
                            Facility = f,
                            ReadAccess = false,
                            WriteAccess = false
                        });
            }

            // Rows are sorted by Address1.city. A missing address or city sorts as the empty
            // string, so those rows come first.
            model.PermissionsFacilities = model.PermissionsFacilities.OrderBy(a => a.Facility.Address1 != null ? (!string.IsNullOrEmpty(a.Facility.Address1.city) ? a.Facility.Address1.city : string.Empty) : string.Empty).ToList();

            //Setting the default vocabularies
            if(model.Data.ReadAccess == null || model.Data.WriteAccess == null)
            {
                // The first defaults are read access Yes and write access No. The codes are
                // matched ignoring case, and a code missing from StrictDecisions leaves null.
                if(model.Data.ReadAccess == null)
                    model.Data.ReadAccess = model.StrictDecisions.Where(a => a.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if(model.Data.WriteAccess == null)
                    model.Data.WriteAccess = model.StrictDecisions.Where(a => a.code.Equals("No", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                // Existing grants then override the defaults. Example: ReadAccess null and
                // WriteAccess stored as "No", with one row having WriteAccess true, ends with
                // WriteAccess "Yes". This block only runs when one of the two was null.
                if(model.PermissionsFacilities != null && model.PermissionsFacilities.Count > 0)
                {
                    if(model.PermissionsFacilities.Where(a => a.ReadAccess).ToList().Count > 0)
                        model.Data.ReadAccess = model.StrictDecisions.Where(a => a.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    if(model.PermissionsFacilities.Where(a => a.WriteAccess).ToList().Count > 0)
                        model.Data.WriteAccess = model.StrictDecisions.Where(a => a.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                }
            }

            //If the SaveSubmit was pressed this line does not execute becaused we havve the list of checked item in the page
            if(string.IsNullOrEmpty(model.FillControls) && string.IsNullOrEmpty(model.ButtonReadAccess) && string.IsNullOrEmpty(model.ButtonWriteAccess))
            {
                // On a refresh this filter is skipped, and ManageUserPermissions applies its own
                // role-based filter instead.
                if(model.DisplayOnlySelectedFacilities)
                    model.PermissionsFacilities = model.PermissionsFacilities.Where(a => a.ReadAccess || a.WriteAccess).ToList();
            }

            //This line select the Facilities (VistaSite and Name) because VistaSite is used in the cotroller
            model.PermissionsFacilities = model.PermissionsFacilities.Select(item => new PermissionFacility()
                                                                                        {
                                                                                            Facility = new Facility()
                                                                                            {
                                                                                                Id = item.Facility.Id,
                                                                                                VistaSite = item.Facility.VistaSite,
                                                                                                Name = ((item.Facility.Address1 != null ? (!string.IsNullOrEmpty(item.Facility.Address1.city) ? item.Facility.Address1.city : string.Empty) : string.Empty) + " (" + item.Facility.SiteNumber + ", " + item.Facility.Code + ")")
                                                                                            },
                                                                                            ReadAccess = item.ReadAccess,
                                                                                            WriteAccess = item.WriteAccess
                                                                                        }).ToList();
            }
            finally {
                // Exit trace for GetUserPermissions, run however the body ends.
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Rebuilds the full row list and then overwrites the flags from the user's role codes. The
        /// first matching role group wins, in this order: support/national/guest, regional, VISN,
        /// then site/EMS/EMS supervisor/admin. No role set to Yes leaves an empty list. No tracing
        /// wraps this method. Every role CD and ReadAccess/WriteAccess must be non-null, since
        /// their code is read directly.
        /// </summary>
        private void ManageUserPermissions(AdminUserAddEditViewModel model)
        {
            //make all the facilities checked depending on the user
            model.PermissionsFacilities = new List<PermissionFacility>();
            // Because this runs during a refresh, GetUserPermissions does not filter by existing
            // grants, so every facility is present here.
            GetUserPermissions(model);

            bool readSite, writeSite;

            // The user-level flags become the per-facility flags. Example: ReadAccess Yes and
            // WriteAccess No give every checked facility Read true and Write false.
            readSite = model.Data.ReadAccess.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase);
            writeSite = model.Data.WriteAccess.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase);

            //If is a global user all the facilities are checked
            if (model.Data.SupportUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
                model.Data.NationalUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
                model.Data.GuestUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
            {
                // Global roles get every facility checked. Rows are replaced with new objects that
                // keep the facility and take the user-level flags.
                for(int i = 0; i < model.PermissionsFacilities.Count; i++)
                    model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = readSite, WriteAccess = writeSite };

                // Returning here keeps the later role checks from overriding the global result.
                return;
            }

            //If is a regional user all the facilities from the specified region are checked
            if (model.Data.RegionalUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
            {
                // With only-selected display, rows from other regions are dropped. Otherwise they
                // stay and are cleared below.
                if(model.DisplayOnlySelectedFacilities)
                    model.PermissionsFacilities = model.PermissionsFacilities.Where(a => a.Facility.VistaSite.Visn.Region.Id.extension.Equals(model.RegionId, StringComparison.InvariantCultureIgnoreCase)).ToList();

                for(int i = 0; i < model.PermissionsFacilities.Count; i++)
                {
                    // A row matches when its VistaSite's VISN region Id.extension equals RegionId,
                    // ignoring case. Example: RegionId "A" checks region A rows with the user
                    // flags and sets every other row to false.
                    if(model.PermissionsFacilities[i].Facility.VistaSite.Visn.Region.Id.extension.Equals(model.RegionId, StringComparison.InvariantCultureIgnoreCase))
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = readSite, WriteAccess = writeSite };
                    else
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = false, WriteAccess = false };
                }

                // Re-sorts by city with the same key as GetUserPermissions, so all branches
                // present rows in the same order.
                model.PermissionsFacilities = model.PermissionsFacilities.OrderBy(a => a.Facility.Address1 != null ? (!string.IsNullOrEmpty(a.Facility.Address1.city) ? a.Facility.Address1.city : string.Empty) : string.Empty).ToList();

                return;
            }

            //If is a Visn user all the facilities from the specified visn are checked
            if (model.Data.VisnUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
            {
                // Same scheme as the regional branch, matched on the VistaSite's VISN Id.extension
                // against VisnId.
                if(model.DisplayOnlySelectedFacilities)
                    model.PermissionsFacilities = model.PermissionsFacilities.Where(a => a.Facility.VistaSite.Visn.Id.extension.Equals(model.VisnId, StringComparison.InvariantCultureIgnoreCase)).ToList();

                for(int i = 0; i < model.PermissionsFacilities.Count; i++)
                {
                    if(model.PermissionsFacilities[i].Facility.VistaSite.Visn.Id.extension.Equals(model.VisnId, StringComparison.InvariantCultureIgnoreCase))
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = readSite, WriteAccess = writeSite };
                    else
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = false, WriteAccess = false };
                }

                model.PermissionsFacilities = model.PermissionsFacilities.OrderBy(a => a.Facility.Address1 != null ? (!string.IsNullOrEmpty(a.Facility.Address1.city) ? a.Facility.Address1.city : string.Empty) : string.Empty).ToList();

                return;
            }

            // Site-level roles get only the facility whose Id.extension equals FacilityId checked.
            if (model.Data.SiteUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
                model.Data.EMSUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
                model.Data.EMSSupervisorUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
                model.Data.AdminUser.code.Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
            {
                if(model.DisplayOnlySelectedFacilities)
                    model.PermissionsFacilities = model.PermissionsFacilities.Where(a => a.Facility.Id.extension.Equals(model.FacilityId, StringComparison.InvariantCultureIgnoreCase)).ToList();

                for(int i = 0; i < model.PermissionsFacilities.Count; i++)
                {
                    if(model.PermissionsFacilities[i].Facility.Id.extension.Equals(model.FacilityId, StringComparison.InvariantCultureIgnoreCase))
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = readSite, WriteAccess = writeSite };
                    else
                        model.PermissionsFacilities[i] = new PermissionFacility() { Facility = model.PermissionsFacilities[i].Facility, ReadAccess = false, WriteAccess = false };
                }

                model.PermissionsFacilities = model.PermissionsFacilities.OrderBy(a => a.Facility.Address1 != null ? (!string.IsNullOrEmpty(a.Facility.Address1.city) ? a.Facility.Address1.city : string.Empty) : string.Empty).ToList();

                return;
            }

            // No recognised role is Yes, so no facility rows are offered.
            model.PermissionsFacilities = new List<PermissionFacility>();
        }

        /// <summary>
        /// Loads the strict-decision vocabulary and the cascading region, VISN and facility lists,
        /// repairing each selected id so it belongs to its parent list. Example: a post with region
        /// B but a VisnId from region A finds no match in B's VISNs, so VisnId becomes B's first
        /// VISN, and FacilityId is then reset the same way. Each level needs at least one entry,
        /// since FirstOrDefault().Id is read without a null check.
        /// </summary>
        private void FillAddEditUserModel(AdminUserAddEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            model.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.StrictDecision);
            model.Regions = FacadeManager.EntityInterface.GetRegions();

            // Guid.Empty's string form counts as no selection, just like an empty value.
            if(string.IsNullOrEmpty(model.RegionId) || model.RegionId.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase))
                model.RegionId = model.Regions.FirstOrDefault().Id.extension;

            // VISNs are fetched for the possibly just-defaulted RegionId, so this must follow the
            // region step.
            model.Visns = FacadeManager.EntityInterface.GetVisns(new II(loggedUser.Domain, model.RegionId));

            if(string.IsNullOrEmpty(model.VisnId) || model.VisnId.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase) || model.Visns.Where(a => a.Id.extension.Equals(model.VisnId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                model.VisnId = model.Visns.FirstOrDefault().Id.extension;

            // Facilities are mapped to Site entries named "Code - Name" through CreateSite.
            model.Facilities = FacadeManager.EntityInterface.GetFacilitiesByVisn(new II(loggedUser.Domain, model.VisnId)).Select(a => CreateSite(a)).ToList();

            if(string.IsNullOrEmpty(model.FacilityId) || model.FacilityId.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase) || model.Facilities.Where(a => a.Id.extension.Equals(model.FacilityId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                model.FacilityId = model.Facilities.FirstOrDefault().Id.extension;
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Loads every sister-site group. When p is present, it preselects the group whose record
        /// number is the integer in QueryStrings["id"]. int.Parse throws a FormatException for a
        /// non-integer id.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult SisterSiteAddEdit(string p)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            AdminSisterSiteAddEditViewModel model = new AdminSisterSiteAddEditViewModel();

            // Must precede SetDefaultSisterSitesGroup, which searches the list loaded here.
            FillSisterSiteViewModel(model);
            SetDefaultSisterSitesGroup(model, string.IsNullOrEmpty(p) ? null : new int?(int.Parse(QueryStrings["id"])));

            return View(model);
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// The select button reloads the page on the chosen group. Otherwise the posted codes are
        /// converted, checked and saved, and the result message is shown on the SisterSiteEditSaved
        /// view.
        /// </summary>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult SisterSiteAddEdit(AdminSisterSiteAddEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            // The chosen SisterSiteNumber is encrypted with the user's salt under key "id". The
            // GET action reads it back through QueryStrings.
            if(!String.IsNullOrEmpty(model.BtnSelectSisterSite))
                return this.RedirectToAction(act => act.SisterSiteAddEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.SisterSiteNumber.ToString() }, loggedUser.Salt)));

            // The group list is reloaded because it is not posted back and the existence check
            // below searches it.
            FillSisterSiteViewModel(model);

            SisterSitesGroup sisterSitesGroup;
            string stringRepresentation = string.Empty;

            // RecordNumber must have a value here, because the explicit cast from an empty
            // nullable throws. A non-blank stringRepresentation is used below as the text of codes
            // to report as unknown.
            GetSistersIdentifierFromCodes(out sisterSitesGroup, out stringRepresentation, new SisterSitesGroup() { RecordNumber = (int)model.RecordNumber, SiteCodeList = model.SisterSiteCodes });

            // Three outcomes: an unknown record with blank codes saves nothing; codes reported as
            // unknown save nothing and are listed in the message; otherwise the group is saved.
            if(model.SisterSitesGroups.Where(a => a.RecordNumber == model.RecordNumber).FirstOrDefault() == null && string.IsNullOrWhiteSpace(model.SisterSiteCodes))
            {
                model.MessageForSisterSiteEditSaved = Strings.NothingADDEDUPDATEDMissingOrBlankDataFields;
            }
            else if(!string.IsNullOrWhiteSpace(stringRepresentation))
            {
                model.MessageForSisterSiteEditSaved = String.Format(Strings.NothingADDEDUPDATEDTheFollowingCodesDoNotExistInTORSATRADatabase, stringRepresentation);
            }
            else
            {
                // The save is keyed by SisterSiteNumber, and the converted group is the one
                // produced by GetSistersIdentifierFromCodes.
                FacadeManager.ConfigurationInterface.SaveSisterSites(model.SisterSiteNumber, sisterSitesGroup);
                SetDefaultSisterSitesGroup(model, model.RecordNumber);

                model.MessageForSisterSiteEditSaved = String.Format(Strings.SisterSiteEditSavedInfo, model.RecordNumber, model.SisterSiteCodes.ToUpper());
            }

            // The same result view serves all three outcomes; only the message differs.
            return View("SisterSiteEditSaved", model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Loads all groups in code form and wraps each one. An entry with no Model is inserted at
        /// index 0, which SetDefaultSisterSitesGroup treats as a cleared selection.
        /// </summary>
        private void FillSisterSiteViewModel(AdminSisterSiteAddEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            // GetSisterSites already converts stored identifiers into site codes.
            IList<SisterSitesGroup> sites = GetSisterSites();

            model.SisterSitesGroups = sites.Select(x => new SisterSiteGroupViewModel() { Model = x }).ToList();

            model.SisterSitesGroups.Insert(0, new SisterSiteGroupViewModel());

            model.LoggedUser = loggedUser;

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// When id is null or matches no group, the model is left unchanged. On a match,
        /// SisterSiteNumber takes the wrapper's RecordNumber. RecordNumber and SisterSiteCodes take
        /// the Model's values, or null for the entry with no Model.
        /// </summary>
        private void SetDefaultSisterSitesGroup(AdminSisterSiteAddEditViewModel model, int? id)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);
            try {

            if(id != null)
            {
                SisterSiteGroupViewModel sisterSiteGroup = model.SisterSitesGroups.Where(a => a.RecordNumber == id.Value).FirstOrDefault();

                if(sisterSiteGroup != null)
                {
                    model.SisterSiteNumber = sisterSiteGroup.RecordNumber;

                    if(sisterSiteGroup.Model != null)
                    {
                        model.RecordNumber = sisterSiteGroup.Model.RecordNumber;
                        model.SisterSiteCodes = sisterSiteGroup.Model.SiteCodeList;
                    }
                    else
                    {
                        model.RecordNumber = null;
                        model.SisterSiteCodes = null;
                    }
                }
            }
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Converts each stored group with GetSistersCodeFromIdentifier, keeping the facade's
        /// order. With no stored groups it returns an empty list, not null.
        /// </summary>
        private IList<SisterSitesGroup> GetSisterSites()
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);
            try {

            IList<SisterSitesGroup> sites = new List<SisterSitesGroup>();

            // Each group is converted before it is added, so callers only ever see the code form.
            foreach(SisterSitesGroup x in FacadeManager.ConfigurationInterface.GetSisterSites())
                sites.Add(GetSistersCodeFromIdentifier(x));

            return sites;
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Builds the facility edit page: vocabularies, a facility dropdown and, when p is present,
        /// the selected facility's details, settings, sister groups, integrated sites and user
        /// operations. Without a selection, only the lists and a "no facility" short name are
        /// filled.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult FacilityEdit(string p)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            AdminFacilityEditViewModel model = new AdminFacilityEditViewModel();

            // Yes/No choices, states and time zones for the form's dropdowns.
            model.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.StrictDecision);
            model.States = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.State);
            model.TimeZones = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.TimeZone);
            // An empty first time-zone option, so a facility without a zone shows no zone rather
            // than the first real one.
            model.TimeZones.Insert(0, new CD() { code = string.Empty, displayName = string.Empty });

            // Active facilities come first, then rows are ordered by code. Example: Code "ABC",
            // city "X", SiteNumber 12, alive gives "ABC - X (12 - ACTIVE: YES)". Only Id and Name
            // are kept.
            model.Facilities = FacadeManager.EntityInterface.GetFacilities().OrderByDescending(f => f.IsAlive).ThenBy(f => f.Code).Select(f => new Facility() { Id = f.Id, Name = f.Code + " - " + (f.Address1 != null ? (!string.IsNullOrEmpty(f.Address1.city) ? f.Address1.city : string.Empty) : string.Empty) + " (" + f.SiteNumber + " - ACTIVE: " + FormatIsAlive(f.IsAlive) + ")" }).ToList();

            // The lookup runs before the placeholder is inserted, so it can only match a real
            // facility. The match is the light projected copy, which is why it is reloaded below.
            Facility facility = string.IsNullOrEmpty(p) ? null : model.Facilities.Where(f => f.Id.extension.Equals(QueryStrings["id"], StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            // The placeholder option carries Guid.Empty's string form as its id.
            model.Facilities.Insert(0, new Facility() { Id = new II() { extension = Guid.Empty.ToString() }, Name = Strings.SelectFacility });

			if (model.SisterSitesGroups == null)
				model.SisterSitesGroups = new List<SisterSiteGroupViewModel>();

			// The first sister-group entry has no Model, ahead of the facility's own groups.
			model.SisterSitesGroups.Insert(0, new SisterSiteGroupViewModel());

            if(facility != null)
            {
                // Reloads the full facility, since the dropdown copy holds only Id and Name.
                facility = FacadeManager.EntityInterface.GetFacility(facility.Id);

                // Divisions are limited to the facility's VistaSite code. The label is the
                // upper-cased name plus the text after the first underscore in the code. Example:
                // code "5_12" with name "main" gives "MAIN {IEN:12}", where IEN is the label from
                // Strings.IEN. With no underscore, IndexOf gives -1 and the whole code is used.
                model.VistaDivisionList = FacadeManager.VocabularyInterface.GetVocabularyByVistaCode(TORSATRA.Facade.Data.Util.Vocabulary.VistaDivision, facility.VistaSite.Code).Select(
                    a => new CD()
                    {
                        code = a.code,
                        codeSystem = a.codeSystem,
                        codeSystemName = a.codeSystemName,
                        displayName = a.displayName.ToUpper() + " {" + Strings.IEN + ":" + a.code.Substring(a.code.IndexOf("_") + 1) + "}"
                    }).ToList();

                if(model.VistaDivisionList == null)
                    model.VistaDivisionList = new List<CD>();
                
                model.FacilityCode = facility.Code;
                model.FacilityName = facility.Name;
                // Missing contact parts show as empty strings instead of failing on null.
                model.FacilityPOCContact = facility.PersonContactName != null ? facility.PersonContactName.text : string.Empty;
                model.FacilityPOCEmail = facility.PersonContactEmail != null ? facility.PersonContactEmail.value : string.Empty;
                model.FacilityPOCTelephone = facility.PersonContactPhone != null ? facility.PersonContactPhone.value : string.Empty;
                model.FacilityAddress1 = facility.Address1 != null ? facility.Address1.streetName : string.Empty;
                model.FacilityAddress2 = facility.Address2 != null ? facility.Address2.streetName : string.Empty;
                model.FacilityCity = facility.Address1 != null ? facility.Address1.city : string.Empty;
                // The state is held in Address1.county; the POST action writes it back there.
                model.FacilityState = facility.Address1 != null ? facility.Address1.county : string.Empty;
                model.FacilityZip = facility.Address1 != null ? facility.Address1.postalCode : string.Empty;
                model.FacilityIdentifier = facility.Id.extension;
                // Example: Code "ABC", SiteNumber 12 and city "X" give "ABC (12 - X)". With no
                // city it is "ABC (12)".
                model.FacilityShortName = facility.Code + " (" + facility.SiteNumber + (string.IsNullOrEmpty(model.FacilityCity) ? "" : " - " + model.FacilityCity) + ")";
                model.VISNCode = facility.VistaSite.Visn.Number;
                // The region number is shown as text.
                model.RegionCode = facility.VistaSite.Visn.Region.Number.ToString();
                // IsAlive is turned into a Yes/No code for the dropdown.
                model.IsAliveSite = CreateStrictDecisionCD(facility.IsAlive);

                // When no settings are stored, the settings fields keep their defaults and the
                // division list gets no leading choice.
                var settings = FacadeManager.ConfigurationInterface.GetFacilitySettings(facility.Id);

                if(settings != null)
                {
                    // Shows the web server's local standard time-zone name next to the facility's
                    // own zone.
                    model.TORSATRAServerTimeZone = TimeZoneInfo.Local.StandardName;
                    model.LocalTimeAdjust = settings.LocalTimeAdjust;
                    model.WardPrefix = settings.WardPrefix;
                    model.ADTPrefix = settings.ADTPrefix;
                    model.WardSuffix = settings.WardSuffix;
                    model.ADTSuffix = settings.ADTSuffix;
                    model.EMSMailSender = settings.EMSMailSender;
                    model.EventMailSender = settings.EventMailSender;
                    model.SiteAlias1 = settings.SiteAlias1;
                    model.SiteAlias2 = settings.SiteAlias2;
                    model.SiteAlias3 = settings.SiteAlias3;
                    model.FacilitySiteTimeZoneCode = (settings.FacilitySiteTimeZone != null ? settings.FacilitySiteTimeZone.code : null);

                    // The facility's stored groups are appended after the empty entry, each
                    // converted to site codes.
                    foreach(SisterSitesGroup x in settings.SisterSitesGroups)
                        model.SisterSitesGroups.Add(new SisterSiteGroupViewModel() { Model = GetSistersCodeFromIdentifier(x) });

                    model.IntegratedSisterSiteId = settings.IntegratedSiteSisterGroupId;
                    // Missing Yes/No settings are shown as "No".
                    model.IntegratedFacilityCode = settings.IntegratedFacility != null ? settings.IntegratedFacility.code : "No";
                    model.AutoRemovalWaitingListCode = settings.AutoRemovalWaitingList != null ? settings.AutoRemovalWaitingList.code : "No";

                    // The allowed-access list only appears for an integrated facility with a
                    // non-zero integrated group id.
                    if(settings.IntegratedFacility != null && settings.IntegratedFacility.code == "Yes" && settings.IntegratedSiteSisterGroupId != 0)
                    {
                        model.ShowAllowedAccessSites = true;
                        model.IntegratedSiteList = BuildIntegratedSitesList(settings, facility.Code);
                    }
                    else
                        model.ShowAllowedAccessSites = false;

                    // With a stored medical center id, the first choice is a clear option. Without
                    // one, it is a select prompt. The POST maps both texts to null.
                    if(settings.MedicalCenterID != null)
                    {
                        model.VistaDivisionList.Insert(0, new CD() { code = Strings.ClearMedicalCenterId, displayName = Strings.ClearMedicalCenterId });
                        model.MedicalCenterID = settings.MedicalCenterID;
                    }
                    else
                    {
                        //Just want it to say Select a center id, so the end user has to explicitly pick one.
                        model.VistaDivisionList.Insert(0, new CD() { code = Strings.SelectMedicalCenterId, displayName = Strings.SelectMedicalCenterId });
                    }

                    model.EMSUserName = settings.EMSDefaultUserName;
                    model.KioskUserName = settings.KioskDefaultUserName;
                }

                // The identifier pairs the logged user's domain with the facility's extension.
                II iiFacility = new II(loggedUser.Domain, model.FacilityIdentifier);

                // Each user operation is wrapped so the view can tick it for changes or removal.
                model.UsersOperations = FacadeManager.UserInterface.GetUserOperations(iiFacility).Select(i => new CheckItem<UserOperations>() { Item = i }).ToList();
            }
            else
            {
                // Without a selection, only the short name is filled.
                model.FacilityShortName = Strings.NoFacilitySelected;
            }

            model.LoggedUser = loggedUser;

			// Guarantees a non-null division list for the view when no facility was selected.
			if (model.VistaDivisionList == null)
				model.VistaDivisionList = new List<CD>();

            return View(model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Lists the facility's sister sites from the integrated group, skipping itself and codes
        /// with no facility. Each site is flagged when its Id.extension appears in
        /// IntegratedSiteSisterList. Example: group "AAA, BBB, CCC" for facility "AAA" gives rows
        /// for BBB and CCC, with BBB flagged when its id is in the list. Both Contains checks are
        /// substring tests, not whole-code matches.
        /// </summary>
        private IList<FacilitySisterSitesGroupViewModel> BuildIntegratedSitesList(FacilitySettings facilitySettings, string facilityCode)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            IList<FacilitySisterSitesGroupViewModel> sites = new List<FacilitySisterSitesGroupViewModel>();

            // Only the group whose RecordNumber equals IntegratedSiteSisterGroupId is used; none
            // gives null.
            string strSistersSites = facilitySettings.SisterSitesGroups.Where(a => a.RecordNumber == facilitySettings.IntegratedSiteSisterGroupId).Select(a => a.SiteCodeList).FirstOrDefault();

            if(!string.IsNullOrWhiteSpace(strSistersSites) && strSistersSites.Contains(facilityCode))
            {
                // Splitting only on commas leaves spaces, which the Trim calls below remove.
                string[] splittedSitesCodes = strSistersSites.Split(new char[] { ',' });

                foreach(string s in splittedSitesCodes)
                {
                    //To avoid include the facility itself
                    if(s.Trim() != facilityCode)
                    {
                        //To avoid display a sister site code that do not exists in the database
                        var site = FacadeManager.EntityInterface.GetFacilityByCode(s.Trim());

                        if (site != null)
                        {
                            if(!string.IsNullOrWhiteSpace(facilitySettings.IntegratedSiteSisterList) && facilitySettings.IntegratedSiteSisterList.Contains(site.Id.extension))
                            {
                                sites.Add(new FacilitySisterSitesGroupViewModel()
                                    {
                                        Site = site,
                                        IsIntegratedSite = true
                                    });
                            }
                            else
                            {
                                sites.Add(new FacilitySisterSitesGroupViewModel()
                                {
                                    Site = site,
                                    IsIntegratedSite = false
                                });
                            }
                        }
                    }
                }
            }

            // An empty list is returned when the group is blank or does not contain the facility's
            // code.
            return sites;
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// The facility always comes from QueryStrings["id"]; p itself is not read. First()
        /// requires at least one user domain.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult AddUserOperations(string p)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            AddUserOperationsModel model = new AddUserOperationsModel();
            model.FacilityId = QueryStrings["id"];

            model.Domains = FacadeManager.UserInterface.GetUserDomains();
            model.SelectedDomain = model.Domains.First();

            II facilityIdentifier = new II(loggedUser.Domain, model.FacilityId);

            // The facility is loaded only to show its name.
            model.FacilityName = (FacadeManager.EntityInterface.GetFacility(facilityIdentifier)).Name;

            model.LoggedUser = loggedUser;

            return View(model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Domains are not posted back, so they are reloaded. Search text is trimmed when present.
        /// A null search result leaves model.Users as it was.
        /// </summary>
        [HttpPost]
        [ReadPermissionAuthFilter]
        public ActionResult SearchUsers(AddUserOperationsModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            // Reloads the domain list before re-rendering the AddUserOperations view.
            model.Domains = FacadeManager.UserInterface.GetUserDomains();

            II facilityId = new II(loggedUser.Domain, model.FacilityId);

            IList<User> users = FacadeManager.UserInterface.SearchUsers(model.SelectedDomain, !string.IsNullOrEmpty(model.SearchText) ? model.SearchText.Trim() : model.SearchText);

            if(users != null)
                model.Users = users.Select(u => new CheckItem<User>() { Item = u }).ToList();

            model.LoggedUser = loggedUser;

            return View("AddUserOperations", model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Maps a user to an operations row keyed by the user's Id.extension, carrying the user
        /// name.
        /// </summary>
        private static UserOperations ToUserOperations(User user)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
                // The conversion always marks both TorsatraRead and TorsatraWrite true.
                return new UserOperations() { UserId = user.Id.extension, TorsatraRead = true, TorsatraWrite = true, UserName = user.UserName };
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Grants read and write on the posted facility to each ticked user, then returns to that
        /// facility's edit page. model.Users must be non-null.
        /// </summary>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult AddUserOperations(AddUserOperationsModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {


            II facilityId = new II(loggedUser.Domain, model.FacilityId);

            List<PermissionFacility> permissionsFacilities = new List<PermissionFacility>();

            // One permission row with both flags true is shared by every grant call.
            permissionsFacilities.Add(new PermissionFacility() { Facility = new Facility() { Id = facilityId }, ReadAccess = true, WriteAccess = true });

            foreach(CheckItem<User> ui in model.Users.Where(a => a.IsChecked).ToList())
                FacadeManager.UserInterface.AddUserOperations(ui.Item.UserName, permissionsFacilities);

            return this.RedirectToAction(act => act.FacilityEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.FacilityId }, loggedUser.Salt)));

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Builds the removal confirmation model from the ticked user-operation rows. When no rows
        /// were posted, it returns to the facility edit page.
        /// </summary>
        private ActionResult RemoveUsers(AdminFacilityEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            if(!string.IsNullOrEmpty(model.BtnSelectFacilityEdit))
                this.RedirectToAction(act => act.FacilityEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.FacilityIdentifier }, loggedUser.Salt)));

            if(model.UsersOperations == null)
                return this.RedirectToAction(act => act.FacilityEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.FacilityIdentifier }, loggedUser.Salt)));

            II facilityId = new II(loggedUser.Domain, model.FacilityIdentifier);

            RemoveUserOperationsModel removeModel = new RemoveUserOperationsModel();
            removeModel.FacilityId = model.FacilityIdentifier;
            removeModel.FacilityName = (FacadeManager.EntityInterface.GetFacility(facilityId)).Name;
            // Only ticked rows go on to the confirmation page.
            IList<UserOperations> uo = model.UsersOperations.Where(c => c.IsChecked).Select(c => c.Item).ToList();
            removeModel.UserOperations = uo;
            removeModel.LoggedUser = loggedUser;

            return View("RemoveUserOperations", removeModel);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// For each confirmed user, the stored row is looked up by UserId. When found, removal is
        /// sent with the stored read/write flags rather than the posted ones, so it matches what is
        /// held. Users with no stored row are skipped.
        /// </summary>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult RemoveUserOperations(RemoveUserOperationsModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {

            II facilityId = new II(loggedUser.Domain, model.FacilityId);

            List<PermissionFacility> permissionsFacilities = new List<PermissionFacility>();

            // One permission row is reused; its flags are overwritten before each removal call.
            permissionsFacilities.Add(new PermissionFacility() { Facility = new Facility() { Id = facilityId }, ReadAccess = false, WriteAccess = false });

            List<UserOperations> list = FacadeManager.UserInterface.GetUserOperations(facilityId).ToList();

            UserOperations uo = null;

            foreach(UserOperations op in model.UserOperations)
            {
                uo = list.Where(a => a.UserId == op.UserId).FirstOrDefault();

                if(uo != null)
                {
                    // Example: a stored row with Read true and Write false is removed with those
                    // same flags.
                    permissionsFacilities[0].ReadAccess = uo.TorsatraRead;
                    permissionsFacilities[0].WriteAccess = uo.TorsatraWrite;

                    FacadeManager.UserInterface.RemoveUserOperations(op.UserName, permissionsFacilities);
                }

                uo = null;
            }

            return this.RedirectToAction(act => act.FacilityEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.FacilityId }, loggedUser.Salt)));
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Builds a Yes or No code whose display name equals its code, without a code system.
        /// </summary>
        private CD CreateStrictDecisionCD(bool value)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            return (value ? new CD {code = "Yes", displayName = "Yes"} : new CD {code = "No", displayName = "No"});
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Saves a facility edit. Button requests and a missing facility id return before any save.
        /// Validation failures re-render with rebuilt sister-site data. Otherwise the facility, its
        /// settings, changed user operations and the VistA settings are saved in that order before
        /// the confirmation view.
        /// </summary>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult FacilityEdit(AdminFacilityEditViewModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            // The select button reloads the GET page for the chosen facility.
            if(!string.IsNullOrEmpty(model.BtnSelectFacilityEdit))
                return this.RedirectToAction(act => act.FacilityEdit(EncryptQueryString(new string[] { "id" }, new string[] { model.FacilityIdentifier }, loggedUser.Salt)));

            // Removal goes to the confirmation page built by RemoveUsers.
            if(!string.IsNullOrEmpty(model.BtnRemoveUsers))
                return RemoveUsers(model);

            model.LoggedUser = loggedUser;

            // With no facility chosen, the confirmation view is shown and nothing is saved.
            if(model.FacilityIdentifier == null)
                return View("FacilityEditSaved", model);

            // Write without read on any user row fails validation. The loop stops at the first
            // offending row, and ViewData records which form the error belongs to.
            if(model.UsersOperations != null)
            {
                foreach(var c in model.UsersOperations)
                {
                    if(!c.Item.TorsatraRead && c.Item.TorsatraWrite)
                    {
                        //Add erro form and message
                        ViewData[InputHelpers.FormNameKey] = "AddEditUserOperations";
                        ModelState.AddModelError(string.Empty, "Read Access is required for facilities with Write Access.");
                        break;
                    }
                }
            }

            // Vocabularies are reloaded because they are not posted back.
            model.StrictDecisions = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.StrictDecision);
            model.States = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.State);
            model.TimeZones = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.TimeZone);

            model.Facilities = FacadeManager.EntityInterface.GetFacilities();
            // First throws InvalidOperationException when no facility matches FacilityIdentifier.
            Facility facility = model.Facilities.First(x => x.Id.extension.Equals(model.FacilityIdentifier, StringComparison.InvariantCultureIgnoreCase));
            // The placeholder is inserted after the lookup so it can never be the matched
            // facility.
            model.Facilities.Insert(0, new Facility() { Id = new II(), Name = Strings.SelectFacilityName });
            
            // This list holds every division, labelled like "MAIN IEN: 12" for code "5_12".
            model.VistaDivisionList = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.VistaDivision).Select(
                a => new CD() { code = a.code, codeSystem = a.codeSystem, codeSystemName = a.codeSystemName, displayName = a.displayName.ToUpper() + " IEN: " + a.code.Substring(a.code.IndexOf("_") + 1)}).ToList();

            // A facility with no stored settings is saved as one whose settings are all empty.
            FacilitySettings settings = FacadeManager.ConfigurationInterface.GetFacilitySettings(facility.Id) ?? new FacilitySettings();

		// An EMS password is required only when a user name is entered, no new password is posted
		// and none is stored. Example: a name plus a blank password with a stored password passes,
		// and the stored one is kept below.
		if (!string.IsNullOrEmpty(model.EMSUserName) && string.IsNullOrEmpty(model.EMSPassword) && string.IsNullOrEmpty(settings.EMSDefaultPassword))
		{
			ViewData[InputHelpers.FormNameKey] = Strings.EMS;
			ModelState.AddModelError("EMSPassword", "EMS Password is required!");
		}

		// The kiosk credentials follow the same rule as the EMS ones.
		if (!string.IsNullOrEmpty(model.KioskUserName) && string.IsNullOrEmpty(model.KioskPassword) && string.IsNullOrEmpty(settings.KioskDefaultPassword))
		{
			ViewData[InputHelpers.FormNameKey] = Strings.Kiosk;
			ModelState.AddModelError("KioskPassword", "Whiteboard Kiosk Password is required!");
		}

		// The invalid form is re-rendered with the server time zone, the sister groups and the
		// integrated-site list rebuilt the same way as the GET action.
		if (!ModelState.IsValid)
		{
			model.TORSATRAServerTimeZone = TimeZoneInfo.Local.StandardName;

			if (model.SisterSitesGroups == null)
				model.SisterSitesGroups = new List<SisterSiteGroupViewModel>();

			model.SisterSitesGroups.Insert(0, new SisterSiteGroupViewModel());

			if (settings != null)
			{
				foreach (SisterSitesGroup x in settings.SisterSitesGroups)
					model.SisterSitesGroups.Add(new SisterSiteGroupViewModel() { Model = GetSistersCodeFromIdentifier(x) });

				model.IntegratedSisterSiteId = settings.IntegratedSiteSisterGroupId;

				if (settings.IntegratedFacility != null && settings.IntegratedFacility.code == "Yes" && settings.IntegratedSiteSisterGroupId != 0)
				{
					model.ShowAllowedAccessSites = true;
					model.IntegratedSiteList = BuildIntegratedSitesList(settings, facility.Code);
				}
				else
					model.ShowAllowedAccessSites = false;
			}

			return View(model);
		}

		// Reloads the stored facility so fields missing from the form keep their stored values;
		// posted fields then overwrite it.
		facility = FacadeManager.EntityInterface.GetFacility(facility.Id);

		// Missing address and contact parts are created so the assignments below have an object to
		// write to.
		if (facility.Address1 == null)
			facility.Address1 = new AD();

		// Address text is upper-cased. Empty fields are stored as empty strings rather than null.
		facility.Address1.streetName = !string.IsNullOrEmpty(model.FacilityAddress1) ? model.FacilityAddress1.ToUpper() : string.Empty;
		facility.Address1.city = !string.IsNullOrEmpty(model.FacilityCity) ? model.FacilityCity.ToUpper() : string.Empty;
		// The state is written into county, matching where the GET action reads it.
		facility.Address1.county = !string.IsNullOrEmpty(model.FacilityState) ? model.FacilityState.ToUpper() : string.Empty;
		facility.Address1.postalCode = !string.IsNullOrEmpty(model.FacilityZip) ? model.FacilityZip.ToUpper() : string.Empty;

		if (facility.Address2 == null)
			facility.Address2 = new AD();

		facility.Address2.streetName = !string.IsNullOrEmpty(model.FacilityAddress2) ? model.FacilityAddress2.ToUpper() : string.Empty;

		// The code is stored as posted, without upper-casing.
		facility.Code = model.FacilityCode;

		facility.Name = model.FacilityName != null ? model.FacilityName.ToUpper() : string.Empty;

		// Only the exact code "Yes" (case-sensitive) marks the facility active; null or anything
		// else gives false.
		facility.IsAlive = model.IsAliveSite != null ? (model.IsAliveSite.code == "Yes" ? true : false) : false;

		if (facility.PersonContactName == null)
			facility.PersonContactName = new ST();
		facility.PersonContactName.text = !string.IsNullOrWhiteSpace(model.FacilityPOCContact) ? model.FacilityPOCContact.ToUpper() : string.Empty;

		if (facility.PersonContactEmail == null)
			facility.PersonContactEmail = new TEL();
		// Email and telephone are lower-cased.
		facility.PersonContactEmail.value = !string.IsNullOrWhiteSpace(model.FacilityPOCEmail) ? model.FacilityPOCEmail.ToLower() : string.Empty;

		if (facility.PersonContactPhone == null)
			facility.PersonContactPhone = new TEL();
		facility.PersonContactPhone.value = !string.IsNullOrWhiteSpace(model.FacilityPOCTelephone) ? model.FacilityPOCTelephone.ToLower() : string.Empty;

		// The VISN is found by Number equal to VISNCode. No match assigns null. VistaSite must
		// already be set on the facility.
		Visn visn = FacadeManager.EntityInterface.GetVisns().FirstOrDefault(x => x.Number == model.VISNCode);
		facility.VistaSite.Visn = visn;

		FacadeManager.EntityInterface.SaveFacility(facility);

		// When the edited facility is the logged user's own (extension and root both match,
		// ignoring case), loggedUser.Facility is replaced with the saved object.
		if (facility.Id.extension.Equals(loggedUser.Facility.Id.extension, StringComparison.InvariantCultureIgnoreCase) &&
			facility.Id.root.Equals(loggedUser.Facility.Id.root, StringComparison.InvariantCultureIgnoreCase))
		{
			loggedUser.Facility = facility;
		}

		// The settings are built fresh from posted values. Only the passwords fall back to the
		// stored settings; any field not set below keeps the new object's defaults.
		FacilitySettings facilitySettings = new FacilitySettings();

		//Saving the provided time adjust
		facilitySettings.LocalTimeAdjust = model.LocalTimeAdjust;

		facilitySettings.IntegratedSiteSisterGroupId = model.IntegratedSisterSiteId;

		//Saving the TORSATRA server time zone
		facilitySettings.TORSATRAServerTimeZone = TimeZoneInfo.Local.StandardName;

		facilitySettings.WardPrefix = model.WardPrefix;
		facilitySettings.ADTPrefix = model.ADTPrefix;
		facilitySettings.WardSuffix = model.WardSuffix;
		facilitySettings.ADTSuffix = model.ADTSuffix;
		facilitySettings.EMSMailSender = model.EMSMailSender;
		facilitySettings.EventMailSender = model.EventMailSender;
		facilitySettings.SiteAlias1 = model.SiteAlias1;
		facilitySettings.SiteAlias2 = model.SiteAlias2;
		facilitySettings.SiteAlias3 = model.SiteAlias3;
		// No time-zone code gives a null zone.
		facilitySettings.FacilitySiteTimeZone = !string.IsNullOrEmpty(model.FacilitySiteTimeZoneCode) ? new CD() { code = model.FacilitySiteTimeZoneCode } : null;
		// Both Yes/No settings are matched to StrictDecisions ignoring case; an unmatched code
		// gives null.
		facilitySettings.IntegratedFacility = model.StrictDecisions.Where(a => a.code.Equals(model.IntegratedFacilityCode, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
		facilitySettings.AutoRemovalWaitingList = model.StrictDecisions.Where(a => a.code.Equals(model.AutoRemovalWaitingListCode, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

		// A non-integrated facility has its integrated list cleared. An integrated one with no
		// posted rows leaves the list unassigned.
		if (facilitySettings.IntegratedFacility == null || facilitySettings.IntegratedFacility.code == "No")
			facilitySettings.IntegratedSiteSisterList = string.Empty;
		else
		{
			if (model.IntegratedSiteList != null && model.IntegratedSiteList.Count > 0)
			{
				// Flagged site ids are joined with ", ". Example: ids a, b and c with a and c
				// flagged give "a, c". BuildIntegratedSitesList reads this back with Contains.
				IList<string> sites = model.IntegratedSiteList.Where(a => a.IsIntegratedSite).Select(a => a.Site.Id.extension).ToList();

				string integratedSites = string.Empty;

				foreach (string s in sites)
				{
					if (string.IsNullOrWhiteSpace(integratedSites))
						integratedSites = s;
					else
						integratedSites += ", " + s;
				}

				facilitySettings.IntegratedSiteSisterList = integratedSites;
			}
		}

		// Both prompt texts from the division dropdown mean no medical center id.
		if (model.MedicalCenterID == Strings.ClearMedicalCenterId || model.MedicalCenterID == Strings.SelectMedicalCenterId)
			facilitySettings.MedicalCenterID = null;
		else
			facilitySettings.MedicalCenterID = model.MedicalCenterID;

		facilitySettings.EMSDefaultUserName = model.EMSUserName;
		// A newly posted password is encrypted. A blank one keeps the stored value, which is
		// already encrypted, so it is not encrypted again.
		if (!string.IsNullOrEmpty(model.EMSPassword))
			facilitySettings.EMSDefaultPassword = Encryptor.Encrypt(model.EMSPassword);
		else
			facilitySettings.EMSDefaultPassword = settings.EMSDefaultPassword;

		facilitySettings.KioskDefaultUserName = model.KioskUserName;
		if (!string.IsNullOrEmpty(model.KioskPassword))
			facilitySettings.KioskDefaultPassword = Encryptor.Encrypt(model.KioskPassword);
		else
			facilitySettings.KioskDefaultPassword = settings.KioskDefaultPassword;

		//Saving all the setting in diferent tables
		FacadeManager.ConfigurationInterface.SaveFacilitySettings(facility.Id, facilitySettings);

		// Syncs the posted user operations. A changed row is removed with its stored flags, then
		// re-added with the posted flags if either is true. A new row is added if either flag is
		// true. Unchanged rows make no calls. Example: stored (T,T) and posted (T,F) give a
		// removal of (T,T), then an add of (T,F).
		if (model.UsersOperations != null)
		{
			List<PermissionFacility> permissionsFacilities = new List<PermissionFacility>();

			// A single permission row is reused; its flags are set just before each facade call.
			permissionsFacilities.Add(new PermissionFacility() { Facility = new Facility() { Id = facility.Id }, ReadAccess = false, WriteAccess = false });

			List<UserOperations> list = FacadeManager.UserInterface.GetUserOperations(facility.Id).ToList();

			UserOperations uo = null;

			foreach (CheckItem<UserOperations> item in model.UsersOperations)
			{
				uo = list.Where(a => a.UserId == item.Item.UserId).FirstOrDefault();

				if (uo != null)
				{
					if ((uo.TorsatraRead != item.Item.TorsatraRead) || (uo.TorsatraWrite != item.Item.TorsatraWrite))
					{
						permissionsFacilities[0].ReadAccess = uo.TorsatraRead;
						permissionsFacilities[0].WriteAccess = uo.TorsatraWrite;

						FacadeManager.UserInterface.RemoveUserOperations(item.Item.UserName, permissionsFacilities);

						permissionsFacilities[0].ReadAccess = item.Item.TorsatraRead;
						permissionsFacilities[0].WriteAccess = item.Item.TorsatraWrite;

						if (permissionsFacilities[0].ReadAccess || permissionsFacilities[0].WriteAccess)
							FacadeManager.UserInterface.AddUserOperations(item.Item.UserName, permissionsFacilities);
					}
				}
				else
				{
					permissionsFacilities[0].ReadAccess = item.Item.TorsatraRead;
					permissionsFacilities[0].WriteAccess = item.Item.TorsatraWrite;

					if (permissionsFacilities[0].ReadAccess || permissionsFacilities[0].WriteAccess)
						FacadeManager.UserInterface.AddUserOperations(item.Item.UserName, permissionsFacilities);
				}

				uo = null;
			}
		}

		// Saves the time adjust and posted zone code against the facility's VistaSite id. Unlike
		// the facility settings, an empty zone code still gives a CD, with a null or empty code.
		TORSATRA.Facade.Data.VistASettings vistaSetting = new VistASettings() { LocalTimeAdjust = facilitySettings.LocalTimeAdjust, SiteTimeZone = new CD() { code = model.FacilitySiteTimeZoneCode } };
		FacadeManager.ConfigurationInterface.SaveVistASettings(vistaSetting, facility.VistaSite.Id);

        model.LoggedUser = loggedUser;
        
        return View("FacilityEditSaved", model);

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Refreshes the bed-manager cache client, clears the EVS images and clears the time-zone
        /// cache, then shows the confirmation view. Read permission is enough to run it.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult ClearCache()
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            ServicesWrapper.BMService.TORSATRAFactory.BedManagerCacheClientFromWCF.RefreshCache();

            Utilities.ClearEVSImages();

            //Clear timezone cache
            TORSATRA.Facade.TimeZoneUtil.ClearCache();

            return View("CacheConfirmation");

            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Builds a dropdown site named "Code - Name" that keeps the facility's Id.
        /// </summary>
        private Site CreateSite(Facility f)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
            return new Site
            {
                Id = f.Id,
                Name = f.Code + " - " + f.Name
            };
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Preselects the first user domain (First requires one) and runs a search with the model's
        /// SearchText, which is unset on a new model.
        /// </summary>
        [ReadPermissionAuthFilter]
        public ActionResult SelectUser()
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
                SelectUserModel model = new SelectUserModel();
                
                model.Domains = FacadeManager.UserInterface.GetUserDomains();
                model.SelectedDomain = model.Domains.First();
                model.Users = FacadeManager.UserInterface.SearchUsers(model.SelectedDomain, model.SearchText);
                model.LoggedUser = loggedUser;

                return View(model);
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Domains are reloaded because they are not posted back. Search text is trimmed when
        /// present, and the same SelectUser view is re-rendered.
        /// </summary>
        [HttpPost]
        [ReadPermissionAuthFilter]
        public ActionResult SearchUser(SelectUserModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
                model.Domains = FacadeManager.UserInterface.GetUserDomains();
                model.Users = FacadeManager.UserInterface.SearchUsers(model.SelectedDomain, !string.IsNullOrEmpty(model.SearchText) ? model.SearchText.Trim() : model.SearchText);
                model.LoggedUser = loggedUser;

                return View("SelectUser", model);
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Sends the chosen user id, encrypted with the user's salt, to AddEditUser. A non-empty p
        /// there makes it read QueryStrings["id"].
        /// </summary>
        [ReadPermissionAuthFilter]
        [HttpPost]
        public ActionResult SelectUser(SelectUserModel model)
        {
            DateTime start = DateTime.UtcNow;
            if (MinoTia.Tracing.IWTrace.IsEntryEnabled)
                MinoTia.Tracing.IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), start);

            try {
                return this.RedirectToAction(act => act.AddEditUser(EncryptQueryString(new string[] { "id" }, new string[] { model.SelectedUserId }, loggedUser.Salt)));
            }
            finally {
                if (MinoTia.Tracing.IWTrace.IsExitEnabled)
                    MinoTia.Tracing.IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, start);
            }
        }

        /// <summary>
        /// Gives "YES" or "NO" for the "ACTIVE:" part of the facility dropdown names. No tracing
        /// wraps this method.
        /// </summary>
        private string FormatIsAlive(bool isAlive)
        {
            if (isAlive)
                return "Yes".ToUpper();
            else
                return "No".ToUpper();
        }
    }
}
