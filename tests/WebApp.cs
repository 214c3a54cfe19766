/*
 * Starts the application once for the "web" test collection by running its start script under bash
 * with fixed ports and a fresh temporary data folder. It waits for the sign-in page to answer, and
 * when the collection ends it stops the server and deletes the folder. WebApp also builds extra
 * tenant SQLite databases in that folder and runs scalar queries on them, so tests can check what
 * was written. Browser is one cookie-keeping session against that server. Its JSON helpers call
 * the api/ services and fail the test on any unsuccessful status, while Open, Submit, Link,
 * RowLink and Form work on HTML pages, keeping the last page in Page for later regex lookups.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORSATRA.Tests
{
    /// <summary>
    /// The application as a user meets it: started with the README's start script on its own ports
    /// and with fresh databases, once for all the web tests.
    /// </summary>
    public class WebApp : IDisposable
    {
        /// <summary>
        /// Four levels above the test binaries' folder; the start script runs there, and the tenant
        /// schema script is found from there.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// The port must agree with TORSATRA_PORT given to the script.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:18080/";
        /// <summary>
        /// A new folder for each run, so the databases start fresh, and Dispose deletes everything
        /// in it.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "torsatra-web-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public WebApp()
        {
            Directory.CreateDirectory(Data);
            // exec makes bash replace itself with the script, so server.Id is the process Dispose
            // signals. All output goes to server.log, which is shown if the start times out.
            var start = new ProcessStartInfo("bash", "-c \"exec ./start.sh > '" + Data + "/server.log' 2>&1\"") { WorkingDirectory = Root, UseShellExecute = false };
            // The ports and the data folder reach the script through its environment.
            start.EnvironmentVariables["TORSATRA_PORT"] = "18080";
            start.EnvironmentVariables["TORSATRA_FASTCGI_PORT"] = "19000";
            start.EnvironmentVariables["TORSATRA_DATA"] = Data;
            server = Process.Start(start);
            using (var client = new HttpClient())
            {
                // Up to 180 tries one second apart, about three minutes, before giving up.
                for (var i = 0; i < 180; i++)
                {
                    try
                    {
                        // While the server is not yet listening, .Result throws
                        // AggregateException, which is swallowed to try again; any status other
                        // than 200 also waits and retries.
                        if (client.GetAsync(Url + "Account/LogOn").Result.StatusCode == HttpStatusCode.OK)
                        {
                            return;
                        }
                    }
                    catch (AggregateException)
                    {
                    }
                    Thread.Sleep(1000);
                }
            }
            // The log's contents become the failure message, so a start-up error is visible in the
            // test output.
            throw new Exception("The application did not start: " + File.ReadAllText(Path.Combine(Data, "server.log")));
        }

        /// <summary>A second company with its own tenant database built from the script.</summary>
        public string NewTenantDatabase(string name)
        {
            // The file goes under Data, next to the databases the script created.
            var file = Path.Combine(Data, name + ".db");
            // Opening a SQLite connection on a missing file creates it, then the tenant schema
            // script runs as one command.
            using (var connection = new SQLiteConnection("data source=" + file))
            {
                connection.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(Root, "TORSATRA.Entity/TORSATRATenant/TORSATRATenant.sql")), connection).ExecuteNonQuery();
            }
            // The returned string names the file through |DataDirectory| for the app to resolve.
            // Scalar reads Data/<name>.db, so the tests' checks agree only if the app's data
            // directory is Data.
            return "data source=|DataDirectory|" + name + ".db";
        }

        public object Scalar(string database, string sql)
        {
            // The database is named without its extension; "TORSATRATenant" reads
            // Data/TORSATRATenant.db. The raw value is returned, so COUNT(*) gives a long.
            using (var connection = new SQLiteConnection("data source=" + Path.Combine(Data, database + ".db")))
            {
                connection.Open();
                return new SQLiteCommand(sql, connection).ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Sends TERM through kill, waits for kill itself, then waits up to 30 seconds for the
            // server before the folder is deleted.
            Process.Start("kill", "-TERM " + server.Id).WaitForExit();
            server.WaitForExit(30000);
            Directory.Delete(Data, true);
        }
    }

    /// <summary>
    /// xUnit creates one WebApp for all test classes in the "web" collection, passes it to their
    /// constructors and disposes it after the last test.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebApp>
    {
    }

    /// <summary>
    /// A browser session: its own cookies, signed in or not.
    /// </summary>
    public class Browser
    {
        readonly HttpClient client;
        readonly string url;

        public Browser(WebApp app)
        {
            url = app.Url;
            // Its own CookieContainer keeps this session's sign-in cookie apart from other
            // Browsers. Redirects are off, so sign-in's 302 stays visible and Follow does the
            // following itself.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
        }

        /// <summary>
        /// The defaults are the seeded admin. With no company chosen, EntityId is posted as an
        /// empty string.
        /// </summary>
        public HttpResponseMessage SignIn(string user = "admin", string password = "Admin@123", int? entityId = null)
        {
            return Send(HttpMethod.Post, "Account/LogOn", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "UserName", user }, { "Password", password }, { "EntityId", entityId?.ToString() ?? "" },
            }));
        }

        public HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null)
        {
            // Blocks on .Result, so every call finishes before the next.
            return client.SendAsync(new HttpRequestMessage(method, url + path) { Content = content }).Result;
        }

        /// <summary>The page last opened by Open or Submit.</summary>
        public string Page { get; private set; }

        /// <summary>Opens a page as a user does, following redirects; the error page fails the test.</summary>
        public string Open(string path)
        {
            return Follow(Send(HttpMethod.Get, path));
        }

        /// <summary>Submits a form of the page last opened, with its anti-forgery field: "name=value" each.</summary>
        public string Submit(string action, params string[] fields)
        {
            // The token is taken from the hidden field with its attributes in exactly this order.
            // If it is absent, Groups[1].Value is empty and an empty token is posted.
            var token = Regex.Match(Page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // Each field is split at its first '=', so "Note=a=b" posts Note with the value "a=b".
            var form = fields.Select(f => new KeyValuePair<string, string>(f.Substring(0, f.IndexOf('=')), f.Substring(f.IndexOf('=') + 1)))
                .Concat(new[] { new KeyValuePair<string, string>("__RequestVerificationToken", token) });
            return Follow(Send(HttpMethod.Post, action, new FormUrlEncodedContent(form)));
        }

        /// <summary>Where the link of that text on the page last opened leads.</summary>
        public string Link(string text)
        {
            // Matches only anchors with a root-relative href and exactly this text. The leading
            // slash is dropped so the result can go straight to Open, and HtmlDecode turns
            // entities such as &amp; back into characters.
            var match = Regex.Match(Page, "<a href=\"/([^\"]*)\">" + Regex.Escape(text) + "</a>");
            Assert.True(match.Success, "no link " + text);
            return WebUtility.HtmlDecode(match.Groups[1].Value);
        }

        /// <summary>The link (or form action) of that action that follows the text on the page last opened.</summary>
        public string RowLink(string text, string action)
        {
            // Matches lazily from the text's closing tag to the first href or action of that
            // action with a ?p= of uppercase hex; Singleline lets the match span lines. The action
            // is inserted into the pattern unescaped.
            var match = Regex.Match(Page, Regex.Escape(text) + "</.*?(?:href|action)=\"/(" + action + "\\?p=[0-9A-F]+)\"", RegexOptions.Singleline);
            Assert.True(match.Success, "no " + action + " for " + text);
            return match.Groups[1].Value;
        }

        /// <summary>
        /// What the form of that id on the page last opened posts as it stands (its fields, ticked
        /// boxes and chosen options; Submit adds the token), with the changes ("name=value") in place
        /// of its own values.
        /// </summary>
        public string[] Form(string id, params string[] changes)
        {
            // .*? stops at the first </form> after the opening tag; the result is empty if no such
            // form exists.
            var form = Regex.Match(Page, "<form[^>]*id=\"" + id + "\".*?</form>", RegexOptions.Singleline).Value;
            var fields = new List<string>();
            foreach (Match input in Regex.Matches(form, "<input [^>]*>"))
            {
                var name = Regex.Match(input.Value, "name=\"([^\"]+)\"").Groups[1].Value;
                var type = Regex.Match(input.Value, "type=\"([^\"]+)\"").Groups[1].Value;
                // Skips unnamed inputs, the token, disabled inputs, and checkboxes or radios that
                // are not ticked, which a browser would not post either.
                if (name != "" && name != "__RequestVerificationToken" && !input.Value.Contains(" disabled") && ((type != "checkbox" && type != "radio") || input.Value.Contains(" checked")))
                {
                    // An input with no value attribute posts an empty value.
                    fields.Add(name + "=" + WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value));
                }
            }
            foreach (Match select in Regex.Matches(form, "<select [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // The selected option is used, or the first option if none is selected.
                var option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\"( value=\"[^\"]*\")?>([^<]*)<");
                option = option.Success ? option : Regex.Match(select.Groups[2].Value, "<option( value=\"[^\"]*\")?>([^<]*)<");
                // Substring(8) drops the eight characters ` value="` and TrimEnd removes the
                // closing quote, so ` value="3"` gives 3. With no value attribute, the option's
                // text is posted.
                fields.Add(select.Groups[1].Value + "=" + WebUtility.HtmlDecode(option.Groups[1].Success ? option.Groups[1].Value.Substring(8).TrimEnd('"') : option.Groups[2].Value));
            }
            // The names keep their trailing '=', so a change to "Id" does not drop a field named
            // "IdCard". Every field of a changed name is dropped, and the changes go at the end.
            var names = changes.Select(c => c.Substring(0, c.IndexOf('=') + 1)).ToList();
            return fields.Where(f => !names.Any(f.StartsWith)).Concat(changes).ToArray();
        }

        string Follow(HttpResponseMessage response)
        {
            // Each 302 Location is resolved against the base url and fetched with GET; the leading
            // slash is trimmed to suit Send.
            while (response.StatusCode == HttpStatusCode.Found)
            {
                var to = new Uri(new Uri(url), response.Headers.Location).PathAndQuery.TrimStart('/');
                response = Send(HttpMethod.Get, to);
                // Landing on an Exception page fails the test at once, with that page's text as
                // the message.
                Assert.False(to.StartsWith("Exception"), Text(response));
            }
            Page = Text(response);
            // Only a final 200 passes; its status and page become the failure message otherwise.
            Assert.True(response.StatusCode == HttpStatusCode.OK, (int)response.StatusCode + " " + Page);
            return Page;
        }

        public string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        JToken Json(HttpResponseMessage response)
        {
            var text = Text(response);
            // A failing status fails the test with the status code and the body, before any
            // parsing.
            Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        public JToken Get(string path)
        {
            return Json(Send(HttpMethod.Get, "api/" + path));
        }

        public JToken Post(string path, object body = null)
        {
            return Json(Send(HttpMethod.Post, "api/" + path, Body(body)));
        }

        /// <summary>Creates through a service; its reply carries the new row, or just its id.</summary>
        public int Create(string path, object body)
        {
            // Data[0] is either the new row as an object or the bare id.
            var data = Post(path, body)["Data"][0];
            return data.Type == JTokenType.Object ? (int)data["Id"] : (int)data;
        }

        public JToken Put(string path, object body)
        {
            return Json(Send(HttpMethod.Put, "api/" + path, Body(body)));
        }

        public JToken Delete(string path, object body = null)
        {
            return Json(Send(HttpMethod.Delete, "api/" + path, Body(body)));
        }

        static HttpContent Body(object body)
        {
            // A null body still sends an empty string typed as JSON.
            return new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }
    }
}
