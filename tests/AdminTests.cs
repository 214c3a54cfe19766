/*
 * Exercises the business-layer managers for companies, roles, users, role mappings, role-function
 * grants and the function tree against the database that the TestDatabase base class supplies,
 * whose AdminId is the acting user. Each test writes rows through one manager and reads them back
 * through others. For example, a mapping made with UserRoleMgt is checked through EntityMgt,
 * RoleMgt and UserMgt queries. Every call builds a new manager instance, so each assertion reads
 * through an object other than the one that did the write.
 */
using System;
using System.Linq;
using TORSATRA.BL;
using TORSATRA.Entity.Model;
using TORSATRA.Entity.TORSATRAMaster;
using Xunit;

namespace TORSATRA.Tests
{
    public class AdminTests : TestDatabase
    {
        /// <summary>
        /// Role that receives the function grants in the permission test.
        /// </summary>
        const string AdminRole = "0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0002";
        /// <summary>
        /// The role mapped by this id is later checked by the name DataEntry, so the id and that
        /// name must belong to the same seeded role.
        /// </summary>
        const string DataEntryRole = "0f3b9a52-6c1e-4d8a-9b1f-5a2e7c4d0004";

        /// <summary>
        /// Adds a user with a fresh GUID id and an email built from the name, and returns the id
        /// from the stored user, which is what the mapping calls take.
        /// </summary>
        string NewUser(string name)
        {
            return new UserMgt().Add(new User { Id = Guid.NewGuid().ToString(), UserName = name, Email = name + "@x.lk" }).Id;
        }

        [Fact]
        public void Companies_roles_and_users_are_mapped_per_company()
        {
            // CreatedUserId is set to AdminId here, and once this company exists the admin is
            // expected to reach two companies.
            var second = new EntityMgt().Add(new TORSATRA.Entity.TORSATRAMaster.Entity { Name = "Second", ConnectionString = "data source=second.db", DatabaseName = "Second", CreatedUserId = AdminId });
            var clerk = NewUser("clerk");
            new UserRoleMgt().Map(second.Id, clerk, DataEntryRole);
            var role = new RoleMgt().Add(new Role { Name = "Driver" });

            // The clerk is mapped in Second only, so that is the one company listed for it.
            Assert.Equal(new[] { "Second" }, new EntityMgt().GetByUserRoles(clerk).Select(x => x.Name));
            Assert.Equal(2, new EntityMgt().GetByUserRoles(AdminId).Count);
            Assert.Contains(new RoleMgt().GetAll(), x => x.Name == "Driver" && x.Id == role.Id);
            Assert.Equal(new[] { "clerk" }, new UserMgt().GetAllCompanyUsers(second.Id).Select(x => x.UserName));
            // The clerk has no mapping in company 1, so it appears among that company's
            // non-members.
            Assert.Contains(new UserMgt().GetAllNonCompanyUsers(1), x => x.UserName == "clerk");
            Assert.True(new UserRoleMgt().IsInEntityRole(clerk, "DataEntry", second.Id));
            // Role checks are per company: the same DataEntry role does not count in company 1.
            Assert.False(new UserRoleMgt().IsInEntityRole(clerk, "DataEntry", 1));
            // With several names the check passes when any one of them matches; here DataEntry
            // does.
            Assert.True(new UserRoleMgt().IsInEntityRole(clerk, new[] { "Admin", "DataEntry" }, second.Id));
            // Roles already mapped for this user in this company are left out of the unmapped
            // list.
            Assert.DoesNotContain(new RoleMgt().GetAllNotMapped(second.Id, clerk), x => x.Name == "DataEntry");
            Assert.Single(new UserRoleMgt().GetByCompanyUserId(second.Id, clerk));
            // Update returns the stored user, and a fresh read then confirms that the email was
            // written.
            var edited = new UserMgt().GetById(clerk);
            edited.Email = "clerk@y.lk";
            Assert.Equal("clerk@y.lk", new UserMgt().Update(edited).Email);
            Assert.Equal("clerk@y.lk", new UserMgt().GetById(clerk).Email);

            // Removing the clerk's only mapping leaves it with no reachable company.
            new UserRoleMgt().DeleteUserRole(second.Id, clerk, DataEntryRole);
            Assert.Empty(new EntityMgt().GetByUserRoles(clerk));
        }

        [Fact]
        public void Sign_in_company_is_the_asked_one_when_allowed_else_the_first_allowed()
        {
            var second = new EntityMgt().Add(new TORSATRA.Entity.TORSATRAMaster.Entity { Name = "Second", ConnectionString = "data source=second.db", DatabaseName = "Second" });
            var third = new EntityMgt().Add(new TORSATRA.Entity.TORSATRAMaster.Entity { Name = "Third", ConnectionString = "data source=third.db", DatabaseName = "Third" });
            var clerk = NewUser("clerk");
            new UserRoleMgt().Map(second.Id, clerk, DataEntryRole);

            // The clerk asks for Third, where it has no role, and gets Second, its first allowed
            // company, instead.
            Assert.Equal(second.Id, new EntityMgt().GetByUserRoles(clerk, third.Id).Id);
            // Third is allowed for the admin, so the asked company is returned as it is.
            Assert.Equal(third.Id, new EntityMgt().GetByUserRoles(AdminId, third.Id).Id);
            // Delete takes the loaded entity and the acting user; afterwards the clerk's only
            // company is gone and the lookup gives null.
            new EntityMgt().Delete(new EntityMgt().GetById(second.Id), AdminId);
            Assert.Null(new EntityMgt().GetByUserRoles(clerk, second.Id));
            // An unknown user has no allowed company at all, so the result is null rather than a
            // fallback.
            Assert.Null(new EntityMgt().GetByUserRoles("nobody", 1));
        }

        [Fact]
        public void Grants_to_a_function_reach_its_children_and_are_revoked_with_them()
        {
            // Grants permission ids 1 and 2, which the checks below read as view and add, on
            // function 1 and, through ApplyAllChildren, on each of its children.
            var model = new RoleFunctionPermissionsModel { RoleId = AdminRole, Functions = new[] { 1 }, Permissions = new[] { 1, 2 }, ApplyAllChildren = true };
            new RoleFunctionPermissionMgt().PostRoleFunctionPermissions(model, AdminId);
            // Posting the same grant twice must not duplicate rows; the count below shows that it
            // does not.
            new RoleFunctionPermissionMgt().PostRoleFunctionPermissions(model, AdminId);

            var children = new FunctionMgt().GetByParentIdRoleId(1, AdminRole);
            // Function 1 has 9 children, and each carries only the two granted permissions.
            Assert.Equal(9, children.Count);
            Assert.All(children, f => Assert.True(f.hasView && f.hasAdd && !f.hasEdit && !f.hasDelete));
            using (var db = new TORSATRAMasterEntities())
            {
                // 20 is 10 functions (function 1 and its 9 children) times 2 permissions; rows
                // with a DeletedDateTime set are left out of the count.
                Assert.Equal(20, db.RoleFunctionPermissions.Count(x => x.DeletedDateTime == null));
            }

            // Revoking permission 2 with ApplyAllChildren removes add from the parent and every
            // child, while view stays.
            new RoleFunctionPermissionMgt().DeleteRoleFunctionPermissions(new RoleFunctionPermissionsModel { RoleId = AdminRole, Functions = new[] { 1 }, Permissions = new[] { 2 }, ApplyAllChildren = true }, AdminId);
            Assert.All(new FunctionMgt().GetByParentIdRoleId(1, AdminRole), f => Assert.True(f.hasView && !f.hasAdd));
        }

        [Fact]
        public void The_function_tree_and_permissions_are_read_and_extended()
        {
            // A null parent id selects the four root functions, all of which have children.
            var roots = new FunctionMgt().GetByParentId(null);
            Assert.Equal(new[] { "Master Data", "Inventory", "Billing", "Super Admin" }, roots.Select(x => x.Name));
            Assert.All(roots, x => Assert.True(x.hasChildren));
            // A function added without a parent becomes a root, and since it has no children its
            // hasChildren flag is false.
            var added = new FunctionMgt().Add(new Function { Name = "Reports", Sequence = 5 }, AdminId);
            Assert.False(new FunctionMgt().GetByParentId(null).Single(x => x.Id == added.Id).hasChildren);
            // Four permissions are seeded, so adding one more makes five.
            Assert.Equal(new[] { "View", "Add", "Edit", "Delete" }, new PermissionMgt().GetAll().Select(x => x.Name));
            new PermissionMgt().Add(new Permission { Name = "Print" });
            Assert.Equal(5, new PermissionMgt().GetAll().Count);
            // Reads seeded bank data: branch 2 by its id, and the two banks.
            Assert.Equal("Kandy", new BankBranchMgt().GetById(2).Name);
            Assert.Equal(2, new BankMgt().GetAll().Count);
        }
    }
}
