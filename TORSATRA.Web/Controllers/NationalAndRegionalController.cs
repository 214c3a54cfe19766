/*
 * Builds the national and regional patient waiting page. The GET Index reads the optional query
 * string and calls FillModel to load the lookup lists and the region and VISN tree. It then either
 * loads waiting patients through FillPatientWaitingList or, when only the VISN list is being
 * refreshed, reuses the list kept in TempData, and it stores that list back each time. The POST
 * Index only packs the form selections into an encrypted query string and redirects to the GET
 * action, so both paths render from the same code. GetRegions uses IsRegionalUser to limit a
 * regional user to their own region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MinoTia.HL7.ITS;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Web.Models;
using MinoTia.Tracing;
using System.Reflection;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Utils;
using Microsoft.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// National and Regional controller.
    /// </summary>
    public class NationalAndRegionalController : BaseController
    {
        /// <summary>
        /// NationalAndRegionalViewModel.
        /// </summary>
        /// <returns></returns>
        [ReadPermissionAuthFilter]
        public ActionResult Index(string p)
        {
            DateTime dt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
            }

            try
            {
                string regionExt = null;
                string visnExt = null;
                string selectedNationalPatient = null;
                string selectedSpeciality = null;
                string selectedWaitingTime = null;
                string selectedWaitingView = null;
                bool fillVisn = false;

                // With no p every selection stays null and falls back to the defaults below, so
                // the first visit shows all regions, all VISNs and all specialities.
                if (!string.IsNullOrEmpty(p))
                {
                    regionExt = QueryStrings["regionId"];
                    visnExt = QueryStrings["visnId"];
                    selectedNationalPatient = QueryStrings["selectedNationalPatient"];
                    selectedSpeciality = QueryStrings["specialty"];
                    selectedWaitingTime = QueryStrings["waitingTime"];
                    selectedWaitingView = QueryStrings["waitingView"];
                    // Whenever p is given, fillVisn must hold a value bool.Parse accepts; the POST
                    // action always writes it with bool.ToString, giving "True" or "False".
                    fillVisn = bool.Parse(QueryStrings["fillVisn"]);
                }

                NationalAndRegionalViewModel model = new NationalAndRegionalViewModel();
                // The "ALL" extension acts as the no-filter marker for region and VISN throughout
                // this controller.
                model.DefaultII = new II { root = loggedUser.Domain, extension = "ALL" };
                model.SelectedRegionExtension = string.IsNullOrEmpty(regionExt) ? model.DefaultII.extension : regionExt;
                model.SelectedVisnExtension = string.IsNullOrEmpty(visnExt) ? model.DefaultII.extension : visnExt;
                // FillModel must run before the speciality, waiting time and view defaults below,
                // because they are looked up in lists it fills. It can also reset
                // SelectedVisnExtension to "ALL".
                FillModel(model);
               
                //Clear Modelstate so that no values present in the Modelstate are picked up as the default select list
                ModelState.Clear();
                
                // The default shows only national patients; the comparison in
                // FillPatientWaitingList relies on this same resource string.
                model.SelectedNationalPatient = string.IsNullOrEmpty(selectedNationalPatient) ? TORSATRA.Web.App_GlobalResource.Strings.NationalViewDisplayOnlyNationlPatients : selectedNationalPatient;
                // An empty value picks the "ALL" entry FillModel put at index 0. Otherwise a CD
                // carrying only the code is built, and FillPatientWaitingList later matches that
                // code back to the full entry.
                model.SelectedSpeciality = string.IsNullOrEmpty(selectedSpeciality) ? model.Specialities.Where(a => a.code == "ALL").FirstOrDefault() : new CD { code = selectedSpeciality };
                model.SelectedWaitingTime = string.IsNullOrEmpty(selectedWaitingTime) ? model.WaitingTimes.Where(a => a.code == "CURR").FirstOrDefault() : new CD { code = selectedWaitingTime };
                model.SelectedWaitingView = string.IsNullOrEmpty(selectedWaitingView) ? model.WaitingViews.Where(a => a.code == "Standard").FirstOrDefault() : new CD { code = selectedWaitingView };
                model.VisibilityControlsForCurrentUser = TORSATRA.Web.App_GlobalResource.Strings.VisibleValueOfVisibility;
               
                // fillVisn is true when the post came from a region change, so the earlier results
                // come from TempData instead of a new query.
                if (!fillVisn)
                {
                    FillPatientWaitingList(model);
                }
                else
                {
                    if (model.SelectedWaitingView.code == "Standard")
                    {
                        model.StandardPatientWaiting = TempData.Get<IList<TransferInfo>>();
                    }
                    else
                    {
                        model.DataViewPatientWaiting = TempData.Get<IList<DateView>>();
                    }
                }
                // The list is stored again on every request so that a following VISN refresh can
                // reuse it.
                if (model.SelectedWaitingView.code == "Standard")
                {
                    TempData.Put<IList<TransferInfo>>(model.StandardPatientWaiting);
                }
                else
                {
                    TempData.Put<IList<DateView>>(model.DataViewPatientWaiting);
                }

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                }
            }
        }

        /// <summary>
        /// NationalAndRegionalViewModel.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [ReadPermissionAuthFilter]
        [HttpPost]
        public ActionResult Index(NationalAndRegionalViewModel model)
        {
            DateTime dt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
            }

            try
            {
                bool fillVisn = false;
                // Any non-empty FillVisnsByRegion value marks the post as a VISN list refresh.
                if (!string.IsNullOrEmpty(model.FillVisnsByRegion))
                {
                    fillVisn = true;
                }
                // The key array and the value array are paired by position, seven each, so adding
                // a parameter means extending both arrays in the same order.
                return this.RedirectToAction<NationalAndRegionalController>(act => act.Index(EncryptQueryString(new[] { "selectedNationalPatient", "regionId", "visnId", "specialty", "waitingView", "waitingTime", "fillVisn" }, new[] { model.SelectedNationalPatient, model.SelectedRegionExtension, model.SelectedVisnExtension, model.SelectedSpeciality.code, model.SelectedWaitingView.code, model.SelectedWaitingTime.code, fillVisn.ToString() }, loggedUser.Salt)));
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                }
            }
        }


        /// <summary>
        /// Determines whether logged user is regional.
        /// </summary>
        private bool IsRegionalUser
        {
            get
            {
                DateTime dt = DateTime.UtcNow;
                if (IWTrace.IsEntryEnabled)
                {
                    IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
                }
                
                try
                {
                    // A user counts as regional only when every national-level role is absent: not
                    // a super user, not support, not national, and flagged as regional.
                    return !loggedUser.IsSuperUser && loggedUser.SupportUser.IsNo() && loggedUser.NationalUser.IsNo() && loggedUser.RegionalUser.IsYes();
                }
                finally
                {
                    if (IWTrace.IsExitEnabled)
                    {
                        IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the regions.
        /// </summary>
        /// <returns>IList</returns>
        private IEnumerable<Region> GetRegions()
        {
            DateTime dt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
            }
            
            try
            {
                // A regional user gets just the region of their default facility's VISN; every
                // other user gets all regions.
                var regions = IsRegionalUser ? new[] { loggedUser.DefaultFacility.VistaSite.Visn.Region } : FacadeManager.EntityInterface.GetRegions();
                // Regions are returned by descending Number, the order FillModel uses to build
                // RegionsAndVisns.
                return regions.OrderByDescending(a => a.Number);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                }
            }
        }

        /// <summary>
        /// Fills model.
        /// </summary>
        /// <param name="model"></param>
        private void FillModel(NationalAndRegionalViewModel model)
        {
            DateTime dt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
            }
            
            try
            {
                model.CurrentUser = loggedUser;
                model.LoggedUser = loggedUser;
                // Specialities are sorted by display name and made a List so the "ALL" entry can
                // be inserted at its head later.
                model.Specialities = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.Integer_015).OrderBy(a => a.displayName).ToList();
                model.WaitingTimes = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.WaitingTimes);
                model.WaitingViews = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.WaitingView);

                // The report is found by its exact name. Its Parameters dictionary is created when
                // null so the Add calls below have a target.
                var report = FacadeManager.ReportsInterface.GetOtherReports().Where(a => a.Name == "BED AVAILABILITY STATUS REPORT").FirstOrDefault();
                if (report.Parameters == null)
                {
                    report.Parameters = new Dictionary<string, string>();
                }
                report.Parameters.Add("TimeZoneMinutesOffset", RepTimeZoneMinutesOffset);
                report.Parameters.Add("ReturnPath", Request.Url.ToString());
                report.Parameters.Add("ReturnText", TORSATRA.Web.App_GlobalResource.Strings.ReturnToRegionalPage);
                report.Parameters.Add("Title",TORSATRA.Web.App_GlobalResource.Strings.BedAvailabilityStatusReportTitle);
                model.NationalBedAvailabilityReportUrl = report.Url;
                model.RegionsAndVisns = new Dictionary<Region, List<VisnItemModel>>();
                model.Regions = new List<RegionModel>();
                model.Visns = new List<VisnModel>();
                List<VisnModel> allVisns = new List<VisnModel>();
                // ThColspanCount ends equal to the number of regions, since the loop adds one per
                // region.
                model.ThColspanCount = 0;
                // The logged-user counts are indexed below by the VISN extension in lower case.
                var loggedSites = FacadeManager.UserInterface.GetLoggedUsersCount(loggedUser.Domain, null);
                foreach (Region r in GetRegions())
                {
                    model.ThColspanCount++;
                    // VISNs of each region are ordered by Number using NumericComparer.
                    IList<Visn> visn = FacadeManager.EntityInterface.GetVisns(r.Id).OrderBy(a=>a.Number,new NumericComparer()).ToList();
                    List<VisnItemModel> visnItems = new List<VisnItemModel>();
                    foreach (Visn a in visn)
                    {
                        visnItems.Add(new VisnItemModel { Visn = a, LoggedUsers = loggedSites[a.Id.extension.ToLower()] });
                    }
                    model.RegionsAndVisns.Add(r, visnItems);
                    // The region name is first just the number text; it is sorted and prefixed
                    // with the localized region word after the loop.
                    model.Regions.Add(new RegionModel { Id = r.Id, Name = r.Number.ToString() });
                    allVisns.AddRange(visn.Select(a => new VisnModel { Id = a.Id, Name = a.Number }).ToList());
                }
                if (model.Visns != null)
                {
                    model.Visns.Clear();
                }
                // A specific region limits the VISN list to that region's VISNs. "ALL" or empty
                // lists every VISN from all regions instead.
                if (!string.IsNullOrEmpty(model.SelectedRegionExtension) && model.SelectedRegionExtension != model.DefaultII.extension)
                {
                    // The region match ignores case.
                    Region region = model.RegionsAndVisns.Keys.Where(a => a.Id.extension.Equals(model.SelectedRegionExtension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    model.Visns = model.RegionsAndVisns[region].Select(a => new VisnModel { Id = a.Visn.Id, Name = TORSATRA.Web.App_GlobalResource.Strings.VISN + " " + a.Visn.Number }).ToList();
                }
                else
                {
                    model.Visns = allVisns.OrderBy(vm => vm.Name,new NumericComparer()).Select(vm => new VisnModel { Id = vm.Id, Name = TORSATRA.Web.App_GlobalResource.Strings.VISN + " " + vm.Name }).ToList();
                }
                // If the selected VISN is not in the list just built, the selection falls back to
                // "ALL". For example, a VISN chosen under one region is dropped after the user
                // switches to another region.
                if (model.Visns.Where(a => a.Id.extension.Equals(model.SelectedVisnExtension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                {
                    model.SelectedVisnExtension = model.DefaultII.extension;
                }
                // Region names are sorted with NumericComparer before the prefix is added, so the
                // order follows the plain number text.
                model.Regions = model.Regions.OrderBy(regionModel => regionModel.Name, new NumericComparer()).Select(regionModel => new RegionModel { Id = regionModel.Id, Name = TORSATRA.Web.App_GlobalResource.Strings.Region + " " + regionModel.Name }).ToList();
                // The "ALL" entries are inserted at index 0 after sorting so they always head
                // their dropdowns.
                model.Regions.Insert(0, new RegionModel { Name = "ALL", Id = model.DefaultII });
                model.Visns.Insert(0, new VisnModel { Name = "ALL", Id = model.DefaultII });
                model.Specialities.Insert(0, new CD { code = "ALL", codeSystem=null,codeSystemName=null,displayName="ALL" });
                model.DisplayNationalPatientsList = new List<string>();
                model.DisplayNationalPatientsList.Add(TORSATRA.Web.App_GlobalResource.Strings.NationalViewDisplayAllPatients);
                model.DisplayNationalPatientsList.Add(TORSATRA.Web.App_GlobalResource.Strings.NationalViewDisplayOnlyNationlPatients);
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                }
            }
        }

        /// <summary>
        /// Fills patient waiting.
        /// </summary>
        /// <param name="model"></param>
        private void FillPatientWaitingList(NationalAndRegionalViewModel model)
        {
            DateTime dt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), dt);
            }
            
            try
            {
                // This takes the matching entry from model.Specialities rather than the posted CD,
                // so the full code details reach the query.
                CD speciality = model.Specialities.Where(a => a.code == model.SelectedSpeciality.code).FirstOrDefault();
                Region r = null;
                Visn v = null;
                // The branches turn each extension into an entity or null, where null means no
                // filter. Empty and "ALL" both give null.
                if (string.IsNullOrEmpty(model.SelectedRegionExtension) && string.IsNullOrEmpty(model.SelectedVisnExtension))
                {
                    r = null;
                    v = null;
                }
                else if (!string.IsNullOrEmpty(model.SelectedRegionExtension) && string.IsNullOrEmpty(model.SelectedVisnExtension))
                {
                    r = FacadeManager.EntityInterface.GetRegion(new II(loggedUser.Domain, model.SelectedRegionExtension));
                    v = null;
                }
                else if (string.IsNullOrEmpty(model.SelectedRegionExtension) && !string.IsNullOrEmpty(model.SelectedVisnExtension))
                {
                    r = null;
                    v = FacadeManager.EntityInterface.GetVisn(new II(loggedUser.Domain, model.SelectedVisnExtension));
                }
                else
                {
                    // The check for "ALL" is case-sensitive, matching the extension set on
                    // DefaultII.
                    if (model.SelectedRegionExtension.Equals("ALL"))
                    {
                        r = null;
                    }
                    else
                    {
                        r = FacadeManager.EntityInterface.GetRegion(new II(loggedUser.Domain, model.SelectedRegionExtension));
                    }
                    if (model.SelectedVisnExtension.Equals("ALL"))
                    {
                        v = null;
                    }
                    else
                    {
                        v = FacadeManager.EntityInterface.GetVisn(new II(loggedUser.Domain, model.SelectedVisnExtension));
                    }
                }

                // For "ALL", the code on the list entry itself is cleared, and a null code is what
                // goes to the query. This match ignores case.
                if (model.SelectedSpeciality != null && string.Compare(model.SelectedSpeciality.code, "ALL", true) == 0)
                {
                    speciality.code = null;
                }

                DateTime fromDate = DateTimeNowOnCurrentFacility;

                bool current = false;
                // CURR uses the current facility time; 30D goes one month back, 60D two months,
                // and any other code three months. AddMonths clamps the day, so from March 31, one
                // month back is the last day of February.
                if (model.SelectedWaitingTime.code == "CURR")
                {
                    fromDate = DateTimeNowOnCurrentFacility;
                }
                else if (model.SelectedWaitingTime.code == "30D")
                {
                    fromDate = DateTimeNowOnCurrentFacility.AddMonths(-1);
                }
                else if (model.SelectedWaitingTime.code == "60D")
                {
                    fromDate = DateTimeNowOnCurrentFacility.AddMonths(-2);
                }
                else
                {
                    fromDate = DateTimeNowOnCurrentFacility.AddMonths(-3);
                }

                // Only CURR sets the current flag, which goes to the query together with fromDate.
                if (model.SelectedWaitingTime.code == "CURR")
                {
                    current = true;
                }
                else
                {
                    current = false;
                }

                bool onlyNational = true;
                // onlyNational stays true only when the selection equals the exact resource text;
                // any other value, including the "all patients" text, clears it.
                if (model.SelectedNationalPatient != TORSATRA.Web.App_GlobalResource.Strings.NationalViewDisplayOnlyNationlPatients)
                {
                    onlyNational = false;
                }
                // Only the property for the selected view is filled. The region goes in as its
                // number text and the VISN as its Number, with null for no filter.
                if (model.SelectedWaitingView.code == "Standard")
                {
                    model.StandardPatientWaiting = FacadeManager.ADTInterface.GetPatientsInCommunityHospitalsStandardView(onlyNational, r == null ? null : r.Number.ToString(), v == null ? null : v.Number, speciality, current, fromDate);
                }
                else
                {
                    model.DataViewPatientWaiting = FacadeManager.ADTInterface.GetPatientsInCommunityHospitalsDateView(onlyNational, r == null ? null : r.Number.ToString(), v == null ? null : v.Number, speciality, current, fromDate);
                }
            }
            finally
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, dt);
                }
            }
        }
    }
}
