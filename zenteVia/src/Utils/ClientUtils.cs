/*
 * Builds passport URLs for a given environment and falls back to fixed defaults.
 * getPassportUrlInClientUtils opens a WebClient read on the supplied base address and returns that
 * address only if the read opens. Any exception, including one from a null or unreachable address,
 * yields the default passport login URL. getPassportUrlMyProfile and getPassportUrlLogout each run
 * that probe and compare the result with the default: a match selects the matching fixed page,
 * otherwise a path is appended to the probed base. The remaining constants are shared names and
 * defaults that these methods do not read.
 */
using System;
using Microsoft.Win32;

namespace zenteVia.Utils
{
    class ClientUtils
    {
        public const string loginServiceName = "SOLIDWORKSLoginManager";
        public const string SolidworksApplicationKey = "Software\\SolidWorks";
        public const string loginManagerServiceSubKey = "LoginManager";
        public const string loginManagerloginServerURL = "SolidworksLoginBaseUrl";
        public const string loginManagerResetPwdStrVaL = "SolidworksLoginResetPasswordUrl";
        public const string loginManagerCreateAccStrVaL = "SolidworksLoginCreateAccountUrl";
        public const string loginManagerLoginPageUrl = "SolidworksLoginPageUrl";
        public const string loginManagerLoginPageUrlDefault = "https://login.vendor.example/nidp/app/login?id=swapp&option=credential&lang=en";
        public const string loginManagerLoginServiceUrlDefault = "https://login.vendor.example";
        public const string loginManagerPassportMyLoginPageUrlDefault = "https://passport.vendor.example/3DPassport/my-profile";
        public const string loginManagerPassportLoginServiceUrlDefault = "https://passport.vendor.example/3DPassport/login";
        public const string loginManagerPassportLogoutpageUrl = "https://passport.vendor.example/cas/logout";
        public static string getPassportUrlInClientUtils(string passportURLin)// added for eapi/passport to support all environments
        {
            String sPassportUrl = "";
            DevLog.WriteLine("getPassportUrlInClientUtils", true, 33, "getPassportUrlInClientUtils");
            sPassportUrl = passportURLin;
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    bool success = false;
                    // Opening the read stream makes a real network request. The stream is disposed
                    // right away, so the call only tests whether the address can be reached and
                    // never reads the response body.
                    using (client.OpenRead(sPassportUrl))
                    {
                        success = true;
                        DevLog.WriteLine("Able to connect to sPassportUrl " + sPassportUrl, true, 47, "getPassportUrlInClientUtils");
                    }

                    if (!success)
                    {
                        sPassportUrl = loginManagerPassportLoginServiceUrlDefault;
                        DevLog.WriteLine("set sPassportUrl -  loginManagerPassportLoginServiceUrlDefault https://passport.vendor.example/3DPassport/login", true, 53, "getPassportUrlInClientUtils");
                    }
                }
            }
            catch (Exception e)
            {
                DevLog.WriteExceptionInfo(e);
                // Returned straight from the catch, so the final log line is skipped on failure.
                return loginManagerPassportLoginServiceUrlDefault;
            }

            DevLog.WriteLine("getPassportUrl sPassportUrl - " + sPassportUrl, true, 63, "getPassportUrlInClientUtils");
            return sPassportUrl;
        }
        public static string getPassportUrlMyProfile(string passportURLin)// added for eapi/passport to support all environments
        {
            String smyProfileUrl = "";
            DevLog.WriteLine("getPassportUrlMyProfile", true, 70, "getPassportUrlMyProfile");
            // The probe runs here and again on the next line, so a reachable base costs two
            // requests. If the supplied base is itself the default login URL, this branch is
            // skipped even when that URL is reachable, and the fixed profile page is returned.
            if (!(String.Equals(getPassportUrlInClientUtils(passportURLin), loginManagerPassportLoginServiceUrlDefault)))
            {
                // For a reachable base X this yields X followed by "/3DPassport/my-profile". A
                // trailing slash on X therefore produces a double slash.
                smyProfileUrl = getPassportUrlInClientUtils(passportURLin) + @"/3DPassport/my-profile";
            }
            else
            {
                smyProfileUrl = loginManagerPassportMyLoginPageUrlDefault;
            }

            DevLog.WriteLine("smyProfileUrl - " + smyProfileUrl, true, 75, "getPassportUrlMyProfile");
            return smyProfileUrl;
        }
        public static string getPassportUrlLogout(string passportURLin)// added for eapi/passport to support all environments
        {
            String sLogoutUrl = "";
            DevLog.WriteLine("getPassportUrlLogout", true, 82, "getPassportUrlLogout");
            // Follows the same two-probe pattern as getPassportUrlMyProfile. It appends
            // "/cas/logout" to a reachable base or falls back to the fixed logout page.
            if (!(String.Equals(getPassportUrlInClientUtils(passportURLin), loginManagerPassportLoginServiceUrlDefault)))
            {
                sLogoutUrl = getPassportUrlInClientUtils(passportURLin) + @"/cas/logout";
            }
            else
            {
                sLogoutUrl = loginManagerPassportLogoutpageUrl;
            }
            DevLog.WriteLine("sLogoutUrl - " + sLogoutUrl, true, 91, "getPassportUrlLogout");
            return sLogoutUrl;
        }
    }
}
