/*
 * Holds one bank with its codes, SWIFT value and note, plus the branches that point to it.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    using System.Collections.Generic;
    
    public partial class Bank
    {
        public Bank()
        {
            // Starts empty so branches can be added directly without a null check.
            this.BankBranches = new HashSet<BankBranch>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
        public string BankCode { get; set; }
        public string SWIFT { get; set; }
        public string Note { get; set; }
    
        public virtual ICollection<BankBranch> BankBranches { get; set; }
    }
}
