/*
 * Saves a whole bill through BillMgt.SaveBill, passing the signed-in user id as a separate
 * argument. It answers 200 with only the saved bill's Id and a Location header built from the
 * DefaultApi route. An invalid model gets 400 with the ModelState errors.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Microsoft.AspNet.Identity;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class BillsController : ApiController
    {
        public HttpResponseMessage PostBill(BillHeader bill)
        {
            if (ModelState.IsValid)
            {
                var savedbill = new BillMgt().SaveBill(bill, User.Identity.GetUserId());
                var response = Request.CreateResponse(HttpStatusCode.OK, savedbill.Id);
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = savedbill.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
