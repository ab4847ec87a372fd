/*
 * Signs a user in and out against an identity server and builds the session object the client
 * keeps for the signed-in user. A login posts the credentials, with a per-user machine id, to the
 * identity provider. It can copy the CASTGC cookie from the reply into the shared server info in
 * LoginUtils, and then reads the user's profile from /api/authenticated/user/me with whatever CAS
 * cookie LoginUtils returns. The profile readers parse into the shared static
 * LoginUtils.m_api_authenticated_user_me_Response and copy names and ids into a new
 * userSessionData; a reply that is not JSON wipes the stored CAS cookies and that static. The
 * profile, ticket and passport-logout requests go through ServerAPI.sendWEBrequest with a
 * ServerInfo built from LoginUtils, while the login and the identity-provider logout use
 * HttpWebRequest directly.
 */
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System;
using zenteVia.Utils;
using Newtonsoft.Json;

namespace zenteVia.Client
{
    /// <summary>
    /// Public, because XmlSerializer writes the session file only for a public type.
    /// </summary>
    public class userSessionData
    {
        /// <summary>
        /// Only the constructor writes this in the code shown, so it stays an empty string.
        /// </summary>
        public string m_statusDescription;
        public string m_username;
        public string m_firstname;
        public string m_lastname;
        public string m_rowId;
        public string m_aliasName;
        /// <summary>
        /// Set to true only by the two profile readers after a profile was parsed; a session
        /// returned by doUserLoginWebReq keeps it false.
        /// </summary>
        public bool m_isLoggedIn;
        /// <summary>
        /// Separate storage from the private machineId behind MachineId: writing one leaves the
        /// other unchanged, and userLogout builds its URL from MachineId, not from this field.
        /// </summary>
        public string m_machineId;

        /// <summary>
        /// These private fields are reached only through the public properties below, which is how
        /// XmlSerializer, which writes public fields and public read/write properties, gets them
        /// into the session file.
        /// </summary>
        string accessToken;
        string refreshToken;
        string machineId;
        string idpUrl;
        string cookiedomain;

        /// <summary>
        /// Gives every string member an empty value rather than null, so a fresh session has
        /// AccessToken and RefreshToken equal to "", and callers can concatenate or compare them
        /// without null checks.
        /// </summary>
        public userSessionData()
        {
            m_statusDescription = string.Empty;
            m_username = string.Empty;
            m_firstname = string.Empty;
            m_lastname = string.Empty;
            m_rowId = string.Empty;
            m_aliasName = string.Empty;
            m_isLoggedIn = false;
        accessToken = string.Empty;
        machineId = string.Empty;
        idpUrl = string.Empty;
        cookiedomain = string.Empty;
           
            RefreshToken = string.Empty;
            m_machineId = string.Empty;
        }
        public string AccessToken
        {
        get
        {
            return accessToken;
        }
        set
        {
            accessToken = value;
        }
        }
        public string RefreshToken
        {
            get
            {
                return refreshToken;
            }
            set
            {
                refreshToken = value;
            }
        }
        public string MachineId
        {
        get
        {
            return machineId;
        }
        set
        {
            machineId = value;
        }
        }
        public string IdpUrl
        {
            get
            {
                return idpUrl;
            }
            set
            {
                idpUrl = value;
            }
        }
        public string Cookiedomain
        {
            get
            {
                return cookiedomain;
            }
            set
            {
                cookiedomain = value;
            }
        }

    }
    /// <summary>
    /// Holds no instance fields; the methods that talk to a server read the passport URL, and most
    /// also read the tenant and CAS cookie, from LoginUtils at call time, so results follow
    /// whatever LoginUtils holds at that moment.
    /// </summary>
    class LoginCore
    {
        /// <summary>
        /// Concatenates the Windows user name with MiscUtils.GetUniqueName() and hashes the result
        /// with MiscUtils.GetStringHash, so repeat calls give the same id whenever both helpers
        /// return the same values.
        /// </summary>
        string getMachineId(string windowsUserName)
        {
            string uniqueKey = MiscUtils.GetUniqueName();
            return MiscUtils.GetStringHash(windowsUserName + uniqueKey);
        }
        /// <summary>
        /// Recomputes the id and compares with string.Equals, which is ordinal and case-sensitive,
        /// so an id that differs only in letter case is rejected, and a null idIn gives false.
        /// </summary>
        bool isMachineIdValid(string idIn, string windowsUserName)
        {
            string machineId = getMachineId(windowsUserName);
            if(machineId.Equals(idIn))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decodes the middle part of a three-part JWT without checking its signature and returns
        /// what JavaScriptSerializer makes of the JSON, a Dictionary&lt;string, object&gt; for a
        /// JSON object. A token that does not split into exactly three parts returns null.
        /// </summary>
        internal static object getDecodedJWTPayload(string token)
        {
            object obj = null;
            string[] sArray = token.Split('.');
            if (sArray.Length == 3)
            {
                string jwtpayload = sArray[1];

                // Turns base64url into standard base64 by mapping '-' to '+' and '_' to '/'.
                jwtpayload = jwtpayload.Replace('-', '+').Replace('_', '/');
                // Restores the padding that base64url drops: a 22-character payload has 22 % 4 =
                // 2, so two '=' are appended to reach 24; a remainder of 0 adds nothing.
                var mod4 = jwtpayload.Length % 4;
                if (mod4 > 0)
                {
                    jwtpayload += new string('=', 4 - mod4);
                }
                // Convert.FromBase64String runs outside the try, so a malformed payload throws
                // FormatException to the caller instead of returning null.
                string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(jwtpayload));
                try
                {
                    // Only ArgumentException, which JavaScriptSerializer throws for invalid JSON,
                    // is caught and turned into a null result.
                    var deserializer = new JavaScriptSerializer();
                    obj = deserializer.DeserializeObject(json.ToString());
                }
                catch (ArgumentException ex)
                {
                    DevLog.WriteExceptionInfo(ex);
                    return null;
                }
            }
            return obj;
        }

        /// <summary>
        /// Returns null when the request throws, the response cannot be read, or the status is
        /// anything but "success"; on success it returns an empty session object with no tokens
        /// filled in, and with persistSession keeps the reply's CASTGC ticket where the login
        /// window leaves its ticket.
        /// </summary>
        public userSessionData doUserLoginWebReq(string userName, string password, string loginUrl,string genMachineID, bool persistSession = false)
        {
            string idpUrl = loginUrl;
            string dbgMsg = "";
            userSessionData loginData = null;
            HttpWebRequest req = null;
            WebResponse ret = null;
            // Used only to look up proxy credentials below; the login itself goes to loginUrl.
            string passportURL = LoginUtils.getPassportURL();

            // ServicePointManager.SecurityProtocol is process-wide, so this limits every later
            // HTTPS connection in the process to TLS 1.1 or 1.2, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // loginUrl is followed by the fixed path and query; a machine id of "abc" ends the
            // query with mid=abc, inserted without URL encoding.
            string loginURL = idpUrl + "/nidp/app?id=dtsso&op=login&mid=" + genMachineID;
            try
            {
                req = (HttpWebRequest)HttpWebRequest.Create(loginURL);
                // When a proxy is in effect, its credentials come from SWHttpService for the
                // passport URL, even though the request goes to the identity provider.
                if (req.Proxy != null)
                {
                    req.Proxy.Credentials = new NetworkCredential(SWHttpService.GetProxyUsername(passportURL), SWHttpService.GetProxyPassword(passportURL));
                }
                // HttpWebResponse.Cookies is filled only when a CookieContainer is set, and the
                // CASTGC lookup in the success branch relies on that.
                req.CookieContainer = new CookieContainer();
                req.ContentType = "application/json;charset=UTF-8";
                req.Method = "POST";
                req.KeepAlive = true;
                req.Accept = "application/json, text/plain, text/javascript, */*; q=0.01";
                req.Headers["Accept-Encoding"] = "gzip, deflate";
                req.Headers["Accept-Language"] = "en-US,en;q=0.8";
                using (StreamWriter streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    // The body is the JavaScriptSerializer JSON of a Pair holding the user name
                    // and then the password; the JSON property names are those of Pair.
                    var _requestData = new Pair<string, string>(userName, password);

                    string json = new JavaScriptSerializer().Serialize(_requestData);

                    streamWriter.Write(json);

                    streamWriter.Flush();
                    streamWriter.Close();
                }
                // The password is masked in the log, but the user name and URL are written in
                // clear.
                dbgMsg = "Sending login request: loginURL=" + loginURL + "\nusername=" + userName + ", password=*********";
                 DevLog.WriteLine(dbgMsg, true);


               
                    // GetResponse throws WebException for HTTP error statuses as well as for
                    // network failures, so both end in the catch blocks and leave ret null.
                    ret = req.GetResponse();


            }
             catch (WebException webEx)
            {
                dbgMsg = "WebException encountered: " + webEx.Message;
                 DevLog.WriteExceptionInfo(webEx);
                
            }
            catch (NullReferenceException nullEx)
            {
                dbgMsg = "NullReferenceException encountered: " + nullEx.Message;
                 DevLog.WriteExceptionInfo(nullEx);
            
            }
            catch (UriFormatException urlEx)
            {
                dbgMsg = "Invalid Login Url entered";
                  DevLog.WriteExceptionInfo(urlEx);
                  
                
            }
            catch (Exception ex)
            {
                 DevLog.WriteExceptionInfo(ex);
            }

            // Reached with ret null after any caught exception, so every failure to send or
            // receive ends here with a null result.
            if (ret == null)
            {
                return loginData;
            }

            string str = "";
            dynamic dictObj = null;
            // The response object itself stays in use after this read, because the success branch
            // takes its cookies.
            using (StreamReader readStream = new StreamReader(ret.GetResponseStream()))
            {
                str = readStream.ReadToEnd();                
            }

            try
            {
                // For a JSON object this yields a Dictionary<string, object>; on a parse failure
                // dictObj stays null and the status check below yields no session.
                dictObj = new JavaScriptSerializer().DeserializeObject(str);
            }
            catch (ArgumentNullException ex)
            {
                dbgMsg = "Login Failed!! Exception: " + ex.Message;
                dbgMsg = "Server returned: \n" + str;
                 DevLog.WriteExceptionInfo(ex);
            }
            catch (ArgumentException ex)
            {
                dbgMsg = "Login Failed!! Exception: " + ex.Message;
                dbgMsg = "Server returned: \n" + str;
               DevLog.WriteExceptionInfo(ex);
            }
            catch (InvalidOperationException ex)
            {
                dbgMsg = "Login Failed!! Exception: " + ex.Message;
                dbgMsg = "Server returned: \n" + str;
                 DevLog.WriteExceptionInfo(ex);
            }

            // The full reply is logged whether or not it parsed.
            DevLog.WriteLine("Raw Response Data: " + str);

            string retVal;


            // A reply that is not a JSON object with a "status" string leaves retVal null, so
            // loginData stays null. Only the exact lowercase strings "success" and "error" are
            // recognised; any other status leaves loginData null.
            object status = null;
            if (dictObj is System.Collections.Generic.Dictionary<string, object> reply)
                reply.TryGetValue("status", out status);
            retVal = status as string;
            if (retVal == "success")
            {
                
                    loginData = new userSessionData();
                    // persistSession decides whether the cookie value is copied into
                    // LoginUtils.m_DSServerInfo.CASCookie. Contains matches any cookie whose name
                    // includes CASTGC, and when several match, the last one wins.
                    if (persistSession)
                        foreach (Cookie cookie in ((HttpWebResponse)ret).Cookies)
                            if (cookie.Name.Contains("CASTGC"))
                                LoginUtils.m_DSServerInfo.CASCookie = cookie.Value;
            }
            else if (retVal == "error")
            {
                // An error status is only logged; loginData stays null.
                DevLog.WriteLine("error");
                
            }

            // The constructor sets AccessToken to an empty string, so this holds for every session
            // created above, and only a fixed line is logged.
            if (loginData != null && loginData.AccessToken != null)
            {
                dbgMsg = "Assertions from server: ";
                DevLog.WriteLine(dbgMsg);
            }

            return loginData;
        }
        /// <summary>
        /// Looks for an existing session first, using Environment.UserName rather than
        /// windowsUserName, and posts credentials only when that lookup returns null. The web login
        /// result is only logged: the caller always gets a second profile read, so a successful web
        /// login still returns null if that read finds no usable cookie.
        /// </summary>
        public userSessionData doUserLogin(string userName, string password, string windowsUserName, string loginUrl,bool persistSession = true)
        {
            userSessionData loggedInUser = getCurrentlyLoggedInUser(Environment.UserName,true);
            string machineId;

            if (loggedInUser == null)
            {
                // The machine id sent to the identity provider is derived from the windowsUserName
                // parameter.
                machineId = getMachineId(windowsUserName);


                loggedInUser = doUserLoginWebReq(userName, password, loginUrl, machineId, persistSession);

                if (loggedInUser != null)
                {
                    DevLog.WriteLine("Login Successful!!");
                }
                else
                {
                    DevLog.WriteLine("Login Failed!!");
                }
            }

            // getCurrentlyLoggedInUser does not read windowsUserName; the user returned depends on
            // the CAS cookie LoginUtils.getCASCookie gives at this point, and the avatar handling
            // runs because downloadAvatar defaults to true.
            return getCurrentlyLoggedInUser(windowsUserName);

        }
        /// <summary>
        /// Sends the same profile request as getCurrentlyLoggedInUser, but never reads
        /// windowsUserName, leaves RefreshToken at the constructor's empty string, and saves the
        /// avatar synchronously whenever UserAvatarUpdated is false, without checking a cached file
        /// or setting the flag. It returns null when no cookie is stored or any exception is
        /// thrown.
        /// </summary>
        userSessionData getLoggedinUserData(string windowsUserName)
        {
            userSessionData retVal = null;
            DevLog.WriteLine("\n\n getLoggedinUserData()=>", true);
            string passportURL = LoginUtils.getPassportURL();
            string casCookie = LoginUtils.getCASCookie();
            string TenantID = LoginUtils.getTenantId();
            // An empty or null cookie means there is no stored session, so no request is made and
            // the shared profile static is left as it is.
            if (string.IsNullOrEmpty(casCookie))
            {
                DevLog.WriteLine("casCookie Empty doing return", true);
                return retVal;

            }
            try
            {
                string serverResponse = "";
                string queryString = "/api/authenticated/user/me";
                bool isRedirectURLReceived = false;
                string mediaType = string.Empty;
                // Cluster and subcluster come from the shared m_DSServerInfo; the URL, cookie and
                // tenant come from the values read above.
                ServerInfo serverInfo = new ServerInfo()
                {
                    PassportUrl = passportURL,
                    CASCookie = casCookie,
                    Tenant = TenantID,
                    Cluster = LoginUtils.m_DSServerInfo.Cluster,
                    SubCluster = LoginUtils.m_DSServerInfo.SubCluster
                };
                serverResponse = ServerAPI.sendWEBrequest(queryString, serverInfo, out isRedirectURLReceived, out mediaType);
                // A profile is accepted only from a non-empty body whose media type string equals
                // application/json exactly; a media type with anything added, such as a charset,
                // takes the else branch.
                if ((!string.IsNullOrEmpty(serverResponse) && (!string.IsNullOrEmpty(mediaType)) && (mediaType == "application/json")))
                {
                    // The parsed profile is kept in a shared static, which the check further down
                    // reads.
                    LoginUtils.m_api_authenticated_user_me_Response = JsonConvert.DeserializeObject<api_authenticated_user_me_Response>(serverResponse);

                    // JsonConvert returns null for a JSON null body; malformed JSON throws instead
                    // and is caught at the end, so the static keeps its earlier value while the
                    // method returns null.
                    if (LoginUtils.m_api_authenticated_user_me_Response == null)
                    {
                        DevLog.WriteLine("\n Fail to JsonConvert.DeserializeObject ", true);
                    }
                }
                else
                {
                    DevLog.WriteLine("\n *** serverResponse Empty:Not json , mediaType " + mediaType, true);
                    
                    // This logs the user id from a profile read on an earlier call, if any,
                    // because the static is cleared only below.
                    DevLog.WriteLine("UserNameId: " + LoginUtils.m_api_authenticated_user_me_Response?.fields.user_uuid, true);
                    // A response that is not JSON is treated as an expired session, so every
                    // stored cookie for this server is cleared, and so is the profile read before.
                    RegUtils.clearAllCAScookieInRegistry(LoginUtils.m_DSServerInfo);
                    LoginUtils.m_api_authenticated_user_me_Response = null;
                }

                if (LoginUtils.m_api_authenticated_user_me_Response != null )
                {

                    // If the parsed profile has no fields object, these reads throw
                    // NullReferenceException, and the outer catch turns that into a null result.
                    retVal = new userSessionData();
                    retVal.m_firstname = LoginUtils.m_api_authenticated_user_me_Response.fields.firstName;
                    retVal.m_lastname = LoginUtils.m_api_authenticated_user_me_Response.fields.lastName;
                    retVal.m_aliasName = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                    retVal.m_username = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                    // m_rowId prefers user_uuid and falls back to the username when the uuid is
                    // null or empty.
                    if (string.IsNullOrEmpty(LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid))
                    {
                        retVal.m_rowId = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                        DevLog.WriteLine("set m_rowId to username: " + LoginUtils.m_api_authenticated_user_me_Response.fields.username, true);
                    }
                    else
                    {
                        retVal.m_rowId = LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid;
                        DevLog.WriteLine("set m_rowId to user_uuid: " + LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid, true);
                    }
                    string platform;
                    // Cookiedomain gets one of two fixed strings depending on
                    // SWHttpService.isPlatFormSupported; the platform name it returns through
                    // platform is not used.
                    if (SWHttpService.isPlatFormSupported(out platform))
                    {
                        retVal.Cookiedomain = "passport.example";
                    }
                    else
                    {
                        retVal.Cookiedomain = "fendelorLogout";
                    }
                    retVal.m_isLoggedIn = true;

                    // The proxy credentials are fetched only to pass to the avatar download.
                    string proxyUsernameIn = SWHttpService.GetProxyUsername(passportURL);
                    string proxyPasswordIn = SWHttpService.GetProxyPassword(passportURL);

                    // Runs on the calling thread and leaves UserAvatarUpdated false, so each call
                    // repeats the download until something else sets the flag.
                    if (!LoginUtils.m_DSServerInfo.UserAvatarUpdated)
                    {
                        SWHttpService.SaveUserAvatarImage(LoginUtils.m_api_authenticated_user_me_Response.fields.username, passportURL, casCookie, proxyUsernameIn, proxyPasswordIn, TenantID);
                    }
                }

                return retVal;

            }
            catch (Exception ex)
            {
                retVal = null;
                DevLog.WriteExceptionInfo(ex);

            }
            return retVal;
        }
        /// <summary>
        /// Returns null when no cookie is stored, the request throws, the reply is not JSON, or no
        /// profile has ever been parsed; otherwise returns a session marked logged in with
        /// RefreshToken set to an empty string.
        /// </summary>
        public userSessionData getCurrentlyLoggedInUser(string windowsUserName,bool downloadAvatar=true)
        {
            DevLog.WriteLine("\n\n getCurrentlyLoggedInUser()=>",true);
            userSessionData retVal = null;

            string passportURL = LoginUtils.getPassportURL();
            string casCookie = LoginUtils.getCASCookie();
            string TenantID = LoginUtils.getTenantId();

            // Returns before any request, so neither the stored cookies nor the shared profile
            // static are touched.
            if(string.IsNullOrEmpty(casCookie))
            {
                DevLog.WriteLine("casCookie Empty doing return");
                return retVal;

            }

            try
            {
                string serverResponse = "";
                string queryString = "/api/authenticated/user/me";
                bool isRedirectURLReceived = false;
                string mediaType = string.Empty;
                ServerInfo serverInfo = new ServerInfo()
                {
                    PassportUrl = passportURL,
                    CASCookie = casCookie,
                    Tenant = TenantID,
                    Cluster = LoginUtils.m_DSServerInfo.Cluster,
                    SubCluster = LoginUtils.m_DSServerInfo.SubCluster
                };
                serverResponse = ServerAPI.sendWEBrequest(queryString, serverInfo, out isRedirectURLReceived, out mediaType);
                // An empty body or any media type other than exactly application/json goes to the
                // else branch and is treated as a lost session.
                if ((!string.IsNullOrEmpty(serverResponse) && (!string.IsNullOrEmpty(mediaType)) && (mediaType == "application/json")))
                {
                    // Overwrites the shared static that getLoggedinUserData and the avatar thread
                    // below also read.
                    LoginUtils.m_api_authenticated_user_me_Response = JsonConvert.DeserializeObject<api_authenticated_user_me_Response>(serverResponse);

                    if (LoginUtils.m_api_authenticated_user_me_Response != null)
                    {
                        var UserNameId = LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid;
                        DevLog.WriteLine("UserNameId: " + UserNameId, true);
                    }
                    else
                    {
                        DevLog.WriteLine("\n Fail to JsonConvert.DeserializeObject ", true);
                    }
                }
                else
                {
                    DevLog.WriteLine("\n *** serverResponse Not json, mediaType : " + mediaType, true);
                    // A response that is not JSON is taken to mean the cookie no longer works, so
                    // every stored cookie for this server is removed, and so is the profile read
                    // before.
                    RegUtils.clearAllCAScookieInRegistry(LoginUtils.m_DSServerInfo);
                    LoginUtils.m_api_authenticated_user_me_Response = null;
                }

                // This tests the shared static, which holds the profile parsed by this call, or
                // null.
                if (LoginUtils.m_api_authenticated_user_me_Response != null)
                {

                    retVal = new userSessionData();
                    retVal.m_firstname = LoginUtils.m_api_authenticated_user_me_Response.fields.firstName;
                    retVal.m_lastname = LoginUtils.m_api_authenticated_user_me_Response.fields.lastName;
                    retVal.m_aliasName = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                    retVal.m_username = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                    if (string.IsNullOrEmpty(LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid))
                    {
                        retVal.m_rowId = LoginUtils.m_api_authenticated_user_me_Response.fields.username;
                        DevLog.WriteLine("set m_rowId to username: " + LoginUtils.m_api_authenticated_user_me_Response.fields.username, true);
                    }
                    else
                    {
                        retVal.m_rowId = LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid;
                        DevLog.WriteLine("set m_rowId to user_uuid: " + LoginUtils.m_api_authenticated_user_me_Response.fields.user_uuid, true);
                    }
                    // userLogout posts RefreshToken as its body, and IdpUrl is left empty here, so
                    // userLogout given this session returns without sending anything.
                    retVal.RefreshToken = "";
                    string platform;
                    if(SWHttpService.isPlatFormSupported(out platform))
                    {
                        retVal.Cookiedomain = "passport.example";
                    }
                    else
                    {
                        retVal.Cookiedomain = "fendelorLogout";
                    }
                    retVal.m_isLoggedIn=true;
                    string proxyUsernameIn = SWHttpService.GetProxyUsername(passportURL);
                    string proxyPasswordIn = SWHttpService.GetProxyPassword(passportURL);

                    // Avatars are handled only when downloadAvatar is true and the product is not
                    // SW_DESKTOP.
                    if (downloadAvatar && LoginUtils.ProductInfo.ProductCode != SWProductInfo.enProductCode.SW_DESKTOP)
                    {
                        // The cached file decides the path taken: when it is missing, the avatar
                        // is downloaded now and blocks; when it is present, it is refreshed in the
                        // background at most once, guarded by UserAvatarUpdated.
                        String dirPath = System.IO.Path.GetTempPath() + "\\UserAvatar\\myavatar.png";
                        if (!(System.IO.File.Exists(dirPath)))
                        {
                           SWHttpService.SaveUserAvatarImage(LoginUtils.m_api_authenticated_user_me_Response.fields.username, passportURL, casCookie, proxyUsernameIn, proxyPasswordIn, TenantID);
                        }
                        else
                        {
                           if (!LoginUtils.m_DSServerInfo.UserAvatarUpdated)
                            {

                                // The thread is not marked as background, so it can keep the
                                // process alive until the download ends. Its delegate reads the
                                // shared profile static when it runs, not when it is created, so
                                // it uses whatever profile is stored at that time.
                                System.Threading.Thread thd = new System.Threading.Thread(delegate () 
                                {
                                    SWHttpService.SaveUserAvatarImage(LoginUtils.m_api_authenticated_user_me_Response.fields.username, passportURL, casCookie, proxyUsernameIn, proxyPasswordIn, TenantID);

                                });
                                thd.Start();
                                // The flag is set right after Start, before the download finishes,
                                // so a later call starts no second refresh even if this one fails.
                                LoginUtils.m_DSServerInfo.UserAvatarUpdated = true;
                            }
                        }
                    }

                    // Profile values are logged in clear; only the proxy password is masked.
                    DevLog.WriteLine(" currUserData.m_firstname => " + retVal.m_firstname, true);
                    DevLog.WriteLine(" currUserData.m_lastname => " + retVal.m_lastname, true);
                    DevLog.WriteLine(" currUserData.m_aliasName => " + retVal.m_aliasName, true);
                    DevLog.WriteLine(" currUserData.m_username => " + retVal.m_username, true);
                    DevLog.WriteLine(" currUserData.m_rowId => " + retVal.m_rowId, true);
                    DevLog.WriteLine(" currUserData.RefreshToken => " + retVal.RefreshToken, true);
                    DevLog.WriteLine(" currUserData.Cookiedomain => " + retVal.Cookiedomain, true);
                    DevLog.WriteLine(" ProxyUserNameIn => " + proxyUsernameIn, true);
                    DevLog.WriteLine(" ProxyPasswordIn => " + (string.IsNullOrEmpty(proxyPasswordIn) ? "" : "*********"), true);

                }

                return retVal;

            }
            catch (Exception ex)
            {
                retVal = null;
                DevLog.WriteExceptionInfo(ex);

            }
            return retVal;
        }

       /// <summary>
       /// Asks the passport server for a login ticket for the current tenant. It returns an empty
       /// string when no cookie is stored, the reply is empty or has fewer than two lines, the
       /// status line is not success, or anything throws.
       /// </summary>
       internal string getLoginTkt(string spaceURLIn)
        {
            string retTicket = "";
            DevLog.WriteLine("\n\n getLoginTkt()=>", true);
            if (string.IsNullOrEmpty(spaceURLIn))
            {
                spaceURLIn = LoginUtils.getSpaceURL();
            }
            string passportURL = LoginUtils.getPassportURL();
            string casCookie = LoginUtils.getCASCookie();
            string TenantID = LoginUtils.getTenantId();

            if (string.IsNullOrEmpty(casCookie))
            {
                return retTicket;
            }
            try
            {
                string serverResponse = "";
                string mediaType = string.Empty;
                // TenantID is concatenated without URL encoding, and the reply is requested as
                // plain text.
                string queryString = "/ticket/get?tenant=" + TenantID + "&runasctx=preferred&accept=text/plain";
                bool isRedirectURLReceived = false;
                ServerInfo serverInfo = new ServerInfo()
                {
                    PassportUrl = passportURL,
                    CASCookie = casCookie,
                    Tenant = TenantID,
                    Cluster = LoginUtils.m_DSServerInfo.Cluster,
                    SubCluster = LoginUtils.m_DSServerInfo.SubCluster
                };
                serverResponse = ServerAPI.sendWEBrequest(queryString, serverInfo, out isRedirectURLReceived, out mediaType);
                if (!string.IsNullOrEmpty(serverResponse))
                {
                    // The reply is read as lines: the first holds the ticket after its first '=',
                    // and the second must equal status=success ignoring case. For example,
                    // "ticket=T-1\nstatus=success" gives "T-1", and any lines after the second are
                    // ignored.
                    string[] spaceTktArr = serverResponse.Split('\n');
                    if (spaceTktArr.Length >= 2)
                    {
                        string spaceRetTkt = spaceTktArr[0];
                        string StatusTxt = spaceTktArr[1];
                        // Splitting only on '\n' leaves any '\r' on each line; Trim later removes
                        // it from the ticket, but a status line that still ends in '\r' does not
                        // match here.
                        if (string.Compare(StatusTxt, "status=success", true) == 0)
                        {
                            // IndexOf returns -1 when there is no '=', and Substring(0) then keeps
                            // the whole first line as the ticket.
                            int pos = spaceRetTkt.IndexOf("=");
                            spaceRetTkt = spaceRetTkt.Substring(pos + 1);
                            spaceRetTkt = spaceRetTkt.Trim();
                            retTicket = spaceRetTkt;
                        }
                    }
                }
                else
                {
                    DevLog.WriteLine("\n *** serverResponse Empty: ", true);
                }
            }
            catch(Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            // The ticket is written to the log in clear.
            DevLog.WriteLine(" sretVal => " + retTicket, true);
            return retTicket;
        }

        /// <summary>
        /// Does nothing unless it gets a session with a non-empty IdpUrl. It posts RefreshToken to
        /// the identity provider's logout URL with the session's MachineId, and on a success status
        /// clears all stored CAS cookies; any failure is logged and the method returns without
        /// clearing.
        /// </summary>
        public void userLogout(userSessionData currUserData)
        {
            if (currUserData != null && !string.IsNullOrEmpty(currUserData.IdpUrl))
            {

                string LogoutUrl = currUserData.IdpUrl + "/nidp/app?id=dtsso&op=logout&mid=" + currUserData.MachineId;

                string dbgMsg = "";
                WebResponse ret = null;
                string passportURL = LoginUtils.getPassportURL();
                // This is the same process-wide TLS setting as in the login request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                try
                {
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(LogoutUrl);
                    if (req.Proxy != null)
                    {
                        req.Proxy.Credentials = new NetworkCredential(SWHttpService.GetProxyUsername(passportURL), SWHttpService.GetProxyPassword(passportURL));
                    }
                    req.ContentType = "application/json;charset=UTF-8";
                    req.Method = "POST";
                    req.KeepAlive = true;
                    req.Accept = "application/json, text/plain, text/javascript, */*; q=0.01";
                    req.Headers["Accept-Encoding"] = "gzip, deflate";
                    req.Headers["Accept-Language"] = "en-US,en;q=0.8";
                    using (StreamWriter streamWriter = new StreamWriter(req.GetRequestStream()))
                    {

                        // The body is the RefreshToken string written as is, with no JSON
                        // wrapping.
                        streamWriter.Write(currUserData.RefreshToken);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    dbgMsg = "Sending logout request to: " + LogoutUrl;
                    DevLog.WriteLine(dbgMsg,true);



                     ret = req.GetResponse();
                    
                }
                catch (WebException webEx)
                {
                     DevLog.WriteExceptionInfo(webEx);
                    
                    // Any failure while sending the request returns here, so the stored cookies
                    // stay in place.
                    return;
                }
                catch (NullReferenceException nullEx)
                {
                    DevLog.WriteExceptionInfo(nullEx);
                    return;
                }
                catch (Exception ex)
                {
                    DevLog.WriteExceptionInfo(ex);
                    
                    return;
                }
                try
                {
                    string str = "";
                    using (StreamReader readStream = new StreamReader(ret.GetResponseStream()))
                    {
                        str = readStream.ReadToEnd();
                    }

                    dbgMsg = "Logout Response: " + str;
                    DevLog.WriteLine(dbgMsg,true);


                    // If the reply is not a JSON object, lacks a status key, or has a non-string
                    // status, the lookup or the string conversion throws at run time, and the
                    // catch below logs it.
                    dynamic dictObj = new JavaScriptSerializer().DeserializeObject(str);
                    string retVal = dictObj["status"] ;
                    if(retVal == "success")
                    {
                       
                        // Assigning null changes only this method's parameter; the caller's
                        // session object is left as it was.
                        currUserData = null;
                        RegUtils.clearAllCAScookieInRegistry(LoginUtils.m_DSServerInfo);
                    }

                }
                catch (Exception ex)
                {
                    DevLog.WriteExceptionInfo(ex);

                }
            }
        }
        /// <summary>
        /// Sends /cas/logout to the passport server with the stored cookie, if there is one, and
        /// only logs the reply; it neither checks the result nor clears the stored cookie.
        /// </summary>
        public void PassportLogout()
        {
            DevLog.WriteLine("\n PassportLogout: ", true);
            string queryString = "/cas/logout";
            DevLog.WriteLine("\n querystr: " + queryString, true);
            bool isRedirectURLReceived = false;
            string mediaType = string.Empty;
            string passportURL = LoginUtils.getPassportURL();
            string TenantID = LoginUtils.getTenantId();
            string casCookie = LoginUtils.getCASCookie();
            string serverResponse = "";
            // With no cookie, no request is sent and an empty response is logged.
            if (!string.IsNullOrEmpty(casCookie))
            {
               
                ServerInfo serverInfo = new ServerInfo()
                {
                    PassportUrl = passportURL,
                    CASCookie = casCookie,
                    Tenant = TenantID,
                    Cluster = LoginUtils.m_DSServerInfo.Cluster,
                    SubCluster = LoginUtils.m_DSServerInfo.SubCluster
                };
                serverResponse = ServerAPI.sendWEBrequest(queryString, serverInfo, out isRedirectURLReceived, out mediaType);
            }
            DevLog.WriteLine("\n serverResponse: " + serverResponse, true);

        }

        /// <summary>
        /// Reads the profile once more and discards the result, then clears every stored CAS cookie
        /// for the shared server info. The read must come first because it needs the cookie, and it
        /// may also save the avatar; windowsUserName is only passed on, and getLoggedinUserData
        /// does not read it.
        /// </summary>
        internal void doUserLogOut(string windowsUserName)
        {
            getLoggedinUserData(windowsUserName);
            RegUtils.clearAllCAScookieInRegistry(LoginUtils.m_DSServerInfo);
        }


    }
}
