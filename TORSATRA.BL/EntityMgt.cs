/*
 * Manages entity records in the master database; each record holds a name, a database name and a
 * connection string. Deletion is soft: it sets a deletion time and user. GetAll leaves deleted
 * rows out, while GetAllWithDeleted and GetById return them. GetByUserRoles works out which
 * entities a user can reach from the user's role rows, and its overload picks one of those
 * entities.
 */
using TORSATRA.Entity.TORSATRAMaster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORSATRA.BL {
    using Entity = TORSATRA.Entity.TORSATRAMaster.Entity;

    public class EntityMgt {

        public List<Entity> GetAll() {
            using (var context = new TORSATRAMasterEntities()) {
                var list = context.Entities.Where( x => x.DeletedDateTime == null );
                return BindNotMapped( list.ToList() );
            }
        }

        public List<Entity> GetAllWithDeleted() {
            using (var context = new TORSATRAMasterEntities()) {
                var list = context.Entities;
                return BindNotMapped( list.ToList() );
            }
        }

        public Entity GetById(int id) {
            using (var context = new TORSATRAMasterEntities()) {
                var item = context.Entities.FirstOrDefault( x => x.Id == id );
                // Returns null when the id is unknown; soft-deleted rows are still returned.
                return BindNotMapped( new List<Entity>() { item } ).First();
            }
        }

        public Entity Add(Entity item) {
            using (var context = new TORSATRAMasterEntities()) {
                item.CreatedDateTime = DateTime.Now;
                context.Entities.Add( item );
                context.SaveChanges();
                return item;
            }
        }

        public Entity Update(Entity item) {
            using (var context = new TORSATRAMasterEntities()) {
                // Only the connection string, name and database name change; an unknown Id leaves
                // data null, and the next line throws.
                var data = context.Entities.Find( item.Id );
                data.ConnectionString = item.ConnectionString;
                data.Name = item.Name;
                data.DatabaseName = item.DatabaseName;
                context.Entry( data ).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return data;
            }
        }

        public Entity Delete(Entity item, string userId) {
            using (var context = new TORSATRAMasterEntities()) {
                item.DeletedDateTime = DateTime.Now;
                item.DeletedUserId = userId;
                // The passed object is attached as Modified, so every property it carries is
                // saved, not only the deletion fields.
                context.Entry( item ).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
                return item;
            }
        }

        private List<Entity> BindNotMapped(List<Entity> items) {
            foreach (var item in items) {
            }
            return items;
        }

        public List<Entity> GetByUserRoles(string userId) {
            using (var context = new TORSATRAMasterEntities()) {
                // A user with the SAdmin role in any role row gets every entity, soft-deleted ones
                // included.
                if (context.UserRoles.Any( x => x.UserId == userId && x.Role.Name == TORSATRA.Entity.Role.SAdmin )) {
                    var result = context.Entities.ToList();
                    return result;
                }
                // Other users get only the non-deleted entities named in their role rows. An id
                // repeated across several roles still yields one entity, and a user with no roles
                // gets an empty list.
                int[] entityIds = context.UserRoles.Where( x => x.UserId == userId ).Select( x => x.EntityId ).ToArray();
                var entities = context.Entities.Where( x => entityIds.Contains( x.Id ) && x.DeletedDateTime==null ).ToList();
                return entities;
            }
        }


        public Entity GetByUserRoles(string userId, int entityId) {
            using (var context = new TORSATRAMasterEntities()) {
                var entities = GetByUserRoles( userId );
                // Returns the requested entity if the user can reach it; otherwise it returns the
                // first reachable entity, or null when the user has none.
                var result = entities.Where(x => x.Id == entityId && x.DeletedDateTime == null).FirstOrDefault();
                if (result != null) {
                    return result;
                }
                return entities.FirstOrDefault();
            }
        }
    }
}
