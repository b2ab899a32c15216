using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;



using System.Runtime.ExceptionServices;



namespace QUARIRIX
{
    /// <summary>
    /// Every member is static except disconnectWIFI, so the connection, the reply buffer and all
    /// decoded blocks are process-wide. Concurrent callers share clientStream and the static
    /// structs, and nothing here serialises access to them.
    /// </summary>
    class TrainerProtocol
    {
        /// <summary>
        /// Overlays a 32-bit unsigned value on its four bytes. Writing tmp and reading Byte0..Byte3
        /// splits the value; writing the bytes and reading tmp joins them. Byte0 sits at offset 0,
        /// which on a little-endian host is the least significant byte. For example, tmp = 0x40
        /// yields 40 00 00 00, the order in which the board buffers are written.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InvDW
        {
            [FieldOffset(0)]
            public UInt32 tmp;
            [FieldOffset(0)]
            public byte Byte0;
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(3)]
            public byte Byte3;
        }

        /// <summary>
        /// 16-bit variant of the overlay. UInt16 fields are cast to Int16 before being split. In
        /// the default unchecked context the bit pattern is kept, so 50000 (0xC350) becomes -15536
        /// and still goes out as 50 C3. The reverse cast to UInt16 on load restores 50000.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct InvW
        {
            [FieldOffset(0)]
            public Int16 tmp;
            [FieldOffset(0)]
            public byte Byte0;
            [FieldOffset(1)]
            public byte Byte1;
        }

        /// <summary>
        /// Signed 32-bit variant. It is used where negative values must survive a round trip:
        /// PotenzaDebug in loadUSER_3G and the scaled metaf in saveUSER/loadUSER. -1 goes out as FF
        /// FF FF FF and comes back as -1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct sInvDW
        {
            [FieldOffset(0)]
            public Int32 tmp;
            [FieldOffset(0)]
            public byte Byte0;
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(3)]
            public byte Byte3;
        }

        /// <summary>
        /// Backup block exchanged by saveUSER_BU and loadUSER_BU. Those methods name every field
        /// explicitly, so the wire layout is fixed by their statement order, not by the order of
        /// declarations here. The array fields are null in a fresh struct, and the loaders write
        /// into existing arrays. The caller must therefore allocate btName (17), Freno_Pos
        /// (MAX_FRENO_LIMITE), the three tables (MAX_DRV_STEPS), addr/mask/gateway (4),
        /// dummy_SerialExt (4), and name, password and dummy at the widths AppBuildLevel selects.
        /// </summary>
        public struct SETDataBU_t
        {
            /* simulator */

            public char[] btName;         // char[17]

            /// <summary>
            /// Holds 100 bytes at offsets 17–116 of the block, two per entry, low byte first.
            /// </summary>
            public Int16[] Freno_Pos;      // 50 * WORD
            /// <summary>
            /// Stored unsigned but cast to Int16 for the wire. The bits are the same either way, so
            /// values above 32767 round-trip unchanged.
            /// </summary>
            public UInt16[] Tab_WattDiff;// 10 * WORD
            public Int16[] Tab_Inc;       // 10 * WORD
            public Int16[] Tab_Dec;       // 10 * WORD

            /* ANT */
            
            public UInt16 SRM_Serial;
            public UInt16 BP_Serial;
            public UInt16 HRM_Serial;
            public UInt16 BSC_Serial;
            public UInt16 BC_Serial;
            public UInt16 BS_Serial;
            /// <summary>
            /// The six dummy serials are written and read like the named ones. Together they fill
            /// offsets 189–200, and removing them would shift every later field.
            /// </summary>
            public UInt16 dummy_Serial1;
            public UInt16 dummy_Serial2;
            public UInt16 dummy_Serial3;
            public UInt16 dummy_Serial4;
            public UInt16 dummy_Serial5;
            public UInt16 dummy_Serial6;


            /* bikeparam */

            public UInt16 BPOffset;
            public UInt16 BPOffsetAuto;
            public UInt16 BPSlope;
            public UInt16 BPSlopeAuto;
            public UInt16 BPSmooth;
            public UInt16 RapportoRuota;
            public UInt16 SviluppoRuota;
            public UInt16 KEY_PowerStep;
            public UInt16 RifTemperature;
            public UInt16 CoffCorrTemp;

            /* net */

            public byte mode;
            /// <summary>
            /// Copied byte by byte in index order, so addr[0] is the first of its four bytes on the
            /// wire. The same holds for mask and gateway.
            /// </summary>
            public byte[] addr;     // char[4]
            public byte[] mask;     // char[4]
            public byte[] gateway;  // char[4]
            public UInt16 port;
            /// <summary>
            /// saveUSER_BU narrows each char with a (byte) cast, so only the low eight bits
            /// survive. For example, U+20AC is written as 0xAC, and loadUSER_BU reads it back as
            /// U+00AC.
            /// </summary>
            public char[] name;
            public char[] password;

            /* Settings */

            public byte tipoRPM; // Tipo di Rpm utilizzato per i comandi RPM durante il collegamento ANT+: 1=Average, 0=Current
            public byte antRXenabled; // enable/disable del modulo ANT RX; 0=disable, 1=enable
            public byte antTXenabled; // enable/disable del modulo ANT TX; 0=disable, 1=enable
            /// <summary>
            /// Fourth byte of the four-byte settings run at offset 331 or 270. It is written and
            /// read as is.
            /// </summary>
            public byte dummyFEC; // dummy per FEC setting

            // Serial SRM
            public UInt32 SerialExt_SRM;
            public UInt32 SerialExt_BP;
            public UInt32 SerialExt_HRM;
            public UInt32 SerialExt_BSC;
            public UInt32 SerialExt_BC;
            public UInt32 SerialExt_BS;
            public UInt32 SerialExt_CTRL;
            public UInt32 SerialExt_FEC;
            /// <summary>
            /// loadUSER_BU fills four entries here. saveUSER_BU writes 16 zero bytes in their place
            /// instead, so a load followed by a save clears these values on the device.
            /// </summary>
            public UInt32[] dummy_SerialExt;

            public byte WiFiChannel;         // wifi channel
            public byte AntProxSearch;
            
            /// <summary>
            /// Only signed word in the tail of the block. It is written through InvW without a
            /// cast.
            /// </summary>
            public Int16 offsetFEC;
            /// <summary>
            /// Padding whose length depends on AppBuildLevel: 122 bytes above 30, 183 otherwise.
            /// The two name/password widths differ by 61 bytes and the padding differs by the same
            /// 61, so cfd stays at offset 509.
            /// </summary>
            public byte[] dummy;

            /// <summary>
            /// Last byte written by saveUSER_BU, at offset 509.
            /// </summary>
            public byte cfd;         // char

            /// <summary>
            /// Neither saveUSER_BU nor loadUSER_BU touches this field. Bytes 510–511 of the
            /// 512-byte board transfer keep whatever the caller's buffer held.
            /// </summary>
            public UInt16 crc;         // checksum
        }

        /// <summary>
        /// Network and login block exchanged by saveMEM_DAT and loadMEM_DAT. The caller allocates
        /// addr, mask and gateway (4 each), name (32 or 17), password (63 or 17) and AntEnabled and
        /// dummySetting (LENGTH_INFOVER, 10 each). The wider name and password apply when
        /// AppBuildLevel is above 12. dummyMEMDAT and crc are not read or written by those two
        /// methods.
        /// </summary>
        public struct SET_MEMDAT_t
        {
            /* net */

            public byte mode;		        // 0=DHCP, 1=Static IP address
            public byte[] addr; 	    // char[4] Static IP address
            public byte[] mask;			// char[4] Subnet Mask
            public byte[] gateway;		// char[4] Default gateway
            
            /// <summary>
            /// Written low byte first into the caller's buffer. The TCP set frame copies that
            /// buffer verbatim, so the port stays low byte first there too, unlike the values in
            /// the fixed-size commands, which go high byte first.
            /// </summary>
            public UInt16 port;		    // service port 1024 - 5000

            // Device Login e Password

            public char[] name;			// Device name
            public char[] password;		// Password per accesso al Device

            /// <summary>
            /// Ten bytes, sized by LENGTH_INFOVER in saveMEM_DAT and loadMEM_DAT. They sit right
            /// after the password.
            /// </summary>
            public byte[] AntEnabled;
            public byte[] dummySetting;

            // Duale

            public UInt16 KEY_PowerStep;   // Step Potenza da sommare/sottrarre al frenoRIF alla pressione di +/-; Step = WORD
            /// <summary>
            /// Last byte of the block: offset 132 with the wide name and password, offset 71
            /// otherwise.
            /// </summary>
            public byte fBPCadence;    // 0=BP speed     1=BP Cadence

            public byte[] dummyMEMDAT;    // char[75]

            public UInt16 crc;        // checksum			// 2 byte
        }


        /// <summary>
        /// Run-time block exchanged by saveMEM_RUN and loadMEM_RUN, 58 bytes in all. The seven
        /// serials take offsets 0–13, dummy_Serial takes 14–39, the bike parameters 40–53,
        /// OffsetFEC 54–55, and the two flag bytes 56 and 57.
        /// </summary>
        public struct SET_MEMRUN_t
        {
            public Int16 BP_Serial;
            public Int16 HRM_Serial;
            public Int16 BSC_Serial;
            public Int16 BC_Serial;
            public Int16 BS_Serial;
            public Int16 FEC_Serial;
            public Int16 CTRL_Serial;
            /// <summary>
            /// Must hold at least 13 entries, because both methods loop exactly 13 times over it.
            /// </summary>
            public Int16[] dummy_Serial;

            /* parametri di BIKEPARAM */

            public UInt16 BPOffset;
            public UInt16 BPOffsetAuto;	//  Offset tara automatica
            public UInt16 BPSlope;
            public UInt16 BPSlopeAuto;	//  Pendenza tara automatica
            public UInt16 BPSmooth;
            public UInt16 MediaCadenza;    // Cadenza key "CANT"
            public UInt16 MediaVelocita;   // Velocità key "VANT"

            /// <summary>
            /// Signed word at offset 54. It is written without a cast, unlike the unsigned bike
            /// parameters before it.
            /// </summary>
            public Int16 OffsetFEC;		// Offset FEC

            public byte dummyFisio;
            /// <summary>
            /// Final byte of the 58-byte block, at offset 57.
            /// </summary>
            public byte fService;

            public byte[] dummyMEMRUN;    // Dimensione = 114
            public UInt16 crc;			// 2 byte
        }

        /// <summary>
        /// Brake-setup block exchanged by saveMEM_STP and loadMEM_STP. The wheel and temperature
        /// words come between the brake positions and the step tables, which is a different order
        /// from the backup block. The caller allocates btName (17) and arrays sized to
        /// TestEra.eradll.MAX_FRENO_LIMITE and MAX_DRV_STEPS.
        /// </summary>
        public struct SET_MEMSTP_t
        {
            /// <summary>
            /// 17 bytes at offset 0. Each char is narrowed to a byte on save and widened back on
            /// load.
            /// </summary>
            public char[] btName;         //Nome file (stringa null terminated)

            public Int16[] Freno_Pos;      // 50 * WORD
            public UInt16 RifTemperature;
            public UInt16 CoffCorrTemp;
            public UInt16 RapportoRuota;
            public UInt16 SviluppoRuota;
            
            public UInt16[] Tab_WattDiff;// 10 * WORD
            public Int16[] Tab_Inc;       // 10 * WORD
            public Int16[] Tab_Dec;       // 10 * WORD
            /// <summary>
            /// Last word written. With limits of 50 and 10 it lands at offsets 185–186, giving a
            /// 187-byte block.
            /// </summary>
            public UInt16 TempFAN;       // WATT temperatura disattivazione FAN
            
            public byte[] dummyMEMSTP;    // Dimensione = 24
            public UInt16 crc;		    // 2 byte
        }

        /// <summary>
        /// Live readings decoded by loadUSER_3G from a 172-byte layout. Several wire widths differ
        /// from the field widths. VerWifi1–7 and ModoFecStatus arrive as 16-bit words and are
        /// zero-extended. The four timer* values arrive as 32-bit words but only their low 16 bits
        /// are kept. workmodeUSB has no slot, and the dummy arrays are never filled.
        /// </summary>
        public struct userdata
        {
            public Int16 statoauto;
            public Int16 StatoFreno;
            public UInt16 numF;

            public UInt32 HeartRate;
            public UInt32 Cadenza;
            public UInt32 Velocita;
            public UInt32 Potenza;
            /// <summary>
            /// Read through the signed overlay at offsets 22–25, so a negative reading stays
            /// negative.
            /// </summary>
            public Int32 PotenzaDebug;
            public Int16 temperatura;

            public UInt32 GiriRuota;
            public UInt32 TimeAllenamento;

            public UInt16 Motore;
            public UInt16 MotPos;
            public UInt16 MotTemp;
            public UInt16 MotVolt;

            public UInt32 timerR;
            public UInt32 timerP;

            // Devices

            public UInt16 DeviceNumBP;
            public UInt16 DeviceNumHRM;
            public UInt16 DeviceNumBSC;
            public UInt16 DeviceNumBC;
            public UInt16 DeviceNumBS;
            public UInt16 DeviceNumFEC;
            public UInt16 DeviceNumCTRL;

            /// <summary>
            /// loadUSER_3G skips the matching 26 wire bytes (offsets 66–91) without copying them
            /// into this array.
            /// </summary>
            public UInt16[] dummy_user_Serial;//char[26];        // 13 WORD

            /* BIKEPARAM */

            public UInt16 FreqZeroBP;
            public UInt16 SlopeBP; 

            /// <summary>
            /// loadUSER_3G never assigns this field; on the wire, wattRif directly follows SlopeBP.
            /// </summary>
            public UInt16 workmodeUSB;
            public UInt16 wattRif; 
            public UInt16 voltBatteria;
            public UInt16 percBatteria; 
            public UInt16 adcBatteria; 

            public UInt32 TimerT;
            public Int16 TrackResistance;

            public byte WorkMode;
            public byte KeyPressed;

            public UInt32 GiriPedale;
            public UInt32 TimerR_Cum;
            public UInt32 TimerP_Cum;
            public UInt32 worktime;

            /// <summary>
            /// Each VerWifi value occupies two wire bytes, starting at offset 128. A word of FF FF
            /// becomes 65535, not 0xFFFFFFFF.
            /// </summary>
            public UInt32 VerWifi1;
            public UInt32 VerWifi2;
            public UInt32 VerWifi3;
            public UInt32 VerWifi4;
            public UInt32 VerWifi5;
            public UInt32 VerWifi6;
            public UInt32 VerWifi7;

            public UInt32 ModoFecStatus;
            public UInt16 MotModel;
            public byte fTEST;
            public byte fService;

            public UInt32 worktimeService1;
            public UInt32 worktimeService2;

            /// <summary>
            /// The wire carries four bytes, but loadUSER_3G casts to Int16 before widening.
            /// 0x00012345 therefore becomes 9029, and 0x0000FFFF becomes -1.
            /// </summary>
            public Int32 timerHeart;
            public Int32 timerCadenza;
            public Int32 timerPotenza;
            public Int32 timerVelocita;

            public UInt16[] dummy_user;    // Dimensione = 106
        }

        /// <summary>
        /// Readings block of the older layout. saveUSER writes its first 100 bytes; loadUSER reads
        /// those same 100 and then 8 more: PotenzaDebug, numF, WorkMode and KeyPressed.
        /// </summary>
        public struct userdata2G
        {
            public UInt32 Velocita;
            public UInt32 Potenza;
            public UInt32 Spazio;
            public UInt32 Tempo;
            public UInt32 SpazioTOT;
            public UInt32 TempoTOT;
            public Int16 StatoFreno;
            public UInt16 SviluppoRuota;
            public UInt32 hr;
            public UInt32 Cadenza;
            public UInt32 timer;
            public UInt32 timerP;
            public UInt32 motore;
            public Int16 temperatura;

            public Int16 statoauto; //(gestione Percorso)  

            // device number
            public UInt16 DeviceNumPC_SRM;
            public UInt16 DeviceNumBP;
            public UInt16 DeviceNumHRM;
            public UInt16 DeviceNumBSC;
            public UInt16 DeviceNumBC;
            public UInt16 DeviceNumBS;
            public UInt16 DeviceNumCTRL;
            public UInt16 dummy_Serial2; //ANT_FEC_Serial
            public UInt16 dummy_Serial3;
            public UInt16 dummy_Serial4;
            public UInt16 dummy_Serial5;
            public UInt16 dummy_Serial6;
            public UInt16 FreqZeroBP;   // Frequenza 0 BP
            public UInt16 SlopeBP;      // BP Slope
            // BIKEPARAM
            public UInt16 workmodeUSB;
            public UInt16 wRif;		    //  Posizione Freno di Riferimento

            public Int16 tipoGestione;	    //  "0"=no "1"=Potenza "2"=Velocita
            public Int16 faseGestione;	    //  "0"=plenum "1"=minimo "2"=medio "3"=massimo
            public Int16 rangeMOT;		    //  0=0-700w; 1=0-1000w 2=0-1400w
            public Int16 diff;		    //  WATT min/max FAN
            public UInt16 meta;			//  TARGET GLOBALE

            /// <summary>
            /// Travels as a signed 32-bit count of hundredths at offsets 94–97, so two decimal
            /// places survive the round trip.
            /// </summary>
            public Single metaf;		//  TARGET USER utilizzato per il cambio del freno > backup user
            public Int16 csfo;			//  Parametro di correzione del feedforward inserito da comando per il D20 

            /// <summary>
            /// Present only on the load side, at offsets 100–103. saveUSER stops before it.
            /// </summary>
            public Int32 PotenzaDebug;

            public UInt16 numF;

            /// <summary>
            /// One byte on the wire (offset 106), widened into this 16-bit field. KeyPressed is
            /// handled the same way at offset 107.
            /// </summary>
            public UInt16 WorkMode;
            public UInt16 KeyPressed;

            public UInt16 dummy15;
            public UInt16 dummy16;
            public UInt16 dummy17;
            public UInt16 dummy18;
            public UInt16 dummy19;
            public UInt16 dummy20;
            public UInt16 dummy21;
            public UInt16 dummy22;
            public UInt16 dummy23;
            public UInt16 dummy24;
        }

        private const int REQUEST_STATUS = 1;
        /// <summary>
        /// Length of the whole status reply: five header bytes, the payload starting at index 5,
        /// and the checksum at index 254. The status request buffer is one longer, at 256 bytes.
        /// </summary>
        private const int LENGTH_STATUS = 255;
        /// <summary>
        /// Frame for command 0x40: 5 header bytes, 2 payload bytes and 1 checksum. It is also the
        /// board buffer length, because saveFRENO writes exactly 8 bytes.
        /// </summary>
        private const int LENGTH_SETSTATOFRENO = 8;
        /// <summary>
        /// Frame for command 0x50: 5 header bytes, 1 mode byte and 1 checksum.
        /// </summary>
        private const int LENGTH_SETMODOFRENO = 7;
        /// <summary>
        /// A frame with no payload: header plus checksum. It is also the ack length awaited after
        /// the set-block commands. LENGTH_RESPONSE - 1 = 5 is the index where reply payloads begin.
        /// </summary>
        private const int LENGTH_RESPONSE = 6;
        private const int LENGTH_RESET = 6;
        /// <summary>
        /// Frame length shared by the MEMDAT reply and the MEMDAT set frame: 5 header bytes, 194
        /// payload bytes and a checksum at index 199. LENGTH_MEMRUN and LENGTH_MEMSTP below follow
        /// the same scheme.
        /// </summary>
        private const int LENGTH_MEMDAT = 200;
        private const int LENGTH_MEMRUN = 200;
        private const int LENGTH_MEMSTP = 200;
        /// <summary>
        /// Also used as the byte count of SET_MEMDAT_t.AntEnabled and dummySetting in saveMEM_DAT
        /// and loadMEM_DAT.
        /// </summary>
        private const int LENGTH_INFOVER = 10;
        /// <summary>
        /// Only two ack bytes are awaited after the 0x90 work-mode frame.
        /// </summary>
        private const int LENGTH_SETMODO = 2;
        /// <summary>
        /// Frame for command 0xA0: 5 header bytes, four 2-byte timers and 1 checksum. It is also
        /// the ack length awaited, and the board length of the 14-byte buffer setWorkMode builds.
        /// </summary>
        private const int LENGTH_SETTIMER = 14;
        /// <summary>
        /// Two back-to-back 200-byte frames; recv_USER_BU splits them at 200.
        /// </summary>
        private const int LENGTH_USERBURX = 400;
        /// <summary>
        /// Length of each of the two frames Wifi_Command_SetUserBU sends, each carrying 194 payload
        /// bytes.
        /// </summary>
        private const int LENGTH_USERBUTX = 200;


        /// <summary>
        /// Null until connectWIFI succeeds with typeCONN 3. Any Wifi_Command_* method called
        /// earlier throws inside its try block and returns a zeroed reply.
        /// </summary>
        private static NetworkStream clientStream;
        /// <summary>
        /// Replaced by a new instance on each connectWIFI. A closed TcpClient cannot be connected
        /// again.
        /// </summary>
        public static TcpClient client = new TcpClient();

        private static string ServerIP = "192.168.0.1";
        private static UInt16 Port = 1024;

        // Receive Buffer
        static byte[] bufferrx = new byte[4096];


        #region Const Definitions

        /// <summary>
        /// Bounds the position and table loops of saveUSER_BU and loadUSER_BU. The MEM_STP methods
        /// use TestEra.eradll's limits instead.
        /// </summary>
        public static int MAX_FRENO_LIMITE = 50;
        public static int MAX_DRV_STEPS = 10;

        public static int ANT_SETUP_MAX = 8;

        #endregion

        /// <summary>
        /// Must be set before any send or recv call, since every call reads typeCONN from it.
        /// Wifi_Command_Status also writes timing text into its labels.
        /// </summary>
        public static Form1 MainForm;

        /// <summary>
        /// These blocks live in static fields, so assignments such as user.statoauto = ... change
        /// the field itself rather than a copy. The load methods update them in place, one field at
        /// a time.
        /// </summary>
        public static userdata user = new userdata();
        public static SET_MEMSTP_t setMEMSTP = new SET_MEMSTP_t();
        public static SET_MEMDAT_t setMEMDAT = new SET_MEMDAT_t();
        public static SET_MEMRUN_t setMEMRUN = new SET_MEMRUN_t();
        public static SETDataBU_t user_bu = new SETDataBU_t();

        public static userdata2G user2G = new userdata2G();



        /// <summary>
        /// Intervals in milliseconds between successive Wifi_Command_Status calls, kept only when
        /// above 400 and below 90000. Its maximum is shown in picco1.
        /// </summary>
        public static List<double> diffTickList = new List<double>();
        /// <summary>
        /// Round-trip times of status requests longer than 200 ms. Its maximum is shown in picco2.
        /// </summary>
        public static List<long> diffTickList2 = new List<long>();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first measured interval is enormous. The 90000 upper
        /// bound keeps that value out of diffTickList.
        /// </summary>
        public static DateTime lastTickResult;
        public static double diffTickResult;


        // CLOSE THE TCP/IP Connection

        public void disconnectWIFI()
        {
            // Closing the TcpClient also disposes its stream. clientStream keeps the disposed
            // object, so later Wifi_Command_* calls fail inside their try block and return zeroed
            // replies until connectWIFI runs again.
            client.Close();
        }

        // Create the connection

        public static bool connectWIFI(string ServerIP, int PORTA)
        {
            // Starts true, so with any connection type other than 3 the method reports success
            // without opening anything.
            bool result = true;

            if (MainForm.typeCONN == 3)
            {
                try
                {
                    // A fresh client is created because a previously closed one cannot reconnect.
                    client = new TcpClient();
                    client.Connect(ServerIP, PORTA);
                    Thread.Sleep(100);
                    clientStream = client.GetStream();
                }
                catch (System.Exception)
                {
                    // A refused connection, an unknown host or a bad port lands here. clientStream
                    // keeps its previous value.
                    result = false;
                }
            }

            return result;

        }

        /// <summary>
        /// Builds a 12-byte board command: command word 0x40 at offsets 0–3, seven untouched bytes
        /// at 4–10, and the brake type at offset 11. The 12 passed to SendDataUser matches this
        /// size.
        /// </summary>
        unsafe static void setTIPOFRENO(byte* buff, byte tipoFRENO)
        {
            InvDW inv_dw = new InvDW();

            inv_dw.tmp = (1 << 0x6);  // 0x40
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            // These seven bytes are skipped, not cleared; they go out as the caller's buffer holds
            // them.
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;

            *buff++ = tipoFRENO;
        }

        /// <summary>
        /// On TCP the type is sent with Wifi_Command_SetModoFreno, the same 0x50 frame
        /// sendMODOFRENO uses, and p is ignored. Success means only that the first reply byte is
        /// non-zero; the reply checksum is not checked.
        /// </summary>
        unsafe public static bool sendTIPOFRENO(byte* p, byte tipoFRENO)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                // The returned array replaces the static bufferrx, which callers may inspect
                // afterwards.
                bufferrx = Wifi_Command_SetModoFreno(tipoFRENO);

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                // The board path builds the 12-byte command in p before sending it, so p must
                // point to at least 12 writable bytes.
                setTIPOFRENO(p, tipoFRENO);

                return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, 12);

            }
        }

        #region variabili_USER_3G

        /// <summary>
        /// Writes 100 bytes in the layout that loadUSER reads back. The offsets are: six dwords at
        /// 0–23, StatoFreno 24, SviluppoRuota 26, five dwords at 28–47, temperatura 48, statoauto
        /// 50, seven device numbers at 52–65, a 10-byte gap, nine words at 76–93, metaf at 94, and
        /// csfo at 98.
        /// </summary>
        unsafe public static void saveUSER(byte* buff)
        {
            InvDW inv_dw = new InvDW();
            InvW inv_w = new InvW();
            sInvDW sinv_dw = new sInvDW();

            // Each dword goes out low byte first; Velocita = 300 becomes 2C 01 00 00.
            inv_dw.tmp = user2G.Velocita;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.Potenza;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.Spazio;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.Tempo;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.SpazioTOT;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.TempoTOT;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            // Word fields follow at offset 24. Any field added or moved here must be mirrored in
            // loadUSER.
            inv_w.tmp = user2G.StatoFreno;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user2G.SviluppoRuota;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;


            inv_dw.tmp = user2G.hr;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.Cadenza;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.timer;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.timerP;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_dw.tmp = user2G.motore;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            inv_w.tmp = user2G.temperatura;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = user2G.statoauto;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // The unsigned device numbers are cast to Int16 only so they fit the overlay; the bits
            // are unchanged.
            inv_w.tmp = (Int16)user2G.DeviceNumPC_SRM;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumBP;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumHRM;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumBSC;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumBC;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumBS;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
            inv_w.tmp = (Int16)user2G.DeviceNumCTRL;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // Skips offsets 66–75, the slots of dummy_Serial2..6, which this method does not
            // write. Those bytes keep what the buffer already held.
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;

            // FreqZeroBP starts at offset 76, right after the gap.
            inv_w.tmp = (Int16)user2G.FreqZeroBP;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user2G.SlopeBP;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user2G.workmodeUSB;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user2G.wRif;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = user2G.tipoGestione;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = user2G.faseGestione;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = user2G.rangeMOT;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = user2G.diff;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user2G.meta;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // Scaled to hundredths and rounded. 12.34f is 12.3400001… as a double, so it becomes
            // 1234. Math.Round rounds an exact half to the even integer, so 0.125f becomes 12.5
            // and then 12.
            sinv_dw.tmp = (int)Math.Round(user2G.metaf * 100d);
            *buff++ = sinv_dw.Byte0;
            *buff++ = sinv_dw.Byte1;
            *buff++ = sinv_dw.Byte2;
            *buff++ = sinv_dw.Byte3;

            // Last field written (offsets 98–99). PotenzaDebug, numF, WorkMode and KeyPressed are
            // read by loadUSER but never saved.
            inv_w.tmp = user2G.csfo;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
        }

        /// <summary>
        /// Mirror of saveUSER that reads 108 bytes. The first 100 follow the same offsets; then
        /// come PotenzaDebug at 100–103, numF at 104–105, and WorkMode and KeyPressed as single
        /// bytes at 106 and 107.
        /// </summary>
        unsafe public static void loadUSER(byte* buff)
        {
            InvDW inv_dw = new InvDW();
            InvW inv_w = new InvW();
            sInvDW sinv_dw = new sInvDW();

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            // Each value is assembled low byte first, so 2C 01 00 00 yields Velocita = 300.
            user2G.Velocita = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.Potenza = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.Spazio = inv_dw.tmp;
            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.Tempo = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.SpazioTOT = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.TempoTOT = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.StatoFreno = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            // The signed word is cast back to UInt16, so 50 C3 yields 50000 rather than -15536.
            user2G.SviluppoRuota = (UInt16)inv_w.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.hr = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.Cadenza = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.timer = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.timerP = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user2G.motore = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.temperatura = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.statoauto = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumPC_SRM = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumBP = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumHRM = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumBSC = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumBC = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumBS = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.DeviceNumCTRL = (UInt16)inv_w.tmp;

            // Skips the same 10 bytes that saveUSER leaves unwritten, keeping FreqZeroBP at offset
            // 76.
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;
            buff++; buff++;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.FreqZeroBP = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.SlopeBP = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.workmodeUSB = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.wRif = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.tipoGestione = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.faseGestione = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.rangeMOT = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.diff = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.meta = (UInt16)inv_w.tmp;

            sinv_dw.Byte0 = *buff++;
            sinv_dw.Byte1 = *buff++;
            sinv_dw.Byte2 = *buff++;
            sinv_dw.Byte3 = *buff++;
            // Reverses the scaling in saveUSER: 1234 becomes 12.34 before it is narrowed to float.
            user2G.metaf = (float)(sinv_dw.tmp / 100d);

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.csfo = inv_w.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            // The unsigned overlay is cast to int, which keeps the bit pattern in an unchecked
            // context, so FF FF FF FF yields -1.
            user2G.PotenzaDebug = (int)(inv_dw.tmp);

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user2G.numF = (UInt16)inv_w.tmp;

            // Single bytes stored into 16-bit fields, so they range only over 0–255.
            user2G.WorkMode = *buff++;
            user2G.KeyPressed = *buff++;
        }

        /// <summary>
        /// Parses the 172-byte readings layout into user; the status reply carries it at index 5.
        /// Offsets: three words at 0–5, five dwords at 6–25, temperatura 26, two dwords 28–35, four
        /// motor words 36–43, two timers 44–51, seven device numbers 52–65, a 26-byte gap, six
        /// words from 92, TimerT 104, TrackResistance 108, two bytes at 110, four dwords from 112,
        /// nine words from 128, two bytes at 146, and six dwords from 148.
        /// </summary>
        unsafe static void loadUSER_3G(byte* buff)
        {
            InvDW inv_dw = new InvDW();
            InvW inv_w = new InvW();
            sInvDW sinv_dw = new sInvDW();

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.statoauto = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.StatoFreno = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.numF = (UInt16)inv_w.tmp;

            // 4 byte
            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.HeartRate = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.Cadenza = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.Velocita = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.Potenza = inv_dw.tmp;

            sinv_dw.Byte0 = *buff++;
            sinv_dw.Byte1 = *buff++;
            sinv_dw.Byte2 = *buff++;
            sinv_dw.Byte3 = *buff++;
            // PotenzaDebug goes through the signed overlay, unlike the unsigned dwords just before
            // it.
            user.PotenzaDebug = sinv_dw.tmp;


            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.temperatura = inv_w.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.GiriRuota = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.TimeAllenamento = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.Motore = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.MotPos = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.MotTemp = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.MotVolt = (UInt16)inv_w.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.timerR = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.timerP = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumBP = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumHRM = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumBSC = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumBC = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumBS = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumFEC = (UInt16)inv_w.tmp;
            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.DeviceNumCTRL = (UInt16)inv_w.tmp;

            // Skips offsets 66–91 in one step without reading them; dummy_user_Serial is left
            // untouched.
            buff += 26;         // Dimensione = 26

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.FreqZeroBP = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.SlopeBP = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            // wattRif follows SlopeBP directly at offset 96; the layout has no workmodeUSB slot.
            user.wattRif = (UInt16)inv_w.tmp;	// wattrif per servizi esterni

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.voltBatteria = (UInt16)inv_w.tmp;	// tensione batteria

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.percBatteria = (UInt16)inv_w.tmp;	// percentuale batteria

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.adcBatteria = (UInt16)inv_w.tmp;



            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            // TimerT at offset 104, after the four battery and ADC words.
            user.TimerT = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.TrackResistance = inv_w.tmp;

            // WorkMode and KeyPressed are single bytes at offsets 110 and 111.
            user.WorkMode = *buff++;

            user.KeyPressed = *buff++;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.GiriPedale = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.TimerR_Cum = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.TimerP_Cum = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.worktime = inv_dw.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            // From here on the VerWifi values, ModoFecStatus and MotModel are 16-bit on the wire,
            // even where the field is 32-bit.
            user.VerWifi1 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi2 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi3 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi4 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi5 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi6 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.VerWifi7 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.ModoFecStatus = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user.MotModel = (UInt16)inv_w.tmp;

            // Two flag bytes at offsets 146 and 147.
            user.fTEST = *buff++;
            user.fService = *buff++;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.worktimeService1 = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.worktimeService2 = inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            // The four timer fields are read as four bytes each but narrowed to Int16, so only the
            // low 16 bits count, sign included. This is the last read, ending at offset 171.
            user.timerHeart = (Int16)inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.timerCadenza = (Int16)inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.timerPotenza = (Int16)inv_dw.tmp;

            inv_dw.Byte0 = *buff++;
            inv_dw.Byte1 = *buff++;
            inv_dw.Byte2 = *buff++;
            inv_dw.Byte3 = *buff++;
            user.timerVelocita = (Int16)inv_dw.tmp;
        }
        #endregion


        /// <summary>
        /// Builds an 11-byte board command: command word 0x20, six untouched bytes at offsets 4–9,
        /// and the mode at offset 10. It matches the 11 passed in sendMODOFRENO.
        /// </summary>
        unsafe static void setMODOFRENO(byte* buff, byte modoFRENO)
        {
            InvDW inv_dw = new InvDW();

            inv_dw.tmp = (1 << 0x5);  // 0x20
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;

            *buff++ = modoFRENO;
        }

        /// <summary>
        /// On TCP, sends frame 0x50 with the mode and ignores p. On the board path, p must hold at
        /// least 11 writable bytes.
        /// </summary>
        unsafe public static bool sendMODOFRENO(byte* p, byte modoFRENO)
        {
            
            
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_SetModoFreno(modoFRENO);

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                setMODOFRENO(p, modoFRENO);

                return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, 11);
            }
        }

        /// <summary>
        /// The layout must stay in step with loadUSER_BU. The 17-byte name, 50 brake positions, 10
        /// triples of step tables and 12 serial words make up a fixed 236-byte head. The name and
        /// password widths and the trailing filler depend on AppBuildLevel, with 32/63 and 122
        /// above 30, and 17/17 and 183 otherwise, so cfd is byte 509 of the 512 either way. The
        /// arrays must be allocated to at least those sizes.
        /// </summary>
        unsafe public static void saveUSER_BU(byte* buff)
        {
            // The caller's buffer must hold at least 510 bytes. On the board path, send_USER_BU
            // transfers 512 bytes from the same buffer.
            InvDW inv_dw = new InvDW();
            InvW inv_w = new InvW();


            int i;

            // Dimensione = 17
            for (i = 0; i < 17; i++)
                *buff++ = (byte)user_bu.btName[i];

            // Brake positions at offsets 17–116, two bytes each, low byte first.
            for (i = 0; i < (MAX_FRENO_LIMITE); i++)
            {
                inv_w.tmp = user_bu.Freno_Pos[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;
            }

            // Step tables are interleaved per step as WattDiff, Inc, Dec, so step i starts at 117
            // + 6·i. Step 9 starts at 171, and the tables end at 176.
            for (i = 0; i < (MAX_DRV_STEPS); i++)
            {
                inv_w.tmp = (Int16)user_bu.Tab_WattDiff[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;

                inv_w.tmp = user_bu.Tab_Inc[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;

                inv_w.tmp = user_bu.Tab_Dec[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;
            }

            // The twelve serial words occupy offsets 177–200.
            inv_w.tmp = (Int16)user_bu.SRM_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BP_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.HRM_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BSC_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BC_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BS_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial1;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial2;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial3;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial4;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial5;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.dummy_Serial6;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // The ten bike-parameter words occupy 201–220; the network fields follow at 221.
            inv_w.tmp = (Int16)user_bu.BPOffset;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BPOffsetAuto;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BPSlope;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BPSlopeAuto;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.BPSmooth;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.RapportoRuota;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.SviluppoRuota;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.KEY_PowerStep;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.RifTemperature;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)user_bu.CoffCorrTemp;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // Dimensione = 1 byte
            *buff++ = user_bu.mode;

            for (i = 0; i < 4; i++)
                *buff++ = user_bu.addr[i];

            for (i = 0; i < 4; i++)
                *buff++ = user_bu.mask[i];

            for (i = 0; i < 4; i++)
                *buff++ = user_bu.gateway[i];

            // Port at 234–235. The name starts at offset 236 in both layouts.
            inv_w.tmp = (Int16)user_bu.port;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // AppBuildLevel is read again here and in loadUSER_BU, so it must not change between a
            // save and the matching load. MEM_DAT switches widths at 12 rather than 30.
            if (TestEra.eradll.AppBuildLevel > 30)
            {
                // Dimensione = 32
                for (i = 0; i < 32; i++)
                    *buff++ = (byte)user_bu.name[i];

                // Dimensione = 63
                for (i = 0; i < 63; i++)
                    *buff++ = (byte)user_bu.password[i];
            }
            else
            {
                // Dimensione = 17
                for (i = 0; i < 17; i++)
                    *buff++ = (byte)user_bu.name[i];

                // Dimensione = 17
                for (i = 0; i < 17; i++)
                    *buff++ = (byte)user_bu.password[i];
            }
            // ----- Settings ----- //

            *buff++ = user_bu.tipoRPM; // Dimensione = 1
            *buff++ = user_bu.antRXenabled; // Dimensione = 1
            *buff++ = user_bu.antTXenabled; // Dimensione = 1
            *buff++ = user_bu.dummyFEC; // Dimensione = 1

            // The eight extended serials start at offset 335 with the wide name and password, or
            // at 274 otherwise.
            inv_dw.tmp = user_bu.SerialExt_SRM; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_BP; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_HRM; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_BSC; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_BC; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_BS; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_CTRL; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4
            inv_dw.tmp = user_bu.SerialExt_FEC; *buff++ = inv_dw.Byte0; *buff++ = inv_dw.Byte1; *buff++ = inv_dw.Byte2; *buff++ = inv_dw.Byte3; // Dimensione = 4

            // Writes 16 zero bytes where loadUSER_BU reads dummy_SerialExt.
            for (i = 0; i < 4; i++)
            {
                *buff++ = 0;
                *buff++ = 0;
                *buff++ = 0;
                *buff++ = 0;
            }

            *buff++ = user_bu.WiFiChannel; // Dimensione = 1
            *buff++ = user_bu.AntProxSearch; // Dimensione = 1

            // offsetFEC lands at 385 or 324; the padding that follows brings both layouts to
            // offset 509.
            inv_w.tmp = user_bu.offsetFEC;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // The padding count fits in a byte because its largest value is 183.
            byte size;
            if (TestEra.eradll.AppBuildLevel > 30)
                size = 122;
            else
                size = 183;
            for (i = 0; i < size; i++)
                *buff++ = user_bu.dummy[i];

            // Dimensione = 1
            *buff++ = user_bu.cfd;

        }

        /// <summary>
        /// Mirror of saveUSER_BU over the same 510 bytes. Any field moved in one method must move
        /// in the other, or every later field is misread.
        /// </summary>
        unsafe public static void loadUSER_BU(byte* buff)
        {
            InvW inv_w = new InvW();
            InvDW inv_dw = new InvDW();

            int i;

            // Dimensione = 17
            for (i = 0; i < 17; i++)
                user_bu.btName[i] = (char)*buff++;

            for (i = 0; i < (MAX_FRENO_LIMITE); i++)
            {
                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                // Written into the existing array; a null Freno_Pos throws here.
                user_bu.Freno_Pos[i] = inv_w.tmp;
            }

            for (i = 0; i < (MAX_DRV_STEPS); i++)
            {
                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                // Cast back to unsigned, undoing the Int16 cast in saveUSER_BU.
                user_bu.Tab_WattDiff[i] = (UInt16)inv_w.tmp;

                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                user_bu.Tab_Inc[i] = inv_w.tmp;

                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                user_bu.Tab_Dec[i] = inv_w.tmp;
            }

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.SRM_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BP_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.HRM_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BSC_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BC_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BS_Serial = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial1 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial2 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial3 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial4 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial5 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.dummy_Serial6 = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BPOffset = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BPOffsetAuto = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BPSlope = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BPSlopeAuto = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.BPSmooth = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.RapportoRuota = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.SviluppoRuota = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.KEY_PowerStep = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.RifTemperature = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.CoffCorrTemp = (UInt16)inv_w.tmp;

            // Dimensione = 1 byte
            user_bu.mode = *buff++;

            for (i = 0; i < 4; i++)
                user_bu.addr[i] = *buff++;

            for (i = 0; i < 4; i++)
                user_bu.mask[i] = *buff++;

            for (i = 0; i < 4; i++)
                user_bu.gateway[i] = *buff++;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.port = (UInt16)inv_w.tmp;

            // Must see the same AppBuildLevel as the save that produced the buffer. Otherwise
            // every field from the password on is shifted by 61 bytes.
            if (TestEra.eradll.AppBuildLevel > 30)
            {
                // Dimensione = 32
                for (i = 0; i < 32; i++)
                    user_bu.name[i] = (char)*buff++;

                // Dimensione = 63
                for (i = 0; i < 63; i++)
                    user_bu.password[i] = (char)*buff++;
            }
            else
            {
                // Dimensione = 17
                for (i = 0; i < 17; i++)
                    user_bu.name[i] = (char)*buff++;

                // Dimensione = 17
                for (i = 0; i < 17; i++)
                    user_bu.password[i] = (char)*buff++;
            }

            // ----- Settings ----- //

            user_bu.tipoRPM = *buff++; // Dimensione = 1
            user_bu.antRXenabled = *buff++; // Dimensione = 1
            user_bu.antTXenabled = *buff++; // Dimensione = 1
            user_bu.dummyFEC = *buff++; // Dimensione = 1

            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_SRM = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_BP = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_HRM = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_BSC = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_BC = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_BS = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_CTRL = inv_dw.tmp;
            inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.SerialExt_FEC = inv_dw.tmp;
            // Reads the four extended dummy serials that saveUSER_BU sends as zeros.
            for (i = 0; i < 4; i++)
            {
                inv_dw.Byte0 = *buff++; inv_dw.Byte1 = *buff++; inv_dw.Byte2 = *buff++; inv_dw.Byte3 = *buff++; user_bu.dummy_SerialExt[i] = inv_dw.tmp;
            }

            user_bu.WiFiChannel = *buff++; // Dimensione = 1
            user_bu.AntProxSearch = *buff++; // Dimensione = 1

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            user_bu.offsetFEC = inv_w.tmp;

            byte size;
            if (TestEra.eradll.AppBuildLevel > 30)
                size = 122;
            else
                size = 183;

            // Padding is copied into user_bu.dummy, which must hold at least 122 or 183 bytes.
            for (i = 0; i < size; i++)
                user_bu.dummy[i] = *buff++;

            // Dimensione = 1
            user_bu.cfd = *buff++;
        }

        /// <summary>
        /// Serialises setMEMSTP. The array bounds come from TestEra.eradll, so the block size
        /// follows those limits: with 50 and 10 it is 187 bytes, which fits the 194 payload bytes
        /// of a TCP set frame.
        /// </summary>
        unsafe static void saveMEM_STP(byte* buff)
        {

            InvW inv_w = new InvW();

            int i;

            for (i = 0; i < 17; i++)
                *buff++ = (byte)setMEMSTP.btName[i];

            // Positions at offset 17, two bytes each.
            for (i = 0; i < (TestEra.eradll.MAX_FRENO_LIMITE); i++)
            {
                inv_w.tmp = setMEMSTP.Freno_Pos[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;
            }

            // With 50 positions the four wheel and temperature words sit at 117–124, before the
            // tables rather than after them as in the backup block.
            inv_w.tmp = (Int16)setMEMSTP.RifTemperature;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMSTP.CoffCorrTemp;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMSTP.RapportoRuota;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMSTP.SviluppoRuota;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // Same interleaving as saveUSER_BU: WattDiff, Inc, Dec per step.
            for (i = 0; i < (TestEra.eradll.MAX_DRV_STEPS); i++)
            {
                inv_w.tmp = (Int16)setMEMSTP.Tab_WattDiff[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;

                inv_w.tmp = setMEMSTP.Tab_Inc[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;

                inv_w.tmp = setMEMSTP.Tab_Dec[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;
            }

            inv_w.tmp = (Int16)setMEMSTP.TempFAN;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
        }


        /// <summary>
        /// Serialises setMEMDAT into 133 bytes when AppBuildLevel is above 12, or 72 bytes
        /// otherwise. The fixed head is mode at 0, addr 1–4, mask 5–8, gateway 9–12 and port 13–14,
        /// with the name starting at 15.
        /// </summary>
        unsafe static void saveMEM_DAT(byte* buff)
        {

            InvW inv_w = new InvW();

            int i;

            *buff++ = setMEMDAT.mode;

            for (i = 0; i < 4; i++)
                *buff++ = setMEMDAT.addr[i];

            for (i = 0; i < 4; i++)
                *buff++ = setMEMDAT.mask[i];

            for (i = 0; i < 4; i++)
                *buff++ = setMEMDAT.gateway[i];

            inv_w.tmp = (Int16)setMEMDAT.port;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // The threshold here is 12, not the 30 used by the backup block. Sender and receiver
            // must agree on which width is in use.
            if (TestEra.eradll.AppBuildLevel > 12)
            {
                for (i = 0; i < 32; i++)
                    *buff++ = (byte)setMEMDAT.name[i];

                for (i = 0; i < 63; i++)
                    *buff++ = (byte)setMEMDAT.password[i];
            }
            else
            {
                for (i = 0; i < 17; i++)
                    *buff++ = (byte)setMEMDAT.name[i];

                for (i = 0; i < 17; i++)
                    *buff++ = (byte)setMEMDAT.password[i];
            }


            //memdat4
            for (i = 0; i < LENGTH_INFOVER; i++)
                *buff++ = setMEMDAT.AntEnabled[i];

            // AntEnabled and dummySetting take ten bytes each, at 110–129 in the wide layout or
            // 49–68 in the narrow one.
            for (i = 0; i < LENGTH_INFOVER; i++)
                *buff++ = setMEMDAT.dummySetting[i];



            // KEY_PowerStep and fBPCadence close the block.
            inv_w.tmp = (Int16)setMEMDAT.KEY_PowerStep;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            *buff++ = setMEMDAT.fBPCadence;
        }

        /// <summary>
        /// Serialises setMEMRUN into 58 bytes, matching loadMEM_RUN offset for offset.
        /// </summary>
        unsafe static void saveMEM_RUN(byte* buff)
        {
            InvW inv_w = new InvW();

            inv_w.tmp = setMEMRUN.BP_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.HRM_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.BSC_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.BC_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.BS_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.FEC_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = setMEMRUN.CTRL_Serial;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // Thirteen padding words at offsets 14–39; dummy_Serial must have at least 13 entries.
            for (int i = 0; i < 13; i++)
            {
                inv_w.tmp = setMEMRUN.dummy_Serial[i];
                *buff++ = inv_w.Byte0;
                *buff++ = inv_w.Byte1;
            }

            inv_w.tmp = (Int16)setMEMRUN.BPOffset;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.BPOffsetAuto;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.BPSlope;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.BPSlopeAuto;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.BPSmooth;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.MediaCadenza;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)setMEMRUN.MediaVelocita;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            // OffsetFEC at 54–55, followed by the two flag bytes at 56 and 57.
            inv_w.tmp = setMEMRUN.OffsetFEC;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            *buff++ = setMEMRUN.dummyFisio;

            *buff++ = setMEMRUN.fService;
        }



        /// <summary>
        /// Mirror of saveMEM_STP, also bounded by TestEra.eradll's limits. The arrays in setMEMSTP
        /// must already be allocated to those sizes.
        /// </summary>
        unsafe static void loadMEM_STP(byte* buff)
        {
            InvW inv_w = new InvW();

            int i;

            for (i = 0; i < 17; i++)
                setMEMSTP.btName[i] = (char)*buff++;

            for (i = 0; i < (TestEra.eradll.MAX_FRENO_LIMITE); i++)
            {
                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                setMEMSTP.Freno_Pos[i] = inv_w.tmp;
            }

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMSTP.RifTemperature = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMSTP.CoffCorrTemp = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMSTP.RapportoRuota = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMSTP.SviluppoRuota = (UInt16)inv_w.tmp;

            for (i = 0; i < (TestEra.eradll.MAX_DRV_STEPS); i++)
            {
                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                setMEMSTP.Tab_WattDiff[i] = (UInt16)inv_w.tmp;

                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                setMEMSTP.Tab_Inc[i] = inv_w.tmp;

                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                setMEMSTP.Tab_Dec[i] = inv_w.tmp;
            }

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMSTP.TempFAN = (UInt16)inv_w.tmp;
        }

        /// <summary>
        /// Mirror of saveMEM_DAT, with the width chosen by AppBuildLevel &gt; 12. A value that
        /// differs from the sender's shifts every field after the name.
        /// </summary>
        unsafe static void loadMEM_DAT(byte* buff)
        {
            InvW inv_w = new InvW();

            int i;

            setMEMDAT.mode = *buff++;

            for (i = 0; i < 4; i++)
                setMEMDAT.addr[i] = *buff++;

            for (i = 0; i < 4; i++)
                setMEMDAT.mask[i] = *buff++;

            for (i = 0; i < 4; i++)
                setMEMDAT.gateway[i] = *buff++;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMDAT.port = (UInt16)inv_w.tmp;

            if (TestEra.eradll.AppBuildLevel > 12)
            {
                for (i = 0; i < 32; i++)
                    setMEMDAT.name[i] = (char)*buff++;

                for (i = 0; i < 63; i++)
                    setMEMDAT.password[i] = (char)*buff++;
            }
            else
            {
                for (i = 0; i < 17; i++)
                    setMEMDAT.name[i] = (char)*buff++;

                for (i = 0; i < 17; i++)
                    setMEMDAT.password[i] = (char)*buff++;
            }


            for (i = 0; i < LENGTH_INFOVER; i++)
                setMEMDAT.AntEnabled[i] = *buff++;

            for (i = 0; i < LENGTH_INFOVER; i++)
                setMEMDAT.dummySetting[i] = *buff++;



            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMDAT.KEY_PowerStep = (UInt16)inv_w.tmp;

            setMEMDAT.fBPCadence = *buff++;
        }

        /// <summary>
        /// Mirror of saveMEM_RUN over the same 58 bytes.
        /// </summary>
        unsafe static void loadMEM_RUN(byte* buff)
        {

            InvW inv_w = new InvW();
            int i;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BP_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.HRM_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BSC_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BC_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BS_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.FEC_Serial = inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.CTRL_Serial = inv_w.tmp;

            for (i = 0; i < 13; i++)
            {
                inv_w.Byte0 = *buff++;
                inv_w.Byte1 = *buff++;
                setMEMRUN.dummy_Serial[i] = inv_w.tmp;
            }

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BPOffset = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BPOffsetAuto = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BPSlope = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BPSlopeAuto = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.BPSmooth = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.MediaCadenza = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.MediaVelocita = (UInt16)inv_w.tmp;

            inv_w.Byte0 = *buff++;
            inv_w.Byte1 = *buff++;
            setMEMRUN.OffsetFEC = inv_w.tmp;

            setMEMRUN.dummyFisio = *buff++;
            setMEMRUN.fService = *buff++;
        }

        /// <summary>
        /// Copies the fields decoded by loadUSER_3G into TestEra.eradll.user, renaming some on the
        /// way: HeartRate becomes hr, GiriRuota becomes Spazio, TimeAllenamento becomes Tempo,
        /// timerR becomes timer, and wattRif becomes wRif. recv_userdata calls it right after each
        /// load.
        /// </summary>
        public static void user3G2user()
        {
            TestEra.eradll.user.statoauto = user.statoauto; //Gestione percorso
            TestEra.eradll.user.StatoFreno = user.StatoFreno;
            TestEra.eradll.user.numF = user.numF;

            TestEra.eradll.user.hr = user.HeartRate;
            TestEra.eradll.user.Cadenza = user.Cadenza;
            TestEra.eradll.user.Velocita = user.Velocita;
            TestEra.eradll.user.Potenza = user.Potenza;

            TestEra.eradll.user.PotenzaDebug = user.PotenzaDebug;
            TestEra.eradll.user.temperatura = user.temperatura;
            // The wheel-revolution count is stored into Spazio unchanged; no conversion is applied
            // here.
            TestEra.eradll.user.Spazio = user.GiriRuota;
            TestEra.eradll.user.Tempo = user.TimeAllenamento;
            TestEra.eradll.user.motore = user.Motore; //GestionePercorso
            TestEra.eradll.user.timer = user.timerR;      //Gestione percorso non utilizzato in TestEra
            TestEra.eradll.user.timerP = user.timerP;     //Gestione percorso non utilizzato in TestEra

            TestEra.eradll.user.DeviceNumBP = user.DeviceNumBP;
            TestEra.eradll.user.DeviceNumHRM = user.DeviceNumHRM;
            TestEra.eradll.user.DeviceNumBSC = user.DeviceNumBSC;
            TestEra.eradll.user.DeviceNumBC = user.DeviceNumBC;
            TestEra.eradll.user.DeviceNumBS = user.DeviceNumBS;
            TestEra.eradll.user.DeviceNumCTRL = user.DeviceNumBP;  // Non utilizzato
            TestEra.eradll.user.wRif = user.wattRif;
            TestEra.eradll.user.SlopeBP = user.SlopeBP;
            TestEra.eradll.user.FreqZeroBP = user.FreqZeroBP;
  
        }


        /// <summary>
        /// Same copy for the older layout. It leaves timer, wRif, SlopeBP and FreqZeroBP of
        /// TestEra.eradll.user untouched, so they keep whatever an earlier call stored.
        /// </summary>
        public static void user2G2user()
        {
            TestEra.eradll.user.statoauto = user2G.statoauto; //Gestione percorso
            TestEra.eradll.user.StatoFreno = user2G.StatoFreno;
            TestEra.eradll.user.numF = user2G.numF;

            TestEra.eradll.user.hr = user2G.hr;
            TestEra.eradll.user.Cadenza = user2G.Cadenza;
            TestEra.eradll.user.Velocita = user2G.Velocita;

            TestEra.eradll.user.Potenza = user2G.Potenza;

            TestEra.eradll.user.PotenzaDebug = user2G.PotenzaDebug;
            TestEra.eradll.user.temperatura = user2G.temperatura;
            TestEra.eradll.user.motore = user2G.motore; //GestionePercorso
            TestEra.eradll.user.timerP = user2G.timerP;     //Gestione percorso non utilizzato in TestEra

            TestEra.eradll.user.DeviceNumBP = user2G.DeviceNumBP;
            TestEra.eradll.user.DeviceNumHRM = user2G.DeviceNumHRM;
            TestEra.eradll.user.DeviceNumBSC = user2G.DeviceNumBSC;
            TestEra.eradll.user.DeviceNumBC = user2G.DeviceNumBC;
            TestEra.eradll.user.DeviceNumBS =user2G.DeviceNumBS;
            TestEra.eradll.user.DeviceNumCTRL = user2G.DeviceNumBP;  // Non utilizzato
            TestEra.eradll.user.Tempo = user2G.Tempo;
            TestEra.eradll.user.Spazio = user2G.Spazio;
        }

        /// <summary>
        /// Builds an 8-byte board command: command word 3, StatoFreno at offsets 4–5 and numF at
        /// 6–7, each low byte first.
        /// </summary>
        unsafe static void saveFRENO(byte* buff, Int16 StatoFreno, UInt16 numF)        // Invio CMD_FRENO = 3
        {
            InvW inv_w = new InvW();
            InvDW inv_dw = new InvDW();

            inv_dw.tmp = 3;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            // DATI
            inv_w.tmp = StatoFreno;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;

            inv_w.tmp = (Int16)numF;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
        }

        /// <summary>
        /// On TCP only StatoFreno travels, in frame 0x40, and numF is ignored. On the board path
        /// both values are written into p.
        /// </summary>
        unsafe public static bool sendStatofreno(byte* p, Int16 StatoFreno, UInt16 numF)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_SetStatoFreno(StatoFreno);

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                saveFRENO(p, StatoFreno, numF);

                // LENGTH_SETSTATOFRENO equals the 8 bytes saveFRENO writes.
                return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, LENGTH_SETSTATOFRENO); // 8


            }
        }

        /// <summary>
        /// Writes only the 4-byte command word 0x0C. sendRESET then sends 8 bytes, so offsets 4–7
        /// go out as p holds them.
        /// </summary>
        unsafe static void RESET(byte* buff)
        {
            InvDW inv_dw = new InvDW();

            inv_dw.tmp = 0x0C;
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;
        }

        /// <summary>
        /// On TCP, sends the 0x60 reset frame and ignores p.
        /// </summary>
        unsafe public static bool sendRESET(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_Reset();

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                RESET(p);

                return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, 8);
            }
        }

        /// <summary>
        /// The board path sends p without writing anything into it, so the caller must fill it. The
        /// TCP path is the same as sendRESET.
        /// </summary>
        unsafe public static bool sendRESET_2G(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;
                bufferrx = Wifi_Command_Reset();
                if (bufferrx[0] != 0)
                    result = true;
                return result;
            }
            else
            {
                return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 0, sizeof(TestEra.eradll.userdata));
            }
        }

        /// <summary>
        /// On TCP, reads two 200-byte frames, checks each one's checksum and header, strips headers
        /// and checksums, and parses the joined 388 payload bytes. user_bu changes only if both
        /// frames pass. On the board path, the 512 bytes are parsed whatever RecvDataUser returns.
        /// </summary>
        unsafe public static bool recv_USER_BU(byte* p)
        {

            bool checkCRC = false;
            bool CRC1 = false;
            bool CRC2 = false;

            if (MainForm.typeCONN == 3)
            {
                // Each chunk has one spare byte beyond the 200 that are copied and checked.
                byte[] Chunk1USER_BU = new byte[LENGTH_USERBURX / 2 + 1];
                byte[] Chunk2USER_BU = new byte[LENGTH_USERBURX / 2 + 1];

                bufferrx = Wifi_Command_GetUserBU();

                // Bytes 0–199 form the first frame and 200–399 the second.
                Array.Copy(bufferrx, Chunk1USER_BU, LENGTH_USERBURX / 2);
                Array.ConstrainedCopy(bufferrx, LENGTH_USERBURX / 2, Chunk2USER_BU, 0, LENGTH_USERBURX / 2);

                // Each frame carries its own D0 header and checksum at index 199, so each is
                // verified independently.
                CRC1 = Wifi_Calcolo_CRC(Chunk1USER_BU, LENGTH_USERBURX / 2); 
                CRC2 = Wifi_Calcolo_CRC(Chunk2USER_BU, LENGTH_USERBURX / 2);

                // Takes bytes 5–198 of each frame, so the payloads join at offsets 0–193 and
                // 194–387 of bufferrx. The chunks were copied first, so overwriting the front of
                // bufferrx loses nothing still needed.
                Array.ConstrainedCopy(Chunk1USER_BU, 5, bufferrx, 0, LENGTH_USERBURX / 2 - 6);
                Array.ConstrainedCopy(Chunk2USER_BU, 5, bufferrx, LENGTH_USERBURX / 2 - 6, LENGTH_USERBURX / 2 - 6);

                // The array is pinned so loadUSER_BU can walk it with a pointer; the garbage
                // collector cannot move it meanwhile.
                fixed (byte* pBufferrx = &bufferrx[0])
                {    
                    if (CRC1 & CRC2)
                        loadUSER_BU(pBufferrx);
                }
                return CRC1 & CRC2;
            }
            else
            {
                // The block is parsed even when RecvDataUser returns false, so user_bu may hold
                // stale or partial data when this path fails.
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 600000, 512);
                loadUSER_BU(p);

                return checkCRC;
            }
        }

        /// <summary>
        /// On TCP, checks the whole 200-byte reply and parses from index 5 only when it passes. The
        /// board path parses p unconditionally after the receive.
        /// </summary>
        unsafe public static bool recv_MEM_STP(byte* p)
        {
            bool checkCRC = false;

            if (MainForm.typeCONN == 3)
            {
                bufferrx = Wifi_Command_GetMemStp();

                checkCRC = Wifi_Calcolo_CRC(bufferrx, LENGTH_MEMSTP);

                // The pointer starts at index 5, the first payload byte after D0 F1, the two
                // length bytes and the command byte.
                fixed (byte* pBufferrx = &bufferrx[LENGTH_RESPONSE - 1])
                {
                    if (checkCRC)
                        loadMEM_STP(pBufferrx);
                }

                return checkCRC;
            }
            else
            {
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 3000000, 512);
                loadMEM_STP(p);

                return checkCRC;
            }
        }

        /// <summary>
        /// Same scheme as recv_MEM_STP for the MEMDAT block, with its own command 0x80.
        /// </summary>
        unsafe public static bool recv_MEM_DAT(byte* p)
        {
            bool checkCRC = false;

            if (MainForm.typeCONN == 3)
            {
                bufferrx = Wifi_Command_GetMemDat();

                checkCRC = Wifi_Calcolo_CRC(bufferrx, LENGTH_MEMDAT);

                fixed (byte* pBufferrx = &bufferrx[LENGTH_RESPONSE - 1])
                {
                    if (checkCRC)
                        loadMEM_DAT(pBufferrx);
                }

                return checkCRC;
            }
            else
            {
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 4000000, 512);
                loadMEM_DAT(p);

                return checkCRC;
            }
        }

        /// <summary>
        /// Same scheme for the MEMRUN block, command 0x81.
        /// </summary>
        unsafe public static bool recv_MEM_RUN(byte* p)
        {
            bool checkCRC = false;

            if (MainForm.typeCONN == 3)
            {
                bufferrx = Wifi_Command_GetMemRun();

                checkCRC = Wifi_Calcolo_CRC(bufferrx, LENGTH_MEMRUN);

                fixed (byte* pBufferrx = &bufferrx[LENGTH_RESPONSE - 1])
                {
                    if (checkCRC)
                        loadMEM_RUN(pBufferrx);
                }

                return checkCRC;
            }
            else
            {
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 5000000, 512);
                loadMEM_RUN(p);

                return checkCRC;
            }
        }

        /// <summary>
        /// Fetches the live readings, parses them with loadUSER_3G and copies them into
        /// TestEra.eradll.user. On TCP both steps are skipped when the 255-byte reply fails its
        /// checksum, so the previous readings remain.
        /// </summary>
        unsafe public static bool recv_userdata(byte* p)
        {

            bool checkCRC = false;

            if (MainForm.typeCONN == 3)
            {
                bufferrx = Wifi_Command_Status();

                // The checksum sits at index 254; the 172 payload bytes at 5–176 are well inside
                // the reply.
                checkCRC = Wifi_Calcolo_CRC(bufferrx, LENGTH_STATUS);

                fixed (byte* pBufferrx = &bufferrx[LENGTH_RESPONSE - 1])    //  length = user data
                {
                    if (checkCRC)
                    {

                        loadUSER_3G(pBufferrx);

                        user3G2user();
                    }
                }
                return checkCRC;
            }
            else
            {
                // On the board path both parse and copy run even when RecvDataUser returns false.
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 1000000, 512);
                loadUSER_3G(p);

                user3G2user();

                return checkCRC;
            }
        }

        /// <summary>
        /// Same flow for the older layout, using loadUSER and user2G2user. Both layouts use the
        /// same 0x30 status request on TCP.
        /// </summary>
        unsafe public static bool recv_userdata_2G(byte* p)
        {
            bool checkCRC = false;
            if (MainForm.typeCONN == 3)
            {
                bufferrx = Wifi_Command_Status();
                checkCRC = Wifi_Calcolo_CRC(bufferrx, LENGTH_STATUS);
                fixed (byte* pBufferrx = &bufferrx[LENGTH_RESPONSE - 1])    //  length = user data
                {
                    if (checkCRC)
                    {
                        loadUSER(pBufferrx);
                        user2G2user();
                    }
                }
                return checkCRC;
            }
            else
            {
                checkCRC = TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, p, 0, sizeof(TestEra.eradll.userdata));

                loadUSER(p);

                user2G2user();
                return checkCRC;
            }
        }

        /// <summary>
        /// Serialises user_bu into p, then sends it. On TCP the set frames carry 388 bytes of p, in
        /// two frames of 194; on the board path all 512 bytes go out. p must hold at least 510
        /// writable bytes either way.
        /// </summary>
        unsafe public static bool send_USER_BU(byte* p)
        {
            bool result;

            if (MainForm.typeCONN == 3)
            {
                result = false;

                // Wifi_Command_SetUserBU copies from p, so the save must come first.
                saveUSER_BU(p);

                bufferrx = Wifi_Command_SetUserBU(p, LENGTH_USERBUTX);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                saveUSER_BU(p);

                result = TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 600000, 512);

                return result;
            }
        }

        /// <summary>
        /// Serialises setMEMSTP into p and sends it. The TCP frame always takes 194 bytes from p,
        /// so bytes past the block's end go out as p holds them.
        /// </summary>
        unsafe public static bool send_MEM_STP(byte* p)
        {
            bool result;

            if (MainForm.typeCONN == 3)
            {
                result = false;

                saveMEM_STP(p);

                bufferrx = Wifi_Command_SetMemStp(p, LENGTH_MEMSTP);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                saveMEM_STP(p);

                result = TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 3000000, 512);

                return result;
            }
        }

        /// <summary>
        /// Same as send_MEM_STP for the MEMDAT block; the TCP command is 0x70.
        /// </summary>
        unsafe public static bool send_MEM_DAT(byte* p)
        {
            bool result;

            if (MainForm.typeCONN == 3)
            {
                result = false;

                saveMEM_DAT(p);

                bufferrx = Wifi_Command_SetMemDat(p, LENGTH_MEMDAT);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                saveMEM_DAT(p);
                result = TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 4000000, 512);

                return result;
            }
        }

        /// <summary>
        /// Same for the MEMRUN block; the TCP command is 0x71.
        /// </summary>
        unsafe public static bool send_MEM_RUN(byte* p)
        {
            bool result;

            if (MainForm.typeCONN == 3)
            {
                result = false;

                saveMEM_RUN(p);

                bufferrx = Wifi_Command_SetMemRun(p, LENGTH_MEMRUN);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                saveMEM_RUN(p);

                result = TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 5000000, 512);

                return result;
            }
        }

        //  Comando CMD_STATUS = 0x30 - solicita dati USER
        public static byte[] Wifi_Command_Status()
        {
            byte ind;

            // The request is 256 bytes; everything after the checksum at index 5 is zero and is
            // sent as well.
            byte[] buffer = new byte[LENGTH_STATUS + 1];
            // This local shadows the static bufferrx; the caller stores the returned array into
            // the static field.
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            DateTime tickNow;

            try
            {
                // D0 F1 marks the start of every request and reply. Wifi_Calcolo_CRC rejects any
                // reply whose first byte is not D0.
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                // High and low length bytes; 00 06 covers the five header bytes plus the checksum.
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x30;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                // NetworkStream is unbuffered, so this call has no effect and unread bytes from an
                // earlier reply stay queued.
                clientStream.Flush();
                // A Read that waits longer than 5 s throws an IOException, which the catch turns
                // into a zeroed reply.
                clientStream.ReadTimeout = 5000;

                // Times the write plus the full reply read, for display only.
                Stopwatch watch = new Stopwatch();
                watch.Reset();
                watch.Start();

                // Send the message to the connected TcpServer
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_STATUS)
                    tot_len += WifiRead(bufferrx, tot_len);

                watch.Stop();

                // Sets a control's text from whatever thread calls this method.
                MainForm.tempoWWW.Text = watch.ElapsedMilliseconds.ToString();

                // Only round trips slower than 200 ms are recorded as peaks.
                if (watch.ElapsedMilliseconds > 200)
                {
                    diffTickList2.Add(watch.ElapsedMilliseconds);
                    MainForm.picco2.Text = (diffTickList2.Max()).ToString();
                }
            }
            catch (System.Exception)
            {
                // On any exception the first 255 bytes are zeroed. A zero buffer then fails the
                // checksum in the callers, as it lacks the D0 header.
                for (ind = 0; ind < LENGTH_STATUS; ind++)
                    bufferrx[ind] = 0;
            }

            // Measured after the try, so the interval is recorded on both success and failure.
            tickNow = DateTime.Now;
            diffTickResult = tickNow.Subtract(lastTickResult).TotalMilliseconds;
            lastTickResult = tickNow;

            MainForm.difftime.Text = diffTickResult.ToString();

            // The lower bound drops normal polling gaps; the upper bound drops the first call and
            // long pauses. For example, 550 ms is kept and 300 ms is not.
            if (diffTickResult > 400 && diffTickResult < 90000)
            {
                diffTickList.Add(diffTickResult);
                MainForm.picco1.Text = (diffTickList.Max()).ToString();
            }

            return bufferrx;
        }

        //  Comando CMD_FRENO = 0x40 - Invio nuovo STATOFRENO
        public static byte[] Wifi_Command_SetStatoFreno(Int16 statoFreno)
        {
            // Sends command 0x40 with the brake state high byte first and waits for 8 reply bytes.
            InvW invw = new InvW();

            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                buffer[2] = 0x00;
                buffer[3] = LENGTH_SETSTATOFRENO;
                buffer[4] = 0x40;  // CMD_FRENO

                invw.tmp = statoFreno;

                // High byte first, the reverse of the board buffers. A state of 1 goes out as 00
                // 01.
                buffer[5] = invw.Byte1;
                buffer[6] = invw.Byte0;

                // CHECKSUM
                buffer[7] = buffer[0];
                // XOR of bytes 0–6. For a state of 1 the frame D0 F1 00 08 40 00 01 gives 0x68.
                for (ind = 1; ind < (LENGTH_SETSTATOFRENO - 1); ind++) buffer[7] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set StatoFreno
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_SETSTATOFRENO)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                // Only the 8 ack bytes are zeroed; the caller looks only at byte 0.
                for (ind = 0; ind < LENGTH_SETSTATOFRENO; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Sends command 0x50 with one mode byte. For mode 1 the frame D0 F1 00 07 50 01 has
        /// checksum 0x77. It waits for 7 reply bytes.
        /// </summary>
        public static byte[] Wifi_Command_SetModoFreno(byte modoFreno)
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                buffer[2] = 0x00;
                buffer[3] = LENGTH_SETMODOFRENO;
                buffer[4] = 0x50;  // CMD_MODOFRENO

                buffer[5] = modoFreno;

                // CHECKSUM
                buffer[6] = buffer[0];
                for (ind = 1; ind < (LENGTH_SETMODOFRENO - 1); ind++) buffer[6] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set ModoFreno
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_SETMODOFRENO)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_SETMODOFRENO; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Requests version data with command 0x20 (checksum 0x07) and waits for at least 10 reply
        /// bytes, returned unparsed.
        /// </summary>
        public static byte[] Wifi_Command_InfoVer()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x20;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_INFOVER)
                    tot_len += WifiRead(bufferrx, tot_len);

            }
            catch (Exception)
            {
                for (ind = 0; ind < LENGTH_INFOVER; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Sends command 0x60; the frame D0 F1 00 06 60 has checksum 0x47. It waits for a 6-byte
        /// ack.
        /// </summary>
        public static byte[] Wifi_Command_Reset()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x60;

                buffer[5] = buffer[0];
                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando reset
                clientStream.Write(buffer, 0, buffer.Length);
                // Receive

                while (tot_len < LENGTH_RESET)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {

                for (ind = 0; ind < LENGTH_RESET; ind++)
                    bufferrx[ind] = 0;

            }

            return bufferrx;
        }

        //  Comando CMD_SET_MEMDAT = 0x70 - Invio MEMDAT
        unsafe public static byte[] Wifi_Command_SetMemDat(byte* p, Int16 len)
        {
            // Sends a MEMDAT block with command 0x70. len is the full frame length, header and
            // checksum included.
            InvW invw = new InvW();

            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                // The length goes out high byte first; 200 becomes 00 C8.
                invw.tmp = len;
                buffer[2] = invw.Byte1;
                buffer[3] = invw.Byte0;
                buffer[4] = 0x70;  // CMD_MEMDAT

                // Copies len − 6 payload bytes, 194 for a length of 200. ind is a byte, so len
                // must stay below 262 for the loop to end.
                for (ind = 0; ind < (len - 6); ind++)
                    buffer[5 + ind] = *p++;

                // CHECKSUM
                buffer[ind + 5] = buffer[0];
                // The checksum lands at index len − 1, 199 for a length of 200. It is the XOR of
                // every byte before it.
                for (byte i = 1; i < (ind + 5); i++) buffer[ind + 5] ^= buffer[i];

                // The whole 256-byte buffer is written; bytes after the checksum are zero because
                // the array is new.
                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set MEMDAT
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        //  Comando CMD_GET_MEMDAT = 0x80 - Solicita MEMDAT
        public static byte[] Wifi_Command_GetMemDat()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione

                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x80;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned
                while (tot_len < LENGTH_MEMDAT)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_MEMDAT; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        //  Comando CMD_GET_MEMRUN = 0x81 - Solicita MEMRUN
        public static byte[] Wifi_Command_GetMemRun()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione

                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x81;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned 

                while (tot_len < LENGTH_MEMRUN)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_MEMRUN; ind++)
                    bufferrx[ind] = 0;


            }

            return bufferrx;
        }

        //  Comando CMD_SET_MEMRUN = 0x71 - Invio MEMRUN
        unsafe public static byte[] Wifi_Command_SetMemRun(byte* p, Int16 len)
        {
            // Sends a MEMRUN block with command 0x71, framed exactly as Wifi_Command_SetMemDat.
            InvW invw = new InvW();

            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                invw.tmp = len;
                buffer[2] = invw.Byte1;
                buffer[3] = invw.Byte0;
                buffer[4] = 0x71;  // CMD_MEMRUN

                for (ind = 0; ind < (len - 6); ind++)
                    buffer[5 + ind] = *p++;

                // CHECKSUM
                buffer[ind + 5] = buffer[0];
                for (byte i = 1; i < (ind + 5); i++) buffer[ind + 5] ^= buffer[i];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set MEMRUN
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        //  Comando CMD_GET_MEMSTP = 0x82 - Solicita MEMSTP
        public static byte[] Wifi_Command_GetMemStp()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione

                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x82;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned 

                while (tot_len < LENGTH_MEMSTP)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_MEMSTP; ind++)
                    bufferrx[ind] = 0;


            }

            return bufferrx;
        }

        //  Comando CMD_SET_MEMSTP = 0x72 - Invio MEMSTP
        unsafe public static byte[] Wifi_Command_SetMemStp(byte* p, Int16 len)
        {
            // Sends a MEMSTP block with command 0x72, framed as the other set commands.
            InvW invw = new InvW();

            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                invw.tmp = len;
                buffer[2] = invw.Byte1;
                buffer[3] = invw.Byte0;
                buffer[4] = 0x72;  // CMD_MEMSTP

                for (ind = 0; ind < (len - 6); ind++)
                    buffer[5 + ind] = *p++;

                // CHECKSUM
                buffer[ind + 5] = buffer[0];
                for (byte i = 1; i < (ind + 5); i++) buffer[ind + 5] ^= buffer[i];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set MEMSTP
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        //  Comando getUserBU = 0x83 - Solicita USERBU
        public static byte[] Wifi_Command_GetUserBU()
        {
            // An int, not a byte, because the zeroing loop below counts to 400, past a byte's
            // range.
            int ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione

                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                // Command 0x83 (checksum 0xA4). The device answers with two 200-byte frames, read
                // here as one 400-byte run.
                buffer[4] = 0x83;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned 

                while (tot_len < LENGTH_USERBURX)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_USERBURX; ind++)
                    bufferrx[ind] = 0;


            }

            return bufferrx;
        }

        //  Comando setUserBU = 0x73 / 0x74 - Invio USERBU
        unsafe public static byte[] Wifi_Command_SetUserBU(byte* p, Int16 len)
        {
            // Sends the backup block as two frames: 0x73 carries bytes 0–193 of p and 0x74 carries
            // bytes 194–387. Each frame waits for its own 6-byte ack.
            InvW invw = new InvW();

            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                invw.tmp = len;
                buffer[2] = invw.Byte1;
                buffer[3] = invw.Byte0;
                buffer[4] = 0x73;  // USERBU

                for (ind = 0; ind < (len - 6); ind++)
                    buffer[5 + ind] = *p++;

                // CHECKSUM
                buffer[ind + 5] = buffer[0];
                for (byte i = 1; i < (ind + 5); i++) buffer[ind + 5] ^= buffer[i];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set USERBU
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;

                   // If the first frame fails, the second is never sent.
                   return bufferrx;
            }


            // The header is rebuilt, but p is not reset, so this frame continues where the first
            // one stopped.
            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                invw.tmp = len;
                buffer[2] = invw.Byte1;
                buffer[3] = invw.Byte0;
                buffer[4] = 0x74;

                for (ind = 0; ind < (len - 6); ind++)
                    buffer[5 + ind] = *p++;

                // CHECKSUM
                buffer[ind + 5] = buffer[0];
                for (byte i = 1; i < (ind + 5); i++) buffer[ind + 5] ^= buffer[i];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set USERBU
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                tot_len = 0;
                // The second ack overwrites the first from index 0, so the caller's byte-0 check
                // reflects only the second frame.
                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Builds a 14-byte board command: command word 0x80, eight untouched bytes at offsets
        /// 4–11, and the mode as a 16-bit word at 12–13.
        /// </summary>
        unsafe static void setWorkMode(byte* buff, byte modo)
        {
            InvDW inv_dw = new InvDW();
            InvW inv_w = new InvW();

            inv_dw.tmp = (1 << 0x7);           // 0x80
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            // 8 byte di dummy
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;

            inv_w.tmp = modo;
            *buff++ = inv_w.Byte0;
            *buff++ = inv_w.Byte1;
        }
        /// <summary>
        /// On .NET Framework this attribute lets the catch below receive an
        /// AccessViolationException, which the runtime otherwise does not deliver to managed
        /// handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public static bool sendWorkMode(byte* p, byte modo)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_SetWorkMode(modo);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                setWorkMode(p, modo);

                // The "04" branch has no try, so an access violation from that call is not handled
                // here.
                if (TestEra.eradll.ver2[0] == "04")
                {
                    return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, LENGTH_SETTIMER);
                }
                else
                {
                    try
                    {
                        // An access violation raised inside SendDataUser is turned into a false
                        // return.
                        return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 800000, LENGTH_SETTIMER);
                    }
                    catch (AccessViolationException)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// On TCP, sends command 0x94. On the board path, sends 4 bytes from p as they are; the
        /// caller fills them.
        /// </summary>
        unsafe public static bool sendResetWorkTime1(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_ResetWorkTime1();

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                return (TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 9000000, sizeof(int)));
            }
        }

        /// <summary>
        /// Same as sendResetWorkTime1 with command 0x95.
        /// </summary>
        unsafe public static bool sendResetWorkTime2(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_ResetWorkTime2();

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                return (TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 10000000, sizeof(int)));
            }
        }

        /// <summary>
        /// On TCP, the four timers are read from TestEra.eradll.timerHRPS, not from p. On the board
        /// path, 8 bytes starting at p are sent.
        /// </summary>
        unsafe public static bool sendTimerHRPS(Int16* p)
        {
            if (MainForm.typeCONN == 3 )
            {
                bool result = false;

                bufferrx = Wifi_Command_sendTimerHRPS(TestEra.eradll.timerHRPS[0], TestEra.eradll.timerHRPS[1], TestEra.eradll.timerHRPS[2], TestEra.eradll.timerHRPS[3]);

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                return (TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 11000000, sizeof(Int16) * 4));
            }
        }

        /// <summary>
        /// Command 0x94 (checksum 0xB3) with a 6-byte ack.
        /// </summary>
        public static byte[] Wifi_Command_ResetWorkTime1()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x94;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Command 0x95 (checksum 0xB2) with a 6-byte ack.
        /// </summary>
        public static byte[] Wifi_Command_ResetWorkTime2()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x95;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// On TCP, sends command 0x91. On the board path, sends 4 bytes from p.
        /// </summary>
        unsafe public static bool sendResetKeyPressed(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_ResetKeyPressed();

                //  First byte = received data (zeroed when the command failed)
                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                if (TestEra.eradll.ver2[0] == "04")
                {

                    return (TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 7000000, 4));
                }
                else
                {
                    return (TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 900000, 4));
                }
               
            }
        }

        //  Comando CMD_SET_WORKMODE = 0x90 - Invio StatoWorkMode
        public static byte[] Wifi_Command_SetWorkMode(byte modo)
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;
                buffer[2] = 0x00;
                // Literal length 7: five header bytes, one mode byte and the checksum.
                buffer[3] = 0x07;
                buffer[4] = 0x90;  // CMD_MODO

                buffer[5] = modo;

                // CHECKSUM
                buffer[6] = buffer[0];
                // XOR of bytes 0–5. For mode 2 the frame D0 F1 00 07 90 02 gives 0xB4.
                for (ind = 1; ind < 6; ind++) buffer[6] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando set 
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_SETMODO)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_SETMODO; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Command 0x91 (checksum 0xB6) with a 6-byte ack.
        /// </summary>
        public static byte[] Wifi_Command_ResetKeyPressed()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x91;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned 

                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        // One read of a reply. A closed connection (Read gives 0) fails like a timeout.
        static int WifiRead(byte[] bufferrx, int tot_len)
        {
            // Reads into whatever space is left, so one call may return more bytes than the caller
            // still needs. The loops only require that the total reaches the target.
            int n = clientStream.Read(bufferrx, tot_len, bufferrx.Length - tot_len);
            if (n == 0)
                throw new System.IO.IOException("connection closed");
            return n;
        }

        /// <summary>
        /// XOR of the first lenCRC-1 bytes, compared with the byte at lenCRC-1. For a status reply
        /// (lenCRC 255), bytes 0..253 are folded and the result must equal byte 254. Example: the
        /// outgoing status request D0 F1 00 06 30 folds to 0x17. A reply that does not start with
        /// D0, such as the zeroed buffer of a failed read, does not pass.
        /// </summary>
        public static bool Wifi_Calcolo_CRC(byte[] bufferCRC, int lenCRC)
        {
            // XOR of bytes always stays within 0–255, so the Int16 can be compared directly with
            // the stored byte.
            Int16 CRC = 0;

            // CHECKSUM
            for (int i = 0; i < lenCRC - 1; i++)
                CRC ^= bufferCRC[i];

            // CONTROLLO CHECKSUM

            if (CRC == bufferCRC[lenCRC - 1] && bufferCRC[0] == 0xD0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds a 16-byte board command: command word 1 &lt;&lt; 10 at offsets 0–3, eleven
        /// untouched bytes at 4–14, and the flag at offset 15. It matches the 3 + 13 sent.
        /// </summary>
        unsafe static void setMODOFRUNVIRT(byte* buff, byte modoFRUNVIRT)
        {
            InvDW inv_dw = new InvDW();

            inv_dw.tmp = (1 << 10);  // 0x400
            *buff++ = inv_dw.Byte0;
            *buff++ = inv_dw.Byte1;
            *buff++ = inv_dw.Byte2;
            *buff++ = inv_dw.Byte3;

            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;
            buff++;

            *buff++ = modoFRUNVIRT;
        }

        /// <summary>
        /// Always uses the board path, building the command in TestEra.eradll.USER_TX, which must
        /// hold at least 16 bytes. The fixed block pins that array so its address stays valid
        /// during the send.
        /// </summary>
        unsafe public static bool sendMODOFRUNVIRT(byte modoFRUNVIRT)
        {
                fixed (byte* p = &TestEra.eradll.USER_TX[0])
                {
                    setMODOFRUNVIRT(p, modoFRUNVIRT);

                   return TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, p, 6000000, 3+13);
                }
            
        }

        /// <summary>
        /// On TCP, sends command 0x92. Otherwise it sends flag 0 through sendMODOFRUNVIRT, and p is
        /// ignored.
        /// </summary>
        unsafe public static bool sendfRunVirtOFF(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_fRunVirtOFF();

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                return sendMODOFRUNVIRT(0);
            }
        }

        /// <summary>
        /// Command 0x93 (checksum 0xB4) with a 6-byte ack.
        /// </summary>
        public static byte[] Wifi_Command_fRunVirtON()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x93;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// Command 0x92 (checksum 0xB5) with a 6-byte ack.
        /// </summary>
        public static byte[] Wifi_Command_fRunVirtOFF()
        {
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];
            int tot_len = 0;

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1; //Inizio trasmissione
                buffer[2] = 0x00;
                buffer[3] = LENGTH_RESPONSE;
                buffer[4] = 0x92;

                buffer[5] = buffer[0];

                for (ind = 1; ind < 5; ind++) buffer[5] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                // Send the message to the connected TcpServer 
                clientStream.Write(buffer, 0, buffer.Length);

                // Receive the Messagge from the Server spawned

                while (tot_len < LENGTH_RESPONSE)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                for (ind = 0; ind < LENGTH_RESPONSE; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }

        /// <summary>
        /// On TCP, sends command 0x93. Otherwise it sends flag 1 through sendMODOFRUNVIRT, and p is
        /// ignored.
        /// </summary>
        unsafe public static bool sendfRunVirtON(byte* p)
        {
            if (MainForm.typeCONN == 3)
            {
                bool result = false;

                bufferrx = Wifi_Command_fRunVirtON();

                //  First byte = received data (zeroed when the command failed)

                if (bufferrx[0] != 0)
                    result = true;

                return result;
            }
            else
            {
                return sendMODOFRUNVIRT(1);
            }
        }

        //  Comando 0xA0 - Invio TimerHRPS
        public static byte[] Wifi_Command_sendTimerHRPS(Int16 tH, Int16 tR, Int16 tP, Int16 tS)
        {
            // Sends command 0xA0 with four 16-bit timers at indices 5–12 and waits for 14 reply
            // bytes.
            byte ind;

            byte[] buffer = new byte[256];
            byte[] bufferrx = new byte[16 * 256];

            int tot_len = 0;

            InvW invw = new InvW();

            try
            {
                buffer[0] = 0xD0; //Inizio trasmissione
                buffer[1] = 0xF1;

                buffer[2] = 0x00;
                buffer[3] = LENGTH_SETTIMER;

                buffer[4] = 0xA0;  // CMD_TIMERHRPS

                // Each timer goes out high byte first; 300 (0x012C) becomes 01 2C.
                invw.tmp = tH;
                buffer[5] = invw.Byte1;
                buffer[6] = invw.Byte0;
                invw.tmp = tR;
                buffer[7] = invw.Byte1;
                buffer[8] = invw.Byte0;
                invw.tmp = tP;
                buffer[9] = invw.Byte1;
                buffer[10] = invw.Byte0;
                invw.tmp = tS;
                buffer[11] = invw.Byte1;
                buffer[12] = invw.Byte0;

                // CHECKSUM
                buffer[13] = buffer[0];
                // XOR of bytes 0–12 is stored at index 13.
                for (ind = 1; ind < (LENGTH_SETTIMER - 1); ind++) buffer[13] ^= buffer[ind];

                clientStream.Flush();
                clientStream.ReadTimeout = 5000;

                //  Invio comando TimerHRPS
                clientStream.Write(buffer, 0, buffer.Length);

                //  Attendo ACK
                while (tot_len < LENGTH_SETTIMER)
                    tot_len += WifiRead(bufferrx, tot_len);
            }
            catch
            {
                // Only the first two bytes are zeroed, which is enough for the byte-0 check in
                // sendTimerHRPS.
                for (ind = 0; ind < 2; ind++)
                    bufferrx[ind] = 0;
            }

            return bufferrx;
        }


    }
}
