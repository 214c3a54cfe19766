using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// What every facility page shows: the signed-in user.
    /// </summary>
    public class BaseViewModel
    {
        public User LoggedUser { get; set; }
    }
}
