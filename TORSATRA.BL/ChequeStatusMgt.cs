/*
 * Provides plain create, read, update and soft-delete operations for ChequeStatu rows, each in its
 * own context. Deleted rows carry a DeletedDateTime and are left out of GetAll but are still
 * returned by GetById.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class ChequeStatusMgt
    {
        public List<ChequeStatu> GetAll()
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var query = context.ChequeStatus.Where(x => x.DeletedDateTime == null);

                return BindNotMapped(query.ToList());
            }
        }

        public ChequeStatu GetById(int id)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var obj = context.ChequeStatus.FirstOrDefault(x => x.Id == id);

                // An unknown id yields null, which the one-item list returns through First without
                // throwing.
                return BindNotMapped(new List<ChequeStatu> { obj }).First();
            }
        }

        public ChequeStatu Add(ChequeStatu item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                // The creation stamp is set from DateTime.Now, overriding any value the caller
                // passed in.
                item.CreatedDateTime = DateTime.Now;
                context.ChequeStatus.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Only ShortName and FullName are copied onto the stored row, so every other field keeps
        /// its database value.
        /// </summary>
        public ChequeStatu Update(ChequeStatu item)
        {
            using (TORSATRATenantEntities context = new TORSATRATenantEntities())
            {
                var dbItem = context.ChequeStatus.Find(item.Id);
                dbItem.ShortName = item.ShortName;
                dbItem.FullName = item.FullName;

                context.Entry(dbItem).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return dbItem;
            }
        }

        /// <summary>
        /// Attaches the passed entity as Modified, so all of its columns, not just the delete stamp
        /// and user, are written in a single save.
        /// </summary>
        public ChequeStatu Delete(ChequeStatu item, string userId)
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

        private List<ChequeStatu> BindNotMapped(List<ChequeStatu> items)
        {
            foreach (var x in items)
            {
            }

            return items;
        }
    }
}
