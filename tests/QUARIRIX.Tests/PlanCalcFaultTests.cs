using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>The plan's step calculations (joule steps, MS_calcola) and the cadence ramp.</summary>
    public class PlanCalcFaultTests
    {
        App app { get { return Host.App; } }
        readonly List<string> falliti = new List<string>();

        /// <summary>Runs one case and keeps its failure, so that every case of a group is reported.</summary>
        void Caso(string nome, Action a)
        {
            try { a(); }
            catch (Exception e) { falliti.Add(nome + ": " + e.GetBaseException().GetType().Name + " " + e.GetBaseException().Message); Console.WriteLine(falliti.Last()); Console.Out.Flush(); }
        }

        /// <summary>Empties trnData and the grid's enabled flags; step i gets "tipo|vett_prog[2]|...".</summary>
        void Righe(params string[] steps)
        {
            app.Do(() =>
            {
                var f = app.F;
                var griglia = (DataGridView)app.Get("dataGridView1");
                while (griglia.Rows.Count <= Form1.nrig) griglia.Rows.Add();
                for (int i = 0; i < Form1.nrig; i++)
                {
                    f.trnData[i].tempo = 0;
                    f.trnData[i].vett_prog = new string[20];
                    griglia.Rows[i].Cells[5].Value = false;
                }
                for (int i = 0; i < steps.Length; i++)
                {
                    string[] p = steps[i].Split('|');
                    for (int k = 0; k < p.Length; k++) f.trnData[i].vett_prog[k + 1] = p[k];
                    f.trnData[i].freno = 5; f.trnData[i].watt = "100"; f.trnData[i].rpm = "80"; f.trnData[i].bpm = "";
                    f.trnData[i].desc = p[0]; f.trnData[i].tipo_step = ""; f.trnData[i].mediaV = 0;
                }
                f.indexALL = 0;
            });
        }

        /// <summary>Row 3 of the grid in mode freno, recomputed by MS_calcola for 200 W, 90 rpm, 20 Nm.</summary>
        DataGridViewRow Riga(string freno, string tempo, string prog, string perceW = null)
        {
            Righe("B", "B", "B", prog);
            return app.Do(() =>
            {
                var r = ((DataGridView)app.Get("dataGridView1")).Rows[3];
                r.Cells[5].Value = true;
                r.Cells["Freno"].Value = freno;
                r.Cells["Tempo"].Value = tempo;
                foreach (string c in new[] { "Watt", "Rpm", "NewtonMetro" }) r.Cells[c].Value = "";
                r.Cells["PerceW"].Value = perceW;
                return r;
            });
        }

        bool Calcola() { return (bool)app.Call("MS_calcola", 200, 90, 20f); }
        string Cella(DataGridViewRow r, string c) { return app.Do(() => r.Cells[c].Value.ToString()); }
        string Prog(int k) { return app.Do(() => app.F.trnData[3].vett_prog[k]); }

        [Fact]
        public void Joule_RpmIncrementAndNoWattIncrement()
        {
            if (Host.Remote()) return;
            Assert.True(app.WaitUntil(() => ((ToolStripStatusLabel)app.Get("toolStripStatusLabel3")).Text == "MD-TEST01", 30000), "not connected");
            // the rpm increment of a progression is its own column, not the description beside it
            Caso("rpm increment", () =>
            {
                Righe("PROJOULE|100|200|||200|50|2|10|80|90|5||Salita");
                app.Call("inizializza_progressione_joule");
                Assert.Equal(5, (int)app.Get("PJ_inremento_rpm"));
                Assert.Equal("Salita", app.Do(() => app.F.lista_step_progressione_joule[0].descrizione));
            });
            // a joule test and a maximal progression without a watt increment are skipped, not built forever
            Caso("no watt increment", () =>
            {
                app.Rider("rpm 90");
                app.Rider("speed 30");
                Righe("TESTJOULE|200||1|0|90|prova|100", "PROJOULE|100|200|||200||2|10|80|90|5||||true", "B");
                app.Do(() =>
                {
                    for (int i = 0; i < 3; i++) app.F.trnData[i].tempo = 600;
                    ((Button)app.Get("button10")).PerformClick();
                });
                Assert.True(app.WaitUntil(() => app.F.indexALL == 2, 30000), "joule steps did not move on");
                lock (app.Errors) Assert.True(app.Errors.Count == 0, string.Join("\n", app.Errors));
            });
            Assert.True(falliti.Count == 0, string.Join("\n", falliti));
        }

        [Fact]
        public void CadenceRamp_RunsToTheArrivalAndHoldsIt()
        {
            if (Host.Remote()) return;
            Righe("A|150|||||10|80|||80|84|||1");
            app.Do(() => ((Label)app.Get("label3")).ForeColor = System.Drawing.Color.Lime);
            var timer = (Timer)app.Get("timer_rpm");
            Func<string> tick = () => app.Do(() =>
            {
                timer.Enabled = true;   // the A step arms it again on every tick
                app.Call("timer_rpm_Tick", null, EventArgs.Empty);
                return app.F.trnData[0].rpm;
            });
            // one ramp tick moves one step and leaves the ramp running
            Assert.Equal("81", tick());
            Assert.True(app.Do(() => timer.Enabled), "ramp stopped after one tick");
            tick(); tick();
            // the ramp ends on the arrival and stays there
            Assert.Equal("84", tick());
            Assert.False(app.Do(() => timer.Enabled), "ramp not stopped at the arrival");
            Assert.Equal("84", tick());
            app.Do(() => timer.Enabled = false);
        }

        [Fact]
        public void MSCalcola_TestNmProgWProgNmAndCrono()
        {
            if (Host.Remote()) return;
            // a TEST Nm passage of four fields (no final rpm) is rebuilt, not an exception
            Caso("TEST Nm four fields", () =>
            {
                Riga("TEST Nm", "60", "NM|0&5&-&80");
                Assert.True(Calcola());
                Assert.Equal("0&5&-&80&-", Prog(2));
            });
            // a TEST Nm row with no Tempo of its own does not stop the recalculation
            Caso("TEST Nm empty Tempo", () =>
            {
                Riga("TEST Nm", "", "NM|0&5&-&80&-");
                Assert.True(Calcola(), "recalculation stopped");
            });
            // a PROG. Nm row keeps its watts from torque and rpm, not from a percentage cell
            Caso("PROG. Nm percentage", () =>
            {
                var r = Riga("PROG. Nm", "", "G|||0|7|600||||||||0|20|5|30", "50");
                Calcola();
                Assert.Equal("188", Cella(r, "Watt"));
            });
            // a fractional volume stored by the first pass gives the same cycle time on the second
            Caso("PROG. Nm twice", () =>
            {
                var r = Riga("PROG. Nm", "", "G|||0|7|600||||||||0|20|5|30");
                Calcola();
                Assert.Equal("120", Cella(r, "Tempo"));
                Calcola();
                Assert.InRange(int.Parse(Cella(r, "Tempo")), 119, 120);
            });
            // a first-use PROG. W row with equal low and high watts is no division by zero
            Caso("PROG. W equal watts", () =>
            {
                Riga("PROG. W", "60", "W|150|150|||||120");
                Assert.True(Calcola());
            });
            // equal rpm offsets still give the working rpm: offset plus cadence
            Caso("PROG. W equal offsets", () =>
            {
                var r = Riga("PROG. W", "60", "W|100|160|||1|2|120|||85|85|0|0");
                Calcola();
                Assert.Equal("122", Cella(r, "Tempo"));
                Assert.Equal("90", Cella(r, "Rpm"));
            });
            // a race leg without an initial cadence stays free after two recalculations
            Caso("Crono free leg", () =>
            {
                Riga("Crono Nm Km", "60", "GARA|1#0#2#-#-@");
                Calcola();
                Calcola();
                Assert.Equal("libere", Prog(2).Split('#')[3]);
            });
            Assert.True(falliti.Count == 0, string.Join("\n", falliti));
        }
    }
}
