/*
 * Reads and writes UnitOfMeasure rows, with one TORSATRATenantEntities context per call. GetAll
 * skips soft-deleted rows, and the reads run their results through BindNotMapped, which changes
 * nothing. Add saves the item without setting a creation time, Update copies the two names onto
 * the stored row, and Delete records only DeletedDateTime.
 */
using TORSATRA.Entity.TORSATRATenant;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class UnitOfMeasureMgt
    {

        public List<UnitOfMeasure> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var UnitOfMeasures = from od in c.UnitOfMeasures
                                     where od.DeletedDateTime == null
                                     select od;

                return BindNotMapped(UnitOfMeasures.ToList());
            }
        }
        public UnitOfMeasure GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var unitOfMeasure = c.UnitOfMeasures.FirstOrDefault(x => x.Id == id);
                // For an unknown id the list holds a single null, which BindNotMapped passes
                // through, so null is returned.
                return BindNotMapped(new List<UnitOfMeasure>() { unitOfMeasure }).First();
            }
        }
        public UnitOfMeasure Add(UnitOfMeasure item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // The item is saved exactly as passed; no CreatedDateTime is set here.
                c.UnitOfMeasures.Add(item);
                c.SaveChanges();
                return item;
            }
        }

        public UnitOfMeasure Update(UnitOfMeasure item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Only ShortName and FullName come from item; everything else keeps its stored
                // value.
                var UnitOfMeasure = c.UnitOfMeasures.Find(item.Id);
                UnitOfMeasure.ShortName = item.ShortName;
                UnitOfMeasure.FullName = item.FullName;
                c.Entry(UnitOfMeasure).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return UnitOfMeasure;
            }
        }

        public UnitOfMeasure Delete(UnitOfMeasure item)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Only the time is recorded, with no deleting user; the item is attached as
                // Modified, so all of its scalar properties are written.
                item.DeletedDateTime = DateTime.Now;
                c.Entry(item).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Public, so callers outside this class can run it as well; its loop sets nothing and the
        /// list is returned as given.
        /// </summary>
        public List<UnitOfMeasure> BindNotMapped(List<UnitOfMeasure> items)
        {
            foreach (var item in items)
            {
            }
            return items;
        }
    }

}
