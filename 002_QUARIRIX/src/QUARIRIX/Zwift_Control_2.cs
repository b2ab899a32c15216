/*
 * Shows a rider's live power, cadence, heart rate, torque and speed, and lets the user step
 * through chainring and sprocket gears drawn as image buttons. The constructor builds the
 * controls, then start() binds a fixed pool of 3 chainring and 14 sprocket buttons and sets
 * default user data. load_settings() then reads optional JSON files beside the executable, and
 * mostra_marce() shows one button per gear with the active one highlighted. A 50 ms timer polls
 * the player object of the owning Form1 and refreshes the labels, computing speed from the active
 * gear pair and the saved wheel circumference. After the setup dialog closes, the gears are
 * redrawn and all three files are written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;

namespace QUARIRIX
{
    public class Zwift_Control_2 : Form
    {
        

        ///VARIABILI DI CLASSE
        #region variabili_di_classe

        private int index_corona_attiva = 0;
        /// <summary>
        /// Positions in lista_corone and lista_pignoni of the highlighted gears; reset_all() sets
        /// both to 0 on every redraw, and the PIU/MENO handlers keep them inside the list bounds.
        /// </summary>
        private int index_pignone_attivo = 0;

        /// <summary>
        /// Each gear carries the button at the same index in lista_bottoni_corone, so list order
        /// decides where a chainring is drawn.
        /// </summary>
        public List<gear> lista_corone = new List<gear>();

        public List<gear> lista_pignoni = new List<gear>();


        /// <summary>
        /// Filled once by start() in a fixed order; get_gear_list pairs saved gears with these
        /// buttons by index, so a saved file may hold at most 3 chainrings and 14 sprockets or
        /// lista_btn[i] throws.
        /// </summary>
        public List<Button> lista_bottoni_corone = new List<Button>();
        public List<Button> lista_bottoni_pignoni = new List<Button>();

        public List<gear_ser> lista_corone_ser = new List<gear_ser>();
        public List<gear_ser> lista_pignoni_ser = new List<gear_ser>();

        //parametri zwift
        public uint peso_atleta = 70;
        /// <summary>
        /// Defaults copied into user_data by start(); a loaded athlete file replaces user_data but
        /// leaves these fields unchanged.
        /// </summary>
        public uint peso_bici = 0;
        public uint sviluppo_ruota = 2095;


        /// <summary>
        /// Each path is the executable's folder joined with a file name from application settings.
        /// </summary>
        string file_dati_atleta = Application.StartupPath + "\\" + Properties.Settings.Default.zwift_file_dati_utente;
        string file_dati_corone = Application.StartupPath + "\\" + Properties.Settings.Default.zwift_file_corone;
        string file_dati_pignoni = Application.StartupPath + "\\" + Properties.Settings.Default.zwift_file_pignoni;

        /// <summary>
        /// Built from the defaults, then replaced from file if one exists; its sviluppo is read on
        /// every timer tick as the wheel circumference in millimetres.
        /// </summary>
        public dati_utente user_data;
        /// <summary>
        /// Owning form whose player supplies the Watt, RPM and HR values polled by the timer.
        /// </summary>
        Form1 frm1;
        #endregion

        /// <summary>
        /// Order matters: InitializeComponent creates the buttons that start() adds to the lists,
        /// and load_settings needs those lists to pair saved gears with buttons before mostra_marce
        /// draws them.
        /// </summary>
        public Zwift_Control_2(Form1 f1)
        {
            //inizializzo tutto
            InitializeComponent();

            frm1 = f1;

            start();
            
            //provo a caricare i dati salvati
            load_settings();
            mostra_marce();

        }


        /// <summary>
        /// Runs every 50 ms on the UI thread. Torque comes from P = τ·ω with ω = 2π·rpm/60, so 200
        /// W at 90 rpm gives 12000 / 565.5 ≈ 21.2 Nm; it stays 0.0 when either value is zero. Speed
        /// is shown only when both gear lists are non-empty; rpm is truncated to int first (89.7
        /// becomes 89), and the gradient passed is 0.
        /// </summary>
        private void main_timer_Tick(object sender, EventArgs e)
        {
            float watt = frm1.player.Watt;
            float rpm = frm1.player.RPM;
            int hrm = frm1.player.HR;
            float nm = 0;

            if (watt > 0 && rpm > 0) nm = 60 * watt / ((float)(2 * Math.PI * rpm));

            lb_watt.Text = watt.ToString("0");
            lb_rpm.Text = rpm.ToString("0");
            lb_bpm.Text = hrm.ToString();
            lb_nm.Text = nm.ToString("0.0");

            // the window has no gradient: pendenza 0
            if (lista_corone.Count > 0 && lista_pignoni.Count > 0)
                lb_speed.Text = get_speed(lista_corone[index_corona_attiva].value, lista_pignoni[index_pignone_attivo].value, (int)user_data.sviluppo, (int)rpm, 0).ToString("0.0");
        }


        /// <summary>
        /// estrae la lista serializzabile da quella gear
        /// </summary>
        /// <param name="lista"></param>
        /// <returns></returns>
        private List<gear_ser> get_serializable_gear_list(List<gear> lista)
        {
            // Copies only name and value, dropping the button, and keeps list order so a reload
            // re-pairs each gear with the same button.
            List<gear_ser> L1 = new List<gear_ser>();

            foreach (gear g in lista)
            {
                gear_ser g_ser = new gear_ser(g.name, g.value);

                L1.Add(g_ser);
            }

            return L1;
        }


        /// <summary>
        /// ricostruisce la lista gear dalla lista serializzabile letta dal file
        /// </summary>
        /// <param name="lista_ser"></param>
        /// <param name="lista_btn"></param>
        /// <returns></returns>
        private List<gear> get_gear_list(List<gear_ser> lista_ser, List<Button> lista_btn)
        {
            // The i-th saved gear gets the i-th button, so lista_btn must have at least as many
            // entries as lista_ser.
            List<gear> L1 = new List<gear>();

            for (int i = 0; i < lista_ser.Count; i++)
            {
                gear g = new gear(lista_ser[i].name, lista_ser[i].value, lista_btn[i]);


                L1.Add(g);
            }

            return L1;
        }


      

        /// <summary>
        /// salvataggio dei dati su file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="objectToWrite"></param>
        /// <param name="append"></param>
        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            // With append false, FileMode.Create truncates any existing file; every call here
            // passes false, so each save replaces the whole file.
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(objectToWrite));
            }
        }


        /// <summary>
        /// caricamento dei dati da file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static T ReadFromJsonFile<T>(string filePath)
        {
            // FileMode.Open throws when the file is absent, which is why load_settings checks
            // File.Exists first; the whole file is read before deserializing.
            using (Stream stream = File.Open(filePath, FileMode.Open))
            using (StreamReader reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }


        /// <summary>
        /// salva le liste corone e consentrica correnti
        /// </summary>
        private void save_settings()
        {
            // Writes the three files one after another, each replacing the previous content.
            WriteToJsonFile<dati_utente>(file_dati_atleta, user_data, false);

            WriteToJsonFile<List<gear_ser>>(file_dati_corone, get_serializable_gear_list(lista_corone), false);
            WriteToJsonFile<List<gear_ser>>(file_dati_pignoni, get_serializable_gear_list(lista_pignoni), false);
        }

        /// <summary>
        /// recupera le liste corone e consentrica salvati
        /// </summary>
        private void load_settings()
        {
            // Each file is optional: a missing one leaves the defaults from start() or an empty
            // gear list. Only JsonException is caught, so when a later file is malformed, the
            // files already read stay assigned while the rest keep their defaults; I/O errors
            // reach the constructor.
            try
            {
                //vedo se esiste
                if (File.Exists(file_dati_atleta))
                {
                    //leggo il file e inizializzo il testo attuale.
                    user_data = ReadFromJsonFile<dati_utente>(file_dati_atleta);
                }

                if (File.Exists(file_dati_corone))
                {
                    //leggo il file e inizializzo il testo attuale.
                    lista_corone = get_gear_list(ReadFromJsonFile<List<gear_ser>>(file_dati_corone), lista_bottoni_corone);
                }

                if (File.Exists(file_dati_pignoni))
                {
                    //leggo il file e inizializzo il testo attuale.
                    lista_pignoni = get_gear_list(ReadFromJsonFile<List<gear_ser>>(file_dati_pignoni), lista_bottoni_pignoni);
                }
            }
            catch (JsonException)
            {
            }
        }

        /// <summary>
        /// ShowDialog blocks until the setup form closes and does not dispose it, hence the
        /// explicit Dispose. The redraw also resets both active indices to 0 before the data is
        /// saved.
        /// </summary>
        private void btn_setup_Click(object sender, EventArgs e)
        {

            Form_Zwift_Setup_2 fs = new Form_Zwift_Setup_2(this);
            fs.ShowDialog();
            fs.Dispose();

            mostra_marce();

            //salvo i dati sul disco
            save_settings();

        }

        /// <summary>
        /// mostra i bottoni delle marce delle liste, con quella attiva evidenziata
        /// </summary>
        private void mostra_marce()
        {
            //resetto tutto
            reset_all();

            //rendo visibili i bottondi selezionati
            if (lista_corone.Count > 0)
            {
                // reset_all() has already hidden every button and zeroed the indices, so after
                // each redraw the first chainring and first sprocket are highlighted; _211750_128
                // marks idle gears and _211751_128 the active one.
                foreach (gear g in lista_corone)
                {


                    g.button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;
                    g.button.Text = g.name;
                    g.button.Visible = true;

                }

                //seleziono la corona attiva
                lista_corone[index_corona_attiva].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;

            }


            if (lista_pignoni.Count > 0)
            {
                foreach (gear g in lista_pignoni)
                {


                    g.button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;
                    g.button.Text = g.name;
                    g.button.Visible = true;

                }

                //seleziono il pignone attivo
                lista_pignoni[index_pignone_attivo].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;

            }
        }




        #region bottoni_setup
        /// <summary>
        /// The Count - 1 guard also covers an empty list, since 0 &gt;= -1 returns at once. The old
        /// button is repainted as idle before the index moves, so only one gear is ever
        /// highlighted.
        /// </summary>
        private void button_PIU_corona_Click(object sender, EventArgs e)
        {
            if (index_corona_attiva >= (lista_corone.Count - 1)) return;

            lista_corone[index_corona_attiva].button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;

            index_corona_attiva++;

            lista_corone[index_corona_attiva].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;
        }

        /// <summary>
        /// Returns at index 0, which is also the only index possible when the list is empty.
        /// </summary>
        private void button_MENO_pignone_Click(object sender, EventArgs e)
        {
            if (index_pignone_attivo == 0) return;

            lista_pignoni[index_pignone_attivo].button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;

            index_pignone_attivo--;

            lista_pignoni[index_pignone_attivo].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;
        }

        /// <summary>
        /// Same bounds guard and repaint order as the chainring handler, applied to the sprocket
        /// list.
        /// </summary>
        private void button_PIU_pignone_Click(object sender, EventArgs e)
        {
            if (index_pignone_attivo >= (lista_pignoni.Count - 1)) return;

            lista_pignoni[index_pignone_attivo].button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;

            index_pignone_attivo++;

            lista_pignoni[index_pignone_attivo].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;
        }

        private void button_MENO_corona_Click(object sender, EventArgs e)
        {
            if (index_corona_attiva == 0) return;

            lista_corone[index_corona_attiva].button.BackgroundImage = QUARIRIX.Properties.Resources._211750_128;

            index_corona_attiva--;

            lista_corone[index_corona_attiva].button.BackgroundImage = QUARIRIX.Properties.Resources._211751_128;
        }
        #endregion




        /// <summary>
        /// A value type, so foreach works on copies, but button is a reference, so assigning its
        /// properties changes the real control.
        /// </summary>
        public struct gear
        {
            public string name;
            public int value;
            public Button button;


            public gear(string nome, int valore, Button btn)
            {
                this.name = nome;
                this.value = valore;
                this.button = btn;

            }
        }


        /// <summary>
        /// rappresentazione serializzabile della struttura 'corona o pignone' da salvare su disco
        /// </summary>
        [Serializable()]
        public struct gear_ser
        {
            /// <summary>
            /// Json.NET writes these public field names as keys, so renaming one means older files
            /// no longer fill it.
            /// </summary>
            public string name;
            public int value;

            public gear_ser(string nome, int valore)
            {
                this.name = nome;
                this.value = valore;
            }
        }


        /// <summary>
        /// serializza i dati dell'utente
        /// </summary>
        [Serializable()]
        public struct dati_utente
        {
            /// <summary>
            /// Serialized by field name like gear_ser; sviluppo is the wheel circumference in
            /// millimetres used by get_speed.
            /// </summary>
            public uint peso_at;
            public uint peso_bi;
            public uint sviluppo;

            public dati_utente(uint peso_atleta, uint peso_bici, uint sviluppo_ruota)
            {
                this.peso_at = peso_atleta;
                this.peso_bi = peso_bici;
                this.sviluppo = sviluppo_ruota;
            }
        }

        /// <summary>
        /// inizializza la struttura e setta le variabili
        /// </summary>
        private void start()
        {
            // Sprockets are added from 13 down to 0, so sprocket index 0 is SprocketButton13 at
            // the right edge (x 1155) and index 13 is SprocketButton0 at x 336.
            lista_bottoni_corone.Add(ChainringButton0);
            lista_bottoni_corone.Add(ChainringButton1);
            lista_bottoni_corone.Add(ChainringButton2);

            lista_bottoni_pignoni.Add(SprocketButton13);
            lista_bottoni_pignoni.Add(SprocketButton12);
            lista_bottoni_pignoni.Add(SprocketButton11);
            lista_bottoni_pignoni.Add(SprocketButton10);
            lista_bottoni_pignoni.Add(SprocketButton9);
            lista_bottoni_pignoni.Add(SprocketButton8);
            lista_bottoni_pignoni.Add(SprocketButton7);
            lista_bottoni_pignoni.Add(SprocketButton6);
            lista_bottoni_pignoni.Add(SprocketButton5);
            lista_bottoni_pignoni.Add(SprocketButton4);
            lista_bottoni_pignoni.Add(SprocketButton3);
            lista_bottoni_pignoni.Add(SprocketButton2);
            lista_bottoni_pignoni.Add(SprocketButton1);
            lista_bottoni_pignoni.Add(SprocketButton0);

            index_corona_attiva = 0;
            index_pignone_attivo = 0;


            //nascondo tutti i bottoni
            foreach (Button bt in lista_bottoni_corone)
            {
                bt.Visible = false;
            }

            foreach (Button bt in lista_bottoni_pignoni)
            {
                bt.Visible = false;
            }


            //instanzio la variabile user_data
            user_data = new dati_utente(peso_atleta, peso_bici, sviluppo_ruota);
        }


        /// <summary>
        /// Hides the whole pool so buttons beyond a shortened list stay hidden, and zeroes both
        /// indices so they cannot point past a shorter list.
        /// </summary>
        private void reset_all()
        {
            //nascondo tutti i bottoni
            foreach (Button bt in lista_bottoni_corone)
            {
                bt.Visible = false;
            }

            foreach (Button bt in lista_bottoni_pignoni)
            {
                bt.Visible = false;
            }

            index_corona_attiva = 0;
            index_pignone_attivo = 0;
        }


        /// <summary>
        /// restituisce la velocità in km all'ora
        /// </summary>
        /// <param name="corona"></param>
        /// <param name="pignone"></param>
        /// <param name="sviluppo_ruota"></param>
        /// <param name="rpm"></param>
        /// <param name="pendenza"></param>
        /// <returns></returns>
        private float get_speed(int corona, int pignone, int sviluppo_ruota, int rpm, float pendenza)
        {
            // Formula per calcolare la velocità: V(km/h)=Sviluppo ×n×60/ 10^6

            //fermi non si va
            if ((pendenza >= 0.0f) && rpm < 1) return 0.0f;

            // sviluppio ruota in mm
            // pignone = denti ruota
            // n = rpm = ciclo completo rotazione al minuto = regime mulinata

            //corona i mm sono stati portati a km
            float velocita_kmh = 0;



            if (pendenza < 0.0f)
            {
            }
            else
            {
                // rpm × chainring/sprocket gives wheel revolutions per minute; × circumference
                // gives mm per minute, × 60 mm per hour, / 10^6 km/h. Example: 90 rpm, 50/25
                // teeth, 2095 mm gives 90 × 2 × 2095 × 60 / 10^6 ≈ 22.6 km/h. The float cast keeps
                // 50/17 from truncating to 2.
                velocita_kmh = rpm * ((float)corona / pignone) * sviluppo_ruota * (60.0f / (float)Math.Pow(10d, 6d));
            }

            return velocita_kmh;
        }


        /// <summary>
        /// Disposing components also releases main_timer, which was created inside that container,
        /// so ticks stop.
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
        /// main_timer is enabled here with a 50 ms interval, so ticks start without a separate
        /// Start call; since they run on the UI thread, the constructor finishes loading before the
        /// first one.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zwift_Control_2));
            this.SprocketButton13 = new Button();
            this.SprocketButton12 = new Button();
            this.SprocketButton11 = new Button();
            this.SprocketButton10 = new Button();
            this.SprocketButton9 = new Button();
            this.SprocketButton8 = new Button();
            this.SprocketButton7 = new Button();
            this.SprocketButton6 = new Button();
            this.SprocketButton5 = new Button();
            this.SprocketButton4 = new Button();
            this.SprocketButton3 = new Button();
            this.SprocketButton2 = new Button();
            this.SprocketButton1 = new Button();
            this.button_MENO_pignone = new Button();
            this.button_MENO_corona = new Button();
            this.button_PIU_pignone = new Button();
            this.button_PIU_corona = new Button();
            this.btn_setup = new Button();
            this.lb_speed = new Label();
            this.label14 = new Label();
            this.lb_bpm = new Label();
            this.ChainringButton2 = new Button();
            this.ChainringButton1 = new Button();
            this.pictureBox3 = new PictureBox();
            this.ChainringButton0 = new Button();
            this.label13 = new Label();
            this.lb_rpm = new Label();
            this.label11 = new Label();
            this.label12 = new Label();
            this.lb_watt = new Label();
            this.pictureBox2 = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.SprocketButton0 = new Button();
            this.pictureBox4 = new PictureBox();
            this.pictureBox5 = new PictureBox();
            this.label1 = new Label();
            this.lb_nm = new Label();
            this.main_timer = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox5)).BeginInit();
            this.SuspendLayout();
            // 
            // SprocketButton13
            // 
            this.SprocketButton13.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton13.BackgroundImage = ((Image)(resources.GetObject("P13.BackgroundImage")));
            this.SprocketButton13.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton13.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton13.FlatAppearance.BorderSize = 0;
            this.SprocketButton13.FlatStyle = FlatStyle.Flat;
            this.SprocketButton13.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton13.ForeColor = Color.White;
            this.SprocketButton13.Location = new Point(1155, 9);
            this.SprocketButton13.Name = "SprocketButton13";
            this.SprocketButton13.Size = new Size(63, 56);
            this.SprocketButton13.TabIndex = 5;
            this.SprocketButton13.Text = " ";
            this.SprocketButton13.UseVisualStyleBackColor = true;
            // 
            // SprocketButton12
            // 
            this.SprocketButton12.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton12.BackgroundImage = ((Image)(resources.GetObject("P12.BackgroundImage")));
            this.SprocketButton12.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton12.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton12.FlatAppearance.BorderSize = 0;
            this.SprocketButton12.FlatStyle = FlatStyle.Flat;
            this.SprocketButton12.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton12.ForeColor = Color.White;
            this.SprocketButton12.Location = new Point(1092, 9);
            this.SprocketButton12.Name = "SprocketButton12";
            this.SprocketButton12.Size = new Size(63, 56);
            this.SprocketButton12.TabIndex = 18;
            this.SprocketButton12.Text = " ";
            this.SprocketButton12.UseVisualStyleBackColor = true;
            // 
            // SprocketButton11
            // 
            this.SprocketButton11.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton11.BackgroundImage = ((Image)(resources.GetObject("P11.BackgroundImage")));
            this.SprocketButton11.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton11.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton11.FlatAppearance.BorderSize = 0;
            this.SprocketButton11.FlatStyle = FlatStyle.Flat;
            this.SprocketButton11.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton11.ForeColor = Color.White;
            this.SprocketButton11.Location = new Point(1029, 9);
            this.SprocketButton11.Name = "SprocketButton11";
            this.SprocketButton11.Size = new Size(63, 56);
            this.SprocketButton11.TabIndex = 22;
            this.SprocketButton11.Text = " ";
            this.SprocketButton11.UseVisualStyleBackColor = true;
            // 
            // SprocketButton10
            // 
            this.SprocketButton10.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton10.BackgroundImage = ((Image)(resources.GetObject("P10.BackgroundImage")));
            this.SprocketButton10.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton10.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton10.FlatAppearance.BorderSize = 0;
            this.SprocketButton10.FlatStyle = FlatStyle.Flat;
            this.SprocketButton10.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton10.ForeColor = Color.White;
            this.SprocketButton10.Location = new Point(966, 9);
            this.SprocketButton10.Name = "SprocketButton10";
            this.SprocketButton10.Size = new Size(63, 56);
            this.SprocketButton10.TabIndex = 20;
            this.SprocketButton10.Text = " ";
            this.SprocketButton10.UseVisualStyleBackColor = true;
            // 
            // SprocketButton9
            // 
            this.SprocketButton9.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton9.BackgroundImage = ((Image)(resources.GetObject("P9.BackgroundImage")));
            this.SprocketButton9.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton9.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton9.FlatAppearance.BorderSize = 0;
            this.SprocketButton9.FlatStyle = FlatStyle.Flat;
            this.SprocketButton9.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton9.ForeColor = Color.White;
            this.SprocketButton9.Location = new Point(904, 9);
            this.SprocketButton9.Name = "SprocketButton9";
            this.SprocketButton9.Size = new Size(63, 56);
            this.SprocketButton9.TabIndex = 21;
            this.SprocketButton9.Text = " ";
            this.SprocketButton9.UseVisualStyleBackColor = true;
            // 
            // SprocketButton8
            // 
            this.SprocketButton8.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton8.BackgroundImage = ((Image)(resources.GetObject("P8.BackgroundImage")));
            this.SprocketButton8.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton8.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton8.FlatAppearance.BorderSize = 0;
            this.SprocketButton8.FlatStyle = FlatStyle.Flat;
            this.SprocketButton8.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton8.ForeColor = Color.White;
            this.SprocketButton8.Location = new Point(840, 9);
            this.SprocketButton8.Name = "SprocketButton8";
            this.SprocketButton8.Size = new Size(63, 56);
            this.SprocketButton8.TabIndex = 26;
            this.SprocketButton8.Text = " ";
            this.SprocketButton8.UseVisualStyleBackColor = true;
            // 
            // SprocketButton7
            // 
            this.SprocketButton7.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton7.BackgroundImage = ((Image)(resources.GetObject("P7.BackgroundImage")));
            this.SprocketButton7.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton7.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton7.FlatAppearance.BorderSize = 0;
            this.SprocketButton7.FlatStyle = FlatStyle.Flat;
            this.SprocketButton7.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton7.ForeColor = Color.White;
            this.SprocketButton7.Location = new Point(777, 9);
            this.SprocketButton7.Name = "SprocketButton7";
            this.SprocketButton7.Size = new Size(63, 56);
            this.SprocketButton7.TabIndex = 23;
            this.SprocketButton7.Text = " ";
            this.SprocketButton7.UseVisualStyleBackColor = true;
            // 
            // SprocketButton6
            // 
            this.SprocketButton6.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton6.BackgroundImage = ((Image)(resources.GetObject("P6.BackgroundImage")));
            this.SprocketButton6.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton6.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton6.FlatAppearance.BorderSize = 0;
            this.SprocketButton6.FlatStyle = FlatStyle.Flat;
            this.SprocketButton6.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton6.ForeColor = Color.White;
            this.SprocketButton6.Location = new Point(714, 9);
            this.SprocketButton6.Name = "SprocketButton6";
            this.SprocketButton6.Size = new Size(63, 56);
            this.SprocketButton6.TabIndex = 24;
            this.SprocketButton6.Text = " ";
            this.SprocketButton6.UseVisualStyleBackColor = true;
            // 
            // SprocketButton5
            // 
            this.SprocketButton5.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton5.BackgroundImage = ((Image)(resources.GetObject("P5.BackgroundImage")));
            this.SprocketButton5.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton5.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton5.FlatAppearance.BorderSize = 0;
            this.SprocketButton5.FlatStyle = FlatStyle.Flat;
            this.SprocketButton5.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton5.ForeColor = Color.White;
            this.SprocketButton5.Location = new Point(647, 9);
            this.SprocketButton5.Name = "SprocketButton5";
            this.SprocketButton5.Size = new Size(63, 56);
            this.SprocketButton5.TabIndex = 25;
            this.SprocketButton5.Text = " ";
            this.SprocketButton5.UseVisualStyleBackColor = true;
            // 
            // SprocketButton4
            // 
            this.SprocketButton4.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton4.BackgroundImage = ((Image)(resources.GetObject("P4.BackgroundImage")));
            this.SprocketButton4.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton4.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton4.FlatAppearance.BorderSize = 0;
            this.SprocketButton4.FlatStyle = FlatStyle.Flat;
            this.SprocketButton4.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton4.ForeColor = Color.White;
            this.SprocketButton4.Location = new Point(578, 9);
            this.SprocketButton4.Name = "SprocketButton4";
            this.SprocketButton4.Size = new Size(63, 56);
            this.SprocketButton4.TabIndex = 17;
            this.SprocketButton4.Text = " ";
            this.SprocketButton4.UseVisualStyleBackColor = true;
            // 
            // SprocketButton3
            // 
            this.SprocketButton3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton3.BackgroundImage = ((Image)(resources.GetObject("P3.BackgroundImage")));
            this.SprocketButton3.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton3.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton3.FlatAppearance.BorderSize = 0;
            this.SprocketButton3.FlatStyle = FlatStyle.Flat;
            this.SprocketButton3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton3.ForeColor = Color.White;
            this.SprocketButton3.Location = new Point(525, 9);
            this.SprocketButton3.Name = "SprocketButton3";
            this.SprocketButton3.Size = new Size(63, 56);
            this.SprocketButton3.TabIndex = 19;
            this.SprocketButton3.Text = " ";
            this.SprocketButton3.UseVisualStyleBackColor = true;
            // 
            // SprocketButton2
            // 
            this.SprocketButton2.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton2.BackgroundImage = ((Image)(resources.GetObject("P2.BackgroundImage")));
            this.SprocketButton2.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton2.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton2.FlatAppearance.BorderSize = 0;
            this.SprocketButton2.FlatStyle = FlatStyle.Flat;
            this.SprocketButton2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton2.ForeColor = Color.White;
            this.SprocketButton2.Location = new Point(462, 9);
            this.SprocketButton2.Name = "SprocketButton2";
            this.SprocketButton2.Size = new Size(63, 56);
            this.SprocketButton2.TabIndex = 15;
            this.SprocketButton2.Text = " ";
            this.SprocketButton2.UseVisualStyleBackColor = true;
            // 
            // SprocketButton1
            // 
            this.SprocketButton1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton1.BackgroundImage = ((Image)(resources.GetObject("P1.BackgroundImage")));
            this.SprocketButton1.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton1.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton1.FlatAppearance.BorderSize = 0;
            this.SprocketButton1.FlatStyle = FlatStyle.Flat;
            this.SprocketButton1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton1.ForeColor = Color.White;
            this.SprocketButton1.Location = new Point(399, 9);
            this.SprocketButton1.Name = "SprocketButton1";
            this.SprocketButton1.Size = new Size(63, 56);
            this.SprocketButton1.TabIndex = 14;
            this.SprocketButton1.Text = " ";
            this.SprocketButton1.UseVisualStyleBackColor = true;
            // 
            // button_MENO_pignone
            // 
            this.button_MENO_pignone.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.button_MENO_pignone.BackColor = Color.FromArgb(15, 44, 94);
            this.button_MENO_pignone.BackgroundImage = ((Image)(resources.GetObject("button_MENO_pignone.BackgroundImage")));
            this.button_MENO_pignone.BackgroundImageLayout = ImageLayout.Zoom;
            this.button_MENO_pignone.FlatAppearance.BorderColor = Color.Gray;
            this.button_MENO_pignone.FlatAppearance.BorderSize = 0;
            this.button_MENO_pignone.FlatStyle = FlatStyle.Flat;
            this.button_MENO_pignone.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.button_MENO_pignone.Location = new Point(1232, 134);
            this.button_MENO_pignone.Name = "button_MENO_pignone";
            this.button_MENO_pignone.Size = new Size(74, 74);
            this.button_MENO_pignone.TabIndex = 13;
            this.button_MENO_pignone.UseVisualStyleBackColor = false;
            this.button_MENO_pignone.Click += new EventHandler(this.button_MENO_pignone_Click);
            // 
            // button_MENO_corona
            // 
            this.button_MENO_corona.BackColor = Color.FromArgb(15, 44, 94);
            this.button_MENO_corona.BackgroundImage = ((Image)(resources.GetObject("button_MENO_corona.BackgroundImage")));
            this.button_MENO_corona.BackgroundImageLayout = ImageLayout.Zoom;
            this.button_MENO_corona.FlatAppearance.BorderColor = Color.Gray;
            this.button_MENO_corona.FlatAppearance.BorderSize = 0;
            this.button_MENO_corona.FlatStyle = FlatStyle.Flat;
            this.button_MENO_corona.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.button_MENO_corona.Location = new Point(12, 134);
            this.button_MENO_corona.Name = "button_MENO_corona";
            this.button_MENO_corona.Size = new Size(74, 74);
            this.button_MENO_corona.TabIndex = 12;
            this.button_MENO_corona.UseVisualStyleBackColor = false;
            this.button_MENO_corona.Click += new EventHandler(this.button_MENO_corona_Click);
            // 
            // button_PIU_pignone
            // 
            this.button_PIU_pignone.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.button_PIU_pignone.BackColor = Color.FromArgb(15, 44, 94);
            this.button_PIU_pignone.BackgroundImage = ((Image)(resources.GetObject("button_PIU_pignone.BackgroundImage")));
            this.button_PIU_pignone.BackgroundImageLayout = ImageLayout.Zoom;
            this.button_PIU_pignone.FlatAppearance.BorderColor = Color.Gray;
            this.button_PIU_pignone.FlatAppearance.BorderSize = 0;
            this.button_PIU_pignone.FlatStyle = FlatStyle.Flat;
            this.button_PIU_pignone.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.button_PIU_pignone.Location = new Point(1232, 9);
            this.button_PIU_pignone.Name = "button_PIU_pignone";
            this.button_PIU_pignone.Size = new Size(74, 74);
            this.button_PIU_pignone.TabIndex = 11;
            this.button_PIU_pignone.UseVisualStyleBackColor = false;
            this.button_PIU_pignone.Click += new EventHandler(this.button_PIU_pignone_Click);
            // 
            // button_PIU_corona
            // 
            this.button_PIU_corona.BackColor = Color.FromArgb(15, 44, 94);
            this.button_PIU_corona.BackgroundImage = ((Image)(resources.GetObject("button_PIU_corona.BackgroundImage")));
            this.button_PIU_corona.BackgroundImageLayout = ImageLayout.Zoom;
            this.button_PIU_corona.FlatAppearance.BorderColor = Color.Gray;
            this.button_PIU_corona.FlatAppearance.BorderSize = 0;
            this.button_PIU_corona.FlatStyle = FlatStyle.Flat;
            this.button_PIU_corona.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.button_PIU_corona.Location = new Point(12, 12);
            this.button_PIU_corona.Name = "button_PIU_corona";
            this.button_PIU_corona.Size = new Size(74, 74);
            this.button_PIU_corona.TabIndex = 16;
            this.button_PIU_corona.UseVisualStyleBackColor = false;
            this.button_PIU_corona.Click += new EventHandler(this.button_PIU_corona_Click);
            // 
            // btn_setup
            // 
            this.btn_setup.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btn_setup.FlatAppearance.BorderColor = Color.White;
            this.btn_setup.FlatStyle = FlatStyle.Flat;
            this.btn_setup.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btn_setup.ForeColor = Color.White;
            this.btn_setup.Location = new Point(1224, 89);
            this.btn_setup.Name = "btn_setup";
            this.btn_setup.Size = new Size(85, 35);
            this.btn_setup.TabIndex = 9;
            this.btn_setup.Text = "Setup";
            this.btn_setup.UseVisualStyleBackColor = true;
            this.btn_setup.Click += new EventHandler(this.btn_setup_Click);
            // 
            // lb_speed
            // 
            this.lb_speed.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lb_speed.AutoSize = true;
            this.lb_speed.BackColor = Color.White;
            this.lb_speed.Font = new Font("Courier New", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_speed.ForeColor = Color.Black;
            this.lb_speed.Location = new Point(1090, 161);
            this.lb_speed.Name = "lb_speed";
            this.lb_speed.Size = new Size(26, 27);
            this.lb_speed.TabIndex = 31;
            this.lb_speed.Text = "0";
            // 
            // label14
            // 
            this.label14.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.label14.AutoSize = true;
            this.label14.BackColor = Color.White;
            this.label14.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label14.ForeColor = Color.Black;
            this.label14.Location = new Point(1070, 129);
            this.label14.Name = "label14";
            this.label14.Size = new Size(61, 20);
            this.label14.TabIndex = 32;
            this.label14.Text = "Speed";
            // 
            // lb_bpm
            // 
            this.lb_bpm.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lb_bpm.AutoSize = true;
            this.lb_bpm.BackColor = Color.White;
            this.lb_bpm.Font = new Font("Courier New", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_bpm.ForeColor = Color.FromArgb(246, 12, 26);
            this.lb_bpm.Location = new Point(867, 157);
            this.lb_bpm.Name = "lb_bpm";
            this.lb_bpm.Size = new Size(26, 27);
            this.lb_bpm.TabIndex = 33;
            this.lb_bpm.Text = "0";
            // 
            // ChainringButton2
            // 
            this.ChainringButton2.BackgroundImage = ((Image)(resources.GetObject("C2.BackgroundImage")));
            this.ChainringButton2.BackgroundImageLayout = ImageLayout.Zoom;
            this.ChainringButton2.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.ChainringButton2.FlatAppearance.BorderSize = 0;
            this.ChainringButton2.FlatStyle = FlatStyle.Flat;
            this.ChainringButton2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ChainringButton2.ForeColor = Color.White;
            this.ChainringButton2.Location = new Point(219, 12);
            this.ChainringButton2.Name = "ChainringButton2";
            this.ChainringButton2.Size = new Size(63, 56);
            this.ChainringButton2.TabIndex = 8;
            this.ChainringButton2.Text = " ";
            this.ChainringButton2.UseVisualStyleBackColor = true;
            // 
            // ChainringButton1
            // 
            this.ChainringButton1.BackgroundImage = ((Image)(resources.GetObject("C1.BackgroundImage")));
            this.ChainringButton1.BackgroundImageLayout = ImageLayout.Zoom;
            this.ChainringButton1.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.ChainringButton1.FlatAppearance.BorderSize = 0;
            this.ChainringButton1.FlatStyle = FlatStyle.Flat;
            this.ChainringButton1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ChainringButton1.ForeColor = Color.White;
            this.ChainringButton1.Location = new Point(160, 12);
            this.ChainringButton1.Name = "ChainringButton1";
            this.ChainringButton1.Size = new Size(63, 56);
            this.ChainringButton1.TabIndex = 7;
            this.ChainringButton1.Text = " ";
            this.ChainringButton1.UseVisualStyleBackColor = true;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.pictureBox3.BackgroundImage = QUARIRIX.Properties.Resources._183303_128_2;
            this.pictureBox3.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox3.Location = new Point(782, 105);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(189, 105);
            this.pictureBox3.TabIndex = 27;
            this.pictureBox3.TabStop = false;
            // 
            // ChainringButton0
            // 
            this.ChainringButton0.BackgroundImage = QUARIRIX.Properties.Resources.gear_inactive2;
            this.ChainringButton0.BackgroundImageLayout = ImageLayout.Zoom;
            this.ChainringButton0.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.ChainringButton0.FlatAppearance.BorderSize = 0;
            this.ChainringButton0.FlatStyle = FlatStyle.Flat;
            this.ChainringButton0.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ChainringButton0.ForeColor = Color.White;
            this.ChainringButton0.Location = new Point(93, 12);
            this.ChainringButton0.Name = "ChainringButton0";
            this.ChainringButton0.Size = new Size(63, 56);
            this.ChainringButton0.TabIndex = 6;
            this.ChainringButton0.Text = " ";
            this.ChainringButton0.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.label13.AutoSize = true;
            this.label13.BackColor = Color.White;
            this.label13.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label13.ForeColor = Color.FromArgb(246, 12, 26);
            this.label13.Location = new Point(825, 123);
            this.label13.Name = "label13";
            this.label13.Size = new Size(108, 20);
            this.label13.TabIndex = 34;
            this.label13.Text = "Hearth Rate";
            // 
            // lb_rpm
            // 
            this.lb_rpm.AutoSize = true;
            this.lb_rpm.BackColor = Color.White;
            this.lb_rpm.Font = new Font("Courier New", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_rpm.ForeColor = Color.FromArgb(2, 201, 233);
            this.lb_rpm.Location = new Point(409, 153);
            this.lb_rpm.Name = "lb_rpm";
            this.lb_rpm.Size = new Size(26, 27);
            this.lb_rpm.TabIndex = 35;
            this.lb_rpm.Text = "0";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.BackColor = Color.White;
            this.label11.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label11.ForeColor = Color.FromArgb(26, 179, 30);
            this.label11.Location = new Point(171, 119);
            this.label11.Name = "label11";
            this.label11.Size = new Size(47, 20);
            this.label11.TabIndex = 36;
            this.label11.Text = "Watt";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.BackColor = Color.White;
            this.label12.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label12.ForeColor = Color.FromArgb(2, 201, 233);
            this.label12.Location = new Point(402, 119);
            this.label12.Name = "label12";
            this.label12.Size = new Size(46, 20);
            this.label12.TabIndex = 37;
            this.label12.Text = "Rpm";
            // 
            // lb_watt
            // 
            this.lb_watt.AutoSize = true;
            this.lb_watt.BackColor = Color.White;
            this.lb_watt.Font = new Font("Courier New", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_watt.ForeColor = Color.FromArgb(26, 179, 30);
            this.lb_watt.Location = new Point(179, 161);
            this.lb_watt.Name = "lb_watt";
            this.lb_watt.Size = new Size(26, 27);
            this.lb_watt.TabIndex = 38;
            this.lb_watt.Text = "0";
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImage = QUARIRIX.Properties.Resources._183303_128_2;
            this.pictureBox2.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox2.Location = new Point(326, 105);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(189, 105);
            this.pictureBox2.TabIndex = 28;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = QUARIRIX.Properties.Resources._183303_128_2;
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox1.Location = new Point(107, 105);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(189, 105);
            this.pictureBox1.TabIndex = 29;
            this.pictureBox1.TabStop = false;
            // 
            // SprocketButton0
            // 
            this.SprocketButton0.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.SprocketButton0.BackgroundImage = ((Image)(resources.GetObject("P0.BackgroundImage")));
            this.SprocketButton0.BackgroundImageLayout = ImageLayout.Zoom;
            this.SprocketButton0.FlatAppearance.BorderColor = Color.FromArgb(15, 44, 94);
            this.SprocketButton0.FlatAppearance.BorderSize = 0;
            this.SprocketButton0.FlatStyle = FlatStyle.Flat;
            this.SprocketButton0.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.SprocketButton0.ForeColor = Color.White;
            this.SprocketButton0.Location = new Point(336, 9);
            this.SprocketButton0.Name = "SprocketButton0";
            this.SprocketButton0.Size = new Size(70, 59);
            this.SprocketButton0.TabIndex = 10;
            this.SprocketButton0.Text = " ";
            this.SprocketButton0.UseVisualStyleBackColor = true;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.pictureBox4.BackgroundImage = QUARIRIX.Properties.Resources._183303_128_2;
            this.pictureBox4.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox4.Location = new Point(1011, 105);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new Size(187, 105);
            this.pictureBox4.TabIndex = 30;
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox5
            // 
            this.pictureBox5.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.pictureBox5.BackgroundImage = QUARIRIX.Properties.Resources._183303_128_2;
            this.pictureBox5.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox5.Location = new Point(549, 105);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new Size(189, 105);
            this.pictureBox5.TabIndex = 27;
            this.pictureBox5.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.White;
            this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(227, 189, 42);
            this.label1.Location = new Point(592, 123);
            this.label1.Name = "label1";
            this.label1.Size = new Size(115, 20);
            this.label1.TabIndex = 34;
            this.label1.Text = "NewtonMetro";
            // 
            // lb_nm
            // 
            this.lb_nm.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.lb_nm.AutoSize = true;
            this.lb_nm.BackColor = Color.White;
            this.lb_nm.Font = new Font("Courier New", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lb_nm.ForeColor = Color.FromArgb(227, 189, 42);
            this.lb_nm.Location = new Point(630, 157);
            this.lb_nm.Name = "lb_nm";
            this.lb_nm.Size = new Size(26, 27);
            this.lb_nm.TabIndex = 33;
            this.lb_nm.Text = "0";
            // 
            // main_timer
            // 
            this.main_timer.Enabled = true;
            this.main_timer.Interval = 50;
            this.main_timer.Tick += new EventHandler(this.main_timer_Tick);
            // 
            // Zwift_Control_2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(15, 44, 94);
            this.ClientSize = new Size(1345, 222);
            this.Controls.Add(this.SprocketButton13);
            this.Controls.Add(this.SprocketButton12);
            this.Controls.Add(this.SprocketButton11);
            this.Controls.Add(this.SprocketButton10);
            this.Controls.Add(this.SprocketButton9);
            this.Controls.Add(this.SprocketButton8);
            this.Controls.Add(this.SprocketButton7);
            this.Controls.Add(this.SprocketButton6);
            this.Controls.Add(this.SprocketButton5);
            this.Controls.Add(this.SprocketButton4);
            this.Controls.Add(this.SprocketButton3);
            this.Controls.Add(this.SprocketButton2);
            this.Controls.Add(this.SprocketButton1);
            this.Controls.Add(this.button_MENO_pignone);
            this.Controls.Add(this.button_MENO_corona);
            this.Controls.Add(this.button_PIU_pignone);
            this.Controls.Add(this.button_PIU_corona);
            this.Controls.Add(this.btn_setup);
            this.Controls.Add(this.lb_speed);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.lb_nm);
            this.Controls.Add(this.lb_bpm);
            this.Controls.Add(this.ChainringButton2);
            this.Controls.Add(this.ChainringButton1);
            this.Controls.Add(this.ChainringButton0);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.lb_rpm);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.lb_watt);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.SprocketButton0);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.pictureBox3);
            this.Name = "Zwift_Control_2";
            this.Text = "Zwift_Control_2";
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            ((ISupportInitialize)(this.pictureBox5)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #region controlli
        /// <summary>
        /// Container that owns main_timer, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button button_MENO_pignone;
        private Button button_MENO_corona;
        private Button button_PIU_pignone;
        private Button button_PIU_corona;
        private Button btn_setup;
        private Label lb_speed;
        private Label label14;
        private Label lb_bpm;
        private PictureBox pictureBox3;
        private Label label13;
        private Label lb_rpm;
        private Label label11;
        private Label label12;
        private Label lb_watt;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private PictureBox pictureBox4;
        private PictureBox pictureBox5;
        private Label label1;
        private Label lb_nm;
        /// <summary>
        /// Fixed button pool; its size caps the gears that can be shown at 14 sprockets and 3
        /// chainrings.
        /// </summary>
        public Button SprocketButton13;
        public Button SprocketButton12;
        public Button SprocketButton11;
        public Button SprocketButton10;
        public Button SprocketButton9;
        public Button SprocketButton8;
        public Button SprocketButton7;
        public Button SprocketButton6;
        public Button SprocketButton5;
        public Button SprocketButton4;
        public Button SprocketButton3;
        public Button SprocketButton2;
        public Button SprocketButton1;
        public Button ChainringButton2;
        public Button ChainringButton1;
        public Button ChainringButton0;
        public Button SprocketButton0;
        private System.Windows.Forms.Timer main_timer;
        #endregion
    }
}
