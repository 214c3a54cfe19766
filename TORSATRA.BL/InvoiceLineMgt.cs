/*
 * Reads and writes invoice lines, each call in its own context. GetByHeaderId loads a header's
 * lines with their item and the item's brand, category, product and unit of measure. BindNotMapped
 * then sets each line's CurrentStockQuantity from a live Lot of the same item, opening a further
 * context per line. Update changes only the case and piece counts, and Delete is soft.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TORSATRA.BL
{
    public class InvoiceLineMgt
    {

        public List<InvoiceLine> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                return c.InvoiceLines.Where(x => x.DeletedDateTime == null).ToList();
            }
        }
        public InvoiceLine GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var line = c.InvoiceLines.FirstOrDefault(x => x.Id == id);
                return line;
            }
        }

        public List<InvoiceLine> GetByHeaderId(int headerId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // In this query a line counts as live when DeletedUserId is null, not
                // DeletedDateTime as in GetAll.
                var list = c.InvoiceLines.Include(x => x.Item.Brand).Include(x => x.Item.Category).Include(x => x.Item.Product)
                   .Include(x => x.Item.UnitOfMeasure).Where(x => x.InvoiceHeaderId == headerId && x.DeletedUserId == null).ToList();

                return BindNotMapped(list);

            }
        }

        public InvoiceLine Add(InvoiceLine InvoiceLine)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                InvoiceLine.CreatedDateTime = DateTime.Now;
                c.InvoiceLines.Add(InvoiceLine);
                c.SaveChanges();
                return InvoiceLine;
            }
        }

        public InvoiceLine Update(InvoiceLine InvoiceLine)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Only the four quantity fields are copied, so a line's item and header cannot be
                // changed here.
                var line = c.InvoiceLines.Find(InvoiceLine.Id);
                line.Case = InvoiceLine.Case;
                line.Piece = InvoiceLine.Piece;
                line.FreeCase = InvoiceLine.FreeCase;
                line.FreePiese = InvoiceLine.FreePiese;
                c.Entry(line).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return line;
            }
        }

        public InvoiceLine Delete(int id, string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // With lazy loading off, navigation properties of the returned line stay unloaded
                // instead of being fetched on access after the context is disposed.
                c.Configuration.LazyLoadingEnabled = false;

                var line = c.InvoiceLines.Find(id);
                line.DeletedUserId = userId;
                line.DeletedDateTime = DateTime.Now;
                c.Entry(line).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return line;
            }
        }

        private List<InvoiceLine> BindNotMapped(List<InvoiceLine> list)
        {
            foreach (var item in list)
            {
                // One new context and one query per line: a header with 20 lines makes 20 extra
                // round trips.
                using (TORSATRATenantEntities cc = new TORSATRATenantEntities())
                {
                    // With no ordering, the database decides which live lot is taken when an item
                    // has several; its Quantity is the piece total stored when the lot was
                    // created. Lines with no live lot keep CurrentStockQuantity unchanged.
                    var lot = cc.Lots.FirstOrDefault(x => x.ItemId == item.ItemId && x.DeletedDateTime == null);
                    if (lot != null)
                    {
                        item.CurrentStockQuantity = lot.Quantity;
                    }
                }
            }
            return list;
        }
    }
}
