// Stand-in for the trainer (the electromagnetic-brake unit, firmware family "04").
//
// It is a small console program that speaks the Wi-Fi protocol of
// 002_QUARIRIX/src/QUARIRIX/TrainerProtocol.cs over TCP on 127.0.0.1, written from that file and
// its callers in Form1*.cs only. Every reply is built from the stand-in's own state: the rider
// (cadence, speed or gear, heart rate, keys) comes from the command line and from standard input,
// the brake level, brake mode, work mode, timers and memory blocks come from the commands it
// receives, and power follows from the brake level and the speed through a GDATA30J table.
//
//   mono stubs/trainer/bin/Debug/net48/trainer.exe [--port 1000] [--name MD-TEST01]
//        [--rpm 90] [--speed 30 | --gear 50x17] [--hr 140] [--table GDATA30J.txt]
//        [--version 04.00.R31] [--battery 80]
//
// Standard input, one command a line: rpm N, speed KMH, gear 50x17|2.94, hr N, key +|-|+-|0,
// battery N, charging on|off, temp C, status, help, quit.
//
// Wire format, as TrainerProtocol reads and writes it:
//   request: always a 256-byte block: D0 F1, length (2 bytes, big-endian, the frame up to and
//            including its checksum), command, big-endian arguments, then the XOR of all the
//            earlier bytes; the rest of the block is padding.
//   reply:   D0 F1, length (big-endian), command, payload from offset 5, last byte the XOR of all
//            the others; as many bytes as the program's reader waits for. Payload fields are
//            little-endian, as loadUSER_3G / loadMEM_* read them. Two exceptions follow the
//            reader: 0x20 sends 15 bytes (the reader waits for 10 but takes the version from
//            bytes 5..13), 0x90 sends just 2 bytes (command, mode).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TrainerStandIn
{
    /// <summary>The GDATA30J table: [TABELLA] N, [VELOCITA] S0..S99 (tenths of km/h),
    /// [FRENO i] W0..W99 (watts at level i, 0..30), [SVILUPPO] Ruota (mm per wheel turn).</summary>
    class PowerTable
    {
        public bool Loaded;
        public string Path = "";
        public int N = 100;
        public int Ruota = 2113;
        public short[] Speed = new short[100];
        public short[,] Watt = new short[31, 100];

        public static PowerTable Load(string path)
        {
            var t = new PowerTable();
            if (path == null || !File.Exists(path)) return t;
            t.Path = path;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string l = raw.Trim();
                if (l.StartsWith("[") && l.EndsWith("]")) { section = l.Substring(1, l.Length - 2).Trim().ToUpperInvariant(); continue; }
                int eq = l.IndexOf('=');
                if (eq < 0) continue;
                string key = l.Substring(0, eq).Trim().ToUpperInvariant();
                short v;
                if (!short.TryParse(l.Substring(eq + 1).Trim(), out v)) continue;
                int j;
                if (section == "TABELLA" && key == "N") t.N = v;
                else if (section == "SVILUPPO" && key == "RUOTA") t.Ruota = v;
                else if (section == "VELOCITA" && key.StartsWith("S") && int.TryParse(key.Substring(1), out j) && j >= 0 && j < 100) t.Speed[j] = v;
                else if (section.StartsWith("FRENO ") && key.StartsWith("W") && int.TryParse(key.Substring(1), out j) && j >= 0 && j < 100)
                {
                    int lev;
                    if (int.TryParse(section.Substring(6).Trim(), out lev) && lev >= 0 && lev <= 30) t.Watt[lev, j] = v;
                }
            }
            t.Loaded = true;
            return t;
        }

        /// <summary>Watts at a level and a speed in tenths of km/h. Rows are used the way the
        /// program's Kmh2Watt30J uses them: at most N rows, ending before a row whose speed is 0;
        /// linear between the two rows around the speed, and along the end pair outside them.</summary>
        public double Watts(int level, double tenths)
        {
            if (!Loaded) return 0;
            if (level < 0) level = 0;
            if (level > 30) level = 30;
            int last = 1;
            int n = (N >= 2 && N <= 100) ? N : 100;
            while (last + 1 < n && Speed[last + 1] != 0) last++;
            int i = 1;
            while (i < last && tenths > Speed[i]) i++;
            double s0 = Speed[i - 1], s1 = Speed[i], w0 = Watt[level, i - 1], w1 = Watt[level, i];
            double w = (s1 == s0) ? w0 : w0 + (w1 - w0) * (tenths - s0) / (s1 - s0);
            return w < 0 ? 0 : w;
        }
    }

    class Trainer
    {
        // ----- configuration -----
        public int Port = 1000;
        public string Version = "04.00.R31";
        public int BuildLevel = 31;          // from the version, as the program takes it ("R31" -> 31)
        public PowerTable Table = new PowerTable();

        // ----- the rider (command line / standard input) -----
        public double Rpm;
        public double SpeedSet;              // km/h, used when GearMode is false
        public bool GearMode;
        public double Gear = 50.0 / 17.0;    // chainring / sprocket
        public int Hr;
        public byte Key;                     // 1 = +, 2 = -, 3 = both; kept until command 0x91
        public int Battery = 80;
        public bool Charging;
        public double FlywheelTemp = 25.0;   // degrees C

        // ----- what the program sets -----
        public short StatoFreno = 0;         // level (mode 0) or watts (mode 1)
        public byte BrakeMode = 0;           // 0 = level, 1 = watt target
        public byte WorkMode = 0;
        public bool VirtualRun;
        public short[] Timers = new short[4]; // 0xA0: H, R, P, S
        public byte[] MemDat = new byte[194];
        public byte[] MemRun = new byte[194];
        public byte[] MemStp = new byte[194];
        public byte[] UserBu = new byte[388];

        // ----- counters -----
        double trainSec, totalSec, wheelRevs, crankRevs, rpmSec, powSec, workSec, service1Sec, service2Sec;
        DateTime last = DateTime.UtcNow;

        public readonly object Lock = new object();

        // MEM_STP offsets (saveMEM_STP / loadMEM_STP)
        const int STP_NAME = 0, STP_FRENOPOS = 17, STP_RAPPORTO = 121, STP_SVILUPPO = 123;
        // MEM_RUN offsets (saveMEM_RUN / loadMEM_RUN)
        const int RUN_BPOFFSET = 40, RUN_BPSLOPE = 44, RUN_FSERVICE = 57;

        public void InitBlocks(string name)
        {
            // MEM_STP: unit name (17 bytes, NUL-terminated), 50 motor positions, wheel data.
            PutName(MemStp, STP_NAME, 17, name);
            for (int i = 0; i < 50; i++) PutU16(MemStp, STP_FRENOPOS + 2 * i, i * 100);
            PutU16(MemStp, STP_SVILUPPO, Table.Ruota);
            // MEM_DAT: DHCP off, 127.0.0.1/8, the service port, the device name, KEY_PowerStep 10 W.
            MemDat[0] = 1;
            MemDat[1] = 127; MemDat[4] = 1;
            MemDat[5] = 255;
            PutU16(MemDat, 13, Port);
            PutName(MemDat, 15, NameLen, name);
            PutU16(MemDat, DatKeyStep, 10);
            // USER_BU (read only by other families): the name in btName.
            PutName(UserBu, 0, 17, name);
        }

        int NameLen { get { return BuildLevel > 12 ? 32 : 17; } }
        int PassLen { get { return BuildLevel > 12 ? 63 : 17; } }
        int DatAnt { get { return 15 + NameLen + PassLen; } }
        int DatKeyStep { get { return DatAnt + 20; } }

        public int Ruota
        {
            get { int r = U16(MemStp, STP_SVILUPPO); return r > 0 ? r : Table.Ruota; }
        }

        public double SpeedKmh
        {
            get
            {
                if (Rpm <= 0) return 0;
                if (GearMode) return Gear * (Ruota / 1000.0) * Rpm * 60.0 / 1000.0;
                return SpeedSet;
            }
        }

        /// <summary>Watts asked for: the target in watt mode (or a 5000+W value in level mode).</summary>
        int TargetWatts
        {
            get
            {
                if (BrakeMode == 1) return Math.Max(0, (int)StatoFreno);
                if (StatoFreno >= 5000) return StatoFreno - 5000;
                return -1;
            }
        }

        /// <summary>The brake level in use: the one set, or in watt mode the lowest level whose
        /// table power at the present speed reaches the target.</summary>
        public int Level
        {
            get
            {
                int t = TargetWatts;
                if (t < 0) return Math.Max(0, Math.Min(30, (int)StatoFreno));
                double v = SpeedKmh * 10;
                for (int i = 1; i <= 30; i++) if (Table.Watts(i, v) >= t) return i;
                return 30;
            }
        }

        public int Power
        {
            get
            {
                if (Rpm <= 0) return 0;
                double v = SpeedKmh * 10;
                int t = TargetWatts;
                if (t < 0) return (int)Math.Round(Table.Watts(Level, v));
                if (!Table.Loaded) return t;
                // the brake can hold a target only between its lowest and highest level
                double lo = Table.Watts(0, v), hi = Table.Watts(30, v);
                return (int)Math.Round(Math.Max(lo, Math.Min(hi, t)));
            }
        }

        /// <summary>Counts time and revolutions up to now with the state that held since the last call.</summary>
        public void Advance()
        {
            DateTime now = DateTime.UtcNow;
            double dt = (now - last).TotalSeconds;
            last = now;
            if (dt <= 0) return;
            totalSec += dt;
            if (Rpm > 0 || VirtualRun) trainSec += dt;
            if (Rpm > 0)
            {
                crankRevs += Rpm / 60.0 * dt;
                wheelRevs += SpeedKmh / 3.6 / (Ruota / 1000.0) * dt;
                rpmSec += dt; workSec += dt; service1Sec += dt; service2Sec += dt;
            }
            if (Power > 0) powSec += dt;
        }

        public void ResetTraining() { trainSec = 0; totalSec = 0; wheelRevs = 0; crankRevs = 0; }
        public void ResetService1() { service1Sec = 0; }
        public void ResetService2() { service2Sec = 0; }

        /// <summary>The 249-byte payload of the status reply, at the offsets loadUSER_3G reads.</summary>
        public byte[] StatusPayload()
        {
            byte[] p = new byte[249];
            int level = Level;
            int motor = U16(MemStp, STP_FRENOPOS + 2 * Math.Min(level, 49));
            int volt = 110 + Battery * 16 / 100;                  // tenths of V, 11.0..12.6
            PutU16(p, 0, BrakeMode);                             // statoauto
            PutU16(p, 2, StatoFreno);                            // StatoFreno
            PutU16(p, 4, level);                                 // numF
            PutU32(p, 6, (uint)Hr);                              // HeartRate
            PutU32(p, 10, (uint)Math.Round(Rpm));                // Cadenza
            PutU32(p, 14, (uint)Math.Round(SpeedKmh * 10));      // Velocita, tenths of km/h
            PutU32(p, 18, (uint)Power);                          // Potenza
            PutU32(p, 22, (uint)Power);                          // PotenzaDebug
            PutU16(p, 26, (int)Math.Round(FlywheelTemp * 10));   // temperatura, tenths of C
            PutU32(p, 28, (uint)wheelRevs);                      // GiriRuota
            PutU32(p, 32, (uint)trainSec);                       // TimeAllenamento, s
            PutU16(p, 36, motor);                                // Motore (commanded position)
            PutU16(p, 38, motor);                                // MotPos (reached position)
            PutU16(p, 40, 30);                                   // MotTemp, C
            PutU16(p, 42, 240);                                  // MotVolt, tenths of V
            // 44 timerR, 48 timerP: 0
            Array.Copy(MemRun, 0, p, 52, 14);                    // DeviceNum BP,HRM,BSC,BC,BS,FEC,CTRL = MEM_RUN serials
            // 66..91 reserved
            PutU16(p, 92, U16(MemRun, RUN_BPOFFSET));            // FreqZeroBP
            PutU16(p, 94, U16(MemRun, RUN_BPSLOPE));             // SlopeBP
            PutU16(p, 96, Math.Max(0, TargetWatts));             // wattRif
            PutU16(p, 98, volt);                                 // voltBatteria
            PutU16(p, 100, Battery + (Charging ? 1000 : 0));     // percBatteria (+1000 = charging)
            PutU16(p, 102, volt * 4095 / 150);                   // adcBatteria
            PutU32(p, 104, (uint)totalSec);                      // TimerT, s since reset
            // 108 TrackResistance: 0
            p[110] = WorkMode;
            p[111] = Key;
            PutU32(p, 112, (uint)crankRevs);                     // GiriPedale
            PutU32(p, 116, (uint)rpmSec);                        // TimerR_Cum, s with cadence
            PutU32(p, 120, (uint)powSec);                        // TimerP_Cum, s with power
            PutU32(p, 124, (uint)workSec);                       // worktime, s pedalled
            // 128..141 VerWifi1..7, 142 ModoFecStatus, 144 MotModel, 146 fTEST: 0
            p[147] = MemRun[RUN_FSERVICE];                       // fService, as MEM_RUN set it
            PutU32(p, 148, (uint)service1Sec);                   // worktimeService1
            PutU32(p, 152, (uint)service2Sec);                   // worktimeService2
            for (int i = 0; i < 4; i++) PutU32(p, 156 + 4 * i, (uint)(int)Timers[i]); // timerHeart..timerVelocita
            return p;
        }

        public string Summary()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "mode={0} StatoFreno={1} level={2} rpm={3:0} speed={4:0.0} km/h power={5} W hr={6} key={7} workmode={8} fService={9} virtRun={10} t={11}s wheelRevs={12}",
                BrakeMode, StatoFreno, Level, Rpm, SpeedKmh, Power, Hr, Key, WorkMode, MemRun[RUN_FSERVICE], VirtualRun ? 1 : 0, (uint)trainSec, (uint)wheelRevs);
        }

        /// <summary>The fields a person watches; a status poll is printed only when these change.</summary>
        public string Visible()
        {
            return string.Join(",", BrakeMode, StatoFreno, Level, Math.Round(Rpm), Math.Round(SpeedKmh * 10), Power, Hr, Key, WorkMode, MemRun[RUN_FSERVICE], VirtualRun, Battery, Charging);
        }

        public string DescribeMemDat()
        {
            return string.Format("mode={0} addr={1}.{2}.{3}.{4} port={5} name=\"{6}\" KEY_PowerStep={7} fBPCadence={8} AntEnabled=[{9}]",
                MemDat[0], MemDat[1], MemDat[2], MemDat[3], MemDat[4], U16(MemDat, 13), GetName(MemDat, 15, NameLen),
                U16(MemDat, DatKeyStep), MemDat[DatKeyStep + 2], string.Join(",", Slice(MemDat, DatAnt, 10)));
        }

        public string DescribeMemRun()
        {
            var s = new List<string>();
            for (int i = 0; i < 7; i++) s.Add(U16(MemRun, 2 * i).ToString());
            return string.Format("serials BP,HRM,BSC,BC,BS,FEC,CTRL=[{0}] BPOffset={1} BPSlope={2} fService={3}",
                string.Join(",", s), U16(MemRun, RUN_BPOFFSET), U16(MemRun, RUN_BPSLOPE), MemRun[RUN_FSERVICE]);
        }

        public string DescribeMemStp()
        {
            return string.Format("btName=\"{0}\" RapportoRuota={1} SviluppoRuota={2} Freno_Pos[0..3]={3},{4},{5},{6}",
                GetName(MemStp, STP_NAME, 17), U16(MemStp, STP_RAPPORTO), U16(MemStp, STP_SVILUPPO),
                U16(MemStp, 17), U16(MemStp, 19), U16(MemStp, 21), U16(MemStp, 23));
        }

        public string DescribeUserBu() { return "btName=\"" + GetName(UserBu, 0, 17) + "\""; }

        // ----- little-endian helpers for payloads -----
        public static void PutU16(byte[] b, int o, int v) { b[o] = (byte)v; b[o + 1] = (byte)(v >> 8); }
        public static void PutU32(byte[] b, int o, uint v) { b[o] = (byte)v; b[o + 1] = (byte)(v >> 8); b[o + 2] = (byte)(v >> 16); b[o + 3] = (byte)(v >> 24); }
        public static int U16(byte[] b, int o) { return b[o] | (b[o + 1] << 8); }
        static byte[] Slice(byte[] b, int o, int n) { byte[] r = new byte[n]; Array.Copy(b, o, r, 0, n); return r; }
        static void PutName(byte[] b, int o, int size, string s)
        {
            for (int i = 0; i < size; i++) b[o + i] = 0;
            byte[] a = Encoding.ASCII.GetBytes(s ?? "");
            Array.Copy(a, 0, b, o, Math.Min(a.Length, size - 1));   // always leaves a NUL
        }
        static string GetName(byte[] b, int o, int size)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < size && b[o + i] != 0; i++)
                sb.Append(b[o + i] >= 32 && b[o + i] < 127 ? (char)b[o + i] : '?');
            return sb.ToString();
        }
    }

    static class Program
    {
        static Trainer T = new Trainer();
        static int statusPolls;          // polls since the last one printed
        static string lastVisible = "";

        static void Log(string s)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }

        static int Main(string[] args)
        {
            string name = "MD-STANDIN", table = null;
            var rider = new List<string>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    Func<string> next = () => { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; };
                    switch (a)
                    {
                        case "--port": T.Port = int.Parse(next()); break;
                        case "--name": name = next(); break;
                        case "--table": table = next(); break;
                        case "--version": T.Version = next(); break;
                        case "--rpm": rider.Add("rpm " + next()); break;
                        case "--speed": rider.Add("speed " + next()); break;
                        case "--gear": rider.Add("gear " + next()); break;
                        case "--hr": rider.Add("hr " + next()); break;
                        case "--battery": rider.Add("battery " + next()); break;
                        case "-h": case "--help": Usage(); return 0;
                        default: throw new ArgumentException("unknown option " + a);
                    }
                }
                string[] v = T.Version.Split('.');
                if (T.Version.Length != 9 || v.Length != 3 || v[0].Length != 2 || v[1].Length != 2 || v[2].Length != 3)
                    throw new ArgumentException("--version must look like FF.MM.XBB, e.g. 04.00.R31");
                if (!int.TryParse(v[2].Substring(1, 2), out T.BuildLevel)) T.BuildLevel = 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("trainer: " + e.Message);
                Usage();
                return 2;
            }

            if (name.Length > 16) { Log("name \"" + name + "\" is cut to 16 characters (btName holds 17 bytes with its NUL)"); name = name.Substring(0, 16); }
            T.Table = PowerTable.Load(FindTable(table));
            if (T.Table.Loaded)
                Log("table " + T.Table.Path + ": N=" + T.Table.N + " Ruota=" + T.Table.Ruota + " mm");
            else
                Log("no GDATA30J table found" + (table != null ? " at " + table : "") + ": power in level mode reads 0 W (give --table PATH)");
            T.InitBlocks(name);
            foreach (string r in rider) Command(r);

            TcpListener listener;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, T.Port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("trainer: cannot listen on 127.0.0.1:" + T.Port + ": " + e.Message +
                    (T.Port < 1024 ? " (ports below 1024 need root; try --port 10000)" : ""));
                return 1;
            }
            Log("trainer stand-in: firmware " + T.Version + ", name \"" + name + "\", listening on 127.0.0.1:" + T.Port);
            lock (T.Lock) Log("state: " + T.Summary());

            var input = new Thread(ReadInput) { IsBackground = true };
            input.Start();

            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                Serve(c);
            }
        }

        static void Usage()
        {
            Console.Error.WriteLine(
                "usage: mono trainer.exe [--port 1000] [--name MD-TEST01] [--rpm 90] [--speed 30 | --gear 50x17]\n" +
                "                        [--hr 140] [--table GDATA30J.txt] [--version 04.00.R31] [--battery 80]\n" +
                "stdin: rpm N | speed KMH | gear 50x17|2.94 | hr N | key +|-|+-|0 | battery N | charging on|off |\n" +
                "       temp C | status | help | quit");
        }

        /// <summary>--table, else GDATA30J.txt in the current folder, else the one beside QUARIRIX.exe.</summary>
        static string FindTable(string given)
        {
            if (given != null) return given;
            if (File.Exists("GDATA30J.txt")) return Path.GetFullPath("GDATA30J.txt");
            // this exe is at stubs/trainer/bin/Debug/net48/trainer.exe
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string p = Path.Combine(dir, "..", "..", "..", "..", "..", "002_QUARIRIX", "bin", "Debug", "net48", "GDATA30J.txt");
            return File.Exists(p) ? Path.GetFullPath(p) : null;
        }

        // ------------------------------------------------------------------ standard input

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                if (!Command(line)) Environment.Exit(0);
            }
        }

        /// <summary>One rider command; false means quit.</summary>
        static bool Command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ', '\t', '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return true;
            string cmd = w[0].ToLowerInvariant(), arg = w.Length > 1 ? w[1] : "";
            lock (T.Lock)
            {
                T.Advance();
                double d;
                try
                {
                    switch (cmd)
                    {
                        case "rpm": T.Rpm = Math.Max(0, Num(arg)); break;
                        case "speed": T.SpeedSet = Math.Max(0, Num(arg)); T.GearMode = false; break;
                        case "gear": T.Gear = GearValue(arg); T.GearMode = true; break;
                        case "hr": T.Hr = (int)Math.Max(0, Num(arg)); break;
                        case "key":
                            if (arg == "+") T.Key = 1;
                            else if (arg == "-") T.Key = 2;
                            else if (arg == "+-" || arg == "-+") T.Key = 3;
                            else if (arg == "0" || arg == "none") T.Key = 0;
                            else throw new FormatException("key +, key -, key +- or key 0");
                            break;
                        case "battery": d = Num(arg); T.Battery = (int)Math.Max(0, Math.Min(100, d)); break;
                        case "charging": T.Charging = arg == "on" || arg == "1" || arg == "yes"; break;
                        case "temp": T.FlywheelTemp = Num(arg); break;
                        case "status": break;
                        case "quit": case "exit": return false;
                        case "help": Usage(); return true;
                        default: Log("? unknown input \"" + line.Trim() + "\" (try help)"); return true;
                    }
                }
                catch (FormatException e) { Log("? bad input \"" + line.Trim() + "\": " + e.Message); return true; }
                Log("rider: " + line.Trim() + " -> " + T.Summary());
            }
            return true;
        }

        static double Num(string s)
        {
            double d;
            if (!double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException("a number is needed");
            return d;
        }

        static double GearValue(string s)
        {
            string[] p = s.Split('x', 'X', '/', ':');
            double g = p.Length == 2 ? Num(p[0]) / Num(p[1]) : Num(s);
            if (!(g > 0) || double.IsInfinity(g)) throw new FormatException("gear must be like 50x17 or 2.94");
            return g;
        }

        // ------------------------------------------------------------------ network

        static void Serve(TcpClient c)
        {
            Log("client connected from " + c.Client.RemoteEndPoint);
            c.NoDelay = true;
            statusPolls = 0;
            lastVisible = "";
            try
            {
                using (c)
                using (NetworkStream s = c.GetStream())
                {
                    byte[] req = new byte[256];
                    while (ReadBlock(s, req))
                    {
                        byte[] reply = Handle(req);
                        if (reply != null && reply.Length > 0) s.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            Log("client disconnected" + (statusPolls > 0 ? " (" + statusPolls + " status polls not printed)" : ""));
        }

        /// <summary>Reads one 256-byte request block; false at end of stream.</summary>
        static bool ReadBlock(Stream s, byte[] b)
        {
            int got = 0;
            while (got < b.Length)
            {
                int n = s.Read(b, got, b.Length - got);
                if (n <= 0)
                {
                    if (got > 0) Log("! connection closed after " + got + " bytes of a 256-byte block");
                    return false;
                }
                got += n;
            }
            return true;
        }

        static byte Xor(byte[] b, int from, int count)
        {
            byte x = 0;
            for (int i = from; i < from + count; i++) x ^= b[i];
            return x;
        }

        /// <summary>A reply frame of totalLen bytes: D0 F1, length (big-endian), command, payload,
        /// XOR of all earlier bytes.</summary>
        static byte[] Frame(byte cmd, byte[] payload, int payloadOffset, int totalLen)
        {
            byte[] f = new byte[totalLen];
            f[0] = 0xD0; f[1] = 0xF1;
            f[2] = (byte)(totalLen >> 8); f[3] = (byte)totalLen;
            f[4] = cmd;
            if (payload != null)
                Array.Copy(payload, payloadOffset, f, 5, Math.Min(payload.Length - payloadOffset, totalLen - 6));
            f[totalLen - 1] = Xor(f, 0, totalLen - 1);
            return f;
        }

        static short BE16(byte[] b, int o) { return (short)((b[o] << 8) | b[o + 1]); }

        static void PutBE16(byte[] b, int o, short v) { b[o] = (byte)(v >> 8); b[o + 1] = (byte)v; }

        static byte[] Handle(byte[] q)
        {
            if (q[0] != 0xD0 || q[1] != 0xF1)
            {
                Log(string.Format("! block without D0 F1 header ({0:X2} {1:X2} {2:X2} {3:X2} {4:X2}), no reply", q[0], q[1], q[2], q[3], q[4]));
                return null;
            }
            int len = (q[2] << 8) | q[3];
            byte cmd = q[4];
            string bad = "";
            if (len < 6 || len > 256) bad = " [BAD LENGTH " + len + "]";
            else if (Xor(q, 0, len - 1) != q[len - 1]) bad = string.Format(" [BAD CHECKSUM {0:X2}, expected {1:X2}]", q[len - 1], Xor(q, 0, len - 1));

            lock (T.Lock)
            {
                T.Advance();
                string what;
                byte[] reply;
                switch (cmd)
                {
                    case 0x20:   // InfoVer: the reader waits for 10 bytes but takes the version from bytes 5..13
                        reply = Frame(cmd, Encoding.ASCII.GetBytes(T.Version), 0, 15);
                        what = "InfoVer -> \"" + T.Version + "\"";
                        break;

                    case 0x30:   // status, 255 bytes, parsed by loadUSER_3G
                        {
                            reply = Frame(cmd, T.StatusPayload(), 0, 255);
                            string vis = T.Visible();
                            statusPolls++;
                            if (vis == lastVisible && bad == "") return reply;
                            lastVisible = vis;
                            what = "status (poll " + statusPolls + " since last shown): " + T.Summary();
                            statusPolls = 0;
                        }
                        break;

                    case 0x40:   // set StatoFreno, big-endian word; 8-byte ack echoing it
                        T.StatoFreno = BE16(q, 5);
                        {
                            byte[] p = new byte[2];
                            PutBE16(p, 0, T.StatoFreno);
                            reply = Frame(cmd, p, 0, 8);
                        }
                        what = "set brake StatoFreno=" + T.StatoFreno + (T.BrakeMode == 1 ? " (brake mode is 1: target " + T.StatoFreno + " W)" : " (brake mode is 0: level " + T.Level + ")");
                        break;

                    case 0x50:   // brake mode (also the Wi-Fi form of sendTIPOFRENO); 7-byte ack
                        T.BrakeMode = q[5];
                        reply = Frame(cmd, new[] { T.BrakeMode }, 0, 7);
                        what = "brake mode " + T.BrakeMode + (T.BrakeMode == 1 ? " (watt target " + T.StatoFreno + " W)" : T.BrakeMode == 0 ? " (level " + T.Level + ")" : " (?)");
                        break;

                    case 0x60:   // reset: training time, revolutions
                        T.ResetTraining();
                        reply = Frame(cmd, null, 0, 6);
                        what = "reset (time, wheel and crank revolutions to 0)";
                        break;

                    case 0x70: Store(q, len, T.MemDat, 0); reply = Frame(cmd, null, 0, 6); what = "set MEM_DAT: " + T.DescribeMemDat(); break;
                    case 0x71: Store(q, len, T.MemRun, 0); reply = Frame(cmd, null, 0, 6); what = "set MEM_RUN: " + T.DescribeMemRun(); break;
                    case 0x72: Store(q, len, T.MemStp, 0); reply = Frame(cmd, null, 0, 6); what = "set MEM_STP: " + T.DescribeMemStp(); break;
                    case 0x73: Store(q, len, T.UserBu, 0); reply = Frame(cmd, null, 0, 6); what = "set USER_BU part 1: " + T.DescribeUserBu(); break;
                    case 0x74: Store(q, len, T.UserBu, 194); reply = Frame(cmd, null, 0, 6); what = "set USER_BU part 2: " + T.DescribeUserBu(); break;

                    case 0x80: reply = Frame(cmd, T.MemDat, 0, 200); what = "get MEM_DAT: " + T.DescribeMemDat(); break;
                    case 0x81: reply = Frame(cmd, T.MemRun, 0, 200); what = "get MEM_RUN: " + T.DescribeMemRun(); break;
                    case 0x82: reply = Frame(cmd, T.MemStp, 0, 200); what = "get MEM_STP: " + T.DescribeMemStp(); break;
                    case 0x83:   // USER_BU: 400 bytes, two 200-byte frames of 194 payload bytes each
                        {
                            byte[] a = Frame(cmd, T.UserBu, 0, 200), b = Frame(cmd, T.UserBu, 194, 200);
                            reply = new byte[400];
                            Array.Copy(a, reply, 200);
                            Array.Copy(b, 0, reply, 200, 200);
                            what = "get USER_BU: " + T.DescribeUserBu();
                        }
                        break;

                    case 0x90:   // work mode; the reader takes 2 bytes: the command and the mode set
                        T.WorkMode = q[5];
                        reply = new[] { cmd, T.WorkMode };
                        what = "work mode " + T.WorkMode;
                        break;

                    case 0x91:
                        what = "key reset (key was " + T.Key + ")";
                        T.Key = 0;
                        reply = Frame(cmd, null, 0, 6);
                        break;

                    case 0x92: T.VirtualRun = false; reply = Frame(cmd, null, 0, 6); what = "virtual run OFF"; break;
                    case 0x93: T.VirtualRun = true; reply = Frame(cmd, null, 0, 6); what = "virtual run ON (time counts without pedalling)"; break;
                    case 0x94: T.ResetService1(); reply = Frame(cmd, null, 0, 6); what = "reset work time, service 1"; break;
                    case 0x95: T.ResetService2(); reply = Frame(cmd, null, 0, 6); what = "reset work time, service 2"; break;

                    case 0xA0:   // timers H, R, P, S (big-endian words); 14-byte ack echoing them
                        {
                            byte[] p = new byte[8];
                            for (int i = 0; i < 4; i++) { T.Timers[i] = BE16(q, 5 + 2 * i); PutBE16(p, 2 * i, T.Timers[i]); }
                            reply = Frame(cmd, p, 0, 14);
                            what = string.Format("timers H={0} R={1} P={2} S={3}", T.Timers[0], T.Timers[1], T.Timers[2], T.Timers[3]);
                        }
                        break;

                    default:
                        reply = Frame(cmd, null, 0, 6);
                        what = string.Format("unknown command (length {0}), answered with a 6-byte ack", len);
                        break;
                }
                Log(string.Format("0x{0:X2} {1}{2}", cmd, what, bad));
                return reply;
            }
        }

        /// <summary>Keeps the payload of a set frame (bytes 5 .. len-2) in a block, from offset at.</summary>
        static void Store(byte[] q, int len, byte[] block, int at)
        {
            int n = Math.Min(Math.Max(0, len - 6), Math.Min(194, block.Length - at));
            Array.Copy(q, 5, block, at, n);
        }
    }
}
