/*
 * Builds the error page shown after a facade call fails: the action reads the last
 * BaseFacadeException from TempData, unwraps its inner service fault and tests it against a fixed
 * sequence of fault-contract detail types. The first matching branch formats that detail's fields
 * into a text message and returns the default view with a new BaseFacadeException carrying the
 * message and, in most branches, a strongly typed fault. A workflow invalid-operation fault goes
 * to the WFException view instead. Entry and exit tracing bracket the action, with the exit call
 * in a finally block so it runs on every return path.
 */
namespace TORSATRA.Web.Controllers
{
    using System;
    using System.Text;
    using System.Web.Mvc;
    using TORSATRA.Facade.Fault;
    using TORSATRA.FaultContracts;
    using TORSATRA.Utils;
    using MinoTia.Tracing;
    using System.Reflection;
    using System.ServiceModel;

    /// <summary>
    /// Contains actions that handle exceptions.
    /// </summary>
    public class ExceptionController : Controller
    {
        /// <summary>
        /// Show last error.
        /// </summary>
        /// <returns>The view with exception.</returns>
        [ReadPermissionAuthFilter]
        public ActionResult Index()
        {
            // The entry timestamp is taken before the try block so the finally block can pass it
            // to IWTrace.Exit together with the exit time.
            DateTime entryDateTime = DateTime.UtcNow;
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(MethodInfo.GetCurrentMethod(), entryDateTime);
            }
            try
            {
                // Everything below works on the InnerException of the error read here, not on the
                // stored error itself.
                BaseFacadeException baseError = TempData.Get<BaseFacadeException>();

                // This placeholder is always replaced by one of the two branches below.
                var exception = new Exception();
                var message = new StringBuilder();
                // A workflow service fault carries the real fault inside Detail.ServiceFault,
                // which is rewrapped as FaultException<object> so the later checks see it through
                // their object-detail clauses; for example, a GenericWFServiceFault whose
                // ServiceFault is a CustomSQLException reaches the SQL branch through its second
                // condition.
                if (baseError.InnerException is FaultException<GenericWFServiceFault>)
                {
                    var fault = baseError.InnerException as FaultException<GenericWFServiceFault>;
                    var serviceException = new FaultException<object>(fault.Detail.ServiceFault);
                    exception = serviceException;
                }
                else
                {
                    exception = baseError.InnerException;
                }
                // The error is handed back through TempData.Put before any view is chosen, so this
                // happens on every branch, including the final fallback.
                TempData.Put(baseError);

                // Each typed branch accepts either a strongly typed fault or an object-detail
                // fault whose detail has that type, and in the second case rebuilds a typed
                // FaultException from the detail so one formatting block serves both shapes.
                if (exception is FaultException<CustomSQLException> ||
                    (exception is FaultException<object> && (exception as FaultException<object>).Detail is CustomSQLException))
                {
                    var customSqlException = exception as FaultException<CustomSQLException>;
                    if (customSqlException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as CustomSQLException;
                        customSqlException = new FaultException<CustomSQLException>(detail);
                    }

                    // Produces one line per field, labelled error message, stored procedure and
                    // line number, in that order.
                    message.Append("Error message: ");
                    message.AppendLine(customSqlException.Detail.ErrorMessage);
                    message.Append("Stored procedure: ");
                    message.AppendLine(customSqlException.Detail.SPName);
                    message.Append("Line number: ");
                    message.AppendLine(customSqlException.Detail.LineNumber.ToString());

                    // The view model pairs the formatted text with the typed fault as its inner
                    // exception.
                    return View(new BaseFacadeException(message.ToString(), customSqlException));
                }
                if (exception is FaultException<ConfigValueException> ||
                   (exception is FaultException<object> && (exception as FaultException<object>).Detail is ConfigValueException))
                {
                    var configValueException = exception as FaultException<ConfigValueException>;
                    if (configValueException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as ConfigValueException;
                        configValueException = new FaultException<ConfigValueException>(detail);
                    }

                    // Configuration value errors list key, user name, section and message, in that
                    // order.
                    message.Append("Key: ");
                    message.AppendLine(configValueException.Detail.Key);
                    message.Append("User name: ");
                    message.AppendLine(configValueException.Detail.UserName);
                    message.Append("Section: ");
                    message.AppendLine(configValueException.Detail.Section);
                    message.Append("Message: ");
                    message.AppendLine(configValueException.Detail.Message);

                    return View(new BaseFacadeException(message.ToString(), configValueException));
                }
                if (exception is FaultException<DefaultConfigException> ||
                   (exception is FaultException<object> && (exception as FaultException<object>).Detail is DefaultConfigException))
                {
                    var defaultConfigException = exception as FaultException<DefaultConfigException>;
                    if (defaultConfigException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as DefaultConfigException;
                        defaultConfigException = new FaultException<DefaultConfigException>(detail);
                    }

                    // Default configuration errors show only the user name and message.
                    message.Append("User name: ");
                    message.AppendLine(defaultConfigException.Detail.UserName);
                    message.Append("Message: ");
                    message.AppendLine(defaultConfigException.Detail.Message);

                    return View(new BaseFacadeException(message.ToString(), defaultConfigException));
                }
                if (exception is FaultException<EntityNotFoundException> ||
                    (exception is FaultException<object> && (exception as FaultException<object>).Detail is EntityNotFoundException))
                {
                    var entityNotFoundException = exception as FaultException<EntityNotFoundException>;
                    if (entityNotFoundException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as EntityNotFoundException;
                        entityNotFoundException = new FaultException<EntityNotFoundException>(detail);
                    }

                    // MethodType is converted with ToString, so the line shows whatever text that
                    // value's type produces.
                    message.Append("Method type: ");
                    message.AppendLine(entityNotFoundException.Detail.MethodType.ToString());
                    message.Append("Error message: ");
                    message.AppendLine(entityNotFoundException.Detail.ErrorMessage);

                    return View(new BaseFacadeException(message.ToString(), entityNotFoundException));
                }
                if (exception is FaultException<NullParameterException> ||
                    (exception is FaultException<object> && (exception as FaultException<object>).Detail is NullParameterException))
                {
                    var nullParameterException = exception as FaultException<NullParameterException>;
                    if (nullParameterException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as NullParameterException;
                        nullParameterException = new FaultException<NullParameterException>(detail);
                    }

                    // Null-parameter errors add the parameter name ahead of the method type and
                    // error message.
                    message.Append("Parameter name: ");
                    message.AppendLine(nullParameterException.Detail.ParameterName);
                    message.Append("Method type: ");
                    message.AppendLine(nullParameterException.Detail.MethodType.ToString());
                    message.Append("Error message: ");
                    message.AppendLine(nullParameterException.Detail.ErrorMessage);

                    return View(new BaseFacadeException(message.ToString(), nullParameterException));
                }
                // This branch and the workflow one below format the same two fields, error message
                // and stack trace, each from its own detail type.
                if (exception is FaultException<OtherException> ||
                   (exception is FaultException<object> && (exception as FaultException<object>).Detail is OtherException))
                {
                    var otherException = exception as FaultException<OtherException>;
                    if (otherException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as OtherException;
                        otherException = new FaultException<OtherException>(detail);
                    }
                    message.Append("Error message: ");
                    message.AppendLine(otherException.Detail.ErrorMessage);
                    message.Append("Stack trace: ");
                    message.AppendLine(otherException.Detail.StackTrace);

                    return View(new BaseFacadeException(message.ToString(), otherException));
                }
                // Unlike the other branches, GenericException is matched only when strongly typed;
                // an object-detail GenericException falls through to the catch-all object branch.
                // Only its friendly message is shown, and no inner exception is attached to the
                // view model.
                if (exception is FaultException<GenericException>)
                {
                    var genericException = exception as FaultException<GenericException>;

                    message.Append(genericException.Detail.FriendlyMessage);

                    return View(new BaseFacadeException(message.ToString()));
                }
                if (exception is FaultException<WfOtherException> ||
                   (exception is FaultException<object> && (exception as FaultException<object>).Detail is WfOtherException))
                {
                    var wfOtherException = exception as FaultException<WfOtherException>;
                    if (wfOtherException == null)
                    {
                        var detail = (exception as FaultException<object>).Detail as WfOtherException;
                        wfOtherException = new FaultException<WfOtherException>(detail);
                    }

                    message.Append("Error message: ");
                    message.AppendLine(wfOtherException.Detail.ErrorMessage);
                    message.Append("Stack trace: ");
                    message.AppendLine(wfOtherException.Detail.StackTrace);

                    return View(new BaseFacadeException(message.ToString(), wfOtherException));
                }
                // WFInvalidOperation is recognised only as an object detail, the shape produced by
                // unwrapping a workflow service fault above.
                if ((exception is FaultException<object> && (exception as FaultException<object>).Detail is WFInvalidOperation))
                {
                    var wfInvalidOperation = (exception as FaultException<object>).Detail as WFInvalidOperation;
                    var strongTypefaultException = new FaultException<WFInvalidOperation>(wfInvalidOperation);

                    // The friendly message is wrapped in inline h4 markup, which reaches the
                    // WFException view as part of the message text.
                    message.Append("<h4 style=\"display:inline;\">");
                    message.Append(strongTypefaultException.Detail.FriendlyMessage);
                    message.AppendLine("</h4>");
                    message.AppendLine();

                    // Selects the WFException view by name instead of the default view used by
                    // every other branch.
                    return View("WFException", new BaseFacadeException(message.ToString(), strongTypefaultException));
                }
                // Catch-all for any remaining object-detail fault; it must stay after the specific
                // checks, because every unwrapped workflow fault also passes this test and would
                // otherwise skip its typed formatting.
                if (exception is FaultException<object>)
                {
                    var faultException = exception as FaultException<object>;

                    message.Append("Error message: ");
                    message.AppendLine(faultException.Message);
                    message.Append("Stack trace: ");
                    // A FaultException created by the rewrap above and never thrown has a null
                    // StackTrace, so only a line break is appended in that case.
                    message.AppendLine(faultException.StackTrace);

                    return View(new BaseFacadeException(message.ToString(), faultException));
                }

                // An inner exception that is not FaultException<object> and matched no typed
                // branch is shown through the stored error unchanged.
                return View(baseError);
            }
            finally
            {
                // Runs after every early return from the branches above as well as after the
                // fallback.
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(MethodInfo.GetCurrentMethod(), DateTime.UtcNow, entryDateTime);
                }
            }
        }
    }
}
