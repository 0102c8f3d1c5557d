// Stand-in for the cloud service's database: accounts, agreements, synced entities, access entries and diagnostics chunks, kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public enum Kind { Organization, Athlete, Session, SessionData }

    public class Reply
    {
        public Reply(int status, object body) { Status = status; Body = body; }
        public int Status { get; }
        public object Body { get; }
        public static Reply Ok(object body) => new Reply(200, body);
        public static Reply Fail(int status, string message) => new Reply(status, new { error = message });
    }

    public class Rec
    {
        public long Id;              // server id: OrganizationId / AthleteId / SessionId (session data uses its session's id)
        public long OrganizationId;
        public long AthleteId;
        public long Version;         // VersionTimeStamp
        public bool Deleted;
        public string Owner;         // e-mail of the user that created it
        public string CreatedAt;
        public JObject Body;         // the client's DTO as last sent
    }

    public class AccessEntry
    {
        public long OrganizationId;
        public string AthleteId;     // "-" = the organization itself, "*" = all its athletes, else an athlete id
        public string User;
        public bool Read;
        public bool Write;
    }

    public class Account
    {
        public string UserAccountId;
        public string Email;
        public string Name;
        public string CreatedAt;
        public Dictionary<string, string> Accepted = new Dictionary<string, string>(); // agreement type -> accepted id
    }

    public class Chunk
    {
        public string SerialNumber;
        public string ProjectKey;
        public string ReceivedAt;
        public string Data;          // base64 of the chunk bytes
    }

    public class Db
    {
        public long LastVersion;
        public long LastId;
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public List<Rec> Organizations = new List<Rec>();
        public List<Rec> Athletes = new List<Rec>();
        public List<Rec> Sessions = new List<Rec>();
        public List<Rec> SessionData = new List<Rec>();
        public List<AccessEntry> Access = new List<AccessEntry>();
        public List<Chunk> Chunks = new List<Chunk>();
    }

    public class CloudStore
    {
        // EntityResultCode / EntityErrorCode values of the client.
        const int Accept = 1, Create = 2, Delete = 4;
        const int NotFound = 1, InvalidOrganizationId = 3, InvalidAthleteId = 4, Conflict = 5, Forbidden = 6;

        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        static readonly Dictionary<string, (string Id, string Title)> Agreements = new Dictionary<string, (string, string)>
        {
            ["TermsOfUse"] = ("terms-2024-1", "Terms of Use"),
            ["Privacy"] = ("privacy-2024-1", "Privacy Policy"),
        };

        readonly string _file;
        readonly object _gate = new object();
        readonly Db _db;

        public CloudStore(string file)
        {
            _file = file;
            _db = File.Exists(file) ? JsonConvert.DeserializeObject<Db>(File.ReadAllText(file), Json) : new Db();
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            var tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(_db, Formatting.Indented, Json));
            File.Move(tmp, _file, true);
        }

        static string Now() => DateTimeOffset.UtcNow.ToString("o");

        // Versions are time stamps (ms) that never go backwards, so "changed since" keeps working across restarts.
        long NextVersion() => _db.LastVersion = Math.Max(_db.LastVersion + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        List<Rec> Table(Kind kind) => kind switch
        {
            Kind.Organization => _db.Organizations,
            Kind.Athlete => _db.Athletes,
            Kind.Session => _db.Sessions,
            _ => _db.SessionData,
        };

        static string IdField(Kind kind) => kind switch
        {
            Kind.Organization => "OrganizationId",
            Kind.Athlete => "AthleteId",
            _ => "SessionId",
        };

        // ---- accounts and agreements

        JObject AccountJson(Account a) => new JObject
        {
            ["UserAccountId"] = a.UserAccountId,
            ["Name"] = a.Name,
            ["Email"] = a.Email,
            ["TermsPolicyAccepted"] = Accepted(a, "TermsOfUse"),
            ["PrivacyPolicyAccepted"] = Accepted(a, "Privacy"),
            ["TermsAgreementId"] = Agreements["TermsOfUse"].Id,
            ["PrivacyAgreementId"] = Agreements["Privacy"].Id,
            ["CreatedAt"] = a.CreatedAt,
        };

        static bool Accepted(Account a, string type) => a.Accepted.TryGetValue(type, out var id) && id == Agreements[type].Id;

        public Reply GetAccount(string user)
        {
            lock (_gate)
            {
                return _db.Accounts.TryGetValue(user, out var a) ? Reply.Ok(AccountJson(a)) : Reply.Fail(404, "no account for " + user);
            }
        }

        public Reply CreateAccount(string user, string name)
        {
            lock (_gate)
            {
                if (!_db.Accounts.TryGetValue(user, out var a))
                {
                    a = new Account { UserAccountId = (++_db.LastId).ToString(), Email = user, Name = string.IsNullOrEmpty(name) ? user : name, CreatedAt = Now() };
                    _db.Accounts[user] = a;
                    Save();
                }
                return Reply.Ok(AccountJson(a));
            }
        }

        /// <summary>Removes the account and everything the user owns: organizations with their athletes, sessions and data, and the user's access entries.</summary>
        public static string AgreementType(string type)
        {
            var t = (type ?? "").ToLowerInvariant();
            if (t == "termsofuse" || t == "terms" || t == "0") return "TermsOfUse";
            if (t == "privacy" || t == "privacypolicy" || t == "1") return "Privacy";
            return null;
        }

        public Reply GetAgreement(string typeName)
        {
            var type = AgreementType(typeName);
            if (type == null) return Reply.Fail(404, "unknown agreement type " + typeName);
            var (id, title) = Agreements[type];
            var content = $"<html><body><h1>{title}</h1><p>Agreement {id}.</p>" +
                          $"<p>This is the {title.ToLowerInvariant()} of the PeldeTix Cloud stand-in. Accepting it lets the app sync your organizations, athletes and sessions with this server.</p></body></html>";
            return Reply.Ok(new JObject { ["Id"] = id, ["Type"] = type, ["Content"] = content });
        }

        public Reply AcceptAgreement(string user, string id, string typeName)
        {
            lock (_gate)
            {
                var type = AgreementType(typeName) ?? Agreements.FirstOrDefault(kv => kv.Value.Id == id).Key;
                if (type == null || (id != null && Agreements[type].Id != id)) return Reply.Fail(404, "unknown agreement " + id);
                if (!_db.Accounts.TryGetValue(user, out var a)) return Reply.Fail(404, "no account for " + user);
                a.Accepted[type] = Agreements[type].Id;
                Save();
                return Reply.Ok(AccountJson(a));
            }
        }

        // ---- access rights

        IEnumerable<AccessEntry> Entries(string user, long org) => _db.Access.Where(e => e.User == user && e.OrganizationId == org);

        Rec LiveOrg(long org) => _db.Organizations.FirstOrDefault(o => o.Id == org && !o.Deleted);

        bool CanSeeOrg(string user, long org) => Entries(user, org).Any(e => e.Read || e.Write);

        /// <summary>Rights on an athlete (and its sessions and data): its own entry first, then the "*" entry. athleteId 0 asks for the "*" entry (creating).</summary>
        AccessEntry AthleteEntry(string user, long org, long athleteId)
        {
            var entries = Entries(user, org).ToList();
            return entries.FirstOrDefault(e => athleteId != 0 && e.AthleteId == athleteId.ToString()) ?? entries.FirstOrDefault(e => e.AthleteId == "*");
        }

        bool CanReadAthlete(string user, long org, long athleteId)
        {
            var e = AthleteEntry(user, org, athleteId);
            return e != null && (e.Read || e.Write);
        }

        /// <summary>What the user may read of org: 0 = fine, else an HTTP status.</summary>
        int CheckOrg(string user, long org) => LiveOrg(org) == null ? 404 : CanSeeOrg(user, org) ? 0 : 403;

        public Reply SyncState(string user, long org, long athlete)
        {
            lock (_gate)
            {
                long Max(IEnumerable<Rec> recs) => recs.Select(r => r.Version).DefaultIfEmpty(0).Max();
                var visibleOrgs = _db.Organizations.Where(o => CanSeeOrg(user, o.Id));
                bool InScope(Rec r) => r.OrganizationId == org && (athlete == 0 || r.AthleteId == athlete) && CanReadAthlete(user, org, r.AthleteId);
                var access = _db.Access.Where(e => e.User == user && LiveOrg(e.OrganizationId) != null).Select(e => new JObject
                {
                    ["OrganizationId"] = e.OrganizationId,
                    ["AthleteId"] = e.AthleteId,
                    ["Read"] = e.Read,
                    ["Write"] = e.Write,
                }).ToList();
                return Reply.Ok(new JObject
                {
                    ["OrganizationVersion"] = Max(visibleOrgs),
                    ["AthleteVersion"] = Max(_db.Athletes.Where(a => a.OrganizationId == org && CanReadAthlete(user, org, a.Id))),
                    ["SessionVersion"] = Max(_db.Sessions.Where(InScope)),
                    ["SessionDataVersion"] = Max(_db.SessionData.Where(InScope)),
                    ["Access"] = new JObject { ["Data"] = new JArray(access), ["TotalCount"] = access.Count },
                });
            }
        }

        // ---- sync

        static JToken Field(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase);

        /// <summary>Top-level names in PascalCase, so stored bodies look the same whatever casing the client used.</summary>
        static JObject Normalize(JObject o)
        {
            var n = new JObject();
            foreach (var p in o.Properties())
            {
                n[char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1)] = p.Value;
            }
            return n;
        }

        JObject Out(Kind kind, Rec r, int? index = null, int resultCode = 0)
        {
            var o = (JObject)r.Body.DeepClone();
            o[IdField(kind)] = r.Id;
            if (kind != Kind.Organization) o["OrganizationId"] = r.OrganizationId;
            if (kind == Kind.Session || kind == Kind.SessionData) o["AthleteId"] = r.AthleteId;
            o["VersionTimeStamp"] = r.Version;
            o["Deleted"] = r.Deleted;
            o["CreatedAt"] = r.CreatedAt;
            o["Index"] = index ?? 0;
            o["ResultCode"] = resultCode;
            return o;
        }

        static JObject Collection(IEnumerable<JObject> data, IEnumerable<JObject> errors, long version)
        {
            var d = new JArray(data);
            return new JObject { ["VersionTimeStamp"] = version, ["TotalCount"] = d.Count, ["Data"] = d, ["Error"] = new JArray(errors) };
        }

        /// <summary>Everything in scope with a version newer than since, deleted records included.</summary>
        public Reply Changed(string user, Kind kind, long org, long? athlete, long since)
        {
            lock (_gate)
            {
                IEnumerable<Rec> scope;
                if (kind == Kind.Organization)
                {
                    scope = _db.Organizations.Where(o => CanSeeOrg(user, o.Id));
                }
                else
                {
                    var status = CheckOrg(user, org);
                    if (status != 0) return Reply.Fail(status, status == 404 ? "unknown organization " + org : "no access to organization " + org);
                    scope = Table(kind).Where(r => r.OrganizationId == org
                        && (kind == Kind.Athlete ? CanReadAthlete(user, org, r.Id) : CanReadAthlete(user, org, r.AthleteId))
                        && (athlete == null || (kind == Kind.Athlete ? r.Id : r.AthleteId) == athlete));
                }
                var list = scope.ToList();
                var max = list.Select(r => r.Version).DefaultIfEmpty(0).Max();
                return Reply.Ok(Collection(list.Where(r => r.Version > since).OrderBy(r => r.Version).Select(r => Out(kind, r)), new JObject[0], max));
            }
        }

        /// <summary>
        /// Applies a posted batch. Each item answers at its position (Index) in the posted Data list:
        /// id 0 creates (Create); the stored version sent back updates (Accept, or Delete when Deleted is set);
        /// a stale or unknown version is a Conflict (the client then fetches again from version zero);
        /// an unknown id is NotFound; missing rights are Forbidden.
        /// </summary>
        public Reply Update(string user, Kind kind, long org, JObject request)
        {
            lock (_gate)
            {
                var items = Field(request, "Data") as JArray ?? new JArray();
                var data = new List<JObject>();
                var errors = new List<JObject>();
                var table = Table(kind);
                void Error(int index, int code, string details) => errors.Add(new JObject { ["Index"] = index, ["Code"] = code, ["Details"] = details });

                for (int i = 0; i < items.Count; i++)
                {
                    if (!(items[i] is JObject raw)) { Error(i, 0, "not an object"); continue; }
                    var item = Normalize(raw);
                    long id = (long?)item[IdField(kind)] ?? 0;
                    long sent = (long?)item["VersionTimeStamp"] ?? 0;
                    bool deleted = (bool?)item["Deleted"] ?? false;
                    long athleteId = 0;

                    if (kind != Kind.Organization)
                    {
                        var status = CheckOrg(user, org);
                        if (status == 404) { Error(i, InvalidOrganizationId, "unknown organization " + org); continue; }
                        if (status == 403) { Error(i, Forbidden, "no access to organization " + org); continue; }
                    }
                    if (kind == Kind.Athlete)
                    {
                        athleteId = id;
                    }
                    else if (kind == Kind.Session)
                    {
                        athleteId = (long?)item["AthleteId"] ?? 0;
                        var a = _db.Athletes.FirstOrDefault(x => x.Id == athleteId && x.OrganizationId == org && !x.Deleted);
                        if (a == null) { Error(i, InvalidAthleteId, "unknown athlete " + athleteId); continue; }
                    }
                    else if (kind == Kind.SessionData)
                    {
                        var s = _db.Sessions.FirstOrDefault(x => x.Id == id && x.OrganizationId == org);
                        if (s == null) { Error(i, NotFound, "unknown session " + id); continue; }
                        athleteId = s.AthleteId;
                    }

                    var existing = kind == Kind.SessionData
                        ? table.FirstOrDefault(r => r.Id == id)
                        : (id == 0 ? null : table.FirstOrDefault(r => r.Id == id && (kind == Kind.Organization || r.OrganizationId == org)));
                    if (existing == null && id != 0 && kind != Kind.SessionData) { Error(i, NotFound, $"unknown {kind} {id}"); continue; }

                    // Rights: organizations need write on "-"; athletes, sessions and data need the athlete's (or "*") entry,
                    // where read rights still allow creating.
                    if (kind == Kind.Organization && existing != null && !Entries(user, id).Any(e => e.AthleteId == "-" && e.Write))
                    {
                        Error(i, Forbidden, "no write access to organization " + id); continue;
                    }
                    if (kind != Kind.Organization)
                    {
                        var e = AthleteEntry(user, org, athleteId);
                        bool creating = existing == null;
                        if (e == null || !(e.Write || (creating && e.Read))) { Error(i, Forbidden, "no write access to athlete " + athleteId); continue; }
                    }

                    if (existing == null)
                    {
                        var rec = new Rec
                        {
                            Id = kind == Kind.SessionData ? id : ++_db.LastId,
                            OrganizationId = kind == Kind.Organization ? 0 : org,
                            Owner = user,
                            CreatedAt = Now(),
                            Version = NextVersion(),
                            Deleted = deleted,
                            Body = item,
                        };
                        if (kind == Kind.Organization)
                        {
                            rec.OrganizationId = rec.Id;
                            _db.Access.Add(new AccessEntry { OrganizationId = rec.Id, AthleteId = "-", User = user, Read = true, Write = true });
                            _db.Access.Add(new AccessEntry { OrganizationId = rec.Id, AthleteId = "*", User = user, Read = true, Write = true });
                        }
                        rec.AthleteId = kind == Kind.Athlete ? rec.Id : athleteId;
                        table.Add(rec);
                        data.Add(Out(kind, rec, i, Create));
                    }
                    else if (existing.Deleted && deleted)
                    {
                        data.Add(Out(kind, existing, i, Delete));
                    }
                    else if (sent != existing.Version)
                    {
                        Error(i, Conflict, $"version {sent} is not the stored version {existing.Version}{(existing.Deleted ? " (deleted)" : "")}");
                    }
                    else
                    {
                        existing.Body = item;
                        existing.Deleted = deleted;
                        existing.Version = NextVersion();
                        if (kind == Kind.Session) existing.AthleteId = athleteId;
                        data.Add(Out(kind, existing, i, deleted ? Delete : Accept));
                    }
                }
                Save();
                var max = (kind == Kind.Organization ? table.Where(o => CanSeeOrg(user, o.Id)) : table.Where(r => r.OrganizationId == org))
                    .Select(r => r.Version).DefaultIfEmpty(0).Max();
                return Reply.Ok(Collection(data, errors, max));
            }
        }

        // ---- diagnostics chunks

        public Reply AddChunks(string serial, string projectKey, IEnumerable<byte[]> chunks)
        {
            lock (_gate)
            {
                int n = 0;
                foreach (var c in chunks)
                {
                    _db.Chunks.Add(new Chunk { SerialNumber = serial, ProjectKey = projectKey, ReceivedAt = Now(), Data = Convert.ToBase64String(c) });
                    n++;
                }
                Save();
                return new Reply(202, new { Accepted = n });
            }
        }

        public Reply GetChunks(string serial)
        {
            lock (_gate)
            {
                return Reply.Ok(_db.Chunks.Where(c => c.SerialNumber == serial).ToList());
            }
        }
    }
}
