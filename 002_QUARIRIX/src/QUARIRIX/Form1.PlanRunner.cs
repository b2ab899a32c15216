using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TestEra;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Step types whose own handlers in timer1_Tick set the brake and move to the next step.
        /// </summary>
        static readonly string[] stepAutonomi = { "SostWATT", "TESTJOULE", "PROJOULE", "SPRINT", "SPRINTHIIT", "PPTEST", "GARA", "TEST_PI", "TI2", "RITMI_IDEALI", "FORZAPURA", "TEST_PS", "STOP" };

        /// <summary>
        /// Runs the training plan for the elapsed time t (fmode 0), as gestTEST does for the
        /// power-step test. The step's type picks what ends it (esegui_zone for tempo -1, A, G,
        /// and esegui_prog_B for every other plain step); the step's brake level, or its watt
        /// target when the brake is 0, goes to the trainer, and the labels show the current and
        /// next step. While no plan runs, the brake is left to the user.
        /// </summary>
        public void gestALL(uint t)
        {
            if (!fSTART) return;

            string tipo = trnData[indexALL].vett_prog[1];
            if (Array.IndexOf(stepAutonomi, tipo) >= 0) return;

            smart_recover_all(t, delay_smart_recover);
            tipo_step ts;
            Enum.TryParse(trnData[indexALL].tipo_step, out ts);
            controlla_cuore(controllo_cuore, player.HR, ts, t);
            if (!fSTART) return;

            if (trnData[indexALL].tempo == -1) esegui_zone(t);
            else if (tipo == "A") esegui_prog_A(t);
            else if (tipo == "G") esegui_prog_G(t);
            else esegui_prog_B(t);
            if (!fSTART) return;

            if (primaV)
            {
                primaV = false;
                if (trnData[indexALL].usa_tabella) carica_tabella(trnData[indexALL].tipo_tabella);
            }

            // Type G sets the brake from the torque (timer_nm); a table step from the cadence.
            if (tipo != "G")
            {
                if (trnData[indexALL].usa_tabella) usaTabella();
                else if (trnData[indexALL].freno > 0)
                {
                    modoFreno2 = 0;
                    StatoFreno = (short)trnData[indexALL].freno;
                }
                else
                {
                    int w;
                    if (!int.TryParse(trnData[indexALL].watt, out w)) w = 0;
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 1;
                        StatoFreno = (short)w;
                    }
                    else StatoFreno = (short)(w + 5000);
                }
            }

            int T = appT + trnData[indexALL].tempo - (int)(t + offsetT);
            if (T < 0) T = 0;
            TimeSpan ttt = new TimeSpan(0, 0, T);
            label9.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
            label8.Text = trnData[indexALL].freno.ToString();
            label10.Text = trnData[indexALL].watt;
            label11.Text = trnData[indexALL].rpm;
            label38.Text = trnData[indexALL].bpm;
            label13.Visible = true;
            label13.Text = trnData[indexALL].desc;

            if (indexALL + 1 > nrig - 1 || trnData[indexALL + 1].tempo == 0)
            {
                label17.Text = "-"; label14.Text = "-"; label16.Text = "-"; label15.Text = "-"; label39.Text = "-"; label19.Text = "";
            }
            else
            {
                ttt = new TimeSpan(0, 0, Math.Max(0, trnData[indexALL + 1].tempo));
                label17.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
                label14.Text = trnData[indexALL + 1].freno.ToString();
                label16.Text = trnData[indexALL + 1].watt;
                label15.Text = trnData[indexALL + 1].rpm;
                label39.Text = trnData[indexALL + 1].bpm;
                label19.Text = trnData[indexALL + 1].desc;
            }
        }

        /// <summary>
        /// How many graph programs run. Under Mono every managed program's process is named after
        /// the runtime, so there the RalvaLio that process1 started counts while it runs.
        /// </summary>
        int graficiAttivi()
        {
            int n = Process.GetProcessesByName("RalvaLio").Length;
            if (n == 0 && Type.GetType("Mono.Runtime") != null)
                try { if (!process1.HasExited) n = 1; } catch (InvalidOperationException) { }
            return n;
        }
    }
}
