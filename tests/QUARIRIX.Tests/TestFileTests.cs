/*
 * Exercises the TEST button: a test file is written into the test base directory, chosen through
 * the open dialog, confirmed or cancelled in FormConfTestI, and then run or refused. TestWith
 * either presets the dialog's file name or cancels the dialog itself. PressTest posts the click
 * without waiting, so the test thread stays free to find and answer the forms that follow. Older
 * ';' files load into testData and run as steps; files with a [TEST_PS] section open FormTPS and
 * save a TPS file that loadDati reads back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The TEST button: open a test file, configure it, run it.</summary>
    public class TestFileTests
    {
        App app { get { return Host.App; } }

        /// <summary>
        /// Includes non-public members, so the private fields of FileDialog can be read.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static string Write(string name, string text)
        {
            // The file is written into the test base directory and overwritten on each run.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Only a visible form counts, so a hidden instance reads as null.
        /// </summary>
        Form Open(string name) { return app.Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name && f.Visible)); }
        void Click(Form f, string button) { app.Do(() => ((Button)f.Controls.Find(button, true)[0]).PerformClick()); }

        /// <summary>Presses TEST without waiting for the dialogs it opens.</summary>
        void PressTest() { app.F.BeginInvoke((Action)(() => ((Button)app.Get("button11")).PerformClick())); }

        /// <summary>
        /// Presses TEST and picks file in the local open dialog: App's watcher accepts the name set
        /// before it opens; with null the dialog (Mono's FileDialog form) is cancelled.
        /// </summary>
        void TestWith(string file)
        {
            var dlg = (FileDialog)app.Get("openFileDialog1");
            app.Do(() => dlg.FileName = file ?? "");
            PressTest();
            // With a name preset, nothing more is done here; the dialog steps below run only for
            // null.
            if (file != null) return;
            // "form" and "cancelButton" are private fields of the runtime's FileDialog, read by
            // reflection.
            Func<string, object> field = n => typeof(FileDialog).GetField(n, All).GetValue(dlg);
            Assert.True(app.WaitUntil(() => ((Form)field("form")).Visible), "no open dialog");
            app.Do(() => ((Button)field("cancelButton")).PerformClick());
        }

        [Fact]
        public void A_StepTest_OlderFileRunsItsStepsAndOffersTheSave()
        {
            if (Host.Remote()) return;
            // Two step rows: the first starts at 100 and repeats once with increment 20, so 100
            // then 120; the second has watt 0 and increment 30, so 150, as the log checks below
            // expect.
            string file = Write("step.tst", "Nr.;Tempo;Ripe;Incre;Watt\n1;2;1;20;100\n2;2;0;30;0\n");
            TestWith(file);
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") != null), "no FormConfTestI");
            Form conf = Open("FormConfTestI");
            Assert.Equal(2, app.Do(() => ((DataGridView)conf.Controls.OfType<DataGridView>().First()).Rows.Count));
            Click(conf, "buttonOK");
            // OK closes the form and switches fmode to 1.
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") == null && app.F.fmode == 1));
            Assert.Equal(100, app.F.testData[0].wattini);
            // testData[2].tempo stays 0, since the file holds only two rows.
            Assert.Equal(0, app.F.testData[2].tempo);

            app.Rider("rpm 90");
            app.Rider("speed 30");
            app.ClearLog();
            app.Do(() => ((Button)app.Get("button10")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=100 "), "first step");
            Assert.True(app.WaitLog("StatoFreno=120 "), "repeat of the first step");
            Assert.True(app.WaitLog("StatoFreno=150 "), "second step");
            // The box list is shared with other threads, so it is read under its lock; "Salva
            // Dati" is the save offer at the end of the run.
            Assert.True(app.WaitUntil(() => { lock (app.Boxes) return app.Boxes.Contains("Salva Dati"); }, 20000), "no save offered");
            Assert.False(app.F.fSTART);
            // After the save offer the brake returns to 5.
            Assert.True(app.WaitLog("StatoFreno=5 "), "brake back to idle");
        }

        [Fact]
        public void B_PSTest_NewerFileRunsInFormTPSAndItsFileLoadsBack()
        {
            if (Host.Remote()) return;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            // Old TPS files are deleted, so exactly one is found after the run.
            foreach (string old in Directory.GetFiles(data, "TPS_*.tps")) File.Delete(old);
            string file = Write("ps.tst", "Tipo Start;1\n[TEST_PS]\nAvvio=1\nTipo=1\nTempo=3\nPosizioneFreno=3\nWattTarget=150\n");
            // "Yes" is the answer given to a message box raised during the run.
            app.Answer = "Yes";
            TestWith(file);
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") != null), "no FormConfTestI");
            Click(Open("FormConfTestI"), "buttonOK");
            Assert.True(app.WaitUntil(() => Open("FormTPS") != null), "no FormTPS");
            // Tipo=1 and Tempo=3 from the file become setup.Tipo and setup.Secondi.
            Assert.Equal(1, app.F.test.setup.Tipo);
            Assert.Equal(3, app.F.test.setup.Secondi);

            app.ClearLog();
            app.Rider("rpm 90");
            app.Rider("speed 30");
            Assert.True(app.WaitLog("StatoFreno=3 "), "test brake");
            Assert.True(app.WaitUntil(() => app.F.test.StatoTest == 2, 20000), "the test did not end");
            Assert.True(app.WaitUntil(() => Directory.GetFiles(data, "TPS_*.tps").Length == 1), "no test file");
            // A call that returns 0 is a round trip on the UI thread: when it returns, work queued
            // there before it has finished.
            app.Do(() => 0); // saveDati runs on the UI thread: done once the UI answers again

            TestPS run = app.F.test;
            Assert.Equal(TimeSpan.FromSeconds(3), run.durata);
            // A 3 s test must hold at least 3 samples, a positive average, and a peak no lower
            // than the average.
            Assert.True(run.CountA >= 3 && run.AvgWatt > 0 && run.WattMax >= run.AvgWatt, run.CountA + " " + run.AvgWatt);
            TestPS back = new TestPS();
            // The saved file is loaded into a fresh TestPS, and every total is compared with the
            // live run.
            back.loadDati(Directory.GetFiles(data, "TPS_*.tps")[0]);
            Assert.Equal(run.durata, back.durata);
            Assert.Equal(run.CountA, back.CountA);
            Assert.Equal(run.AvgWatt, back.AvgWatt);
            Assert.Equal(run.WattMax, back.WattMax);
            Assert.Equal(run.AvgRPM, back.AvgRPM);
            Assert.Equal(run.dAll[1].Potenza, back.dAll[1].Potenza);
            Assert.Equal(3, back.setup.Secondi);
            Assert.Equal((byte)3, back.setup.Freno);

            lock (app.Errors) Assert.Empty(app.Errors);
            Click(Open("FormTPS"), "buttonChiudi");
            Assert.True(app.WaitUntil(() => Open("FormTPS") == null));
            // The rider stops, so the next test starts from rest.
            app.Rider("rpm 0");
            app.Rider("speed 0");
        }

        [Fact]
        public void C_Refused_AFileThatCannotRun()
        {
            if (Host.Remote()) return;
            // Tempo=0 is refused: the box titled "TEST" appears, FormConfTestI never stays open,
            // and testNoCompatibile is set.
            string file = Write("bad.tst", "Tipo Start;1\n[TEST_PS]\nTipo=1\nTempo=0\n");
            TestWith(file);
            Assert.True(app.WaitUntil(() => { lock (app.Boxes) return app.Boxes.Contains("TEST"); }), "no refusal");
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") == null));
            Assert.True(app.F.testNoCompatibile);
            // One more second of waiting gives a late FormTPS time to appear before its absence is
            // asserted.
            System.Threading.Thread.Sleep(1000);
            Assert.Null(Open("FormTPS"));
        }

        [Fact]
        public void D_Cancel_LeavesTheProgramAsItWas()
        {
            if (Host.Remote()) return;
            App.Era("login", "rider");
            App.Era("passw", "secret");
            // with credentials the web dialog comes first; without an account id it hands over to the local dialog
            TestWith(null);
            Assert.True(app.WaitUntil(() => Open("FormOpenSaveFileALL") == null));
            // After the cancel, opensaveLocale reads back 0 and fmode is left at 0.
            Assert.Equal(0, App.Era("opensaveLocale"));
            lock (app.Errors) Assert.Empty(app.Errors);
            Assert.Equal(0, app.F.fmode);

            // With the login cleared, TEST opens the local dialog with the preset name.
            App.Era("login", "");
            string file = Write("cancel.tst", "Nr.;Tempo;Ripe;Incre;Watt\n1;60;0;10;200\n");
            TestWith(file);
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") != null), "no FormConfTestI");
            // Annulla closes the form with fmode at 0 and testData[0].wattini unchanged.
            Click(Open("FormConfTestI"), "buttonAnnulla");
            Assert.True(app.WaitUntil(() => Open("FormConfTestI") == null));
            Assert.Equal(0, app.F.fmode);
            Assert.Equal(0, app.F.testData[0].wattini);
            Assert.False(app.F.fSTART);
        }
    }
}
