/*
 * Drives the program's upload paths against a local HTTP service and checks both success and
 * failure handling. Test A starts the WebTests.Web service with a password that holds & and +,
 * then follows one stored sign-in through four steps: a workout upload, a plan upload after the
 * cookie is cleared, a refused sign-in, and an old-site upload. Test B uses the in-process Fake
 * instead, whose reply function returns empty bodies, error statuses and a 500, and checks that
 * the program reports these rather than throwing. Settings written with App.Era stay in the shared
 * Host.App, so each step builds on the previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>
    /// Sign-in with a password holding URL characters, workout, plan and old-site uploads, and
    /// what a failed or empty reply of the service does.
    /// </summary>
    public class UploadFaultTests
    {
        /// <summary>
        /// The &amp; and + must arrive unchanged: left unencoded in a query string, &amp; would
        /// start a new parameter and + would become a space.
        /// </summary>
        const string Password = "sale&pepe+1";
        App app { get { return Host.App; } }
        /// <summary>
        /// The folder beside the test binaries. The save dialogs are pointed here, and the tests
        /// write and later delete their CSV and saved workout files here.
        /// </summary>
        static string Data { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"); } }

        /// <summary>A service that answers every request through reply(method, path): status and body.</summary>
        sealed class Fake : IDisposable
        {
            /// <summary>
            /// Binds the same loopback port as WebTests.Web, so a Fake and a Web can't listen at
            /// once; the tests use them one after the other.
            /// </summary>
            readonly TcpListener l = new TcpListener(IPAddress.Loopback, WebTests.Port);
            /// <summary>
            /// Holds one entry per request, as "METHOD /path" without the query. It is locked
            /// because the listener thread adds to it while the test thread counts.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// The listener starts before the constructor returns, so WebTests.Web.Wait can connect
            /// at once. Each connection carries exactly one request and is closed after the reply.
            /// </summary>
            public Fake(Func<string, string, Tuple<int, string>> reply)
            {
                l.Start();
                new Thread(() =>
                {
                    // A connection that fails is dropped and the loop waits for the next one. Once
                    // Dispose stops the listener, AcceptTcpClient throws and the stopped flag ends
                    // the thread.
                    while (true)
                        try
                        {
                            using (TcpClient c = l.AcceptTcpClient())
                            using (Stream s = c.GetStream())
                            {
                                string[] first = Line(s).Split(' ');
                                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                // Headers run up to the first empty line. Names are matched
                                // case-insensitively, and a repeated header keeps its last value.
                                for (string x; (x = Line(s)) != ""; ) h[x.Substring(0, x.IndexOf(':'))] = x.Substring(x.IndexOf(':') + 1).Trim();
                                // A client that sent Expect: 100-continue waits for this interim
                                // reply before sending its body; without it the body read below
                                // would stall.
                                if (h.ContainsKey("Expect")) Write(s, "HTTP/1.1 100 Continue\r\n\r\n");
                                // The body is read and discarded only so the reply follows the
                                // whole request. It is either Content-Length bytes, or chunks
                                // until a size of 0: each chunk is a hex size line, that many
                                // bytes, then the line break the loop's step reads.
                                if (h.ContainsKey("Content-Length")) for (int n = int.Parse(h["Content-Length"]); n > 0; n--) s.ReadByte();
                                else if (h.ContainsKey("Transfer-Encoding"))
                                    for (int n; (n = Convert.ToInt32(Line(s), 16)) > 0; Line(s)) while (n-- > 0) s.ReadByte();
                                string path = new Uri(new Uri("http://localhost"), first[1]).AbsolutePath;
                                lock (Log) Log.Add(first[0] + " " + path);
                                Tuple<int, string> r = reply(first[0], path);
                                // The reason phrase is always "X". Content-Length counts UTF-8
                                // bytes, so an empty body gives 0.
                                Write(s, "HTTP/1.1 " + r.Item1 + " X\r\nContent-Length: " + Encoding.UTF8.GetByteCount(r.Item2) + "\r\nConnection: close\r\n\r\n" + r.Item2);
                            }
                        }
                        catch (Exception) { if (stopped) return; }
                }) { IsBackground = true }.Start();
            }
            /// <summary>
            /// Reads one line byte by byte up to '\n', dropping '\r'. At the end of the stream it
            /// returns what it has, so a closed connection ends the header loop with "".
            /// </summary>
            static string Line(Stream s)
            {
                var sb = new StringBuilder();
                for (int b; (b = s.ReadByte()) >= 0 && b != '\n'; ) if (b != '\r') sb.Append((char)b);
                return sb.ToString();
            }
            static void Write(Stream s, string t) { byte[] b = Encoding.UTF8.GetBytes(t); s.Write(b, 0, b.Length); }
            /// <summary>
            /// Counts entries that contain text, not exact matches.
            /// </summary>
            public int Count(string text) { lock (Log) return Log.Count(x => x.Contains(text)); }
            volatile bool stopped;
            /// <summary>
            /// stopped is set before Stop, so the exception that Stop causes in the accepting
            /// thread is taken as shutdown.
            /// </summary>
            public void Dispose() { stopped = true; l.Stop(); }
        }

        /// <summary>
        /// Sets three samples with powers 150, 151 and 152, and countA to 3. Both save dialogs
        /// start in Data, so the saved workout lands where the test deletes it.
        /// </summary>
        void Ride()
        {
            app.Do(() =>
            {
                for (int i = 0; i < 3; i++) { app.F.dAll[i].Potenza = (uint)(150 + i); app.F.dAll[i].Rpm = 90; app.F.dAll[i].Velocita = 30; app.F.dAll[i].heartrate = 120; }
            });
            app.Set("countA", 3u);
            app.Do(() => ((SaveFileDialog)app.Get("saveFileDialog1")).InitialDirectory = Data);
            app.Do(() => ((SaveFileDialog)app.Get("saveFileDialog2")).InitialDirectory = Data);
        }

        void UploadPlan(string csv)
        {
            // Uses BeginInvoke, not Do: the click opens FormPAll, and the test thread must stay
            // free to find it.
            app.F.BeginInvoke(new Action(() => app.Call("button5_Click", null, EventArgs.Empty)));
            FormPAll p = WebTests.FindForm<FormPAll>(app);
            // Set before the click, so the open-file dialog the upload button shows is answered
            // with this file.
            app.FileName = csv;
            p.BeginInvoke(new Action(() => p.Controls.OfType<Button>().First(b => b.Text == "Upload piano (.csv)").PerformClick()));
        }

        void ClosePlans()
        {
            // closed once its file dialog and the upload's notice are gone
            Assert.True(app.WaitUntil(() => { foreach (FormPAll f in Application.OpenForms.OfType<FormPAll>().ToList()) f.Close(); return !Application.OpenForms.OfType<FormPAll>().Any(); }, 20000), "plan window stays open");
        }

        [Fact]
        public void A_PasswordWithUrlCharacters_SignsInForEveryUpload()
        {
            // When Host.Remote() is true the test returns at once and passes without running.
            if (Host.Remote()) return;
            // The service is started with this password, so a sign-in succeeds only if the
            // password arrives exactly as typed.
            using (var web = new WebTests.Web(Password))
            {
                WebTests.SignIn(app, Password);
                Assert.True(app.WaitUntil(() => !Application.OpenForms.OfType<FormCred>().Any()), "sign-in refused");

                // the workout upload after saving signs in with the password as typed
                Ride();
                app.F.BeginInvoke(new Action(() => app.Call("save_data")));
                Assert.True(app.WaitUntil(() => web.Count("post_allenamento_eseguito_json -> 200 {\"status\":\"ok\"") == 1, 20000), web.Text);
                Assert.DoesNotContain("ERROR", app.Boxes);

                // the plan CSV upload signs in with the password as typed, not with an older cookie
                App.Era("cookie_all", "");
                string csv = Path.Combine(Data, "pianoupload.csv");
                // Four lines come before the data: a title, then three more filler lines, then the
                // column header, then one row "1;60;150".
                File.WriteAllLines(csv, new[] { "Piano prova;;", "riga2", "riga3", "riga4", "Nr.;Tempo;Watt", "1;60;150" });
                UploadPlan(csv);
                Assert.True(app.WaitUntil(() => web.Count("post_allenamento_da_eseguire/ -> 200 {\"status\":\"ok\"") == 1, 20000), web.Text);
                ClosePlans();

                // a refused sign-in uploads no plan, even with the cookie of an earlier sign-in
                App.Era("AccountPassword", "sbagliata");
                // Refused sign-ins are counted first, because the wait below needs a new refusal,
                // not any earlier one.
                int refused = web.Count("generate_auth_cookie/?username=anna&password=sbagliata -> 200 {\"status\":\"error\"");
                UploadPlan(csv);
                Assert.True(app.WaitUntil(() => web.Count("generate_auth_cookie/?username=anna&password=sbagliata -> 200 {\"status\":\"error\"") > refused, 20000), web.Text);
                // The 3 s give a plan post time to arrive after the refusal. A count still at 1
                // means only the first plan upload got through.
                Thread.Sleep(3000);
                Assert.Equal(1, web.Count("post_allenamento_da_eseguire"));
                ClosePlans();

                // the old site's upload passes the password as typed and the file arrives
                App.Era("oldSite", true);
                // Answers with Yes the question box that save_data shows.
                app.Answer = "Yes";
                app.F.BeginInvoke(new Action(() => app.Call("save_data")));
                // The file counts as arrived when the service's upload folder holds exactly one
                // file.
                Assert.True(app.WaitUntil(() => Directory.Exists(Path.Combine(web.Dir, "upload")) && Directory.GetFiles(Path.Combine(web.Dir, "upload")).Length == 1, 20000), web.Text);
                Assert.DoesNotContain("ERROR", app.Boxes);
                foreach (string f in Directory.GetFiles(Data, "Anna____Rossi_*").Concat(new[] { csv })) File.Delete(f);
            }
        }

        [Fact]
        public void B_FailedOrEmptyReplies_AreReportedNotCrashing()
        {
            if (Host.Remote()) return;
            // Sign-in gets cookie c1 and user id 1, and the workout upload gets 200 with an empty
            // body. Every other /api/ call gets status error, any other POST (such as the old-site
            // upload) gets 500, and everything else gets 200 "ok".
            using (var fake = new Fake((m, path) =>
                path.StartsWith("/api/user/generate_auth_cookie") ? Tuple.Create(200, "{\"status\":\"ok\",\"cookie\":\"c1\",\"user\":{\"id\":\"1\"}}")
                : path.StartsWith("/api/md/post_allenamento_eseguito_json") ? Tuple.Create(200, "")
                : path.StartsWith("/api/") ? Tuple.Create(200, "{\"status\":\"error\",\"error\":\"Servizio non disponibile\"}")
                : m == "POST" ? Tuple.Create(500, "errore interno") : Tuple.Create(200, "ok")))
            {
                // Returns once the Fake accepts a connection.
                WebTests.Web.Wait();
                App.Era("AccountUser", WebTests.User);
                App.Era("AccountPassword", "segreta");
                Ride();
                const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                // an empty reply to the workout upload is a failed upload, not a crash (both sign-in forms)
                MethodInfo hidden = typeof(Form1).GetMethod("uploadF_new", all, null, new[] { typeof(uint), typeof(int) }, null);
                MethodInfo named = typeof(Form1).GetMethod("uploadF_new", all, null, new[] { typeof(uint), typeof(string), typeof(string) }, null);
                // A false return, with no exception from Invoke, is the failed upload the test
                // expects.
                Assert.False(app.Do(() => (bool)hidden.Invoke(app.F, new object[] { 3u, 0 })));
                Assert.False(app.Do(() => (bool)named.Invoke(app.F, new object[] { 3u, "prova", "-" })));

                // an old-site upload the service fails is reported as an error, not as completed
                App.Era("oldSite", true);
                App.Era("login", WebTests.User);
                App.Era("passw", "segreta");
                // The athlete name gives the saved files their "Prova____" prefix, so the cleanup
                // below finds them.
                app.Do(() => app.F.nomeA = "Prova");
                app.Answer = "Yes";
                app.F.BeginInvoke(new Action(() => app.Call("save_data")));
                Assert.True(app.WaitUntil(() => fake.Count("POST /v1/index.php") == 1, 20000), string.Join("\n", fake.Log));
                // The 500 must appear as an "ERROR" box, and no box may have empty text.
                Assert.True(app.WaitUntil(() => app.Boxes.Contains("ERROR")), string.Join(", ", app.Boxes));
                Assert.DoesNotContain("", app.Boxes);
                foreach (string f in Directory.GetFiles(Data, "Prova____*")) File.Delete(f);
            }
        }

        [Fact]
        public void C_EmptyOrMissingTestFile_IsRefusedNotCrashing()
        {
            if (Host.Remote()) return;
            // an empty test file picked with TEST gets the "not compatible" notice, not a crash
            string empty = Path.Combine(Data, "vuoto.tst");
            File.WriteAllText(empty, "");
            App.Era("login", "");
            // The dialog's file name is set in advance, so button11_Click picks the empty file.
            app.Do(() => ((OpenFileDialog)app.Get("openFileDialog1")).FileName = empty);
            app.F.BeginInvoke(new Action(() => app.Call("button11_Click", null, EventArgs.Empty)));
            Assert.True(app.WaitUntil(() => app.Boxes.Contains("TEST"), 15000), string.Join("\n", app.Errors));
            Assert.Empty(app.Errors);
            // a downloaded test file that is missing is no power-step test, not a crash
            Assert.Equal((byte)0, app.Call("CheckTipoTest", Path.Combine(Data, "manca.tst")));
            File.Delete(empty);
        }
    }
}
