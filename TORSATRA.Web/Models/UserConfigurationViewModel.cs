using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// A user's profile and read and write access at the signed-in user's own facility.
    /// </summary>
    public class UserConfigurationViewModel : BaseViewModel
    {
        public User Data { get; set; }
        /// <summary>The default profile, which holds no facility access.</summary>
        public bool IsDefaultUser { get { return Data == null || Data.UserName == "Default"; } }
        public string SiteName { get; set; }
        public string VISNNo { get; set; }
        public string RegionNo { get; set; }
        public CDList StrictDecisions { get; set; }
    }
}
