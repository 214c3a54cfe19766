/*
 * Manages product categories through the tenant Entity Framework context, with a fresh context per
 * call. Reads exclude soft-deleted rows only in GetAll, and results pass through a BindNotMapped
 * step that does no work on the items.
 */
using TORSATRA.Entity.TORSATRATenant;

using System.Collections.Generic;
using System.Linq;
using System;

namespace TORSATRA.BL
{
    public class CategoryMgt
    {
        public List<Category> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.Categories.Where(x => x.DeletedDateTime == null);
                // Soft-deleted categories are filtered out in the query; BindNotMapped then
                // returns the list as it is.
                return BindNotMapped(query.ToList());
            }


        }

        public Category GetById(int id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // There is no soft-delete filter here. When nothing matches, the list holds one
                // null, which the empty BindNotMapped loop ignores, and First returns null.
                var query = context.Categories.FirstOrDefault(x => x.Id == id);
                return BindNotMapped(new List<Category> { query }).First();
            }

        }

        public Category Add(Category item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                item.CreatedDateTime = DateTime.Now;
                context.Categories.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Category Update(Category item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // Only ShortName and FullName are copied onto the stored row, so any other values
                // on the incoming item are ignored.
                var result = context.Categories.Find(item.Id);
                result.ShortName = item.ShortName;
                result.FullName = item.FullName;
                context.Entry(result).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// Attaches the caller's object and marks every field modified, so any field values it
        /// carries are written too. The user id goes into DeletedUserId.
        /// </summary>
        public Category Delete(Category item, string userId)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// The loop body is empty, so items, including null entries, come back unchanged.
        /// </summary>
        private List<Category> BindNotMapped(List<Category> items)
        {
            foreach (var item in items)
            {
            }
            return items;
        }
    }
}
