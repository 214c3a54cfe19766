/*
 * Builds the ward whiteboard view model from the request's display options. It fills defaults from
 * the model's code lists and parses the scroll settings. It then resolves the selected division
 * and loads wards and bed occupancy through FacadeManager. From those it derives per-division
 * census rows, facility and division occupancy percentages and a waiting-patient count. The static
 * predicates below test module, code and icon-association values against fixed strings, and each
 * icon predicate is paired with a key selector that returns the icon id. FillViewModel runs before
 * any code list is read, and SetWardSelected runs before DivisionList and SelectedDivision are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Web.Configuration;

using TORSATRA.Web.Models;
using TORSATRA.Web.ViewModel;
using TORSATRA.Security;
using TORSATRA.Facade;
using TORSATRA.Web.ActionFilter;
using TORSATRA.Web.Helpers;
using System.Security.Cryptography;
using TORSATRA.Utils;
using TORSATRA.Web.Services;
using TORSATRA.Facade.Data;

using InfoWorld.HL7.ITS;

namespace TORSATRA.Web.Controllers
{
    public partial class WardWhiteboardController : BaseController
    {
        /// <summary>
        /// Returns null when the model has no divisions. Each null option falls back to the first
        /// entry of its list, except the footer census, which falls back to the entry coded "No";
        /// First throws if that list is empty or has no match.
        /// </summary>
        private WardWhiteboardViewModel FillWhiteboardContent(string divisionId, string splitScreen, string displayPTCode, string genderColorCode, string sortBy, string displayFooterCensus, string displayStaffAttending, string pScrollRate, string pScrollValue, string pScrollDirection)
        {
            WardWhiteboardViewModel input = new WardWhiteboardViewModel();
            FillViewModel(input);

            if (!string.IsNullOrEmpty(divisionId))
            {
                input.DivisionExtension = divisionId;
            }
            
            // Only null takes the default; an empty or unknown code is kept, and the lookups two
            // lines below then throw because no entry has that code.
            input.DisplayPTCode = displayPTCode ?? input.DisplayPTList.First().code;
            input.GenderColorCode = genderColorCode ?? input.GenderColorList.First().code;
            input.SplitScreen = splitScreen ?? input.StrictDecisionList.First().code;
            input.DisplayFooterCensus = displayFooterCensus ?? input.StrictDecisionList.First(cd => { return cd.code == "No"; }).code;
            input.DisplayPT = input.DisplayPTList.First(cd => input.DisplayPTCode == cd.code).displayName;
            input.GenderColor = input.GenderColorList.First(cd => input.GenderColorCode == cd.code).displayName;
            input.DisplayStaffAttendingSelected = displayStaffAttending;

            // TryParse leaves 0 on failure, so a missing or malformed scroll value such as "abc"
            // becomes 0.
            decimal realScrollValue = 0;
            
            decimal.TryParse(pScrollValue, out realScrollValue);
            input.ActualScrollValue = realScrollValue;
            int scrollDirection;
            // An unparsable direction defaults to 1, while "-1" parses and is stored as -1.
            if (int.TryParse(pScrollDirection, out scrollDirection))
            {
                input.ActualScrollDirection = scrollDirection;
            }
            else
            {
                input.ActualScrollDirection = 1;
            }
            int scrollRate;
            // A parsable rate switches scrolling on: "30" gives rate 30 with "Yes", while null or
            // "abc" gives rate 0 with "No".
            if (int.TryParse(pScrollRate, out scrollRate))
            {
                input.ScrollRateSelected = scrollRate;
                input.DisplayScrollSelected = "Yes";//yes selected
            }
            else
            {
                input.ScrollRateSelected = 0;
                input.DisplayScrollSelected = "No";//no selected
            }
            input.SortBySelected = sortBy;
            SetWardSelected(input);
            // Everything below indexes DivisionList[0] or iterates the list, so an empty list ends
            // here with null, which callers must handle.
            if (input.DivisionList == null || input.DivisionList.Count == 0)
            {
                return null;
            }

            // With no selection, the first division becomes the selection and supplies both
            // extension and name, replacing any extension taken from the divisionId argument.
            if (input.SelectedDivision == null)
            {
                input.SelectedDivision = input.DivisionList[0];
                input.DivisionExtension = input.SelectedDivision.Id.extension;
                input.DivisionName = input.SelectedDivision.Name;
            }

            // This only changes anything when a selection already existed but the extension is
            // still empty.
            if (string.IsNullOrEmpty(input.DivisionExtension) && input.DivisionList != null && input.DivisionList.Count > 0)
            {
                input.DivisionExtension = input.DivisionList[0].Id.extension;
            }
            // The facility id extension must parse as a Guid or the constructor throws; inactive
            // icons are dropped.
            input.IconFlagsList = FacadeManager.IconInterface.GetAllIconsByFacility(new Guid(loggedUser.Facility.Id.extension)).Where(a => a.Active).ToList();

            bool AllDivisionSelected = true;
            List<Ward> wards = new List<Ward>();

            // An all-zero Guid extension stands for all divisions; in that case divisionEXT keeps
            // this value and wards come from the whole facility.
            var divisionEXT = new II(string.Empty, Guid.Empty.ToString());
            if (input.SelectedDivision != null && input.SelectedDivision.Id != null
                && input.SelectedDivision.Id.extension.Equals(Guid.Empty.ToString()) == false)
            {
                divisionEXT = input.SelectedDivision.Id;
                AllDivisionSelected = false;
                wards = FacadeManager.EntityInterface.GetWardsByDivisionId(divisionEXT).ToList();
            }
            else
            {
                wards = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id).ToList();
            }         
            
            String sortValue = GetSortValue(input);
            // One occupancy query covers every chosen ward, ordered by the value GetSortValue
            // derives from the model.
            IList<BedInfo> wardGroupBedInfoList = FacadeManager.BedInterface.GetBedOccupancy(wards, divisionEXT, loggedUser.Facility, null, true, sortValue);
            input.WhiteboardList = WhiteboardBedInfo.GetWhiteboardData(input.IconFlagsList, input.GenderColorCode, input.DisplayPTCode, input.DisplayStaffAttendingSelected, wardGroupBedInfoList, false);
            // The URL is built from the raw displayPTCode and genderColorCode arguments, which may
            // be null, rather than from the defaulted model values.
            input.WardWhiteboardReportUrl = GetWhiteboardReportUrl(displayPTCode, genderColorCode, input.SortBySelected, input.DisplayStaffAttendingSelected, divisionId, ViewBag.FacilityCode);
            input.WardGroupCensusList = new List<WardGroupCensus>();

            // In all-divisions mode each real division gets one census row; beds and wards match
            // when root and extension are equal ignoring case. A bed listed under two divisions
            // counts in both rows, and the all-zero entry is skipped.
            if (AllDivisionSelected)
            {
                foreach (var division in input.DivisionList)
                {
                    if (!division.Id.extension.Equals(Guid.Empty.ToString()))
                    {
                        var wGBedInfoList = from bed in wardGroupBedInfoList where bed.DivisionList.Where(a => a.Id.extension.Equals(division.Id.extension, StringComparison.InvariantCultureIgnoreCase) && a.Id.root.Equals(division.Id.root, StringComparison.InvariantCultureIgnoreCase)).Count() > 0 select bed;
                        var wards1 = from ward in wards where ward.DivisionList.Where(a => a.Id.extension.Equals(division.Id.extension, StringComparison.InvariantCultureIgnoreCase) && a.Id.root.Equals(division.Id.root, StringComparison.InvariantCultureIgnoreCase)).Count() > 0 select ward.Id;
                        input.WardGroupCensusList.Add(AddWardGroupCensus(wGBedInfoList, division, wards1));
                    }
                }
            }
            else
            {
                // The ward list is replaced with the whole facility's wards; after this point it
                // is only tested for null below.
                wards = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id).ToList();
                input.WardGroupCensusList.Add(AddWardGroupCensus(wardGroupBedInfoList, input.SelectedDivision, null));
            }

            #region Calculate Facility Occupancy Percent

            if (wards != null)
            {                      
                var facilityList = new List<II>();
                facilityList.Add(loggedUser.Facility.Id);

                // Only the first result is used; when the list is empty, FacilityOccupancyPercent
                // keeps its model default.
                var percentageOfOccupancy = FacadeManager.BedInterface.GetPercentageOfOccupancy(loggedUser.VistaSite.Id.extension, string.Empty, facilityList);

                if(percentageOfOccupancy.Count > 0)
                    input.FacilityOccupancyPercent = percentageOfOccupancy[0].OccupancyPercent;
            }

            #endregion

            #region Calculate Division Occupancy Percent

            // Division occupancy comes from the same bed list used for the whiteboard rows.
            input.DivisionOccupancyPercent = FacadeUtil.GetOccupancyPercent(wardGroupBedInfoList);

            #endregion

            input.SplitScreenSelected = GetSelectedStrictDecision(input.SplitScreen);
            input.DisplayFooterCensusSelected = GetSelectedStrictDecision(input.DisplayFooterCensus);            

            ViewBag.StartIndex = 0;
            // An empty whiteboard list gives EndIndex -1.
            ViewBag.EndIndex = input.WhiteboardList.Count - 1;

            DateTime utcNow = System.DateTime.UtcNow;
            // The facility's UTC offset in minutes is the local time minus UTC; for a zone at
            // UTC-5 this is -300, which is parsed back to an int for the waiting-count query.
            DateTime dateToCompare = TimeZoneInfo.ConvertTimeFromUtc(utcNow, FacadeUtil.GetFacilityTimeZoneInfo(loggedUser.Facility.Id));

            String mintuesToCurrentTime = dateToCompare.Subtract(utcNow).TotalMinutes.ToString();
            input.PatientsWaitingCount = FacadeManager.ADTInterface.GetPatientWaitingCount(loggedUser.Facility.Id, loggedUser.VistaSite.Id, input.FacilitySettings.MedicalCenterID, Int32.Parse(mintuesToCurrentTime));
            return input;
        }

        /// <summary>
        /// Matches the module code case-insensitively.
        /// </summary>
        private static bool IsBedClinicalModule(Module a)
        {
            return a.Code.Equals("BED_CLN", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Same case-insensitive code test as the two predicates below, each against its own fixed
        /// code.
        /// </summary>
        private static bool IsNational(CD a)
        {
            return a.code.Equals("NATIONAL_EVACUATION", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsEVAC(CD a)
        {
            return a.code.Equals("EVAC", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsVA(CD a)
        {
            return a.code.Equals("VA", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Selects room-level ('R') icons whose association code is exactly "Yes"; the gender-image
        /// predicate below applies the same test.
        /// </summary>
        private static bool IsWhiteboardFlagRoomImage(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'R' && a.Code == "Yes";
        }
        /// <summary>
        /// Key selector that orders icons by IconId; the other sorting helpers return the same key.
        /// </summary>
        private static int WhiteboardFlagRoomImageSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        private static bool IsWhiteboardFlagRoomHTML(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'R' && a.Code == "Yes";
        }
        private static int WhiteboardFlagRoomHtmleSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        private static bool IsWhiteboardFlagGenderImage(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'R' && a.Code == "Yes";
        }
        private static int WhiteboardFlagGenderImageSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        /// <summary>
        /// Selects patient-level ('P') icons with association code "Yes"; the HTML and priority
        /// variants below test the same condition.
        /// </summary>
        private static bool IsWhiteboardFlagImage(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes";
        }
        private static int WhiteboardFlagImageSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        private static bool IsWhiteboardFlagHTML(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes";
        }
        private static int WhiteboardFlagHtmleSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        private static bool IsWhiteboardFlagPrioritySignificantImage(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes";
        }
        private static int WhiteboardFlagPrioritySignificantImageSorting(IconAssociationInfo a)
        {
            return a.Icon.IconId;
        }
        
        /// <summary>
        /// Adds a case-insensitive check that the icon name contains "evacuat"; the preview and
        /// record variants apply the same test.
        /// </summary>
        private static bool IsWhiteboardFlagEvacuation(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes" && a.Icon.IconName.ToLower().Contains("EVACUAT".ToLower());
        }
        private static bool IsWhiteboardFlagEvacuationPreview(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes" && a.Icon.IconName.ToLower().Contains("EVACUAT".ToLower());
        }
        private static bool IsWhiteboardFlagEvacuationRecord(IconAssociationInfo a)
        {
            return a.Icon.PatientOrRoomBed == 'P' && a.Code == "Yes" && a.Icon.IconName.ToLower().Contains("EVACUAT".ToLower());
        }
    }
}
