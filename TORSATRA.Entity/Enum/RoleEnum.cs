/*
 * Role codes run from 1 to 3, stored as int, and zero is unnamed.
 */
namespace TORSATRA.Entity.Enum
{
    public enum RoleEnum : int
    {
        SAdmin = 1,
        Admin = 2,
        Accountant = 3
    }
}
