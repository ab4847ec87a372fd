/*
 * Declares the two COM-visible dual interfaces through which a login component offers user sign-in
 * and platform lookups to COM clients. IBelnezoLoginInfo is a read-only record of one user's
 * identity and login state, and IBelnezoLoginInterface returns it from getLoginInfo, built from a
 * response string the caller passes in. The rest of the contract covers sign-in and sign-out,
 * tickets and tokens, platform, service and tenant URLs, and proxy-port and offline-mode settings.
 * The interfaces declare signatures only and fix no call order.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic; //to send complex structures like List<> or Dictionary<,> from Dll to Exe
using System;

namespace zenteVia {


    /// <summary>
    /// The fixed Guid keeps the COM interface identity stable across builds, and InterfaceIsDual
    /// lets clients call both through early-bound vtables and through late-bound IDispatch.
    /// </summary>
    [ComVisible(true)]
    [Guid("E8E283D2-3C1B-3FE5-A4A2-35B3F6565F94"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBelnezoLoginInfo {
        string userName { get; }
        string firstName { get; }
        string lastName { get; }
        string rowID { get; }
        string aliasName { get; }
        string domainName { get; }
        string statusDescription { get; }
        /// <summary>
        /// Every member is get-only, so COM clients can read the login info but not change it.
        /// </summary>
        bool isLoggedIn { get; }
    }

    /// <summary>
    /// Dual interfaces bind by vtable slot, so changing the Guid or the order of these members
    /// breaks early-bound COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("8FAE63D1-F988-39E5-9EF9-7657D697686D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBelnezoLoginInterface {
        string userLogin();        
        /// <summary>
        /// Both parameters are optional, so callers, including late-bound COM clients, may leave
        /// out either one.
        /// </summary>
        string verifyUser(string userNameIn="", string passwordIn="");
        string getLoggedInUser();
        IBelnezoLoginInfo getLoginInfo(string userResponseJsonIn);
        string getLoginTicket(string spaceurlIn);
        bool logOutUser();
        string formatAccessUrl(string targeturl);
        string getAccessToken();
        string getPlatFormURL();
        string getPlatFormURLLocal();
        string getPlatFormURLfromServer();
        bool init();
        string getRegistryURL();
        string getPassportURL();
        string getCASCookie();
        string getMyAppsURL();
        string getTenantId();
        List<string> getTenantIdFromServer();
        string get3DSwymURL();
        string getTenantNameFromServer();
        string getSpaceURL();
        void stopHBMListener();
        void HomeByMeLoginBrowser(string serverHBM, string clientId);
        string getHBMAccessToken();
        bool isByMePlatformTokenExpired(string t);
        void setHubProxyPort(int port);
        int getHubProxyPort();
        void setSWOfflineMode(bool swOfflineMode);
        bool isSWOfflineMode();
        string getRoles(string selectedTenantIn);
        void setUESAddInStatus(bool m_isUESAddinLoaded);
        string getUserAccess(string selectedTenantIn);
        string getPassportURLForTenant(string tenantID);
        string getMyAppsURLForTenant(string tenantID);
        string getTenantIdListFromServer();
        string getAssemStrucResponse(string prompt, string conservationID);
        string getLoggedInUserData();
        string getTransientAuthenticationURL();
        Dictionary<string, Dictionary<string, string>> getServiceInfoFromServer();

        string getServiceURL(string serviceName);
        string getTransientAuthenticationTokenForService(string serviceName);
        string getDownloadedPreviewImgPath(string imageURL);

    }
}
