/*
 * Holds a VISN's identifier and display name for view selection lists.
 */
using System.Web;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    public class VisnModel
    {
        public II Id { get; set; }
        public string Name { get; set; }
    }
}
