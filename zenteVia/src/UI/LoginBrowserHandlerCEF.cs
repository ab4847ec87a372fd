/*
 * Closes the login browser once a page finishes loading at an address outside the sign-in flow, by
 * raising closeloginform. The CEF wrapper reports each address change to AddressChangeNotify,
 * which records it in a static field. LoadEndNotify then checks that last recorded address when a
 * load finishes, so it judges whichever address was reported most recently. The other handler
 * callbacks have empty bodies, and BeforePopupNotify only returns true.
 */
using SolidWorks.Interop.swcefcomwrapper;
namespace zenteVia.UI
{
    class LoginBrowserHandlerCEF : SWCEFComBrowserHandler, System.IDisposable
    {
        public delegate void CloseLoginFormCEF_EventHandler();

        /// <summary>
        /// Raised by close with no arguments; when nothing is subscribed, close only writes a log
        /// line.
        /// </summary>
        public event CloseLoginFormCEF_EventHandler closeloginform;

        public void close()
        {
            DevLog.WriteLine("LoginBrowserHandlerCEF close ", true, 23, "close");
            if (closeloginform != null)
            {
                DevLog.WriteLine("closeloginform call ", true, 26, "close");
                closeloginform();
                
            }
            else
            {
                DevLog.WriteLine("closeloginform is null ", true, 31, "close");
            }
           
        }

        /// <summary>
        /// Static, so the last address is shared by every instance of this handler in the process,
        /// not kept per browser.
        /// </summary>
        private static string _newURLAddress;

        public void AddressChangeNotify(string NewAddress)
        {
            _newURLAddress = NewAddress;
        }

        public bool BeforePopupNotify(string URL, ref bool Popup)
        {
            return true;
        }

        public void LoadEndNotify(int httpStatus)
        {
            try
            {
                // ToLower makes the checks case-insensitive. An empty address, or one containing
                // "Login" or "Forgot" anywhere (the query string included), counts as part of the
                // sign-in flow and clears the stored address instead of closing.
                if (!string.IsNullOrEmpty(_newURLAddress)
                    && !_newURLAddress.ToLower().Contains("login")
                  && !_newURLAddress.ToLower().Contains("forgot"))
                {
                    // An address that contains "okta" but neither word above neither closes nor
                    // clears, so the stored value stays until the next address change.
                    if (!_newURLAddress.ToLower().Contains("okta"))
                    {
                        DevLog.WriteLine("LoadEndNotify _newURLAddress:" + _newURLAddress, true, 66, "LoadEndNotify");
                        DevLog.WriteLine("call  close ", true, 67, "LoadEndNotify");

                        close();
                    }
                }
                else
                {
                    _newURLAddress = "";
                }
                
            }
            catch (System.Exception e)
            {
                DevLog.WriteExceptionInfo(e);
            }
        }

        public void LoadStartNotify(int TransitionType)
        {
        }

        public void LoadingStateChangeNotify(bool IsLoading, bool CanGoBack, bool CanGoForward)
        {
        }

        public void BrowserCreatedNotify()
        {
        }

        public void BeforeDownloadNotify(ref string DownloadPathName, ref bool CanBeDownloaded, ref bool ShowSaveAsDialog)
        {
        }

        public void DownloadCompletedNotify(string DownloadPathName)
        {
        }

        public void BeforeBrowseNotify(string RequestURL, bool UserGesture, bool IsRedirect, ref bool cancelNavigation)
        {
        }

        public void ResourceRedirectNotify(string OldURLStr, ref string NewURLStr, int StatusCode)
        {
        }

        public void ResourceResponseNotify(ref string URLStr, ref bool ModifyRequest, int ResourceType)
        {
        }

        public void BeforeResourceLoadNotify(ref string URLStr, ref string requestTypeName)
        {
        }

        public void GetAuthCredentialsNotify(ref string origin_url, ref bool isProxy, ref string host, int port, ref string realm, ref string scheme,
                                                      ref bool shouldContinue
                                                      , ref string username, ref string password)
        {
        }

        public void ResourceLoadCompleteNotify(string RequestURL, string jsonStr)
        {
        } 

        public void EscapeKeyNotify()
        {
        }

        public void SetOwnerWndHandle(long BHandle)
        {
        }

        /// <summary>
        /// Releases nothing itself; it only suppresses finalization for this object.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }

    }
}
