/*
 * Runs plan files through the main window. Loading fills trnData; running sends each step's brake
 * or watt target to the trainer, which shows in the log; next, previous and stop move through or
 * end a running plan. A saved workout's row must still be in the grid after a restart. Plan writes
 * the file and Load sets the open dialog's file name before calling button8_Click, which reads the
 * plan from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>Load a plan, run it on the trainer, save the workout.</summary>
    public class PlanTests
    {
        App app { get { return Host.App; } }

        /// <summary>A plan file: header, then 200 rows of index;brake;seconds;watts;rpm;bpm;description;gear;averaging.</summary>
        static string Plan(params string[] rows)
        {
            var sb = new StringBuilder("N;Freno;Tempo;Watt;Rpm;Bpm;Descrizione;Rapporto;Media\n");
            // Each line is prefixed with its index, so the row "6;60;..." becomes "0;6;60;...";
            // rows past those given become empty steps with 0 seconds and averaging 2.
            for (int i = 0; i < Form1.nrig; i++)
                sb.Append(i < rows.Length ? i + ";" + rows[i] + "\n" : i + ";0;0;0;0;0;;;2\n");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "piano_test.all");
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        void Load(string path)
        {
            app.Do(() => ((OpenFileDialog)app.Get("openFileDialog1")).FileName = path);
            app.Do(() => ((Label)app.Get("label12")).Size.ToString());
            app.Call("button8_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void A_LoadPlan_FillsTheStepsAndShowsItsName()
        {
            if (Host.Remote()) return;
            Load(Plan("6;60;0;90;120;Riscaldamento;;2", "0;120;150;85;140;Soglia;;3"));
            Assert.Equal("piano_test", app.Do(() => ((Label)app.Get("label12")).Text));
            var steps = (tData[])app.Get("trnData");
            Assert.Equal(6, steps[0].freno);
            Assert.Equal(60, steps[0].tempo);
            // watt is kept as a string while freno, tempo and mediaV are numbers.
            Assert.Equal("150", steps[1].watt);
            Assert.Equal("Soglia", steps[1].desc);
            Assert.Equal(3, steps[1].mediaV);
            Assert.Equal(0, steps[2].tempo);
        }

        [Fact]
        public void B_RunPlan_EachStepReachesTheTrainerThenTheBrakeIsReleased()
        {
            if (Host.Remote()) return;
            // Each step lasts 4 s, so every step is waited for with a 15 s timeout.
            Load(Plan("6;4;0;90;0;Uno;;2", "0;4;150;90;0;Due;;2", "12;4;0;90;0;Tre;;2"));
            app.Rider("rpm 90");
            app.Rider("speed 30");
            app.ClearLog();
            // app.Answer replies "No" to message boxes, including the "Salva Dati" box that
            // appears when the plan ends.
            app.Answer = "No";
            app.Do(() => ((Button)app.Get("button10")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=6 "), "step 1 brake");
            // A watt step sends the watt target, 150, as the brake value and switches to brake
            // mode 1.
            Assert.True(app.WaitLog("StatoFreno=150 ", 15000), "step 2 watts");
            Assert.True(app.WaitLog("brake mode 1"), "step 2 watt mode");
            Assert.True(app.WaitLog("StatoFreno=12 ", 15000), "step 3 brake");
            // After the last step the brake is set back to 5.
            Assert.True(app.WaitLog("StatoFreno=5 ", 15000), "brake released at the end");
            Assert.True(app.WaitUntil(() => !app.F.fSTART), "plan ended");
            Assert.Contains("Salva Dati", app.Boxes);
        }

        [Fact]
        public void C_NextPreviousAndStop_ActOnTheRunningPlan()
        {
            if (Host.Remote()) return;
            Load(Plan("6;60;0;90;0;Uno;;2", "8;60;0;90;0;Due;;2", "11;60;0;90;0;Tre;;2"));
            app.Rider("rpm 90");
            app.Do(() => ((Button)app.Get("button10")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=6 "));
            // Steps last 60 s, so only the buttons move the plan: button6 goes to the next step
            // and button7 to the previous one.
            app.Do(() => ((Button)app.Get("button6")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=8 "), "next step");
            app.Do(() => ((Button)app.Get("button6")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=11 "), "next step");
            // The log is cleared so the earlier "StatoFreno=8" line cannot satisfy the
            // previous-step check.
            app.ClearLog();
            app.Do(() => ((Button)app.Get("button7")).PerformClick());
            Assert.True(app.WaitLog("StatoFreno=8 "), "previous step");
            // "Yes" answers the stop confirmation; the recorded "Reset" box shows it was asked.
            app.Answer = "Yes";
            app.Do(() => ((Button)app.Get("button12")).PerformClick());
            Assert.True(app.WaitUntil(() => !app.F.fSTART), "stopped");
            Assert.True(app.WaitLog("StatoFreno=5 "), "brake released");
            Assert.Contains("Reset", app.Boxes);
        }

        /// <summary>
        /// Has no Fact attribute: it runs only through Host.Run, with a user set through App.Era
        /// and 5 s of riding before save_data, which must leave one row in the grid.
        /// </summary>
        public void SaveWorkout()
        {
            App.Era("id_utente", "7");
            App.Era("AccountUser", "ciclista");
            app.Rider("rpm 90");
            app.Rider("speed 30");
            System.Threading.Thread.Sleep(5000);
            app.Call("save_data");
            var grid = (DataGridView)app.Get("resultGrid");
            Assert.Equal(1, app.Do(() => grid.Rows.Count));
        }

        /// <summary>
        /// Also run only through Host.Run, after SaveWorkout: the row must name the user "ciclista"
        /// and point to a .dat file that exists under data.
        /// </summary>
        public void SeeTheRowAfterRestart()
        {
            var grid = (DataGridView)app.Get("resultGrid");
            Assert.Equal(1, app.Do(() => grid.Rows.Count));
            Assert.Equal("ciclista", app.Do(() => grid.Rows[0].Cells["nome_utente"].Value.ToString()));
            string file = app.Do(() => grid.Rows[0].Cells["nome_file"].Value.ToString());
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file + ".dat")), file);
        }

        [Fact]
        public void D_SaveWorkout_RowKeptInTheGridAfterRestart()
        {
            // The local list is deleted first so the grid starts empty and "exactly one row" can
            // only be the row SaveWorkout added; each Host.Run runs the named method by its full
            // name.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:/QUARIRIX/QUARIRIX/AlvoZo/all_E.dat"));
            Host.Run(typeof(PlanTests).FullName + ".SaveWorkout");
            Host.Run(typeof(PlanTests).FullName + ".SeeTheRowAfterRestart");
        }
    }
}
