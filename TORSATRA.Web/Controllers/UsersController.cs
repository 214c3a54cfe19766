/*
 * Web API endpoints for user accounts. They offer Kendo grid reads of all users, of an entity's
 * users and of its non-company users, plain list versions, a single-user lookup, and removal of
 * entity mappings and roles. Every read projects users into new User objects carrying only Id,
 * UserName, Email and AccessFailedCount, so no other stored field is returned. Reads go through
 * UserMgt, while both deletions go through UserRoleMgt and require the SAdmin role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using TORSATRA.Entity.TORSATRAMaster;
using TORSATRA.BL;
using System.Linq.Expressions;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class UsersController : ApiController
    {
        public DataSourceResult GetUsers([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request)
        {
            List<User> users = new UserMgt().GetAll();

            // The users are copied into four-field objects and handed to ToDataSourceResult, which
            // applies the grid's paging, sorting and filtering in memory.
            var result = users.Select(x => new User
            {
                Id = x.Id,
                UserName = x.UserName,
                Email = x.Email,
                AccessFailedCount = x.AccessFailedCount
            }
                            );
            return result.ToDataSourceResult(request);
        }

        /// <summary>
        /// This is the grid form of GetAllCompanyUsers further down. It takes the same UserMgt list
        /// and projection but wraps them for a Kendo request.
        /// </summary>
        public DataSourceResult GetAllCompanyUsersGrid([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int entityId)
        {
            List<User> users = new UserMgt().GetAllCompanyUsers(entityId);

            var result = users.Select(x => new User
            {
                Id = x.Id,
                UserName = x.UserName,
                Email = x.Email,
                AccessFailedCount = x.AccessFailedCount
            }
                            ).ToList();
            return result.ToDataSourceResult(request);
        }

        /// <summary>
        /// Lists the users that UserMgt.GetAllNonCompanyUsers gives for the entity, projected the
        /// same way as the other grid reads.
        /// </summary>
        public DataSourceResult GetAllNonCompanyUsers([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))]DataSourceRequest request, int entityId)
        {
            List<User>  users = new UserMgt().GetAllNonCompanyUsers(entityId);

            var result = users.Select(x => new User
            {
                Id = x.Id,
                UserName = x.UserName,
                Email = x.Email,
                AccessFailedCount = x.AccessFailedCount
            }
                            ).ToList();
            return result.ToDataSourceResult(request);
        }

        /// <summary>
        /// Returns every user as a plain list with no paging, using the same four-field projection
        /// as GetUsers.
        /// </summary>
        public List<User> GetAll()
        {
            return new UserMgt().GetAll().Select(x => new User
                                                    {
                                                        Id = x.Id,
                                                        UserName = x.UserName,
                                                        Email = x.Email,
                                                        AccessFailedCount = x.AccessFailedCount
                                                    }
                                                    ).ToList();
        }

        /// <summary>
        /// Same data as GetAllCompanyUsersGrid, but as a plain list that ignores any grid request.
        /// </summary>
        public List<User> GetAllCompanyUsers(int entityId)
        {
            return new UserMgt().GetAllCompanyUsers(entityId).Select(x => new User
            {
                Id = x.Id,
                UserName = x.UserName,
                Email = x.Email,
                AccessFailedCount = x.AccessFailedCount
            }
                                                    ).ToList();
        } 

        public User GetUser(string id)
        {
            User user = new UserMgt().GetById(id);
            if (user == null)
            {
                // A missing user becomes a 404 response instead of a null body.
                throw new HttpResponseException(Request.CreateResponse(HttpStatusCode.NotFound));
            }

            // The stored user is not returned directly. A new User with the four public fields is
            // built, so nothing else leaves the server.
            return new User { Id = user.Id, UserName = user.UserName, Email = user.Email, AccessFailedCount = user.AccessFailedCount };
        }

        /// <summary>
        /// The Boolean comes straight from UserRoleMgt. This action names only the entity and user,
        /// while DeleteUserRole also names a role.
        /// </summary>
        [Authorize(Roles = "SAdmin")]
        public Boolean DeleteUserMap(int entityId, string userId)
        {
            return new UserRoleMgt().DeleteUserMap(entityId, userId);
        }

        /// <summary>
        /// The extra roleId narrows the deletion to one role of the user within the entity, and the
        /// Boolean outcome is passed through.
        /// </summary>
        [Authorize(Roles = "SAdmin")]
        public Boolean DeleteUserRole(int entityId, string userId, string roleId)
        {
            return new UserRoleMgt().DeleteUserRole(entityId, userId, roleId);
        }

    }
}
