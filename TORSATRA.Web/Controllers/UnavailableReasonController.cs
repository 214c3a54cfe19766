/*
 * Serves the pages that list, add, edit and delete unavailable-reason concepts kept in the
 * vocabulary store behind FacadeManager.VocabularyInterface. Each GET action builds a fresh view
 * model through FillViewModel and then picks the reason named by the code query value. Each POST
 * action checks the posted text, looks for duplicates, and then calls InsertConcept, UpdateConcept
 * or DeleteConcept. GET actions carry the read permission filter and POST actions carry the update
 * filter. Every action, and FillViewModel too, pairs IWTrace.Entry with IWTrace.Exit in a finally
 * block, so the exit is traced on a return or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Reflection;
using TORSATRA.Web.Models;
using TORSATRA.Facade;
using TORSATRA.Facade.Data.Util;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using MinoTia.Tracing;
using System.Text.RegularExpressions;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Request validation is off for every action here, so model binding accepts reason text
    /// containing characters such as &lt; or &amp; instead of rejecting the request.
    /// </summary>
    [ValidateInput(false)]
    public class UnavailableReasonController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                UnavailableReasonViewModel input = new UnavailableReasonViewModel();
                FillViewModel(input);
                return View(input);
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Index(UnavailableReasonViewModel input)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // The posted model carries only form fields, so the lists are reloaded;
                // UnavailableReasonTypeList is needed below to resolve the selected type's display
                // name.
                FillViewModel(input);

                UnavailableReasonItemViewModel newUnavailableReason = new UnavailableReasonItemViewModel();
                if (!string.IsNullOrWhiteSpace(input.UnavailableReasonText))
                {
                    // Each character in this class becomes a space before the code is built; the
                    // "-' part is a range covering the characters from double quote through
                    // apostrophe.
                    string strRegex = @"[\~#%&*{}/:<>?|\""-'^()]";
                    string strReplace = @"" + " ";
                    Regex regex = new Regex(strRegex);
                    string name = regex.Replace(input.UnavailableReasonText, strReplace);
                    // Runs of whitespace left by the replacement collapse to one space, so the
                    // underscores in the code never double up.
                    name = System.Text.RegularExpressions.Regex.Replace(name, @"\s+", " ");
                    // Example: site code S1, facility code F2 and text "No staff / sick" give "No
                    // staff sick" and then the code S1_F2_No_staff_sick, which is uppercased when
                    // stored.
                    string code = loggedUser.VistaSite.Code + "_" + loggedUser.Facility.Code + "_" + name.Trim().Replace(" ", "_");
                    // Duplicates are looked up in the DepartmentReasonsForNotPerforming
                    // vocabulary, matched on the generated code or on the raw, unsanitized text,
                    // both ignoring case.
                    List<CD> existing = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.DepartmentReasonsForNotPerforming);
                    newUnavailableReason.LoggedUser = loggedUser;

                    // Ako postoji nesto sa tim kodom ili tekstom, nemoj insertovati.
                    if (existing.Where(a => a.code.Equals(code, StringComparison.InvariantCultureIgnoreCase) || a.displayName.Equals(input.UnavailableReasonText, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() == null)
                    {
                        // The code and the display name are both stored uppercased; the display
                        // name keeps the characters that the regex stripped from the code.
                        newUnavailableReason.Model = new CDWithProperties(code.ToUpper(), "2.12.24.33", "UnavailableReason", "", input.UnavailableReasonText.ToUpper(), null, null, null, new List<ConceptProperty>());
                        // The chosen reason type is saved as a "Type" property whose value is the
                        // type's code.
                        ConceptProperty newProperty = new ConceptProperty(new ST("Type"), new ST(input.UnavailableReasonType), new ST("en"), new ST("text/plain"), null);
                        newUnavailableReason.Model.Properties.Add(newProperty);
                        // The posted type code must match exactly one entry of the type list; that
                        // entry's display name is shown on the confirmation page.
                        newUnavailableReason.ReasonType = input.UnavailableReasonTypeList.Where(cp => cp.code == input.UnavailableReasonType).SingleOrDefault().displayName;
                        newUnavailableReason.LoggedUser = loggedUser;

                        FacadeManager.VocabularyInterface.InsertConcept(newUnavailableReason.Model);
                        return View("AddConfirmation", newUnavailableReason);
                    }
                    else
                    {
                        // On this path the item model has only LoggedUser set and no concept.
                        return View("UnavailableReasonAlreadyExists", newUnavailableReason);
                    }
                }
                else
                {
                    return View("MissingUnavailableReasonText", input);
                }
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        [ReadPermissionAuthFilter]
        public ActionResult Edit(string p)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                UnavailableReasonViewModel input = new UnavailableReasonViewModel();
                FillViewModel(input);
                // The parameter p is not read; the reason is chosen by an exact, case-sensitive
                // match on the code query value, and the lines below expect that match to exist.
                UnavailableReasonItemViewModel unavailableReason = input.UnavailableReasonListExtended.SingleOrDefault(a => a.Model.code == QueryStrings["code"]);

                input.UnavailableReasonText = unavailableReason.Model.displayName;
                // Expects the concept to have exactly one property named "Type".
                input.UnavailableReasonType = unavailableReason.Model.Properties.SingleOrDefault(a => a.PropertyName.text == "Type").PropertyValue.text;
                input.UnavailableReasonTypeText = unavailableReason.ReasonType;
                input.UnavailableReasonCode = unavailableReason.Model.code;

                return View(input);
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Edit(UnavailableReasonViewModel input)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                // Clearing ModelState makes the HTML helpers render the values set on input below
                // instead of the posted form values.
                ModelState.Clear();

                input.LoggedUser = loggedUser;

                if (string.IsNullOrWhiteSpace(input.UnavailableReasonText))
                {
                    return View("MissingUnavailableReasonText", input);
                }

                List<CDWithProperties> reasons = FacadeManager.VocabularyInterface.GetReasons().ToList();

                // The concept to edit is matched by code ignoring case, against a freshly loaded
                // reason list.
                CDWithProperties concept = reasons.SingleOrDefault(a => a.code.Equals(input.UnavailableReasonCode, StringComparison.InvariantCultureIgnoreCase));
                // The defaults assume success; the duplicate branch below swaps the message and
                // the two display flags.
                input.Message = TORSATRA.Web.App_GlobalResource.Strings.EditConfirmationText;

                input.DisplayButtonWhenMissingReasonText = TORSATRA.Web.App_GlobalResource.Strings.DisplayNone;
                input.DisplayButtonWhenSuccessfullyEditReasonText = TORSATRA.Web.App_GlobalResource.Strings.DisplayBlock;

                // When no concept matches the code, nothing is saved and the view still receives
                // the default confirmation message.
                if (concept != null)
                {
                    // A duplicate is another concept with a different code whose display name
                    // equals the uppercased, trimmed text; giving a reason its own current name
                    // therefore passes.
                    if (reasons.Where(a => a.displayName.Equals(input.UnavailableReasonText.ToUpper().Trim(), StringComparison.InvariantCultureIgnoreCase)
                        && !a.code.Equals(concept.code, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null)
                    {
                        input.Message = TORSATRA.Web.App_GlobalResource.Strings.UnavailableReasonAlreadyExists;
                        input.DisplayButtonWhenMissingReasonText = TORSATRA.Web.App_GlobalResource.Strings.DisplayBlock;
                        input.DisplayButtonWhenSuccessfullyEditReasonText = TORSATRA.Web.App_GlobalResource.Strings.DisplayNone;
                    }
                    else
                    {
                        concept.displayName = input.UnavailableReasonText.ToUpper().Trim();

                        // The Type property is captured before Clear so it survives; after Clear
                        // and Add it is the only property left, and any other properties are
                        // dropped before UpdateConcept.
                        ConceptProperty newProperty = concept.Properties.SingleOrDefault(a => a.PropertyName.text == "Type");
                        newProperty.PropertyValue.text = input.UnavailableReasonType;

                        concept.Properties.Clear();
                        concept.Properties.Add(newProperty);

                        FacadeManager.VocabularyInterface.UpdateConcept(concept);
                    }
                }
                return View("EditConfirmation", input);
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        [ReadPermissionAuthFilter]
        public ActionResult Delete(string p)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                UnavailableReasonViewModel input = new UnavailableReasonViewModel();
                FillViewModel(input);
                // As in Edit, p is unused and the code query value must match a listed reason
                // exactly for the reads below.
                UnavailableReasonItemViewModel unavailableReason = input.UnavailableReasonListExtended.SingleOrDefault(a => a.Model.code == QueryStrings["code"]);

                input.UnavailableReasonText = unavailableReason.Model.displayName;
                input.UnavailableReasonType = unavailableReason.Model.Properties.SingleOrDefault(a => a.PropertyName.text == "Type").PropertyValue.text;
                input.UnavailableReasonCode = unavailableReason.Model.code;
                input.UnavailableReasonTypeText = unavailableReason.ReasonType;
                return View(input);
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult Delete(UnavailableReasonViewModel input)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                ModelState.Clear();
                BaseViewModel model = new BaseViewModel();
                model.LoggedUser = loggedUser;
                UnavailableReasonViewModel vocabulary = new UnavailableReasonViewModel();
                FillViewModel(vocabulary);
                // Unlike the Edit POST, the posted code is matched case-sensitively against a
                // reloaded list. An unknown code skips DeleteConcept, but the confirmation view is
                // returned either way with a model that carries only the user.
                UnavailableReasonItemViewModel unavailableReason = vocabulary.UnavailableReasonListExtended.SingleOrDefault(a => a.Model.code == input.UnavailableReasonCode);
                if (unavailableReason != null)
                {
                    FacadeManager.VocabularyInterface.DeleteConcept(unavailableReason.Model);
                }
                return View("DeleteConfirmation", model);
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Loads the reason types from the ConceptDomain vocabulary and the reasons from
        /// GetReasons, sorted by code, into the given model. Every action except the Edit POST
        /// calls this, because the views and the lookups that follow depend on these lists.
        /// </summary>
        private void FillViewModel(UnavailableReasonViewModel viewModel)
        {
            IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod());
            try
            {
                viewModel.UnavailableReasonTypeList = FacadeManager.VocabularyInterface.GetVocabulary(TORSATRA.Facade.Data.Util.Vocabulary.ConceptDomain);
                List<CDWithProperties> listReasons = FacadeManager.VocabularyInterface.GetReasons().ToList();
                viewModel.UnavailableReasonList = listReasons.OrderBy(item => item.code).ToList();
                viewModel.LoggedUser = loggedUser;
            }
            finally
            {
                IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod());
            }
        }
    }
}
