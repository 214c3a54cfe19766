/*
 * Read-only endpoint that lists every bank from BankMgt, copying each into a new Bank that carries
 * only Id, BankCode, Name, SWIFT and Note, with any other property left at its default.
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
    public class BanksController : ApiController
    {
        public List<Bank> GetAll()
        {
            return new BankMgt().GetAll().Select(x => new Bank()
            {
                Id = x.Id,
                BankCode = x.BankCode,
                Name = x.Name,
                SWIFT = x.SWIFT,
                Note = x.Note,
            }).ToList();
        }
    }
}
