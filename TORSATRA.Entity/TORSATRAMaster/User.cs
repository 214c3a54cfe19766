/*
 * An account row whose claims, external logins and role grants hang off it as three navigation
 * collections, each filled by rows that point back through their UserId.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A sign-in account (the ASP.NET Identity 2 user table); PasswordHash holds the Identity 2 hash.
    /// </summary>
    public class User
    {
        /// <summary>
        /// The collections start empty so a new account can take claims, logins and roles before it
        /// is saved; left null, adding to them would throw.
        /// </summary>
        public User()
        {
            this.UserClaims = new HashSet<UserClaim>();
            this.UserLogins = new HashSet<UserLogin>();
            this.UserRoles = new HashSet<UserRole>();
        }

        /// <summary>
        /// A string key, the same value that UserId holds in claims, logins and role grants.
        /// </summary>
        public string Id { get; set; }
        public string Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public string PhoneNumber { get; set; }
        public bool PhoneNumberConfirmed { get; set; }
        public bool TwoFactorEnabled { get; set; }
        public Nullable<System.DateTime> LockoutEndDateUtc { get; set; }
        public bool LockoutEnabled { get; set; }
        public int AccessFailedCount { get; set; }
        public string UserName { get; set; }

        public virtual ICollection<UserClaim> UserClaims { get; set; }
        public virtual ICollection<UserLogin> UserLogins { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}
