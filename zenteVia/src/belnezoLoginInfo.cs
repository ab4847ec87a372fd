/*
 * COM-exposed login record: the fixed Guid and ProgId let COM clients create it as
 * belnezoLoginInfo through the public parameterless constructor, and the internal setters leave
 * filling the fields to code in this assembly.
 */
using System;
using System.Runtime.InteropServices;

namespace zenteVia
{
    [ComVisible(true)]
    [Guid("1C670520-7100-42D4-A39B-F37C0EDDC010")]
    [ProgId("belnezoLoginInfo")]
    public class belnezoLoginInfo : IBelnezoLoginInfo
    {
        public belnezoLoginInfo() { }

        public string userName { get; internal set; }
        public string firstName { get; internal set; }
        public string lastName { get; internal set; }
        public string rowID { get; internal set; }
        public string aliasName { get; internal set; }
        public string domainName { get; internal set; }
        public string statusDescription { get; internal set; }
        public bool isLoggedIn { get; internal set; }

    }
}
