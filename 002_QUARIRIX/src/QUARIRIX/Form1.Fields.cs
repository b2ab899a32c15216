using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using QUARIRIX;


using System.Data.SqlServerCe;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Together with was_forza_pura, this decides whether the curve combo is refreshed: it is
        /// left alone while is_forza_pura holds.
        /// </summary>
        bool is_forza_pura = false; //varaibile per la combo delle curve, se c'è forza pura allora non dovra aggiornarsi, se è stata spuntata va aggiornata quando è tempo x il forza pura
        bool was_forza_pura = false; //varaibile per la combo delle curve, se c'è forza pura allora non dovra aggiornarsi, se è stata spuntata va aggiornata quando è tempo x il forza pura
        bool is_in_stop = false;

        bool block_list_checked = false;                        //true se è già stata passata la block list
        TestEra.eradll.BlockList BlackList = new TestEra.eradll.BlockList();    //block list/black list tipo 2
        TestEra.eradll.BlockList WhiteList = new TestEra.eradll.BlockList();    //white list    tipo 2
        public struct sprint_hiit
        {
            public int tempo_recupero;  //in secondi
            public int watt_recupero;   //in watt
            /// <summary>
            /// The allowed failures must divide ripetizioni_x_serie exactly.
            /// </summary>
            public int numero_fallimenti; //(uguale a "Ripetizioni Consentite") deve essere un numero divisore a ripetizioni_x_serie!
            public bool esci_dopo_fallimenti; //se false allora continua fino alla fine
            public int numero_ripetizioni; //quante ripetizioni ci sono per ogni serie
            public int recupero_tra_serie;  //in sec
            public int sprint_time;  //in ms (10ms!), (usato per sapere quale, che tipo di sprint va fatto in quella fase)
            public int sub_index; //l'index della curva del relativo sprint
            public int tempo, offset_freno, freno_recupero, soglia_riferimento, watt_riferimento, rpm_riferimento;
            public int incremento_soglia, incremento_watt, watt_da_fare, override_watt_riferimento, override_rpm_riferimento;
            public float soglia_fallimento, perce_watt_recupero;
            public bool controllo_fallimenti, usa_media;
            public string tipo_recupero, descrizione;
            public List<int> offset_freno_ripetizione;
        }
        public sprint_hiit HIITSprint = new sprint_hiit();
        public power_peak_test PPTest = new power_peak_test();
        public bool is_pit=false;   //booleano che mi dice se si sta usando un mdday di tipo pit o no

        //sfruttati nell'exe 30
        private int firmware_version_last_number = 0;

        //usata per le varibili del rapporto
        int tick_calcola_rapporto = 0;
        float old_rapporto = 0;
        List<float> lista_rapporti = new List<float>();
        

        //##################################################################################################################
        //VARIABILI QUARIRIX
        public usertab[] tables25 = new usertab[26];
        public usertab[] tables30 = new usertab[31];
        public usertab[] tab30J = new usertab[31];
        public usertab[] tabGO = new usertab[5];

        //##################################################################################################################
        //VARIABILI CURVA
        bool curva_inizializzata = false;
        public List<step_curva> dati_curva = new List<step_curva>();
        public short index_curva = 0;
        public short corona_curva = 53;
        public short pignone_curva = 21;
        uint backup_tempo_curva = 0;
        public short rpm_curva = 0;
        public bool fermato = false;
        public bool in_curva = false;
        public float nm_curva_discesa = 0;   //serve per gare a curve (inteso come nm_curva) e non solo
        public float nm_curva_salita = 0;
        uint backup_tempo_curva_smetti_di_pedalare = 0;

        //serve per sapere quale è stato lo step di gara più vicino ad un altro (se in curva la sequenza è cambiata solo) per determinare Nm_modifica_x_aumenta
        public int indice_step_gara_curva = 0;
        //serve per attendere un po di tempo prima di riprendere la pedalata dopo essere fermi
        uint backup_tempo_attesa_ripresa_pedalata = 0;

        //##################################################################################################################
        //VARIABILI CARDIO

        public hr_control controllo_cuore;

        //##################################################################################################################
        //VARIABILI SPRINT
        
        private string sprint_old_desc = String.Empty;   //usata per non ricaricare ogni volta la combo scrivendo cose della tabella inutilmente

        //##################################################################################################################
        //VARIABILI TEST_JOULE
        bool virtual_run=false;
        public int index_step_test_joule = 0;
        public UInt32 tempo_iniziale_test_joule = 0;
        bool test_joule_inizializzato = false;
        public List<step_test_joule> lista_step_test_joule = new List<step_test_joule>();

        //##################################################################################################################
        //VARIABILI JOULE
        public int index_step_progressione_joule = 0;
        public UInt32 tempo_iniziale_progressione_joule = 0;
        public UInt32 tempo_iniziale_progressione_joule_rpm = 0;
        bool progressione_joule_inizializzato = false;
        public List<step_progressione_joule> lista_step_progressione_joule = new List<step_progressione_joule>();

        //##################################################################################################################
        //VARIABILI HIIT SPRINT
        public bool pre_time_done = false;   //usato per determinare quando è stato fatto pre_time che indica che è appena stato messo in stato attivo
        public int pre_time = 7;
        public UInt32 pre_time_start = 0;   //serve per determinare quando ha iniziato a fare pre time

        public UInt32 hiit_sprint_start_time = 0;
        public int hiit_sprint_step_index = 0;

        public int hiit_sprint_num_fallimenti=0;

        /// <summary>
        /// This start time must survive the step-index reset that restarts the timing during
        /// recovery.
        /// </summary>
        public UInt32 hiit_sprint_recupero_start_time = 0; //mi serve perchè il reset dello step index durante il recupero mi fa restart del tempo, quindi devo avere anche questo che non deve essere resettato

        public bool hiit_sprint_is_recupero = false;   //mi serve per capire se sto facendo recupero o se sono in attesa della prossima ripetizione della serie

        //liste con le medie di watt, cad e bpm di ogni reppetizione
        public List<int> hiit_rep_watt_list=new List<int>();
        public List<int> hiit_rep_rpm_list=new List<int>();
        public List<int> hiit_rep_bpm_list = new List<int>();
        public int hiit_rep_index=0;

        //booleano per vedere se ho appena iniziato la serie, 
        //se true non conterà i fallimenti la prima volta, 
        //se false se lo farà
        bool first_step_done = false;

        //soglia che verrà usata sullo step
        public int hiit_sprint_soglia_fallimento_calcolata=0;

        public int hiit_sprint_freno_da_mettere = 0;

        public int hiit_sprint_pre_freno_da_mettere = 0;

        private List<ripetizione_sprint> hiit_lista_ripetizioni = new List<ripetizione_sprint>();

        public bool hiit_sprint_inizializzato = false;
        //##################################################################################################################
        //VARIABILI SPRINT
        public UInt32 sprint_start_time = 0;
        public int sprint_step_index = 0;

        /// <summary>
        /// While stopped, the program answers at most once every 100 ms, counted from this start
        /// time.
        /// </summary>
        public UInt32 stop_start_time = 0;   //rispondo solo ogni 100ms quando sono in stop

        //##################################################################################################################
        //PROGRESSIVE JOULE

        public int PJ_valore_rpm = 0;
        public int PJ_intervallo_tempo_rpm = 0;
        public int PJ_rpm_inizio=0;
        public int PJ_rpm_fine = 0;
        public int PJ_inremento_rpm = 0;
        public bool PJ_max = false;   //se usa il max oppure se usa quella sotto
        public string PJ_rpm_string = String.Empty;

        //##################################################################################################################
        //POWER PEAK TEST
        public int power_peak_test_freno_da_mettere = 0;
        public bool power_peak_test_inizializzato = false;

        //##################################################################################################################
        //VARIABILI PEAK TEST
        public int WattReference = 0;       //opzioni:    900         1600
        public int RpmReference2 = 0;
        public float TorqueReference = 0;
        //##################################################################################################################

        public string APP_OS_VERSION = "";
        public string APP_OS_VERSION_JSON = "";



        /// <summary>
        /// The setup accepts 0, 30 or other numbers. delay_smart_recover takes this value only when
        /// the function is on, and 0 otherwise.
        /// </summary>
        public int DELAY_SETTING_PER_SMART_RECOVER = 30;  //può essere 0, 30 o eventuali altri numeri che si accettano da setup
        public int delay_smart_recover = 0;  //timeout sarà messo a questa quantità se attivo, altrimenti a 0


        //porta default: 1000, in modalità accesspoint
        public ushort PORTA_WIFI = 1000;

        //variabili per timer in committed gara tastini watt
        uint watt_sost_bk_tempo = 0;
        uint watt_sost_inc_tempo = 0;

        //serve per aggiornare displayer Nm in gara
        public float Nm_step = 0;
        public float Nm_tastini = 0;

        //se= true la form si chiude completamente
        public bool chiudi_form = false;

        //variabile per la gara inizialziozata
        bool gara_inizializzata = false;

        ////variabili gara tastini watt
        public int Nm_tastini_watt = 0;
        public int Nm_tastini_watt_FRENO = 0;
        public int indice_step_gara = 0;

        //variabili gara km
        public float km_totali_step = 0;
        public float km_fatti_step = 0;
        public float km_totali_all = 0;

        //per gara da km
        public int appoggio_giri_timer = 0;

        //varibili da fissare con testlib
        public int pendenza = 0;

        //da confermare nelle gare
        public int tempo_step = 0;
        public float velocita_media_step=0;
        public float somma_velocita_step = 0;
        public float velocita_media_step_kmh=0;
        public float somma_totale_km_gara = 0;
        public float velocita_istant = 0;   //variabile che si aggiorna a mano per x tempo poi riparte a fare il computo normola (continua durante il for).
        uint appoggio_tempo=0;

        //tipi di gare reali
        public bool gara_tastini_Nm = false;
        public bool gara_tastini_Nm_WATT = false;
        public bool gara_allenamento_km = false;



        public List<string[]> lista_trnData = new List<string[]>();

        //#########################################################
        //Declare variable for MAP e MAPC
        uint MS_max_watt_test_PI = 0;
        uint MS_watt_rif = 0;
        uint MS_rpm_rif = 0;
        float MS_nm_rif = 0;

        public List<MS_dataS> MS_dAll = new List<MS_dataS>();


        //(step_watt_sost) indica quanto si spostano i watt per ogni passo
        int step_watt_sost = 2;
        bool sost_watt_inizializzata = false;

        bool last_tasto = false;
        bool tasti_premuti = false;   //solo se è true va effettuata qualche pressione

        short counter1 = 0;
        short counter2 = 0;
        short counter3 = 0;

        public string Server_IP=String.Empty;

        private short sensibilita_tastini = 3; //valore di default (e consigliato sia così)

        public string codice_licenza = String.Empty;

        private bool controllo_sotto_40_abilitato = false;  //variabili ausiliarie solo se si attiva la funzione da from1 per il tasto stop nel control test
        /*============================ INIZIO dati ausiliari TEST NM ========================*/
        bool Test_NM_Init_for_disp = false;
        uint Test_NM_tempo_step = 0;
        uint Test_NM_incremento_tempo_per_due = 0;
        uint Test_NM_tempo_trascorso = 0;
        uint Test_NM_step_index = 0;
        uint Test_NM_step_tot = 0;
        float Test_NM_newton_step = 0;
        float Test_NM_newtom_tasto = 0;
        uint Test_NM_rpm_step = 0;
        string Test_NM_rpm_step_string = String.Empty;
        bool Test_NM_Init = false;
        uint Test_NM_backup_timer = 0;
        /*============================ FINE dati ausiliari TEST NM ========================*/


        public bool fSTART = false;         //indica se facoltà in Test
        /// <summary>
        /// appTC counts steps from 1 and appT marks the end of the test at 12 or 22.
        /// </summary>
        private int appT = 0;       //se è 12 o 22 è la fine del test
        private int appTC = 1;      //conta il numero di passi fatti (step)
        private uint simT = 0;      //serve per determinare quando mettere al max il freno all'inizio (viene supercitato il test)
        private bool fsta = false;          //segnala la fine del test
        private bool chiudi = false;        //flag di evento chiudi
        private char[] rxmsg = new char[100];
        private StringBuilder bta = new StringBuilder();
        private StringBuilder nome = new StringBuilder();
        private bool fINI = false;
        private short msgError = 0;
        public short modoFreno2 = 0;
        public short oldStatoFreno = -1;
        public bool StatoFrenoAuto = false;       //Indica se il frenoe in auto 
        public bool connUSB = false;
        public bool connBTH = false;
        public bool firstTIME = true;           //mi dice che è la prima volta in cui partono i messaggi
        private bool uav = true;
        public string bcom = String.Empty;
        public byte typeCONN = 0;
        private byte[] rxmsgC = new byte[100];
        private int hr = 0;
        private float Spazio = 0;
        private short errC = 0;
        private short countAvg = 0;
        /// <summary>
        /// Both averaging buffers hold 20 samples.
        /// </summary>
        private UInt32[] averagePower = new uint[20];
        private UInt32[] averageCadence = new uint[20];
        private short powerSampleCount = 0;
        private bool powerBufferFull = true;
        private short cadenceSampleCount = 0;
        private bool cadenceBufferFull = true;
        /// <summary>
        /// The value -1 means no ring has been selected, or an error occurred.
        /// </summary>
        public int indexC = -1;             //memorizza l'id della corona selezionata, -1 indica un errore
        public UInt32 countA = 0;
        public UInt32 oldCountA = 0;
        public UInt32 kk_ini_rec = 0;           //tipo UInt32
        public int mem_kk_rec = -1;
        public int initialHeartRate = 0;
        public bool fRECU = false;          //valore che dice se il recupero è attivo
        public int ritardo_avviso_freno = 0;
        /// <summary>
        /// The counter is ticked every 100 ms, so 50 ticks give about 5 s before test_pi_eseguito
        /// becomes true.
        /// </summary>
        public int ritardo_dopo_test_PI = 0; //conta 1 ogni 100ms per 50 volte, a fine conteggio rende a true la variabile test_pi_eseguito
        public bool test_pi_eseguito = false;
        bool innesco_sotto_40 = false;
        bool innesco_sotto_40_newton = false;
        private short fStop = 99;           //effettua freno inmmediata
        private short contafre = 0;
        public string nomeMD = "";

        public string sSecretKey = "YOUR_SECRET_KEY_24_CHARS";
        public string sSecretIV = "YOUR_IV8";
        private bool okGraph = false;
        public bool fDEMO = false;
        private uint index = 0;


        private uint contaL = 0;        //conta un sacco di robe in gara!
        private bool fRESET = false;        //serve per capiore se è stato premuto il tasto reset e gestire alcune casistiche inerenti ad alcun tipi di gara

        private short trySP = 0;        //conta i tentativi falliti di apertura porta COM
        private short noCQ = 0;
        private int cntBuffer2 = 0;
        private byte[] appBuffer2 = new byte[20];

        private bool ffT = true;

        private bool fTC = false;
        private int contaS = 0;
        private bool fWMedie = true;        //abilita l'avg delle medie su Avg
        private int offsetT = 0;
        public int fmode = 0;        // setta il modo per funzionalità di freno              //0=MANUAL, 1=TEST
        private int watt_test = 0;
        public int ripe = 0;
        public bool loadP = false;        //dice se hai caricato il profilo
        public bool loadT = false;
        private short contaT1 = 99;     //effettuare il reset OPZIONI
        public short OK_lic = -1;
        public int cp = 0;      //Corona Pignone attuale in uso

        private bool end_bgW1 = false;

        //----- debug -----
        private int cntA = 0;
        private int cntAdbg = 0;
        private int cntAdbg2 = 0;
        //-----------------
        private string label1Potenza = String.Empty;
        private string label2Cadenza = String.Empty;
        private string label3Velocita = String.Empty;
        private string label4Spazio = String.Empty;
        private bool datiMot = false;
        private bool primaV = false;
        private bool fBlink = false;
        private int cBlink = 0;
        public short fCampiona = 0;
        public bool fAutoBPM = false;
        Stopwatch debugStopwatch = new Stopwatch();
        private bool stopSend = false;
        private bool esci = false;


        //inizializzo le variabili per RI Poll (Resist. Increm.

        private bool RI_inizializzato = false;
        private int RI_rpm_100 = 0;
        private float RI_perce_watt = 0;  //percentuale di aumento watt al secondo ogni 100 rpm in più rispetto ai rpm 100
        private int RI_step_rpm = 0;
        private int RI_WATT_RIF = 0;           //ci va messo i watt di riferimento per fare da il giusto aumento dei watt secondo i nuovi rpm


        //ini vars PI
        private uint RI_appoggio_tempo = 0;
        private uint RI_incremento_tempo = 0;
        private uint RI_step_tabella = 0;      //serve per indicare il tempo tra un watt e l'altro (che sia 100 rpm in più watt in più)


        //ini vars PI
        public bool PI_inizializzato = false;
        public int PI_contatore = 0;
        public int PI_step_timer = 0;
        public bool PI_first_time = false;
        public bool PI_innesco = false;
        public bool PI_in_recupero = false;
        public bool PI_backup_eradll = false;
        public bool PI_lancia_grafico_bool = false;

        public float newton_per_l38g = 0;
        public bool test_fatto = false;
        public bool test_sostenibile_fatto = false;
        public string rpmNewtonAppoggio = String.Empty;



        //variabili per il plot
        public bool PI_PS_grafico_recupero = false;
        /*============================ INIZIO dati TEST DINAMOMETRICO ========================*/

        public string[] vett_color = new string[200];


        private bool app_rpm_A = false;   //vengono usate alla fine quando può fare il cambio
        private bool app_rpm_B = false;
        private bool app_rpm_C = false;
        private bool app_rpm_D = false;
        private bool app_rpm_AT = false;
        private bool app_rpm_BT = false;
        private bool app_rpm_CT = false;
        private bool app_rpm_DT = false;
        private int step_tempo_tabella = 0;


        public bool esegui_test = false;

        /*============================ FINE ========================*/

        public struct MS_dataS
        {
            public uint step;
            public int timestamp;
            public uint Potenza;
            public int nm;
            public uint Rpm;
            public int Bpm;
        }


        public tData[] trnData = new tData[nrig];               //struct con i dati delle gare
        public int offset_watt_da_setup = 0;
        public tDataT[] testData = new tDataT[nrig];
        public int stepTOT = 0;         //conta il numero di tutti gli step presenti nella facoltà
        public int stepNOW = 1;         //conta il numero di tutti gli step presenti nella facoltà selezionati ora
        public int TempoTOT = 0;        //tempo Totale della facoltà
        public TimeSpan TrainingTime = new TimeSpan(0, 0, 0);     //Time Span Tempo Totale
        public int indexALL = 0;
        public int indexALL_old = 0;
        /// <summary>
        /// The test data buffer holds at most 30000 samples.
        /// </summary>
        public dataS[] dAll = new dataS[30000];       //struct con i dati delle prove
        public usertab[] tab = new usertab[10];
        /// <summary>
        /// There is one flag per ANT channel, two in all.
        /// </summary>
        public bool[] ChAssigned = new bool[2];     //indicano la presenza o meno dei dispositivi ANT collegati
        public short serialFCANT1 = 0;      //numero seriale del FC ANT 1
        public short serialFCANT2 = 0;      //numero seriale del FC ANT 2
        int increX = 1;
        int increY = 1;
        int increX2 = -1;
        int increY2 = -1;
        public short tipoW = 0;     //uso per indicare se SRM o TENECHO
        private bool primo_step_tempo = true;  //indica se siamo al primo giro di conteggio con il tempo
        private int watt_appoggio = 0;

        public TestPS test = new TestPS();    //struct per memorizzare i dati di un TestPS

        public Stopwatch CronoTest = new Stopwatch();
        public Stopwatch CronoRecupero = new Stopwatch();
        public Atleta player = new Atleta();
        public Atleta target = new Atleta();
        public bool testNoCompatibile = false;

        #region "Variabili per MENU WEB"
        private string nomefileWeb = string.Empty;
        public string urlMD = "http://www.trainer-vendor.example";
        #endregion
        bool fSalva = false;

        bool inTimer1 = false;
        bool lfTimer1 = true;


        #region "Componenti ereditati (*generated*)"
        private System.ComponentModel.IContainer components = null;

        #endregion

        public Form1()
        {
            // The culture is set before InitializeComponent and before any INI value is parsed, so
            // every float shown or parsed on this thread uses "." as decimal separator whatever
            // the Windows locale. The fresh NumberFormatInfo also replaces every other number
            // setting with culture-independent defaults. Only this thread is changed; the thread
            // pool thread used by backgroundWorker1 keeps the system culture unless it is set
            // there.
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name);
            System.Globalization.NumberFormatInfo NumberFormat = new System.Globalization.NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat = NumberFormat;
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;

            InitializeComponent();
            TestEra.eradll.verSoft = Properties.Settings.Default.AppVersion;

            // usertab is indexed in place, so the item arrays must exist before the INI loops
            // write item[j]. Every table holds 100 rows, matching j running 0..99 below.
            for (int i = 0; i < 10; i++) tab[i].item = new itemtab[100];
            for (int i=0;i<26;i++) tables25[i].item = new itemtab[100];
            for (int i = 0; i < 31; i++) tables30[i].item = new itemtab[100];          //tabelline della freno 30
            for (int i = 0; i < 5; i++) tabGO[i].item = new itemtab[100];           //tabelline della nuova freno S4
            for (int i = 0; i < 31; i++) tab30J[i].item = new itemtab[100];           //tabelline della freno 30 J
            String errT = "";


            ManagementINI m25 = new ManagementINI(Application.StartupPath + "\\GDATA25.txt");
            for (short i = 0; i < 26; i++)
            {
                // The key read is the same for every i, so all 26 tables receive the same Numero.
                // Likewise line 531 gives every table the same speed row. Only the "FRENO i" power
                // rows differ per table.
                if (!short.TryParse(m25.ReadKey("TABELLA", "N"), out this.tables25[i].Numero)) errT = ("T" + (i).ToString("000") + "N");
                for (short j = 0; j < 100; j++)
                {
                    // errT keeps only the last failure. Table 3 row 7 gives "T003R007". Loading
                    // goes on after a failure so every key is tried, but the message at line 559
                    // reports just one code.
                    if (!short.TryParse(m25.ReadKey("FRENO " + i.ToString(), "W" + j.ToString()), out this.tables25[i].item[j].Potenza)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                    if (!short.TryParse(m25.ReadKey("VELOCITA", "S" + j.ToString()), out this.tables25[i].item[j].Velocita)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                }
            }
            ManagementINI m30 = new ManagementINI(Application.StartupPath + "\\GDATA30.txt");
            for (short i = 0; i < 31; i++)
            {
                if (!short.TryParse(m30.ReadKey("TABELLA", "N"), out this.tables30[i].Numero)) errT = ("T" + (i).ToString("000") + "N");
                for (short j = 0; j < 100; j++)
                {
                    if (!short.TryParse(m30.ReadKey("FRENO " + i.ToString(), "W" + j.ToString()), out this.tables30[i].item[j].Potenza)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                    if (!short.TryParse(m30.ReadKey("VELOCITA", "S" + j.ToString()), out this.tables30[i].item[j].Velocita)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                }
            }

            ManagementINI m30J = new ManagementINI(Application.StartupPath + "\\GDATA30J.txt");
            for (short i = 0; i < 31; i++)
            {
                if (!short.TryParse(m30J.ReadKey("TABELLA", "N"), out this.tab30J[i].Numero)) errT = ("T" + (i).ToString("000") + "N");
                for (short j = 0; j < 100; j++)
                {
                    if (!short.TryParse(m30J.ReadKey("FRENO " + i.ToString(), "W" + j.ToString()), out this.tab30J[i].item[j].Potenza)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                    if (!short.TryParse(m30J.ReadKey("VELOCITA", "S" + j.ToString()), out this.tab30J[i].item[j].Velocita)) errT = ("T" + (i).ToString("000") + "R" + j.ToString("000"));
                }
            }
            // The wheel development is read only from GDATA30J.txt. A missing value sets errT to
            // "S", which stops the constructor at line 559.
            if (!short.TryParse(m30J.ReadKey("SVILUPPO", "Ruota"), out this.SviluppoRuota)) errT = ("S");

            //per ora niente di nuovo per la nuova freno S4 solo la lettura del file di default

            if (errT != "") { MessageBox.Show("Errore n." + errT, "ERRORE caricamento dati", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            // The protocol gets a reference to this form before any connection is opened, so its
            // callbacks can reach the form from the first message.
            ConnectionForm = new FormCONN(this);
            TrainerProtocol.MainForm = this;
            this.tablesLoaded = 1;


            for (int i = 0; i < 10; i++) tab[i].item = new itemtab[100];
            // Every trnData entry gets an average of 2 and 20-slot program and table arrays before
            // any training data is filled in.
            for (int i = 0; i < nrig; i++)
            {
                trnData[i].mediaV = 2;
                trnData[i].vett_prog = new string[20];
                trnData[i].vett_tab = new string[20];
            }

            TestEra.eradll.user_bu.Freno_Pos = new short[TestEra.eradll.MAX_FRENO_LIMITE]; //spostato qui per non andare in conflitto con la libreria comune che determina il numero di max freno
            TestEra.eradll.user_bu.Tab_WattDiff = new ushort[TestEra.eradll.MAX_DRV_STEPS];
            TestEra.eradll.user_bu.Tab_Inc = new short[TestEra.eradll.MAX_DRV_STEPS];
            TestEra.eradll.user_bu.Tab_Dec = new short[TestEra.eradll.MAX_DRV_STEPS];
            TestEra.eradll.user_bu.dummy = new byte[238];
            TestEra.eradll.user_bu.btName = new char[17];
            TestEra.eradll.user_bu.addr = new byte[4];
            TestEra.eradll.user_bu.mask = new byte[4];
            TestEra.eradll.user_bu.gateway = new byte[4];
            TestEra.eradll.user_bu.name = new char[32];
            TestEra.eradll.user_bu.password = new char[63];
            TestEra.eradll.user_bu.dummy_SerialExt = new uint[4];

            // These struct arrays start null and are sized here, before any code fills them.
            // Freno_Pos and the three Tab_ arrays follow the TestEra.eradll limits; the others
            // have fixed lengths.
            TrainerProtocol.user_bu.Freno_Pos = new short[TestEra.eradll.MAX_FRENO_LIMITE];
            TrainerProtocol.user_bu.Tab_WattDiff = new ushort[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.user_bu.Tab_Inc = new short[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.user_bu.Tab_Dec = new short[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.user_bu.dummy = new byte[238]; 
            TrainerProtocol.user_bu.btName = new char[17];
            TrainerProtocol.user_bu.addr = new byte[4];
            TrainerProtocol.user_bu.mask = new byte[4];
            TrainerProtocol.user_bu.gateway = new byte[4];
            TrainerProtocol.user_bu.name = new char[32];
            TrainerProtocol.user_bu.password = new char[63];
            TrainerProtocol.user_bu.dummy_SerialExt = new uint[4];

            TrainerProtocol.setMEMSTP.Freno_Pos = new short[TestEra.eradll.MAX_FRENO_LIMITE];
            TrainerProtocol.setMEMSTP.Tab_WattDiff = new ushort[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.setMEMSTP.Tab_Inc = new short[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.setMEMSTP.Tab_Dec = new short[TestEra.eradll.MAX_DRV_STEPS];
            TrainerProtocol.setMEMSTP.dummyMEMSTP = new byte[325];
            TrainerProtocol.setMEMSTP.btName = new char[17];

            TrainerProtocol.setMEMDAT.addr = new byte[4];
            TrainerProtocol.setMEMDAT.mask = new byte[4];
            TrainerProtocol.setMEMDAT.gateway = new byte[4];
            TrainerProtocol.setMEMDAT.name = new char[32];
            TrainerProtocol.setMEMDAT.password = new char[63];
            TrainerProtocol.setMEMDAT.dummyMEMDAT = new byte[439];
            TrainerProtocol.setMEMDAT.AntEnabled = new byte[TestEra.eradll.ANT_SETUP_MAX];
            TrainerProtocol.setMEMDAT.dummySetting = new byte[10];


            // Same rule for the run and user blocks: the arrays must exist before any code writes
            // into them.
            TrainerProtocol.setMEMRUN.dummy_Serial = new short[13];
            TrainerProtocol.setMEMRUN.dummyMEMRUN = new byte[460];

            TrainerProtocol.user.dummy_user_Serial = new ushort[13];
            TrainerProtocol.user.dummy_user = new ushort[410];


            toolStripStatusLabel1.Text = "---";
            toolStripStatusLabel2.Text = "---";
            toolStripStatusLabel3.Text = "";
            toolStripStatusLabel4.Text = "";
            label1.Text = "0";
            label2.Text = "0";
            label3.Text = "";
            label4.Text = "";
            label28.Text = "0";
            label52.Text = "-";
            label54.Text = "-";
            label9.Text = "-";
            label10.Text = "-";
            label11.Text = "-";
            label8.Text = "-";
            label17.Text = "-";
            label16.Text = "-";
            label15.Text = "-";
            label14.Text = "-";
            label38.Text = "-";
            label39.Text = "-";
            label19.Text = "";
            button9.Visible = false;
            button10.ForeColor = Color.Lime;
            button12.ForeColor = Color.DarkGray;
            label13.Visible = false;

            // A copy of the image is made and every pixel of the colour at (1,1) becomes
            // transparent, not just the background area.
            Bitmap bitm = new Bitmap(pictureBox1.Image);
            bitm.MakeTransparent(bitm.GetPixel(1, 1));
            pictureBox1.Image = bitm;

            //---------------------
            //  INIZIO INIZIALIZZAZIONE
            //---------------------
            StatoFreno = 0;

            //----------------------------
            //    Load Data Grid
            //----------------------------

            resultGrid.Rows.Clear();
            dGV_da_eseguire.Rows.Clear();

            // The grid was cleared just above, so a failed restore leaves it empty rather than
            // half loaded.
            try
            {
                restore_datagrid(resultGrid);
            }
            catch
            {
                //errore di caricamento della datagrid ignorato (ad esempio se il path non contiene entry)
            }

            try
            {
                restore_datagrid_DE(dGV_da_eseguire);
            }
            catch
            {
                //errore di caricamento della datagrid ignorato (ad esempio se il path non contiene entry)
            }
            //----------------------------
            // Load setting CONFIGURA.INI
            //----------------------------
            TestEra.eradll.syncAuto = 1; //versione base
            try
            {
                ManagementINI setupI = new ManagementINI(Path.GetDirectoryName(Application.ExecutablePath) + "\\CONFIGURA.INI");
                pathFileLingua = setupI.ReadKey("Lingua", "Lang");
                if (!short.TryParse(setupI.ReadKey("FRENO", "Livello"), out this.StatoFreno)) this.StatoFreno = 0;
                if (!Int32.TryParse(setupI.ReadKey("Generali", "SyncAUTO"), out TestEra.eradll.syncAuto)) TestEra.eradll.syncAuto = 1; //versione base

                this.StatoFreno = 4; //per default il freno a 4...poi si aggiusterà in funzione del driver quando andrà in running il test.

                textBox1.Text = this.StatoFreno.ToString();
                if (!short.TryParse(setupI.ReadKey("FASCIA CARDIO", "Tipo"), out this.typeHR)) this.typeHR = 0;
                // non legge piu' il setup
                nMedieG = 4; //per ora forzato a 4 Medie!
                label25.Text = "Med";
                if (setupI.ReadKey("WATT", "Tipo") == "1") tipoW = 1; else tipoW = 0;

                //impostazioni del WiFi
                try
                {
                    int kWIFIMode;
                    string kWIFIPass = String.Empty;
                    string kWIFISSID = String.Empty;
                    string kWIFIIP = String.Empty;
                    string kWIFIMask = String.Empty;
                    string kWIFIGateway = String.Empty;

                    // A missing or unparseable MODE counts as 2. Only 2 selects access point mode
                    // (line 723); any other number selects station mode.
                    if (!int.TryParse(setupI.ReadKey("WiFi", "MODE"), out kWIFIMode)) kWIFIMode = 2;

                    kWIFIPass = setupI.ReadKey("WiFi", "PASSWORD");
                    kWIFISSID = setupI.ReadKey("WiFi", "SSID");
                    kWIFIIP = setupI.ReadKey("WiFi", "IP");
                    kWIFIMask = setupI.ReadKey("WiFi", "MASK");
                    kWIFIGateway = setupI.ReadKey("WiFi", "GATEWAY");


                    if (kWIFIMode == 2)
                    {
                        TestEra.eradll.APmode = true;  //false per Station mode
                    }
                    else
                    {
                        TestEra.eradll.APmode = false;
                    }

                    // Server_IP keeps the configured IP. The station-mode connection below takes
                    // its address from TestEra.eradll.IP_STAmode, not from this value.
                    Server_IP = kWIFIIP;

                }
                catch (Exception)
                {
                }


            }
            catch
            {
                MessageBox.Show("Configuration Error !\n Configura.ini File is corrupt!", "ERROR...", MessageBoxButtons.OK);
                chiudi = true;
            }

            //----------------------------------
            //CARICA LE ETICHETTE RELATIVE ALLA LINGUA SELEZIONATA
            //----------------------------------
            TestEra.eradll.msgfrm = File.ReadAllLines(Path.GetDirectoryName(Application.ExecutablePath) + "\\TEXT\\" + pathFileLingua + "\\text.txt");

            // This is set after the config has been read and before the connection, so its value
            // is the one seen when the board connects.
            TestEra.eradll.user.StatoFreno = -1;

            //---------------------------------
            //   typeCONN=0 disconnected
            //   typeCONN=1 USB
            //   typeCONN=2 Bluetooth
            //---------------------------------

            typeCONN = 0;
            connUSB = false;
            connBTH = false;
            this.nomeMD = "---";
            // ShowDialog blocks until FormCONN closes, and typeCONN is read right after it.
            // FormCONN gets this form, so it is where typeCONN must be set. Leaving it at 0 ends
            // in "No Device found!".
            ConnectionForm.ShowDialog();
            //---------------------------------
            if (typeCONN == 1) { connectBoard(); }
            else if (typeCONN == 2) { connectBTH(); }
            else if (typeCONN == 3)
            {
                string IPSLAVE;
                ushort PORTNDATA;


                // In access point mode the board address is fixed. Both modes use PORTA_WIFI as
                // the port, which is the value passed to connectWIFI.
                if (TestEra.eradll.APmode)
                {
                    IPSLAVE = "192.168.0.1";
                    PORTNDATA = this.PORTA_WIFI;
                }
                else
                {
                    IPSLAVE = TestEra.eradll.IP_STAmode;
                    PORTNDATA = this.PORTA_WIFI;
                }




                if (!connectWIFI(IPSLAVE, PORTA_WIFI))
                {
                    MessageBox.Show("Impossibile connettersi!", "WIFI ERROR...", MessageBoxButtons.OK);
                }
            }
            else if (typeCONN == 99) { connectBoard(); typeCONN = 1; } //Winmate
            else
            {
                MessageBox.Show("No Device found!", "ERROR...", MessageBoxButtons.OK);
            }

            // The graphics are initialised only after the connection attempt, whatever its result.
            InitGraphic();


            //25 espansible, se 26 freno base
            if (TestEra.eradll.ver2[0] == "01") maxF = 6;
            else if (TestEra.eradll.ver2[0] == "02") maxF = 25;
            else if (TestEra.eradll.ver2[0] == "03")
            {
                if (TestEra.eradll.ver2[2].StartsWith("A")) maxF = 25; else maxF = 30;
            }
            else if (TestEra.eradll.ver2[0] == "04") maxF = 30;
            else maxF = 30;

            // SRM  ver[1] = 00; TENECHO ver[1]=01
            if (TestEra.eradll.ver2[0] == "01" || TestEra.eradll.ver2[0] == "02")
            {
                tipoW = 0;
            }
            else
            {
                if (TestEra.eradll.ver2[1] == "01") tipoW = 1;
            }
            if (typeHR == 0) label24.Text = "ANT+ (PC)";
            else
            {
                // Cardio type 1 is turned back to 0 on boards "01" and "02", so the PC ANT+
                // receiver is used there.
                if (typeHR == 1 && (TestEra.eradll.ver2[0] == "01" || TestEra.eradll.ver2[0] == "02"))
                {
                    typeHR = 0;
                    label24.Text = "ANT+ (PC)";
                }
                else if (typeHR == 1) label24.Text = "ANT+ (MD)";
                else if (typeHR == 2) label24.Text = "BT";
                else label24.Text = "N/D";
            }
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
            if (tipoW == 1) label20.Text = "SRM";
            else if (tipoW == 0) label20.Text = "QUARIRIX";
            else label20.Text = "N/D";
            //MD25!!
            if (TestEra.eradll.ver2[1] == "01")
            {
                button2.Visible = false;
                button11.Visible = false;
                nMedieG = 1;
                label25.Text = "No";
                label38.Visible = false;
                label39.Visible = false;
                pictureBox5.Visible = false;
                button14.Visible = false;
                toolStripStatusLabel11.Visible = false;
                toolStripStatusLabel11.Visible = false;
            }
            else
            {
                try
                {
                    // Characters 2-3 of the third version field give the build level, e.g. "A23…"
                    // gives 23, which is below 24 and hides toolStripStatusLabel11. A field
                    // shorter than 3 characters makes Substring throw. The catch then leaves
                    // AppBuildLevel unchanged and the label stays visible.
                    if (!int.TryParse(TestEra.eradll.ver2[2].Substring(1, 2), out TestEra.eradll.AppBuildLevel)) TestEra.eradll.AppBuildLevel = 0;
                    if (TestEra.eradll.AppBuildLevel < 24) toolStripStatusLabel11.Visible = false;
                }
                catch { }
                label29.Visible = false;
                pictureBox8.Visible = false;
            }

            // RESET runs before timer1 and backgroundWorker1 start, so both begin from the reset
            // state. The worker, which carries the board communication, starts last.
            RESET(true);      //reset SYS
            timer1.Enabled = true;  //abilito il timer per gestire tutto
            backgroundWorker1.RunWorkerAsync();     //avvio il backgorund con comunicazioni
        }




    }
}
