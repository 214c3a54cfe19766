using System.Collections.Generic;
using TORSATRA.Facade.Data;

namespace TORSATRA.Web.Models
{
    /// <summary>
    /// The facility's EMS staff, and the member added, edited or deleted: a user of the EmsStaff
    /// role (EMSUsers lists them) with a PIN.
    /// </summary>
    public class EmsStaffViewModel : BaseViewModel
    {
        public List<EmsStaff> EmsUserList { get; set; }
        public List<string> EMSUsers { get; set; }
        public string EmsStaffId { get; set; }
        public string EmsUserName { get; set; }
        public string Pin { get; set; }
        public string RadioCheckedValue { get; set; }
    }
}
