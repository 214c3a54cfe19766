/*
 * Manages per-vehicle, per-day road distribution rows, one per item, that record balance, loading,
 * unloading and billed quantities and the variance between billed and carried stock. Each method
 * opens its own TORSATRATenantEntities context and disposes it before returning. GetByVehicleDate
 * builds or refreshes a day's rows from the vehicle's previous sheet and that day's bill lines.
 * Update recalculates a row from case and piece counts entered by a user. Finalize draws the day's
 * free issue and loading down from item lots and stamps the rows as finalized, after which
 * GetByVehicleDate and Update leave them alone, and the remaining queries report which days are
 * finalized or still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TORSATRA.Entity.TORSATRATenant;
using System.Data.Entity.Core.Objects;
using Microsoft.AspNet.Identity;

namespace TORSATRA.BL
{
    /// <summary>
    /// Holds no state between calls, so entities it returns are not tracked by the context of any
    /// later call.
    /// </summary>
    public class RoadDistributionMgt
    {
        /// <summary>
        /// Soft-deleted rows, those with a DeletedDateTime, are left out; an empty table gives an
        /// empty list.
        /// </summary>
        public List<RoadDistribution> GetAll()
        {
            using (var db = new TORSATRATenantEntities())
                return db.RoadDistributions.Where(x => x.DeletedDateTime == null).ToList();
        }


        /// <summary>
        /// Unlike GetAll this does not skip soft-deleted rows, and it returns null when no row has
        /// the id.
        /// </summary>
        public RoadDistribution GetById(int id)
        {
            using (var db = new TORSATRATenantEntities())
                return db.RoadDistributions.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Returns the vehicle's rows for the calendar day of date, first creating or refreshing
        /// them while none of that day's rows is finalized. New rows take their CreatedUserId from
        /// HttpContext.Current, so this must run inside a web request. showAllItems chooses whether
        /// rows whose quantities sum to zero are included.
        /// </summary>
        public List<RoadDistribution> GetByVehicleDate(int vehicleId, DateTime date, bool showAllItems)
        {
            using (var db = new TORSATRATenantEntities())
            {
                List<RoadDistribution> items = new List<RoadDistribution> { };
                // The previous sheet is this vehicle's latest date before this day.
                var roadDistributions = db.RoadDistributions.Where(x => x.Date == db.RoadDistributions.Where(y => EntityFunctions.TruncateTime(y.Date) < EntityFunctions.TruncateTime((DateTime?)date.Date) && y.VehicleId == vehicleId && y.DeletedDateTime == null).Max(z => z.Date)
                    && x.VehicleId == vehicleId && x.DeletedDateTime == null).ToList();
                // The day's existing rows; the time part is dropped on both sides, so a row stored
                // at any time of that day matches.
                var roadDistributionsCheck = db.RoadDistributions.Where(x => EntityFunctions.TruncateTime(x.Date) == EntityFunctions.TruncateTime((DateTime?)date.Date)
                    && x.VehicleId == vehicleId && x.DeletedDateTime == null).ToList();
                // All is true on an empty list, so the first call for a day always creates the
                // rows; once any row of the day has a FinalizedDateTime, the stored figures are
                // left untouched.
                if(roadDistributionsCheck.All(x => x.FinalizedDateTime == null))
                {
                    // Bill headers for this vehicle on this day; the query stays unexecuted and is
                    // used inside the BillLines query below.
                    var billingHeaderIds = db.BillHeaders.Where(x => EntityFunctions.TruncateTime(x.BillingDate) == EntityFunctions.TruncateTime((DateTime?)date)
                    && x.VehicleId == vehicleId && x.DeletedDateTime == null).Select(x => x.Id);
                    IEnumerable<BillLine> billlines = new List<BillLine>();
                    if (billingHeaderIds.Any())
                    {
                        billlines = db.BillLines.Where(x => billingHeaderIds.Contains(x.BillHeaderId)).Where(x => x.DeletedDateTime == null).ToList();
                    }
                    // Every item live on the date, either not deleted or deleted on or after that
                    // day, so an item removed later still gets a row for earlier days.
                    foreach (var item in db.Items.Where(x => EntityFunctions.TruncateTime(x.DeletedDateTime) >= EntityFunctions.TruncateTime((DateTime?)date) || x.DeletedDateTime == null).ToList())
                    {
                        if (roadDistributionsCheck.Select(x => x.ItemId).Contains(item.Id))
                        {
                            var rd = roadDistributionsCheck.FirstOrDefault(x => x.ItemId == item.Id);
                            // The opening balance is the previous sheet's unloading, or 0 when the
                            // item had no row then; e.g. 3 cases and 4 pieces at 12 units per case
                            // give a balance of 40.
                            rd.BalanceStockCase = roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingCase ?? 0;
                            rd.BalanceStockPiece = roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingPiece ?? 0;
                            rd.BalanceStockQuantity = (rd.BalanceStockCase * item.UnitsPerCase + rd.BalanceStockPiece);
                            // Carried quantity is balance plus loading minus unloading; with
                            // balance 40, loading 20 and unloading 5 it is 55, and billing 50 then
                            // makes a variance of -5.
                            rd.RoadDistributionQuantity = rd.BalanceStockQuantity + rd.LoadingQuantity - rd.UnloadingQuantity;
                            // Billing counts sale plus free issue, while BillingFreeQuantity keeps
                            // the free part alone for Finalize to take from lot free stock.
                            rd.BillingQuantity = billlines.Where(x => x.ItemId == item.Id).Sum(x => x.Sale + x.FreeIssue);
                            rd.BillingFreeQuantity = billlines.Where(x => x.ItemId == item.Id).Sum(x => x.FreeIssue);
                            rd.Varience = rd.BillingQuantity - rd.RoadDistributionQuantity;
                            rd.BarCode = item.BarCode;
                            db.Entry(rd).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            // Items with no row yet get balance and billing figures only; loading,
                            // unloading and carried quantity stay at their defaults, and the
                            // variance is set to the billed quantity itself.
                            RoadDistribution rD = new RoadDistribution
                            {
                                ItemId = item.Id,
                                UnitsPerCase = item.UnitsPerCase,
                                Date = date,
                                VehicleId = vehicleId,
                                CreatedDateTime = DateTime.Now,
                                CreatedUserId = HttpContext.Current.User.Identity.GetUserId(),
                                BalanceStockCase = roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingCase ?? 0,
                                BalanceStockPiece = roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingPiece ?? 0,
                                BalanceStockQuantity = (roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingCase ?? 0) * item.UnitsPerCase + (roadDistributions.FirstOrDefault(x => x.ItemId == item.Id)?.UnloadingPiece ?? 0),
                                BillingQuantity = billlines.Where(x => x.ItemId == item.Id).Sum(x => x.Sale + x.FreeIssue),
                                BillingFreeQuantity = billlines.Where(x => x.ItemId == item.Id).Sum(x => x.FreeIssue),
                                Varience = billlines.Where(x => x.ItemId == item.Id).Sum(x => x.Sale + x.FreeIssue),
                                BarCode = item.BarCode,
                            };
                            items.Add(rD);
                        }
                    }
                    // New rows and the changes to existing rows are written together by this one
                    // SaveChanges.
                    db.RoadDistributions.AddRange(items);
                    db.SaveChanges();
                }
                // Only the day's live rows are returned.
                if (showAllItems)
                {
                    // The day's rows are read again so that rows added above are included.
                    roadDistributionsCheck = db.RoadDistributions.Where(x => EntityFunctions.TruncateTime(x.Date) == EntityFunctions.TruncateTime((DateTime?)date.Date)
                    && x.VehicleId == vehicleId && x.DeletedDateTime == null).ToList();
                }
                else
                {
                    // Rows whose quantity columns add up to zero are dropped, hiding items with no
                    // movement that day.
                    roadDistributionsCheck = db.RoadDistributions.Where(x => EntityFunctions.TruncateTime(x.Date) == EntityFunctions.TruncateTime((DateTime?)date.Date)
                    && x.VehicleId == vehicleId && x.DeletedDateTime == null && (x.BalanceStockQuantity + x.BillingFreeQuantity + x.BillingQuantity + x.LoadingQuantity + x.RoadDistributionQuantity + x.UnloadingQuantity) > 0).ToList();
                }
                // Lots with any sale or free stock are loaded once and then summed per item in
                // memory.
                var lots = db.Lots.Where(x => (x.Quantity + x.FreeQuantity) > 0 && x.DeletedDateTime == null).ToList();
                foreach (var rD in roadDistributionsCheck)
                {
                    // These stock figures are set after the last SaveChanges, so they appear only
                    // on the returned objects and are not written by this method.
                    rD.StockQuantity = lots.Where(x => x.ItemId == rD.ItemId).Sum(x => x.Quantity);
                    rD.StockFreeQuantity = lots.Where(x => x.ItemId == rD.ItemId).Sum(x => x.FreeQuantity);
                }
                return roadDistributionsCheck;
            }
        }

        /// <summary>
        /// Recomputes a row from the case and piece counts in roadDistribution and copies them onto
        /// the stored row. A finalized row is returned unchanged, and the stored row, not the
        /// argument, is always what comes back. Fields not copied, such as BillingFreeQuantity,
        /// keep their stored values.
        /// </summary>
        public RoadDistribution Update(RoadDistribution roadDistribution)
        {
            using (var db = new TORSATRATenantEntities())
            {
                var rdd = db.RoadDistributions.Find(roadDistribution.Id);
                if (rdd.FinalizedDateTime != null)
                    return rdd;
                // Each quantity is cases times the item's units per case plus pieces; e.g. 2 cases
                // and 5 pieces at 12 per case make 29.
                roadDistribution.BalanceStockQuantity = (roadDistribution.BalanceStockCase * rdd.Item.UnitsPerCase + roadDistribution.BalanceStockPiece);
                roadDistribution.LoadingQuantity = (roadDistribution.LoadingCase * rdd.Item.UnitsPerCase + roadDistribution.LoadingPiece);
                roadDistribution.UnloadingQuantity = (roadDistribution.UnloadingCase * rdd.Item.UnitsPerCase + roadDistribution.UnloadingPiece);
                roadDistribution.RoadDistributionQuantity = (roadDistribution.BalanceStockQuantity + roadDistribution.LoadingQuantity - roadDistribution.UnloadingQuantity);
                // BillingQuantity comes from the caller's object, so the variance uses whatever
                // billed figure was passed in.
                roadDistribution.Varience = (roadDistribution.BillingQuantity - roadDistribution.RoadDistributionQuantity);
                rdd.BalanceStockCase = roadDistribution.BalanceStockCase;
                rdd.BalanceStockPiece = roadDistribution.BalanceStockPiece;
                rdd.BalanceStockQuantity = roadDistribution.BalanceStockQuantity;
                rdd.LoadingCase = roadDistribution.LoadingCase;
                rdd.LoadingPiece = roadDistribution.LoadingPiece;
                rdd.LoadingQuantity = roadDistribution.LoadingQuantity;
                rdd.UnloadingCase = roadDistribution.UnloadingCase;
                rdd.UnloadingPiece = roadDistribution.UnloadingPiece;
                rdd.UnloadingQuantity = roadDistribution.UnloadingQuantity;
                rdd.RoadDistributionQuantity = roadDistribution.RoadDistributionQuantity;
                rdd.BillingQuantity = roadDistribution.BillingQuantity;
                rdd.Varience = roadDistribution.Varience;
                db.Entry(rdd).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return rdd;
            }
        }

        /// <summary>
        /// Creates an empty row for each item without a DeletedUserId, for the given vehicle and
        /// date, stamped with the current request's user. All quantities stay at their defaults,
        /// and the list is returned after it has been saved.
        /// </summary>
        public List<RoadDistribution> AddRoadDistributions(DateTime date, int vehicleId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                List<RoadDistribution> roadDistributions = new List<RoadDistribution>();
                foreach (var item in db.Items.Where(x => x.DeletedUserId == null))
                {
                    roadDistributions.Add(new RoadDistribution
                    {
                        ItemId = item.Id,
                        UnitsPerCase = item.UnitsPerCase,
                        Date = date,
                        VehicleId = vehicleId,
                        CreatedUserId = HttpContext.Current.User.Identity.GetUserId(),
                        CreatedDateTime = DateTime.Now,
                    });
                }
                db.RoadDistributions.AddRange(roadDistributions);
                db.SaveChanges();
                return roadDistributions;
            }
        }

        public bool UpdateBalanceStock(DateTime date, int vehicleId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                return false;
            }
        }

        /// <summary>
        /// Latest Date among the vehicle's live rows that carry a FinalizedUserId, or
        /// DateTime.MinValue when there are none, which compares earlier than any real date.
        /// </summary>
        public DateTime LastFinalized(int vehicleId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                var roadDistributions = db.RoadDistributions.Where(x => x.VehicleId == vehicleId && x.FinalizedUserId != null && x.DeletedDateTime == null);
                return roadDistributions.Any() ? roadDistributions.Max(x => x.Date) : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Distinct Date values of the vehicle's live, unfinalized rows, oldest first; rows on one
        /// day with different time parts appear as separate entries.
        /// </summary>
        public List<DateTime> ToBeFinalized(int vehicleId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                return db.RoadDistributions.Where(x => x.VehicleId == vehicleId && x.FinalizedUserId == null && x.DeletedDateTime == null).Select(x => x.Date).Distinct().OrderBy(x => x).ToList();
            }
        }

        /// <summary>
        /// True when the vehicle has a live unfinalized row on any calendar day before date, using
        /// the same FinalizedUserId test as ToBeFinalized.
        /// </summary>
        public bool CheckUnFinalized(DateTime date, int vehicleId)
        {
            using (var db = new TORSATRATenantEntities())
                return db.RoadDistributions.Any(x => EntityFunctions.TruncateTime(x.Date) < EntityFunctions.TruncateTime(date.Date) && x.VehicleId == vehicleId && x.FinalizedUserId == null && x.DeletedDateTime == null);
        }

        /// <summary>
        /// Finalizes the vehicle's open rows for the day inside one transaction, drawing each row's
        /// free issue and loading from that item's lots, oldest CreatedDateTime first. It returns
        /// false with nothing saved as soon as a row cannot be covered; otherwise all lot and row
        /// changes are saved and committed together.
        /// </summary>
        public bool Finalize(DateTime date, int vehicleId)
        {
            bool status = true;
            using (var db = new TORSATRATenantEntities())
            {
                using (var dbContextTransaction = db.Database.BeginTransaction())
                {
                    foreach (var rd in db.RoadDistributions.Where(x => EntityFunctions.TruncateTime(x.Date) == EntityFunctions.TruncateTime(date.Date) && x.VehicleId == vehicleId && x.DeletedDateTime == null && x.FinalizedDateTime == null).ToList())
                    {
                        // One lot list serves both free issue and loading; a lot is included if
                        // either its sale or its free stock is positive.
                        var lots = db.Lots.Where(x => x.ItemId == rd.ItemId && (x.Quantity > 0 || x.FreeQuantity > 0) && x.DeletedDateTime == null).OrderBy(x => x.CreatedDateTime).ToList();
                        var billingFreeQuantity = rd.BillingFreeQuantity;
                        if (billingFreeQuantity > 0) // free quantity update
                        {
                            foreach (Lot l in lots)
                            {
                                // Worked: lots with free stock 5 then 10 and a billed free issue
                                // of 8; the first lot drops to 0 leaving 3, the second drops to 7,
                                // and any later lots then subtract 0.
                                if (l.FreeQuantity >= billingFreeQuantity)
                                {
                                    l.FreeQuantity -= billingFreeQuantity;
                                    billingFreeQuantity = 0;
                                    // Case and piece are rebuilt from the new quantity: cases from
                                    // dividing by UnitsPerCase, pieces from the remainder.
                                    l.FreePiece = l.FreeQuantity % rd.UnitsPerCase;
                                    l.FreeCase = l.FreeQuantity / rd.UnitsPerCase;
                                }
                                else
                                {
                                    billingFreeQuantity -= l.FreeQuantity;
                                    l.FreeQuantity = 0;
                                    l.FreeCase = 0;
                                    l.FreePiece = 0;
                                }
                                db.Entry(l).State = System.Data.Entity.EntityState.Modified;
                            }
                            // Any free issue left after all lots is taken from the newest lot,
                            // which can make its free stock negative; with no lot at all the row
                            // cannot be covered.
                            if (!lots.Any())
                            {
                                dbContextTransaction.Rollback();
                                status = false;
                                break;
                            }
                            if (billingFreeQuantity > 0)
                            {
                                // The newest lot's piece and case counts are lowered by the
                                // remainder's own split rather than rebuilt from FreeQuantity.
                                lots.Last().FreeQuantity -= billingFreeQuantity;
                                lots.Last().FreePiece -= (billingFreeQuantity % rd.UnitsPerCase);
                                lots.Last().FreeCase -= (billingFreeQuantity / rd.UnitsPerCase);
                                db.Entry(lots.Last()).State = System.Data.Entity.EntityState.Modified;
                            }
                        }
                        var loadingQuantity = rd.LoadingQuantity;
                        // A loading that the lots cannot cover ends the work: after Rollback the
                        // transaction is over, status stays false and nothing is saved.
                        if (loadingQuantity > 0)
                        {
                            // Only sale Quantity counts here, so free stock cannot cover loading;
                            // e.g. lots of 10 and 15 cover a loading of 20 but not one of 30.
                            if (lots.Sum(x => x.Quantity) < loadingQuantity)
                            {
                                dbContextTransaction.Rollback();
                                status = false;
                                break;
                            }
                        }
                        // Loading is taken from each lot's sale quantity in the same oldest-first
                        // way.
                        if (loadingQuantity > 0)
                        {
                            foreach (Lot l in lots) // loading update
                            {
                                // Worked: a loading of 20 against lots of 10 and 15 empties the
                                // first lot, leaving 10 to take, and the second lot drops to 5.
                                if (l.Quantity >= loadingQuantity)
                                {
                                    l.Quantity -= loadingQuantity;
                                    loadingQuantity = 0;
                                    l.Piece = l.Quantity % rd.UnitsPerCase;
                                    l.Case = l.Quantity / rd.UnitsPerCase;
                                }
                                else
                                {
                                    loadingQuantity -= l.Quantity;
                                    l.Quantity = 0;
                                    l.Piece = 0;
                                    l.Case = 0;
                                }
                                db.Entry(l).State = System.Data.Entity.EntityState.Modified;
                            }
                        }
                        // FinalizedDateTime is what GetByVehicleDate and Update test, while
                        // FinalizedUserId is what LastFinalized, ToBeFinalized and
                        // CheckUnFinalized test, so both are set here.
                        rd.FinalizedDateTime = DateTime.Now;
                        rd.FinalizedUserId = HttpContext.Current.User.Identity.GetUserId();
                        db.Entry(rd).State = System.Data.Entity.EntityState.Modified;
                    }
                    // Changes reach the database only through this SaveChanges before Commit; on
                    // the false path the tracked changes are dropped with the context.
                    if (status)
                    {
                        db.SaveChanges();
                        dbContextTransaction.Commit();
                    }
                }
            }
            // Also true when the day had no open rows, since the loop then does nothing.
            return status;
        }
    }
}
