/*
 * Declares a static class Key that holds one shared string value under the name Entity.
 */
namespace TORSATRA.Entity
{
    public static class Key
    {
        /// <summary>
        /// A static field rather than a const, so it is read at run time.
        /// </summary>
        public static string Entity = "TORSATRAEntity";
    }
}
