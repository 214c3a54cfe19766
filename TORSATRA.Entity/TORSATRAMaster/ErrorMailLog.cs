/*
 * Records a message and the time it was logged, keyed by a long Id.
 */
using System;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class ErrorMailLog
    {
        public long Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
    }
}
