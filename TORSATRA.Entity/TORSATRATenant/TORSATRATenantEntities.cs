/*
 * Entity Framework context for a tenant database. It starts from the named configuration
 * connection and, during a web request, swaps in the connection string of the entity stored in the
 * session. It exposes sets for tables and views and wraps each stored procedure import, turning
 * nullable arguments into typed ObjectParameters before calling ExecuteFunction. SaveChanges
 * mirrors the master context: it writes validation failures to the master database's Logs table
 * and then rethrows.
 */
namespace TORSATRA.Entity.TORSATRATenant
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    
    public partial class TORSATRATenantEntities : DbContext
    {
        /// <summary>
        /// Must be constructed inside a web request, since HttpContext.Current is read before the
        /// session check. With no session or no stored entity, the configured connection string
        /// stays in use.
        /// </summary>
        public TORSATRATenantEntities()
            : base("name=TORSATRATenantEntities")
        {
            if (System.Web.HttpContext.Current.Session != null && System.Web.HttpContext.Current.Session[TORSATRA.Entity.Key.Entity] != null)
            {
                // The session value is cast to the master Entity type, and its ConnectionString
                // replaces the configured one before any query opens the connection.
                this.Database.Connection.ConnectionString = ((Entity.TORSATRAMaster.Entity)System.Web.HttpContext.Current.Session[TORSATRA.Entity.Key.Entity]).ConnectionString;
            }
        }

        /// <summary>
        /// An explicit non-empty connection string wins. A null or empty one falls back to the
        /// session lookup and, failing that, to the configured string, so passing null behaves like
        /// the parameterless constructor.
        /// </summary>
        public TORSATRATenantEntities(string connectionString)
            : base("name=TORSATRATenantEntities")
        {
            if (!string.IsNullOrEmpty(connectionString))
            {
                this.Database.Connection.ConnectionString = connectionString;
            }
            else if (System.Web.HttpContext.Current.Session != null && System.Web.HttpContext.Current.Session[TORSATRA.Entity.Key.Entity] != null)
            {
                this.Database.Connection.ConnectionString = ((Entity.TORSATRAMaster.Entity)System.Web.HttpContext.Current.Session[TORSATRA.Entity.Key.Entity]).ConnectionString;
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // As in the master context, this blocks code-first model building; the model comes
            // from the mapping metadata named by the connection.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<BillHeader> BillHeaders { get; set; }
        public virtual DbSet<BillStatu> BillStatus { get; set; }
        public virtual DbSet<Area> Areas { get; set; }
        public virtual DbSet<Customer> Customers { get; set; }
        public virtual DbSet<DataChangeLog> DataChangeLogs { get; set; }
        public virtual DbSet<UnitOfMeasure> UnitOfMeasures { get; set; }
        public virtual DbSet<Brand> Brands { get; set; }
        public virtual DbSet<Category> Categories { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<BillPayment> BillPayments { get; set; }
        public virtual DbSet<BillPaymentCheque> BillPaymentCheques { get; set; }
        public virtual DbSet<Cheque> Cheques { get; set; }
        public virtual DbSet<ChequeStatu> ChequeStatus { get; set; }
        public virtual DbSet<PaymentMethod> PaymentMethods { get; set; }
        public virtual DbSet<InvoiceHeader> InvoiceHeaders { get; set; }
        public virtual DbSet<Vehicle> Vehicles { get; set; }
        public virtual DbSet<Lot> Lots { get; set; }
        public virtual DbSet<ChequeBook> ChequeBooks { get; set; }
        public virtual DbSet<v_BillLinesWithGoodReturnBillHeader> v_BillLinesWithGoodReturnBillHeader { get; set; }
        public virtual DbSet<Item> Items { get; set; }
        public virtual DbSet<BillLine> BillLines { get; set; }
        public virtual DbSet<RoadDistribution> RoadDistributions { get; set; }
        public virtual DbSet<InvoiceLine> InvoiceLines { get; set; }
        public virtual DbSet<v_BillHeaderView> v_BillHeaderView { get; set; }
        public virtual DbSet<BillHeaderView> BillHeaderViews { get; set; }
    
        /// <summary>
        /// Runs the procedure with no parameters; the columns it returns are matched by name onto
        /// sp_SpotStockTest_Result properties.
        /// </summary>
        public virtual ObjectResult<sp_SpotStockTest_Result> sp_SpotStockTest()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_SpotStockTest_Result>("sp_SpotStockTest");
        }
    
        /// <summary>
        /// Each argument becomes an ObjectParameter with the name the procedure expects. A null
        /// argument is sent as a parameter of the declared type with no value, so the procedure
        /// receives a database null while Entity Framework still knows the parameter's type.
        /// </summary>
        public virtual ObjectResult<sp_BillingReport_Result> sp_BillingReport(string vehicleIds, Nullable<System.DateTime> fromDate, Nullable<System.DateTime> toDate, Nullable<bool> asPerDate)
        {
            var vehicleIdsParameter = vehicleIds != null ?
                new ObjectParameter("VehicleIds", vehicleIds) :
                new ObjectParameter("VehicleIds", typeof(string));
    
            var fromDateParameter = fromDate.HasValue ?
                new ObjectParameter("FromDate", fromDate) :
                new ObjectParameter("FromDate", typeof(System.DateTime));
    
            var toDateParameter = toDate.HasValue ?
                new ObjectParameter("ToDate", toDate) :
                new ObjectParameter("ToDate", typeof(System.DateTime));
    
            // For example, asPerDate = null gives an AsPerDate parameter of type bool holding a
            // database null, while true gives one holding true.
            var asPerDateParameter = asPerDate.HasValue ?
                new ObjectParameter("AsPerDate", asPerDate) :
                new ObjectParameter("AsPerDate", typeof(bool));
    
            // The returned ObjectResult reads rows from the open data reader and can be enumerated
            // only once; copy it with ToList if it is needed twice.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_BillingReport_Result>("sp_BillingReport", vehicleIdsParameter, fromDateParameter, toDateParameter, asPerDateParameter);
        }
    
        /// <summary>
        /// Takes only the vehicle string and returns rows with a single No column.
        /// </summary>
        public virtual ObjectResult<sp_Header_Result> sp_Header(string vehicleIds)
        {
            var vehicleIdsParameter = vehicleIds != null ?
                new ObjectParameter("VehicleIds", vehicleIds) :
                new ObjectParameter("VehicleIds", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_Header_Result>("sp_Header", vehicleIdsParameter);
        }
    
        /// <summary>
        /// Takes the same four parameters as sp_BillingReport, but its rows lack the BillNo and
        /// ShortName columns.
        /// </summary>
        public virtual ObjectResult<sp_BillingReportSummary_Result> sp_BillingReportSummary(string vehicleIds, Nullable<System.DateTime> fromDate, Nullable<System.DateTime> toDate, Nullable<bool> asPerDate)
        {
            var vehicleIdsParameter = vehicleIds != null ?
                new ObjectParameter("VehicleIds", vehicleIds) :
                new ObjectParameter("VehicleIds", typeof(string));
    
            var fromDateParameter = fromDate.HasValue ?
                new ObjectParameter("FromDate", fromDate) :
                new ObjectParameter("FromDate", typeof(System.DateTime));
    
            var toDateParameter = toDate.HasValue ?
                new ObjectParameter("ToDate", toDate) :
                new ObjectParameter("ToDate", typeof(System.DateTime));
    
            var asPerDateParameter = asPerDate.HasValue ?
                new ObjectParameter("AsPerDate", asPerDate) :
                new ObjectParameter("AsPerDate", typeof(bool));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_BillingReportSummary_Result>("sp_BillingReportSummary", vehicleIdsParameter, fromDateParameter, toDateParameter, asPerDateParameter);
        }
    
        /// <summary>
        /// The parameters here are named From and To, unlike the FromDate and ToDate used by the
        /// billing procedures, and they must match the procedure's declared names.
        /// </summary>
        public virtual ObjectResult<sp_CollectionDetails_Result> sp_CollectionDetails(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("From", from) :
                new ObjectParameter("From", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("To", to) :
                new ObjectParameter("To", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_CollectionDetails_Result>("sp_CollectionDetails", fromParameter, toParameter);
        }
    
        /// <summary>
        /// The dates come before the areas string, which is passed through unchanged or as a typed
        /// null.
        /// </summary>
        public virtual ObjectResult<sp_CollectionReport_Result> sp_CollectionReport(Nullable<System.DateTime> from, Nullable<System.DateTime> to, string areas)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("From", from) :
                new ObjectParameter("From", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("To", to) :
                new ObjectParameter("To", typeof(System.DateTime));
    
            var areasParameter = areas != null ?
                new ObjectParameter("Areas", areas) :
                new ObjectParameter("Areas", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_CollectionReport_Result>("sp_CollectionReport", fromParameter, toParameter, areasParameter);
        }
    
        /// <summary>
        /// Shares the vehicle and date parameters of sp_BillingReport but has no AsPerDate flag.
        /// </summary>
        public virtual ObjectResult<sp_RoadDistributionReport_Result> sp_RoadDistributionReport(string vehicleIds, Nullable<System.DateTime> fromDate, Nullable<System.DateTime> toDate)
        {
            var vehicleIdsParameter = vehicleIds != null ?
                new ObjectParameter("VehicleIds", vehicleIds) :
                new ObjectParameter("VehicleIds", typeof(string));
    
            var fromDateParameter = fromDate.HasValue ?
                new ObjectParameter("FromDate", fromDate) :
                new ObjectParameter("FromDate", typeof(System.DateTime));
    
            var toDateParameter = toDate.HasValue ?
                new ObjectParameter("ToDate", toDate) :
                new ObjectParameter("ToDate", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_RoadDistributionReport_Result>("sp_RoadDistributionReport", vehicleIdsParameter, fromDateParameter, toDateParameter);
        }
    
        /// <summary>
        /// Takes no parameters; the rows returned are whatever the procedure selects on its own.
        /// </summary>
        public virtual ObjectResult<sp_ChequeDashboard_Result> sp_ChequeDashboard()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_ChequeDashboard_Result>("sp_ChequeDashboard");
        }
    
        /// <summary>
        /// Unlike the other From/To procedures, its result type makes every column nullable, so
        /// callers must handle null totals.
        /// </summary>
        public virtual ObjectResult<sp_SalesDashboard_Result> sp_SalesDashboard(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("From", from) :
                new ObjectParameter("From", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("To", to) :
                new ObjectParameter("To", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_SalesDashboard_Result>("sp_SalesDashboard", fromParameter, toParameter);
        }
    
        /// <summary>
        /// Takes one vehicle as a nullable int rather than the vehicle string used by the other
        /// reports; a null id is sent as a typed database null.
        /// </summary>
        public virtual ObjectResult<sp_DailyBillSummaryReport_Result> sp_DailyBillSummaryReport(Nullable<int> vehicleId, Nullable<System.DateTime> date)
        {
            var vehicleIdParameter = vehicleId.HasValue ?
                new ObjectParameter("VehicleId", vehicleId) :
                new ObjectParameter("VehicleId", typeof(int));
    
            var dateParameter = date.HasValue ?
                new ObjectParameter("Date", date) :
                new ObjectParameter("Date", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_DailyBillSummaryReport_Result>("sp_DailyBillSummaryReport", vehicleIdParameter, dateParameter);
        }

        /// <summary>
        /// Uses the same validation logging as the master context, but the row is labelled Tenant
        /// Error and is written to the master database.
        /// </summary>
        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // The log goes through a new master context, not this tenant one, so the tenant's
                // invalid entities are not saved again and the row lands in the master Logs table.
                using (var masterContext = new Entity.TORSATRAMaster.TORSATRAMasterEntities())
                {
                    var validationErrors = "";
                    foreach (var er in ex.EntityValidationErrors)
                    {

                        validationErrors += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors: \n\r", er.Entry.Entity.GetType().Name, er.Entry.State);

                        // Aggregate starts from the text built so far and appends one "- Property"
                        // line per error, so the header from the line above is kept.
                        validationErrors = er.ValidationErrors.Aggregate(validationErrors, (current, ve) => current + $"- Property: \"{ve.PropertyName}\", Error: \"{ve.ErrorMessage}\"\n\r");
                    }

                    masterContext.Logs.Add(new Entity.TORSATRAMaster.Log
                    {
                        Date = DateTime.Now,
                        Thread = "",
                        Level = "Tenant Error",
                        Exception = validationErrors,
                        Message = ex.Message,
                        Logger = "EF"
                    });
                    masterContext.SaveChanges();
                }
                // The rethrow keeps the original exception and its stack once the log row is
                // saved; if that log save throws, its exception replaces this one.
                throw;
            }
        }
    }
}
