/*
 * Pairs a Visn with a count of logged users, for per-region VISN listings.
 */
using System.Web;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    public class VisnItemModel
    {
        public Visn Visn { get; set; }
        public int LoggedUsers { get; set; }
    }
}
