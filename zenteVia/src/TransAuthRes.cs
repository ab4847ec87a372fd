/*
 * Token response: access token, token type, integer expiry and two auth URLs.
 */
namespace zenteVia
{
    public class TransAuthRes
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string x3ds_auth_url { get; set; }
        public string x3ds_reauth_url { get; set; }
    }
}
