/*
 * Queries and changes which roles a user holds in each entity, and answers whether a user has a
 * named role there. Checks match on the role's Name through the Role navigation, which EF turns
 * into a join in the same query. Removal here deletes UserRole rows outright rather than stamping
 * them as deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.TORSATRAMaster;
using System.Data.Entity;
using TORSATRA.Entity.Model;

namespace TORSATRA.BL
{
    public class UserRoleMgt
    {
        public List<UserRole> GetByCompanyUserId(int entityId, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                return context.UserRoles.Where(x => x.UserId == userId && x.EntityId == entityId).ToList();
            }
        }
         public List<UserRole> GetByNonCompanyUserId(int entityId, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Returns the user's rows in every entity other than the given one.
                return context.UserRoles.Where(x => x.UserId == userId && x.EntityId != entityId).ToList();
            }
        }

        public bool IsInEntityRole(string userId, string roleName, int entityId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                return context.UserRoles.Any(x => x.UserId == userId && x.Role.Name == roleName && x.EntityId == entityId);
            }
        }

        public bool IsInEntityRole(string userId, string[] roleName, int entityId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // True when any listed name matches; an empty array gives false.
                return context.UserRoles.Any(x => x.UserId == userId && roleName.Contains(x.Role.Name) && x.EntityId == entityId);
            }
        }

        public UserRole Map(int entityId, string userId, string roleId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Add returns the same new instance, which is what this method hands back after
                // saving.
                var result = context.UserRoles.Add(new UserRole { EntityId = entityId, UserId = userId, RoleId = roleId });
                context.SaveChanges();
                return result;
            }
        }

        public bool DeleteUserMap(int entityId, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // The matching rows are loaded and then deleted one by one on SaveChanges; true is
                // returned even when the user had no rows.
                context.UserRoles.RemoveRange(context.UserRoles.Where(x => x.UserId == userId && x.EntityId == entityId));
                context.SaveChanges();
                return true;
            }
        }

        public bool DeleteUserRole(int entityId, string userId, string roleId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Removes only the one role for the user in that entity, leaving their other roles
                // there.
                context.UserRoles.RemoveRange(context.UserRoles.Where(x => x.UserId == userId && x.EntityId == entityId && x.RoleId == roleId));
                context.SaveChanges();
                return true;
            }
        }
    }
}
