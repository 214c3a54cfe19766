/*
 * Tests the business-layer managers directly against the test database, without the web
 * application. Seed makes an item, a customer and a vehicle with their parents, and the managers
 * then list, find or update them. The second test deletes through the managers, then reads the
 * rows back with the tenant entity context to check the deletion stamps.
 */
using System;
using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Xunit;

namespace TORSATRA.Tests
{
    public class MasterDataTests : TestDatabase
    {
        [Fact]
        public void Master_data_is_added_listed_and_updated()
        {
            var item = Seed.Item();
            var customer = Seed.Customer();
            var vehicle = Seed.Vehicle();
            new PaymentMethodMgt().Add(new PaymentMethod { ShortName = "Card", FullName = "Card" });
            new ChequeStatusMgt().Add(new ChequeStatu { ShortName = "Held", FullName = "Held" });

            var listed = new ItemMgt().GetAll().Single();
            Assert.Equal("Tiger", listed.Brand.ShortName);
            Assert.Equal("g", listed.UnitOfMeasure.ShortName);
            Assert.Equal("Kandy", new AreaMgt().GetAll().Single().FullName);
            // The customer comes back with its area's short name as AreaName. An id one past it,
            // which was not seeded, gives null rather than an exception.
            Assert.Equal("KDY", new CustomerMgt().GetById(customer.Id).AreaName);
            Assert.Null(new CustomerMgt().GetById(customer.Id + 1));
            Assert.Equal("CP-1234", new VehicleMgt().GetById(vehicle.Id).No);
            // The three payment methods already in the database come first, then the added one;
            // Assert.Equal on sequences also checks this order.
            Assert.Equal(new[] { "Cash", "Credit", "Cheque", "Card" }, new PaymentMethodMgt().GetAll().Select(x => x.ShortName));
            Assert.Contains(new ChequeStatusMgt().GetAll(), x => x.ShortName == "Held");
            Assert.Equal(4, new ProductMgt().GetAll().Count);
            Assert.Single(new CategoryMgt().GetAll());
            Assert.Single(new UnitOfMeasureMgt().GetAll());

            var area = new AreaMgt().GetAll().Single();
            area.FullName = "Kandy town";
            new AreaMgt().Update(area);
            Assert.Equal("Kandy town", new AreaMgt().GetById(area.Id).FullName);
        }

        [Fact]
        public void Deletes_stamp_the_deleting_user_and_keep_the_creator()
        {
            var brand = new BrandMgt().Add(new Brand { ShortName = "B", FullName = "Brand", CreatedUserId = "creator" });
            var category = new CategoryMgt().Add(new Category { ShortName = "C", FullName = "Category", CreatedUserId = "creator" });
            var product = new ProductMgt().Add(new Product { ShortName = "P", FullName = "Product", CreatedUserId = "creator" });
            var customer = Seed.Customer();
            // CreatedUserId is set only on the object after seeding, so the stored "creator"
            // checked below comes from the delete writing the passed object back.
            customer.CreatedUserId = "creator";

            new BrandMgt().Delete(brand, "deleter");
            new CategoryMgt().Delete(category, "deleter");
            new ProductMgt().Delete(product, "deleter");
            new CustomerMgt().DeleteCustomer(customer, "deleter");

            using (var db = new TORSATRATenantEntities())
            {
                // dynamic lets one loop read the same three columns from four entity types. The
                // product is picked by short name because other products exist.
                foreach (var row in new dynamic[] { db.Brands.Single(), db.Categories.Single(), db.Products.Single(x => x.ShortName == "P"), db.Customers.Single() })
                {
                    Assert.Equal("creator", (string)row.CreatedUserId);
                    Assert.Equal("deleter", (string)row.DeletedUserId);
                    Assert.NotNull((DateTime?)row.DeletedDateTime);
                }
            }
            // The deleted rows stay in their tables but GetAll leaves them out, while GetAll with
            // a time a minute back still returns the deleted customer.
            Assert.Empty(new BrandMgt().GetAll());
            Assert.Empty(new CustomerMgt().GetAll());
            Assert.Single(new CustomerMgt().GetAll(DateTime.Now.AddMinutes(-1)));
        }
    }
}
