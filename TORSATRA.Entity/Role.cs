/*
 * Holds four role names as strings.
 */
namespace TORSATRA.Entity
{
    /// <summary>
    /// Each value is spelled the same as its field name.
    /// </summary>
    public static class Role
    {
        public static string SAdmin = "SAdmin";
        public static string Admin = "Admin";
        public static string Accountant = "Accountant";
        public static string DataEntry = "DataEntry";
    }
}
