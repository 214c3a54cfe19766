/*
 * Hands the ReportViewer a fixed account as network credentials. The constructor stores the user
 * name, the password and an optional domain. Each read of NetworkCredentials builds a new
 * NetworkCredential from them.
 */
using System.Net;
using Microsoft.Reporting.WebForms;

namespace TORSATRA.Web.Reporting
{
    /// <summary>
    /// The account that a report link names for the report server.
    /// </summary>
    public class CustomReportCredentials : IReportServerCredentials
    {
        readonly string userName;
        readonly string password;
        readonly string domain;

        /// <summary>
        /// Without a domain, this passes null on to the three-argument constructor.
        /// </summary>
        public CustomReportCredentials(string userName, string password) : this(userName, password, null)
        {
        }

        public CustomReportCredentials(string userName, string password, string domain)
        {
            this.userName = userName;
            this.password = password;
            this.domain = domain;
        }

        public ICredentials NetworkCredentials
        {
            get { return new NetworkCredential(userName, password, domain); }
        }
    }
}
