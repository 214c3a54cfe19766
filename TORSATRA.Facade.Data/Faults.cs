using System;

namespace TORSATRA.Facade.Fault
{
    /// <summary>
    /// An error of the facility services, shown by the Exception page.
    /// </summary>
    public class BaseFacadeException : Exception
    {
        public BaseFacadeException(Exception inner) : base(inner.Message, inner)
        {
        }

        public BaseFacadeException(string message) : base(message)
        {
        }

        public BaseFacadeException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Nobody is signed in, so there is no profile to give.
    /// </summary>
    public class UserProfileEmptyException : Exception
    {
        public UserProfileEmptyException() : base("No user is signed in.")
        {
        }
    }
}

namespace TORSATRA.FaultContracts
{
    using TORSATRA.Facade.Fault;

    /// <summary>A fault of the workflow services; ServiceFault is the fault itself.</summary>
    public class GenericWFServiceFault
    {
        public object ServiceFault { get; set; }
    }

    /// <summary>A workflow refused an operation, such as creating an item that already exists.</summary>
    public class WFInvalidOperation : BaseFacadeException
    {
        public WFInvalidOperation(string friendlyMessage) : base(friendlyMessage)
        {
            FriendlyMessage = friendlyMessage;
        }

        public string FriendlyMessage { get; set; }
    }

    public class CustomSQLException
    {
        public string SPName { get; set; }
        public string ErrorMessage { get; set; }
        public int LineNumber { get; set; }
    }

    public class ConfigValueException
    {
        public string Key { get; set; }
        public string UserName { get; set; }
        public string Section { get; set; }
        public string Message { get; set; }
    }

    public class DefaultConfigException
    {
        public string UserName { get; set; }
        public string Message { get; set; }
    }

    public class EntityNotFoundException
    {
        public string MethodType { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class NullParameterException
    {
        public string ParameterName { get; set; }
        public string MethodType { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class OtherException
    {
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
    }

    public class GenericException
    {
        public string FriendlyMessage { get; set; }
    }

    public class WfOtherException
    {
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
    }
}
