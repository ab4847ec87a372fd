/*
 * Shapes for several user and startup responses: a services list of platforms, a user record with
 * its platforms, the authenticated user's profile, and a startup payload with legal notices,
 * service endpoints and per-platform roles. The classes carry no JsonProperty attributes, so each
 * property binds to the JSON key of its own name. The @ prefix lets the keywords public and
 * default serve as names. Types nest by reference: api_user_startup_cors_V1 and
 * api_v1_services_Response hold Platforms, and each Platforms entry holds a Config and a list of
 * Services. Absent keys leave bools false, numbers 0 and references null.
 */
using System.Collections.Generic;

namespace zenteVia
{
    /// <summary>
    /// Two per-platform flags, both false when their keys are missing.
    /// </summary>
    class Config
    {
        public bool messaging { get; set; }
        public bool share { get; set; }
    }

    /// <summary>
    /// One service inside a platform, with its id, name and url.
    /// </summary>
    class Services
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public bool publicBOOL { get; set; }
    }

    /// <summary>
    /// A platform in the services lists. config is null if the JSON omits it, so check it before
    /// reading its flags.
    /// </summary>
    class Platforms
    {
        public string id { get; set; }
        public string name { get; set; }
        public Config config { get; set; }
        public IList<Services> services { get; set; }
    }

    /// <summary>
    /// Same shape as api_user_startup_cors_V1, except the list is typed IList, so callers get only
    /// IList members unless they cast.
    /// </summary>
    class api_v1_services_Response
    {
        public int code { get; set; }
        public IList<Platforms> platforms { get; set; }
    }

    /// <summary>
    /// Same fields as Platform in api_pull_self_roles, but without its roles list.
    /// </summary>
    class UnitInfo_api_pull_self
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
    }

    /// <summary>
    /// User record whose platforms use UnitInfo_api_pull_self, so any per-platform roles present in
    /// the JSON are not kept.
    /// </summary>
    class api_pull_self_Response
    {
        public string id { get; set; }
        public string uuid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public bool showCoachmark { get; set; }
        public IList<UnitInfo_api_pull_self> platforms { get; set; }
        public bool admin { get; set; }
    }

    class Fields
    {
        public string zip { get; set; }
        public string lastName { get; set; }
        public string country { get; set; }
        public string address { get; set; }
        public string emailConfirmed { get; set; }
        public string city { get; set; }
        public bool hasRememberMe { get; set; }
        public string telephone { get; set; }
        public string language { get; set; }
        public string employee { get; set; }
        /// <summary>
        /// Typed long, so values beyond the int range still fit.
        /// </summary>
        public long passwordCreationTime { get; set; }
        public string firstName { get; set; }
        public string dpp_consent { get; set; }
        public string user_uuid { get; set; }
        public bool transient_authentication { get; set; }
        public bool usingDelegatedAuthentication { get; set; }
        public int tenantId { get; set; }
        public string company { get; set; }
        public string email { get; set; }
        public bool twoFaActive { get; set; }

        public string username { get; set; }
        public string info { get; set; }
    }

    class Acls
    {
        public int experience { get; set; }
    }

    class LastSynchroFromRepositories
    {
        public long extrawsrest { get; set; }
    }

    /// <summary>
    /// Wraps Fields with an acls object, a list of source repository names, two flags and a sync
    /// record that holds one long under extrawsrest.
    /// </summary>
    class api_authenticated_user_me_Response
    {
        public Fields fields { get; set; }
        public Acls acls { get; set; }
        public IList<string> sourceRepositories { get; set; }
        public bool active { get; set; }
        public bool social { get; set; }
        public LastSynchroFromRepositories lastSynchroFromRepositories { get; set; }
    }

    class LegalCookie
    {
        public bool accepted { get; set; }
        public string message { get; set; }
        public string file { get; set; }
    }

    /// <summary>
    /// One legal notice. acceptedTOS and acceptedDP track tos and dp separately from the overall
    /// accepted flag, and cookie carries its own accepted flag as well.
    /// </summary>
    class Legal
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public bool manager { get; set; }
        public LegalCookie cookie { get; set; }
        public string legalInfo { get; set; }
        public string tos { get; set; }
        public string dp { get; set; }
        public bool accepted { get; set; }
        public bool acceptedTOS { get; set; }
        public bool acceptedDP { get; set; }
        public string message { get; set; }
        public bool footerDisplay { get; set; }
    }

    /// <summary>
    /// Cstorage, Search, Hpc, Swym and Tagger share the id, displayName and url shape but stay
    /// separate types, one for each startup list.
    /// </summary>
    class Cstorage
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
    }

    class Search
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
    }

    class Hpc
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
    }

    class Swym
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
    }

    class Tagger
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Adds an enabled flag to that shape.
    /// </summary>
    class InstantMessaging
    {
        public string id { get; set; }
        public string displayName { get; set; }
        public string url { get; set; }
        public bool enabled { get; set; }
    }

    class Roles
    {
        public string id { get; set; }
        public string name { get; set; }
        public bool @default { get; set; }
    }

    /// <summary>
    /// Groups role entries under a platform id given as a string.
    /// </summary>
    class Roles_platform
    {
        public string platform { get; set; }
        public IList<Roles> roles { get; set; }
    }

    /// <summary>
    /// Startup payload. Each list is null when its key is absent, and the code does not tie the
    /// defaultRole string to the roles lists.
    /// </summary>
    class api_user_startup_cors
    {
        public bool success { get; set; }
        public int code { get; set; }
        public bool admin { get; set; }
        public bool pending { get; set; }
        public bool ko { get; set; }
        public IList<Legal> legal { get; set; }
        public IList<Cstorage> cstorage { get; set; }
        public IList<Search> search { get; set; }
        public IList<Hpc> hpc { get; set; }
        public IList<Swym> swym { get; set; }
        public IList<Tagger> tagger { get; set; }
        public IList<InstantMessaging> instantMessaging { get; set; }
        public IList<Roles_platform> roles { get; set; }
        public string defaultRole { get; set; }
        public bool showCoachmark { get; set; }
    }

    /// <summary>
    /// Same fields as api_v1_services_Response but with a concrete List, so methods such as Find
    /// and Sort are available directly.
    /// </summary>
    class api_user_startup_cors_V1
    {
        public int code { get; set; }
        public List<Platforms> platforms { get; set; }
    }
}
