/*
 * Reads and writes Area rows through a short-lived TORSATRATenantEntities context per call. Reads
 * pass their results through BindNotMapped before returning. Update reloads the row and copies
 * chosen fields onto it, while Delete attaches the caller's own object as modified. Deletion is
 * soft: DeletedDateTime and DeletedUserId are set, and GetAll then skips the row.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    /// <summary>
    /// Business operations for sales areas; each call opens and disposes its own TORSATRATenantEntities
    /// context, so returned entities are detached.
    /// </summary>
    public class AreaMgt
    {

        public List<Area> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Rows whose DeletedDateTime is set count as deleted and are left out;
                // GetAllWithDeleted returns them as well.
                var areas = from od in c.Areas
                            where od.DeletedDateTime == null
                            select od;

                return BindNotMapped(areas.ToList());
            }
        }
        public List<Area> GetAllWithDeleted()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var areas = c.Areas;
                return BindNotMapped(areas.ToList());
            }
        }
        public Area GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var areas = c.Areas.FirstOrDefault(x => x.Id == id);
                // An unknown id makes FirstOrDefault give null; BindNotMapped leaves its items
                // untouched, so First() returns that single null element and the method returns
                // null.
                return BindNotMapped(new List<Area>() { areas }).First();
            }
        }
        public Area Add(Area item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // The timestamp is the server's local time, and the same instance passed in is
                // returned after SaveChanges.
                item.CreatedDateTime = DateTime.Now;
                c.Areas.Add(item);
                c.SaveChanges();
                return item;
            }
        }

        public Area Update(Area item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Only ShortName and FullName are taken from item, and other properties of the
                // passed object are ignored; an id with no row makes Find return null.
                var Area = c.Areas.Find(item.Id);
                Area.ShortName = item.ShortName;
                Area.FullName = item.FullName;
                c.Entry(Area).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return Area;
            }
        }

        public Area Delete(Area item, string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // Marking the detached item Modified attaches it and writes every scalar property
                // as it stands on the object, not only the two delete fields.
                c.Entry(item).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Hook for filling values that are not stored in the database; its loop sets nothing, so
        /// the list is returned unchanged.
        /// </summary>
        private List<Area> BindNotMapped(List<Area> areas)
        {
            foreach (var item in areas)
            {
            }
            return areas;
        }
    }

}
