/*
 * Web API endpoints for one vehicle's road distribution sheet on a given date. The grid reads rows
 * through GetRoadDistributions and saves edits through PutRoadDistribution, while the POST actions
 * report or perform finalization. Each action creates a new RoadDistributionMgt and delegates to
 * it, so the controller keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using TORSATRA.Entity.TORSATRATenant;
using TORSATRA.BL;
using System.Linq.Expressions;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class RoadDistributionsController : ApiController
    {
        public DataSourceResult GetRoadDistributions([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int vehicleId, DateTime date, bool showAllItems)
        {
            List<RoadDistribution> roadDistributions = new RoadDistributionMgt().GetByVehicleDate(vehicleId, date, showAllItems);

            // Each row is copied into a new RoadDistribution carrying only the listed scalar
            // fields, so any other property keeps its default in the response. The rows are then
            // ordered by ItemId.
            var result = roadDistributions.Select(x => new RoadDistribution
            {
                Id = x.Id,
                VehicleId = x.VehicleId,
                ItemId = x.ItemId,
                UnitsPerCase = x.UnitsPerCase,
                BalanceStockCase = x.BalanceStockCase,
                BalanceStockPiece = x.BalanceStockPiece,
                BalanceStockQuantity = x.BalanceStockQuantity,
                LoadingCase = x.LoadingCase,
                LoadingPiece = x.LoadingPiece,
                LoadingQuantity = x.LoadingQuantity,
                UnloadingCase = x.UnloadingCase,
                UnloadingPiece = x.UnloadingPiece,
                UnloadingQuantity = x.UnloadingQuantity,
                RoadDistributionQuantity = x.RoadDistributionQuantity,
                BillingQuantity = x.BillingQuantity,
                BillingFreeQuantity = x.BillingFreeQuantity,
                Varience = x.Varience,
                FinalizedUserId = x.FinalizedUserId,
                FinalizedDateTime = x.FinalizedDateTime,
                StockQuantity = x.StockQuantity,
                StockFreeQuantity = x.StockFreeQuantity,
                BarCode = x.BarCode
            }
                            ).OrderBy(x => x.ItemId);
            // The rows are already in memory, so the Kendo request's paging, sorting, filtering
            // and grouping are applied to the ordered sequence here.
            return result.ToDataSourceResult(request);
        }

        public RoadDistribution GetRoadDistribution(int id)
        {
            RoadDistribution roadDistribution = new RoadDistributionMgt().GetById(id);
            // An unknown id becomes a 404 response instead of an empty body.
            if (roadDistribution == null)
            {
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            return roadDistribution;
        }

        /// <summary>
        /// Reached by its action name and only through POST. It returns the date the business layer
        /// reports as the vehicle's last finalization.
        /// </summary>
        [System.Web.Http.ActionName("LastFinalized")]
        [HttpPost]
        public DateTime LastFinalized(int vehicleId)
        {
            return new RoadDistributionMgt().LastFinalized(vehicleId);
        }

        [System.Web.Http.ActionName("ToBeFinalized")]
        [HttpPost]
        public List<DateTime> ToBeFinalized(int vehicleId)
        {
            // The dates from the business layer are sorted earliest first before they are
            // returned.
            return new RoadDistributionMgt().ToBeFinalized(vehicleId).OrderBy(x => x).ToList();
        }

        
        /// <summary>
        /// Returns the Boolean that RoadDistributionMgt gives for this vehicle and date, taking the
        /// date first and the vehicle second.
        /// </summary>
        [System.Web.Http.ActionName("CheckUnFinalized")]
        [HttpPost]
        public Boolean CheckUnFinalized(DateTime date, int vehicleId)
        {
            return new RoadDistributionMgt().CheckUnFinalized(date, vehicleId);
        }

        /// <summary>
        /// Finalizing is done entirely by RoadDistributionMgt, and its Boolean result is passed
        /// back to the caller unchanged.
        /// </summary>
        [System.Web.Http.ActionName("Finalize")]
        [HttpPost]
        public Boolean Finalize(DateTime date, int vehicleId)
        {
            return new RoadDistributionMgt().Finalize(date, vehicleId);
        }
        


        /// <summary>
        /// Saves a sheet row's balance, loading and unloading; a finalized row stays as it was.
        /// </summary>
        public RoadDistribution PutRoadDistribution(RoadDistribution roadDistribution)
        {
            // The posted row goes straight to Update, and the object Update returns is what the
            // client receives.
            return new RoadDistributionMgt().Update(roadDistribution);
        }
    }
}
