/*
 * Read-only dashboard endpoints. They pass date ranges straight to DashboardMgt for sales and
 * bill-payment data, and apply a Kendo grid request to the cheque dashboard.
 */
using TORSATRA.BL;
using TORSATRA.Entity.TORSATRATenant;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace TORSATRA.Web.Controllers
{
    [Authorize]
    public class DashboardsController : ApiController
    {
        public List<sp_SalesDashboard_Result> GetSalesDashboard(DateTime from, DateTime to)
        {
            // from and to are forwarded unchanged, with no check here that from comes before to.
            return new DashboardMgt().GetSalesDashboard(from, to);
        }

        public List<BillPayment> GetBillPayments(DateTime from, DateTime to)
        {
            return new DashboardMgt().GetBillPayments(from, to);
        }

        public DataSourceResult GetChequeDashboard([ModelBinder(typeof(WebApiDataSourceRequestModelBinder))] DataSourceRequest request)
        {
            // The whole cheque dashboard is fetched first, and then the request's paging and
            // sorting are applied to it.
            return new DashboardMgt().GetChequeDashboard().ToDataSourceResult(request);
        }
    }
}
