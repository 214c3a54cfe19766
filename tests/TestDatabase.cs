using System;
using System.Data.SQLite;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using System.Web.SessionState;
using TORSATRA.BL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORSATRA.Tests
{
    /// <summary>
    /// Gives each test fresh master and tenant databases built from the schema scripts, and a web
    /// request signed in as the seeded SAdmin with the seeded company in its session, as after sign-in.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        public const string AdminId = "a1d5e8f0-0000-4000-8000-000000000001";
        protected readonly string Folder;

        protected TestDatabase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "torsatra-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Build("TORSATRAMaster");
            Build("TORSATRATenant");
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
            SignIn(AdminId, 1);
        }

        // Mono switches the configuration system to the web one when a request object is made, and
        // that one fails outside a web server: the tests keep the application's own configuration.
        static readonly FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        static readonly object clientConfigSystem = configSystem.GetValue(null);

        public void Dispose()
        {
            HttpContext.Current = null;
            Directory.Delete(Folder, true);
        }

        void Build(string name)
        {
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql", name + ".sql"));
            using (var connection = new SQLiteConnection("data source=" + Path.Combine(Folder, name + ".db")))
            {
                connection.Open();
                using (var command = new SQLiteCommand(script, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A request of the given user, whose session holds the company that sign-in would choose.
        /// </summary>
        protected void SignIn(string userId, int entityId)
        {
            HttpContext.Current = null;
            var entity = new EntityMgt().GetByUserRoles(userId, entityId);
            var context = Request("http://localhost/", null, new Claim(ClaimTypes.NameIdentifier, userId));
            HttpContext.Current = context;
            context.Session[TORSATRA.Entity.Key.Entity] = entity;
        }

        /// <summary>
        /// A request for the URL, of a user with the given claims, in the session (a new one when null).
        /// </summary>
        protected static HttpContext Request(string url, IHttpSessionState session, params Claim[] claims)
        {
            var query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
            var context = new HttpContext(new HttpRequest("", url, query), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, session ?? new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"));
            configSystem.SetValue(null, clientConfigSystem);
            return context;
        }
    }
}
