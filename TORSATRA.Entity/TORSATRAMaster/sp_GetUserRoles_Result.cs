/*
 * Carries one user-and-role identifier pair as plain settable strings, either of which may be
 * null.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class sp_GetUserRoles_Result {
        public string UserId {
            get;
            set;
        }
        public string RoleId {
            get;
            set;
        }
    }
}
