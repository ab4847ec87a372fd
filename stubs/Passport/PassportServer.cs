// Stand-in for the passport (CAS-style sign-in) and platform services, used only for running
// and testing the library here. It is not the real service: users, tenants and services come
// from a small JSON data file, and every answer is computed from the request.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Passport
{
    public class PassportServer : IDisposable
    {
        class Grant { public string User, Service, ClientId, Redirect; public DateTime Expires = DateTime.MaxValue; }

        class Req
        {
            public HttpListenerContext Ctx;
            public string Method, Path, RawQuery;
            public Dictionary<string, string> Query;
            string body;
            public HttpListenerRequest In { get { return Ctx.Request; } }
            public HttpListenerResponse Out { get { return Ctx.Response; } }
            public string Body { get { return body ?? (body = new StreamReader(In.InputStream, Encoding.UTF8).ReadToEnd()); } }
            public string Q(string key) { string v; return Query.TryGetValue(key, out v) ? v : null; }
        }

        readonly HttpListener listener = new HttpListener();
        readonly JObject data;
        readonly int port;
        readonly object gate = new object();
        readonly Dictionary<string, string> tgts = new Dictionary<string, string>();   // TGC-... -> username
        readonly Dictionary<string, Grant> sts = new Dictionary<string, Grant>();      // ST-... -> (user, service)
        readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();    // oauth code -> (user, client, redirect)
        readonly Dictionary<string, Grant> tats = new Dictionary<string, Grant>();     // TAT-... -> (user, service, expiry)
        readonly Dictionary<string, List<string>> conversations = new Dictionary<string, List<string>>();
        Thread loop;
        volatile bool stopped;

        public PassportServer(int port, string dataFile)
        {
            this.port = port;
            BaseUrl = "http://127.0.0.1:" + port;
            data = JObject.Parse(File.ReadAllText(dataFile).Replace("{self}", BaseUrl));
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; private set; }

        public void Start()
        {
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "passport-stand-in" };
            loop.Start();
        }

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        public void Dispose() { Stop(); }

        void Loop()
        {
            while (!stopped)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { if (stopped || !listener.IsListening) return; Thread.Sleep(10); continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            Req r = null;
            try
            {
                string raw = ctx.Request.RawUrl ?? "/";
                if (raw.StartsWith("http", StringComparison.OrdinalIgnoreCase)) raw = new Uri(raw).PathAndQuery;
                int q = raw.IndexOf('?');
                r = new Req { Ctx = ctx, Method = ctx.Request.HttpMethod.ToUpperInvariant(),
                    Path = q < 0 ? raw : raw.Substring(0, q), RawQuery = q < 0 ? "" : raw.Substring(q + 1) };
                r.Query = ParseQuery(r.RawQuery);
                Route(r);
            }
            catch (Exception e)
            {
                try { if (r != null) Text(r, 500, "internal error: " + e.Message); } catch { }
            }
            finally { try { ctx.Response.Close(); } catch { } }
        }

        void Route(Req r)
        {
            string p = r.Path.Length > 1 ? r.Path.TrimEnd('/') : r.Path;
            string lp = p.ToLowerInvariant();
            string[] seg = p.Split('/');
            bool get = r.Method == "GET" || r.Method == "HEAD", post = r.Method == "POST";
            if ((lp == "/" || lp == "/3dpassport/my-profile") && get) Html(r, 200, Page("Passport", "<p>Passport stand-in is up.</p>"));
            else if (lp == "/3dpassport/login" && get) LoginPage(r, 200, r.Q("service"), null);
            else if (lp == "/cas/login") CasLogin(r);
            else if (lp == "/cas/logout") Logout(r);
            else if (lp == "/cas/transient") TransientLogin(r);
            else if (lp == "/api/authenticated/user/me" && get) Me(r);
            else if (lp == "/api/pull/self/roles" && get) Roles(r);
            else if (lp == "/api/v2/transient-authentication" && get) TransientAuth(r);
            else if (lp == "/ticket/get" && get) TicketGet(r);
            else if (lp == "/nidp/app") Nidp(r);
            else if (lp == "/registry/api/v1/platform/service/instance" && get) Registry(r);
            else if (lp == "/oauth2/authorize" && get) Authorize(r);
            else if (lp == "/hbm/oauth/token" && post) OAuthToken(r);
            else if (seg.Length >= 5 && lp.StartsWith("/t/") && seg[3].Equals("preview", StringComparison.OrdinalIgnoreCase) && get) Preview(r, seg[2]);
            else if (seg.Length == 6 && lp.StartsWith("/t/") && lp.EndsWith("/assistant/api/chat") && post) Chat(r, seg[2]);
            else Text(r, 404, "not found: " + r.Path);
        }

        // ---- passport sign-in -------------------------------------------------------------------

        void CasLogin(Req r)
        {
            string service = r.Q("service");
            if (r.Method == "POST")
            {
                var form = ParseQuery(r.Body);
                string v;
                if (form.TryGetValue("service", out v) && v.Length > 0) service = v;
                var user = CheckPassword(Get(form, "username"), Get(form, "password"));
                if (user == null) { LoginPage(r, 401, service, "Invalid username or password."); return; }
                string tgt = IssueTgt(r, user);
                if (!string.IsNullOrEmpty(service)) Redirect(r, ServiceRedirect(user, service));
                else SignedInPage(r, user, tgt);
                return;
            }
            string tgc, signedIn = SignedIn(r, out tgc);
            if (signedIn == null) LoginPage(r, 200, service, null);
            else if (!string.IsNullOrEmpty(service)) Redirect(r, ServiceRedirect(signedIn, service));
            else SignedInPage(r, signedIn, tgc);
        }

        /// <summary>A new TGT for the user, set as the CASTGC cookie of the reply.</summary>
        string IssueTgt(Req r, string user)
        {
            string tgt = "TGC-" + Hex(16);
            lock (gate) tgts[tgt] = user;
            r.Out.AppendHeader("Set-Cookie", "CASTGC=" + tgt + "; Path=/");
            return tgt;
        }

        string ServiceRedirect(string user, string service)
        {
            Uri u;
            bool ownAuthorize = Uri.TryCreate(service, UriKind.Absolute, out u) && u.Port == port
                && (u.Host == "127.0.0.1" || u.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                && u.AbsolutePath.TrimEnd('/').Equals("/oauth2/authorize", StringComparison.OrdinalIgnoreCase);
            return ownAuthorize ? service : AppendQuery(service, "ticket=" + NewSt(user, service));
        }

        string NewSt(string user, string service)
        {
            string st = "ST-" + Hex(16);
            // Service tickets in this stub never expire, because Expires is left at its maximum
            // and ConsumeSt never reads it. The CAS protocol has service tickets expire after a
            // short time. Single use is kept, since ConsumeSt removes a ticket on its first check,
            // whether or not it matches.
            lock (gate) sts[st] = new Grant { User = user, Service = service };
            return st;
        }

        void Logout(Req r)
        {
            lock (gate) foreach (var c in Cookies(r)) if (IsTgtCookie(c.Key)) tgts.Remove(c.Value);
            r.Out.AppendHeader("Set-Cookie", "CASTGC=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            Html(r, 200, Page("Signed out", "<p>You are signed out.</p>"));
        }

        void Me(Req r)
        {
            var user = RequireSignIn(r);
            if (user == null) return;
            var u = User(user);
            Json(r, 200, new JObject
            {
                ["fields"] = new JObject
                {
                    ["username"] = u["username"], ["firstName"] = u["firstName"], ["lastName"] = u["lastName"],
                    ["email"] = u["email"], ["user_uuid"] = u["uuid"], ["company"] = u["company"],
                },
                ["active"] = true, ["social"] = false, ["sourceRepositories"] = new JArray("passport"),
            });
        }

        void TicketGet(Req r)
        {
            var user = RequireSignIn(r);
            if (user == null) return;
            bool member = IsActiveMember(user, r.Q("tenant"));
            Text(r, 200, member ? "ticket=" + NewSt(user, null) + "\nstatus=success" : "ticket=\nstatus=error");
        }

        void Roles(Req r)
        {
            var user = RequireSignIn(r);
            if (user == null) return;
            var u = User(user);
            var platforms = new JArray();
            int index = 0;
            foreach (var m in u["memberships"])
            {
                string tenant = (string)m["tenant"];
                var t = Tenant(tenant);
                var roles = new JArray(m["roles"].Select(id => new JObject
                    { ["id"] = id, ["casual"] = "0", ["customerid"] = tenant, ["platform"] = index }));
                platforms.Add(new JObject
                {
                    ["id"] = tenant, ["name"] = t?["name"] ?? tenant, ["type"] = "tenant", ["casual"] = 0, ["public"] = false,
                    ["active"] = (bool?)m["active"] ?? false, ["role"] = "member", ["agreement"] = "",
                    ["location"] = t?["location"] ?? "eu1", ["roles"] = roles,
                });
                index++;
            }
            Json(r, 200, new JObject
            {
                ["id"] = u["username"], ["uuid"] = u["uuid"], ["firstname"] = u["firstName"], ["lastname"] = u["lastName"],
                ["email"] = u["email"], ["showCoachmark"] = false, ["admin"] = false, ["platforms"] = platforms,
            });
        }

        void TransientAuth(Req r)
        {
            var user = RequireSignIn(r);
            if (user == null) return;
            int life = (int?)data["transientTokenLifetimeSeconds"] ?? 300;
            string token = "TAT-" + Hex(16), service = r.Q("service");
            lock (gate) tats[token] = new Grant { User = user, Service = string.IsNullOrEmpty(service) ? null : service,
                Expires = DateTime.UtcNow.AddSeconds(life) };
            Json(r, 200, new JObject
            {
                ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = life,
                ["x3ds_auth_url"] = BaseUrl + "/cas/transient?token=" + token,
                ["x3ds_reauth_url"] = BaseUrl + "/cas/transient?token=" + token + "&reauth=true",
            });
        }

        void TransientLogin(Req r)
        {
            var t = LiveTat(r.Q("token"));
            if (t == null) { LoginPage(r, 401, null, "Invalid or expired transient token."); return; }
            IssueTgt(r, t.User);
            Redirect(r, t.Service ?? BaseUrl + "/");
        }

        void Nidp(Req r)
        {
            if (!"dtsso".Equals(r.Q("id"), StringComparison.OrdinalIgnoreCase)) { Text(r, 404, "unknown app"); return; }
            string op = (r.Q("op") ?? "").ToLowerInvariant();
            if (op == "login")
            {
                JObject body;
                try { body = JObject.Parse(r.Body); } catch (JsonException) { body = new JObject(); }
                var user = CheckPassword((string)body["First"], (string)body["Second"]);
                if (user != null) IssueTgt(r, user);
                Json(r, 200, user != null ? new JObject { ["status"] = "success", ["username"] = user }
                                          : new JObject { ["status"] = "error", ["message"] = "invalid credentials" });
            }
            else if (op == "logout") Json(r, 200, new JObject { ["status"] = "success" });
            else if (op == "refresh")
            {
                string client, sub = TokenSubject(r.Q("token"), out client);
                if (sub != null && r.Body.Trim().Length > 0)
                    Json(r, 200, new JObject { ["status"] = "success", ["access_token"] = Jwt(sub, client) });
                else Json(r, 200, new JObject { ["status"] = "error" });
            }
            else Json(r, 400, new JObject { ["status"] = "error", ["message"] = "unknown op" });
        }

        // ---- platform services (service-ticket authenticated) ------------------------------------

        void Registry(Req r)
        {
            var user = ConsumeSt(r);
            if (user == null) { LoginPage(r, 401, null, "A valid service ticket is required."); return; }
            var result = new JObject();
            foreach (var m in User(user)["memberships"].Where(m => (bool?)m["active"] == true))
            {
                var t = Tenant((string)m["tenant"]);
                if (t == null) continue;
                var services = new JObject();
                foreach (var s in ((JObject)t["services"]).Properties()) services[s.Name] = new JObject { ["url"] = s.Value };
                result[(string)t["id"]] = services;
            }
            Json(r, 200, result);
        }

        void Preview(Req r, string tenant)
        {
            var user = ConsumeSt(r);
            if (user == null) { LoginPage(r, 401, null, "A valid service ticket is required."); return; }
            if (!IsActiveMember(user, tenant)) { Text(r, 403, "forbidden"); return; }
            byte[] h;
            using (var md5 = MD5.Create()) h = md5.ComputeHash(Encoding.UTF8.GetBytes(r.Path.ToLowerInvariant()));
            byte[] png;
            using (var bmp = new Bitmap(32, 32))
            using (var g = Graphics.FromImage(bmp))
            using (var brush = new SolidBrush(Color.FromArgb(255, h[3], h[4], h[5])))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(255, h[0], h[1], h[2]));
                g.FillRectangle(brush, 8, 8, 16, 16);
                bmp.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            Send(r, 200, "image/png", png);
        }

        void Chat(Req r, string tenant)
        {
            string auth = r.In.Headers["Authorization"] ?? "";
            var t = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? LiveTat(auth.Substring(7).Trim()) : null;
            if (t == null || (t.Service != null && Norm(t.Service) != Norm(BaseUrl + "/t/" + tenant + "/assistant")))
            { Json(r, 401, new JObject { ["error"] = "unauthorized" }); return; }
            JObject body;
            try { body = JObject.Parse(r.Body); } catch (JsonException) { body = new JObject(); }
            string prompt = (string)body["prompt"];
            if (string.IsNullOrWhiteSpace(prompt)) { Json(r, 400, new JObject { ["error"] = "missing prompt" }); return; }
            string conv = (string)body["conversationId"];
            if (string.IsNullOrEmpty(conv)) conv = "conv-" + Hex(6);
            List<string> history;
            string previous;
            int turn;
            lock (gate)
            {
                string key = tenant.ToLowerInvariant() + "/" + conv;
                if (!conversations.TryGetValue(key, out history)) conversations[key] = history = new List<string>();
                previous = history.LastOrDefault();
                history.Add(prompt);
                turn = history.Count;
            }
            var words = Regex.Split(prompt, @"[^\p{L}\p{N}_\-]+").Where(w => w.Length > 0).ToList();
            var sb = new StringBuilder();
            sb.Append("Turn ").Append(turn).Append(" of conversation ").Append(conv)
              .Append(": assembly structure for \"").Append(prompt).Append("\":\n").Append(words.FirstOrDefault() ?? "root");
            foreach (var w in words.Where(w => w.Length > 2).Distinct(StringComparer.OrdinalIgnoreCase)) sb.Append("\n- ").Append(w);
            if (previous != null) sb.Append("\n(previous prompt: \"").Append(previous).Append("\")");
            Json(r, 200, new JObject { ["conversationId"] = conv, ["turn"] = turn, ["answer"] = sb.ToString() });
        }

        // ---- OAuth (authorization code -> HS256 JWT) ---------------------------------------------

        void Authorize(Req r)
        {
            string client = r.Q("client_id"), redirect = r.Q("redirect_uri"), state = r.Q("state");
            if (string.IsNullOrEmpty(client) || string.IsNullOrEmpty(redirect) || r.Q("response_type") != "code")
            { Json(r, 400, new JObject { ["error"] = "invalid_request" }); return; }
            string tgc, user = SignedIn(r, out tgc);
            if (user == null) { LoginPage(r, 200, BaseUrl + r.Path + "?" + r.RawQuery, null); return; }
            string code = Hex(16);
            lock (gate) codes[code] = new Grant { User = user, ClientId = client, Redirect = redirect, Expires = DateTime.UtcNow.AddMinutes(5) };
            Redirect(r, AppendQuery(redirect, "code=" + code + (state != null ? "&state=" + Uri.EscapeDataString(state) : "")));
        }

        void OAuthToken(Req r)
        {
            var form = ParseQuery(r.Body);
            if (Get(form, "grant_type") != "authorization_code") { Json(r, 400, new JObject { ["error"] = "unsupported_grant_type" }); return; }
            Grant g;
            string code = Get(form, "code") ?? "", redirect = Get(form, "redirect_uri");
            lock (gate) { if (codes.TryGetValue(code, out g)) codes.Remove(code); }
            // A token request that leaves out redirect_uri passes here even when the authorization
            // request carried one. RFC 6749 requires the token request to repeat redirect_uri in
            // that case.
            if (g == null || g.Expires < DateTime.UtcNow || g.ClientId != Get(form, "client_id") || (redirect != null && redirect != g.Redirect))
            { Json(r, 400, new JObject { ["error"] = "invalid_grant" }); return; }
            Json(r, 200, new JObject { ["access_token"] = Jwt(g.User, g.ClientId), ["token_type"] = "Bearer", ["expires_in"] = HbmLifetime });
        }

        int HbmLifetime { get { return (int?)data["hbmTokenLifetimeSeconds"] ?? 3600; } }

        string Jwt(string user, string clientId)
        {
            var u = User(user);
            long iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new JObject { ["sub"] = user, ["name"] = u["firstName"] + " " + u["lastName"], ["client_id"] = clientId,
                ["iat"] = iat, ["exp"] = iat + HbmLifetime };
            string signed = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + B64(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return signed + "." + B64(Hmac(signed));
        }

        /// <summary>Subject of a token this server issued: a JWT with a good signature, or a live transient token.</summary>
        string TokenSubject(string token, out string clientId)
        {
            clientId = "dtsso";
            if (string.IsNullOrEmpty(token)) return null;
            var tat = LiveTat(token);
            if (tat != null) return tat.User;
            var parts = token.Split('.');
            if (parts.Length != 3 || B64(Hmac(parts[0] + "." + parts[1])) != parts[2]) return null;
            try
            {
                var payload = JObject.Parse(Encoding.UTF8.GetString(Unb64(parts[1])));
                clientId = (string)payload["client_id"] ?? clientId;
                string sub = (string)payload["sub"];
                return sub != null && User(sub) != null ? sub : null;
            }
            catch (Exception) { return null; }
        }

        byte[] Hmac(string s)
        {
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes((string)data["jwtSecret"]))) return h.ComputeHash(Encoding.UTF8.GetBytes(s));
        }

        // ---- helpers -----------------------------------------------------------------------------

        JObject User(string name)
        {
            return data["users"].OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["username"], name, StringComparison.OrdinalIgnoreCase));
        }

        JObject Tenant(string id)
        {
            return data["tenants"].OfType<JObject>().FirstOrDefault(t => string.Equals((string)t["id"], id, StringComparison.OrdinalIgnoreCase));
        }

        bool IsActiveMember(string user, string tenant)
        {
            var u = User(user);
            return u != null && tenant != null && u["memberships"].Any(m =>
                string.Equals((string)m["tenant"], tenant, StringComparison.OrdinalIgnoreCase) && (bool?)m["active"] == true);
        }

        /// <summary>Canonical username when the credentials match, else null.</summary>
        string CheckPassword(string user, string password)
        {
            var u = User(user);
            return u != null && password != null && (string)u["password"] == password ? (string)u["username"] : null;
        }

        static bool IsTgtCookie(string name) { return name.StartsWith("CASTGC", StringComparison.OrdinalIgnoreCase); }

        IEnumerable<KeyValuePair<string, string>> Cookies(Req r)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var part in (r.In.Headers["Cookie"] ?? "").Split(';', ','))
            {
                int i = part.IndexOf('=');
                if (i > 0) list.Add(new KeyValuePair<string, string>(part.Substring(0, i).Trim(), part.Substring(i + 1).Trim().Trim('"')));
            }
            try { foreach (Cookie c in r.In.Cookies) list.Add(new KeyValuePair<string, string>(c.Name, c.Value)); } catch { }
            return list;
        }

        /// <summary>Username of the live TGT carried by any CASTGC* cookie, or null.</summary>
        string SignedIn(Req r, out string tgt)
        {
            lock (gate)
                foreach (var c in Cookies(r))
                {
                    string user;
                    if (IsTgtCookie(c.Key) && tgts.TryGetValue(c.Value, out user)) { tgt = c.Value; return user; }
                }
            tgt = null;
            return null;
        }

        string RequireSignIn(Req r)
        {
            string tgt, user = SignedIn(r, out tgt);
            if (user == null) LoginPage(r, 200, null, null);
            return user;
        }

        /// <summary>Validates and consumes the request's service ticket; returns its user or null.</summary>
        string ConsumeSt(Req r)
        {
            string st = r.Q("ticket");
            Grant g;
            lock (gate) { if (st == null || !sts.TryGetValue(st, out g)) return null; sts.Remove(st); }
            if (g.Service == null) return g.User;
            string rest = string.Join("&", r.RawQuery.Split('&').Where(p => p.Length > 0 && !p.StartsWith("ticket=", StringComparison.OrdinalIgnoreCase)));
            string requested = "http://" + (r.In.Headers["Host"] ?? "127.0.0.1:" + port) + r.Path + (rest.Length > 0 ? "?" + rest : "");
            return Norm(g.Service) == Norm(requested) ? g.User : null;
        }

        Grant LiveTat(string token)
        {
            Grant g;
            lock (gate) return token != null && tats.TryGetValue(token, out g) && g.Expires > DateTime.UtcNow ? g : null;
        }

        /// <summary>Lenient URL form for comparison: unescaped, scheme/host lower-cased, no trailing ?/&amp;.</summary>
        static string Norm(string url)
        {
            url = Uri.UnescapeDataString(url).TrimEnd('?', '&');
            int i = url.IndexOf("://", StringComparison.Ordinal);
            if (i < 0) return url;
            int j = url.IndexOf('/', i + 3);
            if (j < 0) j = url.Length;
            return url.Substring(0, j).ToLowerInvariant().Replace("://localhost", "://127.0.0.1") + url.Substring(j);
        }

        static string AppendQuery(string url, string pair)
        {
            if (!url.Contains("?")) return url + "?" + pair;
            return url + (url.EndsWith("?") || url.EndsWith("&") ? "" : "&") + pair;
        }

        static Dictionary<string, string> ParseQuery(string s)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (s ?? "").Split('&'))
            {
                if (part.Length == 0) continue;
                int i = part.IndexOf('=');
                string k = Decode(i < 0 ? part : part.Substring(0, i)), v = i < 0 ? "" : Decode(part.Substring(i + 1));
                if (!d.ContainsKey(k)) d[k] = v;
            }
            return d;
        }

        static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
        static string Get(Dictionary<string, string> d, string k) { string v; return d.TryGetValue(k, out v) ? v : null; }

        static string Hex(int bytes)
        {
            var b = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        static string B64(byte[] b) { return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

        static byte[] Unb64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
        }

        static string Enc(string s) { return WebUtility.HtmlEncode(s ?? ""); }

        static string Page(string title, string body)
        {
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + Enc(title) + "</title></head>\n<body>" + body + "</body></html>\n";
        }

        void LoginPage(Req r, int status, string service, string message)
        {
            Html(r, status, Page("Login",
                "<h1>Sign in</h1>" + (message != null ? "<p class=\"error\">" + Enc(message) + "</p>" : "") +
                "<form method=\"POST\" action=\"/cas/login\">" +
                "<label>Username <input type=\"text\" name=\"username\"></label>" +
                "<label>Password <input type=\"password\" name=\"password\"></label>" +
                (string.IsNullOrEmpty(service) ? "" : "<input type=\"hidden\" name=\"service\" value=\"" + Enc(service) + "\">") +
                "<button type=\"submit\">Sign in</button></form>"));
        }

        void SignedInPage(Req r, string user, string tgt)
        {
            var u = User(user);
            Html(r, 200, Page("Signed in", "<p>Signed in as <span id=\"user\">" + Enc(user) + "</span> (" +
                Enc(u["firstName"] + " " + u["lastName"]) + ").</p><p>Ticket: <code id=\"tgt\">" + Enc(tgt) + "</code></p>"));
        }

        static void Send(Req r, int status, string type, byte[] body)
        {
            r.Out.StatusCode = status;
            r.Out.ContentType = type;
            r.Out.ContentLength64 = body.Length;
            if (r.Method != "HEAD") r.Out.OutputStream.Write(body, 0, body.Length);
        }

        static void Html(Req r, int status, string html) { Send(r, status, "text/html", Encoding.UTF8.GetBytes(html)); }
        static void Text(Req r, int status, string text) { Send(r, status, "text/plain", Encoding.UTF8.GetBytes(text)); }
        static void Json(Req r, int status, JToken json) { Send(r, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString(Formatting.None))); }

        static void Redirect(Req r, string url)
        {
            r.Out.StatusCode = 302;
            r.Out.RedirectLocation = url;
            Send(r, 302, "text/html", Encoding.UTF8.GetBytes(Page("Redirect", "<a href=\"" + Enc(url) + "\">continue</a>")));
        }
    }
}
