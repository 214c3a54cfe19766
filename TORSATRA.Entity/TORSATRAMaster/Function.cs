/*
 * Describes one function in a tree. ParentId and ParentFunction link it to a parent,
 * ChildFunctions link it to its children, and RoleFunctionPermissions link it to role grants. The
 * NotMapped members carry extra data on each instance that stays out of the mapped schema.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class Function
    {
        /// <summary>
        /// Empty HashSets keep both collections non-null on new instances.
        /// </summary>
        public Function()
        {
            this.ChildFunctions = new HashSet<Function>();
            this.RoleFunctionPermissions = new HashSet<RoleFunctionPermission>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A null ParentId leaves the function with no parent, so it sits at the root of the tree.
        /// </summary>
        public Nullable<int> ParentId { get; set; }
        public int Sequence { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual ICollection<Function> ChildFunctions { get; set; }
        public virtual Function ParentFunction { get; set; }
        public virtual ICollection<RoleFunctionPermission> RoleFunctionPermissions { get; set; }

        /// <summary>
        /// Lowercase id is a separate nullable property from Id, which works because C# names are
        /// case-sensitive.
        /// </summary>
        [NotMapped]
        public Nullable<int> id { get; set; }
        [NotMapped]
        public bool hasChildren { get; set; }
        [NotMapped]
        public bool hasView { get; set; }
        [NotMapped]
        public bool hasAdd { get; set; }
        [NotMapped]
        public bool hasEdit { get; set; }
        [NotMapped]
        public bool hasDelete { get; set; }
    }
}
