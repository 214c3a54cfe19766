using System.Web.Mvc;

namespace TORSATRA.Utils
{
    /// <summary>
    /// TempData entries keyed by their type's name, or by a key of the caller's.
    /// </summary>
    public static class TempDataExtensions
    {
        public static void Put<T>(this TempDataDictionary tempData, T value)
        {
            tempData[typeof(T).FullName] = value;
        }

        public static T Get<T>(this TempDataDictionary tempData)
        {
            return (T)tempData[typeof(T).FullName];
        }

        public static void Put(this TempDataDictionary tempData, string key, object value)
        {
            tempData[key] = value;
        }

        public static T Get<T>(this TempDataDictionary tempData, string key)
        {
            return (T)tempData[key];
        }
    }
}
