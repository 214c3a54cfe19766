/*
 * Maintains the tenant database's Vehicle rows with a new context per call. Removal is a soft
 * delete that stamps a time and a user. GetAll excludes those rows, while GetAllWithDeleted and
 * GetById include them.
 */
namespace TORSATRA.BL
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System;
    using TORSATRA.Entity.TORSATRATenant;

    public class VehicleMgt
    {
        public List<Vehicle> GetAll()
        {
            using (var context = new TORSATRATenantEntities())
            {
                var items = context.Vehicles.Where(x => x.DeletedDateTime == null);
                // ToList runs the query inside the using block, so the returned list stays valid
                // once the context is disposed.
                return BindNotMapped(items.ToList());
            }
        }

        public List<Vehicle> GetAllWithDeleted()
        {
            using (var context = new TORSATRATenantEntities())
            {
                var items = context.Vehicles;
                return BindNotMapped(items.ToList());
            }
        }

        public Vehicle GetById(int id)
        {
            using (var context = new TORSATRATenantEntities())
            {
                var item = context.Vehicles.FirstOrDefault(x => x.Id == id);
                // An unknown id yields a one-element list holding null, so First returns null
                // instead of throwing on an empty sequence.
                return BindNotMapped(new List<Vehicle>() { item }).First();
            }
        }

        public Vehicle Add(Vehicle item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // DateTime.Now takes local server time rather than UTC, and it replaces whatever
                // the caller supplied.
                item.CreatedDateTime = DateTime.Now;
                context.Vehicles.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Vehicle Update(Vehicle item)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // Only No and Description are taken from the argument, and the stored creation and
                // deletion fields stay as they were.
                var itemObject = context.Vehicles.Find(item.Id);
                itemObject.No = item.No;
                itemObject.Description = item.Description;
                context.Entry(itemObject).State = EntityState.Modified;
                context.SaveChanges();
                return itemObject;
            }
        }

        public Vehicle Delete(Vehicle item, string userId)
        {
            using (var context = new TORSATRATenantEntities())
            {
                // The deletion stamp is written on the caller's own object, so the returned item
                // shows the same values that were saved.
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Vehicle> BindNotMapped(List<Vehicle> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
