/*
 * Permission action codes run from 1 to 4, and zero matches no named action.
 */
namespace TORSATRA.Entity.Enum
{
    public enum PermissionEnum : int
    {
        View = 1,
        Add = 2,
        Edit = 3,
        Delete = 4
    }
}
