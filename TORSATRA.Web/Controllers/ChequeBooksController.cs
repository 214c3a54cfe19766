/*
 * Web API for cheques built on ChequeBookMgt. List reads copy each cheque into a new ChequeBook
 * and return it either as a Kendo DataSourceResult or as a plain list. Single lookups, creation
 * and amount-to-words conversion are handed to ChequeBookMgt. Creation stamps the caller's user id
 * before saving and replies with a one-item DataSourceResult.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class ChequeBooksController : ApiController
    {
        [System.Web.Http.ActionName("GetCheques")]
        public DataSourceResult GetCheques([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // Puts the newest cheque first, then ToDataSourceResult applies the request's filter,
            // sort, paging and grouping, so a request without its own sort sees date order.
            return new ChequeBookMgt().GetAll().Select(x => new ChequeBook()
            {
                Id = x.Id,
                Amount = x.Amount,
                AmountInWords = x.AmountInWords,
                BankId = x.BankId,
                BankCode = x.BankCode,
                BankName = x.BankName,
                BranchId = x.BranchId,
                BranchCode = x.BranchCode,
                BranchName = x.BranchName,
                CheckNo = x.CheckNo,
                Date = x.Date,
                PayeeName = x.PayeeName,
                PayeeOnly = x.PayeeOnly,
            }).OrderByDescending(x => x.Date).ToDataSourceResult(request);
        }

        [System.Web.Http.ActionName("GetAll")]
        public List<ChequeBook> GetAll()
        {
            return new ChequeBookMgt().GetAll().Select(x => new ChequeBook()
            {
                Id = x.Id,
                Amount = x.Amount,
                AmountInWords = x.AmountInWords,
                BankId = x.BankId,
                BankCode = x.BankCode,
                BankName = x.BankName,
                BranchId = x.BranchId,
                BranchCode = x.BranchCode,
                BranchName = x.BranchName,
                CheckNo = x.CheckNo,
                Date = x.Date,
                PayeeName = x.PayeeName,
                PayeeOnly = x.PayeeOnly,
            }).ToList();
        }

        [System.Web.Http.ActionName("GetCheque")]
        public ChequeBook GetCheque(int id)
        {
            // The fetched object is returned without the field-by-field copy the list actions use.
            ChequeBook item = new ChequeBookMgt().GetById(id);
            if (item == null)
            {
                // A missing id produces a 404 response instead of a null body.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return item;
        }

        public HttpResponseMessage PostCheque(ChequeBook item)
        {
            if (ModelState.IsValid)
            {
                // The creator comes from the authenticated identity and overwrites whatever the
                // posted body held.
                item.CreatedUserId = User.Identity.GetUserId();
                item = new ChequeBookMgt().Add(item);
                // Wrapping the saved cheque in a one-row DataSourceResult with Total 1 gives the
                // client the same shape the grid read returns.
                DataSourceResult dataSource = new DataSourceResult()
                {
                    Data = new ChequeBook[] { item },
                    Total = 1
                };
                HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Created, dataSource);
                // The Location header is built from the "DefaultApi" route, using the Id on the
                // object that Add returned.
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = item.Id }));
                return response;
            }
            else
            {
                // Invalid bindings get a 400 carrying the ModelState errors, and nothing is saved.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }

        [System.Web.Http.ActionName("HumanizeAmount")]
        public string HumanizeAmount(decimal amount)
        {
            return new ChequeBookMgt().HumanizeAmount(amount);
        }
    }
}
