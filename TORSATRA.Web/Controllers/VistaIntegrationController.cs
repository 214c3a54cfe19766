/*
 * Serves the VistA integration admin pages: site connection settings, job schedulers,
 * per-data-type retrieval settings with on-demand runs, and an audit view of job logs. GET actions
 * build a view model from the facade services through a Fill or To-Model helper. POST actions turn
 * the posted model back into facade contracts, save them through
 * FacadeManager.ConfigurationInterface and redirect with an encrypted query string p, so the GET
 * reloads the saved item. GET actions read the decrypted QueryStrings values only when p is
 * non-empty. Most methods wrap their body in a try/finally that writes trace entry and exit
 * records sharing one UTC start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Microsoft.Web.Mvc;

using TORSATRA.Facade;
using System.ServiceModel;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using MinoTia.HL7.ITS;
using TORSATRA.FaultContracts;
using TORSATRA.Utils;
using MinoTia.Tracing;
using TORSATRA.VistaIntegration.FacadeContracts;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;
using TORSATRA.VistaIntegration.FacadeContracts.Admin.ConfigurationType;

using TORSATRA.Web.Models;
using TORSATRA.Web.Models.Shared;
using TORSATRA.Web.Controllers.Shared;
using TORSATRA.Web.Controllers;

namespace TORSATRA.Web.Controllers
{
	/// <summary>
	/// Request validation is off for every action here, so posted values with markup-like
	/// characters, such as ODBC connection strings, reach the actions unchanged; the site save path
	/// encodes the connection string itself before storing it.
	/// </summary>
	[ValidateInput(false)]
	public class VistaIntegrationController : BaseController
	{
		#region Constants

		/// <summary>
		/// TempData/ViewData key shared by the two actions: DeleteScheduler GET stores a refusal
		/// text under it, and Schedulers GET copies it into ViewData for the page rendered after
		/// the redirect.
		/// </summary>
		public const string DeleteMessage = "DeleteMessage";

		#endregion Constants
		#region Methods

			  /// <summary>
			  /// Landing action; it always sends the user on to the site settings page with no
			  /// encrypted parameter.
			  /// </summary>
			  [ReadPermissionAuthFilter]
    public ActionResult Index()
    {
      // The same start value is passed to the entry trace and, in the finally block, to the exit
      // trace with the end time.
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      // The string cast selects the GET overload of VistASites; a bare null would convert to both
      // string and VistaSitesViewModel, which makes the call ambiguous.
      return this.RedirectToAction(act => act.VistASites((string)null));
    }
    finally
    {
      // Because it is in finally, the exit trace is written on normal return, on early return and
      // when the body throws.
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }        
        
    #region Vista Sites

		/// <summary>
		/// GET for the site settings page; it shows one selected site plus the list of all
		/// configured sites.
		/// </summary>
		[ReadPermissionAuthFilter]
    public ActionResult VistASites(string p)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      // Prepare ViewBag
			ViewBag.VistASitesSelectedBackgroundColor = App_GlobalResource.Strings.AnchorBackgroundColor;
			// StartIndex and EndIndex give the view the bounds of model.VistaSites; with an empty
			// list EndIndex is -1.
			ViewBag.StartIndex = 0;

      // Prepare data

      VistASite vistaSite = GetVistaSite(string.IsNullOrEmpty(p) ? null : QueryStrings["vistaSiteId"]);
      // VistaSiteToModel first fills the lists through FillSitesModel(null), then copies the
      // selected site's own fields over them.
      VistaSitesViewModel model = VistaSiteToModel(vistaSite);

			ViewBag.EndIndex = model.VistaSites.Count - 1;

      return View(model);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// AJAX endpoint: the client posts the form as a JSON string, which JavaScriptSerializer
		/// turns into a VistaSitesViewModel. ModelToVistaSite then builds the contract, including
		/// the entity lookup and time zone, and the facade tests the MDWS connection. An empty or
		/// whitespace result counts as success and becomes the resource success text; any other
		/// text goes back to the client as it is.
		/// </summary>
		[HttpPost, ReadPermissionAuthFilter]
		public ActionResult TestMDWSConnection(string model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      JavaScriptSerializer jsSer = new JavaScriptSerializer();
      VistaSitesViewModel clientData = jsSer.Deserialize<VistaSitesViewModel>(model);

			string result = "Please try again";
			result = FacadeManager.VistAIntegrationInterface.TestConnection(ModelToVistaSite(clientData), DataRetrievalMethod.MDWS);

			if(String.IsNullOrWhiteSpace(result))
				result = TORSATRA.Web.App_GlobalResource.Strings.VistaMDWSConnectionSuccessfullyTested;

			return Json(result);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Same flow as TestMDWSConnection, but the facade test uses DataRetrievalMethod.ODBC and
		/// success maps to the ODBC success text.
		/// </summary>
		[ReadPermissionAuthFilter, HttpPost]
		public ActionResult TestODBCConnection(string model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {

			JavaScriptSerializer jsSer = new JavaScriptSerializer();
      VistaSitesViewModel clientData = jsSer.Deserialize<VistaSitesViewModel>(model);

			string result = "Please try again";
			result = FacadeManager.VistAIntegrationInterface.TestConnection(ModelToVistaSite(clientData), DataRetrievalMethod.ODBC);

			if(String.IsNullOrWhiteSpace(result))
				result = TORSATRA.Web.App_GlobalResource.Strings.VistaODBCConnectionSuccessfullyTested;

			return Json(result);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Save a Vista Site
		/// Redirect to a View for VistaSites because the model cannot hold
		/// all the gathered information, because of the weird settings we have
		/// and the many sites we have
		/// </summary>
		/// <param name="model">Specifically constructed model with the required fields from the user</param>
		/// <returns>ViewResult</returns>
		[UpdatePermissionAuthFilter, HttpPost]
		public ActionResult VistASites(VistaSitesViewModel model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
        // ModelToVistaSite reads the site entity and the time zone vocabulary through the facade;
        // it runs before the validity check, so those lookups also happen for invalid posts.
        var vistaSite = ModelToVistaSite(model);

      // An invalid post re-renders the form: FillSitesModel reuses the posted model, so the user's
      // entries stay and only the lists and LoggedUser are refreshed.
      if (!ModelState.IsValid)
        return View(FillSitesModel(model));

			AntiXssEncoder xss = new AntiXssEncoder();

			// ModelToVistaSite decoded the posted connection string; it is encoded again here
			// before saving, and VistaSiteToModel decodes it on load. The stored value is
			// therefore always in encoded form.
			vistaSite.OdbcConnectionString = xss.Encode(vistaSite.OdbcConnectionString);

			// The site is saved under the logged-in user's domain; every site read in this
			// controller is scoped to that same domain.
			FacadeManager.ConfigurationInterface.SaveVistASite(vistaSite, loggedUser.Domain);

      // Post-redirect-get: the saved site id is encrypted with the user's salt into p, so the GET
      // reopens exactly this site.
      return this.RedirectToAction(act => act.VistASites(EncryptQueryString(new string[] { "vistaSiteId" }, new string[] { vistaSite.Id }, loggedUser.Salt)));
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

    /// <summary>
    /// Completes a site page model. A null argument creates a new model; otherwise the posted model
    /// is reused, so its form fields survive and only the lists, LoggedUser and a null test result
    /// are overwritten.
    /// </summary>
    private VistaSitesViewModel FillSitesModel(VistaSitesViewModel oldModel)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      var model = oldModel;

      if (null == oldModel)
        model = new VistaSitesViewModel();
        
        // A null test result becomes an empty string so the view always receives a string.
        if (model.TestResultMDWSConnection == null)
            model.TestResultMDWSConnection = string.Empty;

      model.LoggedUser = loggedUser;

			// Entity sites are copied into new objects whose Name is the name plus number, sorted
			// by that label; for example, Name "North" with Number "501" becomes "North - 501".
			model.VistaEntities = FacadeManager.EntityInterface.GetVistaSites()
                .Select(a => new TORSATRA.Facade.Data.VistaSite
                {
                    Id = a.Id,
                    Name = a.Name + " - " + a.Number,
                    Code = a.Code,
                    Number = a.Number,
                    Visn = a.Visn
                })
                .OrderBy(vistaSite => vistaSite.Name).ToList();

	  // These are the configured sites for the user's domain, sorted by their plain names before
	  // the loop below appends the numbers.
	  model.VistaSites = FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain)
          .OrderBy(vistaSite => vistaSite.Name).ToList();

      TORSATRA.Facade.Data.VistaSite v = null;
      // Each configured site is matched to an entity whose Id.extension equals the site Id,
      // ignoring case, and gets that entity's number appended. Every configured site needs a
      // matching entity: FirstOrDefault otherwise returns null and reading v.Number throws.
      foreach (var vs in model.VistaSites)
			{
				v = model.VistaEntities.Where(a => a.Id.extension.Equals(vs.Id, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
				vs.Name = vs.Name + " - " + v.Number;
			}

			// The full time zone vocabulary feeds the drop-down; its codes are what
			// ModelToVistaSite maps back to system time zones.
			model.TimeZoneList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone);

			// Every appSettings key that starts with "MdwsEndpointUrl" becomes one option, keyed
			// by the config key and labelled "key - value". For example, key MdwsEndpointUrl2 with
			// value V gives the label "MdwsEndpointUrl2 - V". AllKeys has unique names, so Add
			// cannot meet a duplicate.
			var endpointKeyList = ConfigurationManager.AppSettings.AllKeys.Where(a => a.StartsWith("MdwsEndpointUrl")).ToList();
			model.MdwsEndpointConfigKeyList = new Dictionary<string,string>();
			foreach (var key in endpointKeyList)
			{
				model.MdwsEndpointConfigKeyList.Add(key, key + " - " +  ConfigurationManager.AppSettings[key]);
			}

      return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Builds the facade site contract from the posted form. Number and Name come from the site
		/// entity looked up by domain and posted id, not from the form, and the connection string
		/// is decoded from its encoded form.
		/// </summary>
		private VistASite ModelToVistaSite(VistaSitesViewModel model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			// Get the TimeZone object
			TimeZoneInfo timeZone = TimeZoneInfo.Local;
			// The posted time zone code is looked up in the vocabulary, and that entry's
			// displayName is used as a system time zone id. If anything fails, such as no matching
			// code (Find yields null and displayName throws) or an unknown id, the empty catch
			// keeps the server's local time zone.
			try
			{
				CDList timeZoneCode = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone);

				timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneCode.Find(tz => tz.code == model.VistaSiteTimeZone).displayName);
			}
			catch{}

			// If the facade returns no entity for this domain and id, reading vistaSite.Number
			// below throws.
			var vistaSite = FacadeManager.EntityInterface.GetVistaSite(new II(loggedUser.Domain, model.VistaSiteId));
			AntiXssEncoder xss = new AntiXssEncoder();

			// The password, user name and MDWS endpoint key pass through unchanged; only the
			// connection string is transformed.
			var saveVistaSite = new TORSATRA.VistaIntegration.FacadeContracts.VistASite()
			{
				Number = vistaSite.Number,
				Name = vistaSite.Name,
				Id = model.VistaSiteId,
				OdbcConnectionString = xss.Decode(model.VistaOdbcConnectionString),
				OdbcPassword = model.VistaOdbcPassword,
				OdbcUser = model.VistaOdbcUser,
				TimeZone = timeZone,
				MdwsEndpointConfigKey = model.MdwsEndpointConfigKey
			};

			return saveVistaSite;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Reverse of ModelToVistaSite, used to show a stored site. The lists come from
		/// FillSitesModel(null), then the site's fields are copied on top.
		/// </summary>
		private VistaSitesViewModel VistaSiteToModel(VistASite site)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			VistaSitesViewModel model = FillSitesModel(null);
			model.VistASiteNumber = site.Number;
			model.VistaSiteName = site.Name;
			model.VistaSiteId = site.Id;
			model.MdwsEndpointConfigKey = site.MdwsEndpointConfigKey;

			AntiXssEncoder xss = new AntiXssEncoder();
			// Stored connection strings are kept encoded (see the save action), so they are
			// decoded for display.
			model.VistaOdbcConnectionString = xss.Decode(site.OdbcConnectionString);
			model.VistaOdbcPassword = site.OdbcPassword;
			model.VistaOdbcUser = site.OdbcUser;
			// Reverse time zone lookup: the vocabulary entry whose displayName equals the stored
			// TimeZone.Id gives the code. When a time zone is set, a matching entry is required;
			// otherwise Find yields null and reading .code throws.
			model.VistaSiteTimeZone = site.TimeZone == null ? null : FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone).Find(tz => tz.displayName == site.TimeZone.Id).code;

			return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

    #endregion VistaSites

    #region Schedulers

		/// <summary>
		/// GET for the scheduler page; it shows the selected calendar and the list of all calendars
		/// defined in the user's domain.
		/// </summary>
		[ReadPermissionAuthFilter]
    public ActionResult Schedulers(string p)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			// Prepare ViewBag
			ViewBag.SchedulersSelectedBackgroundColor = App_GlobalResource.Strings.AnchorBackgroundColor;

      // Prepare data
			JobCalendar calendar = GetScheduler(string.IsNullOrEmpty(p) ? null : QueryStrings["schedulerId"]);
			// SchedulerToModel fills the option lists first, then overlays the calendar's values.
			SchedulersViewModel model = SchedulerToModel(calendar);

			// Set when DeleteScheduler refused a delete; TempData survives the redirect, and
			// copying it to ViewData hands it to this rendering.
			if(TempData.ContainsKey(DeleteMessage))
				ViewData[DeleteMessage] = TempData[DeleteMessage];

      return View(model);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Saves a scheduler posted from the Schedulers form.
		/// </summary>
		[HttpPost, UpdatePermissionAuthFilter]
    public ActionResult Schedulers(SchedulersViewModel model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      // The posted values are checked before they are converted into a calendar.
      if(!ModelState.IsValid)
        return View(FillSchedulersModel(model));
      // An invalid post has already returned above, where FillSchedulersModel keeps the posted
      // values and refreshes the lists. Past this point ModelToScheduler can still throw on
      // unparsable enum names or non-numeric hours.
      JobCalendar calendar = ModelToScheduler(model);

      FacadeManager.ConfigurationInterface.SaveCalendar(calendar, loggedUser.Domain);
      // The redirect carries the calendar id taken from the posted model, encrypted with the
      // user's salt, so the GET reloads this scheduler.
      return this.RedirectToAction(act => act.Schedulers(EncryptQueryString(new string[] { "schedulerId" }, new string[] { calendar.Id }, loggedUser.Salt)));
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// True when any configured site in the domain has a data retrieval entry whose JobCalendar
		/// has this id; entries with no calendar are skipped.
		/// </summary>
		private bool IsSchedulerUsedByVistAIntegration(string schedulerId)
		{
			IList<VistASite> vistaSites = FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain);
			foreach (VistASite site in vistaSites)
			{
				if (site.DataRetrievalDetails.Values.FirstOrDefault(s => s.JobCalendar != null && s.JobCalendar.Id == schedulerId) != null)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when any Numi entry in the domain uses this calendar; each entry's Calendar is
		/// dereferenced, so every entry must have one.
		/// </summary>
		private bool IsSchedulerUsedByNumi(string schedulerId)
		{
			IList<NumiEntry> numiCalendarEntries = FacadeManager.ConfigurationInterface.GetNumiEntries(loggedUser.Domain);
			foreach (NumiEntry numiEntry in numiCalendarEntries)
			{
				if (numiEntry.Calendar.Id == schedulerId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when any whiteboard report entry in the domain uses this calendar; each entry must
		/// have a Calendar.
		/// </summary>
		private bool IsSchedulerUsedByWhiteboardReport(string schedulerId)
		{
			List<WhiteboardReportConfigEntry> whiteboardReportEntries = FacadeManager.ConfigurationInterface.GetWhiteboardReportEntries(loggedUser.Domain);
			foreach (WhiteboardReportConfigEntry whiteboardReportEntry in whiteboardReportEntries)
			{
				if (whiteboardReportEntry.Calendar.Id == schedulerId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks users in a fixed order (VistA Integration, then Numi, then Whiteboard Report) and
		/// names only the first match. For example, a scheduler used by both Numi and a whiteboard
		/// report gets the Numi message. Null means the scheduler is unused.
		/// </summary>
		private string GetDeleteMessage(string schedulerId)
		{
			const string message = "Cannot delete scheduler beceause is used by {0}.";
			if (IsSchedulerUsedByVistAIntegration(schedulerId))
				return string.Format(message, "VistA Integration");
			if (IsSchedulerUsedByNumi(schedulerId))
				return string.Format(message, "Numi");
			if (IsSchedulerUsedByWhiteboardReport(schedulerId))
				return string.Format(message, "Whiteboard Report");

			return null;
		}

		/// <summary>
		/// Delete confirmation page. If the scheduler is in use, the reason goes into TempData and
		/// the user returns to Schedulers with the same p, so that page shows the same scheduler
		/// along with the message.
		/// </summary>
		[ReadPermissionAuthFilter]
    public ActionResult DeleteScheduler(string p)
    {
			// Prepare data
			string deleteMessage = GetDeleteMessage(QueryStrings["schedulerId"]);
			if (deleteMessage != null)
			{
				TempData[DeleteMessage] = deleteMessage;
				return this.RedirectToAction(act => act.Schedulers(p));
			}

			// The confirmation view only needs the id and name, so this model is built directly
			// rather than through FillSchedulersModel.
			SchedulersViewModel model = new SchedulersViewModel
			{
				CalendarId = QueryStrings["schedulerId"],
				LoggedUser = loggedUser
			};
			// The calendar is loaded only for its display name; without p a null id is passed to
			// GetScheduler.
			JobCalendar calendar = GetScheduler(string.IsNullOrEmpty(p) ? null : model.CalendarId);
			model.CalendarName = calendar.Name;

			return View(model);
		}

		/// <summary>
		/// Performs the delete after confirmation.
		/// </summary>
		[HttpPost, UpdatePermissionAuthFilter]
		public ActionResult DeleteScheduler(SchedulersViewModel model)
		{
			// The usage check is repeated at post time. A scheduler that is in use by then makes
			// the action throw instead of showing the message.
			if (IsSchedulerUsedByVistAIntegration(model.CalendarId) || IsSchedulerUsedByNumi(model.CalendarId) || IsSchedulerUsedByWhiteboardReport(model.CalendarId))
				throw new InvalidOperationException();

			FacadeManager.ConfigurationInterface.DeleteCalendar(model.CalendarId, loggedUser.Domain);
			// After deleting, the scheduler page is shown with no scheduler selected.
			return this.RedirectToAction(act => act.Schedulers((string)null));
		}

		/// <summary>
		/// Converts the posted form into a JobCalendar. Enum names are parsed with Enum.Parse and
		/// times with Convert.ToInt32, so unknown names or non-numeric text throw. For example,
		/// StartHour "08" and StartMinute "30" give a StartTime of 08:30:00.
		/// </summary>
		private JobCalendar ModelToScheduler(SchedulersViewModel model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			JobCalendar calendar = new JobCalendar();
			calendar.Name = model.CalendarName;
			calendar.Id = model.CalendarId;
			calendar.Occurs = (OccurrenceInterval)Enum.Parse(typeof(OccurrenceInterval), model.OccurrenceInterval);
			calendar.Recurs = model.Recurs;
			calendar.StartTime = new System.TimeSpan(Convert.ToInt32(model.StartHour), Convert.ToInt32(model.StartMinute), 0);
			// A single run is stored as EndTime equal to StartTime, with RunInterval and its unit
			// left at their defaults; SchedulerToModel reads that equality back as OccursOnce.
			if (model.OccursOnce)
      {
				calendar.EndTime = calendar.StartTime;
      }
      else
      {
				calendar.EndTime = new System.TimeSpan(Convert.ToInt32(model.EndHour), Convert.ToInt32(model.EndMinute), 0);
				calendar.RunInterval = model.RunInterval;
				calendar.RunIntervalUnit = (RunInterval)Enum.Parse(typeof(RunInterval), model.RunIntervalUnit);
      }


			// Monthly calendars store exactly one RunOnDay. It holds either a weekday with its
			// index (IndexOfWeekday 2 and Weekday "Tuesday" give DayIndex 2, Day Tuesday and the
			// flag set) or just a day-of-month index.
			if(calendar.Occurs == OccurrenceInterval.Monthly)
			{
				RunOnDay runOnDay = new RunOnDay();
				if(model.SpecificDayOfSpecificWeek)
				{
					// Save the day as well in this string
					runOnDay.IsDayOfWeekIndexSpecified = true;
					runOnDay.DayIndex = model.IndexOfWeekday;
					runOnDay.Day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), model.Weekday);
				}
				else
				{
					// Save just the indexOfDayInMonth
					runOnDay.DayIndex = model.IndexOfDayInMonth;
				}
				calendar.RunOnDays = new List<RunOnDay>{ runOnDay };
			}

			// Weekly calendars get one RunOnDay per ticked day; with no day ticked the list is
			// empty. Other intervals leave RunOnDays unset.
			if(calendar.Occurs == OccurrenceInterval.Weekly)
			{
				calendar.RunOnDays = new List<RunOnDay>();
				if(model.MondaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Monday });
				if(model.TuesdaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Tuesday });
				if(model.WednesdaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Wednesday });
				if(model.ThursdaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Thursday });
				if(model.FridaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Friday });
				if(model.SaturdaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Saturday });
				if(model.SundaySelected)
					calendar.RunOnDays.Add(new RunOnDay{ Day = DayOfWeek.Sunday });
			}

			// The posted code is mapped to the vocabulary displayName, resolved as a system time
			// zone, and stored by its Id. Unlike ModelToVistaSite there is no catch, so an
			// unmatched code or unknown id throws here.
			calendar.TimeZoneId = TimeZoneInfo.FindSystemTimeZoneById(FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone).Find(tz => tz.code == model.TimeZone).displayName).Id;

			return calendar;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Maps a stored calendar onto a filled scheduler model. Hours and minutes are formatted as
		/// two digits, for example 8:05 gives "08" and "05", to match the form's options.
		/// </summary>
		private SchedulersViewModel SchedulerToModel(JobCalendar calendar)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			SchedulersViewModel model = FillSchedulersModel(null);

			model.CalendarName = calendar.Name;
			model.CalendarId = calendar.Id;
			model.OccurrenceInterval = calendar.Occurs.ToString("G");
			model.Recurs = calendar.Recurs;
			model.StartHour = calendar.StartTime.Hours.ToString("D2");
			model.StartMinute = calendar.StartTime.Minutes.ToString("D2");
			model.EndHour = calendar.EndTime.Hours.ToString("D2");
			model.EndMinute = calendar.EndTime.Minutes.ToString("D2");

			// Any calendar whose start equals its end is shown as OccursOnce, whatever interval
			// values it holds.
			if(calendar.StartTime == calendar.EndTime)
      {
				model.OccursOnce = true;
      }
      else
      {
				model.RunInterval = calendar.RunInterval;
				model.RunIntervalUnit = calendar.RunIntervalUnit.ToString("G");
      }

			// Only the first RunOnDay is read for monthly calendars, matching the single entry
			// that ModelToScheduler writes.
			if(calendar.Occurs == OccurrenceInterval.Monthly && calendar.RunOnDays != null && calendar.RunOnDays.Count > 0)
			{
				var runOnDay = calendar.RunOnDays[0];
				if (runOnDay.IsDayOfWeekIndexSpecified)
				{
					model.IndexOfWeekday = runOnDay.DayIndex;
					model.Weekday = runOnDay.Day.ToString("G");
					model.SpecificDayOfSpecificWeek = true;
				}
				else
				{
					model.IndexOfDayInMonth = runOnDay.DayIndex;
				}
			}

			// Each weekly RunOnDay sets the flag for its day; duplicates just set the same flag
			// again.
			if(calendar.Occurs == OccurrenceInterval.Weekly && calendar.RunOnDays != null)
			{
				foreach(RunOnDay runOnDay in calendar.RunOnDays)
				{
					if(runOnDay.Day == DayOfWeek.Monday)
						model.MondaySelected = true;
					if(runOnDay.Day == DayOfWeek.Tuesday)
						model.TuesdaySelected = true;
					if(runOnDay.Day == DayOfWeek.Wednesday)
						model.WednesdaySelected = true;
					if(runOnDay.Day == DayOfWeek.Thursday)
						model.ThursdaySelected = true;
					if(runOnDay.Day == DayOfWeek.Friday)
						model.FridaySelected = true;
					if(runOnDay.Day == DayOfWeek.Saturday)
						model.SaturdaySelected = true;
					if(runOnDay.Day == DayOfWeek.Sunday)
						model.SundaySelected = true;
				}
			}

			// Reverse time zone lookup by displayName; a set TimeZoneId without a matching
			// vocabulary entry makes reading .code throw.
			model.TimeZone = calendar.TimeZoneId == null ? null : FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone).Find(tz => tz.displayName == calendar.TimeZoneId).code;

			return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

    /// <summary>
    /// Completes a scheduler model with the calendar list and option lists. A passed model keeps
    /// its posted values; null creates a new one.
    /// </summary>
    private SchedulersViewModel FillSchedulersModel(SchedulersViewModel oldModel)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			var model = oldModel;

      if (null == oldModel)
        model = new SchedulersViewModel();

      model.LoggedUser = loggedUser;

			AntiXssEncoder xss = new AntiXssEncoder();
			model.Calendars = FacadeManager.ConfigurationInterface.GetDefinedCalendars(model.LoggedUser.Domain).OrderBy(jobCal => jobCal.Name).ToList();
			// Calendar names are decoded for display after loading.
			model.Calendars.ForEach(a => a.Name = xss.Decode(a.Name));
			ViewBag.StartIndex = 0;
			ViewBag.EndIndex = model.Calendars.Count - 1;

			model.TimeZoneList = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone);

			// The option lists use the enums' "G" names, which are the exact strings that
			// Enum.Parse in ModelToScheduler expects back.
			model.DaysOfWeek = new List<string> { 
				DayOfWeek.Monday.ToString("G"), 
				DayOfWeek.Tuesday.ToString("G"),
				DayOfWeek.Wednesday.ToString("G"), 
				DayOfWeek.Thursday.ToString("G"),
				DayOfWeek.Friday.ToString("G"), 
				DayOfWeek.Saturday.ToString("G"),
				DayOfWeek.Sunday.ToString("G") 
			};

			model.OccurrenceIntervals = new List<string> {
				OccurrenceInterval.OccursOnce.ToString("G"),
				OccurrenceInterval.Monthly.ToString("G"),
				OccurrenceInterval.Weekly.ToString("G")
			};

			model.RunIntervals = new List<string> {
				RunInterval.Minute.ToString("G"),
				RunInterval.Hour.ToString("G")
			};

			model.RetrievalMethods = new List<string> {
				DataRetrievalMethod.MDWS.ToString("G"),
				DataRetrievalMethod.ODBC.ToString("G")
			};

			// A zero here means the field was never set (the int default), so new forms start at 1
			// for the day index, weekday index and run interval.
			if (model.IndexOfDayInMonth == 0)
				model.IndexOfDayInMonth = 1;

			if (model.IndexOfWeekday == 0)
				model.IndexOfWeekday = 1;

			if (model.RunInterval == 0)
				model.RunInterval = 1;

      return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

    #endregion Schedulers

    #region StudySets

		/// <summary>
		/// GET for the per-data-type retrieval settings page of one site.
		/// </summary>
		[ReadPermissionAuthFilter]
    public ActionResult Categories(string p)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			// Prepare location

			var vistaSiteId = string.IsNullOrEmpty(p) ? null : QueryStrings["vistaSiteId"];
			// The dataType value is split into words by SplitCamelCase and then has its spaces
			// removed before parsing; for example, "WardLocation" becomes "Ward Location" and then
			// "WardLocation" again. Without p the type is None.
			VistaDataType dataType = string.IsNullOrEmpty(p) ? VistaDataType.None : (VistaDataType)Enum.Parse(typeof(VistaDataType), SplitCamelCase(QueryStrings["dataType"]).Replace(" ", ""));
	
			var model = GetCategoriesModel(vistaSiteId, dataType.ToString("G"));

      return View(model);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// One form with several submit buttons: the branch is chosen by which button property is
		/// non-null. InvisibleButton reloads the page for a new selection, SaveButton and
		/// RemoveButton change the site's settings, and RunButton starts an on-demand fetch.
		/// </summary>
		[UpdatePermissionAuthFilter, HttpPost]
		public ActionResult Categories(CategoriesViewModel model)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			//If studyset combo is emptey, set it to "None". "None" is used to get the default model
			if (model.SelectedDataType == null)
				model.SelectedDataType = VistaDataType.None.ToString("G");

			var vistaDataType = VistaDataType.None;

			var newModel = new CategoriesViewModel();
			if (model.InvisibleButton != null)
      {
				// Switching site or type is done as a redirect, so the GET rebuilds the page for
				// the chosen pair; the display name is turned back into the enum name by removing
				// spaces.
				return this.RedirectToAction(act => act.Categories(EncryptQueryString(new[] { "vistaSiteId", "dataType" }, new[] { model.VistaSiteId, ((VistaDataType)Enum.Parse(
					typeof(VistaDataType), model.SelectedDataType.Replace(" ", ""))).ToString("G")
					}, loggedUser.Salt)));	
      }
			else
			{
				// FillCategoriesModel reuses the posted model, so newModel and model are the same
				// object with fresh lists.
				newModel = FillCategoriesModel(model);
				if (model.SaveButton != null || model.RemoveButton != null)
				{
					var vistaSite = GetVistaSite(model.VistaSiteId);
					
					// A type name that does not parse re-renders the page without saving anything.
					if (!Enum.TryParse<VistaDataType>(model.SelectedDataType.Replace(" ", ""), out vistaDataType))
						return View(newModel);

					// With type None nothing is saved; control falls through to the run check
					// below.
					if (vistaDataType != VistaDataType.None)
          {
            if (model.SaveButton != null)
					  {
						  DataRetrieval studySetDetail = null;
						  // An existing entry for this type is updated in place; otherwise a new
						  // one is added to the site's dictionary.
						  if (vistaSite.DataRetrievalDetails.ContainsKey(vistaDataType))
							  studySetDetail = vistaSite.DataRetrievalDetails[vistaDataType];
						  else
						  {
							  studySetDetail = new DataRetrieval();
							  vistaSite.DataRetrievalDetails.Add(vistaDataType, studySetDetail);
						  }

						  studySetDetail.DataRetrievalMethod = (DataRetrievalMethod)Enum.Parse(typeof(DataRetrievalMethod), model.RetrievalMethod);

						  // ADT HL7 check
						  if (vistaDataType == VistaDataType.ADT)
							  studySetDetail.IsHL7Enabled = model.HL7Checked;

						  // The scheduler is replaced only when one is chosen, so an empty
						  // selection keeps the previous calendar.
						  if (!String.IsNullOrEmpty(model.SelectedSchedulerId))
							  studySetDetail.JobCalendar = GetScheduler(model.SelectedSchedulerId);

					  }
            else if (model.RemoveButton != null)
            {
              vistaSite.DataRetrievalDetails.Remove(vistaDataType);
            }

					  // The whole site, including all its retrieval entries, is saved; the
					  // redirect then reloads the same site and type.
					  FacadeManager.ConfigurationInterface.SaveVistASite(vistaSite, loggedUser.Domain);
            return this.RedirectToAction(act => act.Categories(EncryptQueryString(new[] { "vistaSiteId", "dataType" }, new[] { model.VistaSiteId,
                vistaDataType.ToString("G") }, loggedUser.Salt)));	
				  }
				}
				
				// The on-demand run uses the method chosen for the run itself, which is separate
				// from the saved RetrievalMethod.
				if(model.RunButton != null)
				{
					try
					{
						if(ModelState.IsValid)
						{
							// RetrievalMethodRun is matched case-insensitively to MDWS or ODBC.
							// Any other text leaves method null, and method.Value then throws
							// InvalidOperationException, which the catch below does not handle.
							DataRetrievalMethod? method = null;
							if (model.RetrievalMethodRun.Equals(DataRetrievalMethod.MDWS.ToString(), StringComparison.InvariantCultureIgnoreCase))
								method = DataRetrievalMethod.MDWS;
							else if (model.RetrievalMethodRun.Equals(DataRetrievalMethod.ODBC.ToString(), StringComparison.InvariantCultureIgnoreCase))
								method = DataRetrievalMethod.ODBC;

							var vistaSite = GetVistaSite(model.VistaSiteId);
							// The ticked data types are combined into one flags value.
							var dataTypes = GetCheckedDataTypes(model);

							// Init RunOnDemandStartDate & EndDate
							var startDate = model.StartDateTime + new System.TimeSpan(Convert.ToInt32(model.StartHour), Convert.ToInt32(model.StartMinute), 0);
							var endDate = model.EndDateTime + new System.TimeSpan(Convert.ToInt32(model.EndHour), Convert.ToInt32(model.EndMinute), 0);

							FacadeManager.VistAIntegrationInterface.RunOnDemand(vistaSite, dataTypes, startDate, endDate, method.Value);
							newModel.RunOnDemandResult = string.Format("Fetch operation started successfully at: {0} for VistA Site: {1} - {2}, Data Types: {3}, Start Time: {4}, End Time: {5}. Go to the Audit page to watch the progress.",
								DateTime.Now, !String.IsNullOrEmpty(vistaSite.Name) ? vistaSite.Name : String.Empty, !String.IsNullOrEmpty(vistaSite.Number) ? vistaSite.Number : String.Empty, dataTypes, startDate, endDate);
						}
					}
					catch (FaultException<VistAException> e)
					{
						// A VistA fault from the facade shows its message on the page instead of
						// failing the request.
						newModel.RunOnDemandResult = e.Detail.ErrorMessage;
					}
				}

			}
			return View(newModel);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Redirects to the Categories GET for the posted site and type; GetDataType lets an
		/// unparsable type fall back rather than throw.
		/// </summary>
		public ActionResult CategoriesRun(CategoriesViewModel model)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			return this.RedirectToAction(act => act.Categories(
				EncryptQueryString(new[] { "vistaSiteId", "dataType" }, new[] { model.VistaSiteId, GetDataType(model.SelectedDataType).ToString("G")
					}, loggedUser.Salt)));	
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Each ticked checkbox ORs its flag into one integer; for example, Patient and ADT ticked
		/// give the bitwise union of those two values. With nothing ticked the result is 0.
		/// </summary>
		private VistaDataType GetCheckedDataTypes(CategoriesViewModel model)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      int dataTypes = 0;

			if (model.RetrieveHospitalLocation)
				dataTypes |= (int)VistaDataType.HospitalLocation;
			if (model.RetrievePatient)
				dataTypes |= (int)VistaDataType.Patient;
			if (model.RetrieveRoomBed)
				dataTypes |= (int)VistaDataType.RoomBed;
			if (model.RetrieveWardLocation)
				dataTypes |= (int)VistaDataType.WardLocation;
			if (model.RetrieveOrderableItem)
				dataTypes |= (int)VistaDataType.OrderableItem;
			if (model.RetrieveSpecialty)
				dataTypes |= (int)VistaDataType.Specialty;
			if (model.RetrieveTreatingSpecialty)
				dataTypes |= (int)VistaDataType.TreatingSpecialty;
			if (model.RetrieveFacilityMovementType)
				dataTypes |= (int)VistaDataType.FacilityMovementType;
			if (model.RetrieveADT)
				dataTypes |= (int)VistaDataType.ADT;
			if (model.RetrieveMedicalCenterDivision)
				dataTypes |= (int)VistaDataType.MedicalCenterDivision;
			if (model.RetrieveWaitingList)
				dataTypes |= (int)VistaDataType.WaitingList;

			return (VistaDataType)dataTypes;
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		private CategoriesViewModel GetCategoriesModel(string vistaSiteId, string dataTypeString)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      // Convenience overload that builds the model from scratch.
      return GetCategoriesModel(vistaSiteId, dataTypeString, null);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Builds the full Categories page model for one site and type. When no site id is given,
		/// the first site of the sorted list is used, or null when there are no sites.
		/// </summary>
		private CategoriesViewModel GetCategoriesModel(string vistaSiteId, string dataTypeString, CategoriesViewModel oldModel)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			// Fill the model
			CategoriesViewModel model = FillCategoriesModel(oldModel);

			// prepare location 

			VistaDataType dataType = (VistaDataType)Enum.Parse(typeof(VistaDataType), dataTypeString.Replace(" ", ""));
			if (vistaSiteId == null)
			{
				vistaSiteId = model.VistaSites.FirstOrDefault() == null ? null : model.VistaSites.FirstOrDefault().Id;
			}
			
			var vistaSite = GetVistaSite(vistaSiteId);

			// set selected vista site
			model.VistaSiteId = vistaSiteId;
			model.SelectedVistaSite = vistaSite;

			// None shows an empty type selection and loads no retrieval settings.
			if (dataType == VistaDataType.None)
			{
				model.SelectedDataType = string.Empty;
			}
      else
      {
        model.SelectedDataType = SplitCamelCase(dataType.ToString("G"));
        // Settings are shown only when the site has an entry for the type and that entry's method
        // is not None; otherwise the form fields keep their defaults.
        if ( vistaSite.DataRetrievalDetails != null && vistaSite.DataRetrievalDetails.ContainsKey(dataType) && vistaSite.DataRetrievalDetails[dataType].DataRetrievalMethod != DataRetrievalMethod.None)
        {
          model.RetrievalMethod = vistaSite.DataRetrievalDetails[dataType].DataRetrievalMethod.ToString("G");
          model.HL7Checked = vistaSite.DataRetrievalDetails[dataType].IsHL7Enabled;
          if ( vistaSite.DataRetrievalDetails[dataType].JobCalendar != null && vistaSite.DataRetrievalDetails[dataType].JobCalendar.Id != null)
          {
            model.SelectedSchedulerId = vistaSite.DataRetrievalDetails[dataType].JobCalendar.Id;
          }
        }
      }

      // The on-demand range always starts at the current local time on each page build.
      model.StartDateTime = DateTime.Now;
      model.EndDateTime = DateTime.Now;

      ViewBag.CategoriesSelectedBackgroundColor = App_GlobalResource.Strings.AnchorBackgroundColor;

			return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Refreshes the Categories lists. Each configured site gets its entity number appended the
		/// same way as in FillSitesModel, and the same matching requirement applies.
		/// </summary>
		private CategoriesViewModel FillCategoriesModel(CategoriesViewModel oldModel)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			// Fill the model
			var model = oldModel;

			if (null == oldModel)
				model = new CategoriesViewModel();

      if (model.RunOnDemandResult == null)
          model.RunOnDemandResult = string.Empty;

			model.LoggedUser = loggedUser;

			List<TORSATRA.Facade.Data.VistaSite> vistaEntities = FacadeManager.EntityInterface.GetVistaSites().ToList();

			model.VistaSites = FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain).OrderBy(vistaSite => vistaSite.Name).ToList();
			TORSATRA.Facade.Data.VistaSite v = null;
			foreach (var vs in model.VistaSites)
			{
				v = vistaEntities.Where(a => a.Id.extension.Equals(vs.Id, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
				vs.Name = vs.Name + " - " + v.Number;
			}
			model.Calendars = FacadeManager.ConfigurationInterface.GetDefinedCalendars(loggedUser.Domain).OrderBy(jobCal => jobCal.Name).ToList();
			// Every DataRetrievalMethod value is offered, unselected, while the on-demand list
			// below offers only MDWS and ODBC.
			model.RetrievalMethods = new List<DataRetrievalMethod>((DataRetrievalMethod[]) Enum.GetValues(typeof (DataRetrievalMethod)))
				.Select(drm => new SelectableEnum<DataRetrievalMethod>(drm, false)).ToList();

			model.OnDemandRetrievalMethods = new List<string> {
				DataRetrievalMethod.MDWS.ToString("G"),
				DataRetrievalMethod.ODBC.ToString("G")
			};
			// A posted selected site is replaced by the freshly loaded one with the same Id; First
			// throws if that site is no longer configured.
			if (oldModel != null && oldModel.SelectedVistaSite != null)
				model.SelectedVistaSite = model.VistaSites.First(s => s.Id == oldModel.SelectedVistaSite.Id);

			ViewBag.CategoriesSelectedBackgroundColor = App_GlobalResource.Strings.AnchorBackgroundColor;

			return model;

    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Parses a display name after removing spaces. On failure TryParse sets the out value to
		/// the enum's zero value, not to the None assigned first.
		/// </summary>
		private VistaDataType GetDataType(string dataType)
		{
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			VistaDataType xxx = VistaDataType.None;
			Enum.TryParse<VistaDataType>(dataType.Replace(" ", ""), out xxx);
			return xxx;
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		#endregion StudySets
		#region Audit

		/// <summary>
		/// First audit page: filters default to LastOccurrence with no log entries.
		/// </summary>
		[ReadPermissionAuthFilter]
    public ActionResult Audit()
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      return View(FillAuditModel(null));
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		/// <summary>
		/// Handles the audit form's filter and paging buttons. FillAuditModel returns the posted
		/// model itself, so model and newModel are the same object and date changes on one show up
		/// on the other.
		/// </summary>
		[HttpPost,ReadPermissionAuthFilter]
		public ActionResult Audit(AuditViewModel model)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
      AuditViewModel newModel = FillAuditModel(model);
      Dictionary<string, string> vistaTimeZones = new Dictionary<string, string>();

			if (model.FilterButton != null)
			{
				DateTime startDate, endDate;
				// A new filter always starts from page 1.
				newModel.CurrentPage = 1;
				if (model.SelectedPeriod != App_GlobalResource.Strings.SpecifyPeriod)
				{
					// Preset periods run to the next UTC midnight: Today starts at today's UTC
					// midnight, LastWeek 7 days earlier, LastMonth one calendar month earlier.
					// LastOccurrence keeps the local-day start that FillAuditModel set.
					model.EndDateTime = DateTime.UtcNow.Date.AddDays(1);
					if (model.SelectedPeriod == App_GlobalResource.Strings.Today)
					{
						model.StartDateTime = DateTime.UtcNow.Date;
					}
					else if (model.SelectedPeriod == App_GlobalResource.Strings.LastWeek)
					{
						model.StartDateTime = DateTime.UtcNow.Date - TimeSpan.FromDays(7);
					}
					else if (model.SelectedPeriod == App_GlobalResource.Strings.LastMonth)
					{
						model.StartDateTime = DateTime.UtcNow.Date.AddMonths(-1);
					}
					startDate = model.StartDateTime;
					endDate = model.EndDateTime;
				}
				else
				{
					// A custom period combines each posted date with its hour, minute and second
					// drop-downs.
					startDate = GetDate(newModel.StartDateTime, newModel.HourStartDateSelected, newModel.MinuteStartDateSelected, newModel.SecondStartDateSelected);
					endDate = GetDate(newModel.EndDateTime, newModel.HourEndDateSelected, newModel.MinuteEndDateSelected, newModel.SecondEndDateSelected);
				}
				// To pass model valid state validations
				ModelState.Remove("PreviousFilterVistaSiteId");
				// MVC HTML helpers prefer ModelState values over model properties, so without
				// these removals the hidden fields would render the posted previous-filter values
				// instead of the ones set below.
				ModelState.Remove("PreviousFilterRetrievalMethod");
				ModelState.Remove("PreviousFilterDataType");
				ModelState.Remove("PreviousFilterSelectedStatus");
				ModelState.Remove("PreviousFilterStartDateTimeString");
				ModelState.Remove("PreviousFilterEndDateTimeString");
				ModelState.Remove("PreviousFilterSelectedPeriod");

				// Save filter settings
				List<string> vistaIds = model.VistaSites.FindAll(site => site.IsSelected).Select(site => site.Id).ToList();
				// With two sites the result is "a,b", with no leading comma; with none it is empty.
				newModel.PreviousFilterVistaSiteId = string.Join(",", vistaIds);
				var selectedRM = model.RetrievalMethods.FindAll(method => method.IsSelected);
				// Aggregate starts with a leading comma; for example, MDWS and ODBC give
				// ",MDWS,ODBC". The paging branch splits with RemoveEmptyEntries, which drops the
				// empty first piece.
				newModel.PreviousFilterRetrievalMethod = selectedRM.Aggregate("", (methods, next) => methods + "," + next.EntityName);
				var selectedDT = model.DataTypes.FindAll(dt => dt.IsSelected);
				newModel.PreviousFilterDataType = selectedDT.Aggregate("", (types, next) => types + "," + next.EntityName);
				// The "G" format uses the current culture, and the paging branch reads these back
				// with DateTime.Parse, so both requests must run under the same culture.
				newModel.PreviousFilterStartDateTimeString = string.Format("{0:G}", startDate);
				newModel.PreviousFilterEndDateTimeString = string.Format("{0:G}", endDate);
				newModel.PreviousFilterSelectedPeriod = model.SelectedPeriod;
				// Time zone codes are collected only for the selected sites.
				vistaTimeZones = GetVistaTimeZone(vistaIds);

				newModel.LogEntries = GetLogEntries(vistaIds.ToList(), selectedRM.Select(sel => sel.EnumValue).ToList(), selectedDT.Select(sel => sel.EnumValue).ToList(),
					startDate, endDate,
					newModel.Status.Where(s => s.IsSelected).Select(s => s.EnumValue).ToList(), new PagingContext() { PageNumber = 1, PageSize = model.PageSize },
          model.SelectedPeriod == App_GlobalResource.Strings.LastOccurrence, vistaTimeZones); 
			}

			// Paging forward and backward - need some special care here
			if (model.OtherPageButton != null)
			{
				// Paging rebuilds the filter from the stored previous-filter strings, not from the
				// current checkboxes, and ticks those items again so the page shows the filter
				// that produced the results.
				List<string> ids = new List<string>();
				List<DataRetrievalMethod> rms = new List<DataRetrievalMethod>();
				List<VistaDataType> dts = new List<VistaDataType>();

        if (!string.IsNullOrEmpty(newModel.PreviousFilterVistaSiteId ))
        {
          foreach(string siteId in newModel.PreviousFilterVistaSiteId.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				  {
					  // Every stored id or name must still exist in its list; Find otherwise
					  // returns null and setting IsSelected throws.
					  newModel.VistaSites.Find(site => site.Id == siteId).IsSelected = true;
					  ids.Add(siteId);
				  }
        }
        if (!string.IsNullOrEmpty(newModel.PreviousFilterRetrievalMethod))
        {
          foreach(string rm in newModel.PreviousFilterRetrievalMethod.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				  {
					  newModel.RetrievalMethods.Find(method => method.EntityName == rm).IsSelected = true;
					  rms.Add((DataRetrievalMethod)Enum.Parse(typeof(DataRetrievalMethod), rm));
				  }
        }
        if (!string.IsNullOrEmpty(newModel.PreviousFilterDataType))
        {
          foreach(string dt in newModel.PreviousFilterDataType.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				  {
					  newModel.DataTypes.Find(type => type.EntityName == dt).IsSelected = true;
					  dts.Add((VistaDataType)Enum.Parse(typeof(VistaDataType), dt));
				  }
        }

				vistaTimeZones = GetVistaTimeZone(ids);
				newModel.StartDateTime = DateTime.Parse(model.PreviousFilterStartDateTimeString);
				newModel.EndDateTime = DateTime.Parse(model.PreviousFilterEndDateTimeString);
				newModel.SelectedPeriod = model.PreviousFilterSelectedPeriod;

				// The page number comes from the posted CurrentPage; the status selection is the
				// one posted with this request.
				newModel.LogEntries = GetLogEntries(ids, rms, dts, newModel.StartDateTime, newModel.EndDateTime,
					newModel.Status.Where(s => s.IsSelected).Select(s => s.EnumValue).ToList(), new PagingContext() { PageNumber = model.CurrentPage, PageSize = model.PageSize },
          model.SelectedPeriod == App_GlobalResource.Strings.LastOccurrence, vistaTimeZones);
			}

			return View(newModel);
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
		}

		/// <summary>
		/// Keeps only the date part and sets the time from the three strings; for example, "13",
		/// "05", "09" give 13:05:09 on that date. Convert.ToInt32 turns null into 0, and
		/// out-of-range values make the DateTime constructor throw.
		/// </summary>
		private DateTime GetDate(DateTime dateTime, string hour, string minutes, string seconds)
		{
			return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, Convert.ToInt32(hour), Convert.ToInt32(minutes), Convert.ToInt32(seconds));
		}

		/// <summary>
		/// Maps each lower-cased site id to its time zone code; repeated ids are handled once.
		/// Sites not found by exact Id, without a time zone, or with no vocabulary match are left
		/// out.
		/// </summary>
		private Dictionary<string, string> GetVistaTimeZone(List<string> siteIds)
		{
			Dictionary<string, string> retValues = new Dictionary<string, string>();
			List<CD> timeZones = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone);
			var vistaSites = FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain);
			if (vistaSites == null || vistaSites.Count == 0)
				return retValues;

			foreach (var id in siteIds)
			{
				if (!retValues.ContainsKey(id.ToLower()))
				{
					var vs = vistaSites.Where(a => a.Id == id).FirstOrDefault();
					if (vs != null)
					{
						if (vs.TimeZone != null)
						{
							var timeZone = timeZones.Where(a => a.displayName.Equals(vs.TimeZone.Id, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
							if (timeZone != null)
							{
								retValues.Add(id.ToLower(), timeZone.code);
							}
						}
					}
				}
			}
			return retValues;
		}

		/// <summary>
		/// Filters the log through the facade and maps each record with GetLogModel using the site
		/// time zones. For last-occurrence queries, rows still waiting for a retry get an empty end
		/// date.
		/// </summary>
		private IList<JobLogModel> GetLogEntries(IList<string> vistaIds, IList<DataRetrievalMethod> retrievalMethods, IList<VistaDataType> dataTypes,
			DateTime startDate, DateTime? endDate, IList<JobStatus> status, PagingContext pagingContext, bool isLastOccurrence, 
      Dictionary<string, string> vistaTimeZones)
		{
      IList<JobLogModel> retValues = FacadeManager.VistAIntegrationInterface.FilterLogData(vistaIds, retrievalMethods, dataTypes, startDate, endDate, 
				status, pagingContext, isLastOccurrence).Select(info => GetLogModel(info, vistaTimeZones)).ToList();
			if (isLastOccurrence)
			{
				retValues.Where(a => a.Status == JobStatus.FailedRetryScheduled.ToString("G")).ForEach(c => c.EndDate = string.Empty);
			}

			return retValues;
		}

    /// <summary>
    /// Completes an audit model. The site, method and type lists and the default period are built
    /// only when no model is passed, so a posted model keeps its selections. Each site's EntityName
    /// gets its entity number appended, which requires every configured site to have an entity.
    /// </summary>
    private AuditViewModel FillAuditModel(AuditViewModel oldModel)
    {
      DateTime start = DateTime.UtcNow;
      if (IWTrace.IsEntryEnabled)
        IWTrace.Entry(MethodBase.GetCurrentMethod(), start);
      try
    {
			var model = oldModel;

			if (null == oldModel)
			{
				model = new AuditViewModel();

				model.VistaSites = FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain).Select(vs => new SelectableSite(vs, false))
          .OrderBy(ss => ss.EntityName).ToList();

				List<TORSATRA.Facade.Data.VistaSite> vistaEntities = FacadeManager.EntityInterface.GetVistaSites().ToList();
				TORSATRA.Facade.Data.VistaSite v = null;
				foreach (var vs in model.VistaSites)
				{
					v = vistaEntities.Where(a => a.Id.extension.Equals(vs.Id, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
					vs.EntityName = vs.EntityName + " - " + v.Number;
				}

        model.RetrievalMethods = GetRetrievalMethods();
        model.DataTypes = GetDataTypesList();

        model.SelectedPeriod = App_GlobalResource.Strings.LastOccurrence;
        model.LogEntries = new List<JobLogModel>();
			}

			// Except for a custom period, the dates are reset on every call to local today through
			// tomorrow.
			if (model.SelectedPeriod != App_GlobalResource.Strings.SpecifyPeriod)
			{
				model.StartDateTime = DateTime.Now.Date;
				model.EndDateTime = DateTime.Now.Date.AddDays(1);
			}

			model.LoggedUser = loggedUser;
      
      // A posted status list is kept, so its selection survives; only a missing list is rebuilt.
      if (model.Status == null)
        model.Status = GetJobStatus();

			// Page size comes from the domain configuration on every request; a zero page is
			// treated as page 1.
			model.PageSize = FacadeManager.ConfigurationInterface.GetRecordsNumberPerPage(model.LoggedUser.Domain);
			if (model.CurrentPage == 0)
				model.CurrentPage = 1;

      ViewBag.AuditSelectedBackgroundColor = App_GlobalResource.Strings.AnchorBackgroundColor;

      return model;
    }
    finally
    {
      if (IWTrace.IsExitEnabled)
        IWTrace.Exit(MethodBase.GetCurrentMethod(), DateTime.UtcNow, start);
    }
    }

		#endregion

		#endregion Methods
	}
}
