/*
 * Session state that the ServerAPI and RegUtils statics read and write: the request code reads
 * PassportUrl, CASCookie, Tenant, Cluster and SubCluster to name and fill the ticket cookies, and
 * clearAllCAScookieInRegistry blanks CASCookie after its registry writes. HaveCluster picks
 * cluster-plus-tenant cookie names over tenant-only ones, and IsMultiTenant decides whether the
 * second tenant-only cookie is named CASTGC_tenant or plain CASTGC. The properties pass values
 * straight through to their fields without checks, so callers must set PassportUrl and Tenant
 * before any request that builds cookies.
 */
using System;
using System.Collections.Generic;

namespace zenteVia
{
    /// <summary>
    /// Holds the platform endpoints, the stored CAS ticket, the tenant and cluster ids and the
    /// proxy credentials for one signed-in session.
    /// </summary>
    class ServerInfo
    {
        /// <summary>
        /// Reachable only through LoginManagerPassportUrlDefault; the constructor sets PassportUrl
        /// to empty, not to this value.
        /// </summary>
        const string loginManagerPassportUrlDefault = "https://eu1.iam.3dexperience.3ds.com";
        
        private String m_MyAppsURL;
        private String m_PassportUrl;
        private String m_PlatformURL;
        private String m_SpaceURL;
        private String m_SwymURL;
        private string m_Platforms;
        /// <summary>
        /// May hold the bare ticket or one prefixed with a cookie name and "=", since
        /// RemoveCasCookieKey strips those prefixes before sending. Empty means no ticket:
        /// sendWEBrequest then returns "" and SetCasCookieToContainer adds nothing.
        /// </summary>
        private String m_CASCookie;
        private string m_RegistryURL;
        private string m_ProxyUserName;
        /// <summary>
        /// When empty, GetUserPlatFormData asks SWHttpService for a password for the passport URL
        /// instead.
        /// </summary>
        private string m_ProxyPassword;
        /// <summary>
        /// Lower-cased when it becomes part of a CASTGC_ cookie name, and matched against
        /// PassportUrl by IsMultiTenant.
        /// </summary>
        private string m_Tenant;
        private string m_Cluster;
        private string m_SubCluster;
        /// <summary>
        /// The value -1 means no port has been set. The constructor does not reset it.
        /// </summary>
        private Int32 m_HubProxyPort = -1;
        bool m_isInit;
        private bool m_UserAvatarUpdated;
        List<string> tenantIDsList = new List<string>();
        public Dictionary<string, string> map_TenantID_NAME;

        /// <summary>
        /// Every string starts as "", not null, so the Length and IndexOf calls in these properties
        /// do not throw on a fresh instance.
        /// </summary>
        public ServerInfo()
        { 
            MyAppsURL = string.Empty;
            PassportUrl = string.Empty;
            PlatformURL = string.Empty;
            SpaceURL = string.Empty;
            Platforms = string.Empty;
            CASCookie = string.Empty;
            RegistryURL = string.Empty;
            ProxyUserName = string.Empty;
            ProxyPassword = string.Empty;
            Tenant = string.Empty;
            IsInit = false;
            // Stays null until something assigns it, so reading it on a fresh instance needs a
            // null check.
            map_TenantID_NAME = null;
            Cluster = string.Empty;
            SubCluster = string.Empty;
            SwymURL = string.Empty;
            UserAvatarUpdated = false;
    }

        public String PlatformURL
        {
            get { return m_PlatformURL; }
            set { m_PlatformURL = value; }
        }

        public String Platforms
        {
            get { return m_Platforms; }
            set { m_Platforms = value; }
        }

        public String MyAppsURL
        {
            get { return m_MyAppsURL; }
            set { m_MyAppsURL = value; }
        }

       

        public String PassportUrl
        {
            get { return m_PassportUrl; }
            set { m_PassportUrl = value; }
        }
        /// <summary>
        /// Gets the Default Passport URL
        /// </summary>
        public string LoginManagerPassportUrlDefault
        {
            get
            {
                return loginManagerPassportUrlDefault;
            }
        }
        public String CASCookie
        {
            get { return m_CASCookie; }
            // clearAllCAScookieInRegistry sets this to "" only after all registry writes succeed.
            set { m_CASCookie = value;}
        }
        public string ProxyUserName
        {
            get { return m_ProxyUserName; }
            set { m_ProxyUserName = value; }
        }
        public string ProxyPassword
        {
            get { return m_ProxyPassword; }
            set { m_ProxyPassword = value; }
        }
        public string Tenant
        {
            get { return m_Tenant; }
            set { m_Tenant = value; }
        }

        public string RegistryURL
        {
            get { return m_RegistryURL; }
            set { m_RegistryURL = value; }
        }
        

        public bool IsInit
        {
            get { return m_isInit; }
            set { m_isInit = value; }
        }

        public string SpaceURL
        {
            get { return m_SpaceURL; }
            set { m_SpaceURL = value; }
        }

        public string Cluster
        {
            get { return m_Cluster; }
            set { m_Cluster = value; }
        }

        public string SubCluster
        {
            get { return m_SubCluster; }
            set { m_SubCluster = value; }
        }

        public Int32  HubProxyPort
        {
            get { return m_HubProxyPort ; }
            set { m_HubProxyPort  = value; }
        }

        /// <summary>
        /// Both parts must be set. With only one part, the cookie code falls back to the tenant
        /// names.
        /// </summary>
        public bool HaveCluster
        {
            get
            {
                return !string.IsNullOrEmpty(Cluster) && !string.IsNullOrEmpty(SubCluster);
            }
        }
        

        public bool IsMultiTenant
        {
            get
            {
                // The empty check matters because IndexOf with an empty string returns 0, which
                // would mark every URL as multi-tenant. A null Tenant or PassportUrl throws here.
                if (Tenant.Length > 0)
                {
                    return (PassportUrl.IndexOf(Tenant, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                else
                {
                    return false;
                }
            }
        }

        public string SwymURL
        {
            get { return m_SwymURL; }
            set { m_SwymURL = value; }
        }

        public bool UserAvatarUpdated
        {
            get { return m_UserAvatarUpdated; }
            set { m_UserAvatarUpdated = value; }
        }
    }
}
