/*
 * Builds and shows one of four local RDLC reports (ward whiteboard, bed status, ward occupancy or
 * facility diversions) in the rvLocal ReportViewer. The report is chosen by the suffix of the
 * first query-string value. Page_Load loads the user profile first, because decrypting the token
 * prefix into the QueryStrings dictionary needs that user's salt. It then sets the header
 * controls, binds the list returned by the matching FillDataSource method as "DataSet1", and
 * points the viewer at the report file. The whiteboard and occupancy builders combine divisions,
 * wards, icons and bed occupancy from FacadeManager, while the bed status builder turns
 * '*'-separated filter fields into a SQL WHERE fragment.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Microsoft.Reporting.WebForms;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using System.Security;
using System.Security.Permissions;
using TORSATRA.Web.Models;
using TORSATRA.Utils;
using System.Text;
using TORSATRA.Web.App_GlobalResource;
using System.Linq;
using System.Reflection;
using TORSATRA.Web.Controllers;
using MinoTia.HL7.ITS;
using Tracing = MinoTia.Tracing;

#endregion      //Using

namespace TORSATRA.Web.Reporting
{
    /// <summary>
    /// Summary description for LocalReportViewer.
    /// </summary>
    public partial class LocalReportViewer : System.Web.UI.Page
    {
        /// <summary>
        /// Profile of the current user, set in Page_Load before any token is decrypted; its Salt,
        /// Facility and Domain are read by every data-source method.
        /// </summary>
        TORSATRA.Facade.Data.User loggedUser;
        /// <summary>
        /// Decrypted token parameters by name. It is replaced by GetUrlParameters or
        /// GetBedStatusReportUrlParameters and is null until one of them has run. Its indexer
        /// throws when a key is absent, so every key read later must be present in the token.
        /// </summary>
        Dictionary<String, String> QueryStrings;

        #region Events

        /// <summary>
        /// Runs on every request. It handles the postback resize, grants sandbox permissions and
        /// sets the link texts, then returns early if there is no query string. Otherwise it picks
        /// one report branch by the code after the last '*' in the first query-string value.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (IsPostBack)
            {
                // On postbacks, registers a call to the client function ResizeForm() under the key
                // "key". The final true argument makes ScriptManager add the script tags.
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "key", "ResizeForm();", true);
            }

            // Gives the report viewer's sandbox AppDomain, where report expressions are evaluated,
            // an unrestricted permission set.
            PermissionSet ps = new PermissionSet(PermissionState.Unrestricted);
            rvLocal.LocalReport.SetBasePermissionsForSandboxAppDomain(ps);

            // These texts are set before the early return, so the links are labelled even when the
            // page is opened with no query string.
            facilityHomeLink.Text = Strings.TORSATRA_Home;
            iconsHomeLink.Text = Strings.IconLegend;
            informationHomeLink.Text = Strings.Information;

            //page was accessed directly - nothing to display
            if (Request == null || Request.QueryString == null || Request.QueryString.Count == 0)
            {
                // Leaves the viewer with no data source and no report path.
                return;
            }

            // Must run before either token parser, because both decrypt with loggedUser.Salt.
            loggedUser = FacadeManager.UserInterface.GetProfile();

            //parsing query string
            string strQueryString = Request.QueryString[0].Substring(Request.QueryString[0].LastIndexOf('*'));
            // Only the first query-string value is used, and its key is ignored. The text before
            // the last '*' is the encrypted token, and the text from that '*' onward is the report
            // code: "abc*wo" gives token "abc" and code "*wo". A value with no '*' makes
            // LastIndexOf return -1, and Substring then throws.
            string token = Request.QueryString[0].Substring(0, Request.QueryString[0].LastIndexOf('*'));

            // The codes are compared exactly and case-sensitively. An unknown code binds no
            // report.
            if (strQueryString.Equals("*ww")) //Ward whiteboard
            {
                // The whiteboard, occupancy and diversion tokens use the generic '&'/'=' parser.
                GetUrlParameters(token);

                // Figure out the setting of control elements
                this.divWhiteboardTitle.Style.Add("display", "block");
                this.divWardOccupancyTitle.Style.Add("display", "none");
                this.reportName.Style.Add("display", "none");
                this.reportName.InnerText = "Ward Whiteboard Report";
                this.homeLink.Text = Strings.ReturnToWardWhiteboard;

                // Fill view in the fields info
                ReportDataSource rd = new ReportDataSource("DataSet1", FillDataSourceForWhiteboard());
                // The data source name must match the dataset name defined inside the RDLC file,
                // or the report cannot find its data.
                rvLocal.LocalReport.DataSources.Add(rd);

                // Get the report file path
                string rootLocationPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                // This path is built from the directory of the executing assembly's CodeBase URI,
                // not through Server.MapPath as in the other branches, so the .rdlc file is
                // expected under LocalReportWhiteboard next to that assembly.
                rvLocal.LocalReport.ReportPath = rootLocationPath + @"\LocalReportWhiteboard\WardWhiteboard.rdlc";
            }
            else if (strQueryString.Equals("*bs")) //Bed Status report
            {
                // The bed status token is parsed by position, because its fields are read by fixed
                // markers.
                GetBedStatusReportUrlParameters(token);

                // Figure out the setting of control elements
                this.divWhiteboardTitle.Style.Add("display", "none");
                this.divWardOccupancyTitle.Style.Add("display", "none");
                this.reportName.Style.Add("display", "block");
                this.reportName.InnerText = Strings.BedStatusReportTitle;
                this.homeLink.Text = Strings.ReturnToBedStatusPage;

                // Fill view in the fields info
                ReportDataSource rd = new ReportDataSource("DataSet1", FillDataSourceForBedStatus(loggedUser));
                rvLocal.LocalReport.DataSources.Add(rd);

                // Get the report file path
                rvLocal.LocalReport.ReportPath = Server.MapPath("~/ReportsLocal/BedStatusReport.rdlc");
            }
            else if (strQueryString.Equals("*wo")) //Ward Occupancy report
            {
                GetUrlParameters(token);

                // Figure out the setting of control elements
                this.divWhiteboardTitle.Style.Add("display", "none");
                this.divWardOccupancyTitle.Style.Add("display", "block");
                this.reportName.Style.Add("display", "none");
                this.reportName.InnerText = "Ward Occupancy Report";
                this.homeLink.Text = Strings.ReturnToWardOccupancy;

                // Fill view in the fields info
                ReportDataSource rd = new ReportDataSource("DataSet1", FillDataSourceForWardOccupancy(loggedUser));
                rvLocal.LocalReport.DataSources.Add(rd);

                // Get the report file path
                rvLocal.LocalReport.ReportPath = Server.MapPath("~/ReportsLocal/WardOccupancy.rdlc");
            }
            else if (strQueryString.Equals("*fd")) //Facility Diversions report
            {
                GetUrlParameters(token);

                // Figure out the setting of control elements
                this.divWhiteboardTitle.Style.Add("display", "none");
                this.divWardOccupancyTitle.Style.Add("display", "none");
                this.reportName.Style.Add("display", "block");

                // The button text is compared with the localized AllDiversions string. Any other
                // value, including an empty one, gives the current-diversions title and data.
                string currentButton = QueryStrings["currentButton"];
                this.reportName.InnerText = currentButton == Strings.AllDiversions ? Strings.AllDiversions : Strings.CurrentDiversions;
                this.homeLink.Text = Strings.ReturntoDiversionPage;

                // Fill view in the fields info
                ReportDataSource rd = new ReportDataSource("DataSet1", FillDataSourceForFacilityDiversions());
                rvLocal.LocalReport.DataSources.Add(rd);

                // Get the report file path
                rvLocal.LocalReport.ReportPath = Server.MapPath("~/ReportsLocal/FacilityDiversions.rdlc");

                ReportParameter[] rp = new ReportParameter[1];
                // Sends "false" only when AllDiversions was chosen. The third argument, false,
                // keeps the parameter out of the viewer's prompt area.
                rp[0] = new ReportParameter("IsCurrentDiversions", currentButton == Strings.AllDiversions ? "false" : "true", false);
                rvLocal.LocalReport.SetParameters(rp);
                // Refresh is called after the parameter is set, so the report renders with it
                // rather than with the RDLC default.
                rvLocal.LocalReport.Refresh();
            }
        }

        /// <summary>
        /// Needs QueryStrings and loggedUser from Page_Load. Each diversion is turned into a view
        /// model using the facility's current time before it is sorted or filtered, so Status is
        /// computed relative to that time.
        /// </summary>
        public List<DiversionViewModel> FillDataSourceForFacilityDiversions()
        {
            // All diversions are sorted by Status descending, then newest start first.
            if (QueryStrings["currentButton"] == Strings.AllDiversions)
            {
                return FacadeManager.DiversionInterface.GetDiversions(loggedUser.Facility.Id)
                                .Select(d => DiversionViewModel.GetViewModel(d, BaseController.DateTimeNowOnCurrentFacility))
                                .OrderByDescending(fdvm => fdvm.Status)
                                .ThenByDescending(fdvm => fdvm.StartDateTime)
                                .ToList();
            }

            // The current view keeps only entries whose Status is "Yes" and that have a start
            // time, ordered by earliest start.
            return FacadeManager.DiversionInterface.GetDiversions(loggedUser.Facility.Id)
                                .Select(d => DiversionViewModel.GetViewModel(d, BaseController.DateTimeNowOnCurrentFacility))
                                .Where(fdvm => fdvm.Status == "Yes" && fdvm.StartDateTime != null)
                                .OrderBy(fdvm => fdvm.StartDateTime)
                                .ToList();
        }

        /// <summary>
        /// Builds the whiteboard rows from the token options and bed occupancy, and fills the
        /// header labels along the way.
        /// </summary>
        private List<WhiteboardBedInfo> FillDataSourceForWhiteboard()
        {
            // The start time goes to both the entry and exit traces so the exit can report elapsed
            // time. The finally block writes the exit trace even when an exception escapes.
            DateTime periodStartTime = DateTime.UtcNow;
            if (Tracing.IWTrace.IsEntryEnabled)
                Tracing.IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod(), periodStartTime);
            try{

                WardWhiteboardViewModel wardWhiteboardVM = new WardWhiteboardViewModel();
                // Loads the division, vocabulary and timestamp data that the lookups below depend
                // on, including the "All" division at index 0.
                FillViewModel(wardWhiteboardVM);

                //get selected gender colour

                string genderColorCode = QueryStrings["genderColorCode"]; ;
                // Each of these keys must exist in the decrypted token, or the indexer throws
                // KeyNotFoundException.
                string displayPTCode = QueryStrings["displayPTCode"]; ;
                string sortBySelected = QueryStrings["sortBy"];
                string displayStaffAttendingSelected = QueryStrings["displayStaffAttending"];

                lblFacilityCode.Text = QueryStrings["facilityCode"];

                // divisionId is optional. When it is empty, DivisionExtension stays as
                // FillViewModel left it and the division is resolved by the fallbacks below.
                if (!string.IsNullOrEmpty(QueryStrings["divisionId"]))
                {
                    wardWhiteboardVM.DivisionExtension = QueryStrings["divisionId"];
                }

                // When a value is null, the ?? falls back to the first entry of the vocabulary
                // list.
                wardWhiteboardVM.GenderColorCode = genderColorCode ?? wardWhiteboardVM.GenderColorList.First().code;
                wardWhiteboardVM.DisplayPTCode = displayPTCode ?? wardWhiteboardVM.DisplayPTList.First().code;
                // First with a predicate throws InvalidOperationException when the chosen code is
                // not in the vocabulary list, so the codes must come from these same lists.
                wardWhiteboardVM.DisplayPT = wardWhiteboardVM.DisplayPTList.First(cd => wardWhiteboardVM.DisplayPTCode == cd.code).displayName;
                wardWhiteboardVM.GenderColor = wardWhiteboardVM.GenderColorList.First(cd => wardWhiteboardVM.GenderColorCode == cd.code).displayName;
                // Must be set before SetSortBySelected, which maps the combined Staff/Attending
                // sort by this value.
                wardWhiteboardVM.DisplayStaffAttendingSelected = displayStaffAttendingSelected;

                SetSortBySelected(wardWhiteboardVM, sortBySelected);
                // Matches DivisionExtension against DivisionList and sets SelectedDivision. It
                // leaves SelectedDivision null when nothing matches.
                SetWardSelected(wardWhiteboardVM);

                // The facility extension must parse as a Guid. Only active icons are kept for the
                // flag columns.
                wardWhiteboardVM.IconFlagsList = FacadeManager.IconInterface.GetAllIconsByFacility(Guid.Parse(loggedUser.Facility.Id.extension)).Where(a => a.Active).ToList(); ;

                // When nothing matched, falls back to DivisionList[0], the "All" entry inserted by
                // FillViewModel.
                if (wardWhiteboardVM.SelectedDivision == null)
                {
                    wardWhiteboardVM.SelectedDivision = wardWhiteboardVM.DivisionList[0];
                    wardWhiteboardVM.DivisionExtension = wardWhiteboardVM.SelectedDivision.Id.extension;
                    wardWhiteboardVM.DivisionName = wardWhiteboardVM.SelectedDivision.Name;
                }

                lblSelectedDivisionName.Text = wardWhiteboardVM.SelectedDivision.Name;
                lblFacilitySiteCodeTimeZone.Text = wardWhiteboardVM.FacilitySiteCodeTimeZone;
                lblLastUpdatedDate.Text = wardWhiteboardVM.LastUpdatedDate;

                // Occupancy is always fetched for every ward of the facility, and division
                // filtering is done locally below.
                List<Ward> wardList = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id).ToList();

                if (string.IsNullOrEmpty(wardWhiteboardVM.DivisionExtension) && wardWhiteboardVM.DivisionList != null && wardWhiteboardVM.DivisionList.Count > 0)
                {
                    wardWhiteboardVM.DivisionExtension = wardWhiteboardVM.DivisionList[0].Id.extension;
                }

                // Defaults to all beds. Only a selected division whose extension is not the empty
                // Guid switches to filtering.
                bool isAll = true;
                II selectedDivision = new II("", Guid.Empty.ToString());

                if (wardWhiteboardVM.SelectedDivision != null && wardWhiteboardVM.SelectedDivision.Id != null)
                {
                    string divisionExtension = wardWhiteboardVM.SelectedDivision.Id.extension;
                    if (!divisionExtension.Equals(Guid.Empty.ToString()))
                    {
                        selectedDivision = wardWhiteboardVM.SelectedDivision.Id;
                        isAll = false;
                    }
                }

                //'All' is selected in the Division Facility control
                IList<BedInfo> response = FacadeManager.BedInterface.GetBedOccupancy(wardList, new II("", Guid.Empty.ToString()), loggedUser.Facility, null, true, wardWhiteboardVM.SortBySelected);
                // A bed is kept when any of its divisions matches both root and extension,
                // ignoring case. For example, with division extension "ABC" under root "R", a bed
                // listed under (r, abc) is kept and a bed under (R, XYZ) only is dropped.
                IList<BedInfo> bedInfo = isAll ? response : response.Where(bed => bed.DivisionList.Where(a => a.Id.extension.Equals(selectedDivision.extension, StringComparison.InvariantCultureIgnoreCase) && a.Id.root.Equals(selectedDivision.root, StringComparison.InvariantCultureIgnoreCase)).Count() > 0).ToList();

                // Fill back data to display
                List<WhiteboardBedInfo> whiteboardBedInfo = WhiteboardBedInfo.GetWhiteboardData(wardWhiteboardVM.IconFlagsList, wardWhiteboardVM.GenderColorCode, wardWhiteboardVM.DisplayPTCode, wardWhiteboardVM.DisplayStaffAttendingSelected, bedInfo, true);
                // GetWhiteboardData applies the icon, gender colour, display and staff options to
                // the filtered beds.
                return whiteboardBedInfo;
            }
            finally
            {
                if (Tracing.IWTrace.IsExitEnabled)
                    Tracing.IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod(), DateTime.UtcNow, periodStartTime);
            }
        }


        /// <summary>
        /// Fills the option lists and header values of the whiteboard view model, and records entry
        /// and exit traces like the other builders.
        /// </summary>
        private void FillViewModel(WardWhiteboardViewModel wm)
        {
            DateTime periodStartTime = DateTime.UtcNow;
            if (Tracing.IWTrace.IsEntryEnabled)
                Tracing.IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod(), periodStartTime);

            try
            {
                // Divisions are sorted by name first, so the "All" entry inserted afterwards stays
                // at index 0 whatever its name.
                wm.DivisionList = FacadeManager.EntityInterface.GetDivisions(loggedUser.Facility.Id).OrderBy(a => a.Name).ToList();

                // Get strict decision
                wm.StrictDecisionList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.YesNoList);

                // Get display decision list
                wm.DisplayPTList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.DisplayStaffAttending);

                // Get gender Colour
                wm.GenderColorList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.GenderSpecific);

                // Setting of Whiteboard List and Division List
                wm.WhiteboardList = new List<WhiteboardBedInfo>();

                // The "All" entry uses the user's domain as root and the empty Guid as extension.
                // That extension is the marker other methods test to mean no division filter.
                wm.DivisionList.Insert(0,
                            new Division()
                            {
                                Id = new II()
                                {
                                    root = loggedUser.Domain,
                                    extension = Guid.Empty.ToString()
                                },
                                Name = Strings.All
                            });

                var fs = FacadeManager.ConfigurationInterface.GetFacilitySettings(loggedUser.Facility.Id);
                // The current UTC time is converted to the facility's time zone, so the stamp
                // shows facility-local time.
                DateTime now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, FacadeUtil.GetFacilityTimeZoneInfo(loggedUser.Facility.Id));
                // Produces the date in the localized USDate format, the localized "at" word and a
                // 24-hour time, e.g. a time of 14:05 appears as "14:05".
                wm.LastUpdatedDate = string.Format("{0} {1} {2}", now.ToString(Strings.USDate), Strings.At, now.ToString("HH:mm"));

                // Wraps the site time zone code in parentheses. It is empty when there are no
                // facility settings or no zone.
                wm.FacilitySiteCodeTimeZone = fs != null && fs.FacilitySiteTimeZone != null ? string.Format("({0})", fs.FacilitySiteTimeZone.code) : string.Empty;
            }
            finally
            {
                if (Tracing.IWTrace.IsExitEnabled)
                    Tracing.IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod(), DateTime.UtcNow, periodStartTime);
            }
        }


        /// <summary>
        /// Turns the UI sort choice into the sort key passed to GetBedOccupancy. The combined
        /// Staff/Attending option is resolved by the display choice already stored on the view
        /// model.
        /// </summary>
        private void SetSortBySelected(WardWhiteboardViewModel wardWhiteboardVM, string sortBy)
        {
            // A null or empty choice clears the sort, and null is then passed through as no sort
            // key.
            if (string.IsNullOrEmpty(sortBy))
            {
                wardWhiteboardVM.SortBySelected = null;
            }
            else
            {
                // The comparisons are exact and case-sensitive. For example, "Staff/Attending
                // (ascending)" with display "Attending" becomes "Attending (ascending)". A display
                // value not listed in the switch leaves SortBySelected unchanged.
                if (sortBy.Equals("Staff/Attending (ascending)"))
                {
                    switch (wardWhiteboardVM.DisplayStaffAttendingSelected)
                    {
                        case "Staff":
                        case "Staff and Attending":
                            wardWhiteboardVM.SortBySelected = "Staff (ascending)";
                            break;
                        case "Attending":
                            wardWhiteboardVM.SortBySelected = "Attending (ascending)";
                            break;
                    }
                }
                else if (sortBy.Equals("Staff/Attending (descending)"))
                {
                    switch (wardWhiteboardVM.DisplayStaffAttendingSelected)
                    {
                        case "Staff":
                        case "Staff and Attending":
                            wardWhiteboardVM.SortBySelected = "Staff (descending)";
                            break;
                        case "Attending":
                            wardWhiteboardVM.SortBySelected = "Attending (descending)";
                            break;
                    }
                }
                else
                {
                    // Any other sort text is passed through unchanged.
                    wardWhiteboardVM.SortBySelected = sortBy;
                }
            }
        }


        /// <summary>
        /// Finds the division whose extension (ignoring case) or name matches the view model. It
        /// loads the list only when none is set yet.
        /// </summary>
        private void SetWardSelected(WardWhiteboardViewModel viewModel)
        {
            // A list loaded here comes straight from GetDivisions, without the "All" entry that
            // FillViewModel adds.
            if (viewModel.DivisionList == null)
            {
                if (viewModel.LoggedUser == null)
                {
                    viewModel.LoggedUser = FacadeManager.UserInterface.GetProfile();
                }
                viewModel.DivisionList = FacadeManager.EntityInterface.GetDivisions(loggedUser.Facility.Id);
            }


            // The first match wins, and the loop stops there. With no match, SelectedDivision and
            // DivisionExtension are left as they were.
            foreach (Division d in viewModel.DivisionList)
            {
                if (d.Id.extension.Equals(viewModel.DivisionExtension, StringComparison.InvariantCultureIgnoreCase) || d.Name == viewModel.DivisionName)
                {
                    viewModel.SelectedDivision = d;
                    viewModel.DivisionExtension = d.Id.extension;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the bed status options from QueryStrings, builds the filter clause, and lets
        /// BedStatusReport.GetViewModel run the query for the user's facility.
        /// </summary>
        private List<BedStatusReport> FillDataSourceForBedStatus(TORSATRA.Facade.Data.User loggedUser)
        {
            DateTime periodStartTime = DateTime.UtcNow;
            if (Tracing.IWTrace.IsEntryEnabled)
                Tracing.IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod(), periodStartTime);

            try
            {
                // displayFields is required. A null value here throws on Split.
                string[] displayFields = QueryStrings["displayFields"].Split('*');
                string[] filterFields = null;

                // An empty filterFields value leaves the array null, which gives an empty clause,
                // i.e. no WHERE.
                if (!string.IsNullOrEmpty(QueryStrings["filterFields"]))
                {
                    filterFields = QueryStrings["filterFields"].Split('*');
                }

                string filterParam = GetBedStatusFilterParam(filterFields);
                // The patient name and gender default to empty strings when they are absent from
                // the token.
                string patientName = string.Empty;

                if (!string.IsNullOrEmpty(QueryStrings["filterPatientName"]))
                {
                    patientName = QueryStrings["filterPatientName"];
                }
                string gender = string.Empty;

                if (!string.IsNullOrEmpty(QueryStrings["filterGender"]))
                {
                    gender = QueryStrings["filterGender"];
                }

                return BedStatusReport.GetViewModel(loggedUser.Facility.Id, filterParam, displayFields, patientName, gender);
            }
            finally
            {
                if (Tracing.IWTrace.IsExitEnabled)
                    Tracing.IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod(), DateTime.UtcNow, periodStartTime);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted SQL string literal, e.g.
        /// O'Neil becomes O''Neil. Null returns null, which StringBuilder.Append adds as nothing.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns the '*'-split filter fields into a WHERE fragment whose conditions are joined by
        /// AND. Each field name selects a column and operator, and the values follow it in the
        /// array.
        /// </summary>
        private string GetBedStatusFilterParam(string[] filterFields)
        {
            DateTime periodStartTime = DateTime.UtcNow;
            if (Tracing.IWTrace.IsEntryEnabled)
                Tracing.IWTrace.Entry(System.Reflection.MethodBase.GetCurrentMethod(), periodStartTime);

            try
            {
                StringBuilder whereClause = new StringBuilder();
                // A null or empty array returns an empty string, which the caller treats as no
                // filter.
                if (filterFields != null && filterFields.Length > 0)
                {
                    whereClause.Append(" WHERE ");

                    // Reads the array as a name followed by its values. The loop steps by 2, and
                    // range cases add 2 more, so a range filter occupies four slots. For [Event
                    // Time, from, to, x, Acute, A], Event Time is read at 0 and Acute at 4. The
                    // Length - 1 bound ignores a trailing name that has no value.
                    for (int i = 0; i < filterFields.Length - 1; i = i + 2)
                    {
                        // Names are matched exactly and case-sensitively.
                        switch (filterFields[i])
                        {
                            // Date ranges use the two values after the name as inclusive BETWEEN
                            // bounds, quoted as string literals.
                            case "Event Time":
                                {
                                    whereClause.Append("ENTERED_DATE");
                                    whereClause.Append(" ");
                                    whereClause.Append("BETWEEN");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    whereClause.Append(" AND ");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                    whereClause.Append("' ");
                                    i = i + 2;
                                    break;
                                }
                            case "Request DT":
                                {
                                    whereClause.Append("REQUESTED_DATE");
                                    whereClause.Append(" ");
                                    whereClause.Append("BETWEEN");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    whereClause.Append(" AND ");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                    whereClause.Append("' ");
                                    i = i + 2;
                                    break;
                                }
                            // Reads a status at i+3. "Active" selects rows with no removal date.
                            // "Removed" selects rows removed within the two dates, or removed at
                            // any time when either date is blank. Any other status with both dates
                            // keeps unremoved rows plus rows removed in range.
                            case "Removed From List":
                                {
                                    if (filterFields[i + 3] == "Active")
                                    {
                                        whereClause.Append("REMOVED_DATE");
                                        whereClause.Append(" IS NULL ");
                                    }
                                    else if (filterFields[i + 3] == "Removed")
                                    {
                                        if (!string.IsNullOrEmpty(filterFields[i + 1]) && !string.IsNullOrEmpty(filterFields[i + 2]))
                                        {
                                            whereClause.Append("REMOVED_DATE");
                                            whereClause.Append(" ");
                                            whereClause.Append("BETWEEN");
                                            whereClause.Append(" '");
                                            whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                            whereClause.Append("' ");
                                            whereClause.Append(" AND ");
                                            whereClause.Append(" '");
                                            whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                            whereClause.Append("' ");
                                        }
                                        else
                                        {
                                            whereClause.Append("REMOVED_DATE");
                                            whereClause.Append(" IS NOT NULL ");
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(filterFields[i + 1]) && !string.IsNullOrEmpty(filterFields[i + 2]))
                                    {
                                        // The parentheses keep the OR from binding to the
                                        // neighbouring AND conditions.
                                        whereClause.Append(" (");
                                        whereClause.Append("REMOVED_DATE");
                                        whereClause.Append(" IS NULL OR ");
                                        whereClause.Append("REMOVED_DATE");
                                        whereClause.Append(" ");
                                        whereClause.Append("BETWEEN");
                                        whereClause.Append(" '");
                                        whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                        whereClause.Append("' ");
                                        whereClause.Append(" AND ");
                                        whereClause.Append(" '");
                                        whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                        whereClause.Append("' ");
                                        whereClause.Append(") ");
                                    }
                                    else if (whereClause.ToString().EndsWith(" AND "))
                                    {
                                        // When a condition already precedes this filter and the
                                        // filter itself selects nothing, the trailing " AND " is
                                        // removed. The loop then appends one again, so this filter
                                        // adds no condition at all.
                                        whereClause.Remove(whereClause.Length - 5, 5);
                                    }
                                    else
                                    {
                                        // The first filter asks nothing: a condition every row
                                        // meets keeps the WHERE well formed.
                                        whereClause.Append("1 = 1");
                                    }
                                    // Skips the two date slots as the other range cases do, so the
                                    // status slot at i+3 is stepped over by the loop's own +2.
                                    i = i + 2;

                                    break;
                                }
                            // The code-valued filters use LIKE without adding wildcards, so they
                            // match the whole column value unless the value carries its own % or
                            // _.
                            case "Current Wait Area":
                                {
                                    whereClause.Append("WAITING_AREA_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Community Services":
                                {
                                    whereClause.Append("SERVICE_RECEIVING_FEE_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Contracted":
                                {
                                    whereClause.Append("CONTRACT_FEE_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Reason Using Fee":
                                {
                                    whereClause.Append("REASON_USING_FEE_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Acute":
                                {
                                    whereClause.Append("FEE_DISPOSITION_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Authorized Fee":
                                {
                                    whereClause.Append("AUTHORIZED_FEE_CODE");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            // Only the exact value "Yes" compares IN_HOUSE with 1. Any other value
                            // compares it with 0.
                            case "In House Transfer":
                                {
                                    whereClause.Append("IN_HOUSE");
                                    whereClause.Append(" = ");
                                    if (filterFields[i + 1] == "Yes")
                                        whereClause.Append("1 ");
                                    else
                                        whereClause.Append("0 ");
                                    break;
                                }
                            case "Date/Time of Bed Request":
                                {
                                    whereClause.Append("BED_REQUESTED_DATE");
                                    whereClause.Append(" ");
                                    whereClause.Append("BETWEEN");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    whereClause.Append(" AND ");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                    whereClause.Append("' ");
                                    i = i + 2;
                                    break;
                                }
                            case "Date/Time of Bed Assigned":
                                {
                                    whereClause.Append("BED_ASSIGNED_DATE");
                                    whereClause.Append(" ");
                                    whereClause.Append("BETWEEN");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    whereClause.Append(" AND ");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 2]));
                                    whereClause.Append("' ");
                                    i = i + 2;
                                    break;
                                }
                            // The value is wrapped in % on both sides, so LIKE finds it anywhere
                            // in the column. Presenting Problem and Type of Bed/Ward Required work
                            // the same way.
                            case "Fee Comments":
                                {
                                    whereClause.Append("FEE_COMMENTS");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '%");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("%' ");
                                    break;
                                }
                            case "Presenting Problem":
                                {
                                    whereClause.Append("PRESENTING_PROBLEM");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '%");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("%' ");
                                    break;
                                }
                            // This is exact equality on the bed identifier, not a LIKE match.
                            case "Room/Bed Assigned":
                                {
                                    whereClause.Append("BED_ASSIGNED_UID");
                                    whereClause.Append(" = ");
                                    whereClause.Append(" '");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("' ");
                                    break;
                                }
                            case "Type of Bed/Ward Required":
                                {
                                    whereClause.Append("TYPE_OF_BED_WARD");
                                    whereClause.Append(" ");
                                    whereClause.Append("LIKE");
                                    whereClause.Append(" '%");
                                    whereClause.Append(EscapeSqlLiteral(filterFields[i + 1]));
                                    whereClause.Append("%' ");
                                    break;
                                }
                            // An unrecognised name adds no condition, but the " AND " after it is
                            // still appended.
                            default:
                                break;
                        }
                        // Every pass appends the joiner, and the last one is trimmed after the
                        // loop.
                        whereClause.Append(" AND ");
                    }

                    // The builder holds at least " WHERE " here, so the check passes, and the last
                    // five characters (the final " AND ") are removed. For example, [Acute, A]
                    // yields " WHERE FEE_DISPOSITION_CODE LIKE 'A' ".
                    if (whereClause.Length > 0)
                    {
                        whereClause.Remove(whereClause.Length - 5, 5);
                    }
                }

                return whereClause.ToString();
            }
            finally
            {
                if (Tracing.IWTrace.IsExitEnabled)
                    Tracing.IWTrace.Exit(System.Reflection.MethodBase.GetCurrentMethod(), DateTime.UtcNow, periodStartTime);
            }
        }

        /// <summary>
        /// Builds the ward occupancy rows for the division in the token, filtered by the token's
        /// bed status code, and fills the occupancy header labels.
        /// </summary>
        private List<WardOccupancyBedViewModel> FillDataSourceForWardOccupancy(TORSATRA.Facade.Data.User loggedUser)
        {
            WardOccupancyViewModel wardOccupancyVM = new WardOccupancyViewModel();

            Division division = null;

            // An empty divisionId, or the empty-Guid "All" value, produces a local "All" division
            // instead of a lookup.
            if (!string.IsNullOrEmpty(QueryStrings["divisionId"]) && !QueryStrings["divisionId"].Equals(Guid.Empty.ToString()))
            {
                division = FacadeManager.EntityInterface.GetDivisionById(new II(loggedUser.Domain, QueryStrings["divisionId"]));
            }
            else
            {
                division = new Division()
                 {
                     Id = new II(loggedUser.Domain, Guid.Empty.ToString()),
                     Name = Strings.All
                 };
            }

            wardOccupancyVM.Division = division.Name;
            wardOccupancyVM.ExtensionDivisionId = division.Id.extension;
            // The root always comes from the user's domain, so selectedDivision is built with that
            // root even when the fetched division had another one.
            wardOccupancyVM.RootDivisionId = loggedUser.Domain;
            wardOccupancyVM.BedStatusCode = QueryStrings["bedStatusCode"];

            lblOccupancySelectedDivision.Text = wardOccupancyVM.Division;

            Division selectedDivision = new Division()
            {
                Name = wardOccupancyVM.Division,
                Id = new II()
                {
                    extension = wardOccupancyVM.ExtensionDivisionId,
                    root = wardOccupancyVM.RootDivisionId
                }
            };

            wardOccupancyVM.IsFromSummaryReport = false;

            // The timestamp and time zone text are built the same way as in FillViewModel:
            // facility-local time, and the zone code in parentheses or empty.
            var fs = FacadeManager.ConfigurationInterface.GetFacilitySettings(loggedUser.Facility.Id);

            DateTime now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, FacadeUtil.GetFacilityTimeZoneInfo(loggedUser.Facility.Id));

            wardOccupancyVM.LastUpdatedDate = string.Format("{0} {1} {2}", now.ToString(Strings.USDate), Strings.At, now.ToString("HH:mm"));
            wardOccupancyVM.FacilitySiteCodeTimeZone = fs != null && fs.FacilitySiteTimeZone != null ? string.Format("({0})", fs.FacilitySiteTimeZone.code) : string.Empty;

            lblOccupancyLastUpdate.Text = wardOccupancyVM.LastUpdatedDate;
            lblOccupancyTimeZone.Text = wardOccupancyVM.FacilitySiteCodeTimeZone;

            List<Ward> wardList = new List<Ward>();
            if (selectedDivision != null && selectedDivision.Id != null)
            {
                string divisionExtension = selectedDivision.Id.extension;
                // A real division restricts the wards to that division, while the empty-Guid "All"
                // division takes every ward of the facility.
                if (!divisionExtension.Equals(Guid.Empty.ToString()))
                {
                    wardList = FacadeManager.EntityInterface.GetWardsByDivisionId(selectedDivision.Id).ToList();
                }
                else
                {
                    wardList = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id).ToList();
                }
            }
            else
            {
                wardList = FacadeManager.EntityInterface.GetWardsByFacility(loggedUser.Facility.Id).ToList();
            }

            // Passes the bed status code as a CD filter, false for the flag the whiteboard sets to
            // true, and no sort key.
            var response = FacadeManager.BedInterface.GetBedOccupancy(wardList, selectedDivision.Id, loggedUser.Facility, new CD { code = wardOccupancyVM.BedStatusCode }, false, null);

            // Only active icons are kept. The facility extension must parse as a Guid.
            wardOccupancyVM.IconFlagsList = FacadeManager.IconInterface.GetAllIconsByFacility(Guid.Parse(loggedUser.Facility.Id.extension)).Where(a => a.Active).ToList();
            wardOccupancyVM.BedInfoList = WardOccupancyBedViewModel.GetViewModel(wardOccupancyVM, response);

            // Returns a copy as a List, which is the collection handed to ReportDataSource.
            return wardOccupancyVM.BedInfoList.ToList();
        }


        /// <summary>
        /// Decrypts the token and splits it into name=value pairs joined by '&amp;'.
        /// </summary>
        private void GetUrlParameters(string token)
        {
            // A fresh dictionary on each call means values from an earlier parse are never merged
            // in.
            QueryStrings = new Dictionary<String, String>();
            // Decryption uses loggedUser.Salt, so Page_Load must load the profile before this
            // runs.
            token = CustomEncryption.Decrypt(token, loggedUser.Salt);
            string[] strLink = token.Split('&');
            foreach (string link in strLink)
            {
                // The key is the text before the first '=' and the value is everything after it,
                // so "a=b=c" gives key a and value "b=c". A pair with no '=' makes Substring
                // throw, and a repeated key makes Dictionary.Add throw.
                QueryStrings.Add(link.Substring(0, link.IndexOf('=')), link.Substring(link.IndexOf('=') + 1));
            }
        }

        /// <summary>
        /// Decrypts the bed status token and extracts four parameters by their markers rather than
        /// by splitting on '&amp;'.
        /// </summary>
        private void GetBedStatusReportUrlParameters(string token)
        {
            QueryStrings = new Dictionary<String, String>();
            token = CustomEncryption.Decrypt(token, loggedUser.Salt);
            // The text must start with "displayFields=" (14 characters) and contain
            // "&filterFields=" (14), "&filterPatientName=" (19) and "&filterGender=" (14) in that
            // order. Each value is the text between two markers, so a value containing '&' or '='
            // stays whole. A missing marker makes IndexOf return -1, and Substring then throws or
            // cuts at the wrong place.
            QueryStrings.Add("displayFields", token.Substring(14, token.IndexOf("&filterFields") - 14));
            string remaining = token.Substring(token.IndexOf("&filterFields=") + 14);
            QueryStrings.Add("filterFields", remaining.Substring(0, remaining.IndexOf("&filterPatientName")));
            remaining = remaining.Substring(remaining.IndexOf("&filterPatientName=") + 19);
            QueryStrings.Add("filterPatientName", remaining.Substring(0, remaining.IndexOf("&filterGender")));
            // Gender is everything after its marker to the end of the text.
            QueryStrings.Add("filterGender", remaining.Substring(remaining.IndexOf("&filterGender=") + 14));
        }

        /// <summary>
        /// Stores the message in session under ReportsErrorMsg for ReportError.aspx to read, then
        /// redirects there.
        /// </summary>
        protected void OnError(string message)
        {
            Session["ReportsErrorMsg"] = message;
            Response.Redirect("ReportError.aspx");
        }

        /// <summary>
        /// Handles only errors whose exception has two levels of inner exceptions, and reports the
        /// innermost of those. Other errors are left for the viewer's own error display.
        /// </summary>
        protected void ReportViewerControl_ReportError(object sender, ReportErrorEventArgs e)
        {
            if (e.Exception != null && e.Exception.InnerException != null
                                    && e.Exception.InnerException.InnerException != null)
            {
                // Setting Handled stops the viewer from rendering its own error before the
                // redirect.
                e.Handled = true;
                OnError(e.Exception.InnerException.InnerException.Message);
            }

        }

        #endregion
    }
}
