using System;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// The steps of a PROJOULE step, the one running and the suggested cadence, refreshed by a
    /// timer. Closing it ends the step (esegui_progressione_joule); it closes itself when the
    /// program has left the step.
    /// </summary>
    public class FormProgressioneJoule : Form
    {
        Form1 f;
        int indice;
        ListBox lista = new ListBox();
        Label label_corrente = new Label();
        Timer timer = new Timer();

        public FormProgressioneJoule(Form1 f)
        {
            this.f = f;
            indice = f.indexALL;
            Name = "FormProgressioneJoule";
            Text = "Progressione Joule";
            Width = 360; Height = 420;
            label_corrente.Dock = DockStyle.Top;
            label_corrente.Height = 60;
            lista.Dock = DockStyle.Fill;
            Controls.Add(lista);
            Controls.Add(label_corrente);
            foreach (step_progressione_joule s in f.lista_step_progressione_joule)
                lista.Items.Add(s.watt + " W   " + s.tempo_watt + " s");
            timer.Interval = 500;
            timer.Tick += timer_Tick;
            timer.Start();
            aggiorna();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (!f.fSTART || f.indexALL != indice) { Close(); return; }
            aggiorna();
        }

        void aggiorna()
        {
            int i = f.index_step_progressione_joule;
            if (i < 0 || i >= f.lista_step_progressione_joule.Count) return;
            step_progressione_joule s = f.lista_step_progressione_joule[i];
            long resto = s.tempo_watt - (long)(TestEra.eradll.user.Tempo - f.tempo_iniziale_progressione_joule);
            label_corrente.Text = s.descrizione + "\nStep " + (i + 1) + "/" + f.lista_step_progressione_joule.Count + ":  " + s.watt + " W   " + Math.Max(0, resto) + " s   " + f.PJ_valore_rpm + " rpm";
            if (lista.SelectedIndex != i) lista.SelectedIndex = i;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
