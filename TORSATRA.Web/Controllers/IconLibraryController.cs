/*
 * Serves a facility's icon library pages. It lists the site configurable icons in display order,
 * swaps the positions of two icons, and edits an icon's facility-specific text, active flag and
 * order. It also resets that text to blank. Every action traces entry and exit through IWTrace and
 * reads the current facility from loggedUser, with icons fetched through
 * FacadeManager.IconInterface. Edit posts are screened for DNR and DNI wording and for duplicate
 * active names before the private SaveIcon creates or updates the facility record and, when the
 * order changed, saves the order list in bulk. The reset flow runs from the ResetConfirmation page
 * through a post that redirects to Edit with an encrypted flag telling it to blank the facility
 * text fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoTia.Tracing;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using System.Text.RegularExpressions;
using Microsoft.Web.Mvc;
namespace TORSATRA.Web.Controllers
{
    using System.Web.Mvc;
    using Models;

    /// <summary>
    /// Define a controller for the facility icon library.
    /// </summary>
    [ValidateInput(false)]
    public class IconLibraryController : BaseController
    {
        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <returns></returns>
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // The entry time is taken before the try so the finally can pass both it and the exit
            // time to the tracer, which logs the exit even when the action throws.
            DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
            try
            {
                // The patient and room-bed icons are fetched separately by fixed code, apart from
                // the sorted list of configurable icons.
                var viewModel = new IconLibraryViewModel();
                //get all site configurable icons
                var iconResult = FacadeManager.IconInterface.GetSiteConfigurableIcons(Guid.Parse(loggedUser.Facility.Id.extension));
                //sort the icons by order index
                viewModel.SiteConfigurableIcons = iconResult.OrderBy(p => p.OrderIndex).ToList();
                //get patient icon
                viewModel.PatientIcon = FacadeManager.IconInterface.GetIconByCode("PATIENT_ICON");
                //get room bed icon
                viewModel.RoomBedIcon = FacadeManager.IconInterface.GetIconByCode("ROOM_BED_ICON");
                viewModel.LoggedUser = loggedUser;
                return View(viewModel);
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
            }
        }
        
       [HttpPost]
        [UpdatePermissionAuthFilter]
        public ActionResult Index(IconLibraryViewModel input)
        {
            DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
            try
            {
                //get all site configurable icons
                var iconResult = FacadeManager.IconInterface.GetSiteConfigurableIcons(Guid.Parse(loggedUser.Facility.Id.extension));
                //sort the icons by order index
                input.SiteConfigurableIcons = iconResult.OrderBy(p => p.OrderIndex).ToList();
                //get patient icon
                input.PatientIcon = FacadeManager.IconInterface.GetIconByCode("PATIENT_ICON");
                //get room bed icon
                input.RoomBedIcon = FacadeManager.IconInterface.GetIconByCode("ROOM_BED_ICON");

                // Posted OrderIndexView values are copied by position onto the freshly loaded
                // icons sorted by OrderIndex. Entry i of the posted list must therefore describe
                // the same icon as entry i after sorting. The loop runs to the posted list's
                // count.
                for (int i = 0; i < input.SiteConfigurableIconList.Count; i++)
                {
                    input.SiteConfigurableIcons[i].OrderIndex = input.SiteConfigurableIconList[i].OrderIndexView;
                }
                // The two icons to swap are looked up by id among the loaded icons, after the
                // posted order values have been applied.
                IconInfo switchIcon1 = input.SiteConfigurableIcons.Where(a => a.IconId == input.SwitchIconId1).FirstOrDefault();
                IconInfo switchIcon2 = input.SiteConfigurableIcons.Where(a => a.IconId == input.SwitchIconId2).FirstOrDefault();
                // Swaps their order values through temp: if the first has 2 and the second has 7,
                // the first ends with 7 and the second with 2.
                int temp = switchIcon1.OrderIndex;
                switchIcon1.OrderIndex = switchIcon2.OrderIndex;
                switchIcon2.OrderIndex = temp;
                // The whole list is saved in one bulk call, and the list that call returns,
                // re-sorted, is what the page shows.
                iconResult = FacadeManager.IconInterface.UpdateIconOrderBulk(input.SiteConfigurableIcons, loggedUser.Facility);

                input.SiteConfigurableIcons = iconResult.OrderBy(p => p.OrderIndex).ToList();

                input.LoggedUser = loggedUser;
                return View(input);
            }
            finally
            {
                if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
            }
        }

       /// <summary>
       /// Shows the edit page of an icon for the current facility.
       /// </summary>
       /// <param name="p">The p.</param>
       /// <returns></returns>
       [ReadPermissionAuthFilter]
       public ActionResult Edit(string p)
       {
           DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
           try
           {
            IconLibraryViewModel model = new IconLibraryViewModel();
            // QueryStrings must hold a numeric iconId; int.Parse throws otherwise.
            model.IconId = int.Parse(QueryStrings["iconId"]);
            model.LoggedUser = loggedUser;
            // The detail carries both the icon's own defaults and the facility's values. When it
            // is null, the model is rendered with only the id and user set.
            IconDetail iconDetail = FacadeManager.IconInterface.GetIconDetail(model.IconId, loggedUser.Facility);
            if (iconDetail != null)
            {
                model.Active = iconDetail.FacilityActive;
                model.IconShortDescription = iconDetail.ShortDescription;
                model.ImageBytes = iconDetail.ImageBytes;
                model.ImageBytesInactive = iconDetail.ImageBytesInactive;
                model.ImageName = iconDetail.ImageName;
                // 'P' maps to true (patient); any other character maps to false.
                model.PatientOrRoomBed = (iconDetail.FacilityPatientOrRoomBed.Equals('P') ? true : false);
                // A facility order of zero or less counts as unset, so the icon's default order is
                // used. Facility 0 with default 5 gives 5, while facility 3 gives 3.
                model.OrderIndex = iconDetail.FacilityOrderIndex <= 0 ? iconDetail.OrderIndex : iconDetail.FacilityOrderIndex;
                model.IsIconAssociated = iconDetail.IsAssociated;

                // The reset redirect sets this to true. bool.Parse accepts only true or false
                // text, ignoring case, and throws on anything else or on a missing value.
                if (bool.Parse(QueryStrings["hasButtonResetClicked"]))
                {
                    // Reset blanks the four facility text fields in the form only; nothing is
                    // stored until the user saves. The title falls back to the short description.
                    model.IconName = null;
                    model.IconDescription = null;
                    model.Comment = null;
                    model.MouseOverText = null;
                    model.IconNameTitle = model.IconShortDescription;
                }
                else
                {
                    model.Comment = iconDetail.FacilityComment;
                    model.IconDescription = iconDetail.FacilityDescription;
                    model.IconName = iconDetail.FacilityIconName;
                    model.MouseOverText = iconDetail.FacilityMouseOverText;
                    // The title shows the facility name when one is set, and otherwise the short
                    // description.
                    model.IconNameTitle = string.IsNullOrEmpty(model.IconName) ? iconDetail.ShortDescription : model.IconName;
                }
            }
            return View(model);
           }
           finally
           {
               if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
           }
       }

       [HttpPost]
       [UpdatePermissionAuthFilter]
       public ActionResult Edit(IconLibraryViewModel input)
       {
           DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
           try
           {
               // A post without the save button value saves nothing and renders no view. MVC
               // treats a null action result as an empty response.
               if (string.IsNullOrEmpty(input.ButtonSave))
               {
                   return null;
               }
               else
               {
                   // The user is attached before any early return, so every redisplayed view has
                   // it.
                   input.LoggedUser = loggedUser;

                   // Data annotation errors are reported before the wording checks run.
                   if (!ModelState.IsValid)
                   {
                       return View(input);
                   }

                   //Throw the text entered in any of the yellow fields through a search that probes for patterns of DNR and variants.

                   if (!string.IsNullOrWhiteSpace(input.IconName) && Regex.IsMatch(input.IconName, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+"))
                   {
                       // The pattern is case-sensitive and lists only all-capital and
                       // all-lowercase forms of DNR and DNI, dotted or not. It matches anywhere in
                       // the text, even inside a longer word, and the + repeats do not change
                       // whether it matches. Clearing ModelState leaves this error as the only one
                       // shown.
                       ModelState.Clear();
                       ModelState.AddModelError("IconName",App_GlobalResource.Strings.FacilityIconDNIDNRError);
                       return View(input);
                   }

                   // The same pattern applies to the description. Fields are checked in the order
                   // name, description, comment, mouse-over text, and only the first hit is
                   // reported.
                   if (!string.IsNullOrWhiteSpace(input.IconDescription) && Regex.IsMatch(input.IconDescription, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+"))
                   {
                       ModelState.Clear();
                       ModelState.AddModelError("IconDescription", App_GlobalResource.Strings.FacilityIconDNIDNRError);
                       return View(input);
                   }

                   if (!string.IsNullOrWhiteSpace(input.Comment) && Regex.IsMatch(input.Comment, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+"))
                   {
                       ModelState.Clear();
                       ModelState.AddModelError("Comment", App_GlobalResource.Strings.FacilityIconDNIDNRError);
                       return View(input);
                   }

                   // This is the last of the four wording checks; input reaching past it passed
                   // all four.
                   if (!string.IsNullOrWhiteSpace(input.MouseOverText) && Regex.IsMatch(input.MouseOverText, @"(DNI)+|(DNR)+|(D\.N\.R\.)+|(D\.N\.I\.)+|(dni)+|(dnr)+|(d\.n\.r\.)+|(d\.n\.i\.)+"))
                   {
                       ModelState.Clear();
                       ModelState.AddModelError("MouseOverText",App_GlobalResource.Strings.FacilityIconDNIDNRError);
                       return View(input);
                   }

                   //Check whether the Facility Icon Name is unique when the icon is active
                   if (input.Active == true && input.IconName != null)
                   {
                       // Uniqueness is checked only when the icon is being saved as active.
                       // Inactive icons may share a name, and an empty name clashes with none.
                       List<IconInfo> iconResult = FacadeManager.IconInterface.GetSiteConfigurableIcons(Guid.Parse(loggedUser.Facility.Id.extension));

                       // Names are compared trimmed and without regard to case, so "Fall Risk "
                       // clashes with "fall risk". The icon being edited is excluded by id, so
                       // saving it unchanged still passes. A loaded icon with no name clashes with
                       // none.
                       IconInfo differentActiveIconWithSameName = iconResult.Where(a => a.IconName != null && a.IconName.Trim().Equals(input.IconName.Trim(), StringComparison.InvariantCultureIgnoreCase) 
                           && a.Active == true && a.IconId != input.IconId).FirstOrDefault();

                       // A clash clears ModelState and redisplays the form with a fixed message
                       // instead of saving.
                       if (differentActiveIconWithSameName != null)
                       {
                           ModelState.Clear();
                           ModelState.AddModelError("IconName", "The Facility Icon Name field must be unique!");
                           return View(input);
                       }
                   }

                   // Only input that passed the validity, wording and uniqueness checks reaches
                   // the save.
                   SaveIcon(input);
                   // The title uses the saved facility name if set, and otherwise the short
                   // description posted with the form.
                   input.IconNameTitle = string.IsNullOrEmpty(input.IconName) ? input.IconShortDescription : input.IconName;

                   // A successful save shows the confirmation view rather than the edit form.
                   return View("SaveConfirmation", input);
               }
           }
           finally
           {
               if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
           }
       }

       /// <summary>
       /// Action to show Reset Confirmation page with required data
       /// </summary>
       /// <returns></returns>
       [ReadPermissionAuthFilter]
       public ActionResult ResetConfirmation(string p)
       {
           DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
           try
           {
            // UpdateQueryStrings is called with p before iconId is read from QueryStrings.
            UpdateQueryStrings(p);
            IconLibraryViewModel model = new IconLibraryViewModel();
            model.IconId = int.Parse(QueryStrings["iconId"]);
            model.LoggedUser = loggedUser;
            ViewBag.PageTitle = App_GlobalResource.Strings.IconResetToDefaultConfirmationTitle;
            //get icon detail                
            var iconResult = FacadeManager.IconInterface.GetIconDetail(model.IconId, (Facility)null);
            // The title comes from the IconName of the detail fetched with a null facility.
            model.IconNameTitle = iconResult.IconName;
            return View(model);
           }
           finally
           {
               if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
           }
       }

       /// <summary>
       /// Action to reset
       /// </summary>
       /// <returns></returns>
       [HttpPost]
       [UpdatePermissionAuthFilter]
        public ActionResult ResetConfirmation(IconLibraryViewModel model)
       {
           DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
           try
           {
               // Sends the user back to Edit with iconId and hasButtonResetClicked=true, encrypted
               // under the user's Salt. Edit then shows the facility text fields blank, so the
               // reset only takes effect if that form is saved.
               return this.RedirectToAction<IconLibraryController>(act => act.Edit(EncryptQueryString(new string[] { "iconId", "hasButtonResetClicked" }, new string[] { model.IconId.ToString(), "true" }, loggedUser.Salt)));
           }
           finally
           {
               if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
           }
       }

       /// <summary>
       /// Save Icons
       /// </summary>
       /// <param name="model"></param>
       private void SaveIcon(IconLibraryViewModel model)
       {
           DateTime entryTime = DateTime.UtcNow; if (IWTrace.IsEntryEnabled) IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), entryTime);
           try
           {
            // A null Facility on the loaded detail means no facility record exists yet, so the
            // record is created rather than updated.
            IconDetail iconDetail = FacadeManager.IconInterface.GetIconDetail(model.IconId, loggedUser.Facility);
            bool createIcon = false;
            // The old order is captured before the model's order overwrites it, so a change can be
            // detected afterwards.
            int oldOrder = iconDetail.FacilityOrderIndex;
            if (iconDetail.Facility == null)
            {
                createIcon = true;
            }
            // The loaded Id is kept in IconFlagId, and Id is set to the posted IconId before
            // saving.
            iconDetail.IconFlagId = iconDetail.Id;
            iconDetail.Id = model.IconId;
            // The facility is set to a new Place holding only the user's facility id and name.
            iconDetail.Facility = new Place()
            {
                Id = loggedUser.Facility.Id,
                Name = loggedUser.Facility.Name
            };
            iconDetail.FacilityActive = model.Active;
            iconDetail.FacilityComment = model.Comment;
            iconDetail.FacilityDescription = model.IconDescription;
            iconDetail.FacilityIconName = model.IconName;
            iconDetail.FacilityMouseOverText = model.MouseOverText;
            iconDetail.FacilityOrderIndex = model.OrderIndex;
            // Stored as 'P' for patient or 'R' for room-bed, the reverse of the mapping Edit
            // reads.
            iconDetail.FacilityPatientOrRoomBed = (model.PatientOrRoomBed ? 'P' : 'R');
            // The entered and last-edit fields are both stamped with the facility's current time,
            // on create and update alike.
            iconDetail.EnteredBy = loggedUser.UserName;
            iconDetail.EnteredDate = DateTimeNowOnCurrentFacility;
            iconDetail.LastEditBy = loggedUser.UserName;
            iconDetail.LastEditDate = DateTimeNowOnCurrentFacility;
            if (createIcon)
            {
                FacadeManager.IconInterface.CreateIconDetail(iconDetail);
            }
            else
            {
                FacadeManager.IconInterface.UpdateIconDetail(iconDetail);
            }
            // Only a changed order triggers the bulk reorder: old 3 and new 5 reorders, while old
            // 3 and new 3 skips it.
            if (oldOrder != iconDetail.FacilityOrderIndex)
            {
                //get all site configurable icons
                var iconResult = FacadeManager.IconInterface.GetSiteConfigurableIcons(Guid.Parse(loggedUser.Facility.Id.extension));
                //sort the icons by order index
                model.SiteConfigurableIcons = iconResult.OrderBy(p => p.OrderIndex).ToList();
                // As in the Index post, posted OrderIndexView values are applied by position to
                // the icons sorted by OrderIndex, then saved in one bulk call.
                for (int i = 0; i < model.SiteConfigurableIconList.Count; i++)
                {
                    model.SiteConfigurableIcons[i].OrderIndex = model.SiteConfigurableIconList[i].OrderIndexView;
                }
                iconResult = FacadeManager.IconInterface.UpdateIconOrderBulk(model.SiteConfigurableIcons, loggedUser.Facility);
            }
           }
           finally
           {
               if (IWTrace.IsExitEnabled) IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryTime);
           }
       }
    }
}
