/*
 * Uploads a finished session to a remote service, records executed sessions in a grid or a local
 * table, and saves sessions as a binary file or CSV. It also runs the background loops that smooth
 * live readings and stream samples over a named pipe. uploadF_new first obtains an auth cookie
 * with a GET, then builds the payload from dAll and posts it as JSON. uploadF starts an
 * asynchronous file POST whose progress and completion handlers update progressBar1 and panel5.
 * The samples in dAll, indexed 0 to countA inclusive, are shared by saving, CSV export, upload and
 * pipe streaming, and the pipe loop tracks what it has sent in index. backgroundWorker1_DoWork
 * ticks every 500 ms until end_bgW1 is set, filling the label strings and calling
 * campionaturaDati.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Media;
using System.Windows.Forms.DataVisualization.Charting;
using System.Net.Sockets;
using InTheHand.Net;
using System.IO;
using System.Windows.Forms.VisualStyles;
using System.IO.Pipes;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json.Linq;
using QUARIRIX;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Xml;

using TestEra;

using System.Security.Cryptography;
using System.Linq;

using System.Resources;



using System.IO.IsolatedStorage;

using System.Collections.Specialized;
using System.Management;
using System.Timers;
using Timer = System.Windows.Forms.Timer;




namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        private bool uploadF_new(uint nPC, string nome_allenamento, string new_user_data)
        {
            // dataxsito is a field, so this value is also what insert_allenamento_eseguito_in_dgv
            // later writes into the grid's data column; calling that method first would store an
            // older value.
            dataxsito = data_x_sito(DateTime.Now);

            string url = eradll.urlMD + "/api/md/post_allenamento_eseguito";
            // The JSON endpoint is the one the payload is finally posted to.
            string url_json = eradll.urlMD + "/api/md/post_allenamento_eseguito_json";
            // Null credentials become empty strings, so the request is still built.
            // EscapeDataString keeps characters such as & or = in a password from splitting the
            // query string.
            string req1 = eradll.urlMD + "/api/user/generate_auth_cookie/?username=" + Uri.EscapeDataString(eradll.AccountUser ?? string.Empty) + "&password=" + Uri.EscapeDataString(eradll.AccountPassword ?? string.Empty);
            string answer;

            answer = eradll.HttpGet(req1);
            // Login success is found by a plain substring match on the compact JSON text. Any
            // other reply makes the method return false before any payload is built, and
            // eradll.cookie_all keeps its previous value.
            if (answer.Contains("\"status\":\"ok\""))
            {
                JObject jo = JObject.Parse(answer);
                // The cookie is stored in the shared eradll.cookie_all and sent with the payloads
                // below.
                eradll.cookie_all = (string)jo["cookie"];
            }
            else
            {
                return false;
            }

            var postVariables = new NameValueCollection();

            var postData2 = new Dictionary<string, object>();

            // Each array has one slot per sample and feeds the JSON payload. nPC must not exceed
            // the number of entries in dAll, or dAll[i] in the loop below throws.
            uint[] potenza_vett = new uint[nPC];
            float[] velocita_vett = new float[nPC];
            uint[] rpm_vett = new uint[nPC];
            int[] heartrate_vett = new int[nPC];
            uint[] media_potenza_vett = new uint[nPC];
            float[] media_velocita_vett = new float[nPC];
            uint[] media_rpm_vett = new uint[nPC];
            int[] media_heartrate_vett = new int[nPC];

            
            string[] tipo_protocollo_vett = new string[nPC];
            string[] watt_protocollo_vett = new string[nPC];
            // Entries are nullable because they are copied straight from each sample's delta_rpm.
            Nullable<int>[] delta_rpm_vett = new Nullable<int>[nPC];





            using (var client = new WebClient())
            {

                // Pumps pending window messages so the form keeps repainting while the payload is
                // built on the calling thread.
                Application.DoEvents();

                var postData = new NameValueCollection();

                var postVariables2 = new NameValueCollection();


                postData.Add("auth_cookie", eradll.cookie_all.ToString());

                string new_data = DateTime.Now.ToShortDateString().Replace("/", "_") + "_" + DateTime.Now.ToLongTimeString().Replace(".", "_");

                postData.Add("nome", nome_allenamento);
                postData.Add("id_utente", eradll.id_utente);
                // An id_all that is null, empty, "-" or "0" counts as absent, and "1" is sent in
                // its place.
                if(eradll.id_all != null && eradll.id_all != "" && eradll.id_all != "-" && eradll.id_all != "0")
                postData.Add("id_allenamento_originale", eradll.id_all);
                else
                    postData.Add("id_allenamento_originale", "1");

                postData.Add("data", dataxsito);
                postData.Add("primo_punto", "0");
                postData.Add("punto_soglia", "-");
                postData.Add("punto_inizio_recupero_cuore", "-");
                postData.Add("punto_fine_recupero_cuore", "-");
                postData.Add("soglia_recupero", "-");
                postData.Add("tipo_soglia", "-");
                postData.Add("valore_soglia_recupero_percentuale", "-");
                postData.Add("durata_max_recupero", "-");
                postData.Add("note_atleta", APP_OS_VERSION);
                postData.Add("note_test", new_user_data);
                postData.Add("licenza", "-");




                // Each of the eight numeric channels replaces a zero reading with 1, so the
                // service never receives 0. For example, a sample with Potenza 0 and Rpm 85 goes
                // out as potenza 1 and rpm 85. Velocities are formatted "##0.0" for the form field
                // but kept unrounded in the float arrays.
                for (int i = 0; i <nPC; i++)
                {
                    if (dAll[i].Potenza != 0)
                    {
                        postData.Add("potenza[" + i + "]", dAll[i].Potenza.ToString());
                        potenza_vett[i] = dAll[i].Potenza;
                    }
                    else
                    {
                        postData.Add("potenza[" + i + "]", "1");
                        potenza_vett[i] = 1;
                    }

                    if (dAll[i].Velocita != 0)
                    {
                        postData.Add("velocita[" + i + "]", dAll[i].Velocita.ToString("##0.0"));
                        velocita_vett[i] = dAll[i].Velocita;
                    }
                    else
                    {
                        postData.Add("velocita[" + i + "]", "1");
                        velocita_vett[i] = 1;
                    }

                    if (dAll[i].Rpm != 0)
                    {
                        postData.Add("rpm[" + i + "]", dAll[i].Rpm.ToString());
                        rpm_vett[i] = dAll[i].Rpm;
                    }
                    else
                    {
                        postData.Add("rpm[" + i + "]", "1");
                        rpm_vett[i] = 1;
                    }

                    if (dAll[i].heartrate != 0)
                    {
                        postData.Add("heartrate[" + i + "]", dAll[i].heartrate.ToString());
                        heartrate_vett[i] = dAll[i].heartrate;
                    }
                    else
                    {
                        postData.Add("heartrate[" + i + "]", "1");
                        heartrate_vett[i] = 1;
                    }

                    if (dAll[i].avgPotenza != 0)
                    {
                        postData.Add("media_potenza[" + i + "]", dAll[i].avgPotenza.ToString());
                        media_potenza_vett[i] = dAll[i].avgPotenza;
                    }
                    else
                    {
                        postData.Add("media_potenza[" + i + "]", "1");
                        media_potenza_vett[i] = 1;
                    }

                    if (dAll[i].avgVelocita != 0)
                    {
                        postData.Add("media_velocita[" + i + "]", dAll[i].avgVelocita.ToString("##0.0"));
                        media_velocita_vett[i] = dAll[i].avgVelocita;
                    }
                    else
                    {
                        postData.Add("media_velocita[" + i + "]", "1");
                        media_velocita_vett[i] = 1;
                    }

                    if (dAll[i].avgRpm != 0)
                    {
                        postData.Add("media_rpm[" + i + "]", dAll[i].avgRpm.ToString());
                        media_rpm_vett[i] = dAll[i].avgRpm;
                    }
                    else
                    {
                        postData.Add("media_rpm[" + i + "]", "1");
                        media_rpm_vett[i] = 1;
                    }

                    if (dAll[i].avgheartrate != 0)
                    {
                        postData.Add("media_heartrate[" + i + "]", dAll[i].avgheartrate.ToString());
                        media_heartrate_vett[i] = dAll[i].avgheartrate;
                    }
                    else
                    {
                        postData.Add("media_heartrate[" + i + "]", "1");
                        media_heartrate_vett[i] = 1;
                    }

                

                    // Steps without a type are sent as the literal text "null_value" rather than
                    // as a missing value.
                    if (dAll[i].tipo_step != null)
                    {
                        postData.Add("tipo_protocollo[" + i + "]", dAll[i].tipo_step);
                        tipo_protocollo_vett[i] = dAll[i].tipo_step;
                    }
                    else
                    {
                        postData.Add("tipo_protocollo[" + i + "]", "null_value");
                        tipo_protocollo_vett[i] = "null_value";
                    }

                    postData.Add("watt_protocollo[" + i + "]", "0"); ;
                    // Every sample gets the same current StatoFreno in the JSON array, while the
                    // form field always carries "0".
                    watt_protocollo_vett[i] = StatoFreno.ToString();

                    postData.Add("delta_rpm[" + i + "]", "900");
                    // The JSON array takes each sample's own delta_rpm, while the form field
                    // always carries 900.
                    delta_rpm_vett[i] = dAll[i].delta_rpm;

                   
                }
            }




            // The remaining fields repeat the form fields above, but the sample channels go in as
            // whole arrays rather than indexed keys.
            string new_dataS = DateTime.Now.ToShortDateString().Replace("/", "_") + "_" + DateTime.Now.ToLongTimeString().Replace(".", "_");

            postData2.Add("auth_cookie", eradll.cookie_all.ToString());

            postData2.Add("nome", nome_allenamento);
            postData2.Add("id_utente", eradll.id_utente);
            if (eradll.id_all != null && eradll.id_all != "" && eradll.id_all != "-" && eradll.id_all != "0")
                postData2.Add("id_allenamento_originale", eradll.id_all);
            else
                postData2.Add("id_allenamento_originale", "1");
            postData2.Add("data", dataxsito);
            postData2.Add("primo_punto", "0");
            postData2.Add("punto_soglia", "-");
            postData2.Add("punto_inizio_recupero_cuore", "-");
            postData2.Add("punto_fine_recupero_cuore", "-");
            postData2.Add("soglia_recupero", "-");
            postData2.Add("tipo_soglia", "-");
            postData2.Add("valore_soglia_recupero_percentuale", "-");
            postData2.Add("durata_max_recupero", "-");
            // note_atleta joins three values with semicolons, unlike the form field, which carries
            // APP_OS_VERSION alone.
            postData2.Add("note_atleta", APP_OS_VERSION_JSON + ";" + nomeMD + ";" + eradll.ver);
            postData2.Add("note_test", new_user_data);
            postData2.Add("licenza", "-");
            postData2.Add("potenza", potenza_vett);
            postData2.Add("velocita", velocita_vett);
            postData2.Add("rpm", rpm_vett);
            postData2.Add("heartrate", heartrate_vett);
            postData2.Add("media_potenza", media_potenza_vett);
            postData2.Add("media_velocita", media_velocita_vett);
            postData2.Add("media_rpm", media_rpm_vett);
            postData2.Add("media_heartrate", media_heartrate_vett);
            postData2.Add("tipo_protocollo", tipo_protocollo_vett);
            postData2.Add("watt_protocollo", watt_protocollo_vett);
            postData2.Add("delta_rpm", delta_rpm_vett);




            // Serializes the dictionary as compact single-line JSON. The arrays become JSON arrays
            // keyed by channel name.
            string jsonPostData = JsonConvert.SerializeObject(postData2, Newtonsoft.Json.Formatting.None,
             new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            String responseString = http_POST_json(
             url_json, jsonPostData);

             // A reply that is not valid JSON throws here, and the exception leaves the method.
             eradll.upload_answer ua = JsonConvert.DeserializeObject<eradll.upload_answer>(responseString);

             // Only an exact status of "ok" counts as success. Otherwise any error text from the
             // service is shown in a message box and false is returned, or false is returned
             // silently when there is none.
             if (ua != null && ua.status != null && ua.status == "ok")
             {
                 return true;
             }
             else
             {
                 if (ua != null && ua.error != null) MessageBox.Show(ua.error, "Errore");
                 return false;
             }
        }





        /// <summary>
        /// Adds one row for an executed session to resultGrid, then backs the grid up with
        /// backup_datagrid. It returns false only when a row whose nome1 equals nomefiltrato
        /// already exists.
        /// </summary>
        private bool insert_allenamento_eseguito_in_dgv(string id, string nomefile, string nomefiltrato, string upload)
        {
            int numrighe = 0;

            try
            {
                    // The duplicate scan runs only when the data folder exists. When the folder is
                    // missing it is created instead, the scan is skipped and numrighe stays 0.
                    if (Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\data"))
                    {

                        try
                        {
                            // Rows with a null or empty nome1 are skipped. The comparison is exact
                            // and case-sensitive.
                            for (int i = 0; i < resultGrid.Rows.Count; i++)
                            {

                                if (resultGrid.Rows[i].Cells["nome1"].Value != null && resultGrid.Rows[i].Cells["nome1"].Value.ToString() != "")
                                {

                                    if (resultGrid.Rows[i].Cells["nome1"].Value.ToString() == nomefiltrato)
                                        return false;

                                }
                            }
                            // Taken before Rows.Add, this count is the index the new row receives.
                            numrighe = resultGrid.Rows.Count;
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
                
                    // Any failure while filling cells is swallowed; backup_datagrid still runs and
                    // true is returned.
                    resultGrid.Rows.Add();
                    resultGrid.Rows[numrighe].Cells["nome1"].Value = nomefiltrato;
                    resultGrid.Rows[numrighe].Cells["id_allenamento"].Value = id;
                    resultGrid.Rows[numrighe].Cells["nome_file"].Value = nomefile;
                    resultGrid.Rows[numrighe].Cells["id_utente"].Value = eradll.id_utente;
                    resultGrid.Rows[numrighe].Cells["nome_utente"].Value = eradll.AccountUser;
                    resultGrid.Rows[numrighe].Cells["uploaded"].Value = upload;
                    // dataxsito is the value last set by uploadF_new.
                    resultGrid.Rows[numrighe].Cells["data"].Value = dataxsito;
                
            }
            catch { }

            backup_datagrid(resultGrid);
            return true;
        }

        /// <summary>
        /// Applies the same duplicate rule against the AllenamentiEseguiti table: a SearchByName
        /// count above zero returns false. If SearchByName throws, the error is shown and the
        /// insert still goes ahead. The new row is then saved through aggiornaDB_all_eseguiti.
        /// </summary>
        private bool insert_allenamento_eseguito_in_db(string id, string nomefile, string nomefiltrato, string upload)
        {
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\data"))
                {

                    try
                    {
                        if ((int)allenamentiEseguitiTableAdapter.SearchByName(nomefiltrato) > 0)
                            return false;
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

            System.Data.DataRow newRow = database1DataSet.Tables["AllenamentiEseguiti"].NewRow();

            newRow["nome"] = nomefiltrato;
            newRow["id_allenamento"] = id;
            newRow["nome_file"] =nomefile;
            newRow["id_utente"] = eradll.id_utente;
            // This method stores eradll.username_utente as nome_utente, whereas the grid version
            // stores eradll.AccountUser.
            newRow["nome_utente"] = eradll.username_utente;
            newRow["uploaded"] = upload;

            // The row exists only in the in-memory DataSet until aggiornaDB_all_eseguiti pushes
            // it. If that update fails, the row stays there as a pending change and false is
            // returned.
            database1DataSet.Tables["AllenamentiEseguiti"].Rows.Add(newRow);
            if (!aggiornaDB_all_eseguiti()) return false;

            return true;
 
        }



       

        /// <summary>
        /// Validate commits the focused control's pending edit, and EndEdit commits the binding
        /// source's current row, so Update sees every change. Any exception from the update yields
        /// false and is not reported.
        /// </summary>
        private bool aggiornaDB_all_eseguiti()
        {
            Validate();
            try
            {
                
            this.allenamentiEseguitiBindingSource.EndEdit();
            allenamentiEseguitiTableAdapter.Update(database1DataSet);
                return true;
            }
            catch (Exception ex)
            {
            return false;
            }

        }





        /// <summary>
        /// Checks the credentials with a GET, copies the file into TEMP and starts an asynchronous
        /// POST of the copy. It returns true once the upload has started; the outcome is reported
        /// later by UploadCompleted. The handlers are attached before UploadFileAsync so no event
        /// is missed.
        /// </summary>
        private bool uploadF(string nomefile)
        {
            WebClient client = new WebClient();
            client.UploadFileCompleted += new UploadFileCompletedEventHandler(UploadCompleted);
            client.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadProgressChanged);
            panel5.Visible = true;
            Application.DoEvents();


            try
            {
                string nome_file = Path.GetFileName(nomefile);
                String req;
                string answer;
                string nomefilett = string.Empty;
                String est = ".all";
                // fmode 1 selects prefix "T2" and extension ".tst"; any other mode selects "A2"
                // and ".all".
                if (fmode == 1) { nomefilett = "T2"; est = ".tst"; }
                else { nomefilett = "A2"; est = ".all"; }

                req = urlMD + "/v1/?action=upload&file=" + nomefilett + "_" + nome_file + "&u=" + Uri.EscapeDataString(eradll.login ?? string.Empty) + "&p=" + Uri.EscapeDataString(eradll.passw ?? string.Empty);
                answer = HttpGet(req);
                // "Accesso Negato" is treated as rejected credentials and a bare "error" as no
                // connection. Both return false before any file is copied.
                if (answer.Contains("Accesso Negato"))
                {
                    MessageBox.Show("ERROR Username or Password", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                if (answer == "error")
                {
                    MessageBox.Show("No Network Connection", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }





                // For example, nome_file "run.all" with fmode 0 gives TEMP\A2_run_.all: the
                // prefix, an underscore, the name without extension, another underscore, then est.
                nomefileWeb = Path.GetDirectoryName(Application.ExecutablePath) + "\\TEMP\\" + nomefilett + "_" +
                                        Path.GetFileNameWithoutExtension(nome_file) + "_" + est;

                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Application.ExecutablePath) + "\\TEMP\\");



                // File.Copy without overwrite throws when the target already exists, and the catch
                // below then returns false.
                File.Copy(nomefile, nomefileWeb);


                // The file parameter here is the prefix, an underscore, the full original file
                // name and a trailing underscore.
                Uri adr = new Uri(urlMD + "/v1/index.php?action=upload&file=" + nomefilett + "_" +
                         nome_file + "_&u=" + Uri.EscapeDataString(eradll.login ?? string.Empty) + "&p=" + Uri.EscapeDataString(eradll.passw ?? string.Empty));

                // The method returns while the transfer continues. WebClient raises its progress
                // and completion events through the synchronization context captured when the call
                // is made.
                client.UploadFileAsync(adr, "POST", nomefileWeb);

                return true;
            }
            catch (Exception ex)
            { return false; }

        }


        private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
           
            // Mirrors WebClient's overall percentage straight onto the progress bar.
            progressBar1.Value = e.ProgressPercentage;



        }


        private void UploadCompleted(object sender, UploadFileCompletedEventArgs e)
        {
           
            // The bar is forced to its maximum whether or not the upload succeeded.
            progressBar1.Value = progressBar1.Maximum;
            // nomefileWeb is the shared field set by uploadF, so the temporary copy is deleted on
            // success and on error alike.
            if (nomefileWeb.Length > 0)
                File.Delete(nomefileWeb);
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else
                MessageBox.Show("Upload completed!");
            // Hides the panel that uploadF showed when the transfer started.
            panel5.Visible = false;
            Application.DoEvents();

        }



        /// <summary>
        /// Writes the session as a sequential binary record. The layout is a header, countA+1
        /// sample records of twelve values each, padding, recovery and threshold settings, step
        /// types, and test settings. BinaryWriter length-prefixes strings and writes each numeric
        /// type at its own width, so any reader must take the fields in this order with these same
        /// types.
        /// </summary>
        public void saveDati(string path)
        {

            log_file("--- SAVE DATI .ALL ->  countA : "+countA+"  dAll.count : "+dAll.Count());


            int z = 0;
            uint rigaNulla = 0;

            BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Create));

            // A null or empty name is replaced by a single space, and the replacement is stored
            // back into nomeA.
            if (nomeA == string.Empty || nomeA == null) nomeA = " ";
            bw.Write(nomeA);
            
            bw.Write(pesoA.ToString());
            bw.Write(nascitaA.ToShortDateString());
            // countA is the last index, not a count: countA 3 means four sample records follow.
            bw.Write(countA);

            // dAll must hold at least countA+1 entries, or indexing throws and the file is left
            // partly written and unclosed.
            for (uint i1 = 0; i1 <= countA; i1++)
            {
                bw.Write(dAll[i1].Potenza);
                bw.Write(dAll[i1].Velocita);
                bw.Write(dAll[i1].Rpm);
                bw.Write(dAll[i1].heartrate);

                bw.Write(dAll[i1].avgPotenza);
                bw.Write(dAll[i1].avgVelocita);
                bw.Write(dAll[i1].avgRpm);
                bw.Write(dAll[i1].avgheartrate);

                bw.Write(dAll[i1].iappW);
                bw.Write(dAll[i1].iappV);
                bw.Write(dAll[i1].iappR);
                bw.Write(dAll[i1].iappH);
            }

            // The records are followed by a zero uint, a zero int, a space, today's date, and then
            // countA+1 int zeros.
            bw.Write(rigaNulla);
            bw.Write(z);

            bw.Write(" ");
            bw.Write(DateTime.Now.ToShortDateString());

            for (uint i2 = 0; i2 <= countA; i2++)
            {
                bw.Write(z);
            }

            try
            {
                // A null or empty surname becomes a space. Nine space strings and "99" follow it.
                if (cognomeA == string.Empty || cognomeA == null) cognomeA = " ";
                bw.Write(cognomeA);

                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write(" ");
                bw.Write("99");

               
            }
            catch { }

            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");
            bw.Write(" ");

            // countA is written a second time here, ahead of the recovery values.
            bw.Write(countA);



            bw.Write(kk_ini_rec);
            bw.Write(mem_kk_rec);
            bw.Write(initialHeartRate);


            bw.Write(TipoSoglia);
            bw.Write(SogliaRecupero);

            // A PI_tempo_recupero of zero or less is stored as 360.
            if (PI_tempo_recupero > 0)
            {
                bw.Write(PI_tempo_recupero);
            }
            else
            {
                bw.Write(360);
            }

            // scrivo : tipo carico di ogni step.
            for (int i1 = 0; i1 <= countA; i1++)
            {
                // tipo carico :

                if (dAll[i1].tipo_step == null) dAll[i1].tipo_step = "-";
                // Null step types were replaced by "-" in dAll itself, so saving also changes the
                // in-memory samples.
                bw.Write(dAll[i1].tipo_step);
            }


            // These flags are fixed, so every file records true then false for them.
            bool fMobile=true;
            bool fIndoor=false;


            // The literal 0 is an int, so it takes four bytes.
            bw.Write(0);

            bw.Write(PS_tipo_test);
            bw.Write(PS_secondi_test);
            bw.Write(PS_km_test);
            bw.Write(PS_freno_test);
            bw.Write(PS_watt_target);
            bw.Write(nMedieG);
            bw.Write(nMedie);
            bw.Write(fMobile);
            bw.Write(fIndoor);
            bw.Write(PS_tipo_soglia);
            bw.Write(PS_soglia_recupero);
            bw.Write(PS_freno_recupero);


            bw.Close();


        }

        /// <summary>
        /// Writes one CSV row per sample, countA+1 rows in all. The minute column is i/120, so
        /// sample 240 is at 2.0 minutes. The torque, ID and altitude columns are always 0.
        /// </summary>
        public void saveDatiCSV(string path)
        {
           
            StreamWriter bw = new StreamWriter(path, false);


            bw.WriteLine("Minutes,Torq (N-m),Km/h,Watts,Km,Cadence,Hrate,ID,Altitude (m)");

            for (int i = 0; i <= countA; i++)
            {
                float m = (float)i / 120;


                // Numbers are formatted with the calling thread's culture, because no format
                // provider is passed.
                bw.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8}", m, 0, dAll[i].Velocita, dAll[i].Potenza, dAll[i].Spazio,dAll[i].Rpm, dAll[i].heartrate,0,0);

            }

            bw.Close();


        }

        /// <summary>
        /// Opens a test file and configures it. The click is ignored while fSTART is set.
        /// </summary>
        private void button11_Click(object sender, EventArgs e)
        {
            log_file("Click TEST - inizio");

            string openF = String.Empty;
            // When eradll.ver2[1] is not "01" and both login and password are non-empty,
            // FormOpenSaveFileALL is shown; otherwise the local file dialog is used.
            if (fSTART) return;





            if (eradll.ver2[1] != "01" && eradll.login != String.Empty && eradll.passw != String.Empty)
            {
                eradll.opensaveLocale = 1;
                Form f = new FormOpenSaveFileALL(2, this); f.ShowDialog();
            }
            else
                eradll.opensaveLocale = 0;

            // opensaveLocale is a shared field and is read again after FormOpenSaveFileALL closes.
            // Value 0 falls back to the local dialog, and 1 uses the fixed TEMP\TEMP path.
            if (eradll.opensaveLocale == 0)
            {
                openFileDialog1.Filter = "File Test |*.tst|Tutti|*.*";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    openF = openFileDialog1.FileName;
            }
            else if (eradll.opensaveLocale == 1)
            openF = Path.GetDirectoryName(Application.ExecutablePath) + "\\TEMP\\TEMP";


            testNoCompatibile = false;

            byte fTest = 0;

            // An empty openF gives 0 here, and the length check below then skips the forms, so a
            // cancelled dialog opens nothing.
            if (CheckTipoTest(openF) == 1) fTest = 1;
            if (openF.Length > 0)
            {
                Form fB = new FormConfTestI(this, openF, fTest);
                fB.ShowDialog();

                // FormTPS is shown only for files in the "Tipo Start;" format, and only when
                // FormConfTestI left testNoCompatibile false.
                if (fTest == 1 && !testNoCompatibile)
                {
                    Form f5 = new FormTPS(this);
                    f5.ShowDialog();
                }
            }
            log_file("Click TEST - fine");
        }

        /// <summary>
        /// Returns 1 when the file's first line starts with "Tipo Start;". It returns 0 for a null,
        /// empty or missing path and for an empty file.
        /// </summary>
        private byte CheckTipoTest(string FileName)
        {
            byte fTestNew = 0;
            if (FileName != "" && FileName != null && File.Exists(FileName))
            {
                StreamReader sr = new StreamReader(FileName);
                string riga1 = sr.ReadLine();
                if (riga1 != null && riga1.StartsWith("Tipo Start;"))
                    fTestNew = 1;
                sr.Close();
            }

            return fTestNew;
        }

        private void button8_Click_1(object sender, EventArgs e)
        {
            FormCred f = new FormCred(this, false);
            f.ShowDialog();
        }

        private void pictureBox7_Click(object sender, EventArgs e)
        {
            // The click acts only when typeHR is 0.
            if (typeHR == 0)
                connectANT(false, 0);
        }

        /// <summary>
        /// Polling loop for live display and sampling; it runs on the worker thread until end_bgW1
        /// is set.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {

            // Replaces the thread's number format with one whose decimal separator is ".". Because
            // a fresh NumberFormatInfo is used, the other number settings revert to invariant
            // defaults.
            CultureInfo cul = new CultureInfo(CultureInfo.CurrentCulture.Name);
            NumberFormatInfo format = new NumberFormatInfo();
            format.NumberDecimalSeparator = ".";
            cul.NumberFormat = format;
            Thread.CurrentThread.CurrentCulture = cul;


            // Restarting the stopwatch makes each pass of the loop below act only after 500 ms
            // have passed, while it polls every millisecond.
            debugStopwatch.Stop();
            debugStopwatch.Reset();
            debugStopwatch.Start();

            while (!end_bgW1)
            {

                Thread.Sleep(1);
                if (debugStopwatch.ElapsedMilliseconds < 500)
                    continue;

                debugStopwatch.Stop();
                debugStopwatch.Reset();
                debugStopwatch.Start();

                // Running averages are used only when eradll.ver2[1] is "00" and tipoW is 0;
                // otherwise the raw readings go straight to the label strings.
                if (eradll.ver2[1] == "00" && tipoW == 0)
                {
                    // Zero power resets the slot index to -1 and sets powerBufferFull, so the
                    // average covers only slots 0..powerSampleCount. When the index wraps past
                    // nMedie-1 it returns to 0, the flag is cleared, and all nMedie slots are
                    // averaged. With nMedie 4, readings 200 and 210 after a zero fill slots 0 and
                    // 1, giving (200+210)/2 = 205.
                    if (eradll.user.Potenza == 0)
                    {
                        powerSampleCount = -1;
                        powerBufferFull = true;
                    }
                    else
                    {
                        powerSampleCount++;
                        if (powerSampleCount > nMedie - 1)
                        {
                            powerSampleCount = 0;
                            powerBufferFull = false;
                        }
                        averagePower[powerSampleCount] = eradll.user.Potenza;
                    }

                    // Cadence uses the same reset-and-wrap scheme as power, with its own buffer
                    // and flag.
                    if (eradll.user.Cadenza == 0)
                    {
                        cadenceSampleCount = -1;
                        cadenceBufferFull = true;
                    }
                    else
                    {
                        cadenceSampleCount++;
                        if (cadenceSampleCount > nMedie - 1)
                        {
                            cadenceSampleCount = 0;
                            cadenceBufferFull = false;
                        }
                        averageCadence[cadenceSampleCount] = eradll.user.Cadenza;
                    }


                    // countAvg resets every second tick, so the averaged labels refresh about once
                    // a second.
                    countAvg++;
                    if (countAvg > 1)
                    {
                        countAvg = 0;

                        fappA = 0;
                        try
                        {
                            if (powerBufferFull)
                            {
                                for (loopIndex = 0; loopIndex <= powerSampleCount; loopIndex++)
                                    fappA += (float)averagePower[loopIndex];
                                // With one slot filled (index 0), the result is set to 0 instead
                                // of that single reading.
                                if (powerSampleCount > 0) fappA /= (powerSampleCount + 1);
                                else fappA = 0;
                            }
                            else
                            {
                                for (loopIndex = 0; loopIndex < nMedie; loopIndex++)
                                    fappA += (float)averagePower[loopIndex];
                                fappA /= nMedie;
                            }
                        }
                        catch { }
                        // Zero instantaneous power shows "0" whatever the average holds.
                        if (eradll.user.Potenza != 0) label1Potenza = ((uint)fappA).ToString();
                        else
                            label1Potenza = "0";

                        fappA = 0;
                        try
                        {
                            if (cadenceBufferFull)
                            {
                                for (loopIndex = 0; loopIndex <= cadenceSampleCount; loopIndex++)
                                    fappA += (float)averageCadence[loopIndex];
                                if (cadenceSampleCount > 0) fappA /= (cadenceSampleCount + 1);
                                else fappA = 0;
                            }
                            else
                            {
                                for (loopIndex = 0; loopIndex < nMedie; loopIndex++)
                                    fappA += (float)averageCadence[loopIndex];
                                fappA /= nMedie;
                            }
                        }
                        catch { }

                        // For ver2[0] "04", averaged cadence is shown only when AntEnabled[2] and
                        // [3] are both 0. For other versions, user_bu.tipoRPM 0 selects it. In
                        // every other case the raw cadence is shown.
                        if (eradll.ver2[0] == "04")
                        {
                            if (TrainerProtocol.setMEMDAT.AntEnabled[3] == 0 && TrainerProtocol.setMEMDAT.AntEnabled[2] == 0)
                            {
                                if (eradll.user.Cadenza != 0) label2Cadenza = ((int)fappA).ToString();
                                else
                                    label2Cadenza = "0";
                            }
                            else
                            {
                                label2Cadenza = eradll.user.Cadenza.ToString();
                            }
                        }
                        else
                        {
                            if (eradll.user_bu .tipoRPM == 0)
                            {
                                if (eradll.user.Cadenza != 0) label2Cadenza = ((int)fappA).ToString();
                                else
                                    label2Cadenza = "0";
                            }
                            else
                            {
                                label2Cadenza = eradll.user.Cadenza.ToString();
                            }

                        } 
                         
                        
                        // Velocita is held in tenths: 253 displays as "25.3".
                        float v = (float)eradll.user.Velocita / (float)10;


                        label3Velocita = v.ToString("0.0");

                        // Spazio times SviluppoRuota divided by 1,000,000 gives the distance
                        // value. For example, 1000 × 2100 gives "2.10".
                        v = (float)(eradll.user.Spazio * eradll.SviluppoRuota) / 1000000;
                        label4Spazio = v.ToString("0.00");


                    }

                }
                else
                {
                    label1Potenza = eradll.user.Potenza.ToString();
                    label2Cadenza = eradll.user.Cadenza.ToString();
                                       
                    float v = (float)eradll.user.Velocita / (float)10;
                    label3Velocita = v.ToString("0.0");

                    v = (float)(eradll.user.Spazio * eradll.SviluppoRuota) / 1000000;
                    label4Spazio = v.ToString("0.00");

                }


                // Data is sampled while Tempo is positive and fCampiona is above -1. fStop counts
                // consecutive zero-power ticks: the third one sets fStop to 99 and indexC to -1,
                // and any non-zero power resets it to 0.
                if (eradll.user.Tempo > 0 && fCampiona > -1)
                {
                    campionaturaDati();

                    if (eradll.user.Potenza != 0) fStop = 0;
                    else if (fStop < 3) fStop++;
                    if (fStop == 3) { fStop = 99; indexC = -1; }
                }


                // Once initDone is set, every tick sends "D;" followed by StatoFreno and ";"
                // through sendmsg.
                if (initDone) sendmsg("D;" + StatoFreno + ";");
            }
        }



        /// <summary>
        /// Streams samples to a local pipe named "MDPipe". Connect blocks until that pipe's server
        /// is available. The user id, account name, password and syncAuto are then sent as four
        /// lines before the loop starts.
        /// </summary>
        private void backgroundWorkerPipe_DoWork(object sender, DoWorkEventArgs e)
        {
            mdproc = "RalvaLio";

            
            
            NamedPipeClientStream npClient = new NamedPipeClientStream("MDPipe");
            npClient.Connect();

            StreamReader reader = new StreamReader(npClient);
            StreamWriter writer = new StreamWriter(npClient);
            writer.WriteLine(eradll.id_utente);
            writer.Flush();
            writer.WriteLine(eradll.AccountUser);
            writer.Flush();
            writer.WriteLine(eradll.AccountPassword);
            writer.Flush();
            writer.WriteLine(eradll.syncAuto);
            writer.Flush();
            stopSend = false;


            while (!stopSend)
            {
                // Both exit conditions only set stopSend, so the current pass still completes
                // before the loop ends.
                if (esci) stopSend = true;
                if (graficiAttivi() == 0) stopSend = true;
                initCounter++;
                try
                {
                    // A batch is sent only when countA has moved since the last send. It covers
                    // samples index to countA, packed with pack.
                    if (index != countA)
                    {

                        message = "";
                        for (uint i = index; i <= countA; i++)
                        {
                            message += pack(i);
                        }

                        // The framing is the message length in characters, fmode and eradll.ver,
                        // each on its own line, then the packed text with no line break.
                        writer.WriteLine(message.Length);
                        writer.Flush();

                        writer.WriteLine(fmode);
                        writer.Flush();

                        writer.WriteLine(eradll.ver);
                        writer.Flush();

                        writer.Write(message);
                        writer.Flush();

                        // index is set to countA, marking how far the stream has been sent.
                        index = countA;

                    }

                    Thread.Sleep(1);
                    Application.DoEvents();

                }
                catch (Exception exp)
                {
                    stopSend = true;
                }
            }
            npClient.Close();

        }







        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stops and clears the stopwatch that paced the polling loop.
            debugStopwatch.Stop();
            debugStopwatch.Reset();
        }

        /// <summary>
        /// Clears fWMedie and lfTimer1 while FormSensori is open and sets them again afterwards.
        /// timer1 is re-enabled once the dialog closes.
        /// </summary>
        private void button13_Click(object sender, EventArgs e)
        {
            fWMedie = false;

            lfTimer1 = false;
            Thread.Sleep(300);

            Form f = new FormSensori(this);
            f.ShowDialog();

            lfTimer1 = true;
            timer1.Enabled=true;
                       
           
            
              // The labels are refreshed from tipoW, typeHR and nMedieG, which the sensor dialog
              // may have changed.
              if (tipoW == 1)
                label20.Text = "SRM";
            else if (tipoW == 0)
                label20.Text = "QUARIRIX";
            else
                label20.Text = "N/D";

            if (typeHR == 0)
                label24.Text = "ANT+ (PC)";
            else if (typeHR == 1)
                label24.Text = "ANT+ (MD)";
            else if (typeHR == 2)
                label24.Text = "BT";
            else
                label24.Text = "N/D";

            // Only nMedieG values 1, 2, 4 and 8 have names; any other value shows "N/D".
            if (nMedieG == 1)
                label25.Text = "No";
            else if (nMedieG == 2)
                label25.Text = "Min";
            else if (nMedieG == 4)
                label25.Text = "Med";
            else if (nMedieG == 8)
                label25.Text = "Max";
            else
                label25.Text = "N/D";

            fWMedie = true;
            // label25 and label27 are hidden when tipoW is 1 and shown otherwise.
            if (tipoW == 1)
            {
                label25.Visible = false;
                label27.Visible = false;
            }
            else
            {
                label25.Visible = true;
                label27.Visible = true;
            }
        }
    }
}
