/*
 * Builds master data through the same business classes the application uses, so every row passes
 * through their add or save logic. Each call makes new rows: two calls of Item also make two
 * brands, categories, products and units, and each customer gets its own area. Bill assembles a
 * header from a customer and a vehicle and saves it with its lines in one call.
 */
using System;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;

namespace TORSATRA.Tests
{
    /// <summary>
    /// Creates the master data a job needs through the business classes.
    /// </summary>
    public static class Seed
    {
        /// <summary>
        /// Other prices derive from the sales price: purchase at 80 % and wholesale at 90 %, so a
        /// price of 10 gives 8 and 9.
        /// </summary>
        public static Item Item(decimal salesPrice = 100m, int unitsPerCase = 12)
        {
            var brand = new BrandMgt().Add(new Brand { ShortName = "Tiger", FullName = "Tiger Foods" });
            var category = new CategoryMgt().Add(new Category { ShortName = "Biscuit", FullName = "Biscuits" });
            var product = new ProductMgt().Add(new Product { ShortName = "Cream", FullName = "Cream crackers" });
            var unit = new UnitOfMeasureMgt().Add(new UnitOfMeasure { ShortName = "g", FullName = "gram", CreatedDateTime = DateTime.Now });
            return new ItemMgt().Add(new Item
            {
                BrandId = brand.Id, CategoryId = category.Id, ProductId = product.Id, UOMId = unit.Id, UOMValue = 500m,
                UnitsPerCase = unitsPerCase, PurchasePrice = salesPrice * 0.8m, SalesPrice = salesPrice, WholesalePrice = salesPrice * 0.9m,
            });
        }

        public static Customer Customer()
        {
            var area = new AreaMgt().Add(new Area { ShortName = "KDY", FullName = "Kandy" });
            return new CustomerMgt().CreateCustomer(new Customer { AreaId = area.Id, ShortName = "Silva", FullName = "Silva Stores" });
        }

        public static Vehicle Vehicle()
        {
            return new VehicleMgt().Add(new Vehicle { No = "CP-1234", Description = "Lorry" });
        }

        /// <summary>A new bill of one customer and vehicle, saved as the Bill page saves it.</summary>
        public static BillHeader Bill(Customer customer, Vehicle vehicle, DateTime date, decimal discount, params BillLine[] lines)
        {
            // The bill number is B followed by the first six hex digits of a new GUID, so several
            // bills in one test get distinct numbers. The area is taken from the customer.
            var bill = new BillHeader
            {
                BillNo = "B" + Guid.NewGuid().ToString("N").Substring(0, 6), BillingDate = date, CustomerId = customer.Id,
                AreaId = customer.AreaId, VehicleId = vehicle.Id, Discount = discount,
            };
            foreach (var line in lines)
            {
                bill.BillLines.Add(line);
            }
            // The bill is saved as the admin user, and the returned header is what callers use
            // afterwards, such as its Id and BillNo.
            return new BillMgt().SaveBill(bill, TestDatabase.AdminId);
        }
    }
}
