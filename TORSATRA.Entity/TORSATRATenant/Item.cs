/*
 * Sellable item that ties a brand, product, category and unit of measure together by id. It
 * carries the units per case, the free-per-units figure, purchase, sales and wholesale prices, and
 * a barcode. It is the parent of the lots, bill lines, road distributions and invoice lines that
 * reference it by ItemId.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Item
    {
        /// <summary>
        /// Starts all four child collections empty so they are never null on a new item.
        /// </summary>
        public Item()
        {
            this.Lots = new HashSet<Lot>();
            this.BillLines = new HashSet<BillLine>();
            this.RoadDistributions = new HashSet<RoadDistribution>();
            this.InvoiceLines = new HashSet<InvoiceLine>();
        }

        public int Id { get; set; }
        public int BrandId { get; set; }
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        /// <summary>
        /// The foreign key id is paired with a decimal UOMValue, so the measure amount can be
        /// fractional.
        /// </summary>
        public int UOMId { get; set; }
        public decimal UOMValue { get; set; }
        /// <summary>
        /// A non-nullable int, so every item row holds a case size.
        /// </summary>
        public int UnitsPerCase { get; set; }
        public int FreePerUnits { get; set; }
        /// <summary>
        /// All three prices are decimal and stored separately; nothing in this class derives one
        /// price from another.
        /// </summary>
        public decimal PurchasePrice { get; set; }
        public decimal SalesPrice { get; set; }
        public decimal WholesalePrice { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        public string BarCode { get; set; }

        /// <summary>
        /// Navigation property for the unit of measure referenced by UOMId.
        /// </summary>
        public virtual UnitOfMeasure UnitOfMeasure { get; set; }

        public virtual Brand Brand { get; set; }
        public virtual Category Category { get; set; }
        public virtual Product Product { get; set; }
        public virtual ICollection<Lot> Lots { get; set; }
        public virtual ICollection<BillLine> BillLines { get; set; }
        public virtual ICollection<RoadDistribution> RoadDistributions { get; set; }
        public virtual ICollection<InvoiceLine> InvoiceLines { get; set; }

        #region unmapped

        /// <summary>
        /// Not stored by Entity Framework; it holds a display name only while the object lives.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ItemName { get; set; }

        #endregion
    }
}
