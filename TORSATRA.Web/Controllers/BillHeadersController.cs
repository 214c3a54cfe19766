/*
 * Exposes bill headers over Web API to signed-in users. The two grid reads take rows from
 * VBillHeaderViewMgt, copy them into BillHeader objects, order them by Id descending, and hand
 * them to Kendo's ToDataSourceResult for the grid's paging, sorting and filtering. The two
 * customer lookups read BillHeaderMgt records for one customer, leave out a given bill, and return
 * a plain list with the latest billing date first. POST stamps the caller's user id, stores the
 * header through BillHeaderMgt, and answers 201 Created with a one-row DataSourceResult and a
 * Location link.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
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
    /// <summary>
    /// Applied at class level, so every action here rejects unauthenticated requests.
    /// </summary>
    [Authorize]
    public class BillHeadersController : ApiController
    {
        // GET: api/BillHeaders
        public DataSourceResult GetBillHeaders([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // The view's AreaShortName and CustomerShortName fill AreaName and CustomerName, and a
            // null Finalized becomes false. The Id-descending order comes before the grid
            // request's own sort and paging are applied.
            return new VBillHeaderViewMgt().GetAll()
                .Select(x => new BillHeader
                {
                    Id = x.Id,
                    BillNo = x.BillNo,
                    BillingDate = x.BillingDate,
                    VehicleId = x.VehicleId,
                    VehicleNo = x.VehicleNo,
                    AreaId = x.AreaId,
                    AreaName = x.AreaShortName,
                    CustomerId = x.CustomerId,
                    CustomerName = x.CustomerShortName,
                    Discount = x.Discount,
                    Deduction = x.Deduction,
                    Amount = x.Amount,
                    PaidAmount = x.PaidAmount,
                    DeliveryDate = x.DeliveryDate,
                    Finalized = x.Finalized.HasValue?x.Finalized.GetValueOrDefault():false,
                    BillStatusId = x.BillStatusId,
                    CreatedDateTime = x.CreatedDateTime
                })
                .OrderByDescending(x => x.Id)
                .ToDataSourceResult(request);
        }

        // GET: api/BillHeaders
        public DataSourceResult GetBillHeaders([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, bool showAllBills)
        {
            // Web API picks this overload when the query string carries showAllBills, which is
            // passed on to GetAll. The projection and ordering match the parameterless-flag
            // version above.
            return new VBillHeaderViewMgt().GetAll(showAllBills)
                .Select(x => new BillHeader
                {
                    Id = x.Id,
                    BillNo = x.BillNo,
                    BillingDate = x.BillingDate,
                    VehicleId = x.VehicleId,
                    VehicleNo = x.VehicleNo,
                    AreaId = x.AreaId,
                    AreaName = x.AreaShortName,
                    CustomerId = x.CustomerId,
                    CustomerName = x.CustomerShortName,
                    Discount = x.Discount,
                    Deduction = x.Deduction,
                    Amount = x.Amount,
                    PaidAmount = x.PaidAmount,
                    DeliveryDate = x.DeliveryDate,
                    Finalized = x.Finalized.HasValue ? x.Finalized.GetValueOrDefault() : false,
                    BillStatusId = x.BillStatusId,
                    CreatedDateTime = x.CreatedDateTime
                })
                .OrderByDescending(x => x.Id)
                .ToDataSourceResult(request);
        }

        // /api/BillHeaders/:customerId
        [ActionName("GetBillHeadersByCustomerId")]
        public List<BillHeader> GetBillHeadersByCustomerId(int customerId, long billHeaderId)
        {
            // Only six fields are filled; the rest keep their defaults. For example, bills 10 and
            // 11 billed on the same day and bill 12 billed later, with billHeaderId 12, return 10
            // and 11 ordered by BillNo.
            return new BillHeaderMgt().GetByCustomerId(customerId)
                .Select(x => new BillHeader
                {
                    Id = x.Id,
                    BillNo = x.BillNo,
                    BillingDate = x.BillingDate,
                    CustomerId = x.CustomerId,
                    Amount = x.Amount,
                    PaidAmount = x.PaidAmount
                })
                .Where(x => x.Id != billHeaderId)
                .OrderByDescending(x => x.BillingDate)
                .ThenBy(x => x.BillNo)
                .ToList();
        }

        // /api/BillHeaders/:customerId
        [ActionName("GetPreviousBillHeadersByCustomerId")]
        public List<BillHeader> GetPreviousBillHeadersByCustomerId(int customerId, long billHeaderId, System.DateTime date)
        {
            // Same as the lookup above, plus a strict date filter: a bill whose BillingDate equals
            // date exactly is dropped along with the excluded billHeaderId.
            return new BillHeaderMgt().GetByCustomerId(customerId)
                .Select(x => new BillHeader
                {
                    Id = x.Id,
                    BillNo = x.BillNo,
                    BillingDate = x.BillingDate,
                    CustomerId = x.CustomerId,
                    Amount = x.Amount,
                    PaidAmount = x.PaidAmount
                })
                .Where(x => x.Id != billHeaderId && x.BillingDate < date)
                .OrderByDescending(x => x.BillingDate)
                .ThenBy(x => x.BillNo)
                .ToList();
        }

        // GET: api/BillHeaders/5
        public BillHeader GetBillHeader(int id)
        {
            // Returns the stored record as is, without the trimmed projection the list actions
            // use.
            BillHeader billHeader = new BillHeaderMgt().GetById(id);
            if (billHeader == null)
            {
                // Throwing HttpResponseException makes Web API send this 404 instead of a server
                // error.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return billHeader;
        }

        // POST: api/BillHeaders
        public HttpResponseMessage PostBillHeader(BillHeader billHeader)
        {
            if (ModelState.IsValid)
            {
                // Overwrites any CreatedUserId the client sent with the authenticated user's id.
                billHeader.CreatedUserId = User.Identity.GetUserId();
                new BillHeaderMgt().Add(billHeader);

                var result = new DataSourceResult();
                // Wraps the single saved record in the same DataSourceResult shape the grid reads
                // return.
                result.Data = new[] { billHeader };
                result.Total = 1;

                var response = Request.CreateResponse(HttpStatusCode.Created, result);
                // Builds the URL from the DefaultApi route using billHeader.Id as it stands after
                // Add.
                response.Headers.Location = new System.Uri(Url.Link("DefaultApi", new { id = billHeader.Id }));
                return response;
            }
            else
            {
                // Returns 400 with the model-state errors as the body.
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
