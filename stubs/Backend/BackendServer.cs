// Replacement for the MIVEREL backend server (stubs/): HTTP on 127.0.0.1 under /skBackend/api/v1, answering from
// the seed data and the users and votes it stores; the key of each request decides which groups it opens.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiverelBackend
{
    public class BackendServer : IDisposable
    {
        const string ApiPath = "/skBackend/api/v1";
        const string Salt = "YOUR_KEY_SALT";
        static readonly string[] MoodNames = { "SuperGood", "Good", "NeutralGood", "NeutralBad", "Bad", "SuperBad" };
        static readonly Regex NewsPath = new Regex(@"/data:ajax-json/ask/code-([^/]+)/lasttime-(-?\d+)/?$");

        readonly int port;
        readonly Seed seed;
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();

        public BackendServer(int port, string seedPath = null)
        {
            this.port = port;
            seed = Seed.Load(seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "seed.json"));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public string BaseUrl => $"http://127.0.0.1:{port}{ApiPath}";

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
                listener.Close();
            }
        }

        public void Dispose() => Stop();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            (int status, string body) reply;
            try
            {
                lock (gate) reply = Route(request);
            }
            catch (Exception e)
            {
                reply = (e is JsonException ? 400 : 500, Message(e.Message));
            }

            if (reply.status == 401)
            {
                response.AddHeader("WWW-Authenticate", "Basic realm=\"skBackend\"");
            }
            if (reply.status == 200 && request.HttpMethod == "GET")
            {
                // The ETag is taken from the answer itself, so it changes exactly when the answer does.
                string etag = "\"" + Sha256(reply.body).Substring(0, 16) + "\"";
                response.AddHeader("ETag", etag);
                if (request.Headers["If-None-Match"] == etag)
                {
                    reply = (304, "");
                }
            }
            Console.WriteLine($"Backend: {request.HttpMethod} {request.Url.PathAndQuery} -> {reply.status}");
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.body);
                response.StatusCode = reply.status;
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception) { }
        }

        (int, string) Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            var query = request.QueryString;
            var news = NewsPath.Match(path);
            if (news.Success)
            {
                // The news host takes no key: count the seed's news of the theme after the given time.
                long after = long.Parse(news.Groups[2].Value);
                int found = seed.news.Count(n => n.code == news.Groups[1].Value && n.time > after);
                return Ok(new { searchresult = new { numFound = found } });
            }
            if (!path.StartsWith(ApiPath + "/"))
            {
                return (404, Message("Unknown path"));
            }

            var groups = OpenedGroups(request.Headers["Authorization"]);
            if (groups == null)
            {
                return (401, Message("Basic authorization with the key as user name required"));
            }
            if (groups.Count == 0)
            {
                return (403, Message("The key opens no group"));
            }
            var allowed = seed.clusters.Where(c => groups.Any(g => g.clusters.Contains(c.code))).ToList();
            string body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : "";
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            switch (request.HttpMethod + " " + path.Substring(ApiPath.Length).TrimEnd('/'))
            {
                case "GET /cluster":
                    if (query["code"] == null)
                    {
                        return Ok(allowed.Select(c => c.code));
                    }
                    return WithCluster(query["code"], allowed, cluster => Ok(cluster));
                case "GET /clusterPriority":
                    return Ok(Current(allowed, now));
                case "GET /clusterPriorityCodes":
                    return Ok(Current(allowed, now).Select(c => c.code));
                case "GET /clusterLocation":
                case "GET /clusterLocationCodes":
                    double? latitude = Number(query, "latitude"), longitude = Number(query, "longitude");
                    if (latitude == null || longitude == null)
                    {
                        return (400, Message("latitude and longitude required"));
                    }
                    double maxDistance = Number(query, "maxDistance") ?? 500000;
                    var near = allowed.Where(c => Distance(c.latitude, c.longitude, latitude.Value, longitude.Value) <= maxDistance)
                        .OrderBy(c => Distance(c.latitude, c.longitude, latitude.Value, longitude.Value)).ToList();
                    return path.EndsWith("Codes") ? Ok(near.Select(c => c.code)) : Ok(near);
                case "GET /clusterSearchCodes":
                    string text = query["searchString"] ?? "";
                    return Ok(allowed.Where(c => Contains(c.name, text) || Contains(c.description, text)).Select(c => c.code));
                case "GET /clusterSearchTag":
                    var tags = query.GetValues("tag") ?? new string[0];
                    var tagged = allowed.Where(c => tags.All(t => c.tags.Contains(t, StringComparer.OrdinalIgnoreCase))).ToList();
                    var mostUsed = tagged.SelectMany(c => c.tags).GroupBy(t => t).Select(g => new { tag = g.Key, count = g.Count() })
                        .OrderByDescending(t => t.count).ThenBy(t => t.tag).Take(10);
                    return Ok(new { clusterCodes = tagged.Select(c => c.code), mostUsedTags = mostUsed });
                case "POST /mood":
                    return PostMood(body, allowed);
                case "GET /mood":
                    double idMin = Number(query, "idMin") ?? int.MinValue, idMax = Number(query, "idMax") ?? int.MaxValue;
                    return Ok(seed.moods.Where(m => m.userId >= idMin && m.userId <= idMax && allowed.Any(c => c.code == m.clusterCode)));
                case "GET /moodStats":
                    return WithCluster(query["clusterCode"], allowed, cluster => MoodStats(cluster, query));
                case "GET /moodTimeline":
                    return WithCluster(query["clusterCode"], allowed, cluster => MoodTimeline(cluster, query, now));
                case "POST /user":
                    var user = new UserRecord { id = seed.users.Select(u => u.id).DefaultIfEmpty(0).Max() + 1, created = now };
                    seed.users.Add(user);
                    return Ok(user);
                case "GET /user":
                    var found = seed.users.Find(u => u.id == (int)(Number(query, "id") ?? 0));
                    return found == null ? (404, Message("Unknown user")) : Ok(found);
                case "PUT /user":
                    var sent = JsonConvert.DeserializeObject<UserRecord>(body);
                    var stored = seed.users.Find(u => u.id == sent.id);
                    if (stored == null)
                    {
                        return (404, Message("Unknown user"));
                    }
                    stored.tags = sent.tags ?? new List<int>();
                    stored.name = sent.name;
                    return Ok(stored);
                case "GET /token":
                    return Ok(new { tokens = groups.Select(g => new { name = g.name, id = g.id }) });
                case "GET /groupPreset":
                    var group = groups.Find(g => g.id == (int)(Number(query, "id") ?? 0));
                    if (group == null)
                    {
                        return (403, Message("The key does not open this group"));
                    }
                    return Ok(new
                    {
                        name = group.name,
                        id = group.id,
                        token = group.token,
                        clusters = group.clusters.Select(code => new { code, modify = false }),
                        delete = false,
                        code = group.token
                    });
                case "GET /userTagAllReleased":
                    var ids = groups.SelectMany(g => g.userTags).ToList();
                    return Ok(new { userTags = seed.userTags.Where(t => ids.Contains(t.id)).Select(UserTag) });
                case "GET /image":
                    var image = seed.images.Find(i => i.id == (int)(Number(query, "id") ?? 0));
                    return image == null ? (404, Message("Unknown image")) : Ok(new { id = image.id, image = image.image });
                case "GET /version":
                    return Ok(new { version = typeof(BackendServer).Assembly.GetName().Version.ToString(), valid = 0 });
            }
            return (404, Message("Unknown path"));
        }

        (int, string) PostMood(string body, List<SeedCluster> allowed)
        {
            var json = JObject.Parse(body);
            // The app sends the MoodValue as a number; its name is taken as well.
            if (json["mood"]?.Type == JTokenType.String)
            {
                json["mood"] = Array.IndexOf(MoodNames, (string)json["mood"]);
            }
            var mood = json.ToObject<MoodRecord>();
            if (mood.mood < 0 || mood.mood >= MoodNames.Length)
            {
                return (400, Message("Unknown mood"));
            }
            return WithCluster(mood.clusterCode, allowed, cluster =>
            {
                if (seed.moods.Any(m => m.userId == mood.userId && m.clusterCode == mood.clusterCode && m.timestamp == mood.timestamp))
                {
                    return (409, Message("Vote already stored"));
                }
                seed.moods.Add(mood);
                return Ok(mood);
            });
        }

        /// <summary>
        /// The evaluations of a theme: all votes, and with a position the votes cast within 50 km of it;
        /// onlyLatest counts each user's last vote only.
        /// </summary>
        (int, string) MoodStats(SeedCluster cluster, NameValueCollection query)
        {
            var votes = seed.moods.Where(m => m.clusterCode == cluster.code).ToList();
            if (string.Equals(query["onlyLatest"], "true", StringComparison.OrdinalIgnoreCase))
            {
                votes = votes.GroupBy(m => m.userId).Select(g => g.OrderBy(m => m.timestamp).Last()).ToList();
            }
            var evaluations = new List<object> { new { head = "Alle Stimmen", data = Summary(votes).ToString(Formatting.None), type = "all" } };
            double? latitude = Number(query, "latitude"), longitude = Number(query, "longitude");
            if (latitude != null && longitude != null)
            {
                var near = votes.Where(m => m.latitude != null && m.longitude != null
                    && Distance(m.latitude.Value, m.longitude.Value, latitude.Value, longitude.Value) <= 50000).ToList();
                evaluations.Add(new { head = "In deiner Nähe", data = Summary(near).ToString(Formatting.None), type = "location" });
            }
            return Ok(evaluations);
        }

        (int, string) MoodTimeline(SeedCluster cluster, NameValueCollection query, long now)
        {
            long start = (long)(Number(query, "start") ?? 0);
            long interval = (long)(Number(query, "interval") ?? 0);
            if (interval <= 0)
            {
                interval = Math.Max(1, now - start + 1);
            }
            var votes = seed.moods.Where(m => m.clusterCode == cluster.code).ToList();
            var entries = new List<JObject>();
            for (long time = start; time <= now && entries.Count < 1000; time += interval)
            {
                var entry = Summary(votes.Where(m => m.timestamp >= time && m.timestamp < time + interval).ToList());
                entry["timestamp"] = time;
                entries.Add(entry);
            }
            return Ok(new { head = cluster.name, entries });
        }

        /// <summary>
        /// Number of votes, their mean MoodValue (null without votes) and the count of each MoodValue.
        /// </summary>
        static JObject Summary(List<MoodRecord> votes)
        {
            return new JObject
            {
                ["mood"] = votes.Count == 0 ? null : (double?)Math.Round(votes.Average(m => m.mood), 3),
                ["moodCount"] = votes.Count,
                ["moods"] = new JArray(Enumerable.Range(0, MoodNames.Length).Select(i => votes.Count(m => m.mood == i)))
            };
        }

        static JObject UserTag(SeedUserTag tag)
        {
            var json = new JObject { ["id"] = tag.id, ["name"] = tag.name };
            if (tag.attributes != null)
            {
                json["attributes"] = tag.attributes.ToString(Formatting.None);
            }
            return json;
        }

        (int, string) WithCluster(string code, List<SeedCluster> allowed, Func<SeedCluster, (int, string)> answer)
        {
            var cluster = seed.clusters.Find(c => c.code == code);
            if (cluster == null)
            {
                return (404, Message("Unknown cluster"));
            }
            return allowed.Contains(cluster) ? answer(cluster) : (403, Message("The key does not open this cluster"));
        }

        static List<SeedCluster> Current(List<SeedCluster> clusters, long now)
        {
            return clusters.Where(c => c.priority > 0 && c.start <= now && (c.end == 0 || c.end >= now))
                .OrderByDescending(c => c.priority).ToList();
        }

        /// <summary>
        /// The groups whose key (this bucket or the one before) is among the comma-joined keys sent as
        /// the Basic user name; null without a readable Basic header.
        /// </summary>
        List<SeedGroup> OpenedGroups(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string user;
            try
            {
                user = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())).Split(':')[0];
            }
            catch (FormatException)
            {
                return null;
            }
            var keys = user.Split(',').Select(k => k.Trim().ToLowerInvariant()).ToList();
            long bucket = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 10000;
            return seed.groups.Where(g => keys.Contains(Sha256(Salt + g.token + bucket)) || keys.Contains(Sha256(Salt + g.token + (bucket - 1)))).ToList();
        }

        static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Great-circle distance in metres (haversine).
        /// </summary>
        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double rad = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2)
                + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lon2 - lon1) * rad / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        static double? Number(NameValueCollection query, string name)
        {
            return double.TryParse(query[name], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : (double?)null;
        }

        static bool Contains(string text, string part) => text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        static (int, string) Ok(object value) => (200, JsonConvert.SerializeObject(value));

        static string Message(string text) => JsonConvert.SerializeObject(new { message = text });
    }
}
