/*
 * Exercises the login manager's session lifecycle against the local passport: signing in with a
 * stored ticket or a password, reading the session JSON, logging out, looking up tickets and
 * tokens, offline mode, registry settings and COM registration. All tests share one manager
 * through the fixture. Most begin with SignIn, which resets offline mode and any earlier session,
 * so each starts from a known state. Log output is checked by recording the log length before an
 * action and reading only what was appended.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LoginManagerTests
{
    [Collection("passport")]
    public class SessionTests : PassportTests
    {
        public SessionTests(PassportFixture fixture) : base(fixture) { }

        [Fact]
        public void UserLogin_WithStoredTicket_GivesTheSessionOfThatUser()
        {
            // Signs in as the second user so the session is clearly not the default one.
            passport.SignIn("bob", "bob-pass");

            // userLogin finds the stored ticket and returns the session as JSON whose m_ fields
            // hold the user name, first name and login state.
            JObject session = JObject.Parse(manager.userLogin());
            Assert.Equal("bob", (string)session["m_username"]);
            Assert.Equal("Bob", (string)session["m_firstname"]);
            Assert.True((bool)session["m_isLoggedIn"]);
            // A second userLogin returns the same session text as getLoggedInUser.
            Assert.Equal(manager.userLogin(), manager.getLoggedInUser());
        }

        [Fact]
        public void UserLogin_WithoutTicket_OpensTheLoginWindow_AndCancelClearsTheStoredStatus()
        {
            passport.SignIn();
            // With the session ended, userLogin has no ticket and must open the login window; the
            // status value is set so the test can show that cancelling clears it.
            manager.logOutUser();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PassportFixture.StatusKey))
                key.SetValue("SOLIDWORKS_LOGIN_STATUS", "LoggedIn");
            string title = null;
            bool notInstalledShown = false;
            // userLogin blocks while the window is open, so a second thread finds the window and
            // closes it, acting as a user who cancels.
            Thread cancel = new Thread(() =>
            {
                Form window = null;
                // Polls every 50 ms, up to 400 times (20 s), for a form whose handle exists. It
                // then asks, on that form's thread, whether label_CEF_MSG is visible, which is how
                // the window shows the browser component is missing.
                for (int i = 0; i < 400 && !notInstalledShown; i++)
                {
                    Thread.Sleep(50);
                    window = window ?? Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.IsHandleCreated);
                    if (window != null)
                        window.Invoke(new Action(() => notInstalledShown = window.Controls.Find("label_CEF_MSG", true).Single().Visible));
                }
                window.Invoke(new Action(() =>
                {
                    // The title is captured on the UI thread before Close.
                    title = window.Text;
                    window.Close();
                }));
            });
            cancel.Start();

            string result = manager.userLogin();
            // Join makes sure title and notInstalledShown are written before the asserts read
            // them.
            cancel.Join();

            Assert.Equal("", result);
            Assert.Equal("Login - 3DEXPERIENCE ID", title);
            Assert.True(notInstalledShown);
            Assert.Equal("", PassportFixture.ReadValue(PassportFixture.StatusKey, "SOLIDWORKS_LOGIN_STATUS"));
        }

        [Fact]
        public void VerifyUser_WithoutATicket_SignsInWithTheRightPassword_AndRefusesAWrongOne()
        {
            passport.SignIn();
            manager.logOutUser();

            // A wrong password gives an empty session and stores no ticket.
            Assert.Equal("", manager.verifyUser("bob", "wrong"));
            Assert.Equal("", PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));

            string session = manager.verifyUser("bob", "bob-pass");
            Assert.Equal("bob", (string)JObject.Parse(session)["m_username"]);
            // A successful password sign-in stores a fresh ticket under AppKey\CAS.
            Assert.StartsWith("TGC-", PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));
            Assert.Equal(manager.getLoggedInUser(), session);
        }

        [Fact]
        public void APassportAnsweringPlainText_EndsTheSession_AndFailsTheLogin()
        {
            passport.SignIn();
            Assert.Equal("alice", (string)JObject.Parse(manager.getLoggedInUser())["m_username"]);
            try
            {
                using (var maintenance = new PlainTextServer())
                {
                    // Points the manager at a server that answers plain text; init reloads the
                    // setting.
                    PassportFixture.SetSetting("PassportURL", maintenance.BaseUrl);
                    Assert.True(manager.init());
                    // The log offset is taken after init, so only messages from the calls below
                    // are searched.
                    long start = PassportFixture.LogLength();

                    // Once the passport answers plain text, the session from the earlier sign-in
                    // is dropped and the stored ticket is cleared.
                    Assert.Equal("", manager.getLoggedInUserData());
                    Assert.Equal("", PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));
                    Assert.Equal("", manager.verifyUser("alice", "alice-pass"));
                    // The failed sign-in shows only in the log.
                    Assert.Contains("Login Failed!!", PassportFixture.LogSince(start));
                }
            }
            finally
            {
                // finally restores the real URL and re-initialises even after a failed assert, so
                // later tests reach the server.
                PassportFixture.SetSetting("PassportURL", passport.BaseUrl);
                manager.init();
            }
        }

        [Fact]
        public void TheSessionFile_IsWrittenAndReadBack_WithTextThatIsNotAscii()
        {
            // The names contain characters outside ASCII, which must survive being written to XML
            // and read back.
            string file = System.IO.Path.GetTempFileName();
            var session = new zenteVia.Client.userSessionData { m_firstname = "Zoë", m_lastname = "Müller-Łukasz" };

            zenteVia.Utils.XmlSerialization.WriteToXmlFile(file, session);
            zenteVia.Client.userSessionData read = zenteVia.Utils.XmlSerialization.ReadFromXmlFile<zenteVia.Client.userSessionData>(file);
            System.IO.File.Delete(file);

            Assert.Equal("Zoë", read.m_firstname);
            Assert.Equal("Müller-Łukasz", read.m_lastname);
        }

        [Fact]
        public void VerifyUser_WithAnExistingSession_GivesThatSession_AndSendsNothing()
        {
            passport.SignIn();
            string session = manager.getLoggedInUser();
            long start = PassportFixture.LogLength();

            Assert.Equal(session, manager.verifyUser("alice", "wrong"));
            Assert.Equal("alice", (string)JObject.Parse(session)["m_username"]);
            // No login request appears in the log after the offset, so the existing session was
            // returned without asking the passport, even with a wrong password.
            Assert.DoesNotContain("Sending login request", PassportFixture.LogSince(start));
        }

        [Fact]
        public void GetLoginInfo_ReadsTheSessionJson()
        {
            passport.SignIn();

            // getLoginInfo parses the session JSON from userLogin into an info object; text that
            // is not JSON makes it throw.
            zenteVia.IBelnezoLoginInfo info = manager.getLoginInfo(manager.userLogin());
            Assert.Equal("alice", info.userName);
            Assert.Equal("Martin", info.lastName);
            Assert.Equal("fendelorLogout", info.domainName);
            Assert.True(info.isLoggedIn);
            Assert.ThrowsAny<Exception>(() => manager.getLoginInfo("not json"));
        }

        [Fact]
        public void LogOutUser_EndsThePassportSession_AndClearsTheStoredTickets()
        {
            string ticket = passport.SignIn();
            // The ticket is also written to SharedKey to show that logOutUser clears both
            // locations.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PassportFixture.SharedKey))
                key.SetValue("CAS", ticket);

            Assert.True(manager.logOutUser());

            Assert.Equal("", PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));
            Assert.Equal("", PassportFixture.ReadValue(PassportFixture.SharedKey, "CAS"));
            // Putting the old ticket back shows the passport session itself has ended:
            // getCASCookie answers RedirectToLogin.
            PassportFixture.SetSetting("CAS", ticket);
            Assert.Equal("RedirectToLogin", manager.getCASCookie());
        }

        [Fact]
        public void GetLoginTicket_GivesATicketForTheTenant_AndNoneOffline()
        {
            passport.SignIn();

            // Service tickets start with ST-; an empty URL still gets one.
            Assert.StartsWith("ST-", manager.getLoginTicket(passport.BaseUrl + "/t/" + PassportFixture.Tenant + "/space"));
            Assert.StartsWith("ST-", manager.getLoginTicket(""));
            manager.setSWOfflineMode(true);
            Assert.Equal("", manager.getLoginTicket(""));
            // Turned back off so the shared manager is online again.
            manager.setSWOfflineMode(false);
        }

        [Fact]
        public void GetLoginTicket_ForATenantTheUserIsNotIn_IsEmpty()
        {
            passport.SignIn("bob", "bob-pass");

            // The second user is not in Tenant, so no ticket is issued for its space.
            Assert.Equal("", manager.getLoginTicket(passport.BaseUrl + "/t/" + PassportFixture.Tenant + "/space"));
        }

        [Fact]
        public void GetCASCookie_GivesTheStoredTicket_OrRedirectToLoginWhenThePassportNoLongerTakesIt()
        {
            string ticket = passport.SignIn();
            Assert.Equal(ticket, manager.getCASCookie());

            // Ending the session without the manager knowing makes the stored ticket stale, so
            // getCASCookie answers RedirectToLogin and clears AppKey\CAS.
            passport.EndPassportSession(ticket);
            Assert.Equal("RedirectToLogin", manager.getCASCookie());
            Assert.Equal("", PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));
        }

        [Fact]
        public void GetCASCookie_FallsBackToTheSharedKey()
        {
            string ticket = passport.SignIn();
            // AppKey\CAS is emptied, so only SharedKey holds the ticket.
            PassportFixture.SetSetting("CAS", "");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PassportFixture.SharedKey))
                key.SetValue("CAS", ticket);

            Assert.Equal(ticket, manager.getCASCookie());
        }

        [Fact]
        public void GetCASCookie_KeepsTheTicketTheLoginWindowLeft()
        {
            string ticket = passport.SignIn();
            PassportFixture.SetSetting("CAS", "");
            // When the registry value is empty, a ticket left in
            // LoginUtils.m_DSServerInfo.CASCookie is returned and written back to AppKey\CAS.
            zenteVia.LoginUtils.m_DSServerInfo.CASCookie = ticket;

            Assert.Equal(ticket, manager.getCASCookie());
            Assert.Equal(ticket, PassportFixture.ReadValue(PassportFixture.AppKey, "CAS"));
        }

        [Fact]
        public void GetAccessToken_FallsBackToTheTicket_AndFormatAccessUrlKeepsTheTargetWithoutAMachineSession()
        {
            string ticket = passport.SignIn();

            // Online, the access token is the CAS ticket and formatAccessUrl returns the URL
            // unchanged; offline, both give empty.
            Assert.Equal(ticket, manager.getAccessToken());
            Assert.Equal("https://target.example/page?x=1", manager.formatAccessUrl("https://target.example/page?x=1"));
            manager.setSWOfflineMode(true);
            Assert.Equal("", manager.getAccessToken());
            Assert.Equal("", manager.formatAccessUrl("https://target.example/page"));
            manager.setSWOfflineMode(false);
        }

        [Fact]
        public void GetLoggedInUserData_GivesTheSession_OrNothingWithoutOne()
        {
            passport.SignIn();
            Assert.Equal("alice", (string)JObject.Parse(manager.getLoggedInUserData())["m_username"]);

            manager.logOutUser();
            Assert.Equal("", manager.getLoggedInUserData());
        }

        [Fact]
        public void OfflineMode_MakesTheCallsAnswerEmpty()
        {
            passport.SignIn();
            manager.setSWOfflineMode(true);

            // Offline mode belongs to this manager: a newly created LoginManager reports online.
            Assert.True(manager.isSWOfflineMode());
            Assert.Equal("", manager.getCASCookie());
            Assert.Equal("", manager.getPassportURL());
            Assert.Equal("", manager.getTenantId());
            Assert.Null(manager.getTenantIdFromServer());
            Assert.False(new zenteVia.LoginManager().isSWOfflineMode());

            manager.setSWOfflineMode(false);
            Assert.Equal(passport.BaseUrl, manager.getPassportURL());
        }

        [Fact]
        public void Settings_ComeFromTheRegistry()
        {
            Assert.True(manager.init());
            Assert.Equal(passport.BaseUrl, manager.getPassportURL());
            Assert.Equal(passport.BaseUrl + "/registry", manager.getRegistryURL());
            Assert.Equal(PassportFixture.Tenant, manager.getTenantId());
            // The hub proxy port set here is read back unchanged.
            manager.setHubProxyPort(4242);
            Assert.Equal(4242, manager.getHubProxyPort());

            // An empty PassportURL makes init fail, and a trailing slash is trimmed, so the URL
            // equals BaseUrl again.
            PassportFixture.SetSetting("PassportURL", "");
            Assert.False(manager.init());
            PassportFixture.SetSetting("PassportURL", passport.BaseUrl + "/");
            Assert.True(manager.init());
            Assert.Equal(passport.BaseUrl, manager.getPassportURL());
        }

        [Fact]
        public void SetUESAddInStatus_IsKept_ButNotWhileOffline()
        {
            manager.setUESAddInStatus(true);
            // The flag is stored as the text True or False.
            Assert.Equal("True", PassportFixture.ReadValue(PassportFixture.AppKey, "UESAddInStatus"));

            // While offline the call is ignored, so the stored value stays True.
            manager.setSWOfflineMode(true);
            manager.setUESAddInStatus(false);
            manager.setSWOfflineMode(false);
            Assert.Equal("True", PassportFixture.ReadValue(PassportFixture.AppKey, "UESAddInStatus"));

            manager.setUESAddInStatus(false);
            Assert.Equal("False", PassportFixture.ReadValue(PassportFixture.AppKey, "UESAddInStatus"));
        }

        [Fact]
        public void RegisterFunction_RemovesTheKeysOfOtherVersions()
        {
            // LoginManager's CLSID key under HKEY_CLASSES_ROOT, whose subkeys are named after
            // assembly versions.
            string key = @"CLSID\{" + typeof(zenteVia.LoginManager).GUID + @"}\InprocServer32";
            string current = typeof(zenteVia.LoginManager).Assembly.GetName().Version.ToString();
            using (RegistryKey server = Registry.ClassesRoot.CreateSubKey(key))
            {
                // One subkey for an older version and one for the running assembly's version.
                server.CreateSubKey("0.9.0.0").Close();
                server.CreateSubKey(current).Close();
            }

            // RegisterFunction removes each version subkey except the current one.
            zenteVia.LoginManager.RegisterFunction(typeof(zenteVia.LoginManager));

            using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(key))
                Assert.Equal(new[] { current }, server.GetSubKeyNames());
        }
    }
}
