using System.Collections.Generic;
using System.Web.Script.Serialization;
using TORSATRA.Utils;

namespace TORSATRA.Web.Controllers.Shared
{
    /// <summary>
    /// What a report link carries to the report pages: the report on the report server, its
    /// credentials and its parameters, encrypted into one query-string value that outlives the
    /// session.
    /// </summary>
    public class ReportUtil
    {
        public string ReportServerUrl { get; set; }
        public string ReportPath { get; set; }
        public string ReportName { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserId { get; set; }
        public Dictionary<string, string> Parameters { get; set; }

        public static string Encrypt(ReportUtil report)
        {
            return Encryptor.Encrypt(new JavaScriptSerializer().Serialize(report));
        }

        public static ReportUtil Decrypt(string text)
        {
            return new JavaScriptSerializer().Deserialize<ReportUtil>(Encryptor.Decrypt(text));
        }
    }
}
