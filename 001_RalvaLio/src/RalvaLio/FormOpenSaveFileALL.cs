/*
 * A borderless picker dialog lets the user choose a training or test file held on the remote site,
 * or a workout executed earlier, and reports the choice back to the owning FormGrafico through its
 * opensaveLocale and file_selezionato_eseguito fields. The constructor decides which grids are
 * shown from tipoDialog. For the old site it fills the grids from a JSON list fetched with
 * HttpGet. Otherwise it starts timerSync, whose tick runs sincronizza to mirror executed workouts
 * into the owner's dGV grid and into local .dat files, then lists the current user's rows. No
 * handler closes the form directly: each one sets chiudi, and timer1 polls that flag every 50 ms,
 * closing only once fDownloadCompleted is true so an asynchronous download started by downloadF
 * can finish first.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TestEra;

namespace RalvaLio
{
    public class FormOpenSaveFileALL : Form
    {
        /// <summary>
        /// Close request read by timer1_Tick. Handlers set this flag instead of calling Close, so
        /// closing waits for fDownloadCompleted.
        /// </summary>
        bool chiudi = false;
        /// <summary>
        /// Owning form. Its urlMD, credentials, dGV grid, opensaveLocale and
        /// file_selezionato_eseguito are read and written throughout this dialog.
        /// </summary>
        FormGrafico frmG;
        private DataGridView dataGridView1;
        private Button button1;
        private Button button2;
        private Timer timer1;
        private Panel panel1;
        private Button button3;
        private Button button4;
        private DataGridView dataGridView2;
        private DataGridViewTextBoxColumn NomeFileMyTest;
        private DataGridViewTextBoxColumn DataMyTest;
        private DataGridView dataGridView4;
        private DataGridView dataGridView3;
        private DataGridViewTextBoxColumn NomeFileCoachTraining;
        private DataGridViewTextBoxColumn DataCoachTraining;
        private DataGridViewTextBoxColumn NomeFileCoachTest;
        private DataGridViewTextBoxColumn DataCoachTest;
        private DataGridViewTextBoxColumn NomeFileMyTraining;
        private DataGridViewTextBoxColumn DataMyTraining;
        private Label label1;
        private ProgressBar progressBar1;
        private DataGridView dGV_eseguiti;
        private DataGridView dataGridView5;
        private Database1DataSet database1DataSet;
        private BindingSource allenamentiEseguitiBindingSource;
        private Database1DataSetTableAdapters.AllenamentiEseguitiTableAdapter allenamentiEseguitiTableAdapter;
        private DataGridViewTextBoxColumn idallenamentoDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn nomefileDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn idutenteDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn nomeutenteDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn uploadedDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn nomeDataGridViewTextBoxColumn;
        private BindingSource allenamentiEseguitiBindingSource1;
        private Timer timerSync;
        private DataGridViewTextBoxColumn nome_file;
        private DataGridViewTextBoxColumn id_allenamento;
        private DataGridViewButtonColumn Delete;
        /// <summary>
        /// Name of the file last clicked in any of the four file grids. button4_Click downloads it,
        /// and an empty value means nothing has been picked yet.
        /// </summary>
        string downloadFile = string.Empty;
        /// <summary>
        /// False only from the start of DownloadFileAsync until DownloadCompleted runs. It starts
        /// as true so the dialog can close when no download was ever started.
        /// </summary>
        bool fDownloadCompleted = true;
        /// <summary>
        /// Shared between the insert methods and sincronizza: an insert sets it to "MDE_" plus the
        /// id, and the download that follows reads it, so the insert must run before the download.
        /// </summary>
        string nomefiltrato = string.Empty;
        private IContainer components = null;

        /// <summary>
        /// tipoDialog 0 shows the two training grids, 1 shows the test grid over the personal
        /// training grid, and any other value hides all four file grids.
        /// </summary>
        public FormOpenSaveFileALL(FormGrafico fG, int tipoDialog)
        {
            this.frmG = fG;
            InitializeComponent();

            // A width of 472 shows only the left column of the 936-pixel panel, so the grids the
            // designer placed at x=467 are moved to x=3 here to stay visible.
            this.Width = 472;
            this.dataGridView2.Location = new System.Drawing.Point(3, 3);
            this.dataGridView1.Location = new System.Drawing.Point(3, 207);
            if (tipoDialog == 0)
            {
                this.dataGridView2.Visible = false;
                this.dataGridView1.Visible = false;
                this.dataGridView3.Visible = true;
                this.dataGridView4.Visible = true;
            }
            else if (tipoDialog == 1)
            {
                this.dataGridView1.Location = new System.Drawing.Point(3, 3);
                this.dataGridView2.Visible = false;
                this.dataGridView1.Visible = true;
                this.dataGridView3.Visible = false;
                this.dataGridView4.Visible = true;
            }
            else
            {
                this.dataGridView2.Visible = false;
                this.dataGridView1.Visible = false;
                this.dataGridView3.Visible = false;
                this.dataGridView4.Visible = false;
            }
            // When the owner's opensaveLocale is 1, button4 (download the selected file) is shown
            // in place of button3. Both buttons share the same location.
            if (frmG.opensaveLocale == 1)
            {
                this.button3.Visible = false;
                this.button4.Visible = true;
            }
            else
            {
                this.button3.Visible = true;
                this.button4.Visible = false;
            }
            if (fG.oldSite) //vecchio sito
            {
                // The old site takes the login and password as query parameters and returns one
                // list that mixes training and test files.
                string urlAll = frmG.urlMD + "/v1/?action=getAllenamenti&u=" + frmG.login + "&p=" + frmG.passw;
                string allResult = HttpGet(urlAll);
                // Both failure replies set opensaveLocale to -1 only so that the parse below is
                // skipped. The else branch then sets it to 0 and asks the dialog to close.
                if (allResult.Contains("Accesso Negato"))
                {
                    MessageBox.Show("ERROR Username or Password", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    frmG.opensaveLocale = -1;
                }
                if (allResult == "error")
                {
                    MessageBox.Show("No Network Connection", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    frmG.opensaveLocale = -1;
                }
                if (frmG.opensaveLocale != -1)
                {
                    FormGrafico.TrainingProgramList j = JsonConvert.DeserializeObject<FormGrafico.TrainingProgramList>(allResult);
                    // Counting first lets Rows.Add create all rows in one call. For example, the
                    // list [a.all, b.tst, c.all] gives cAll=2 and cTst=1, and rows 0 and 1 of
                    // dataGridView4 receive a.all and c.all. Extensions are compared
                    // case-sensitively, so ".ALL" goes into neither grid.
                    int cAll = 0, cTst = 0;
                    for (int i = 0; i < j.data.Count; i++)
                    {
                        string ext = Path.GetExtension(j.data[i].nomeFile);
                        if (ext == ".all") cAll++;
                        if (ext == ".tst") cTst++;
                    }
                    if (cAll > 0)
                    {
                        dataGridView4.Rows.Add(cAll);
                        int rig = -1;
                        for (int i = 0; i < j.data.Count; i++)
                        {
                            if (Path.GetExtension(j.data[i].nomeFile) == ".all")
                            {
                                rig++;
                                dataGridView4.Rows[rig].Cells["NomeFileMyTraining"].Value = j.data[i].nomeFile;
                                dataGridView4.Rows[rig].Cells["DataMyTraining"].Value = j.data[i].dataFile;
                            }
                        }
                    }
                    if (cTst > 0)
                    {
                        dataGridView1.Rows.Add(cTst);
                        int rig = -1;
                        for (int i = 0; i < j.data.Count; i++)
                        {
                            if (Path.GetExtension(j.data[i].nomeFile) == ".tst")
                            {
                                rig++;
                                dataGridView1.Rows[rig].Cells["NomeFileMyTest"].Value = j.data[i].nomeFile;
                                dataGridView1.Rows[rig].Cells["DataMyTest"].Value = j.data[i].dataFile;
                            }
                        }
                    }
                }
                else
                {
                    frmG.opensaveLocale = 0;
                    chiudi = true;
                }
            }
            else
            {
                // The new site hides both download buttons. Sync is deferred to timerSync, which
                // ticks only once the message loop is running, so the dialog can appear before the
                // network calls start.
                this.button3.Visible = false;
                this.button4.Visible = false;
                timerSync.Enabled = true;
            }
        }
        /// <summary>
        /// Returns true only when the list reply carries status "ok". A failed download inside the
        /// loop does not change the result. For each record it adds a row to the owner's dGV unless
        /// one with the same file name already exists, then downloads the workout, and removes that
        /// row again if the download fails so the next sync retries it.
        /// </summary>
        public bool sincronizza() //provo a scaricare i file scaricati sul sito
        {
            bool ret = false;
            //sincronizza
            string urlGetAll = frmG.urlMD + "/api/md/get_allenamenti_eseguiti/?id_utente=" + frmG.id_utente.ToString();
            string allResult = HttpGet(urlGetAll);
            // The raw text is checked before deserializing, so the "error" string from HttpGet
            // never reaches JsonConvert.
            if (allResult.Contains("\"status\":\"ok\""))
            {
                ExecutedWorkoutListResponse j = JsonConvert.DeserializeObject<ExecutedWorkoutListResponse>(allResult);
                // The loop sets Value from 0 up to Count-1, so the bar never quite reaches its
                // maximum.
                progressBar1.Maximum = j.data.Count;
                if (j.success == "ok")
                {
                    ret = true;
                    for (int sinc = 0; sinc < j.data.Count; sinc++)
                    {
                        progressBar1.Value = sinc;
                        // The expired flag is only looked at when the deleted field is present. A
                        // record with expired "1" but no deleted field is still processed.
                        if (j.data[sinc].deleted != null && (j.data[sinc].deleted == "1" || j.data[sinc].expired == "1"))
                        {
                            //non lo scarico
                            continue;
                        }
                        // A false return means a row with the same nome_file is already in the
                        // owner's grid, so nothing is downloaded for this record.
                        if (insert_allenamento_eseguito_in_dgv(j.data[sinc].ID, j.data[sinc].nome))
                        {
                            //scaricamento file
                            if (!download_allenamento_eseguito(j.data[sinc].ID, nomefiltrato))
                            {
                                //non scaricato: tolgo la riga appena aggiunta, lo riscarico alla prossima
                                frmG.dGV.Rows.RemoveAt(frmG.dGV.Rows.Count - 1);
                                // The grid is saved again so the stored copy no longer holds the
                                // removed row.
                                frmG.backup_datagrid(frmG.dGV);
                            }
                        }
                        else
                        {
                            //gia' scaricato
                        }
                    }
                }
            }
            else if (allResult.Contains("error ="))
            {
                //li scaricaro' alla prossima
            }
            return ret;
        }
        /// <summary>
        /// Returns false only when a row with a non-empty nome1 already has the same nome_file.
        /// Otherwise it appends a row to the owner's dGV and saves it with backup_datagrid. For
        /// example, id "42" gives nome1 "MDE_42", which later names data\MDE_42.dat.
        /// </summary>
        private bool insert_allenamento_eseguito_in_dgv(string id, string nomefile)
        {
            int startr = 0;
            try
            {
                // The data folder under the executable holds the downloaded .dat files. When the
                // folder is missing it is created, and the duplicate scan is skipped for that
                // call.
                if (Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\data"))
                {
                    try
                    {
                        
                        for (int i = 0; i < frmG.dGV.Rows.Count; i++)//conto il numero di righe per partire ad aggiungere da li'
                        {
                            // Rows with an empty nome1 are ignored by the duplicate check. A row
                            // whose nome1 is set but whose nome_file is null throws here; the
                            // message is shown and the insert still goes ahead.
                            if (frmG.dGV.Rows[i].Cells["nome1"].Value != null && frmG.dGV.Rows[i].Cells["nome1"].Value.ToString() != "")
                            {
                                if (frmG.dGV.Rows[i].Cells["nome_file"].Value.ToString() == nomefile)
                                {
                                    return false; //stesso nome file, quindi stesso file (ma non con lo stesso id a prima vista)
                                }
                            }
                        }
                        startr = frmG.dGV.Rows.Count;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\data");
                }
            }
            catch { }
            try
            {
                nomefiltrato = "MDE_" + id.ToString();
                //inserisco nuovo in datagridview2
                startr = frmG.dGV.Rows.Add();
                frmG.dGV.Rows[startr].Cells["nome1"].Value = nomefiltrato;
                frmG.dGV.Rows[startr].Cells["id_allenamento"].Value = id;
                frmG.dGV.Rows[startr].Cells["nome_file"].Value = nomefile;
                frmG.dGV.Rows[startr].Cells["id_utente1"].Value = frmG.id_utente;
                frmG.dGV.Rows[startr].Cells["nome_utente"].Value = frmG.username_utente;
                // The row is marked "1" in uploaded because it came from the site. The data cell
                // is left null.
                frmG.dGV.Rows[startr].Cells["uploaded"].Value = "1";
                frmG.dGV.Rows[startr].Cells["data"].Value = null;
            }
            catch { }
            //aggiorno datagridview2
            frmG.backup_datagrid(frmG.dGV);
            return true;
        }
        /// <summary>
        /// The same duplicate-then-insert pattern as the grid version, but keyed on the id through
        /// the table adapter's SearchByID against the local AllenamentiEseguiti table. It returns
        /// false only when that count is above zero.
        /// </summary>
        private bool insert_allenamento_da_eseguire_in_db(string id, string nomefile)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\data"))
                {
                    try
                    {
                    // SearchByID returns a nullable count. A null result throws on Value and ends
                    // up in the message box below.
                    if (allenamentiEseguitiTableAdapter.SearchByID(id).Value > 0)
                        {
                            return false; //stesso id
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\data");
                }
            }
            catch { }
            nomefiltrato = "MDE_" + id.ToString();
            DataRow rR = database1DataSet.Tables["AllenamentiEseguiti"].NewRow();
                    rR["nome"] = nomefiltrato;
                    rR["id_allenamento"] = id;
                    rR["nome_file"] = nomefile;
                    rR["id_utente"] = frmG.id_utente;
                    rR["nome_utente"] = frmG.username_utente;
                    rR["uploaded"] = "1";
                    try
                    {
                        // The row is added to the in-memory table first and then pushed to the
                        // database by aggiornaDB_all_eseguito. A failure in either step is
                        // swallowed and true is still returned.
                        database1DataSet.Tables["AllenamentiEseguiti"].Rows.Add(rR);
                        aggiornaDB_all_eseguito();
                    }
                    catch { }
            return true;
        }
        /// <summary>
        /// Returns true when the table adapter wrote the pending changes and false on any
        /// exception. Validate and EndEdit run first so that an edit still open in a bound control
        /// or in the binding source is part of the update.
        /// </summary>
        private bool aggiornaDB_all_eseguito()
        {
            this.Validate();
            try
            {
                allenamentiEseguitiBindingSource.EndEdit();
                allenamentiEseguitiTableAdapter.Update(this.database1DataSet);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true only when the detail reply has status "ok" and saveFile actually wrote the
        /// file. The nomefiltrato parameter hides the field of the same name.
        /// </summary>
        public bool download_allenamento_eseguito(string id, string nomefiltrato)
        {
            bool ck = false;
            //rischiesta ws - risposta json
            string urlGetAllenamento = frmG.urlMD + "/api/md/get_allenamento_eseguito/?id_allenamento=" + id;
            string allenamentoResult = HttpGet(urlGetAllenamento);
            if (allenamentoResult.Contains("\"status\":\"ok\""))
            {
                if (!saveFile(allenamentoResult, nomefiltrato)) return ck;
                ck = true;//di default lasciamo sempre sincronizzati i file sul sito
            }
            else
            {
                //errore
            }
            return ck;
        }
        /// <summary>
        /// Writes the workout in a fixed binary layout: BinaryWriter stores strings with a length
        /// prefix and int, uint and float values as 4 little-endian bytes each. The order and type
        /// of every write is the layout, so changing one write shifts all the fields after it. The
        /// file is written only when the first allenamento record has a name, is not flagged
        /// deleted, and at least one sample is present.
        /// </summary>
        public bool saveFile(string resultGet, string nomefiltrato)
        {
            //devo salvare il file in locale, in una cartella predefinita con nome: nomefiltrato.dat
            bool ret = false;
            //prendo nome e data dal ws
            ExecutedWorkoutDataResponse j = JsonConvert.DeserializeObject<ExecutedWorkoutDataResponse>(resultGet);
            if (j.data[0].nome != "" && j.data[0].nome != null && j.data[0].deleted != "1" && j.dati != null && j.dati.Count > 0)
            {
                // FileMode.Create replaces an existing file of the same name, so syncing the same
                // id again overwrites data\MDE_id.dat.
                BinaryWriter writer = new BinaryWriter(System.IO.File.Open(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\data\\" + nomefiltrato + ".dat", FileMode.Create));
                // An empty or null name is replaced by a single space, and the owner's field is
                // changed too, so the header always starts with a non-empty string.
                if (frmG.Nome == string.Empty || frmG.Nome == null) frmG.Nome = " ";
                writer.Write(frmG.Nome); //nome
                writer.Write(" "); //cognome
                writer.Write(frmG.Eta); //eta
                // The sample count written here tells how many fixed-size records follow.
                writer.Write(j.dati.Count); // BufDim
                int i;
                uint u;
                float f;
                // Each sample is 12 four-byte values: 8 parsed from the reply and 4 zeros, so 48
                // bytes. With 3 samples this block is 144 bytes. A value that does not parse is
                // written as 0.
                for (int scrf = 0; scrf < j.dati.Count; scrf++)
                {
                    if (!uint.TryParse(j.dati[scrf].potenza, out u)) u = 0;
                    writer.Write(u); //tPower
                    // float.TryParse uses the current culture, so whether "12.5" parses depends on
                    // the machine's decimal separator.
                    if (!float.TryParse(j.dati[scrf].velocita, out f)) f = 0;
                    writer.Write(f); //tSpeed
                    if (!uint.TryParse(j.dati[scrf].rpm, out u)) u = 0;
                    writer.Write(u); //tRpm
                    if (!int.TryParse(j.dati[scrf].heartrate, out i)) i = 0;
                    writer.Write(i); //tHR
                    if (!uint.TryParse(j.dati[scrf].media_potenza, out u)) u = 0;
                    writer.Write(u); //fPower
                    if (!float.TryParse(j.dati[scrf].media_velocita, out f)) f = 0;
                    writer.Write(f); //fSpeed
                    if (!uint.TryParse(j.dati[scrf].media_rpm, out u)) u = 0;
                    writer.Write(u); //fRpm
                    if (!int.TryParse(j.dati[scrf].media_heartrate, out i)) i = 0;
                    writer.Write(i); //fHR
                    writer.Write(0); //tDist
                    writer.Write(0); //fDist
                    writer.Write(0); //Range
                    writer.Write(0); //vDotFirst
                }
                // The trailer follows the samples. fileName is taken from the record's data field,
                // not from its nome.
                writer.Write(0); // idSensor
                writer.Write(0); // idType
                writer.Write(" "); // descPers
                writer.Write(j.data[0].data); // fileName
                // A second pass writes one int per sample from watt_protocollo, so this array has
                // the same length as the sample block.
                for (int scrf = 0; scrf < j.dati.Count; scrf++)
                {
                    if (!int.TryParse(j.dati[scrf].watt_protocollo, out i)) i = 0;
                    writer.Write(i); // XLength
                }
                // The surname is again replaced by a space when it is empty. These strings are
                // written in the same order on every run, and the caught exception only skips the
                // rest of this group.
                try
                {
                    if (frmG.Cognome == string.Empty || frmG.Cognome == null) frmG.Cognome = " ";
                    writer.Write(frmG.Cognome);
                    writer.Write(" "); // via S
                    writer.Write(" "); //cap
                    writer.Write(" "); //equipment
                    writer.Write(" "); //brand
                    writer.Write(" "); //location
                    writer.Write(" "); //number
                    writer.Write(" "); //unused
                    writer.Write(" "); //unused2
                    writer.Write("99"); //HRMaxPers
                }
                catch { }
                writer.Write(" "); //mCommercial
                writer.Write(" "); //mNazione
                writer.Write(" "); //sesso
                writer.Write(" "); //note
                writer.Write(" "); //idVel
                writer.Write(" "); //termoArea
                writer.Write(" "); //PeP
                writer.Write(" "); //unUsed3
                writer.Write(" "); //unUsed4
                writer.Write(" "); //unUsed5
                writer.Write(" "); //unUsed6
                // idOverLf repeats the sample count. The fixed values that follow (Hrmax 600 and
                // the zeros) are written the same way for every synced file.
                writer.Write(j.dati.Count); // idOverLf
                writer.Write(0); //spYpoint
                writer.Write(0); //spXpoint
                writer.Write(0); //hrDeph
                writer.Write(0); //spDeph
                writer.Write(0); // Skinfold
                writer.Write(600); // Hrmax
                // The loop runs from 0 through Count inclusive, so it writes Count+1 dash strings;
                // 3 samples give 4 dashes.
                for (int scrh = 0; scrh <= j.dati.Count; scrh++)
                {
                    writer.Write("-"); //hrLimit[xiLimit]; dati fissi
                }
                // Close flushes the writer and releases the file before true is returned.
                writer.Close();
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Returns the response body with surrounding whitespace trimmed, or the literal string
        /// "error" on any exception. Callers tell success from failure by looking for substrings in
        /// this text.
        /// </summary>
        public string HttpGet(string URI)
        {
            try
            {
                WebRequest req = WebRequest.Create(URI);
                WebResponse resp = req.GetResponse();
                StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
                return sr.ReadToEnd().Trim();
            }
            catch
            { return "error"; }
        }
        /// <summary>
        /// Sets opensaveLocale to -1 for the owner and asks the dialog to close.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            frmG.opensaveLocale = -1;
            chiudi = true;
        }

        /// <summary>
        /// Sets opensaveLocale to 0 for the owner and asks the dialog to close.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            frmG.opensaveLocale = 0;
            chiudi = true;
        }

        /// <summary>
        /// Closes only when a close was asked for and no download is running. The timer is stopped
        /// and disposed first so it cannot tick again during Close.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (chiudi && fDownloadCompleted)
            {
                timer1.Enabled = false;
                timer1.Dispose();
                this.Close();
            }
        }

        /// <summary>
        /// downloadF returns false only when starting the download throws. A file missing on the
        /// server is reported later by DownloadCompleted, which clears chiudi again.
        /// Double-clicking the header row gives RowIndex -1, and the resulting exception is shown
        /// by the catch.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (!downloadF(dataGridView1.Rows[e.RowIndex].Cells["NomeFileMyTest"].Value.ToString()))
                {
                    MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;//non chiudo la dialog
                }
                else
                {
                    chiudi = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as the test grid, reading the NomeFileCoachTest column.
        /// </summary>
        private void dataGridView2_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (!downloadF(dataGridView2.Rows[e.RowIndex].Cells["NomeFileCoachTest"].Value.ToString()))
                {
                    MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;//non chiudo la dialog
                }
                else
                {
                    chiudi = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow, reading the NomeFileCoachTraining column.
        /// </summary>
        private void dataGridView3_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (!downloadF(dataGridView3.Rows[e.RowIndex].Cells["NomeFileCoachTraining"].Value.ToString()))
                {
                    MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;//non chiudo la dialog
                }
                else
                {
                    chiudi = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow, reading the NomeFileMyTraining column.
        /// </summary>
        private void dataGridView4_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (!downloadF(dataGridView4.Rows[e.RowIndex].Cells["NomeFileMyTraining"].Value.ToString()))
                {
                    MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;//non chiudo la dialog
                }
                else
                {
                    chiudi = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show("File Error: " + er.Message.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Downloads the name saved by the last CellClick in any grid. An empty value gets a
        /// prompt, and the dialog stays open.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (downloadFile != null && downloadFile != string.Empty)
            {
                if (!downloadF(downloadFile))
                {
                    MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;//non chiudo la dialog
                }
                else
                {
                    chiudi = true;
                }
            }
            else
            {
                MessageBox.Show("Select a file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Starts an asynchronous download of urlMD + "/images/upload/" + the name into TEMP\TEMP
        /// under the executable's folder, replacing any earlier download. It returns true as soon
        /// as the request has started, so true does not mean the file exists.
        /// </summary>
        private bool downloadF(string nomefile)
        {
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
            progressBar1.Visible = true;
            // DoEvents repaints the form so the progress bar is visible before the download
            // begins.
            Application.DoEvents();
            // Cleared before the call so timer1 cannot close the dialog while this download is
            // running.
            fDownloadCompleted = false;
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Application.ExecutablePath)+"\\TEMP\\");
                Uri addr = new Uri(frmG.urlMD + "/images/upload/" + nomefile);
                webClient.DownloadFileAsync(addr, System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\TEMP\\TEMP");
                return true;

            }
            catch (Exception)
            {
                // The download never started, so the flag is reset to keep the dialog able to
                // close.
                fDownloadCompleted = true;
                return false;
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100.
            progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Marks the download as finished so timer1 may close the dialog. On an error or a cancel
        /// it clears chiudi so the dialog stays open.
        /// </summary>
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            progressBar1.Value = progressBar1.Maximum;
            Application.DoEvents();
            fDownloadCompleted = true;
            if (e.Error != null || e.Cancelled)
            {
                // chiudi is cleared before the modal message box. timer1 keeps ticking during the
                // box and would otherwise close the dialog behind it.
                chiudi = false;//non chiudo la dialog: il file non c'e'
                MessageBox.Show("File Not Found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
                MessageBox.Show("Download completed!");
            progressBar1.Visible = false;
            Application.DoEvents();
        }

        /// <summary>
        /// Saves the clicked row's file name for button4 and clears the selection in the other
        /// three grids, so only one grid ever shows a selected row.
        /// </summary>
        private void dataGridView2_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView2.Rows[dataGridView2.CurrentCell.RowIndex].Cells["NomeFileCoachTest"].Value != null)
            {
                downloadFile = dataGridView2.Rows[dataGridView2.CurrentCell.RowIndex].Cells["NomeFileCoachTest"].Value.ToString();
                label1.Text = downloadFile;
            }
            dataGridView1.ClearSelection();
            dataGridView3.ClearSelection();
            dataGridView4.ClearSelection();
        }

        /// <summary>
        /// Same selection logic for the personal test grid.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells["NomeFileMyTest"].Value != null)
            {
                downloadFile = dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells["NomeFileMyTest"].Value.ToString();
                label1.Text = downloadFile;
            }

            dataGridView2.ClearSelection();
            dataGridView3.ClearSelection();
            dataGridView4.ClearSelection();
        }

        /// <summary>
        /// Same selection logic for the coach training grid.
        /// </summary>
        private void dataGridView3_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView3.Rows[dataGridView3.CurrentCell.RowIndex].Cells["NomeFileCoachTraining"].Value != null)
            {
                downloadFile = dataGridView3.Rows[dataGridView3.CurrentCell.RowIndex].Cells["NomeFileCoachTraining"].Value.ToString();
                label1.Text = downloadFile;
            }
            dataGridView1.ClearSelection();
            dataGridView2.ClearSelection();
            dataGridView4.ClearSelection();
        }

        /// <summary>
        /// Same selection logic for the personal training grid.
        /// </summary>
        private void dataGridView4_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView4.Rows[dataGridView4.CurrentCell.RowIndex].Cells["NomeFileMyTraining"].Value != null)
            {
                downloadFile = dataGridView4.Rows[dataGridView4.CurrentCell.RowIndex].Cells["NomeFileMyTraining"].Value.ToString();
                label1.Text = downloadFile;
            }

            dataGridView1.ClearSelection();
            dataGridView2.ClearSelection();
            dataGridView3.ClearSelection();
        }

        /// <summary>
        /// Removes the first-row selection the grids make on their own, so no file looks chosen
        /// while downloadFile is still empty.
        /// </summary>
        private void FormOpenSaveFileALL_Shown(object sender, EventArgs e)
        {
            dataGridView1.ClearSelection();
            dataGridView2.ClearSelection();
            dataGridView3.ClearSelection();
            dataGridView4.ClearSelection();
        }

        /// <summary>
        /// ClearBeforeFill is set, so this replaces the table contents with the local
        /// AllenamentiEseguiti rows that dataGridView5 shows through its binding source.
        /// </summary>
        private void FormOpenSaveFileALL_Load(object sender, EventArgs e)
        {
            this.allenamentiEseguitiTableAdapter.Fill(this.database1DataSet.AllenamentiEseguiti);
        }

        /// <summary>
        /// Finds the owner's row with the same nome_file and id_allenamento and passes its nome1,
        /// for example "MDE_42", back through file_selezionato_eseguito with opensaveLocale 1. The
        /// dialog closes even when nothing matched, and opensaveLocale is then left as it was. Rows
        /// with null cells throw and are skipped by the catch.
        /// </summary>
        private void dGV_eseguiti_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            for (int i = 0; i < frmG.dGV.Rows.Count; i++)
            {
                try
                {
                    if (dGV_eseguiti.Rows[dGV_eseguiti.CurrentCell.RowIndex].Cells["nome_file"].Value.ToString() == frmG.dGV.Rows[i].Cells["nome_file"].Value.ToString()
                        && dGV_eseguiti.Rows[dGV_eseguiti.CurrentCell.RowIndex].Cells["id_allenamento"].Value.ToString() == frmG.dGV.Rows[i].Cells["id_allenamento"].Value.ToString())
                    {
                        frmG.file_selezionato_eseguito = frmG.dGV.Rows[i].Cells["nome1"].Value.ToString();
                        frmG.opensaveLocale = 1;
                        break;
                    }
                }
                catch (Exception) { }
            }
            chiudi = true;
        }

        private void timerSync_Tick(object sender, EventArgs e)
        {
            // Disabled first so the sync runs only once per dialog.
            timerSync.Enabled = false;
            
            // Without a user id there is nothing to sync, so the dialog closes with opensaveLocale
            // 0.
            if (frmG.id_utente == "" || frmG.id_utente == null)
            {
                frmG.opensaveLocale = 0;
                chiudi = true;
            }
            else
            {
                // When syncAuto is not 1, both the sync and the list rebuild are skipped, so
                // dGV_eseguiti stays empty.
                if (frmG.syncAuto == 1)
                {


                    progressBar1.Visible = true;
                    sincronizza();//eseguo solo la prima volta altrimenti carica la mia pagina ogni F9!!! :-(

                    int rowdGV_eseguiti = -1;
                    // The list is rebuilt from the owner's grid after the sync, so it also shows
                    // rows added by earlier syncs. Only rows whose nome_utente equals the current
                    // username are shown.
                    dGV_eseguiti.Rows.Clear();
                    for (int i = 0; i < frmG.dGV.Rows.Count; i++)
                    {
                        if (frmG.dGV.Rows[i].Cells["nome_utente"].Value != null)
                        {
                            if (frmG.dGV.Rows[i].Cells["nome_utente"].Value.ToString() == frmG.username_utente)
                            {
                                dGV_eseguiti.Rows.Add();
                                rowdGV_eseguiti++;
                                dGV_eseguiti.Rows[rowdGV_eseguiti].Cells["nome_file"].Value = frmG.dGV.Rows[i].Cells["nome_file"].Value.ToString();
                                dGV_eseguiti.Rows[rowdGV_eseguiti].Cells["id_allenamento"].Value = frmG.dGV.Rows[i].Cells["id_allenamento"].Value.ToString();
                            }
                        }
                    }
                    progressBar1.Visible = false;
                }
            }
        }

        /// <summary>
        /// Reacts only to clicks on the Delete button column in a data row. It removes the first
        /// owner row with the same nome_file from both grids, after asking the site to delete that
        /// workout.
        /// </summary>
        private void dGV_eseguiti_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dV_temp = (DataGridView)sender;
            if (dV_temp.Columns[e.ColumnIndex] is DataGridViewButtonColumn && e.RowIndex >= 0)
            {
                foreach (DataGridViewRow dgvRow in frmG.dGV.Rows)
                {
                    if (dgvRow.Cells["nome_file"].Value != null && dGV_eseguiti.Rows[e.RowIndex].Cells["nome_file"].Value != null)
                    {
                        if (dgvRow.Cells["nome_file"].Value.ToString() == dGV_eseguiti.Rows[e.RowIndex].Cells["nome_file"].Value.ToString())
                        {
                            #region cancellazione file in secondo piano
                            try
                            {
                                // Credentials are copied into eradll and a fresh auth cookie is
                                // requested. When the reply lacks status "ok", cookie_all keeps
                                // whatever value it held before.
                                eradll.AccountUser = frmG.username_utente;
                                eradll.AccountPassword = frmG.password_utente;
                                string url1 = eradll.urlMD + "/api/user/generate_auth_cookie/?username=" + eradll.AccountUser + "&password=" + eradll.AccountPassword;
                                string result1 = eradll.HttpGet(url1);
                                if (result1.Contains("\"status\":\"ok\""))
                                {
                                    eradll.UtenteLogin uel = JsonConvert.DeserializeObject<eradll.UtenteLogin>(result1);
                                    eradll.cookie_all = (string)JObject.Parse(result1)["cookie"];
                                    eradll.id_utente = uel.user.id;
                                }
                                // Any network failure in this region is caught, and the local rows
                                // below are removed whether or not the site call succeeded.
                                string urlCancMet = frmG.urlMD + "/api/md/cancella_allenamento_eseguito/?id_allenamento=" + dgvRow.Cells["id_allenamento"].Value.ToString() + "&auth_cookie=" + eradll.cookie_all;
                                HttpGet(urlCancMet);
                            }
                            catch
                            {
                                //no connessione
                            }
                            #endregion
                            // The owner's row is removed before the list row, and the grid is then
                            // saved. The break is needed because the foreach would fail to
                            // continue after its collection has changed.
                            frmG.dGV.Rows.RemoveAt(dgvRow.Index);
                            dGV_eseguiti.Rows.RemoveAt(e.RowIndex);
                            frmG.backup_datagrid(frmG.dGV);
                            break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Disposes the timers and binding sources held in components before the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and binds the handlers. timer1 is enabled here with a 50 ms interval,
        /// so close polling starts at once, while timerSync starts disabled until the constructor
        /// enables it. Handlers look up columns by name, so renaming a column such as nome_file or
        /// id_allenamento changes the cell lookups elsewhere in this file.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle9 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle10 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOpenSaveFileALL));
            this.dataGridView1 = new DataGridView();
            this.NomeFileMyTest = new DataGridViewTextBoxColumn();
            this.DataMyTest = new DataGridViewTextBoxColumn();
            this.timer1 = new Timer(this.components);
            this.panel1 = new Panel();
            this.dataGridView5 = new DataGridView();
            this.idallenamentoDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.nomefileDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.idutenteDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.nomeutenteDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.uploadedDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.nomeDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.allenamentiEseguitiBindingSource = new BindingSource(this.components);
            this.database1DataSet = new Database1DataSet();
            this.dGV_eseguiti = new DataGridView();
            this.progressBar1 = new ProgressBar();
            this.label1 = new Label();
            this.dataGridView4 = new DataGridView();
            this.NomeFileMyTraining = new DataGridViewTextBoxColumn();
            this.DataMyTraining = new DataGridViewTextBoxColumn();
            this.dataGridView3 = new DataGridView();
            this.NomeFileCoachTraining = new DataGridViewTextBoxColumn();
            this.DataCoachTraining = new DataGridViewTextBoxColumn();
            this.dataGridView2 = new DataGridView();
            this.NomeFileCoachTest = new DataGridViewTextBoxColumn();
            this.DataCoachTest = new DataGridViewTextBoxColumn();
            this.button4 = new Button();
            this.button3 = new Button();
            this.button2 = new Button();
            this.button1 = new Button();
            this.allenamentiEseguitiBindingSource1 = new BindingSource(this.components);
            this.allenamentiEseguitiTableAdapter = new Database1DataSetTableAdapters.AllenamentiEseguitiTableAdapter();
            this.timerSync = new Timer(this.components);
            this.nome_file = new DataGridViewTextBoxColumn();
            this.id_allenamento = new DataGridViewTextBoxColumn();
            this.Delete = new DataGridViewButtonColumn();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView5)).BeginInit();
            ((ISupportInitialize)(this.allenamentiEseguitiBindingSource)).BeginInit();
            ((ISupportInitialize)(this.database1DataSet)).BeginInit();
            ((ISupportInitialize)(this.dGV_eseguiti)).BeginInit();
            ((ISupportInitialize)(this.dataGridView4)).BeginInit();
            ((ISupportInitialize)(this.dataGridView3)).BeginInit();
            ((ISupportInitialize)(this.dataGridView2)).BeginInit();
            ((ISupportInitialize)(this.allenamentiEseguitiBindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = Color.White;
            this.dataGridView1.BorderStyle = BorderStyle.None;
            this.dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
            this.dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.NomeFileMyTest,
            this.DataMyTest});
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("Tahoma", 10F);
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView1.GridColor = Color.White;
            this.dataGridView1.Location = new Point(467, 207);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView1.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new Size(456, 198);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            // 
            // NomeFileMyTest
            // 
            this.NomeFileMyTest.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NomeFileMyTest.HeaderText = "TEST - My Files";
            this.NomeFileMyTest.Name = "NomeFileMyTest";
            this.NomeFileMyTest.ReadOnly = true;
            this.NomeFileMyTest.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // DataMyTest
            // 
            this.DataMyTest.HeaderText = "Data";
            this.DataMyTest.Name = "DataMyTest";
            this.DataMyTest.ReadOnly = true;
            this.DataMyTest.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.DataMyTest.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 50;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Black;
            this.panel1.Controls.Add(this.dataGridView5);
            this.panel1.Controls.Add(this.dGV_eseguiti);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.dataGridView4);
            this.panel1.Controls.Add(this.dataGridView3);
            this.panel1.Controls.Add(this.dataGridView2);
            this.panel1.Controls.Add(this.button4);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.dataGridView1);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Location = new Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(926, 505);
            this.panel1.TabIndex = 26;
            // 
            // dataGridView5
            // 
            this.dataGridView5.AutoGenerateColumns = false;
            this.dataGridView5.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView5.Columns.AddRange(new DataGridViewColumn[] {
            this.idallenamentoDataGridViewTextBoxColumn,
            this.nomefileDataGridViewTextBoxColumn,
            this.idutenteDataGridViewTextBoxColumn,
            this.nomeutenteDataGridViewTextBoxColumn,
            this.uploadedDataGridViewTextBoxColumn,
            this.nomeDataGridViewTextBoxColumn});
            this.dataGridView5.DataSource = this.allenamentiEseguitiBindingSource;
            this.dataGridView5.Location = new Point(467, 413);
            this.dataGridView5.Name = "dataGridView5";
            this.dataGridView5.Size = new Size(452, 85);
            this.dataGridView5.TabIndex = 35;
            // 
            // idallenamentoDataGridViewTextBoxColumn
            // 
            this.idallenamentoDataGridViewTextBoxColumn.DataPropertyName = "id_allenamento";
            this.idallenamentoDataGridViewTextBoxColumn.HeaderText = "id_allenamento";
            this.idallenamentoDataGridViewTextBoxColumn.Name = "idallenamentoDataGridViewTextBoxColumn";
            // 
            // nomefileDataGridViewTextBoxColumn
            // 
            this.nomefileDataGridViewTextBoxColumn.DataPropertyName = "nome_file";
            this.nomefileDataGridViewTextBoxColumn.HeaderText = "nome_file";
            this.nomefileDataGridViewTextBoxColumn.Name = "nomefileDataGridViewTextBoxColumn";
            // 
            // idutenteDataGridViewTextBoxColumn
            // 
            this.idutenteDataGridViewTextBoxColumn.DataPropertyName = "id_utente";
            this.idutenteDataGridViewTextBoxColumn.HeaderText = "id_utente";
            this.idutenteDataGridViewTextBoxColumn.Name = "idutenteDataGridViewTextBoxColumn";
            // 
            // nomeutenteDataGridViewTextBoxColumn
            // 
            this.nomeutenteDataGridViewTextBoxColumn.DataPropertyName = "nome_utente";
            this.nomeutenteDataGridViewTextBoxColumn.HeaderText = "nome_utente";
            this.nomeutenteDataGridViewTextBoxColumn.Name = "nomeutenteDataGridViewTextBoxColumn";
            // 
            // uploadedDataGridViewTextBoxColumn
            // 
            this.uploadedDataGridViewTextBoxColumn.DataPropertyName = "uploaded";
            this.uploadedDataGridViewTextBoxColumn.HeaderText = "uploaded";
            this.uploadedDataGridViewTextBoxColumn.Name = "uploadedDataGridViewTextBoxColumn";
            // 
            // nomeDataGridViewTextBoxColumn
            // 
            this.nomeDataGridViewTextBoxColumn.DataPropertyName = "nome";
            this.nomeDataGridViewTextBoxColumn.HeaderText = "nome";
            this.nomeDataGridViewTextBoxColumn.Name = "nomeDataGridViewTextBoxColumn";
            // 
            // allenamentiEseguitiBindingSource
            // 
            this.allenamentiEseguitiBindingSource.DataMember = "AllenamentiEseguiti";
            this.allenamentiEseguitiBindingSource.DataSource = this.database1DataSet;
            // 
            // database1DataSet
            // 
            this.database1DataSet.DataSetName = "Database1DataSet";
            this.database1DataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
            // 
            // dGV_eseguiti
            // 
            this.dGV_eseguiti.AllowUserToAddRows = false;
            this.dGV_eseguiti.AllowUserToDeleteRows = false;
            this.dGV_eseguiti.BackgroundColor = Color.White;
            this.dGV_eseguiti.BorderStyle = BorderStyle.None;
            this.dGV_eseguiti.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
            this.dGV_eseguiti.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = SystemColors.Control;
            dataGridViewCellStyle3.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            this.dGV_eseguiti.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dGV_eseguiti.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dGV_eseguiti.Columns.AddRange(new DataGridViewColumn[] {
            this.nome_file,
            this.id_allenamento,
            this.Delete});
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = SystemColors.Window;
            dataGridViewCellStyle4.Font = new Font("Tahoma", 10F);
            dataGridViewCellStyle4.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle4.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = DataGridViewTriState.False;
            this.dGV_eseguiti.DefaultCellStyle = dataGridViewCellStyle4;
            this.dGV_eseguiti.GridColor = Color.White;
            this.dGV_eseguiti.Location = new Point(3, 2);
            this.dGV_eseguiti.MultiSelect = false;
            this.dGV_eseguiti.Name = "dGV_eseguiti";
            this.dGV_eseguiti.ReadOnly = true;
            this.dGV_eseguiti.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dGV_eseguiti.RowHeadersVisible = false;
            this.dGV_eseguiti.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dGV_eseguiti.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dGV_eseguiti.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dGV_eseguiti.Size = new Size(456, 403);
            this.dGV_eseguiti.TabIndex = 34;
            this.dGV_eseguiti.CellContentClick += new DataGridViewCellEventHandler(this.dGV_eseguiti_CellContentClick);
            this.dGV_eseguiti.CellDoubleClick += new DataGridViewCellEventHandler(this.dGV_eseguiti_CellDoubleClick);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(3, 409);
            this.progressBar1.MarqueeAnimationSpeed = 50;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(456, 23);
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 33;
            this.progressBar1.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(161, 462);
            this.label1.Name = "label1";
            this.label1.Size = new Size(42, 16);
            this.label1.TabIndex = 31;
            this.label1.Text = "label1";
            this.label1.Visible = false;
            // 
            // dataGridView4
            // 
            this.dataGridView4.AllowUserToAddRows = false;
            this.dataGridView4.AllowUserToDeleteRows = false;
            this.dataGridView4.BackgroundColor = Color.White;
            this.dataGridView4.BorderStyle = BorderStyle.None;
            this.dataGridView4.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
            this.dataGridView4.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = SystemColors.Control;
            dataGridViewCellStyle5.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = DataGridViewTriState.True;
            this.dataGridView4.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.dataGridView4.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView4.Columns.AddRange(new DataGridViewColumn[] {
            this.NomeFileMyTraining,
            this.DataMyTraining});
            dataGridViewCellStyle6.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = SystemColors.Window;
            dataGridViewCellStyle6.Font = new Font("Tahoma", 10F);
            dataGridViewCellStyle6.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle6.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = DataGridViewTriState.False;
            this.dataGridView4.DefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridView4.GridColor = Color.White;
            this.dataGridView4.Location = new Point(3, 207);
            this.dataGridView4.MultiSelect = false;
            this.dataGridView4.Name = "dataGridView4";
            this.dataGridView4.ReadOnly = true;
            this.dataGridView4.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dataGridView4.RowHeadersVisible = false;
            this.dataGridView4.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView4.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dataGridView4.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView4.Size = new Size(456, 198);
            this.dataGridView4.TabIndex = 30;
            this.dataGridView4.CellClick += new DataGridViewCellEventHandler(this.dataGridView4_CellClick);
            this.dataGridView4.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView4_CellDoubleClick);
            // 
            // NomeFileMyTraining
            // 
            this.NomeFileMyTraining.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NomeFileMyTraining.HeaderText = "TRAINING - My Files";
            this.NomeFileMyTraining.Name = "NomeFileMyTraining";
            this.NomeFileMyTraining.ReadOnly = true;
            this.NomeFileMyTraining.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // DataMyTraining
            // 
            this.DataMyTraining.HeaderText = "Data";
            this.DataMyTraining.Name = "DataMyTraining";
            this.DataMyTraining.ReadOnly = true;
            this.DataMyTraining.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.DataMyTraining.Visible = false;
            // 
            // dataGridView3
            // 
            this.dataGridView3.AllowUserToAddRows = false;
            this.dataGridView3.AllowUserToDeleteRows = false;
            this.dataGridView3.BackgroundColor = Color.White;
            this.dataGridView3.BorderStyle = BorderStyle.None;
            this.dataGridView3.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
            this.dataGridView3.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle7.BackColor = SystemColors.Control;
            dataGridViewCellStyle7.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle7.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle7.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle7.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle7.WrapMode = DataGridViewTriState.True;
            this.dataGridView3.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle7;
            this.dataGridView3.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView3.Columns.AddRange(new DataGridViewColumn[] {
            this.NomeFileCoachTraining,
            this.DataCoachTraining});
            dataGridViewCellStyle8.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle8.BackColor = SystemColors.Window;
            dataGridViewCellStyle8.Font = new Font("Tahoma", 10F);
            dataGridViewCellStyle8.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle8.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle8.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle8.WrapMode = DataGridViewTriState.False;
            this.dataGridView3.DefaultCellStyle = dataGridViewCellStyle8;
            this.dataGridView3.GridColor = Color.White;
            this.dataGridView3.Location = new Point(3, 3);
            this.dataGridView3.MultiSelect = false;
            this.dataGridView3.Name = "dataGridView3";
            this.dataGridView3.ReadOnly = true;
            this.dataGridView3.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dataGridView3.RowHeadersVisible = false;
            this.dataGridView3.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView3.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dataGridView3.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView3.Size = new Size(456, 198);
            this.dataGridView3.TabIndex = 29;
            this.dataGridView3.CellClick += new DataGridViewCellEventHandler(this.dataGridView3_CellClick);
            this.dataGridView3.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView3_CellDoubleClick);
            // 
            // NomeFileCoachTraining
            // 
            this.NomeFileCoachTraining.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NomeFileCoachTraining.HeaderText = "TRAINING - Coach Files";
            this.NomeFileCoachTraining.Name = "NomeFileCoachTraining";
            this.NomeFileCoachTraining.ReadOnly = true;
            this.NomeFileCoachTraining.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // DataCoachTraining
            // 
            this.DataCoachTraining.HeaderText = "Data";
            this.DataCoachTraining.Name = "DataCoachTraining";
            this.DataCoachTraining.ReadOnly = true;
            this.DataCoachTraining.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.DataCoachTraining.Visible = false;
            // 
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.AllowUserToDeleteRows = false;
            this.dataGridView2.BackgroundColor = Color.White;
            this.dataGridView2.BorderStyle = BorderStyle.None;
            this.dataGridView2.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
            this.dataGridView2.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle9.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle9.BackColor = SystemColors.Control;
            dataGridViewCellStyle9.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle9.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle9.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle9.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle9.WrapMode = DataGridViewTriState.True;
            this.dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle9;
            this.dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] {
            this.NomeFileCoachTest,
            this.DataCoachTest});
            dataGridViewCellStyle10.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle10.BackColor = SystemColors.Window;
            dataGridViewCellStyle10.Font = new Font("Tahoma", 10F);
            dataGridViewCellStyle10.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle10.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle10.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle10.WrapMode = DataGridViewTriState.False;
            this.dataGridView2.DefaultCellStyle = dataGridViewCellStyle10;
            this.dataGridView2.GridColor = Color.White;
            this.dataGridView2.Location = new Point(467, 3);
            this.dataGridView2.MultiSelect = false;
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.ReadOnly = true;
            this.dataGridView2.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.dataGridView2.RowHeadersVisible = false;
            this.dataGridView2.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView2.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView2.Size = new Size(456, 198);
            this.dataGridView2.TabIndex = 28;
            this.dataGridView2.CellClick += new DataGridViewCellEventHandler(this.dataGridView2_CellClick);
            this.dataGridView2.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView2_CellDoubleClick);
            // 
            // NomeFileCoachTest
            // 
            this.NomeFileCoachTest.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.NomeFileCoachTest.HeaderText = "TEST - Coach Files";
            this.NomeFileCoachTest.Name = "NomeFileCoachTest";
            this.NomeFileCoachTest.ReadOnly = true;
            this.NomeFileCoachTest.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // DataCoachTest
            // 
            this.DataCoachTest.HeaderText = "Data";
            this.DataCoachTest.Name = "DataCoachTest";
            this.DataCoachTest.ReadOnly = true;
            this.DataCoachTest.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.DataCoachTest.Visible = false;
            // 
            // button4
            // 
            this.button4.BackgroundImage = ((Image)(resources.GetObject("button4.BackgroundImage")));
            this.button4.BackgroundImageLayout = ImageLayout.Stretch;
            this.button4.FlatAppearance.MouseOverBackColor = Color.Red;
            this.button4.FlatStyle = FlatStyle.Flat;
            this.button4.Location = new Point(77, 438);
            this.button4.Name = "button4";
            this.button4.Size = new Size(64, 64);
            this.button4.TabIndex = 27;
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // button3
            // 
            this.button3.BackgroundImage = ((Image)(resources.GetObject("button3.BackgroundImage")));
            this.button3.BackgroundImageLayout = ImageLayout.Stretch;
            this.button3.FlatAppearance.MouseOverBackColor = Color.Red;
            this.button3.FlatStyle = FlatStyle.Flat;
            this.button3.Location = new Point(77, 438);
            this.button3.Name = "button3";
            this.button3.Size = new Size(64, 64);
            this.button3.TabIndex = 26;
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.BackgroundImage = ((Image)(resources.GetObject("button2.BackgroundImage")));
            this.button2.BackgroundImageLayout = ImageLayout.Stretch;
            this.button2.FlatAppearance.MouseOverBackColor = Color.Red;
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Location = new Point(7, 438);
            this.button2.Name = "button2";
            this.button2.Size = new Size(64, 64);
            this.button2.TabIndex = 25;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.BackgroundImage = ((Image)(resources.GetObject("button1.BackgroundImage")));
            this.button1.BackgroundImageLayout = ImageLayout.Stretch;
            this.button1.FlatAppearance.MouseOverBackColor = Color.Red;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Location = new Point(390, 438);
            this.button1.Name = "button1";
            this.button1.Size = new Size(64, 64);
            this.button1.TabIndex = 24;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // allenamentiEseguitiBindingSource1
            // 
            this.allenamentiEseguitiBindingSource1.DataMember = "AllenamentiEseguiti";
            this.allenamentiEseguitiBindingSource1.DataSource = this.database1DataSet;
            // 
            // allenamentiEseguitiTableAdapter
            // 
            this.allenamentiEseguitiTableAdapter.ClearBeforeFill = true;
            // 
            // timerSync
            // 
            this.timerSync.Tick += new EventHandler(this.timerSync_Tick);
            // 
            // nome_file
            // 
            this.nome_file.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.nome_file.HeaderText = "TRAINING - Files";
            this.nome_file.Name = "nome_file";
            this.nome_file.ReadOnly = true;
            // 
            // id_allenamento
            // 
            this.id_allenamento.HeaderText = "id_allenamento";
            this.id_allenamento.Name = "id_allenamento";
            this.id_allenamento.ReadOnly = true;
            this.id_allenamento.Visible = false;
            // 
            // Delete
            // 
            this.Delete.HeaderText = "Delete";
            this.Delete.Name = "Delete";
            this.Delete.ReadOnly = true;
            this.Delete.Resizable = DataGridViewTriState.True;
            this.Delete.SortMode = DataGridViewColumnSortMode.Automatic;
            this.Delete.Text = "Delete";
            this.Delete.UseColumnTextForButtonValue = true;
            // 
            // FormOpenSaveFileALL
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(936, 515);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOpenSaveFileALL";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Open File";
            this.Load += new EventHandler(this.FormOpenSaveFileALL_Load);
            this.Shown += new EventHandler(this.FormOpenSaveFileALL_Shown);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)(this.dataGridView5)).EndInit();
            ((ISupportInitialize)(this.allenamentiEseguitiBindingSource)).EndInit();
            ((ISupportInitialize)(this.database1DataSet)).EndInit();
            ((ISupportInitialize)(this.dGV_eseguiti)).EndInit();
            ((ISupportInitialize)(this.dataGridView4)).EndInit();
            ((ISupportInitialize)(this.dataGridView3)).EndInit();
            ((ISupportInitialize)(this.dataGridView2)).EndInit();
            ((ISupportInitialize)(this.allenamentiEseguitiBindingSource1)).EndInit();
            this.ResumeLayout(false);
        }

        #region siti
        /// <summary>
        /// Reply to the executed-workouts list request. The raw text is checked for status "ok"
        /// before it is deserialized into this type.
        /// </summary>
        public class ExecutedWorkoutListResponse
        {
            /// <summary>
            /// sincronizza compares this value with "ok" before walking the list.
            /// </summary>
            [JsonProperty(PropertyName = "status")]
            public string success { get; set; }
            [JsonProperty(PropertyName = "allenamenti")]
            public List<Record2> data { get; set; }
        }
        /// <summary>
        /// One executed workout in the list. Every field arrives as a string, and deleted and
        /// expired use "1" as their set value.
        /// </summary>
        public class Record2
        {
            //allenamenti:[{id,nome,data,id_allenamento_originale,tipo,deleted,expired}]
            [JsonProperty(PropertyName = "id")]
            public string ID { get; set; }
            [JsonProperty(PropertyName = "nome")]
            public string nome { get; set; }
            [JsonProperty(PropertyName = "data")]
            public string data { get; set; }
            [JsonProperty(PropertyName = "id_allenamento_originale")]
            public string id_allenamento_originale { get; set; }
            [JsonProperty(PropertyName = "tipo")]
            public string tipo { get; set; }
            [JsonProperty(PropertyName = "deleted")]
            public string deleted { get; set; }
            [JsonProperty(PropertyName = "expired")]
            public string expired { get; set; }
        }
        /// <summary>
        /// Reply to the single-workout request. Only the first allenamento entry and the dati
        /// samples are read by saveFile.
        /// </summary>
        public class ExecutedWorkoutDataResponse
        {
            [JsonProperty(PropertyName = "status")]
            public string success { get; set; }
            [JsonProperty(PropertyName = "allenamento")]
            public List<Record3> data { get; set; }
            /// <summary>
            /// One entry per sample. The number of entries sets the sample count and the length of
            /// every per-sample block in the .dat file.
            /// </summary>
            [JsonProperty(PropertyName = "dati")]
            public List<Record4> dati { get; set; }
        }
        /// <summary>
        /// Workout header. Only nome, data and deleted are read in this form; data is written into
        /// the fileName slot.
        /// </summary>
        public class Record3
        {
            //"allenamento":[{id,nome,id_allenamento_originale,data,primo_punto,punto_soglia,punto_inizio_recupero_cuore,punto_fine_recupero_cuore,soglia_recupero,tipo_soglia,valore_soglia_recupero_percentuale,durata_max_recupero,note_atleta,note_test,licenza,deleted},
            [JsonProperty(PropertyName = "id")]
            public string ID { get; set; }
            [JsonProperty(PropertyName = "nome")]
            public string nome { get; set; }
            [JsonProperty(PropertyName = "id_allenamento_originale")]
            public string id_allenamento_originale { get; set; }
            [JsonProperty(PropertyName = "data")]
            public string data { get; set; }
            [JsonProperty(PropertyName = "primo_punto")]
            public string primo_punto { get; set; }
            [JsonProperty(PropertyName = "punto_soglia")]
            public string punto_soglia { get; set; }
            [JsonProperty(PropertyName = "punto_inizio_recupero_cuore")]
            public string punto_inizio_recupero_cuore { get; set; }
            [JsonProperty(PropertyName = "punto_fine_recupero_cuore")]
            public string punto_fine_recupero_cuore { get; set; }
            [JsonProperty(PropertyName = "soglia_recupero")]
            public string soglia_recupero { get; set; }
            [JsonProperty(PropertyName = "tipo_soglia")]
            public string tipo_soglia { get; set; }
            [JsonProperty(PropertyName = "valore_soglia_recupero_percentuale")]
            public string valore_soglia_recupero_percentuale { get; set; }
            [JsonProperty(PropertyName = "durata_max_recupero")]
            public string durata_max_recupero { get; set; }
            [JsonProperty(PropertyName = "note_atleta")]
            public string note_atleta { get; set; }
            [JsonProperty(PropertyName = "note_test")]
            public string note_test { get; set; }
            [JsonProperty(PropertyName = "licenza")]
            public string licenza { get; set; }
            [JsonProperty(PropertyName = "deleted")]
            public string deleted { get; set; }
        }
        /// <summary>
        /// One sample of the workout. The numeric values arrive as strings and are parsed in
        /// saveFile, where any value that does not parse becomes 0.
        /// </summary>
        public class Record4
        {
            //,"dati":[{potenza,velocita,rpm,heartrate,media_potenza,media_velocita,media_rpm,media_heartrate,tipo_protocollo,watt_protocollo}]}
            [JsonProperty(PropertyName = "potenza")]
            public string potenza { get; set; }
            [JsonProperty(PropertyName = "velocita")]
            public string velocita { get; set; }
            [JsonProperty(PropertyName = "rpm")]
            public string rpm { get; set; }
            [JsonProperty(PropertyName = "heartrate")]
            public string heartrate { get; set; }
            [JsonProperty(PropertyName = "media_potenza")]
            public string media_potenza { get; set; }
            [JsonProperty(PropertyName = "media_velocita")]
            public string media_velocita { get; set; }
            [JsonProperty(PropertyName = "media_rpm")]
            public string media_rpm { get; set; }
            [JsonProperty(PropertyName = "media_heartrate")]
            public string media_heartrate { get; set; }
            [JsonProperty(PropertyName = "tipo_protocollo")]
            public string tipo_protocollo { get; set; }
            /// <summary>
            /// Written as the per-sample XLength int in the second pass of saveFile.
            /// </summary>
            [JsonProperty(PropertyName = "watt_protocollo")]
            public string watt_protocollo { get; set; }
        }
        #endregion
    }
}
