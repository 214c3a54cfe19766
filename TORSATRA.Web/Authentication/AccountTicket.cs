/*
 * Packs the account fields into the Forms ticket's user data and reads them back, splitting on '|'
 * and ','.
 */
using System;
using System.Linq;
using System.Web.Security;

namespace TORSATRA.Authentication
{
    /// <summary>
    /// What the Forms ticket carries besides the user name: "userId|entityId|role,role".
    /// </summary>
    public class AccountTicket
    {
        public string UserId { get; set; }
        public int EntityId { get; set; }
        public string[] Roles { get; set; }

        public string Write()
        {
            return UserId + "|" + EntityId + "|" + string.Join(",", Roles);
        }

        public static AccountTicket Read(FormsAuthenticationTicket ticket)
        {
            // Null user data reads as one empty part: an empty UserId, EntityId 0 and no roles. An
            // EntityId that is not a number makes int.Parse throw.
            var parts = (ticket.UserData ?? "").Split('|');
            return new AccountTicket
            {
                UserId = parts[0],
                EntityId = parts.Length > 1 ? int.Parse(parts[1]) : 0,
                Roles = parts.Length > 2 ? parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0],
            };
        }
    }
}
