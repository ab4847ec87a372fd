/*
 * Builds the shared environment for the login manager tests: a PassportServer on a free loopback
 * port, registry settings that point the manager at it, and one LoginManager initialised from
 * them. xUnit creates PassportFixture once for the "passport" collection and disposes it after the
 * last test, which logs out, stops the server and puts back each setting in its list. Helpers sign
 * users in over HTTP, end passport sessions and read the manager's log from a given offset.
 * PlainTextServer answers every request with plain text, and PassportTests hands the fixture and
 * its manager to derived test classes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Stubs.Passport;
using Xunit;

namespace LoginManagerTests
{
    /// <summary>
    /// Runs the stand-in passport on a free loopback port and points the login manager's settings
    /// at it, as README tells a person to do.
    /// </summary>
    public sealed class PassportFixture : IDisposable
    {
        /// <summary>
        /// Registry paths under HKEY_CURRENT_USER: AppKey holds the manager's settings and CAS
        /// ticket, SharedKey a second CAS location, and StatusKey the login status value.
        /// </summary>
        public const string AppKey = @"Software\Tellenix Systemes\SolidWorksPDM\Servers\3DEXPERIENCE";
        public const string SharedKey = @"Software\Tellenix Systemes\SolidWorks Shared\Servers\3DEXPERIENCE";
        public const string StatusKey = @"Software\SolidWorks\SOLIDWORKS 2026\General\Last Run SolidWorks";
        /// <summary>
        /// Tenant ids the tests expect the server's data to give; they are only compared, never
        /// parsed.
        /// </summary>
        public const string Tenant = "R1132100006091";
        public const string OtherTenant = "R1132100503382";

        /// <summary>
        /// Each AppKey value the tests may change. Dispose restores them by index from
        /// savedSettings, so both arrays must stay in the same order.
        /// </summary>
        static readonly string[] Settings = { "PassportURL", "Tenant", "RegistryURL", "Cluster", "SubCluster", "CAS", "UESAddInStatus" };
        readonly PassportServer server;
        readonly string[] savedSettings;
        public readonly zenteVia.LoginManager Manager;

        public PassportFixture()
        {
            // Snapshot taken before anything is written. A null entry marks a value that did not
            // exist, so Dispose can delete it instead of leaving an empty string.
            savedSettings = Settings.Select(name => ReadValue(AppKey, name)).ToArray();
            server = new PassportServer(FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "passport-data.json"));
            server.Start();
            // These are written before the manager is created and initialised, so init reads the
            // server's address.
            SetSetting("PassportURL", BaseUrl);
            SetSetting("Tenant", Tenant);
            SetSetting("RegistryURL", BaseUrl + "/registry");
            SetSetting("Cluster", "");
            SetSetting("SubCluster", "");
            Manager = new zenteVia.LoginManager();
            // init returns false when PassportURL is empty, so this fails the setup before any
            // test runs.
            Assert.True(Manager.init());
        }

        public string BaseUrl { get { return server.BaseUrl; } }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port; the listener is stopped so the caller
            // can bind that port.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            return port;
        }

        public static void SetSetting(string name, string value)
        {
            // CreateSubKey also creates the key if it is absent, so this works on a profile that
            // has never had the key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
                key.SetValue(name, value);
        }

        public static string ReadValue(string subKey, string name)
        {
            // Returns null for a missing key, a missing value or a value that is not a string.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
                return key == null ? null : key.GetValue(name) as string;
        }

        /// <summary>
        /// Signs the user in at the passport as a browser would and returns the ticket cookie.
        /// </summary>
        public string PassportSignIn(string user, string password)
        {
            // Without a cookie container no earlier session is sent along, and the ticket is read
            // from the raw Set-Cookie header.
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                var form = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("username", user),
                    new System.Collections.Generic.KeyValuePair<string, string>("password", password) });
                HttpResponseMessage reply = client.PostAsync(BaseUrl + "/cas/login", form).Result;
                // GetValues throws when the reply has no Set-Cookie header, so a failed sign-in
                // fails the test here.
                string cookie = reply.Headers.GetValues("Set-Cookie").First();
                // For example "CASTGC=TGC-1; Path=/" gives "TGC-1"; if nothing matches, the
                // group's value is an empty string.
                return Regex.Match(cookie, "CASTGC=([^;]+)").Groups[1].Value;
            }
        }

        /// <summary>
        /// Ends any session of the login manager, signs the user in and stores the ticket where
        /// getCASCookie reads it.
        /// </summary>
        public string SignIn(string user = "alice", string password = "alice-pass")
        {
            // Offline mode and a session left by an earlier test on this shared manager are both
            // reset before the new ticket is stored.
            Manager.setSWOfflineMode(false);
            Manager.logOutUser();
            string ticket = PassportSignIn(user, password);
            SetSetting("CAS", ticket);
            return ticket;
        }

        /// <summary>
        /// Ends the passport session of the ticket, as a sign-out elsewhere would.
        /// </summary>
        public void EndPassportSession(string ticket)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/cas/logout");
            // The ticket goes out as the CASTGC cookie, the same name PassportSignIn reads.
            request.Headers[HttpRequestHeader.Cookie] = "CASTGC=" + ticket;
            request.GetResponse().Close();
        }

        public static long LogLength()
        {
            // Length in bytes; a missing log counts as 0, so LogSince then reads from the start.
            FileInfo log = new FileInfo(zenteVia.DevLog.LogFilePath);
            return log.Exists ? log.Length : 0;
        }

        public static string LogSince(long position)
        {
            // FileShare.ReadWrite lets the file open while the manager's logger may still hold it
            // for writing.
            using (var stream = new FileStream(zenteVia.DevLog.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // position is a byte offset taken from LogLength, so only text appended since then
                // is returned.
                stream.Seek(position, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public void Dispose()
        {
            // Logs out while the server still runs, then stops it.
            Manager.logOutUser();
            server.Stop();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                for (int i = 0; i < Settings.Length; i++)
                {
                    // A value that was absent before is deleted; passing false stops DeleteValue
                    // from throwing if it is already gone.
                    if (savedSettings[i] == null)
                        key.DeleteValue(Settings[i], false);
                    else
                        key.SetValue(Settings[i], savedSettings[i]);
                }
            }
        }
    }

    /// <summary>
    /// A web server on a free loopback port that answers every request with a plain-text page, as
    /// a passport under maintenance does.
    /// </summary>
    public sealed class PlainTextServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string BaseUrl;

        public PlainTextServer()
        {
            BaseUrl = "http://127.0.0.1:" + PassportFixture.FreePort();
            // HttpListener needs the prefix to end with a slash.
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // A background thread serves requests while the test thread calls the manager, and it
            // does not keep the process alive.
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Close makes GetContext throw one of these, which ends the loop.
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    // Every request gets the same text/plain body, whatever its path or method.
                    byte[] page = System.Text.Encoding.UTF8.GetBytes("Service under maintenance");
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Tests that share the stand-in passport and its login manager.
    /// </summary>
    public abstract class PassportTests
    {
        protected readonly PassportFixture passport;
        protected readonly zenteVia.LoginManager manager;

        protected PassportTests(PassportFixture fixture)
        {
            passport = fixture;
            manager = fixture.Manager;
        }
    }

    /// <summary>
    /// Classes marked [Collection("passport")] share one PassportFixture and do not run in parallel
    /// with each other. This matters because they share the registry and one manager.
    /// </summary>
    [CollectionDefinition("passport")]
    public class PassportCollection : ICollectionFixture<PassportFixture>
    {
    }
}
