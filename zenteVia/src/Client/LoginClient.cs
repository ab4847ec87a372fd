/*
 * Exposes login-session operations to native callers and returns each result as a string:
 * JSON-serialized session data, an access token, or a formatted access URL, where an empty string
 * means nothing was obtained. Session reads go through getLoggedInUser, which calls LoginCore
 * while holding a shared lock. login shows an interactive dialog when no session exists,
 * verifyUser submits credentials directly, and Logout ends the session. The token helpers decode
 * the JWT payload of the stored access token and compare its exp claim with the current time. When
 * a refresh is needed they POST the refresh token to the identity provider and write the new
 * access token back to the user details XML file. Session lookups use the current Windows user
 * name, and token operations also require the stored machine id to match one derived from that
 * name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using zenteVia.Utils;
using Microsoft.Win32;
using System.Windows.Forms;
using zenteVia.UI;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using System.Linq;
using zenteVia;
using Newtonsoft.Json.Converters;
using System.Runtime.InteropServices;

namespace zenteVia.Client
{
    /// <summary>
    /// Keeps no session data of its own; every call reads the current session through LoginCore, so
    /// results reflect whatever LoginCore reports at that moment.
    /// </summary>
    class LoginClient
    {
        /// <summary>
        /// Guards every read or change of session state made through LoginCore. C# locks are
        /// re-entrant on the same thread, so methods that already hold this lock can still call
        /// getLoggedInUser, which takes it again.
        /// </summary>
        private object notificationLock = new object();
        private FileSystemWatcher mfileWatcher = new FileSystemWatcher();

        /// <summary>
        /// Performs the actual session lookup, credential login, logout and ticket retrieval that
        /// this class wraps.
        /// </summary>
        private LoginCore m_loginCore = new LoginCore();
        private bool m_isSWOfflineMode;

  
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);

        /// <summary>
        /// Only stores the flag set through setSWOfflineMode; none of the login or token paths here
        /// read it.
        /// </summary>
        public bool IsSWOfflineMode
        {
            get
            {
                return m_isSWOfflineMode;
            }
            set
            {
                m_isSWOfflineMode = value;
            }
        }

        /// <summary>
        /// Appends the my-profile path only when the given URL differs from the default URL;
        /// otherwise it returns the default unchanged. The comparison is ordinal and
        /// case-sensitive, so a default that differs only in letter case still gets the suffix. If
        /// both arguments are null they compare equal and null is returned.
        /// </summary>
        public static string getPassportUrlMyProfile(string passportURLIn, string loginManagerPassportLoginServiceUrlDefault)
        {
            string passportURLMyProfile = "";

            if (!string.Equals(passportURLIn, loginManagerPassportLoginServiceUrlDefault))
            {// if production
                passportURLMyProfile = passportURLIn + "/3DPassport/my-profile";
            }
            else
            {
                passportURLMyProfile = loginManagerPassportLoginServiceUrlDefault;
            }
            return passportURLMyProfile;
        }

        // Check with the authentication server if it is reachable
        private bool isAuthenticationServerReachable()
        {
            // Any exception, including one from reading the URLs, is logged and treated as
            // unreachable, so login and getLoginData stop early and return an empty string.
            try
            {
                DevLog.WriteLine("\n\n #isAuthenticationServerReachable# ", true);
                // Specify the security protocol explicitly,
                // to prevent Could not establish a secure channel for SSL/TLS error
                System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12);

                // Both the configured URL and the default URL are needed, because the profile URL
                // is built only when they differ.
                string passportURL = LoginUtils.getPassportURL();
                DevLog.WriteLine("passportURL " + passportURL, true);

                string passportUrlDefault = LoginUtils.getLoginManagerPassportUrlDefault();
                DevLog.WriteLine("passportUrlDefault " + passportUrlDefault, true);

                string passportURLMyProfile = LoginClient.getPassportUrlMyProfile(passportURL, passportUrlDefault);
                DevLog.WriteLine("passportURLMyProfile " + passportURLMyProfile, true);



                DevLog.WriteLine("isWebSiteIsAvailable  passportURLMyProfile " + passportURLMyProfile, true);
                DevLog.WriteLine("isWebSiteIsAvailable  passportURL " + passportURL, true);

                // Both the profile URL and the base passport URL are passed, and the availability
                // service decides from them whether the server answers.
                return SWHttpService.isWebSiteIsAvailable(passportURLMyProfile, passportURL);
            }
            catch (System.Exception e)
            {
                DevLog.WriteExceptionInfo(e);

                return false;
            }
        }


        // Logged in User 
        public userSessionData getLoggedInUser(bool downloadAvatar = true)
        {
            //single threading
           
            lock (notificationLock)
            {
                // The session is looked up by the current Windows user name. A null result means
                // no user is logged in, and every caller in this class treats null that way.
                return m_loginCore.getCurrentlyLoggedInUser(System.Environment.UserName, downloadAvatar);
            }
        }

        /// <summary>
        /// Acts only when no session exists, and it is called after the login dialog was cancelled.
        /// In that case it blanks two values under the current user's registry hive.
        /// </summary>
        private void clearLoginStatusInRegistry(userSessionData loginResp)
        {
            // A non-null session means the user is still logged in, so the registry is left as it
            // is.
            if (loginResp == null)
            {
                string path = "Software\\SolidWorks\\SOLIDWORKS 2026\\General\\Last Run SolidWorks";
                string servPath = "SOFTWARE\\Tellenix Systemes\\SolidWorks Shared\\Servers\\3DEXPERIENCE";

                // CreateSubKey opens each key or creates it if it is missing. Any registry failure
                // is swallowed so that a cancelled login never throws.
                try
                {
                    // modify solidworks application session data - this will force SOLIDWORKS TO LogOUT
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                    {
                        key.SetValue("SOLIDWORKS_LOGIN_STATUS", ""); // it is important to set to empty string - not to delete the value
                    }

                    // modify cache data
                    using (RegistryKey serverKey = Registry.CurrentUser.CreateSubKey(servPath))
                    {
                        serverKey.SetValue("CAS", ""); // it is important to set to empty string - not to delete the value
                    }
                }
                catch { }
            }
        }

        // Login SOLIDWORKS
        [STAThread]
        public string login()
        {
            // resp is overwritten before it is read, and respStr stays empty on every path that
            // does not end with a serialized session.
            userSessionData resp = new userSessionData();

            string respStr = string.Empty;
            try
            {
                // Returns an empty string before any network or UI work when login is disabled.
                if (SWHttpService.isSWLoginDisabled())
                    return respStr;

                DevLog.WriteLine("\n\n login() Call #isAuthenticationServerReachable# ", true);

                // The reachability check runs before the lock is taken, so a slow network probe
                // does not hold up other session calls.
                if (!isAuthenticationServerReachable())
                    return respStr;

                //single threading
               
                lock (notificationLock)
                {
                    // An existing session is returned without showing the dialog.
                    resp = this.getLoggedInUser();
                    if (resp == null)
                    {
                        // The dialog runs modally while the lock is held, so other session calls
                        // on other threads wait until it closes.
                        using (LoginFormCEF loginForm = new LoginFormCEF())
                        {
                            //get session data
                            DialogResult loginResult = loginForm.ShowDialog();
                            // The session is read again after the dialog closes, because the
                            // dialog may have created one. A Cancel result with a session still
                            // present leaves the registry unchanged.
                            resp = this.getLoggedInUser();

                            if (loginResult == System.Windows.Forms.DialogResult.Cancel)
                            {
                                // user has logged out
                                clearLoginStatusInRegistry(resp);
                            }
                        }
                    }


                    // A null session after the dialog leaves the return value as an empty string.
                    if (resp != null)
                        respStr = JsonConvert.SerializeObject(resp);
                }
            }
            catch (System.Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            return respStr;
        }

        /// <summary>
        /// Prefers a server URL stored in the registry under a key built from the profile URL, and
        /// falls back to the configured passport URL.
        /// </summary>
        private string getLoginServerUrl()
        {
            DevLog.WriteLine("getLoginServerUrl", true);
            string passportServer = "";

            string passportURL = LoginUtils.getPassportURL();

            passportServer = RegUtils.getLoginManagerRegStr(ClientUtils.getPassportUrlMyProfile(passportURL));  // form my profile url from server url profile
            // A missing value and an empty value are both treated as unset.
            if (passportServer == null || passportServer == "")
            {
                passportServer = passportURL;
            }

            return passportServer;
        }


        // Verify the given credential against the passport server
        public string verifyUser(string userName, string password)
        {
            //single threading
           
            lock (notificationLock)
            {
                // Stays empty when the login attempt returns null or throws.
                string respJsonStr = "";

                // check for existing login
                userSessionData resp = this.getLoggedInUser();
                // Credentials are sent only when no session exists; an existing session is
                // returned as it is.
                if (resp != null)
                    respJsonStr = JsonConvert.SerializeObject(resp);
                else
                {
                    // The server URL is resolved only when credentials are actually going to be
                    // sent.
                    string passportServer = getLoginServerUrl();

                    try
                    {
                        // Exceptions from the login call are logged and end up as an empty string,
                        // so callers cannot tell a rejected login from a failed one.
                        resp = m_loginCore.doUserLogin(userName, password, System.Environment.UserName, passportServer, true);
                        if (resp != null)
                            respJsonStr = JsonConvert.SerializeObject(resp);
                    }
                    catch (System.Exception e)
                    {
                        DevLog.WriteExceptionInfo(e);
                    }
                }


                return respJsonStr;
            }
        }

        // Get the login ticket for the given space url
        public string getLoginTicket(string spaceurl)
        {
            // Calls LoginCore directly without taking notificationLock, unlike the other session
            // calls.
            return m_loginCore.getLoginTkt(spaceurl);
        }

        /// <summary>
        /// Returns true only when both the passport logout and the local logout complete without
        /// throwing; any exception is logged and false is returned.
        /// </summary>
        public bool Logout()
        {
            bool retVal = false;

            try
            {
                //single threading
               
                lock (notificationLock)
                {
                    // passport logout
                    m_loginCore.PassportLogout();

                    // The local logout is keyed on the current Windows user name, the same key
                    // getLoggedInUser uses for lookups.
                    string curr_user = System.Environment.UserName;
                    m_loginCore.doUserLogOut(curr_user);

                    retVal = true;
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            return retVal;
        }

        // Set SolidWorks Offline Mode

        public void setSWOfflineMode(bool swOfflineMode)
        {
            // Only stores the flag in the backing field; nothing else happens when it changes.
            this.IsSWOfflineMode = swOfflineMode;
        }

        /// <summary>
        /// Concatenates the Windows user name with a machine-specific name and hashes the result,
        /// so the same user on a different machine gets a different id.
        /// </summary>
        string getMachineId(string windowsUserName)
        {
            string uniqueKey = MiscUtils.GetUniqueName();
            return MiscUtils.GetStringHash(windowsUserName + uniqueKey);
        }

        // Is Current machine Id valid.. Used by native apps for checking expired access tokens
        private bool isMachineIdValid(string idIn, string windowsUserName)
        {
            // The comparison is ordinal, so a stored id matches only if it was produced for the
            // same user name on the same machine.
            string machineId = getMachineId(windowsUserName);
            if (machineId.Equals(idIn))
                return true;
            return false;
        }

        // Encode-Decode helpers//
        private object getDecodedJWTPayload(string token)
        {
            // Stays null when the token does not have exactly three dot-separated parts.
            object jsonObj=null;
            // Split and decode the header, payload and signature
            String[] split = token.Split('.');
            if (split.Length == 3)
            {
                String base64EncodedPayload = split[1];
                // Converts the base64url alphabet used by JWT segments to standard base64 before
                // decoding.
                base64EncodedPayload = base64EncodedPayload.Replace('-', '+').Replace('_', '/');

                // Base64 input must be a multiple of 4 characters long. For example, a
                // 10-character payload has remainder 2 and gets "==" appended.
                var rem = base64EncodedPayload.Length % 4;
                if (rem > 0)
                    base64EncodedPayload += new string('=', 4 - rem);

               String decodedJWTPayload = Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedPayload));
                try
                {
                    // For a JSON object, JavaScriptSerializer returns a Dictionary<string,
                    // object>. The callers index into that dictionary for exp, and the logger
                    // iterates over its entries.
                    jsonObj = new JavaScriptSerializer().DeserializeObject(decodedJWTPayload.ToString());
                }
                catch (ArgumentException)
                {
                    DevLog.WriteLine("Invalid Token recieved", true);
                    return null;
                }
            }
            return jsonObj;
        }

        // Read File containing currently logged in User Details 
        public string getUserDetailsFileName(string windowsUserName)
        {
            // Always returns the same file under the local application data folder and creates the
            // folder on every call; Directory.CreateDirectory does nothing if it already exists.
            string filePath = null;
            string myAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var credentialsDir = myAppData + "\\SolidWorks\\Credentials";
            Directory.CreateDirectory(credentialsDir);
            filePath = credentialsDir + "\\ud.xml";

            return filePath;

        }

        /// <summary>
        /// Writes one "key - value" line per claim to the log and expects the dictionary form
        /// returned by getDecodedJWTPayload.
        /// </summary>
        private void writeJWTDecodedPayloadToLog(object jwDecodedtoken)
        {
            if (jwDecodedtoken != null)
            {
                dynamic obj = jwDecodedtoken;

                StringBuilder text = new StringBuilder();

                foreach (KeyValuePair<string, object> property in obj)
                {
                    text.AppendFormat("{0} -  {1}{2}", property.Key.ToString(), property.Value.ToString(), Environment.NewLine);

                }
                DevLog.WriteLine(text.ToString(), true);
            }

        }

        /// <summary>
        /// Does nothing unless a session exists and its machine id matches this user and machine.
        /// On success it changes AccessToken on the passed-in session object and saves that object
        /// to the user details file.
        /// </summary>
        private void refreshAccessToken(ref userSessionData currUserData, string windowsUserName)
        {
            // The machine id and the current access token travel in the query string, while the
            // refresh token is sent as the request body.
            if (currUserData != null && isMachineIdValid(currUserData.m_machineId, windowsUserName))
            {
                //Generate refresh token access url to make request to
                string refreshTokenServerURL = currUserData.IdpUrl + "/nidp/app?id=dtsso&op=refresh&mid=" + currUserData.MachineId + "&token=" + currUserData.AccessToken;


                // Stays null when GetResponse throws a WebException. For HttpWebRequest that
                // includes non-success HTTP statuses, so those cases end at the null check below.
                WebResponse webResponse = null;
                string logMessage = "";
                
                // Specify the security protocol explicityly,
                // to prevent "Could not establish a secure channel for SSL/TLS error
                ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);

                try
                {
                    // Exceptions other than WebException raised in this block are not caught here
                    // and propagate to the caller.
                    HttpWebRequest accessRequest = (HttpWebRequest)WebRequest.Create(refreshTokenServerURL);

                    string passportServer = LoginUtils.getPassportURL();

                    // Proxy credentials are looked up per passport server and applied only when
                    // the request has a proxy.
                    if (accessRequest.Proxy != null)
                        accessRequest.Proxy.Credentials = new NetworkCredential(SWHttpService.GetProxyUsername(passportServer), SWHttpService.GetProxyPassword(passportServer));

                    accessRequest.ContentType = "application/json;charset=UTF-8";

                    accessRequest.Method = "POST";
                    accessRequest.KeepAlive = true;
                    accessRequest.Accept = "application/json, text/plain, text/javascript, */*; q=0.01";

                    accessRequest.Headers["Accept-Encoding"] = "gzip, deflate";
                    accessRequest.Headers["Accept-Language"] = "en-US,en;q=0.8";

                    string data = "";
                    // The body is the raw refresh token string, not a JSON document, despite the
                    // JSON content type.
                    using (var streamWriter = new StreamWriter(accessRequest.GetRequestStream()))
                    {
                        streamWriter.Write(currUserData.RefreshToken);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }

                    logMessage = "Requesting New Access Token from: " + currUserData.IdpUrl + "/nidp/app?id=dtsso&op=refresh";
                    DevLog.WriteLine(logMessage, true);
                    logMessage = "Request payload data: " + data;
                    DevLog.WriteLine(logMessage, true);

                    // The log lines above record only the endpoint and the local data variable, so
                    // neither token appears in the log.
                    webResponse = accessRequest.GetResponse();
                }
                catch (WebException we)
                {
                    logMessage = "WebException encountered: " + we.Message;
                    DevLog.WriteLine(logMessage, true);

                }

                // A failed request leaves the session and the file unchanged, and the caller keeps
                // using the old token.
                if (webResponse == null)
                {
                    DevLog.WriteLine("Unable to refresh access token: no response from server", true);
                    return;
                }

                // Deserialize and check for the response
                string resp = "";
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    resp = streamReader.ReadToEnd();
                }
                logMessage = "AcessToken-Refresh Response from server received, length: " + resp.Length;
                DevLog.WriteLine(logMessage, true);

                // The reply is read as a dictionary, and only a status equal to "success" is
                // accepted.
                dynamic refreshReply = new JavaScriptSerializer().DeserializeObject(resp);

                if (refreshReply["status"] == "success")
                {
                    // Because the object is shared with the caller, the caller sees the new token
                    // right away, without reading it again.
                    currUserData.AccessToken = refreshReply["access_token"];
                    // Overwrites the user details file with the updated session, so later reads
                    // return the refreshed token.
                    XmlSerialization.WriteToXmlFile<userSessionData>(this.getUserDetailsFileName(windowsUserName), currUserData, false);
                    logMessage = "AccessToken Refreshed!! New Assertions from server: ";
                    DevLog.WriteLine(logMessage, true);
                    writeJWTDecodedPayloadToLog(getDecodedJWTPayload(currUserData.AccessToken));
                }
                else
                {
                    DevLog.WriteLine("Unable to refresh access token: Authentication error", true);
                }
            }
            else
                DevLog.WriteLine("Attempted accesstoken-refresh: no user currently logged in", true);

        }

        // Return the Formatted access url to native solidworks to make web-api requests
        public string formatAccessUrl(String destUrl)
        {
            // Returns destUrl unchanged when no session exists or the machine id does not match.
            string windowsUserName = System.Environment.UserName;

            DevLog.WriteLine("Formatted accessUrl requested for :" + destUrl, true);

            string accessHelperUrl = destUrl;
            // Read through getLoggedInUser, so the lock is held only for the read itself and not
            // for the refresh below.
            userSessionData currUserData = this.getLoggedInUser();
            // check user is logged in and machineId is valid

            if (currUserData != null && isMachineIdValid(currUserData.m_machineId, windowsUserName))
            {
                // A refresh is attempted whenever the payload decodes, without checking expiry,
                // unlike getAccessToken.
                var jsonObj = getDecodedJWTPayload(currUserData.AccessToken);
                if (jsonObj != null)
                {
                    // The token placed in the URL below is the refreshed one if the refresh
                    // succeeded, and the old one otherwise.
                    refreshAccessToken(ref currUserData, windowsUserName);

                }

                // The destination is URL encoded, so its own query string stays part of the target.
                accessHelperUrl = currUserData.IdpUrl + "/nidp/app?id=dtsso&mid=" + currUserData.MachineId + "&token=" + currUserData.AccessToken + "&target=" + Uri.EscapeDataString(destUrl);

            }

            DevLog.WriteLine("Formatted access url returned for: " + destUrl, true);
            return accessHelperUrl;
        }

        /// <summary>
        /// Returns false once the current Unix time in seconds has reached the exp claim. For
        /// example, at second 1000 an exp of 1000 counts as expired, while an exp of 1001 is still
        /// valid.
        /// </summary>
        private bool accessTokenValid(dynamic accessTokenPayload)
        {
            DateTime utcNow = DateTime.UtcNow;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Despite its name, this value holds the current time in whole seconds since 1970 UTC,
            // not the expiry.
            Int64 expiryEpoch = Convert.ToInt64((utcNow - epoch).TotalSeconds);

            var expVal = accessTokenPayload["exp"];
            if (expiryEpoch >= expVal)
                return false;

            return true;

        }

        // Return the access Token to native solidworks to make web-api requests
        public string getAccessToken()
        {
            // Returns an empty string when there is no session, the machine id does not match, or
            // an exception is thrown. A payload without an exp claim throws in the check below and
            // ends up in that last case.
            string windowsUserName = System.Environment.UserName;

            DevLog.WriteLine("LoginClient:getAccessToken():-", true);

            string accessToken = string.Empty;
            try
            {
                userSessionData currUserData = this.getLoggedInUser();
                // check user is logged in and machineId is valid

                if (currUserData != null && isMachineIdValid(currUserData.m_machineId, windowsUserName))
                {
                    // A token that is not a three-part JWT is returned as it is, without an expiry
                    // check.
                    var jsonObj = getDecodedJWTPayload(currUserData.AccessToken);
                    if (jsonObj != null)
                    {
                        // A refresh is requested only when the token has expired. If the refresh
                        // fails, the expired token is still returned.
                        if (!accessTokenValid(jsonObj))
                        {
                            DevLog.WriteLine(" refreshAccessToken ", true);
                            refreshAccessToken(ref currUserData, windowsUserName);
                        }
                    }

                    accessToken = currUserData.AccessToken;
                }
            }
            catch (System.Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            return accessToken;
        }

        #region solidworks native integration members

        // SWAppBar Callback Message function that is called from native SOLIDWORKS 
        public string getLoginData()
        {
            // Follows the same early exits as login but never shows a dialog. It returns explicit
            // error text on failure instead of an empty string, so native callers can tell an
            // error apart from no session.
            userSessionData resp = new userSessionData();

            string respStr = string.Empty;
            try
            {
                if (SWHttpService.isSWLoginDisabled())
                {
                    DevLog.WriteLine("SW Login is disabled.", true);
                    return respStr;
                }

                DevLog.WriteLine("\n\n login() Call #isAuthenticationServerReachable# ", true);

                if (!isAuthenticationServerReachable())
                {
                    DevLog.WriteLine("Authentication server is not reachable.", true);
                    return respStr;
                }

                // Held only for the session read and its serialization.
                lock (notificationLock)
                {
                    // This read does not download the avatar.
                    resp = this.getLoggedInUser(downloadAvatar: false);
                    if (resp != null)
                    {
                        respStr = JsonConvert.SerializeObject(resp);
                        // Serialization failures are reported with their own error string,
                        // separate from the empty string used for no session.
                        if (string.IsNullOrEmpty(respStr))
                        {
                            DevLog.WriteLine("Failed to serialize user data.", true);
                            return "Error: Failed to serialize user data";
                        }
                    }
                    else
                    {
                        DevLog.WriteLine("No logged-in user data found.", true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure here, including in the disabled or reachability checks, is logged
                // and returned as a fixed error message.
                DevLog.WriteExceptionInfo(e);
                return "Error retrieving login data";
            }

            return respStr;
        }
        #endregion
    }
}
