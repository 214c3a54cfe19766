using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.Entity.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TORSATRA.BL
{
    /// <summary>
    /// Grants and revokes are keyed by role, function and permission, and only rows with a null
    /// DeletedDateTime count as active.
    /// </summary>
    public class RoleFunctionPermissionMgt
    {
        public bool PostRoleFunctionPermissions(RoleFunctionPermissionsModel model, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // This transaction covers only this call's own rows. Recursive calls for child
                // functions open their own context and commit after this one, so a child batch can
                // fail after the parent is already saved.
                using (var transaction = context.Database.BeginTransaction())
                {
                    List<RoleFunctionPermission> entities = new List<RoleFunctionPermission>();
                    foreach (var function in model.Functions.Distinct())
                    {
                        foreach (var permission in model.Permissions.Distinct())
                        {
                            // The check only sees saved rows; a function or permission listed
                            // twice in the model is taken once.
                            if (!context.RoleFunctionPermissions.Where(x => x.RoleId == model.RoleId && x.FunctionId == function && x.PermissionId == permission && x.DeletedDateTime == null).ToList().Any())
                                entities.Add(new RoleFunctionPermission { RoleId = model.RoleId, FunctionId = function, PermissionId = permission, CreatedDateTime = DateTime.Now, CreatedUserId = userId });
                        }
                    }
                    context.RoleFunctionPermissions.AddRange(entities);
                    context.SaveChanges();
                    transaction.Commit();
                }
                // Children are granted after this batch commits, each level in its own
                // transaction: the database takes one writer at a time.
                if (model.ApplyAllChildren)
                {
                    foreach (var function in model.Functions)
                    {
                        // The recursion stops at functions with no live children, and it
                        // depends on the tree having no cycles.
                        int[] functions = context.Functions.Where(x => x.ParentId == function && x.DeletedDateTime == null).Select(x => x.Id).ToArray();
                        this.PostRoleFunctionPermissions(new RoleFunctionPermissionsModel { Functions = functions, Permissions = model.Permissions, RoleId = model.RoleId, ApplyAllChildren = model.ApplyAllChildren }, userId);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Rows are soft-deleted by stamping a deleted date and user, so a later grant can add a
        /// new active row for the same key.
        /// </summary>
        public bool DeleteRoleFunctionPermissions(RoleFunctionPermissionsModel model, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    foreach (var function in model.Functions)
                    {
                        foreach (var permission in model.Permissions)
                        {
                            var entities = context.RoleFunctionPermissions.Where(x => x.RoleId == model.RoleId && x.FunctionId == function && x.PermissionId == permission && x.DeletedDateTime == null).ToList();
                            if (entities.Any())
                            {
                                foreach (var entity in entities)
                                {
                                    entity.DeletedDateTime = DateTime.Now;
                                    entity.DeletedUserId = userId;
                                    context.Entry(entity).State = EntityState.Modified;
                                }
                            }
                        }
                    }
                    context.SaveChanges();
                    transaction.Commit();
                }
                // As in the grant path, children are revoked after this batch commits.
                if (model.ApplyAllChildren)
                {
                    foreach (var function in model.Functions)
                    {
                        int[] functions = context.Functions.Where(x => x.ParentId == function && x.DeletedDateTime == null).Select(x => x.Id).ToArray();
                        this.DeleteRoleFunctionPermissions(new RoleFunctionPermissionsModel { Functions = functions, Permissions = model.Permissions, RoleId = model.RoleId, ApplyAllChildren = model.ApplyAllChildren }, userId);
                    }
                }
                return true;
            }
        }
    }
}
