/*
 * Checks the dashboards and the tenant stored procedures against one day of business that the
 * constructor builds: a bill, two payments, one finalized invoice and one road distribution row.
 * The constructor runs before every test on the fresh databases that TestDatabase creates. Every
 * expected figure follows from the seeded item's sales price of 10 and its 12 units per case, so
 * each number can be traced back to the seeding. The tests only read what the constructor wrote.
 */
using System;
using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The dashboards and the stored procedures of the tenant model, on one day of business:
    /// bill B1 (10 sold at 10, 1 free, 2 returned, 1 damaged, 5 % off), paid 30 cash and 20 by cheque.
    /// </summary>
    public class ReportTests : TestDatabase
    {
        /// <summary>
        /// The bill, the cash payment and the invoice fall on this day and the cheque payment on
        /// the next, which is what makes Paid differ from Collection.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 3, 5);
        readonly Vehicle vehicle;
        readonly BillHeader bill;

        public ReportTests()
        {
            // The item sells at 10 with 12 pieces per case, so case counts below multiply by 12.
            var item = Seed.Item(10m, 12);
            var customer = Seed.Customer();
            vehicle = Seed.Vehicle();
            // The header discount is 0, so only the line's 5 % discount reduces the sale.
            bill = Seed.Bill(customer, vehicle, Day, 0, new BillLine { ItemId = item.Id, UnitPrice = 10m, Sale = 10, FreeIssue = 1, GoodReturn = 2, Damage = 1, Discount = 0.05m });
            new BillPaymentMgt().Add(new BillPayment { BillHeaderId = bill.Id, PaymentMethodId = 1, Amount = 30m, PaymentDate = Day });
            // The cheque belongs to the customer and is dated three days later; the payment below
            // links to it by its id.
            var cheque = new ChequeMgt().Add(new Cheque { CustomerId = customer.Id, Bank = "BOC", Branch = "Kandy", Number = "777", ChequeDate = Day.AddDays(3), ChequeStatusId = 1, Amount = 20m });
            new BillPaymentMgt().Add(new BillPayment { BillHeaderId = bill.Id, PaymentMethodId = 3, Amount = 20m, PaymentDate = Day.AddDays(1) }, cheque.Id);
            var invoice = new InvoiceHeaderMgt().Add(new InvoiceHeader { InvoiceNo = "I1", Date = Day });
            new InvoiceLineMgt().Add(new InvoiceLine { InvoiceHeaderId = invoice.Id, ItemId = item.Id, Case = 2, Piece = 1 });
            invoice.Finalized = true;
            new InvoiceHeaderMgt().Update(invoice, AdminId);
            // Reading the vehicle's sheet for the day gives one row, for the only item; loading
            // one case and unloading 5 pieces give the 12 and 7 checked in the road distribution
            // report.
            var row = new RoadDistributionMgt().GetByVehicleDate(vehicle.Id, Day, true).Single();
            row.LoadingCase = 1; row.UnloadingPiece = 5;
            new RoadDistributionMgt().Update(row);
        }

        [Fact]
        public void The_sales_and_cheque_dashboards()
        {
            // The range runs from the day to the next day; the single row groups that day's bills.
            var sales = new DashboardMgt().GetSalesDashboard(Day, Day.AddDays(1)).Single();
            Assert.Equal(Day, sales.BillingDate);
            Assert.Equal(1, sales.Bills);
            Assert.Equal(66.5m, sales.Sale);          // (10 − 2 − 1) × 10 × 0.95
            // Paid adds both payments, 30 + 20, whichever day they were made.
            Assert.Equal(50m, sales.Paid);
            Assert.Equal(30m, sales.Collection);      // only the cash was paid that day
            Assert.Equal(10, sales.SaleQty);
            Assert.Equal(1, sales.Free);
            Assert.Equal(1, sales.Damage);
            // Both payments fall in the range: the cash on the day and the cheque on the next.
            Assert.Equal(2, new DashboardMgt().GetBillPayments(Day, Day.AddDays(1)).Count);

            // The only cheque is listed, with its status and the customer's short name.
            var cheque = new DashboardMgt().GetChequeDashboard().Single();
            Assert.Equal("777", cheque.Number);
            Assert.Equal("InHand", cheque.Status);
            Assert.Equal("Silva", cheque.Customer);
        }

        [Fact]
        public void The_billing_reports()
        {
            using (var db = new TORSATRATenantEntities())
            {
                // A comma-separated list of vehicle ids: the unknown 999 adds no row, and on its
                // own it gives an empty result below.
                var ids = vehicle.Id + ",999";
                var line = db.sp_BillingReport(ids, Day, Day, false).Single();
                Assert.Equal(vehicle.Id, line.Id);
                Assert.Equal("CP-1234", line.No);
                Assert.Equal(66.5m, line.Amount);
                // Value is gross, 10 sold × 10. Free issue, returns and damage are each valued at
                // the unit price: 1 × 10, 2 × 10 and 1 × 10. The discount is 5 % of the 70 left
                // after returns and damage.
                Assert.Equal(100m, line.Value);
                Assert.Equal(10m, line.FreeIssue);
                Assert.Equal(20m, line.GoodReturn);
                Assert.Equal(10m, line.Damage);
                Assert.Equal(3.5m, line.Discount);
                Assert.Equal(30m, line.Cash);
                Assert.Equal(20m, line.Cheque);
                // Debit is what is still owed: 66.5 − 30 − 20 = 16.5.
                Assert.Equal(16.5m, line.Debit);
                // as per date: the cheque paid the next day is left out
                Assert.Equal(0m, db.sp_BillingReport(ids, Day, Day, true).Single().Cheque);

                // The summary repeats the same sale and debit for the vehicle list.
                var summary = db.sp_BillingReportSummary(ids, Day, Day, false).Single();
                Assert.Equal(66.5m, summary.Amount);
                Assert.Equal(16.5m, summary.Debit);
                Assert.Empty(db.sp_BillingReport("999", Day, Day, false));
                Assert.Equal(new[] { "CP-1234" }, db.sp_Header(ids).Select(x => x.No));

                // Qty is the 10 sold, without the free issue, and the price comes back as text
                // with two decimals.
                var daily = db.sp_DailyBillSummaryReport(vehicle.Id, Day).Single();
                Assert.Equal(10, daily.Qty);
                Assert.Equal("10.00", daily.SalesPrice);
                Assert.Equal(bill.BillNo, daily.BillNo);
            }
        }

        [Fact]
        public void The_collection_stock_and_road_distribution_reports()
        {
            using (var db = new TORSATRATenantEntities())
            {
                // One row per payment, in order: the cash on the day and the cheque on the next.
                var collected = db.sp_CollectionDetails(Day, Day.AddDays(1)).ToList();
                Assert.Equal(new[] { 30m, 0m }, collected.Select(x => x.Cash));
                Assert.Equal(new[] { 0m, 20m }, collected.Select(x => x.Cheque));

                // The amount outstanding by area is the bill's unpaid 16.5. The area filter is a
                // string, so an unknown id gives no row. Only the sign of Days is checked.
                var due = db.sp_CollectionReport(Day, Day, bill.AreaId.ToString()).Single();
                Assert.Equal(16.5m, due.Collection);
                Assert.True(due.Days > 0);
                Assert.Empty(db.sp_CollectionReport(Day, Day, "999"));

                // Spot stock is the invoice's 2 cases + 1 piece = 25 pieces plus the 5 unloaded,
                // 30 in all, valued at 30 × 10 = 300.
                var stock = db.sp_SpotStockTest().Single();
                Assert.Equal(25, stock.Quantity);
                Assert.Equal(2, stock.Case);
                Assert.Equal(1, stock.Piece);
                Assert.Equal(5, stock.BSQ);             // unloaded from the vehicle
                Assert.Equal(30, stock.TotalQ);
                Assert.Equal(300m, stock.SalesAmount);

                // Loading one case is 12 pieces, and less the 5 unloaded that leaves 7 on the
                // road. UOM is the seeded unit's short name.
                var road = db.sp_RoadDistributionReport(vehicle.Id.ToString(), Day, Day).Single();
                Assert.Equal(12, road.LoadingQuantity);
                Assert.Equal(7, road.RoadDistributionQuantity);
                Assert.Equal("g", road.UOM);
            }
        }
    }
}
