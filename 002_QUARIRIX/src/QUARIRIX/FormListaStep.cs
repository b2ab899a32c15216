using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// The window of a step made of a list of sub-steps (FormTestJoule, FormProgressioneJoule):
    /// the list and the one running, refreshed by a timer. Closing it ends the step; it closes
    /// itself when the program has left the step.
    /// </summary>
    public abstract class FormListaStep : Form
    {
        protected Form1 f;
        int indice;
        ListBox lista = new ListBox();
        Label label_corrente = new Label();
        Timer timer = new Timer();

        protected FormListaStep(Form1 f, string nome, string titolo, IEnumerable<string> righe)
        {
            this.f = f;
            indice = f.indexALL;
            Name = nome;
            Text = titolo;
            Width = 360; Height = 420;
            label_corrente.Dock = DockStyle.Top;
            label_corrente.Height = 60;
            lista.Dock = DockStyle.Fill;
            Controls.Add(lista);
            Controls.Add(label_corrente);
            foreach (string riga in righe)
                lista.Items.Add(riga);
            timer.Interval = 500;
            timer.Tick += timer_Tick;
            timer.Start();
            aggiorna();
        }

        /// <summary>The index of the sub-step running and its line, or -1 when none runs.</summary>
        protected abstract int corrente(out string testo);

        void timer_Tick(object sender, EventArgs e)
        {
            if (!f.fSTART || f.indexALL != indice) { Close(); return; }
            aggiorna();
        }

        void aggiorna()
        {
            string testo;
            int i = corrente(out testo);
            if (i < 0) return;
            label_corrente.Text = testo;
            if (lista.SelectedIndex != i) lista.SelectedIndex = i;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
