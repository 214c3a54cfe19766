/*
 * Reads and writes the function tree that role permissions hang on. One level of children under a
 * parent can be loaded with extra flags the tree needs: id, hasChildren, and for one role a flag
 * per permission. Those values and any included grants are filled while the context is still open.
 * Writes take the caller's instance into a fresh context, save it at once and return that same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.TORSATRAMaster;
using System.Data.Entity;
using TORSATRA.Entity.Model;
using TORSATRA.Entity.Enum;

namespace TORSATRA.BL
{
    /// <summary>
    /// Each method opens and disposes its own TORSATRAMasterEntities context, so returned entities are
    /// detached and any lazy navigation must be read before the method returns.
    /// </summary>
    public class FunctionMgt
    {

        public List<Function> GetAll()
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // No DeletedDateTime filter is applied here, so functions marked deleted are
                // returned too.
                var entities = context.Functions;
                return this.BindNotMapped(entities.ToList());
            }

        }

        public List<Function> GetByParentId(int? id)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // A null id selects the top level, since EF's default null comparison matches rows
                // whose ParentId is null. RoleFunctionPermissions is included so every grant of
                // each function stays readable after the context closes.
                var entities = (from x in context.Functions.Include(x => x.RoleFunctionPermissions)
                                where x.ParentId == id && x.DeletedDateTime == null
                                select x);
                foreach (var item in entities)
                {
                    item.id = item.Id;
                    // ChildFunctions is lazy-loaded while the context is open, costing one child query
                    // per function.
                    item.hasChildren = item.ChildFunctions.Any();
                }
                // This runs the query a second time, and the context hands back the instances it
                // already tracks, so the id and hasChildren values set in the loop survive into
                // the list.
                return entities.ToList();
            }
        }

        /// <summary>
        /// The permission flags are filled only for the given role, from its view, add, edit and
        /// delete permissions.
        /// </summary>
        public List<Function> GetByParentIdRoleId(int? id, string roleId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entities = context.Functions.Where(x => x.ParentId == id && x.DeletedDateTime == null);
                foreach (var item in entities)
                {
                    item.id = item.Id;
                    item.hasChildren = item.ChildFunctions.Any();
                    // Loads every live grant of the role, and each flag below looks for one with
                    // this function's id and the matching permission. For example, grants of View
                    // and Edit on function 7 give hasView and hasEdit true, and hasAdd and
                    // hasDelete false.
                    var permissions = context.RoleFunctionPermissions.Where(x => x.DeletedDateTime == null && x.RoleId == roleId).ToList();
                    item.hasView = permissions.Any(x => x.PermissionId == (int)PermissionEnum.View && x.FunctionId == item.Id);
                    item.hasAdd = permissions.Any(x => x.PermissionId == (int)PermissionEnum.Add && x.FunctionId == item.Id);
                    item.hasEdit = permissions.Any(x => x.PermissionId == (int)PermissionEnum.Edit && x.FunctionId == item.Id);
                    item.hasDelete = permissions.Any(x => x.PermissionId == (int)PermissionEnum.Delete && x.FunctionId == item.Id);
                }
                return entities.ToList();
            }
        }

        public Function GetById(int id)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entity = context.Functions.FirstOrDefault(x => x.Id == id);
                // When no function has the id, the list holds one null and First returns that
                // null, so callers must check for null.
                return this.BindNotMapped(new List<Function> { entity }).First();
            }
        }

        public Function Add(Function item, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Stamped with local server time; the caller's values for these two fields are
                // overwritten.
                item.CreatedDateTime = DateTime.Now;
                item.CreatedUserId = userId;
                context.Functions.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Function Update(Function item)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Marking the detached instance Modified writes every mapped column from it, so
                // fields the caller left empty overwrite the stored values.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        public Function Delete(Function item, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {

                // The row is kept: whatever the caller set on item, such as DeletedDateTime, is
                // saved as a normal update.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Function> BindNotMapped(List<Function> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }

        public bool CheckFunctionPermission(string userId, int functionId, int entityId)
        {
            return false;
        }
    }
}
