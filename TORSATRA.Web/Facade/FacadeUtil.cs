using System;
using System.Linq;
using MinoTia.HL7.ITS;
using TORSATRA.Facade.Data.Util;

namespace TORSATRA.Facade
{
    public static class FacadeUtil
    {
        /// <summary>
        /// The facility's time zone: its settings name an entry of the TimeZone vocabulary, whose
        /// display name is the system's time zone id.
        /// </summary>
        public static TimeZoneInfo GetFacilityTimeZoneInfo(II facilityId)
        {
            var settings = FacadeManager.ConfigurationInterface.GetFacilitySettings(facilityId);
            if (settings == null || settings.FacilitySiteTimeZone == null)
            {
                return TimeZoneInfo.Local;
            }
            var zone = FacadeManager.VocabularyInterface.GetVocabulary(Vocabulary.TimeZone).FirstOrDefault(x => x.code == settings.FacilitySiteTimeZone.code);
            return zone == null ? TimeZoneInfo.Local : TimeZoneUtil.FindTimeZone(zone.displayName);
        }
    }
}
