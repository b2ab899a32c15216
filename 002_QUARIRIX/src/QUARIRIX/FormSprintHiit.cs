using System;
using System.Linq;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// A HIIT sprint or power peak test (T_ERG) as it runs: repetition, effort or recovery, the
    /// failures and the values of the repetition, refreshed by a timer. salta_avanti closes it;
    /// closing it by hand ends the test (controlla_fine_sprint).
    /// </summary>
    public class FormSprintHiit : Form
    {
        Form1 f;
        Label label_stato = new Label();
        Timer timer = new Timer();

        public FormSprintHiit(Form1 f, int tipo)
        {
            this.f = f;
            Name = "FormSprintHiit";
            Text = (T_ERG)tipo == T_ERG.HIIT_POWER_PEAK ? "Power Peak Test" : "HIIT Sprint";
            Width = 360; Height = 260;
            label_stato.Dock = DockStyle.Fill;
            label_stato.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            Controls.Add(label_stato);
            timer.Interval = 500;
            timer.Tick += (s, e) => aggiorna();
            timer.Start();
            aggiorna();
        }

        void aggiorna()
        {
            Form1.sprint_hiit h = f.HIITSprint;
            string fase = f.hiit_sprint_start_time != 0 ? "SPRINT" : (f.hiit_sprint_recupero_start_time != 0 ? "RECUPERO" : "ATTESA");
            label_stato.Text = h.descrizione
                + "\nRipetizione " + (f.hiit_sprint_step_index + 1) + "/" + h.numero_ripetizioni + "   " + fase
                + "\nSprint " + h.tempo + " s   Recupero " + h.tempo_recupero + " s"
                + "\nFallimenti " + f.hiit_sprint_num_fallimenti + (h.controllo_fallimenti ? "/" + h.numero_fallimenti : "")
                + "\nWatt max " + (f.hiit_rep_watt_list.Count > 0 ? f.hiit_rep_watt_list.Max() : 0)
                + "   Rpm max " + (f.hiit_rep_rpm_list.Count > 0 ? f.hiit_rep_rpm_list.Max() : 0);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
