/*
 * One line of a bill that ties an item to its BillHeader and records the quantities sold, given
 * free, damaged, expired and returned, with the money for that line. An optional reference can
 * point to another bill header for a good return. Unmapped fields hold a Guid, an item name and
 * edit or delete flags that are not stored.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class BillLine
    {
        public long Id { get; set; }
        public long BillHeaderId { get; set; }
        public int ItemId { get; set; }
        public decimal UnitPrice { get; set; }
        public bool WholeSale { get; set; }
        /// <summary>
        /// Quantities are whole ints, while the price and money fields below are decimal.
        /// </summary>
        public int Sale { get; set; }
        public int FreeIssue { get; set; }
        public int Damage { get; set; }
        public int Expire { get; set; }
        public int GoodReturn { get; set; }
        public decimal Discount { get; set; }
        public decimal Deduction { get; set; }
        public decimal Amount { get; set; }
        public decimal Value { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
        /// <summary>
        /// Nullable long, matching BillHeader.Id, so it holds null when the line carries no return
        /// reference.
        /// </summary>
        public Nullable<long> GoodReturnReferenceBillHeaderId { get; set; }

        public virtual BillHeader BillHeader { get; set; }
        public virtual Item Item { get; set; }

        #region unmapped
        /// <summary>
        /// Not stored, so it is Guid.Empty on any object loaded from the database until code sets
        /// it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public Guid uid { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string ItemName { get; set; }

        /// <summary>
        /// Both flags are NotMapped and default to false.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool edited { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool deleted { get; set; }
        #endregion
    }
}
