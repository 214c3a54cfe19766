/*
 * Reads and writes Brand rows in the tenant database. Each call opens its own context, so every
 * method is a separate unit of work and returns detached entities. Deletion is soft: a deletion
 * time and user are stamped on the row, GetAll skips such rows and GetById does not.
 */
namespace TORSATRA.BL
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System;
    using TORSATRA.Entity.TORSATRATenant;

    public class BrandMgt
    {
        public List<Brand> GetAll()
        {
            using (var context = new TORSATRATenantEntities())
            {
                var items = context.Brands.Where(x => x.DeletedDateTime == null);
                // The filter runs in SQL, and ToList materializes the rows before the context is
                // disposed.
                return BindNotMapped(items.ToList());
            }
        }

        public Brand GetById(int id)
        {
            using (var context = new TORSATRATenantEntities())
            {
                var item = context.Brands.FirstOrDefault(x => x.Id == id);
                // An unknown id gives a list holding one null, which BindNotMapped passes through,
                // so First returns null instead of throwing.
                return BindNotMapped(new List<Brand>() { item }).First();
            }
        }

        public Brand Add(Brand item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                item.CreatedDateTime = DateTime.Now;
                context.Brands.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Brand Update(Brand item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // Only ShortName and FullName come from the argument. Find returns null for an
                // unknown id, so the next line would throw.
                var itemObject = context.Brands.Find(item.Id);
                itemObject.ShortName = item.ShortName;
                itemObject.FullName = item.FullName;
                context.Entry(itemObject).State = EntityState.Modified;
                context.SaveChanges();
                return itemObject;
            }
        }

        public Brand Delete(Brand item, string userId)
        {
            using (var context = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // Marking the detached argument Modified attaches it and writes every property it
                // carries, not only the two deletion fields.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Brand> BindNotMapped(List<Brand> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
