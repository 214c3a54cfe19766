using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The Web API business jobs, through the started application, signed in as the seeded admin.
    /// </summary>
    [Collection("web")]
    public class WebApiTests
    {
        readonly WebApp app;
        readonly Browser browser;
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public WebApiTests(WebApp app)
        {
            this.app = app;
            browser = new Browser(app);
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
        }

        int Create(string path, object body)
        {
            return (int)browser.Post(path, body)["Data"][0]["Id"];
        }

        int Item()
        {
            var brand = Create("Brands/PostBrand", new { ShortName = "Tiger" + tag, FullName = "Tiger" });
            var category = Create("Categories/PostCategory", new { ShortName = "Biscuit", FullName = "Biscuits" });
            var unit = Create("UnitOfMeasures/PostUnitOfMeasure", new { ShortName = "g", FullName = "gram" });
            return Create("Items/PostItem", new { BrandId = brand, CategoryId = category, ProductId = 1, UOMId = unit, UOMValue = 500, UnitsPerCase = 12, PurchasePrice = 8, SalesPrice = 10, WholesalePrice = 9 });
        }

        [Fact]
        public void Master_data_is_created_read_and_listed()
        {
            var area = Create("Areas/PostArea", new { ShortName = "K" + tag, FullName = "Kandy " + tag });
            Assert.Equal("Kandy " + tag, (string)browser.Get("Areas/GetArea/" + area)["FullName"]);
            Assert.Contains(browser.Get("Areas/GetAll"), x => (int)x["Id"] == area);
            var customer = Create("Customers/PostCustomer", new { AreaId = area, ShortName = "Silva" + tag, FullName = "Silva Stores" });
            Assert.Equal("K" + tag, (string)browser.Get("Customers/GetCustomer/" + customer)["AreaName"]);
            Assert.Contains(browser.Get("Customers/GetCustomers")["Data"], x => (int)x["Id"] == customer);

            var created = new[]
            {
                Tuple.Create("Brands", "PostBrand", "GetBrands", "GetBrand", (object)new { ShortName = "B" + tag, FullName = "Brand" }),
                Tuple.Create("Categories", "PostCategory", "GetCategories", "GetCategoryById", (object)new { ShortName = "C" + tag, FullName = "Category" }),
                Tuple.Create("UnitOfMeasures", "PostUnitOfMeasure", "GetUnitOfMeasures", "GetUnitOfMeasure", (object)new { ShortName = "U" + tag, FullName = "Unit" }),
                Tuple.Create("PaymentMethods", "PostPaymentMethod", "GetPaymentMethods", "GetPaymentMethod", (object)new { ShortName = "P" + tag, FullName = "Card" }),
                Tuple.Create("ChequeStatus", "PostChequeStatu", "GetChequeStatus", "GetChequeStatu", (object)new { ShortName = "S" + tag, FullName = "Held" }),
                Tuple.Create("Vehicles", "PostVehicle", "GetVehicles", "GetVehicle", (object)new { No = "V" + tag, Description = "Lorry" }),
                Tuple.Create("Areass", "PostArea", "GetAreas", "GetArea", (object)new { ShortName = "A" + tag, FullName = "Other" }),
            };
            foreach (var c in created)
            {
                var id = Create(c.Item1 + "/" + c.Item2, c.Item5);
                Assert.True(id > 0, c.Item1);
                Assert.Equal(id, (int)browser.Get(c.Item1 + "/" + c.Item4 + "/" + id)["Id"]);
                Assert.Contains(browser.Get(c.Item1 + "/" + c.Item3)["Data"], x => (int)x["Id"] == id);
            }

            var item = Item();
            Assert.StartsWith("Tiger" + tag + " Cream Biscuit", (string)browser.Get("Items/GetAll").Single(x => (int)x["Id"] == item)["ItemName"]);
            Assert.Contains(browser.Get("Items/GetItems")["Data"], x => (int)x["Id"] == item);
            Assert.Equal("Kandy", (string)browser.Get("BankBranches/GetAllByBank?bankId=1").Single(x => (int)x["Id"] == 2)["Name"]);
            Assert.Equal(2, browser.Get("Banks/GetAll").Count());
        }
    }
}
