/*
 * Saves whole bills with their lines, soft-deletes bills, and recomputes the stored line and
 * header amounts. SaveBill and DeleteBill each run in one context and one database transaction.
 * SaveBill calls CalculateTotals only after that transaction has committed and its context has
 * closed. CalculateTotals is static and is also called by BillHeaderMgt and BillLineMgt after each
 * of their writes, so the stored Amount and Value always come from its formula rather than from
 * what callers send.
 */
using TORSATRA.Entity.Enum;
using TORSATRA.Entity.TORSATRATenant;

using System.Collections.Generic;
using System.Linq;
using System;

namespace TORSATRA.BL
{
    public class BillMgt
    {
        public BillHeader SaveBill(BillHeader bill, string userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    var lines = bill.BillLines;
                    // The lines are taken off the header so that adding a new header does not also
                    // insert the whole line graph. Each line is then handled on its own in the
                    // loop below. bill.BillLines must not be null, because the loop iterates it.
                    bill.BillLines = null;
                    // The billing date is cut to its date part on both paths, so it matches route
                    // dates in the Finalized check.
                    bill.BillingDate = bill.BillingDate.Date;
                    if (bill.Id > 0)
                    {
                        // On the update path the tracked row receives only these seven fields;
                        // CreatedUserId, status and payments are left as stored.
                        var h = context.BillHeaders.Find(bill.Id);
                        h.AreaId = bill.AreaId;
                        h.CustomerId = bill.CustomerId;
                        h.VehicleId = bill.VehicleId;
                        h.BillNo = bill.BillNo;
                        h.BillingDate = bill.BillingDate;
                        h.Discount = bill.Discount;
                        h.Deduction = bill.Deduction;

                        context.Entry(h).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                    }

                    else
                    {
                        bill.CreatedUserId = userId;
                        bill.CreatedDateTime = DateTime.Now;
                        // New bills always start in the Billed status.
                        bill.BillStatusId = (int)BillStatusEnum.Billed;
                        context.BillHeaders.Add(bill);
                        context.SaveChanges();

                        // Add to payments
                        if (bill.PaidAmount>0)
                        {
                            context.BillPayments.Add(new BillPayment
                            {
                                PaymentMethodId = (int)PaymentTypeEnum.Cash,
                                Amount = bill.PaidAmount,
                                BillHeaderId = bill.Id,
                                PaymentDate = bill.BillingDate,
                                CreatedDateTime = DateTime.Now,
                                CreatedUserId = userId,
                            });
                            context.SaveChanges();
                        }
                    }

                    // Each line is saved on its own inside the transaction, so a failure on any
                    // line rolls back the header and all earlier lines.
                    foreach (var line in lines)
                    {
                        // A line flagged both edited and deleted takes the delete branch below.
                        if (line.Id > 0 && line.edited && !line.deleted) //only edited
                        {
                            var l = context.BillLines.Find(line.Id);
                            l.BillHeaderId = bill.Id;
                            l.ItemId = line.ItemId;
                            l.UnitPrice = line.UnitPrice;
                            l.Sale = line.Sale;
                            l.FreeIssue = line.FreeIssue;
                            l.Expire = line.Expire;
                            l.Damage = line.Damage;
                            l.Discount = line.Discount;
                            l.Deduction = line.Deduction;
                            l.Amount = line.Amount;
                            l.WholeSale = line.WholeSale;
                            // Value is set from UnitPrice times Sale here, and CalculateTotals
                            // later recomputes it with the same formula.
                            l.Value = line.UnitPrice * line.Sale;
                            l.GoodReturn = line.GoodReturn;
                            l.GoodReturnReferenceBillHeaderId = line.GoodReturnReferenceBillHeaderId;
                            context.Entry(l).State = System.Data.Entity.EntityState.Modified;
                        }
                        else if (line.Id > 0 && line.deleted)
                        {
                            var l = context.BillLines.Find(line.Id);
                            l.DeletedUserId = userId;
                            l.DeletedDateTime = DateTime.Now;
                            l.BillHeaderId = bill.Id;
                            context.Entry(l).State = System.Data.Entity.EntityState.Modified;
                        }
                        else if (line.Id == 0 && !line.deleted)
                        {
                            line.CreatedUserId = userId;
                            line.CreatedDateTime = DateTime.Now;
                            line.BillHeaderId = bill.Id;
                            context.BillLines.Add(line);
                        }
                        context.SaveChanges();
                    }

                    transaction.Commit();
                }
                // Find returns the entity already tracked by this context: the added object for a
                // new bill, or h for an edited one.
                bill = context.BillHeaders.Find(bill.Id);
            }
            // Totals are recomputed in a separate context and transaction. If this fails, the
            // saved bill stays committed, and the returned object does not show the new Amount or
            // Value.
            CalculateTotals(bill.Id);
            return bill;
        }

        public BillHeader DeleteBill(long id, string userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    var result = context.BillHeaders.Find(id);
                    // The query has no DeletedDateTime filter, so lines that are already deleted
                    // also get the new time and user. This method does not call CalculateTotals.
                    var lines = context.BillLines.Where(x => x.BillHeaderId == id);
                    result.DeletedDateTime = DateTime.Now;
                    result.DeletedUserId = userId;
                    context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                    foreach (var l in lines)
                    {
                        l.DeletedDateTime = DateTime.Now;
                        l.DeletedUserId = userId;
                        context.Entry(l).State = System.Data.Entity.EntityState.Modified;
                    }
                    context.SaveChanges();
                    transaction.Commit();
                    return result;
                }
            }

        }

        /// <summary>
        /// Writes each live line's Amount and Value and then the header's Value and Amount, all in
        /// one transaction, and returns true once it commits. The header must exist, and
        /// soft-deleted headers are still found. Failures surface as exceptions.
        /// </summary>
        public static bool CalculateTotals(long headerId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    decimal totalLegacy = 0;
                    decimal totalNew = 0;
                    BillHeader header = context.BillHeaders.FirstOrDefault(x => x.Id == headerId);
                    List<BillLine> lines = context.BillLines.Where(x => x.BillHeaderId == headerId && x.DeletedDateTime == null).ToList();
                    foreach (var line in lines)
                    {
                        var qty = line.Sale - line.GoodReturn - line.Damage - line.Expire;
                        // Discount is a fraction, and it applies only when the net quantity is
                        // positive. For UnitPrice 10, Sale 12, GoodReturn 1, Damage 1, Expire 0,
                        // Discount 0.1 and Deduction 5: qty is 10, Amount is 10*10*0.9-5 = 85, and
                        // Value is 120. For qty -2 with no deduction, Amount is -20.
                        line.Amount = line.UnitPrice * qty * ((qty > 0) ? 1 - line.Discount : 1) - line.Deduction;
                        line.Value = line.UnitPrice * line.Sale;
                        context.Entry(line).State = System.Data.Entity.EntityState.Modified;
                        // Lines with neither a line discount nor a line deduction are summed
                        // apart, because only that group receives the header discount below.
                        if (line.Discount == 0 && line.Deduction == 0)
                        {
                            totalLegacy += line.Amount;
                        }
                        else
                        {
                            totalNew += line.Amount;
                        }
                    }
                    context.SaveChanges();

                    // update header
                    header.Value = (lines.Count > 0) ? Math.Round(lines.Sum(x => x.Value), 2) : 0;
                    // For totalLegacy 200, header Discount 0.05, totalNew 85 and header Deduction
                    // 10, Amount is 85 + round(190, 2) - 10 = 265. A header Discount of zero or
                    // below leaves totalLegacy unscaled.
                    header.Amount = totalNew + Math.Round( totalLegacy*((header.Discount > 0) ? 1-header.Discount : 1),2 ) -header.Deduction;
                    context.Entry(header).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();
                    transaction.Commit();
                    return true;
                }
            }

        }


    }
}
