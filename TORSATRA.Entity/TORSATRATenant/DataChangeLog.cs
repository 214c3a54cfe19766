/*
 * Log row naming a table and an action with when and by whom.
 */
using System;

namespace TORSATRA.Entity.TORSATRATenant
{
    public class DataChangeLog
    {
        public long Id { get; set; }
        public string Table { get; set; }
        public string NatureOfAction { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// An int here, while other entities store the creating user id as a string.
        /// </summary>
        public int CreatedUserId { get; set; }
    }
}
