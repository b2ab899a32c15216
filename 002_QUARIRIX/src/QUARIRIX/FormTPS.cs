/*
 * Drives one PS test through test.StatoTest: 0 is treated as waiting, 1 as running and 2 as ended.
 * A one-second timer does the work. While waiting, it watches for the first pedal stroke. While
 * running, it adds up the distance, updates peaks, feeds a point to the test and checks whether
 * the test should end. avvia and fine bracket a run: they start and stop the main form's CronoTest
 * stopwatch and set the brake. fine is reached from the timer, from STOP, or from closing the
 * window during a run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TestEra;

namespace QUARIRIX
{
    /// <summary>
    /// Runs the PS test set up in Form1.test: once a second the player (Form1.player, filled from
    /// the trainer's readings) is sampled into the test (AddPoint) until the set time, distance or,
    /// for the watt test, the drop under the target power ends it; Fine then works out the
    /// results, which can be saved with saveDati and opened again with loadDati.
    /// From the TEST button (Form1) the test starts with START or, with Avvio 1, at the first
    /// pedal stroke; from a training plan (esegui_test_PS, auto) it starts at once and the plan
    /// sets the brake.
    /// </summary>
    public class FormTPS : Form
    {
        /// <summary>
        /// The main form's own objects, shared rather than copied, so whatever this window records
        /// is visible there.
        /// </summary>
        Form1 frm;
        TestPS test;
        Atleta player;
        Atleta target;
        /// <summary>
        /// True when started by a training plan; the brake is then never set here.
        /// </summary>
        bool auto;
        /// <summary>
        /// Metres covered since avvia, kept as a double so fractions add up; player.Spazio gets
        /// only its whole part.
        /// </summary>
        double distanza = 0;

        Timer timer1 = new Timer();
        Label labelSetup = new Label();
        Label labelValori = new Label();
        Label labelRisultati = new Label();
        Button buttonStart = new Button();
        Button buttonStop = new Button();
        Button buttonApri = new Button();
        Button buttonChiudi = new Button();

        public FormTPS(Form1 f)
        {
            frm = f;
            test = f.test;
            player = f.player;
            target = f.target;

            Name = "FormTPS";
            Text = "TEST PS";
            ClientSize = new Size(520, 330);

            labelSetup.Dock = DockStyle.Top;
            labelSetup.Height = 30;
            labelSetup.Font = new Font(Font.FontFamily, 10, FontStyle.Bold);
            labelValori.Dock = DockStyle.Top;
            labelValori.Height = 110;
            labelValori.Font = new Font(Font.FontFamily, 12);
            labelRisultati.Dock = DockStyle.Fill;

            Panel panelBottoni = new Panel();
            panelBottoni.Dock = DockStyle.Bottom;
            panelBottoni.Height = 36;
            buttonStart.Name = "buttonStart";
            buttonStart.Text = "START";
            buttonStart.Location = new Point(10, 6);
            buttonStart.Click += buttonStart_Click;
            buttonStop.Name = "buttonStop";
            buttonStop.Text = "STOP";
            buttonStop.Location = new Point(95, 6);
            buttonStop.Enabled = false;
            buttonStop.Click += buttonStop_Click;
            buttonApri.Name = "buttonApri";
            buttonApri.Text = "Apri";
            buttonApri.Location = new Point(180, 6);
            buttonApri.Click += buttonApri_Click;
            buttonChiudi.Name = "buttonChiudi";
            buttonChiudi.Text = "Chiudi";
            buttonChiudi.Location = new Point(425, 6);
            buttonChiudi.Click += buttonChiudi_Click;
            panelBottoni.Controls.Add(buttonStart);
            panelBottoni.Controls.Add(buttonStop);
            panelBottoni.Controls.Add(buttonApri);
            panelBottoni.Controls.Add(buttonChiudi);

            Controls.Add(labelRisultati);
            Controls.Add(labelValori);
            Controls.Add(labelSetup);
            Controls.Add(panelBottoni);

            // Runs before the second constructor assigns auto, so these steps are the same for
            // both ways of starting.
            test.Reset();
            if (test.IsTipoTempo()) test.durata = new TimeSpan(0, 0, test.setup.Secondi);
            labelSetup.Text = test.SetupString();
            mostraValori();

            timer1.Interval = 1000;
            timer1.Tick += timer1_Tick;
            // The timer runs from construction onward, so a first pedal stroke can start the test
            // before any button is pressed.
            timer1.Enabled = true;
            FormClosing += FormTPS_FormClosing;
        }

        public FormTPS(Form1 f, bool auto) : this(f)
        {
            this.auto = auto;
            // auto is assigned before avvia, so the brake is left to the plan.
            if (auto) avvia();
        }

        private void avvia()
        {
            // Reset again, so a second run from the same window starts from an empty test.
            test.Reset();
            test.StatoTest = 1;
            test.StartBpm = player.HR;
            test.data = DateTime.Now;
            test.Name = player.Nome ?? "";
            test.TrainerName = eradll.ver ?? "";
            player.ResetStats();
            target.ResetStats();
            distanza = 0;
            if (!auto)
            {
                // The brake is held at the test's position (level mode) while the test runs.
                frm.modoFreno2 = 0;
                frm.StatoFreno = test.setup.Freno;
            }
            frm.CronoTest.Reset();
            frm.CronoTest.Start();
            // The samples are taken a second apart from the start.
            timer1.Stop();
            timer1.Start();
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
            labelRisultati.Text = "";
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // While waiting, only the first-stroke option starts the test; with Avvio 0 the user
            // must press START.
            if (test.StatoTest == 0)
            {
                if (test.setup.AvvioTest == 1 && player.RPM > 0) avvia();
                return;
            }
            // Once ended, ticks do nothing until avvia runs again.
            if (test.StatoTest != 1) return;

            TimeSpan crono = frm.CronoTest.Elapsed;
            // The tick fires once a second, so km/h divided by 3.6 gives the metres covered in
            // that second; for example, 36 km/h adds 10 m.
            distanza += player.Kmh / 3.6;
            // The cast truncates, so 1234.9 m is stored as 1234.
            player.Spazio = (uint)distanza;
            // Elapsed time is stored in hours.
            player.Tempo = crono.TotalHours;
            player.AddSample();
            if (player.Watt > player.piccoWatt) player.piccoWatt = player.Watt;
            if (player.Kmh > player.piccoKmh) player.piccoKmh = player.Kmh;
            if (player.HR > player.piccoHR) player.piccoHR = player.HR;
            if (player.RPM > player.piccoRPM) player.piccoRPM = player.RPM;
            test.AddPoint(player);
            mostraValori();

            // The end check runs after the sample is stored, so the last second counts in the
            // results. Km is compared in metres, so Km 2.5 ends at 2500 m. A watt test can end on
            // power under WattTarget only once test.CountA is above 1.
            if ((test.IsTipoTempo() && crono.TotalSeconds >= test.setup.Secondi)
                || (test.IsTipoDistanza() && player.Spazio >= test.setup.Km * 1000.0f)
                || (test.IsTipoWatt() && test.CountA > 1 && player.Watt < test.setup.WattTarget))
                fine();
        }

        private void fine()
        {
            // The stopwatch stops first, so the Elapsed passed to Fine is the final length of the
            // test.
            frm.CronoTest.Stop();
            test.StatoTest = 2;
            // The target gets the player's distance before Fine is called with both.
            target.Spazio = player.Spazio;
            test.tempoTarget = TimeSpan.MinValue;
            test.Fine(frm.CronoTest.Elapsed, player, target);
            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
            // Outside a plan the brake goes to level 5; when eradll.ver2[0] is "04", the brake
            // mode is also set back to 0 first.
            if (!auto)
            {
                if (eradll.ver2[0] == "04") frm.modoFreno2 = 0;
                frm.StatoFreno = 5;
            }
            mostraRisultati();

            // fine also runs from FormClosing, so this question can appear while the window is
            // closing.
            if (MessageBox.Show("Vuoi salvare il test ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                string dir = Path.GetDirectoryName(Application.ExecutablePath) + "\\data\\";
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(dir);
                // The name comes from the start time set in avvia, so each run gets its own file
                // unless two runs start in the same second.
                string nomeFile = dir + "TPS_" + test.data.ToString("yyyy_MM_dd_HH_mm_ss") + ".tps";
                try
                {
                    test.saveDati(nomeFile);
                    labelRisultati.Text += "\nSalvato: " + Path.GetFileName(nomeFile);
                }
                catch (Exception er)
                {
                    MessageBox.Show("File Error: " + er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void mostraValori()
        {
            TimeSpan crono = frm.CronoTest.Elapsed;
            // Hours wraps after 24 h like any TimeSpan; the distance is shown in km, worked out
            // from whole metres.
            labelValori.Text = "Tempo: " + crono.Hours.ToString("00") + ":" + crono.Minutes.ToString("00") + ":" + crono.Seconds.ToString("00")
                + "   Distanza: " + (player.Spazio / 1000.0f).ToString("0.000") + " Km"
                + "\nWatt: " + player.Watt.ToString() + "   Media: " + player.avgWatt.ToString("0")
                + "\nRPM: " + player.RPM.ToString() + "   Km/h: " + player.Kmh.ToString("0.0")
                + "\nHR: " + player.HR.ToString();
        }

        private void mostraRisultati()
        {
            labelSetup.Text = test.SetupString();
            labelRisultati.Text = "Durata: " + test.durata.ToString()
                + "\nWatt medi: " + test.AvgWatt.ToString("0") + "   Watt max: " + test.WattMax.ToString("0") + "   Watt soglia: " + test.WattSoglia.ToString("0")
                + "\nRPM medi: " + test.AvgRPM.ToString("0") + "   Km/h medi: " + test.AvgSpeed.ToString("0.0")
                + "\nHR media: " + test.AvgHeart.ToString("0") + "   HR max: " + test.MaxHeart.ToString("0") + "   HR soglia: " + test.HeartSoglia.ToString("0");
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            avvia();
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // STOP acts only on a running test, so a second press does nothing.
            if (test.StatoTest == 1) fine();
        }

        private void buttonApri_Click(object sender, EventArgs e)
        {
            // Blocked during a run, because loadDati loads into the same test object that the
            // timer is filling.
            if (test.StatoTest == 1) return;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "File Test PS |*.tps|Tutti|*.*";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            try
            {
                test.loadDati(openFileDialog1.FileName);
                // Only the results are redrawn; the live values keep showing the last run.
                mostraRisultati();
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void buttonChiudi_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormTPS_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing during a run ends the test first, which also offers to save it.
            if (test.StatoTest == 1) fine();
            // Disabled whether or not a test was running, so no tick reaches the test after the
            // window closes.
            timer1.Enabled = false;
        }
    }
}
