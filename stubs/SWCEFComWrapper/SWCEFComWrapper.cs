// Stand-in for the COM interop types of the embedded browser (CEF) wrapper, an outside component
// that the login window creates by CLSID. Only the members that UI/LoginFormCEF.cs and
// UI/LoginBrowserHandlerCEF.cs use are declared. The real component is a native COM server that
// Mono cannot create, so on this machine the login window takes its "not installed" branch and
// nothing here is ever instantiated.
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swcefcomwrapper
{
    [ComImport, Guid("6C1E4C2B-0D7A-4E0B-9B1F-3A5E2B7C9D01"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface SWCEFComApplication
    {
        SWCEFComSettings GetSwCEFComSettings(object reserved);
        void InitCef(object reserved, SWCEFComSettings settings);
        SWCEFComBrowser GetSwCEFBrowser(object reserved, int browserId);
        void RegisterSwCEFBrowserCallback(object reserved, int callbackId, SWCEFComBrowser browser, SWCEFComBrowserHandler handler);
        void UnRegisterSwCEFBrowserCallback(object reserved, int callbackId, SWCEFComBrowser browser, SWCEFComBrowserHandler handler);
        SWCEFComCookieManager GetCookieManager(object reserved, int browserId);
    }

    [ComImport, Guid("6C1E4C2B-0D7A-4E0B-9B1F-3A5E2B7C9D02"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface SWCEFComSettings
    {
        bool MultiThreadedMessageLoop { get; set; }
        string CachePath { get; set; }
    }

    [ComImport, Guid("6C1E4C2B-0D7A-4E0B-9B1F-3A5E2B7C9D03"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface SWCEFComBrowser
    {
        string URL { get; set; }
        void StartBrowser(long parentWindowHandle);
        void ResizeBrowser(int width, int height);
    }

    [ComImport, Guid("6C1E4C2B-0D7A-4E0B-9B1F-3A5E2B7C9D04"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface SWCEFComCookieManager
    {
        /// <summary>Each element is one cookie as a JSON object with domain, name and value.</summary>
        object GetUrlCookiesSync(string url);
    }

    /// <summary>The callbacks the browser makes into the login window's handler.</summary>
    [Guid("6C1E4C2B-0D7A-4E0B-9B1F-3A5E2B7C9D05"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface SWCEFComBrowserHandler
    {
        void AddressChangeNotify(string NewAddress);
        bool BeforePopupNotify(string URL, ref bool Popup);
        void LoadEndNotify(int httpStatus);
        void LoadStartNotify(int TransitionType);
        void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward);
        void BrowserCreatedNotify();
        void BeforeDownloadNotify(ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog);
        void DownloadCompletedNotify(string DownloadPathName);
        void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation);
        void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode);
        void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType);
        void BeforeResourceLoadNotify(ref string URLStr, ref string requestTypeName);
        void GetAuthCredentialsNotify(ref string origin_url, ref bool isProxy, ref string host, int port, ref string realm, ref string scheme,
                                      ref bool shouldContinue, ref string username, ref string password);
        void ResourceLoadCompleteNotify(string RequestURL, string jsonStr);
        void EscapeKeyNotify();
        void SetOwnerWndHandle(long BHandle);
    }
}
