/*
 * Regression tests for three failure paths: a saved test file whose first sample is out of range
 * must still load back, opening a second ANT+ heart-rate channel must not stop the first, and a
 * RalvaLio download that fails must be neither listed nor treated as done. The tests drive the
 * running application through the shared Host.App helper. They call private handlers by reflection
 * and poll with WaitUntil, because the handlers run on the UI thread or on background work. The
 * RalvaLio checks return early when Host.Remote() is true and need the web service that
 * WebTests.Web starts; the ralva alias makes FormGrafico resolve to RalvaLio's assembly.
 */
extern alias ralva;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using FormGrafico = ralva::RalvaLio.FormGrafico;

namespace QUARIRIX.Tests
{
    /// <summary>Test PS files, the two ANT+ heart-rate channels and RalvaLio's downloads that fail.</summary>
    public class FormsFaultTests
    {
        /// <summary>
        /// Reads Host.App on every use, so every test class here drives the same running
        /// application.
        /// </summary>
        App app { get { return Host.App; } }

        [Fact]
        public void A_TestPSFile_FirstSampleOutOfRange_SavesAndLoadsBack()
        {
            // The file sits in a TEMP folder beside the test binaries; CreateDirectory does
            // nothing when the folder already exists, so repeated runs work.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP", "primo.tps");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var test = new TestPS();
            // CountA is the last index, not a count: with 2, the loop fills rows 0, 1 and 2, so
            // three samples are saved and three powers are checked below.
            test.CountA = 2;
            for (int i = 0; i <= 2; i++) { test.dAll[i].Potenza = 200; test.dAll[i].Velocita = 30; test.dAll[i].Rpm = 90; }
            // a first cadence the load refuses (the save keeps it): the file loads back
            test.dAll[0].Rpm = 500;
            test.saveDati(file);
            var back = new TestPS();
            back.loadDati(file);
            Assert.Equal(2, back.CountA);
            // The bad cadence comes back as 0 in its own row while CountA stays 2 and row 1 keeps
            // 90, so the row is blanked, not dropped or shifted.
            Assert.Equal(0u, back.dAll[0].Rpm);
            Assert.Equal(90u, back.dAll[1].Rpm);
            Assert.Equal(new[] { 200u, 200u, 200u }, back.dAll.Take(3).Select(d => d.Potenza).ToArray());
            // a negative first speed reading: the save writes the whole file (no row before it to copy)
            test.dAll[0].Velocita = -1;
            test.saveDati(file);
            back = new TestPS();
            back.loadDati(file);
            // The negative speed reads back as 0 and the next row's 30 is untouched, so the whole
            // file was written despite the bad first row.
            Assert.Equal(0f, back.dAll[0].Velocita);
            Assert.Equal(30f, back.dAll[1].Velocita);
            File.Delete(file);
        }

        [Fact]
        public void B_HeartRate_SecondChannelLeavesTheFirstRunning()
        {
            // ANT_HR gives the heart rate the ANT layer reports; the test expects 150 back on
            // channel 0.
            Environment.SetEnvironmentVariable("ANT_HR", "150");
            try
            {
                inANTLibrary.HRClass.connect(true, 0);
                // channel 1 opened while channel 0 is open: both on the one receiver
                inANTLibrary.HRClass.connect(true, 1);
                Assert.True(inANTLibrary.HRClass.ChAssigned[0] && inANTLibrary.HRClass.ChAssigned[1]);
                // Cleared to 0 so the loop below waits for a fresh reading taken after channel 1
                // opened, not a value left from before; it polls up to 50 × 100 ms = 5 s.
                inANTLibrary.HRClass.ucComputedHeartRate[0] = 0;
                for (int i = 0; i < 50 && inANTLibrary.HRClass.ucComputedHeartRate[0] != 150; i++) Thread.Sleep(100);
                Assert.Equal(150, inANTLibrary.HRClass.ucComputedHeartRate[0]);
            }
            finally
            {
                // The finally block always closes the device and clears ANT_HR, even when an
                // assertion fails, so later tests in this process do not inherit a running strap.
                inANTLibrary.HRClass.shutdownDevice(0);
                Environment.SetEnvironmentVariable("ANT_HR", null);
            }
        }

        [Fact]
        public void C_RalvaLioDialog_AFailedDownloadIsNeitherKeptNorTakenAsDone()
        {
            if (Host.Remote()) return;
            using (var web = new WebTests.Web())
            {
                // two workouts of user 1 on the service; the second has no samples, so its download fails
                using (var wc = new WebClient())
                {
                    // Gets an auth cookie for the test user from the service; both uploads below
                    // carry it along with id_utente 1.
                    string cookie = (string)JObject.Parse(wc.DownloadString("http://www.trainer-portal.example/api/user/generate_auth_cookie/?username=" + WebTests.User + "&password=" + WebTests.Password))["cookie"];
                    // JObject.Parse accepts these single-quoted strings; 'vuoto' has an empty
                    // potenza array, which is why its download fails.
                    foreach (string w in new[] { "{'nome':'pieno','data':'01/02/2026','potenza':[150,151]}", "{'nome':'vuoto','data':'01/02/2026','potenza':[]}" })
                    {
                        JObject o = JObject.Parse(w);
                        o["auth_cookie"] = cookie;
                        o["id_utente"] = "1";
                        wc.UploadString("http://www.trainer-portal.example/api/md/post_allenamento_eseguito_json", o.ToString());
                    }
                }
                // Removes RalvaLio's local workout list so the dialog has to sync both workouts
                // from the service.
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:/QUARIRIX/QUARIRIX/AlvoZo/all_E.dat"));
                // The form is built and shown on the UI thread; the user fields and syncAuto = 1
                // are set before Show so that opening the dialog starts a sync.
                FormGrafico g = app.Do(() => { var f = new FormGrafico(new string[0]); f.id_utente = "1"; f.username_utente = WebTests.User; f.syncAuto = 1; f.Show(); return f; });
                Form dialog = Open(g);
                var list = RalvaLioTests.Field<DataGridView>(dialog, "dGV_eseguiti");
                // Waits up to 20 s for the sync to list at least one row.
                Assert.True(app.WaitUntil(() => list.Rows.Count > 0, 20000), "nothing synced");
                // the workout that did not download is not listed, so the next sync fetches it again
                Assert.Equal(new[] { "pieno" }, app.Do(() => g.dGV.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["nome_file"].Value.ToString()).ToArray()));
                // button1_Click is the dialog's cancel, as the following assertion's message says.
                app.Do(() => Handler(dialog, "button1_Click", null, EventArgs.Empty));
                Assert.True(app.WaitUntil(() => !dialog.Visible), "cancel does not close");

                // old site: a listed plan gone from the service when it is double-clicked
                File.WriteAllText(Path.Combine(web.Dir, "upload", "salita.all"), "N;Freno;Tempo\n0;6;60\n");
                g = app.Do(() => { var f = new FormGrafico(new string[0]); f.oldSite = true; f.login = WebTests.User; f.passw = WebTests.Password; f.Show(); return f; });
                dialog = Open(g);
                var plans = RalvaLioTests.Field<DataGridView>(dialog, "dataGridView4");
                File.Delete(Path.Combine(web.Dir, "upload", "salita.all"));
                // Recorded message-box captions are cleared so the "Error" check below can only
                // match a box from this download.
                lock (app.Boxes) app.Boxes.Clear();
                // DataGridViewCellEventArgs(0, 0) is column 0 of row 0, the one listed plan.
                app.Do(() => Handler(dialog, "dataGridView4_CellDoubleClick", plans, new DataGridViewCellEventArgs(0, 0)));
                // fDownloadCompleted must turn true even though this download fails; it marks the
                // end of the attempt, not success.
                Assert.True(app.WaitUntil(() => RalvaLioTests.Field<bool>(dialog, "fDownloadCompleted"), 20000), "download not ended");
                // the failure is reported and the dialog stays open, not closed as if the file were there
                Assert.True(app.WaitUntil(() => { lock (app.Boxes) return app.Boxes.Contains("Error"); }), "no error shown: " + string.Join("|", app.Boxes));
                // chiudi is read on the UI thread; it must stay false after the failure.
                Assert.False(app.Do(() => RalvaLioTests.Field<bool>(dialog, "chiudi")), "dialog closes on a failed download");
                // The dialog is closed by hand because it is expected to stay open.
                app.Do(() => dialog.Close());
            }
        }

        /// <summary>
        /// BeginInvoke only queues the open-button click, so this thread stays free to poll for the
        /// dialog while the handler runs on the UI thread.
        /// </summary>
        Form Open(FormGrafico g)
        {
            g.BeginInvoke(new Action(() => typeof(FormGrafico).GetMethod("buttonApri_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g, new object[] { null, EventArgs.Empty })));
            Form d = null;
            // The dialog's type is looked up by name in RalvaLio's assembly, and only a visible
            // instance counts; if none appears before WaitUntil gives up, the NotNull assertion
            // fails.
            app.WaitUntil(() => (d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == typeof(FormGrafico).Assembly.GetType("RalvaLio.FormOpenSaveFileALL") && f.Visible)) != null);
            Assert.NotNull(d);
            return d;
        }

        /// <summary>
        /// Invokes a private instance handler by name with the given sender and arguments; a
        /// misspelt name makes GetMethod return null and the call throw NullReferenceException.
        /// </summary>
        static void Handler(Form f, string name, object sender, EventArgs e) { f.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(f, new[] { sender, e }); }
    }
}
