/*
 * Reads and writes User rows in the master database rather than a tenant one, again with one
 * context per call. Company membership comes from UserRoles: a user belongs to an entity if any
 * role row links them to that EntityId. There is no deletion filter, so each listing includes all
 * matching users.
 */
namespace TORSATRA.BL
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System;
    using TORSATRA.Entity.TORSATRAMaster;

    public class UserMgt
    {
        public List<User> GetAll()
        {
            using (var context = new TORSATRAMasterEntities())
            {
                var items = context.Users;
                return BindNotMapped(items.ToList());
            }
        }

        public List<User> GetAllCompanyUsers(int entityId)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                // Loads the ids of users holding any role in this entity. A user with several
                // roles appears several times, which does not affect the Contains test below.
                var userIds = context.UserRoles.Where(x => x.EntityId == entityId).Select(x => x.UserId).ToList();
                // The in-memory id list becomes an SQL IN clause, so each user is returned once.
                // For example, ids [a, a, b] give users a and b.
                var items = context.Users.Where(x => userIds.Contains(x.Id)).ToList();
                return BindNotMapped(items);
            }
        }

        public List<User> GetAllNonCompanyUsers(int entityId)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                var userIds = context.UserRoles.Where(x => x.EntityId == entityId).Select(x => x.UserId).ToList();
                // The negated test also returns users with no role rows at all, as well as users
                // whose roles are all in other entities.
                var items = context.Users.Where(x => !userIds.Contains(x.Id)).ToList();
                return BindNotMapped(items);
            }
        }

        public User GetById(string id)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                // Find looks up the primary key and gives null if it is absent, and that null
                // passes through BindNotMapped and First unchanged.
                var item = context.Users.Find(id);
                return BindNotMapped(new List<User>() { item }).First();
            }
        }

        public User Add(User item)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                context.Users.Add(item);
                context.SaveChanges();
                return item;
            }
        }

        public User Update(User item)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                var itemObj = context.Users.Find(item.Id);
                // The argument's values are copied onto the stored row before it is saved.
                context.Entry(itemObj).CurrentValues.SetValues(item);
                // Setting Modified marks every property as changed, so all columns are written
                // even where SetValues left a value the same.
                context.Entry(itemObj).State = EntityState.Modified;
                context.SaveChanges();
                return itemObj;
            }
        }

        public User Delete(User item, string userId)
        {
            using (var context = new TORSATRAMasterEntities())
            {
                // No field is changed here. The argument is attached as Modified and all of its
                // current values are saved over the stored row.
                context.Entry(item).State = EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<User> BindNotMapped(List<User> items)
        {
            foreach (var item in items)
            {
            }

            return items;
        }
    }
}
