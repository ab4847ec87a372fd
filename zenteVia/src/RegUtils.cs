/*
 * Reads and writes login settings in the Windows registry. It looks up server URLs under a
 * machine-wide application key, reads per-user values under a subkey chosen from the current
 * process name, and stores or blanks the CAS cookie value under per-user keys.
 * getApplicationSubKey picks the HKEY_CURRENT_USER subkey that Get3DExpSTRFromRegistry and
 * clearAllCAScookieInRegistry both use, so one process reads and clears the same place.
 * getLoginManagerRegStr turns any failure into null without a message. The other methods that have
 * try blocks log the exception and show it in a message box.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace zenteVia
{
    class RegUtils
    {
        /// <summary>
        /// SolidworksApplicationKey and loginManagerServiceSubKey together form the
        /// HKEY_LOCAL_MACHINE path that getLoginManagerRegStr opens; the value-name constants are
        /// read under that path.
        /// </summary>
        public const string loginServiceName = "SOLIDWORKSLoginManager";
        public const string SolidworksApplicationKey = "Software\\SolidWorks";
        public const string loginManagerServiceSubKey = "LoginManager";
        public const string loginManagerloginServerURL = "SolidworksLoginBaseUrl";
        public const string loginManagerResetPwdStrVaL = "SolidworksLoginResetPasswordUrl";
        public const string loginManagerCreateAccStrVaL = "SolidworksLoginCreateAccountUrl";
        public const string loginManagerLoginPageUrl = "SolidworksLoginPageUrl";

        /// <summary>
        /// Default value of SolidworksLoginPageUrl
        /// </summary>
        public const string loginManagerLoginPageUrlDefault = "https://login.solidworks.com/nidp/app/login?id=swapp&option=credential&lang=en";
        public const string loginManagerLoginServiceUrlDefault = "https://login.solidworks.com";

        public const string loginManagerPassportMyLoginPageUrlDefault = "https://eu1-ds-iam.3dexperience.3ds.com/3DPassport/my-profile";
        public const string loginManagerPassportLoginServiceUrlDefault = "https://eu1-ds-iam.3dexperience.3ds.com/3DPassport/login";
        public const string loginManagerPassportLogoutpageUrl = "https://eu1-ds-iam.3dexperience.3ds.com/cas/logout";

        /// <summary>
        /// Opens the application key under HKEY_LOCAL_MACHINE, then its login subkey, and returns
        /// the named value cast to string. A missing key at either level gives null, and so does a
        /// missing value.
        /// </summary>
        public static String getLoginManagerRegStr(String regValStr)
        {
            try
            {
                //check if login server is defined on custom key.
                RegistryKey solidworksKey = Registry.LocalMachine.OpenSubKey(SolidworksApplicationKey);

                // A missing application key returns null before any child key is opened.
                if (solidworksKey != null)
                {
                    // Both the parent and the child key handles are disposed on the way out.
                    using (RegistryKey parentKey = solidworksKey)
                        solidworksKey = parentKey.OpenSubKey(loginManagerServiceSubKey);
                    if (solidworksKey != null)
                    {
                        using (solidworksKey)
                            return (String)solidworksKey.GetValue(regValStr);
                    }
                    return null;
                }
                return null;
            }
            catch (Exception)
            {
                // A value that is not a string makes the cast throw, and an access error throws
                // too; both end here as null with nothing logged.
                return null;
            }
        }



        /// <summary>
        /// Blanks the stored login status and the CAS value in both the per-process subkey and the
        /// shared subkey, then clears the in-memory cookie on serverInfoIn. If any write throws,
        /// the remaining steps are skipped, the in-memory cookie is left unchanged, and the error
        /// is shown to the user.
        /// </summary>
        public static void clearAllCAScookieInRegistry(ServerInfo serverInfoIn)
        {
            try
            {
                DevLog.WriteLine("\n\n clearAllCAScookieInRegistry():=>");
                //Write Solidworks Login status.
                string subKey = @"Software\SolidWorks\SOLIDWORKS 2026\General\Last Run SolidWorks";
                // CreateSubKey opens the key with write access and creates it if it is missing, so
                // the value exists as an empty string afterwards. OpenSubKey would be read-only
                // and could return null.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    key.SetValue("SOLIDWORKS_LOGIN_STATUS", "");
                }
            
                string applicationSubKey = getApplicationSubKey();
                string sharedSubKey = @"Software\Tellenix Systemes\SolidWorks Shared\Servers\3DEXPERIENCE";
         
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(applicationSubKey))
                {
                    key.SetValue("CAS", "");
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sharedSubKey))
                {
                    key.SetValue("CAS", "");
                }

                // This is reached only after all three registry writes succeeded.
                serverInfoIn.CASCookie = "";
            }
            catch (Exception ex)
            {
                DevLog.WriteLine("Exception: " + ex.Message);
                DevLog.WriteLine(ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the raw registry object, or null when the key is missing, the key holds no
        /// values, or the named value is absent. The checks after the read only log and never
        /// change the result.
        /// </summary>
        public static Object getValueFromHKCU(string subKey, string keyName)
        {
            DevLog.WriteLine("getValueFromHKCU: " + subKey + " KeyName: " + keyName);
            Object regValue = null;
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(subKey))
                {
                    if (regKey != null)
                    {
                        // A key with no values skips GetValue, so regValue stays null.
                        if (regKey.ValueCount > 0)
                        {
                            regValue = regKey.GetValue(keyName);
                        }
                        if (regValue != null)
                        {
                            DevLog.WriteLine("regValue: " + regValue.ToString());
                        }
                        else
                        {
                            DevLog.WriteLine("regValue: is NUll for " + keyName);
                        }
                        // An empty string value is still returned; it is only logged as empty.
                        if (regValue != null && string.IsNullOrEmpty(regValue.ToString()))
                        {
                            DevLog.WriteLine("regValue: is empty for " + keyName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteLine("Exception: " + ex.Message);
                DevLog.WriteLine(ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
            return regValue;
        }

        /// <summary>
        /// Reads a value from the per-process subkey and returns it as a string, or an empty string
        /// when it is absent. A non-string value, such as a DWORD, makes the cast throw; that is
        /// logged and shown, and the result stays empty.
        /// </summary>
        public static String Get3DExpSTRFromRegistry(String valueName)
        {
            string retString = "";
            DevLog.WriteLine("Get3DExpSTRFromRegistry:" + valueName);
            try
            {
                string subKey = getApplicationSubKey();
                Object regValue = getValueFromHKCU(subKey, valueName);

                if (regValue != null)
                {
                    retString = (string)regValue;
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteLine("Exception: " + ex.Message);
                DevLog.WriteLine(ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
            DevLog.WriteLine("retString: " + retString);
            return retString;

        }

        /// <summary>
        /// Writes the cookie as the CAS value under the given HKEY_CURRENT_USER subkey and creates
        /// the key if needed. The log records only whether the cookie is empty, not its text.
        /// </summary>
        public static void saveCAScookieToRegistry(string subKey, string validCAScookie)
        {
            DevLog.WriteLine("saveCAScookieToRegistry:" + (string.IsNullOrEmpty(validCAScookie) ? "empty" : "set"));
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    key.SetValue("CAS", validCAScookie);
                }
            }
            catch (Exception ex)
            {
                DevLog.WriteLine("Exception: " + ex.Message);
                DevLog.WriteLine(ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds an on-premise passport URL from the stored RegistryURL value. A missing or empty
        /// value is returned unchanged as an empty string.
        /// </summary>
        public static string getPassportLogInURLForOnPremise()
        {
            DevLog.WriteLine("getPassportLogInURLForOnPremise: ");
            string urlForOnPremise = Get3DExpSTRFromRegistry("RegistryURL");

            if (!string.IsNullOrEmpty(urlForOnPremise))
            {
                // The URL is cut after ".com"; a URL without ".com" keeps its scheme and host.
                int comEnd = urlForOnPremise.IndexOf(".com") + 4;
                // IndexOf returns -1 when ".com" is absent, so comEnd becomes 3 and the test falls
                // through to the Uri branch. A value with a host ending in .com followed by a path
                // keeps only the text up to ".com". new Uri throws for a value that is not an
                // absolute URI, and this method does not catch it.
                urlForOnPremise = comEnd > 3 ? urlForOnPremise.Substring(0, comEnd) : new Uri(urlForOnPremise).GetComponents(UriComponents.Scheme | UriComponents.Host, UriFormat.UriEscaped);
                // The fixed port and path are appended to whichever base was kept, giving
                // base:453/iam.
                urlForOnPremise += ":453/iam";
            }
            DevLog.WriteLine("urlForOnPremise: " + urlForOnPremise);
            return urlForOnPremise;
        }

        /// <summary>
        /// Maps the lowercased name of the current process to an application folder name and builds
        /// the per-user subkey path from it. Unknown process names keep the default folder.
        /// </summary>
        public static string getApplicationSubKey()
        {
            string app = "SolidWorksPDM";
            Process currProcess = Process.GetCurrentProcess();
            if (currProcess != null && !String.IsNullOrEmpty(currProcess.ProcessName))
            {
                // The name is lowercased before matching, so every case label must be lowercase to
                // match.
                switch (currProcess.ProcessName.ToLower())
                {
                    case "draftsight":
                        app = "DraftSight PDM";
                        break;
                    // Both rendering processes share one folder.
                    case "sldworksvisualize":            
                    case "offlinerendererconsole":
                        app = "SolidWorks Visualize PDM";
                        break;
                    case "electricalschematicdesign":
                        app = "SolidWorks Electrical PDM";
                        break;
                    case "solidworks inspection":
                        app = "SolidWorks Inspection PDM";
                        break;
                }
            }
            string subKey = @"Software\Tellenix Systemes\"+app+"\\Servers\\3DEXPERIENCE";
            return subKey;
        }
    }
}
