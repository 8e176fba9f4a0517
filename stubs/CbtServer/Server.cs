// Stand-in for the real CBT server, which is not in the tree: a small working replacement that serves,
// on 127.0.0.1, only the endpoints the DalnoDex programs call. It answers from the data folder it is
// given and from what the client sent, and stores what the clients post under <data>/received/.
// Start: dotnet run --project stubs/CbtServer -- <port> <data folder>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Form = System.Collections.Generic.Dictionary<string, string>;

namespace CbtServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CbtServer <port> <data folder>");
                Environment.Exit(2);
            }
            using var server = Server.Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("CBT server stand-in on " + server.BaseUrl + ", data " + server.DataDir + " (Ctrl+C stops)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }

    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JsonObject _config;
        private readonly ConcurrentDictionary<string, JsonObject> _sessions = new ConcurrentDictionary<string, JsonObject>();
        private readonly ConcurrentDictionary<string, byte[]> _zips = new ConcurrentDictionary<string, byte[]>();
        private readonly object _storeLock = new object();

        public string BaseUrl { get; }
        public string DataDir { get; }

        private Server(int port, string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            BaseUrl = "http://127.0.0.1:" + port;
            _config = ReadJson("server.json").AsObject();
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>Starts serving in the background; Stop (or Dispose) ends it.</summary>
        public static Server Start(int port, string dataDir)
        {
            var server = new Server(port, dataDir);
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        public void Dispose() => Stop();

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var contentType = request.ContentType ?? "";
                var form = contentType.StartsWith("multipart/") ? null : Codec.ParseForm(Encoding.UTF8.GetString(body));
                var site = "http://" + request.Url.Authority;
                switch (request.HttpMethod + " " + path)
                {
                    case "GET ":
                        Reply(response, Ok());
                        break;
                    case "GET /app/server_time":
                        Reply(response, Ok("server_time", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")));
                        break;
                    case "POST /app/check_version":
                        Reply(response, CheckVersion(form, site));
                        break;
                    case "POST /app/standalone_list":
                    case "POST /app/standalone_list_test":
                        Reply(response, StandaloneList(site));
                        break;
                    case "GET /app/landing":
                    case "GET /app/landing_test":
                        ReplyBytes(response, Landing(path == "/app/landing" ? site : null), "text/html; charset=utf-8");
                        break;
                    case "POST /user/login":
                        Reply(response, Login(form));
                        break;
                    case "POST /user/menu":
                        Reply(response, Menu(form));
                        break;
                    case "POST /reservation/cbt_download":
                        Reply(response, CbtDownload(form));
                        break;
                    case "POST /reservation/notification":
                    case "POST /master/notification":
                        Reply(response, Notification(body, contentType, path.StartsWith("/master")));
                        break;
                    case "POST /reservation/rating":
                        Reply(response, Rating(form));
                        break;
                    case "POST /app/log_upload":
                        Reply(response, LogUpload(body, contentType));
                        break;
                    case "POST /master/get_result":
                    case "POST /master/get_summary":
                        Reply(response, Pages(form, path == "/master/get_result" ? "summary_key" : "machine_key", () => ResultPages(form["reservation_id"], (string)SessionUser(form)["user_id"])));
                        break;
                    case "POST /master/finish_certificate_report":
                    case "POST /master/user_report":
                        Reply(response, Pages(form, "machine_key", () => File.ReadAllText(Resolve("reports", form.GetValueOrDefault("user_id"), form.GetValueOrDefault("type") + ".json"))));
                        break;
                    case "POST /master/reset":
                        Reply(response, Reset(form));
                        break;
                    case "POST /exam_data/check_version":
                        Reply(response, ExamDataCheckVersion(form));
                        break;
                    case "POST /exam_data/download":
                        Reply(response, ExamDataDownload(form));
                        break;
                    case "POST /media/check_version":
                        Reply(response, MediaCheckVersion());
                        break;
                    case "POST /media/download":
                        Reply(response, FileContents(Resolve("media", form["name"])));
                        break;
                    default:
                        if (request.HttpMethod == "GET" && path.StartsWith("/update/"))
                        {
                            ReplyBytes(response, File.ReadAllBytes(Resolve("update", path["/update/".Length..])));
                        }
                        else if (request.HttpMethod == "GET" && path.StartsWith("/apps/") && path.EndsWith(".zip"))
                        {
                            var parts = path[..^4].Split('/');
                            ReplyBytes(response, AppZip(parts[2], parts[3]));
                        }
                        else
                        {
                            response.StatusCode = 404;
                            Reply(response, Failed("not found: " + path));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(request.Url + ": " + e);
                response.StatusCode = e is FileNotFoundException || e is DirectoryNotFoundException ? 404 : 500;
                Reply(response, Failed(e.Message));
            }
        }

        // ---- replies -------------------------------------------------------------------------

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static JsonObject Ok(params string[] pairs)
        {
            var reply = new JsonObject { ["status"] = 1 };
            for (var i = 0; i < pairs.Length; i += 2)
            {
                reply[pairs[i]] = pairs[i + 1];
            }
            return reply;
        }

        private static JsonObject Failed(string message) => new JsonObject { ["status"] = 0, ["message"] = message };

        private static void Reply(HttpListenerResponse response, JsonNode json)
        {
            response.ContentType = "application/json; charset=utf-8";
            ReplyBytes(response, Encoding.UTF8.GetBytes(json.ToJsonString(JsonOptions)));
        }

        private static void ReplyBytes(HttpListenerResponse response, byte[] bytes, string contentType = null)
        {
            if (contentType != null)
            {
                response.ContentType = contentType;
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>
        /// The DataResponse envelope: data (and images, sounds) AES-encrypted with the key, deflated
        /// first when asked, data_hash = sha1 of the plain data.
        /// </summary>
        private static JsonObject Envelope(string data, string images, string sounds, string key, bool deflate)
        {
            string Encode(string text) => text == null ? null : Codec.Encrypt(deflate ? Codec.Deflate(text) : text, key);
            var reply = new JsonObject
            {
                ["status"] = 1,
                ["data"] = Encode(data),
                ["data_hash"] = Codec.Sha1(data),
                ["encrypted"] = 1,
                ["nohash"] = 0,
            };
            if (images != null) reply["images"] = Encode(images);
            if (sounds != null) reply["sounds"] = Encode(sounds);
            if (deflate) reply["compression"] = "deflate";
            reply["hash"] = Codec.Sha1("KMD" + reply["data"] + reply["sounds"] + reply["images"] + "STD");
            return reply;
        }

        private static JsonObject FileContents(string path) => Ok("contents", Convert.ToBase64String(File.ReadAllBytes(path)));

        // ---- data ------------------------------------------------------------------------------

        /// <summary>A path under the data folder's first named folder; a name that leads out of it is refused.</summary>
        private string Resolve(params string[] parts)
        {
            var root = parts.Length > 1 ? Path.Combine(DataDir, parts[0]) : DataDir;
            var full = Path.GetFullPath(Path.Combine(new[] { DataDir }.Concat(parts).ToArray()));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new FileNotFoundException("outside the data folder: " + string.Join("/", parts));
            }
            return full;
        }

        private JsonNode ReadJson(params string[] parts) => JsonNode.Parse(File.ReadAllText(Resolve(parts)));

        private string Key(string name) => (string)_config[name];

        private JsonObject UserBy(string field, string value) =>
            ReadJson("users.json").AsArray().Select(u => u.AsObject()).FirstOrDefault(u => (string)u[field] == value);

        /// <summary>The logged-in user whose session_id (sid) and user_id (uid) the client sent.</summary>
        private JsonObject SessionUser(Form form)
        {
            var sessionId = form.GetValueOrDefault("session_id") ?? form.GetValueOrDefault("sid") ?? "";
            var userId = form.GetValueOrDefault("user_id") ?? form.GetValueOrDefault("uid");
            return _sessions.TryGetValue(sessionId, out var user) && (string)user["user_id"] == userId ? user : null;
        }

        /// <summary>auth_code = SHA-1 applied 1000 times to login_id + reservation_id (+ hash).</summary>
        private bool Authorized(JsonObject user, Form form) =>
            user != null && form.GetValueOrDefault("auth_code") == Codec.AuthCode((string)user["login_id"] + form.GetValueOrDefault("reservation_id") + form.GetValueOrDefault("hash"));

        private JsonObject State()
        {
            var path = Resolve("received", "state.json");
            lock (_storeLock)
            {
                return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
            }
        }

        /// <summary>Remembers a reservation's take_exam_status (1 not started, 2 taking, 3 finished).</summary>
        private void SetStatus(string reservationId, int status)
        {
            var state = State();
            state[reservationId] = status;
            Store(JsonSerializer.SerializeToUtf8Bytes(state), "received", "state.json");
        }

        private void Store(byte[] bytes, params string[] parts)
        {
            var path = Resolve(parts);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        // ---- endpoints -------------------------------------------------------------------------

        private JsonObject Login(Form form)
        {
            var user = UserBy("login_id", form.GetValueOrDefault("login_id")?.Trim());
            if (user == null || (string)user["password"] != form.GetValueOrDefault("password"))
            {
                return new JsonObject { ["status"] = 0, ["error_message"] = Key("login_error") };
            }
            var sessionId = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            _sessions[sessionId] = user;
            var reply = user.DeepClone().AsObject();
            reply.Remove("password");
            reply["status"] = 1;
            reply["session_id"] = sessionId;
            return reply;
        }

        /// <summary>
        /// The user's menu, with common_key (the key of the part files) encrypted with the key the
        /// client sent, and take_exam_status following the notices and resets received.
        /// </summary>
        private JsonObject Menu(Form form)
        {
            var user = SessionUser(form);
            if (user == null)
            {
                return Failed("invalid session");
            }
            var menu = ReadJson("menus", (string)user["user_id"] + ".json").AsObject();
            var state = State();
            foreach (var item in menu["examination_list"]?.AsArray() ?? new JsonArray())
            {
                var reservationId = (string)item["reservation_id"];
                if (reservationId != null && state[reservationId] != null)
                {
                    item["take_exam_status"] = (int)state[reservationId];
                }
            }
            menu["status"] = 1;
            menu["common_key"] = Codec.Encrypt(Key("common_key"), form["common_key"]);
            return menu;
        }

        /// <summary>
        /// An exam file under exams/: data-* files (index, settings) are encrypted with the machine
        /// key, part files with the menu common key. Requests with a reservation_id (the
        /// DataResponse readers) get the configured compression.
        /// </summary>
        private JsonObject CbtDownload(Form form)
        {
            var name = form.GetValueOrDefault("filename") ?? form.GetValueOrDefault("path");
            var path = Resolve("exams", name);
            string Optional(string p) => File.Exists(p) ? File.ReadAllText(p) : null;
            var key = Path.GetFileName(path).StartsWith("data-") ? Key("machine_key") : Key("common_key");
            var deflate = form.ContainsKey("reservation_id") && Key("compression") == "deflate";
            return Envelope(File.ReadAllText(path), Optional(path + ".images"), Optional(path + ".sounds"), key, deflate);
        }

        private JsonObject Notification(byte[] body, string contentType, bool master)
        {
            var (form, file) = Codec.ParseMultipart(body, contentType);
            var user = SessionUser(form);
            if (user == null || file == null || form.GetValueOrDefault("hash") != Codec.Sha1(file) || (master && !Authorized(user, form)))
            {
                return Failed("invalid notification");
            }
            var reservationId = form["reservation_id"];
            var type = form["type"];
            var record = new JsonObject
            {
                ["type"] = type,
                ["file"] = form.GetValueOrDefault("file") ?? form.GetValueOrDefault("filename"),
                ["user_id"] = (string)user["user_id"],
                ["hash"] = form["hash"],
                ["received_at"] = DateTime.UtcNow.ToString("o"),
                ["response"] = Encoding.UTF8.GetString(file),
            };
            lock (_storeLock)
            {
                var dir = Resolve("received", "notifications", reservationId);
                var seq = Directory.Exists(dir) ? Directory.GetFiles(dir).Length + 1 : 1;
                Store(Encoding.UTF8.GetBytes(record.ToJsonString(JsonOptions)), "received", "notifications", reservationId, seq.ToString("000") + "-" + type + ".json");
                SetStatus(reservationId, type == "finish" ? 3 : 2);
            }
            return Ok();
        }

        /// <summary>
        /// The rating of the reservation's last finish notice: score = its right answers,
        /// passing_status 2 (passing) from the pass mark of ratings/&lt;exam path&gt;.json on, else 1
        /// (not passing); the messages come from that file.
        /// </summary>
        private JsonObject Rating(Form form)
        {
            var (item, right, _) = Score(form["reservation_id"]);
            var rating = ReadJson("ratings", (string)item["path"] + ".json");
            var reply = Ok("score", right.ToString());
            reply["passing_status"] = right >= (int)rating["pass_mark"] ? 2 : 1;
            reply["messages"] = rating["messages"]?.DeepClone();
            return reply;
        }

        /// <summary>
        /// The reservation's menu item (in the menu of the given user, else of the user who sent its
        /// last finish notice), how many answers of its parts (exams/&lt;path&gt;/&lt;group statement&gt;)
        /// that notice got right (none without a notice), and how many there are. A choice answer is
        /// right when the checked choices are those with right_answer 1, an input answer when its
        /// text is its right_answer.
        /// </summary>
        private (JsonNode item, int right, int total) Score(string reservationId, string userId = null)
        {
            var notices = Resolve("received", "notifications", reservationId);
            var finish = Directory.Exists(notices) ? Directory.GetFiles(notices, "*-finish.json").Max(StringComparer.Ordinal) : null;
            var notice = finish == null ? null : JsonNode.Parse(File.ReadAllText(finish));
            userId ??= (string)notice?["user_id"] ?? throw new FileNotFoundException("no finish notice: " + reservationId);
            var item = ReadJson("menus", userId + ".json")["examination_list"].AsArray().First(i => (string)i["reservation_id"] == reservationId);
            var given = notice == null ? new Dictionary<string, JsonNode>() : JsonNode.Parse((string)notice["response"])["user_data_list"].AsArray()
                .SelectMany(userData => userData["total_question_responses"].AsArray().Concat(userData["question_responses"].AsArray()))
                .SelectMany(question => question["main_statement_user_responses"].AsArray())
                .DistinctBy(main => (string)main["statement_id"]).ToDictionary(main => (string)main["statement_id"], main => main["answers"]);
            var answers = item["part_list"].AsArray().SelectMany(part => part["group_statement_id"].AsArray())
                .SelectMany(id => ReadJson("exams", (string)item["path"], (string)id)["questions"].AsArray())
                .SelectMany(question => question["main_statements"].AsArray())
                .SelectMany(main => main["answers"].AsArray().Select((answer, i) => (answer, response: given.GetValueOrDefault((string)main["statement_id"])?[i])))
                .ToList();
            var right = answers.Count(a => a.response != null && (a.answer["choices"] is JsonArray choices
                ? choices.Where(c => (int)c["right_answer"] == 1).Select(c => (string)c["id"]).Order().SequenceEqual(a.response["choices"].AsArray().Select(c => (string)c).Order())
                : (string)a.answer["right_answer"] is string text && text == (string)a.response["value"]));
            return (item, right, answers.Count);
        }

        /// <summary>The result (and summary) page: the reservation's name and its right answers out of all.</summary>
        private string ResultPages(string reservationId, string userId)
        {
            var (item, right, total) = Score(reservationId, userId);
            var text = WebUtility.HtmlEncode((string)item["examination_name"] + " " + right + " / " + total);
            var page = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"200\"><text x=\"20\" y=\"60\" font-size=\"32\">" + text + "</text></svg>";
            return new JsonArray(page).ToJsonString(JsonOptions);
        }

        private JsonObject LogUpload(byte[] body, string contentType)
        {
            var (form, file) = Codec.ParseMultipart(body, contentType);
            var user = SessionUser(form);
            if (user == null || file == null || form.GetValueOrDefault("hash") != Codec.Sha1(file))
            {
                return Failed("invalid log upload");
            }
            lock (_storeLock)
            {
                Store(file, "received", "logs", (string)user["user_id"], Path.GetFileName(form["file"]));
            }
            return Ok();
        }

        /// <summary>
        /// SVG pages (a JSON array) for the result (summary key) and the reports (summary, finish
        /// certificate, user report: machine key), encrypted with the given key.
        /// </summary>
        private JsonObject Pages(Form form, string key, Func<string> pages)
        {
            if (!Authorized(SessionUser(form), form))
            {
                return Failed("invalid auth_code");
            }
            return new JsonObject { ["status"] = 1, ["type"] = "svg", ["encrypted"] = 1, ["value"] = Codec.Encrypt(pages(), Key(key)) };
        }

        private JsonObject Reset(Form form)
        {
            var user = SessionUser(form);
            if (!Authorized(user, form))
            {
                return Failed("invalid auth_code");
            }
            var record = new JsonObject { ["user_id"] = (string)user["user_id"], ["received_at"] = DateTime.UtcNow.ToString("o") };
            lock (_storeLock)
            {
                Store(Encoding.UTF8.GetBytes(record.ToJsonString(JsonOptions)), "received", "resets", form["reservation_id"] + ".json");
                SetStatus(form["reservation_id"], 1);
            }
            return Ok();
        }

        private JsonObject ExamDataCheckVersion(Form form)
        {
            if (!Authorized(SessionUser(form), form))
            {
                return Failed("invalid auth_code");
            }
            return new JsonObject { ["status"] = 1, ["files"] = FileList(Resolve("exam_data", form["reservation_id"])) };
        }

        private JsonObject ExamDataDownload(Form form)
        {
            return Authorized(SessionUser(form), form) ? FileContents(Resolve("exam_data", form["reservation_id"], form["name"])) : Failed("invalid auth_code");
        }

        private JsonObject MediaCheckVersion()
        {
            return new JsonObject { ["status"] = 1, ["medias"] = FileList(Resolve("media")) };
        }

        /// <summary>The files of a folder as {code, name, hash (sha1)}, by name.</summary>
        private static JsonArray FileList(string dir) =>
            new JsonArray(Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => (JsonNode)new JsonObject
            {
                ["code"] = Path.GetFileNameWithoutExtension(f),
                ["name"] = Path.GetFileName(f),
                ["hash"] = Codec.Sha1(File.ReadAllBytes(f)),
            }).ToArray());

        /// <summary>
        /// Offers update/&lt;file&gt; when the product matches and the client's version is older; the
        /// url is encrypted with the update key, and empty when there is no update.
        /// </summary>
        private JsonObject CheckVersion(Form form, string site)
        {
            var update = _config["update"];
            var latest = Version.Parse((string)update["version"]);
            var newer = (string)update["product_name"] == form.GetValueOrDefault("product_name")
                && Version.TryParse(form.GetValueOrDefault("version"), out var current) && current < latest;
            var file = (string)update["file"];
            return Ok("version", latest.ToString(), "url", newer ? Codec.Encrypt(site + "/update/" + file, Key("update_url_key")) : "", "filename", newer ? file : "");
        }

        // ---- standalone apps -------------------------------------------------------------------

        private (string keyId, string pem) SigningKey()
        {
            var path = Directory.GetFiles(Resolve("keys"), "manifest-signing-*.pem").First();
            return (Path.GetFileNameWithoutExtension(path)["manifest-signing-".Length..], File.ReadAllText(path));
        }

        /// <summary>apps.json, each app with its download url and zip sha256; data encrypted with the empty key.</summary>
        private JsonObject StandaloneList(string site)
        {
            var list = ReadJson("apps.json").AsObject();
            var keyId = SigningKey().keyId;
            var apps = new JsonArray();
            foreach (var app in list["apps"].AsArray())
            {
                var name = (string)app["app_name"];
                var version = (string)app["version"];
                apps.Add(new JsonObject
                {
                    ["app_name"] = name,
                    ["display_name"] = app["display_name"]?.DeepClone(),
                    ["key_id"] = keyId,
                    ["version"] = version,
                    ["download_url"] = site + "/apps/" + name + "/" + version + ".zip",
                    ["zip_sha256"] = Codec.Sha256(AppZip(name, version)),
                    ["launch_args_template"] = app["launch_args_template"]?.DeepClone() ?? new JsonArray(),
                });
            }
            var data = new JsonObject { ["version"] = list["version"]?.DeepClone(), ["published_at"] = list["published_at"]?.DeepClone(), ["apps"] = apps };
            var reply = Envelope(data.ToJsonString(), null, null, "", Key("compression") == "deflate");
            reply["key_id"] = keyId;
            return reply;
        }

        /// <summary>The landing page: a button per app of apps.json that asks the program's MenuHost to run it.</summary>
        /// <summary>The landing page: with a site, a button that goes on to that server's login (BeltaLor); a button per app.</summary>
        private byte[] Landing(string site)
        {
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Apps</title></head><body><ul>");
            if (site != null)
            {
                var call = "window.external.SelectApplication('CBT'," + JsonValue.Create(site).ToJsonString() + ",'')";
                html.Append("<li><button onclick=\"" + WebUtility.HtmlEncode(call) + "\">CBT</button></li>");
            }
            foreach (var app in ReadJson("apps.json")["apps"].AsArray())
            {
                var call = "window.external.RunApp(" + app["app_name"].ToJsonString() + "," + app["version"].ToJsonString() + ",'')";
                html.Append("<li><button onclick=\"" + WebUtility.HtmlEncode(call) + "\">" + WebUtility.HtmlEncode((string)(app["display_name"] ?? app["app_name"])) + "</button></li>");
            }
            return Encoding.UTF8.GetBytes(html.Append("</ul></body></html>").ToString());
        }

        /// <summary>
        /// The zip of apps/&lt;name&gt;/&lt;version&gt;/: its files, manifest.json (from apps.json, with each
        /// file's sha256) and manifest.json.sig (RSA SHA-256, PKCS#1 v1.5). Built once per app.
        /// </summary>
        private byte[] AppZip(string name, string version) => _zips.GetOrAdd(name + "/" + version, _ =>
        {
            var app = ReadJson("apps.json")["apps"].AsArray().First(a => (string)a["app_name"] == name && (string)a["version"] == version);
            var dir = Resolve("apps", name, version);
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (path: Path.GetRelativePath(dir, f).Replace('\\', '/'), bytes: File.ReadAllBytes(f))).ToList();
            var (keyId, pem) = SigningKey();
            var manifest = new JsonObject
            {
                ["app_name"] = name,
                ["key_id"] = keyId,
                ["version"] = version,
                ["published_at"] = app["published_at"]?.DeepClone(),
                ["exe_relative_path"] = app["exe_relative_path"]?.DeepClone(),
                ["data_dirs"] = app["data_dirs"]?.DeepClone() ?? new JsonArray(),
                ["files"] = new JsonArray(files.Select(f => (JsonNode)new JsonObject { ["path"] = f.path, ["sha256"] = Codec.Sha256(f.bytes) }).ToArray()),
            };
            var manifestBytes = Encoding.UTF8.GetBytes(manifest.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            using var rsa = RSA.Create();
            rsa.ImportFromPem(pem);
            var signature = rsa.SignData(manifestBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            {
                void Add(string entryName, byte[] bytes)
                {
                    var entry = zip.CreateEntry(entryName);
                    entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using var s = entry.Open();
                    s.Write(bytes, 0, bytes.Length);
                }
                Add("manifest.json", manifestBytes);
                Add("manifest.json.sig", signature);
                files.ForEach(f => Add(f.path, f.bytes));
            }
            return ms.ToArray();
        });
    }
}
