using System.Collections.Generic;
using MinoTia.HL7.ITS;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The national waiting areas, and the one added, edited or deleted.
    /// </summary>
    public class WaitingAreaViewModel : BaseViewModel
    {
        public List<CD> WaitingAreaList { get; set; }
        public string WaitingAreaName { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public string DisplayButtonWhenMissingWaitingAreaText { get; set; }
        public string DisplayButtonWhenSuccessfullyEditAreaText { get; set; }
    }
}
