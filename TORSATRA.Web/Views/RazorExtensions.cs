/*
 * Builds a page-link bar for paged lists and formats a TimeSpan as total hours and minutes.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Microsoft.Web.Mvc;

namespace TORSATRA.Web.Views
{
    /// <summary>
    /// Description: Extends MVC razor view capabilities.
    /// </summary>
    public static class RazorExtensions
    {
        /// <summary>
        /// Description: Create the pagination link section, eg.: |1 | 2 | 3 |
        /// </summary>
        public static MvcHtmlString Pager(this HtmlHelper helper, int itemsPerPage, int currentPage, int totalCount)
        {
            StringBuilder html = new StringBuilder();
            // Nothing is rendered when everything fits on one page. itemsPerPage must be positive,
            // because zero would make the division below throw.
            if (totalCount > 0 && totalCount > itemsPerPage)
            {
                // Rounds up to whole pages: 45 items at 20 per page gives 2 full pages with a
                // remainder of 5, so 3 pages.
                int pages = totalCount / itemsPerPage;
                if (totalCount % itemsPerPage > 0)
                {
                    pages++;
                }

                // A current page beyond the last page is clamped to the last page, so one page is
                // always highlighted.
                if (currentPage > pages)
                {
                    currentPage = pages;
                }
                html.Append("<div class=\"alignCenter\" style=\"padding-top:20px;\">|&nbsp;");
                for (int i = 1; i <= pages; i++)
                {
                    // The current page is shown as a red label; every other page becomes a link
                    // calling changePage with its number.
                    if (i == currentPage)
                    {
                        html.Append("<label class=\"textRed\">");
                    }
                    else
                    {
                        html.Append("<a href=\"javascript:changePage('");
                        html.Append(i);
                        html.Append("');\">");
                    }
                    html.Append("<b>");
                    html.Append(i.ToString());
                    html.Append("</b>");
                    if (i == currentPage)
                    {
                        html.Append("</label>&nbsp;|&nbsp;");
                    }
                    else
                    {
                        html.Append("</a>&nbsp;|&nbsp;");
                    }
                }
                html.Append("</div>");
            }
            return MvcHtmlString.Create(html.ToString());
        }

        /// <summary>
        /// Description: Create a string with hh:mm format from TimeSpan .NET object.
        /// </summary>
        public static MvcHtmlString TimeSpanFormat(this HtmlHelper helper, TimeSpan time)
        {
            StringBuilder html = new StringBuilder();
            // Hours are the truncated total, so they can exceed 24, and minutes are the two-digit
            // remainder. For example, 1 day 2 h 5 m 40 s gives TotalHours 26.09 and minutes
            // 1565.67 − 1560 = 5, which renders as "26:05".
            html.Append(((int)time.TotalHours).ToString());
            html.Append(":");
            html.Append(((int)(time.TotalMinutes - ((int)time.TotalHours * 60))).ToString("00"));
            return MvcHtmlString.Create(html.ToString());
        }
    }
}
