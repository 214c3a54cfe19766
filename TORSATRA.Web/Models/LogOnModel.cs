using System.ComponentModel.DataAnnotations;

namespace TORSATRA.Web.Models
{
    public class LogOnModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>The company to open; without one, the first open to the user.</summary>
        public int? EntityId { get; set; }

        public bool RememberMe { get; set; }
    }
}
