/*
 * User record with nested platforms, each holding its own list of roles: api_pull_self_roles
 * contains Platform entries, and each Platform contains Role entries. The @ in @public lets the
 * keyword serve as a property name. The casual field is an int on Platform but a string on Role,
 * and Role.platform is an int.
 */
using System.Collections.Generic;

namespace zenteVia
{
    public class Platform
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int casual { get; set; }
        public bool @public { get; set; }
        public bool active { get; set; }
        public string role { get; set; }
        public string agreement { get; set; }
        public string location { get; set; }
        public List<Role> roles { get; set; }
    }

    public class Role
    {
        public string id { get; set; }
        public string casual { get; set; }
        public string customerid { get; set; }
        public int platform { get; set; }
    }

    public class api_pull_self_roles
    {
        public string id { get; set; }
        public string uuid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public bool showCoachmark { get; set; }
        public string tenantWU { get; set; }
        public List<Platform> platforms { get; set; }
        public bool admin { get; set; }
    }
}
