using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoldeLix.JSONHandling;
using zenteVia.Utils;

namespace zenteVia
{
    /// <summary>
    /// The shared state of the login manager (settings, stored ticket, last profile) and the calls
    /// that ask the passport and the platform services for the signed-in session.
    /// </summary>
    class LoginUtils
    {
        public static ServerInfo m_DSServerInfo = new ServerInfo();
        public static api_authenticated_user_me_Response m_api_authenticated_user_me_Response;
        /// <summary>
        /// Set by getCASCookie when the passport answers the stored ticket with its login page.
        /// </summary>
        public static bool RedirectToLogin = false;
        public static SWProductInfo ProductInfo;

        const string sharedServerKey = @"Software\Tellenix Systemes\SolidWorks Shared\Servers\3DEXPERIENCE";
        const string profileQuery = "/api/authenticated/user/me";
        const string rolesQuery = "/api/pull/self/roles";
        const string transientAuthQuery = "/api/v2/transient-authentication";
        const string serviceInstancePath = "/api/v1/platform/service/instance";
        const string assistantServiceName = "AssemblyStructureAssistant";

        /// <summary>
        /// Transient tokens per ticket and service address, with the moment each one expires.
        /// </summary>
        static readonly Dictionary<string, KeyValuePair<string, DateTime>> transientTokens = new Dictionary<string, KeyValuePair<string, DateTime>>();

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref Int32 lpdwSize, Int32 dwFlags, IntPtr lpReserved);
        const int INTERNET_COOKIE_HTTPONLY = 0x2000;

        public static void preSetupLM()
        {
            string processName;
            ProductInfo = new SWProductInfo(SWHttpService.isPlatFormSupported(out processName)
                ? SWProductInfo.enProductCode.SW_PLATFORM : SWProductInfo.enProductCode.SW_DESKTOP);
            initLauncherInfo();
        }

        /// <summary>
        /// Reads the settings of the application key into m_DSServerInfo; true when they give a
        /// passport URL.
        /// </summary>
        public static bool initLauncherInfo()
        {
            m_DSServerInfo.PassportUrl = RegUtils.Get3DExpSTRFromRegistry("PassportURL").TrimEnd('/');
            m_DSServerInfo.Tenant = RegUtils.Get3DExpSTRFromRegistry("Tenant");
            m_DSServerInfo.Cluster = RegUtils.Get3DExpSTRFromRegistry("Cluster");
            m_DSServerInfo.SubCluster = RegUtils.Get3DExpSTRFromRegistry("SubCluster");
            m_DSServerInfo.RegistryURL = RegUtils.Get3DExpSTRFromRegistry("RegistryURL").TrimEnd('/');
            m_DSServerInfo.IsInit = !string.IsNullOrEmpty(m_DSServerInfo.PassportUrl);
            DevLog.WriteLine("initLauncherInfo PassportUrl: " + m_DSServerInfo.PassportUrl + " Tenant: " + m_DSServerInfo.Tenant, true);
            return m_DSServerInfo.IsInit;
        }

        public static string getPassportURL()
        {
            return m_DSServerInfo.PassportUrl;
        }

        public static string getLoginManagerPassportUrlDefault()
        {
            return m_DSServerInfo.LoginManagerPassportUrlDefault;
        }

        public static string getTenantId()
        {
            return m_DSServerInfo.Tenant;
        }

        public static string getRegistryURL()
        {
            return m_DSServerInfo.RegistryURL;
        }

        /// <summary>
        /// The ticket of the session: one the login window left in m_DSServerInfo is stored under
        /// the application key; otherwise the stored one of the application key, then of the shared
        /// key. A ticket the passport answers with its login page sets RedirectToLogin, is cleared
        /// everywhere and gives "".
        /// </summary>
        public static string getCASCookie()
        {
            string appKey = RegUtils.getApplicationSubKey();
            string stored = RegUtils.Get3DExpSTRFromRegistry("CAS");
            string casCookie = m_DSServerInfo.CASCookie;
            if (!string.IsNullOrEmpty(casCookie))
            {
                if (casCookie != stored)
                    RegUtils.saveCAScookieToRegistry(appKey, casCookie);
            }
            else
            {
                casCookie = string.IsNullOrEmpty(stored) ? (RegUtils.getValueFromHKCU(sharedServerKey, "CAS") as string ?? "") : stored;
                m_DSServerInfo.CASCookie = casCookie;
            }

            if (!string.IsNullOrEmpty(casCookie))
            {
                bool redirectionToLogin;
                string mediaType;
                ServerAPI.sendWEBrequest(profileQuery, m_DSServerInfo, out redirectionToLogin, out mediaType);
                if (redirectionToLogin)
                {
                    DevLog.WriteLine("getCASCookie: the passport no longer takes the stored ticket", true);
                    RedirectToLogin = true;
                    RegUtils.clearAllCAScookieInRegistry(m_DSServerInfo);
                    casCookie = "";
                }
            }
            return casCookie;
        }

        /// <summary>
        /// The CASTGC value in the Windows cookie store for the URL; "" when there is none or the
        /// store's library is missing.
        /// </summary>
        public static string GetCasCookieWinINet(string url)
        {
            string casCookie = "";
            try
            {
                int size = 4096;
                StringBuilder cookieData = new StringBuilder(size);
                if (!InternetGetCookieEx(url, null, cookieData, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) && size > cookieData.Capacity)
                {
                    cookieData = new StringBuilder(size);
                    InternetGetCookieEx(url, null, cookieData, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
                }
                foreach (string cookie in cookieData.ToString().Split(';'))
                {
                    string nameValue = cookie.Trim();
                    if (nameValue.StartsWith("CASTGC") && nameValue.Contains("="))
                        casCookie = nameValue.Substring(nameValue.IndexOf('=') + 1);
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                DevLog.WriteLine("GetCasCookieWinINet: the Windows cookie store is not available: " + e.Message, true);
            }
            return casCookie;
        }

        /// <summary>
        /// Keeps whether the add-in is loaded as "True" or "False" in the application key.
        /// </summary>
        public static void setUESAddInStatus(bool isUESAddinLoaded)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegUtils.getApplicationSubKey()))
            {
                key.SetValue("UESAddInStatus", isUESAddinLoaded.ToString());
            }
        }

        #region platform services

        /// <summary>
        /// The reply of the service registry for the signed-in user:
        /// { tenant: { service: { "url": ... } } }, or "" with no session or no reply.
        /// </summary>
        static string getPlatformServicesJson()
        {
            if (string.IsNullOrEmpty(getRegistryURL()) || string.IsNullOrEmpty(getCASCookie()))
                return "";
            string contentType;
            string json = readAll(ServerAPI.GetUserPlatFormData(getRegistryURL() + serviceInstancePath, m_DSServerInfo, out contentType));
            return contentType.StartsWith("application/json") ? json : "";
        }

        static string readAll(Stream stream)
        {
            if (stream == null)
                return "";
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public static Dictionary<string, Dictionary<string, string>> serviceinfo()
        {
            string json = getPlatformServicesJson();
            if (string.IsNullOrEmpty(json))
                return null;
            var services = new Dictionary<string, Dictionary<string, string>>();
            foreach (JProperty tenant in JObject.Parse(json).Properties())
            {
                services[tenant.Name] = ((JObject)tenant.Value).Properties()
                    .ToDictionary(service => service.Name, service => (string)service.Value["url"] ?? "");
            }
            return services;
        }

        static string getServiceURLTenant(string tenantID, string serviceName)
        {
            return JSONUtils.GetServiceUrlfromJOSNContent(getPlatformServicesJson(), tenantID, serviceName);
        }

        public static string getServiceURL(string serviceName)
        {
            return getServiceURLTenant(getTenantId(), serviceName);
        }

        public static string getPassportURLTenant(string tenantID)
        {
            return getServiceURLTenant(tenantID, "3DPASSPORT");
        }

        public static string getMyAppsURLTenant(string tenantID)
        {
            return getServiceURLTenant(tenantID, "3DCOMPASS");
        }

        public static string getMyAppsURL()
        {
            return getServiceURL("3DCOMPASS");
        }

        public static string getSpaceURL()
        {
            return getServiceURL("3DSPACE");
        }

        public static string get3DSwymURL()
        {
            return getServiceURL("MIREVIK");
        }

        public static string getPlatFormURLfromServer()
        {
            return getServiceURL("3DDASHBOARD");
        }

        /// <summary>
        /// The passport's JSON reply to the query for the signed-in session, or "" with no session
        /// or when the reply is not JSON.
        /// </summary>
        static string getPassportJson(string queryString)
        {
            if (string.IsNullOrEmpty(getCASCookie()))
                return "";
            bool redirectionToLogin;
            string mediaType;
            string reply = ServerAPI.sendWEBrequest(queryString, m_DSServerInfo, out redirectionToLogin, out mediaType);
            return mediaType == "application/json" ? reply : "";
        }

        /// <summary>
        /// Every platform (tenant) the user belongs to, with the roles held on it; null with no
        /// session.
        /// </summary>
        static List<Platform> getUserPlatforms()
        {
            string json = getPassportJson(rolesQuery);
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonConvert.DeserializeObject<api_pull_self_roles>(json).platforms ?? new List<Platform>();
        }

        public static List<string> getTenantIdFromServer()
        {
            List<Platform> platforms = getUserPlatforms();
            return platforms == null ? null : platforms.Select(platform => platform.id).ToList();
        }

        public static string getTenantIdListFromServer()
        {
            List<string> tenantIDs = getTenantIdFromServer();
            return tenantIDs == null ? "" : string.Join(",", tenantIDs);
        }

        static Platform findPlatform(List<Platform> platforms, string tenantID)
        {
            return platforms.FirstOrDefault(platform => string.Equals(platform.id, tenantID, StringComparison.OrdinalIgnoreCase));
        }

        public static string getTenantNameFromServer()
        {
            List<Platform> platforms = getUserPlatforms();
            Platform current = platforms == null ? null : findPlatform(platforms, getTenantId());
            return current == null ? "" : current.name;
        }

        /// <summary>
        /// The role ids held on the tenant joined by commas, or, with confirmAccess, "true" when the
        /// user is an active member of the tenant and "false" otherwise. "" with no session.
        /// </summary>
        public static string getUserRoles(string selectedTenant, bool confirmAccess)
        {
            List<Platform> platforms = getUserPlatforms();
            if (platforms == null)
                return "";
            Platform platform = findPlatform(platforms, selectedTenant);
            if (confirmAccess)
                return (platform != null && platform.active).ToString().ToLower();
            return platform == null || platform.roles == null ? "" : string.Join(",", platform.roles.Select(role => role.id));
        }

        #endregion

        #region transient authentication

        static TransAuthRes requestTransientAuth(string serviceURL)
        {
            string query = transientAuthQuery + (string.IsNullOrEmpty(serviceURL) ? "" : "?service=" + HttpUtility.UrlEncode(serviceURL));
            string json = getPassportJson(query);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<TransAuthRes>(json);
        }

        /// <summary>
        /// The address that signs a browser in with a transient token of this session; "" with no
        /// session.
        /// </summary>
        public static string getTransientAuthURL()
        {
            TransAuthRes reply = requestTransientAuth(null);
            return reply == null ? "" : reply.x3ds_auth_url ?? "";
        }

        /// <summary>
        /// A transient token for the service of the current tenant, kept until it expires.
        /// </summary>
        public static string getTransientAuthenticationTokenForService(string serviceName)
        {
            return getTransientToken(getServiceURL(serviceName));
        }

        static string getTransientToken(string serviceURL)
        {
            if (string.IsNullOrEmpty(serviceURL))
                return "";
            string cacheKey = m_DSServerInfo.CASCookie + "|" + serviceURL;
            KeyValuePair<string, DateTime> cached;
            if (transientTokens.TryGetValue(cacheKey, out cached) && cached.Value > DateTime.UtcNow)
                return cached.Key;

            TransAuthRes reply = requestTransientAuth(serviceURL);
            DateTime arrived = DateTime.UtcNow;
            if (reply == null || string.IsNullOrEmpty(reply.access_token))
                return "";
            transientTokens[cacheKey] = new KeyValuePair<string, DateTime>(reply.access_token, arrived.AddSeconds(reply.expires_in));
            return reply.access_token;
        }

        /// <summary>
        /// Sends the prompt of the conversation to the assembly-structure assistant of the current
        /// tenant and returns its answer, or "" with no session or no answer.
        /// </summary>
        public static string getAssemblyStrucResponse(string prompt, string conversationID)
        {
            string assistantURL = getServiceURL(assistantServiceName);
            string token = getTransientToken(assistantURL);
            if (string.IsNullOrEmpty(token))
                return "";
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string request = JsonConvert.SerializeObject(new { prompt = prompt, conversationId = conversationID });
                string reply = client.UploadString(assistantURL + "/api/chat", request);
                return (string)JObject.Parse(reply)["answer"] ?? "";
            }
        }

        /// <summary>
        /// Downloads the image through the signed-in session into the PreviewImages folder under
        /// the temp path and returns the file's path; "" with no session or when no image comes.
        /// </summary>
        public static string getDownloadedPreviewImgPath(string imageURL)
        {
            if (string.IsNullOrEmpty(getCASCookie()))
                return "";
            string contentType;
            using (Stream image = ServerAPI.GetUserPlatFormData(imageURL, m_DSServerInfo, out contentType))
            {
                if (image == null || !contentType.StartsWith("image/"))
                    return "";
                string folder = Path.Combine(Path.GetTempPath(), "PreviewImages");
                Directory.CreateDirectory(folder);
                string extension = "." + contentType.Substring("image/".Length).Split(';')[0].Trim();
                string imagePath = Path.Combine(folder, MiscUtils.GetStringHash(imageURL) + extension);
                using (FileStream file = File.Create(imagePath))
                    image.CopyTo(file);
                return imagePath;
            }
        }

        #endregion
    }
}
