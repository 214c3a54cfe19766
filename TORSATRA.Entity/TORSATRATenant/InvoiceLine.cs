/*
 * One line of an invoice that records an item's paid and free quantities as cases and pieces, with
 * the lots that reference it by InvoiceLineId. Unmapped fields carry the item name and a stock
 * figure.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class InvoiceLine
    {
        /// <summary>
        /// Starts the lot collection empty so lots can be added to a new line without a null check.
        /// </summary>
        public InvoiceLine()
        {
            this.Lots = new HashSet<Lot>();
        }

        public int Id { get; set; }
        public int InvoiceHeaderId { get; set; }
        public int ItemId { get; set; }
        /// <summary>
        /// Quantities are split into whole cases and loose pieces, and the same split is used for
        /// the free quantities below.
        /// </summary>
        public int Case { get; set; }
        public int Piece { get; set; }
        public int FreeCase { get; set; }
        public int FreePiese { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        public string BarCode { get; set; }

        public virtual Item Item { get; set; }
        public virtual InvoiceHeader InvoiceHeader { get; set; }
        public virtual ICollection<Lot> Lots { get; set; }

        #region unmapped

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ItemName { get; set; }

        /// <summary>
        /// A long, wider than the int quantity fields, and not stored in the table.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public long CurrentStockQuantity { get; set; }

        #endregion

    }
}
