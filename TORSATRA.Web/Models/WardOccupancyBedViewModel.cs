/*
 * Turns a list of bed records into display rows for a ward occupancy page, using the parent
 * model's icon catalog. The public GetViewModel first collects, across the whole bed list, the
 * lowercased four-character last-name prefixes and SSN last-four suffixes that more than one bed
 * shares. It then checks each bed against those keys and maps the bed through the private
 * GetViewModel overload, passing the result as a flag. The per-bed mapping copies ids and names,
 * builds the reason text, and looks up status icons by code in parentModel.IconFlagsList. It also
 * merges the bed's flag icons into one image and derives length-of-stay text, a CSS class
 * attribute and a short patient tag. Each method writes trace entry and exit records when tracing
 * is enabled, with the exit in a finally block so it runs on early return or exception.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TORSATRA.Facade.Data;
using MinoTia.Tracing;
using TORSATRA.Utils;
#endregion

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// Flat row model for one bed. Each icon property is paired with a string holding that icon's
    /// ImageBytes. When no catalog icon matches, the icon property gets an empty IconInfo and its
    /// bytes string is left unset, except for SimilarNameIconBytes, which is always copied.
    /// </summary>
    public class WardOccupancyBedViewModel
    {
        public IconInfo SimilarNameIcon { get; set; }

        /// <summary>
        /// Copied from SimilarNameIcon.ImageBytes for every bed, so for beds not flagged as similar
        /// it holds whatever a new IconInfo carries.
        /// </summary>
        public string SimilarNameIconBytes { get; set; }

        public string BedIdRoot { get; set; }

        public string BedIdExtension { get; set; }

        public string BedName { get; set; }

        /// <summary>
        /// PatientIdRoot and PatientIdExtension are copied from the root and extension parts of
        /// BedInfo.PatientId.
        /// </summary>
        public string PatientIdRoot { get; set; }

        public string PatientIdExtension { get; set; }

        public string PatientLastName { get; set; }

        /// <summary>
        /// Holds a complete class="..." attribute string, not a bare colour name. A non-empty
        /// patient gender overrides the value chosen from the bed's status.
        /// </summary>
        public string GenderColor { get; set; }

        /// <summary>
        /// Defines the DisplayPatientGender
        /// </summary>
        public string DisplayPatientGender { get; set; }

        /// <summary>
        /// Assigned the first letter of the last name plus the last four SSN characters, or "X X X
        /// X" when an opt-out patient icon is present, or an empty string when either value is
        /// missing.
        /// </summary>
        public string PT { get; set; }

        /// <summary>
        /// Elapsed-time text from BedInfo.LosAdmin. It is empty when the last name or SSN is
        /// missing.
        /// </summary>
        public string LosAdmin { get; set; }

        /// <summary>
        /// Set to an empty string on every path of GetViewModel.
        /// </summary>
        public string LosDrg { get; set; }

        public string LosWard { get; set; }

        /// <summary>
        /// The bed's ward name, followed by " - " and the treating specialty's display name in
        /// upper case when a specialty is present. It is empty when the last name or SSN is
        /// missing.
        /// </summary>
        public string WardName { get; set; }

        /// <summary>
        /// Same first-letter-plus-last-four form as PT, but never masked by the opt-out check.
        /// </summary>
        public string EditLinkString { get; set; }

        /// <summary>
        /// Built from BedInfo Reason and Comment, then extended with a bed-hold suffix and prefixed
        /// with waiting list text when those apply.
        /// </summary>
        public string Reason { get; set; }

        #region Icons

        /// <summary>
        /// Gets or sets the Discharge Icon
        /// </summary>
        public IconInfo DischargeIcon { get; set; }

        /// <summary>
        /// Gets or sets the Discharge Icon Bytes
        /// </summary>
        public string DischargeIconBytes { get; set; }

        /// <summary>
        /// Gets or sets the Bed Availability Status Icon
        /// </summary>
        public IconInfo BedAvailabilityStatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the Bed Availability Status Icon Bytes
        /// </summary>
        public string BedAvailabilityStatusIconBytes { get; set; }

        /// <summary>
        /// Gets or sets the Bed Cleaning Status Icon
        /// </summary>
        public IconInfo BedCleaningStatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the Bed Cleaning Status Icon Bytes
        /// </summary>
        public string BedCleaningStatusIconBytes { get; set; }

        /// <summary>
        /// Gets or sets the Level Of Care Icon
        /// </summary>
        public IconInfo LevelOfCareIcon { get; set; }

        /// <summary>
        /// Gets or sets the Level Of Care Icon Bytes
        /// </summary>
        public string LevelOfCareIconBytes { get; set; }

        /// <summary>
        /// Defines the IconFlagsList
        /// </summary>
        public IList<IconInfo> IconFlagsList { get; set; }

        /// <summary>
        /// Defines the CombineIconBinaryList
        /// </summary>
        public byte[] CombineIconBinaryList { get; set; }

        /// <summary>
        /// Copied straight from the BedInfo, as is HasMultipleDivisionsAssigned below.
        /// </summary>
        public bool HasMultipleComments { get; set; }

        public bool HasMultipleDivisionsAssigned { get; set; }

        /// <summary>
        /// Gets or sets the Bed Hold Icon
        /// </summary>
        public IconInfo BedHoldIcon { get; set; }

        /// <summary>
        /// Gets or sets the Bed Hold Icon Bytes
        /// </summary>
        public string BedHoldIconBytes { get; set; }

        /// <summary>
        /// When true, the mapping also appends a bed-hold marker to Reason.
        /// </summary>
        public bool IsBedHold { get; set; }

        /// <summary>
        /// Set only when the bed's level-of-care day count is above zero; otherwise it stays null.
        /// </summary>
        public string LevelOfCareDays { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns one row per entry in bedList, in input order. A null bedList gives an empty
        /// list, and a null entry in the list gives a null row, because the per-bed overload
        /// returns null for it.
        /// </summary>
        public static List<WardOccupancyBedViewModel> GetViewModel(WardOccupancyViewModel parentModel, IList<BedInfo> bedList)
        {
                // The entry time is taken before the tracing check and passed to both Entry and
                // Exit, so the exit record gets the same start time.
                DateTime methodEntryTime = DateTime.UtcNow;
                
                if (IWTrace.IsEntryEnabled)
                {
                    IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), methodEntryTime);
                }  try
                {
                var bedSummaryViewModels = new List<WardOccupancyBedViewModel>();

                if (bedList != null)
                {
                    // Keys are computed once over the whole list before the loop, so each bed is
                    // compared against every other bed, not only the ones processed so far.
                    var similarities = Similarities(bedList);  // Read the similarities
                    foreach (BedInfo bed in bedList)           // Go through each bed
                    {
                        // Keys come only from groups of two or more beds, so a bed that matches
                        // one always has at least one other bed sharing it. For example, last
                        // names "Anderson" and "Andrews" both give "andr", so both beds are
                        // flagged.
                        var iSsimilar = IsPatientLastNameOrPatientSsnSimilar(similarities, bed);
                        bedSummaryViewModels.Add(GetViewModel(parentModel, bed, iSsimilar));
                    }
                }

                return bedSummaryViewModels;
            }
            finally
            {
                // Completed method execution, write to trace log if enabled
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, methodEntryTime);
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Maps one BedInfo to a row. Every icon lookup searches parentModel.IconFlagsList,
        /// restricted to the APPLICATION_ICON group and matched on IconType.code.
        /// </summary>
        private static WardOccupancyBedViewModel GetViewModel(WardOccupancyViewModel parentModel, BedInfo model, bool iSsimilar)
        {
            DateTime methodEntryTime = DateTime.UtcNow;
                
            if (IWTrace.IsEntryEnabled)
            {
              IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), methodEntryTime);
            }
            try
    	    {
                if (model == null)
                {
                    return null;
                }

                WardOccupancyBedViewModel vm = new WardOccupancyBedViewModel();
                vm.BedIdRoot = model.BedId.root;
                vm.BedIdExtension = model.BedId.extension;
                vm.PatientIdRoot = model.PatientId.root;
                vm.PatientIdExtension = model.PatientId.extension;
                vm.BedName = model.BedName;
                vm.PatientLastName = model.PatientLastName;
                vm.DisplayPatientGender = model.DisplayPatientGender;
                
                vm.HasMultipleComments = model.HasMultipleComments;
                vm.HasMultipleDivisionsAssigned = model.HasMultipleDivisionsAssigned;
                
                
                // When both values are present the result is "Reason - Comment", so Reason "A" and
                // Comment "B" give "A - B". When only one is present it is used alone; when
                // neither is, the result is empty.
                if (!string.IsNullOrEmpty(model.Comment) && !string.IsNullOrEmpty(model.Reason))
                {
                    vm.Reason = model.Reason + " - " + model.Comment;
                }
                else if (string.IsNullOrEmpty(model.Comment) && !string.IsNullOrEmpty(model.Reason))
                {
                    vm.Reason = model.Reason;
                }
                else if (!string.IsNullOrEmpty(model.Comment) && string.IsNullOrEmpty(model.Reason))
                {
                    vm.Reason = model.Comment;
                }
                else
                {
                    vm.Reason = string.Empty;
                }

                vm.IsBedHold = model.IsBedHold;
                if (model.IsBedHold)
                {
                    // The bed-hold marker is added after the merge, giving "A - B - BED HOLD", or
                    // just "BED HOLD" when there was no reason or comment.
                    vm.Reason = string.IsNullOrEmpty(vm.Reason) ? "BED HOLD" : vm.Reason + " - BED HOLD";
                }

                #region Icons

                // BED HOLD
                vm.BedHoldIcon = parentModel.IconFlagsList.Where(a =>
                a.Group == "APPLICATION_ICON"
                    && a.IconType != null
                    && a.IconType.code == "BED_HOLD").FirstOrDefault();
                // On a match the image bytes are copied. Otherwise an empty IconInfo is stored and
                // BedHoldIconBytes stays null. The availability, discharge, cleaning and
                // level-of-care lookups below follow the same pattern.
                if (vm.BedHoldIcon == null)
                {
                    vm.BedHoldIcon = new IconInfo();
                }
                else
                {
                    vm.BedHoldIconBytes = vm.BedHoldIcon.ImageBytes;
                }
                
                // same name
                if (iSsimilar && parentModel.IconFlagsList != null)
                {
                    // Only beds flagged as similar, with a non-null catalog, look up the
                    // shared-name icon; all others get an empty IconInfo.
                    vm.SimilarNameIcon = parentModel.IconFlagsList.Where(a => a.Group == "APPLICATION_ICON" && a.IconType != null && a.IconType.code == "SIMILAR_SAME_NAME").First();                    
                }
                else
                {
                    vm.SimilarNameIcon = new IconInfo();
                }
                vm.SimilarNameIconBytes = vm.SimilarNameIcon.ImageBytes;

                // BED AVAILABILITY
                vm.BedAvailabilityStatusIcon = parentModel.IconFlagsList.Where(a => a.Group == "APPLICATION_ICON" && a.IconType != null && a.IconType.code == model.BedAvailabilityStatusCode).FirstOrDefault();
                // The bed's availability status code is used directly as the icon type code to
                // find.
                if (vm.BedAvailabilityStatusIcon == null)
                {
                    vm.BedAvailabilityStatusIcon = new IconInfo();
                }
                else
                {
                    vm.BedAvailabilityStatusIconBytes = vm.BedAvailabilityStatusIcon.ImageBytes;
                }

                // DISCHARGE STATUS
                vm.DischargeIcon = parentModel.IconFlagsList.Where(a => a.Group == "APPLICATION_ICON" && a.IconType != null && a.IconType.code == model.DischargeStatusCode).FirstOrDefault();
                if (vm.DischargeIcon == null)
                {
                    vm.DischargeIcon = new IconInfo();
                }
                else
                {
                    vm.DischargeIconBytes = vm.DischargeIcon.ImageBytes;
                }

                // BED CLEANING STATUS
                vm.BedCleaningStatusIcon = parentModel.IconFlagsList.Where(a => a.Group == "APPLICATION_ICON" && a.IconType != null && a.IconType.code == model.BedCleaningStatusCode).FirstOrDefault();
                if (vm.BedCleaningStatusIcon == null)
                {
                    vm.BedCleaningStatusIcon = new IconInfo();
                }
                else
                {
                    vm.BedCleaningStatusIconBytes = vm.BedCleaningStatusIcon.ImageBytes;
                }

                // LEVEL OF CARE STATUS
                if (!string.IsNullOrEmpty(model.LevelOfCareCode))
                {
                    vm.LevelOfCareIcon = parentModel.IconFlagsList.Where(a => a.Group == "APPLICATION_ICON" && a.IconType != null && a.IconType.code == model.LevelOfCareCode).FirstOrDefault();
                    if (vm.LevelOfCareIcon == null)
                    {
                        vm.LevelOfCareIcon = new IconInfo();
                    }
                    else
                    {
                        vm.LevelOfCareIconBytes = vm.LevelOfCareIcon.ImageBytes;
                    }
                }
                else
                {
                    vm.LevelOfCareIcon = new IconInfo();
                }

                // A count of zero or less leaves LevelOfCareDays null rather than "0".
                if (model.LevelOfCareDays > 0)
                {
                    vm.LevelOfCareDays = model.LevelOfCareDays.ToString();
                }

                // Update Icon flags list
                vm.IconFlagsList = new List<IconInfo>();
                // Gathers icon ids from four sources: the bed's and patient's own flag ids, and
                // the facility-level ids for patient and bed.
                List<int> iconList = new List<int>();
                iconList.AddRange(model.IconFlagIdsOfBedList);
                iconList.AddRange(model.IconFlagIdsOfPatientList);
                iconList.AddRange(model.IconFlagFacilityIdsOfPatientList);
                iconList.AddRange(model.IconFlagFacilityIdsOfBedList);


                // Keeps catalog icons whose IconId appears in the gathered ids, so a repeated id
                // still yields one entry per matching catalog item. Results are sorted with
                // STANDARD_ICON first, EMERGENCY_ICON second and all other subgroups third, then
                // by OrderIndex. For example, a standard icon with OrderIndex 5 comes before an
                // emergency icon with OrderIndex 1.
                vm.IconFlagsList = (from IconInfo icon in parentModel.IconFlagsList where (from int iconAssociationId in iconList select iconAssociationId).Contains(icon.IconId) select icon).OrderBy(o => (o.Subgroup == "STANDARD_ICON" ? 1 : (o.Subgroup == "EMERGENCY_ICON" ? 2 : 3))).ThenBy(o => o.OrderIndex).ToList();

                // ToList never returns null, so the count decides. With no flag icons,
                // CombineIconBinaryList stays null.
                if (vm.IconFlagsList != null && vm.IconFlagsList.Count > 0)
                {
                    var imageList = new List<string>();
                    foreach (IconInfo info in vm.IconFlagsList)
                    {
                        imageList.Add(info.ImageBytes);
                    }
                    // The image strings are passed in the sorted order above, and the merged
                    // result is stored as a single byte array.
                    vm.CombineIconBinaryList = ImageConverter.MergeMultipleImages(imageList);
                }

                #endregion

                #region LOS

                // Link, length-of-stay and ward text need both a last name and an SSN; if either
                // is missing, all of them are empty.
                if (string.IsNullOrEmpty(model.PatientLastName) || string.IsNullOrEmpty(model.SSN))
                {
                    vm.EditLinkString = string.Empty;
                    vm.LosAdmin = string.Empty;
                    vm.LosWard = string.Empty;
                    vm.LosDrg = string.Empty;
                    vm.WardName = string.Empty;
                }
                else
                {
                    // For example, last name "Baker" with an SSN ending in "6789" gives "B6789".
                    vm.EditLinkString = model.PatientLastName.Substring(0, 1) + model.SSN.Substring(model.SSN.Length - 4);
                    vm.LosAdmin = model.LosAdmin.ElapsedTime();
                    vm.LosWard = model.LosWard.ElapsedTime();
                    vm.LosDrg = string.Empty;
                    if (model.PatientTreatingSpecialty != null)
                    {
                        // The same ward name rule is applied again in the PT section, with
                        // identical inputs.
                        vm.WardName = model.WardName + " - " + model.PatientTreatingSpecialty.displayName.ToUpper();
                    }
                    else
                    {
                        vm.WardName = model.WardName;
                    }
                }

                #endregion

                #region  GenderColor
                // The class is chosen in priority order: the red, orange or yellow-orange status
                // class first, then a gender class that replaces it.
                string _cssString = string.Empty;     // Set reason column style here.
                // Make sure that reason is never nulls
                model.Reason = model.Reason ?? string.Empty;
                // These assignments write back into the caller's BedInfo. They run after vm.Reason
                // has already been built, so they only affect the Contains checks below.
                model.Comment = model.Comment ?? string.Empty;

                // Tests the raw model.Reason, not the merged vm.Reason, so the comment text and
                // the bed-hold marker do not count here. Any one of the four listed availability
                // codes also selects red.
                if (model.Reason.Contains("TEMPORARILY UNAVAILABLE")
                    || (!string.IsNullOrEmpty(model.BedAvailabilityStatusCode) && (model.BedAvailabilityStatusCode == "OOS" || model.BedAvailabilityStatusCode == "DND" || model.BedAvailabilityStatusCode == "BED_OOS_VISTA" || model.BedAvailabilityStatusCode == "BED_OOS_BEDBOARD")))
                {
                    _cssString = "class=\"colorRed SmallText alignCenter\"";
                }
                else if (model.Reason.Contains("BED ASSIGNED") || model.Comment.Contains("BED ASSIGNED") || (!string.IsNullOrEmpty(model.WaitingListInfo)))
                {
                    // Orange applies when either Reason or Comment contains "BED ASSIGNED", or
                    // when any waiting list text exists.
                    _cssString = "class=\"colorOrange SmallText alignCenter\"";
                }
                else
                {
                    _cssString = "class=\"colorYellowOrange SmallText alignCenter\"";
                }

                if (!string.IsNullOrEmpty(model.WaitingListInfo))
                {
                    // The waiting list text is prepended after the bed-hold marker was added,
                    // giving for example "W A - BED HOLD" for waiting list text "W".
                    vm.Reason = model.WaitingListInfo + " " + vm.Reason;
                }

                // Any non-empty gender replaces the status class. The match is exact and
                // case-sensitive, so values other than "Male" and "Female" get light gray, and the
                // status colours survive only when PatientGender is null or empty.
                if (!string.IsNullOrEmpty(model.PatientGender))
                {
                    if (model.PatientGender == "Male")
                    {
                        _cssString = "class=\"colorBlue SmallText alignCenter\"";
                    }
                    else if (model.PatientGender == "Female")
                    {
                        _cssString = "class=\"colorPink SmallText alignCenter\"";
                    }
                    else
                    {
                        _cssString = "class=\"colorLightGray SmallText alignCenter\"";
                    }
                }

                vm.GenderColor = _cssString;

                #endregion

                #region PT
                StringBuilder ptString = new StringBuilder();

                // PT is filled only when both last name and SSN exist; otherwise it stays empty.
                // Masking applies when any of this bed's flag icons is patient-level ('P') and its
                // lowercased name contains "optout", "opt_out", "opt-out" or "opt out".
                if (!string.IsNullOrEmpty(model.PatientLastName) && !string.IsNullOrEmpty(model.SSN))
                {
                    // Figure out if opt out icon flag is present, then mask last-name and ssn.
                    if (vm.IconFlagsList != null && vm.IconFlagsList.Where(a => a.PatientOrRoomBed == 'P' && (a.IconName.ToLower().Contains("optout") || a.IconName.ToLower().Contains("opt_out") || a.IconName.ToLower().Contains("opt-out") || a.IconName.ToLower().Contains("opt out"))).FirstOrDefault() != null)
                    {
                        ptString.Append("X X X X");  // Mask last-name and ssn.
                    }
                    else
                    {
                        // The unmasked form matches EditLinkString, for example "B6789".
                        ptString.Append(model.PatientLastName.Substring(0, 1));
                        ptString.Append(model.SSN.Substring(model.SSN.Length - 4));
                    }

                    // Recomputes WardName with the same rule as the length-of-stay section, so the
                    // value does not change.
                    if (model.PatientTreatingSpecialty == null)
                    {
                        vm.WardName = model.WardName;
                    }
                    else
                    {
                        vm.WardName = model.WardName + " - " + model.PatientTreatingSpecialty.displayName.ToUpper();
                    }
                }
                vm.PT = ptString.ToString();
                #endregion

                // Reason Column
                vm.Reason = vm.Reason;

                return vm;
            }
    	 finally
    	  {
    	        // Completed method execution, write to trace log if enabled
    	        if (IWTrace.IsExitEnabled)
    	        {
    	            IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, methodEntryTime);
    	        }
    	  }
    	}

        /// <summary>
        /// Find the matching combination
        /// </summary>
        /// <param name="bedList">bedList param</param>
        /// <returns>The last-name prefixes and SSN suffixes shared by more than one bed</returns>
        private static List<string> Similarities(IList<BedInfo> bedList)
        {
            DateTime methodEntryTime = DateTime.UtcNow;

            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), methodEntryTime);
            }

            // Last-name keys are the lowercased first four characters. Names of three characters
            // or fewer, and null names, fall under the empty key, which is dropped, so they never
            // count as similar. For example, "Baker" and "BAKERSON" both give "bake", and that key
            // is kept because two beds share it.
            try
            {
                // A null bed, or an empty bed with no name or SSN, gives no key.
                var similarities = (from bed in bedList
                                    where bed != null
                                    group bed by ((bed.PatientLastName?.Length ?? 0) <= 3 ? string.Empty : bed.PatientLastName.ToLower().Substring(0, 4))
                                        into bedGroup
                                    where !string.IsNullOrEmpty(bedGroup.Key) && bedGroup.Count() > 1
                                        select bedGroup.Key).ToList();

                // SSN keys are the last four characters, lowercased. SSNs shorter than four
                // characters fall under the dropped empty key.
                var similaritiesPatientSSN = (from bed in bedList
                                              where bed != null
                                              group bed by ((bed.SSN?.Length ?? 0) <= 3 ? string.Empty : bed.SSN.ToLower().Substring(bed.SSN.Length - 4, 4))
                                                  into bedGroup
                                              where !string.IsNullOrEmpty(bedGroup.Key) && bedGroup.Count() > 1
                                                  select bedGroup.Key).ToList();

                // Both kinds of key go into one unlabelled list. The check below compares a bed's
                // name prefix and SSN suffix against every key, so a name key can match an SSN
                // suffix whenever the strings are equal.
                similarities.AddRange(similaritiesPatientSSN);

                return similarities;
            }
            finally
            {
                // Completed method execution, write to trace log if enabled
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, methodEntryTime);
                }
            }

        }

        /// <summary>
        /// Check to see if the Patient LastName or SSN of this bed matches any of the similarities
        /// </summary>
        /// <param name="similarities">Defines the similarities</param>
        /// <param name="bed">Defines the BedInfo class instance</param>
        /// <returns>The bool value</returns>
        private static bool IsPatientLastNameOrPatientSsnSimilar(List<string> similarities, BedInfo bed)
        {
            DateTime methodEntryTime = DateTime.UtcNow;

            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(System.Reflection.MethodInfo.GetCurrentMethod(), methodEntryTime);
            }

            try
            {
                var retVal = false;

                // Returns false for a null bed or a null or empty key list.
                if (bed != null && similarities != null && similarities.Count > 0)
                {
                    foreach (string similarity in similarities)
                    {
                        // Rebuilds the bed's keys with the same length rule and substrings as
                        // Similarities, so a bed that produced a kept key always matches it. The
                        // loop stops at the first match.
                        if (((bed.PatientLastName?.Length ?? 0) > 3 && similarity == bed.PatientLastName.ToLower().Substring(0, 4)) || ((bed.SSN?.Length ?? 0) > 3 && similarity == bed.SSN.ToLower().Substring(bed.SSN.Length - 4, 4)))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }

                return retVal;
            }
            finally
            {
                // Completed method execution, write to trace log if enabled
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(System.Reflection.MethodInfo.GetCurrentMethod(), DateTime.UtcNow, methodEntryTime);
                }
            }
        }


        #endregion
    }
}
