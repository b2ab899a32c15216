/*
 * Connects the form to the trainer board in one of three ways: the USB handler in eradll, a
 * Bluetooth serial port, or a WiFi link through TrainerProtocol. It reads the board's version and
 * stored user data, parses framed replies that arrive on the serial port, resets a session, and
 * lays out labels to suit the board. The connect methods fill eradll.ver, eradll.ver2 and the
 * feature and build levels. RESET, rxNomeMD and InitGraphic read those values, so a connect method
 * has to run first. Most paths branch first on typeCONN and then on whether the first version
 * field is "04". A closing pair of handlers reports unhandled exceptions.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using TestEra;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        #region RECVMSG
        /// <summary>
        /// Decodes the frame held in the shared receiveBuffer. Its first character must be 2, and
        /// the second is a type letter. Return codes are 1 for success, 10 for a bad start
        /// character, 20 for an unknown type letter, 30 for a bad terminator or payload, and 40
        /// when the serial port is closed.
        /// </summary>
        public short ProcessReceivedMessage(char[] msg)
        {

            // The port is checked before the buffer, so a closed port returns 40 whatever the
            // buffer holds.
            if (!serialPort1.IsOpen) return 40;

            if (receiveBuffer[0] != 2) return 10;

            switch (receiveBuffer[1])
            {
                case 'B':  // B for BTA
                    // Clearing the builder first keeps a previous address from being prefixed to
                    // the new one.
                    boardAddress.Length = 0;
                    // Takes six pairs of characters starting at index 2 and joins them with ':'.
                    // For example, characters 2 to 13 reading "0011AABBCCDD" become
                    // "00:11:AA:BB:CC:DD".
                    for (int i = 0; i < 6; i++)
                    {
                        boardAddress.Append(receiveBuffer, 2 + (2 * i), 2);
                        if (i < 5) boardAddress.Append(":");
                    }
                    // The address is already written before this check, so a frame that fails here
                    // still leaves the new address in boardAddress.
                    if (receiveBuffer[15] != 3) return 30;
                    initDone = true;
                    break;

                case 'N':  // N for Name

                    nome.Length = 0;

                    {
                        char B;
                        string ier;
                        int end;
                        // The payload of a name frame ends at the first character with value 3
                        // anywhere in the buffer.
                        B = (char)int.Parse("03", NumberStyles.HexNumber);
                        ier = new string(receiveBuffer);
                        end = ier.IndexOf(B);
                        if (end < 0)
                        {
                            return 30;
                        }
                        // Copies end - 3 characters from index 2, so the single character just
                        // before the terminator is left out. If the terminator sits at index 10,
                        // characters 2 through 8 (seven characters) become the name.
                        nome.Append(receiveBuffer, 2, end - 3);
                        nomeMD = nome.ToString();
                    }
                    initDone = true;
                    break;

                case 'D':  // D for date
                    // leggiD parses the date frame, and a false result is reported as the payload
                    // error 30.
                    if (!leggiD(receiveBuffer)) return 30;
                    break;

                default:
                    return 20;

            }


            // A date frame reaches this point without setting initDone, unlike the address and
            // name frames.
            return 1;
        }
        #endregion

        #region RESET
        /// <summary>
        /// Resets the board and the form's session state. When resetA is true it also clears every
        /// sample stored in dAll. How the reset is sent depends on typeCONN.
        /// </summary>
        public unsafe void RESET(bool resetA)
        {
            if (typeCONN == 1 || typeCONN == 3)
            {
                fixed (byte* userB = &eradll.USER_TX_RESET[0])
                {
                    // lfTimer1 is cleared during the send, and the 300 ms pause comes before the
                    // reset reaches the board. Both are undone by re-enabling timer1 once the send
                    // is done.
                    lfTimer1 = false;

                    Thread.Sleep(300);

                    // Boards whose first version field is "04" take a dedicated reset command.
                    // Other boards get the user record with distance and time zeroed, which
                    // saveUSER serialises into the pinned buffer.
                    if (eradll.ver2[0] == "04")
                    {
                        TrainerProtocol.sendRESET(userB);
                    }
                    else
                    {
                        eradll.user.Spazio = 0;
                        eradll.user.Tempo = 0;
                        eradll.saveUSER(userB);

                        // At feature level 3 the whole userdata struct is sent, through the
                        // second-generation call on typeCONN 3 and otherwise through the handler.
                        // Below level 3 only the first 40 bytes are sent.
                        if (eradll.AppFeatureLevel == 3)
                        {
                            if(typeCONN == 3)
                                TrainerProtocol.sendRESET_2G(userB);
                            else
                                eradll.SendDataUser(eradll.BoardHandle, (void*)userB, 0, sizeof(eradll.userdata));
                        }
                        else
                            eradll.SendDataUser(eradll.BoardHandle, (void*)userB, 0, 40);
                    }
                    lfTimer1 = true;
                    timer1.Enabled = true;
                }
            }
            else if (typeCONN == 2)
            {

                sendmsg("T");   // ETH OFF
                Thread.Sleep(500);
                sendmsg("S");  // WORK OFF
            }

            // Each of the 30000 dAll entries is zeroed in full: raw values, averages, the iapp
            // fields and distance. indexC goes back to -1 and both counters go back to 0.
            if (resetA == true)
            {
                indexC = -1;
                countA = 0;
                oldCountA = 0;

                for (short m = 0; m < 30000; m++)
                {
                    dAll[m].Potenza = 0;
                    dAll[m].Velocita = 0;
                    dAll[m].heartrate = 0;
                    dAll[m].Rpm = 0;

                    dAll[m].avgPotenza = 0;
                    dAll[m].avgVelocita = 0;
                    dAll[m].avgheartrate = 0;
                    dAll[m].avgRpm = 0;

                    dAll[m].iappW = 0;
                    dAll[m].iappV = 0;
                    dAll[m].iappH = 0;
                    dAll[m].iappR = 0;
                    dAll[m].Spazio = 0;
                }

            }

            // These fields are cleared on every reset, whether or not resetA is set. fRESET is the
            // one flag raised only for a full reset.
            StatoFrenoAuto = false;
            eradll.user.workmodeUSB = 0;

            fCampiona = 0;

            button10.Text = "START";
            if(resetA == true) fRESET = true;
        }
        #endregion

        #region NOMEMD
        /// <summary>
        /// Fills nomeMD with the board's name. The source depends on the version and typeCONN.
        /// </summary>
        public unsafe void rxNomeMD()
        {
            if (eradll.ver2[0] == "04")
            {
                nomeMD = string.Empty;
                string myString = new string(TrainerProtocol.setMEMSTP.btName);
                // The name runs up to the first null character in the fixed btName array.
                myString = myString.Substring(0, myString.IndexOf('\0'));
                nomeMD = myString.ToString();
            }
            else
            {
                // On typeCONN 3 the name is read from the user_bu block already received through
                // TrainerProtocol, not from a fresh request.
                if (typeCONN == 3)
                {
                    nomeMD = string.Empty;
                    string myString = new string(TrainerProtocol.user_bu.btName);
                    myString = myString.Substring(0, myString.IndexOf('\0'));
                    nomeMD = myString.ToString();
                }
                else
                {

                    fixed (byte* erau = &eradll.USER_RX_NOMEMD[0])
                    {
                        bool n;

                        // Reads 16 bytes. If the read fails, the first 16 chars of receiveBuffer
                        // are cleared, so the name below is empty.
                        n = eradll.RecvDataUser(eradll.BoardHandle, (void*)erau, 400000, 16);
                        if (n == true)
                        {
                            for (short i = 0; i < 16; i++)
                                receiveBuffer[i] = Convert.ToChar(eradll.USER_RX_NOMEMD[i]);
                        }
                        else
                            Array.Clear(receiveBuffer, 0, 16);

                        // The name ends at the first null character. Only when the buffer has no
                        // null does it end at the first carriage return, 0x0D. If neither is
                        // present the name is empty. The null takes priority even when a carriage
                        // return comes earlier: "ABC\rD\0" yields "ABC\rD".
                        nome.Length = 0;

                        char A;
                        string ier;
                        int p, r;
                        A = (char)int.Parse("0D", NumberStyles.HexNumber);
                        ier = new string(receiveBuffer);

                        p = ier.IndexOf(A);
                        r = ier.IndexOf('\0');

                        if (r >= 0)
                        {
                            nome.Append(receiveBuffer, 0, r);
                            nomeMD = nome.ToString();
                        }
                        else if (p >= 0)
                        {
                            nome.Append(receiveBuffer, 0, p);
                            nomeMD = nome.ToString();
                        }
                        else nomeMD = "";

                    }
                }
            }
        }
        #endregion

        #region CONN
        /// <summary>
        /// Opens the USB handler, waits for traffic, then reads the version and the stored user
        /// data. It sets connUSB only when the handler check passes and both counters have reached
        /// 2.
        /// </summary>
        public unsafe void connectBoard()
        {
            // If the handler can't be added, the chiudi flag is raised and nothing else is tried.
            if (!eradll.AddComHandler(eradll.TBoardType.BOARDTYPE_A1001, "MD", out eradll.BoardHandle))
            {
                MessageBox.Show("Add Handler !", "ERROR...", MessageBoxButtons.OK);
                chiudi = true;
                return;
            }

            eradll.SetStats(eradll.BoardHandle);

            // Polls the transmit and receive counters until both reach 2, or until 5000 ms pass on
            // Environment.TickCount. The check that follows uses the same counters to decide
            // whether the board answered.
            int start = Environment.TickCount;
            do
            {
                eradll.GetStats(eradll.BoardHandle, out eradll.cntTX, out eradll.cntRX, out eradll.cntTO, out eradll.cntCRC);
            } while ((((eradll.cntTX < 2) || (eradll.cntRX < 2))) && ((Environment.TickCount - start) < 5000));

            if ((eradll.CheckComHandler(eradll.BoardHandle) == true) && (eradll.cntTX >= 2) && (eradll.cntRX >= 2))
            {
                eradll.SetDecimals(eradll.BoardHandle, 2);
                timerBTA.Enabled = true;
                eradll.GetBoardVersion(eradll.BoardHandle);

                eradll.ver = Marshal.PtrToStringAnsi(eradll.GetVerSoft(eradll.BoardHandle));

                // The version is split on '.'. The first two characters of field 0 give
                // AppFeatureLevel, and characters 1 and 2 of field 2 give AppBuildLevel. For
                // "03.01.A12" those are 3 and 12. A field that fails to parse leaves its level at
                // 0.
                eradll.ver2 = eradll.ver.Split('.');
                int.TryParse(eradll.ver2[0].Substring(0, 2), out eradll.AppFeatureLevel);
                int.TryParse(eradll.ver2[2].Substring(1, 2), out eradll.AppBuildLevel);

                fixed (byte* uff = &eradll.USER_SENSORI_RX[0])
                {
                    bool rec;

                    // All three memory blocks are requested even when one fails, and datiMot is
                    // set only when all three succeed.
                    if (eradll.ver2[0] == "04")
                    {
                        bool ris1 = TrainerProtocol.recv_MEM_STP(uff);
                        bool ris2 = TrainerProtocol.recv_MEM_DAT(uff);
                        bool ris3 = TrainerProtocol.recv_MEM_RUN(uff);
                        if (ris1 && ris2 && ris3)
                            datiMot = true;
                        else
                            datiMot = false;
                        modoFreno2 = 0;
                    }
                    else
                    {
                        // Other boards send one 512-byte user block, through TrainerProtocol on
                        // typeCONN 3 and otherwise through the handler. loadUSER_BU decodes it
                        // only when it arrives.
                        if (typeCONN == 3)
                        {
                            rec = TrainerProtocol.recv_USER_BU(uff);
                        }
                        else
                        {
                            rec = eradll.RecvDataUser(eradll.BoardHandle, (void*)uff, 600000, 512);
                        }

                        if (rec == true)
                        {
                            datiMot = true;
                            eradll.loadUSER_BU(uff);
                        }
                        else
                            datiMot = false;
                    }
                }

                // connUSB is set even when the user data couldn't be read. datiMot tells these two
                // cases apart.
                connUSB = true;
            }
            else
            {
                MessageBox.Show("GaldeRio NON COLLEGATO, verificare cavo USB \n ( GaldeRio NOT CONNECTED, check USB cable )", "ERROR CODE : " + eradll.GetLastErrorCode(eradll.BoardHandle), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        
        /// <summary>
        /// Opens the Bluetooth serial port named by bcom at 115200 baud with 8 data bits, no parity
        /// and one stop bit, then sends "N". ProcessReceivedMessage handles that same letter as a
        /// name frame.
        /// </summary>
        public void connectBTH()
        {
            serialPort1.PortName = bcom;
            serialPort1.BaudRate = 115200;
            serialPort1.DataBits = 8;
            serialPort1.Parity = Parity.None;
            serialPort1.StopBits = StopBits.One;
            serialPort1.ReadTimeout = 1000;


            // Runs about 500 rounds of message pumping with a 1 ms sleep each, so the window keeps
            // repainting during the wait of half a second or more.
            for(short i = 0; i < 500; i++)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }

            try
            {
                // The port is closed and reopened so the settings above take effect even if it was
                // already open.
                if (serialPort1.IsOpen) serialPort1.Close(); // provo a chiudere la porta se aperta
                serialPort1.Open(); // provo ad aprire la porta
                toolStripDropDownButton1.Text = serialPort1.PortName; // stampo il nome della porta COM se riesco ad aprire la porta
                sendmsg("N");
                connBTH = true;
            }
            catch
            {
                // Any exception from closing, opening or sending ends up here, and connBTH stays
                // unchanged.
                toolStripDropDownButton1.ForeColor = Color.Red;
                toolStripDropDownButton1.Text = "COM Port Error";
                MessageBox.Show("COM Port not found", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand); //se fallisce visualizzo quanto segue la barra di stato
            }
        }

        /// <summary>
        /// Connects over WiFi, reads the version from an info reply and loads the user data the
        /// same way connectBoard does. It returns false only when the socket connection fails.
        /// </summary>
        public unsafe bool connectWIFI(string serverIP, int PORTA)
        {

            bool r = TrainerProtocol.connectWIFI(serverIP, PORTA);

            if (!r)
            {
                MessageBox.Show("Impossibile connettersi a : " + serverIP + " porta :" + PORTA, "Connessione WiFi", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            byte[] qs = TrainerProtocol.Wifi_Command_InfoVer();
            String test1111 = System.Text.Encoding.UTF8.GetString(qs, 0, qs.Length);

            // The version is taken as 9 characters starting at offset 5 of the UTF-8 decoded
            // reply. It is then parsed just as in connectBoard.
            eradll.ver = test1111.Substring(5, 9);
            eradll.ver2 = eradll.ver.Split('.');
            int.TryParse(eradll.ver2[0].Substring(0, 2), out eradll.AppFeatureLevel);
            int.TryParse(eradll.ver2[2].Substring(1, 2), out eradll.AppBuildLevel);

            fixed (byte* uff = &eradll.USER_SENSORI_RX[0])
            {
                bool rec;
                if (eradll.ver2[0] == "04")
                {
                    bool ris1 = TrainerProtocol.recv_MEM_STP(uff);
                    bool ris2 = TrainerProtocol.recv_MEM_DAT(uff);
                    bool ris3 = TrainerProtocol.recv_MEM_RUN(uff);
                    if (ris1 && ris2 && ris3)
                        datiMot = true;
                    else
                        datiMot = false;
                    modoFreno2 = 0;
                }
                else
                {
                    if (typeCONN == 3)
                        rec = TrainerProtocol.recv_USER_BU(uff);
                    else
                        rec = eradll.RecvDataUser(eradll.BoardHandle, (void*)uff, 600000, 512);
                    if (rec == true)
                    {
                        datiMot = true;
                        eradll.loadUSER_BU(uff);
                    }
                    else
                        datiMot = false;
                }
                // timerBTA is started only after the data load. connectBoard starts it before the
                // load, and connUSB isn't touched here.
                timerBTA.Enabled = true;
            }
            // The result is still true when the user data failed, so callers need to check datiMot
            // for that case.
            return true;
        }

        /// <summary>
        /// Adjusts the display labels to suit the board version, then records the resulting control
        /// positions and group box sizes as baseline values.
        /// </summary>
        private void InitGraphic()
        {

            if (eradll.ver2[1] == null)
            {
            }
            else
            {
                // Any second version field other than "01" moves controls to fixed Y positions and
                // shows pictureBox5 and label55.
                label28.Visible = true;

                if (eradll.ver2[1] != "01")
                {
                    pictureBox1.Location = new System.Drawing.Point(pictureBox1.Location.X, 366);
                    label5.Location = new System.Drawing.Point(label5.Location.X, pictureBox1.Location.Y + 44);
                    pictureBox4.Location = new System.Drawing.Point(pictureBox4.Location.X, 438);
                    pictureBox7.Location = new System.Drawing.Point(pictureBox7.Location.X, 438);
                    label21.Location = new System.Drawing.Point(label21.Location.X, pictureBox4.Location.Y + 42);
                    label22.Location = new System.Drawing.Point(label22.Location.X, pictureBox4.Location.Y + 55);
                    pictureBox5.Visible = true;
                    pictureBox5.Location = new System.Drawing.Point(pictureBox5.Location.X, 290);
                    label55.Visible = true;

                    int savedY;

                    // savedY keeps label2's old Y so label28 can take it after the other two have
                    // moved. The same three-way rotation is applied to the two label groups below.
                    savedY = label2.Location.Y;
                    // label2 takes label4's row, label4 takes label28's row, and label28 takes
                    // label2's old row.
                    label2.Location = new System.Drawing.Point(label2.Location.X, label4.Location.Y);
                    label4.Location = new System.Drawing.Point(label4.Location.X, label28.Location.Y);
                    label28.Location = new System.Drawing.Point(label28.Location.X, savedY);
                    // label_newton is placed on top of label28 with the same font, and label59 is
                    // placed on top of label11.
                    label_newton.Location = label28.Location;
                    label_newton.Font = label28.Font;

                    savedY = label11.Location.Y;
                    label11.Location = new System.Drawing.Point(label11.Location.X, label8.Location.Y);
                    label8.Location = new System.Drawing.Point(label8.Location.X, label38.Location.Y);
                    label38.Location = new System.Drawing.Point(label38.Location.X, savedY);
                    label59.Location = label11.Location;

                    savedY = label15.Location.Y;
                    label15.Location = new System.Drawing.Point(label15.Location.X, label14.Location.Y);
                    label14.Location = new System.Drawing.Point(label14.Location.X, label39.Location.Y);
                    label39.Location = new System.Drawing.Point(label39.Location.X, savedY);
                }
            }
            // These baselines are recorded after the version-specific moves above, so they reflect
            // the adjusted layout.
            button14LocationYOrig = button14.Location.Y;
            button3LocationYOrig = button3.Location.Y;
            button4LocationYOrig = button4.Location.Y;
            textBox1LocationYOrig = textBox1.Location.Y;
            button8LocationYOrig = button8.Location.Y;

            // AddGB is the form width not covered by the three group boxes, and the ratios compare
            // the rest with one box. For a width of 1000 and three boxes of 300, AddGB is 100 and
            // rappGB is 900 / 300 = 3.
            AddGB = Width - (groupBox1.Width + groupBox2.Width + groupBox3.Width);
            rappGB = (float)(Width - AddGB) / groupBox3.Width;
            rappGB2 = (float)(Width - AddGB) / groupBox2.Width;

            label1LocationXOrig = label1.Location.X;
            label2LocationXOrig = label2.Location.X;
            label4LocationXOrig = label4.Location.X;
            label28LocationXOrig = label28.Location.X;
            label51LocationXOrig = label51.Location.X;
            label52LocationXOrig = label52.Location.X;
            label53LocationXOrig = label53.Location.X;
            label54LocationXOrig = label54.Location.X;

            label1LocationYOrig = label1.Location.Y;
            label2LocationYOrig = label2.Location.Y;
            label4LocationYOrig = label4.Location.Y;
            label28LocationYOrig = label28.Location.Y;
            label51LocationYOrig = label51.Location.Y;
            label52LocationYOrig = label52.Location.Y;
            label53LocationYOrig = label53.Location.Y;
            label54LocationYOrig = label54.Location.Y;
            groupBox3HeightOrig = groupBox3.Height;

            label10LocationXOrig = label10.Location.X;
            label11LocationXOrig = label11.Location.X;
            label8LocationXOrig = label8.Location.X;
            label38LocationXOrig = label38.Location.X;

            label10LocationYOrig = label10.Location.Y;
            label11LocationYOrig = label11.Location.Y;
            label8LocationYOrig = label8.Location.Y;
            label38LocationYOrig = label38.Location.Y;
            groupBox1HeightOrig = groupBox1.Height;

            label14LocationXOrig = label14.Location.X;
            label15LocationXOrig = label15.Location.X;
            label16LocationXOrig = label16.Location.X;
            label39LocationXOrig = label39.Location.X;
            label19LocationXOrig = label19.Location.X;

            label14LocationYOrig = label14.Location.Y;
            label15LocationYOrig = label15.Location.Y;
            label16LocationYOrig = label16.Location.Y;
            label39LocationYOrig = label39.Location.Y;
            label19LocationYOrig = label19.Location.Y;
            groupBox2HeightOrig = groupBox2.Height;
        }
        #endregion
        #region ERRORI
        /// <summary>
        /// Passes thread exceptions to the shared handler so they are reported in one place.
        /// </summary>
        public void UnhandledThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }

        /// <summary>
        /// Shows the full exception text and exits the application once the dialog returns OK.
        /// </summary>
        public void HandleUnhandledException(Exception e)
        {
            //richiedo l'uscita dall'applicazione nel caso di errore
            if (MessageBox.Show("An unexpected error has occurred" + e.ToString(), "AlvoZo", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                MessageBoxDefaultButton.Button2) == DialogResult.OK)
            {
                Application.Exit();
            }

        }
        #endregion
    }
}
