using System;
using System.Web;

namespace TORSATRA.Authentication
{
    /// <summary>
    /// The request's session, as the facility services know it.
    /// </summary>
    public static class ProxyManager
    {
        public static string GetCurrentSessionID2()
        {
            return HttpContext.Current.Session.SessionID;
        }
    }

    /// <summary>The signed-in user has no profile of the facility side.</summary>
    public class UserHasNoProfileException : Exception
    {
    }

    /// <summary>The signed-in user has no role of the facility side.</summary>
    public class UserHasNoRoleException : Exception
    {
    }
}
