/*
 * Holds one bank branch; BankId stores the owning bank's key and Bank navigates to that bank.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    public partial class BankBranch
    {
        public int Id { get; set; }
        public int BankId { get; set; }
        public string Name { get; set; }
        public string BranchCode { get; set; }
        public string Notes { get; set; }
    
        public virtual Bank Bank { get; set; }
    }
}
