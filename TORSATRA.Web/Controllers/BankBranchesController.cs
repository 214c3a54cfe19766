/*
 * Read-only JSON endpoints for bank branches. Each one loads every branch through BankBranchMgt
 * and copies five fields into new BankBranch objects; one returns them all and the other filters
 * them by bank.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRAMaster;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class BankBranchesController : ApiController
    {
        public List<BankBranch> GetAll()
        {
            return new BankBranchMgt().GetAll().Select(x => new BankBranch()
            {
                Id = x.Id,
                BranchCode = x.BranchCode,
                Name = x.Name,
                Notes = x.Notes,
                BankId = x.BankId,
            }).ToList();
        }

        public List<BankBranch> GetAllByBank(int? bankId)
        {
            // The filter runs after GetAll and compares BankId with the nullable argument, so with
            // bankId 3 only branches whose BankId is 3 are returned.
            return new BankBranchMgt().GetAll().Where(x => x.BankId == bankId).Select(x => new BankBranch()
            {
                Id = x.Id,
                BranchCode = x.BranchCode,
                Name = x.Name,
                Notes = x.Notes,
                BankId = x.BankId,
            }).ToList();
        }
    }
}
