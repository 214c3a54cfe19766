/*
 * Carries a role id, a flag for children, and arrays of numeric function and permission ids.
 */
namespace TORSATRA.Entity.Model
{
    public class RoleFunctionPermissionsModel
    {
        public string RoleId { get; set; }
        public bool ApplyAllChildren { get; set; }
        public int[] Functions { get; set; }
        public int[] Permissions { get; set; }
    }
}
