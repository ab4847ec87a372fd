/*
 * Exposes a COM-visible login object whose public methods each forward to a per-instance
 * LoginClient, the static LoginUtils helpers or the HBM helpers, and log the call through DevLog.
 * Most methods catch every exception, log it and return a default (empty string, null, false or an
 * error text) so failures do not reach the COM caller. The SW offline flag lives in this
 * instance's LoginClient; most URL, tenant and token getters read it first and return their
 * default without contacting anything while it is set. Server details such as the hub proxy port
 * sit in static LoginUtils state that all instances share, and the static constructor runs
 * LoginUtils setup before any member is used. getAccessToken falls back to getCASCookie, which may
 * prompt a login through userLogin and loop until a cookie arrives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;
using zenteVia.Client;
using Newtonsoft.Json;
using zenteVia.Utils;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace zenteVia
{
    /// <summary>
    /// COM clients create this type through the ProgId or the fixed CLSID given here;
    /// RegisterFunction reads the same Guid back to locate the class's registry key.
    /// </summary>
    [ComVisible(true)]
    [ProgId("LoginManager"), Guid("69EF7FA2-6705-47CF-AA78-2E4264D24EB3")]
    public class LoginManager : IBelnezoLoginInterface
    {

        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member
        /// (RegisterFunction included) is touched. If preSetupLM throws, the runtime raises
        /// TypeInitializationException and every later use of the type fails the same way.
        /// </summary>
        static LoginManager()
        {
            LoginUtils.preSetupLM();
        }

        [ComRegisterFunction()]
        public static void RegisterFunction( Type t)
        {
            Guid guid  = typeof( LoginManager ).GUID;
            string strGuid = guid.ToString();
            if (string.IsNullOrEmpty(strGuid))
                return;

            string strAssemblyVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Remove any registry entries for previsouly registered versions of this assembly.
            string strKey = "CLSID\\{" + strGuid + "}\\InprocServer32";
            // The key is opened writable because subtrees are deleted from it; a missing key comes
            // back null and the method returns with nothing pruned.
            using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey( strKey, true))
            {
                if( rk == null)
                    return;

                // The names are copied into an array before the loop, so deleting subtrees while
                // iterating does not disturb the enumeration.
                string[] astrEntries = rk.GetSubKeyNames();

                foreach(string strEntry in astrEntries)
                {
                    if( string.Compare( strEntry, strAssemblyVer, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        // The current entry is not of the version we are currently registering, 
                        // so remove that entry.
                        rk.DeleteSubKeyTree( strEntry);
                    }
                }
            }
        }

            
        /// <summary>
        /// Each LoginManager owns one LoginClient, created with the instance, and its
        /// IsSWOfflineMode is the flag every offline check here reads, so offline mode is per
        /// instance, unlike LoginUtils' static state.
        /// </summary>
        private LoginClient m_LoginClient = new LoginClient();

        /// <summary>
        /// Secrets go to the log only as their length: null or "" logs "(empty)", and a
        /// six-character token logs "(hidden, 6 chars)".
        /// </summary>
        private static string maskSecret(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "(empty)";
            return "(hidden, " + value.Length.ToString() + " chars)";
        }

        /// <summary>
        /// Returns LoginClient.login's result unchanged, or null if it throws; getCASCookie treats
        /// a null or empty result from here as "no session" and stops prompting.
        /// </summary>
        public string userLogin()
        {
          
            string userResJson=null;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call userLogin *****");
            try {
                userResJson = m_LoginClient.login();
            }
            catch (Exception e) {
                DevLog.WriteExceptionInfo(e);
            }
        
            return userResJson;
        }

        /// <summary>
        /// Both arguments go straight to LoginClient.verifyUser, so omitting them passes empty
        /// strings; the result is null if the call throws.
        /// </summary>
        public string verifyUser(string userNameIn = "", string passwordIn = "") {

            string userResJson = null;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call verifyUser *****");
            try
            {
                userResJson = m_LoginClient.verifyUser(userNameIn, passwordIn);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            return userResJson;
        }

        /// <summary>
        /// Nothing here is caught: malformed JSON raises Newtonsoft's exception to the caller, and
        /// input that deserializes to null makes the first field read throw. Each field is copied
        /// one-to-one, except that domainName comes from Cookiedomain.
        /// </summary>
        public IBelnezoLoginInfo getLoginInfo(string userResponseJsonIn)
        {
         
            belnezoLoginInfo loginInfo = new belnezoLoginInfo();

            loginInfoJsonString loginJson = JsonConvert.DeserializeObject<loginInfoJsonString>(userResponseJsonIn);
            loginInfo.userName = loginJson.m_username;
            loginInfo.firstName = loginJson.m_firstname;
            loginInfo.lastName = loginJson.m_lastname;
            loginInfo.rowID = loginJson.m_rowId;
            loginInfo.aliasName = loginJson.m_aliasName;
            loginInfo.domainName = loginJson.Cookiedomain;
            loginInfo.statusDescription = loginJson.m_statusDescription;
            loginInfo.isLoggedIn = loginJson.m_isLoggedIn;
            return loginInfo;
        }

        /// <summary>
        /// Calls the same LoginClient.login as userLogin; only the log line differs, so both return
        /// the same kind of result and null on an exception.
        /// </summary>
        public string getLoggedInUser()
        {
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getLoggedInUser ***** ");
            string userResJson = null;
            try
            {
                userResJson = m_LoginClient.login();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
           return userResJson;
        }

        /// <summary>
        /// false is returned both when Logout reports failure and when it throws.
        /// </summary>
        public bool logOutUser()
        {
            DevLog.WriteLine(" \n\n ***** LoginManager API Call logOutUser ***** ");
            bool loggedOut = false;
            try {
                loggedOut = m_LoginClient.Logout();
            }
            catch ( Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return loggedOut;
        }

        /// <summary>
        /// Offline returns "" without reaching LoginClient; online, any exception from
        /// getLoginTicket passes to the caller because there is no catch.
        /// </summary>
        public string getLoginTicket(string spaceurlIn)
        {
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getLoginTicket ***** ");
            if (isSWOfflineMode())
                return "";
            return m_LoginClient.getLoginTicket(spaceurlIn);
        }

        /// <summary>
        /// Offline gives string.Empty; online the result of LoginClient.formatAccessUrl is
        /// returned, and its exceptions are not caught here.
        /// </summary>
        public string formatAccessUrl(string targeturl)
        {
            string strFormattedUrl = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call formatAccessUrl ***** ");
            if (isSWOfflineMode())
                return strFormattedUrl;

            strFormattedUrl = m_LoginClient.formatAccessUrl(targeturl);
            return strFormattedUrl;
        }

        /// <summary>
        /// Tries three sources in order and stops at the first non-empty one: the AccessToken of
        /// the logged-in user data, then getCASCookie, then a WinINet cookie lookup against the
        /// passport URL. Offline returns "" before any of them.
        /// </summary>
        public string getAccessToken()
        {
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getAccessToken ***** ");

            if (isSWOfflineMode())
                return "";

            // A null result skips straight to the cookie fallbacks below.
            var loginUserDat = m_LoginClient.getLoggedInUser(true);

            string accessToken = null;


            if (loginUserDat != null)
            {
                // Reading AccessToken is guarded on its own, so a throwing getter leaves
                // accessToken null and the cookie fallbacks still run.
                try {
                    accessToken = loginUserDat.AccessToken;
                    DevLog.WriteLine("accessToken : " + maskSecret(accessToken));
                }
                catch (Exception e) {
                    DevLog.WriteExceptionInfo(e);
                }
            }
            if (string.IsNullOrEmpty(accessToken)) {


                // getCASCookie can return the marker "RedirectToLogin"; that is non-empty, so the
                // WinINet step is skipped and the caller receives the marker as the token.
                accessToken = getCASCookie();

              

                // getCASCookie gives an empty string when it finds no cookie, so that is when the
                // WinINet fallback is tried.
                if (string.IsNullOrEmpty(accessToken))
                {
                    accessToken = LoginUtils.GetCasCookieWinINet(LoginUtils.getPassportURL());
                }
            }

            // Only the masked form is logged, as with the value logged above.
            DevLog.WriteLine(" \n ret value:  " + maskSecret(accessToken));
            return accessToken;
        }

      

        /// <summary>
        /// Any exception from stopping the listener is logged and dropped, so the caller gets no
        /// signal either way.
        /// </summary>
        public void stopHBMListener()
        {
            try
            {
                DevLog.WriteLine(" \n\n  ***** LoginManager API Call stopHBMListener ***** ");
                HomeByMeUtils.stopHBMListener();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
        }

        /// <summary>
        /// The passport URL is required: when it is empty the browser step is skipped and only a
        /// log line records it. With no return value, the caller cannot tell which path ran.
        /// </summary>
        public void HomeByMeLoginBrowser(string serverHBM, string clientId)
        {
            try
            {
                DevLog.WriteLine(" \n\n  ***** LoginManager API Call HomeByMeLoginBrowser ***** ");
                string passportURL = LoginUtils.getPassportURL();
                DevLog.WriteLine("passPortURL:" + passportURL);

                if (!string.IsNullOrEmpty(passportURL))
                {
                    HomeByMeUtils.LoginBrowser(serverHBM, clientId, passportURL);
                }
                else
                {
                    DevLog.WriteLine(" \n passPortURL is empty ");
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
        }

        /// <summary>
        /// Returns whatever the HBM helper gives, or string.Empty if it throws.
        /// </summary>
        public string getHBMAccessToken()
        {
            string token = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getHBMAccessToken ***** ");
            try
            {
                token = HomeByMeUtils.getHBMAccessToken();
                DevLog.WriteLine("token:" + maskSecret(token));

            } catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            DevLog.WriteLine("ret token:" + maskSecret(token));
            return token;
        }

              
        /// <summary>
        /// ret starts true, so an exception in the check reports the token as expired.
        /// </summary>
        public bool isByMePlatformTokenExpired(string token)
        {
            bool ret = true;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call isByMePlatformTokenExpired ***** ");
            try { 
                ret = HomeByMeUtils.isByMePlatformTokenExpired(token);
                DevLog.WriteLine("ret:" + ret.ToString());
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            DevLog.WriteLine("ret:" + ret.ToString());
            return ret;

        }   

        /// <summary>
        /// Only this instance's LoginClient is changed; other LoginManager instances keep their own
        /// flag.
        /// </summary>
        public void setSWOfflineMode(bool swOfflineMode)
        {
            DevLog.WriteLine(" setSWOfflineMode " + swOfflineMode.ToString());
            m_LoginClient.IsSWOfflineMode = swOfflineMode;
        }

        /// <summary>
        /// Every offline check in this class goes through here, so each one also writes a log line.
        /// </summary>
        public bool isSWOfflineMode()
        {
            
           DevLog.WriteLine(" IsSWOfflineMode " + m_LoginClient.IsSWOfflineMode.ToString());
           return m_LoginClient.IsSWOfflineMode;
        }
        /// <summary>
        /// The port is logged and kept in the server info.
        /// </summary>
        public void setHubProxyPort(int port)
        {
            DevLog.WriteLine("\n\n setHubProxyPort:() " + port.ToString());
            // The port is stored in static LoginUtils server info, so all LoginManager instances
            // see the last value set; no range check is made.
            LoginUtils.m_DSServerInfo.HubProxyPort = port;
        }

        /// <summary>
        /// The port last passed to setHubProxyPort, or -1 when none was set.
        /// </summary>
        public int getHubProxyPort()
        {
            DevLog.WriteLine("\n\n getHubProxyPort:() ");
            return LoginUtils.m_DSServerInfo.HubProxyPort;
        
        }


        /// <summary>
        /// The single https address in the launcher's local data file, or "" when the file is
        /// missing or holds no single address.
        /// </summary>
        private static string readPlatFormURLLocal()
        {
            string platformURL = "";
            string launcherDataPath = "C:\\\\ProgramData\\\\TellenixSystemes\\\\3DEXPERIENCELauncher\\\\data.shared";

            // A missing file gives "" without an exception, but a failing read of an existing file
            // throws out of this method, and the public callers catch it.
            if (File.Exists(launcherDataPath))
            {
                string dataShared = File.ReadAllText(launcherDataPath);
                DevLog.WriteLine("data.shared : textData : " + dataShared);
                if (!string.IsNullOrEmpty(dataShared))
                {
                    // This takes the text between the first '{' and the next brace. A file with no
                    // brace gives no text, so no URL, and getPlatFormURL asks the server.
                    string firstBracedText = (dataShared.Split(new char[] { '{', '}' }).ElementAtOrDefault(1) ?? "");
                    Regex httpsAddress = new Regex(@"https://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?", RegexOptions.IgnoreCase);
                    MatchCollection matches = httpsAddress.Matches(firstBracedText);
                    // Exactly one match is required: none, or two addresses in the braced text,
                    // both leave platformURL as "".
                    if (matches.Count == 1)
                    {
                        platformURL = matches[0].Value;
                    }
                }
            }
            return platformURL;
        }

        /// <summary>
        /// The local file is tried first and the server only when it yields "". If reading the file
        /// throws, the catch is reached before the server is asked, and "" is returned. Unlike most
        /// getters here, there is no offline check.
        /// </summary>
        public string getPlatFormURL()
        {
            string platformURL = "";

            try
            {
                DevLog.WriteLine(" \n\n  ***** LoginManager API Call getPlatFormURL *****");

                platformURL = readPlatFormURLLocal();
                if (string.IsNullOrEmpty(platformURL))
                {
                    platformURL = LoginUtils.getPlatFormURLfromServer();
                    if (string.IsNullOrEmpty(platformURL))
                        DevLog.WriteLine("getPlatFormURLfromServer Fail" );
                }
               
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            DevLog.WriteLine("getPlatFormURLfromServer ret: " + platformURL);
            return platformURL;
        }

        /// <summary>
        /// Asks the server directly and ignores the local file; there is no offline check, and both
        /// failure and exception return "".
        /// </summary>
        public string getPlatFormURLfromServer()
        {
            string platformURL = "";

            DevLog.WriteLine(" \n\n ***** LoginManager API Call getPlatFormURLfromServer *****");
            try
            {
                platformURL = LoginUtils.getPlatFormURLfromServer();
                if (string.IsNullOrEmpty(platformURL))
                    DevLog.WriteLine("getPlatFormURLfromServer Fail");
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }

            DevLog.WriteLine("getPlatFormURLfromServer ret: " + platformURL);
            return platformURL;
        }
        /// <summary>
        /// Only the local launcher file is read. It returns an empty string when the file gives no
        /// single URL or cannot be read.
        /// </summary>
        public string getPlatFormURLLocal()
        {
            string platformURL = "";
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getPlatFormURLLocal *****");
            try
            {
                platformURL = readPlatFormURLLocal();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return platformURL;
        }

        /// <summary>
        /// Returns false both when initLauncherInfo reports failure and when it throws; the offline
        /// flag is not consulted.
        /// </summary>
        public bool init()
        {
            bool initSuccess = false;
            try {
                
               initSuccess = LoginUtils.initLauncherInfo();
               if (!initSuccess)
                  DevLog.WriteLine("initLauncherInfo Fail");
            }
            catch ( Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return initSuccess;
        }

        /// <summary>
        /// Offline returns string.Empty without calling LoginUtils; that early return sits inside
        /// the try, so even the offline check's logging is covered by the catch.
        /// </summary>
        public string getRegistryURL()
        {
            string registryURL = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getRegistryURL *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return registryURL;
                }

                registryURL = LoginUtils.getRegistryURL();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return registryURL;
        }

        
        /// <summary>
        /// Other methods in this class that need the passport URL call LoginUtils.getPassportURL
        /// directly, so only this entry point applies the offline check.
        /// </summary>
        public string getPassportURL()
        {
            string passportURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getPassportURL *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return passportURL;
                }
                passportURL = LoginUtils.getPassportURL();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return passportURL;
        }

        /// <summary>
        /// Returns the CAS cookie, the marker "RedirectToLogin" when LoginUtils flags a redirect,
        /// or string.Empty when offline or on an early exception. The static RedirectToLogin flag
        /// is cleared before each read so that a true value afterwards belongs to that read.
        /// </summary>
        public string getCASCookie()
        {
            string cas_String = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getCASCookie *****");
            try
            {
                DevLog.WriteLine(" Check for offline mode ");
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return cas_String;
                }

                LoginUtils.RedirectToLogin = false;
                cas_String = LoginUtils.getCASCookie();

                if(LoginUtils.RedirectToLogin)
                {
                    cas_String = "RedirectToLogin";
                    DevLog.WriteLine(" \n LoginUtils Detected Redirect To Login : " + LoginUtils.RedirectToLogin.ToString());
                }
                else if (string.IsNullOrEmpty(cas_String)) {
                    
                    // userLogin's result is not used here; the call is made only so that the
                    // second read can find a fresh session's cookie.
                    userLogin();

                    LoginUtils.RedirectToLogin = false;
                    cas_String = LoginUtils.getCASCookie();

                    // When this second read flags a redirect, cas_String becomes the non-empty
                    // marker, so the loop below is skipped and the marker is returned.
                    if (LoginUtils.RedirectToLogin)
                    {
                        cas_String = "RedirectToLogin";
                        DevLog.WriteLine(" \n LoginUtils Detected Redirect To Login 2nd: " + LoginUtils.RedirectToLogin.ToString());
                    }

                    string processName;
                    // This step runs only when the parent process check passes, the cookie is
                    // still empty, and the platform reports itself as supported. The loop keeps
                    // prompting for login and re-reading the cookie until a value other than empty
                    // or "RedirectToLogin" is obtained, or a prompt ends with no session (the user
                    // cancelled or the sign-in failed).
                    if (MiscUtils.IsSWParent() && string.IsNullOrEmpty(cas_String) && SWHttpService.isPlatFormSupported(out processName))
                    {
                        // The flag is reset on each pass but not read inside the loop, and there
                        // is no pass limit; the statement after the loop clears the flag once
                        // more.
                        do
                        {
                            LoginUtils.RedirectToLogin = false;
                            if (string.IsNullOrEmpty(userLogin()))
                                break;
                            cas_String = LoginUtils.getCASCookie();
                        } while (string.IsNullOrEmpty(cas_String) || cas_String == "RedirectToLogin");
                    }
                }

                // Clearing here leaves the shared static flag false for later LoginUtils users; if
                // an exception skips this line, the flag keeps its last value until the next read
                // clears it.
                LoginUtils.RedirectToLogin = false;
            }
            catch (Exception e)
            {
               DevLog.WriteExceptionInfo(e);
            }

            DevLog.WriteLine(" \n ret value: getCASCookie " + maskSecret(cas_String));
            return cas_String;
            

        }


        /// <summary>
        /// Offline returns string.Empty; otherwise LoginUtils.getMyAppsURL's result, or
        /// string.Empty on an exception.
        /// </summary>
        public string getMyAppsURL()
        {
            string appURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getCASCookie *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return appURL;
                }
                appURL = LoginUtils.getMyAppsURL();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return appURL;
        }

        /// <summary>
        /// Offline and exceptions both give string.Empty.
        /// </summary>
        public string getTenantId()
        {
            string tenantID = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getTenantId *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return tenantID;
                }

                tenantID = LoginUtils.getTenantId();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return tenantID;
        }

        /// <summary>
        /// Unlike the string getters, this returns null, not an empty list, when offline or when
        /// LoginUtils throws, so callers must check for null.
        /// </summary>
        public List<string> getTenantIdFromServer()
        {
            List<string> tenantIDLst = null;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getTenantIdFromServer *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return tenantIDLst;
                }

                tenantIDLst = LoginUtils.getTenantIdFromServer();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return tenantIDLst;
        }

        /// <summary>
        /// Same offline-then-forward shape: string.Empty when offline or on an exception.
        /// </summary>
        public string get3DSwymURL()
        {
            string swymURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call get3DSwymURL ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return swymURL;
                }
                swymURL = LoginUtils.get3DSwymURL();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return swymURL;
        }
        /// <summary>
        /// string.Empty when offline or on an exception; otherwise the server's tenant name as
        /// LoginUtils returns it.
        /// </summary>
        public string getTenantNameFromServer()
        {
            string tenantName = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getTenantNameFromServer ***** ");

            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return tenantName;
                }
                tenantName = LoginUtils.getTenantNameFromServer();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return tenantName;
        }

        /// <summary>
        /// string.Empty when offline or on an exception.
        /// </summary>
        public string getSpaceURL()
        {
            string spaceURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getSpaceURL ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return spaceURL;
                }
                spaceURL = LoginUtils.getSpaceURL();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return spaceURL;
        }

        /// <summary>
        /// Calls getUserRoles with false; getUserAccess calls it with true, and that flag is the
        /// only difference between the two methods.
        /// </summary>
        public string getRoles(string selectedTenantIn)
        {
            string roleInfo = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getRoles ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return roleInfo;
                }
                roleInfo = LoginUtils.getUserRoles(selectedTenantIn, false);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return roleInfo;
        }
               

        /// <summary>
        /// While offline the status is dropped, not stored, so it only reaches LoginUtils when set
        /// again after going online.
        /// </summary>
        public void setUESAddInStatus(bool m_isUESAddinLoaded)
        {
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call setUESAddInStatus ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return ;
                }
                LoginUtils.setUESAddInStatus(m_isUESAddinLoaded);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return ;
            
        }

        /// <summary>
        /// The same call as getRoles with the second argument set to true; offline and exceptions
        /// give string.Empty.
        /// </summary>
        public string getUserAccess(string selectedTenantIn)
        {
            string strConfirmAccess = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getRoles ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return strConfirmAccess;
                }
                strConfirmAccess = LoginUtils.getUserRoles(selectedTenantIn, true);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return strConfirmAccess;
        }

        /// <summary>
        /// The tenant ID is passed through unchecked; offline and exceptions give string.Empty.
        /// </summary>
        public string getPassportURLForTenant(string tenantID)
        {
            string passportURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getPassportURLForTenant *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return passportURL;
                }
                passportURL = LoginUtils.getPassportURLTenant(tenantID);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return passportURL;
        }

        /// <summary>
        /// The tenant-specific counterpart of getMyAppsURL, with the same offline and exception
        /// handling.
        /// </summary>
        public string getMyAppsURLForTenant(string tenantID)
        {
            string appURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getMyAppsURLForTenant *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return appURL;
                }
                appURL = LoginUtils.getMyAppsURLTenant(tenantID);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return appURL;
        }

        /// <summary>
        /// Returns the tenant list as one string from LoginUtils, unlike getTenantIdFromServer's
        /// List, and string.Empty when offline or on an exception.
        /// </summary>
        public string getTenantIdListFromServer()
        {
            string tenantID = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getTenantIdListFromServer *****");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return tenantID;
                }

                tenantID = LoginUtils.getTenantIdListFromServer();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return tenantID;
        }

        /// <summary>
        /// A non-empty response is returned as Base64 of its UTF-8 bytes; for example "hi" (bytes
        /// 0x68 0x69) becomes "aGk=". An empty or null response is returned as is, so callers
        /// decode only non-empty results.
        /// </summary>
        public string getAssemStrucResponse(string prompt,string conversationID)
        {
            string response = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getAssemStrucResponse ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return response;
                }
                response = LoginUtils.getAssemblyStrucResponse(prompt,conversationID);

                if (!string.IsNullOrEmpty(response))
                {
                    response = Convert.ToBase64String(Encoding.UTF8.GetBytes(response));
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return response;
        }

        /// <summary>
        /// On an exception this returns the text "Error retrieving user data" rather than an empty
        /// value, so callers cannot test for failure by emptiness.
        /// </summary>
        public string getLoggedInUserData()
        {
            string userData = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getLoggedInUserData ***** ");
            try
            {
                userData = m_LoginClient.getLoginData();
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
                userData = "Error retrieving user data";
            }
            return userData;
        }
        /// <summary>
        /// Every failure returns text beginning with "Error", not an empty string. The passport URL
        /// is fetched only as a precondition and is not passed on. There is no offline check.
        /// </summary>
        public string getTransientAuthenticationURL()
        {
            string transientURL = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getTransientAuthenticationURL ***** ");

            try
            {
                string passportURL = LoginUtils.getPassportURL();
                if(string.IsNullOrEmpty(passportURL))
                {
                    DevLog.WriteLine("Failed to retrieve passport URL");
                    return "Error: Failed to retrieve passport URL";
                }

                // Call utility method to get transient auth URL
                transientURL = LoginUtils.getTransientAuthURL();

                if (string.IsNullOrEmpty(transientURL))
                {
                    DevLog.WriteLine("Failed to retrieve transient authentication URL");
                    return "Error: Failed to retrieve transient authentication URL";
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
                return "Error retrieving transient authentication URL";
            }

            return transientURL;
        }

        /// <summary>
        /// This passes LoginUtils.serviceinfo's result through unchanged, with no offline check, no
        /// logging and no catch, so its exceptions reach the caller.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> getServiceInfoFromServer()
        {
            Dictionary<string, Dictionary<string, string>> serviceInfoDict =
             LoginUtils.serviceinfo();

            return serviceInfoDict;
        }


        /// <summary>
        /// string.Empty when offline or on an exception; serviceName is forwarded unchecked.
        /// </summary>
        public string getServiceURL(string serviceName)
        {
            string serviceURL = string.Empty;
            DevLog.WriteLine(" \n\n  ***** LoginManager API Call getServiceURL ***** ");
            try
            {
                if (isSWOfflineMode())
                {
                    DevLog.WriteLine("SW is offline");
                    return serviceURL;
                }
                serviceURL = LoginUtils.getServiceURL(serviceName);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
            return serviceURL;
        }

        /// <summary>
        /// Follows getTransientAuthenticationURL's pattern: the passport URL must be non-empty
        /// first, and each failure returns text beginning with "Error" instead of a token.
        /// </summary>
        public string getTransientAuthenticationTokenForService(string serviceName)
        {
            string authToken = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getTransientAuthenticationForFedSearch ***** ");

            try
            {
                string passportURL = LoginUtils.getPassportURL();
                if (string.IsNullOrEmpty(passportURL))
                {
                    DevLog.WriteLine("Failed to retrieve passport URL");
                    return "Error: Failed to retrieve passport URL";
                }

                authToken = LoginUtils.getTransientAuthenticationTokenForService(serviceName);

                if (string.IsNullOrEmpty(authToken))
                {
                    DevLog.WriteLine("Failed to Autheticate with FedSearch URL");
                    return "Error: Failed to Autheticate with FedSearch URL";
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
                return "Error retrieving transient authentication URL";
            }

            return authToken;
        }
        /// <summary>
        /// Returns the path LoginUtils gives, or the text "Error in storing image" on an exception;
        /// the offline flag is not checked.
        /// </summary>
        public string getDownloadedPreviewImgPath(string imgURL)
        {
            string zipImagePath = string.Empty;
            DevLog.WriteLine(" \n\n ***** LoginManager API Call getDownloadedPreviewImgPath ***** ");
            try
            {
                zipImagePath = LoginUtils.getDownloadedPreviewImgPath(imgURL);
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
                return "Error in storing image";
            }
            return zipImagePath;
        }
    }
}
