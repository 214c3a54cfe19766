using System;
using System.Collections.Concurrent;

namespace TORSATRA.Facade
{
    /// <summary>
    /// The system's time zones by id, looked up once each.
    /// </summary>
    public static class TimeZoneUtil
    {
        static readonly ConcurrentDictionary<string, TimeZoneInfo> zones = new ConcurrentDictionary<string, TimeZoneInfo>();

        public static TimeZoneInfo FindTimeZone(string id)
        {
            return zones.GetOrAdd(id, TimeZoneInfo.FindSystemTimeZoneById);
        }

        public static void ClearCache()
        {
            zones.Clear();
        }
    }
}
