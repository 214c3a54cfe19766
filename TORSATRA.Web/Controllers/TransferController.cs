/*
 * Handles the transfer workflow for one VISN: finding a patient and a requesting facility, adding
 * a transfer request, editing it, and finalizing it with a disposition. GET actions read named
 * entries from QueryStrings and build a view model. POST actions check write permission and then
 * save through FacadeManager.WorkflowInterface. The patient search in Index POST hands its result
 * to AddTranfer through a redirect whose query string is encrypted with the user's salt. The
 * private helpers share one ordering rule: model.Visn must be set (by FillBedBoardParameter or a
 * GetVisn fallback) before PopulateModel or PopulatelAndInitModel runs, because both read
 * model.Visn.Id. Most methods wrap their body in IWTrace entry and exit timing.
 */
namespace TORSATRA.Web.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Web.Mvc;
    using App_GlobalResource;
    using TORSATRA.Facade;
    using TORSATRA.Facade.Data;
    using TORSATRA.Facade.Data.Util;
    using TORSATRA.Utils;
    using TORSATRA.Web.Models;
    using MinoTia.Tracing;
    using Microsoft.Web.Mvc;
    using MinoTia.HL7.ITS;

    /// <summary>
    /// Transfer Controller
    /// </summary>
    [ValidateInput(false)]
    public class TransferController : BaseController
    {
        /// <summary>
        /// Indexes the specified p.
        /// </summary>
        /// <param name="p">The p.</param>
        [ReadPermissionAuthFilter]
        public ActionResult Index(string p)
        {
            // The start time is taken before the try so that the finally block can pass it to
            // IWTrace.Exit, which pairs the exit with its entry.
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              // The entry record is written only when tracing enables it.
              // MethodInfo.GetCurrentMethod identifies this action in the trace.
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            // The try/finally writes the exit trace whether the view is returned or an exception
            // escapes from the facade calls below.
            try
            {
            // Builds the patient/facility selection page from the entries of the decrypted query
            // string.
            TransferSelectPatientViewModel model = new TransferSelectPatientViewModel();
            model.VisnExtension = QueryStrings["visn"];
            // The VISN root is always the logged user's domain and never comes from the query
            // string. The same root is later used to look up the selected facility.
            model.VisnRoot = loggedUser.Domain;
            model.FacilityIdParam = QueryStrings["facility"];
            // Precondition: isGoBackHomePage must be present and parse as a boolean. Otherwise
            // bool.Parse throws. The redirects in this controller always supply it through
            // IsGoBackHomePage.ToString().
            model.IsGoBackHomePage = bool.Parse(QueryStrings["isGoBackHomePage"]);
            model.LoggedUser = this.loggedUser;
            // Must run after VisnRoot and VisnExtension are set, because FillFacilityList looks
            // the VISN up from those two values.
            this.FillFacilityList(model);

            //set the Responsible facility to be selected 
            model.SelectedFacilityId = Strings.ResponsibleFacility;


            // Renders the default Index view with the facility list, whose first entry is the
            // responsible-facility placeholder.
            return this.View(model);
        }
        finally
            {
              // The exit trace is written only when exit tracing is on, using the start time
              // captured at entry.
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Adds the tranfer.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns>the add transfer view</returns>
        [ReadPermissionAuthFilter]
        public ActionResult AddTranfer(string p)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // The same view model serves three outcomes: a facility error, an SSN message, or a
            // ready-to-fill add form.
            TransferViewModel viewModel = new TransferViewModel();
            // Sets Visn and Region, which PopulatelAndInitModel needs later through model.Visn.Id.
            this.FillBedBoardParameter(
                viewModel,
                QueryStrings["visn"],
                loggedUser.Domain,
                QueryStrings["facility"],
                bool.Parse(QueryStrings["isGoBackHomePage"]));

            // The message comes from the redirect. In this controller it is always the literal
            // "Add Transfer".
            viewModel.Message = QueryStrings["message"];

            // isFacilityError is a three-way switch. "True" (sent when Index POST found no
            // facility) shows the facility error. "False" (sent when an SSN matched no patient)
            // leads to the SSN-based add. An empty or unparsable value takes the final else
            // branch, which loads a known patient.
            bool isFacilityError;
            if (!string.IsNullOrEmpty(QueryStrings["isFacilityError"])
                && bool.TryParse(QueryStrings["isFacilityError"], out isFacilityError))
            {
                if (isFacilityError)
                {
                    // For the facility error, the facility message is shown, the SSN message is
                    // hidden and the form is disabled. PopulatelAndInitModel is not called, so the
                    // dropdown lists stay unfilled.
                    viewModel.DisplayFacilityMessage = Strings.DisplayBlock;
                    viewModel.DisplaySSNMessage = Strings.DisplayNone;
                    viewModel.StyleDisabled = Strings.Disabled;
                    viewModel.IsAddTransfer = false;
                }
                else
                {
                    // The comparison ignores case. The redirects in this file pass "Add Transfer"
                    // as the message, so for them this test fails and the SSN-based add path below
                    // runs.
                    if (QueryStrings["message"].Equals(Strings.YouMustEnterAValidSSNWithoutDashes, StringComparison.InvariantCultureIgnoreCase))
                    {
                        viewModel.DisplayFacilityMessage = Strings.DisplayNone;
                        viewModel.DisplaySSNMessage = Strings.DisplayBlock;
                        // Unlike the facility error branch, StyleDisabled is not set here, so the
                        // form keeps its default style.
                        viewModel.IsAddTransfer = false;
                    }
                    else
                    {
                        viewModel.DisplayFacilityMessage = Strings.DisplayNone;
                        viewModel.DisplaySSNMessage = Strings.DisplayNone;
                        viewModel.StyleDisabled = string.Empty;
                        viewModel.IsAddTransfer = true;
                        // The patient is not yet stored. ExtensionPatientId carries the searched
                        // SSN in dashed form, and the root "SSN" marks this to
                        // PopulatelAndInitModel and SaveTransfer.
                        viewModel.ExtensionFacilityId = QueryStrings["selectedFacility"];
                        viewModel.RootFacilityId = loggedUser.Domain;
                        viewModel.ExtensionPatientId = QueryStrings["patient"];
                        viewModel.RootPatientId = "SSN";

                        // With root "SSN", PopulatelAndInitModel skips the patient lookup and
                        // shows the SSN itself as PatientSSN.
                        this.PopulatelAndInitModel(viewModel);
                    }
                }
            }
            else
            {
                // A known patient: the redirect carried the patient's Id.extension, and the root
                // is the user's domain, so PopulatelAndInitModel loads the patient by id.
                viewModel.IsAddTransfer = true;
                viewModel.DisplayFacilityMessage = Strings.DisplayNone;
                viewModel.DisplaySSNMessage = Strings.DisplayNone;
                viewModel.ExtensionFacilityId = QueryStrings["selectedFacility"];
                viewModel.RootFacilityId = loggedUser.Domain;
                viewModel.ExtensionPatientId = QueryStrings["patient"];
                viewModel.RootPatientId = loggedUser.Domain;
                this.PopulatelAndInitModel(viewModel);

                // Vista-validated patients get a disabled form. SaveTransfer matches this by
                // updating name, gender and SC rating only for patients that are not
                // Vista-validated.
                if (viewModel.IsVistaValidated)
                {
                    viewModel.StyleDisabled = Strings.Disabled;
                }
                else
                {
                    viewModel.StyleDisabled = string.Empty;
                }
            }

            return this.View(viewModel);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Edits the transfer.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns>the edit transfer view</returns>
        [ReadPermissionAuthFilter]
        public ActionResult EditTransfer(string p)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Loads an existing transfer request so that it can be edited.
            TransferViewModel model = new TransferViewModel();

            // isGoBackHomePage is fixed to false for editing and is not read from the query
            // string.
            this.FillBedBoardParameter(
                model,
                QueryStrings["visn"],
                loggedUser.Domain,
                QueryStrings["facility"],
                false);
            // Fills the facility list and the vocabulary lists before TranslateTransferToModel
            // sets the selected codes that index into them.
            this.PopulateModel(model);
            // The transfer id is rebuilt from the user's domain as root and the query-string
            // extension. Its parts are also kept separately so that the POST can rebuild the same
            // id.
            model.TransferRequestId = new II(loggedUser.Domain, QueryStrings["transferId"]);
            model.TransferRequestIdExtension = QueryStrings["transferId"];
            model.TransferRequestIdRoot = loggedUser.Domain;
            // The read is scoped to the logged user through the second argument.
            Transfer transfer = FacadeManager.ADTInterface.GetTransferById(model.TransferRequestId, loggedUser);

            // Copies the stored values over the model, including the origin facility and the
            // selected contract, ERA and specialty codes.
            this.TranslateTransferToModel(transfer, model);

            return this.View("EditTransfer", model);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Finalizes the transfer.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns>the finalize transfer view</returns>
        [ReadPermissionAuthFilter]
        public ActionResult FinalizeTransfer(string p)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Load the transfer model
            TransferViewModel model = new TransferViewModel();

            // Finalizing uses the same VISN and region setup as editing, with isGoBackHomePage
            // fixed to false.
            this.FillBedBoardParameter(
                model,
                QueryStrings["visn"],
                loggedUser.Domain,
                QueryStrings["facility"],
                false);

            // Root and extension are stored separately so that the POST can rebuild the id of the
            // transfer request being finalized.
            model.TransferRequestId = new II(loggedUser.Domain, QueryStrings["transferId"]);
            model.TransferRequestIdExtension = QueryStrings["transferId"];
            model.TransferRequestIdRoot = loggedUser.Domain;

            // Populate the list of options
            this.PopulateModel(model);

            // Add the default Empty facility
            if (model.FacilityList == null)
            {
                // Guards the Insert below in case the facade returned no list.
                model.FacilityList = new List<Facility>();
            }

            // A blank placeholder goes first. Its id extension is Guid.Empty.ToString(), which the
            // POST treats as "no admission facility chosen".
            model.FacilityList.Insert(
                0,
                new Facility() { Id = new II(string.Empty, Guid.Empty.ToString()), Code = string.Empty });

            // Read the transfer
            Transfer transfer = FacadeManager.ADTInterface.GetTransferById(new II(loggedUser.Domain, QueryStrings["transferId"]), loggedUser);

            // Populate fields that are not blank
            this.TranslateTransferToModel(transfer, model);

            // SelectedAdmissionFacilityId is set only when the stored transfer has a destination
            // facility. Otherwise the view shows the placeholder.
            return this.View("FinalizeTransfer", model);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        #region Http Post Methods
        /// <summary>
        /// Indexes the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The add / edit result page</returns>
        [HttpPost]
        [ReadPermissionAuthFilter]
        public ActionResult Index(TransferSelectPatientViewModel input)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // The facility is looked up with the VISN root and the selected dropdown value as
            // extension.
            Facility facility = FacadeManager.EntityInterface.GetFacility(new II(input.VisnRoot, input.SelectedFacilityId));
            // The placeholder or an unknown facility: the add page shows the facility error.
            if (facility == null)
            {
                // Sends the user to AddTranfer with isFacilityError "True", which shows the
                // facility error and disables the form.
                return this.RedirectToAction<TransferController>(
                    act => act.AddTranfer(BaseController.EncryptQueryString(
                                                            new string[] { "visn", "facility", "message", "isFacilityError", "isGoBackHomePage" },
                                                            new string[] { input.VisnExtension, input.FacilityIdParam, "Add Transfer", true.ToString(), input.IsGoBackHomePage.ToString() },
                                                            this.loggedUser.Salt)));
            }

            // A non-empty SelectedPatientId means the user picked one patient from a list shown
            // earlier. The value is looked up as an SSN, and the patient's own Id.extension is
            // forwarded.
            if (!string.IsNullOrEmpty(input.SelectedPatientId))
            {
                Patient patient = FacadeManager.EntityInterface.GetPatientBySsn(new II("SSN", input.SelectedPatientId));
                // isFacilityError is null here, so AddTranfer takes its known-patient branch and
                // loads the patient by id under the user's domain.
                return this.RedirectToAction<TransferController>(
                    act => act.AddTranfer(BaseController.EncryptQueryString(
                                                            new string[] 
                                                                {
                                                                    "visn", 
                                                                    "facility",
                                                                    "message",
                                                                    "isFacilityError",
                                                                    "selectedFacility",
                                                                    "patient",
                                                                    "isGoBackHomePage" 
                                                                },
                                                            new string[] 
                                                                {
                                                                    input.VisnExtension, 
                                                                    input.FacilityIdParam,
                                                                    "Add Transfer", 
                                                                    null, 
                                                                    facility.Id.extension,
                                                                    patient.Id.extension,
                                                                    input.IsGoBackHomePage.ToString()
                                                                },
                                                            this.loggedUser.Salt)));
            }

            // The four patterns route the search. Dashed SSN "123-45-6789" or nine digits
            // "123456789" search by SSN. One letter plus four digits, such as "S1234", searches by
            // initial and last four. Letters only search by last name.
            Regex formatSSNPattern1 = new Regex(@"^\d{3}-\d{2}-\d{4}$");
            Regex formatSSNPattern2 = new Regex(@"^\d{3}\d{2}\d{4}$");
            Regex partialSSNPattern = new Regex(@"^([A-Za-z]){1}\d{4}$");
            Regex textPattern = new Regex(@"^[a-zA-Z]+$");

            // patientList stays null when no search runs (text of two characters or fewer), which
            // leads to the too-short message at the end.
            IList<Patient> patientList = null;

            input.LoggedUser = loggedUser;
            // A null search text becomes empty, and surrounding spaces are removed before the
            // length and pattern checks.
            input.PatientSearchText = (input.PatientSearchText ?? string.Empty).Trim();

            // Example: "ab" (length 2) skips every search, while "abc" searches by last name.
            if (input.PatientSearchText.Length > 2)
            {
                if (formatSSNPattern1.IsMatch(input.PatientSearchText) || formatSSNPattern2.IsMatch(input.PatientSearchText))
                {
                    string ssn = input.PatientSearchText;

                    // Lookups always use the dashed form. "123456789" becomes "123" + "-" + "45" +
                    // "-" + "6789" from Substring(0,3), Substring(3,2) and Substring(5,4).
                    if (!ssn.Contains('-'))
                    {
                        ssn = string.Format("{0}-{1}-{2}", ssn.Substring(0, 3), ssn.Substring(3, 2), ssn.Substring(5, 4));
                    }

                    // The root "SSN" tells the entity interface that the extension is a social
                    // security number.
                    Patient patient = FacadeManager.EntityInterface.GetPatientBySsn(new II("SSN", ssn));
                    if (patient != null)
                    {
                        patientList = new List<Patient>();
                        patientList.Add(patient);
                    }
                    else
                    {
                        // No stored patient has this SSN. AddTranfer gets isFacilityError "False"
                        // and the dashed SSN as patient, so it opens the form for a new patient
                        // with that SSN.
                        return this.RedirectToAction<TransferController>(
                        act => act.AddTranfer(BaseController.EncryptQueryString(
                                                                    new string[] 
                                                                        {
                                                                            "visn", 
                                                                            "facility",
                                                                            "message",
                                                                            "isFacilityError",
                                                                            "selectedFacility",
                                                                            "patient",
                                                                            "isGoBackHomePage" 
                                                                        },
                                                                    new string[] 
                                                                        {
                                                                            input.VisnExtension, 
                                                                            input.FacilityIdParam,
                                                                            "Add Transfer", 
                                                                            false.ToString(), 
                                                                            facility.Id.extension,
                                                                            ssn,
                                                                            input.IsGoBackHomePage.ToString()
                                                                        },
                                                                    this.loggedUser.Salt)));
                    }
                }
                else if (partialSSNPattern.IsMatch(input.PatientSearchText))
                {
                    // The five-character initial+digits text passes the length check and is passed
                    // to the facade unchanged.
                    patientList = FacadeManager.EntityInterface.GetPatientsByLastNameInitialAndLastFourSSN(input.PatientSearchText);
                }
                else
                {
                    // Text with anything besides letters fails here. Examples are "Smith Jones"
                    // (space) and "O'Neil" (apostrophe). The page is redisplayed with a format
                    // error and no search is run.
                    if (!textPattern.IsMatch(input.PatientSearchText))
                    {
                        ModelState.AddModelError("PatientSearchText", Strings.SSNWasNotInAValidFormat);
                        this.FillFacilityList(input);
                        return this.View(input);
                    }

                    // this is the new logic for finding a patient. we are goring to serch by last name
                    patientList = FacadeManager.EntityInterface.GetPatientsByLastName(input.PatientSearchText);
                }
            }

            // Exactly one match goes straight to AddTranfer. Two or more are shown for selection,
            // and the choice comes back through SelectedPatientId.
            if (patientList != null && patientList.Count > 0)
            {
                if (patientList.Count == 1)
                {
                    return this.RedirectToAction<TransferController>(
                        act => act.AddTranfer(BaseController.EncryptQueryString(
                                                            new string[] 
                                                                {
                                                                    "visn", 
                                                                    "facility",
                                                                    "message",
                                                                    "isFacilityError",
                                                                    "selectedFacility",
                                                                    "patient",
                                                                    "isGoBackHomePage" 
                                                                },
                                                            new string[] 
                                                                {
                                                                    input.VisnExtension, 
                                                                    input.FacilityIdParam,
                                                                    "Add Transfer", 
                                                                    null, 
                                                                    facility.Id.extension,
                                                                    patientList[0].Id.extension,
                                                                    input.IsGoBackHomePage.ToString()
                                                                },
                                                            this.loggedUser.Salt)));
                }

                // The list is sorted by last name, then first name, then SSN extension, so
                // patients with the same name appear in a stable order.
                input.PatientList = patientList
                    .OrderBy(patient => patient.LastName)
                    .ThenBy(patient => patient.FirstName)
                    .ThenBy(patient => patient.SSN.extension)
                    .ToList();

                // The facility list is rebuilt on every redisplay, because it is filled here and
                // not kept on the posted model.
                this.FillFacilityList(input);
                return this.View(input);
            }

            // Reached when a last-name or initial+digits search found nothing. An unmatched full
            // SSN has already redirected above.
            if (input.PatientSearchText.Length > 2)
            {
                ModelState.AddModelError("PatientNotFound", Strings.SSNNotFound);
                this.FillFacilityList(input);
                return this.View(input);
            }
            else
            {
                // Search text of two characters or fewer. The method falls through to the shared
                // redisplay below.
                ModelState.AddModelError("PatientSearchText", Strings.SearchStringToShort);
            }

            this.FillFacilityList(input);
            return this.View(input);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Adds the tranfer.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>add edit result page</returns>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult AddTranfer(TransferViewModel model)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Write permission is checked against the facility posted in the form, using its root
            // and extension as given.
            if (!FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, new II(model.RootFacilityId, model.ExtensionFacilityId)))
            {
                // The denial result shows the facility's name, which is looked up again from the
                // same id.
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(new II(model.RootFacilityId, model.ExtensionFacilityId)).Name);
            }

            // isNew true makes SaveTransfer create a patient when the root is "SSN" and then
            // create the request. The new request id is written back onto the model.
            this.SaveTransfer(model, true);
            // Must follow SaveTransfer, which restores model.Visn and reloads the lists that the
            // result page's name lookups rely on.
            this.FillAddEditResultModel(model);

            return this.View("AddEditResult", model);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Edits the transfer.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>add edit result page for valid field, input page invalid</returns>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult EditTransfer(TransferViewModel input)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // A non-empty ButtonCancel means the cancel button posted the form. Nothing is saved,
            // and the user returns to the bed board for the same VISN and facility.
            if (!string.IsNullOrEmpty(input.ButtonCancel))
            {
                return this.RedirectToAction<BedBoardController>(
                    act => act.Index(BaseController.EncryptQueryString(
                                new string[]
                                {
                                    "visn", 
                                    "facility"
                                },
                                new string[]
                                {
                                    input.VisnExtension, 
                                    input.FacilityIdParam
                                },
                                this.loggedUser.Salt)));
            }

            // Editing needs write access to the facility now selected in the form. The user's
            // domain is used as its root.
            if (!FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, new II(loggedUser.Domain, input.ExtensionFacilityId)))
            {
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, input.ExtensionFacilityId)).Name);
            }

            // The stored request is re-read, and write access to its current origin facility is
            // also required. Editing therefore needs both the old and the new facility.
            Transfer existingTransfer = FacadeManager.ADTInterface.GetTransferById(new II(input.TransferRequestIdRoot, input.TransferRequestIdExtension), loggedUser);
            if (existingTransfer != null && existingTransfer.FacilityFrom != null && existingTransfer.FacilityFrom.Id != null
                && !FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, existingTransfer.FacilityFrom.Id))
            {
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(existingTransfer.FacilityFrom.Id).Name);
            }

            // isNew false keeps the posted request id and calls UpdateTransferRequest instead of
            // creating a new request.
            this.SaveTransfer(input, false);
            this.FillAddEditResultModel(input);

            return this.View("AddEditResult", input);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Finalizes the transfer.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>finalize result page for valid fields, input page for invalid fields</returns>
        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult FinalizeTransfer(TransferViewModel input)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Cancel returns to the bed board exactly as in EditTransfer, before any permission
            // check or validation.
            if (!string.IsNullOrEmpty(input.ButtonCancel))
            {
                return this.RedirectToAction<BedBoardController>(
                    act => act.Index(BaseController.EncryptQueryString(
                                new string[]
                                {
                                    "visn", 
                                    "facility"
                                },
                                new string[]
                                {
                                    input.VisnExtension, 
                                    input.FacilityIdParam
                                },
                                this.loggedUser.Salt)));
            }

            // The requesting facility, the chosen admission facility (when one is chosen) and the
            // stored origin facility must all be writable before anything is validated or saved.
            if (!FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, new II(loggedUser.Domain, input.ExtensionFacilityId)))
            {
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(new II(input.RootFacilityId, input.ExtensionFacilityId)).Name);
            }

            // The Guid.Empty placeholder means no admission facility was chosen, so no permission
            // check applies to it.
            if (input.SelectedAdmissionFacilityId != Guid.Empty.ToString() && !FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, new II(loggedUser.Domain, input.SelectedAdmissionFacilityId)))
            {
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, input.SelectedAdmissionFacilityId)).Name);
            }

            Transfer existingTransfer = FacadeManager.ADTInterface.GetTransferById(new II(input.TransferRequestIdRoot, input.TransferRequestIdExtension), loggedUser);
            if (existingTransfer != null && existingTransfer.FacilityFrom != null && existingTransfer.FacilityFrom.Id != null
                && !FacadeManager.UserInterface.CheckTORSATRAWritePermission(loggedUser, existingTransfer.FacilityFrom.Id))
            {
                return UnauthorizedWriteRequestResult(FacadeManager.EntityInterface.GetFacility(existingTransfer.FacilityFrom.Id).Name);
            }

            // Restores Visn and Region when the posted model lacks them. The region is found by
            // matching the VISN's region id extension in the region list.
            if (input.Visn == null)
            {
                input.Visn = FacadeManager.EntityInterface.GetVisn(new II(input.VisnRoot, input.VisnExtension));

                input.Region = FacadeManager.EntityInterface.GetRegions().ToList().Where(a => a.Id.extension.Equals(input.Visn.Region.Id.extension)).FirstOrDefault().Number.ToString();
            }

            // A disposition code and a non-blank date are both required. Each failed rule returns
            // the FinalizeResult view with IsValidFinalizeTranfer false and a message, and nothing
            // is saved.
            if (string.IsNullOrWhiteSpace(input.SelectedDispositionDate)
                || string.IsNullOrWhiteSpace(input.SelectedDispositionCode))
            {
                input.IsValidFinalizeTranfer = false;
                input.Message = Strings.YouMustEnterADispositionAndADispositionDate;
                return this.View("FinalizeResult", input);
            }

            // The "OtherComment" disposition also needs a non-blank discharge comment.
            if (input.SelectedDispositionCode == "OtherComment")
            {
                if (string.IsNullOrWhiteSpace(input.DischargeComment))
                {
                    input.IsValidFinalizeTranfer = false;
                    input.Message = Strings.YouMustEnterADispositionComment;
                    return this.View("FinalizeResult", input);
                }
            }

            // A "VAAdmission" disposition also needs a real admission facility. Neither blank nor
            // the Guid.Empty placeholder counts.
            if (input.SelectedDispositionCode == "VAAdmission")
            {
                if (string.IsNullOrWhiteSpace(input.SelectedAdmissionFacilityId) || input.SelectedAdmissionFacilityId == Guid.Empty.ToString())
                {
                    input.IsValidFinalizeTranfer = false;
                    input.Message = Strings.YouMustEnterAVAFacility;
                    return this.View("FinalizeResult", input);
                }
            }

            // Check to see if the patient exists before we create the object
            Patient patient = FacadeManager.EntityInterface.GetPatientById(new II(input.RootPatientId, input.ExtensionPatientId));
            // Reloads FacilityList and DispositionList, which the facility match below and the
            // Disposition lookup in the new Transfer both rely on. This list has no placeholder
            // entry.
            this.PopulateModel(input);

            Facility facility = null;

            if (!string.IsNullOrEmpty(input.SelectedAdmissionFacilityId)
                && input.SelectedAdmissionFacilityId != Guid.Empty.ToString())
            {
                // The posted id is matched case-insensitively against alive facilities that the
                // user can read.
                facility = input.FacilityList.Where(a => a.Id.extension.Equals(input.SelectedAdmissionFacilityId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                // The VistA site is reloaded so that its Code is available for the IEN check
                // below.
                facility.VistaSite = FacadeManager.EntityInterface.GetVistaSite(facility.VistaSite.Id);
            }

            // A VA admission needs the patient to have an IEN whose root equals the admission
            // facility's VistA site code. For example, a site code "X" against IEN roots "Y" and
            // "Z" gives a count of 0, so the form is rejected.
            if (input.SelectedDispositionCode == "VAAdmission")
            {
                if (patient.IENList == null
                    || (patient.IENList != null && patient.IENList.Where(a => a.root == facility.VistaSite.Code).Count() == 0))
                {
                    input.IsValidFinalizeTranfer = false;
                    input.Message = Strings.TransferPatientNotFoundInVista;
                    return this.View("FinalizeResult", input);
                }
            }

            // Reached only after every validation rule above has passed.
            input.IsValidFinalizeTranfer = true;
            II transferId = new II(input.TransferRequestIdRoot, input.TransferRequestIdExtension);

            // dispositionDate stays null when the non-blank date text does not parse as a
            // DateTime.
            DateTime? dispositionDate = null;
            DateTime dateTime = BaseController.DateTimeNowOnCurrentFacility;
            if (DateTime.TryParse(input.SelectedDispositionDate, out dateTime))
            {
                dispositionDate = dateTime;
            }

            // Finalizing creates a new transfer event. It is not a change to the request: its id
            // has the user's domain as root and a null extension, and Parent points to the request
            // being closed. FacilityTo stays null when no admission facility was chosen.
            Transfer transfer = new Transfer()
            {
                Id = new II(loggedUser.Domain, null),
                Parent = new Act { Id = transferId },
                CreationDate = BaseController.DateTimeNowOnCurrentFacility,
                CanceledDate = null,
                Patient = patient,
                Disposition = input.DispositionList.Where(a => a.code == input.SelectedDispositionCode).FirstOrDefault(),
                FacilityTo = facility,
                DispositionDate = dispositionDate,
                DischargeComment = input.DischargeComment,
                Edited = BaseController.DateTimeNowOnCurrentFacility,
                EnteredBy = loggedUser.UserName,
                LastEditBy = loggedUser.UserName
            };

            // Facade creates the event
            FacadeManager.WorkflowInterface.CreateTransferEvent(
                transfer,
                this.loggedUser.Facility);

            // Fills the names shown on the result page. Visn was already restored above, so its
            // region lookup is skipped.
            this.FillFinalizeResultModel(input);
            // The SSN is taken from the patient loaded earlier, not from the posted form.
            input.PatientSSN = patient.SSN.extension;

            return this.View("FinalizeResult", input);
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }


        }
        #endregion

        #region Populate And Helper Method

        /// <summary>
        /// Fills the facility list.
        /// </summary>
        /// <param name="vm">The view model.</param>
        private void FillFacilityList(TransferSelectPatientViewModel vm)
        {
            // Builds the facility dropdown for the selection page from the VISN given by the
            // model's root and extension.
            Visn visn = FacadeManager.EntityInterface.GetVisn(new II(vm.VisnRoot, vm.VisnExtension));

            if (visn != null)
            {
                vm.VisnNumber = visn.Number;
                // Only alive facilities are kept, ordered by code, and the list is then passed
                // through the read-access filter for the logged user.
                vm.FacilityList = FacadeManager.EntityInterface.GetFacilitiesByVisn(visn.Id)
                    .Where(facility => facility.IsAlive)
                    .OrderBy(fac => fac.Code)
                    .ToList();
                vm.FacilityList = FacadeManager.UserInterface.GetFacilitiesWithReadAccess(loggedUser, vm.FacilityList.ToList());
            }
            else
            {
                // An unknown VISN still yields a usable page: an empty VISN number and a list
                // holding only the placeholder.
                vm.VisnNumber = string.Empty;
                vm.FacilityList = new List<Facility>();
            }

            // The placeholder is always first. Root and extension are both
            // Strings.ResponsibleFacility, and its display code is that text in upper case. Index
            // GET preselects it.
            vm.FacilityList.Insert(
                0,
                new Facility() { Id = new II() { extension = Strings.ResponsibleFacility, root = Strings.ResponsibleFacility }, Code = Strings.ResponsibleFacility.ToUpper() });
        }

        /// <summary>
        /// Fills the bed board parameter.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="visnExtension">The visn extension.</param>
        /// <param name="visnRoot">The visn root.</param>
        /// <param name="facilityIdParam">The facility id param.</param>
        /// <param name="isGoBackHomePage">if set to <c>true</c> [is go back home page].</param>
        private void FillBedBoardParameter(
            TransferViewModel model,
            string visnExtension,
            string visnRoot,
            string facilityIdParam,
            bool isGoBackHomePage)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Root and extension are kept on the model so that POST actions can rebuild the VISN
            // when Visn itself comes back null.
            model.VisnExtension = visnExtension;
            model.VisnRoot = visnRoot;
            model.Visn = FacadeManager.EntityInterface.GetVisn(new II(visnRoot, visnExtension));
            // The region is found by matching the VISN's region id extension, ignoring case, and
            // its Number is stored as text. This assumes GetVisn found the VISN and the region is
            // listed. Otherwise the null from FirstOrDefault makes the .Number access throw.
            model.Region = FacadeManager.EntityInterface.GetRegions().ToList().Where(a => a.Id.extension.Equals(model.Visn.Region.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Number.ToString();
            model.FacilityIdParam = facilityIdParam;

            // LoggedUser is set on the model for the view.
            model.IsGoBackHomePage = isGoBackHomePage;
            model.LoggedUser = this.loggedUser;
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Fills the add edit result model.
        /// </summary>
        /// <param name="input">The input.</param>
        private void FillAddEditResultModel(TransferViewModel input)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
                // The VISN is reloaded if needed, because the facility name lookup below reads
                // input.Visn.Id.
                if (input.Visn == null)
                {
                    input.Visn = FacadeManager.EntityInterface.GetVisn(new II(input.VisnRoot, input.VisnExtension));
                }

                // First, unlike FirstOrDefault, throws InvalidOperationException when no contract
                // matches, so a contract code is required here. The ERA lookup on the next line
                // instead throws NullReferenceException when nothing matches.
                input.SelectedContractName = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.Contract).First(conceptDescriptor => conceptDescriptor.code == input.SelectedContractCode).displayName;
                input.SelectedEraName = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.EnrollmentPriority).Where(a => a.code == input.SelectedEraCode).FirstOrDefault().displayName;

                // Specialty is optional. With no match, SelectedSpecialtyName keeps its previous
                // value.
                var specRepo = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.SpecialtyAdd).Where(a => a.code == input.SelectedSpecialityCode).FirstOrDefault();
                if (specRepo != null)
                    input.SelectedSpecialtyName = specRepo.displayName;

                List<Facility> facilityList = FacadeManager.EntityInterface.GetFacilitiesByVisn(input.Visn.Id).ToList();
                // The facility name is taken from the readable facilities of the VISN, matching
                // ExtensionFacilityId without regard to case.
                input.SelectedFacilityName = FacadeManager.UserInterface.GetFacilitiesWithReadAccess(loggedUser, facilityList).Where(a => a.Id.extension.Equals(input.ExtensionFacilityId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Name;
                // RequestDateTime is empty when RequestedDate has no value. Otherwise it is
                // formatted with the Strings.USDateTime pattern.
                input.RequestDateTime = input.RequestedDate.HasValue ? input.RequestedDate.Value.ToString(Strings.USDateTime) : string.Empty;

                // Gender is optional. When a code is present, it must exist in the gender
                // vocabulary, because First throws otherwise.
                if (!string.IsNullOrEmpty(input.PatientGender))
                {
                    input.SelectedGenderName = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.HL7AdminstrativeGender).First(conceptDescriptor => conceptDescriptor.code == input.PatientGender).displayName;
                }
                else
                {
                    input.SelectedGenderName = string.Empty;
                }

                input.LoggedUser = this.loggedUser;
            }
            finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Fills the finalize result model.
        /// </summary>
        /// <param name="input">The input.</param>
        private void FillFinalizeResultModel(TransferViewModel input)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
                // Same Visn and Region restore as in FinalizeTransfer POST. Here it runs only if
                // Visn is still null.
                if (input.Visn == null)
                {
                    input.Visn = FacadeManager.EntityInterface.GetVisn(new II(input.VisnRoot, input.VisnExtension));

                    input.Region = FacadeManager.EntityInterface.GetRegions().ToList().Where(a => a.Id.extension.Equals(input.Visn.Region.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Number.ToString();
                }

                // Converts the chosen disposition code into its display name from the
                // closing-reason vocabulary.
                input.SelectedDispositionName = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.ClosingReason).Where(cd => cd.code == input.SelectedDispositionCode).FirstOrDefault().displayName;

                List<Facility> facilityList = FacadeManager.EntityInterface.GetFacilitiesByVisn(input.Visn.Id).ToList();
                // The admission facility name is looked up only for a real selection. Blank and
                // the Guid.Empty placeholder are skipped.
                if (!string.IsNullOrEmpty(input.SelectedAdmissionFacilityId)
                    && input.SelectedAdmissionFacilityId != Guid.Empty.ToString())
                {
                    input.SelectedAdmissionFacilityName = FacadeManager.UserInterface.GetFacilitiesWithReadAccess(loggedUser, facilityList).Where(a => a.Id.extension.Equals(input.SelectedAdmissionFacilityId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Name;
                }

                Random newRandom = new Random();

                // Random.Next excludes its upper bound, so RecordNumber is a four-digit value from
                // 1000 to 9998.
                input.RecordNumber = newRandom.Next(1000, 9999).ToString();
                // RequestDateTime uses the same USDateTime formatting as the add/edit result page.
                input.RequestDateTime = input.RequestedDate.HasValue ? input.RequestedDate.Value.ToString(Strings.USDateTime) : string.Empty;
                input.LoggedUser = this.loggedUser;
            }
            finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Translates the transfer to model.
        /// </summary>
        /// <param name="transfer">The transfer.</param>
        /// <param name="model">The model being populated.</param>
        private void TranslateTransferToModel(Transfer transfer, TransferViewModel model)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // The patient is reloaded by SSN so that the full stored record is shown, not the copy
            // attached to the transfer.
            if (transfer.Patient != null)
            {
                Patient patient = FacadeManager.EntityInterface.GetPatientBySsn(transfer.Patient.SSN);
                if (patient != null)
                {
                    if (patient.FirstName != null && patient.LastName != null)
                    {
                        // The name is formatted as "Last, First Middle" and trimmed. For example,
                        // "Doe", "Jane" and a null middle name give "Doe, Jane " before Trim and
                        // "Doe, Jane" after.
                        model.PatientName = string.Format("{0}, {1} {2}", patient.LastName, patient.FirstName, patient.MiddleName).Trim();
                    }

                    if (patient.SSN != null)
                    {
                        model.PatientSSN = patient.SSN.extension;
                    }

                    if (patient.Gender != null)
                    {
                        model.PatientGender = patient.Gender != null ? patient.Gender.code : string.Empty;
                    }

                    // The patient's own id replaces any value on the model, so a later save looks
                    // the patient up by id and not by SSN.
                    model.ExtensionPatientId = patient.Id.extension;
                    model.RootPatientId = patient.Id.root;
                    model.IsVistaValidated = patient.IsVistaValidated;
                    // A null service-connected percentage is shown as an empty string.
                    model.SCRating = patient.ServiceConnectedPercentage ?? "";

                    // Disables the demographic fields for Vista-validated patients, as in
                    // AddTranfer GET.
                    if (patient.IsVistaValidated)
                    {
                        model.StyleDisabled = Strings.Disabled;
                    }
                    else
                    {
                        model.StyleDisabled = string.Empty;
                    }
                }
            }

            if (transfer.Contract != null)
            {
                model.SelectedContractCode = transfer.Contract.code;
            }

            model.Diagnosis = transfer.Diagnosis;
            model.CurrentLocation = transfer.CurrentLocation;
            model.LocationAdmissionDate = transfer.AdmissionDate;
            model.Comments = transfer.Comment;

            // The origin facility fills the requesting-facility fields only when both the facility
            // and its id are present.
            if (transfer.FacilityFrom != null && transfer.FacilityFrom.Id != null)
            {
                model.ExtensionFacilityId = transfer.FacilityFrom.Id.extension;
                model.RootFacilityId = transfer.FacilityFrom.Id.root;
            }

            // Only the destination facility's extension is copied. Its root is not kept on the
            // model.
            if (transfer.FacilityTo != null && transfer.FacilityTo.Id != null)
            {
                model.SelectedAdmissionFacilityId = transfer.FacilityTo.Id.extension;
            }

            model.DischargeComment = transfer.DischargeComment;
            // A transfer with no disposition date shows the current time at the user's facility as
            // the default.
            model.DispositionDate = (!transfer.DispositionDate.HasValue) ? BaseController.DateTimeNowOnCurrentFacility : transfer.DispositionDate.Value;

            if (transfer.Era != null)
            {
                model.SelectedEraCode = transfer.Era.code;
            }

            if (transfer.Speciality != null)
            {
                model.SelectedSpecialityCode = transfer.Speciality.code;
            }

            // The requested date is shown as a short date in the current culture. An empty string
            // means no date was stored.
            model.SelectedRequestedDate = transfer.RequestedDate.HasValue ? transfer.RequestedDate.Value.ToShortDateString() : string.Empty;
            model.IsNationalWaitList = transfer.IsNationalWaitList;
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Populates the model.
        /// </summary>
        /// <param name="model">The model.</param>
        private void PopulateModel(TransferViewModel model)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Requires model.Visn to be set. The list keeps only alive facilities ordered by code,
            // then applies the user's read-access filter.
            List<Facility> listFacility = FacadeManager.EntityInterface.GetFacilitiesByVisn(model.Visn.Id)
                .Where(facility => facility.IsAlive)
                .OrderBy(facility => facility.Code)
                .ToList();

            model.FacilityList = FacadeManager.UserInterface.GetFacilitiesWithReadAccess(loggedUser, listFacility);

            // The contract, disposition, ERA and gender lists keep vocabulary order. Only the
            // specialty list is sorted by display name.
            model.ContractList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.Contract);
            model.DispositionList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.ClosingReason);
            model.EraList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.EnrollmentPriority);
            model.SpecialityList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.SpecialtyAdd).OrderBy(cd => cd.displayName).ToList();
            model.GenderList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.HL7AdminstrativeGender);
            }
            finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Populatels the and init model.
        /// </summary>
        /// <param name="model">The model.</param>
        private void PopulatelAndInitModel(TransferViewModel model)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Unlike PopulateModel, this list is not ordered by code. The unfiltered list is kept
            // because its first entry becomes the default admission facility below.
            IList<Facility> listFacility = FacadeManager.EntityInterface.GetFacilitiesByVisn(model.Visn.Id)
                .Where(a => a.IsAlive).ToList();
            model.FacilityList = FacadeManager.UserInterface.GetFacilitiesWithReadAccess(loggedUser, listFacility.ToList());

            model.ContractList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.Contract);
            model.DispositionList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.ClosingReason);
            model.EraList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.EnrollmentPriority);
            model.SpecialityList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.SpecialtyAdd).OrderBy(cd => cd.displayName).ToList();
            model.GenderList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.HL7AdminstrativeGender);

            Patient patient = null;
            // The patient is loaded only for a known id: root present and not "SSN", and extension
            // neither empty nor Guid.Empty.
            if (!string.IsNullOrEmpty(model.RootPatientId)
                && !model.RootPatientId.Equals("SSN", StringComparison.InvariantCultureIgnoreCase)
                && !string.IsNullOrEmpty(model.ExtensionPatientId) && model.ExtensionPatientId != Guid.Empty.ToString())
            {
                patient = FacadeManager.EntityInterface.GetPatientById(new II()
                {
                    extension =
                    model.ExtensionPatientId,
                    root = model.RootPatientId
                });
            }

            // The requesting facility's name is read from the id posted or redirected in.
            // FacilityName relies on this lookup finding it.
            Facility facility = FacadeManager.EntityInterface.GetFacility(new II()
            {
                extension = model.ExtensionFacilityId,
                root =
                model.RootFacilityId
            });

            // Without a loaded patient, the name is empty, and the SSN falls back to the extension
            // when the root is "SSN" (the searched SSN). Otherwise it is also empty.
            model.PatientName = (patient != null) ? string.Format("{0}, {1} {2}", patient.LastName, patient.FirstName, patient.MiddleName).Trim() : string.Empty;
            model.PatientSSN = (patient != null) ? patient.SSN.extension : model.RootPatientId.Equals("SSN", StringComparison.InvariantCultureIgnoreCase) ? model.ExtensionPatientId : string.Empty;
            // Gender is empty both when no patient was loaded and when the loaded patient has no
            // gender.
            model.PatientGender = (patient != null) ? (patient.Gender != null) ? patient.Gender.code : string.Empty : string.Empty;
            model.IsVistaValidated = (patient != null) ? patient.IsVistaValidated : false;
            model.FacilityName = facility.Name;
            // The request, location admission and disposition dates all default to today's date,
            // with no time part.
            model.RequestedDate = DateTime.Today;
            model.LocationAdmissionDate = DateTime.Today;
            model.DispositionDate = DateTime.Today;
            model.SCRating = patient != null ? patient.ServiceConnectedPercentage : "";

            if (listFacility != null && listFacility.Count > 0)
            {
                // The default admission facility is the first alive facility in the VISN list,
                // taken before the read-access filter.
                model.SelectedAdmissionFacilityId = listFacility[0].Id.extension;
            }

            // The contract, disposition and specialty defaults are the first code in each list,
            // applied only when the list has entries.
            if (model.ContractList != null && model.ContractList.Count > 0)
            {
                model.SelectedContractCode = model.ContractList[0].code;
            }

            if (model.DispositionList != null && model.DispositionList.Count > 0)
            {
                model.SelectedDispositionCode = model.DispositionList[0].code;
            }

            if (model.EraList != null && model.EraList.Count > 0)
            {
                // The ERA default is the literal code "Other" whenever the list is non-empty,
                // whatever that list contains.
                model.SelectedEraCode = "Other";
            }

            if (model.SpecialityList != null && model.SpecialityList.Count > 0)
            {
                model.SelectedSpecialityCode = model.SpecialityList[0].code;
            }
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }

        /// <summary>
        /// Saves the transfer.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        private void SaveTransfer(TransferViewModel model, bool isNew)
        {
            DateTime __methodBeginTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(MethodInfo.GetCurrentMethod(),__methodBeginTime);
            }
            try
            {
            // Restores Visn and Region when the posted model lacks them. PopulateModel below needs
            // Visn.
            if (model.Visn == null)
            {
                model.Visn = FacadeManager.EntityInterface.GetVisn(new II(model.VisnRoot, model.VisnExtension));

                model.Region = FacadeManager.EntityInterface.GetRegions().ToList().Where(a => a.Id.extension.Equals(model.Visn.Region.Id.extension, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Number.ToString();
            }

            // Reloads the facility and vocabulary lists that the lookups by code below depend on.
            this.PopulateModel(model);

            II transferId = null;

            // A new request gets the user's domain as root and a null extension.
            // CreateTransferRequest returns the assigned id later.
            if (isNew)
            {
                transferId = new II(loggedUser.Domain, null);
            }
            else
            {
                transferId = new II(model.TransferRequestIdRoot, model.TransferRequestIdExtension);
            }

            Patient patient = null;

            // A new request for an unknown patient (root "SSN") first creates the patient from the
            // typed name, SSN, gender and SC rating.
            if (isNew &&
                model.RootPatientId.Equals("SSN", StringComparison.InvariantCultureIgnoreCase))
            {
                patient = new Patient();

                // Split patient name
                Dictionary<string, string> personNameParts = Utilities.SplitPersonFullName(model.PatientName);
                // The full name is split by Utilities.SplitPersonFullName, and the parts are read
                // by the keys FirstName, LastName and MiddleName.
                patient.FirstName = personNameParts["FirstName"];
                patient.LastName = personNameParts["LastName"];
                patient.MiddleName = personNameParts["MiddleName"];

                patient.SSN = new II(model.RootPatientId, model.ExtensionPatientId);
                patient.Gender =
                    model.GenderList.Where(a => a.code == model.PatientGender).FirstOrDefault();
                patient.ServiceConnectedPercentage = model.SCRating ?? "";
                FacadeManager.EntityInterface.CreatePatient(patient);
            }

            // The patient is always re-read after any creation, so the stored record, with its own
            // id, is the one attached to the transfer.
            if (model.RootPatientId.Equals("SSN", StringComparison.InvariantCultureIgnoreCase))
            {
                patient = FacadeManager.EntityInterface.GetPatientBySsn(new II(model.RootPatientId, model.ExtensionPatientId));
            }
            else
            {
                patient = FacadeManager.EntityInterface.GetPatientById(new II(model.RootPatientId, model.ExtensionPatientId));
            }

            // On edit, and only for patients that are not Vista-validated, the posted name, gender
            // and SC rating are written back to the patient.
            if (!patient.IsVistaValidated && !isNew)
            {
                Dictionary<string, string> personNameParts = Utilities.SplitPersonFullName(model.PatientName);
                patient.FirstName = personNameParts["FirstName"];
                patient.LastName = personNameParts["LastName"];
                patient.MiddleName = personNameParts["MiddleName"];
                patient.Gender = model.GenderList
                    .Where(a => a.code == model.PatientGender).FirstOrDefault();
                patient.ServiceConnectedPercentage = model.SCRating;
                FacadeManager.EntityInterface.UpdatePatient(patient);
            }

            // The stored patient's SSN is copied to the model for the result page.
            model.PatientSSN = patient.SSN.extension;

            DateTime locationDateTime = BaseController.DateTimeNowOnCurrentFacility;
            DateTime? locationAdmissionDate = null;
            DateTime? requestedDateTime = null;
            // locationDateTime serves as the out target for both parses. Each nullable stays null
            // when its text does not parse.
            if (DateTime.TryParse(model.SelectedLocationAdmissionDate, out locationDateTime))
            {
                locationAdmissionDate = locationDateTime;
            }

            if (DateTime.TryParse(model.SelectedRequestedDate, out locationDateTime))
            {
                requestedDateTime = locationDateTime;
            }

            // The origin facility is the readable alive facility whose extension matches
            // ExtensionFacilityId, ignoring case.
            Facility facility = model.FacilityList.Where(a => a.Id.extension.Equals(model.ExtensionFacilityId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            // The VistA site, its VISN and that VISN's region are loaded in sequence. Each step
            // uses the id found by the step before.
            facility.VistaSite = FacadeManager.EntityInterface.GetVistaSite(facility.VistaSite.Id);
            facility.VistaSite.Visn = FacadeManager.EntityInterface.GetVisn(facility.VistaSite.Visn.Id);
            facility.VistaSite.Visn.Region = FacadeManager.EntityInterface.GetRegion(facility.VistaSite.Visn.Region.Id);

            // The request uses DateTime.UtcNow for CreationDate and Edited. The finalize event
            // uses BaseController.DateTimeNowOnCurrentFacility instead.
            Transfer transfer = new Transfer()
            {
                Id = transferId,
                CreationDate = DateTime.UtcNow,
                CanceledDate = null,
                Patient = patient,
                FacilityFrom = facility,
                Era = model.EraList.Where(a => a.code == model.SelectedEraCode).FirstOrDefault(),
                Contract = model.ContractList.Where(a => a.code == model.SelectedContractCode).FirstOrDefault(),
                Diagnosis = model.Diagnosis,
                CurrentLocation = model.CurrentLocation,
                AdmissionDate = locationAdmissionDate,
                Comment = model.Comments,
                Speciality = model.SpecialityList.Where(a => a.code == model.SelectedSpecialityCode).FirstOrDefault(),
                Edited = DateTime.UtcNow,
                EnteredBy = loggedUser.UserName,
                LastEditBy = loggedUser.UserName,
                RequestedDate = requestedDateTime,
                IsNationalWaitList = model.IsNationalWaitList
            };

            // Facade creates the event
            if (!isNew)
            {
                // An edit updates the request under its posted id. The origin facility is passed
                // as the second argument.
                FacadeManager.WorkflowInterface.UpdateTransferRequest(transfer, transfer.FacilityFrom);
            }
            else
            {
                // A new request gets its id from CreateTransferRequest. The id is copied to the
                // model so the result page can show the saved request.
                transferId = FacadeManager.WorkflowInterface.CreateTransferRequest(
                    transfer,
                    transfer.FacilityFrom);
                model.TransferRequestIdRoot = transferId.root;
                model.TransferRequestIdExtension = transferId.extension;
            }
        }
        finally
            {
              if (IWTrace.IsExitEnabled)
              {
                IWTrace.Exit(MethodInfo.GetCurrentMethod(),
                    DateTime.UtcNow, __methodBeginTime);
              }
            }

        }
        #endregion
    }
}
