/*
 * Keeps one test session: a fixed 30000-row array of samples that AddPoint fills, summary figures
 * that Fine computes, and a TestPSSetup holding the test settings. loadDati and saveDati move the
 * whole session through one binary file in a fixed order: header values, the sample count, the
 * sample rows, then the ManagementAtleta, TestPSSetup and Note blocks. A field added on one side
 * must be added at the same place on the other. Fine derives WattSoglia and HeartSoglia by
 * reducing the player's averages by a percentage interpolated over test duration from the setup's
 * anchors. TestPSSetup also loads and saves its settings as INI keys through ManagementINI,
 * clamping ranges on load.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace QUARIRIX
{
    public class TestPS
    {
        public long IDTrainer = 0;
        public String Name = "";
        public DateTime data = DateTime.Now;
        public String TrainerName = "";
        public ManagementAtleta atDati = new ManagementAtleta();
        public TestPSSetup setup = new TestPSSetup();
        public Note note = new Note();
        public TimeSpan durata = new TimeSpan();
        public TimeSpan tempoTarget = new TimeSpan();
        private String Eta;
        public float veloTarget = 0;
        public float Watt_it1 = 0;
        public float Watt_it2 = 0;
        public float WattSoglia = 0;
        public float CorrezioneStima = 0;
        public float WattPeso = 0;
        public float AvgWatt = 0;
        public float WattMax = 0;
        public float AvgSpeed = 0;
        public float MaxSpeed = 0;
        public float AvgRPM = 0;
        public float MaxRPM = 0;
        public float AvgHeart = 0;
        public float MaxHeart = 0;
        public float HeartSoglia = 0;
        public float CorrezioneStimaFC = 0;
        public int StartBpm = 0;
        public TimeSpan tempoRecupero = new TimeSpan();
        /// <summary>
        /// Index of a dAll row chosen by Fine; it stays unchanged when no row qualifies.
        /// </summary>
        public int SelPunto = 0;
        /// <summary>
        /// Set by Fine to the sample count at the end of the test; the SelPunto search starts from
        /// the row before it.
        /// </summary>
        public uint kk_ini_rec = 0;
        public byte StatoTest = 0;
        public byte StatoFreno;
        public int primoP = 0, ultimoP = 0;
        /// <summary>
        /// One sample row. Tempo is not stored in the session file, and the file's field order is
        /// the one in loadDati and saveDati, not this declaration order.
        /// </summary>
        public struct dataS
        {
            public TimeSpan Tempo;
            public float Velocita;
            public uint Potenza;
            public uint Rpm;
            public Int32 heartrate;
            public float avgVelocita;
            public uint avgPotenza;
            public uint AverageRpm;
            public Int32 avgheartrate;
            public float spare1;
            public float spare2;
            public float spare3;
            public float spare4;
            public int proto;
        }

        //Byte di running
        public dataS[] dAll = new dataS[30000];
        /// <summary>
        /// Number of rows AddPoint has filled, and the next index it writes; dAll has 30000 slots,
        /// so AddPoint throws IndexOutOfRangeException once CountA reaches 30000.
        /// </summary>
        public int CountA = 0;

        /// <summary>
        /// Reads a session written by saveDati field by field in the same order; the leading int is
        /// read and discarded. On any failure the file is closed and the exception rethrown, and
        /// fields already assigned keep their new values.
        /// </summary>
        public void loadDati(String fileName)
        {
            BinaryReader file = null;
            try
            {
                file = new BinaryReader(File.Open(fileName, FileMode.Open));
                file.ReadInt32(); //Versione Programma;
                Name = file.ReadString();
                // Parsed with the current culture, which matches the DateTime.ToString that
                // saveDati writes.
                data = Convert.ToDateTime(file.ReadString());
                IDTrainer = file.ReadInt64();
                TrainerName = file.ReadString();
                // A failed read of tempoTarget is swallowed here, and the field keeps its prior
                // value.
                try
                {
                    tempoTarget = TimeSpan.FromMilliseconds(file.ReadDouble());
                }
                catch
                { }
                veloTarget = file.ReadSingle();
                durata = TimeSpan.FromMilliseconds(file.ReadDouble());
                Watt_it1 = file.ReadSingle();
                Watt_it2 = file.ReadSingle();
                WattSoglia = file.ReadSingle();
                CorrezioneStima = file.ReadSingle();
                WattPeso = file.ReadSingle();
                AvgWatt = file.ReadSingle();
                WattMax = file.ReadSingle();
                AvgSpeed = file.ReadSingle();
                MaxSpeed = file.ReadSingle();
                AvgRPM = file.ReadSingle();
                MaxRPM = file.ReadSingle();
                AvgHeart = file.ReadSingle();
                MaxHeart = file.ReadSingle();
                HeartSoglia = file.ReadSingle();
                CorrezioneStimaFC = file.ReadSingle();
                SelPunto = file.ReadInt32();
                StartBpm = file.ReadInt32();
                kk_ini_rec = file.ReadUInt32();
                tempoRecupero = TimeSpan.FromMilliseconds(file.ReadDouble());
                // saveDati writes CountA as an int and it is read back as UInt32; both are four
                // bytes.
                CountA = (int)file.ReadUInt32();
                // Reads CountA + 1 rows (indices 0 to CountA), the same count saveDati writes.
                // Example: CountA 599 means 600 rows.
                for (uint j = 0; j <= CountA; j++)
                {
                    dAll[j].Potenza = file.ReadUInt32();
                    // The range checks copy the previous sample's value, or 0 on the first row
                    // (j = 0), which has none. Potenza is unsigned, so only the upper bound can
                    // trigger.
                    if ((dAll[j].Potenza > 3000) || (dAll[j].Potenza < 0)) dAll[j].Potenza = j > 0 ? dAll[j - 1].Potenza : 0; //Temp
                    dAll[j].Velocita = file.ReadSingle();
                    // Velocity is a float, so both bounds apply here: a reading of -1 or 250
                    // becomes the previous row's value.
                    if ((dAll[j].Velocita > 200) || (dAll[j].Velocita < 0)) dAll[j].Velocita = j > 0 ? dAll[j - 1].Velocita : 0; //Temp
                    dAll[j].Rpm = file.ReadUInt32();
                    if ((dAll[j].Rpm > 400) || (dAll[j].Rpm < 0)) dAll[j].Rpm = j > 0 ? dAll[j - 1].Rpm : 0; //Temp
                    // heartrate and avgheartrate are taken as read, with no range check.
                    dAll[j].heartrate = file.ReadInt32();
                    dAll[j].avgPotenza = file.ReadUInt32();
                    if ((dAll[j].avgPotenza > 3000) || (dAll[j].avgPotenza < 0)) dAll[j].avgPotenza = j > 0 ? dAll[j - 1].avgPotenza : 0; //Temp
                    dAll[j].avgVelocita = file.ReadSingle();
                    if ((dAll[j].avgVelocita > 200) || (dAll[j].avgVelocita < 0)) dAll[j].avgVelocita = j > 0 ? dAll[j - 1].avgVelocita : 0; //Temp
                    dAll[j].AverageRpm = file.ReadUInt32();
                    if ((dAll[j].AverageRpm > 400) || (dAll[j].AverageRpm < 0)) dAll[j].AverageRpm = j > 0 ? dAll[j - 1].AverageRpm : 0; //Temp
                    dAll[j].avgheartrate = file.ReadInt32();
                    dAll[j].spare1 = file.ReadSingle();
                    dAll[j].spare2 = file.ReadSingle();
                    dAll[j].spare3 = file.ReadSingle();
                    dAll[j].spare4 = file.ReadSingle();
                    dAll[j].Tempo = TimeSpan.FromSeconds(CountA);
                    dAll[j].proto = file.ReadInt32();
                }
                // The three sub-blocks follow the sample rows and must stay in the order saveDati
                // writes them.
                atDati.Read(file);
                setup.Read(file);
                note.Read(file);
                file.Close();
            }
            catch
            {
                if (file != null)
                    file.Close();
                throw;
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The leading 200 is the value that loadDati
        /// reads and discards.
        /// </summary>
        public void saveDati(String FileName)
        {
            // If File.Open throws, nothing is opened and the exception leaves before the try
            // block.
            BinaryWriter file = new BinaryWriter(File.Open(FileName, FileMode.Create));
            try
            {
                file.Write(200); //Versione Programma;
                file.Write(Name);
                file.Write(data.ToString());
                file.Write(IDTrainer);
                file.Write(TrainerName);
                file.Write(tempoTarget.TotalMilliseconds);
                file.Write(veloTarget);
                file.Write(durata.TotalMilliseconds);
                file.Write(Watt_it1);
                file.Write(Watt_it2);
                file.Write(WattSoglia);
                file.Write(CorrezioneStima);
                file.Write(WattPeso);
                file.Write(AvgWatt);
                file.Write(WattMax);
                file.Write(AvgSpeed);
                file.Write(MaxSpeed);
                file.Write(AvgRPM);
                file.Write(MaxRPM);
                file.Write(AvgHeart);
                file.Write(MaxHeart);
                file.Write(HeartSoglia);
                file.Write(CorrezioneStimaFC);
                file.Write(SelPunto);
                file.Write(StartBpm);
                file.Write(kk_ini_rec);
                file.Write(tempoRecupero.TotalMilliseconds);
                // CountA goes out as a four-byte int. The loop then writes rows 0 to CountA
                // inclusive.
                file.Write(CountA);
                for (int j = 0; j <= CountA; j++)
                {
                    // These clamps change dAll in memory as well as in the file, replacing an
                    // out-of-range value with the previous row's value (0 on the first row).
                    if ((dAll[j].Potenza > 3000) || (dAll[j].Potenza < 0)) dAll[j].Potenza = j > 0 ? dAll[j - 1].Potenza : 0; //Temp
                    file.Write(dAll[j].Potenza);
                    if ((dAll[j].Velocita > 200) || (dAll[j].Velocita < 0)) dAll[j].Velocita = j > 0 ? dAll[j - 1].Velocita : 0; //Temp
                    file.Write(dAll[j].Velocita);
                    // Rpm and AverageRpm are written without the clamps that loadDati applies to
                    // them on read.
                    file.Write(dAll[j].Rpm);
                    file.Write(dAll[j].heartrate);
                    if ((dAll[j].avgPotenza > 3000) || (dAll[j].avgPotenza < 0)) dAll[j].avgPotenza = j > 0 ? dAll[j - 1].avgPotenza : 0;
                    file.Write(dAll[j].avgPotenza);
                    if ((dAll[j].avgVelocita > 200) || (dAll[j].avgVelocita < 0)) dAll[j].avgVelocita = j > 0 ? dAll[j - 1].avgVelocita : 0;
                    file.Write(dAll[j].avgVelocita);
                    file.Write(dAll[j].AverageRpm);
                    file.Write(dAll[j].avgheartrate);
                    file.Write(dAll[j].spare1);
                    file.Write(dAll[j].spare2);
                    file.Write(dAll[j].spare3);
                    file.Write(dAll[j].spare4);
                    file.Write(dAll[j].proto);
                }
                atDati.Write(file);
                setup.Write(file);
                note.Write(file);
                file.Close();
            }
            catch
            {
                if (file != null)
                    file.Close();
                throw;
            }
        }

        /// <summary>
        /// Closes a run: fixes durata from the elapsed time crono, fills the summary fields from
        /// player's running figures, and picks SelPunto. It can also cap target.Spazio, which
        /// changes the caller's Atleta.
        /// </summary>
        internal void Fine(TimeSpan crono, Atleta player, Atleta target)
        {
            // The SelPunto search at the end walks back from this index.
            kk_ini_rec = (uint)CountA;

            // Distance and watt tests take the elapsed time as it is.
            if (IsTipoDistanza() || IsTipoWatt())
            {
                durata = crono;
            }
            else
            {
                // Time-type tests snap to the configured length once within a second of it.
                // Example: Secondi 1200 and crono 1199.4 s give durata 1200 s, while crono 1100 s
                // keeps 1100 s.
                if (crono.TotalSeconds > setup.Secondi - 1)
                    durata = new TimeSpan(0, 0, setup.Secondi);
                else
                    durata = crono;
            }

            //Assegna i dati al test
            if (tempoTarget == TimeSpan.MinValue)
                tempoTarget = durata;

            //Calcola le medie ecc ecc ecc...
            if (IsTipoDistanza())
            {
                // Caps the distance at the configured length, then derives km/h. Example: Km 10
                // and Spazio 10400 m give 10000 m; with tempoTarget 20 min (0.3333 h), veloTarget
                // is 30 km/h. A zero tempoTarget yields Infinity through float division instead of
                // throwing.
                if ((float)target.Spazio > setup.Km * 1000.0f)
                    target.Spazio = (uint)(setup.Km * 1000.0f);
                veloTarget = (float)target.Spazio / 1000.0f / (float)tempoTarget.TotalHours;
            }

            AvgWatt = player.avgWatt;
            // CalcolaCorrezione returns a percentage, and dividing by 100 makes it a fraction.
            // Example: durata 30 min and perceStima20 5 give 5 + (0 - 5) * 10 / 20 = 2.5.
            // CorrezioneStima is then 0.025, and an average of 300 W gives WattSoglia 292.5 W.
            CorrezioneStima = (float)CalcolaCorrezione(durata) / 100.0f;
            WattSoglia = player.avgWatt * (1.0f - CorrezioneStima);

            // Without a positive weight, WattPeso keeps its previous value and no division by zero
            // occurs.
            if (player.Peso > 0)
                WattPeso = player.avgWatt / player.Peso;

            WattMax = player.piccoWatt;

            AvgRPM = player.avgRPM;
            MaxRPM = player.piccoRPM;

            AvgSpeed = player.avgKmh;
            MaxSpeed = player.piccoKmh;

            AvgHeart = player.avgHeart;
            MaxHeart = player.piccoHR;

            // The same scheme is used for heart rate with the FC anchors: the average is reduced
            // by the interpolated percentage.
            CorrezioneStimaFC = (float)CalcolaCorrezioneFC(durata) / 100.0f;
            HeartSoglia = player.avgHeart * (1.0f - CorrezioneStimaFC);

            // Walks backward from the last test row to find the latest sample whose power is at or
            // below the average. Row 0 is never checked, and if no row qualifies SelPunto keeps
            // its old value. Example: powers 250, 310, 280, 320 at rows 1-4, with average 290 and
            // kk_ini_rec 5, give SelPunto 3.
            for (int j = ((int)kk_ini_rec - 1); j > 0; j--)
            {
                if ((float)dAll[j].Potenza <= player.avgWatt)
                {
                    SelPunto = j;
                    break;
                }
            }
        }
        /// <summary>
        /// Copies player's current and average readings into the next free row and advances CountA.
        /// Tempo, the spare fields and proto are not set here, so a reused row keeps whatever it
        /// held before.
        /// </summary>
        internal void AddPoint(Atleta player)
        {
            dAll[CountA].heartrate = player.HR;
            dAll[CountA].Potenza = (uint)player.Watt;
            dAll[CountA].Velocita = player.Kmh;
            dAll[CountA].Rpm = (uint)player.RPM;
            dAll[CountA].avgheartrate = (int)player.avgHeart;
            dAll[CountA].avgPotenza = (uint)player.avgWatt;
            dAll[CountA].avgVelocita = player.avgKmh;
            dAll[CountA].AverageRpm = (uint)player.avgRPM;
            CountA++;
        }
        /// <summary>
        /// Piecewise-linear interpolation of a percentage over duration in minutes, between the
        /// setup anchors at 0, 8, 12, 15 and 20 minutes, falling to 0 at 40 minutes. Under 8
        /// minutes, the segment from perceStima0 is used only when perceStima8 is positive.
        /// Example: 10 min with perceStima8 6 and perceStima12 4 gives 6 + (4 - 6) * (10 - 8) / 4 =
        /// 5.
        /// </summary>
        private double CalcolaCorrezione(TimeSpan t)
        {
            double tempMin = t.TotalMinutes;

            if (tempMin >= 40) //40 Min
                return 100.0;
            else if (tempMin >= 20) //20 Min
                return setup.perceStima20 + ((0 - setup.perceStima20) * (tempMin - 20) / (40 - 20));
            else if (tempMin >= 15) //15 Min
                return setup.perceStima15 + ((setup.perceStima20 - setup.perceStima15) * (tempMin - 15) / (20 - 15));
            else if (tempMin >= 12) //12 Min
                return setup.perceStima12 + ((setup.perceStima15 - setup.perceStima12) * (tempMin - 12) / (15 - 12));
            else if (tempMin >= 8) //8 Min
                return setup.perceStima8 + ((setup.perceStima12 - setup.perceStima8) * (tempMin - 8) / (12 - 8));
            else if (setup.perceStima8 > 0)
                return setup.perceStima0 + ((setup.perceStima8 - setup.perceStima0) * (tempMin - 0) / 8);
            else
                return 100.0;
        }
        /// <summary>
        /// Same interpolation as CalcolaCorrezione, over the perceStimaFC anchors, used for the
        /// heart-rate figure.
        /// </summary>
        private double CalcolaCorrezioneFC(TimeSpan t)
        {
            double tempMin = t.TotalMinutes;

            if (tempMin >= 40) //40 Min
                return 100.0;
            else if (tempMin >= 20) //20 Min
                return setup.perceStimaFC20 + ((0 - setup.perceStimaFC20) * (tempMin - 20) / (40 - 20));
            else if (tempMin >= 15) //15 Min
                return setup.perceStimaFC15 + ((setup.perceStimaFC20 - setup.perceStimaFC15) * (tempMin - 15) / (20 - 15));
            else if (tempMin >= 12) //12 Min
                return setup.perceStimaFC12 + ((setup.perceStimaFC15 - setup.perceStimaFC12) * (tempMin - 12) / (15 - 12));
            else if (tempMin >= 8) //8 Min
                return setup.perceStimaFC8 + ((setup.perceStimaFC12 - setup.perceStimaFC8) * (tempMin - 8) / (12 - 8));
            else if (setup.perceStimaFC8 > 0)
                return setup.perceStimaFC0 + ((setup.perceStimaFC8 - setup.perceStimaFC0) * (tempMin - 0) / 8);
            else
                return 100.0;
        }

        /// <summary>
        /// Tipo comes from TestPSSetup. LoadFromFile keeps it at 0 or 1, while setup.Read in
        /// loadDati takes any stored value.
        /// </summary>
        internal bool IsTipoDistanza()
        {
            return (setup.Tipo == 0);
        }
        internal bool IsTipoTempo()
        {
            return (setup.Tipo == 1);
        }
        internal bool IsTipoWatt()
        {
            return (setup.Tipo == 2);
        }
        /// <summary>
        /// Every type other than distance, the watt type included, shows durata.
        /// </summary>
        internal String SetupString()
        {
            if (IsTipoDistanza())
                return "Distanza: " + setup.Km.ToString("0.000") + " Km - Freno: " + setup.Freno.ToString() + " - Watt Target: " + setup.WattTarget.ToString() + "W";
            else
                return "Tempo: " + durata.ToString() + " - Freno: " + setup.Freno.ToString() + " - Watt Target: " + setup.WattTarget.ToString() + "W";
        }
        /// <summary>
        /// Clears the run counters before a new run. The rows in dAll and the summary fields are
        /// left as they are, and AddPoint overwrites rows from index 0. tempoTarget becomes zero,
        /// not TimeSpan.MinValue, so Fine does not replace it with durata.
        /// </summary>
        internal void Reset()
        {
            tempoTarget = TimeSpan.FromMilliseconds(0);
            CountA = 0;
            kk_ini_rec = 0;
            SelPunto = 0;
            StatoTest = 0;
            StartBpm = 0;
            StatoFreno = setup.Freno;
        }
    } //End Class TestPS


    /// <summary>
    /// Test settings kept in two forms: INI keys through LoadFromFile and SaveToFile, and a short
    /// binary block through Read and Write that sits inside a session file.
    /// </summary>
    public class TestPSSetup
    {
        public int AvvioTest = 0;
        public int Tipo = 0; //0-Distanza 1-Tempo 2-Watt
        public int Secondi = 0;
        public float Km = 0;
        public byte Freno;
        public int WattTarget;
        public short nMedieG = -1;
        public short nMedie;
        public float scheletro_test = 0;
        public int watt_auto_test = 0;
        public bool Vheart = false;
        public float scheletro_recupero = 0;
        public bool fRecup = false;
        public int TipoSoglia = 0;
        public int SogliaRecupero = 0;
        public byte FrenoRecupero = 0;
        public float percWatt = 0;
        public int watt_fissi = 0;
        public bool StampaGraficoGenerico = false;
        public bool StampaGraficoWattBpm = false;
        public bool StampaGraficoBpmTempo = false;
        public bool StampaGraficoRecupero = false;
        public double perceW11 = 0;
        public double perceH11 = 0;
        public double perceW21 = 0;
        public double perceH21 = 0;
        public double perceW22 = 0;
        public double perceH22 = 0;
        public double perceW31 = 0;
        public double perceH31 = 0;
        public double perceW32 = 0;
        public double perceH32 = 0;
        public double perceW41 = 0;
        public double perceH41 = 0;
        public double perceW42 = 0;
        public double perceH42 = 0;
        public double perceW51 = 0;
        public double perceH51 = 0;
        public double perceW52 = 0;
        public double perceH52 = 0;
        public double perceW61 = 0;
        public double perceH61 = 0;
        public double perceW62 = 0;
        public double perceH62 = 0;
        public double perceW71 = 0;
        public double perceH71 = 0;
        public double perceW72 = 0;
        public double perceH72 = 0;
        public double perceStima0 = 0;
        public double perceStima8 = 0;
        public double perceStima12 = 0;
        public double perceStima15 = 0;
        public double perceStima20 = 0;
        public double perceStimaFC0 = 0;
        public double perceStimaFC8 = 0;
        public double perceStimaFC12 = 0;
        public double perceStimaFC15 = 0;
        public double perceStimaFC20 = 0;

        /// <summary>
        /// A missing or unparsable key leaves the field 0 or false, since TryParse sets its out
        /// value to the default on failure; the range checks then apply. Example: Tempo 20000
        /// resets Secondi to 0, and an absent PosizioneFreno gives Freno 1.
        /// </summary>
        internal void LoadFromFile(String fileName)
        {
            ManagementINI a = new ManagementINI(fileName);
            Int32.TryParse(a.ReadKey("TEST_PS", "Avvio"), out AvvioTest);
            if ((AvvioTest < 0) || (AvvioTest > 1)) AvvioTest = 0;
            Int32.TryParse(a.ReadKey("TEST_PS", "Tipo"), out Tipo);
            // A Tipo of 2 from the INI falls back to 0 here, though Read in the binary block
            // accepts it.
            if ((Tipo < 0) || (Tipo > 1)) Tipo = 0;
            Int32.TryParse(a.ReadKey("TEST_PS", "Tempo"), out Secondi);
            if ((Secondi < 0) || (Secondi > 10800)) Secondi = 0;
            Single.TryParse(a.ReadKey("TEST_PS", "Km"), out Km);
            Int32.TryParse(a.ReadKey("TEST_PS", "WattTarget"), out WattTarget);
            Byte.TryParse(a.ReadKey("TEST_PS", "PosizioneFreno"), out Freno);
            if (Freno < 1) Freno = 1;
            // Boolean.TryParse accepts the True/False text that bool.ToString writes in
            // SaveToFile.
            Boolean.TryParse(a.ReadKey("TEST_PS", "HR_Visibile"), out Vheart);
            Boolean.TryParse(a.ReadKey("RECUPERO_PS", "FlagRecupero"), out fRecup);
            Int32.TryParse(a.ReadKey("RECUPERO_PS", "SogliaRecupero"), out SogliaRecupero);
            Int32.TryParse(a.ReadKey("RECUPERO_PS", "TipoSoglia"), out TipoSoglia);
            Byte.TryParse(a.ReadKey("RECUPERO_PS", "FrenoRecupero_PS"), out FrenoRecupero);

            perceW11 = LoadPerce(a, "perce W11");
            perceH11 = LoadPerce(a, "perce H11");
            perceW21 = LoadPerce(a, "perce W21");
            perceH21 = LoadPerce(a, "perce H21");
            perceW22 = LoadPerce(a, "perce W22");
            perceH22 = LoadPerce(a, "perce H22");
            perceW31 = LoadPerce(a, "perce W31");
            perceH31 = LoadPerce(a, "perce H31");
            perceW32 = LoadPerce(a, "perce W32");
            perceH32 = LoadPerce(a, "perce H32");
            perceW41 = LoadPerce(a, "perce W41");
            perceH41 = LoadPerce(a, "perce H41");
            perceW42 = LoadPerce(a, "perce W42");
            perceH42 = LoadPerce(a, "perce H42");
            perceW51 = LoadPerce(a, "perce W51");
            perceH51 = LoadPerce(a, "perce H51");
            perceW52 = LoadPerce(a, "perce W52");
            perceH52 = LoadPerce(a, "perce H52");
            perceW61 = LoadPerce(a, "perce W61");
            perceH61 = LoadPerce(a, "perce H61");
            perceW62 = LoadPerce(a, "perce W62");
            perceH62 = LoadPerce(a, "perce H62");
            perceW71 = LoadPerce(a, "perce W71");
            perceH71 = LoadPerce(a, "perce H71");
            perceW72 = LoadPerce(a, "perce W72");
            perceH72 = LoadPerce(a, "perce H72");

            StampaGraficoGenerico = LoadBool(a, "Generico");
            StampaGraficoWattBpm = LoadBool(a, "WattBpm");
            StampaGraficoBpmTempo = LoadBool(a, "BpmTempo");
            StampaGraficoRecupero = LoadBool(a, "Recupero");

            perceStima0 = LoadPerceStima(a, "perce 0 min");
            perceStima8 = LoadPerceStima(a, "perce 8 min");
            perceStima12 = LoadPerceStima(a, "perce 12 min");
            perceStima15 = LoadPerceStima(a, "perce 15 min");
            perceStima20 = LoadPerceStima(a, "perce 20 min");

            perceStimaFC0 = LoadPerceStima(a, "perceFC 0 min");
            perceStimaFC8 = LoadPerceStima(a, "perceFC 8 min");
            perceStimaFC12 = LoadPerceStima(a, "perceFC 12 min");
            perceStimaFC15 = LoadPerceStima(a, "perceFC 15 min");
            perceStimaFC20 = LoadPerceStima(a, "perceFC 20 min");
        }
        /// <summary>
        /// A chart flag is true only for the integer 1, the form SaveToFile writes. The "-Errore"
        /// string, text and any other number give false.
        /// </summary>
        private bool LoadBool(ManagementINI mINI, string p)
        {
            Int32 tPerce = 0;
            if (mINI.ReadKey("SETUP GRAFICO", p) != "-Errore")
            {
                if (!Int32.TryParse(mINI.ReadKey("SETUP GRAFICO", p), out tPerce))
                    tPerce = 0;
            }
            else
                tPerce = 0;
            return tPerce == 1;
        }
        /// <summary>
        /// Reads from the PERC.SOGLIE REPORT section and clamps to 0..500, with unparsable text
        /// giving 0. Example: 650 becomes 500, and -3 becomes 0.
        /// </summary>
        private double LoadPerce(ManagementINI mINI, string p)
        {
            double tPerce = 0;
            if (!double.TryParse(mINI.ReadKey("PERC.SOGLIE REPORT", p), out tPerce))
                tPerce = 0;
            if (tPerce < 0) tPerce = 0;
            if (tPerce > 500) tPerce = 500;
            return tPerce;
        }
        /// <summary>
        /// Same as LoadPerce for the PERC.STIMA SOGLIA section, clamped to 0..100, the percentage
        /// range that CalcolaCorrezione interpolates over.
        /// </summary>
        private double LoadPerceStima(ManagementINI mINI, string p)
        {
            double tPerce = 0;
            if (!double.TryParse(mINI.ReadKey("PERC.STIMA SOGLIA", p), out tPerce))
                tPerce = 0;
            if (tPerce < 0) tPerce = 0;
            if (tPerce > 100) tPerce = 100;
            return tPerce;
        }

        /// <summary>
        /// Writes every key LoadFromFile reads. Chart flags go out as 1 or 0 for LoadBool. Numbers
        /// use ToString with the current culture, which the TryParse calls on load also use.
        /// </summary>
        internal void SaveToFile(String fileName)
        {
            ManagementINI a = new ManagementINI(fileName);
            a.WriteFile("TEST_PS", "Avvio", AvvioTest.ToString());
            a.WriteFile("TEST_PS", "Tipo", Tipo.ToString());
            a.WriteFile("TEST_PS", "Tempo", Secondi.ToString());
            a.WriteFile("TEST_PS", "Km", Km.ToString());
            a.WriteFile("TEST_PS", "PosizioneFreno", Freno.ToString());
            a.WriteFile("TEST_PS", "WattTarget", WattTarget.ToString());
            a.WriteFile("TEST_PS", "HR_Visibile", Vheart.ToString());
            a.WriteFile("RECUPERO_PS", "FlagRecupero", fRecup.ToString());
            a.WriteFile("RECUPERO_PS", "SogliaRecupero", SogliaRecupero.ToString());
            a.WriteFile("RECUPERO_PS", "TipoSoglia", TipoSoglia.ToString());
            a.WriteFile("RECUPERO_PS", "FrenoRecupero_PS", FrenoRecupero.ToString());

            a.WriteFile("PERC.SOGLIE REPORT", "perce W11", perceW11.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H11", perceH11.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W21", perceW21.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H21", perceH21.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W22", perceW22.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H22", perceH22.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W31", perceW31.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H31", perceH31.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W32", perceW32.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H32", perceH32.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W41", perceW41.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H41", perceH41.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W42", perceW42.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H42", perceH42.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W51", perceW51.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H51", perceH51.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W52", perceW52.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H52", perceH52.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W61", perceW61.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H61", perceH61.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W62", perceW62.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H62", perceH62.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W71", perceW71.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H71", perceH71.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce W72", perceW72.ToString());
            a.WriteFile("PERC.SOGLIE REPORT", "perce H72", perceH72.ToString());
            a.WriteFile("SETUP GRAFICO", "Generico", StampaGraficoGenerico ? "1" : "0");
            a.WriteFile("SETUP GRAFICO", "WattBpm", StampaGraficoWattBpm ? "1" : "0");
            a.WriteFile("SETUP GRAFICO", "BpmTempo", StampaGraficoBpmTempo ? "1" : "0");
            a.WriteFile("SETUP GRAFICO", "Recupero", StampaGraficoRecupero ? "1" : "0");

            a.WriteFile("PERC.STIMA SOGLIA", "perce 0 min", perceStima0.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perce 8 min", perceStima8.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perce 12 min", perceStima12.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perce 15 min", perceStima15.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perce 20 min", perceStima20.ToString());

            a.WriteFile("PERC.STIMA SOGLIA", "perceFC 0 min", perceStimaFC0.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perceFC 8 min", perceStimaFC8.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perceFC 12 min", perceStimaFC12.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perceFC 15 min", perceStimaFC15.ToString());
            a.WriteFile("PERC.STIMA SOGLIA", "perceFC 20 min", perceStimaFC20.ToString());
        }

        /// <summary>
        /// Writes the 13 fields that setup.Read in loadDati expects, in this exact order. The
        /// percentages, chart flags and remaining fields are not stored in the session file.
        /// </summary>
        internal void Write(BinaryWriter file)
        {
            file.Write(AvvioTest);
            file.Write(Tipo);
            file.Write(Secondi);
            file.Write(Km);
            file.Write(Freno);
            file.Write(WattTarget);
            file.Write(nMedieG);
            file.Write(nMedie);
            file.Write(Vheart);
            file.Write(fRecup);
            file.Write(TipoSoglia);
            file.Write(SogliaRecupero);
            file.Write(FrenoRecupero);
        }

        /// <summary>
        /// Mirrors Write field by field with matching widths: Freno and FrenoRecupero take one byte
        /// each, nMedieG and nMedie two each, and the bools one each.
        /// </summary>
        internal void Read(BinaryReader file)
        {
            AvvioTest = file.ReadInt32();
            Tipo = file.ReadInt32();
            Secondi = file.ReadInt32();
            Km = file.ReadSingle();
            Freno = file.ReadByte();
            WattTarget = file.ReadInt32();
            nMedieG = file.ReadInt16();
            nMedie = file.ReadInt16();
            Vheart = file.ReadBoolean();
            fRecup = file.ReadBoolean();
            TipoSoglia = file.ReadInt32();
            SogliaRecupero = file.ReadInt32();
            FrenoRecupero = file.ReadByte();

        }
    }
} //End NameSpace
