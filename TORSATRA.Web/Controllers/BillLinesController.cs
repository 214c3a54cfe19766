/*
 * Web API endpoints for the lines of a bill, looked up by bill header id through BillLineMgt. The
 * grid read copies a subset of each line's fields, puts higher Ids first and applies Kendo paging
 * and filtering. The list reads copy a wider set of fields. One list read comes from
 * VBillLinesWithGoodReturnBillHeaderMgt and adds details of the bill that a good return refers to.
 * A single read returns the stored line or a 404. Posts stamp the creator and answer 201.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class BillLinesController : ApiController
    {
        public DataSourceResult GetBillLines([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, long headerId)
        {
            // BillHeaderId, ItemName, WholeSale, uid and Value are not copied, so grid rows carry
            // their defaults. Sorting by Id descending runs before ToDataSourceResult, so lines
            // with higher Ids come first unless the request supplies its own sort.
            return new BillLineMgt().GetByHeaderId(headerId).Select(x => new BillLine
            {
                Id = x.Id,
                ItemId = x.ItemId,
                UnitPrice = x.UnitPrice,
                Sale = x.Sale,
                FreeIssue = x.FreeIssue,
                Damage = x.Damage,
                Expire = x.Expire,
                GoodReturn = x.GoodReturn,
                Discount = x.Discount,
                Deduction = x.Deduction,
                Amount = x.Amount,
                GoodReturnReferenceBillHeaderId = x.GoodReturnReferenceBillHeaderId
            }).OrderByDescending(x => x.Id).ToDataSourceResult(request);
        }

        public BillLine GetBillLine(long id)
        {
            BillLine billLine = new BillLineMgt().GetById(id);
            if (billLine == null)
            {
                // Throwing HttpResponseException makes Web API send the 404 response in place of a
                // return value.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return billLine;
        }
        /// <summary>
        /// Here id is a bill header id, not a line id. Web API tells this overload apart from the
        /// grid read by the parameters present: id here, and request plus headerId there. It
        /// returns every copied field as a plain list with no paging.
        /// </summary>
        public List<BillLine> GetBillLines(long id)
        {
            return new BillLineMgt().GetByHeaderId(id).Select(x => new BillLine
            {
                Id = x.Id,
                BillHeaderId = x.BillHeaderId,
                ItemId = x.ItemId,
                ItemName = x.ItemName,
                UnitPrice = x.UnitPrice,
                WholeSale = x.WholeSale,
                Sale = x.Sale,
                FreeIssue = x.FreeIssue,
                GoodReturn = x.GoodReturn,
                Damage = x.Damage,
                Expire = x.Expire,
                Discount = x.Discount,
                Deduction = x.Deduction,
                uid = x.uid,
                Amount = x.Amount,
                Value = x.Value,
                GoodReturnReferenceBillHeaderId = x.GoodReturnReferenceBillHeaderId
            }).ToList();
        }
        /// <summary>
        /// Carries the same fields as GetBillLines(id), plus the number, billing date and amount of
        /// the bill that each good return refers to.
        /// </summary>
        public List<v_BillLinesWithGoodReturnBillHeader> GetBillLinesWithGoodReturnBillHeader(long id)
        {
            return new VBillLinesWithGoodReturnBillHeaderMgt().GetByHeaderId(id).Select(x => new v_BillLinesWithGoodReturnBillHeader
            {
                Id = x.Id,
                BillHeaderId = x.BillHeaderId,
                ItemId = x.ItemId,
                ItemName = x.ItemName,
                UnitPrice = x.UnitPrice,
                WholeSale = x.WholeSale,
                Sale = x.Sale,
                FreeIssue = x.FreeIssue,
                GoodReturn = x.GoodReturn,
                Damage = x.Damage,
                Expire = x.Expire,
                Discount = x.Discount,
                Deduction = x.Deduction,
                uid = x.uid,
                Amount = x.Amount,
                Value = x.Value,
                GoodReturnReferenceBillHeaderId = x.GoodReturnReferenceBillHeaderId,
                GoodReturnReferenceBillNo = x.GoodReturnReferenceBillNo,
                GoodReturnReferenceBillingDate = x.GoodReturnReferenceBillingDate,
                GoodReturnReferenceBillAmount = x.GoodReturnReferenceBillAmount
            }).ToList();
        }

        /// <summary>
        /// CreatedUserId is overwritten from the signed-in user. The 201 body wraps the saved line
        /// in a one-item DataSourceResult, and Location points at the new Id through the DefaultApi
        /// route. An invalid model returns 400 with the ModelState errors.
        /// </summary>
        public HttpResponseMessage PostBillLine(BillLine billLine)
        {
            if (ModelState.IsValid)
            {
                billLine.CreatedUserId = User.Identity.GetUserId();
                billLine = new BillLineMgt().Add(billLine);
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult() { Data = new[] { billLine }, Total = 1 });
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = billLine.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
