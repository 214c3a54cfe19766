/*
 * Reads and writes bill lines through the tenant Entity Framework context, with a fresh context
 * per call. Add, Update and Delete save the line and then call BillMgt.CalculateTotals on its
 * header, which recomputes each live line's Amount and Value and the header totals. GetByHeaderId
 * eager-loads the item's brand, category, product and unit of measure so that BindNotMapped can
 * build a display name for each line.
 */
using TORSATRA.Entity.TORSATRATenant;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System;

namespace TORSATRA.BL
{
    public class BillLineMgt
    {
        public List<BillLine> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {

                // Rows come back without BindNotMapped, so uid and ItemName are not set.
                return context.BillLines.Where(x => x.DeletedDateTime == null).ToList();
            }
        }

        public BillLine GetById(long id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {

                // No soft-delete filter is applied, so deleted lines are returned as well; the
                // result is null when the id is not found.
                return context.BillLines.FirstOrDefault(x => x.Id == id);

            }

        }

        public List<BillLine> GetByHeaderId(long headerId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // With lazy loading off, only the Include paths below are loaded, and
                // BindNotMapped reads exactly those properties.
                context.Configuration.LazyLoadingEnabled = false;
                return BindNotMapped(context.BillLines.Include(x => x.Item.Brand).Include(x => x.Item.Category).Include(x => x.Item.Product).Include(x => x.Item.UnitOfMeasure).Where(x => x.BillHeaderId == headerId && x.DeletedDateTime == null).ToList());
            }
        }

        public BillLine Add(BillLine BillLine)
        {

            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {

                BillLine.CreatedDateTime = DateTime.Now;
                context.BillLines.Add(BillLine);
                context.SaveChanges();
                // CalculateTotals recomputes Amount and Value for this line from Sale, returns,
                // discount and deduction in the database. The object returned here does not see
                // those values.
                BillMgt.CalculateTotals(BillLine.BillHeaderId);
                return BillLine;
            }
        }

        public BillLine Update(BillLine BillLine)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var result = context.BillLines.Find(BillLine.Id);
                result.ItemId = BillLine.ItemId;
                result.UnitPrice = BillLine.UnitPrice;
                result.Sale = BillLine.Sale;
                result.Damage = BillLine.Damage;
                result.Expire = BillLine.Expire;
                result.GoodReturn = BillLine.GoodReturn;
                result.Discount = BillLine.Discount;
                // The copied Amount is stored, but CalculateTotals below overwrites it in the
                // database. FreeIssue and WholeSale are not copied here.
                result.Amount = BillLine.Amount;
                result.Deduction = BillLine.Deduction;
                context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();

                BillMgt.CalculateTotals(result.BillHeaderId);
                return result;

            }

        }

        public BillLine Delete(int id, string userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var result = context.BillLines.Find((long)id);

                result.DeletedDateTime = DateTime.Now;
                result.DeletedUserId = userId;
                context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();

                // Recalculating after the soft delete drops this line from the header totals,
                // because CalculateTotals reads only lines with no DeletedDateTime.
                BillMgt.CalculateTotals(result.BillHeaderId);
                return result;

            }
        }

        private List<BillLine> BindNotMapped(List<BillLine> lines)
        {
            foreach (var line in lines)
            {
                if (line != null)
                {
                    // A new Guid is made on every call, so uid differs between two loads of the
                    // same line.
                    line.uid = Guid.NewGuid();
                    // For brand A, product B, category C, UOMValue 1.5, unit kg and prices 120 and
                    // 110, this gives "A B C 1.500kg 120.00|110.00" under a culture that uses "."
                    // for decimals.
                    line.ItemName = line.Item.Brand.ShortName + " " + line.Item.Product.ShortName + " " + line.Item.Category.ShortName + " " + line.Item.UOMValue.ToString("N3") + line.Item.UnitOfMeasure.ShortName + " " + line.Item.SalesPrice.ToString("N2") + "|" + line.Item.WholesalePrice.ToString("N2");
                }
            }
            return lines;
        }
    }
}
