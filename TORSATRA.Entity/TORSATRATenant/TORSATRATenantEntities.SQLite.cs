namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    using System.Data.SQLite;
    using System.Globalization;

    public partial class TORSATRATenantEntities
    {
        /// <summary>
        /// SQLite has no TruncateTime, which the SQLite provider emits for EntityFunctions.TruncateTime,
        /// so it is registered here before any tenant query runs.
        /// </summary>
        static TORSATRATenantEntities()
        {
            SQLiteFunction.RegisterFunction(typeof(TruncateTimeFunction));
        }

        /// <summary>
        /// The date part of a stored date and time (null stays null).
        /// </summary>
        [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
        class TruncateTimeFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull)
                {
                    return null;
                }
                return Convert.ToDateTime(args[0], CultureInfo.InvariantCulture).Date;
            }
        }
    }
}
