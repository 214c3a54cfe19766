/*
 * Base controller for the web application's controllers. It loads the signed-in user, maps action
 * exceptions to pages, guards POST requests with a salted anti-forgery check, and provides shared
 * helpers. LoggedUserFilter runs before each action: it loads the user profile into loggedUser,
 * decodes the facility name into ViewBag, and decrypts an encrypted "?p=" query string into
 * QueryStrings using the user's salt. ValidateAntiForgeryTokenWrapper is an authorization filter,
 * so it runs before the action filters. It loads the profile itself if needed and checks the
 * cookie and form tokens that AntiForgeryToken wrote with the same salt. Action exceptions go to
 * the login redirect or, through the OnException chain, to the Exception or Unauthorized pages.
 * The remaining helpers cover facility time zones, encrypted query strings, sister sites, waiting
 * lists, job log models and numeric sorting.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Collections;
using TORSATRA.Facade;
using TORSATRA.Facade.Data;
using TORSATRA.Facade.Data.Util;
using TORSATRA.Facade.Fault;
using TORSATRA.FaultContracts;
using TORSATRA.Web.Controllers.Shared;
using TORSATRA.Web.Models.Shared;
using TORSATRA.VistaIntegration.FacadeContracts;
using TORSATRA.VistaIntegration.FacadeContracts.Admin;
using TORSATRA.Utils;
using TORSATRA.Utils.Properties;
using MinoTia.HL7.ITS;
using MinoTia.Tracing;
using TORSATRA.Web.Models;
using TORSATRA.ServicesWrapper.Security;
using TORSATRA.ServicesWrapper.EIS;
using System.Web.Script.Serialization;

namespace TORSATRA.Web.Controllers
{
    /// <summary>
    /// Both attributes apply to every controller derived from this class. On each POST the token
    /// wrapper authorizes first, and then LoggedUserFilter runs before the action executes.
    /// </summary>
    [ValidateAntiForgeryTokenWrapper(HttpVerbs.Post)]
    [BaseController.LoggedUserFilter]
    public class BaseController : Controller
    {
        /// <summary>
        /// Set on each request by LoggedUserFilter, or earlier by the anti-forgery wrapper.
        /// RedirectLogin sets it back to null. It stays null when no profile is returned. Its Salt
        /// is the key for encrypted query strings and the value that form tokens must carry.
        /// </summary>
        protected User loggedUser;
        /// <summary>
        /// Holds the names and values decrypted from the "p" parameter. It stays null when no user
        /// profile was loaded, and it is an empty dictionary when the URL has no "?p=".
        /// UpdateQueryStrings replaces it with another decrypted set.
        /// </summary>
        protected Dictionary<string, string> QueryStrings;

        /// <summary>
        /// An action filter placed on BaseController itself. Its OnActionExecuting runs for each
        /// action of every derived controller and fills the per-request user state that the other
        /// members read.
        /// </summary>
        public class LoggedUserFilterAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {
                var controller = filterContext.Controller as BaseController; // if it is a null reference then the someone has inherited from the controller and not from the base controller
                if (controller != null)
                {
                    // The profile is fetched fresh for every action, so loggedUser never carries
                    // over from an earlier request.
                    controller.loggedUser = FacadeManager.UserInterface.GetProfile();
                    if (controller.loggedUser != null)
                    {
                        AntiXssEncoder antiXssEncoder = new AntiXssEncoder();
                        // This is a chained assignment. The decoded name is written back into
                        // loggedUser.Facility.Name and also copied to ViewBag, so later code in
                        // the same request sees the decoded text.
                        controller.ViewBag.FacilityName = controller.loggedUser.Facility.Name = antiXssEncoder.Decode(controller.loggedUser.Facility.Name);
                        controller.ViewBag.FacilityCode = controller.loggedUser.Facility.Code;
                        // This runs only when a profile exists, because decryption needs
                        // loggedUser.Salt.
                        controller.QueryStrings = GetControllerActionParameters(controller);
                    }
                }

                // The base call is made in every case, including when the controller is not a
                // BaseController or no user was found.
                base.OnActionExecuting(filterContext);
            }


            private Dictionary<string, string> GetControllerActionParameters(BaseController controller)
            {
                Dictionary<string, string> queryParams = new Dictionary<string, string>();
                // The whole URL is searched, so "?p=" must be the first parameter. For example, a
                // URL ending in "Edit?p=XYZ" becomes "p=XYZ" after the '?', and Substring(2)
                // passes "XYZ" to decryption.
                string queryString = controller.Request.Url.ToString();
                // Only the encrypted "?p=" form is decrypted; plain parameters are left to model binding.
                if (queryString.Contains("?p="))
                {
                    queryString = queryString.Substring(queryString.IndexOf('?') + 1);
                    queryParams = DecryptQueryString(queryString.Substring(2), controller.loggedUser.Salt);
                }
                return queryParams;
            }

            /// <summary>The parameters that EncryptQueryString put into p.</summary>
            internal static Dictionary<string, string> DecryptQueryString(string p, string salt)
            {
                // Decrypts p with the salt, splits the plain text on '&', and then splits each
                // pair at its first '='. For example, "id=5&ward=A@amp;B" yields id = "5" and ward
                // = "A&B". A repeated name makes Dictionary.Add throw. A pair without '=' makes
                // IndexOf return -1, and Substring then throws.
                Dictionary<string, string> queryParams = new Dictionary<string, string>();
                string queryString = CustomEncryption.Decrypt(p, salt);
                string[] paramValues = queryString.Split('&');
                string kvString;
                foreach (string param in paramValues)
                {
                    // "@amp;" is turned back into '&' only after the split. An ampersand inside a
                    // value therefore never breaks a pair.
                    kvString = param.Replace("@amp;", "&");
                    // Splitting at the first '=' lets a value itself contain '='.
                    queryParams.Add(kvString.Substring(0, kvString.IndexOf('=')), kvString.Substring(kvString.IndexOf('=') + 1));
                }
                return queryParams;
            }
        }

        /// <summary>
        /// Reads the parameters of an encrypted p into QueryStrings, as the filter does for "?p=".
        /// </summary>
        protected void UpdateQueryStrings(string p)
        {
            // Needs loggedUser to be set. It uses the same salt and parsing as the filter's "?p="
            // handling, but takes the encrypted text directly.
            QueryStrings = LoggedUserFilterAttribute.DecryptQueryString(p, loggedUser.Salt);
        }

        /// <summary>
        /// Sealed so that derived controllers customise the handling through the virtual
        /// OnException(Exception) overload instead. Session-critical exceptions only trigger the
        /// login redirect and are not marked handled. Any other exception is handled whenever the
        /// overload returns a result.
        /// </summary>
        protected sealed override void OnException(ExceptionContext filterContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                base.OnException(filterContext);
                // SecurityNegotiationException and UserProfileEmptyException mean the session
                // can't continue, so they skip the error page.
                if (IsSessionCriticalException(filterContext.Exception))
                {
                    RedirectLogin(filterContext.HttpContext);
                    return;
                }

                // A null result leaves ExceptionHandled false, so the framework's normal error
                // handling continues.
                var exception = OnException(filterContext.Exception);
                if (exception != null)
                {
                    filterContext.Result = exception;
                    filterContext.ExceptionHandled = true;
                }
            }
        }

        /// <summary>
        /// Instance shortcut for an action that passes the current request's context.
        /// </summary>
        internal ActionResult UnauthorizedUrlRequestResult()
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
                return UnauthorizedUrlRequestResult(HttpContext);
        }

        /// <summary>
        /// Everything from the first '?' onward is dropped, so the message shows only the page
        /// address and none of the parameters, encrypted or not. With no '?', IndexOf returns -1
        /// and the URL is used whole.
        /// </summary>
        public static ActionResult UnauthorizedUrlRequestResult(HttpContextBase context)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                string url = context.Request.Url.ToString();
                int cutPosition = url.IndexOf('?');
                if (cutPosition >= 0)
                    url = url.Substring(0, cutPosition);
                var message = String.Format(App_GlobalResource.Strings.ForbiddenPageContent, url);

                // A short-lived UnauthorizedController only builds the result. The result is
                // returned while the using block disposes the controller.
                using (var controller = new UnauthorizedController())
                {
                    return controller.PermissionAuth(message);
                }
            }
        }

        /// <summary>
        /// Builds the same Unauthorized page as above, with the facility name placed into the
        /// write-attempt message.
        /// </summary>
        public static ActionResult UnauthorizedWriteRequestResult(string facilityName)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                var message = String.Format(App_GlobalResource.Strings.ForbiddenWriteAttempt, facilityName);

                using (var controller = new UnauthorizedController())
                {
                    return controller.PermissionAuth(message);
                }
            }
        }

        /// <summary>
        /// Current UTC time shown as the facility's wall-clock time. Every read goes through
        /// GetProfile and the facility time-zone lookup.
        /// </summary>
        public static DateTime DateTimeNowOnCurrentFacility
        {
            get
            {
                Tracer.EnterMethod();
   
                using (Tracer.AutoTracer())
                {
                    return ConvertDateTimeForCurrentFacility(DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// TimeZoneInfo.ConvertTime reads datetime.Kind. A Utc or Local value is converted from
        /// that zone, and an Unspecified value is treated as local server time.
        /// </summary>
        public static DateTime ConvertDateTimeForCurrentFacility(DateTime datetime)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                return TimeZoneInfo.ConvertTime(datetime, TimeZoneInfoOnCurrentFacility);
            }
        }

        /// <summary>
        /// Static, so it reads the facility from the facade profile rather than from loggedUser.
        /// That makes it usable from the static helpers above.
        /// </summary>
        public static TimeZoneInfo TimeZoneInfoOnCurrentFacility
        {
            get
            {
                Tracer.EnterMethod();
                using (Tracer.AutoTracer())
                {
                    var currentFacilityId = FacadeManager.UserInterface.GetProfile().Facility.Id;
                    return FacadeUtil.GetFacilityTimeZoneInfo(currentFacilityId);
                }
            }
        }

        /// <summary>
        /// Needs loggedUser. It returns the facility's time-zone code, or an empty string when the
        /// settings or their time zone are missing.
        /// </summary>
        public string GetFacilityTimeZone()
        {
            FacilitySettings facilitySettings = FacadeManager.ConfigurationInterface.GetFacilitySettings(loggedUser.Facility.Id);

            if(facilitySettings != null && facilitySettings.FacilitySiteTimeZone != null)
            {
                return facilitySettings.FacilitySiteTimeZone.code;
            }
            return string.Empty;
 
        }
        /// <summary>
        /// The facility's current offset from UTC in minutes, as text. For example, a zone five
        /// hours behind UTC gives "-300", and a zone five and a half hours ahead gives "330". The
        /// value depends on daylight saving at the moment it is read.
        /// </summary>
        public static string RepTimeZoneMinutesOffset
        {
            get
            {
                Tracer.EnterMethod();
                TimeSpan currentFacilityTimeZoneOffset;
                string offsetMinutesString;

                using (Tracer.AutoTracer())
                {
                    //get utcNow
                    var utcNow = DateTime.UtcNow;
                    //get time now using facility time zone
                    var timeNow = TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZoneInfoOnCurrentFacility);

                    //get facility time zone offset
                    currentFacilityTimeZoneOffset = timeNow.Subtract(utcNow);

                    // TotalMinutes is whole for these offsets, so the text holds no fraction.
                    offsetMinutesString = currentFacilityTimeZoneOffset.TotalMinutes.ToString();
                }

                return offsetMinutesString;

            }
        }
        /// <summary>
        /// The profile is fetched here only to detect an empty one, and the returned value is
        /// discarded. Setting Result stops the action from running, and RedirectLogin then writes
        /// the redirect straight to the response.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                try
                {
                    FacadeManager.UserInterface.GetProfile();
                }
                catch (UserProfileEmptyException)
                {
                    filterContext.Result = new EmptyResult();
                    RedirectLogin(filterContext.HttpContext);
                    return;
                }
                base.OnActionExecuting(filterContext);
            }
        }

        /// <summary>
        /// Exceptions thrown by an action arrive here in filterContext.Exception. When the
        /// exception is null, OnException returns null and the OnCustomActionExecuted hook runs.
        /// Derived controllers override that hook, because this method is sealed.
        /// </summary>
        protected sealed override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (IsSessionCriticalException(filterContext.Exception))
                {
                    RedirectLogin(filterContext.HttpContext);
                    return;
                }
                // Uses the same mapping as OnException(ExceptionContext), so the error pages match
                // whether the exception surfaces here or there.
                var exception = OnException(filterContext.Exception);
                if (exception != null)
                {
                    filterContext.Result = exception;
                    filterContext.ExceptionHandled = true;

                }
                else
                    OnCustomActionExecuted(filterContext);
            }
        }

        /// <summary>
        /// A null exception matches neither check and gives false.
        /// </summary>
        private bool IsSessionCriticalException(Exception exception)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (exception is SecurityNegotiationException) return true;

                if (exception is UserProfileEmptyException) return true;

                return false;
            }
        }

        /// <summary>
        /// Signs the user out and sends them to the right logon page. It first clears loggedUser,
        /// ends forms authentication and abandons the session. It then chooses the target from the
        /// request URL: mobile pages go to the mobile logon with the FacilityCode parameter,
        /// whiteboard pages go through RedirectWhiteboardKiosk, and all others go to Account/LogOn.
        /// </summary>
        private void RedirectLogin(HttpContextBase httpContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                try
                {
                    // Cleared before signing out so no later code in this request uses the old
                    // profile.
                    loggedUser = null;

                    FormsAuthentication.SignOut();
                    httpContext.Session.Abandon();
                    string url = httpContext.Request.Url.AbsoluteUri;
                    //This is for proper redirect upon session expiry for EMSMobile
                    if (url.IndexOf("/EMSMobile") >= 0)
                        httpContext.Response.Redirect("~/EMSMobileLogon?code=" + httpContext.Request.Params["FacilityCode"]);
                    else if (url.IndexOf("/WardWhiteBoardAjax") >= 0 || url.IndexOf("/WardWhiteboard/WardWhiteBoard") >= 0)
                        RedirectWhiteboardKiosk(httpContext);
                    else
                        httpContext.Response.Redirect("~/Account/LogOn");
                }
                catch (HttpException)
                {
                    //This happens because we are trying to modify the http headers during page processing ().
                    //Just swallow it and let the user deal with the relogin.
                }
            }
        }

        /// <summary>
        /// Rebuilds the kiosk whiteboard address so a kiosk screen returns to the same ward and
        /// display options after signing in again. It reads the settings from a JSON "model"
        /// parameter when present, or from separate request parameters otherwise. The kiosk address
        /// is used only when IsFromWhiteboardKiosk is "1"; every other case goes to Account/LogOn.
        /// </summary>
        private void RedirectWhiteboardKiosk(HttpContextBase httpContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                StringBuilder url = new StringBuilder();
                if (httpContext.Request.Params["model"] != null)
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The model's property names match the separate parameter names read in the
                    // branch below.
                    WardWhiteboardViewModel model = (WardWhiteboardViewModel)serializer.Deserialize(httpContext.Request.Params["model"], typeof(WardWhiteboardViewModel));
                    if (model.IsFromWhiteboardKiosk == "1")
                    {
                        url.Append("~/WardWhiteboardUrl?facilityCode=");
                        url.Append(model.FacilityCode);
                        url.Append("&wardName=");
                        // An empty extension, or one equal to Guid.Empty as text, selects all
                        // wards. Any other extension is looked up as a division in the current
                        // domain, and its Name is used. An unknown division or an empty name falls
                        // back to "ALL".
                        if (String.IsNullOrEmpty(model.DivisionExtension) || model.DivisionExtension.Equals(Guid.Empty.ToString()))
                            url.Append("ALL");
                        else
                        {
                            var currentDomain = SecurityFactory.InstanceWindows.GetCurrentDomain();
                            var ward = EISFactory.InstanceWindows.GetDivision(new II(currentDomain, model.DivisionExtension));
                            if(ward != null && !String.IsNullOrEmpty(ward.Name))
                                url.Append(ward.Name);
                            else{
                                url.Append("ALL");
                            }
                        }
                        // The remaining display options are copied one for one from the model into
                        // the kiosk URL.
                        url.Append("&splitScreen=");
                        url.Append(model.SplitScreen);
                        url.Append("&displayPTCode=");
                        url.Append(model.DisplayPTCode);
                        url.Append("&genderColorCode=");
                        url.Append(model.GenderColorCode);
                        url.Append("&sortBy=");
                        url.Append(model.SortBySelected);
                        url.Append("&displayFooterCensus=");
                        url.Append(model.DisplayFooterCensus);
                        url.Append("&displayStaffAttending=");
                        url.Append(model.DisplayStaffAttendingSelected);
                        url.Append("&scrollRate=");
                        url.Append(model.ScrollRateSelected);
                        httpContext.Response.Redirect(url.ToString());
                    }
                    else
                        httpContext.Response.Redirect("~/Account/LogOn");
                }
                else if (httpContext.Request.Params["IsFromWhiteboardKiosk"] == "1")
                {
                    url.Append("~/WardWhiteboardUrl?facilityCode=");
                    url.Append(httpContext.Request.Params["FacilityCode"]);
                    url.Append("&wardName=");
                    if (String.IsNullOrEmpty(httpContext.Request.Params["DivisionExtension"]) || httpContext.Request.Params["DivisionExtension"].Equals(Guid.Empty.ToString()))
                        url.Append("ALL");
                    else
                    {
                        var currentDomain = SecurityFactory.InstanceWindows.GetCurrentDomain();
                        var ward = EISFactory.InstanceWindows.GetDivision(new II(currentDomain, httpContext.Request.Params["DivisionExtension"]));
                        if (ward != null && !String.IsNullOrEmpty(ward.Name))
                            url.Append(ward.Name);
                        else 
                            url.Append("ALL");

                    }
                    url.Append("&splitScreen=");
                    url.Append(httpContext.Request.Params["SplitScreen"]);
                    url.Append("&displayPTCode=");
                    url.Append(httpContext.Request.Params["DisplayPTCode"]);
                    url.Append("&genderColorCode=");
                    url.Append(httpContext.Request.Params["GenderColorCode"]);
                    url.Append("&sortBy=");
                    url.Append(httpContext.Request.Params["SortBySelected"]);
                    url.Append("&displayFooterCensus=");
                    url.Append(httpContext.Request.Params["DisplayFooterCensus"]);
                    url.Append("&displayStaffAttending=");
                    url.Append(httpContext.Request.Params["DisplayStaffAttendingSelected"]);
                    url.Append("&scrollRate=");
                    url.Append(httpContext.Request.Params["ScrollRateSelected"]);
                    httpContext.Response.Redirect(url.ToString());
                }
                else
                    httpContext.Response.Redirect("~/Account/LogOn");
            }
        }

        /// <summary>
        /// The extension point for derived controllers. It runs after an action that threw nothing,
        /// and it forwards to the framework's OnActionExecuted.
        /// </summary>
        protected virtual void OnCustomActionExecuted(ActionExecutedContext filterContext)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                base.OnActionExecuted(filterContext);
            }
        }

        /// <summary>
        /// The handlers are tried in order, and the first non-null result wins. A
        /// BaseFacadeException is handled directly. A SQL fault gives a result only for permission
        /// denials. A workflow fault is handled next. Any other exception is wrapped in a new
        /// BaseFacadeException, so every non-null exception ends up with a result. For example, a
        /// non-permission SQL fault returns null twice and then reaches the Exception page through
        /// the wrapper. A null exception gives null.
        /// </summary>
        protected virtual ActionResult OnException(Exception exception)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                var result = exception != null
                                 ? (OnBaseFacadeException(exception as BaseFacadeException)
                                    ?? OnFaultCustomSqlExecption(exception as FaultException<CustomSQLException>)
                                    ?? OnFaultGenericWfServiceFault(exception as FaultException<GenericWFServiceFault>) 
                                    ?? OnBaseFacadeException(new BaseFacadeException(exception)))
                                 : null;
                return result;
            }
        }

        /// <summary>
        /// When the setting is missing, Convert.ToBoolean(null) returns false. Text that is neither
        /// "true" nor "false" throws a FormatException.
        /// </summary>
        bool GetDisplayDetailedErrorMessage()
        {
            return Convert.ToBoolean(ConfigurationManager.AppSettings["DisplayDetailedErrorMessage"]);
        }

        /// <summary>
        /// Returns null for a null argument, so the ?? chain moves to the next handler. Otherwise
        /// it traces the exception and, unless detailed messages are enabled, replaces it with the
        /// generic hidden-message text. A workflow fault is kept as is so its friendly message
        /// reaches the user. The exception is stored in TempData so Exception/Index can read it
        /// after the redirect.
        /// </summary>
        private ActionResult OnBaseFacadeException(BaseFacadeException exception)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (exception == null) return null;

                Tracer.TraceException(exception);

                var genericWfServiceFault = exception.InnerException as FaultException<GenericWFServiceFault>;

                if (!GetDisplayDetailedErrorMessage() && genericWfServiceFault == null)
                {
                    exception = new BaseFacadeException(new Exception(App_GlobalResource.Strings.HideErrorMessage));
                    
                }

                TempData.Put(exception);

                return new RedirectResult("~/Exception/Index");
            }
        }

        /// <summary>
        /// A null fault or a null Detail gives null, so the chain continues. A WFInvalidOperation
        /// carrying one of the two generic messages gets a more specific message, chosen by which
        /// workflow proxy method appears in the fault's stack. Both paths pass on ServiceFault as a
        /// BaseFacadeException. When it is not one, the result is null and the generic wrapper in
        /// OnException handles the fault.
        /// </summary>
        private ActionResult OnFaultGenericWfServiceFault(FaultException<GenericWFServiceFault> fault)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (fault == null || fault.Detail == null)
                {
                    return null;
                }
                var invalidOperationFault = fault.Detail.ServiceFault as WFInvalidOperation;
                if (invalidOperationFault != null && (invalidOperationFault.FriendlyMessage == Resources.WF_INVALID_OPERATION ||
                    invalidOperationFault.FriendlyMessage == Resources.WF_INVALID_OPERATION_BED))
                {
                    // The frames are those the fault passed through. The second argument false
                    // skips reading file and line information.
                    var trace = new StackTrace(fault, false);
                    foreach (var stackFrame in trace.GetFrames())
                    {
                        var method = stackFrame.GetMethod();
                        if (method.DeclaringType != null)
                        {
                            // Types are matched by full name, and frames without a declaring type
                            // were skipped above. If more than one frame matches, the last match
                            // decides the message.
                            if (method.DeclaringType.FullName == typeof (ServicesWrapper.Proxy.WF.TORSATRAWorkflowsWFIWaitingListFlowClient).FullName)
                            {
                                switch (method.Name)
                                {
                                    case "CreateWaitingListItem":
                                        invalidOperationFault.FriendlyMessage =
                                            Resources.WF_WAITING_LIST_ERROR_ALREADY_EXISTS_ON_CREATE;
                                        break;

                                    case "UndoRemoveFromWaitingList":
                                        invalidOperationFault.FriendlyMessage =
                                            Resources.WF_WAITING_LIST_ERROR_ALREADY_EXISTS_ON_UNDO_REMOVE;
                                        break;
                                }

                            }

                            // Only CreateTransferRequest on the transfer proxy maps to the
                            // transfer-exists message.
                            if (method.DeclaringType.FullName == typeof(ServicesWrapper.Proxy.WF.TORSATRAWorkflowsWFITransferFlowClient).FullName && method.Name == "CreateTransferRequest")
                            {
                                invalidOperationFault.FriendlyMessage =
                                    Resources.WF_TRANSFER_ERROR_ALREADY_EXISTS;
                            }

                            // Only CreateBedUnavailable on the bed-unavailable proxy maps to the
                            // bed-unavailable-exists message.
                            if (method.DeclaringType.FullName == typeof(ServicesWrapper.Proxy.WF.TORSATRAWorkflowsWFIBedUnavailableFlowClient).FullName && method.Name == "CreateBedUnavailable")
                            {
                                invalidOperationFault.FriendlyMessage =
                                    Resources.WF_BED_UNAVAILABLE_ERROR_ALREADY_EXISTS;
                            }
                        }
                    }

                    return OnBaseFacadeException(fault.Detail.ServiceFault as BaseFacadeException);
                }

                return OnBaseFacadeException(fault.Detail.ServiceFault as BaseFacadeException);
            }
        }

        /// <summary>
        /// Only the two exact read or write denial texts from the update-permission procedure
        /// produce the Unauthorized page, with " on current facility" added to the message. Every
        /// other SQL exception gives null, so OnException falls through to its generic wrapper.
        /// </summary>
        private ActionResult OnCustomSqlExeption(CustomSQLException exception)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (exception == null) return null;

                string message;

                if (exception.SPName == "_CHECK_UPDATE_PERMISSION")
                {
                    if (exception.ErrorMessage == "Acces denied: \"TORSATRA, Read\"" ||
                        exception.ErrorMessage == "Acces denied: \"TORSATRA, Write\"")
                    {
                        message = exception.ErrorMessage + " on current facility";
                        using (var controller = new UnauthorizedController())
                        {
                            return controller.PermissionAuth(message);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Unwraps the fault detail. A null fault gives null so the ?? chain keeps going.
        /// </summary>
        private ActionResult OnFaultCustomSqlExecption(FaultException<CustomSQLException> fault)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                if (fault == null) return null;

                return OnCustomSqlExeption(fault.Detail);
            }
        }

        #region CONTROLLERS HELPERS
        /// <summary>
        /// encrypt url query string for security reason
        /// </summary>
        public static string EncryptQueryString(string[] names, string[] values, string salt)
        {
            // Builds "name=value&..." and encrypts it with the salt. For example, names
            // {"id","ward"} and values {"5","A&B"} give "id=5&ward=A@amp;B" before encryption. A
            // null value is written as "name=", so DecryptQueryString returns an empty string for
            // it, not null. Arrays of different lengths, or no names at all, return null.
            StringBuilder queryString = new StringBuilder();
            if (names.Length != values.Length)
            {
                return null;
            }

            for (int i = 0; i < names.Length; i++)
            {
                queryString.Append(names[i]);
                queryString.Append("=");
                if (values[i] != null)
                {
                    // '&' inside a value becomes "@amp;" so it can't be mistaken for a pair
                    // separator. DecryptQueryString reverses this after splitting.
                    if (values[i].IndexOf("&") >= 0)
                        queryString.Append(values[i].Replace("&", "@amp;"));
                    else
                        queryString.Append(values[i]);
                }
                queryString.Append("&");
            }
            // Every name adds at least "=" and "&", so the length is positive exactly when names
            // is not empty.
            if (queryString.Length > 0)
            {
                // remove the ending ampersand
                queryString.Length--;
                return CustomEncryption.Encrypt(queryString.ToString(), salt);
            }
            return null;
        }

        /// <summary>
        /// displayName arrives as Base64 of UTF-8 text, and invalid Base64 makes FromBase64String
        /// throw. The decoded prefix is upper-cased, and only vocabulary entries whose displayName
        /// starts with that text, in a culture-sensitive comparison, are returned, sorted. A
        /// missing vocabulary gives a JSON null.
        /// </summary>
        [HttpPost]
        public JsonResult LoadStandardComments(string displayName)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(displayName);
            displayName = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
            List<CD> vocab = new List<CD>();
            Array sortedNames;
            
            vocab = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.STANDARD_COMMENTS);
         
            if (vocab != null)
            {
                if (displayName != null)
                {
                    sortedNames = (from a in vocab
                                   where a.displayName.StartsWith(displayName.ToUpper())
                                   orderby a.displayName
                                   select a.displayName
                                        ).ToArray();
                }
                else
                    sortedNames = null;
            }
            else
                sortedNames = null;
            return Json(sortedNames);
        }
        #region SistersSite
        /// <summary>
        /// Turns a comma-separated list of facility codes into a list of facility identifier
        /// extensions joined by ", ". Blank entries are skipped, and each code is trimmed before
        /// lookup. Unknown codes are collected untrimmed in codesDoNotExist. For example, "A1,
        /// ZZ,B2" with ZZ unknown gives two extensions and codesDoNotExist " ZZ". A null group
        /// gives an empty outGroup. Only SiteCodeList and RecordNumber are copied.
        /// </summary>
        public void GetSistersIdentifierFromCodes(out SisterSitesGroup outGroup, out string codesDoNotExist, SisterSitesGroup group)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                string outSiteCodeList = string.Empty;
                codesDoNotExist = string.Empty;

                outGroup = new SisterSitesGroup();
                if (group != null)
                {
                    if (!string.IsNullOrWhiteSpace(group.SiteCodeList))
                    {
                        var arrayOfCodes = group.SiteCodeList.Split(new[] { ',' });
                        foreach (var code in arrayOfCodes)
                        {
                            if (!string.IsNullOrWhiteSpace(code))
                            {
                                var sisterFacility = FacadeManager.EntityInterface.GetFacilityByCode(code.Trim());
                                if (sisterFacility != null)
                                {
                                    if (string.IsNullOrEmpty(outSiteCodeList))
                                    {
                                        outSiteCodeList = sisterFacility.Id.extension;
                                    }
                                    else
                                    {
                                        outSiteCodeList = outSiteCodeList + ", " + sisterFacility.Id.extension;
                                    }
                                }
                                else if (string.IsNullOrWhiteSpace(codesDoNotExist))
                                {
                                    codesDoNotExist = code;
                                }
                                else
                                {
                                    codesDoNotExist = codesDoNotExist + ", " + code;
                                }
                            }
                        }
                    }

                    outGroup.SiteCodeList = outSiteCodeList;
                    outGroup.RecordNumber = group.RecordNumber;
                }
            }
        }

        /// <summary>
        /// The reverse of the method above: identifier extensions in loggedUser.Domain become
        /// facility codes joined by ", ". Identifiers that match no facility are dropped without
        /// notice. The same group object is changed and returned, and a null group is returned as
        /// null.
        /// </summary>
        public SisterSitesGroup GetSistersCodeFromIdentifier(SisterSitesGroup group)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            { 
                if (group != null)
                {
                    string siteCodes = string.Empty;
                    if (!string.IsNullOrWhiteSpace(group.SiteCodeList))
                    {
                        string[] arrayOfIdentifiers = group.SiteCodeList.Split(new[] { ',' });
                        foreach (string identifier in arrayOfIdentifiers)
                        {
                            Facility sisterFacility =
                                FacadeManager.EntityInterface.GetFacility(new II(loggedUser.Domain, identifier.Trim()));

                            if (sisterFacility != null)
                            {
                                if (string.IsNullOrEmpty(siteCodes))
                                {
                                    siteCodes = sisterFacility.Code;
                                }
                                else
                                {
                                    siteCodes = siteCodes + ", " + sisterFacility.Code;
                                }
                            }
                        }
                    }

                    group.SiteCodeList = siteCodes;
                }

                return group;
            }
        }
        #endregion SistersSite

        /// <summary>
        /// Creates a waiting-list entry marked as an evacuation patient, dated in facility time,
        /// with a null Id extension. When the workflow reports the generic invalid operation from
        /// the waiting-list proxy's CreateWaitingListItem, the patient's existing entry is loaded
        /// by patient extension instead. If that entry is not yet an evacuation entry, it is marked
        /// as one and saved.
        /// </summary>
        public void AddPatientIntoWaitingList(Patient patient, Guid flowId, CD waitingArea, CD evacDispositionStatus, CD evacTransportationProvider)
        {
            var waitingListItem = new WaitingListItem
                                  {
                                      Id = new II(loggedUser.Domain, null),
                                      CreationDate = DateTimeNowOnCurrentFacility, 
                                      Patient = patient,
                                      LastEditBy = loggedUser.UserName,
                                      IsEvacuationPatient = true,
                                      FlowId = flowId,
                                      Facility = loggedUser.Facility,
                                      VistaSite = loggedUser.Facility.VistaSite,
                                      WaitingArea = waitingArea,
                                      Problem = patient.AdmittingDiagnosis,
                                      EvacuationDispositionStatus = evacDispositionStatus,
                                      EvacuationTransportationProvider = evacTransportationProvider
                                  };
            try
            {
                FacadeManager.WorkflowInterface.CreateWaitingListItem(waitingListItem, loggedUser.Facility);
            }
            catch (FaultException<GenericWFServiceFault> ex)
            {
                // The stack is captured before the checks, so it can show whether the fault came
                // from the proxy's CreateWaitingListItem call.
                var trace = new StackTrace(ex, false);
                var wfInvOperationEx = ex.Detail.ServiceFault as WFInvalidOperation;
                if (wfInvOperationEx != null && wfInvOperationEx.FriendlyMessage == Resources.WF_INVALID_OPERATION)
                {
                    foreach (var stackFrame in trace.GetFrames())
                    {
                        var method = stackFrame.GetMethod();
                        if (method.DeclaringType != null)
                            if (method.DeclaringType.FullName == typeof(ServicesWrapper.Proxy.WF.TORSATRAWorkflowsWFIWaitingListFlowClient).FullName)
                                if (method.Name == "CreateWaitingListItem")
                                {

                                    var waitingListItemInDb = FacadeManager.ADTInterface.GetWaitingListItem(null,
                                        patient.Id.extension);
                                    // An entry already marked as evacuation needs no update.
                                    if(waitingListItemInDb.IsEvacuationPatient)
                                        return;
                                    waitingListItemInDb.IsEvacuationPatient = true;
                                    FacadeManager.WorkflowInterface.ModifyWaitingListItem(waitingListItemInDb, loggedUser.Facility);
                                    return;
                                }    
                    }
                }
                // Any other fault: the patient was not put on the waiting list.
                throw;
            }
            #endregion CONTROLLERS HELPERS
        }

        /// <summary>
        /// Find the user by ID 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User GetUser(string id)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                // A null, empty or "Default" id loads the default profile. The profile is then
                // reloaded through the configuration interface by user name and domain. The Id
                // from the first lookup is put back, replacing the one on the reloaded profile.
                User user = string.IsNullOrEmpty(id) || id == "Default"
                                ? FacadeManager.UserInterface.GetDefaultUserProfile()
                                : FacadeManager.UserInterface.GetUser(id);
                II id_user = user.Id;
                user = FacadeManager.ConfigurationInterface.GetUserProfile(user.UserName, user.Domain);
                user.Id = id_user;
                return user;
            }
        }

        /// <summary>
        /// One entry per DataRetrievalMethod value. Only ALL is created with the flag set to true.
        /// </summary>
        public List<SelectableEnum<DataRetrievalMethod>> GetRetrievalMethods()
        {
            var result = (from drm in new List<DataRetrievalMethod>((DataRetrievalMethod[])Enum.GetValues(typeof(DataRetrievalMethod)))
                          select (!DataRetrievalMethod.ALL.Equals(drm)
                                ? new SelectableEnum<DataRetrievalMethod>(drm, false)
                                : new SelectableEnum<DataRetrievalMethod>(drm, true))
                            ).ToList();
            return result;
        }

        /// <summary>
        /// Every VistaDataType except None, each with the flag set to false.
        /// </summary>
        public List<SelectableEnum<VistaDataType>> GetDataTypesList()
        {
            var dataTypes = new List<VistaDataType>((VistaDataType[])Enum.GetValues(typeof(VistaDataType)));
            dataTypes.Remove(VistaDataType.None);
            var result = (from vdt in dataTypes
                         select new SelectableEnum<VistaDataType>(vdt, false)
                            ).ToList();
            return result;
        }

        /// <summary>
        /// Every JobStatus value, each with the flag set to true.
        /// </summary>
        public List<SelectableEnum<JobStatus>> GetJobStatus()
        {
            var result = (from js in new List<JobStatus>((JobStatus[])Enum.GetValues(typeof(JobStatus)))
                         select new SelectableEnum<JobStatus>(js, true)
                            ).ToList();
            return result;
        }

        public JobLogModel GetLogModel(JobLogInfo info, Dictionary<string, string> timeZones)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                // Time-zone keys are looked up by the lower-cased VistaId, so the dictionary's
                // keys must be lower-case. A missing key leaves the date text with a trailing
                // space.
                string timeZone = "";
                if (timeZones.ContainsKey(info.VistaId.ToLower()))
                    timeZone = timeZones[info.VistaId.ToLower()];

                return new JobLogModel
                           {
                               EndDate =
                                   info.EndDate.HasValue
                                       ? info.EndDate.Value.ToString(App_GlobalResource.Strings.HHssDateTime) +" " + timeZone
                                       : string.Empty,
                               ErrorMessage = info.ErrorMessage ?? string.Empty,
                               Details = info.Details ?? string.Empty,
                               LaunchType = SplitCamelCase(info.LaunchType.ToString("G")),
                               Parameters = GetParameters(info.Parameters),
                               RetrievalMethod = SplitCamelCase(info.RetrievalMethod.ToString("G")),
                               RetrievedDataType = SplitCamelCase(info.RetrievedDataType.ToString("G")),
                               RetrievedEntriesNumber = info.RetrievedEntriesNumber != 0 ? info.RetrievedEntriesNumber.ToString() : string.Empty,
                               StartDate = info.StartDate.ToString(App_GlobalResource.Strings.HHssDateTime) + " " + timeZone,
                               Status = SplitCamelCase(info.Status.ToString("G")),
                               VistaId = info.VistaId,
                               VistaName = info.VistaName,
                               TotalCount = info.TotalCount,
                               Index = info.Index,
                               // 7481 for sorting by date.
                               EndDateTime = info.EndDate 
                           };
            }
        }
    
        /// <summary>
        /// Runs two regex passes. The first puts a space between a non-lower-case character and a
        /// following capital-plus-lower-case pair, which separates an acronym from the next word.
        /// The second puts a space after any lower-case letter followed by a non-lower-case
        /// character. For example, "SplitByHTTPRequest" becomes "SplitByHTTP Request" after pass
        /// one and "Split By HTTP Request" after pass two. "InProgress" becomes "In Progress".
        /// </summary>
        public string SplitCamelCase(string s)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                return System.Text.RegularExpressions.Regex.Replace(
                    System.Text.RegularExpressions.Regex.Replace(
                        s,
                        @"(\P{Ll})(\P{Ll}\p{Ll})",
                        "$1 $2"),
                    @"(\p{Ll})(\P{Ll})",
                    "$1 $2");
            }
        }

        /// <summary>
        /// Each pair is written as "(key, value)" with no separator, and a null value is written as
        /// "null". For example, {Days: 3, Site: null} gives "(Days, 3)(Site, null)". A null
        /// dictionary gives an empty string.
        /// </summary>
        public string GetParameters(Dictionary<string, object> dictionary)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                string result = string.Empty;
                if (dictionary == null)
                    return result;
                foreach (var pair in dictionary)
                {
                    result += "(" + pair.Key + ", " + (pair.Value != null ? pair.Value.ToString() : "null") + ")";
                }
                return result;
            }
        }

        /// <summary>
        /// Linear search by Id in the user's domain. If nothing matches, it returns a placeholder
        /// with an empty Name rather than null, so callers can read Name without a check.
        /// </summary>
        public VistASite GetVistaSite(string vistaSiteId)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                foreach (VistASite site in FacadeManager.ConfigurationInterface.GetVistaSites(loggedUser.Domain))
                {
                    if (site.Id == vistaSiteId)
                        return site;
                }
                return new VistASite {Name = string.Empty};
            }
        }

        /// <summary>
        /// Same search over the defined calendars. The fallback calendar has an empty name, an end
        /// time of 23:59 and a Recurs value of 1.
        /// </summary>
        public JobCalendar GetScheduler(string schedulerId)
        {
            Tracer.EnterMethod();
            using (Tracer.AutoTracer())
            {
                foreach (JobCalendar calendar in FacadeManager.ConfigurationInterface.GetDefinedCalendars(loggedUser.Domain))
                {
                    if (calendar.Id == schedulerId)
                        return calendar;
                }
                return new JobCalendar {Name = String.Empty, EndTime = new TimeSpan(23, 59, 0), Recurs = 1};
            }
        }
      
        #region Anti Forgery
        /// <summary>
        /// This attribute is a copy of the build in ValidateAntiForgeryToken attribute.
        /// The only non-encapsulated method in the System.Web.Mvc.ValidateAntiForgeryTokenAttribute is OnAuthorization
        /// Unfortunately the method is not virtual there's a new salt provider added every minute from the secured controllers in the system and it would've been
        /// too much work to add the validator parameter in all of them. So a wrapper has been created and when the salt is needed
        /// it's computed in the attribute.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
        public class ValidateAntiForgeryTokenWrapperAttribute : FilterAttribute, IAuthorizationFilter
        {
            private ValidateAntiForgeryTokenAttribute _validator;
            /// <summary>
            /// Built from the constructor's verbs. With HttpVerbs.Post, as used on BaseController,
            /// GET and other methods pass through with no token check.
            /// </summary>
            private readonly AcceptVerbsAttribute _verbs;

            public ValidateAntiForgeryTokenWrapperAttribute(HttpVerbs verbs)
            {
                _verbs = new AcceptVerbsAttribute(verbs);
            }

            /// <summary>
            /// GetHttpMethodOverride also honours a method override sent with a POST. Before
            /// checking, it loads the profile when LoggedUserFilter has not yet run, and it gives
            /// the user a salt if none is set. A failed check is rethrown unless it is a token
            /// failure on a whiteboard page from the facility's kiosk account with the kiosk flag
            /// set.
            /// </summary>
            public void OnAuthorization(AuthorizationContext filterContext)
            {
                string httpMethod = filterContext.HttpContext.Request.GetHttpMethodOverride();
                string requestUrl = filterContext.HttpContext.Request.Url.AbsolutePath;

                if (!_verbs.Verbs.Contains(httpMethod, StringComparer.OrdinalIgnoreCase))
                {
                    return;
                }

                var controller = filterContext.Controller as BaseController;
                if (controller != null)
                {
                    if (controller.loggedUser == null)
                        controller.loggedUser = FacadeManager.UserInterface.GetProfile();
                    // AntiForgeryToken fills an empty salt in the same way, with GetRandomSalt and
                    // the user name. The form token and this check rely on reading the same value.
                    if (String.IsNullOrEmpty(controller.loggedUser.Salt))
                        controller.loggedUser.Salt = CustomEncryption.GetRandomSalt(controller.loggedUser.UserName);
                    // MVC 5 refuses a salt on its attribute; Validate checks the salt itself.
                    _validator = new ValidateAntiForgeryTokenAttribute();
                }

                try
                {
                    Validate(_validator, filterContext.HttpContext, controller.loggedUser.Salt);
                }
                catch (Exception ex)
                {
                    bool shouldThrow = true;
                    // The comparison is on message text. Both CreateValidationException and the
                    // serializer's Deserialize produce this text, so any other error is always
                    // rethrown.
                    if (ex.Message == "A required anti-forgery token was not supplied or was invalid.")
                    {
                        // Only the facility's kiosk account may post a whiteboard page without a
                        // valid token; the kiosk flag that the request carries is not enough.
                        FacilitySettings kioskSettings = FacadeManager.ConfigurationInterface.GetFacilitySettings(controller.loggedUser.Facility.Id);
                        // Missing facility settings give no exemption. The user name is compared
                        // with KioskDefaultUserName ignoring case.
                        if (!String.IsNullOrEmpty(requestUrl) && kioskSettings != null && String.Equals(controller.loggedUser.UserName, kioskSettings.KioskDefaultUserName, StringComparison.OrdinalIgnoreCase))
                        {
                            if (requestUrl.IndexOf("/WardWhiteBoardAjax") >= 0 || requestUrl.IndexOf("/WardWhiteboard/WardWhiteBoard") >= 0)
                            {
                                if (filterContext.HttpContext.Request.Params["model"] != null)
                                {
                                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                                    WardWhiteboardViewModel model = (WardWhiteboardViewModel)serializer.Deserialize(filterContext.HttpContext.Request.Params["model"], typeof(WardWhiteboardViewModel));
                                    if (model.IsFromWhiteboardKiosk == "1")
                                        shouldThrow = false;
                                }
                                else if (filterContext.HttpContext.Request.Params["IsFromWhiteboardKiosk"] == "1")
                                    shouldThrow = false;
                            }
                        }
                        // Traced only when the exception will be rethrown, so exempted kiosk posts
                        // leave no trace.
                        if (controller != null)
                            if (shouldThrow)
                                Tracer.TraceMessage("CSRF Exception on " + controller.Request.CurrentExecutionFilePath + " for user " + ((controller.loggedUser != null) ? controller.loggedUser.UserName : "NULL"));
                    }
                    if (shouldThrow)
                    {
                        throw ex;
                    }

                }
            }

            /// <summary>
            /// Checks in order and stops at the first failure. The cookie named with the app-path
            /// suffix must exist. The form field "__RequestVerificationToken" must be present. The
            /// random values of the two tokens must match exactly. The form token's user name must
            /// equal the authenticated identity's name, or an empty string when anonymous, ignoring
            /// case. The form token's salt must equal the user's salt exactly. Only the form
            /// token's user name and salt are compared.
            /// </summary>
            private void Validate(ValidateAntiForgeryTokenAttribute _validator, HttpContextBase context, string salt)
            {
                string cookieToken = String.Empty;
                string formToken = String.Empty;

                // variables for tracing
                string tracingFormUsername = string.Empty;

                // A null salt becomes an empty string, which matches a token whose Salt was never
                // set, since that getter returns an empty string.
                if (String.IsNullOrEmpty(salt)) salt = string.Empty;

                string fieldName = AntiForgeryData.GetAntiForgeryTokenName(null);
                string cookieName = AntiForgeryData.GetAntiForgeryTokenName(context.Request.ApplicationPath);

                HttpCookie cookie = context.Request.Cookies[cookieName];

                if (cookie == null || String.IsNullOrEmpty(cookie.Value))
                {
                    Tracer.TraceMessage("ValidateAntiForgeryToken - cookie null or empty");
                    throw CreateValidationException();
                }

                var serializer = new AntiForgeryDataSerializer();
                AntiForgeryData cookieToken2 = serializer.Deserialize(cookie.Value);
                cookieToken = cookieToken2.Value;

                formToken = context.Request.Form[fieldName];
                if (string.IsNullOrEmpty(formToken))
                {
                    Tracer.TraceMessage("ValidateAntiForgeryToken - antiforgery token from form is null or empty");
                    throw CreateValidationException();
                }
                AntiForgeryData formToken2 = serializer.Deserialize(formToken);
                formToken = formToken2.Value;

                tracingFormUsername = formToken2.Username;

                // Validate
                // Nonce-tokens have different values even for the same user, so we can't use string equality
                if (!String.Equals(cookieToken, formToken, StringComparison.Ordinal))
                {
                    Tracer.TraceMessage("ValidateAntiForgeryToken - value from cookie is different than the value from form.");
                    throw CreateValidationException();
                }

                string username = AntiForgeryData.GetUsername(context.User);
                if (!String.Equals(formToken2.Username, username, StringComparison.OrdinalIgnoreCase))
                {
                    Tracer.TraceMessage("ValidateAntiForgeryToken - user name does not match. Form user: "
                        + tracingFormUsername + " Context user: " + username);
                    throw CreateValidationException();
                }

                if (!String.Equals(salt, formToken2.Salt, StringComparison.Ordinal))
                {
                    Tracer.TraceMessage("ValidateAntiForgeryToken - salt does not match.");
                    throw CreateValidationException();
                }
            }

            /// <summary>
            /// Every failure carries this one message, which OnAuthorization checks when deciding
            /// on the kiosk exemption.
            /// </summary>
            private static HttpAntiForgeryException CreateValidationException()
            {
                return new HttpAntiForgeryException("A required anti-forgery token was not supplied or was invalid.");
            }
        }

        /// <summary>
        /// Writes the anti-forgery cookie and returns the form field that ValidateAntiForgeryTokenWrapper
        /// checks, salted with the signed-in user's salt.
        /// </summary>
        public static MvcHtmlString AntiForgeryToken(HttpContextBase context)
        {
            // Reuses the cookie token already set on this response, or else the one the request
            // sent, so every form rendered in one response carries the same random value. A new
            // random token is made only when neither exists. The cookie is re-set as HttpOnly on
            // each call.
            var user = FacadeManager.UserInterface.GetProfile();
            if (String.IsNullOrEmpty(user.Salt))
                user.Salt = CustomEncryption.GetRandomSalt(user.UserName);
            var serializer = new AntiForgeryDataSerializer();
            string cookieName = AntiForgeryData.GetAntiForgeryTokenName(context.Request.ApplicationPath);
            // A cookie already set by this response is the one every field of the response must match.
            HttpCookie cookie = context.Response.Cookies.AllKeys.Contains(cookieName) ? context.Response.Cookies[cookieName] : context.Request.Cookies[cookieName];
            // A tampered or unreadable cookie makes Deserialize throw HttpAntiForgeryException
            // here.
            AntiForgeryData cookieToken = cookie != null && !String.IsNullOrEmpty(cookie.Value) ? serializer.Deserialize(cookie.Value) : AntiForgeryData.NewToken();
            context.Response.Cookies.Set(new HttpCookie(cookieName, serializer.Serialize(cookieToken)) { HttpOnly = true });
            // Copies the cookie token's value and creation date, then sets the salt and user name
            // that Validate compares.
            var formToken = new AntiForgeryData(cookieToken) { Salt = user.Salt, Username = AntiForgeryData.GetUsername(context.User) };
            var input = new TagBuilder("input");
            input.MergeAttribute("type", "hidden");
            // The form field uses the bare name, and only the cookie name carries the app-path
            // suffix.
            input.MergeAttribute("name", AntiForgeryData.GetAntiForgeryTokenName(null));
            input.MergeAttribute("value", serializer.Serialize(formToken));
            return MvcHtmlString.Create(input.ToString(TagRenderMode.SelfClosing));
        }

        /// <summary>
        /// The contents of one token. Salt, Username and Value return an empty string in place of
        /// null, so Serialize never passes a null string to BinaryWriter.Write, which would throw.
        /// </summary>
        internal sealed class AntiForgeryData
        {
            private const string AntiForgeryTokenFieldName = "__RequestVerificationToken";
            /// <summary>
            /// 16 random bytes give a 24-character Base64 value, including its "==" padding.
            /// </summary>
            private const int TokenLength = 16; // bytes

            /// <summary>
            /// A single static generator is shared by every token created in the process.
            /// </summary>
            private static readonly RNGCryptoServiceProvider _prng = new RNGCryptoServiceProvider();

            private DateTime _creationDate;
            private string _salt;
            private string _username;
            private string _value;

            public AntiForgeryData()
            {
                _creationDate = DateTime.UtcNow;
            }

            public AntiForgeryData(AntiForgeryData token)
            {
                _creationDate = DateTime.UtcNow;

                if (token == null)
                {
                    throw new ArgumentNullException("token");
                }

                CreationDate = token.CreationDate;
                Salt = token.Salt;
                Username = token.Username;
                Value = token.Value;
            }

            public DateTime CreationDate
            {
                get { return _creationDate; }
                set { _creationDate = value; }
            }

            public string Salt
            {
                get { return _salt ?? String.Empty; }
                set { _salt = value; }
            }

            public string Username
            {
                get { return _username ?? String.Empty; }
                set { _username = value; }
            }

            public string Value
            {
                get { return _value ?? String.Empty; }
                set { _value = value; }
            }

            private static string Base64EncodeForCookieName(string s)
            {

                // Base64 '+', '/' and '=' are swapped for '.', '-' and '_', so the cookie name
                // uses only allowed characters. For example, the app path "/" encodes as "Lw=="
                // and gives the cookie name "__RequestVerificationToken_Lw__".
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).Replace('+', '.').Replace('/', '-').Replace('=', '_');
            }

            private static string GenerateRandomTokenString()
            {
                byte[] tokenBytes = new byte[TokenLength];
                _prng.GetBytes(tokenBytes);
                return Convert.ToBase64String(tokenBytes);
            }

            /// <summary>
            /// A null or empty path gives the bare field name, which is used for the form field.
            /// Any other path gives a per-application cookie name, so applications on the same host
            /// keep separate cookies.
            /// </summary>
            internal static string GetAntiForgeryTokenName(string appPath)
            {
                if (String.IsNullOrEmpty(appPath))
                {
                    return AntiForgeryTokenFieldName;
                }

                return AntiForgeryTokenFieldName
                       + "_" + Base64EncodeForCookieName(appPath);
            }

            /// <summary>
            /// Returns an empty string for a null principal and for an identity that is missing or
            /// not authenticated.
            /// </summary>
            internal static string GetUsername(IPrincipal user)
            {
                if (user != null)
                {
                    IIdentity identity = user.Identity;
                    if (identity != null && identity.IsAuthenticated)
                    {
                        return identity.Name;
                    }
                }

                return String.Empty;
            }

            /// <summary>
            /// Only Value is random. Salt and Username stay empty until a form token copies this
            /// one and sets them.
            /// </summary>
            public static AntiForgeryData NewToken()
            {
                string value = GenerateRandomTokenString();

                return new AntiForgeryData {Value = value};
            }
        }

        /// <summary>
        /// Writes a token as Salt, Value, CreationDate ticks and Username, with BinaryWriter
        /// length-prefixed strings. The bytes are protected by MachineKey with encryption and
        /// validation, and the hex text that MachineKey uses is stored as the shorter Base64.
        /// </summary>
        internal class AntiForgeryDataSerializer
        {
            /// <summary>
            /// Decoding reverses encoding: Base64 is turned back into upper-case hex for
            /// MachineKey.Decode. Encoding upper-cases MachineKey's hex because HexValue reads only
            /// the digits 0-9 and A-F.
            /// </summary>
            internal Func<string, byte[]> Decoder = value => MachineKey.Decode(Base64ToHex(value), MachineKeyProtection.All);
            internal Func<byte[], string> Encoder = bytes => HexToBase64(MachineKey.Encode(bytes, MachineKeyProtection.All).ToUpperInvariant());

            private static string Base64ToHex(string base64)
            {
                var result = new StringBuilder(base64.Length * 4);
                foreach (var b in Convert.FromBase64String(base64))
                {
                    // The high nibble is written first. For example, the byte 0x3C becomes "3C".
                    result.Append(HexDigit(b >> 4));
                    result.Append(HexDigit(b & 0xF));
                }
                return result.ToString();
            }

            public virtual AntiForgeryData Deserialize(string serializedToken)
            {
                // Rejected before decoding. Validate already reports an empty cookie or an empty
                // form field earlier with its own trace message.
                if (String.IsNullOrEmpty(serializedToken))
                {
                    throw new ArgumentException("Argument cannot be null or empty", "serializedToken");
                }

                AntiForgeryData result;

                try
                {
                    var decodedBytes = Decoder(serializedToken);

                    using (var ms = new MemoryStream(decodedBytes))
                    {
                        using (var br = new BinaryReader(ms))
                        {
                            // The fields are read in the same order Serialize writes them, and the
                            // initializer assigns them in that textual order.
                            var token = new AntiForgeryData
                            {
                                Salt = br.ReadString(),
                                Value = br.ReadString(),
                                CreationDate = new DateTime(br.ReadInt64()),
                                Username = br.ReadString()
                            };
                            result = token;
                        }
                    } 
                }
                catch (Exception ex)
                {
                    // Every failure is reported with the single token-failure message, so
                    // OnAuthorization treats a bad token like a missing one. This covers bad
                    // Base64, data MachineKey rejects, and truncated content.
                    Tracer.TraceMessage("AntiForgeryDataSerializer Deserialize exception");
                    Tracer.TraceException(ex);
                    throw new HttpAntiForgeryException("A required anti-forgery token was not supplied or was invalid.", ex);
                }
                return result;
            }

            private static char HexDigit(int value)
            {
                // 0-9 map to '0'-'9', and 10-15 map to 'A'-'F'. For example, 12 gives 'A' + 2,
                // which is 'C'.
                return (value <= 9)
                    ? (char)(value + '0')
                    : (char)(value + ('A' - 10));
            }

            private static string HexToBase64(string hex)
            {
                // Reads two hex digits per byte, and an odd trailing digit is ignored. For
                // example, "3C" gives the byte 60.
                var numBytes = hex.Length / 2;
                var result = new byte[numBytes];
                for (var i = 0; i < numBytes; i++)
                {
                    result[i] = (byte)((HexValue(hex[i * 2]) << 4) + HexValue(hex[i * 2 + 1]));
                }
                return Convert.ToBase64String(result);
            }

            private static int HexValue(char digit)
            {
                // Handles only '0'-'9' and 'A'-'F', which is why Encoder upper-cases before
                // calling HexToBase64.
                return (digit <= '9')
                    ? (digit - '0')
                    : (digit - ('A' - 10));
            }

            public virtual string Serialize(AntiForgeryData token)
            {
                // A null token throws, while null fields inside a token are written as empty
                // strings through the property getters.
                if (token == null)
                {
                    throw new ArgumentNullException("token");
                }

                string result;

                using (var ms = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(ms))
                    {
                        bw.Write(token.Salt);
                        bw.Write(token.Value);
                        bw.Write(token.CreationDate.Ticks);
                        bw.Write(token.Username);

                        result = Encoder(ms.ToArray());
                    }
                }

                return result;
            }
        }
        #endregion

        /// <summary>
        /// Sorts strings that parse as Int32 first, in numeric order, and all other strings after
        /// them, compared ignoring case. For example, "10", "2", "b", "A" sort to "2", "10", "A",
        /// "b".
        /// </summary>
        public class NumericComparer : IComparer<string>
        {
            public int Compare(string s1, string s2)
            {
                // When both are numeric, one of the three comparisons always returns, so that case
                // never reaches the later checks.
                if (IsNumeric(s1) && IsNumeric(s2))
                {
                    if (Convert.ToInt32(s1) > Convert.ToInt32(s2))
                    {
                        return 1;
                    }
                    if (Convert.ToInt32(s1) < Convert.ToInt32(s2))
                    {
                        return -1;
                    }
                    if (Convert.ToInt32(s1) == Convert.ToInt32(s2))
                    {
                        return 0;
                    }
                }
                if (IsNumeric(s1) && !IsNumeric(s2))
                {
                    return -1;
                }
                if (!IsNumeric(s1) && IsNumeric(s2))
                {
                    return 1;
                }
                return String.Compare(s1, s2, true);
            }

            /// <summary>
            /// True when Convert.ToInt32 can parse the value's text, which allows a sign and
            /// surrounding whitespace. "3.5" gives false through FormatException, and a number
            /// beyond the Int32 range gives false through OverflowException.
            /// </summary>
            public static bool IsNumeric(object value)
            {
                try
                {
                    Convert.ToInt32(value.ToString());
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }
        }
    }
}
