using System;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// The steps of a TESTJOULE step and the one running, refreshed by a timer. Closing it ends
    /// the step (esegui_test_joule); it closes itself when the program has left the step.
    /// </summary>
    public class FormTestJoule : Form
    {
        Form1 f;
        int indice;
        ListBox lista = new ListBox();
        Label label_corrente = new Label();
        Timer timer = new Timer();

        public FormTestJoule(Form1 f)
        {
            this.f = f;
            indice = f.indexALL;
            Name = "FormTestJoule";
            Text = "Test Joule";
            Width = 360; Height = 420;
            label_corrente.Dock = DockStyle.Top;
            label_corrente.Height = 60;
            lista.Dock = DockStyle.Fill;
            Controls.Add(lista);
            Controls.Add(label_corrente);
            foreach (step_test_joule s in f.lista_step_test_joule)
                lista.Items.Add(s.watt + " W   " + s.tempo.ToString("0.0") + " s   " + s.rpm_consigliati + " rpm");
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
            int i = f.index_step_test_joule;
            if (i < 0 || i >= f.lista_step_test_joule.Count) return;
            step_test_joule s = f.lista_step_test_joule[i];
            float resto = s.tempo - (TestEra.eradll.user.Tempo - f.tempo_iniziale_test_joule);
            label_corrente.Text = s.descrizione + "\nStep " + (i + 1) + "/" + f.lista_step_test_joule.Count + ":  " + s.watt + " W   " + Math.Max(0, resto).ToString("0") + " s   " + s.rpm_consigliati + " rpm";
            if (lista.SelectedIndex != i) lista.SelectedIndex = i;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
