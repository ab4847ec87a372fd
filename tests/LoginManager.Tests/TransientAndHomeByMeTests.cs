/*
 * Checks the login manager against the shared passport fixture. Each test signs in with
 * passport.SignIn, then calls the manager to get a transient sign-in URL, cached per-service
 * tokens, assistant answers, preview downloads and the HBM browser sign-in. It also checks the
 * empty or error answers after logout or for bad input. The "passport" collection makes xUnit run
 * these tests one after another, so they can share the fixture's session, log and static manager
 * state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LoginManagerTests
{
    [Collection("passport")]
    public class TransientAndHomeByMeTests : PassportTests
    {
        public TransientAndHomeByMeTests(PassportFixture fixture) : base(fixture) { }

        /// <summary>
        /// Builds a client that sends the ticket as the CASTGC cookie for baseUrl, so the passport
        /// treats its requests as coming from a signed-in browser.
        /// </summary>
        static HttpClient BrowserWithTicket(string baseUrl, string ticket)
        {
            var cookies = new CookieContainer();
            cookies.Add(new Uri(baseUrl), new Cookie("CASTGC", ticket));
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies });
        }

        /// <summary>
        /// Encodes text as unpadded base64url, the form of JWT segments: trailing '=' is dropped,
        /// '+' becomes '-' and '/' becomes '_'.
        /// </summary>
        static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        [Fact]
        public void TransientAuthenticationUrl_SignsABrowserIn()
        {
            passport.SignIn();

            string url = manager.getTransientAuthenticationURL();
            Assert.StartsWith(passport.BaseUrl + "/cas/transient?token=TAT-", url);
            // With redirects off and cookie handling off, the Set-Cookie header of the transient
            // response stays in the headers and can be read.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
            using (var browser = new HttpClient(handler))
                Assert.Contains("CASTGC=TGC-", string.Join(";", browser.GetAsync(url).Result.Headers.GetValues("Set-Cookie")));

            // After logout there is no ticket, so the manager gives its error text instead of a
            // URL.
            manager.logOutUser();
            Assert.Equal("Error: Failed to retrieve transient authentication URL", manager.getTransientAuthenticationURL());
        }

        [Fact]
        public void TransientToken_IsKeptForTheServiceUntilItExpires()
        {
            passport.SignIn();

            string token = manager.getTransientAuthenticationTokenForService("3DSPACE");
            Assert.StartsWith("TAT-", token);
            // A second request for the same service within the token's lifetime returns the cached
            // token.
            Assert.Equal(token, manager.getTransientAuthenticationTokenForService("3DSPACE"));
            Assert.NotEqual(token, manager.getTransientAuthenticationTokenForService("3DSEARCH"));
            Assert.Equal("Error: Failed to Autheticate with FedSearch URL", manager.getTransientAuthenticationTokenForService("NoSuchService"));
        }

        [Fact]
        public void AssemblyStructureAnswer_IsComputedFromThePromptAndTheConversation()
        {
            passport.SignIn();

            // The manager returns the answer as base64 of UTF-8 text, so it is decoded before the
            // checks.
            string first = Encoding.UTF8.GetString(Convert.FromBase64String(manager.getAssemStrucResponse("gearbox shaft bearing", "conv-a")));
            string second = Encoding.UTF8.GetString(Convert.FromBase64String(manager.getAssemStrucResponse("gearbox housing", "conv-a")));

            // The turn counter is kept per conversation id, so the second prompt on "conv-a" is
            // turn 2.
            Assert.Contains("Turn 1 of conversation conv-a", first);
            Assert.Contains("- bearing", first);
            Assert.Contains("Turn 2 of conversation conv-a", second);
            Assert.Contains("- housing", second);
            manager.logOutUser();
            Assert.Equal("", manager.getAssemStrucResponse("gearbox", "conv-a"));
        }

        [Fact]
        public void PreviewImage_IsDownloadedThroughTheSession()
        {
            passport.SignIn();

            string path = manager.getDownloadedPreviewImgPath(passport.BaseUrl + "/t/" + PassportFixture.Tenant + "/preview/part-7.png");
            byte[] image = File.ReadAllBytes(path);
            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { image[0], image[1], image[2], image[3] });
            Assert.StartsWith(Path.GetTempPath(), path);

            // The same image path under a tenant other than the fixture's gives "".
            Assert.Equal("", manager.getDownloadedPreviewImgPath(passport.BaseUrl + "/t/R000/preview/part-7.png"));
        }

        [Fact]
        public void HomeByMeSignIn_LeavesTheTokenOfTheSignedInUser_AndTheListenerStops()
        {
            string ticket = passport.SignIn();
            // The log length is recorded so only lines written after this point are searched for
            // the sign-in address.
            long start = PassportFixture.LogLength();

            manager.HomeByMeLoginBrowser(passport.BaseUrl + "/hbm", "hbm-client");
            Assert.Equal("", manager.getHBMAccessToken());
            // LoginBrowser logs the sign-in address, and the test reads it from the log instead of
            // relying on a browser being opened.
            string signInAddress = Regex.Match(PassportFixture.LogSince(start), "HBM sign-in address: (\\S+)").Groups[1].Value;
            // The client follows the passport's redirect back to the loopback listener, whose
            // success page contains "signed in".
            using (HttpClient browser = BrowserWithTicket(passport.BaseUrl, ticket))
                Assert.Contains("signed in", browser.GetStringAsync(signInAddress).Result);

            string token = manager.getHBMAccessToken();
            // Restores the payload segment to padded base64, for example a length of 10 becomes
            // (10+3)/4*4 = 12 with two '='.
            JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(
                token.Split('.')[1].Replace('-', '+').Replace('_', '/').PadRight((token.Split('.')[1].Length + 3) / 4 * 4, '='))));
            Assert.Equal("alice", (string)claims["sub"]);
            Assert.Equal("hbm-client", (string)claims["client_id"]);
            Assert.False(manager.isByMePlatformTokenExpired(token));
            // An exp of 1000 seconds after the epoch is long past.
            Assert.True(manager.isByMePlatformTokenExpired(Base64Url("{\"alg\":\"none\"}") + "." + Base64Url("{\"exp\":1000}") + "."));
            Assert.True(manager.isByMePlatformTokenExpired("not-a-token"));
            Assert.True(manager.isByMePlatformTokenExpired("a.%%%.c"));

            manager.stopHBMListener();
            // A second stop must be harmless.
            manager.stopHBMListener();
            // After the stop, the redirect_uri no longer answers, so a request to it must fail.
            string returnAddress = Uri.UnescapeDataString(Regex.Match(signInAddress, "redirect_uri=([^&]+)").Groups[1].Value);
            using (var client = new HttpClient())
                Assert.ThrowsAny<Exception>(() => client.GetStringAsync(returnAddress + "?code=x").Result);
        }
    }
}
