/*
 * Lets administrators list, add, rename and delete waiting-area concepts in the vocabulary through
 * the facade's VocabularyInterface. The GET actions build a WaitingAreaViewModel from the
 * vocabulary, and the POST actions change it and render a result view. Adding turns the typed name
 * into a NATIONAL_-prefixed upper-case code and refuses it when the code or the name already
 * exists. Renaming changes only the display name. Delete and Edit find the concept from
 * QueryStrings["code"], so their links must carry that value.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TORSATRA.Web.Models;
using MinoTia.HL7.ITS;
using System.Text.RegularExpressions;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Request validation is off for every action, so names containing characters such as &lt; or
    /// &gt; reach the add and edit handlers instead of being rejected by ASP.NET.
    /// </summary>
    [ValidateInput(false)]
    public class AdminWaitingAreaController : BaseController
    {
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            WaitingAreaViewModel waitingAreaModel = new WaitingAreaViewModel();
            waitingAreaModel.LoggedUser = this.loggedUser;
            // Only concepts whose code starts with NATIONAL_ are listed, which is the prefix the
            // add action gives every code it creates.
            waitingAreaModel.WaitingAreaList = Facade.FacadeManager.VocabularyInterface.GetVocabulary(Facade.Data.Util.Vocabulary.WaitingArea).Where(a => a.code.StartsWith("NATIONAL_")).ToList();
            return View(waitingAreaModel);
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Index(WaitingAreaViewModel model)
        {
            model.LoggedUser = this.loggedUser;
            if (string.IsNullOrWhiteSpace(model.WaitingAreaName))
            {
                model.Message = App_GlobalResource.Strings.YourDidNotEnterAWaitingArea;
            }
            else
            {
                // The typed name becomes the code in several steps. Each character matched by this
                // class is replaced by a space, runs of whitespace collapse to one space, the ends
                // are trimmed, spaces become underscores and the prefix is added. For example
                // "Main Lobby/2" becomes "Main Lobby 2", then "Main_Lobby_2", and after the
                // upper-casing below NATIONAL_MAIN_LOBBY_2.
                const string pattern = @"[\~#%&*{}/:<>?|\""-'^()]";
                string replacement = " ";
                Regex rgx = new Regex(pattern);
                string result = rgx.Replace(model.WaitingAreaName, replacement);

                string noMoreThanOneSpaceBetweenWords = Regex.Replace(result, @"\s+", " ");
                string code = noMoreThanOneSpaceBetweenWords.Trim().Replace(" ", "_");
                code = "NATIONAL_" + code;
                // The display name is the typed text upper-cased, so it may still hold the
                // characters stripped from the code.
                CD concept = new CD { code = code.ToUpper(), codeSystem = "2.12.24.8", codeSystemName = "WaitingArea", displayName = model.WaitingAreaName.ToUpper() };
                var waitingAreaList = Facade.FacadeManager.VocabularyInterface.GetWaitingAreas();

                // A new concept is refused when either its code or its display name already
                // matches an existing waiting area, ignoring case. Two different names that reduce
                // to the same code therefore collide: "A/B" and "A B" both give NATIONAL_A_B.
                if ((waitingAreaList.Where(a => a.code.Equals(concept.code, StringComparison.InvariantCultureIgnoreCase) || a.displayName.Equals(concept.displayName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null))
                {
                    model.Message = App_GlobalResource.Strings.WaitingAreaAlreadyExists;
                }
                else
                {
                    Facade.FacadeManager.VocabularyInterface.InsertConcept(concept);
                    model.Message = model.WaitingAreaName.ToUpper() + " " + App_GlobalResource.Strings.WaitingAreaSaved;
                }
            }
            return View("AddAction", model);
        }

        [ReadPermissionAuthFilter]
        public ActionResult Delete(string p)
        {
            WaitingAreaViewModel waitingAreaModel = new WaitingAreaViewModel();
            waitingAreaModel.LoggedUser = this.loggedUser;
            // The concept to confirm is picked by the code query value, matched ignoring case, and
            // its display name is shown on the confirmation view.
            waitingAreaModel.Code = QueryStrings["code"];

            CD waitingAreaCD = Facade.FacadeManager.VocabularyInterface.GetVocabulary(Facade.Data.Util.Vocabulary.WaitingArea).Where(a => a.code.Equals(waitingAreaModel.Code, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            waitingAreaModel.WaitingAreaName = waitingAreaCD.displayName;

            return View(waitingAreaModel);
        }

        [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult DeleteAction(string p)
        {
            CDList list = Facade.FacadeManager.VocabularyInterface.GetVocabulary(Facade.Data.Util.Vocabulary.WaitingArea);
            // Here the code must match exactly, including case. When nothing matches, no delete
            // happens and the confirmation view is still rendered.
            CD waitingAreaCD = list.SingleOrDefault(x => x.code == QueryStrings["code"]);

            if (waitingAreaCD != null)
                Facade.FacadeManager.VocabularyInterface.DeleteConcept(waitingAreaCD);

            ModelState.Clear();
            var model = new BaseViewModel();
            model.LoggedUser = this.loggedUser;
            return View("DeleteAction", model);
        }

        [ReadPermissionAuthFilter]
        public ActionResult Edit(string p)
        {
            WaitingAreaViewModel waitingAreaModel = new WaitingAreaViewModel();
            waitingAreaModel.LoggedUser = this.loggedUser;
            waitingAreaModel.Code = QueryStrings["code"];

            CD waitingAreaCD = Facade.FacadeManager.VocabularyInterface.GetVocabulary(Facade.Data.Util.Vocabulary.WaitingArea).Where(a => a.code.Equals(waitingAreaModel.Code, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            waitingAreaModel.WaitingAreaName = waitingAreaCD.displayName;

            return View(waitingAreaModel);
        }

        [UpdatePermissionAuthFilter]
        [HttpPost]
        public ActionResult Edit(WaitingAreaViewModel model)
        {
            // Clearing ModelState makes the view render the values set on the model below rather
            // than the posted form values, which MVC HTML helpers otherwise prefer.
            ModelState.Clear();
            if (string.IsNullOrWhiteSpace(model.WaitingAreaName))
            {
                model.Message = App_GlobalResource.Strings.YourDidNotEnterAWaitingArea;
                // The two Display fields hold the CSS display values the view uses to pick which
                // button shows: one for a missing or duplicate name, one after a successful edit.
                model.DisplayButtonWhenMissingWaitingAreaText = App_GlobalResource.Strings.DisplayBlock;
                model.DisplayButtonWhenSuccessfullyEditAreaText = App_GlobalResource.Strings.DisplayNone;
            }
            else
            {
                var list = Facade.FacadeManager.VocabularyInterface.GetWaitingAreas();
                CD concept = list.SingleOrDefault(x => x.code == model.Code);

                model.Message = App_GlobalResource.Strings.EditConfirmation;
                model.DisplayButtonWhenMissingWaitingAreaText = App_GlobalResource.Strings.DisplayNone;
                model.DisplayButtonWhenSuccessfullyEditAreaText = App_GlobalResource.Strings.DisplayBlock;
                if (concept != null)
                {
                    // Only the display name changes, so a rename leaves the NATIONAL_ code as it
                    // was first created.
                    concept.displayName = model.WaitingAreaName.ToUpper().Trim();

                    // The new name clashes only with a different concept's display name, so
                    // renaming an area to its own name in another case passes.
                    if ((list.Where(a => a.displayName.Equals(concept.displayName, StringComparison.InvariantCultureIgnoreCase) && !a.code.Equals(concept.code, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault() != null))
                    {
                        model.Message = App_GlobalResource.Strings.WaitingAreaAlreadyExists;
                        model.DisplayButtonWhenMissingWaitingAreaText = App_GlobalResource.Strings.DisplayBlock;
                        model.DisplayButtonWhenSuccessfullyEditAreaText = App_GlobalResource.Strings.DisplayNone;
                    }
                    else
                    {
                        Facade.FacadeManager.VocabularyInterface.UpdateConcept(concept);
                    }
                }
            }
            return View("EditAction", model);
        }


    }
}
