using System;

namespace TORSATRA.Entity.TORSATRAMaster
{
    /// <summary>
    /// One row per billing date. All values are nullable, so a date with no activity may yield
    /// nulls rather than zeros. Diduction keeps its spelling.
    /// </summary>
    public class sp_SalesDashboard_Result
    {
        public DateTime? BillingDate { get; set; }
        public int? Bills { get; set; }
        public decimal? Sale { get; set; }
        public decimal? Paid { get; set; }
        public decimal? Collection { get; set; }
        public decimal? Diduction { get; set; }
        public decimal? Discount { get; set; }
        public int? SaleQty { get; set; }
        public int? Free { get; set; }
        public int? Damage { get; set; }
        public int? Expire { get; set; }
    }
}
