using System.Web;

namespace TORSATRA.Web.Controllers.Shared
{
    /// <summary>
    /// HTML-encodes text for pages, and decodes text that was stored encoded.
    /// </summary>
    public class AntiXssEncoder
    {
        public string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        public string Decode(string text)
        {
            return HttpUtility.HtmlDecode(text);
        }
    }
}
