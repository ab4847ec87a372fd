/*
 * Signs in to the HBM platform through the system browser using an OAuth authorization-code flow.
 * LoginBrowser asks the OS for a free loopback port, starts an HttpListener on it and logs and
 * opens the passport's authorize address, which redirects back to that listener. onBrowserReturn
 * trades the returned code for a token at the HBM server and keeps it in the static
 * hbmAccessToken. If no token comes, it waits for the next request. hbmListener, guarded by
 * listenerLock, is the handle stopHBMListener closes, which also ends the pending wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using zenteVia.Client;

namespace zenteVia
{
    /// <summary>
    /// Sign-in for the HBM platform in the system browser: a listener on a free loopback port takes
    /// the passport's answer, and its code is turned into an access token by the HBM server.
    /// </summary>
    class HomeByMeUtils
    {
        /// <summary>
        /// Guards only hbmListener; hbmAccessToken is written without it.
        /// </summary>
        static readonly object listenerLock = new object();
        static HttpListener hbmListener;
        static string hbmAccessToken = "";

        public static void LoginBrowser(string serverHBM, string clientId, string passportURL)
        {
            // Closes any earlier listener so only the newest sign-in is waiting.
            stopHBMListener();
            // Port 0 makes the OS pick a free port, which is read back and then released for the
            // HttpListener.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            // HttpListener prefixes must end with '/'.
            string returnAddress = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(returnAddress);
            listener.Start();
            lock (listenerLock)
                hbmListener = listener;
            // The callback captures this listener rather than the static field, so it keeps
            // working with its own instance even after a later LoginBrowser replaces hbmListener.
            listener.BeginGetContext(result => onBrowserReturn(result, listener, serverHBM, clientId, returnAddress), null);

            // The same returnAddress is later sent as redirect_uri in the token request, where it
            // must match.
            string signInAddress = passportURL + "/oauth2/authorize?response_type=code&client_id=" + HttpUtility.UrlEncode(clientId)
                + "&redirect_uri=" + HttpUtility.UrlEncode(returnAddress);
            DevLog.WriteLine("HBM sign-in address: " + signInAddress, true);
            try
            {
                // If the browser cannot be opened, the error is only logged and the listener keeps
                // waiting for the address to be opened by hand.
                Process.Start(signInAddress);
            }
            catch (Exception e)
            {
                DevLog.WriteLine("The browser could not be opened; open the HBM sign-in address by hand.", true);
                DevLog.WriteExceptionInfo(e);
            }
        }

        static void onBrowserReturn(IAsyncResult result, HttpListener listener, string serverHBM, string clientId, string returnAddress)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // the listener was stopped
            }

            string token = "";
            // A request without a code, such as an error reply, leaves token empty.
            string code = context.Request.QueryString["code"];
            try
            {
                if (!string.IsNullOrEmpty(code))
                    token = requestAccessToken(serverHBM, clientId, code, returnAddress);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            // A failed attempt leaves any earlier token in place.
            if (!string.IsNullOrEmpty(token))
            {
                hbmAccessToken = token;
                DevLog.WriteLine("HBM access token received", true);
            }
            byte[] page = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(token)
                ? "<html><body>Sign-in did not complete.</body></html>"
                : "<html><body>You are signed in. You can close this window.</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();

            // After success no further request is taken, though the listener stays open until
            // stopHBMListener closes it.
            if (string.IsNullOrEmpty(token) && listener.IsListening)
            {
                listener.BeginGetContext(next => onBrowserReturn(next, listener, serverHBM, clientId, returnAddress), null);
            }
        }

        static string requestAccessToken(string serverHBM, string clientId, string code, string returnAddress)
        {
            using (WebClient client = new WebClient())
            {
                NameValueCollection form = new NameValueCollection
                {
                    { "grant_type", "authorization_code" },
                    { "code", code },
                    { "client_id", clientId },
                    { "redirect_uri", returnAddress },
                };
                byte[] reply = client.UploadValues(serverHBM.TrimEnd('/') + "/oauth/token", form);
                // A reply without access_token gives "".
                return (string)JObject.Parse(Encoding.UTF8.GetString(reply))["access_token"] ?? "";
            }
        }

        public static string getHBMAccessToken()
        {
            return hbmAccessToken;
        }

        /// <summary>
        /// After the first call, the field is null, so repeat calls do nothing.
        /// </summary>
        public static void stopHBMListener()
        {
            lock (listenerLock)
            {
                if (hbmListener != null)
                {
                    hbmListener.Close();
                    hbmListener = null;
                }
            }
        }

        /// <summary>
        /// True when the token's exp is not after now, or when the token cannot be read.
        /// </summary>
        public static bool isByMePlatformTokenExpired(string token)
        {
            try
            {
                // A payload that is not a dictionary, or that has no exp, counts as expired.
                Dictionary<string, object> payload = LoginCore.getDecodedJWTPayload(token) as Dictionary<string, object>;
                object exp;
                if (payload == null || !payload.TryGetValue("exp", out exp))
                    return true;
                // An exp equal to now counts as expired; for example, exp 1000 is far below the
                // current Unix seconds.
                return Convert.ToInt64(exp) <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            catch (FormatException)
            {
                return true;
            }
        }
    }
}
