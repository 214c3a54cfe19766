/*
 * Manages Item rows in the tenant database, with one short-lived context per call. Items are
 * soft-deleted by stamping a deletion time and user. GetAll hides those rows, while
 * GetAllWithDeleted returns them too. Both list methods eager-load the brand, product, category
 * and unit of measure, whereas GetById loads the item alone.
 */
namespace TORSATRA.BL
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System;
    using TORSATRA.Entity.TORSATRATenant;

    public class ItemMgt
    {
        public List<Item> GetAll()
        {
            using (var context = new TORSATRATenantEntities())
            {
                // Include fetches the four related entities in the same query, so they are already
                // filled in on the returned items after the context is disposed.
                var items = context.Items
                    .Include(x => x.Brand)
                    .Include(x => x.Product)
                    .Include(x => x.Category)
                    .Include(x => x.UnitOfMeasure)
                    .Where(x => x.DeletedDateTime == null)
                    .ToList();

                return items;
            }
        }

        public List<Item> GetAllWithDeleted()
        {
            using (var context = new TORSATRATenantEntities())
            {
                // This is the GetAll query without the deletion filter, so soft-deleted items are
                // returned alongside live ones.
                var items = context.Items
                    .Include(x => x.Brand)
                    .Include(x => x.Product)
                    .Include(x => x.Category)
                    .Include(x => x.UnitOfMeasure)
                    .ToList();

                return items;
            }
        }

        public Item GetById(int id)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // Returns null when no item has this id, and no related entities are loaded.
                var item = context.Items.FirstOrDefault(x => x.Id == id);
                return item;
            }
        }

        public Item Add(Item item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // The creation time comes from the local clock and replaces any value the caller
                // set.
                item.CreatedDateTime = DateTime.Now;
                context.Items.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Item Update(Item item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // Eleven fields are copied from the argument onto the stored row, and
                // CreatedDateTime and the deletion fields keep their stored values. Find returns
                // null for an unknown id, so the first assignment would throw.
                var itemObj = context.Items.Find(item.Id);
                itemObj.BrandId = item.BrandId;
                itemObj.CategoryId = item.CategoryId;
                itemObj.ProductId = item.ProductId;
                itemObj.UOMValue = item.UOMValue;
                itemObj.UOMId = item.UOMId;
                itemObj.UnitsPerCase = item.UnitsPerCase;
                itemObj.FreePerUnits = item.FreePerUnits;
                itemObj.PurchasePrice = item.PurchasePrice;
                itemObj.SalesPrice = item.SalesPrice;
                itemObj.WholesalePrice = item.WholesalePrice;
                itemObj.BarCode = item.BarCode;
                context.Entry(itemObj).State = EntityState.Modified;
                context.SaveChanges();
                return itemObj;
            }
        }

        public Item Delete(Item item, string userId)
        {
            using (var context = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // Marking the detached argument Modified attaches it and writes every mapped
                // property it carries, so its other fields must hold current values or they
                // overwrite the stored row.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Returns the same list instance it receives, with its items unchanged.
        /// </summary>
        private List<Item> BindNotMapped(List<Item> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
