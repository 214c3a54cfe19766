/*
 * Checks bill saving and the amounts derived from bill lines, payments and cheques, through the
 * billing managers and their views. The constructor seeds an item priced at 10, a customer and a
 * vehicle, and Line builds bill lines at that price. Each expected amount is therefore quantity
 * times 10 with discounts and deductions applied, and the comments trace those numbers. Bills are
 * written with BillMgt or Seed.Bill and read back through the header, line, payment and view
 * managers, whose totals must agree.
 */
using System;
using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Xunit;

namespace TORSATRA.Tests
{
    public class BillingTests : TestDatabase
    {
        readonly Item item;
        readonly Customer customer;
        readonly Vehicle vehicle;
        /// <summary>
        /// One fixed billing date is used for every bill and payment.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 3, 5);

        /// <summary>
        /// xUnit creates the class for each test, so each test seeds its own item, customer and
        /// vehicle.
        /// </summary>
        public BillingTests()
        {
            item = Seed.Item(10m);
            customer = Seed.Customer();
            vehicle = Seed.Vehicle();
        }

        /// <summary>
        /// UnitPrice repeats the seeded item's price of 10, and every expected total depends on it.
        /// </summary>
        BillLine Line(int sale, decimal discount = 0, int goodReturn = 0, decimal deduction = 0)
        {
            return new BillLine { ItemId = item.Id, UnitPrice = 10m, Sale = sale, GoodReturn = goodReturn, Discount = discount, Deduction = deduction };
        }

        [Fact]
        public void A_saved_bill_has_its_totals_its_cash_payment_and_its_lines()
        {
            var bill = new BillHeader { BillNo = "B1", BillingDate = Day, CustomerId = customer.Id, AreaId = customer.AreaId, VehicleId = vehicle.Id, PaidAmount = 50m };
            // A sale of 12 less 2 returned leaves 10 at 10 each, which is 100, and the 5 %
            // discount gives 95; the value stays at 12 × 10 = 120.
            bill.BillLines.Add(Line(12, 0.05m, 2));
            // SaveBill stores the header and its lines, and turns PaidAmount into a payment.
            var saved = new BillMgt().SaveBill(bill, AdminId);

            var read = new BillHeaderMgt().GetById(saved.Id);
            Assert.Equal(95m, read.Amount);
            Assert.Equal(120m, read.Value);
            Assert.Equal(1, read.BillStatusId);
            Assert.Equal("Silva", read.CustomerName);
            Assert.Equal("admin", read.CreatedUserName);
            Assert.Single(read.BillLines);

            // The header's PaidAmount of 50 became a single payment with method id 1.
            var payment = new BillPaymentMgt().GetByHeaderId(saved.Id).Single();
            Assert.Equal(1, payment.PaymentMethodId);
            Assert.Equal(50m, payment.Amount);

            // With false, the list shows bills that are not fully paid; this one has 50 of 95
            // paid.
            var listed = new VBillHeaderViewMgt().GetAll(false).Single();
            Assert.Equal("CP-1234", listed.VehicleNo);
            Assert.Equal(95m, listed.Amount);
            // The second header view agrees with the header's own amount.
            Assert.Equal(read.Amount, new BillHeaderViewMgt().GetAll().Single().Amount);
            // The view's item name starts with the name followed by the weight, so only the start
            // is compared.
            var line = new VBillLinesWithGoodReturnBillHeaderMgt().GetByHeaderId(saved.Id).Single();
            Assert.StartsWith("Tiger Cream Biscuit 500.000g", line.ItemName);
            Assert.StartsWith("Tiger Cream Biscuit", new BillLineMgt().GetByHeaderId(saved.Id).Single().ItemName);
        }

        [Fact]
        public void Lines_without_their_own_discount_take_the_header_discount_and_deductions_come_off()
        {
            // legacy line 20 × 10 = 200 at 10 % = 180; own-discount line 10 × 10 × 0.95 = 95; header deduction 5
            var bill = Seed.Bill(customer, vehicle, Day, 0.1m, Line(20), Line(10, 0.05m));
            var header = new BillHeaderMgt().GetById(bill.Id);
            header.Deduction = 5m;
            new BillHeaderMgt().Update(header);
            Assert.Equal(270m, new BillHeaderMgt().GetById(bill.Id).Amount);
            // Value is the gross of sales before any discount: 20 × 10 + 10 × 10 = 300.
            Assert.Equal(300m, new BillHeaderMgt().GetById(bill.Id).Value);
        }

        [Fact]
        public void Returns_are_credited_at_full_price_and_line_deductions_come_off()
        {
            // net quantity 2 − 5 = −3 takes no discount: −30, less a deduction of 1
            var bill = Seed.Bill(customer, vehicle, Day, 0, Line(2, 0.5m, 5, 1m));
            var line = new BillLineMgt().GetByHeaderId(bill.Id).Single();
            Assert.Equal(-31m, line.Amount);
            // Value counts sales only, 2 × 10, and ignores returns and the discount.
            Assert.Equal(20m, line.Value);
            // With a single line, the header amount equals the line amount.
            Assert.Equal(-31m, new BillHeaderMgt().GetById(bill.Id).Amount);
        }

        [Fact]
        public void Editing_a_bill_updates_edited_lines_removes_deleted_ones_and_adds_new_ones()
        {
            var bill = Seed.Bill(customer, vehicle, Day, 0, Line(1), Line(2));
            var lines = new BillLineMgt().GetByHeaderId(bill.Id);
            var edit = new BillHeader { Id = bill.Id, BillNo = "B2", BillingDate = Day, CustomerId = customer.Id, AreaId = customer.AreaId, VehicleId = vehicle.Id };
            // The edited flag marks the line to be updated in place.
            lines[0].Sale = 5; lines[0].edited = true;
            // a line edited and then deleted before the save is deleted
            lines[1].Sale = 7; lines[1].edited = true; lines[1].deleted = true;
            // The header keeps the bill's id, so SaveBill edits that bill; the third line is built
            // without an id and is added.
            edit.BillLines = new[] { lines[0], lines[1], Line(3) }.ToList();
            new BillMgt().SaveBill(edit, AdminId);

            var read = new BillHeaderMgt().GetById(bill.Id);
            Assert.Equal("B2", read.BillNo);
            // The first line is now 5 × 10 = 50 and the new line is 3 × 10 = 30, giving 80; the
            // deleted line counts nothing, which leaves two lines.
            Assert.Equal(80m, read.Amount);
            Assert.Equal(2, new BillLineMgt().GetByHeaderId(bill.Id).Count);
        }

        [Fact]
        public void Bills_and_lines_are_deleted_by_their_int_id()
        {
            var bill = Seed.Bill(customer, vehicle, Day, 0, Line(1), Line(2));
            // The cast picks the Delete overload that takes an int id; deleting the one-unit line
            // leaves 2 × 10 = 20.
            new BillLineMgt().Delete((int)new BillLineMgt().GetByHeaderId(bill.Id)[0].Id, AdminId);
            Assert.Equal(20m, new BillHeaderMgt().GetById(bill.Id).Amount);

            new BillHeaderMgt().Delete((int)bill.Id, AdminId);
            // Deleting the header leaves no bills listed.
            Assert.Empty(new BillHeaderMgt().GetAll());
        }

        [Fact]
        public void Payments_and_cheque_payments_set_the_paid_and_utilised_amounts()
        {
            var bill = Seed.Bill(customer, vehicle, Day, 0, Line(10));
            // A payment of 30 with method id 1.
            new BillPaymentMgt().Add(new BillPayment { BillHeaderId = bill.Id, PaymentMethodId = 1, Amount = 30m, PaymentDate = Day, CreatedUserId = AdminId });
            var cheque = new ChequeMgt().Add(new Cheque { CustomerId = customer.Id, Bank = "BOC", Branch = "Kandy", Number = "100200", ChequeDate = Day, ChequeStatusId = 1, Amount = 100m });
            // The cheque id passed with the payment ties 50 of the cheque's 100 to this bill.
            new BillPaymentMgt().Add(new BillPayment { BillHeaderId = bill.Id, PaymentMethodId = 3, Amount = 50m, PaymentDate = Day, CreatedUserId = AdminId }, cheque.Id);

            // 30 + 50 = 80 paid, and 50 of the cheque is used.
            Assert.Equal(80m, new BillHeaderMgt().GetById(bill.Id).PaidAmount);
            Assert.Equal(50m, new ChequeMgt().GetById(cheque.Id).UtilizedAmount);
            // Only 80 of 100 is paid, so the bill still counts as unpaid and is listed.
            Assert.Single(new BillHeaderMgt().GetAll(false));

            // deleting the cheque takes back the payments made with it
            new ChequeMgt().Delete(new ChequeMgt().GetById(cheque.Id), AdminId);
            Assert.Equal(30m, new BillHeaderMgt().GetById(bill.Id).PaidAmount);
            // One payment is left, the one not made with the cheque.
            Assert.Single(new BillPaymentMgt().GetByHeaderId(bill.Id));
        }

        [Fact]
        public void A_fully_paid_bill_leaves_the_unpaid_lists()
        {
            var bill = Seed.Bill(customer, vehicle, Day, 0, Line(10));
            // A payment of 100 meets the total of 10 × 10.
            new BillPaymentMgt().Add(new BillPayment { BillHeaderId = bill.Id, PaymentMethodId = 1, Amount = 100m, PaymentDate = Day });
            Assert.Empty(new BillHeaderMgt().GetAll(false));
            Assert.Empty(new VBillHeaderViewMgt().GetAll(false));
            // The list taken with true still holds the paid bill.
            Assert.Single(new VBillHeaderViewMgt().GetAll(true));

            var unpaid = Seed.Bill(customer, vehicle, Day, 0, Line(1));
            // The header view's unpaid list holds only the new bill.
            Assert.Equal(new[] { unpaid.Id }, new BillHeaderViewMgt().GetAll(false).Select(x => x.Id));
        }

        [Fact]
        public void Cheque_books_take_the_master_bank_and_the_amount_in_words()
        {
            // Bank 1 together with branch 2 is an accepted pair.
            var entry = new ChequeBookMgt().Add(new ChequeBook { Date = Day, Amount = 1234.50m, PayeeName = "Tiger", BankId = 1, BranchId = 2, CheckNo = "000123", PayeeOnly = true });
            var read = new ChequeBookMgt().GetById(entry.Id);
            Assert.Equal("Bank of Ceylon", read.BankName);
            Assert.Equal("Kandy", read.BranchName);
            // Rupees and cents are spelt out separately, with each word capitalised and Only at
            // the end.
            Assert.Equal("One Thousand Two Hundred And Thirty Four Rupees And Fifty Cents Only", read.AmountInWords);
            // With no cents, the words end after the rupees.
            Assert.Equal("Twenty Five Rupees Only", new ChequeBookMgt().HumanizeAmount(25m));
            // a branch of another bank is refused
            Assert.ThrowsAny<InvalidOperationException>(() => new ChequeBookMgt().Add(new ChequeBook { Date = Day, Amount = 1m, BankId = 2, BranchId = 2 }));
        }
    }
}
