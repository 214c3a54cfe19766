/*
 * Loads and saves permission records, each call in its own short-lived context, with GetById
 * returning null when the id is not found.
 */
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.TORSATRAMaster;
using System.Data.Entity;
using TORSATRA.Entity.Model;

namespace TORSATRA.BL
{
    public class PermissionMgt
    {
        public List<Permission> GetAll()
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entities = context.Permissions;
                return this.BindNotMapped(entities.ToList());
            }

        }

        public Permission GetById(int id)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entity = context.Permissions.FirstOrDefault(x => x.Id == id);
                // A missing id yields a list holding one null, and First returns that null.
                return this.BindNotMapped(new List<Permission> { entity }).First();
            }
        }

        /// <summary>
        /// Unlike functions, no creation time or user is stamped; the item is saved exactly as
        /// given.
        /// </summary>
        public Permission Add(Permission item)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                context.Permissions.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Permission Update(Permission item)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Attaching as Modified overwrites every mapped column with the item's values,
                // including ones left unset.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        public Permission Delete(Permission item, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {

                // Saved as an ordinary update, so the row stays in the table with whatever values
                // the caller put on item.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Permission> BindNotMapped(List<Permission> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
