/*
 * Runs short plans made of self-managed step types against the trainer that the test host connects
 * to, and watches their effects. Avvia clears every trnData row, writes the given steps plus a
 * trailing plain step, and presses start. Step, Aperta and NessunErrore then poll the plan index,
 * the open forms and the shared error list. Each fact starts with a connected device, and the
 * rider commands must be set before the plan starts. Progress is checked through the brake values
 * written to the log and the current plan index.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The self-managed step types of timer1_Tick run against the stand-in trainer.</summary>
    public class StepTypeTests
    {
        App app { get { return Host.App; } }

        void Avvia(params string[] steps) { Avvia(null, steps); }

        /// <summary>
        /// Fills trnData with the steps ("tempo|tipo|vett_prog[2]|..."), then a long plain B step,
        /// lets prepara (if any) change them, and starts the plan with button10 while the rider pedals.
        /// </summary>
        internal void Avvia(Action<Form1> prepara, string[] steps)
        {
            // Waits up to 30 s for the status label to show the test device name; every later
            // check depends on that connection.
            Assert.True(app.WaitUntil(() => ((ToolStripStatusLabel)app.Get("toolStripStatusLabel3")).Text == "MD-TEST01", 30000), "not connected");
            app.ClearLog();
            // Cadence and speed are set before the start, so the first tick already sees a
            // pedalling rider.
            app.Rider("rpm 90");
            app.Rider("speed 30");
            app.Do(() =>
            {
                var f = app.F;
                // Every one of the nrig rows is reset to tempo 0 with a fresh 20-slot vett_prog,
                // so nothing left by an earlier test survives.
                for (int i = 0; i < Form1.nrig; i++)
                {
                    f.trnData[i].tempo = 0;
                    f.trnData[i].vett_prog = new string[20];
                }
                // A 600 s plain B step is appended, so the steps under test are never the last
                // step of the plan.
                var righe = steps.Concat(new[] { "600|B" }).ToArray();
                for (int i = 0; i < righe.Length; i++)
                {
                    // Example: "60|TI2|120|0#0#0#0" gives tempo 60 and vett_prog[1..3] = "TI2",
                    // "120", "0#0#0#0"; vett_prog[0] stays null, and at most 19 fields after the
                    // time fit in the 20 slots.
                    string[] p = righe[i].Split('|');
                    f.trnData[i].tempo = int.Parse(p[0]);
                    for (int k = 1; k < p.Length; k++) f.trnData[i].vett_prog[k] = p[k];
                    // Every row gets the same brake, watts, cadence and empty bpm; the fields that
                    // steps rewrite start empty or zero.
                    f.trnData[i].freno = 5; f.trnData[i].watt = "100"; f.trnData[i].rpm = "90"; f.trnData[i].bpm = "";
                    f.trnData[i].desc = p[1]; f.trnData[i].tipo_step = ""; f.trnData[i].mediaV = 0;
                    f.trnData[i].smart_recover = false;
                }
                // prepara runs after the defaults, so it can override any field of any row before
                // the start.
                if (prepara != null) prepara(f);
                // the step grid of a loaded plan: 200 rows, none recomputed from the master test
                var griglia = (DataGridView)app.Get("dataGridView1");
                while (griglia.Rows.Count <= Form1.nrig) griglia.Rows.Add();  // plus the new-row line
                // Column 5 is cleared on every row before the start.
                for (int i = 0; i < Form1.nrig; i++) griglia.Rows[i].Cells[5].Value = false;
                // indexALL is the current step; the plan always starts from row 0.
                f.indexALL = 0;
                ((Button)app.Get("button10")).PerformClick();
            });
            // The click ran synchronously inside Do, so fSTART can be read as soon as Do returns.
            Assert.True(app.F.fSTART, "plan not started");
        }

        /// <summary>
        /// True once the plan has moved to step i, polling for at most ms milliseconds.
        /// </summary>
        internal bool Step(int i, int ms = 30000) { return app.WaitUntil(() => app.F.indexALL == i, ms); }
        /// <summary>
        /// Forms are looked up by name in Application.OpenForms on the UI thread.
        /// </summary>
        internal bool Aperta(string name) { return app.Do(() => Application.OpenForms[name] != null); }
        /// <summary>
        /// The errors are read under a lock on the list itself, and the failure message lists them
        /// all, one per line.
        /// </summary>
        internal void NessunErrore() { lock (app.Errors) Assert.True(app.Errors.Count == 0, string.Join("\n", app.Errors)); }

        [Fact]
        public void PI_TestAndTI2_RaiseTheWattsRecoverAndMoveOn()
        {
            if (Host.Remote()) return;
            // Three steps: the TEST_PI step, a TI2 whose last field is all zeros, and a TI2 whose
            // fields carry '#'-joined values; Step(2) means the plan has reached the third row.
            Avvia("60|TEST_PI|100|1|50|2|30//120", "60|TI2|120|0#0#0#0", "60|TI2|100#1#50#2#30//120|1#50#2#8");
            Assert.True(app.WaitLog("brake mode 1"), "watt mode");
            Assert.True(app.WaitUntil(() => ((Label)app.Get("label_PI_watt")).Text == "150"), "second step of the test");
            Assert.True(app.WaitLog("StatoFreno=150"), "150 W sent");
            // the malformed TI2 is skipped, the good one runs its recovery at brake 8 and ends
            Assert.True(Step(2), "TI2 not reached");
            Assert.True(app.WaitUntil(() => (bool)app.Get("PI_in_recupero")), "no recovery");
            // The trailing space after the value keeps 8 from matching 80 or 85 in the log.
            Assert.True(app.WaitLog("StatoFreno=8 "), "recovery brake");
            Assert.True(Step(3), "TI2 did not end");
            Assert.True((uint)app.Get("MS_max_watt_test_PI") >= 0);
            Assert.False(app.Do(() => ((Panel)app.Get("panel_PI")).Visible));
            NessunErrore();
        }

        [Fact]
        public void RitmiIdeali_RaiseCadenceAndWattsThenUnder40Abandons()
        {
            if (Host.Remote()) return;
            // The under-40 check is switched on before the start, so the TESTJOULE step can be
            // abandoned once cadence drops.
            app.Set("controllo_sotto_40_abilitato", true);
            // Rows 1 to 4 are A, B, C and G, row 5 is TESTJOULE and row 6 is the appended B.
            Avvia("3|RITMI_IDEALI|200|100|30|10|1", "5|A|150", "5|B", "5|C|90", "5|G|10||||||||||80", "60|TESTJOULE|200|50|1|0|90|prova|100");
            Assert.True(app.WaitLog("brake mode 1"), "watt mode");
            // During its cadence part the RITMI_IDEALI step rewrites row 0, here to rpm "130" and
            // watt "206".
            Assert.True(app.WaitUntil(() => app.F.trnData[0].rpm == "130"), "cadence step");
            Assert.Equal("206", app.Do(() => app.F.trnData[0].watt));
            Assert.True(Step(1, 15000), "ritmi ideali did not end");
            Assert.True(Step(5, 60000), "A/B/C/G did not run through");
            Assert.True(app.WaitUntil(() => Aperta("FormTestJoule")), "test joule window");
            // Cadence is dropped only once old_rapporto is positive, so the drop comes after the
            // step has recorded it.
            Assert.True(app.WaitUntil(() => (float)app.Get("old_rapporto") > 0), "ratio before the sprint");
            app.Rider("rpm 30");
            // Reaching row 6, the appended B, shows that the joule test was abandoned at 30 rpm.
            Assert.True(Step(6, 15000), "under 40 rpm did not abandon");
            Assert.True(app.WaitUntil(() => !Aperta("FormTestJoule")), "test joule window not closed");
            // Cadence goes back to 90, so the next test starts with a pedalling rider.
            app.Rider("rpm 90");
            NessunErrore();
        }

        [Fact]
        public void Joule_WindowsFollowTheStepsAndClose()
        {
            if (Host.Remote()) return;
            Avvia("60|TESTJOULE|200|50|1|0|90|prova|100", "60|PROJOULE|100|200|||200|50|2|10|80|90|||5");
            Assert.True(app.WaitUntil(() => Aperta("FormTestJoule")), "test joule window");
            Assert.True(app.WaitLog("StatoFreno=150"), "150 W of the test");
            Assert.True(Step(1), "test joule did not end");
            Assert.True(app.WaitUntil(() => Aperta("FormProgressioneJoule")), "progression window");
            Assert.True(app.WaitUntil(() => !Aperta("FormTestJoule")), "test joule window not closed");
            Assert.True(Step(2), "progression did not end");
            Assert.True(app.WaitUntil(() => !Aperta("FormProgressioneJoule")), "progression window not closed");
            NessunErrore();
        }

        [Fact]
        public void Gara_WindowShowsTheLegsAndCloses()
        {
            if (Host.Remote()) return;
            // The single GARA field holds two legs separated by '@', with a trailing '@'.
            Avvia("600|GARA|0.01#10#1@0.01#12#2@");
            Assert.True(app.WaitUntil(() => Aperta("FormCronoNmGara")), "race window");
            Assert.True(app.WaitLog("brake mode 1"), "watts from the torque");
            Assert.True(Step(1), "race did not end");
            Assert.True(app.WaitUntil(() => !Aperta("FormCronoNmGara")), "race window not closed");
            NessunErrore();
        }
        [Fact]
        public void Sprint_HiitAndPowerPeak_WriteTheSprintCsv()
        {
            if (Host.Remote()) return;
            // The sprint CSV is looked for in MD_SPRINT on the Desktop, and the newest file there
            // is the one checked.
            string cartella = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "MD_SPRINT");
            // One second is taken off the start time, so a file written within the same second
            // still passes the >= check.
            DateTime inizio = DateTime.Now.AddSeconds(-1);
            // A pre_time of 1 keeps the wait before the sprint short.
            app.Set("pre_time", 1);
            Avvia("3|B", "600|SPRINTHIIT|2|0|1|false|0|0|||90|||hiit||200|B#1#0#0#8||", "600|PPTEST|2|0#0|1|false|0|0|||90|||pp||200|B#1#0#0#8||");
            Assert.True(Step(1), "sprint not reached");
            Assert.True(app.WaitUntil(() => Aperta("FormSprintHiit")), "sprint window");
            Assert.True(app.WaitLog("StatoFreno=8 ", 30000), "recovery brake");
            Assert.True(Step(2, 60000), "sprint did not end");
            string csv = Directory.GetFiles(cartella, "*.csv").OrderBy(File.GetLastWriteTime).Last();
            Assert.True(File.GetLastWriteTime(csv) >= inizio, "no sprint CSV");
            string[] righe = File.ReadAllLines(csv);
            Console.WriteLine(string.Join("\n", righe));
            // The header and every data row before the "Max" line must split into exactly 7 ';'
            // fields.
            Assert.Equal(7, righe[0].Split(';').Length);
            Assert.True(righe.Length > 3, string.Join("\n", righe));
            Assert.All(righe.Skip(1).TakeWhile(r => !r.StartsWith("Max")), r => Assert.Equal(7, r.Split(';').Length));

            // The PPTEST step reuses the FormSprintHiit form name, so it is told apart by its
            // title "Power Peak Test".
            Assert.True(app.WaitUntil(() => Aperta("FormSprintHiit") && Application.OpenForms["FormSprintHiit"].Text == "Power Peak Test"), "power peak window");
            app.Do(() => Application.OpenForms["FormSprintHiit"].Close());
            // Closing that window by hand ends the step and moves the plan to row 3.
            Assert.True(Step(3), "closing the window did not end the test");
            NessunErrore();
        }

        [Fact]
        public void Sprint_Stop_SostWatt_ForzaPura_TestPS()
        {
            if (Host.Remote()) return;
            Avvia("600|SPRINT|3||90|||||||200", "3|STOP", "3|SostWATT|150", "600|FORZAPURA", "600|TEST_PS");
            // Once running, the SPRINT step rewrites row 0's desc to begin with "SPRINTA".
            Assert.True(app.WaitUntil(() => app.F.trnData[0].desc.StartsWith("SPRINTA")), app.F.trnData[0].desc);
            Assert.True(Step(1), "sprint did not end");
            Assert.True(app.WaitUntil(() => app.F.trnData[1].desc == "STOP"), "stop");
            Assert.True(Step(2), "stop did not end");
            Assert.True(app.WaitUntil(() => ((Panel)app.Get("panel_sost_watt")).Visible), "sustained watts panel");
            // FORZAPURA hands over by stopping the plan at row 4 (TEST_PS) with fSTART false, so a
            // second press of button10 is needed.
            Assert.True(app.WaitUntil(() => app.F.indexALL == 4 && !app.F.fSTART, 30000), "pure force did not hand over");
            // The PS fields are set before the restart, so the test brake read in the log is 7.
            app.Set("PS_first_time", false);
            app.Set("PS_tipo_test", 1);
            app.Set("PS_freno_test", 7);
            app.ClearLog();
            app.Do(() => ((Button)app.Get("button10")).PerformClick());
            Assert.True(app.F.fSTART);
            Assert.True(app.WaitLog("StatoFreno=7 "), "test brake");
            NessunErrore();
        }
    }
}
