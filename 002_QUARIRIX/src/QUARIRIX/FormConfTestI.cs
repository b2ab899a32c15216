/*
 * Shows a read-only preview of a chosen test file and, on OK, hands what was read to the main
 * form. The constructor only builds the window, and reading waits for Load, where fTest picks the
 * parser. Any exception or rejected content sets the main form's testNoCompatibile flag and closes
 * the window. OK copies either the PS setup into frm.test, or the parsed steps into frm.testData
 * along with the counters that step mode starts from.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QUARIRIX
{
    /// <summary>
    /// Configures the test picked with the TEST button. Older files (fTest 0) hold the power steps
    /// of the step test that gestTEST runs: a header line, then one line per step
    /// "Nr;tempo;ripe;incre;wattini" (at most 10 steps, a step with tempo 0 ends the list). Newer
    /// files (fTest 1, first line "Tipo Start;") hold the TEST_PS setup read by
    /// TestPSSetup.LoadFromFile; FormTPS then runs it.
    /// </summary>
    public class FormConfTestI : Form
    {
        Form1 frm;
        string fileName;
        byte fTest;
        /// <summary>
        /// Same length as the main form's testData, so OK can copy it across index by index; slots
        /// past the last step read keep their default zero values.
        /// </summary>
        tDataT[] steps;
        /// <summary>
        /// Filled only by leggiTestPS and handed over as the same object on OK.
        /// </summary>
        TestPSSetup setup = new TestPSSetup();

        DataGridView dataGridView1 = new DataGridView();
        Label labelSetup = new Label();
        Button buttonOK = new Button();
        Button buttonAnnulla = new Button();

        public FormConfTestI(Form1 f, string file, byte fTest)
        {
            frm = f;
            fileName = file;
            this.fTest = fTest;
            steps = new tDataT[f.testData.Length];

            Name = "FormConfTestI";
            Text = "TEST - " + Path.GetFileName(file);
            ClientSize = new Size(460, 320);
            StartPosition = FormStartPosition.CenterParent;

            labelSetup.Dock = DockStyle.Top;
            labelSetup.Height = 40;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.AllowUserToAddRows = false;
            // Rows come only from the file and can't be edited or added by the user.
            dataGridView1.ReadOnly = true;
            foreach (string colonna in new[] { "Step", "Tempo (s)", "Ripetizioni", "Incremento (W)", "Watt iniziali" })
                dataGridView1.Columns.Add(colonna, colonna);

            Panel panelBottoni = new Panel();
            panelBottoni.Dock = DockStyle.Bottom;
            panelBottoni.Height = 36;
            buttonOK.Name = "buttonOK";
            buttonOK.Text = "OK";
            buttonOK.Location = new Point(280, 6);
            buttonOK.Click += buttonOK_Click;
            buttonAnnulla.Name = "buttonAnnulla";
            buttonAnnulla.Text = "Annulla";
            buttonAnnulla.Location = new Point(365, 6);
            buttonAnnulla.Click += buttonAnnulla_Click;
            panelBottoni.Controls.Add(buttonOK);
            panelBottoni.Controls.Add(buttonAnnulla);

            // Docking lays out the control added last first, so the bottom panel and the top label
            // take their strips and the grid fills what is left.
            Controls.Add(dataGridView1);
            Controls.Add(labelSetup);
            Controls.Add(panelBottoni);
            // Enter triggers OK and Escape triggers Annulla.
            AcceptButton = buttonOK;
            CancelButton = buttonAnnulla;

            Load += FormConfTestI_Load;
        }

        private void FormConfTestI_Load(object sender, EventArgs e)
        {
            bool ok;
            try
            {
                if (fTest == 1) ok = leggiTestPS();
                else ok = leggiTestStep();
            }
            catch
            {
                ok = false;
            }

            if (!ok)
            {
                frm.testNoCompatibile = true;
                MessageBox.Show("Test non compatibile: il file non può essere eseguito", "TEST", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Closing is posted with BeginInvoke rather than called inside the Load handler,
                // so loading completes before the close runs.
                BeginInvoke((MethodInvoker)Close);
            }
        }

        /// <summary>Reads the power steps; false when the file holds none.</summary>
        private bool leggiTestStep()
        {
            int n = 0;
            StreamReader sr = new StreamReader(fileName);
            try
            {
                string riga = sr.ReadLine(); //salto intestazione
                // gestTEST reads testData[indexALL + 1] on the last step, so one row is left at 0.
                while (n < 10 && n < steps.Length - 1 && (riga = sr.ReadLine()) != null)
                {
                    // Blank lines are skipped without using a step slot.
                    if (riga.Trim() == "") continue;
                    string[] sottoriga = riga.Split(';');
                    // A line with fewer than five fields rejects the whole file, even after
                    // earlier steps were read.
                    if (sottoriga.Length < 5) return false;
                    if (!Int32.TryParse(sottoriga[1], out steps[n].tempo)) return false;
                    // A tempo below 1 ends the list without counting that line as a step.
                    if (steps[n].tempo < 1) break;
                    // The other three fields fall back to 0 when they don't parse, so a step may
                    // have no repeats, no increment or no starting watts.
                    if (!Int32.TryParse(sottoriga[2], out steps[n].ripe)) steps[n].ripe = 0;
                    if (!Int32.TryParse(sottoriga[3], out steps[n].incre)) steps[n].incre = 0;
                    if (!Int32.TryParse(sottoriga[4], out steps[n].wattini)) steps[n].wattini = 0;
                    n++;
                }
            }
            finally
            {
                sr.Close();
            }
            // Also reached when the file has only its header or its first step has tempo below 1.
            if (n == 0) return false;

            int tempoTot = 0;
            for (int i = 0; i < n; i++)
            {
                dataGridView1.Rows.Add((i + 1).ToString(), steps[i].tempo.ToString(), steps[i].ripe.ToString(), steps[i].incre.ToString(), steps[i].wattini.ToString());
                // Each step runs once plus ripe repeats; for example, tempo 60 with ripe 2 adds
                // 180 s.
                tempoTot += steps[i].tempo * (steps[i].ripe + 1);
            }
            // TimeSpan keeps whole days apart, so Hours wraps past 24; for example, 3725 s shows
            // as 01:02:05.
            TimeSpan t = new TimeSpan(0, 0, tempoTot);
            labelSetup.Text = "Test a step: " + n.ToString() + " step - Tempo totale: " + t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
            return true;
        }

        /// <summary>Reads the TEST_PS setup; false when the test cannot end (no time, no distance).</summary>
        private bool leggiTestPS()
        {
            setup.LoadFromFile(fileName);
            // Tipo 1 ends on time and Tipo 0 on distance; any other Tipo value passes both checks.
            if (setup.Tipo == 1 && setup.Secondi < 1) return false;
            if (setup.Tipo == 0 && setup.Km <= 0) return false;

            dataGridView1.Visible = false;
            labelSetup.Dock = DockStyle.Fill;
            // For example, Secondi 1800 shows as 00:30:00.
            labelSetup.Text = "Test PS - " + (setup.Tipo == 0 ? "Distanza: " + setup.Km.ToString("0.000") + " Km" : "Tempo: " + new TimeSpan(0, 0, setup.Secondi).ToString())
                + "\nFreno: " + setup.Freno.ToString() + " - Watt Target: " + setup.WattTarget.ToString() + "W"
                + "\nAvvio: " + (setup.AvvioTest == 1 ? "alla prima pedalata" : "con START");
            return true;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // While fSTART is set, OK changes nothing and the window stays open.
            if (frm.fSTART) return;

            if (fTest == 1)
            {
                // The setup object is shared, not copied, and Reset is called only after it has
                // been assigned.
                frm.test.setup = setup;
                frm.test.Reset();
            }
            else
            {
                // Every slot is overwritten, including the zero rows after the last step.
                for (int i = 0; i < frm.testData.Length; i++)
                    frm.testData[i] = steps[i];
                // Step mode starts at the first step with no repeats done; stepTOT is the number
                // of grid rows, which equals the steps read.
                frm.fmode = 1;
                frm.loadT = true;
                frm.indexALL = 0;
                frm.ripe = 0;
                frm.stepTOT = dataGridView1.Rows.Count;
            }
            Close();
        }

        private void buttonAnnulla_Click(object sender, EventArgs e)
        {
            // The newer test is not run when the setup is not confirmed.
            if (fTest == 1) frm.testNoCompatibile = true;
            Close();
        }
    }
}
