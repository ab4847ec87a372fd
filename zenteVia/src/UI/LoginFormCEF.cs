/*
 * Shows a login page in an embedded CEF browser hosted by the form, or, when the wrapper DLL
 * cannot be found, reveals the warning controls that the designer hides. Load checks for the
 * wrapper, creates the COM application from a class ID, initializes it with a cache folder, starts
 * a browser inside the form's window, registers the handler for callbacks and navigates to the
 * passport logout URL. The application and browser are static, so every instance shares them, and
 * getCEFBrowser exposes the browser. When the handler raises closeloginform, the form closes on
 * its UI thread. FormClosing then reads the cookies for the passport URL and stores a CASTGC value
 * for that host in LoginUtils.m_DSServerInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolidWorks.Interop.swcefcomwrapper;
using zenteVia.Lang;
using zenteVia.Properties;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Drawing;

namespace zenteVia.UI
{
    internal partial class LoginFormCEF : Form
    {
        /// <summary>
        /// Load sets this to the passport base URL plus "/cas/logout", lower-cased. FormClosing
        /// queries cookies with this same string, so the two must agree.
        /// </summary>
        private string passportPageURL;
        /// <summary>
        /// Static and shared by all instances. Dispose releases it and sets it to null, and
        /// GetCookiesMgr and GetSyncCookies test for that null.
        /// </summary>
        private static SWCEFComApplication _dsCEFApp;
        /// <summary>
        /// Static, so getCEFBrowser can return it without a form instance. Dispose passes it to the
        /// unregister call.
        /// </summary>
        private static SWCEFComBrowser _cefBrowser;
        private SWCEFComSettings _cefSettings;
        /// <summary>
        /// Load subscribes to its closeloginform event only when the wrapper is found. Dispose sets
        /// it to null after unregistering it.
        /// </summary>
        private LoginBrowserHandlerCEF _cefBrowserHandler = new LoginBrowserHandlerCEF();
        /// <summary>
        /// Held in a field because the window icon is built from its HICON. The finalizer disposes
        /// it.
        /// </summary>
        private Bitmap ds_compassbmp;
        private bool _ceflogout = false;
        /// <summary>
        /// Set true only when Load finds the wrapper DLL. It gates browser startup and the cookie
        /// read in FormClosing.
        /// </summary>
        bool isCEFSetupInstall = false;

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-parameter overload,
        /// because C# prefers the overload that omits no arguments. _ceflogout therefore stays
        /// false.
        /// </summary>
        public LoginFormCEF()
        {
            DevLog.WriteLine("LoginFormCEF Null");
            InitializeComponent();
        }
        public LoginFormCEF(bool logout = false)
        {
            DevLog.WriteLine("LoginFormCEF Parameter");
            _ceflogout = logout;
            InitializeComponent();
        }
        /// <summary>
        /// BeginInvoke queues Close on the form's UI thread and returns at once. Callbacks can
        /// arrive on another thread, since Load sets MultiThreadedMessageLoop.
        /// </summary>
        void _cefBrowserHandler_closeloginform()
        {
            this.BeginInvoke(new MethodInvoker(this.Close));
        }
        /// <summary>
        /// Runs at garbage collection. It disposes the icon bitmap, then calls this class's Dispose
        /// to unregister the callback and release the COM application.
        /// </summary>
        ~LoginFormCEF()
        {
            DevLog.WriteLine("LoginFormCEF  ~LoginFormCEF");
            if (ds_compassbmp != null)
            {
                ds_compassbmp.Dispose();
            }
            Dispose();
            GC.Collect();
        }
        /// <summary>
        /// Returns null until a Load has created the browser.
        /// </summary>
        public static SWCEFComBrowser getCEFBrowser()
        {
            return _cefBrowser;
        }

        /// <summary>
        /// Check if CEF is present in machine.
        /// </summary>
        /// <returns></returns>
        private bool IsCEFInstalledOnMachine()
        {
            // Checks two places in order: the shared folder under common program files, then a cef
            // subfolder beside the running executable. The second check runs only if the first
            // file is missing.
            bool isFileExist = false;
            string swCEFCOMPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            swCEFCOMPath += "\\SOLIDWORKS Shared\\swcef\\SWCEFComWrapper.dll";
            DevLog.WriteLine("IsCEFInstalledOnMachine");
            try
            {
                if (File.Exists(swCEFCOMPath))
                {
                    isFileExist = true;
                }
                else
                {
                    //not installed - check direct from given path.
                    Process proc = Process.GetCurrentProcess();
                    if (proc != null)
                    {
                        string exePath = proc.MainModule.FileName;

                        if (!String.IsNullOrEmpty(exePath))
                        {
                            string currentDir = Path.GetDirectoryName(exePath);
                            string cefFolderPath = currentDir + "\\cef\\SWCEFComWrapper.dll";
                            if (File.Exists(cefFolderPath))
                            {
                                isFileExist = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the method returns false.
                DevLog.WriteExceptionInfo(ex);

            }
            return isFileExist;
        }

        private void LoginFormCEF_Load(object sender, EventArgs e)
        {
            DevLog.WriteLine("LoginFormCEF_Load");
            Guid classID = new Guid("3DB0ECFC-7271-457C-9C7B-5B6D48A73A2B");
            // throwOnError is false, so nothing leaves the Load handler before the try below and a
            // machine without the browser component still gets the not-installed warning.
            Type classType = System.Type.GetTypeFromCLSID(classID, false);
            try
            {
                LangResourceManager.Instance.Initialize();
                // The title falls back to a fixed string when the resource is missing or empty.
                string title = Resources.ResourceManager.GetString("TITLE");
                if (String.IsNullOrEmpty(title))
                {
                    title = "Login - 3DEXPERIENCE ID - Example Vendor";
                }
                this.Text = title;

                //set icon
                DevLog.WriteLine("Set icon ");
                Image image = Resource1.ds_compass;
                if (image != null)
                {
                    // The image is copied into a Bitmap so GetHicon can produce a handle for
                    // Icon.FromHandle.
                    ds_compassbmp = new Bitmap(Resource1.ds_compass);
                    if (ds_compassbmp != null)
                    {
                        IntPtr hIcon = ds_compassbmp.GetHicon();
                        var icon = System.Drawing.Icon.FromHandle(hIcon);
                        if (icon != null)
                        {
                            Icon = icon;
                            DevLog.WriteLine("Set icon success");
                        }
                    }
                }
                //set default size
                this.MinimumSize = new System.Drawing.Size(this.Width, this.Height);


                // The order matters. Settings are changed before InitCef because InitCef receives
                // them, and the browser must exist before its callback is registered.
                isCEFSetupInstall = IsCEFInstalledOnMachine();
                if(isCEFSetupInstall)
                {
                    _cefBrowserHandler.closeloginform += new LoginBrowserHandlerCEF.CloseLoginFormCEF_EventHandler(_cefBrowserHandler_closeloginform);
                    // If classType is null because the class is not registered while the DLL
                    // exists, CreateInstance throws and the catch below logs it.
                    _dsCEFApp = (SWCEFComApplication)Activator.CreateInstance(classType);

                    _cefSettings = _dsCEFApp.GetSwCEFComSettings(null);
                    _cefSettings.MultiThreadedMessageLoop = true;

                    // The cache goes under the temp folder, or under local application data when
                    // GetTempPath returns empty.
                    String tempFolderPath = Path.GetTempPath();
                    if (String.IsNullOrEmpty(tempFolderPath))
                    {
                        _cefSettings.CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "swcefcache");
                    }
                    else
                    {
                        _cefSettings.CachePath = Path.Combine(tempFolderPath, "swcefcache");
                    }

                    _dsCEFApp.InitCef(null, _cefSettings);
                    _cefBrowser = _dsCEFApp.GetSwCEFBrowser(null, 1);
                    // Dispose unregisters with the same id, browser and handler, so these
                    // arguments must stay in step.
                    _dsCEFApp.RegisterSwCEFBrowserCallback(null, 7777, _cefBrowser, _cefBrowserHandler);

                    passportPageURL = LoginUtils.getPassportURL();

                    DevLog.WriteLine("LoginFormCEF_Load isWebSiteIsAvailable passportPageURL " + passportPageURL);
                    // If the configured URL does not answer, the code falls back to a fixed
                    // production URL.
                    if (!SWHttpService.isWebSiteIsAvailable(passportPageURL, passportPageURL))
                    {
                        DevLog.WriteLine("use default passport production url in case if no POD installed");
                        passportPageURL = "https://iam.example";
                        DevLog.WriteLine("set  passportPageURL to " + passportPageURL);
                    }

                    DevLog.WriteLine(" " + passportPageURL + " is Available ");

                    // Lower-casing applies to the whole string, path included. GetCASCookie later
                    // takes the host from this same URL.
                    passportPageURL += "/cas/logout";
                    passportPageURL = passportPageURL.ToLower();
                    _cefBrowser.URL = passportPageURL;

                    // The browser is created as a child of the form's window. Its height leaves 30
                    // pixels free at the bottom.
                    _cefBrowser.StartBrowser((Int64)this.Handle);
                    if (_cefBrowser != null)
                    {
                        _cefBrowser.ResizeBrowser(this.Width, (this.Height - 30));
                    }
                }
                else
                {
                    // With no wrapper, the designer-hidden warning controls are shown, including
                    // the Ok button that closes the form.
                    pictureBox_IconWarning.Image = SystemIcons.Warning.ToBitmap();
                    groupBox1.Visible = true;
                    label_CEF_MSG.Visible = true;
                    pictureBox_IconWarning.Visible = true;
                    groupBox2.Visible = true;
                    richTextBox1.Visible = true;
                    button_close.Visible = true;
                }
                // Any exception in Load is logged, and the form stays open in whatever state it
                // had reached.
                this.BringToFront();
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
        }
        /// <summary>
        /// Returns null once Dispose has released the application.
        /// </summary>
        SWCEFComCookieManager GetCookiesMgr()
        {
            SWCEFComCookieManager cookiesMgr = null;
            if (_dsCEFApp != null)
            {
                cookiesMgr = _dsCEFApp.GetCookieManager(null, 1);
            }
            return cookiesMgr;
        }
        /// <summary>
        /// The new modifier hides Form.Dispose, so this runs only when called through a
        /// LoginFormCEF reference or from the finalizer.
        /// </summary>
        public new void Dispose()
        {
            DevLog.WriteLine("LoginFormCEF Dispose");
            try
            {
                if (_dsCEFApp != null)
                {
                    // The callback is unregistered before the COM object is released. Because the
                    // field is static, nulling it affects every instance, and a second call does
                    // nothing.
                    _dsCEFApp.UnRegisterSwCEFBrowserCallback(null, 7777, _cefBrowser, _cefBrowserHandler);
                    _cefBrowserHandler = null;
                    Marshal.ReleaseComObject(_dsCEFApp);
                    _dsCEFApp = null;
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
        }

        private void LoginFormCEF_FormClosing(object sender, FormClosingEventArgs e)
        {
            DevLog.WriteLine("\n\nLoginFormCEF_FormClosing():-");
            try
            {
                if (isCEFSetupInstall)
                {
                    string passportURL = passportPageURL;
                    string[] cookies = GetSyncCookies(passportURL);
                    DevLog.WriteLine("passportPageURL  : " + passportPageURL);

                    // The cookie value is written only when one is found, so an empty result
                    // leaves the stored CASCookie unchanged.
                    string loginCookie = GetCASCookie(cookies, passportURL);
                    DevLog.WriteLine("loginCookie found : " + !String.IsNullOrEmpty(loginCookie));
                    if (!String.IsNullOrEmpty(loginCookie))
                    {
                        LoginUtils.m_DSServerInfo.CASCookie = loginCookie;
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
        }

        /// <summary>
        /// Parses one cookie entry as a JSON object and reads one key. For example,
        /// {"name":"CASTGC","value":"v"} with key "name" returns "CASTGC". A missing key or a
        /// non-string value throws, the exception is logged, and the method returns null.
        /// </summary>
        private string getValueStr(string URLCookieInput, string searchSTR)
        {
            string returnStr = null;
            try
            {
                var serializer = new JavaScriptSerializer();
                dynamic returnObj = serializer.DeserializeObject(URLCookieInput);
                if (returnObj != null)
                {
                    returnStr = returnObj[searchSTR];
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return returnStr;
        }
        private string GetCASCookie(string[] arrayCookies, string URLstr)
        {
            string casCookie = null;
            DevLog.WriteLine("GetCASCookie ");
            try
            {
                // A null or malformed URL throws here, is logged, and the method returns null.
                Uri uriRequestUrl = new Uri(URLstr);
                string host = uriRequestUrl.Host.ToLower();
                DevLog.WriteLine("uriRequestUrl " + uriRequestUrl);
                if (arrayCookies != null)
                {
                    foreach (string infoCookie in arrayCookies)
                    {
                        DevLog.WriteLine("info cookie");
                        string domainName = getValueStr(infoCookie, "domain");
                        DevLog.WriteLine("domainName " + domainName);
                        // The comparison ignores case but needs an exact match, so a domain stored
                        // with a leading dot does not equal the host.
                        if (String.Compare(domainName.ToLower(), host, true) == 0)
                        {
                            string cookieName = getValueStr(infoCookie, "name");
                            // Any name containing CASTGC matches. If several cookies match, the
                            // last one wins.
                            if (cookieName.Contains("CASTGC"))
                            {
                                casCookie = getValueStr(infoCookie, "value");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }

            DevLog.WriteLine("ret casCookie found " + !String.IsNullOrEmpty(casCookie));
            return casCookie;
        }

        private string[] GetSyncCookies(string url)
        {
            try
            {
                if (_dsCEFApp != null)
                {
                    SWCEFComCookieManager cefCookieMgr = _dsCEFApp.GetCookieManager(null, 1);
                    // The as cast yields null if the COM call returns anything other than a string
                    // array. The method also returns null when the application is released or an
                    // exception occurs.
                    string[] cookies = cefCookieMgr.GetUrlCookiesSync(url) as string[];
                    return cookies;
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
            return null;
        }
        private void LoginFormCEF_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // The sender is the form itself. A 650 by 650 form gives a browser of 648 by 620,
                // 2 pixels narrower than the size Load uses.
                Control ctrl = (Control)sender;
                if (_cefBrowser != null)
                {
                    _cefBrowser.ResizeBrowser(ctrl.Bounds.Width - 2, ctrl.Bounds.Height - 30);
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteExceptionInfo(ex);
            }
        }

        /// <summary>
        /// Closing raises FormClosing, which skips the cookie read when the wrapper was not found.
        /// </summary>
        private void button_close_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
