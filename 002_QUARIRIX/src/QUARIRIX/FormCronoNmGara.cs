/*
 * Lists the legs of the race step and, every half second, rewrites a summary of the leg in
 * progress. The summary comes from counters kept on the main form. The window only reads that
 * state, and the timer is stopped when the window closes so aggiorna stops running.
 */
using System;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// The legs of a GARA step (vett_prog[2], "km#Nm#pendenza@...") and the leg running, with its
    /// km, speed and torque, refreshed by a timer. finisci_gara and salta_avanti close it; closing
    /// it by hand ends the race (esegui_gara).
    /// </summary>
    public class FormCronoNmGara : Form
    {
        Form1 f;
        ListBox lista = new ListBox();
        Label label_corrente = new Label();
        Timer timer = new Timer();

        public FormCronoNmGara(Form1 f, int indice_step_gara, int indexALL)
        {
            this.f = f;
            Name = "FormCronoNmGara";
            Text = "Gara";
            Width = 360; Height = 420;
            label_corrente.Dock = DockStyle.Top;
            label_corrente.Height = 80;
            lista.Dock = DockStyle.Fill;
            Controls.Add(lista);
            Controls.Add(label_corrente);
            // A null program string gives one empty leg, which the length check stops at. Parsing
            // also stops at the first leg with fewer than three fields, so any later legs are not
            // listed.
            foreach (string tratto in (f.trnData[indexALL].vett_prog[2] ?? "").Split('@'))
            {
                string[] v = tratto.Split('#');
                if (v.Length < 3) break;
                lista.Items.Add(v[0] + " km   " + v[1] + " Nm   " + v[2] + " %");
            }
            timer.Interval = 500;
            timer.Tick += (s, e) => aggiorna();
            timer.Start();
            aggiorna();
        }

        void aggiorna()
        {
            // The total adds the km done in this step to the km of earlier steps.
            label_corrente.Text = "Tratto " + (f.indice_step_gara + 1) + "/" + lista.Items.Count
                + "\nKm " + f.km_fatti_step.ToString("0.000") + " / " + f.km_totali_step.ToString("0.000")
                + "   Totale " + (f.km_totali_all + f.km_fatti_step).ToString("0.000") + " / " + f.somma_totale_km_gara.ToString("0.0")
                + "\n" + f.velocita_media_step_kmh.ToString("0.0") + " km/h   " + f.Nm_step.ToString("0.0") + " Nm";
            // The highlight follows indice_step_gara only while it points at a listed leg, and it
            // is set only when it differs from the current selection.
            if (f.indice_step_gara < lista.Items.Count && lista.SelectedIndex != f.indice_step_gara) lista.SelectedIndex = f.indice_step_gara;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
