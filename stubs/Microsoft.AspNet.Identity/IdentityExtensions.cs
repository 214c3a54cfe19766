// Stand-in for ASP.NET Identity's IdentityExtensions (the Identity packages are not served):
// the signed-in user's id is the NameIdentifier claim of the principal's identity.
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        public static string GetUserId(this IIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            var claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
            return claim?.Value;
        }

        public static T GetUserId<T>(this IIdentity identity) where T : IConvertible
        {
            var id = identity.GetUserId();
            return id == null ? default(T) : (T)Convert.ChangeType(id, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
