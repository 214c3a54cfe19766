/*
 * Describes a permission by its name, description, fa_Class text and audit fields, and links it to
 * the role-function grants that use it.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class Permission
    {
        public Permission()
        {
            // The collection starts empty, so grants can be added without a null check.
            this.RoleFunctionPermissions = new HashSet<RoleFunctionPermission>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string fa_Class { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual ICollection<RoleFunctionPermission> RoleFunctionPermissions { get; set; }
    }
}
