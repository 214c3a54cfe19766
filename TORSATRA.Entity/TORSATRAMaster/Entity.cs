/*
 * Holds one entity's record: its owner, name, connection string, database name, creation and
 * deletion audit fields, and its linked companies and user roles.
 */
using System;
using System.Collections.Generic;

namespace TORSATRA.Entity.TORSATRAMaster
{
    public class Entity
    {
        /// <summary>
        /// Both collections start as empty HashSets, so a new instance never has null lists, and
        /// the same object is not added twice.
        /// </summary>
        public Entity()
        {
            this.Companies = new HashSet<Company>();
            this.UserRoles = new HashSet<UserRole>();
        }
    
        public int Id { get; set; }
        public string OwnerUserId { get; set; }
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
        public System.DateTime CreatedDateTime { get; set; }
        public string CreatedUserId { get; set; }
        public Nullable<System.DateTime> DeletedDateTime { get; set; }
        public string DeletedUserId { get; set; }
    
        public virtual ICollection<Company> Companies { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}
