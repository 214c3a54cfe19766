/*
 * Grants one permission on one function to one role through the RoleId, FunctionId and
 * PermissionId keys and their navigation properties, with creation and deletion audit fields.
 */
using System;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class RoleFunctionPermission
    {
        public int Id { get; set; }
        /// <summary>
        /// This is a string, matching the string type of Role.Id.
        /// </summary>
        public string RoleId { get; set; }
        public int FunctionId { get; set; }
        public int PermissionId { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual Function Function { get; set; }
        public virtual Permission Permission { get; set; }
        public virtual Role Role { get; set; }
    }
}
