/*
 * Links the main window to a trainer: it turns gear ratio, cadence and target power into a brake
 * level, turns power and cadence into torque, and exchanges framed serial messages and brake
 * commands with the device. Brake-level searches walk per-level speed-to-power tables. The
 * firmware version in TestEra.eradll.ver2, which leggiD fills from a reply, picks the table set,
 * so the version must be parsed before brake levels mean anything. check_block_list compares the
 * device name with lists from the server or a local cache, then calls blocca_rullo or
 * sblocca_rullo, which send a service flag through TrainerProtocol over the pinned USER_SENSORI_TX
 * buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using System.Diagnostics;
using TestEra;
using System.IO.Ports;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using inANTLibrary;
using System.Management; // needs reference to System.Management.dll
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Microsoft.VisualBasic.Devices;

using InvW = QUARIRIX.TrainerProtocol.InvW;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Used by both calcola_freno overloads, divided by 10 before entering the speed formula;
        /// calcola_rapporto takes the same kind of value as a parameter, unscaled.
        /// </summary>
        short SviluppoRuota = 2113;
        public float hiit_sprint_watt_soglia_fallimento = 0;
        string[] appoggio_nm;
        string[] app_nm;
        string[] step_n;
        String pathFileLingua;
        short TimeLifeMonitor;
       
        string txmsg;
        short statusMsg;
      
        /// <summary>
        /// Brake level packed into two bytes by saveFRENO; leggiD caps it at 6 when a reply carries
        /// no version field.
        /// </summary>
        public short StatoFreno = 0;
        float fapps = 0;
        float fappA = 0;
        short loopIndex = 0;
        public int SogliaRecupero = 0;
        public int TipoSoglia = 0;
        public string Nome;
        public string Peso;
        public string Eta;
        public string nomeA;
        public string cognomeA;
        public DateTime nascitaA;
        public float pesoA = 0;
        public string altezzaA;
        public int sessoA;
        public string emailA;
        public int thresholdA;

        int initCounter;
        private string message;
        /// <summary>
        /// Highest brake level: the second calcola_freno overload returns it when no level reaches
        /// the requested power, and WattBrakeToKmh reads the table at index maxF - 1.
        /// </summary>
        public short maxF = 30;
        public string nomeALL;
        public string lic;
        private String mdproc;
        private String mdproc2;

        int button14LocationYOrig;
        int button3LocationYOrig;
        int button4LocationYOrig;
        int textBox1LocationYOrig;
        int button8LocationYOrig;

        float rappGB = 0;
        float rappGB2 = 0;
        int AddGB = 0;
        int label1LocationXOrig;
        int label2LocationXOrig;
        int label4LocationXOrig;
        int label28LocationXOrig;
        int label51LocationXOrig;
        int label52LocationXOrig;
        int label53LocationXOrig;
        int label54LocationXOrig;
        int label1LocationYOrig;
        int label2LocationYOrig;
        int label4LocationYOrig;
        int label28LocationYOrig;
        int label51LocationYOrig;
        int label52LocationYOrig;
        int label53LocationYOrig;
        int label54LocationYOrig;

        int groupBox3HeightOrig;

        int label10LocationXOrig;
        int label11LocationXOrig;
        int label8LocationXOrig;
        int label38LocationXOrig;
        int label10LocationYOrig;
        int label11LocationYOrig;
        int label8LocationYOrig;
        int label38LocationYOrig;

        int groupBox1HeightOrig;

        int label14LocationXOrig;
        int label15LocationXOrig;
        int label16LocationXOrig;
        int label39LocationXOrig;
        int label19LocationXOrig;
        int label14LocationYOrig;
        int label15LocationYOrig;
        int label16LocationYOrig;
        int label39LocationYOrig;
        int label19LocationYOrig;

        int groupBox2HeightOrig;

        public int wMAx = 0;
        public int hMAx = 0;
        public float wPerBpm;
        public float secCheck;
        public float secCheck1;
        public int cntCheckBPM;
        public float Kbpm;
        public int bpmRIF;
        public bool dimezza;
        public int tempo1 = 0;
        public int tempo2 = 0;

        public int PI_watt = 0;
        public int PI_intervallo = 0;
        public int PI_incremento = 0;
        public int PI_ripetizioni = 0;
        /// <summary>
        /// Text form of the cadence value, kept next to the numeric PI_rpm.
        /// </summary>
        public string PI_rpm_string = "0//0";
        public int PI_rpm = 0;
        public UInt32 PI_backup_tempo = 0;
        public UInt32 PI_backup_timer = 0;
        public bool PI_check_recupero = false;
        public int PI_tipo_recupero = 0;
        public int PI_soglia_recupero = 0;
        public int PI_tempo_recupero = 0;
        public int PI_freno_recupero = 0;
        public int PI_perce_recupero = 50;
        public UInt32 PI_backup_eradll_tempo_recupero = 0;

        public int PS_tipo_test = 0;
        public int PS_km_test = 0;
        public int PS_secondi_test = 0;
        public int PS_freno_test = 0;
        public int PS_watt_target = 0;
        public bool PS_recupero = false;
        public int PS_tipo_soglia = 0;
        public int PS_soglia_recupero = 0;
        public int PS_freno_recupero = 0;
        public int PS_auto_watt_test = 0;
        public UInt32 PS_backup_tempo = 0;
        public bool PS_first_time = true;
        
        /// <summary>
        /// Shown text until a real date is set.
        /// </summary>
        string dataxsito  = "Data non disponibile";

        public FormCONN ConnectionForm;

        public string[] vett_adatta_rpm;
        public string[] vett_adatta_watt;

        public string[] vett_rpm_table;
        public string[] vett_time_table;
        /// <summary>
        /// Static, so every Form1 instance reads and writes the same two reference strings.
        /// </summary>
        public static String wattRif = "";
        public static String RpmReference = "";

        public short typeHR = 0;

        public short nMedie = 1;
        public short nMedieG = 0;
        int rpmG = 0;

        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Label label13;
        private InTheHand.Windows.Forms.SelectBluetoothDeviceDialog selectBluetoothDeviceDialog1;
        private System.IO.Ports.SerialPort serialPort2;
        private System.Windows.Forms.Button button2;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label label3;
        public System.Windows.Forms.Label label4;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.PictureBox pictureBox4;
        public System.Windows.Forms.PictureBox pictureBox7;
        private System.Diagnostics.Process process1;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Timer timerBTA;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label18;
        public System.Windows.Forms.Button button7;
        public System.Windows.Forms.Button button6;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Button button9;
        public System.Windows.Forms.Label label32;
        public System.Windows.Forms.Label label33;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.Label label39;
        public System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button button12;
        private System.Windows.Forms.Button button11;
        private System.Windows.Forms.Label label19;
        private WindowsFormsApplication1.FlickerFreePanel panel1;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.Label label22;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel6;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel7;
        private System.Windows.Forms.Button button14;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label26;
        private System.ComponentModel.BackgroundWorker backgroundWorkerPipe;
        public System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.PictureBox pictureBox8;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel8;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel9;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel10;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel11;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Label label52;
        private System.Windows.Forms.Timer timer_step;
        private System.Windows.Forms.Timer timer_rpm;
        private System.Windows.Forms.Label label57;
        public System.Windows.Forms.Label label_newton;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label_bpm;
        public System.Windows.Forms.Label label8;
        public System.Windows.Forms.Label label9;
        public System.Windows.Forms.Label label10;
        public System.Windows.Forms.Label label11;
        public System.Windows.Forms.Label label38;
        private System.Windows.Forms.Timer timer_tab;
        public System.Windows.Forms.Label label59;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.TextBox textBox_new;
        private System.Windows.Forms.Timer timer_nm;
        private System.Windows.Forms.Timer timer_lampeggia;
        private System.Windows.Forms.Timer timer_sotto_rpm;
        private System.Windows.Forms.Button button_batteria;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.Panel panel_PI;
        public System.Windows.Forms.Label label_PI_rpm;
        public System.Windows.Forms.Label label_PI_watt;
        public System.Windows.Forms.Label label_PI_tempo;
        private System.Windows.Forms.Panel panel_freno_battuta;
        private System.Windows.Forms.Label label61;
        private System.Windows.Forms.Timer timer_lampa_freno_battuta;
        private System.Windows.Forms.Timer timer_test_eseguito;
        private System.Windows.Forms.Label LABEL_TEST_IN_CORSO;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.BindingSource allenamentiEseguitiBindingSource;
        private QUARIRIX.Database1DataSetTableAdapters.AllenamentiEseguitiTableAdapter allenamentiEseguitiTableAdapter;
        public System.Windows.Forms.DataGridView resultGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn id_allenamento;
        private System.Windows.Forms.DataGridViewTextBoxColumn data;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome_file;
        private System.Windows.Forms.DataGridViewTextBoxColumn id_utente;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome_utente;
        private System.Windows.Forms.DataGridViewTextBoxColumn uploaded;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome1;
        public System.Windows.Forms.DataGridView dGV_da_eseguire;
        private Database1DataSet database1DataSet;
        private System.Windows.Forms.Timer timer3;
        private System.Windows.Forms.SaveFileDialog saveFileDialog2;
        private System.Windows.Forms.Timer timer_tastini;
        private System.Windows.Forms.ToolStripStatusLabel tssTastini;
        public System.Windows.Forms.DataGridView dataGridView1;
        public System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel_sost_watt;
        public System.Windows.Forms.Label label_timer_avanti;
        public System.Windows.Forms.Label label_sost_watt;
        public System.Windows.Forms.Label label_sost_tempo;
        private System.Windows.Forms.Label label_test_sost;
        public System.Windows.Forms.Button button4;
        public System.Windows.Forms.Button button3;
        public System.Windows.Forms.ToolStripStatusLabel difftime;
        public System.Windows.Forms.ToolStripStatusLabel tempoWWW;
        public System.Windows.Forms.ToolStripStatusLabel picco1;
        public System.Windows.Forms.ToolStripStatusLabel picco2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Rapporto;
        private System.Windows.Forms.DataGridViewComboBoxColumn tabella;
        private System.Windows.Forms.DataGridViewButtonColumn rpm_time;
        private System.Windows.Forms.DataGridViewComboBoxColumn Freno;
        private System.Windows.Forms.DataGridViewCheckBoxColumn master;
        private System.Windows.Forms.DataGridViewCheckBoxColumn slave;
        private System.Windows.Forms.DataGridViewTextBoxColumn Tempo;
        private System.Windows.Forms.DataGridViewTextBoxColumn PerceW;
        private System.Windows.Forms.DataGridViewTextBoxColumn Watt;
        private System.Windows.Forms.DataGridViewTextBoxColumn perceN;
        private System.Windows.Forms.DataGridViewTextBoxColumn NewtonMetro;
        private System.Windows.Forms.DataGridViewTextBoxColumn PerceR;
        private System.Windows.Forms.DataGridViewTextBoxColumn RpmColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn perceBPM;
        private System.Windows.Forms.DataGridViewTextBoxColumn BPM;
        private System.Windows.Forms.DataGridViewTextBoxColumn joule;
        private System.Windows.Forms.DataGridViewComboBoxColumn MediaValori;
        private System.Windows.Forms.DataGridViewTextBoxColumn Descrizione;
        private System.Windows.Forms.DataGridViewTextBoxColumn smart_recover;
        private System.Windows.Forms.Panel panel_md_non_connesso;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.Timer timer4;
        private System.Windows.Forms.DataGridViewTextBoxColumn id_allenamento_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome_file_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn id_utente_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome_utente_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn uploaded_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn nome1_DE;
        private System.Windows.Forms.DataGridViewTextBoxColumn Metodologia;
        private System.Windows.Forms.DataGridViewTextBoxColumn expired;
        private System.Windows.Forms.DataGridViewTextBoxColumn data_aggiornamento;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.Label lb_nm_rif;
        private System.Windows.Forms.Label lb_rpm_rif;
        private System.Windows.Forms.Label lb_watt_rif;
        private System.Windows.Forms.ToolStripStatusLabel tss_valore_tastini;
        private System.Windows.Forms.ToolStripStatusLabel tss_rapporto;
        private System.Windows.Forms.ToolStripStatusLabel tss_info;

        /// <summary>
        /// Pins USER_SENSORI_TX so the array cannot move while its address is in use, sets the
        /// service flag to 1, then sends the memory data and run commands in that order. The flag
        /// is set before the sends so that both frames carry the new value.
        /// </summary>
        private void blocca_rullo()
        {
            unsafe
            {
                fixed (byte* buff = &(TestEra.eradll.USER_SENSORI_TX[0]))
                {
                    TrainerProtocol.setMEMRUN.fService = 1;
                    TrainerProtocol.send_MEM_DAT(buff);
                    TrainerProtocol.send_MEM_RUN(buff);
                }
            }
        }

        /// <summary>
        /// Mirror of blocca_rullo with the service flag cleared to 0; same pinning and same send
        /// order.
        /// </summary>
        private void sblocca_rullo()
        {
            unsafe
            {
                fixed (byte* buff = &(TestEra.eradll.USER_SENSORI_TX[0]))
                {
                    TrainerProtocol.setMEMRUN.fService = 0;
                    TrainerProtocol.send_MEM_DAT(buff);
                    TrainerProtocol.send_MEM_RUN(buff);
                }
            }
        }

        /// <summary>
        /// Runs only for devices reporting version family "04" with "MD" in their name, and at most
        /// once per session, since block_list_checked is set only after a list pair has been
        /// loaded. Both lists are fetched with the cookie; if the cookie is empty, either request
        /// fails, or the server reports an error, the cached JSON files are used instead. When
        /// neither source works, the method returns without setting the flag, so the next call
        /// tries again.
        /// </summary>
        private void check_block_list(string cookie)
        {
            if (!(TestEra.eradll.ver2[0] == "04" && nomeMD.Contains("MD")))
                return;

            if (block_list_checked == true)
                return;

            // The black list is saved to and read back from bl.json, and the white list from
            // wl.json. The variable names pair the other way round, but the reads and writes below
            // match each other.
            string block_list_file_path = Application.StartupPath + "\\wl.json";
            string white_list_file_path = Application.StartupPath + "\\bl.json";

            string blackListURL = TestEra.eradll.urlMD + "/api/md/get_blacklist/?auth_cookie=" + cookie;
            string whiteListURL = TestEra.eradll.urlMD + "/api/md/get_whitelist/?auth_cookie=" + cookie;

            string blackListRawJson = TestEra.eradll.HttpGet(blackListURL);
            string whiteListRawJson = TestEra.eradll.HttpGet(whiteListURL);

            // A parse failure is swallowed here; the null and error checks below then catch the
            // bad result.
            try
            {
                BlackList = JsonConvert.DeserializeObject<TestEra.eradll.BlockList>(blackListRawJson);
                WhiteList = JsonConvert.DeserializeObject<TestEra.eradll.BlockList>(whiteListRawJson);

            }
            catch (Exception e)
            {

            }

            // The cookie length is tested only after both requests have already been sent with it.
            if (cookie.Length < 1 || BlackList == null || BlackList.error != null || WhiteList == null || WhiteList.error != null)
            {
                // Both cache files must exist; if only one exists, neither is loaded and the check
                // is postponed.
                if (File.Exists(block_list_file_path) && File.Exists(white_list_file_path))
                {
                    BlackList = TestEra.eradll.ReadFromJsonFile<TestEra.eradll.BlockList>(white_list_file_path);
                    WhiteList = TestEra.eradll.ReadFromJsonFile<TestEra.eradll.BlockList>(block_list_file_path);
                }
                else
                    return;
            }

            // Fresh or cached lists are written back each time, so the cache always holds the last
            // pair used.
            TestEra.eradll.WriteToJsonFile(white_list_file_path, BlackList, false);
            TestEra.eradll.WriteToJsonFile(block_list_file_path, WhiteList, false);

            block_list_checked = true;

            // A device whose user service flag is below 1 is shut down only when its name is on
            // the black list. Otherwise the name must be on the white list: if it is missing the
            // program closes, and if it is present the roller is unlocked.
            if (TrainerProtocol.user.fService < 1)
            {
                if (BlackList.bList.Find(x => x == nomeMD) != null)
                {
                    // Blocca rullo
                    blocca_rullo();
                    chiudi_mdtraining("Errore di comunicazione, contattare l'assistenza");
                }
            }
            else
            {
                if (WhiteList.wList.Find(x => x == nomeMD) == null)
                {
                    chiudi_mdtraining("Errore di comunicazione, contattare l'assistenza");
                }
                else
                {
                    // Sblocca rullo
                    sblocca_rullo();
                }
            }
        }

        /// <summary>
        /// Interpolates the power for speed kmh at brake level idx in tab30J. Speeds in the tables
        /// are compared with callers' values scaled by ten. Levels 31 and above return 0; negative
        /// idx is not checked.
        /// </summary>
        public short Kmh2Watt30J(short idx, short kmh)
        {
            float tmp = 0;

            if (idx >= 31)
                return 0;

            short i;

            // The direction of the first two entries tells whether the table's speeds rise or
            // fall, so one walk serves both orders.
            if ((tab30J[idx].item[1].Velocita - tab30J[idx].item[0].Velocita) >= 0)
            {
                i = 1;

                // The walk stops at the first entry not beyond kmh, at the second-to-last slot
                // (Numero - 1), or before an entry whose speed is 0, which ends the used part of
                // the table. The pair (i - 1, i) then brackets kmh, or is the last pair when kmh
                // lies past the end.
                while ((kmh > tab30J[idx].item[i].Velocita) && (i < (tab30J[idx].Numero - 1)) && (tab30J[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }
            else
            {
                i = 1;

                while ((kmh < tab30J[idx].item[i].Velocita) && (i < (tab30J[idx].Numero - 1)) && (tab30J[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }

            // TrasfLinFloat gets the bracketing speed and power pair and the requested speed.
            tmp = TrasfLinFloat(tab30J[idx].item[i - 1].Velocita, tab30J[idx].item[i].Velocita, tab30J[idx].item[i - 1].Potenza, tab30J[idx].item[i].Potenza, kmh);

            // Rounds half away from zero before truncating: 12.4 becomes 12.9 and then 12, while
            // -3.6 becomes -4.1 and then -4.
            if (tmp < 0)
                tmp += (float)(-0.5);
            else
                tmp += (float)(0.5);

            return (short)tmp;
        }

        /// <summary>
        /// Same lookup as Kmh2Watt30J, over the tables30 set.
        /// </summary>
        public short Kmh2Watt30(short idx, short kmh)
        {
            float tmp = 0;

            if (idx >= 31)
                return 0;

            short i;

            if ((tables30[idx].item[1].Velocita - tables30[idx].item[0].Velocita) >= 0)
            {
                i = 1;

                while ((kmh > tables30[idx].item[i].Velocita) && (i < (tables30[idx].Numero - 1)) && (tables30[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }
            else
            {
                i = 1;

                while ((kmh < tables30[idx].item[i].Velocita) && (i < (tables30[idx].Numero - 1)) && (tables30[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }

            tmp = TrasfLinFloat(tables30[idx].item[i - 1].Velocita, tables30[idx].item[i].Velocita, tables30[idx].item[i - 1].Potenza, tables30[idx].item[i].Potenza, kmh);

            if (tmp < 0)
                tmp += (float)(-0.5);
            else
                tmp += (float)(0.5);

            return (short)tmp;
        }

        /// <summary>
        /// Same lookup over tables25, which has a lower limit: levels 26 and above return 0.
        /// </summary>
        public short Kmh2Watt25(short idx, short kmh)
        {
            float tmp = 0;

            if (idx >= 26)
                return 0;

            short i;

            if ((tables25[idx].item[1].Velocita - tables25[idx].item[0].Velocita) >= 0)
            {
                i = 1;

                while ((kmh > tables25[idx].item[i].Velocita) && (i < (tables25[idx].Numero - 1)) && (tables25[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }
            else
            {
                i = 1;

                while ((kmh < tables25[idx].item[i].Velocita) && (i < (tables25[idx].Numero - 1)) && (tables25[idx].item[i + 1].Velocita != 0))
                {
                    i++;
                }
            }

            tmp = TrasfLinFloat(tables25[idx].item[i - 1].Velocita, tables25[idx].item[i].Velocita, tables25[idx].item[i - 1].Potenza, tables25[idx].item[i].Potenza, kmh);

            if (tmp < 0)
                tmp += (float)(-0.5);
            else
                tmp += (float)(0.5);

            return (short)tmp;
        }

        /// <summary>
        /// Torque from power and cadence, using the angular speed 2π·rpm/60 rad/s. For example, 250
        /// W at 90 rpm gives 15000 / 565.49 ≈ 26.5. Zero or negative inputs return 0.
        /// </summary>
        public float WattRpmToNewtonMetre(float watt, float rpm)
        {
            if ((watt > 0) && (rpm > 0))
            {
                return ((float)60.0 * watt) / (6.2831855f * rpm);
            }
            else
                return 0;

        }



        /// <summary>
        /// Returns the lowest brake level, counting from 1, whose tabulated power at the resulting
        /// speed reaches potenza. It returns 0 if none does, and 2 for any firmware family other
        /// than "03" and "04".
        /// </summary>
        public short calcola_freno(short corona, short pignone, short RPM, short potenza)
        {
            short Ris = 0;
            short watt = 0;
            float f;

            // Speed from gearing: with corona 50, pignone 25 and RPM 90, f = 2 × 211.3 / 100 × 90
            // × 60 / 1000 ≈ 22.82. It is passed on as (short)(f × 10) = 228, matching the tables'
            // ten-times scale.
            f = (((((float)corona / (float)pignone) * (SviluppoRuota / 10.0000f)) / (float)100.0) * (float)RPM * (float)(60.0) / (float)(1000.0));
            short i;


            // Family "03" uses the 30-level tables when the third version field starts with "B"
            // and the 25-level tables otherwise; family "04" uses tab30J.
            switch (TestEra.eradll.ver2[0])
            {
                case "03":
                    if (TestEra.eradll.ver2[2].StartsWith("B"))
                    {
                        for (i = 1; i <= 30; i++)
                        {
                            watt = Kmh2Watt30(i, (short)(f * 10));
                            if (watt >= potenza)
                            {
                                Ris = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (i = 1; i <= 25; i++)
                        {
                            watt = Kmh2Watt25(i, (short)(f * 10));
                            if (watt >= potenza)
                            {
                                Ris = i;
                                break;
                            }
                        }
                    }
                    break;

                case "04":
                    for (i = 1; i <= 30; i++)
                    {
                        watt = Kmh2Watt30J(i, (short)(f * 10));
                        if (watt >= potenza)
                        {
                            Ris = i;
                            break;
                        }
                    }
                    break;

                // Unknown firmware gets a fixed level of 2 without any table lookup.
                default:
                    Ris = 2;
                    break;
            }

            return Ris;
        }


        /// <summary>
        /// Same search with the gear ratio given directly. Unlike the other overload, a zero ratio,
        /// cadence or power returns 0, and a power no level reaches returns maxF instead of 0.
        /// </summary>
        public short calcola_freno(float rapporto, short RPM, short potenza)
        {
            if ((rapporto == 0) || (RPM == 0) || (potenza == 0))
                return 0;
            short Ris = 0;
            short watt = 0;
            float f;

            // The same speed as in the other overload: rapporto × SviluppoRuota / 1000 × RPM × 60
            // / 1000.
            f = (((rapporto * (SviluppoRuota / 10.0000f) / 100) * (float)RPM * (float)(60.00) / (float)(1000.00)));
            short i;

            Ris = maxF;

            switch (TestEra.eradll.ver2[0])
            {
                case "03":
                    if (TestEra.eradll.ver2[2].StartsWith("B"))
                    {
                        for (i = 1; i <= 30; i++)
                        {
                            watt = Kmh2Watt30(i, (short)(f * 10));
                            if (watt >= potenza)
                            {
                                Ris = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (i = 1; i <= 25; i++)
                        {
                            watt = Kmh2Watt25(i, (short)(f * 10));
                            if (watt >= potenza)
                            {
                                Ris = i;
                                break;
                            }
                        }
                    }
                    break;

                case "04":
                    for (i = 1; i <= 30; i++)
                    {
                        watt = Kmh2Watt30J(i, (short)(f * 10));
                        if (watt >= potenza)
                        {
                            Ris = i;
                            break;
                        }
                    }

                    break;

                default:
                    Ris = 2;
                    break;
            }

            return Ris;
        }

        /// <summary>
        /// Inverse of the speed formula in calcola_freno: velocita / (rpm × sviluppo_ruota ×
        /// 0.00006). For example, 22.82 / (90 × 2113 × 0.00006) ≈ 2.0. Below 10 rpm it returns 0
        /// rather than divide by a tiny value.
        /// </summary>
        public float calcola_rapporto(float velocita, int rpm, int sviluppo_ruota)
        {
            if (rpm < 10)
                return 0;

            return velocita / ((float)rpm * (float)sviluppo_ruota * (float)0.00006);
        }

        /// <summary>
        /// Speed at which the top brake level (table maxF - 1) produces the given power, by linear
        /// interpolation between two adjacent entries; the result is divided by 10 to undo the
        /// table scale.
        /// </summary>
        public float WattBrakeToKmh(usertab[] arr, int power)
        {
            itemtab[] item = arr[maxF - 1].item;
            // The first entry whose power exceeds the target sets the upper end of the pair.
            int line = Array.FindIndex(item, x => x.Potenza > power);
            // When no entry exceeds the target, the last two entries are used, so the value is
            // extrapolated beyond the table. When the very first entry already exceeds it, index 0
            // is used and the value is extrapolated below the table.
            int index = line == -1 ? item.Length - 2 : Math.Max(0, line - 1);
            itemtab p0 = item[index], p1 = item[index + 1];

            return ((p0.Velocita + ((p1.Velocita - (float)p0.Velocita) / (float)(p1.Potenza - p0.Potenza) * (power - p0.Potenza))) / 10.0f);
        }

        /// <summary>
        /// Writes the brake state as two bytes at buff, Byte1 first. The pointer is a copy, so the
        /// caller's pointer is not advanced.
        /// </summary>
        public unsafe void saveFRENO(byte* buff)
        {
            InvW invw;

            invw = new InvW();

            // On "04" firmware the type is sent as its own command, and the two bytes written
            // below are the brake state alone.
            if (TestEra.eradll.ver2[0] == "04")
            {
                invw.tmp = StatoFreno;
                if (tipoW == 1)
                {
                    unsafe
                    {
                        fixed (byte* buffptr = (&TestEra.eradll.USER_TX[0]))
                        {
                            TrainerProtocol.sendTIPOFRENO(buffptr, 1);
                        }
                    }
                }
                else
                {
                    unsafe
                    {
                        fixed (byte* buffptr = (&TestEra.eradll.USER_TX[0]))
                        {
                            TrainerProtocol.sendTIPOFRENO(buffptr, 0);
                        }
                    }
                }
            }
            else
            {
                // Without a separate type command, tipoW 1 is encoded by adding 10000 to the brake
                // state. For example, level 5 becomes 10005.
                if (tipoW == 1)
                    invw.tmp = (short)(StatoFreno + 10000);
                else
                    invw.tmp = StatoFreno;
            }
            *buff++ = invw.Byte1;
            *buff++ = invw.Byte0;
        }

        /// <summary>
        /// Parses the fields of receiveBuffer from index 2; the buff argument is not read. Fields
        /// are ended by ';', and the text before the first ';' is discarded. Returns true on the
        /// 0x03 end byte and false if the buffer ends without one.
        /// </summary>
        public bool leggiD(char[] buff)
        {
            int appoggio = 0;
            StringBuilder stmp = new StringBuilder();

            // appoggio counts the semicolons seen so far. The field closed by the n-th ';' (n ≥ 2)
            // is stored in slot n - 1: 1 speed, 2 power, 3 distance, 4 time, 5 total distance, 6
            // total time, 7 brake state, 8 wheel value, 10 cadence, 11 version. Slot 9 is skipped.
            for (int i = 2; i < receiveBuffer.Length; i++)
            {

                if (receiveBuffer[i] == ';')

                {
                    // A field that fails to convert, including an empty one, stores 0 instead of
                    // throwing.
                    if (appoggio > 0)
                    {
                        if (appoggio == 1)
                        {
                            try { TestEra.eradll.user.Velocita = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.Velocita = 0; }
                        }
                        if (appoggio == 2)
                        {
                            try { TestEra.eradll.user.Potenza = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.Potenza = 0; }
                        }
                        if (appoggio == 3)
                        {
                            try { TestEra.eradll.user.Spazio = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.Spazio = 0; }
                        }
                        if (appoggio == 4)
                        {
                            try { TestEra.eradll.user.Tempo = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.Tempo = 0; }
                        }
                        if (appoggio == 5)
                        {
                            try { TestEra.eradll.user.SpazioTOT = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.SpazioTOT = 0; }
                        }
                        if (appoggio == 6)
                        {
                            try { TestEra.eradll.user.TempoTOT = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.TempoTOT = 0; }
                        }
                        if (appoggio == 7)
                        {
                            try { TestEra.eradll.user.StatoFreno = Convert.ToInt16(stmp.ToString()); }
                            catch { TestEra.eradll.user.StatoFreno = 0; }
                        }
                        if (appoggio == 8)
                        {
                            try { TestEra.eradll.user.SviluppoRuota = Convert.ToUInt16(stmp.ToString()); }
                            catch { TestEra.eradll.user.SviluppoRuota = 0; }
                        }

                        if (appoggio == 10)
                        {
                            try { TestEra.eradll.user.Cadenza = Convert.ToUInt32(stmp.ToString()); }
                            catch { TestEra.eradll.user.Cadenza = 0; }
                        }
                        if (appoggio == 11)
                        {
                            // The version is only taken when a ';' follows it. AppFeatureLevel
                            // comes from the first two characters of the first dotted part;
                            // TryParse leaves 0 when they are not digits.
                            TestEra.eradll.ver = stmp.ToString();
                            TestEra.eradll.ver2 = TestEra.eradll.ver.Split('.');
                            Int32.TryParse(TestEra.eradll.ver2[0].Substring(0, 2), out TestEra.eradll.AppFeatureLevel);
                        }


                    }
                    appoggio++;
                    stmp.Length = 0;
                }
                else
                {
                    // 0x03 is the same end byte that sendmsg appends, so it ends the reply, and
                    // anything after it is ignored.
                    if (receiveBuffer[i] == Convert.ToInt32("03", 16))
                    {
                        // Fewer than 12 separators means the reply had no version field. The
                        // version then falls back to the "01" family, and the brake state is
                        // capped at 6.
                        if (appoggio < 12)
                        {
                            TestEra.eradll.ver = "01.00.000";
                            TestEra.eradll.ver2 = TestEra.eradll.ver.Split('.');
                            Int32.TryParse(TestEra.eradll.ver2[0].Substring(0, 2), out TestEra.eradll.AppFeatureLevel);
                            if (StatoFreno > 6)
                                StatoFreno = 6;


                        }
                        return true;
                    }
                    stmp.Append(receiveBuffer[i]);
                }

            }
            return false;
        }
        /// <summary>
        /// Frames msg between 0x02 and 0x03 and writes it to serialPort1. When the port is closed,
        /// nothing is sent and no error is shown.
        /// </summary>
        public void sendmsg(string msg)
        {
            txmsg = Convert.ToChar(Convert.ToInt32("02", 16)).ToString();
            txmsg += msg;
            txmsg += Convert.ToChar(Convert.ToInt32("03", 16)).ToString();

            if (serialPort1.IsOpen)

            {
                try
                { serialPort1.Write(txmsg);
                }
                catch
                {
                    // A write failure is treated as a lost link: the status labels are cleared,
                    // initDone is reset, the port is closed, and the selector turns red so that a
                    // port must be chosen again before sending resumes.
                    toolStripStatusLabel1.Text = "---";
                    toolStripStatusLabel2.Text = "---";
                    toolStripStatusLabel3.Text = "";
                    toolStripStatusLabel4.Text = "";
                    initDone = false;
                    serialPort1.Close();
                    toolStripDropDownButton1.ForeColor = Color.Red;
                    toolStripDropDownButton1.Text = "Select COM Port";
                    
                    MessageBox.Show("Link Error", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
        }

         
  
    }
}
