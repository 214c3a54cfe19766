/*
 * Reads and writes Customer rows, each call in its own TORSATRATenantEntities context. Read
 * methods fill the unmapped AreaName from the related Area's ShortName in BindNotMapped, so the
 * Area has to be reachable before the context closes; the list queries include it for that reason.
 * CreateCustomer stamps CreatedDateTime, and UpdateCustomer reloads the row and copies the name,
 * area and contact fields onto it. DeleteCustomer is soft: it sets DeletedDateTime and
 * DeletedUserId on the caller's object and saves that object.
 */
using TORSATRA.Entity.TORSATRATenant;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL
{
    public class CustomerMgt
    {

        public List<Customer> GetAll()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Include("Area") loads each customer's Area in the same query, which
                // BindNotMapped needs in order to read ShortName.
                var customers = from od in c.Customers.Include("Area")
                                where od.DeletedDateTime == null
                                select od;

                return BindNotMapped(customers.ToList());
            }
        }
        public List<Customer> GetAllWithDeleted()
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                var customers = c.Customers.Include("Area");
                return BindNotMapped(customers.ToList());
            }
        }
        public List<Customer> GetAll(DateTime date)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Returns only customers deleted after date; live rows have a null
                // DeletedDateTime, which never compares greater, so they are excluded.
                var customers = from od in c.Customers.Include("Area")
                                where od.DeletedDateTime > date
                                select od;

                return BindNotMapped(customers.ToList());
            }
        }
        public Customer GetById(int id)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // Area is not included here, so BindNotMapped reaches it through lazy loading
                // while the context is still open. An id with no customer gives null.
                var customers = c.Customers.FirstOrDefault(x => x.Id == id);
                return customers == null ? null : BindNotMapped(new List<Customer>() { customers }).First();
            }
        }

        private List<Customer> BindNotMapped(List<Customer> customers)
        {
            foreach (var item in customers)
            {
                // For an Area whose ShortName is "North", the customer's AreaName becomes "North";
                // a customer whose Area is null makes this line throw a NullReferenceException.
                item.AreaName = item.Area.ShortName;
            }
            return customers;
        }

        public Customer CreateCustomer(Customer customer)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                
                // The timestamp is the server's local time; the same instance is returned after
                // saving.
                customer.CreatedDateTime = DateTime.Now;
                c.Customers.Add(customer);
                c.SaveChanges();
                return customer;
                
            }
        }
        public void UpdateCustomer(Customer customer)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {
                // The tracked row from Find is what gets saved, so fields not copied below, such
                // as CreatedDateTime, keep their stored values.
                var _customer = c.Customers.Find(customer.Id);
                _customer.ShortName = customer.ShortName;
                _customer.ShortName = customer.ShortName;
                _customer.FullName = customer.FullName;
                _customer.AreaId = customer.AreaId;
                _customer.Phone = customer.Phone;
                _customer.Mobile = customer.Mobile;
                _customer.Fax = customer.Fax;
                _customer.Email = customer.Email;
                _customer.Address = customer.Address;
                c.Entry(_customer).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();
            }
        }

        public Customer DeleteCustomer(Customer item,string userId)
        {
            using (TORSATRATenantEntities c = new TORSATRATenantEntities())
            {

                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // The detached customer is attached as Modified, so the row takes every scalar
                // value currently on the caller's object.
                c.Entry(item).State = System.Data.Entity.EntityState.Modified;
                c.SaveChanges();

                return item;
            }
        }
    }
}
