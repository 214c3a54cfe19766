/*
 * Plain classes that receive the rows returned by the tenant context's stored procedure calls, one
 * class per procedure. Entity Framework fills each property from the result column of the same
 * name, so renaming a property or a column breaks that mapping. A property declared with a
 * non-nullable type needs the procedure to return a value in that column, or materialization
 * fails. The dashboard, cheque and spot stock results declare nullable types instead.
 */
using System;
using System.Web;

namespace TORSATRA.Entity.TORSATRATenant
{
    /// <summary>
    /// Returned by sp_BillingReportSummary: per-row money totals with no bill number or short name;
    /// Value and the other totals come from the procedure and are not computed here.
    /// </summary>
    public class sp_BillingReportSummary_Result
    {
        public int Id { get; set; }
        public DateTime BillingDate { get; set; }
        public string No { get; set; }
        public decimal Amount { get; set; }
        public decimal FreeIssue { get; set; }
        public decimal GoodReturn { get; set; }
        public decimal Damage { get; set; }
        public decimal Expire { get; set; }
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Cash { get; set; }
        public decimal Cheque { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Value { get; set; }
    }


    /// <summary>
    /// Returned by sp_BillingReport; it has the same columns as the summary type plus BillNo and
    /// ShortName, so each procedure's column list must be kept aligned with its own class.
    /// </summary>
    public class sp_BillingReport_Result
    {
        public int Id { get; set; }
        public DateTime BillingDate { get; set; }
        public string No { get; set; }
        public string BillNo { get; set; }
        public string ShortName { get; set; }
        public decimal Amount { get; set; }
        public decimal FreeIssue { get; set; }
        public decimal GoodReturn { get; set; }
        public decimal Damage { get; set; }
        public decimal Expire { get; set; }
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Cash { get; set; }
        public decimal Cheque { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Returned by sp_ChequeDashboard; only the date and amount are nullable value types, and the
    /// text columns may come back as null strings.
    /// </summary>
    public class sp_ChequeDashboard_Result
    {
        public Nullable<System.DateTime> ChequeDate { get; set; }
        public string Number { get; set; }
        public string Bank { get; set; }
        public string Branch { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string Customer { get; set; }
        public string Status { get; set; }
    }

    public partial class sp_CollectionDetails_Result
    {
        /// <summary>
        /// Filled by sp_CollectionDetails; the dates and amounts here are non-nullable, so the
        /// procedure must return a value for each of them.
        /// </summary>
        public System.DateTime PaymentDate { get; set; }
        public string BillNo { get; set; }
        public System.DateTime BillingDate { get; set; }
        public string Customer { get; set; }
        public string Area { get; set; }
        public decimal Total { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal Cash { get; set; }
        public decimal Credit { get; set; }
        public decimal Cheque { get; set; }
    }

    public partial class sp_CollectionReport_Result
    {
        /// <summary>
        /// Filled by sp_CollectionReport; AreaId and the int Days column must be non-null in every
        /// returned row.
        /// </summary>
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string Area { get; set; }
        public string AreaFull { get; set; }
        public System.DateTime BillingDate { get; set; }
        public string BillNo { get; set; }
        public string Customer { get; set; }
        public string CustomerFull { get; set; }
        public decimal Amount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal Collection { get; set; }
        public int Days { get; set; }
    }

    /// <summary>
    /// Filled by sp_DailyBillSummaryReport; SalesPrice is typed string here, so the procedure's
    /// price column must come back as text to match.
    /// </summary>
    public class sp_DailyBillSummaryReport_Result
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public string UOM { get; set; }
        public string SalesPrice { get; set; }
        public string BillNo { get; set; }
        public int Qty { get; set; }
        public int UnitsPerCase { get; set; }
    }

    /// <summary>
    /// Filled by sp_Header; each row carries only a No value.
    /// </summary>
    public class sp_Header_Result
    {
        public string No { get; set; }
    }

    /// <summary>
    /// Filled by sp_RoadDistributionReport; stock figures come in case, piece and quantity triples
    /// alongside UnitsPerCase, and FinalizedDateTime and FinalizedUserId may be null.
    /// </summary>
    public class sp_RoadDistributionReport_Result
    {
        public System.DateTime Date { get; set; }
        public int VehicleId { get; set; }
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public string UOM { get; set; }
        public decimal SalesPrice { get; set; }
        public int UnitsPerCase { get; set; }
        public int BalanceStockCase { get; set; }
        public int BalanceStockPiece { get; set; }
        public int BalanceStockQuantity { get; set; }
        public int LoadingCase { get; set; }
        public int LoadingPiece { get; set; }
        public int LoadingQuantity { get; set; }
        public int UnloadingCase { get; set; }
        public int UnloadingPiece { get; set; }
        public int UnloadingQuantity { get; set; }
        public int RoadDistributionCase { get; set; }
        public int RoadDistributionPiece { get; set; }
        public int RoadDistributionQuantity { get; set; }
        public int BillingQuantity { get; set; }
        public int Varience { get; set; }
        public Nullable<System.DateTime> FinalizedDateTime { get; set; }
        public string FinalizedUserId { get; set; }
    }

    /// <summary>
    /// Filled by sp_SalesDashboard; every field is nullable, so totals the procedure leaves empty
    /// come back as null rather than zero.
    /// </summary>
    public class sp_SalesDashboard_Result
    {
        public Nullable<DateTime> BillingDate { get; set; }
        public Nullable<int> Bills { get; set; }
        public Nullable<decimal> Sale { get; set; }
        public Nullable<decimal> Paid { get; set; }
        public Nullable<decimal> Collection { get; set; }
        public Nullable<decimal> Diduction { get; set; }
        public Nullable<decimal> Discount { get; set; }
        public Nullable<int> SaleQty { get; set; }
        public Nullable<int> Free { get; set; }
        public Nullable<int> Damage { get; set; }
        public Nullable<int> Expire { get; set; }
    }

    /// <summary>
    /// Filled by sp_SpotStockTest; every field is nullable, and the amount columns come from the
    /// procedure rather than being computed from the prices here.
    /// </summary>
    public class sp_SpotStockTest_Result
    {
        public string ItemName { get; set; }
        public string UOM { get; set; }
        public Nullable<int> UnitsPerCase { get; set; }
        public Nullable<decimal> SalesPrice { get; set; }
        public Nullable<decimal> WholesalePrice { get; set; }
        public Nullable<decimal> PurchasePrice { get; set; }
        public Nullable<int> BSC { get; set; }
        public Nullable<int> BSP { get; set; }
        public Nullable<int> BSQ { get; set; }
        public Nullable<int> Case { get; set; }
        public Nullable<int> Piece { get; set; }
        public Nullable<int> Quantity { get; set; }
        public Nullable<int> TotalQ { get; set; }
        public Nullable<decimal> PurchaseAmount { get; set; }
        public Nullable<decimal> SalesAmount { get; set; }
        public Nullable<decimal> WholesaleAmount { get; set; }
    }
}
