/*
 * Loads and saves roles, and lists the roles a user does not yet hold within a given entity.
 * String ids are generated here on Add, and each call uses its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORSATRA.Entity.TORSATRAMaster;
using System.Data.Entity;
using TORSATRA.Entity.Model;

namespace TORSATRA.BL
{
    public class RoleMgt
    {
        public List<Role> GetAll()
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entities = context.Roles;
                return this.BindNotMapped(entities.ToList());
            }

        }

        public List<Role> GetAllNotMapped(int entityid, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // The user's role ids in this entity are pulled into memory first, and Contains
                // then becomes an IN list in the role query. If the user holds roles A and B in
                // entity 5, every other role is returned; if the user holds none, all roles are.
                var userRoles = context.UserRoles.Where(x => x.UserId == userId && x.EntityId == entityid).ToList().Select(x => x.RoleId).ToList();
                var result = context.Roles.Where(x => !userRoles.Contains(x.Id)).ToList();

                return this.BindNotMapped(result);
            }
        }

        public Role GetById(string id)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                var entity = context.Roles.FirstOrDefault(x => x.Id == id);
                // Returns null when no role has the id.
                return this.BindNotMapped(new List<Role> { entity }).First();
            }
        }

        public Role Add(Role item)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                // Any id the caller set is replaced with a new GUID string before saving.
                item.Id = Guid.NewGuid().ToString();
                context.Roles.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public Role Update(Role item)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        public Role Delete(Role item, string userId)
        {
            using (TORSATRAMasterEntities context = new TORSATRAMasterEntities())
            {

                // Written as a plain update with the caller's values; the role row is not removed.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Role> BindNotMapped(List<Role> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
