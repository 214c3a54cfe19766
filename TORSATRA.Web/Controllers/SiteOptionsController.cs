/*
 * Runs the site options page for the logged user's facility. The GET Index fills a view model with
 * VISN, region, facility, the evacuation flag and a division list. The POST Index does one of two
 * things, depending on which submit value arrived: it redirects to the evacuation confirmation
 * page, or it clears the unavailable beds of one division. The confirmation GET rebuilds its model
 * from an encrypted query string. The confirmation POST saves the evacuation flag, queues each
 * evacuation patient when the flag is on, and redirects back with the question hidden. Each method
 * records a start time and passes it to the exit trace in a finally block, so timing is traced on
 * both return and exception.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Text;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Web.Models;
using MinoTia.HL7.ITS;
using MinoTia.Tracing;
using Microsoft.Web.Mvc;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// This controller handles all the Torsatra' Site Options requests.
    /// </summary>
    [ValidateInput(false)]
    public class SiteOptionsController : BaseController
    {
        /// <returns>View to index of SiteOptions.</returns>
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // The start time is taken once so that the finally block can give the exit trace both
            // the start and end times, whether the action returns or throws.
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);

            try
            {
                // A fresh model is filled from the logged user's facility and the stored
                // configuration, so the page always opens with current values.
                var model = new SiteOptionsViewModel();
                FillViewModel(model);

                return View(model);
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }

        /// <summary>
        /// This action is called when a request to Save is done.
        /// </summary>
        [System.Web.Mvc.HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Index(SiteOptionsViewModel model)
        {
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);

            try
            {
                // The pressed button is known by which submit property is non-empty. If both are
                // set, evacuation wins. The flag is not saved here: the user is first sent to the
                // confirmation page with showSureQuestion "true", and both values are encrypted
                // with the user's salt.
                if (!string.IsNullOrEmpty(model.ButtonSubmitEvacuation))
                {
                    //First shows the dialog to ask confirmation...
                    return this.RedirectToAction(act => act.EvacuationConfirmation(EncryptQueryString(
                            new[] { "showSureQuestion", "isEvacuation" }, new[] { "true", model.IsEvacuation.ToString() }, loggedUser.Salt)));
                }
                else if (!string.IsNullOrEmpty(model.ButtonSubmitResetSummary))
                {
                    // The division's ward extensions are joined into a comma-separated list with a
                    // trailing comma, for example wards 12 and 15 give "12,15,". No wards gives an
                    // empty string.
                    IList<Ward> wards = FacadeManager.EntityInterface.GetWardsByDivisionId(new II(loggedUser.Domain, model.DivisionSelectedId));
                    StringBuilder sb = new StringBuilder();
                    foreach (Ward wa in wards)
                    {
                        sb.Append(wa.Id.extension);
                        sb.Append(",");
                    }

                    // Returns ids of the beds in those wards that match the unavailable type
                    // selected in the form.
                    List<II> unavails = FacadeManager.BedInterface.GetBedsDNDOrOOS(sb.ToString(), model.ResetSummaryUnavailableSelected);
                    // The model is refilled before the result text is set. The posted model does
                    // not bring back the division list, and FillViewModel resets
                    // ResetSummaryResultText, which is then overwritten below.
                    FillViewModel(model);
                    if (unavails != null && unavails.Count > 0)
                    {
                        // The division is fetched once and shared by every history record written
                        // in the loop.
                        Division division = FacadeManager.EntityInterface.GetDivisionById(new II(loggedUser.Domain, model.DivisionSelectedId));
                        BedUnavailable bedUnavailable = null;
                        BedUnavailableHistory bedUnavailableHistory = null;
                        Bed bedClear = null;
                        II bedId = null;
                        foreach (II unavailIi in unavails)
                        {
                            // The id is rebuilt with the user's domain as root and the returned
                            // extension, and it is used for both the bed lookup and the
                            // unavailable lookup.
                            bedId = new II(loggedUser.Domain, unavailIi.extension);
                            bedClear = FacadeManager.BedInterface.GetBed(bedId, loggedUser.VistaSite.Id);

                            // Beds with no current unavailable record are skipped entirely, so
                            // their comments are left untouched.
                            bedUnavailable = FacadeManager.BedInterface.GetBedUnavailable(bedId, loggedUser.Facility.Id);
                            if (bedUnavailable != null)
                            {
                                bedUnavailable.CanceledBy = loggedUser.UserName;
                                bedUnavailable.CanceledDate = model.FacilityDateTime;
                                bedUnavailable.EditedBy = loggedUser.UserName;
                                bedUnavailable.EditedDate = model.FacilityDateTime;
                                bedUnavailable.OutOfServiceVistA = false;//Because When is completed and the site is in Document Mode the Workflow doesn't change this value.

                                // The history is built after the cancel and edit fields are set,
                                // so it records who cleared the bed and when, in facility time.
                                bedUnavailableHistory = TranslateBedUnavailableHistory(bedUnavailable, division);

                                // The unavailable record is cancelled first, then its history copy
                                // is inserted under the user's facility.
                                FacadeManager.WorkflowInterface.CancelBedUnavailable(bedUnavailable, loggedUser.Facility);
                                FacadeManager.BedInterface.InsertBedUnavailableHistory(bedUnavailableHistory, loggedUser.Facility.Id);

                                //Clear the bed comment of the selected division
                                foreach (BedComment bcomment in bedClear.CommentList)
                                {
                                    // Only the first comment whose division extension matches the
                                    // selected division (case-insensitive) is cleared. The bed is
                                    // saved once and the loop stops. Comments with no division or
                                    // no division id are ignored.
                                    if (bcomment.Division != null && bcomment.Division.Id != null &&
                                        bcomment.Division.Id.extension.Equals(model.DivisionSelectedId, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        bcomment.Comment = null;
                                        FacadeManager.BedInterface.UpdateBed(bedClear);
                                        break;
                                    }
                                }
                            }
                        }//end for each
                        // "Done" is set whenever at least one bed id was returned, even if none of
                        // them had an active unavailable record.
                        model.ResetSummaryResultText = "Done";
                    }
                    else
                    {
                        model.ResetSummaryResultText = "None Found";
                    }
                    return View(model);
                }
                // When neither button value is present, the action returns null, which MVC treats
                // as an empty response.
                return null;
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }


        /// <summary>
        /// Shows the evacuation confirmation page using the values of the encrypted query string.
        /// </summary>
        /// <param name="p">The encrypted query string.</param>
        [ReadPermissionAuthFilter]
        public ActionResult EvacuationConfirmation(string p)
        {
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);

            try
            {
                // bool.Parse accepts the "True"/"False" text produced by bool.ToString when the
                // redirect was built. A missing or other value throws a FormatException.
                return View(new SiteOptionsViewModel
                {
                    FacilityDateTime = DateTimeNowOnCurrentFacility,
                    VISN = loggedUser.Visn.Number,
                    Region = loggedUser.Visn.Region.Number.ToString(),
                    IsEvacuation = bool.Parse(QueryStrings["isEvacuation"]),
                    IsEvacConfirmationSureQuestionVisible = bool.Parse(QueryStrings["showSureQuestion"]),
                    LoggedUser = loggedUser
                });
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }

        /// <summary>
        /// Saves the evacuation setting of the facility and, when evacuation is on, puts the active patients on the evacuation waiting list.
        /// </summary>
        /// <param name="model"></param>
        [System.Web.Mvc.HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult EvacuationConfirmation(SiteOptionsViewModel model)
        {
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);
            try
            {
                // The flag is saved first and in both directions. Turning evacuation off only
                // saves the flag and touches no patients.
                FacadeManager.ConfigurationInterface.SaveIsEvacuation(model.IsEvacuation, loggedUser.Domain, loggedUser.Facility.Id.extension);

                if (model.IsEvacuation)
                {
                    //IsEvacuation
                    string wardsById = string.Empty;
                    IList<Ward> wards = new List<Ward>();
                    wards = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id);
                    foreach (Ward wa in wards)
                    {
                        // Builds the same trailing-comma list of ward extensions as the reset
                        // summary does, here for every ward of the facility.
                        wardsById += wa.Id.extension + ",";
                    }
                    //With the wardList, the method must return all the patient active inside those wards and which those current admissions are not finished yet.
                    IList<EvacuationPatient> evacPatients = FacadeManager.ADTInterface.GetEvacuationPatients(loggedUser.Facility.Id, wardsById);

                    //Put the patient on the EvacuationWatingList
                    var nationalEvac = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.VA11_EvacuationMode).Where(a => a.code.Equals("NATIONAL_EVACUATION", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    // Each lookup uses FirstOrDefault, so a code that is not in its vocabulary
                    // gives null, which is then passed as-is to every waiting-list call.
                    var evac = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.WaitingListType).Where(a => a.code.Equals("EVAC", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    var vaFacility = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.RegionVaFacility).Where(a => a.code.Equals("VA", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    foreach (var ep in evacPatients)
                    {
                        // Each returned patient is added with its own flow id. An empty result
                        // adds nobody.
                        AddPatientIntoWaitingList(ep.Patient, ep.FlowId, nationalEvac, evac, vaFacility);
                    }
                }

                // Redirecting with showSureQuestion "false" shows the saved state instead of
                // asking again, and a browser refresh repeats the GET rather than the save.
                return this.RedirectToAction(act => act.EvacuationConfirmation(EncryptQueryString(
                        new[] { "showSureQuestion", "isEvacuation" }, new[] { "false", model.IsEvacuation.ToString() }, loggedUser.Salt)));
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }

        /// <summary>
        /// Fill the given model with default data
        /// </summary>
        /// <param name="model"></param>
        private void FillViewModel(SiteOptionsViewModel model)
        {
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);

            try
            {
                // The date is facility-local, and the reset summary stamps it as the cancel and
                // edit date of cleared beds.
                model.FacilityDateTime = DateTimeNowOnCurrentFacility;
                model.VISN = loggedUser.Visn.Number;
                model.VISNExtension = loggedUser.Visn.Id.extension;
                model.FacilityExtension = loggedUser.Facility.Id.extension;
                model.Region = loggedUser.Visn.Region.Number.ToString();
                model.RegionExtension = loggedUser.Visn.Region.Id.extension;

                // The flag is always read back from configuration, so any posted IsEvacuation is
                // replaced by the saved value.
                model.IsEvacuation = FacadeManager.ConfigurationInterface.GetIsEvacuation(loggedUser.Domain, loggedUser.Facility.Id.extension);

                // Divisions are sorted by name, then a blank entry with an empty extension is put
                // at index 0 so that the list starts with no division selected.
                model.DivisionList = FacadeManager.EntityInterface.GetDivisions(loggedUser.Facility.Id).OrderBy(a => a.Name).ToList();
                model.DivisionList.Insert(0, new Division() { Id = new II() { root = loggedUser.Domain, extension = string.Empty }, Name = string.Empty });

                // Default result text shown until a reset summary sets "Done" or "None Found".
                model.ResetSummaryResultText = App_GlobalResource.Strings.None.ToUpper();

                model.LoggedUser = loggedUser;
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }

        /// <summary>
        /// Translate a BedUnavailable to a BedUnavailableHistory
        /// </summary>
        /// <param name="bedUnavailable"></param>
        /// <returns></returns>
        private BedUnavailableHistory TranslateBedUnavailableHistory(BedUnavailable bedUnavailable, Division division)
        {
            DateTime sDt = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled) IWTrace.Entry(MethodInfo.GetCurrentMethod(), sDt);

            try
            {
                // Copies the unavailable record field by field and marks it as a comment-only
                // change that is not a clear-all. The comment is "ADMIN CLEARED " followed by the
                // type code, so a type code "X" gives "ADMIN CLEARED X". A null Type throws here.
                BedUnavailableHistory bedUnavailableHistory = new BedUnavailableHistory
                {
                    Bed = bedUnavailable.Bed,
                    CanceledBy = bedUnavailable.CanceledBy,
                    CanceledDate = bedUnavailable.CanceledDate,
                    CreatedBy = bedUnavailable.CreatedBy,
                    CreationDate = bedUnavailable.CreationDate,
                    EditedBy = bedUnavailable.EditedBy,
                    EditedDate = bedUnavailable.EditedDate,
                    Id = bedUnavailable.Id,
                    Parent = bedUnavailable.Parent,
                    Patient = bedUnavailable.Patient,
                    Reason = bedUnavailable.Reason,
                    Type = bedUnavailable.Type,
                    VistaSite = bedUnavailable.VistaSite,
                    ExpectedCompletedDate = bedUnavailable.ExpectedCompletedDate,
                    Comment = "ADMIN CLEARED " + bedUnavailable.Type.code,
                    Division = division,
                    IsChangedOnlyComment = true,
                    IsClearAll = false,
                    OutOfServiceVistA = false,
                    PatientId = bedUnavailable.PatientId
                };

                return bedUnavailableHistory;
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, sDt);
            }
        }
    }
}
