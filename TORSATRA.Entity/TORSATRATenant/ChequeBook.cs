/*
 * Standalone record of a cheque to be written out, with its date, amount, payee and bank and
 * branch details. It has no navigation properties, so it is not tied to any other entity in this
 * model.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class ChequeBook
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Stored as its own text, not derived from Amount in this class.
        /// </summary>
        public string AmountInWords { get; set; }
        public string PayeeName { get; set; }
        /// <summary>
        /// The bank and the branch are each kept both as an id and as a copied name and code on the
        /// row.
        /// </summary>
        public int BankId { get; set; }
        public string BankName { get; set; }
        public string BankCode { get; set; }
        public int BranchId { get; set; }
        public string BranchName { get; set; }
        public string BranchCode { get; set; }
        public string CheckNo { get; set; }
        public bool PayeeOnly { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    }
}
