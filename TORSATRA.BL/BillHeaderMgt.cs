/*
 * Reads and writes bill headers through the tenant Entity Framework context, and each call opens
 * and disposes its own context. Most reads skip soft-deleted headers and pass their results
 * through BindNotMapped. BindNotMapped fills display fields from the related customer, area,
 * vehicle and user records and flags whether the vehicle's route for that day is finalized. Add
 * and Update save the header and then call BillMgt.CalculateTotals, which recomputes the stored
 * totals in a separate context.
 */
using TORSATRA.Entity.Enum;
using TORSATRA.Entity.TORSATRATenant;

using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System;

namespace TORSATRA.BL
{
    public class BillHeaderMgt
    {
        public List<BillHeader> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var result = context.BillHeaders.Where(x => x.DeletedDateTime == null).ToList();
                // BindNotMapped runs inside the using block, so the navigation properties it reads
                // are accessed while this context is still open.
                return BindNotMapped(result);
            }
        }

        public List<BillHeader> GetAll(bool showAllBills)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var result = context.BillHeaders.Where(x => x.DeletedDateTime == null).ToList();
                if(!showAllBills)
                {
                    // The filter runs in memory after all live headers are loaded. It keeps only
                    // bills with an outstanding balance: Amount 100 with PaidAmount 100 is
                    // dropped, and PaidAmount 60 is kept.
                    result = result.Where(x => x.Amount > x.PaidAmount).ToList();
                }
                return BindNotMapped(result);
            }
        }

        public List<BillHeader> GetByCustomerId(int customerId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // These rows do not go through BindNotMapped, so CustomerName, AreaName,
                // VehicleNo, CreatedUserName and Finalized keep whatever values they were loaded
                // with.
                return context.BillHeaders.Where(x => x.DeletedDateTime == null && x.CustomerId == customerId).ToList();
            }
        }

        public BillHeader GetById(long id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // No soft-delete filter is applied here. A missing id gives null, which
                // BindNotMapped skips, and First on the one-element list then returns that null.
                var result = context.BillHeaders.Include(x=>x.BillLines).FirstOrDefault(x => x.Id == id);
                return BindNotMapped(new List<BillHeader> { result }).First();
            }

        }

        public BillHeader Add(BillHeader BillHeader)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                BillHeader.BillStatusId = (int)BillStatusEnum.Billed;
                BillHeader.CreatedDateTime = DateTime.Now;
                // The time part is dropped so that BindNotMapped's equality test against route
                // dates can match.
                BillHeader.BillingDate =  BillHeader.BillingDate.Date;
                context.BillHeaders.Add(BillHeader);
                context.SaveChanges();
                // SaveChanges has assigned Id by this point. The totals are rewritten in another
                // context, so the returned object keeps the Amount and Value it had before this
                // call.
                BillMgt.CalculateTotals(BillHeader.Id);
                return BillHeader;
            }
        }

        public BillHeader Update(BillHeader BillHeader)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var result = context.BillHeaders.Find(BillHeader.Id);
                result.BillNo = BillHeader.BillNo;
                result.BillingDate = BillHeader.BillingDate.Date;
                result.Discount = BillHeader.Discount;
                result.Deduction = BillHeader.Deduction;
                context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                BillMgt.CalculateTotals(BillHeader.Id);
                // The tracked entity only gets the four copied fields, and the caller's object is
                // returned unchanged apart from its date.
                return BillHeader;
            }
        }

        public BillHeader Delete(int id, string userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // Ids are stored as long. The id must exist, because Find returns null otherwise
                // and the next line dereferences it. The bill's lines are not touched here.
                var result = context.BillHeaders.Find((long)id);

                result.DeletedDateTime = DateTime.Now;
                result.DeletedUserId = userId;
                context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();

                return result;
            }
        }

        private List<BillHeader> BindNotMapped(List<BillHeader> headers)
        {
            foreach (var header in headers)
            {
                if (header != null)
                {
                    // Customer, Area and Vehicle must all be non-null for every header, or this
                    // throws.
                    header.CustomerName = header.Customer.ShortName;
                    header.AreaName = header.Area.ShortName;
                    header.VehicleNo = header.Vehicle.No;
                    // A new UserMgt lookup and, below, a new context are used for each header, so
                    // the work grows with the number of headers.
                    header.CreatedUserName = (new UserMgt()).GetById(header.CreatedUserId).UserName;
                    using (TORSATRATenantEntities context = new TORSATRATenantEntities())
                    {
                        // Finalized is true when any live route distribution for the same vehicle
                        // on exactly the billing date has a finalized time.
                        header.Finalized = context.RoadDistributions.Any(x => x.VehicleId == header.VehicleId && x.Date == header.BillingDate && x.FinalizedDateTime != null && x.DeletedDateTime == null);
                    }
                }
            }
            return headers;
        }
    }
}
