/*
 * Shows the error text that the report viewer stored in session before redirecting here, then
 * clears it so a later visit shows none.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
namespace TORSATRA.Web.Reporting
{
    public class ReportError : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HyperLink homeLink;
        protected Label lblErrorMessage;
        protected ScriptManager scriptM;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["ReportsErrorMsg"] != null)
            {
                this.lblErrorMessage.Text = Session["ReportsErrorMsg"].ToString();
                Session["ReportsErrorMsg"] = null;
            }
        }
    }
}
