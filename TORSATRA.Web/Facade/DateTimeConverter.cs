using System;
using System.Linq;
using MinoTia.HL7.ITS;

namespace TORSATRA.Facade
{
    /// <summary>
    /// Turns an object's facility times into UTC, as the services keep them.
    /// </summary>
    public static class DateTimeConverter
    {
        /// <summary>Converts every DateTime and DateTime? property of the object in place.</summary>
        public static void ConvertDateToUTC<T>(T value, II facilityId)
        {
            var zone = FacadeUtil.GetFacilityTimeZoneInfo(facilityId);
            foreach (var property in typeof(T).GetProperties().Where(x => x.CanWrite && (x.PropertyType == typeof(DateTime) || x.PropertyType == typeof(DateTime?))))
            {
                var time = (DateTime?)property.GetValue(value);
                if (time != null)
                {
                    property.SetValue(value, TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time.Value, DateTimeKind.Unspecified), zone));
                }
            }
        }
    }
}
