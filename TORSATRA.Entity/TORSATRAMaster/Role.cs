/*
 * Names a role by a string Id and links it to its user roles and role-function grants.
 */
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class Role
    {
        /// <summary>
        /// Both collections start as empty HashSets, never null on a new Role.
        /// </summary>
        public Role()
        {
            this.UserRoles = new HashSet<UserRole>();
            this.RoleFunctionPermissions = new HashSet<RoleFunctionPermission>();
        }
    
        public string Id { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<UserRole> UserRoles { get; set; }
        public virtual ICollection<RoleFunctionPermission> RoleFunctionPermissions { get; set; }
    }
}
