/*
 * Exercises RalvaLio in two ways: as the live graph that QUARIRIX streams to through
 * backgroundWorkerPipe, and as an in-process FormGrafico whose open dialog, FormOpenSaveFileALL,
 * works with the web service. The live test finds RalvaLio's real window with xdotool, captures it
 * with import and counts pure-blue pixels. The dialog tests build FormGrafico on the UI thread,
 * open the dialog with Open, and reach its private handlers and fields through Handler and Field
 * by reflection. Reads go through app.Do and waits through app.WaitUntil, because the dialog syncs
 * and downloads in the background.
 */
extern alias ralva;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using FormGrafico = ralva::RalvaLio.FormGrafico;

namespace QUARIRIX.Tests
{
    /// <summary>RalvaLio, the graph program: the live graph QUARIRIX streams to it, and its dialog on the web stand-in.</summary>
    public class RalvaLioTests
    {
        App app { get { return Host.App; } }
        /// <summary>
        /// Covers public and non-public instance members, so private handlers and fields can be
        /// reached by reflection.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Reads all output before WaitForExit, so a child that fills the redirected pipe cannot
        /// block; the result is trimmed, so no output gives "".
        /// </summary>
        static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            string o = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return o.Trim();
        }

        /// <summary>
        /// True while the pipe worker that feeds RalvaLio is running; read on the UI thread.
        /// </summary>
        bool Streaming { get { return app.Do(() => ((BackgroundWorker)app.Get("backgroundWorkerPipe")).IsBusy); } }

        [Fact]
        public void A_LiveGraph_DrawsTheRideAndStopsWhenRalvaLioCloses()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            app.Rider("speed 30");
            // countA is stored as a uint, so it must be unboxed as uint; more than 2 samples must
            // arrive within 20 s.
            Assert.True(app.WaitUntil(() => (uint)app.Get("countA") > 2, 20000), "no samples");
            app.Do(() => ((Button)app.Get("button2")).PerformClick());
            string id = "";
            // Polls up to 100 × 200 ms = 20 s for a window titled exactly RalvaLio; the output can
            // hold several ids, and the first one is used.
            for (int i = 0; i < 100 && id == ""; i++) { Thread.Sleep(200); id = Run("xdotool", "search --name ^RalvaLio$"); }
            Assert.NotEqual("", id);
            Thread.Sleep(4000);
            Assert.True(Streaming, "QUARIRIX stopped streaming while RalvaLio runs");
            // the power curve (blue) in RalvaLio's window
            // not in a folder that a file dialog shows: Mono's dialog can deadlock making an image's thumbnail
            string png = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP", "ralvalio.png");
            // The window is raised first so that the capture below is not covered by other
            // windows.
            Run("xdotool", "windowraise " + id.Split('\n')[0]);
            Run("import", "-window " + id.Split('\n')[0] + " " + png);
            int blue = 0;
            // Counts pixels exactly equal to Color.Blue; more than 20 is taken as a drawn power
            // curve.
            using (var shot = new Bitmap(png))
                for (int x = 0; x < shot.Width; x++)
                    for (int y = 0; y < shot.Height; y++)
                        if (shot.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()) blue++;
            File.Delete(png);
            Assert.True(blue > 20, "no power curve: " + blue);
            // Apri in the same window: its dialog opens and RalvaLio runs on (it finds the files beside it)
            Run("xdotool", "mousemove --window " + id.Split('\n')[0] + " 500 10 click 1");
            string open = "";
            // Waits up to 10 s for a window whose title starts with "Open", then checks that the
            // RalvaLio process is still alive.
            for (int i = 0; i < 50 && open == ""; i++) { Thread.Sleep(200); open = Run("xdotool", "search --name ^Open"); }
            Assert.NotEqual("", open);
            Thread.Sleep(1000);
            Assert.False(((Process)app.Get("process1")).HasExited, "RalvaLio ended on Apri");
            ((Process)app.Get("process1")).Kill();
            Assert.True(app.WaitUntil(() => !Streaming), "QUARIRIX streams on after RalvaLio closed");
        }

        [Fact]
        public void B_Dialog_SyncsOpensCancelsAndDeletesWorkoutsOfTheService()
        {
            if (Host.Remote()) return;
            using (var web = new WebTests.Web())
            {
                // Signs in, waits for the credentials form to close, then saves and uploads one
                // workout.
                WebTests.SignIn(app, WebTests.Password);
                Assert.True(app.WaitUntil(() => !Application.OpenForms.OfType<FormCred>().Any()), "not signed in");
                WebTests.SaveAndUpload(app, web);
                // as on another PC: RalvaLio has no list of its own yet
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:/QUARIRIX/QUARIRIX/AlvoZo/all_E.dat"));

                // RalvaLio's window; QUARIRIX's pipe hands it the user and the sync setting
                FormGrafico g = app.Do(() => { var f = new FormGrafico(new[] { "IgraphMD" }); f.Show(); return f; });
                // The worker is started by hand so the form created with "IgraphMD" reads the pipe
                // header, which must set id_utente "1" and syncAuto 1.
                app.Do(() => ((BackgroundWorker)app.Get("backgroundWorkerPipe")).RunWorkerAsync());
                Assert.True(app.WaitUntil(() => g.id_utente == "1" && g.syncAuto == 1), "pipe header not read");

                Form dialog = Open(g);
                var list = Field<DataGridView>(dialog, "dGV_eseguiti");
                // Exactly one synced row within 20 s, and its samples stored as data/MDE_<id>.dat.
                Assert.True(app.WaitUntil(() => list.Rows.Count == 1, 20000), "workout not synced");
                string wid = app.Do(() => g.dGV.Rows[0].Cells["id_allenamento"].Value.ToString());
                Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "MDE_" + wid + ".dat")));
                // double click: the synced workout is drawn
                app.Do(() => { list.CurrentCell = list.Rows[0].Cells["nome_file"]; Handler(dialog, "dGV_eseguiti_CellDoubleClick", list, new DataGridViewCellEventArgs(0, 0)); });
                Assert.True(app.WaitUntil(() => !dialog.Visible), "dialog stays open");
                // The drawn list must hold three points whose first values are the uploaded powers
                // 150, 151 and 152.
                Assert.True(app.WaitUntil(() => Field<List<float[]>>(g, "punti").Count == 3), "workout not drawn");
                var points = Field<List<float[]>>(g, "punti");
                Assert.Equal(new[] { 150f, 151f, 152f }, points.Select(p => p[0]).ToArray());

                // cancel leaves the graph as it was
                dialog = Open(g);
                list = Field<DataGridView>(dialog, "dGV_eseguiti");
                Assert.True(app.WaitUntil(() => list.Rows.Count == 1, 20000));
                app.Do(() => Handler(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.True(app.WaitUntil(() => !dialog.Visible), "cancel does not close");
                // Same compares references: cancel must leave the very same list in place, not a
                // reloaded copy.
                Assert.Same(points, Field<List<float[]>>(g, "punti"));

                // delete: on the service and in the list
                dialog = Open(g);
                list = Field<DataGridView>(dialog, "dGV_eseguiti");
                Assert.True(app.WaitUntil(() => list.Rows.Count == 1, 20000));
                // Clicks the first button column of row 0, the delete button.
                app.Do(() => Handler(dialog, "dGV_eseguiti_CellContentClick", list, new DataGridViewCellEventArgs(list.Columns.OfType<DataGridViewButtonColumn>().First().Index, 0)));
                // web.Count counts requests to the delete endpoint; exactly one is expected, and
                // the request log is shown if not.
                Assert.True(web.Count("cancella_allenamento_eseguito/?id_allenamento=" + wid) == 1, string.Join("\n", web.Log));
                Assert.Equal(0, app.Do(() => g.dGV.Rows.Count + list.Rows.Count));
                app.Do(() => Handler(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.True(app.WaitUntil(() => !dialog.Visible));
                // The service keeps the workout and marks it deleted "1"; Single also requires it
                // to be the only workout left.
                JObject left = JObject.Parse(new System.Net.WebClient().DownloadString("http://www.trainer-portal.example/api/md/get_allenamenti_eseguiti/?id_utente=1"));
                Assert.Equal("1", (string)left["allenamenti"].Single()["deleted"]);
            }
        }

        [Fact]
        public void C_OldSite_ListsPlansAndTestsAndDownloadsOne()
        {
            if (Host.Remote()) return;
            using (var web = new WebTests.Web())
            {
                // One test file, one plan and one .dat file are placed on the service; the .dat
                // file must appear in neither grid.
                File.WriteAllText(Path.Combine(web.Dir, "upload", "rampa.tst"), "Nr.;Tempo;Ripe;Incre;Watt\n1;60;0;10;200\n");
                File.WriteAllText(Path.Combine(web.Dir, "upload", "salita.all"), "N;Freno;Tempo\n0;6;60\n");
                File.WriteAllText(Path.Combine(web.Dir, "upload", "giro.dat"), "-");
                FormGrafico g = app.Do(() => { var f = new FormGrafico(new string[0]); f.oldSite = true; f.login = WebTests.User; f.passw = WebTests.Password; f.Show(); return f; });
                Form dialog = Open(g);
                var tests = Field<DataGridView>(dialog, "dataGridView1");
                var plans = Field<DataGridView>(dialog, "dataGridView4");
                Assert.Equal(new[] { "rampa.tst" }, app.Do(() => tests.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["NomeFileMyTest"].Value.ToString()).ToArray()));
                Assert.Equal(new[] { "salita.all" }, app.Do(() => plans.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["NomeFileMyTraining"].Value.ToString()).ToArray()));
                // TEMP/TEMP is where the downloaded plan must land; it is deleted first so that
                // its content proves this download.
                string temp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP", "TEMP");
                File.Delete(temp);
                app.Do(() => Handler(dialog, "dataGridView4_CellDoubleClick", plans, new DataGridViewCellEventArgs(0, 0)));
                Assert.True(app.WaitUntil(() => Field<bool>(dialog, "fDownloadCompleted"), 20000), "download not completed");
                Assert.Equal("N;Freno;Tempo\n0;6;60\n", File.ReadAllText(temp));
                // Mono drops the dialog's own Close while its "Download completed!" box is up: closed as a user would
                app.Do(() => dialog.Close());
            }
        }

        [Fact]
        public void D_Alone_DrawsAWorkoutQuaririxSaved()
        {
            if (Host.Remote()) return;
            app.Rider("rpm 90");
            app.Rider("speed 30");
            Assert.True(app.WaitUntil(() => (uint)app.Get("countA") > 2, 20000), "no samples");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "giro.dat");
            // saveDati is private, so it is called by reflection; powers are read from rows 0 to
            // countA inclusive in the same UI call, so they match the saved file.
            var saveDati = typeof(Form1).GetMethod("saveDati", All);
            float[] power = app.Do(() => { saveDati.Invoke(app.F, new object[] { file }); return app.F.dAll.Take((int)app.F.countA + 1).Select(d => (float)d.Potenza).ToArray(); });
            // no user: the dialog hands over to the local file dialog
            FormGrafico g = app.Do(() => { var f = new FormGrafico(new string[0]); f.Show(); return f; });
            // With no user set, the dialog hands over to the local file dialog, which gets this
            // file name through app.FileName.
            app.FileName = file;
            g.BeginInvoke(new Action(() => typeof(FormGrafico).GetMethod("buttonApri_Click", All).Invoke(g, new object[] { null, EventArgs.Empty })));
            // The graph must hold one point per saved sample, with the same powers in the same
            // order.
            Assert.True(app.WaitUntil(() => Field<List<float[]>>(g, "punti").Count == power.Length, 20000), "workout not drawn");
            Assert.Equal(power, Field<List<float[]>>(g, "punti").Select(p => p[0]).ToArray());
            Assert.Contains(power, p => p > 0);
        }

        /// <summary>Clicks RalvaLio's open button and returns its dialog.</summary>
        Form Open(FormGrafico g)
        {
            g.BeginInvoke(new Action(() => typeof(FormGrafico).GetMethod("buttonApri_Click", All).Invoke(g, new object[] { null, EventArgs.Empty })));
            Form d = null;
            app.WaitUntil(() => (d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == typeof(FormGrafico).Assembly.GetType("RalvaLio.FormOpenSaveFileALL") && f.Visible)) != null);
            Assert.NotNull(d);
            return d;
        }

        /// <summary>
        /// Internal so that FormsFaultTests can use it; a wrong name makes GetField return null and
        /// throw, and a wrong T throws InvalidCastException.
        /// </summary>
        internal static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, All).GetValue(o); }

        /// <summary>
        /// Calls a private handler by name; GetMethod returns null for an unknown name and the call
        /// then throws.
        /// </summary>
        static void Handler(Form f, string name, object sender, EventArgs e) { f.GetType().GetMethod(name, All).Invoke(f, new[] { sender, e }); }
    }
}
