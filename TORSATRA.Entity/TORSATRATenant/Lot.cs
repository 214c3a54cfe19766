/*
 * Stock lot tied to one invoice line and one item, recording paid and free amounts as cases,
 * pieces and a total quantity.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class Lot
    {
        public int Id { get; set; }
        public int InvoiceLineId { get; set; }
        public int ItemId { get; set; }
        /// <summary>
        /// Case, Piece and Quantity are stored side by side, as are the three free fields. This
        /// class does not compute one from the others, so each is saved as given.
        /// </summary>
        public int Case { get; set; }
        public int Piece { get; set; }
        public int Quantity { get; set; }
        public int FreeCase { get; set; }
        public int FreePiece { get; set; }
        public int FreeQuantity { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }

        public virtual Item Item { get; set; }
        public virtual InvoiceLine InvoiceLine { get; set; }
    }
}
