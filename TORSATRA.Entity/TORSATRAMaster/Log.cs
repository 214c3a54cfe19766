namespace TORSATRA.Entity.TORSATRAMaster
{
    using System;

    /// <summary>
    /// One log entry, written by the contexts when a save fails validation.
    /// </summary>
    public class Log
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string Thread { get; set; }
        public string Level { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }
}
