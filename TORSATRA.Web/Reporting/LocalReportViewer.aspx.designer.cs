namespace TORSATRA.Web.Reporting
{
    public partial class LocalReportViewer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.HyperLink homeLink;

        protected global::System.Web.UI.WebControls.HyperLink HyperLink1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divWhiteboardTitle;

        protected global::System.Web.UI.WebControls.Label lblFacilityCode;

        protected global::System.Web.UI.WebControls.Label lblSelectedDivisionName;

        protected global::System.Web.UI.WebControls.Label lblLastUpdatedDate;

        protected global::System.Web.UI.WebControls.Label lblFacilitySiteCodeTimeZone;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divWardOccupancyTitle;

        protected global::System.Web.UI.WebControls.Label lblOccupancySelectedDivision;

        protected global::System.Web.UI.WebControls.Label lblOccupancyLastUpdate;

        protected global::System.Web.UI.WebControls.Label lblOccupancyTimeZone;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl reportName;

        protected global::Microsoft.Reporting.WebForms.ReportViewer rvLocal;

        protected global::System.Web.UI.ScriptManager scriptM;

        protected global::System.Web.UI.WebControls.HyperLink facilityHomeLink;

        protected global::System.Web.UI.WebControls.HyperLink iconsHomeLink;

        protected global::System.Web.UI.WebControls.HyperLink informationHomeLink;
    }
}
