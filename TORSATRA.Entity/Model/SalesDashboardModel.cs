/*
 * Shape for one row of sales dashboard figures for a billing date.
 */
using System;

namespace TORSATRA.Entity.Model
{
    /// <summary>
    /// Money figures use decimal and the quantity counts use int, so they are never mixed in
    /// arithmetic without a cast.
    /// </summary>
    public class SalesDashboardModel
    {
        public DateTime BillingDate { get; set; }
        public int Bills { get; set; }
        public decimal Sale { get; set; }
        public decimal Paid { get; set; }
        public decimal Collection { get; set; }
        public decimal Diduction { get; set; }
        public decimal Discount { get; set; }
        public int Free { get; set; }
        public int Damage { get; set; }
        public int Expire { get; set; }
    }
}
