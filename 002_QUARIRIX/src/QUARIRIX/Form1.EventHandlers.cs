/*
 * Drives a brake-controlled training session from the main form. gestTEST walks a table of timed
 * test steps, raises watt_test and turns it into a StatoFreno command, while campionaturaDati
 * stores one sample per call in dAll, keeping running sums in dAll[0], and pack turns a sample
 * into a semicolon-separated text record. Two serial ports feed the form: serialPort1 carries
 * board messages handed to ProcessReceivedMessage, and serialPort2 carries heart-rate frames that
 * serialPort2_DataReceived reassembles and parseBuffer decodes into hr. The brake value can also
 * be stepped with the +/- buttons or typed into textBox1, and the mode flags decide which value a
 * press changes. Closing the form sets shared stop flags, shuts down the heart-rate device and
 * kills the external process started by button2_Click_1. TripleDES string helpers and HTTP
 * GET/POST helpers complete the file.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.IO.Ports;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics;


using TestEra;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using Utility;             //library to manage keyboard inputs

using System.Net;
using System.Net.Sockets;
using System.Diagnostics.Contracts;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        #region Variabili

        /// <summary>
        /// Raises a delayed warning when the measured power stays more than 5 W below the target
        /// shown in label10, which gestTEST fills with watt_test. Each call in that state adds one
        /// to ritardo_avviso_freno. After 60 such calls, the 61st enables timer_lampa_freno_battuta
        /// and restarts the count. Any call outside that state stops the timer, hides the panel and
        /// zeroes the count, so only an unbroken run of low readings triggers the warning.
        /// </summary>
        private void avviso_freno_battuta()
        {
            // Keeps the warning panel and its text matching label13 in size and font, so it can
            // stand in the same place.
            panel_freno_battuta.Size = label13.Size;
            label61.Font = label13.Font;

            int valfrenobatt;
            // label10 holds "-" when no test is running, so the parse fails and the target of 0
            // turns the warning off.
            if (!int.TryParse(label10.Text, out valfrenobatt))
                valfrenobatt = 0;

            // Example: with a target of 200, a reading of 190 is below 195 and counts as low, 196
            // does not, and a reading of 0 (pedals still) never counts.
            if (valfrenobatt > 0 && player.Watt > 0 && player.Watt < (valfrenobatt - 5))
            {
                if (ritardo_avviso_freno < 60)
                {
                    ritardo_avviso_freno++;
                }
                else
                {
                    timer_lampa_freno_battuta.Enabled = true;
                    ritardo_avviso_freno = 0;
                }
            }
            else
            {
                timer_lampa_freno_battuta.Enabled = false;
                panel_freno_battuta.Visible = false;
                ritardo_avviso_freno = 0;
            }
        }

        #endregion


        #region Timer gestTEST

        /// <summary>
        /// Advances the test program by elapsed time t, in the seconds that TimeSpan(0, 0, T)
        /// displays. appT is the time already used by finished periods and offsetT shifts the
        /// clock. testData holds the steps, with tempo as the step length, ripe as the extra
        /// repeats and incre as the watt increase. The test ends when indexALL passes 9, when the
        /// current step has tempo 0, or when a step finishes and the next one has tempo below 1.
        /// Ending clears the labels, relaxes the brake to 5 and offers to save the data.
        /// </summary>
        public void gestTEST(uint t)
        {
            if (fSTART)
            {
                if (eradll.user.Cadenza < 40)
                {
                    if (trnData[indexALL_old].tempo > 0)
                    {
                    }
                }

                // The program has ten steps at most, indexes 0 to 9, so passing 9 means the
                // program is finished and the session is closed the same way as below.
                if (indexALL > 9)
                {
                    label8.Text = "-";
                    label9.Text = "-";
                    label10.Text = "-";
                    label11.Text = "-";
                    label38.Text = "-";
                    label39.Text = "-";
                    label17.Text = "-";
                    label16.Text = "-";
                    label19.Text = "";
                    label15.Text = "-";
                    label14.Text = "-";

                    // On boards whose eradll.ver2[0] is "04", modoFreno2 is also reset to 0 before
                    // the brake is released.
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = 5;
                    }
                    else
                    {
                        StatoFreno = 5;
                    }

                    fSTART = false;
                    button10.ForeColor = Color.Lime;
                    button12.ForeColor = Color.DarkGray;
                    label13.Visible = false;
                    fCampiona = -1;
                    // When eradll.ver2[1] is "01" the data is neither saved nor uploaded.
                    // Otherwise Yes saves it through save_data and No hands countA to uploadF_new.
                    if (eradll.ver2[1] != "01")// se non visualizzatore
                    {
                        if (MessageBox.Show("Vuoi salvare il test ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            uploadF_new(countA, 1);
                        }
                    }
                    return;
                }


                // This is the time left in the current period. A negative value means the period
                // has ended. Only one period is closed per call, so a late call catches up over
                // the following calls. Example: appT 0, tempo 60, offsetT 0, t 61 gives -1, so the
                // period is over.
                if (appT + testData[indexALL].tempo - (int)(t + offsetT) < 0)
                {

                    ripe++;

                    // A step runs ripe + 1 periods. Example with tempo 60, ripe 2 and incre 10: at
                    // t=61 and t=121 the step repeats, appT becomes 60 and then 120, and watt_test
                    // gains 10 each time. At t=181 ripe reaches 3, so the program moves to step 1.
                    if (ripe > testData[indexALL].ripe)
                    {

                        // se step successivo è 0 termino test

                        if (testData[indexALL + 1].tempo < 1)
                        {
                            label8.Text = "-";
                            label9.Text = "-";
                            label10.Text = "-";
                            label11.Text = "-";
                            label38.Text = "-";
                            label39.Text = "-";
                            label17.Text = "-";
                            label16.Text = "-";
                            label19.Text = "";
                            label15.Text = "-";
                            label14.Text = "-";

                            if (eradll.ver2[0] == "04")
                            {
                                modoFreno2 = 0;
                                StatoFreno = 5;
                            }
                            else
                            {
                                StatoFreno = 5;
                            }
                            fSTART = false;
                            button10.ForeColor = Color.Lime;
                            button12.ForeColor = Color.DarkGray;
                            label13.Visible = false;
                            fCampiona = -1;
                            if (eradll.ver2[1] != "01")// se non visualizzatore
                            {
                                if (MessageBox.Show("Vuoi salvare il test ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    save_data();
                                }
                                else
                                {
                                    uploadF_new(countA, 1);
                                }
                            }

                            return;
                        }


                        // The next step starts where this one ended, so its periods are measured
                        // from appT.
                        appT = appT + testData[indexALL].tempo;
                        indexALL++;
                        // The next step counts its own repeats from zero.
                        ripe = 0;

                    }
                    else
                    {
                        appT = appT + testData[indexALL].tempo;
                    }
                    // Runs after indexALL may have moved, so a repeat adds the current step's
                    // incre and an advance adds the new step's incre.
                    watt_test = watt_test + testData[indexALL].incre;
                }
                // Catches an advance past the last step, or onto a step with tempo 0. indexALL > 9
                // is tested first, so testData is not read past index 10.
                if ((indexALL > 9) || (testData[indexALL].tempo == 0))
                {
                    label8.Text = "-";
                    label9.Text = "-";
                    label10.Text = "-";
                    label11.Text = "-";
                    label38.Text = "-";
                    label39.Text = "-";
                    label17.Text = "-";
                    label16.Text = "-";
                    label19.Text = "";
                    label15.Text = "-";
                    label14.Text = "-";

                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = 5;
                    }
                    else
                    {
                        StatoFreno = 5;
                    }

                    fSTART = false;
                    button10.ForeColor = Color.Lime;
                    button12.ForeColor = Color.DarkGray;
                    label13.Visible = false;
                    fCampiona = -1;
                    if (eradll.ver2[1] != "01")// se non visualizzatore
                    {
                        if (MessageBox.Show("Vuoi salvare il test ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            uploadF_new(countA, 1);
                        }
                    }

                    return;
                }
                // Boards reporting "04" take the watt value directly with modoFreno2 = 1. Other
                // boards get it offset by 5000, the same encoding the +/- buttons use, so 150 W is
                // sent as 5150.
                if (eradll.ver2[0] == "04")
                {
                    modoFreno2 = 1;
                    StatoFreno = (short)watt_test;
                }
                else
                {
                    StatoFreno = (short)(watt_test + 5000);
                }
            }

            int T;

            // Recomputed after any step change so the countdown refers to the current step. While
            // stopped, the value is not displayed.
            T = appT + testData[indexALL].tempo - (int)(t + offsetT);

            TimeSpan ttt = new TimeSpan(0, 0, T);

            if (fSTART)
            {
                // label9 counts down the current step in hh:mm:ss. label17 shows the length of the
                // next step, taken from trnData, or "-" when testData marks no next step.
                label9.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
                if (testData[indexALL + 1].tempo < 1)
                {
                    label17.Text = "-";
                }
                else
                {
                    ttt = new TimeSpan(0, 0, trnData[indexALL + 1].tempo);
                    label17.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
                }
            }
            else
            {
                // Before the start, label9 shows the full length of the current trnData step
                // instead of a countdown.
                ttt = new TimeSpan(0, 0, trnData[indexALL].tempo);
                label9.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
                if (testData[indexALL + 1].tempo < 1)
                {
                    label17.Text = "-";
                }
                else
                {
                    ttt = new TimeSpan(0, 0, trnData[indexALL + 1].tempo);
                    label17.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
                }
            }

            // label10 receives the target power, which avviso_freno_battuta reads back. The
            // measured-value labels show "-" during a test.
            label10.Text = watt_test.ToString();
            label11.Text = "-";
            label8.Text = "-";
            label38.Text = "-";
            label19.Text = "  ";
            label16.Text = "-";
            label15.Text = "-";
            label14.Text = "-";
            label39.Text = "-";
            label13.Visible = false;
            label33.Text = "Time Left: -";
        }

        #endregion

        #region trasf friendly

        private void salva_test_all()
        {
        }

        /// <summary>
        /// Builds one text record for dAll[index]: countA, the index, the instantaneous and average
        /// power, speed, cadence and heart rate, the displayed values, the two icon visibilities,
        /// StatoFreno, fDEMO, fRESET, distance and step type. Fields end with ";" and the record
        /// ends with a newline. Numbers with a format string use the current culture's decimal
        /// separator.
        /// </summary>
        private string pack(uint index)
        {
            string buffer = countA.ToString() + ";";
            buffer = buffer + index.ToString() + ";";
            buffer = buffer + dAll[index].Potenza.ToString() + ";";
            buffer = buffer + dAll[index].Velocita.ToString("0.0") + ";";
            buffer = buffer + dAll[index].Rpm.ToString() + ";";
            buffer = buffer + dAll[index].heartrate.ToString() + ";";
            buffer = buffer + dAll[index].avgPotenza.ToString() + ";";
            buffer = buffer + dAll[index].avgVelocita.ToString("0.0") + ";";
            buffer = buffer + dAll[index].avgRpm.ToString() + ";";
            buffer = buffer + dAll[index].avgheartrate.ToString() + ";";
            buffer = buffer + label3.Text + ";";
            buffer = buffer + label1Potenza + ";";
            buffer = buffer + label2Cadenza + ";";
            buffer = buffer + label4.Text + ";";
            buffer = buffer + pictureBox4.Visible.ToString() + ";";
            buffer = buffer + pictureBox7.Visible.ToString() + ";";
            buffer = buffer + StatoFreno.ToString() + ";";
            buffer = buffer + fDEMO.ToString() + ";";
            buffer = buffer + fRESET.ToString() + ";";
            buffer = buffer + dAll[index].Spazio.ToString("0.00") + ";";
            // A sample taken with no step type gets "-" so the record keeps the same field count.
            if (dAll[index].tipo_step != null)
                buffer = buffer + dAll[index].tipo_step.ToString() + ";\n";
            else
                buffer += "-;" + "\n";
            // fRESET is cleared after packing, so a reset is reported in one record only.
            fRESET = false;
            return buffer;
        }

        #endregion

        #region Freno

        private void button2_Click(object sender, EventArgs e)
        {


            // Only the connection type 1 sends the boot command to the board handle.
            if (typeCONN == 1)
            {
                eradll.SetBoardBooting(eradll.BoardHandle);
            }
        }

        #endregion

        #region Seriale RX

        /// <summary>
        /// SerialPort raises this event on a worker thread. Every byte waiting in the port is read
        /// into receiveBuffer in one call, and Read throws if BytesToRead exceeds the buffer's
        /// length.
        /// </summary>
        private void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (!serialPort1.IsOpen) return;

            serialPort1.Read(receiveBuffer, 0, serialPort1.BytesToRead);
            //gestione dati seriali
            serialPort1.DiscardInBuffer();
            // Any status other than 1 from ProcessReceivedMessage counts as a message error, and
            // both counters are shown in the status bar.
            if ((statusMsg = ProcessReceivedMessage(receiveBuffer)) != 1) msgError++;

            toolStripStatusLabel3.Text = "Status Msg: " + statusMsg.ToString();
            toolStripStatusLabel4.Text = "Error Msg: " + msgError.ToString();

            // Zeroes the first 100 entries so a shorter next message is not parsed together with
            // the tail of a longer earlier one.
            for (int i = 0; i < 100; i++)
                receiveBuffer[i] = Convert.ToChar(0);

        }

        #endregion

        #region Seriale COM Port

        /// <summary>
        /// Switches serialPort1 to the port named by the clicked item. initDone is cleared first,
        /// so the board is treated as not initialised until it answers again.
        /// </summary>
        private void toolStripDropDownButton1_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            initDone = false;

            toolStripDropDownButton1.Text = e.ClickedItem.Text;
            toolStripDropDownButton1.ForeColor = Color.Black;

            // PortName cannot be changed while the port is open, so the port is closed before the
            // new name is set.
            if (serialPort1.IsOpen)
                serialPort1.Close();

            serialPort1.PortName = e.ClickedItem.Text;

            try
            {
                if (serialPort1.IsOpen)
                    serialPort1.Close();
                // After a successful open, "B" is sent through sendmsg to start talking to the
                // board. Any failure here only shows the error box.
                serialPort1.Open();
                sendmsg("B");
            }
            catch
            {
                MessageBox.Show("COM Port not found", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        #endregion


        #region Form chiusura


        /// <summary>
        /// Asks for confirmation and cancels the close on No. On Yes it raises end_bgW1 and esci
        /// and clears initDone, shuts down heart-rate device 0, and kills the external graph
        /// process if graficiAttivi() reports it running.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            if (MessageBox.Show("Sei sicuro di voler chiudere l'applicazione MD Training ?", "Richiesta Conferma", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                end_bgW1 = true;
                esci = true;
                initDone = false;
                inANTLibrary.HRClass.shutdownDevice(0);

                // ferma bicitramagrafo
                if (graficiAttivi() != 0)
                    process1.Kill();

            }

        }

        /// <summary>
        /// Shows the given error, then runs the same shutdown steps as Form1_FormClosing before
        /// calling Application.Exit.
        /// </summary>
        private void chiudi_mdtraining(string messaggio)
        {

            MessageBox.Show(messaggio, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);

            end_bgW1 = true;
            esci = true;
            initDone = false;
            inANTLibrary.HRClass.shutdownDevice(0);

            // ferma bicitramagrafo
            if (graficiAttivi() != 0)
                process1.Kill();

            // Application.Exit raises Form1_FormClosing, so the user is still asked to confirm,
            // and No cancels the exit.
            Application.Exit();



        }




        /// <summary>
        /// Both ports are closed after the form is gone, once every close path has already stopped
        /// the workers through the flags.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            serialPort1.Close();
            serialPort2.Close();
        }

        #endregion

        #region funzioni matematiche varie

        /// <summary>
        /// Linear interpolation through (x1, y1) and (x2, y2), evaluated at x. It also extrapolates
        /// outside that range. Equal x values would divide by zero, so 0 is returned instead.
        /// Example: (10, 100), (20, 200) at x = 15 gives 150.
        /// </summary>
        public float TrasfLinFloat(float x1, float x2, float y1, float y2, float x)
        {
            float watt;

            if (x2 == x1) watt = 0;
            else watt = ((y2 - y1) * (x - x1)) / (x2 - x1) + y1;

            return watt;

        }

        /// <summary>
        /// Converts a speed to power using table tab[idx]. The first two items tell whether speeds
        /// rise or fall along the table. The loop finds the first item from index 1 that is not
        /// past kmh, capped at Numero - 1, and interpolates between that item and the one before.
        /// Speeds beyond either end are extrapolated from the end segment. The table needs at least
        /// two items. Example: speeds 100, 200, 300 with powers 50, 120, 200 and kmh 250 stop at i
        /// = 2 and give 160.
        /// </summary>
        public short Kmh2Watt(short idx, short kmh)
        {

            float watt;
            short i;

            // Only ten tables exist, so idx 10 or more yields 0.
            if (idx >= 10) return 0;

            if ((tab[idx].item[1].Velocita - tab[idx].item[0].Velocita) >= 0)
            {
                i = 1;
                while ((kmh > tab[idx].item[i].Velocita) && (i < (tab[idx].Numero - 1)))
                {
                    i++;
                }
            }
            else
            {
                i = 1;
                while ((kmh < tab[idx].item[i].Velocita) && (i < (tab[idx].Numero - 1)))
                {
                    i++;
                }
            }
            watt = TrasfLinFloat(tab[idx].item[i - 1].Velocita, tab[idx].item[i].Velocita, tab[idx].item[i - 1].Potenza, tab[idx].item[i].Potenza, kmh);
            // The cast truncates toward zero, so adding ±0.5 first rounds half away from zero:
            // 149.6 becomes 150, and -2.6 becomes -3.
            if (watt < 0) watt = watt + (-0.5f);
            else watt = watt + 0.5f;

            return (short)watt;
        }



        #endregion

        #region label potenza cadenza dbl click


        private void label3_DoubleClick(object sender, EventArgs e)
        {
        }


        private void label4_DoubleClick(object sender, EventArgs e)
        {
        }
        #endregion

        #region button Reset


        /// <summary>
        /// After confirmation, stops the step, rpm and Nm timers and returns to START. It zeroes
        /// offsetT, appT, indexALL and simT so gestTEST restarts from step 0 with a fresh clock,
        /// clears data through RESET(true) and releases the brake to 5 as at the end of a test.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(" RESET Training Data ?", "RESET", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                PI_first_time = false;
                label2.Visible = true;

                timer_step.Enabled = false;
                timer_rpm.Enabled = false;
                timer_nm.Enabled = false;
                fmode = 0;

                fSTART = false;
                button10.ForeColor = Color.Lime;
                button10.Text = "START";

                offsetT = 0;
                appT = 0;
                indexALL = 0;
                simT = 0;

                fsta = false;

                RESET(true);

                if (eradll.ver2[0] == "04")
                {
                    modoFreno2 = 0;
                    StatoFreno = 5;
                }
                else
                {
                    StatoFreno = 5;
                }

            }

        }


        #endregion



        #region Seriale Polar

        /// <summary>
        /// Connects the heart-rate belt. typeHR 1 does nothing, typeHR 0 connects through
        /// connectANT. Any other value picks an authenticated Bluetooth device and opens the serial
        /// port whose PNP device ID contains its address.
        /// </summary>
        private void pictureBox4_Click(object sender, EventArgs e)
        {
            if (typeHR == 1) return;

            if (MessageBox.Show(" Connect Heart Rate Belt ?", "Heart Rate", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {

                if (typeHR == 0)
                {
                    connectANT(true, 0);
                }
                else
                {
                    selectBluetoothDeviceDialog1.AddNewDeviceWizard = false;
                    selectBluetoothDeviceDialog1.ShowRemembered = false;
                    selectBluetoothDeviceDialog1.ShowUnknown = false;
                    selectBluetoothDeviceDialog1.ShowAuthenticated = true;
                    if (selectBluetoothDeviceDialog1.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    BluetoothDeviceInfo selecteddevice = selectBluetoothDeviceDialog1.SelectedDevice;
                    try
                    {
                        string getSerialPortDevAdd = selecteddevice.DeviceAddress.ToString();
                        string getSerialPortDevName = selecteddevice.DeviceName;

                        // The Bluetooth link appears as a Windows serial port, so WMI's
                        // Win32_SerialPort list is searched for it. If no port matches, nothing
                        // happens. If several match, each is opened in turn on serialPort2 and the
                        // last one stays.
                        SelectQuery deviceNames = new SelectQuery("Win32_SerialPort");
                        ManagementObjectSearcher devByName = new ManagementObjectSearcher(deviceNames);
                        foreach (ManagementObject share in devByName.Get())
                        {
                            object _sDeviceName = share.GetPropertyValue("DeviceID");
                            object _sMyName = share.GetPropertyValue("PNPDeviceID");

                            if (_sMyName.ToString().Contains(getSerialPortDevAdd))
                            {
                                serialPort2.PortName = _sDeviceName.ToString();
                                serialPort2.BaudRate = 115200;
                                serialPort2.DataBits = 8;
                                serialPort2.Parity = Parity.None;
                                serialPort2.StopBits = StopBits.One;
                                serialPort2.ReadTimeout = 8000;
                                // Waits at least half a second while still pumping window
                                // messages, so the form stays responsive before the first open.
                                for (short j = 0; j < 500; j++)
                                {
                                    Application.DoEvents();
                                    System.Threading.Thread.Sleep(1);
                                }

                                Boolean fclose = false;
                                trySP = 0;
                                // Tries to open the port up to six times with the same pause
                                // between failures, then reports the last error. trySP is reset so
                                // the next connection starts counting from zero.
                                while (!fclose)
                                {
                                    try
                                    {
                                        if (serialPort2.IsOpen)
                                            serialPort2.Close();

                                        serialPort2.Open();
                                        trySP = 0;
                                        fclose = true;
                                    }
                                    catch (Exception ex)
                                    {

                                        if (++trySP > 5)
                                        {
                                            MessageBox.Show("Heart Rate Belt not found! - " + ex.Message, "ERROR... " + serialPort2.PortName.ToString(), MessageBoxButtons.OK);
                                            fclose = true;
                                            trySP = 0;

                                        }
                                        else
                                        {
                                            for (short j = 0; j < 500; j++)
                                            {
                                                Application.DoEvents();
                                                System.Threading.Thread.Sleep(1);
                                            }
                                        }
                                    }
                                }
                            }

                        }



                    }
                    catch
                    {
                        // Any failure while reading the device or querying WMI ends here with a
                        // single message.
                        MessageBox.Show("Heart Rate Belt not found!", "ERROR...", MessageBoxButtons.OK);
                    }
                }
            }
        }

        #endregion

        #region deadlock

        /// <summary>
        /// Any serial error closes the port. serialPort2_DataReceived then returns at once because
        /// of its IsOpen check.
        /// </summary>
        private void serialPort2_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            serialPort2.Close();
        }

        /// <summary>
        /// Checks for a frame header at iP. The byte must be 0xFE, the byte at iP+2 must equal 0xFF
        /// minus the count byte at iP+1, and the byte at iP+3 must be below 0x10. Example: FE 08 F7
        /// 06 is valid because 0xFF - 0x08 = 0xF7. The caller must leave at least four bytes from
        /// iP.
        /// </summary>
        private bool packetValid(byte[] PolarBuffer, int iP)
        {
            bool headerByte;
            bool idByte;
            bool msgByte;

            if (PolarBuffer[iP] == 0xFE)
                headerByte = true;
            else
                headerByte = false;

            if (PolarBuffer[iP + 2] == (0xFF - PolarBuffer[iP + 1]))
                idByte = true;
            else
                idByte = false;

            if (PolarBuffer[iP + 3] < 0x10)
                msgByte = true;
            else
                msgByte = false;

            return headerByte && idByte && msgByte;
        }

        /// <summary>
        /// Scans for the first valid frame and returns its byte at i+5, which the caller stores as
        /// hr. Returns 0 when no frame is found. The loop bound keeps i+5 inside the array.
        /// Example: a frame at 0 whose byte 5 is 0x48 gives 72.
        /// </summary>
        private int parseBuffer(byte[] PolarBuffer)
        {
            int i;
            int c = 0;
            bool msgType;
            bool found = false;

            for (i = 0; (i <= PolarBuffer.Length - 8 - 1); i++)
            {
                found = packetValid(PolarBuffer, i);
                if (found)
                {
                    c = (int)PolarBuffer[i + 5];

                    // The flag comes from bit 4 of byte i+4, as read by eradll.read_bit.
                    msgType = eradll.read_bit(PolarBuffer[i + 4], 4);

                    if (!msgType)
                        noCQ++;
                    else
                        noCQ = 0;

                    // More than five frames in a row without that bit close the port and report 0.
                    // A frame with the bit set restarts the count.
                    if (noCQ > 5)
                    {
                        serialPort2.Close();
                        return 0;
                    }
                    break;
                }
            }
            if (!found)
                c = 0;
            return c;
        }

        /// <summary>
        /// Reassembles frames across reads. cntBuffer2 counts the bytes collected in appBuffer2,
        /// and 0 means no frame is in progress. A read with no frame in progress is searched for
        /// 0xFE, and collection starts right after it. Bytes are then appended until the count byte
        /// at appBuffer2[1] is reached. Example: reading FE 08 F7 plus five more bytes checks 0xF7
        /// == 0xFF - 0x08 at the third byte and completes at eight bytes.
        /// </summary>
        private void serialPort2_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (!serialPort2.IsOpen) return;

            int letti = serialPort2.Read(receiveBytes, 0, serialPort2.BytesToRead);
            // Bytes left over from earlier, longer reads are not new data.
            Array.Clear(receiveBytes, letti, receiveBytes.Length - letti);

            int offset = 0;
            if (cntBuffer2 == 0)
            {
                for (int i = 0; i < letti; i++)
                {
                    if (receiveBytes[i] == 0xFE)
                    {
                        appBuffer2[cntBuffer2] = receiveBytes[i];
                        cntBuffer2++;
                        offset = i + 1;
                        break;
                    }
                }
            }
            if (cntBuffer2 > 0)
            {
                for (int i = offset; i < letti; i++)
                {
                    appBuffer2[cntBuffer2++] = receiveBytes[i];
                    if (cntBuffer2 > 2)
                    {
                        // A complement check that fails means this was not a real header, so the
                        // partial frame is dropped along with the rest of this read.
                        if (appBuffer2[2] == (0xff - appBuffer2[1]))
                        {
                            if (cntBuffer2 >= appBuffer2[1])
                            {
                                cntBuffer2 = 0;
                                // The decoded value comes from receiveBytes, the bytes of this
                                // read. Input still queued in the port is then discarded, so the
                                // next event starts on fresh data.
                                hr = parseBuffer(receiveBytes);

                                if (serialPort2.IsOpen)
                                    serialPort2.DiscardInBuffer();

                                for (int j = 0; j < 100; j++)
                                    receiveBytes[j] = 0;
                                break;
                            }
                        }
                        else
                        {
                            cntBuffer2 = 0;
                            return;
                        }

                    }

                }
            }

        }


        #endregion

        #region Quaririx Pipe

        // -apri quaririx
        private void button2_Click_1(object sender, EventArgs e)
        {
            // Starts the external graph program if graficiAttivi() reports none running, and
            // starts the pipe worker that talks to it. Up to three attempts are made before an
            // error box is shown. trySP here is a local byte, separate from the field used when
            // opening the heart-rate port.
            Boolean fclose = false;
            byte trySP = 0;
            while (!fclose)
            {
                try
                {
                    if (graficiAttivi() == 0)
                    {
                        // index is reset before the program starts, so the pipe worker begins from
                        // the first item.
                        index = 0;

                        // The program is looked up beside this executable, not in the working
                        // directory.
                        process1.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "RalvaLio.exe");
                        process1.StartInfo.Arguments = "IgraphMD";
                        process1.Start();

                        if (!backgroundWorkerPipe.IsBusy)
                            backgroundWorkerPipe.RunWorkerAsync();

                    }
                    fclose = true;
                }
                catch
                {
                    if (++trySP > 2)
                    {
                        Exception ex = new Exception();
                        MessageBox.Show(ex.Message, "Error");
                        fclose = true;
                    }
                }

            }
        }
        #endregion

        #region Campionatura dati

        /// <summary>
        /// Stores one sample. countA is incremented first, so the first sample lands in dAll[1],
        /// and dAll[0] is kept only for the running sums iappW, iappV, iappR and iappH. Each
        /// average is that sum divided by countA. Tempo sets each sample one second after the
        /// previous one. indexC cycles from 0 to 299.
        /// </summary>
        private void campionaturaDati()
        {
            indexC++;
            if (indexC > 299)
            {
                indexC = 0;
            }

            countA++;
            // TryParse leaves 0 when the displayed text is not a number, so such a second counts
            // as 0 in the averages.
            uint.TryParse(label1Potenza, out dAll[countA].Potenza);
            // eradll.user.Velocita is kept in tenths, hence the division by 10 here and after
            // averaging the raw sum. Example: raw 305 and 315 give 30.5 and then an average of
            // 31.0.
            dAll[countA].Velocita = (float)eradll.user.Velocita / 10.0f;
            uint.TryParse(label2Cadenza, out dAll[countA].Rpm);
            dAll[countA].heartrate = hr;
            dAll[countA].Tempo = TimeSpan.FromSeconds(countA);

            dAll[0].iappW = dAll[0].iappW + dAll[countA].Potenza;
            dAll[countA].avgPotenza = dAll[0].iappW / countA;

            dAll[0].iappV = dAll[0].iappV + (float)eradll.user.Velocita;
            dAll[countA].avgVelocita = dAll[0].iappV / (float)countA / 10.0f;

            dAll[0].iappR = dAll[0].iappR + dAll[countA].Rpm;
            dAll[countA].avgRpm = dAll[0].iappR / countA;

            dAll[0].iappH = dAll[0].iappH + hr;
            dAll[countA].avgheartrate = dAll[0].iappH / ((int)countA);

            float.TryParse(label4Spazio, out dAll[countA].Spazio);
            dAll[countA].tipo_step = trnData[indexALL].tipo_step;

            int rpm_stp;
            // The step's rpm field is text. Only a positive target gives a deviation, for example
            // target 90 with 85 measured gives -5, and otherwise delta_rpm is null.
            int.TryParse(trnData[indexALL].rpm, out rpm_stp);
            if (rpm_stp > 0)
                dAll[countA].delta_rpm = (player.RPM - rpm_stp);
            else
                dAll[countA].delta_rpm = null;

            // Only the first nine samples are written to the log.
            if (countA < 10)
            {
                log_file("PUNTO CAMPIONE ->   countA : " + countA.ToString() + "  dAll[countA].Potenza : " + dAll[countA].Potenza.ToString() + "  dAll[countA].Rpm : " + dAll[countA].Rpm.ToString() + "  dAll[countA].heartrate : " + dAll[countA].heartrate.ToString() + "  dAll[countA].Velocita : " + dAll[countA].Velocita.ToString());
            }

            try
            {
                // Steps marked master also feed MS_dAll, and the highest power seen in steps whose
                // type contains "PI" is kept in MS_max_watt_test_PI. A null step type throws
                // inside Contains after the Add, and the catch swallows it, so the sample is still
                // stored.
                if (trnData[indexALL].master)
                {
                    MS_dataS MS_d;
                    MS_d = default(MS_dataS);

                    MS_d.Potenza = dAll[countA].Potenza;
                    MS_d.Rpm = dAll[countA].Rpm;
                    MS_d.Bpm = dAll[countA].heartrate;

                    MS_dAll.Add(MS_d);

                    if (trnData[indexALL].tipo_step.Contains("PI") && MS_d.Potenza > MS_max_watt_test_PI)
                    {
                        MS_max_watt_test_PI = MS_d.Potenza;
                    }

                }
            }
            catch (Exception)
            {
            }

        }

        #endregion

        #region Double Click pictureBox6 (nascondi/visualizza panel4)

        private void pictureBox6_DoubleClick(object sender, EventArgs e)
        {
            // Only a double click with both Shift and Alt held toggles panel4. The panel is
            // brought to the front before it is shown and sent back when it is hidden.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Alt) == Keys.Alt)
            {
                if (panel4.Visible)
                {
                    panel4.Visible = false;
                    panel4.SendToBack();
                }
                else
                {
                    panel4.BringToFront();
                    panel4.Visible = true;
                }
            }
        }

        #endregion

        #region EncryptString - DecryptString


        /// <summary>
        /// Encrypts with TripleDES using the ASCII bytes of sKey as the key and of sIV as the IV.
        /// The key must come to 16 or 24 bytes and the IV to 8, or the assignments throw. The
        /// result is Base64 text.
        /// </summary>
        public string EncryptString(string data, string sKey, string sIV)
        {
            MemoryStream ms = new MemoryStream();

            // Instantiate a new Encryption object.
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();

            DES.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            DES.IV = System.Text.Encoding.ASCII.GetBytes(sIV);

            ICryptoTransform desencrypt = DES.CreateEncryptor();

            CryptoStream ctstream = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write);

            StreamWriter sw = new StreamWriter(ctstream);
            // WriteLine adds a line break, which DecryptString's ReadLine removes, so a
            // single-line string round-trips unchanged.
            sw.WriteLine(data);
            // Closing the writer flushes the last block into ms. ToArray still works on the closed
            // MemoryStream.
            sw.Close();
            ctstream.Close();

            // convert back to a string
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Reverses EncryptString and needs the same key and IV strings. Only the first line of the
        /// decrypted text is returned. Invalid Base64, or a wrong key that breaks the padding,
        /// throws to the caller.
        /// </summary>
        public string DecryptString(string data, string sKey, string sIV)
        {
            // create encryption object
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();

            // set the private key
            DES.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            DES.IV = System.Text.Encoding.ASCII.GetBytes(sIV);

            // create a memory stream to decrypt
            byte[] arr = Convert.FromBase64String(data);
            MemoryStream ms = new MemoryStream(arr);

            // create crypto stream
            CryptoStream cryptostream = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Read);

            // read the stream
            StreamReader sr = new StreamReader(cryptostream);

            string val = sr.ReadLine();

            sr.Close();
            cryptostream.Close();
            ms.Close();

            return val;
        }



        #endregion




        /// <summary>
        /// Any exception, including a bad URI, returns "error". A successful reply is trimmed.
        /// </summary>
        public string HttpGet_old(string URI)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
                using (System.Net.WebResponse resp = req.GetResponse())
                using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                    return sr.ReadToEnd().Trim();
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Accepts gzip or deflate responses and returns the body untrimmed. Only WebException is
        /// turned into "error", so other exceptions, such as a malformed URI, reach the caller.
        /// </summary>
        public string HttpGet(string uri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }

            }
            catch (WebException)
            {
                return "error";
            }

        }

        /// <summary>
        /// Sends json compressed with gzip and labels it with a Content-Encoding header. Failures
        /// while opening the request stream happen before the try and reach the caller.
        /// </summary>
        public string http_POST_json(string URL, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(URL);
            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";

            request.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
            // The using blocks close the GZipStream first, which writes the gzip trailer, and only
            // then the request stream. The body must be complete before GetResponse.
            using (var requestStream = request.GetRequestStream())
            using (var compressionStream = new GZipStream(requestStream, CompressionMode.Compress))
            {
                var data = Encoding.UTF8.GetBytes(json);
                compressionStream.Write(data, 0, data.Length);
            }

            try
            {
                var httpResponse = (HttpWebResponse)request.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Without a response (timeout, unreachable host) the reply is empty: the caller
                // reports the upload as failed.
                if (ex.Response == null) return "";
                // An HTTP error status still carries a body, and that body is returned as the
                // reply.
                using (var streamReader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }



        #region Button NM  + -

        /// <summary>
        /// The + button. The first active mode wins: with Test_NM_Init it adds 0.5 to
        /// Test_NM_newtom_tasto. With gara_tastini_Nm it adds 2 W or 0.5 Nm. With
        /// sost_watt_inizializzata it adds step_watt_sost to StatoFreno. Otherwise it steps the
        /// brake itself.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            Int16 b = StatoFreno;

            if (Test_NM_Init)
                Test_NM_newtom_tasto = Test_NM_newtom_tasto + 0.5f;
            else
                if (gara_tastini_Nm)
                {
                    if (gara_tastini_Nm_WATT)
                    {
                        Nm_tastini_watt = Nm_tastini_watt + 2;
                    }
                    else
                    {
                        Nm_tastini = Nm_tastini + 0.5f;
                    }
                }
                else
                    if (sost_watt_inizializzata)
                    {
                        int bb = b;
                        bb = bb + step_watt_sost;
                        StatoFreno = ((short)bb);
                    }
                    else
                    {
                        // While a test runs and the current step has a second vett_prog entry, the
                        // brake is left alone.
                        if (trnData[indexALL].vett_prog[1] != "" && fSTART && (trnData[indexALL].vett_prog[1] != null))
                        {
                            return;
                        }
                        // Power mode is either StatoFrenoAuto or a reported brake value of 31 or
                        // more on boards "03" and "04". The new value starts from
                        // eradll.user.StatoFreno, the value the board reports, and adds
                        // KEY_PowerStep when that is above 1, or else 5.
                        if (StatoFrenoAuto || (eradll.user.StatoFreno >= 31 && (eradll.ver2[0] == "03" || eradll.ver2[0] == "04")))
                        {
                            if (eradll.ver2[0] == "04")
                            {
                                if (TrainerProtocol.setMEMDAT.KEY_PowerStep > 1)
                                    b = (short)(eradll.user.StatoFreno + TrainerProtocol.setMEMDAT.KEY_PowerStep);
                                else
                                    b = (short)(eradll.user.StatoFreno + 5);
                            }
                            else
                            {
                                // Other boards encode watts as 5000 plus the value. A reported
                                // value below 5000 gets the offset added, and the result is capped
                                // at 7000. Example: reported 150 with step 10 gives 5160, and
                                // reported 5150 also gives 5160.
                                b = 0;
                                if (eradll.user.StatoFreno < 5000)
                                    b = (short)(b + 5000);
                                if (eradll.user_bu.KEY_PowerStep > 1)
                                    b = (short)(b + (short)(eradll.user.StatoFreno + eradll.user_bu.KEY_PowerStep));
                                else
                                    b = (short)(b + (short)(eradll.user.StatoFreno + 5));
                                if (b > 7000)
                                    b = 7000;
                            }
                            StatoFreno = b;
                        }
                        else
                        {
                            // Outside power mode StatoFreno is a plain brake level, raised by 1
                            // and capped at maxF.
                            if (++b > maxF)
                                b = maxF;
                            StatoFreno = b;
                        }
                    }
        }

        /// <summary>
        /// The - button, mirroring button3_Click. Here gara_tastini_Nm is checked before
        /// Test_NM_Init, and there is no check for a running program step.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (gara_tastini_Nm)
            {
                if (gara_tastini_Nm_WATT)
                {
                    Nm_tastini_watt = Nm_tastini_watt - 2;
                }
                else
                {
                    Nm_tastini = Nm_tastini - 0.5f;
                }
            }
            else
                if (Test_NM_Init)
                    Test_NM_newtom_tasto = Test_NM_newtom_tasto - 0.5f;
                else
                {
                    Int16 b = StatoFreno;

                    if (sost_watt_inizializzata)
                    {
                        int bb = b;
                        bb = bb - step_watt_sost;
                        StatoFreno = ((short)bb);
                    }
                    else
                        if (StatoFrenoAuto || (eradll.user.StatoFreno >= 31 && (eradll.ver2[0] == "03" || eradll.ver2[0] == "04")))
                        {
                            if (eradll.ver2[0] == "04")
                            {
                                if (TrainerProtocol.setMEMDAT.KEY_PowerStep > 1)
                                    b = (short)(eradll.user.StatoFreno - TrainerProtocol.setMEMDAT.KEY_PowerStep);
                                else
                                    b = (short)(eradll.user.StatoFreno - 5);
                            }
                            else
                            {
                                // The result is kept at 5000 or more, so the offset encoding never
                                // falls below 0 W. Example: reported 5003 with step 5 gives 4998,
                                // which is raised to 5000. Board "04" gets no floor.
                                b = 0;
                                if (eradll.user.StatoFreno < 5000)
                                    b = (short)(b + 5000);

                                if (eradll.user_bu.KEY_PowerStep > 1)
                                    b = (short)(b + (short)(eradll.user.StatoFreno - eradll.user_bu.KEY_PowerStep));
                                else
                                    b = (short)(b + (short)(eradll.user.StatoFreno - 5));

                                if (b < 5000)
                                    b = 5000;
                            }
                            StatoFreno = b;
                        }
                        else
                        {
                            // Plain brake levels stop at 0.
                            if (--b < 0)
                                b = 0;
                            StatoFreno = b;
                        }
                }
        }
        #endregion




        #region textBox1 KeyPress

        /// <summary>
        /// Lets the brake level be typed while no test runs. Enter applies it. Any other key is
        /// passed to CheckInput.Numb for filtering. fTC is set on every key once the test check
        /// passes.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (fSTART) return;
            fTC = true;

            if (e.KeyChar == (char)Keys.Enter)
            {
                short b;
                // Text that is not a number keeps the current StatoFreno. The value is clamped to
                // 0..maxF, so 999 with maxF 300 becomes 300, and the text is rewritten to match.
                if (!short.TryParse(textBox1.Text, out b))
                    b = StatoFreno;
                if (b < 0) b = 0;
                if (b > maxF) b = maxF;
                StatoFreno = b;
                textBox1.Text = b.ToString();
                // Focus leaves the text box so later keystrokes no longer edit it.
                panel8.Focus();
            }
            else
                CheckInput.Numb(e);
        }

        #endregion

        /// <summary>
        /// Delays rxNomeMD until the second tick after contaS was 0, then disables the timer, so
        /// each enable gives one call.
        /// </summary>
        private void timerBTA_Tick(object sender, EventArgs e)
        {
            if (++contaS > 1)
            {
                contaS = 0;
                rxNomeMD();
                timerBTA.Enabled = false;
            }
        }

        private void openFileDialog1_FileOk(object sender, CancelEventArgs e)
        {
            // The same dialog serves several filters. Only files chosen without the test-file
            // filter are loaded here through MainopenDati, and their name without extension is
            // shown in label12.
            if (openFileDialog1.Filter != "File Test |*.tst|Tutti|*.*")
            {
                MainopenDati(openFileDialog1.FileName);
                label12.Text = Path.GetFileNameWithoutExtension(openFileDialog1.FileName);
            }


        }

        private void button8_Click(object sender, EventArgs e)
        {
            // The chosen file is handled in openFileDialog1_FileOk, which runs only when the user
            // confirms a file.
            openFileDialog1.ShowDialog();
        }

    }
}
