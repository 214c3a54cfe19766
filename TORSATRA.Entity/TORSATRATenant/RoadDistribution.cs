/*
 * Daily stock movement of one item on one vehicle. It records balance, loading, unloading and road
 * distribution amounts as cases, pieces and quantities, along with billed and free quantities, a
 * variance, finalize stamps and a barcode.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class RoadDistribution
    {
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public int VehicleId { get; set; }
        public int ItemId { get; set; }
        /// <summary>
        /// The case size is stored on the row itself instead of being read from Item when needed.
        /// </summary>
        public int UnitsPerCase { get; set; }
        /// <summary>
        /// Each of the four movements has its own Case, Piece and Quantity columns. None of them is
        /// computed inside this class.
        /// </summary>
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
        /// <summary>
        /// Billing figures are kept only as quantities, with no case or piece split.
        /// </summary>
        public int BillingQuantity { get; set; }
        public int BillingFreeQuantity { get; set; }
        public int Varience { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with no finalize time or user set.
        /// </summary>
        public Nullable<DateTime> FinalizedDateTime { get; set; }
        public string FinalizedUserId { get; set; }
        public string BarCode { get; set; }

        public virtual Item Item { get; set; }
        public virtual Vehicle Vehicle { get; set; }

        #region unmapped

        /// <summary>
        /// Not stored by Entity Framework; it carries a stock figure only while the object lives.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public int StockQuantity { get; set; }

        public int StockFreeQuantity { get; set; }

        #endregion

    }
}
