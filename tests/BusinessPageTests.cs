/*
 * Drives the signed-in business pages through the WebApp shared by the "web" collection. The
 * constructor gives each test a fresh Browser that is already signed in. Tests fetch pages with
 * Page and send JSON to the services through the Browser's Create, Post, Put and Get helpers.
 * Records a test makes carry its instance's random tag, so they can be told apart in page text
 * from rows other tests and runs leave in the same database. Page checks match literal strings in
 * the markup, so they depend on the exact script calls and JSON the views emit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The business pages, signed in: each page renders with its lists, and what its form sends
    /// reaches the database.
    /// </summary>
    [Collection("web")]
    public class BusinessPageTests
    {
        /// <summary>
        /// Kept so a test can open a second browser, as the admin test does for the sales user.
        /// </summary>
        readonly WebApp app;
        readonly Browser browser;
        /// <summary>
        /// Eight hex characters of a new GUID. xUnit builds a new instance for each test, so the
        /// short names built from it (A…, B…, C…, V…, Q…) are unlikely to clash with earlier runs
        /// against the same database.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public BusinessPageTests(WebApp app)
        {
            this.app = app;
            browser = new Browser(app);
            // A successful sign-in answers with a 302 redirect. Any other status would leave the
            // tests signed out, and Page would then fail on a redirect.
            Assert.Equal(HttpStatusCode.Found, browser.SignIn().StatusCode);
        }

        /// <summary>
        /// Fetches a page with GET and returns its text, failing unless the status is 200. The
        /// failure message carries the status code and the Location header, so a redirect to
        /// sign-in or to the error page shows where it was sent.
        /// </summary>
        string Page(string path)
        {
            var response = browser.Send(HttpMethod.Get, path);
            var text = browser.Text(response);
            Assert.True(response.StatusCode == HttpStatusCode.OK, path + ": " + (int)response.StatusCode + " " + response.Headers.Location);
            return text;
        }


        [Fact]
        public void The_master_data_pages_list_and_add_through_their_services()
        {
            // Each master-data page must set up its list grid; this checks only the start of the
            // grid call, not which service the grid reads.
            foreach (var page in new[] { "Brand", "Category", "UnitOfMeasure", "PaymentMethod", "Vehicle", "Role", "Permission", "Grid" })
            {
                Assert.Contains("grid('list', '", Page(page));
            }
            // the permissions grid reads only what its service returns; the form still takes a description
            Assert.Contains("grid('list', 'Permissions/GetPermissions', [['Name',", Page("Permission"));
            Assert.DoesNotContain("['Description',", Page("Permission"));
            Assert.Contains("<input name=\"Description\"", Page("Permission"));
            // The new area's short name must then appear as a Name in the JSON the customer page
            // embeds, so the customer form offers areas as soon as they are added.
            var area = browser.Create("Areas/PostArea", new { ShortName = "A" + tag, FullName = "Area" });
            Assert.Contains("\"Name\":\"A" + tag + "\"", Page("Customer"));
            // Likewise a new brand appears in the item page's list. "Cream" is a name already in
            // the database, not one this test makes.
            var brand = browser.Create("Brands/PostBrand", new { ShortName = "B" + tag, FullName = "Brand" });
            Assert.Contains("\"Name\":\"B" + tag + "\"", Page("Item"));
            Assert.Contains("submitTo($('add'), 'POST', 'Items/PostItem'", Page("Item"));
            Assert.Contains("\"Name\":\"Cream\"", Page("Item"));
            Assert.Contains("Lots/GetLots", Page("Lot"));
        }

        [Fact]
        public void A_bill_saved_from_the_bill_form_is_listed_with_its_total()
        {
            // Builds the records the bill line refers to: the customer points at the new area, and
            // the item at the new brand, category and unit.
            var area = browser.Create("Areas/PostArea", new { ShortName = "A" + tag, FullName = "Area" });
            var customer = browser.Create("Customers/PostCustomer", new { AreaId = area, ShortName = "C" + tag, FullName = "Customer" });
            var vehicle = browser.Create("Vehicles/PostVehicle", new { No = "V" + tag, Description = "Lorry" });
            var unit = browser.Create("UnitOfMeasures/PostUnitOfMeasure", new { ShortName = "g", FullName = "gram" });
            var brand = browser.Create("Brands/PostBrand", new { ShortName = "B" + tag, FullName = "Brand" });
            var category = browser.Create("Categories/PostCategory", new { ShortName = "Tea", FullName = "Tea" });
            var item = browser.Create("Items/PostItem", new { BrandId = brand, CategoryId = category, ProductId = 3, UOMId = unit, UOMValue = 100, UnitsPerCase = 24, PurchasePrice = 40, SalesPrice = 50, WholesalePrice = 45 });

            var index = Page("Bill");
            // The item's label on the bill page joins its brand and description with the UOM value
            // to three decimals plus the unit, then the sales and wholesale prices to two
            // decimals, separated by "|" (50.00|45.00).
            Assert.Contains("B" + tag + " Tea Tea 100.000g 50.00|45.00", index);
            Assert.Contains("\"Name\":\"C" + tag + "\"", index);
            var form = Page("Bill/_BillForm");
            // The new-bill form defaults its date to today, in the yyyy-MM-dd form an HTML date
            // input needs.
            Assert.Contains("name=\"BillingDate\" type=\"date\" value=\"" + DateTime.Today.ToString("yyyy-MM-dd"), form);

            // what the form posts: the header's fields and its lines, wholesale priced
            var id = (long)browser.Post("Bills/PostBill", new
            {
                Id = 0, BillNo = "B" + tag, BillingDate = "2024-05-02", CustomerId = customer, AreaId = area, VehicleId = vehicle, Discount = 0, Deduction = 0, PaidAmount = 0,
                BillLines = new[] { new { Id = 0, ItemId = item, WholeSale = true, UnitPrice = 45, Sale = 4, FreeIssue = 0, Damage = 0, Expire = 0, GoodReturn = 0, Discount = 0, Deduction = 0, edited = false } },
            });
            // The bill has one line of 4 sold at the wholesale unit price 45, with no discounts,
            // deductions, free issues or returns, so its total is 4 × 45 = 180. A page size of
            // 1000 keeps the new bill on the single page requested even with other bills in the
            // table.
            var listed = browser.Get("BillHeaders/GetBillHeaders?showAllBills=false&page=1&pageSize=1000")["Data"].Single(x => (long)x["Id"] == id);
            Assert.Equal(180m, (decimal)listed["Amount"]);
            // The header partial shows the same 180, formatted to two decimals.
            Assert.Contains("<span id=\"billAmount\">180.00</span>", Page("Bill/_BillHeader?headerId=" + id));
            Assert.Contains("BillLines/GetBillLines?headerId=" + id, Page("Bill/_BillLine?headerId=" + id));
            // Reopening the form with the bill's id loads its line back, Sale 4 included.
            Assert.Contains("\"Sale\":4", Page("Bill/_BillForm?headerId=" + id));

            // a payment from the payments page, for the customer it lists
            Assert.Contains("\"Name\":\"C" + tag + "\"", Page("BillPayment"));
            // An 80 paid against the bill must come back as the bill's PaidAmount when bills are
            // listed by customer. Single also requires the new customer to have only this one
            // bill.
            browser.Post("BillPayments/PostBillPayment", new { PaymentMethodId = 1, PaymentDate = "2024-05-02", Amount = 80, BillHeaderId = id });
            Assert.Equal(80m, (decimal)browser.Get("BillHeaders/GetBillHeadersByCustomerId?customerId=" + customer + "&billHeaderId=0").Single()["PaidAmount"]);

            // a customer's cheque from the cheque page's form
            Assert.Contains("name=\"CustomerId\" value=\"" + customer + "\"", Page("Cheque/_Cheque?id=0&customerId=" + customer));
            Assert.Contains("\"Name\":\"C" + tag + "\"", Page("Cheque"));
            var cheque = browser.Create("Cheques/PostCheque", new { CustomerId = customer, Bank = "BOC", Branch = "Kandy", Number = "Q" + tag, ChequeDate = "2024-05-03", Amount = 100, ChequeStatusId = 1 });
            // The saved cheque appears when the cheque form is opened with its id and the
            // customer.
            Assert.Contains("Q" + tag, Page("Cheque/_Cheque?id=" + cheque + "&customerId=" + customer));
        }

        [Fact]
        public void The_stock_pages_take_invoices_to_lots_and_the_sheet_to_finalizing()
        {
            var unit = browser.Create("UnitOfMeasures/PostUnitOfMeasure", new { ShortName = "g", FullName = "gram" });
            var brand = browser.Create("Brands/PostBrand", new { ShortName = "B" + tag, FullName = "Brand" });
            var category = browser.Create("Categories/PostCategory", new { ShortName = "Tea", FullName = "Tea" });
            // The item holds 24 units per case, which sets the lot quantity checked below.
            var item = browser.Create("Items/PostItem", new { BrandId = brand, CategoryId = category, ProductId = 3, UOMId = unit, UOMValue = 100, UnitsPerCase = 24, PurchasePrice = 40, SalesPrice = 50, WholesalePrice = 45 });
            Assert.Contains("\"Value\":\"B" + tag + " Tea Tea", Page("Invoice"));
            // An invoice header is made, then a line of one case with no loose or free pieces.
            // After the header is put back with Finalized set, the item's single lot holds the
            // stock.
            var invoice = browser.Create("InvoiceHeaders/PostInvoiceHeader", new { InvoiceNo = "I" + tag, Date = "2024-05-01" });
            browser.Create("InvoiceLines/PostInvoiceLine", new { ItemId = item, Case = 1, Piece = 0, FreeCase = 0, FreePiese = 0, InvoiceHeaderId = invoice });
            browser.Put("InvoiceHeaders/PutInvoiceHeader", new { Id = invoice, InvoiceNo = "I" + tag, Date = "2024-05-01", Finalized = true });
            Assert.Contains("Lots/GetAllByItemId?itemId=" + item, Page("Lot/_LotByItem?itemId=" + item));
            // 1 case × 24 units per case + 0 pieces = 24 units in the one lot.
            Assert.Equal(24, (int)browser.Get("Lots/GetAllByItemId?itemId=" + item)["Data"].Single()["Quantity"]);

            Assert.Contains("\"Name\":\"B" + tag + " Tea Tea", Page("RoadDistribution"));
            var vehicle = browser.Create("Vehicles/PostVehicle", new { No = "V" + tag, Description = "Lorry" });
            // The day's distribution sheet for the new vehicle is read with showAllItems, so the
            // new item has a row before anything is loaded. The row is edited and sent back whole.
            var row = browser.Get("RoadDistributions/GetRoadDistributions?date=2024-05-02&vehicleId=" + vehicle + "&showAllItems=true&pageSize=1000")["Data"].Single(x => (int)x["ItemId"] == item);
            row["LoadingPiece"] = 10;
            browser.Put("RoadDistributions/PutRoadDistribution", row);
            Assert.True((bool)browser.Post("RoadDistributions/Finalize?date=2024-05-02&vehicleId=" + vehicle));
            // Finalizing returns true, and the loaded pieces leave the lot: 24 − 10 = 14.
            Assert.Equal(14, (int)browser.Get("Lots/GetAllByItemId?itemId=" + item)["Data"].Single()["Quantity"]);
        }

        [Fact]
        public void The_cheque_book_writes_a_cheque_with_the_bank_chosen()
        {
            var page = Page("ChequeBook");
            // The page embeds branches with their bank; branch 2 "Kandy" of bank 1 is the pair the
            // cheque below uses.
            Assert.Contains("{\"Id\":2,\"Name\":\"Kandy\",\"BankId\":1}", page);
            var id = browser.Create("ChequeBooks/PostCheque", new { BankId = 1, BranchId = 2, Date = "2024-05-02", PayeeName = "P" + tag, PayeeOnly = true, Amount = 25, CheckNo = "N" + tag });
            // The amount 25 comes back written out in words in the GetCheque answer.
            Assert.Equal("Twenty Five Rupees Only", (string)browser.Get("ChequeBooks/GetCheque/" + id)["AmountInWords"]);
        }

        [Fact]
        public void The_admin_pages_grant_roles_and_map_users()
        {
            Assert.Contains("RoleFunctionPermissions/", Page("RoleFunctionPermission"));
            Assert.Contains("Roles/GetAll", Page("Role/_Roles"));
            Assert.Contains("Permissions/GetAll", Page("Permission/_Permissions"));
            var user = Page("User");
            Assert.Contains("\"Name\":\"SAdmin\"", user);
            Assert.Contains("userId=a1d5e8f0-0000-4000-8000-000000000001", Page("UserRole"));
            Assert.Contains("Entities/GetEntities", Page("Entity"));
            // PostRole answers with the new role in Data[0], and its Id is read as a string.
            var role = (string)browser.Post("Roles/PostRole", new { Name = "R" + tag })["Data"][0]["Id"];
            // Grants permissions 1 and 2 on function 2 only, with ApplyAllChildren off. They are
            // read back among the children of function 1, where the assert expects them as hasView
            // and hasAdd.
            browser.Post("RoleFunctionPermissions/PostRoleFunctionPermissions", new { RoleId = role, ApplyAllChildren = false, Functions = new[] { 2 }, Permissions = new[] { 1, 2 } });
            var area = browser.Get("Functions/GetFunctionByParentIdRoleId?id=1&roleId=" + role).Single(f => (int)f["Id"] == 2);
            Assert.True((bool)area["hasView"] && (bool)area["hasAdd"]);

            // the seeded user of no company is mapped into it with a role, and then signs in
            Assert.Contains(browser.Get("Users/GetAllNonCompanyUsers?entityId=1")["Data"], u => (string)u["UserName"] == "sales");
            var sales = new Browser(app);
            // A second browser for the seeded sales user. With no role in any company, its sign-in
            // is answered with a message instead of a redirect.
            Assert.Contains("No company is open to this user.", sales.Text(sales.SignIn("sales", "Sales@123")));
            browser.Post("UserRoles/PostUserRole?entityId=1&userId=a1d5e8f0-0000-4000-8000-000000000003&roleId=0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0004");
            // Once the user is mapped into company 1 with a role, the same browser signs in, and
            // its home page is the area page, which reads Areas/GetAreas.
            Assert.Equal(HttpStatusCode.Found, sales.SignIn("sales", "Sales@123").StatusCode);
            Assert.Contains("Areas/GetAreas", sales.Text(sales.Send(HttpMethod.Get, "")));
        }

        [Fact]
        public void The_company_page_is_for_super_admins_only()
        {
            // The admin's home page links to the company page, while clerk's does not. A direct
            // GET by clerk is redirected to LogOn rather than answered with an error status.
            Assert.Contains("href=\"/Entity\"", browser.Text(browser.Send(HttpMethod.Get, "")));
            var clerk = new Browser(app);
            clerk.SignIn("clerk", "Clerk@123");
            Assert.DoesNotContain("href=\"/Entity\"", clerk.Text(clerk.Send(HttpMethod.Get, "")));
            var refused = clerk.Send(HttpMethod.Get, "Entity");
            Assert.Equal(HttpStatusCode.Found, refused.StatusCode);
            Assert.Contains("/Account/LogOn", refused.Headers.Location.ToString());
        }
    }
}
