/*
 * Checks sign-in, workout and plan uploads, the plan calculator and the lock check against a
 * separate web service process that the tests start, query and stop. Web runs that process on a
 * fixed port with a temporary data folder and collects every line it prints. The tests wait on
 * that log to learn that a request was served and how it was answered. SignIn, FindForm and
 * SaveAndUpload are also used by UploadFaultTests and ZwiftTests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>
    /// The web service through its stand-in (stubs/web), reached as the machine's HTTP proxy
    /// (http_proxy, which Host.Run sets for every job's process): sign-in in
    /// FormCred, workout upload after saving, plan CSV upload (FormPAll), GOBATCALCN, lock check.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// Shared with UploadFaultTests.Fake; only one of them can listen on it at a time.
        /// </summary>
        internal const int Port = 18118;
        /// <summary>
        /// The account the service is started with; SignIn always types this user.
        /// </summary>
        internal const string User = "anna", Password = "segreta";
        App app { get { return Host.App; } }

        internal sealed class Web : IDisposable
        {
            public readonly Process P;
            /// <summary>
            /// Each instance gets its own folder, so one test's uploads never appear in another's;
            /// Dispose deletes it.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "webstandin-" + Guid.NewGuid().ToString("N"));
            public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
            public Web(string password = Password)
            {
                // The password and folder are quoted so a value with spaces stays one argument.
                P = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(App.Root, "stubs/web/bin/Debug/net48/web.exe") + "\" --user " + User + " --password \"" + password + "\" --port " + Port + " --data \"" + Dir + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
                // Output lines arrive on another thread, hence the lock shared with Count and
                // Text; the null that ends the stream is skipped.
                P.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
                P.BeginOutputReadLine();
                // The constructor returns only once the port accepts connections, or throws after
                // about 10 s.
                Wait();
            }
            /// <summary>Waits until a service listens on Port.</summary>
            internal static void Wait()
            {
                for (int i = 0; i < 100; i++)
                {
                    // Tries 100 times, 100 ms apart, about 10 s in all. An accepted connection is
                    // closed at once; only a refused one waits and retries.
                    try { using (new TcpClient("127.0.0.1", Port)) return; } catch (SocketException) { Thread.Sleep(100); }
                }
                throw new Exception("web stand-in did not start");
            }
            public int Count(string text) { lock (Log) return Log.Count(l => l.Contains(text)); }
            public string Text { get { lock (Log) return string.Join("\n", Log); } }
            /// <summary>
            /// Each step ignores its own failure, so a process that is already gone doesn't stop
            /// the folder from being deleted.
            /// </summary>
            public void Dispose() { try { P.Kill(); } catch { } try { Directory.Delete(Dir, true); } catch { } }
        }

        static string Get(string url)
        {
            // DownloadString throws WebException on an error status, which fails the test.
            using (var wc = new WebClient()) return wc.DownloadString(url);
        }

        T FindForm<T>(Func<Form, bool> match = null) where T : Form { return FindForm<T>(app, match); }

        internal static T FindForm<T>(App app, Func<Form, bool> match = null) where T : Form
        {
            T found = null;
            // Polls for up to 15 s for a visible form of type T that match accepts. The lambda
            // stores the first hit in found.
            app.WaitUntil(() => (found = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)))) != null, 15000);
            // On failure, the message lists every open form with its type, title and visibility,
            // read on the UI thread.
            Assert.True(found != null, "no " + typeof(T).Name + "; open: " + app.Do(() => string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().FullName + " '" + f.Text + "' " + f.Visible))));
            return found;
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control c)
        {
            foreach (Control x in c.Controls) { yield return x; foreach (Control y in All(x)) yield return y; }
        }

        void SignIn(string password) { SignIn(app, password); }

        internal static void SignIn(App app, string password)
        {
            // Uses BeginInvoke because the click opens FormCred; a blocking call would keep the
            // test from filling it in.
            app.F.BeginInvoke(new Action(() => ((Button)app.Get("button8")).PerformClick()));
            FormCred cred = FindForm<FormCred>(app);
            // Fills every field and presses OK in one call on the UI thread. Nothing here waits
            // for the outcome; callers check it.
            app.Do(() => { cred.textUser.Text = User; cred.textPassword.Text = password; cred.textNome.Text = "Anna"; cred.textCognome.Text = "Rossi"; cred.buttonOK.PerformClick(); });
        }

        [Fact]
        public void A_SignInAndUploadAfterSave_IsListedBack()
        {
            if (Host.Remote()) return;
            using (var web = new Web())
            {
                // The wrong password goes first: it must raise an error box and leave AccountUser
                // empty. The dialog stays open, so it is closed by hand.
                SignIn("sbagliata");
                Assert.True(app.WaitUntil(() => app.Boxes.Contains("ERROR")), "wrong password not refused");
                Assert.Equal("", App.Era("AccountUser"));
                app.Do(() => Application.OpenForms.OfType<FormCred>().First().Close());

                SignIn(Password);
                Assert.True(app.WaitUntil(() => !Application.OpenForms.OfType<FormCred>().Any()), "dialog stays open");
                Assert.Equal(User, App.Era("AccountUser"));
                Assert.Equal(User, App.Era("login"));
                // The service answers with id 1, and the workout list below is queried with it.
                Assert.Equal("1", App.Era("id_utente"));
                Assert.Equal("Anna", app.F.nomeA);

                SaveAndUpload(app, web);
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

                JObject list = JObject.Parse(Get("http://www.trainer-portal.example/api/md/get_allenamenti_eseguiti/?id_utente=1"));
                Assert.Equal("ok", (string)list["status"]);
                // Single() requires exactly one workout for user 1, named after the athlete.
                JToken w = list["allenamenti"].Single();
                Assert.StartsWith("Anna____Rossi_", (string)w["nome"]);
                JObject one = JObject.Parse(Get("http://www.trainer-portal.example/api/md/get_allenamento_eseguito/?id_allenamento=" + (string)w["id"]));
                // The stored powers must be those of the three samples, 150, 151 and 152, in
                // order.
                Assert.Equal(new[] { "150", "151", "152" }, one["dati"].Select(d => (string)d["potenza"]).ToArray());
                foreach (string f in Directory.GetFiles(dir, "Anna____Rossi_*")) File.Delete(f);
            }
        }

        /// <summary>Three samples of a ride, then File > Save: the workout is uploaded.</summary>
        internal static void SaveAndUpload(App app, Web web)
        {
            // Uses the same three samples as UploadFaultTests.Ride, but only saveFileDialog2 gets
            // the data folder.
            app.Do(() =>
            {
                for (int i = 0; i < 3; i++) { app.F.dAll[i].Potenza = (uint)(150 + i); app.F.dAll[i].Rpm = 90; app.F.dAll[i].Velocita = 30; app.F.dAll[i].heartrate = 120; }
            });
            app.Set("countA", 3u);
            // save_data names the file after the athlete; App accepts the save dialog as it opens
            app.Do(() => ((SaveFileDialog)app.Get("saveFileDialog2")).InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            app.F.BeginInvoke(new Action(() => app.Call("save_data")));
            // Requires exactly one accepted upload, and no box may read "Error Upload File".
            Assert.True(app.WaitUntil(() => web.Count("post_allenamento_eseguito_json -> 200 {\"status\":\"ok\"") == 1, 20000), string.Join("\n", web.Log));
            Assert.DoesNotContain("Error Upload File", app.Boxes);
        }

        [Fact]
        public void B_PlanCsvUpload_ReachesTheService()
        {
            if (Host.Remote()) return;
            using (var web = new Web())
            {
                // The credentials are stored directly, so the upload signs in with them without
                // the dialog.
                App.Era("AccountUser", User);
                App.Era("AccountPassword", Password);
                string csv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "pianotest.csv");
                // Of these seven lines, the copy the service keeps must hold only the two rows
                // after the column header.
                File.WriteAllLines(csv, new[] { "Piano prova;;", "riga2", "riga3", "riga4", "Nr.;Tempo;Watt", "1;60;150", "2;60;200" });
                app.F.BeginInvoke(new Action(() => app.Call("button5_Click", null, EventArgs.Empty)));
                FormPAll p = FindForm<FormPAll>();
                // button12's open dialog: App types the file's name and accepts it
                app.FileName = csv;
                p.BeginInvoke(new Action(() => p.Controls.OfType<Button>().First(b => b.Text == "Upload piano (.csv)").PerformClick()));
                Assert.True(app.WaitUntil(() => web.Count("post_allenamento_da_eseguire/ -> 200 {\"status\":\"ok\"") == 1, 20000), string.Join("\n", web.Log));
                // Single() fails if no plan or more than one was kept; the stored name has some
                // prefix before _pianotest.csv.
                string kept = Directory.GetFiles(Path.Combine(web.Dir, "plans"), "*_pianotest.csv").Single();
                Assert.Equal(new[] { "1;60;150", "2;60;200" }, File.ReadAllLines(kept));
                app.Do(() => p.Close());
            }
        }

        [Fact]
        public void C_PlanCalculator_StartsWithItsArgument()
        {
            if (Host.Remote()) return;
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GOBATCALCN.exe")), "GOBATCALCN.exe is not beside the program");
            app.F.BeginInvoke(new Action(() => app.Call("button5_Click", null, EventArgs.Empty)));
            FormPAll p = FindForm<FormPAll>();
            // Do blocks until the click handler returns; the calculator runs as its own process.
            app.Do(() => p.Controls.OfType<Button>().First(b => b.Text == "Calcolo piani").PerformClick());
            string ids = "";
            // Makes up to 50 searches 200 ms apart, about 10 s, for a window whose title holds the
            // calculator's name followed by its argument. The search prints matching window ids,
            // or nothing when none is found.
            for (int i = 0; i < 50 && ids.Trim() == ""; i++)
            {
                Thread.Sleep(200);
                var search = Process.Start(new ProcessStartInfo("xdotool", "search --name \"GOBATCALCN IcalcMDPro\"") { UseShellExecute = false, RedirectStandardOutput = true });
                ids = search.StandardOutput.ReadToEnd();
                search.WaitForExit();
            }
            // Every calculator process is killed before the assert, so a failing test leaves none
            // running.
            foreach (var g in Process.GetProcessesByName("GOBATCALCN")) try { g.Kill(); } catch { }
            Assert.False(ids.Trim() == "", "no GOBATCALCN window with the argument");
            app.Do(() => p.Close());
        }

        [Fact]
        public void D_LockCheck_RefusedListDecidesOnlyFromCache()
        {
            if (Host.Remote()) return;
            // These are the cached lists beside the program. Deleting them means the first half
            // starts with no cache.
            string bl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bl.json"), wl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wl.json");
            File.Delete(bl); File.Delete(wl);
            using (var web = new Web())
            {
                App.Era("AccountUser", User);
                App.Era("AccountPassword", Password);
                app.Call("get_cookie");
                // The list requests below must carry the cookie stored here.
                Assert.NotEqual("", App.Era("cookie_all"));
                // refused lists, no cache: asked again and again, nothing decided, nothing locked
                Assert.True(app.WaitUntil(() => web.Count("get_blacklist/?auth_cookie=" + App.Era("cookie_all") + " -> 200 {\"status\":\"error\"") >= 2 && web.Count("get_whitelist") >= 2), string.Join("\n", web.Log));
                // Three checks follow: the lists are not marked checked, nothing from the refusal
                // was cached, and the trainer log has no fService=1.
                Assert.False((bool)app.Get("block_list_checked"));
                Assert.False(File.Exists(bl) || File.Exists(wl));
                Assert.DoesNotContain(app.TrainerLog, l => l.Contains("fService=1"));

                // refused lists, cached lists (this unit neither blocked nor locked): decided from the cache
                try
                {
                    // A blacklist naming only another unit and an empty whitelist: nothing here
                    // blocks this unit.
                    File.WriteAllText(bl, "{\"blacklist\":[\"MD-OTHER\"]}");
                    File.WriteAllText(wl, "{\"whitelist\":[]}");
                    Assert.True(app.WaitUntil(() => (bool)app.Get("block_list_checked")), "cached lists not used");
                    // Once the lists are decided from the cache, no further blacklist request may
                    // arrive within 2 s.
                    int asked = web.Count("get_blacklist");
                    Thread.Sleep(2000);
                    Assert.Equal(asked, web.Count("get_blacklist"));
                    // The cache must still be the file written above, not one replaced by the
                    // refused reply.
                    Assert.Contains("MD-OTHER", File.ReadAllText(bl));
                    Assert.DoesNotContain(app.TrainerLog, l => l.Contains("fService=1"));
                    Assert.DoesNotContain("Errore", app.Boxes);
                }
                finally { File.Delete(bl); File.Delete(wl); }
            }
        }
    }
}
