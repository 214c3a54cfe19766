/*
 * Reads and writes Product rows, opening and disposing one TORSATRATenantEntities context per
 * call. GetAll leaves out soft-deleted rows, and Update reloads the row and copies ShortName and
 * FullName onto it. Delete marks the caller's object with DeletedDateTime and DeletedUserId and
 * saves it as a whole.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class ProductMgt
    {

        public List<Product> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var products = from od in c.Products
                            where od.DeletedDateTime == null
                            select od;

                return BindNotMapped(products.ToList());
            }
        }
        public Product GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var product = c.Products.FirstOrDefault(x => x.Id == id);
                // An unknown id yields null: the one-element list holding null passes through
                // BindNotMapped unchanged.
                return BindNotMapped(new List<Product>() { product }).First();
            }
        }
        public Product Add(Product item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // The timestamp is the server's local time; the same instance is returned after
                // saving.
                item.CreatedDateTime = DateTime.Now;
                c.Products.Add(item);
                c.SaveChanges();
                return item;
            }
        }

        public Product Update(Product item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Properties other than the two names keep the values from the stored row, not
                // from item; an id with no row makes Find return null.
                var Product = c.Products.Find(item.Id);
                Product.ShortName = item.ShortName;
                Product.FullName = item.FullName;
                c.Entry(Product).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return Product;
            }
        }

        public Product Delete(Product item, string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // Attaching the detached item as Modified writes all of its scalar properties, not
                // just the delete fields.
                c.Entry(item).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Its loop sets nothing, so the list comes back as given.
        /// </summary>
        private List<Product> BindNotMapped(List<Product> items)
        {
            foreach (var item in items)
            {
            }
            return items;
        }
    }

}
