/*
 * A side-menu entry holding only an integer id and a name.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    public class SideMenu
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
