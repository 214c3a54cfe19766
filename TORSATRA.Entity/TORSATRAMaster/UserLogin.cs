/*
 * Links an external provider's key to the account that UserId names.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    public class UserLogin
    {
        public string LoginProvider { get; set; }
        public string ProviderKey { get; set; }
        public string UserId { get; set; }

        public virtual User User { get; set; }
    }
}
