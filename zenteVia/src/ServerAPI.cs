/*
 * Sends authenticated requests to the passport server by attaching the stored CAS ticket cookie
 * under the names the server expects, and fetches platform data either directly or through a local
 * hub proxy. RemoveCasCookieKey strips a known name= prefix from the stored cookie. GetCASTGCKey
 * and GetCASTGCStringWithClusterIds build the cookie names, and SetCasCookieToContainer adds the
 * cookies to a CookieContainer for the passport URL. GetUserPlatFormData hands off to
 * GetUserPlatFormDataZTNA when isZTNA reports the hub is on; that path rewrites URLs to plain http
 * and sends them through the localhost port found by getHubProxyPortZTNA. The request methods set
 * the process-wide ServicePointManager.SecurityProtocol before creating a request. Errors inside
 * their try blocks are logged and turned into a null stream or a string.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;

using System.Windows.Forms;

namespace zenteVia
{
    class ServerAPI
    {
        /// <summary>
        /// Returns the host with its first label dropped, so a host a.b.c gives b.c. A host with no
        /// dot gives an empty string: IndexOf returns -1, startIndex becomes 0, and the test fails.
        /// </summary>
        private static string GetDomain(String iUrl)
        {
            string retVal = "";
            Uri uri = new Uri(iUrl);
            String host = uri.Host;
            int startIndex = host.IndexOf(".") + 1;
            if (startIndex > 0)
            {
                retVal = host.Substring(startIndex);
            }
            return retVal;
        }


        /// <summary>
        /// Adds two cookies that carry the stored ticket value to the container for the passport
        /// URL. It does nothing when the container, the passport URL or the stored cookie is empty.
        /// With a cluster, the cluster-named cookie is scoped to the parent domain and the
        /// tenant-suffixed cookie to the passport host. Without a cluster, plain CASTGC goes to the
        /// parent domain, and the second cookie takes the tenant-suffixed name only on multi-tenant
        /// servers.
        /// </summary>
        private static void SetCasCookieToContainer(CookieContainer iContainer, ServerInfo m_DSServerInfoIn)
        {
            if (iContainer == null || string.IsNullOrEmpty(m_DSServerInfoIn.PassportUrl) || string.IsNullOrEmpty(m_DSServerInfoIn.CASCookie))
            {
                return;
            }
            // The stored cookie may still carry its name= prefix; only the bare value is sent
            // under each name.
            String casCookieKeyNeeded = RemoveCasCookieKey(m_DSServerInfoIn);
            // The domain from GetDomain extends the domain-scoped cookie to sibling hosts. A
            // cookie created without a domain gets the passport host when it is added with the
            // Uri.
            String domain = GetDomain(m_DSServerInfoIn.PassportUrl);
            Uri passportUrlUri = new Uri(m_DSServerInfoIn.PassportUrl);


            if (m_DSServerInfoIn.HaveCluster)
            {
                // If Cluster or SubCluster is empty, the name is empty, and the Cookie constructor
                // throws for an empty name. No try in this method catches it.
                Cookie clusterCookie = new Cookie(GetCASTGCStringWithClusterIds(m_DSServerInfoIn.Cluster, m_DSServerInfoIn.SubCluster), casCookieKeyNeeded, "/", domain);
                Cookie tenantCookie = new Cookie(GetCASTGCKey(true, m_DSServerInfoIn.Tenant), casCookieKeyNeeded);
                iContainer.Add(passportUrlUri, tenantCookie);
                iContainer.Add(passportUrlUri, clusterCookie);
                return;
            }

            // When IsMultiTenant is false, the second cookie below has this same name, so one name
            // is added once domain-scoped and once host-scoped.
            Cookie defaultCookie = new Cookie(GetCASTGCKey(false, m_DSServerInfoIn.Tenant), casCookieKeyNeeded, "/", domain);
            Cookie hostCookie = new Cookie(GetCASTGCKey(m_DSServerInfoIn.IsMultiTenant, m_DSServerInfoIn.Tenant), casCookieKeyNeeded);
            iContainer.Add(passportUrlUri, defaultCookie);
            iContainer.Add(passportUrlUri, hostCookie);

        }

        /// <summary>
        /// Returns CASTGC, or CASTGC_ plus the lowercased tenant when iWithTenant is set and the
        /// tenant is non-empty. For example, tenant ABC with iWithTenant gives CASTGC_abc, and
        /// without it gives CASTGC. A null tenant throws on Length.
        /// </summary>
        private static String GetCASTGCKey(bool iWithTenant, string tenantIDIn)
        {
            String castGCKey = "CASTGC";
            if (iWithTenant && tenantIDIn.Length > 0)
            {
                castGCKey = castGCKey + "_" + tenantIDIn.ToLower();
            }
            return castGCKey;
        }

        /// <summary>
        /// Builds the lowercase name CASTGC_cluster_subcluster, so cluster EU and subcluster X1
        /// give CASTGC_eu_x1. If either part is null or empty, it returns an empty string, which
        /// RemoveCasCookieKey checks before use.
        /// </summary>
        public static String GetCASTGCStringWithClusterIds(String clusterNameIn, string subClusterNameIn)
        {
            DevLog.WriteLine("GetCASTGCStringWithClusterIds");
            DevLog.WriteLine("clusterNameIn " + clusterNameIn);
            DevLog.WriteLine("subClusterNameIn " + subClusterNameIn);
            String clusterCookieName = "";
            if (string.IsNullOrEmpty(subClusterNameIn) || string.IsNullOrEmpty(clusterNameIn))
            {
                return clusterCookieName;

            }
            clusterCookieName = "CASTGC" + "_" + clusterNameIn.ToLower() + "_" + subClusterNameIn.ToLower();
            return clusterCookieName;
        }


        /// <summary>
        /// Returns true when the DSYCommunicationHub environment variable has any non-empty value,
        /// unless a ZTNA_OFF value under the per-user general settings key converts to true.
        /// Without the variable, the registry is not read at all.
        /// </summary>
        public static Boolean isZTNA()
        {
            bool ZTNA = false;
            string env_DSYCommunicationHub = System.Environment.GetEnvironmentVariable("DSYCommunicationHub");
            if (!string.IsNullOrEmpty(env_DSYCommunicationHub))
            {
                DevLog.WriteLine("DSYCommunicationHub ENV is Set");
                ZTNA = true;
                string ZTNA_KeyPath = String.Format(@"Software\SolidWorks\SolidWorks {0}\General", "2026");
                DevLog.WriteLine("getZTNA_Key Path : " + ZTNA_KeyPath);

                RegistryKey ZTNA_Key = Registry.CurrentUser.OpenSubKey(ZTNA_KeyPath);
                if (ZTNA_Key != null)
                {
                    // A missing value is null, and Convert.ToBoolean(null) gives false. A number
                    // gives true when non-zero. A string must read True or False; any other string
                    // throws FormatException, which this method does not catch.
                    bool ZTNA_OFF = Convert.ToBoolean(ZTNA_Key.GetValue("ZTNA_OFF"));

                    if (ZTNA_OFF)
                    {
                        ZTNA = false;
                        DevLog.WriteLine("ZTNA_OFF  is Set , Disable ZTNA related code ");
                    }
                    ZTNA_Key.Close();
                }
                DevLog.WriteLine("getZTNA_Key :- " + ZTNA.ToString());

            }
            return ZTNA;
        }

        /// <summary>
        /// Finds the local hub proxy port. It first reads the RUNNING_ComHubPort registry value. If
        /// that is 0 or missing and the environment variable is exactly "1", it reads the port file
        /// under local application data. A result of 0 means no port was found. isZTNA accepts any
        /// non-empty variable, so a value such as "true" enables hub mode but skips this file
        /// fallback.
        /// </summary>
        public static int getHubProxyPortZTNA()
        {
            using (var timer = new FuncElapsedTimeTracker("getHubProxyPortZTNA"))
            {

                Int32 ZTNA_Port = 0;
                // The path is always the SolidWorksPDM key, whatever the host process.
                string ZTNA_KeyPath = @"Software\Tellenix Systemes\SolidWorksPDM\Servers\3DEXPERIENCE";
                DevLog.WriteLine("RUNNING_ComHubPort At: " + ZTNA_KeyPath);

                RegistryKey ZTNA_Key = Registry.CurrentUser.OpenSubKey(ZTNA_KeyPath);
                if (ZTNA_Key != null)
                {
                    // A missing value converts to 0. A non-numeric string makes Convert.ToInt32
                    // throw, and nothing here catches it.
                    ZTNA_Port = Convert.ToInt32(ZTNA_Key.GetValue("RUNNING_ComHubPort"));
                    ZTNA_Key.Close();
                }

                DevLog.WriteLine("getZTNA_Key from registry:- " + ZTNA_Port.ToString());

                if (ZTNA_Port == 0)
                {
                    // Second method: read the hub port file when the gateway is set by environment variable
                    string env_DSYCommunicationHub = System.Environment.GetEnvironmentVariable("DSYCommunicationHub");
                    if (env_DSYCommunicationHub == "1")
                    {
                        string userLocalAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                        string ZTNA_PortFile = userLocalAppData + @"\DassaultSystemes\CATTemp\ENOUSWC\decdshub.port";
                        // A missing file or non-numeric content leaves the port 0.
                        int.TryParse(System.IO.File.Exists(ZTNA_PortFile) ? System.IO.File.ReadAllText(ZTNA_PortFile) : "", out ZTNA_Port);
                    }
                    DevLog.WriteLine("decdshub.port  ZTNA_Port is: " + ZTNA_Port.ToString());
                }
                return ZTNA_Port;
            }
        }


        /// <summary>
        /// Rebuilds the URL as http and keeps its host, path, query and fragment. For example,
        /// https on port 443 with path /a and query b=1 becomes http with the same host, /a?b=1 and
        /// no explicit port, while https on 8443 keeps port 8443.
        /// </summary>
        public static string Url4ws(string url)
        {
            using (var timer = new FuncElapsedTimeTracker("Url4ws"))
            {

                DevLog.WriteLine("Url4ws URL in :- " + url);

                Uri requestUri = new System.Uri(url);
                UriBuilder newUri = new UriBuilder();
                // Only https is rewritten. Any other scheme is not copied, so the builder keeps
                // its default http scheme.
                if (requestUri.Scheme == "https") { newUri.Scheme = "http"; }

                newUri.Host = requestUri.Host;

                // A default port (443 for https, 80 for http) is left out so the http default
                // applies. Any other port is carried over unchanged.
                if (requestUri.Scheme == "https" && requestUri.Port != 443) { newUri.Port = requestUri.Port; }
                if (requestUri.Scheme == "http" && requestUri.Port != 80) { newUri.Port = requestUri.Port; }

                newUri.Path = requestUri.AbsolutePath;
                // UriBuilder adds its own ? and # separators, so the leading ones are removed to
                // avoid doubling them.
                newUri.Query = requestUri.Query.StartsWith("?") ? requestUri.Query.Substring(1) : requestUri.Query;
                newUri.Fragment = requestUri.Fragment.StartsWith("#") ? requestUri.Fragment.Substring(1) : requestUri.Fragment;

                DevLog.WriteLine("Url4ws URL out :- " + newUri.ToString());

                return newUri.ToString();

            }
        }
        /// <summary>
        /// Requests a CAS service ticket for urlWebServices through the local hub proxy and returns
        /// the response stream. It returns null when no port is found or the request fails.
        /// </summary>
        public static System.IO.Stream GetUserPlatFormDataZTNA(string urlWebServices, ServerInfo m_DSServerInfoIn)
        {
            using (var timer = new FuncElapsedTimeTracker("GetUserPlatFormDataZTNA"))
            {
                System.IO.Stream platformStream = null;
                DevLog.WriteLine("urlWebServices:- " + urlWebServices);

                string iPassportUrl = m_DSServerInfoIn.PassportUrl;
                DevLog.WriteLine("iPassportUrl :- " + iPassportUrl);

                string iCasCookie = m_DSServerInfoIn.CASCookie;
                DevLog.WriteLine("iCasCookie :- " + (string.IsNullOrEmpty(iCasCookie) ? "empty" : "set"));

                Int32 ZTNA_Port = getHubProxyPortZTNA();
                DevLog.WriteLine("ZTNA_Port :- " + ZTNA_Port.ToString());

                // Port 0 skips the request entirely, so the caller gets null.
                if (ZTNA_Port != 0)

                {

                    // cookie is set only for HTTP protocol so we need to convert url to from http to http4ws (mean http)

                    iPassportUrl = Url4ws(iPassportUrl);
                    urlWebServices = Url4ws(urlWebServices);

                    // The service URL is URL-encoded so that its own query stays inside the single
                    // service parameter.
                    string urlTicket = iPassportUrl + "/cas/login?service=" + HttpUtility.UrlEncode(urlWebServices);
                    DevLog.WriteLine("urlTicket :- " + urlTicket);

                    DevLog.WriteLine("adding SecurityProtocol SecurityProtocolType.Tls11");
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    HttpWebRequest authTicket = (HttpWebRequest)WebRequest.Create(urlTicket);
                    // The hub listens on localhost at the discovered port and carries the plain
                    // http request.
                    string proxyUrl = string.Format("http://localhost:{0}",ZTNA_Port);

                    var proxy = new WebProxy(proxyUrl);
                    authTicket.Proxy = proxy;
                    DevLog.WriteLine(" authTicket.Proxy:- " + authTicket.Proxy.ToString());

                    authTicket.Method = "GET";
                    authTicket.CookieContainer = new CookieContainer();

                    // The cookies come from LoginUtils.m_DSServerInfo; the argument supplies only
                    // the passport URL.
                    SetCasCookieToContainer(authTicket.CookieContainer, LoginUtils.m_DSServerInfo);

                    try
                    {
                        WebResponse response = authTicket.GetResponse();
                        DevLog.WriteLine("authTicket authResp :- " + response.ToString());

                        // The caller owns the returned stream and must close it to release the
                        // response.
                        platformStream = response.GetResponseStream();
                        DevLog.WriteLine("authTicket retVal :- " + platformStream.ToString());
                    }
                    catch (Exception exp)
                    {
                        DevLog.WriteLine("Exception: " + exp.Message);
                        DevLog.WriteLine(exp.StackTrace);
                        platformStream = null;
                    }
                }
                return platformStream;
            }
        }

        /// <summary>
        /// Fetches urlWebServices through the passport's CAS login endpoint with the ticket cookies
        /// attached. It returns the body stream and sets responseContentType, or returns null with
        /// an empty content type on failure.
        /// </summary>
        public static System.IO.Stream GetUserPlatFormData(string urlWebServices, ServerInfo m_DSServerInfoIn, out string responseContentType)
        {
            DevLog.WriteLine("\n\n GetUserPlatFormData():=>");
            System.IO.Stream platformStream = null;
            responseContentType = string.Empty;
            string iPassportUrl = m_DSServerInfoIn.PassportUrl;
            string ProxyUserNameIn = m_DSServerInfoIn.ProxyUserName;
            string ProxyPasswordIn = m_DSServerInfoIn.ProxyPassword;

            // An empty cookie only logs; the request still goes out, and SetCasCookieToContainer
            // then adds no cookies.
            if (string.IsNullOrEmpty(m_DSServerInfoIn.CASCookie))
            {
                DevLog.WriteLine("\n\n m_DSServerInfoIn.CASCookie is Empty ");
            }

            // This URL is used only on the direct path; the hub path builds its own from
            // http-converted addresses.
            String urlTicket = iPassportUrl + "/cas/login?service=" + HttpUtility.UrlEncode(urlWebServices);

            DevLog.WriteLine("urlTicket" + urlTicket);

            // In hub mode, responseContentType stays empty because GetUserPlatFormDataZTNA does
            // not report it.
            if (isZTNA())
            {
                return GetUserPlatFormDataZTNA(urlWebServices, m_DSServerInfoIn);
            }

            DevLog.WriteLine("adding SecurityProtocol SecurityProtocolType.Tls11");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpWebRequest authTicket = (HttpWebRequest)WebRequest.Create(urlTicket);

            // Missing proxy credentials fall back to the ones SWHttpService returns for the
            // passport URL.
            if (string.IsNullOrEmpty(ProxyUserNameIn))
            {
                ProxyUserNameIn = SWHttpService.GetProxyUsername(iPassportUrl);
            }
            if (string.IsNullOrEmpty(ProxyPasswordIn))
            {
                ProxyPasswordIn = SWHttpService.GetProxyPassword(iPassportUrl);
            }

            DevLog.WriteLine("ProxyUserNameIn - " + ProxyUserNameIn);
            DevLog.WriteLine("ProxyPasswordIn - " + (string.IsNullOrEmpty(ProxyPasswordIn) ? "empty" : "set"));

            // Credentials go onto the default proxy the request picked up, if there is one.
            if (authTicket.Proxy != null)
            {
                authTicket.Proxy.Credentials = new NetworkCredential(ProxyUserNameIn, ProxyPasswordIn);
            }

            authTicket.Method = "GET";
            authTicket.CookieContainer = new CookieContainer();

            SetCasCookieToContainer(authTicket.CookieContainer, m_DSServerInfoIn);

            try
            {
                WebResponse response = authTicket.GetResponse();
                platformStream = response.GetResponseStream();
                responseContentType = response.ContentType;
                DevLog.WriteLine("responseContentType - " + responseContentType);
            }
            catch (Exception exp)
            {
                // A WebException for a non-success status also lands here, so the caller sees
                // null.
                DevLog.WriteExceptionInfo(exp);
                platformStream = null;
            }
            return platformStream;
        }
        /// <summary>
        /// Strips known cookie-name prefixes from the stored cookie: CASTGC=, the tenant-suffixed
        /// name=, and the cluster name= when both cluster parts are set. Replace removes every
        /// occurrence, not only a leading one. For example, CASTGC_t1=abc with tenant t1 is
        /// unchanged by the first step and becomes abc after the second.
        /// </summary>
        public static String RemoveCasCookieKey(ServerInfo m_DSServerInfoIn)
        {
            String casCookieValue = m_DSServerInfoIn.CASCookie.Replace(GetCASTGCKey(false, m_DSServerInfoIn.Tenant) + "=", "");
            casCookieValue = casCookieValue.Replace(GetCASTGCKey(true, m_DSServerInfoIn.Tenant) + "=", "");
            String clusterKey = GetCASTGCStringWithClusterIds(m_DSServerInfoIn.Cluster, m_DSServerInfoIn.SubCluster);
            if (!string.IsNullOrEmpty(clusterKey))
            {
                casCookieValue = casCookieValue.Replace(clusterKey + "=", "");
            }
            return casCookieValue;
        }

        /// <summary>
        /// Does the same stripping as the overload above, with the cookie, tenant and cluster parts
        /// passed in separately. A null iCasCookie or tenant throws.
        /// </summary>
        public static String RemoveCasCookieKey(string iCasCookie, string tenantIDIn, string clusterNameIn, string subClusterNameIn)
        {
            DevLog.WriteLine("RemoveCasCookieKey , clusterNameIn: " + clusterNameIn + ",  subClusterNameIn: " + subClusterNameIn);
            String casCookieValue = iCasCookie.Replace(GetCASTGCKey(false, tenantIDIn) + "=", "");
            casCookieValue = casCookieValue.Replace(GetCASTGCKey(true, tenantIDIn) + "=", "");
            String clusterKey = GetCASTGCStringWithClusterIds(clusterNameIn, subClusterNameIn);
            if (!string.IsNullOrEmpty(clusterKey))
            {
                casCookieValue = casCookieValue.Replace(clusterKey + "=", "");
            }
            return casCookieValue;
        }
        /// <summary>
        /// Sends a GET to PassportUrl plus APIQueryString with the ticket cookies and returns the
        /// body text. MediaType receives the response media type. redirectionToLogin is set when an
        /// HTML body looks like the login page. An empty stored cookie returns an empty string
        /// without sending a request.
        /// </summary>
        public static string sendWEBrequest(string APIQueryString, ServerInfo m_DSServerInfoIn, out bool redirectionToLogin, out string MediaType)
        {
            String returnString = "";
            MediaType = "";
            DevLog.WriteLine("\n sendWEBrequest: Call:--  " +
                "\n PassportUrl: " + m_DSServerInfoIn.PassportUrl +
                "\n Cookie: " + (string.IsNullOrEmpty(m_DSServerInfoIn.CASCookie) ? "empty" : "set") +
                "\n APIQueryString: " + APIQueryString +
                "\n clusterNameIn: " + m_DSServerInfoIn.Cluster +
                "\n subClusterNameIn: " + m_DSServerInfoIn.SubCluster);
            redirectionToLogin = false;
            if (string.IsNullOrEmpty(m_DSServerInfoIn.CASCookie))
            {
                DevLog.WriteLine("\n Error cookie is empty doing return");
                return returnString;
            }
            try
            {
                String casCookieKeyNeeded = RemoveCasCookieKey(m_DSServerInfoIn);

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                Uri passportUrlUri = new Uri(m_DSServerInfoIn.PassportUrl);

                //add cookie
                var handler = new HttpClientHandler();
                // The capacity of 20 caps how many cookies this container holds in total.
                handler.CookieContainer = new CookieContainer(20);

                // These names match the ones SetCasCookieToContainer adds below, which adds the
                // same names again with its domain-scoped variants.
                if (m_DSServerInfoIn.HaveCluster)
                {
                    handler.CookieContainer.Add(passportUrlUri, new Cookie(GetCASTGCStringWithClusterIds(m_DSServerInfoIn.Cluster, m_DSServerInfoIn.SubCluster), casCookieKeyNeeded));
                    handler.CookieContainer.Add(passportUrlUri, new Cookie(GetCASTGCKey(true, m_DSServerInfoIn.Tenant), casCookieKeyNeeded));
                }
                else
                {
                    handler.CookieContainer.Add(passportUrlUri, new Cookie(GetCASTGCKey(false, m_DSServerInfoIn.Tenant), casCookieKeyNeeded));
                    handler.CookieContainer.Add(passportUrlUri, new Cookie(GetCASTGCKey(m_DSServerInfoIn.IsMultiTenant, m_DSServerInfoIn.Tenant), casCookieKeyNeeded));
                }
                SetCasCookieToContainer(handler.CookieContainer, m_DSServerInfoIn);
                HttpClient client = new HttpClient(handler);
                String url = m_DSServerInfoIn.PassportUrl + APIQueryString;

                // .Result blocks the calling thread until the response arrives.
                using (HttpResponseMessage response = client.GetAsync(url).Result)
                {
                    using (HttpContent content = response.Content)
                    {
                        // need to blocking method to fill content
                        string result = content.ReadAsStringAsync().Result;
                        DevLog.WriteLine("\n result client.GetAsync : " + result);
                        returnString = result;


                        string responseCode = response.StatusCode.ToString();
                        DevLog.WriteLine("\n response1 code : " + responseCode);
                        if (String.Compare(responseCode, "Redirect", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // After followed redirects, RequestMessage is the last request sent,
                            // so this path belongs to the final URL.
                            string finalPath = response.RequestMessage.RequestUri.AbsolutePath;
                            // lets consider "/3DPassport/login" as login redirection destination
                            if (String.Compare(finalPath, "/3DPassport/login", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // the cookie is expired then clear detected cookies
                                RegUtils.clearAllCAScookieInRegistry(LoginUtils.m_DSServerInfo);
                            }
                        }

                        // redirection to login page
                        var contentHeaders = response.Content.Headers;
                        // ContentType is null when the response has no content type header. The
                        // access then throws into the catch, and the body already stored in
                        // returnString is returned.
                        DevLog.WriteLine("\n contentHeaders.ContentType.MediaType : " + contentHeaders.ContentType.MediaType);
                        MediaType = contentHeaders.ContentType.MediaType;

                        if (contentHeaders.ContentType.MediaType == "application/json")
                        {
                            DevLog.WriteLine("\n OK . we got json string as return  ");
                        }
                        else if (contentHeaders.ContentType.MediaType == "text/html")
                        {
                            DevLog.WriteLine("\n Not expected return value  .  check for redirection to login  ");

                            // Only full HTML documents are checked, and any one of the three
                            // markers marks a redirect to login.
                            if (result.Contains("<!DOCTYPE html>"))
                            {

                                // content contain <!DOCTYPE html>
                                // check is it expected json 
                                // example 
                                // <title>Login</title>   // if SP 20-30
                                // configData.pageId = "login";  if status code is 226 SP 30
                                if (result.Contains("<title>Login") || result.Contains("configData.pageId = \"login\"") || result.Contains("DS/W3DPassport/login"))
                                {

                                    DevLog.WriteLine("\n  *** sldloginmanger detected redirection to login page ");
                                    redirectionToLogin = true;
                                }
                            }
                        }
                    }
                    response.Dispose();
                }
                client.Dispose();
                handler.Dispose();
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            // After an exception, this may already hold the body text read before the failure.
            return returnString;
        }
        /// <summary>
        /// GETs the URL using the caller's cookie container, so cookies set by the response are
        /// added to it for the next request. It returns the body and sets ContentTypeOut, or
        /// returns an empty string on failure.
        /// </summary>
        public static String SendGetWebRequest(string LoginPassportUrl, ref CookieContainer cookies, out String ContentTypeOut)
        {
            String returnString = "";

            ContentTypeOut = string.Empty;

            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                var loginGetrequest = (HttpWebRequest)WebRequest.Create(LoginPassportUrl);

                loginGetrequest.Method = "GET";
                loginGetrequest.CookieContainer = cookies;

                // GetResponse throws WebException for non-success status codes, so those also end
                // in the catch with an empty result.
                WebResponse res = loginGetrequest.GetResponse();
                System.IO.Stream retStream = res.GetResponseStream();
                if (retStream != null)
                {
                    ContentTypeOut = res.ContentType;
                    StreamReader MyReader = new System.IO.StreamReader(retStream);
                    returnString = MyReader.ReadToEnd();
                }
                // Closing the response also releases the stream read above.
                res.Close();
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return returnString;
        }
        /// <summary>
        /// POSTs PostDataStr as UTF-8 and shares the caller's cookie container in the same way as
        /// SendGetWebRequest. ContentTypeIn and Accept set their headers only when non-empty. It
        /// returns the body and sets ContentTypeOut, or returns an empty string on failure.
        /// </summary>
        public static String SendPostWebRequest(String Url, ref CookieContainer cookies, String PostDataStr, out String ContentTypeOut,
            string ContentTypeIn = "", string Accept = "")
        {
            // Accept - overide for wanted content type 
            String returnString = "";

            ContentTypeOut = string.Empty;

            try
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                HttpWebRequest loginPostrequest = (HttpWebRequest)WebRequest.Create(Url);
                byte[] send = System.Text.Encoding.UTF8.GetBytes(PostDataStr);
                loginPostrequest.Method = "POST";
                if (!string.IsNullOrEmpty(ContentTypeIn))
                {
                    loginPostrequest.ContentType = ContentTypeIn;
                }

                if (!string.IsNullOrEmpty(Accept))
                {
                    loginPostrequest.Accept = Accept;
                }

                // Content-Length must be the UTF-8 byte count, not the character count: "aé" is 2
                // characters but 3 bytes.
                loginPostrequest.ContentLength = send.Length;
                loginPostrequest.CookieContainer = cookies;

                // The body must be fully written and the stream closed before GetResponse is
                // called.
                using (System.IO.Stream requestStream = loginPostrequest.GetRequestStream())
                    requestStream.Write(send, 0, send.Length);

                using (HttpWebResponse resp = (HttpWebResponse)loginPostrequest.GetResponse())
                {
                    ContentTypeOut = resp.ContentType;
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                        returnString = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Non-success statuses raise WebException here too, so they also return an empty
                // string.
                DevLog.WriteExceptionInfo(ex);
            }
            return returnString;
        }
    }
}
