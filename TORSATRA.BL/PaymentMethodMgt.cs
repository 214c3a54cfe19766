/*
 * Stores payment methods, opening a new tenant context for each call. Removal sets DeletedDateTime
 * and DeletedUserId; GetAll hides those rows while GetById does not.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.BL
{
    public class PaymentMethodMgt
    {
        public List<PaymentMethod> GetAll()
        {
            using (var db = new TORSATRATenantEntities())
            {
                var methods = db.PaymentMethods.Where(x => x.DeletedDateTime == null);
                return BindNotMapped(methods.ToList());
            }
        }

        public PaymentMethod GetById(int id)
        {
            using (var db = new TORSATRATenantEntities())
            {
                // Returns null when no method has this Id, and soft-deleted methods are still
                // found.
                var method = db.PaymentMethods.FirstOrDefault(x => x.Id == id);
                return BindNotMapped(new List<PaymentMethod> { method }).First();
            }
        }

        public PaymentMethod Add(PaymentMethod item)
        {
            using (var db = new TORSATRATenantEntities())
            {
                // Only the creation time is stamped; unlike lots, no creating user is recorded.
                item.CreatedDateTime = DateTime.Now;
                db.PaymentMethods.Add(item);
                db.SaveChanges();
                return item;
            }
        }

        public PaymentMethod Update(PaymentMethod item)
        {
            using (var db = new TORSATRATenantEntities())
            {
                // Find loads the stored row, and only ShortName and FullName are copied onto it,
                // so any other fields in the argument are ignored.
                var old = db.PaymentMethods.Find(item.Id);
                old.ShortName = item.ShortName;
                old.FullName = item.FullName;
                db.Entry(old).State = EntityState.Modified;
                db.SaveChanges();
                return old;
            }
        }

        public PaymentMethod Delete(PaymentMethod item,string userId)
        {
            using (var db = new TORSATRATenantEntities())
            {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // The passed object is attached as Modified, so all its columns are written, not
                // just the deletion stamp.
                db.Entry(item).State = EntityState.Modified;
                db.SaveChanges();
                return item;
            }
        }

        /// <summary>
        /// Returns the same list unchanged.
        /// </summary>
        List<PaymentMethod> BindNotMapped(List<PaymentMethod> items)
        {
            foreach (var x in items)
            { }
            return items;
        }

    }
}
