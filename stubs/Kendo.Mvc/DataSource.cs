// Stand-in for Kendo UI's server-side data source (Kendo.Mvc is not served): the grid request
// (page, page size, sort, filter) as Kendo's "aspnetmvc-ajax" transport sends it in the query
// string, and its result, paged, sorted and filtered for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;

namespace Kendo.Mvc.UI
{
    /// <summary>
    /// Kendo's own DataSourceRequest binds sorts and filters into descriptor lists (Sorts, Filters)
    /// and also carries Groups and Aggregates. This stub keeps Sort and Filter as raw query-string
    /// text and has no grouping or aggregates.
    /// </summary>
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        /// <summary>"Field-asc~Other-desc"</summary>
        public string Sort { get; set; }
        /// <summary>"Field~eq~'text'~and~Other~gt~5"; 'and' and 'or' are read left to right.</summary>
        public string Filter { get; set; }
    }

    /// <summary>
    /// Kendo's DataSourceResult also carries AggregateResults. This stub has none, and its
    /// ToDataSourceResult never sets Errors.
    /// </summary>
    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
        public object Errors { get; set; }
    }

    /// <summary>
    /// Binds a DataSourceRequest from the query string of a Web API request.
    /// </summary>
    public class WebApiDataSourceRequestModelBinder : IModelBinder
    {
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            var query = actionContext.Request.GetQueryNameValuePairs().ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
            Func<string, string> read = key => query.ContainsKey(key) ? query[key] : null;
            int page, pageSize;
            int.TryParse(read("page"), out page);
            int.TryParse(read("pageSize"), out pageSize);
            bindingContext.Model = new DataSourceRequest { Page = page, PageSize = pageSize, Sort = read("sort"), Filter = read("filter") };
            return true;
        }
    }
}

namespace Kendo.Mvc.Extensions
{
    using Kendo.Mvc.UI;

    public static class QueryableExtensions
    {
        static readonly Regex Condition = new Regex(@"^\(*(\w+)~(\w+)~(.*?)\)*$");

        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            var rows = enumerable.Cast<object>().ToList();
            request = request ?? new DataSourceRequest();
            if (!string.IsNullOrEmpty(request.Filter))
            {
                rows = rows.Where(row => Matches(row, request.Filter)).ToList();
            }
            if (!string.IsNullOrEmpty(request.Sort))
            {
                IOrderedEnumerable<object> sorted = null;
                foreach (var part in request.Sort.Split('~'))
                {
                    var field = part.Split('-')[0];
                    var descending = part.EndsWith("-desc", StringComparison.OrdinalIgnoreCase);
                    Func<object, object> key = row => Value(row, field);
                    sorted = sorted == null
                        ? (descending ? rows.OrderByDescending(key, Comparer<object>.Default) : rows.OrderBy(key, Comparer<object>.Default))
                        : (descending ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default));
                }
                rows = sorted.ToList();
            }
            var total = rows.Count;
            if (request.PageSize > 0)
            {
                rows = rows.Skip((Math.Max(request.Page, 1) - 1) * request.PageSize).Take(request.PageSize).ToList();
            }
            return new DataSourceResult { Data = rows, Total = total };
        }

        /// <summary>
        /// Kendo applies the request to the IQueryable itself, so a database provider can page,
        /// sort and filter in the query. This stub calls ToList first and does everything in
        /// memory.
        /// </summary>
        public static DataSourceResult ToDataSourceResult<T>(this IQueryable<T> queryable, DataSourceRequest request)
        {
            return ((IEnumerable)queryable.ToList()).ToDataSourceResult(request);
        }

        static object Value(object row, string field)
        {
            var property = row.GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException("Unknown field: " + field);
            }
            return property.GetValue(row);
        }

        /// <summary>
        /// This stub drops parentheses and combines conditions strictly left to right, while
        /// Kendo's parser groups nested filters by their parentheses.
        /// </summary>
        static bool Matches(object row, string filter)
        {
            var parts = Regex.Split(filter, "~(and|or)~");
            var result = Test(row, parts[0]);
            for (var i = 1; i + 1 < parts.Length; i += 2)
            {
                var next = Test(row, parts[i + 1]);
                result = parts[i] == "and" ? result && next : result || next;
            }
            return result;
        }

        static bool Test(object row, string condition)
        {
            var match = Condition.Match(condition);
            if (!match.Success)
            {
                throw new ArgumentException("Unreadable filter: " + condition);
            }
            var value = Value(row, match.Groups[1].Value);
            var text = match.Groups[3].Value;
            var op = match.Groups[2].Value.ToLowerInvariant();
            if (text.StartsWith("'") && text.EndsWith("'") && text.Length > 1)
            {
                var wanted = text.Substring(1, text.Length - 2).Replace("''", "'");
                var actual = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                switch (op)
                {
                    case "contains": return actual.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                    case "doesnotcontain": return actual.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) < 0;
                    case "startswith": return actual.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                    case "endswith": return actual.EndsWith(wanted, StringComparison.OrdinalIgnoreCase);
                }
                return Compare(op, string.Compare(actual, wanted, StringComparison.OrdinalIgnoreCase));
            }
            if (text == "null")
            {
                return op == "eq" ? value == null : value != null;
            }
            if (value == null)
            {
                return op == "neq";
            }
            var other = text.StartsWith("datetime'")
                ? DateTime.Parse(text.Substring(9).TrimEnd('\''), CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType(), CultureInfo.InvariantCulture);
            return Compare(op, Comparer<object>.Default.Compare(value, other));
        }

        static bool Compare(string op, int order)
        {
            switch (op)
            {
                case "eq": return order == 0;
                case "neq": return order != 0;
                case "lt": return order < 0;
                case "lte": return order <= 0;
                case "gt": return order > 0;
                case "gte": return order >= 0;
            }
            throw new ArgumentException("Unknown filter operator: " + op);
        }
    }
}
