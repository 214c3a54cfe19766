using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Ganss.Xss;

namespace TORSATRA.Web.Controllers.Shared
{
    /// <summary>
    /// Cleans HTML that users write (the marquee) of what could run script, with the HtmlSanitizer
    /// package, and turns CSS escapes back into their characters.
    /// </summary>
    public class HtmlSanitizerUtility
    {
        static readonly Regex cssEscape = new Regex(@"\\([0-9a-fA-F]{1,6})\s?");
        readonly HtmlSanitizer sanitizer = new HtmlSanitizer();

        public static HtmlSanitizerUtility Instance { get; } = new HtmlSanitizerUtility();

        public string SanitizeHtml(string html)
        {
            return sanitizer.Sanitize(html ?? string.Empty);
        }

        /// <summary>Turns CSS escapes such as "\26 " back into the characters they stand for.</summary>
        public string CssDecode(string text)
        {
            return text == null ? null : cssEscape.Replace(text, m => char.ConvertFromUtf32(int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)));
        }
    }
}
