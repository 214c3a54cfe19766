using System;

namespace TORSATRA.Entity.TORSATRAMaster
{
    /// <summary>
    /// Row shape for the cheque dashboard query; every property may be null, so callers must handle
    /// missing dates and amounts.
    /// </summary>
    public class sp_ChequeDashboard_Result
    {
        public DateTime? ChequeDate { get; set; }
        public string Number { get; set; }
        public string Bank { get; set; }
        public string Branch { get; set; }
        public decimal? Amount { get; set; }
        public string Customer { get; set; }
        public string Status { get; set; }
    }
}
