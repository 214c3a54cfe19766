/*
 * Entity Framework context for the master database, opened through the named connection string in
 * configuration, with one set per mapped table. SaveChanges wraps the base save: on a validation
 * failure it writes a row to Logs through a second, separate context, then passes the original
 * exception on to the caller.
 */
namespace TORSATRA.Entity.TORSATRAMaster
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    
    public partial class TORSATRAMasterEntities : DbContext
    {
        public TORSATRAMasterEntities()
            : base("name=TORSATRAMasterEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building the model from these classes by
            // convention, so the mapping must come from the model metadata named by the connection
            // string.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Company> Companies { get; set; }
        public virtual DbSet<Entity> Entities { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserClaim> UserClaims { get; set; }
        public virtual DbSet<UserLogin> UserLogins { get; set; }
        public virtual DbSet<UserRole> UserRoles { get; set; }
        public virtual DbSet<Log> Logs { get; set; }
        public virtual DbSet<SideMenu> SideMenus { get; set; }
        public virtual DbSet<ErrorMailLog> ErrorMailLogs { get; set; }
        public virtual DbSet<Function> Functions { get; set; }
        public virtual DbSet<Permission> Permissions { get; set; }
        public virtual DbSet<RoleFunctionPermission> RoleFunctionPermissions { get; set; }
        public virtual DbSet<Bank> Banks { get; set; }
        public virtual DbSet<BankBranch> BankBranches { get; set; }

        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // A fresh context is needed because saving the log through this one would
                // revalidate the same invalid entities and throw again.
                using (var masterContext = new TORSATRAMasterEntities())
                {
                    var validationErrors = "";
                    foreach (var er in ex.EntityValidationErrors)
                    {

                        validationErrors += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors: \n\r", er.Entry.Entity.GetType().Name, er.Entry.State);

                        // Appends one line per property error; with errors on Name and Code, the
                        // text gains the header line above followed by two "- Property:" lines.
                        validationErrors = er.ValidationErrors.Aggregate(validationErrors, (current, ve) => current + $"- Property: \"{ve.PropertyName}\", Error: \"{ve.ErrorMessage}\"\n\r");
                    }

                    masterContext.Logs.Add(new Log
                    {
                        Date = DateTime.Now,
                        Thread = "",
                        Level = "Master Error",
                        Exception = validationErrors,
                        Message = ex.Message,
                        Logger = "EF"
                    });
                    masterContext.SaveChanges();
                }
                // Rethrows the original exception with its stack, so callers still see the failure
                // after it has been logged.
                throw;
            }
        }
    }
}
