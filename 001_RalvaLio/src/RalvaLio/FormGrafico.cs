/*
 * Shows a live or saved training as four hand-drawn curves of power, heart rate, cadence and speed
 * on one shared Y axis. Live samples arrive on a background thread that reads a named pipe, and
 * the rows are handed to the UI thread, where aggiungi_riga builds punti and the chart is
 * invalidated. The Apri button instead lets FormOpenSaveFileALL pick a source through the public
 * fields it writes back, and carica_file then replaces punti in one step from a binary sample
 * file. The DataGridView of executed trainings is restored from a shared binary list at start-up
 * and can be written back in the same layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using TestEra;

namespace RalvaLio
{
    public class FormGrafico : Form
    {
        // dati letti e scritti da FormOpenSaveFileALL
        public int opensaveLocale = 0;
        /// <summary>
        /// These fields take eradll's static values when the form is built. syncAuto is later
        /// overwritten by each pipe connection.
        /// </summary>
        public bool oldSite = eradll.oldSite;
        public string urlMD = eradll.urlMD;
        public string login = String.Empty, passw = String.Empty;
        public string id_utente = String.Empty, username_utente = String.Empty, password_utente = String.Empty;
        public string Nome = String.Empty, Cognome = String.Empty, Eta = String.Empty;
        public string file_selezionato_eseguito = String.Empty;
        public int syncAuto = eradll.syncAuto;
        /// <summary>
        /// The grid is filled here but never placed on this form.
        /// </summary>
        public DataGridView dGV = new DataGridView();

        // lo stesso elenco degli allenamenti eseguiti di QUARIRIX
        const string fileAll = @"C:\QUARIRIX\QUARIRIX\AlvoZo\all_E.dat";

        // il Chart di System.Windows.Forms.DataVisualization su Mono non disegna: grafico fatto a mano
        PictureBox grafico = new PictureBox();
        Button buttonApri = new Button();
        /// <summary>
        /// Each array uses the same index order as nomi and colori, so index s selects the name,
        /// the colour and the value of one curve.
        /// </summary>
        List<float[]> punti = new List<float[]>(); // per campione: Potenza, Cuore, Cadenza, Velocita
        string[] nomi = { "Potenza (W)", "Cuore (bpm)", "Cadenza (rpm)", "Velocita (km/h)" };
        Color[] colori = { Color.Blue, Color.Red, Color.Green, Color.Orange };
        int soglia = -1; // soglia di recupero: FC (tipo 0, 1) o watt (tipo 2)

        public FormGrafico(string[] args)
        {
            Text = "RalvaLio";
            ClientSize = new Size(1000, 600);
            // When args[2] is present it must parse as an integer, or the constructor throws.
            // Without it soglia stays -1 and no threshold line is drawn.
            if (args.Length > 2) soglia = int.Parse(args[2]);

            grafico.Dock = DockStyle.Fill;
            grafico.BackColor = Color.White;
            grafico.Paint += grafico_Paint;
            buttonApri.Text = "Apri";
            buttonApri.Dock = DockStyle.Top;
            buttonApri.Click += buttonApri_Click;
            Controls.Add(grafico);
            Controls.Add(buttonApri);

            // With user row-adding off, Rows.Count excludes the blank editing row, so the row
            // count in backup_datagrid matches the real rows only.
            dGV.AllowUserToAddRows = false;
            foreach (string colonna in new[] { "nome1", "id_allenamento", "nome_file", "id_utente1", "nome_utente", "uploaded", "data" })
                dGV.Columns.Add(colonna, colonna);
            try
            {
                restore_datagrid(dGV);
            }
            catch
            {
                //elenco non ancora salvato
            }

            // The pipe thread starts on Load, once the window handle exists, because the thread's
            // BeginInvoke calls need a created handle. IsBackground lets the process exit while
            // the thread is blocked in WaitForConnection.
            if (args.Length > 0 && args[0] == "IgraphMD")
                Load += delegate { new Thread(serverPipe) { IsBackground = true }.Start(); };
        }

        // QUARIRIX (backgroundWorkerPipe_DoWork) scrive: id_utente, AccountUser, AccountPassword, syncAuto,
        // poi blocchi di: lunghezza del messaggio, fmode, ver, righe pack()
        private void serverPipe()
        {
            // Each pass creates a new MDPipe server. When the client closes or a read throws, the
            // using block disposes it and the loop waits for the next connection.
            while (true)
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream("MDPipe"))
                {
                    try
                    {
                        server.WaitForConnection();
                        StreamReader reader = new StreamReader(server);
                        id_utente = reader.ReadLine();
                        username_utente = reader.ReadLine();
                        password_utente = reader.ReadLine();
                        // A non-numeric line sets syncAuto to 0, because TryParse writes 0 on
                        // failure.
                        int.TryParse(reader.ReadLine(), out syncAuto);
                        string lunghezza;
                        while ((lunghezza = reader.ReadLine()) != null)
                        {
                            reader.ReadLine(); //fmode
                            reader.ReadLine(); //ver
                            List<string> righe = new List<string>();
                            // The block length counts characters plus one newline per line, so
                            // lines are read until the running total reaches it. Example: a length
                            // of 25 with lines of 11 and 12 characters goes 0, then 12, then 25,
                            // and reading stops after two lines.
                            for (int letti = 0; letti < int.Parse(lunghezza); letti += righe[righe.Count - 1].Length + 1)
                                righe.Add(reader.ReadLine());
                            // The rows are parsed on the UI thread, the same thread that paints,
                            // so punti is only changed there. A parse error inside the delegate is
                            // raised on the UI thread, not in this method's catch.
                            BeginInvoke((Action)delegate { foreach (string riga in righe) aggiungi_riga(riga.Split(';')); grafico.Invalidate(); });
                        }
                    }
                    catch
                    {
                        //QUARIRIX ha chiuso: attendo una nuova connessione
                    }
                }
            }
        }

        // riga pack(): countA;index;Potenza;Velocita;Rpm;heartrate;medie...;fRESET (18);Spazio;tipo_step
        private void aggiungi_riga(string[] c)
        {
            int x = int.Parse(c[1]);
            // A row needs at least 19 fields, or reading c[18] throws.
            if (x == 0 || c[18] == "True") punti.Clear(); // nuovo allenamento o reset
            // Values are stored in nomi order, not field order: c[2] power, c[5] heart rate, c[4]
            // cadence, c[3] speed. Only speed is parsed with the invariant culture after a decimal
            // comma is turned into a point, so "32,5" gives 32.5. The other fields use the current
            // culture.
            float[] punto = { float.Parse(c[2]), float.Parse(c[5]), float.Parse(c[4]), float.Parse(c[3].Replace(',', '.'), CultureInfo.InvariantCulture) };
            // QUARIRIX rimanda l'ultimo campione del blocco precedente: lo sovrascrivo
            if (x < punti.Count) punti[x] = punto;
            else punti.Add(punto);
        }

        // due campioni al secondo (campionaturaDati di QUARIRIX), asse Y comune a tutte le curve
        private void grafico_Paint(object sender, PaintEventArgs e)
        {
            // max starts from soglia. With a threshold of 160 and all samples below it, the scale
            // still reaches 160, so the threshold line stays inside the chart.
            float max = soglia, h = grafico.Height;
            foreach (float[] p in punti) foreach (float v in p) max = Math.Max(max, v);
            // Dividing by Count − 1 puts the last sample on the right edge, and Math.Max keeps the
            // divisor at 1 or more. Example for sy: a height of 600 and max 300 give 580 / 331 ≈
            // 1.752 px per unit, which leaves 20 px plus 10% of headroom.
            float sx = (float)grafico.Width / Math.Max(punti.Count - 1, 1), sy = (h - 20) / (max * 1.1f + 1);
            // Example: with max 300 the loop runs while v < 330, so grid lines are drawn at 0, 50,
            // …, 300.
            for (int v = 0; v < max * 1.1f; v += 50)
            {
                e.Graphics.DrawLine(Pens.LightGray, 0, h - v * sy, grafico.Width, h - v * sy);
                e.Graphics.DrawString(v.ToString(), Font, Brushes.Gray, 0, h - v * sy - 14);
            }
            // One vertical line every 120 samples, which is one minute at two samples a second.
            // Sample 240 is labelled 2'.
            for (int m = 120; m < punti.Count; m += 120)
            {
                e.Graphics.DrawLine(Pens.LightGray, m * sx, 0, m * sx, h);
                e.Graphics.DrawString(m / 120 + "'", Font, Brushes.Gray, m * sx, h - 14);
            }
            for (int s = 0; s < nomi.Length; s++)
            {
                // The legend entries sit 120 px apart along the top, each in the colour of its
                // curve.
                e.Graphics.DrawString(nomi[s], Font, new SolidBrush(colori[s]), 30 + 120 * s, 2);
                PointF[] linea = new PointF[punti.Count];
                for (int i = 0; i < punti.Count; i++) linea[i] = new PointF(i * sx, h - punti[i][s] * sy);
                // DrawLines needs at least two points, so a single sample draws no curve.
                if (linea.Length > 1) e.Graphics.DrawLines(new Pen(colori[s], 2), linea);
            }
            if (soglia >= 0)
            {
                e.Graphics.DrawLine(new Pen(Color.Magenta, 2), 0, h - soglia * sy, grafico.Width, h - soglia * sy);
                e.Graphics.DrawString("Soglia " + soglia, Font, Brushes.Magenta, grafico.Width - 90, h - soglia * sy - 14);
            }
        }

        private void buttonApri_Click(object sender, EventArgs e)
        {
            // Both fields are preset before the modal dialog, which writes them back through the
            // reference passed in.
            opensaveLocale = 1;
            file_selezionato_eseguito = String.Empty;
            new FormOpenSaveFileALL(this, 1).ShowDialog();

            // Example: a chosen name "abc" loads dir\data\abc.dat. No name loads dir\TEMP\TEMP. An
            // opensaveLocale other than 0 or 1 loads nothing.
            string dir = Path.GetDirectoryName(Application.ExecutablePath);
            if (opensaveLocale == 0)
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = "File |*.dat|Tutti|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK) carica_file(openFileDialog1.FileName);
            }
            else if (opensaveLocale == 1)
                carica_file(file_selezionato_eseguito != String.Empty ? dir + "\\data\\" + file_selezionato_eseguito + ".dat" : dir + "\\TEMP\\TEMP");
        }

        // file .dat di QUARIRIX (saveDati) o di FormOpenSaveFileALL.saveFile: 3 stringhe, un intero n,
        // poi i campioni (Potenza, Velocita, Rpm, heartrate, 4 medie, 4 somme: 48 byte ciascuno).
        // saveDati scrive i campioni da 0 a n, saveFile da 0 a n-1 seguiti da idSensor 0, idType 0, descPers " ".
        private void carica_file(string nomeFile)
        {
            // Samples go into a local list, and punti is replaced only after the whole file has
            // been read. A missing or truncated file shows the error and keeps the current curves.
            List<float[]> letti = new List<float[]>();
            try
            {
                using (BinaryReader reader = new BinaryReader(File.Open(nomeFile, FileMode.Open)))
                {
                    reader.ReadString(); //nome
                    reader.ReadString(); //peso o cognome
                    reader.ReadString(); //nascita o eta
                    int n = reader.ReadInt32();
                    // The loop reads n + 1 records. saveDati writes that many samples, while in a
                    // saveFile file the last slot holds the trailer that the check below drops.
                    for (int i = 0; i <= n; i++)
                    {
                        uint potenza = reader.ReadUInt32();
                        float velocita = reader.ReadSingle();
                        uint rpm = reader.ReadUInt32();
                        int hr = reader.ReadInt32();
                        if (i == n && potenza == 0 && velocita == 0 && (rpm & 0xFFFF) == 0x2001) break; // 0, 0, " " di saveFile
                        // Skips the four averages and four sums, which are 32 of the 48 bytes in
                        // each record.
                        reader.ReadBytes(32);
                        // Stored in nomi order: power, heart rate, cadence, speed.
                        letti.Add(new float[] { potenza, hr, rpm, velocita });
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            punti = letti;
            grafico.Invalidate();
        }

        // stesso formato di QUARIRIX: colonne e righe, poi ogni cella come true + stringa o false + false
        public void backup_datagrid(DataGridView tabella)
        {
            // CreateDirectory does nothing when the folder exists. FileMode.Create truncates any
            // earlier list.
            Directory.CreateDirectory(Path.GetDirectoryName(fileAll));
            using (BinaryWriter writer = new BinaryWriter(File.Open(fileAll, FileMode.Create)))
            {
                writer.Write(tabella.Columns.Count);
                writer.Write(tabella.Rows.Count);
                foreach (DataGridViewRow row in tabella.Rows)
                    for (int i = 0; i < tabella.Columns.Count; i++)
                    {
                        // A null cell is written as two false values, so every cell starts with
                        // the presence flag that restore_datagrid reads first.
                        writer.Write(row.Cells[i].Value != null);
                        if (row.Cells[i].Value == null) writer.Write(false);
                        else writer.Write(row.Cells[i].Value.ToString());
                    }
            }
        }

        private void restore_datagrid(DataGridView tabella)
        {
            // Throws when the file is missing, and the constructor catches that. Cells are filled
            // by position, so the saved column count must not exceed the grid's seven columns.
            using (BinaryReader reader = new BinaryReader(File.Open(fileAll, FileMode.Open)))
            {
                int columns = reader.ReadInt32();
                int rows = reader.ReadInt32();
                for (int j = 0; j < rows; j++)
                {
                    // Rows are appended, so index j matches the new row only when the grid starts
                    // empty, as it does in the constructor.
                    tabella.Rows.Add();
                    for (int i = 0; i < columns; i++)
                        if (reader.ReadBoolean()) tabella.Rows[j].Cells[i].Value = reader.ReadString();
                        else reader.ReadBoolean();
                }
            }
        }

        // risposta di getAllenamenti (vecchio sito)
        internal class TrainingProgramList : eradll.TrainingProgramList
        {
        }
    }
}
