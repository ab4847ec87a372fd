/*
 * Wraps Windows Credential Manager, WinINet and credential-prompt interop behind helpers that look
 * up proxy credentials, probe and fetch web pages, look for a marker file beside the host
 * executable, read a login-disable registry flag and download the user's avatar, followed by plain
 * classes that map a JSON list of service URLs. Proxy credentials flow from GetProxyUrl, which
 * asks the request's default proxy which host would serve the passport URL, into
 * InitializeProxyCredential, which reads a generic credential stored under that host name.
 * GetProxyUsername and GetProxyPassword each repeat that whole lookup and return one half of the
 * result. isWebSiteIsAvailable attaches those credentials to a HEAD request. SaveUserAvatarImage
 * instead passes caller-supplied proxy credentials to ServerAPI, along with cluster data read from
 * LoginUtils.m_DSServerInfo. Several helpers catch exceptions, log them through DevLog and return
 * false or an empty string instead of throwing.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.IO;
using System.Net;
using System.Web;
using System.Net.Http;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Imaging;
using zenteVia.Utils;
namespace zenteVia
{
    /// <summary>
    /// Holds only static members, so every helper can be called without an instance and shares no
    /// per-object state. The process-wide pieces it does touch are the Credential Manager store,
    /// ServicePointManager and the registry.
    /// </summary>
    class SWHttpService
    
    {
        /// <summary>
        /// Bit values for the flags argument of CredUIPromptForCredentials. They are powers of two
        /// so several can be OR-ed together, for example DO_NOT_PERSIST | ALWAYS_SHOW_UI gives
        /// 0x82.
        /// </summary>
        enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }
        /// <summary>
        /// Bit values for the flags argument of CredUIPromptForWindowsCredentials, combinable with
        /// OR like the enum above.
        /// </summary>
        enum PromptForWindowsCredentialsFlags
        {
            CREDUIWIN_GENERIC = 0x1,
            CREDUIWIN_CHECKBOX = 0x2,
            CREDUIWIN_AUTHPACKAGE_ONLY = 0x10,
            CREDUIWIN_IN_CRED_ONLY = 0x20,
            CREDUIWIN_ENUMERATE_ADMINS = 0x100,
            CREDUIWIN_ENUMERATE_CURRENT_USER = 0x200,
            CREDUIWIN_SECURE_PROMPT = 0x1000,
            CREDUIWIN_PACK_32_WOW = 0x10000000,
        }
        /// <summary>
        /// Persistence values for CREDENTIAL.persist. writeCredToCredManager casts
        /// PERSIST_LOCAL_MACHINE to int because the struct field is an int.
        /// </summary>
        enum CRED_PERSIST : uint
        {
            PERSIST_SESSION = 1,
            PERSIST_LOCAL_MACHINE = 2,
            PERSIST_ENTERPRISE = 3,
        }

        /// <summary>
        /// Credential kinds passed to CredRead, CredWrite and CredDelete. A credential is found
        /// only when both the target name and this type match what was written, so reads and
        /// deletes here use GENERIC to match writeCredToCredManager.
        /// </summary>
        public enum CRED_TYPE
        {
            GENERIC = 1,
            DOMAIN_PASSWORD = 2,
            DOMAIN_CERTIFICATE = 3,
            DOMAIN_VISIBLE_PASSWORD = 4,
            MAXIMUM = 5,
        }
       
        /// <summary>
        /// Win32 error codes that CredUIPromptForCredentials returns. NO_ERROR means the user
        /// confirmed, and ERROR_CANCELLED means the dialog was dismissed.
        /// </summary>
        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }

        /// <summary>
        /// Layout must match the native CREDUI_INFO: cbSize has to hold the marshalled size of this
        /// struct before it is passed in, and the strings marshal as UTF-16 because of
        /// CharSet.Unicode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// WinINet cookie access. lpdwSize is in/out: the caller passes the buffer capacity, and
        /// the call writes back the size it needs or used.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref Int32 lpdwSize, Int32 dwFlags, IntPtr lpReserved);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InternetSetCookieEx(string lpszUrlName, string lpszCookieName, string lpszCookieData, int dwFlags, IntPtr dwReserved);

        /// <summary>
        /// On success credentialPtr points to a CREDENTIAL block owned by the credential store,
        /// which must be released with CredFree once read.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);

        /// <summary>
        /// Stores or overwrites the credential keyed by the struct's targetName and type. It
        /// returns false and sets the last Win32 error on failure.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);

        /// <summary>
        /// Removes the credential for this target and type. It returns false when nothing matches.
        /// </summary>
        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, CRED_TYPE type, int reservedFlag);

        /// <summary>
        /// Releases buffers returned by CredRead. InitializeProxyCredential calls it only on a
        /// non-zero pointer.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// The userName and password StringBuilders must already have capacity for maxUserName and
        /// maxPassword characters, because the dialog writes into them in place.
        /// </summary>
        [DllImport("credui")]
        static extern CredUIReturnCodes CredUIPromptForCredentials(
        ref CREDUI_INFO credUiInfo,
        string targetName,
        IntPtr reserved1,
        int iError,
        StringBuilder userName,
        int maxUserName,
        StringBuilder password,
        int maxPassword,
        [MarshalAs(UnmanagedType.Bool)]
            ref bool pfSave,
        CREDUI_FLAGS flags);

        /// <summary>
        /// Managed mirror of the native CREDENTIALW. Field order and types must stay exactly as
        /// they are, because PtrToStructure and CredWrite copy by position. credentialBlob is a raw
        /// pointer whose length in bytes is credentialBlobSize, not in characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDENTIAL
        {
            public int flags;
            public int type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string comment;
            public System.Runtime.InteropServices.FILETIME lastWritten;
            public int credentialBlobSize;
            public IntPtr credentialBlob;            
            public int persist;
            public int attributeCount;
            public IntPtr credAttribute;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string targetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string userName;
        }

        /// <summary>
        /// Frees COM task memory, such as the buffer CredUIPromptForWindowsCredentials returns
        /// through refOutAuthBuffer.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);
        /// <summary>
        /// Shows the Windows credential dialog. On success refOutAuthBuffer holds a packed buffer
        /// that CredUnPackAuthenticationBuffer decodes and that the caller then frees with
        /// CoTaskMemFree.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern uint CredUIPromptForWindowsCredentials(
       ref CREDUI_INFO notUsedHere,
       int authError,
       ref uint authPackage,
       IntPtr InAuthBuffer,
       uint InAuthBufferSize,
       out IntPtr refOutAuthBuffer,
       out uint refOutAuthBufferSize,
       ref bool fSave,
       PromptForWindowsCredentialsFlags flags);
        /// <summary>
        /// Each pcchMax argument is in/out and counts characters: it passes the capacity of the
        /// matching StringBuilder in and receives the length actually needed back.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern bool CredUnPackAuthenticationBuffer(int dwFlags, IntPtr pAuthBuffer, uint cbAuthBuffer,StringBuilder pszUserName, ref int pcchMaxUserName, StringBuilder pszDomainName, ref int pcchMaxDomainame,
               StringBuilder pszPassword, ref int pcchMaxPassword);
        /// <summary>
        /// Returns the user name stored in Credential Manager under the proxy host that would serve
        /// passportUrlIn. It returns an empty string when no proxy applies or when no generic
        /// credential exists for that host. It never catches, so an invalid URL in GetProxyUrl
        /// propagates to the caller.
        /// </summary>
        public static string GetProxyUsername(string  passportUrlIn)
        {
            string username = "";
            string password = "";
            DevLog.WriteLine(" GetProxyUsername",true, 164);

            // Get the proxy on the request.
            string proxyURL = GetProxyUrl(passportUrlIn);

            DevLog.WriteLine("  proxyURL " + proxyURL, true, 177);
            // If there is a proxy, set its credentials.
            if (proxyURL.Length > 0)
            {
                DevLog.WriteLine("  InitializeProxyCredential ",true, 180);
                InitializeProxyCredential(proxyURL, passportUrlIn, out username, out password);
            }
            DevLog.WriteLine("ret  userName :" + username,true, 184);
            // The password is fetched only as a side effect of the shared lookup. Only whether it
            // is empty is logged, and the text itself is masked.
            DevLog.WriteLine("userPassword :" + (string.IsNullOrEmpty(password) ? "" : "********"), true, 185);
            
            return username;
        }
        /// <summary>
        /// Mirror of GetProxyUsername that returns the password half instead. Calling both runs
        /// GetProxyUrl and CredRead twice.
        /// </summary>
        public static string GetProxyPassword(string passportUrlIn)
        {
            string username = "";
            string password = "";
            DevLog.WriteLine(" GetProxyPassword", true, 192);
            DevLog.WriteLine(" iPassportUrl :" + passportUrlIn, true, 196);
            // Get the proxy on the request.
            string proxyURL = GetProxyUrl(passportUrlIn);

            DevLog.WriteLine("  proxyURL " + proxyURL, true, 204);
            // If there is a proxy, set its credentials.
            if (proxyURL.Length > 0)
            {
                DevLog.WriteLine("  InitializeProxyCredential ", true, 207);
                InitializeProxyCredential(proxyURL, passportUrlIn, out username,out password);
            }

            DevLog.WriteLine(" proxyUserName :" + username, true, 211);
            DevLog.WriteLine(" Ret proxyPassword :" + (string.IsNullOrEmpty(password) ? "" : "********"), true, 212);

            return password;
        }
        /// <summary>
        /// Returns true when a .dat marker file sits in the directory of the current process's
        /// executable or in that directory's parent. curProcessName receives the process name as
        /// long as the process lookup succeeds, even if no marker is found. Any exception, such as
        /// lacking access to MainModule, is logged and yields false.
        /// </summary>
        public static bool isPlatFormSupported(out string curProcessName)
        {
            bool bPlatFormSupport = false;
            DevLog.WriteLine(" isPlatFormSupported()=> ", true, 222);
            curProcessName = "";
            try
            {
                DevLog.WriteLine(" GetExecutingAssembly: " + System.Reflection.Assembly.GetExecutingAssembly().ToString(), true, 226);
                System.Diagnostics.Process proc = System.Diagnostics.Process.GetCurrentProcess();
                if (proc != null)
                {
                    string swProcessPath = proc.MainModule.FileName;
                    DevLog.WriteLine(" swProcessPath:" + swProcessPath, true, 231);
                    DevLog.WriteLine(" ProcessName:" + proc.ProcessName, true, 232);

                    curProcessName = proc.ProcessName;

                    if (!string.IsNullOrEmpty(swProcessPath))
                    {
                        string swDirPath = System.IO.Path.GetDirectoryName(swProcessPath);
                        DevLog.WriteLine(" swDIR:" + swDirPath, true, 237);

                        // The marker is looked for next to the executable first, and the parent
                        // directory is tried only when it is absent there.
                        string ThreeD_Experience_Dat_Path = swDirPath + @"\3DExperience.dat";
                        DevLog.WriteLine("ThreeD_Experience_Dat_Path " + ThreeD_Experience_Dat_Path, true, 239);

                        if (System.IO.File.Exists(ThreeD_Experience_Dat_Path) == true)
                        {
                            bPlatFormSupport = true;
                            DevLog.WriteLine(" ThreeD_Experience_Dat_Path bPlatFormSupport " + bPlatFormSupport.ToString(), true, 243);
                        }
                        else
                        {
                            DevLog.WriteLine(" Checking For DraftSight, 3DExperience.dat is located in the parent directory of the application ", true, 248);
                            // GetParent returns null at a drive root, and the resulting exception
                            // on FullName is caught below and yields false.
                            string parentPathofswDIR = System.IO.Directory.GetParent(swDirPath).FullName;
                            DevLog.WriteLine("parentPathofswDIR " + parentPathofswDIR, true, 250);
                            ThreeD_Experience_Dat_Path = parentPathofswDIR + @"\3DExperience.dat";
                            DevLog.WriteLine("DraftSight ThreeD_Experience_Dat_Path " + ThreeD_Experience_Dat_Path, true, 252);

                            if (System.IO.File.Exists(ThreeD_Experience_Dat_Path) == true)
                            {
                                bPlatFormSupport = true;
                                DevLog.WriteLine("DraftSight ThreeD_Experience_Dat_Path bPlatFormSupport " + bPlatFormSupport.ToString(), true, 256);
                            }
                        }
                    }
                }

                // A successful check returns here, so the closing "ret" log line is written only
                // for the false result.
                if (bPlatFormSupport == true)
                {
                    return bPlatFormSupport;
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            DevLog.WriteLine("ret bPlatFormSupport " + bPlatFormSupport.ToString(), true, 312);
            
            return bPlatFormSupport;
        }

        /// <summary>
        /// Downloads the picture of userName from the service URL that LoginUtils reports and saves
        /// it as myavatar.png in a UserAvatar folder under the temp directory. It returns true only
        /// when a bitmap was written. Any earlier file is deleted first, so a failed download
        /// leaves no stale avatar on disk. The folder is created outside the try block, so a
        /// failure there propagates to the caller.
        /// </summary>
        public static bool SaveUserAvatarImage(string userName, string PassportUrlIn, string CASCookieIn, string ProxyUserNameIn, string ProxyPasswordIn, string tenantIDIn)
        {
            bool bRet = false;
            DevLog.WriteLine("\n\n SaveUserAvatarImage():=>", true, 329);
            // Hosts for which MiscUtils.IsSWParent is false skip the download entirely and get
            // false.
            if (MiscUtils.IsSWParent() == false)
            {
                DevLog.WriteLine(" *** For Non SW apps do not try to download avatar image. ***", true, 333);
                return bRet;
            }

            String tempPath = Path.GetTempPath() + "\\UserAvatar\\";
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            string avatarFileName = tempPath + "myavatar.png";

            try
            {
                // Deleting before the request means a caller that sees false can rely on the file
                // being absent.
                if (System.IO.File.Exists(avatarFileName) == true)
                {
                    System.IO.File.Delete(avatarFileName);
                }

                string swymURL = LoginUtils.get3DSwymURL();
                // Without a mireVik URL there is no endpoint to query, so the method returns false
                // before any request.
                if (swymURL.Length <= 0)
                {
                    DevLog.WriteLine(": swymURL Empty Doing return ", true, 357);
                    return bRet;
                }
                DevLog.WriteLine("swymURL: - " + swymURL, true, 360);
                string onlineLogin = userName;
                // With user name abc this builds swymURL +
                // "/api/user/getpicture/login/abc/format/normal".
                string urlWebServices = swymURL + "/api/user/getpicture/login/" + onlineLogin + "/format/normal";
                DevLog.WriteLine("urlWebServices : " + urlWebServices, true,363);
                string contentType;
                ServerInfo serverInfo = new ServerInfo();
                serverInfo.PassportUrl = PassportUrlIn;
                serverInfo.CASCookie = CASCookieIn;
                serverInfo.Tenant = tenantIDIn;
                // Cluster and SubCluster come from LoginUtils.m_DSServerInfo, so that shared
                // object must already be populated by a login before this call.
                serverInfo.Cluster = LoginUtils.m_DSServerInfo.Cluster;
                serverInfo.SubCluster = LoginUtils.m_DSServerInfo.SubCluster ;

                serverInfo.ProxyUserName = ProxyUserNameIn;
                serverInfo.ProxyPassword = ProxyPasswordIn;
                // The stream, the decoded image and the bitmap are disposed on the way out.
                using (Stream myStream = ServerAPI.GetUserPlatFormData(urlWebServices, serverInfo, out contentType))
                {
                    // GDI+ needs the source stream to stay open for as long as an Image made with
                    // FromStream is alive. Copying it into a new Bitmap inside the using block
                    // lets the file be saved before the stream is disposed.
                    System.Drawing.Image imageobj = System.Drawing.Image.FromStream(myStream);
                
                    using (imageobj)
                    using (Bitmap bitmap = new Bitmap(imageobj))
                    if (bitmap != null)
                    {
                        bitmap.Save(avatarFileName);
                        DevLog.WriteLine(" bitmap.Save @  : " + avatarFileName, true, 386);
                        bRet = true;
                    }
                }

            }
            catch(Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return bRet;
        }

        /// <summary>
        /// Reads the generic credential whose target name is the proxy host, decodes the blob as
        /// UTF-16 into the password and copies the stored user name. Both outputs are set to empty
        /// first, so a missing credential or an empty proxy host yields two empty strings rather
        /// than unassigned values. passportURLIn is not used in the lookup.
        /// </summary>
        private static void InitializeProxyCredential(string iProxyUrl, string passportURLIn,
                                                      out string proxyUserName, out string proxyPassword)
        {
            proxyUserName = string.Empty;
            proxyPassword = string.Empty;

            if (string.IsNullOrEmpty(iProxyUrl) == false)
            {
                IntPtr authInfoPtr;
                if (CredRead(iProxyUrl, CRED_TYPE.GENERIC, 0, out authInfoPtr))
                {
                    CREDENTIAL authInfo = (CREDENTIAL)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                                                                           authInfoPtr,
                                                                                           typeof(CREDENTIAL));
                    // The blob is copied out of unmanaged memory before CredFree releases it. A
                    // 16-byte blob becomes an 8-character password because Encoding.Unicode uses
                    // two bytes per character.
                    byte[] passwordBytes = new byte[authInfo.credentialBlobSize];
                    System.Runtime.InteropServices.Marshal.Copy(authInfo.credentialBlob,
                                                                passwordBytes,
                                                                0,
                                                                authInfo.credentialBlobSize);
                    proxyPassword = System.Text.Encoding.Unicode.GetString(passwordBytes);
                    proxyUserName = authInfo.userName;
                }
                // Runs whether or not CredRead succeeded, so the buffer the credential store
                // allocated is released with CredFree only when the pointer is non-zero.
                if (!authInfoPtr.Equals(IntPtr.Zero))
                {
                    CredFree(authInfoPtr);
                    authInfoPtr = IntPtr.Zero;
                }
            }
            
        }
        /// <summary>
        /// Deletes the generic credential stored for proxyURLIn. A null target is skipped, and the
        /// result of CredDelete is discarded, so a missing entry is not reported.
        /// </summary>
        static void Reset(string proxyURLIn)
        {
            if (null != proxyURLIn)
            {
                    bool bRet = CredDelete(proxyURLIn, CRED_TYPE.GENERIC, 0);
            }
        }

        /// <summary>
        /// Saves a generic credential under target with PERSIST_LOCAL_MACHINE, so it survives
        /// logoff and can later be read by InitializeProxyCredential. The blob is the password in
        /// UTF-16, so the password abc gives credentialBlobSize 6. A failed CredWrite is raised as
        /// a Win32Exception carrying the last Win32 error.
        /// </summary>
        private static void writeCredToCredManager(string target, string userName, string password)
        {
            CREDENTIAL c = new CREDENTIAL();
            c.targetName = target;
            c.type =  (int)CRED_TYPE.GENERIC;
            c.userName = userName;
            c.attributeCount = 0;
            c.persist = (int)CRED_PERSIST.PERSIST_LOCAL_MACHINE;
            byte[] bpassword = System.Text.Encoding.Unicode.GetBytes(password);
            c.credentialBlobSize = bpassword.Length;
            c.credentialBlob = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUni(password);
            if (!CredWrite(ref c, 0))
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            return;
        }
        /// <summary>
        /// Returns the host name of the proxy the request's default proxy would use for
        /// iPassportUrl, or "" when the request would go direct. It creates a request object only
        /// to read its Proxy, so nothing is sent over the network here.
        /// </summary>
        private static string GetProxyUrl(string iPassportUrl)
        {
            string retVal = "";
            DevLog.WriteLine(" GetProxyUrl ",true, 485);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(iPassportUrl);
            IWebProxy proxy = request.Proxy;
            Uri proxyURI = proxy.GetProxy(request.RequestUri);
            string proxyUrl = proxyURI.ToString();
            DevLog.WriteLine(" proxyUrl " + proxyUrl,true, 491);
            // For a bypassed or direct destination, GetProxy returns the destination URI itself,
            // so its text contains the passport URL and retVal stays "". When a proxy applies,
            // only the proxy's host is kept and its port is dropped: a proxy host named corpproxy
            // on port 8080 yields corpproxy.
            if (proxyUrl.IndexOf(iPassportUrl) < 0)
            {
                retVal = proxyURI.Host;
            }
            DevLog.WriteLine(" retVal " + retVal,true, 495);
            return retVal;

        }
        /// <summary>
        /// Returns true only when the SW_Login_Disable value read through RegUtils equals True,
        /// ignoring case. Any other value, including a missing or empty one, makes it write the
        /// string False under the current user's key, creating the key if needed, so later reads
        /// find an explicit value. Registry errors are logged and the result stays false.
        /// </summary>
        public static bool isSWLoginDisabled()
        {
            bool bRet = false;

            try
            {
                string regValueStr = RegUtils.Get3DExpSTRFromRegistry("SW_Login_Disable");
                if ((string.IsNullOrEmpty(regValueStr) == false) && (regValueStr.Equals("True", StringComparison.OrdinalIgnoreCase) == true))
                {
                    bRet = true;
                }
                else
                {
                    string settingsRegeditPath = "Software\\Tellenix Systemes\\SolidWorksPDM\\Servers\\3DEXPERIENCE";
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsRegeditPath))
                    {
                        key.SetValue("SW_Login_Disable", "False");
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            DevLog.WriteLine(" isSWLoginDisabled  : bRet " + bRet.ToString(), true, 528);
            return bRet;
        }
        /// <summary>
        /// Downloads the body of webURLin with a GET and also returns the response content type.
        /// Only a 200 response produces content. Other success codes give an empty string, and
        /// error statuses or network failures throw inside GetResponse and are logged, also leaving
        /// the result empty.
        /// </summary>
        public static string getWebPage(string webURLin,out string responseContentType)
        {
            string webPageContent = string.Empty;
            responseContentType = string.Empty;
            try
            {
                
                // This assignment is process-wide, so every later request made through
                // ServicePointManager in this process is limited to TLS 1.1 and 1.2, not just this
                // one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(webURLin);
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    DevLog.WriteLine(" response.StatusCode  : " + response.StatusCode.ToString(), true, 544);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        responseContentType = response.ContentType;
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(responseStream))
                            {
                                webPageContent = sr.ReadToEnd();
                                if (string.IsNullOrEmpty(webPageContent) == false)
                                {
                                    DevLog.WriteLine(" getWebPage  success for: " + webURLin, true, 554);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return webPageContent;
        }

        /// <summary>
        /// Sends a HEAD request and returns true only for a 200 status. The proxy credentials are
        /// resolved from passportURLIn before the request is sent. The 6000 ms timeout bounds the
        /// wait, and a timeout, a DNS failure or any error status makes GetResponse throw, which is
        /// caught and reported as false.
        /// </summary>
        public static bool isWebSiteIsAvailable(string url, string passportURLIn)
        {
            bool isSuccess = false;
            DevLog.WriteLine(" isWebSiteIsAvailable  url: " + url, true, 571);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            
            request.Method = "HEAD";
            request.Timeout = 6000;
            // Username and password come from two separate Credential Manager lookups, and neither
            // call is inside the try, so an invalid passport URL throws to the caller.
            string proxyusername = GetProxyUsername(passportURLIn);
            DevLog.WriteLine(" ProxyUserNameIn  : " + proxyusername, true, 577);
            string proxypassword = GetProxyPassword(passportURLIn);
            DevLog.WriteLine(" ProxyPasswordIn  : " + (string.IsNullOrEmpty(proxypassword) ? "" : "********"), true, 579);
            if (request.Proxy != null)
            {
                // The credentials are set on the request's default proxy, with empty strings when
                // no stored credential exists.
                request.Proxy.Credentials = new NetworkCredential(proxyusername, proxypassword);
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    DevLog.WriteLine(" response.StatusCode  : " + response.StatusCode.ToString(), true, 588);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        isSuccess = true;
                    }
                    response.Dispose();
                }
            }
            catch (Exception ex)
            {
                Reset();
                DevLog.WriteExceptionInfo(ex);
            }
            return isSuccess;
        }
        public static void Reset()
        {
        }
    }
    /// <summary>
    /// Each service class below maps one JSON object holding a single url string. The class's
    /// property name in R1132100503382 decides which JSON key fills it.
    /// </summary>
    public class _3DBusinessAutomation
    {
        public string url{ get; set; }
    }
    public class _3DCheckNRepair
    {
        public string url { get; set; }
    }
    public class _3DCOMMENT
    {
        public string url { get; set; }
    }
    public class _3DCOMPASS
    {
        public string url { get; set; }
    }
    public class _3DComputeOrchestration
    {
        public string url { get; set; }
    }
    public class _3DDASHBOARD
    {
        public string url { get; set; }
    }
    public class _3DDrive
    {
        public string url { get; set; }
    }
    public class _3DLattice
    {
        public string url { get; set; }
    }
    public class _3DMESSAGING
    {
        public string url { get; set; }
    }
    public class _3DNotifications
    {
        public string url { get; set; }
    }
    public class _3DPASSPORT
    {
        public string url { get; set; }
    }
    public class _3dpassportnta
    {
        public string url { get; set; }
    }
    public class _3DPLAN
    {
        public string url { get; set; }
    }
    public class _3DSEARCH
    {
        public string url { get; set; }
    }
    public class _3DSPACE
    {
        public string url { get; set; }
    }
    public class _MIREVIK
    {
        public string url { get; set; }
    }
    public class _3DVisuContentJobMgmt
    {
        public string url { get; set; }
    }
    public class _6WTAG
    {
        public string url { get; set; }
    }
    public class BusinessExperience
    {
        public string url { get; set; }
    }
    public class CassandraService
    {
        public string url { get; set; }
    }
    public class Channels
    {
        public string url { get; set; }
    }
    public class ConversionAdministration
    {
        public string url { get; set; }
    }
    public class CredentialLCMgt
    {
        public string url { get; set; }
    }
    public class DerivedFormatAccess
    {
        public string url { get; set; }
    }
    public class DFSObjectStorage
    {
        public string url { get; set; }
    }
    public class DistributedFileStore
    {
        public string url { get; set; }
    }
    public class DrivesHub
    {
        public string url { get; set; }
    }

    public class DSLS
    {
        public string url { get; set; }
    }
    public class DSLSFailOver
    {
        public string url { get; set; }
    }
    public class Engineering
    {
        public string url { get; set; }
    }
    public class EventPublishing
    {
        public string url { get; set; }
    }
    public class Idfederation
    {
        public string url { get; set; }
    }
    public class IFWELOOP
    {
        public string url { get; set; }
    }
    public class Innovate
    {
        public string url { get; set; }
    }
    public class MakeDataMgt
    {
        public string url { get; set; }
    }
    public class MePreferences
    {
        public string url { get; set; }
    }
    public class MonitoringBroker
    {
        public string url { get; set; }
    }
    public class MPDataMgt
    {
        public string url { get; set; }
    }
    public class MPOrdering
    {
        public string url { get; set; }
    }
    public class MPPresentation
    {
        public string url { get; set; }
    }
    public class My3DEXPERIENCE
    {
        public string url { get; set; }
    }
    public class Mysolidworks
    {
        public string url { get; set; }
    }
    public class Netvibes
    {
        public string url { get; set; }
    }
    public class OfficeDocConversion
    {
        public string url { get; set; }
    }
    public class OfficeDocumentEditor
    {
        public string url { get; set; }
    }
    public class OnePartWrapper
    {
        public string url { get; set; }
    }
    public class PartSupply
    {
        public string url { get; set; }
    }
    public class PartSupplyContent
    {
        public string url { get; set; }
    }

    /// <summary>
    /// Maps a JSON object whose keys are service names to one url holder each. Keys beginning with
    /// a digit cannot be C# identifiers, so those properties carry an underscore prefix and a
    /// JsonProperty attribute naming the real key, as with "3DSPACE" to _3DSPACE. The remaining
    /// properties rely on Json.NET's default matching by name, which ignores case. A service absent
    /// from the JSON leaves its property null, so callers must check before reading url.
    /// </summary>
    public class R1132100503382
    {
        public OfficeDocConversion OfficeDocConversion { get; set; }
        public DFSObjectStorage DFSObjectStorage { get; set; }
        public SCPresentation SCPresentation { get; set; }
        /// <summary>
        /// The JSON key has no leading underscore, so the attribute is needed even though MIREVIK
        /// would be a legal identifier.
        /// </summary>
        [JsonProperty("MIREVIK")]
        public _MIREVIK _MIREVIK { get; set; }
        [JsonProperty("3DCOMPASS")]
        public _3DCOMPASS _3DCOMPASS { get; set; }
        public SPAContentOptimizer SPAContentOptimizer { get; set; }
        public OnePartWrapper OnePartWrapper { get; set; }
        public Innovate Innovate { get; set; }
        [JsonProperty("3DSPACE")]
        public _3DSPACE _3DSPACE { get; set; }
        public SaaSMessagingService SaaSMessagingService { get; set; }
        public X3DPhoto X3DPhoto { get; set; }
        public PartSupplyContent PartSupplyContent { get; set; }
        public SocialMedia SocialMedia { get; set; }
        public SMAExeCloudNDB SMAExeCloudNDB { get; set; }
        [JsonProperty("3DDASHBOARD")]
        public _3DDASHBOARD _3DDASHBOARD { get; set; }
        public MonitoringBroker MonitoringBroker { get; set; }
        public PartSupply PartSupply { get; set; }
        public MePreferences MePreferences { get; set; }
        public MPPresentation MPPresentation { get; set; }
        public UsersGroup UsersGroup { get; set; }
        public OfficeDocumentEditor OfficeDocumentEditor { get; set; }
        public CassandraService CassandraService { get; set; }
        public DerivedFormatAccess DerivedFormatAccess { get; set; }
        /// <summary>
        /// Lower-case property name. Json.NET's case-insensitive matching still binds it to a key
        /// spelled in any case.
        /// </summary>
        public Netvibes netvibes { get; set; }
        [JsonProperty("3DComputeOrchestration")]
        public _3DComputeOrchestration _3DComputeOrchestration { get; set; }
        public WebContent WebContent { get; set; }
        [JsonProperty("3dpassportnta")]
        public _3dpassportnta _3dpassportnta { get; set; }
        public IFWELOOP IFWELOOP { get; set; }
        public ConversionAdministration ConversionAdministration { get; set; }
        [JsonProperty("3DDrive")]
        public _3DDrive _3DDrive { get; set; }
        [JsonProperty("3DMESSAGING")]
        public _3DMESSAGING _3DMESSAGING { get; set; }
        [JsonProperty("3DSEARCH")]
        public _3DSEARCH _3DSEARCH { get; set; }
        public CredentialLCMgt CredentialLCMgt { get; set; }
        public Idfederation idfederation { get; set; }
        public EventPublishing EventPublishing { get; set; }
        [JsonProperty("3DCOMMENT")]
        public _3DCOMMENT _3DCOMMENT { get; set; }
        [JsonProperty("3DCheckNRepair")]
        public _3DCheckNRepair _3DCheckNRepair { get; set; }
        public Channels Channels { get; set; }
        public Engineering Engineering { get; set; }
        [JsonProperty("6WTAG")]
        public _6WTAG _6WTAG { get; set; }
        public DistributedFileStore DistributedFileStore { get; set; }
        public Mysolidworks mysolidworks { get; set; }
        [JsonProperty("3DVisuContentJobMgmt")]
        public _3DVisuContentJobMgmt _3DVisuContentJobMgmt { get; set; }
        public MPDataMgt MPDataMgt { get; set; }
        public SemanticExtract SemanticExtract { get; set; }
        [JsonProperty("3DNotifications")]
        public _3DNotifications _3DNotifications { get; set; }
        [JsonProperty("3DBusinessAutomation")]
        public _3DBusinessAutomation _3DBusinessAutomation { get; set; }
        public BusinessExperience BusinessExperience { get; set; }
        public DrivesHub DrivesHub { get; set; }
        public MakeDataMgt MakeDataMgt { get; set; }
        public DSLSFailOver DSLSFailOver { get; set; }
        [JsonProperty("3DLattice")]
        public _3DLattice _3DLattice { get; set; }
        public My3DEXPERIENCE My3DEXPERIENCE { get; set; }
        [JsonProperty("3DPLAN")]
        public _3DPLAN _3DPLAN { get; set; }
        public MPOrdering MPOrdering { get; set; }
        public XBYApplication XBYApplication { get; set; }
        public DSLS DSLS { get; set; }
        [JsonProperty("3DPASSPORT")]
        public _3DPASSPORT _3DPASSPORT { get; set; }
        public SCDataMgt SCDataMgt { get; set; }
    }

    /// <summary>
    /// Outer wrapper for deserializing a document whose single top-level key is R1132100503382,
    /// holding the service map above.
    /// </summary>
    public class R1132100503382_Root
    {
        public R1132100503382 R1132100503382 { get; set; }
    }

    /// <summary>
    /// Same single-url shape as the other service classes, bound to the SaaSMessagingService key by
    /// property name.
    /// </summary>
    public class SaaSMessagingService
    {
        public string url { get; set; }
    }


}
