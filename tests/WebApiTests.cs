/*
 * Drives the application's JSON services end to end through one shared running instance, covering
 * master data, bills, payments, cheques, invoices and lots, the daily road sheet, dashboards,
 * access control, grid queries, sign-in refusal and per-company databases. Each test uses a
 * signed-in Browser to build its own rows with Create, Post, Put and Delete, then reads them back
 * with Get. The helpers Item and Bill set up rows that several tests need. All tests share the
 * same databases, so names carry a per-instance tag and assertions look for the test's own rows
 * instead of counting whole tables.
 */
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
        /// <summary>
        /// The fixture shared by the whole "web" collection, kept so tests can open further
        /// browsers and query its databases.
        /// </summary>
        readonly WebApp app;
        /// <summary>
        /// Signed in as admin in the constructor, so every test starts with an authenticated
        /// session.
        /// </summary>
        readonly Browser browser;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own eight hex
        /// characters. Appended to short names and numbers, they keep rows apart across tests that
        /// share one set of databases.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public WebApiTests(WebApp app)
        {
            this.app = app;
            browser = new Browser(app);
            // Browser does not follow redirects, so a good sign-in shows up as 302 Found; a
            // refused one stays at 200 with the form, as the sign-in test shows.
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
        }


        /// <summary>
        /// Creates a brand, a category and a unit, then an item with 12 units per case, bought at 8
        /// and sold at 10, and returns its id. Only the brand name is tagged, so each call adds
        /// another category and unit with the same names. ProductId 1 relies on a product already
        /// in the database.
        /// </summary>
        int Item()
        {
            var brand = browser.Create("Brands/PostBrand", new { ShortName = "Tiger" + tag, FullName = "Tiger" });
            var category = browser.Create("Categories/PostCategory", new { ShortName = "Biscuit", FullName = "Biscuits" });
            var unit = browser.Create("UnitOfMeasures/PostUnitOfMeasure", new { ShortName = "g", FullName = "gram" });
            return browser.Create("Items/PostItem", new { BrandId = brand, CategoryId = category, ProductId = 1, UOMId = unit, UOMValue = 500, UnitsPerCase = 12, PurchasePrice = 8, SalesPrice = 10, WholesalePrice = 9 });
        }

        [Fact]
        public void Master_data_is_created_read_and_listed()
        {
            var area = browser.Create("Areas/PostArea", new { ShortName = "K" + tag, FullName = "Kandy " + tag });
            // The area read back by id carries the full name it was posted with.
            Assert.Equal("Kandy " + tag, (string)browser.Get("Areas/GetArea/" + area)["FullName"]);
            // Areas/GetAll replies with a plain array, not a grid reply.
            Assert.Contains(browser.Get("Areas/GetAll"), x => (int)x["Id"] == area);
            var customer = browser.Create("Customers/PostCustomer", new { AreaId = area, ShortName = "Silva" + tag, FullName = "Silva Stores" });
            // The customer reply shows its area's short name as AreaName.
            Assert.Equal("K" + tag, (string)browser.Get("Customers/GetCustomer/" + customer)["AreaName"]);
            // GetCustomers replies in grid form, with its rows under Data.
            Assert.Contains(browser.Get("Customers/GetCustomers")["Data"], x => (int)x["Id"] == customer);

            // Each entry holds the controller, the create action, the list action, the read-by-id
            // action and the body to post; the loop puts every entry through create, read and
            // list.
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
                var id = browser.Create(c.Item1 + "/" + c.Item2, c.Item5);
                // The controller name is the failure message, so a failing entry can be told
                // apart.
                Assert.True(id > 0, c.Item1);
                Assert.Equal(id, (int)browser.Get(c.Item1 + "/" + c.Item4 + "/" + id)["Id"]);
                Assert.Contains(browser.Get(c.Item1 + "/" + c.Item3)["Data"], x => (int)x["Id"] == id);
            }

            var item = Item();
            // Single also proves the item is listed once; its ItemName is expected to start with
            // the tagged brand short name.
            Assert.StartsWith("Tiger" + tag + " Cream Biscuit", (string)browser.Get("Items/GetAll").Single(x => (int)x["Id"] == item)["ItemName"]);
            Assert.Contains(browser.Get("Items/GetItems")["Data"], x => (int)x["Id"] == item);
            // Relies on seeded banks: branch 2 of bank 1 is named Kandy, and exactly two banks
            // exist.
            Assert.Equal("Kandy", (string)browser.Get("BankBranches/GetAllByBank?bankId=1").Single(x => (int)x["Id"] == 2)["Name"]);
            Assert.Equal(2, browser.Get("Banks/GetAll").Count());
        }

        /// <summary>A customer, a vehicle and an item, and a bill of theirs on the given day.</summary>
        JToken Bill(string day, out int customer, out int vehicle, out int item)
        {
            // Makes a fresh area, customer, vehicle and item on every call, so each bill stands
            // alone. The bill has one line selling 10 at 10, with 1 damage, 1 good return, 1 free
            // issue and a 0.05 discount, and 20 paid up front.
            var area = browser.Create("Areas/PostArea", new { ShortName = "A" + tag, FullName = "Area" });
            customer = browser.Create("Customers/PostCustomer", new { AreaId = area, ShortName = "C" + tag, FullName = "Customer" });
            vehicle = browser.Create("Vehicles/PostVehicle", new { No = "V" + tag, Description = "Lorry" });
            item = Item();
            // PostBill replies with the new header id itself, not a Data wrapper, so the reply is
            // cast directly.
            var id = (long)browser.Post("Bills/PostBill", new
            {
                BillNo = "B" + tag, BillingDate = day, CustomerId = customer, AreaId = area, VehicleId = vehicle, Discount = 0, PaidAmount = 20,
                BillLines = new[] { new { ItemId = item, UnitPrice = 10, Sale = 10, Damage = 1, GoodReturn = 1, FreeIssue = 1, Discount = 0.05 } },
            });
            // The header as stored, with the Amount and PaidAmount the service worked out.
            return browser.Get("BillHeaders/GetBillHeader/" + id);
        }

        [Fact]
        public void A_bill_is_saved_with_its_lines_and_its_amount_in_words()
        {
            int customer, vehicle, item;
            var bill = Bill("2024-03-05", out customer, out vehicle, out item);
            Assert.Equal(76m, (decimal)bill["Amount"]);            // (10 − 1 − 1) × 10 × 0.95
            Assert.Equal(20m, (decimal)bill["PaidAmount"]);
            Assert.Contains(browser.Get("BillHeaders/GetBillHeaders?showAllBills=false")["Data"], x => (string)x["BillNo"] == "B" + tag);
            // HumanizeAmount is a POST that takes the amount in the query and replies with a JSON
            // string.
            Assert.Equal("Seventy Six Rupees Only", (string)browser.Post("ChequeBooks/HumanizeAmount?amount=76"));

            // editing the bill keeps what the form did not touch: damage and the return reference
            var lines = (JArray)browser.Get("BillLines/GetBillLines/" + bill["Id"]);
            // Damage 1 read back shows the line kept what the bill was posted with.
            Assert.Equal(1, (int)lines[0]["Damage"]);
            // The line goes back as the service returned it, with an edited flag and a new Sale,
            // so every other field on it is sent unchanged.
            lines[0]["edited"] = true;
            lines[0]["Sale"] = 12;
            // Posting again with the header's Id updates the same bill; PaidAmount and Discount
            // are left out of this body.
            browser.Post("Bills/PostBill", new { Id = (long)bill["Id"], BillNo = "B" + tag, BillingDate = "2024-03-05", CustomerId = customer, AreaId = bill["AreaId"], VehicleId = vehicle, BillLines = lines });
            // Single checks that the edit replaced the line and did not add a second one.
            var line = browser.Get("BillLines/GetBillLinesWithGoodReturnBillHeader/" + bill["Id"]).Single();
            Assert.Equal(1, (int)line["Damage"]);
            // (12 − 1 − 1) × 10 × 0.95 = 95, so the new Sale is what changed the amount.
            Assert.Equal(95m, (decimal)browser.Get("BillHeaders/GetBillHeader/" + bill["Id"])["Amount"]);
        }

        [Fact]
        public void Payments_by_cash_and_cheque_are_taken_against_a_bill()
        {
            int customer, vehicle, item;
            var bill = Bill("2024-03-05", out customer, out vehicle, out item);
            // A first payment of 6, dated the day after the bill.
            browser.Post("BillPayments/PostBillPayment", new { BillHeaderId = bill["Id"], PaymentMethodId = 1, Amount = 6, PaymentDate = "2024-03-06" });
            // PostCheque replies with the created row in Data[0], so its Number and Id are read
            // from there.
            var created = browser.Post("Cheques/PostCheque", new { CustomerId = customer, Bank = "BOC", Branch = "Kandy", Number = "N" + tag, ChequeDate = "2024-03-10", ChequeStatusId = 1, Amount = 100 })["Data"][0];
            Assert.Equal("N" + tag, (string)created["Number"]);
            var cheque = (int)created["Id"];
            // The chequeId in the query ties this payment of 50 to the cheque just made.
            browser.Post("BillPayments/PostBillPayment?chequeId=" + cheque, new { BillHeaderId = bill["Id"], PaymentMethodId = 3, Amount = 50, PaymentDate = "2024-03-06" });

            // 20 paid at creation + 6 + 50 = 76, the bill's whole amount.
            Assert.Equal(76m, (decimal)browser.Get("BillHeaders/GetBillHeader/" + bill["Id"])["PaidAmount"]);
            // Three payments are expected though only two are posted here, so the 20 paid when the
            // bill was created counts as one; Total is the grid's row count.
            Assert.Equal(3, browser.Get("BillPayments/GetBillPayments?headerId=" + bill["Id"])["Total"].Value<int>());
            var listed = browser.Get("Cheques/GetCheques?customerId=" + customer)["Data"].Single();
            // Only 50 of the cheque's 100 is used. Single holds because the customer is new to
            // this test.
            Assert.Equal(50m, (decimal)listed["UtilizedAmount"]);
            Assert.Equal(customer, (int)listed["CustomerId"]);
            Assert.Equal("N" + tag, (string)browser.Get("Cheques/GetCheque/" + cheque)["Number"]);
        }

        [Fact]
        public void Cheque_book_entries_take_the_bank_and_the_amount_in_words()
        {
            // An amount with half a rupee checks that the words include cents; BankId 1 is a
            // seeded bank.
            var id = browser.Create("ChequeBooks/PostCheque", new { Date = "2024-03-05", Amount = 1234.5, PayeeName = "P" + tag, BankId = 1, BranchId = 1, CheckNo = "C" + tag, PayeeOnly = true });
            var entry = browser.Get("ChequeBooks/GetAll").Single(x => (int)x["Id"] == id);
            Assert.Equal("C" + tag, (string)entry["CheckNo"]);
            Assert.Equal("Bank of Ceylon", (string)entry["BankName"]);
            // 1234.5 reads as rupees and fifty cents.
            Assert.Equal("One Thousand Two Hundred And Thirty Four Rupees And Fifty Cents Only", (string)browser.Get("ChequeBooks/GetCheque/" + id)["AmountInWords"]);
        }

        [Fact]
        public void An_invoice_is_finalized_into_lots()
        {
            var item = Item();
            var header = browser.Create("InvoiceHeaders/PostInvoiceHeader", new { InvoiceNo = "I" + tag, Date = "2024-03-01" });
            // 3 cases and 5 pieces, with no free cases and 2 free pieces, of an item packed 12 to
            // a case.
            var line = browser.Create("InvoiceLines/PostInvoiceLine", new { InvoiceHeaderId = header, ItemId = item, Case = 3, Piece = 5, FreeCase = 0, FreePiese = 2 });
            Assert.Equal(line, (int)browser.Get("InvoiceLines/GetInvoiceLines?headerId=" + header)["Data"].Single()["Id"]);
            // Putting the header with Finalized true is what turns its lines into lots.
            browser.Put("InvoiceHeaders/PutInvoiceHeader", new { Id = header, InvoiceNo = "I" + tag, Date = "2024-03-01", Finalized = true });

            Assert.True((bool)browser.Get("InvoiceHeaders/GetInvoiceHeader/" + header)["Finalized"]);
            var lot = browser.Get("Lots/GetAllByItemId?itemId=" + item)["Data"].Single();
            // 3 cases × 12 per case + 5 pieces = 41.
            Assert.Equal(41, (int)lot["Quantity"]);
            // 0 free cases × 12 + 2 free pieces = 2.
            Assert.Equal(2, (int)lot["FreeQuantity"]);
            // A lot can also be posted directly; its Quantity is stored as given, 12 here.
            var manual = browser.Create("Lots/PostLot", new { InvoiceLineId = line, ItemId = item, Case = 1, Quantity = 12 });
            Assert.Equal(12, (int)browser.Get("Lots/GetLot/" + manual)["Quantity"]);
        }

        [Fact]
        public void The_daily_sheet_is_saved_and_finalized()
        {
            int customer, vehicle, item;
            // An April date keeps this vehicle's sheet apart from other tests' bills.
            Bill("2024-04-01", out customer, out vehicle, out item);
            var sheet = "RoadDistributions/GetRoadDistributions?vehicleId=" + vehicle + "&date=2024-04-01&showAllItems=true";
            var row = browser.Get(sheet)["Data"].Single(x => (int)x["ItemId"] == item);
            // The single bill line of this item is expected to give a billing quantity of 11.
            Assert.Equal(11, (int)row["BillingQuantity"]);
            // The row read from the sheet goes back whole, with one case loaded.
            row["LoadingCase"] = 1;
            var saved = browser.Put("RoadDistributions/PutRoadDistribution", row);
            // 1 case × 12 units per case = 12.
            Assert.Equal(12, (int)saved["LoadingQuantity"]);

            // Expected to answer false before this day is finalized.
            Assert.False((bool)browser.Post("RoadDistributions/CheckUnFinalized?date=2024-04-01&vehicleId=" + vehicle));
            // A finalized invoice of 2 cases gives the item a lot of 2 × 12 = 24 units before the
            // day is finalized.
            var header = browser.Create("InvoiceHeaders/PostInvoiceHeader", new { InvoiceNo = "I" + tag, Date = "2024-03-01" });
            browser.Create("InvoiceLines/PostInvoiceLine", new { InvoiceHeaderId = header, ItemId = item, Case = 2 });
            browser.Put("InvoiceHeaders/PutInvoiceHeader", new { Id = header, InvoiceNo = "I" + tag, Date = "2024-03-01", Finalized = true });
            Assert.True((bool)browser.Post("RoadDistributions/Finalize?date=2024-04-01&vehicleId=" + vehicle));
            Assert.Equal(new DateTime(2024, 4, 1), (DateTime)browser.Post("RoadDistributions/LastFinalized?vehicleId=" + vehicle));
            // 24 less the 12 loaded on the sheet leaves 12 in the item's only lot.
            Assert.Equal(12, (int)browser.Get("Lots/GetAllByItemId?itemId=" + item)["Data"].Single()["Quantity"]);
        }

        [Fact]
        public void The_dashboards_show_the_day()
        {
            int customer, vehicle, item;
            // A 2023 date keeps this day free of other tests' 2024 bills in the shared database,
            // so Bills can be exactly 1.
            Bill("2023-01-02", out customer, out vehicle, out item);
            var day = browser.Get("Dashboards/GetSalesDashboard?from=2023-01-02&to=2023-01-02").Single();
            Assert.Equal(1, (int)day["Bills"]);
            // The day's Sale equals the bill's Amount of 76, and its payments equal the 20 paid up
            // front.
            Assert.Equal(76m, (decimal)day["Sale"]);
            Assert.Equal(20m, (decimal)browser.Get("Dashboards/GetBillPayments?from=2023-01-02&to=2023-01-02").Single()["Amount"]);
            browser.Post("Cheques/PostCheque", new { CustomerId = customer, Bank = "BOC", Branch = "Kandy", Number = "D" + tag, ChequeDate = "2023-01-05", ChequeStatusId = 1, Amount = 10 });
            // The cheque dashboard takes no date range; the new cheque is found by its tagged
            // number.
            Assert.Contains(browser.Get("Dashboards/GetChequeDashboard")["Data"], x => (string)x["Number"] == "D" + tag);
        }

        [Fact]
        public void Companies_roles_permissions_and_users_are_managed()
        {
            var company = browser.Create("Entities/PostEntity", new { Name = "E" + tag, ConnectionString = "data source=none.db", DatabaseName = "E" + tag });
            Assert.Equal("E" + tag, (string)browser.Get("Entities/GetEntities?entityId=" + company)["Data"].Single()["Name"]);
            // Role ids are strings, read from PostRole's Data[0].
            var role = (string)browser.Post("Roles/PostRole", new { Name = "R" + tag })["Data"][0]["Id"];
            Assert.Equal("R" + tag, (string)browser.Get("Roles/GetRole/" + role)["Name"]);
            Assert.Contains(browser.Get("Permissions/GetPermissions")["Data"], x => (string)x["Name"] == "View");
            browser.Create("Permissions/PostPermission", new { Name = "P" + tag, Description = "Print" });
            // An empty id asks for the top-level functions, of which "Master Data" is expected
            // first.
            var roots = browser.Get("Functions/GetFunctionByParentId?id=");
            Assert.Equal("Master Data", (string)roots[0]["Name"]);

            // Grants permission 1 on function 11 to the role with ApplyAllChildren, and every
            // child of 11 is then expected to show hasView.
            browser.Post("RoleFunctionPermissions/PostRoleFunctionPermissions", new { RoleId = role, Functions = new[] { 11 }, Permissions = new[] { 1 }, ApplyAllChildren = true });
            Assert.All(browser.Get("Functions/GetFunctionByParentIdRoleId?id=11&roleId=" + role), f => Assert.True((bool)f["hasView"]));
            // The same body sent as a DELETE removes the grant from all those children again.
            browser.Delete("RoleFunctionPermissions/DeleteRoleFunctionPermissions", new { RoleId = role, Functions = new[] { 11 }, Permissions = new[] { 1 }, ApplyAllChildren = true });
            Assert.All(browser.Get("Functions/GetFunctionByParentIdRoleId?id=11&roleId=" + role), f => Assert.False((bool)f["hasView"]));

            // The id of the seeded admin this session is signed in as.
            const string admin = "a1d5e8f0-0000-4000-8000-000000000001";
            // The admin is not yet a user of the new company, so it is offered as a non-company
            // user.
            Assert.Contains(browser.Get("Users/GetAllNonCompanyUsers?entityId=" + company)["Data"], x => (string)x["Id"] == admin);
            // All arguments go in the query, so the body is empty.
            browser.Post("UserRoles/PostUserRole?entityId=" + company + "&userId=" + admin + "&roleId=" + role);
            Assert.Equal(role, (string)browser.Get("UserRoles/GetUserRoles?entityId=" + company + "&userId=" + admin)["Data"].Single()["RoleId"]);
            Assert.Contains(browser.Get("Users/GetAllCompanyUsersGrid?entityId=" + company)["Data"], x => (string)x["UserName"] == "admin");
            // A role the user already has is not offered again.
            Assert.DoesNotContain(browser.Get("Roles/GetNonUserRoles?entityId=" + company + "&userId=" + admin)["Data"], x => (string)x["Id"] == role);
            Assert.True((bool)browser.Delete("Users/DeleteUserRole?entityId=" + company + "&userId=" + admin + "&roleId=" + role));
            // After the delete, the user has no roles in that company.
            Assert.Empty(browser.Get("UserRoles/GetUserRoles?entityId=" + company + "&userId=" + admin)["Data"]);
        }

        [Fact]
        public void Grids_page_sort_and_filter_as_asked()
        {
            // Four tagged brands: "x" is a Van, the other three are Lorry.
            foreach (var name in new[] { "b", "c", "a", "x" })
            {
                browser.Create("Brands/PostBrand", new { ShortName = name + tag, FullName = name == "x" ? "Van" : "Lorry" });
            }
            // The filter keeps b, c and a (tag suffix and Lorry), sorting by ShortName descending
            // orders them c, b, a, and page 2 of size 1 is b. Total counts the filtered rows
            // before paging.
            var page = browser.Get("Brands/GetBrands?page=2&pageSize=1&sort=ShortName-desc&filter=ShortName~endswith~'" + tag + "'~and~FullName~eq~'Lorry'");
            Assert.Equal(3, (int)page["Total"]);
            Assert.Equal("b" + tag, (string)page["Data"].Single()["ShortName"]);
        }

        [Fact]
        public void Sign_in_is_refused_with_a_wrong_password_and_the_services_refuse_anonymous_calls()
        {
            // A new Browser has its own cookie container, so it shares nothing with the signed-in
            // session.
            var stranger = new Browser(app);
            var refused = stranger.SignIn(password: "wrong");
            // A refused sign-in answers 200 with the page and its message, not a 302.
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Contains("The user name or password provided is incorrect.", stranger.Text(refused));
            // Send is used because Get would assert success.
            Assert.Equal(HttpStatusCode.Unauthorized, stranger.Send(HttpMethod.Get, "api/Areas/GetAll").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, stranger.Send(HttpMethod.Post, "api/Bills/PostBill").StatusCode);
        }

        [Fact]
        public void The_chosen_company_is_the_database_written()
        {
            // The connection string points at a new tenant database file built under the app's
            // data folder.
            var company = browser.Create("Entities/PostEntity", new { Name = "Second" + tag, ConnectionString = app.NewTenantDatabase("Second" + tag), DatabaseName = "Second" + tag });
            var other = new Browser(app);
            // Choosing the company at sign-in sends all of this session's later calls to that
            // company's database.
            other.SignIn(entityId: company);
            var id = (int)other.Post("Areas/PostArea", new { ShortName = "Z" + tag, FullName = "Zone" })["Data"][0]["Id"];

            // COUNT(*) comes back from SQLite as a long. The row is found in the second company's
            // file and not in TORSATRATenant's.
            Assert.Equal(1L, app.Scalar("Second" + tag, "SELECT COUNT(*) FROM Area WHERE ShortName = 'Z" + tag + "'"));
            Assert.Equal(0L, app.Scalar("TORSATRATenant", "SELECT COUNT(*) FROM Area WHERE ShortName = 'Z" + tag + "'"));
            Assert.Equal(HttpStatusCode.NotFound, browser.Send(HttpMethod.Get, "api/Areas/GetArea/" + id + 1000).StatusCode);
        }
    }
}
