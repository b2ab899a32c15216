// Stand-in for the trainer maker's web service, written from its callers only:
// Form1.SaveData.cs / Form1.Upload.cs (sign-in, workout upload, old /v1 upload), Form1.cs check_block_list,
// FormPAll.cs UploadCSV, 001_RalvaLio/src/RalvaLio/FormOpenSaveFileALL.cs (lists, download, delete).
//
// It is an HTTP proxy on 127.0.0.1: the programs keep their fixed host names and reach it through
// the machine's proxy setting (http_proxy=http://127.0.0.1:PORT, which Mono's WebRequest honours),
// so requests arrive with an absolute URI; the host is ignored and the path decides.
//
//   mono web.exe --user U --password P [--port 8118] [--data DIR]
//
// Paths served (replies are JSON unless said otherwise):
//   /api/user/generate_auth_cookie/?username=&password=   ok + cookie + user{id,username} for the
//        user and password of the command line, otherwise status error.
//   /api/md/post_allenamento_eseguito_json   POST, JSON body (gzip when Content-Encoding says so);
//        needs a valid auth_cookie; kept as a workout; {status:ok,id}.
//   /api/md/get_allenamenti_eseguiti/?id_utente=   {status:ok, allenamenti:[{id,nome,data,...}]}
//   /api/md/get_allenamento_eseguito/?id_allenamento=   {status:ok, allenamento:[{...}], dati:[{...}]}
//   /api/md/cancella_allenamento_eseguito/?id_allenamento=&auth_cookie=   marks it deleted.
//   /api/md/post_allenamento_da_eseguire/   POST form (auth_cookie, nome, tipo, dati[i]...): the
//        plan CSV, kept under DIR/plans.
//   /api/md/get_blacklist, /api/md/get_whitelist   always refused (status error): the lock check
//        stays in force.
//   /v1/?action=upload&u=&p=   "ok" or "Accesso Negato";  /v1/index.php?action=upload&file=&u=&p=
//        multipart file upload, kept under DIR/upload;  /v1/?action=getAllenamenti&u=&p=
//        {success:ok, data:[{prg_name,prg_lastMod}]};  /images/upload/<file>  the kept file.
// Every request is printed on standard output.

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    class Workout
    {
        public int Id;
        public string IdUtente, Nome, Data, IdOriginale;
        public bool Deleted;
        public JObject Body;
    }

    static class Program
    {
        static string user = "", password = "", dataDir = "web-data";
        const string UserId = "1";
        static readonly HashSet<string> cookies = new HashSet<string>();
        static readonly List<Workout> workouts = new List<Workout>();
        static readonly object gate = new object();
        static int nextId = 1;

        static int Main(string[] args)
        {
            int port = 8118;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataDir = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (user == "") { Console.Error.WriteLine("usage: web.exe --user U --password P [--port 8118] [--data DIR]"); return 2; }
            Directory.CreateDirectory(Path.Combine(dataDir, "workouts"));
            Directory.CreateDirectory(Path.Combine(dataDir, "plans"));
            Directory.CreateDirectory(Path.Combine(dataDir, "upload"));
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("web stand-in on 127.0.0.1:" + port + " (user " + user + ")");
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        // ---- HTTP ----

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0)
            {
                if (b == '\n') break;
                if (b != '\r') sb.Append((char)b);
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        static byte[] ReadExact(Stream s, int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n) { int r = s.Read(buf, got, n - got); if (r <= 0) break; got += r; }
            return buf;
        }

        static void Serve(TcpClient c)
        {
            using (c)
            using (Stream s = c.GetStream())
            {
                try
                {
                    string first = ReadLine(s);
                    if (string.IsNullOrEmpty(first)) return;
                    string[] parts = first.Split(' ');
                    string method = parts[0], target = parts.Length > 1 ? parts[1] : "/";
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = ReadLine(s)))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    string v;
                    if (headers.TryGetValue("Expect", out v) && v.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        s.Write(cont, 0, cont.Length);
                    }
                    byte[] body = new byte[0];
                    if (headers.TryGetValue("Transfer-Encoding", out v) && v.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var ms = new MemoryStream();
                        while (true)
                        {
                            int size = int.Parse(ReadLine(s).Split(';')[0].Trim(), NumberStyles.HexNumber);
                            if (size == 0) { while (!string.IsNullOrEmpty(ReadLine(s))) { } break; }
                            byte[] chunk = ReadExact(s, size);
                            ms.Write(chunk, 0, chunk.Length);
                            ReadLine(s);
                        }
                        body = ms.ToArray();
                    }
                    else if (headers.TryGetValue("Content-Length", out v))
                        body = ReadExact(s, int.Parse(v));
                    if (headers.TryGetValue("Content-Encoding", out v) && v.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        using (var gz = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                        using (var ms = new MemoryStream()) { gz.CopyTo(ms); body = ms.ToArray(); }
                    }

                    // An absolute URI (proxy request) or a plain path; the host is not looked at.
                    Uri uri = target.StartsWith("/") ? new Uri("http://localhost" + target) : new Uri(target);
                    int status = 200;
                    string type = "application/json; charset=utf-8";
                    byte[] reply;
                    try { reply = Handle(method, uri, headers, body, ref status, ref type); }
                    catch (Exception e)
                    {
                        status = 500; type = "text/plain";
                        reply = Encoding.UTF8.GetBytes("error: " + e.Message);
                        Console.WriteLine("  failed: " + e);
                    }
                    Console.WriteLine(method + " " + uri.AbsolutePath + uri.Query + " -> " + status + " " + (type.StartsWith("application/json") || type.StartsWith("text") ? Encoding.UTF8.GetString(reply, 0, Math.Min(reply.Length, 160)) : reply.Length + " bytes"));
                    // A reply's body ends where the connection closes: Mono's HttpWebRequest frees its connection only then,
                    // not when a caller that never closes the response has read Content-Length bytes (two such and it hangs).
                    // A file carries its length, which a download's progress reads.
                    string head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 404 ? "Not Found" : "Error") + "\r\n" +
                                  "Content-Type: " + type + (type == "application/octet-stream" ? "\r\nContent-Length: " + reply.Length : "") + "\r\nConnection: close\r\n\r\n";
                    byte[] h = Encoding.ASCII.GetBytes(head);
                    s.Write(h, 0, h.Length);
                    s.Write(reply, 0, reply.Length);
                    s.Flush();
                }
                catch (Exception e) { Console.WriteLine("connection error: " + e.Message); }
            }
        }

        static byte[] Json(object o) { return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)); }
        static byte[] Text(string t, ref string type) { type = "text/plain; charset=utf-8"; return Encoding.UTF8.GetBytes(t); }
        // Error texts avoid the letters "ok" in a row: FormPAll counts any reply containing "ok" as done.
        static object Refuse(string why) { return new { status = "error", error = why }; }

        static bool ValidCookie(string c) { lock (gate) return c != null && cookies.Contains(c); }
        static bool ValidUser(string u, string p) { return u == user && p == password; }

        // ---- paths ----

        static byte[] Handle(string method, Uri uri, Dictionary<string, string> headers, byte[] body, ref int status, ref string type)
        {
            NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
            string path = uri.AbsolutePath.TrimEnd('/');
            switch (path)
            {
                case "/api/user/generate_auth_cookie":
                    if (!ValidUser(q["username"], q["password"]))
                        return Json(Refuse("Invalid username and/or password."));
                    string cookie = Guid.NewGuid().ToString("N");
                    lock (gate) cookies.Add(cookie);
                    return Json(new { status = "ok", cookie = cookie, cookie_name = "auth", user = new { id = UserId, username = user, firstname = "", lastname = "", email = "" } });

                case "/api/md/post_allenamento_eseguito_json":
                {
                    JObject o = JObject.Parse(Encoding.UTF8.GetString(body));
                    if (!ValidCookie((string)o["auth_cookie"])) return Json(Refuse("Accesso negato"));
                    Workout w;
                    lock (gate)
                    {
                        w = new Workout { Id = nextId++, IdUtente = (string)o["id_utente"], Nome = (string)o["nome"], Data = (string)o["data"], IdOriginale = (string)o["id_allenamento_originale"], Body = o };
                        workouts.Add(w);
                    }
                    File.WriteAllText(Path.Combine(dataDir, "workouts", w.Id + ".json"), o.ToString());
                    return Json(new { status = "ok", id = w.Id.ToString() });
                }

                case "/api/md/get_allenamenti_eseguiti":
                {
                    string id = q["id_utente"];
                    List<object> list;
                    lock (gate)
                        list = workouts.Where(w => w.IdUtente == id).Select(w => (object)new
                        {
                            id = w.Id.ToString(), nome = w.Nome, data = w.Data, id_allenamento_originale = w.IdOriginale,
                            tipo = "allenamento", deleted = w.Deleted ? "1" : "0", expired = "0"
                        }).ToList();
                    return Json(new { status = "ok", allenamenti = list });
                }

                case "/api/md/get_allenamento_eseguito":
                {
                    Workout w;
                    lock (gate) w = workouts.FirstOrDefault(x => x.Id.ToString() == q["id_allenamento"]);
                    if (w == null) return Json(Refuse("Allenamento non trovato"));
                    JObject o = w.Body;
                    Func<string, string> f = k => o[k] == null ? "-" : o[k].ToString();
                    var head = new Dictionary<string, string>
                    {
                        { "id", w.Id.ToString() }, { "nome", w.Nome }, { "id_allenamento_originale", w.IdOriginale }, { "data", w.Data },
                        { "deleted", w.Deleted ? "1" : "0" }
                    };
                    foreach (string k in new[] { "primo_punto", "punto_soglia", "punto_inizio_recupero_cuore", "punto_fine_recupero_cuore", "soglia_recupero", "tipo_soglia", "valore_soglia_recupero_percentuale", "durata_max_recupero", "note_atleta", "note_test", "licenza" })
                        head[k] = f(k);
                    string[] cols = { "potenza", "velocita", "rpm", "heartrate", "media_potenza", "media_velocita", "media_rpm", "media_heartrate", "tipo_protocollo", "watt_protocollo" };
                    int n = o["potenza"] is JArray ? ((JArray)o["potenza"]).Count : 0;
                    var dati = new List<Dictionary<string, string>>();
                    for (int i = 0; i < n; i++)
                    {
                        var row = new Dictionary<string, string>();
                        foreach (string k in cols)
                        {
                            JArray a = o[k] as JArray;
                            row[k] = a != null && i < a.Count ? Convert.ToString(((JValue)a[i]).Value, CultureInfo.InvariantCulture) : null;
                        }
                        dati.Add(row);
                    }
                    return Json(new { status = "ok", allenamento = new[] { head }, dati = dati });
                }

                case "/api/md/cancella_allenamento_eseguito":
                {
                    if (!ValidCookie(q["auth_cookie"])) return Json(Refuse("Accesso negato"));
                    Workout w;
                    lock (gate) w = workouts.FirstOrDefault(x => x.Id.ToString() == q["id_allenamento"]);
                    if (w == null) return Json(Refuse("Allenamento non trovato"));
                    w.Deleted = true;
                    return Json(new { status = "ok" });
                }

                case "/api/md/post_allenamento_da_eseguire":
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                    if (!ValidCookie(form["auth_cookie"])) return Json(Refuse("Accesso negato"));
                    var lines = new List<string>();
                    for (int i = 0; form["dati[" + i + "]"] != null; i++) lines.Add(form["dati[" + i + "]"]);
                    string name = Safe(form["nome"] ?? "piano.csv");
                    int id;
                    lock (gate) id = nextId++;
                    File.WriteAllLines(Path.Combine(dataDir, "plans", id + "_" + name), lines);
                    File.WriteAllText(Path.Combine(dataDir, "plans", id + "_" + name + ".fields"),
                        string.Join("\n", form.AllKeys.Where(k => !k.StartsWith("dati[")).Select(k => k + "=" + form[k])));
                    return Json(new { status = "ok", id = id.ToString() });
                }

                case "/api/md/get_blacklist":
                case "/api/md/get_whitelist":
                    // The lock check stays in force: this stand-in never hands out a list.
                    return Json(Refuse("Servizio non disponibile"));

                case "/v1":
                case "/v1/index.php":
                {
                    if (!ValidUser(q["u"], q["p"])) return Text("Accesso Negato", ref type);
                    string action = q["action"];
                    if (action == "upload" && method == "POST")
                    {
                        string name;
                        byte[] content = Multipart(headers, body, out name);
                        name = Safe(name ?? q["file"]);
                        File.WriteAllBytes(Path.Combine(dataDir, "upload", name), content);
                        return Text("ok", ref type);
                    }
                    if (action == "upload") return Text("ok", ref type);
                    if (action == "getAllenamenti")
                    {
                        var data = new DirectoryInfo(Path.Combine(dataDir, "upload")).GetFiles().OrderBy(x => x.LastWriteTime)
                            .Select(x => new { prg_name = x.Name, prg_lastMod = x.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") }).ToList();
                        return Json(new { success = "ok", data = data });
                    }
                    status = 404;
                    return Text("unknown action", ref type);
                }
            }
            if (uri.AbsolutePath.StartsWith("/images/upload/"))
            {
                string file = Path.Combine(dataDir, "upload", Safe(Uri.UnescapeDataString(uri.AbsolutePath.Substring("/images/upload/".Length))));
                if (File.Exists(file)) { type = "application/octet-stream"; return File.ReadAllBytes(file); }
            }
            status = 404;
            return Text("not found", ref type);
        }

        static string Safe(string name)
        {
            name = name.Substring(Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\')) + 1);
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name == "" || name == "." || name == ".." ? "file" : name;
        }

        // The first file part of a multipart/form-data body, as WebClient.UploadFile sends it.
        static byte[] Multipart(Dictionary<string, string> headers, byte[] body, out string filename)
        {
            filename = null;
            string ct;
            headers.TryGetValue("Content-Type", out ct);
            int bi = ct == null ? -1 : ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (bi < 0) return body;
            string boundary = "--" + ct.Substring(bi + 9).Trim('"');
            string latin = Encoding.GetEncoding(28591).GetString(body);
            int start = latin.IndexOf(boundary);
            if (start < 0) return body;
            int headEnd = latin.IndexOf("\r\n\r\n", start);
            string partHead = latin.Substring(start, headEnd - start);
            int fn = partHead.IndexOf("filename=\"");
            if (fn >= 0) filename = partHead.Substring(fn + 10, partHead.IndexOf('"', fn + 10) - fn - 10);
            int dataStart = headEnd + 4;
            int end = latin.IndexOf("\r\n" + boundary, dataStart);
            if (end < 0) end = latin.Length;
            byte[] part = new byte[end - dataStart];
            Array.Copy(body, dataStart, part, 0, part.Length);
            return part;
        }
    }
}
