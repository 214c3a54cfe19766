/*
 * Serves lots over an authorized Web API. Both grid endpoints copy the stored quantities, truncate
 * the creation time to its date and order the rows by item and then by day before applying the
 * grid request. One endpoint covers all lots and the other covers one item. Lookup returns the
 * stored lot or a 404. Creation saves through LotMgt with the caller's id and returns 201.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class LotsController : ApiController
    {
        public DataSourceResult GetLots([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            // CreatedDateTime.Date drops the time of day, so lots of one item created on the same
            // day share a sort key. The fixed ordering is applied before the request's own paging
            // and sorting.
            return new LotMgt().GetAll().Select(x => new Lot { Id = x.Id, ItemId = x.ItemId, Case = x.Case, Piece = x.Piece, Quantity = x.Quantity, FreeCase = x.FreeCase, FreePiece = x.FreePiece, FreeQuantity = x.FreeQuantity, CreatedDateTime = x.CreatedDateTime.Date }).OrderBy(x=>x.ItemId).ThenBy(x => x.CreatedDateTime).ToDataSourceResult(request);
        }
        public DataSourceResult GetAllByItemId([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int itemId)
        {
            // itemId binds from the request alongside the grid parameters. Only that item's lots
            // come back, ordered the same way.
            return new LotMgt().GetAllByItemId(itemId).Select(x => new Lot { Id = x.Id, ItemId = x.ItemId, Case = x.Case, Piece = x.Piece, Quantity = x.Quantity, FreeCase = x.FreeCase, FreePiece = x.FreePiece, FreeQuantity = x.FreeQuantity, CreatedDateTime = x.CreatedDateTime.Date }).OrderBy(x => x.ItemId).ThenBy(x => x.CreatedDateTime).ToDataSourceResult(request);
        }
        public Lot GetLot(int id)
        {
            var item = new LotMgt().GetById(id);
            if (item == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }
            return item;
        }
        public HttpResponseMessage PostLot(Lot lot)
        {
            if (ModelState.IsValid)
            {
                lot.CreatedUserId = User.Identity.GetUserId();
                // The user id goes to Add separately as well as on the lot itself.
                lot = new LotMgt().Add(lot, User.Identity.GetUserId());

              
                // The saved lot is returned as a one-row DataSourceResult, with its new Id used in
                // the Location header.
                var response = Request.CreateResponse(HttpStatusCode.Created, new DataSourceResult { Data = new[] { lot }, Total = 1 });
                response.Headers.Location = new Uri(Url.Link("DefaultApi", new { id = lot.Id }));
                return response;
            }
            else
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
            }
        }
    }
}
