// Stand-in for the game's web service: an HTTP server on 127.0.0.1 that answers the requests of the
// ElriNex request classes (?gid=&ver=&action= plus their form fields), keeping accounts,
// credentials, sessions, web objects and scores in memory. Each `cs` checksum is checked with the
// app key; failures answer {"Error": code} with the codes of WebApiRequest.ServerErrorCode.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService
{
    public class WebService
    {
        const int ObsoleteClient = 100, ReservedCredential = 300, InvalidCredentials = 400, ConcurrentChange = 500, TargetNotFound = 600, AccessDenied = 700;
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly string[] PrivateIdKeys = { null, "email", "fb", "gc", "gpg" };

        class Account { public string Id, Name, Version; public JObject Data = new JObject(); public readonly Dictionary<string, string> PrivateIds = new Dictionary<string, string>(); }
        class Credential { public int Method; public string Id, Key, AccountId; }
        class Session { public string Id, AccountId; public DateTime ValidTo; }
        class WebObject { public string Id, Type, Owner; public DateTime ValidTo, UpdatedAt; public JToken Data; }

        class Failure : Exception
        {
            public readonly JObject Answer;
            public Failure(int code, JObject extra = null) { Answer = extra ?? new JObject(); Answer["Error"] = code; }
        }

        readonly HttpListener listener = new HttpListener();
        readonly string appKey;
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Credential> credentials = new List<Credential>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, WebObject> objects = new Dictionary<string, WebObject>();
        int lastId;

        /// <summary>Scores as the fetch answers them: pid, name, type, score and data.</summary>
        public readonly List<JObject> Scores = new List<JObject>();

        /// <summary>A JSON array of further scores, read at each score fetch; null for none.</summary>
        public string ScoresFile;

        /// <summary>The addresses a password reset mail went to.</summary>
        public readonly List<string> ResetMails = new List<string>();

        public TimeSpan SessionLength = TimeSpan.FromHours(1);

        /// <summary>Requests from client versions older than this answer ObsoleteClient (100); null takes all.</summary>
        public Version OldestClientVersion;

        public WebService(int port, string appKey)
        {
            this.appKey = appKey;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            NameValueCollection form;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            string action = context.Request.QueryString["action"];
            JObject answer;
            lock (accounts)
            {
                try
                {
                    if (OldestClientVersion != null && Version.TryParse(context.Request.QueryString["ver"], out Version ver) && ver < OldestClientVersion)
                        throw new Failure(ObsoleteClient);
                    answer = Handle(action, form);
                }
                catch (Failure f) { answer = f.Answer; }
            }
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                answer = new JObject();
            }
            answer["st"] = DateTime.UtcNow.ToString(TimeFormat);
            Console.WriteLine(action + " -> " + answer.ToString(Formatting.None));
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        JObject Handle(string action, NameValueCollection f)
        {
            switch (action)
            {
                case "create": return Create(f);
                case "login": return Login(f);
                case "update": return Update(f);
                case "credadd": return CredentialAdd(f);
                case "credrm": return CredentialRemove(f);
                case "credmg": return CredentialsManage(f);
                case "spassreset": return PasswordReset(f);
                case "fetch": return FetchAccounts(f);
                case "objcreate": return ObjectCreate(f);
                case "objupdate": return ObjectUpdate(f);
                case "objfetch": return ObjectFetch(f);
                case "scorefetch": return ScoreFetch(f);
                default: return null;
            }
        }

        void Check(NameValueCollection f, string signed)
        {
            using (var sha = SHA1.Create())
            {
                string hex = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(appKey + ":" + signed)).Select(b => b.ToString("x2")));
                if (hex != f["cs"]) throw new Failure(AccessDenied);
            }
        }

        string NewId(string prefix) => prefix + (++lastId) + "x" + Guid.NewGuid().ToString("N").Substring(0, 8);

        JObject NewSession(string accountId)
        {
            var s = new Session { Id = NewId("s"), AccountId = accountId, ValidTo = DateTime.UtcNow + SessionLength };
            sessions[s.Id] = s;
            return new JObject { ["id"] = s.Id, ["aid"] = s.AccountId, ["valid"] = (long)SessionLength.TotalSeconds };
        }

        /// <summary>The account of a valid session; with aid given, the session must be that account's.</summary>
        Account SessionAccount(string sessionId, string accountId = null)
        {
            if (sessionId == null || !sessions.TryGetValue(sessionId, out Session s) || s.ValidTo < DateTime.UtcNow
                || (accountId != null && s.AccountId != accountId) || !accounts.ContainsKey(s.AccountId))
                throw new Failure(InvalidCredentials);
            return accounts[s.AccountId];
        }

        /// <summary>Refuses a change made from a version other than the account's current one.</summary>
        void CheckVersion(Account a, NameValueCollection f)
        {
            if (!(f["kv"] ?? "").Split(',').Contains(a.Version))
                throw new Failure(ConcurrentChange, new JObject { ["account"] = Pack(a, true, true) });
        }

        static JObject Pack(Account a, bool withData, bool withPrivateIds)
        {
            var o = new JObject { ["id"] = a.Id, ["name"] = a.Name, ["ver"] = a.Version };
            if (withData) o["data"] = a.Data.DeepClone();
            if (withPrivateIds) foreach (var kv in a.PrivateIds) o[kv.Key] = kv.Value;
            return o;
        }

        static string PrivateIdKey(int method) => method > 0 && method < PrivateIdKeys.Length ? PrivateIdKeys[method] : null;

        Credential FindCredential(int method, string id) => credentials.FirstOrDefault(c => c.Method == method && c.Id == id);

        void AddCredential(Account a, int method, string id, string key)
        {
            Credential c = FindCredential(method, id);
            if (c != null && c.AccountId != a.Id) throw new Failure(ReservedCredential);
            if (c == null) credentials.Add(c = new Credential { Method = method, Id = id });
            c.Key = key;
            c.AccountId = a.Id;
            if (PrivateIdKey(method) != null) a.PrivateIds[PrivateIdKey(method)] = id;
        }

        void RemoveCredential(Account a, int method, string id)
        {
            Credential c = FindCredential(method, id);
            if (c == null || c.AccountId != a.Id) throw new Failure(TargetNotFound);
            credentials.Remove(c);
            if (PrivateIdKey(method) != null && a.PrivateIds.ContainsKey(PrivateIdKey(method)) && a.PrivateIds[PrivateIdKey(method)] == id)
                a.PrivateIds.Remove(PrivateIdKey(method));
        }

        static JToken Parse(string json) =>
            JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

        static int Int(NameValueCollection f, string key) => int.TryParse(f[key], out int v) ? v : 0;

        JObject Create(NameValueCollection f)
        {
            var packed = (JObject)Parse(f["account"] ?? "{}");
            string name = (string)packed["name"];
            Check(f, name + "," + f["authm"] + "," + f["id"]);
            if (FindCredential(Int(f, "authm"), f["id"]) != null) throw new Failure(ReservedCredential);
            var a = new Account { Id = NewId("a"), Name = name, Version = f["nv"], Data = packed["data"] as JObject ?? new JObject() };
            accounts[a.Id] = a;
            AddCredential(a, Int(f, "authm"), f["id"], f["key"]);
            return new JObject { ["aid"] = a.Id, ["session"] = NewSession(a.Id) };
        }

        JObject Login(NameValueCollection f)
        {
            Check(f, f["authm"] + "," + f["id"]);
            Credential c = FindCredential(Int(f, "authm"), f["id"]);
            if (c == null || (c.Key ?? "") != (f["key"] ?? "")) throw new Failure(InvalidCredentials);
            return new JObject { ["account"] = Pack(accounts[c.AccountId], true, true), ["session"] = NewSession(c.AccountId) };
        }

        JObject Update(NameValueCollection f)
        {
            var changes = (JObject)Parse(f["plrchanges"] ?? "{}");
            Check(f, changes["id"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"]);
            if ((string)changes["id"] != a.Id) throw new Failure(AccessDenied);
            CheckVersion(a, f);
            if (changes["name"] != null) a.Name = (string)changes["name"];
            foreach (var p in (changes["set"] as JObject ?? new JObject()).Properties()) a.Data[p.Name] = p.Value;
            foreach (var key in changes["rm"] ?? new JArray()) a.Data.Remove((string)key);
            a.Version = f["nv"];
            return new JObject();
        }

        JObject CredentialAdd(NameValueCollection f)
        {
            Check(f, f["aid"] + "," + f["authm"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"], f["aid"]);
            CheckVersion(a, f);
            AddCredential(a, Int(f, "authm"), f["id"], f["key"]);
            a.Version = f["nv"];
            return new JObject();
        }

        JObject CredentialRemove(NameValueCollection f)
        {
            Check(f, f["aid"] + "," + f["authm"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"], f["aid"]);
            CheckVersion(a, f);
            RemoveCredential(a, Int(f, "authm"), f["id"]);
            a.Version = f["nv"];
            return new JObject();
        }

        JObject CredentialsManage(NameValueCollection f)
        {
            Check(f, f["aid"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"], f["aid"]);
            CheckVersion(a, f);
            for (int i = 0; f["am" + i] != null; i++)
            {
                Credential c = FindCredential(Int(f, "am" + i), f["aid" + i]);
                if (c != null && c.AccountId != a.Id) throw new Failure(ReservedCredential, new JObject { ["AddIdx"] = i });
            }
            for (int i = 0; f["rm" + i] != null; i++) RemoveCredential(a, Int(f, "rm" + i), f["rid" + i]);
            for (int i = 0; f["am" + i] != null; i++) AddCredential(a, Int(f, "am" + i), f["aid" + i], f["ak" + i]);
            for (int i = 0; f["mvm" + i] != null; i++)
            {
                Account from = SessionAccount(f["mvsid" + i], f["mvaid" + i]);
                int method = Int(f, "mvm" + i);
                foreach (Credential c in credentials.Where(c => c.AccountId == from.Id && c.Method == method).ToList())
                {
                    RemoveCredential(from, method, c.Id);
                    AddCredential(a, method, c.Id, c.Key);
                }
            }
            a.Version = f["nv"];
            return new JObject();
        }

        JObject PasswordReset(NameValueCollection f)
        {
            Check(f, f["id"]);
            if (FindCredential(1, f["id"]) == null) throw new Failure(TargetNotFound);
            ResetMails.Add(f["id"]);
            return new JObject();
        }

        JObject FetchAccounts(NameValueCollection f)
        {
            Check(f, f["filters"]);
            SessionAccount(f["sid"], f["aid"]);
            var found = new List<Account>();
            foreach (var filter in (JArray)Parse(f["filters"] ?? "[]"))
                foreach (var id in filter["aids"] ?? new JArray())
                    if (accounts.TryGetValue((string)id, out Account a) && !found.Contains(a)) found.Add(a);
            var answer = new JObject { ["pc"] = found.Count };
            for (int i = 0; i < found.Count; i++) answer["p" + i] = Pack(found[i], f["fd"] == "1", false);
            return answer;
        }

        static DateTime ValidTo(JObject packed) =>
            DateTime.SpecifyKind(DateTime.ParseExact((string)packed["vt"], TimeFormat, null), DateTimeKind.Utc);

        JObject ObjectCreate(NameValueCollection f)
        {
            Check(f, f["aid"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"], f["aid"]);
            var packed = (JObject)Parse(f["object"] ?? "{}");
            var o = new WebObject { Id = NewId("o"), Type = (string)packed["type"], Owner = a.Id, ValidTo = ValidTo(packed), UpdatedAt = DateTime.UtcNow, Data = packed["data"] };
            objects[o.Id] = o;
            return new JObject { ["oid"] = o.Id };
        }

        JObject ObjectUpdate(NameValueCollection f)
        {
            Check(f, f["oid"] + "," + f["sid"]);
            Account a = SessionAccount(f["sid"], f["aid"]);
            if (!objects.TryGetValue(f["oid"] ?? "", out WebObject o) || o.ValidTo < DateTime.UtcNow) throw new Failure(TargetNotFound);
            if (o.Owner != a.Id) throw new Failure(AccessDenied);
            var packed = (JObject)Parse(f["object"] ?? "{}");
            o.ValidTo = ValidTo(packed);
            o.Data = packed["data"];
            o.UpdatedAt = DateTime.UtcNow;
            return new JObject();
        }

        JObject ObjectFetch(NameValueCollection f)
        {
            Check(f, f["filters"]);
            SessionAccount(f["sid"], f["aid"]);
            var filters = (JArray)Parse(f["filters"] ?? "[]");
            var found = objects.Values.Where(o => o.ValidTo >= DateTime.UtcNow
                && filters.Any(flt => flt["types"] == null || flt["types"].Any(t => (string)t == o.Type)));
            return new JObject
            {
                ["objects"] = new JArray(found.Select(o => new JObject
                {
                    ["id"] = o.Id, ["type"] = o.Type, ["vt"] = o.ValidTo.ToString(TimeFormat),
                    ["ut"] = o.UpdatedAt.ToString(TimeFormat), ["data"] = o.Data
                }))
            };
        }

        JObject ScoreFetch(NameValueCollection f)
        {
            Check(f, f["filters"]);
            var filters = (JArray)Parse(f["filters"] ?? "[]");
            bool Matches(JToken values, JToken value) => values == null || values.Any(v => (string)v == (string)value);
            IEnumerable<JObject> all = ScoresFile == null ? Scores : Scores.Concat(JArray.Parse(File.ReadAllText(ScoresFile)).Cast<JObject>());
            return new JObject
            {
                ["scores"] = new JArray(all.Where(s => filters.Any(flt => Matches(flt["pids"], s["pid"]) && Matches(flt["types"], s["type"]))))
            };
        }
    }

    public static class Program
    {
        /// <summary>
        /// WebService PORT APPKEY [OLDEST_CLIENT_VERSION] [SCORES_FILE]: serves until the process is
        /// ended. The scores file is a JSON array of scores as the fetch answers them, read at each fetch;
        /// "-" skips an argument.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: WebService.exe PORT APPKEY [OLDEST_CLIENT_VERSION] [SCORES_FILE]");
                return 2;
            }
            var service = new WebService(port, args[1]);
            if (args.Length > 2 && args[2] != "-") service.OldestClientVersion = Version.Parse(args[2]);
            if (args.Length > 3) service.ScoresFile = args[3];
            service.Start();
            Console.WriteLine("Web service stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
