/*
 * Checks how finalized invoices turn into lots counted in pieces, how lots are edited, and how a
 * vehicle's daily road distribution sheet takes its loading from the lots when the sheet is
 * finalized. Each test starts on fresh databases with one item of 12 pieces per case priced at 10,
 * so quantities are cases × 12 + pieces. Invoice and Finalize are the two steps the stock tests go
 * through: lines are added to an open invoice, and only finalizing it makes lots. Finalizing a
 * sheet either takes the loaded quantities from the lots, oldest first, or returns false and
 * leaves the rows and lots as they were.
 */
using System;
using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Xunit;

namespace TORSATRA.Tests
{
    public class StockTests : TestDatabase
    {
        static readonly DateTime Day = new DateTime(2024, 3, 5);
        readonly Item item;

        public StockTests()
        {
            item = Seed.Item(10m, 12);
        }

        /// <summary>
        /// Every invoice gets the same number and the fixed day. Each tuple is one line of the
        /// seeded item, in cases, pieces and free pieces.
        /// </summary>
        InvoiceHeader Invoice(params (int cases, int pieces, int freePieces)[] lines)
        {
            var header = new InvoiceHeaderMgt().Add(new InvoiceHeader { InvoiceNo = "INV-1", Date = Day });
            foreach (var l in lines)
            {
                new InvoiceLineMgt().Add(new InvoiceLine { InvoiceHeaderId = header.Id, ItemId = item.Id, Case = l.cases, Piece = l.pieces, FreePiese = l.freePieces });
            }
            return header;
        }

        /// <summary>
        /// Finalizing is saved through Update with the admin id; a second call on an invoice that
        /// is already finalized is checked below to make no second lot.
        /// </summary>
        void Finalize(InvoiceHeader header)
        {
            header.Finalized = true;
            new InvoiceHeaderMgt().Update(header, AdminId);
        }

        [Fact]
        public void A_finalized_invoice_becomes_lots_in_pieces()
        {
            // The first line is 3 × 12 + 5 = 41 pieces with 2 free. The second line is deleted,
            // picked out as the one with one case.
            var invoice = Invoice((3, 5, 2), (1, 0, 0));
            new InvoiceLineMgt().Delete(new InvoiceLineMgt().GetByHeaderId(invoice.Id).Single(x => x.Case == 1).Id, AdminId);
            // No lot exists before the invoice is finalized.
            Assert.Empty(new LotMgt().GetAll());
            Finalize(invoice);
            // a deleted line makes no lot, and saving the finalized invoice again makes none
            Finalize(invoice);

            var lot = new LotMgt().GetAllByItemId(item.Id).Single();
            Assert.Equal(41, lot.Quantity);
            Assert.Equal(2, lot.FreeQuantity);
            Assert.True(new InvoiceHeaderMgt().GetById(invoice.Id).Finalized);
            // The remaining line records the same 41 as its current stock.
            Assert.Equal(41, new InvoiceLineMgt().GetByHeaderId(invoice.Id).Single().CurrentStockQuantity);
        }

        [Fact]
        public void Deleting_an_invoice_deletes_its_lines()
        {
            var invoice = Invoice((1, 0, 0), (2, 0, 0));
            new InvoiceHeaderMgt().Delete(invoice.Id, AdminId);
            Assert.Empty(new InvoiceLineMgt().GetByHeaderId(invoice.Id));
            // GetAll still returns the deleted lines, each marked with the user who deleted them.
            Assert.All(new InvoiceLineMgt().GetAll(), l => Assert.Equal(AdminId, l.DeletedUserId));
        }

        [Fact]
        public void Editing_a_lot_replaces_it_with_the_recounted_quantity()
        {
            Finalize(Invoice((1, 0, 0)));
            var lot = new LotMgt().GetAll().Single();
            lot.Case = 2; lot.Piece = 3;
            // Update returns a new lot with a new id, and that lot of 2 × 12 + 3 = 27 is the only
            // one GetAll returns.
            var replaced = new LotMgt().Update(lot, AdminId);
            Assert.NotEqual(lot.Id, replaced.Id);
            Assert.Equal(27, new LotMgt().GetAll().Single().Quantity);
        }

        [Fact]
        public void The_daily_sheet_counts_the_bills_and_finalizing_takes_stock_from_the_oldest_lot_first()
        {
            // Oldest first depends on this order: the 12-piece lot is made before the 24-piece
            // lot.
            Finalize(Invoice((1, 0, 0)));                     // older lot: 12
            Finalize(Invoice((2, 0, 0)));                     // newer lot: 24
            var customer = Seed.Customer();
            var vehicle = Seed.Vehicle();
            // billed in the afternoon: the bill still belongs to the day's sheet
            var bill = Seed.Bill(customer, vehicle, Day.AddHours(15), 0, new BillLine { ItemId = item.Id, UnitPrice = 10m, Sale = 5, FreeIssue = 1 });

            var row = new RoadDistributionMgt().GetByVehicleDate(vehicle.Id, Day, true).Single();
            // Billing counts sale plus free issue, 5 + 1, and stock is the two lots, 12 + 24.
            Assert.Equal(6, row.BillingQuantity);
            Assert.Equal(1, row.BillingFreeQuantity);
            Assert.Equal(36, row.StockQuantity);

            row.LoadingCase = 1; row.LoadingPiece = 6; row.UnloadingPiece = 2;
            row = new RoadDistributionMgt().Update(row);
            // Loading is 1 case + 6 pieces = 18. Road distribution is 18 − 2 unloaded = 16.
            // Variance is billed less distributed, 6 − 16 = −10.
            Assert.Equal(18, row.LoadingQuantity);
            Assert.Equal(16, row.RoadDistributionQuantity);
            Assert.Equal(-10, row.Varience);

            Assert.Contains(Day, new RoadDistributionMgt().ToBeFinalized(vehicle.Id));
            Assert.True(new RoadDistributionMgt().Finalize(Day, vehicle.Id));
            var lots = new LotMgt().GetAll().OrderBy(x => x.Id).ToList();
            // The 18 loaded are taken oldest first: all 12 of the first lot, then 6 of the
            // second's 24, leaving 0 and 18. The 18 is stored as 1 case and 6 pieces.
            Assert.Equal(new[] { 0, 18 }, lots.Select(x => x.Quantity));
            Assert.Equal(1, lots[1].Case);
            Assert.Equal(6, lots[1].Piece);
            // The day becomes the vehicle's last finalized day, and the bill on the sheet is
            // finalized with it.
            Assert.Equal(Day, new RoadDistributionMgt().LastFinalized(vehicle.Id));
            Assert.True(new BillHeaderMgt().GetById(bill.Id).Finalized);
            // a finalized day is not taken from the lots again
            Assert.True(new RoadDistributionMgt().Finalize(Day, vehicle.Id));
            Assert.Equal(new[] { 0, 18 }, new LotMgt().GetAll().OrderBy(x => x.Id).Select(x => x.Quantity));

            // the next sheet opens with what was unloaded, whatever the other vehicles' sheets
            new RoadDistributionMgt().GetByVehicleDate(Seed.Vehicle().Id, Day.AddDays(1), true);
            // The other vehicle's sheet in between does not change the balance: the next sheet
            // opens with the 2 pieces unloaded.
            var next = new RoadDistributionMgt().GetByVehicleDate(vehicle.Id, Day.AddDays(2), true).Single();
            Assert.Equal(2, next.BalanceStockQuantity);
        }

        [Fact]
        public void Rows_added_for_a_day_are_finalized_in_the_items_cases()
        {
            Finalize(Invoice((2, 0, 0)));
            var vehicle = Seed.Vehicle();
            // One row is added for the only item. Loading 1 case + 1 piece = 13 is taken from the
            // 24-piece lot, leaving 11, which is kept as 11 pieces since it is under a case.
            var row = new RoadDistributionMgt().AddRoadDistributions(Day, vehicle.Id).Single();
            row.LoadingCase = 1; row.LoadingPiece = 1;
            new RoadDistributionMgt().Update(row);
            Assert.True(new RoadDistributionMgt().Finalize(Day, vehicle.Id));
            var lot = new LotMgt().GetAll().Single();
            Assert.Equal(11, lot.Quantity);
            Assert.Equal(11, lot.Piece);
        }

        [Fact]
        public void Finalizing_what_the_lots_cannot_cover_is_refused_and_leaves_the_day_open()
        {
            var vehicle = Seed.Vehicle();
            var other = Seed.Item(20m, 6);
            var sheet = new RoadDistributionMgt();
            // Sets the loading pieces on one item's row of the day's sheet and saves it.
            Action<int, int> load = (itemId, pieces) =>
            {
                var row = sheet.GetByVehicleDate(vehicle.Id, Day, true).Single(x => x.ItemId == itemId);
                row.LoadingPiece = pieces;
                sheet.Update(row);
            };
            // A refused finalize returns false, leaves every row without a finalized time, and
            // CheckUnFinalized still answers true for the next day.
            Action refused = () =>
            {
                Assert.False(sheet.Finalize(Day, vehicle.Id));
                Assert.All(sheet.GetAll(), x => Assert.Null(x.FinalizedDateTime));
                Assert.True(sheet.CheckUnFinalized(Day.AddDays(1), vehicle.Id));
            };

            // two items loaded, no lots at all
            load(item.Id, 3);
            load(other.Id, 3);
            refused();

            // a lot short of the loading
            load(other.Id, 0);
            // The seeded item stays at 3 while the other item drops to 0. Its only lot holds 2
            // pieces, short of 3, and that lot is left at 2.
            Finalize(Invoice((0, 2, 0)));
            refused();
            Assert.Equal(2, new LotMgt().GetAll().Single().Quantity);

            // free issue billed for an item with no lots
            Seed.Bill(Seed.Customer(), vehicle, Day, 0, new BillLine { ItemId = other.Id, UnitPrice = 20m, Sale = 1, FreeIssue = 1 });
            // Loading 2 is covered by the 2-piece lot, so only the other item's billed free issue,
            // which has no lot, is left to cause the refusal.
            load(item.Id, 2);
            refused();
        }
    }
}
