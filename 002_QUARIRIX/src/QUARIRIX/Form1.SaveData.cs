/*
 * Drives the form's session workflow: choosing a protocol, stepping through its steps, starting
 * and resetting a run, and saving or uploading what was recorded. The start handler (button10) and
 * the reset handler (button12) use their own button colours as the running-state flag, alongside
 * fSTART, indexALL and the eradll fields that every handler here reads or writes. save_data picks
 * one of three paths: a dialog save with an optional legacy upload, a local-only save, or an
 * automatic .dat in the executable's data folder followed by a user-chosen export and a JSON
 * upload. uploadF_new fetches an auth cookie first, then turns the dAll samples into parallel
 * arrays and posts them as one JSON object.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using TestEra;
using System.Net;
using inANTLibrary;
using System.Collections.Generic;
using System.Collections.Specialized;
using QUARIRIX.Properties;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Management;
using System.Data.OleDb;
using System.Runtime;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.Net.Sockets;

using Microsoft.VisualBasic;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        #region download_da_sito

        /*** prendi i dati dalla pagina web salvata sul server ***/
        private void button5_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the protocol dialog closes, so the loadP and loadT flags
            // tested below are only read after it returns.
            Form c = new FormPAll(this);
            c.ShowDialog();
            
            // While a session is running nothing is reloaded, so the dialog cannot replace the
            // active protocol's state mid-run.
            if (!fSTART)
            {
                esegui_test = false;

                // An fmode of 0 takes the training branch and any other value the test branch,
                // matching the split in the start handler.
                if (fmode == 0)
                {
                    if (loadP)
                        loadALL();
                }
                else
                {
                    if (loadT)
                    {
                        // In test mode the starting power always comes from the first test step,
                        // because indexALL is reset to 0 right after.
                        watt_test = testData[0].wattini;
                        label32.Text = "Training Time: -";
                    }
                }

                // Resetting the step index here means later forward and back presses start
                // counting from the first step.
                indexALL = 0;
            }
        }

        private void button9_Click(object sender, EventArgs e)
        {
            // The save button and the save-on-reset prompt both route through save_data, so they
            // share the same naming and upload logic.
            save_data();
        }

        private void button6_Click(object sender, EventArgs e)
        {
            // While running, the button jumps the live session forward; when stopped, it only
            // moves the preview index.
            if (fSTART)
            {
                // For an "A" step the value in vett_prog[2] is copied into watt, and for a "C"
                // step into rpm, so the step carries its programmed target before the jump.
                if (trnData[indexALL].vett_prog[1] == "A")
                {
                    trnData[indexALL].watt = trnData[indexALL].vett_prog[2];
                }
                if (trnData[indexALL].vett_prog[1] == "C")
                {
                    trnData[indexALL].rpm = trnData[indexALL].vett_prog[2];
                }

                // Hiding the PI panel and clearing both first-time flags stops their first-run
                // handling from firing again after a manual skip.
                if (panel_PI.Visible)
                {
                    PI_first_time = false;
                    panel_PI.Visible = false;
                }

                if (PS_first_time)
                {
                    PS_first_time = false;
                }

                // salta_avanti gets the elapsed session time so the jump is measured from where
                // the run currently is.
                salta_avanti(eradll.user.Tempo);
            }
            else
            {
                int ind = indexALL;
                ind++;
                // The index is clamped into 0..stepTOT-1: with stepTOT 5 and indexALL 4 it stays
                // at 4, and with stepTOT 0 it goes to -1 and the next line brings it back to 0.
                if (ind > stepTOT - 1) ind = stepTOT - 1;
                if (ind < 0) ind = 0;

                indexALL = ind;
                calcoOT(indexALL);
            }

        }

        private void button7_Click(object sender, EventArgs e)
        {
            // Mirrors button6 in reverse: the same target copy and panel cleanup run before
            // salta_indietro moves the live session back.
            if (fSTART)
            {

                if (trnData[indexALL].vett_prog[1] == "A")
                {
                    trnData[indexALL].watt = trnData[indexALL].vett_prog[2];
                }
                if (trnData[indexALL].vett_prog[1] == "C")
                {
                    trnData[indexALL].rpm = trnData[indexALL].vett_prog[2];
                }


                if (panel_PI.Visible)
                {
                    PI_first_time = false;
                    panel_PI.Visible = false;
                }

                if (PS_first_time)
                {
                    PS_first_time = false;
                }

                salta_indietro(eradll.user.Tempo);
            }
            else
            {
                int ind = indexALL;
                ind--;
                // Only the lower bound needs a clamp when stepping back, so pressing at step 0
                // keeps the index at 0.
                if (ind < 0) ind = 0;

                indexALL = ind;
                calcoOT(indexALL);
            }
        }
        #endregion

        /// <summary>
        /// Fills the four timerHRPS slots, in milliseconds, and passes them to the trainer protocol
        /// as one native pointer. Slot 0 holds the button or polling interval, and slots 1 to 3
        /// follow the ranges listed in the comment below. The pointer is typed short*, so each
        /// value must fit in a short, at most 32767 ms; 6000 fits.
        /// </summary>
        unsafe private void setTimers()
        {
            /*dalla 0 alla 1 - Timer Pulsanti
             * dalla 1 alla 2 - Timer da spegnere (giro libero - forza pura
             * dalla 2 alla 3 - Timer per start stop giro libero - forza pura
             * dalla 3 alla 4 - Timer per inviare i fake - NO MP - NO PM
             */

            eradll.timerHRPS[0] = 6000;//tempo tra ogni invio o polling (ms)
            eradll.timerHRPS[1] = 3000;
            eradll.timerHRPS[2] = 2000;
            eradll.timerHRPS[3] = 2000;


            // fixed pins the array so the garbage collector cannot move it while sendTimerHRPS
            // reads through the pointer; the pointer is only valid inside this block.
            fixed (short* xTimerPointer = &eradll.timerHRPS[0])
            {
                TrainerProtocol.sendTimerHRPS(xTimerPointer);
            }
        }

        #region Accensione antenna
        private void button10_Click(object sender, EventArgs e)
        {
            // A pending forza pura state only clears the flag and marks the session as started,
            // skipping the full initialisation below.
            if (is_forza_pura) //se ho buggato almeno resetto tutto e ripremo start
            {
                is_forza_pura = false;
                fSTART = true;
            }
            else if (button10.ForeColor == System.Drawing.Color.Lime)
            {
                // Only a Lime start button means no session is running; the full restart begins by
                // stopping the virtual run.
                VirtualRunStop();

                primo_step_tempo = true;

                pre_time_done = false;

                // workmodeUSB is 3 while a session runs and is set back to 0 by the reset handler.
                eradll.user.workmodeUSB = 3;

                ripe = 0;

                // RESET(true) runs before Tempo is zeroed and the step data are reloaded, so the
                // new run starts from a cleared program state.
                RESET(true);//reset prg

                eradll.user.Tempo = 0;

                // Sampling is turned on (1) unless esegui_test is set, in which case it stays off
                // (-1); the protocol dialog handler clears esegui_test after a load.
                if (!esegui_test)
                    fCampiona = 1;
                else fCampiona = -1;//prg se campionare

                calcoOT(indexALL);

                if (fmode == 0) //training
                    loadALL();
                else //test
                {
                    // Unlike the dialog handler, start takes the test power from the current step
                    // index, so a step chosen beforehand with the arrow buttons is honoured.
                    watt_test = testData[indexALL].wattini;
                    label32.Text = "Training Time: -";
                }


                fSTART = true;
                primaV = true;

                // Swapping the colours flips the state both handlers test: a gray start ignores
                // further presses, and a red reset means a session is live.
                button10.ForeColor = System.Drawing.Color.DarkGray;
                button12.ForeColor = System.Drawing.Color.Red;
                timer_lampeggia.Enabled = true;

                // The timer intervals are sent only after fSTART is set, once per start.
                setTimers();
            }
            else
            {
                // Reaching this branch means start was pressed while a session was already
                // running, so it is only logged.
                log_file("-- premuto start in pedalata libera ---");
            }
        }
        #endregion

        #region unused
        /*** scelta modalità motore ***/
        private void comboBox2_DropDownClosed(object sender, EventArgs e)
        {
        }

        /*** scelta rest fre or not ***/
        private void comboBox2_DropDown(object sender, EventArgs e)
        {
        }


        /*** scelta tipo test ***/
        private void comboBox1_DropDownClosed(object sender, EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Wraps HRClass.connect with the given state and channel; any exception is shown in a
        /// message box and not rethrown, so callers cannot detect a failed connection.
        /// </summary>
        public void connectANT(bool state, int ch)
        {
            try
            {
                inANTLibrary.HRClass.connect(state, ch);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /**** apri il file di allenamento dat  ****/
        public void MainopenDati(string FileName)
        {
            // A null or empty name does nothing; otherwise nrig data lines are read into trnData
            // after the header row is skipped.
            if (FileName != "" && FileName != null)
            {
                // The second argument turns off byte-order-mark encoding detection, so the default
                // encoding is always used.
                StreamReader file = new StreamReader(FileName, false);

                string riga;

                riga = file.ReadLine();//salto intestazione

                try
                {
                // Each line is split on ';' with column 0 ignored: "x;3;60;150;90;120;d;r;4" gives
                // freno 3, tempo 60, watt "150", rpm "90", bpm "120", desc "d", rapp "r", mediaV
                // 4. A line that is missing or too short throws, and finally still closes the
                // reader.
                for (int i = 0; i < nrig; i++)
                {
                    riga = file.ReadLine();

                    string[] sottoriga = riga.Split(';');

                    // freno and tempo fall back to 0 and mediaV to 2 when their text is not an
                    // integer, so one bad field does not stop the load.
                    if (!Int32.TryParse(sottoriga[1], out trnData[i].freno))
                    {
                        trnData[i].freno = 0; //default per eventuali errori di lettura
                    }
                    if (!Int32.TryParse(sottoriga[2], out trnData[i].tempo))
                    {
                        trnData[i].tempo = 0; //default per eventuali errori di lettura
                    }

                    trnData[i].watt = sottoriga[3];
                    trnData[i].rpm = sottoriga[4];
                    trnData[i].bpm = sottoriga[5];
                    trnData[i].desc = sottoriga[6];
                    trnData[i].rapp = sottoriga[7];
                    if (!Int32.TryParse(sottoriga[8], out trnData[i].mediaV))
                    {
                        trnData[i].mediaV = 2; //default per eventuali errori di lettura
                    }
                }
                }
                finally
                {
                file.Close();
                }
            }
        }

        #region reset
        private void button12_Click(object sender, EventArgs e)
        {
            //--------------------------------------
            PS_first_time = false;
            // The step, rpm and torque timers stop on every press, even when the session is not
            // running or the reset is later cancelled.
            timer_step.Enabled = false;
            timer_rpm.Enabled = false;
            timer_nm.Enabled = false;


            if (button12.ForeColor == System.Drawing.Color.Red)
            {
                // Sampling is switched off before the save prompt, so no new samples are taken
                // while the data is being written.
                fCampiona = -1;  //disattiva campionamento

                //--------------------Salvataggio dati in automatico
                if (eradll.ver2[1] != "01")
                {
                    // The save prompt only appears when ver2[1] is not "01". Choosing No still
                    // uploads the countA samples, with hidden set to 1.
                    if (System.Windows.Forms.MessageBox.Show("Vuoi salvare l'allenamento/test ?", "Salva Dati", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                    {
                        save_data();
                    }
                    else
                    {
                        //se non voglio salvare inviare il piu comunque
                        uploadF_new(countA, 1);
                    }
                }

                // Answering No returns here with the timers already stopped and sampling off, but
                // fSTART and the button colours unchanged.
                if (System.Windows.Forms.MessageBox.Show("RESET Training ?", "Reset", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Yes)
                    return;

                PI_first_time = false;

                eradll.user.workmodeUSB = 0;

                RESET(false);//reset prg

                panel_PI.Visible = false;

                fSTART = false;

                // Both branches put the brake into state 5, the release state; a "04" unit also
                // gets modoFreno2 reset to 0, so the first later start sends an explicit braking
                // command.
                if (eradll.ver2[0] == "04")
                {
                    modoFreno2 = 0; //comando esplicito di breaking alla prima partenza
                    StatoFreno = 5; //RELEASE
                }
                else
                {
                    StatoFreno = 5;//RELEASE
                }


                // Restoring Lime on start and gray on reset lets the start handler run a full
                // initialisation again.
                button10.ForeColor = System.Drawing.Color.Lime;
                button12.ForeColor = System.Drawing.Color.DarkGray;
                timer_lampeggia.Enabled = false;

                label2.Visible = true;


            }
        }
        #endregion

        private void save_data()
        {
            // On the old-site path the default name is "noname____DD_MM_YYYY_HH_mm" only when both
            // name fields are empty; a surname B with no first name gives
            // "____B_DD_MM_YYYY_HH_mm".
            if (eradll.oldSite == true)
            {
                if ((nomeA == string.Empty || nomeA == "") && (cognomeA == string.Empty || cognomeA == ""))
                {
                    saveFileDialog1.FileName = "noname____" + System.DateTime.Now.Day.ToString("00") + "_" + System.DateTime.Now.Month.ToString("00") + "_" + System.DateTime.Now.Year.ToString() + "_" + System.DateTime.Now.Hour.ToString("00") + "_" + System.DateTime.Now.Minute.ToString("00");
                }
                else
                {
                    saveFileDialog1.FileName = nomeA + "____" + cognomeA + "_" + System.DateTime.Now.Day.ToString("00") +
                   "_" + System.DateTime.Now.Month.ToString("00") +
                   "_" + System.DateTime.Now.Year.ToString() +
                   "_" + System.DateTime.Now.Hour.ToString("00") +
                   "_" + System.DateTime.Now.Minute.ToString("00");
                }
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // fSalva is held true for the whole write; the .csv goes to the same folder as
                    // the chosen .dat and takes its base name.
                    fSalva = true;
                    saveDati(saveFileDialog1.FileName);
                    string nomeCVS = Path.GetDirectoryName(saveFileDialog1.FileName) + "\\" + Path.GetFileNameWithoutExtension(saveFileDialog1.FileName) + ".csv";
                    saveDatiCSV(nomeCVS);
                    fSalva = false;

                    if (eradll.ver2[1] != "01")               //--Upload da menu file
                    {
                        // The prompt to upload only appears when both a login and a password are
                        // stored.
                        if (eradll.login != string.Empty && eradll.passw != string.Empty)
                        {
                            if (System.Windows.Forms.MessageBox.Show("Upload File ?", "UPLOAD", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // panel5 is the visual "uploading" notice and is hidden again
                                // whether the upload succeeds or fails.
                                panel5.Visible = true; //metti avviso dvisivo che sta caricando
                                if (!uploadF(saveFileDialog1.FileName))
                                    System.Windows.Forms.MessageBox.Show("Error Upload File", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                panel5.Visible = false;
                            }
                        }
                    }
                }
            }
            else
            {
                
                // With no user id the save stays local: one .dat file via the dialog, with no CSV
                // and no upload.
                if (eradll.id_utente == null || eradll.id_utente == "") //salvataggio in locale
                {
                    if ((nomeA == string.Empty || nomeA == "") && (cognomeA == string.Empty || cognomeA == ""))
                    {
                        saveFileDialog1.FileName = "noname____" + System.DateTime.Now.Day.ToString("00") + "_" + System.DateTime.Now.Month.ToString("00") + "_" + System.DateTime.Now.Year.ToString() + "_" + System.DateTime.Now.Hour.ToString("00") + "_" + System.DateTime.Now.Minute.ToString("00");
                    }
                    else
                    {
                        saveFileDialog1.FileName = nomeA + "____" + cognomeA + "_" + System.DateTime.Now.Day.ToString("00") +
                       "_" + System.DateTime.Now.Month.ToString("00") +
                       "_" + System.DateTime.Now.Year.ToString() +
                       "_" + System.DateTime.Now.Hour.ToString("00") +
                       "_" + System.DateTime.Now.Minute.ToString("00");
                    }
                    

                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                            fSalva = true;
                            saveDati(saveFileDialog1.FileName);
                            fSalva = false;
                    }
                }
                else
                {
                    
                    // On the account path fSalva is set here and only cleared once the second
                    // dialog below returns OK.
                    fSalva = true;


                    string lnameFinale = string.Empty;

                    // The short date and long time use the current culture. Slashes and dots
                    // become underscores, but colons are kept here, unlike in lnameFinale.
                    string user_string = eradll.AccountUser + "_" + System.DateTime.Now.ToShortDateString().Replace("/","_") + "_" + System.DateTime.Now.ToLongTimeString().Replace(".", "_");
                    
                    string fileNameToSave;

                    // The automatic name depends on id_all: an empty value gives "MDEU_0_…" and
                    // stores "-", "0" gives "MDEU_" plus the user id, and anything else gives
                    // "MDE_" plus id_all. Storing "-" makes uploadF_new send "1" as the original
                    // id.
                    if (eradll.id_all == string.Empty)
                    {
                        eradll.id_all = "-";
                        string temp_time_original = System.DateTime.Now.ToLongTimeString().Replace(".", "_");
                        temp_time_original = temp_time_original.Replace(":", "_");

                        lnameFinale = "MDEU_0" +"_"+ System.DateTime.Now.ToShortDateString().Replace("/", "_") +
                       "_" + temp_time_original;
                    }
                    else if (eradll.id_all == "0")
                    {
                        string temp_time_original = System.DateTime.Now.ToLongTimeString().Replace(".", "_");
                        temp_time_original = temp_time_original.Replace(":", "_");

                        lnameFinale = "MDEU_" + eradll.id_utente + "_" + System.DateTime.Now.ToShortDateString().Replace("/", "_") +
                        "_" + temp_time_original;
                    }
                    else
                    {
                        string temp_time_original = System.DateTime.Now.ToLongTimeString().Replace(".", "_");
                        temp_time_original = temp_time_original.Replace(":", "_");

                        lnameFinale = "MDE_" + eradll.id_all + "_" + System.DateTime.Now.ToShortDateString().Replace("/", "_") +
                         "_" + temp_time_original;
                    }


                    // The automatic copy always goes into the data folder next to the executable,
                    // whatever folder the user picks later.
                    fileNameToSave = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\data\\" + lnameFinale + ".dat";

                    try
                    {
                        // If that write throws, the data are written instead to
                        // "backup_ultimo_all", a path with no folder and no extension, so it
                        // resolves against the current working directory.
                        saveDati(fileNameToSave);
                    }
                    catch (Exception e)
                    {
                        saveDati("backup_ultimo_all");
                    }
                    

                    if ((nomeA == string.Empty || nomeA == "") && (cognomeA == string.Empty || cognomeA == ""))
                    {
                        saveFileDialog2.FileName = "noname____" + System.DateTime.Now.Day.ToString("00") + "_" + System.DateTime.Now.Month.ToString("00") + "_" + System.DateTime.Now.Year.ToString() + "_" + System.DateTime.Now.Hour.ToString("00") + "_" + System.DateTime.Now.Minute.ToString("00");
                    }
                    else
                    {
                        saveFileDialog2.FileName = nomeA + "____" + cognomeA + "_" + System.DateTime.Now.Day.ToString("00") +
                       "_" + System.DateTime.Now.Month.ToString("00") +
                       "_" + System.DateTime.Now.Year.ToString() +
                       "_" + System.DateTime.Now.Hour.ToString("00") +
                       "_" + System.DateTime.Now.Minute.ToString("00");
                    }
                    


                    // FilterIndex is 1-based: the first filter writes the .dat format and any
                    // other writes CSV to the chosen name.
                    if (saveFileDialog2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (saveFileDialog2.FilterIndex == 1)
                        {
                            saveDati(saveFileDialog2.FileName);
                        }
                        else
                        {
                            saveDatiCSV(saveFileDialog2.FileName);
                        }

                        fSalva = true;

                        fSalva = false;

                        //inserisco la data
                        dataxsito = data_x_sito(System.DateTime.Now);

                        // fSalva is cleared here in every case where the dialog returned OK.
                        fSalva = false;


                        // The user's chosen base name is reused for a second .dat in the data
                        // folder and as the upload name.
                        string nameFile = Path.GetFileNameWithoutExtension(saveFileDialog2.FileName);

                        string fileNameToSave2 = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\data\\" + nameFile + ".dat";

                        // When the user id matches the id stored in settings, or the
                        // mod_user_version setting is on, the upload takes the user's file name
                        // plus a profile string. Otherwise the plain visible upload is used.
                        string userIDFromFileName = Settings.Default.USER_ID_CUSTOM_FILE_NAME;

                        // uploaded becomes "1" only after a successful upload and is recorded with
                        // the session in the grid.
                        string uploaded = "0";
                        if (eradll.ver2[1] != "01")               //--Upload da menu file
                        {
                            if (eradll.login != string.Empty && eradll.passw != string.Empty)
                            {
                                panel5.Visible = true; //metti avviso dvisivo che sta caricando
                                // DoEvents lets panel5 paint before the blocking network calls
                                // start.
                                Application.DoEvents();
                                if (eradll.id_utente == userIDFromFileName || Settings.Default.mod_user_version)
                                {
                                    // The data-folder copy is written again under the user's name
                                    // before the upload, overwriting any file already there.
                                    saveDati(fileNameToSave2); //va ricreato perchè è in sovrascrittura
                                    // The profile string is "weight;name;surname;birth ticks" with
                                    // one decimal on the weight: 72.46 becomes "72.5", using the
                                    // current culture's decimal separator.
                                    if (!uploadF_new(countA, nameFile, pesoA.ToString("0.0") + ";" + nomeA + ";" + cognomeA + ";" + nascitaA.Ticks))
                                        System.Windows.Forms.MessageBox.Show("Error Upload File", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    else
                                        uploaded = "1";
                                    panel5.Visible = false;
                                }
                                else
                                {
                                    if (!uploadF_new(countA, 0))
                                        System.Windows.Forms.MessageBox.Show("Error Upload File", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    else
                                        uploaded = "1";
                                    panel5.Visible = false;
                                }
                            }
                        }

                        // The same test as the upload decides the grid entry: the user's file name
                        // twice, or the account-and-time string with the automatic file name.
                        if (eradll.id_utente == userIDFromFileName || Settings.Default.mod_user_version)
                        {
                            insert_allenamento_eseguito_in_dgv(eradll.id_all, nameFile, nameFile, uploaded);
                        }
                        else
                        {
                            insert_allenamento_eseguito_in_dgv(eradll.id_all, user_string,  lnameFinale, uploaded);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server for an auth cookie using the URL-escaped account user and password, with
        /// nulls sent as empty strings.
        /// </summary>
        private string get_cookie()
        {
            string cookie = String.Empty;
            //prima di andare avanti devo creare un cookie con user e psw
            
            string theurl1 = eradll.urlMD + "/api/user/generate_auth_cookie/?username=" + Uri.EscapeDataString(eradll.AccountUser ?? string.Empty) + "&password=" + Uri.EscapeDataString(eradll.AccountPassword ?? string.Empty);
            string risp = eradll.HttpGet(theurl1);
            // Success is detected by the literal text "status":"ok" in the response; in that case
            // the cookie is both stored in eradll.cookie_all and returned, otherwise an empty
            // string is returned.
            if (risp.Contains("\"status\":\"ok\""))
            {
                JObject asobj = JObject.Parse(risp);
                eradll.cookie_all = (string)asobj["cookie"];
                cookie = (string)asobj["cookie"];
            }
            return cookie;
        }


        /// <summary>
        /// Uploads the first nPC entries of dAll as one JSON post and returns true only when the
        /// server replies with status "ok". hidden is 1 from the reset handler's no-save path and 0
        /// from save_data. dAll must hold at least nPC entries, or the loop throws.
        /// </summary>
        private bool uploadF_new(uint nPC, int hidden)
        {
            // dataxsito is refreshed so the upload carries the time of sending.
            dataxsito = data_x_sito(System.DateTime.Now);

            string theurl = eradll.urlMD + "/api/md/post_allenamento_eseguito";
            string theurl_json = eradll.urlMD + "/api/md/post_allenamento_eseguito_json";

            string theurl1 = eradll.urlMD + "/api/user/generate_auth_cookie/?username=" + Uri.EscapeDataString(eradll.AccountUser ?? string.Empty) + "&password=" + Uri.EscapeDataString(eradll.AccountPassword ?? string.Empty);
            // A fresh cookie is requested on every upload, and the method returns false before any
            // data is sent if that request fails.
            string risp = eradll.HttpGet(theurl1);
            if (risp.Contains("\"status\":\"ok\""))
            {
                JObject asobj = JObject.Parse(risp);
                eradll.cookie_all = (string)asobj["cookie"];
            }
            else
            {
                return false;
            }

            NameValueCollection data = new NameValueCollection();
            Dictionary<string, object> d = new Dictionary<string, object>();

            // Each array has one slot per sample, so index i in every array refers to the same
            // sample, dAll[i].
            uint[] potenza_json = new uint[nPC];
            float[] velocità_json = new float[nPC];
            uint[] rpm_json = new uint[nPC];
            int[] heartrate_json = new int[nPC];
            uint[] media_potenza_json = new uint[nPC];
            float[] media_velocità_json = new float[nPC];
            uint[] media_rpm_json = new uint[nPC];
            int[] media_heartrate_json = new int[nPC];
            string[] tipo_protocollo_json = new string[nPC];
            string[] watt_protocollo_json = new string[nPC];
            int?[] delta_rpm_json = new int?[nPC];


            using (WebClient wc = new WebClient())
            {
                // DoEvents keeps the window responsive before the per-sample loop runs.
                Application.DoEvents();
                NameValueCollection doc = new NameValueCollection();

                NameValueCollection datap = new NameValueCollection();

                datap.Add("auth_cookie", eradll.cookie_all.ToString());
                string temp_datainvioD2 = System.DateTime.Now.ToShortDateString().Replace("/", "_") + "_" + System.DateTime.Now.ToLongTimeString().Replace(".", "_");
                datap.Add("nome", eradll.AccountUser +"_" + temp_datainvioD2.ToString() +"_"+ eradll.nome_all);
                datap.Add("id_utente", eradll.id_utente);
                // The original session id is sent only when id_all holds a real value; null, "",
                // "-" and "0" are all sent as "1".
                if (eradll.id_all != null && eradll.id_all != "" && eradll.id_all != "-" && eradll.id_all != "0")
                    datap.Add("id_allenamento_originale", eradll.id_all); //serve solo per i matched allenamenti_utente
                else
                    datap.Add("id_allenamento_originale", "1");
                datap.Add("data", dataxsito);
                datap.Add("primo_punto", "0"); //point
                datap.Add("punto_soglia", "-");
                datap.Add("punto_inizio_recupero_cuore", "-");
                datap.Add("punto_fine_recupero_cuore", "-");
                datap.Add("soglia_recupero", "-");
                datap.Add("tipo_soglia", "-");
                datap.Add("valore_soglia_recupero_percentuale", "-");
                datap.Add("durata_max_recupero", "-");
                datap.Add("note_atleta", APP_OS_VERSION);
                datap.Add("note_test", "-");
                datap.Add("licenza", "-");

                for (int i = 0; i < nPC; i++)
                {
                    // In JSON a zero power or zero speed sample is sent as 1, while zero rpm,
                    // heart rate and averages stay 0.
                    if (dAll[i].Potenza == 0)
                    {
                        data.Add("potenza[" + i + "]", 0.ToString());
                        potenza_json[i] = 1;
                    }
                    else
                    {
                        data.Add("potenza[" + i + "]", dAll[i].Potenza.ToString());
                        potenza_json[i] = dAll[i].Potenza;
                    }

                    if ( dAll[i].Velocita == 0)
                    {
                        data.Add("velocita[" + i + "]", 0.ToString());
                        velocità_json[i] = 1;
                    }
                    else
                    {
                        data.Add("velocita[" + i + "]", dAll[i].Velocita.ToString("##0.0"));
                        velocità_json[i] = dAll[i].Velocita;
                    }

                    if ( dAll[i].Rpm == 0)
                    {
                        data.Add("rpm[" + i.ToString() + "]", 0.ToString());
                        rpm_json[i] = 0;
                    }
                    else
                    {
                        data.Add("rpm[" + i.ToString() + "]", dAll[i].Rpm.ToString());
                        rpm_json[i] = dAll[i].Rpm;
                    }

                    if ( dAll[i].heartrate == 0)
                    {
                        data.Add("heartrate[" + i.ToString() + "]", 0.ToString());
                        heartrate_json[i] = 0;
                    }
                    else
                    {
                        data.Add("heartrate[" + i.ToString() + "]", dAll[i].heartrate.ToString());
                        heartrate_json[i] = dAll[i].heartrate;
                    }
                                        

                    if ( dAll[i].avgPotenza == 0)
                    {
                        data.Add("media_potenza[" + i + "]", 0.ToString());
                        media_potenza_json[i] = 0;
                    }
                    else
                    {
                        data.Add("media_potenza[" + i + "]", dAll[i].avgPotenza.ToString());
                        media_potenza_json[i] = dAll[i].avgPotenza;
                    }

                    if ( dAll[i].avgVelocita == 0)
                    {
                        data.Add("media_velocita[" + i + "]", 1.ToString());
                        media_velocità_json[i] = 0;
                    }
                    else
                    {
                        data.Add("media_velocita[" + i + "]", dAll[i].avgVelocita.ToString("##0.0"));
                        media_velocità_json[i] = dAll[i].avgVelocita;
                    }

                    if ( dAll[i].avgRpm == 0)
                    {
                        data.Add("media_rpm[" + i + "]", 1.ToString());
                        media_rpm_json[i] = 0;
                    }
                    else
                    {
                        data.Add("media_rpm[" + i + "]", dAll[i].avgRpm.ToString());
                        media_rpm_json[i] = dAll[i].avgRpm;
                    }

                    if ( dAll[i].avgheartrate == 0)
                    {
                        data.Add("media_heartrate[" + i + "]", 1.ToString());
                        media_heartrate_json[i] = 0;
                    }
                    else
                    {
                        data.Add("media_heartrate[" + i + "]", dAll[i].avgheartrate.ToString());
                        media_heartrate_json[i] = dAll[i].avgheartrate;
                    }

                    if (dAll[i].tipo_step == null)
                    {
                        data.Add("tipo_protocollo[" + i + "]", "null_value");
                        tipo_protocollo_json[i] = "null_value";
                    }
                    else
                    {
                        data.Add("tipo_protocollo[" + i + "]", dAll[i].tipo_step);
                        tipo_protocollo_json[i] = dAll[i].tipo_step;
                    }
                    data.Add("watt_protocollo[" + i + "]", 0.ToString());
                    // Every sample's watt_protocollo JSON entry holds the current brake state, not
                    // a per-sample value; after a reset, for example, each entry is "5".
                    watt_protocollo_json[i] = StatoFreno.ToString();

                    data.Add("delta_rpm[" + i + "]", "900");
                    // delta_rpm goes into a nullable int array, so a sample can carry no value at
                    // all.
                    delta_rpm_json[i] = dAll[i].delta_rpm;
                }

            }

            string temp_datainvioD = System.DateTime.Now.ToShortDateString().Replace("/", "_") + "_" + System.DateTime.Now.ToLongTimeString().Replace(".", "_");

            //upload json
            d.Add("auth_cookie", eradll.cookie_all.ToString());
            // The session name is the account user, the culture-formatted send time with slashes
            // and dots replaced, and nome_all, joined by underscores.
            d.Add("nome", eradll.AccountUser + "_" + temp_datainvioD.ToString() + "_" + eradll.nome_all);
            d.Add("id_utente", eradll.id_utente);
            if (eradll.id_all != null && eradll.id_all != "" && eradll.id_all != "-" && eradll.id_all != "0")
                d.Add("id_allenamento_originale", eradll.id_all); //serve solo per i matched allenamenti_utente
            else
                d.Add("id_allenamento_originale", "1");
            d.Add("data", dataxsito);
            d.Add("primo_punto", "0"); //point
            d.Add("punto_soglia", "-");
            d.Add("punto_inizio_recupero_cuore", "-");
            d.Add("punto_fine_recupero_cuore", "-");
            d.Add("soglia_recupero", "-");
            d.Add("tipo_soglia", "-");
            d.Add("valore_soglia_recupero_percentuale", "-");
            d.Add("durata_max_recupero", "-");
            // The JSON note joins the app and OS version with nomeMD, separated by ';'.
            d.Add("note_atleta", APP_OS_VERSION_JSON + ";"+ nomeMD);
            d.Add("note_test", "-");
            d.Add("licenza", "-");
            d.Add("potenza", potenza_json);
            d.Add("velocita", velocità_json);
            d.Add("rpm", rpm_json);
            d.Add("heartrate", heartrate_json);
            d.Add("media_potenza", media_potenza_json);
            d.Add("media_velocita", media_velocità_json);
            d.Add("media_rpm", media_rpm_json);
            d.Add("media_heartrate", media_heartrate_json);
            d.Add("tipo_protocollo", tipo_protocollo_json);
            d.Add("watt_protocollo", watt_protocollo_json);
            d.Add("delta_rpm", delta_rpm_json);
            // hidden goes into the object as an integer, 0 or 1.
            d.Add("hidden", hidden); //è l'hidden 0 o 1



            // Formatting.None writes the object as one compact JSON line.
            string json = JsonConvert.SerializeObject(d, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            
            string resp = http_POST_json(theurl_json, json);

            // The reply is read as an upload_answer. Any status other than "ok" returns false, and
            // a server error message, if present, is shown first.
            var upload_resp = JsonConvert.DeserializeObject<eradll.upload_answer>(resp);
            if (upload_resp != null && upload_resp.status != null && upload_resp.status == "ok")                return true;
            else
            {
                if (upload_resp != null && upload_resp.error != null)
                    MessageBox.Show(upload_resp.error, "Errore");
                return false;
            }
        }
    }
}
