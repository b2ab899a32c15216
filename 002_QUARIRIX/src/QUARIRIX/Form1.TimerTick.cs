/*
 * Drives the trainer console from one Windows Forms timer. Each tick refreshes battery and
 * connection status, exchanges data with the trainer, runs the current training step and repaints
 * the large readouts. Device I/O alternates between ticks through uav: one tick writes a changed
 * brake level, the next reads user data into TestEra.eradll.user, and the step logic and displays
 * then use whatever that structure last held. Nearly every branch depends on the firmware version
 * parts in ver2, which the USB link check rebuilds when the board relinks. Step progress lives in
 * Form1 fields and per-type initialized flags, so one tick sets a step up and later ticks run it.
 */
using System;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using InTheHand.Net;
using InTheHand.Net.Sockets;

using Newtonsoft.Json;
using System.Net.Sockets;



namespace QUARIRIX
{
    public partial class Form1
    {
        /// <summary>
        /// Runs the whole UI refresh and device I/O cycle on each tick. The timer is switched off
        /// while the body runs and is re-armed from lfTimer1 at the end. If an exception escapes
        /// from the middle of the body, the timer stays off until something else turns it back on.
        /// </summary>
        private unsafe void timer1_Tick(object sender, EventArgs e)
        {
            // The block list is checked on every tick, before any device state is shown.
            check_block_list(TestEra.eradll.cookie_all);

            // Only firmware family "04" reports battery data. Every other family hides the battery
            // button.
            if (TestEra.eradll.ver2[0] == "04")
            {
                // Visibility is set on every tick, so the battery button follows ver2 when the
                // board relinks with another version.
                button_batteria.Visible = true;
                // label60 shows voltBatteria exactly as the trainer reports it, with no
                // conversion.
                label60.Text = TrainerProtocol.user.voltBatteria.ToString();

                // percBatteria doubles as a charging flag. A value of 0–100 is the plain charge
                // level. A value above 1000 means the battery is charging, and the charge level is
                // the value minus 1000. For example, 1045 shows the 40C charging icon with the
                // tooltip "45%".
                if (TrainerProtocol.user.percBatteria > 0 && TrainerProtocol.user.percBatteria < 20)
                {
                    // Discharge bands include their lower bound and exclude their upper bound: 19
                    // shows _10 and 20 shows _20. A value of exactly 0, or of 101 to 1000, matches
                    // no branch, and the button keeps the previous tick's image and text.
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._10;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    // The percentage is written on the button, so the tooltip is switched off.
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 20 && TrainerProtocol.user.percBatteria < 30)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._20;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 30 && TrainerProtocol.user.percBatteria < 40)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._30;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 40 && TrainerProtocol.user.percBatteria < 60)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._40;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 60 && TrainerProtocol.user.percBatteria < 80)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._60;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 80 && TrainerProtocol.user.percBatteria < 90)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._80;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria >= 90 && TrainerProtocol.user.percBatteria <= 100)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._100;
                    button_batteria.Text = TrainerProtocol.user.percBatteria + "%";
                    toolTip1.Active = false;
                }
                else if (TrainerProtocol.user.percBatteria > 1000 && TrainerProtocol.user.percBatteria < 1010)
                {
                    // Values 1001–1009 show the generic charging icon with no text. No tooltip
                    // text is set here, so the tooltip keeps the last text it was given.
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources.carica;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                }
                else if (TrainerProtocol.user.percBatteria >= 1010 && TrainerProtocol.user.percBatteria <= 1020)
                {
                    // Charging bands include their upper bound: 1020 still shows _10C and 1021
                    // shows _20C. This first band also includes 1010.
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._10C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1020 && TrainerProtocol.user.percBatteria <= 1030)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._20C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1030 && TrainerProtocol.user.percBatteria <= 1040)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._30C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1040 && TrainerProtocol.user.percBatteria <= 1050)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._40C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1050 && TrainerProtocol.user.percBatteria <= 1060)
                {
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._60C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1060 && TrainerProtocol.user.percBatteria <= 1090)
                {
                    // This band is wider than the others and covers 1061–1090 with one icon.
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources._80C;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
                else if (TrainerProtocol.user.percBatteria > 1090)
                {
                    // Above 1090 the full-charge icon is shown. For example, 1095 gives the
                    // tooltip 95%.
                    button_batteria.BackgroundImage = global::QUARIRIX.Properties.Resources.caricaF;
                    button_batteria.Text = "";
                    toolTip1.Active = true;
                    toolTip1.SetToolTip(button_batteria, (TrainerProtocol.user.percBatteria - 1000) + "%");
                }
            }
            else
                button_batteria.Visible = false;

            // inTimer1 is raised before the timer is stopped. Both are undone together, either at
            // the normal end of the body or at the GARA early return.
            inTimer1 = true;

            // The timer is disabled for the rest of the body so a slow serial or USB call cannot
            // overlap with the next tick. inTimer1 marks that the body is running.
            timer1.Enabled = false;
            // textBox1's colours are set later in this tick, so label58 copies the brake display
            // colours from the previous tick.
            label58.BackColor = textBox1.BackColor;
            label58.ForeColor = textBox1.ForeColor;
            // fBlink flips on every sixth tick. It drives the blinking of the paused timer label
            // and of the link-error status.
            if (++cBlink > 5)
            { cBlink = 0; fBlink = !fBlink; }

            // Incremented on every tick, including the tick that closes the form.
            TimeLifeMonitor++;

            // When chiudi is set, the form closes and nothing else in this tick runs. In that case
            // the timer is left disabled and inTimer1 stays true.
            if (chiudi) Close();
            else
            {
                // Red "No MD !" is the default, and only typeCONN 1, 2 or 3 replaces it. The
                // placeholder check for label3 reads this text later in the same tick.
                toolStripStatusLabel5.ForeColor = Color.Red;
                toolStripStatusLabel5.Text = "No MD !";

                if (typeCONN == 1)
                {
                    toolStripStatusLabel5.ForeColor = Color.Black;
                    toolStripStatusLabel5.Text = "USB";
                }
                if (typeCONN == 2)
                {
                    toolStripStatusLabel5.ForeColor = Color.Black;
                    toolStripStatusLabel5.Text = "BTH";
                }
                if (typeCONN == 3)
                {
                    // For Wi-Fi, the label colour follows the TCP client's Connected state. USB
                    // and Bluetooth show black once typeCONN is set.
                    if (TrainerProtocol.client.Connected) toolStripStatusLabel5.ForeColor = Color.Green;
                    else toolStripStatusLabel5.ForeColor = Color.Red;
                    toolStripStatusLabel5.Text = "WIFI";
                }


                // A diagnostic line of slash-separated values. Family 04 adds motor position,
                // temperature and voltage after the motor value, and the track resistance at the
                // end.
                if (TestEra.eradll.ver2[0] == "04")
                    toolStripStatusLabel6.Text = TestEra.eradll.user.DeviceNumBP.ToString() + " / " + TestEra.eradll.user.SlopeBP.ToString() + " / " + TestEra.eradll.user.FreqZeroBP.ToString() + " / " +
                    TestEra.eradll.user.motore.ToString() + "-" + TrainerProtocol.user.MotPos + "-" + TrainerProtocol.user.MotTemp + "-" + TrainerProtocol.user.MotVolt + " / " +
                    TestEra.eradll.user.StatoFreno.ToString() + " / " + TestEra.eradll.user.Velocita + " / " + TrainerProtocol.user.TrackResistance;
                else
                    toolStripStatusLabel6.Text = TestEra.eradll.user.DeviceNumBP.ToString() + " / " + TestEra.eradll.user.SlopeBP.ToString() + " / " + TestEra.eradll.user.FreqZeroBP.ToString() + " / " +
                    TestEra.eradll.user.motore.ToString() + " / " + TestEra.eradll.user.StatoFreno.ToString() + " / " + TestEra.eradll.user.Velocita;

                // On family 04, AntEnabled[2] is checked before AntEnabled[3], so when both are
                // set the label names the BSC sensor. On other families tipoRPM picks the sensor:
                // 1 means BC, 2 means BSC, and any other value is shown as the cable.
                if (TestEra.eradll.ver2[0] == "04")
                {
                    if (TrainerProtocol.setMEMDAT.AntEnabled[2] == 1)
                    {
                        toolStripStatusLabel11.Text = "RPM-Ser.BSC:" + TestEra.eradll.user.DeviceNumBSC.ToString();
                    }
                    else
                    if (TrainerProtocol.setMEMDAT.AntEnabled[3] == 1)
                    {
                        toolStripStatusLabel11.Text = "RPM-Ser.BC:" + TestEra.eradll.user.DeviceNumBC.ToString();
                    }
                    else
                    {
                        toolStripStatusLabel11.Text = "RPM-MD Cable";
                    }

                }
                else
                {
                    if (TestEra.eradll.user_bu.tipoRPM == 1)
                    {
                        toolStripStatusLabel11.Text = "RPM-Ser.BC:" + TestEra.eradll.user.DeviceNumBC.ToString();
                    }
                    else if (TestEra.eradll.user_bu.tipoRPM == 2)
                    {
                        toolStripStatusLabel11.Text = "RPM-Ser.BSC:" + TestEra.eradll.user.DeviceNumBSC.ToString();
                    }
                    else
                    {
                        toolStripStatusLabel11.Text = "RPM-MD Cable";
                    }

                }

                // The HR serial number always comes from the trainer's user data, whichever HR
                // source typeHR selects.
                toolStripStatusLabel7.Text = "Ser.HR:" + TestEra.eradll.user.DeviceNumHRM.ToString();



                toolStripStatusLabel9.Text = "wRif:" + TestEra.eradll.user.wRif.ToString();
                // Temperature and its correction factor are stored in tenths, so 235 shows as 23.5
                // with "#0.0". RifTemperature is shown as stored.
                toolStripStatusLabel10.Text = "c:" + (TestEra.eradll.user.temperatura / 10.0F).ToString("#0.0") + " / " +
                                              TestEra.eradll.user_bu.RifTemperature.ToString() + " / " +
                                              (TestEra.eradll.user_bu.CoffCorrTemp / 10.0F).ToString("#0.0");
                // cntAdbg and cntAdbg2 are updated by the emergency-list check near the end of the
                // tick, so this label shows the previous tick's counts.
                toolStripStatusLabel8.Text = "T:" + cntAdbg.ToString() + "/" + cntAdbg2.ToString();

                // Raw brake-management values for diagnosis. Only metaf is rounded, to a whole
                // number by "##0", so 12.6 shows as 13.
                label44.Text = TestEra.eradll.user.tipoGestione.ToString();
                label45.Text = TestEra.eradll.user.faseGestione.ToString();
                label46.Text = TestEra.eradll.user.rangeMOT.ToString();
                label47.Text = TestEra.eradll.user.diff.ToString();
                label48.Text = TestEra.eradll.user.meta.ToString();
                label49.Text = TestEra.eradll.user.metaf.ToString("##0");
                label50.Text = TestEra.eradll.user.csfo.ToString();
                // The three work-time counters are shown as a/b/c.
                tss_info.Text = string.Join("/", new object[]{
                                                    TrainerProtocol.user.worktime,
                                                    TrainerProtocol.user.worktimeService1,
                                                    TrainerProtocol.user.worktimeService2
                                                });

                // USB and Wi-Fi share this branch. Bluetooth (typeCONN 2) and no connection take
                // the peripheral branch, which shows the serial settings instead.
                if (typeCONN == 1 || typeCONN == 3)
                {

                    // The drop-down and label4 belong to the peripheral branch and are hidden
                    // here.
                    toolStripDropDownButton1.Visible = false;
                    toolStripStatusLabel3.Visible = true;
                    toolStripStatusLabel4.Visible = false;

                    if (typeCONN == 1)
                    {
                        // Link statistics are read only over USB, because GetStats and
                        // GetLinkParam work on the native BoardHandle.
                        TestEra.eradll.GetStats(TestEra.eradll.BoardHandle, out TestEra.eradll.cntTX, out TestEra.eradll.cntRX, out TestEra.eradll.cntTO, out TestEra.eradll.cntCRC);

                        // Over USB, label1 shows the link parameters and label2 shows the four
                        // GetStats counters as a / b / c / d.
                        toolStripStatusLabel1.Text = Marshal.PtrToStringAnsi(TestEra.eradll.GetLinkParam(TestEra.eradll.BoardHandle));
                        toolStripStatusLabel2.Text = TestEra.eradll.cntTX.ToString() + " / " + TestEra.eradll.cntRX.ToString() + " / " + TestEra.eradll.cntTO.ToString() + " / " + TestEra.eradll.cntCRC.ToString();
                    }

                    // The link-loss check further down clears nomeMD, which moves this label onto
                    // the placeholder path.
                    if (nomeMD.Length > 0)
                    {
                        toolStripStatusLabel3.ForeColor = Color.Black;
                        toolStripStatusLabel3.Text = nomeMD;
                    }
                    else
                    {
                        // The "-------" placeholder is written only while a connection type is
                        // known. While "No MD !" is shown, the previous text is kept.
                        if (toolStripStatusLabel5.Text != "No MD !")
                            toolStripStatusLabel3.Text = "-------";
                    }
                    // Reads and writes alternate between ticks. A tick with uav set sends any
                    // brake change. The next tick reads user data. The device is never written to
                    // and read from in the same tick.
                    if (uav)
                    {
                        // Clearing uav makes the next tick take the read path.
                        uav = false;


                        // The brake level is sent and saved to CONFIGURA.INI only when it differs
                        // from the last value sent. Repeated ticks with the same level cause no
                        // traffic.
                        if (oldStatoFreno != StatoFreno)
                        {
                            // The INI file is written on every change of level, before the level
                            // is sent.
                            ManagementINI Config = new ManagementINI(Path.GetDirectoryName(Application.ExecutablePath) + @"\" + "CONFIGURA.INI");
                            Config.WriteFile("FRENO", "Livello", StatoFreno.ToString());
                            // USER_TX is pinned so the native send routines receive a stable
                            // pointer. The pointer is valid only inside this fixed block.
                            fixed (byte* ptrTX = &TestEra.eradll.USER_TX[0])
                            {
                                // On firmware family "04", the brake mode is sent right after the
                                // level. Older families send only the level. Over USB, older
                                // families send it through saveFRENO and SendDataUser.
                                if (TestEra.eradll.ver2[0] == "04")
                                {
                                    TrainerProtocol.sendStatofreno(ptrTX, StatoFreno, (ushort)StatoFreno);
                                    // modoFreno2 is cut to a byte for the send.
                                    TrainerProtocol.sendMODOFRENO(ptrTX, (byte)modoFreno2);
                                }
                                else
                                {
                                    if (typeCONN == 3)
                                    {
                                        TrainerProtocol.sendStatofreno(ptrTX, StatoFreno, (ushort)StatoFreno);
                                    }
                                    else
                                    {
                                        // saveFRENO fills USER_TX first, and SendDataUser then
                                        // sends from the same pinned buffer, so these two calls
                                        // must stay in this order.
                                        saveFRENO(ptrTX);
                                        TestEra.eradll.SendDataUser(TestEra.eradll.BoardHandle, ptrTX, 300000, 4);
                                    }
                                }
                            }
                            // oldStatoFreno is updated even when the send result is not checked. A
                            // failed send is therefore not retried until StatoFreno changes again.
                            oldStatoFreno = StatoFreno;
                        }
                    }
                    else
                    {
                        // Setting uav here makes the next tick a write tick.
                        uav = true;

                        fixed (byte* ptrRX = &TestEra.eradll.USER_RX[0])
                        {
                            if (TestEra.eradll.ver2[0] == "04")
                            {
                                // Family 04 reads through TrainerProtocol on every connection
                                // type. SviluppoRuota is not copied on this path, so the global
                                // keeps its previous value.
                                TrainerProtocol.recv_userdata(ptrRX);
                            }
                            else
                            {
                                // Firmware with a feature level of 3 or more returns the full
                                // userdata structure. Older firmware returns only 40 bytes. The
                                // requested length must match what loadUSER expects for that
                                // level.
                                if (TestEra.eradll.AppFeatureLevel >= 3)
                                {
                                    if (typeCONN == 3)
                                    {
                                        // On Wi-Fi the wheel value is copied without any success
                                        // check, unlike the USB paths.
                                        TrainerProtocol.recv_userdata_2G(ptrRX);
                                        {
                                            TestEra.eradll.SviluppoRuota = TestEra.eradll.user.SviluppoRuota;
                                        }
                                    }
                                    else
                                    {
                                        // SviluppoRuota is copied only when the read succeeded.
                                        // After a failed read, the previous value is kept.
                                        if (TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, ptrRX, 0, sizeof(TestEra.eradll.userdata)))
                                        {
                                            TestEra.eradll.loadUSER(ptrRX);

                                            // The wheel value is copied after loadUSER, so it
                                            // matches the data just decoded.
                                            TestEra.eradll.SviluppoRuota = TestEra.eradll.user.SviluppoRuota;
                                        }
                                    }
                                }
                                else
                                {
                                    // Below feature level 3, the 40-byte request through
                                    // BoardHandle is used whatever typeCONN is.
                                    if (TestEra.eradll.RecvDataUser(TestEra.eradll.BoardHandle, ptrRX, 0, 40))
                                    {
                                        TestEra.eradll.loadUSER(ptrRX);

                                        TestEra.eradll.SviluppoRuota = TestEra.eradll.user.SviluppoRuota;
                                    }
                                }
                            }

                            // When was_forza_pura is set, cadence is derived from speed, the saved
                            // gear ratio and SviluppoRuota instead of being taken from the
                            // reading.
                            if (was_forza_pura)
                                TestEra.eradll.user.Cadenza = calcRpmBySpeedAndRatio(TestEra.eradll.user.Velocita, old_rapporto, TestEra.eradll.SviluppoRuota);
                        }
                    }
                }
                else
                {
                    //periferica 
                    toolStripDropDownButton1.Visible = true;
                    // Peripheral path: all three labels are shown, and label1 shows the serial
                    // settings.
                    toolStripStatusLabel3.Visible = true;
                    toolStripStatusLabel4.Visible = true;

                    if (initDone)
                    {
                        // Example: 9600 baud with 8 data bits shows " 9600 8N1 ". Parity and stop
                        // bits are a fixed "N1" text, not read from the port.
                        toolStripStatusLabel1.Text = " " + serialPort1.BaudRate + " " + serialPort1.DataBits + "N1 ";
                        try
                        {
                            if (nomeMD.Length > 0)
                            {
                                toolStripStatusLabel2.ForeColor = Color.Black;
                                toolStripStatusLabel2.Text = nomeMD;
                            }
                            else
                            {
                                // With no device name, this path shows "No MD !" in red in label2.
                                toolStripStatusLabel2.ForeColor = Color.Red;
                                toolStripStatusLabel2.Text = "No MD !";
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        toolStripStatusLabel1.Text = "---";
                        toolStripStatusLabel2.Text = "---";
                        toolStripStatusLabel3.Text = "";
                    }
                }


                // The block runs only while training is active. It first handles stop, sprint-end
                // and pure-force checks, and then advances the current program step according to
                // its type code in vett_prog[1].
                if (fSTART)//fase di allenamento
                {
                    // These three checks run on every training tick before the pedalling test, so
                    // they also run while the user is paused.
                    esegui_stop(TestEra.eradll.user.Tempo);
                    controlla_fine_sprint();
                    controlla_forza_pura();

                    // A step counts as pedalling when speed or cadence is above zero, or during a
                    // virtual run. Otherwise the step timer is stopped and the display shows
                    // pause.
                    if ((TestEra.eradll.user.Velocita > 0 || TestEra.eradll.user.Cadenza > 0) || virtual_run)
                    {
                        // button10 reads START while pedalling and "II" while paused.
                        button10.Text = "START";
                        label3.ForeColor = Color.Lime;

                        // Each branch handles one program type. Most hide panel_sost_watt and zero
                        // watt_sost_bk_tempo and watt_sost_inc_tempo. RITMI_IDEALI, SostWATT,
                        // TESTJOULE, PROJOULE, SPRINT, SPRINTHIIT and PPTEST leave the panel, the
                        // counters and both step timers as they are.
                        if (trnData[indexALL].vett_prog[1] == "A")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            // In this method timer_nm is enabled only by the G branch. A, B, C,
                            // TEST_PI, TI2, TEST_PS and unknown types switch it off.
                            timer_nm.Enabled = false;


                            int vv;
                            // Field 7 holds the step length in seconds. A missing or bad value
                            // gives 0, and the step timer is then not started. For example, "30"
                            // gives a 30000 ms interval.
                            if (!int.TryParse(trnData[indexALL].vett_prog[7], out vv))
                                vv = 0;

                            vv = vv * 1000;


                            if (vv >= 1000)
                            {
                                // The interval is set only when the timer is idle, so a running
                                // step countdown is not restarted on every tick.
                                if (timer_step.Enabled == false)
                                {
                                    timer_step.Interval = vv;
                                    timer_step.Enabled = true;
                                }
                            }

                            // reset_test_PI runs on every tick of A, B, G, C and TEST_PS steps.
                            // TEST_PI and TI2 call esegui_test_PI instead.
                            reset_test_PI();

                        }
                        else
                        if (trnData[indexALL].vett_prog[1] == "B")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            timer_nm.Enabled = false;

                            reset_test_PI();
                        }
                        else
                        if (trnData[indexALL].vett_prog[1] == "G")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            // Torque mode is set up once, when timer_nm is off. Field 12 gives the
                            // target rpm and field 2 the torque. The step's rpm is filled in only
                            // when it is empty or "0".
                            if (timer_nm.Enabled == false)
                            {
                                // The torque counters restart only when timer_nm is switched on,
                                // which happens on the first G tick while the timer is off.
                                TstepNm = 0;
                                TstepNm_inc = 0;
                                NmG = 0;
                                timer_nm.Enabled = true;

                                int ss;
                                // Example: field 12 "85" and field 2 "12" give rpmG 85 and NmG 12,
                                // and an empty step rpm becomes "85". A field that does not parse
                                // gives 0.
                                if (!int.TryParse(trnData[indexALL].vett_prog[12], out ss))
                                    ss = 0;

                                float nn;
                                // float.TryParse uses the current culture, so the decimal
                                // separator in field 2 must match it.
                                if (!float.TryParse(trnData[indexALL].vett_prog[2], out nn))
                                    nn = 0;

                                if (trnData[indexALL].rpm == "" || trnData[indexALL].rpm == "0")
                                    trnData[indexALL].rpm = ss.ToString();

                                // rpmG and NmG are taken once per G step, at set-up, and are not
                                // reread on later ticks.
                                rpmG = ss;
                                NmG = nn;
                            }


                            reset_test_PI();
                        }
                        else
                        if (trnData[indexALL].vett_prog[1] == "C")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            timer_nm.Enabled = false;


                            int vv;
                            // Type C takes its step length from field 8, not field 7 as type A
                            // does.
                            if (!int.TryParse(trnData[indexALL].vett_prog[8], out vv))
                                vv = 0;

                            // Example: field 8 "45" gives a 45000 ms interval.
                            vv = vv * 1000;


                            if (vv >= 1000)
                            {
                                if (timer_step.Enabled == false)
                                {
                                    timer_step.Interval = vv;
                                    timer_step.Enabled = true;
                                }
                            }
                            // fAutoBPM is cleared on every type C tick, not only the first.
                            fAutoBPM = false;
                            reset_test_PI();
                        }
                        else if (trnData[indexALL].vett_prog[1] == "TEST_PI")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            timer_nm.Enabled = false;
                            // Both step timers are switched off on every TEST_PI and TI2 tick.
                            timer_step.Enabled = false;

                            esegui_test_PI();
                        }
                        else if (trnData[indexALL].vett_prog[1] == "TI2")
                        {

                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            timer_nm.Enabled = false;
                            timer_step.Enabled = false;

                            // The first TI2 tick only initializes, and esegui_test_PI runs from
                            // the second tick on. PI_inizializzato is not cleared in this method.
                            if (PI_inizializzato == false)
                            {
                                inizializza_test_PI2();
                                PI_inizializzato = true;
                            }
                            else
                            {
                                esegui_test_PI();
                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "RITMI_IDEALI")
                        {
                            // RI_inizializzato takes the return value of the initializer. A failed
                            // initialization is therefore retried on the next tick.
                            if (RI_inizializzato == false)
                            {
                                RI_inizializzato = inizializza_ritmi_ideali();
                            }
                            else
                            {
                                esegui_ritmi_ideali();
                            }
                        }

                        else if (trnData[indexALL].vett_prog[1] == "TEST_PS")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                            reset_test_PI();
                            timer_nm.Enabled = false;
                            timer_step.Enabled = false;


                            // In test type 1, the fixed test brake overrides both the step brake
                            // and the live brake before the test step runs.
                            if (PS_tipo_test == 1)
                            {
                                // The new StatoFreno reaches the trainer on the next write tick,
                                // through the oldStatoFreno comparison in the device I/O section.
                                trnData[indexALL].freno = PS_freno_test;
                                StatoFreno = (short)PS_freno_test;
                            }


                            // esegui_test_PS runs on every TEST_PS tick. For test type 1, the
                            // forced brake is already in place when it runs.
                            esegui_test_PS();
                        }
                        else if (trnData[indexALL].vett_prog[1] == "GARA")
                        {
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;

                            if (gara_inizializzata == false)
                            {
                                // The GARA fields are read once, on the first tick. A null field
                                // leaves its flag at whatever value it already held. Field 4 "1"
                                // turns on gara_tastini_Nm, field 5 "W" picks its Watt variant,
                                // and field 6 is then parsed into Nm_tastini_watt_FRENO, with 0
                                // when it does not parse.
                                if (trnData[indexALL].vett_prog[4] != null)
                                {
                                    if (trnData[indexALL].vett_prog[4] == "1")
                                    {
                                        gara_tastini_Nm = true;

                                        if (trnData[indexALL].vett_prog[5] != null)
                                        {
                                            if (trnData[indexALL].vett_prog[5] == "W")
                                            {
                                                gara_tastini_Nm_WATT = true;
                                                // With Watt-mode buttons and no field 6, the tick
                                                // returns early, re-arming the timer as the end of
                                                // the tick does.
                                                if (trnData[indexALL].vett_prog[6] == null)
                                                {
                                                    // gara_inizializzata stays false, so the next tick
                                                    // tries the set-up again.
                                                    gara_inizializzata = false;
                                                    timer1.Enabled = lfTimer1;
                                                    inTimer1 = false;
                                                    return;
                                                }
                                                else
                                                    int.TryParse(trnData[indexALL].vett_prog[6], out Nm_tastini_watt_FRENO);
                                            }
                                            else
                                                gara_tastini_Nm_WATT = false;
                                        }
                                    }
                                    else
                                        gara_tastini_Nm = false;
                                }

                                // Field 7 "1" sets gara_allenamento_km. Any other non-null value
                                // clears it.
                                if (trnData[indexALL].vett_prog[7] != null)
                                {
                                    if (trnData[indexALL].vett_prog[7] == "1")
                                    {
                                        gara_allenamento_km = true;
                                    }
                                    else
                                        gara_allenamento_km = false;
                                }

                                // Field 2 is passed to inizializza_gara only after the button and
                                // km flags above are set.
                                inizializza_gara(trnData[indexALL].vett_prog[2]);

                                gara_inizializzata = true;
                            }
                            else
                            {
                                // Later ticks pass the current pendenza and the trainer's elapsed
                                // time.
                                esegui_gara(pendenza, TestEra.eradll.user.Tempo);
                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "SostWATT")
                        {
                            if (sost_watt_inizializzata == false)
                            {
                                // The first tick initializes and later ticks run.
                                // sost_watt_inizializzata is not cleared in this method.
                                inizializza_sost_watt();
                                sost_watt_inizializzata = true;
                            }
                            else
                            {
                                esegui_sost_watt();

                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "TESTJOULE")
                        {
                            if (test_joule_inizializzato == false)
                            {
                                inizializza_test_joule();
                                test_joule_inizializzato = true;
                                // The test window is opened once, together with initialization.
                                // Show returns at once, so the timer keeps ticking while the
                                // window is open.
                                FormTestJoule FTJ = new FormTestJoule(this);
                                FTJ.Show();
                            }
                            else
                            {
                                esegui_test_joule();

                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "PROJOULE")
                        {
                            if (progressione_joule_inizializzato == false)
                            {
                                inizializza_progressione_joule();
                                progressione_joule_inizializzato = true;
                                // Opened once, on the first PROJOULE tick, and not modal.
                                FormProgressioneJoule FPJ = new FormProgressioneJoule(this);
                                FPJ.Show();
                            }
                            else
                            {
                                esegui_progressione_joule();
                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "SPRINT")
                        {
                            // SPRINT has no initialization flag and runs with the elapsed time on
                            // every pedalling tick.
                            esegui_sprint(TestEra.eradll.user.Tempo);

                        }
                        else if (trnData[indexALL].vett_prog[1] == "SPRINTHIIT")
                        {
                            if (hiit_sprint_inizializzato == false)
                            {
                                // The first SPRINTHIIT tick initializes, and later ticks pass the
                                // elapsed time to esegui_sprint_hiit.
                                inizializza_sprint_hiit();
                                hiit_sprint_inizializzato = true;
                            }
                            else
                            {
                                esegui_sprint_hiit(TestEra.eradll.user.Tempo);
                            }
                        }
                        else if (trnData[indexALL].vett_prog[1] == "PPTEST")
                        {
                            // PPTEST reuses the hiit_sprint_inizializzato flag that SPRINTHIIT
                            // uses, so both program types share one initialization state.
                            if (hiit_sprint_inizializzato == false)
                            {
                                inizializza_power_peak_test();
                                hiit_sprint_inizializzato = true;
                            }
                            else
                            {
                                esegui_power_peak_test(TestEra.eradll.user.Tempo);
                            }
                        }
                        else
                        {
                            // An unknown type stops both step timers and hides the panel, so
                            // nothing from a previous step keeps running.
                            timer_step.Enabled = false;
                            timer_nm.Enabled = false;
                            panel_sost_watt.Visible = false;
                            watt_sost_bk_tempo = 0;
                            watt_sost_inc_tempo = 0;
                        }
                        // The pre-sprint gear ratio is recalculated on every pedalling tick,
                        // whatever the step type.
                        calcola_rapporto_pre_sprint();
                    }
                    else
                    {
                        // Stopping timer_step while paused means a resumed A or C step starts a
                        // full new interval. For example, a 30 s step paused at 20 s waits 30000
                        // ms again.
                        timer_step.Enabled = false;
                        // app_rpm_A starts timer_sotto_rpm once, and the flag is cleared so later
                        // paused ticks do not start it again.
                        if (app_rpm_A)
                        {
                            app_rpm_A = false;
                            timer_sotto_rpm.Enabled = true;
                        }
                        // A type A step that stops pedalling while app_rpm_AT is set triggers
                        // button6 once. The flag is then cleared so the click is not repeated.
                        if (trnData[indexALL].vett_prog[1] == "A" && app_rpm_AT)
                        {
                            // When both flags are set on a type A step, timer_sotto_rpm is started
                            // and stopped within the same tick.
                            app_rpm_AT = false;
                            timer_sotto_rpm.Enabled = false;
                            button6.PerformClick();
                        }

                        if (virtual_run == false)
                        {
                            // While paused, label3 blinks between lime and black as fBlink flips.
                            button10.Text = "II";
                            if (fBlink)
                                label3.ForeColor = Color.Lime;
                            else
                                label3.ForeColor = Color.Black;
                        }
                    }




                    // When the second version part is "01", the readout colours are not changed
                    // here.
                    if (TestEra.eradll.ver2[1] != "01")
                    {
                        // All four readouts are set to lime first. Only label1 is then changed,
                        // for the controlled-power case.
                        label1.ForeColor = Color.Lime;
                        label2.ForeColor = Color.Lime;
                        label4.ForeColor = Color.Lime;
                        label28.ForeColor = Color.Lime;



                        // Power is shown large and red when the step uses a table, is type A, or
                        // has a zero brake outside the D, G and NM types. This marks power as the
                        // value being controlled.
                        if ((trnData[indexALL].usa_tabella || trnData[indexALL].vett_prog[1] == "A") || (trnData[indexALL].freno == 0 &&
                            trnData[indexALL].vett_prog[1] != "D" && trnData[indexALL].vett_prog[1] != "G" && trnData[indexALL].vett_prog[1] != "NM"))
                        {
                            label1.ForeColor = Color.Red;
                            // A new Font is created only when the size or style differs, so a
                            // steady display allocates no fonts on each tick. Example: label28 at
                            // 20 pt gives label1 25 pt bold.
                            if (label1.Font.Size != label28.Font.Size + 5 || label1.Font.Style != FontStyle.Bold)
                                label1.Font = new Font("Microsoft Sans Serif", label28.Font.Size + 5, FontStyle.Bold);
                        }
                        else
                        {
                            label1.ForeColor = Color.Lime;
                            if (label1.Font.Size != label28.Font.Size || label1.Font.Style != FontStyle.Regular)
                                label1.Font = new Font("Microsoft Sans Serif", label28.Font.Size, FontStyle.Regular);
                        }
                        
                        // Table type 10 turns the colour back to lime but keeps the large bold
                        // font chosen above.
                        if (trnData[indexALL].tipo_tabella == 10)
                            label1.ForeColor = Color.Lime;

                    }
                }//fine fase di allenamento
                else
                {
                    // Outside training the clock and readouts are yellow. label_newton is coloured
                    // only on this path.
                    label3.ForeColor = Color.Yellow;
                    if (TestEra.eradll.ver2[1] != "01")
                    {


                        label1.ForeColor = Color.Yellow;
                        label2.ForeColor = Color.Yellow;
                        label4.ForeColor = Color.Yellow;
                        label28.ForeColor = Color.Yellow;
                        label_newton.ForeColor = Color.Yellow;
                    }
                }

                // The ReadOnly value set here can be changed later in the same tick by the family
                // 03/04 brake display and by the tenth-tick refresh.
                button14.Enabled = !fSTART;
                textBox1.ReadOnly = fSTART;


                // fmode 0 runs the training handler, and any other value runs the test handler.
                // Both receive the elapsed time read from the trainer.
                if (fmode == 0) gestALL(TestEra.eradll.user.Tempo);
                else gestTEST(TestEra.eradll.user.Tempo);

                if (fSTART)
                {
                    // During a training run, the averaging count is 2 raised to the step's mediaV.
                    // For example, mediaV 3 gives 8 samples, which shows as "Max" below. A count
                    // of 3 is left without a label.
                    if (fmode == 0) nMedie = (short)(Math.Pow(2.0, trnData[indexALL].mediaV));
                    else nMedie = nMedieG;
                }
                else
                {
                    nMedie = nMedieG;
                }

                // test.setup.nMedie is updated on every tick, whether or not label25 is refreshed.
                test.setup.nMedie = nMedie;

                // Only counts 1, 2, 4 and 8 change label25. Any other count, such as 16 from
                // mediaV 4, leaves the previous text.
                if (fWMedie)
                {
                    switch (nMedie)
                    {
                        case 1: label25.Text = "No"; break;
                        case 2: label25.Text = "Min"; break;
                        case 4: label25.Text = "Med"; break;
                        case 8: label25.Text = "Max"; break;
                        case 3: break;
                    }
                }

                // Tempo is in seconds, so 3725 gives 01:02:05. TimeSpan.Hours wraps each day, so
                // 90000 s shows 01:00:00.
                ElapsedTime = TimeSpan.FromSeconds(TestEra.eradll.user.Tempo);
                label3.Text = ElapsedTime.Hours.ToString("00") + ":" + ElapsedTime.Minutes.ToString("00") + ":" + ElapsedTime.Seconds.ToString("00");

                // button2 is dark red only while fCampiona is -1.
                if (fCampiona != -1) button2.BackColor = Color.Black;
                else button2.BackColor = Color.DarkRed;

                // When fTC is true the brake display is not refreshed. The field is then only
                // reset to white while it has focus.
                if (fTC == false)
                {
                    // Family 02 and families other than 03 and 04 show the local StatoFreno.
                    // Families 03 and 04 show the level reported by the trainer in
                    // user.StatoFreno.
                    if (TestEra.eradll.ver2[0] == "02")
                    {
                        // On firmware family "02", a brake level of 5000 or more means automatic
                        // Watt mode and is shown as "AW".
                        if (StatoFreno >= 5000)
                        {
                            textBox1.Text = ("AW");
                        }
                        else
                            textBox1.Text = StatoFreno.ToString();
                        // Negative levels fall through to white. Levels of 5000 or more show "AW"
                        // and fall in the above-21 dark red band.
                        if (StatoFreno == 0)
                        {
                            textBox1.BackColor = Color.Green;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno >= 1 && StatoFreno <= 5)
                        {
                            textBox1.BackColor = Color.Yellow;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno >= 6 && StatoFreno <= 9)
                        {
                            textBox1.BackColor = Color.Gold;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno >= 10 && StatoFreno <= 13)
                        {
                            textBox1.BackColor = Color.Orange;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno >= 14 && StatoFreno <= 17)
                        {
                            textBox1.BackColor = Color.OrangeRed;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno >= 18 && StatoFreno <= 21)
                        {
                            textBox1.BackColor = Color.Red;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno > 21)
                        {
                            textBox1.BackColor = Color.DarkRed;
                            textBox1.ForeColor = Color.White;
                        }
                        else
                        {
                            textBox1.BackColor = Color.White;
                            textBox1.ForeColor = Color.Black;
                        }
                    }
                    else if (TestEra.eradll.ver2[0] == "03" || TestEra.eradll.ver2[0] == "04")
                    {
                        // On families 03 and 04, a brake reading above 31, the local auto flag, or
                        // the device's auto flag all lock the field to "AW". A reading of 5000
                        // shows as "0", and readings are capped at a display of "30".
                        if (TestEra.eradll.user.StatoFreno > 31 || StatoFrenoAuto || TestEra.eradll.user.statoauto == 1)
                        {
                            // In AW mode the field is read-only and dark red, whatever fSTART set
                            // earlier in the tick.
                            textBox1.ReadOnly = true;
                            textBox1.Text = ("AW");
                            textBox1.BackColor = Color.DarkRed;
                            textBox1.ForeColor = Color.White;
                        }
                        else
                        {
                            textBox1.ReadOnly = false;
                            // The font is set to 36 pt only when it differs, and the family and
                            // style are kept.
                            if (textBox1.Font.Size != 36.0F)
                                textBox1.Font = new Font(textBox1.Font.FontFamily, 36.0F, textBox1.Font.Style);

                            // 5000 is shown as 0, and 31 shows as 30, since 31 is the only reading
                            // above 30 that reaches this branch.
                            if (TestEra.eradll.user.StatoFreno == 5000)
                                textBox1.Text = "0";
                            else
                            {
                                if (TestEra.eradll.user.StatoFreno > 30)
                                    textBox1.Text = "30";
                                else
                                    textBox1.Text = TestEra.eradll.user.StatoFreno.ToString();
                            }
                            // sf is the trainer reading, not the capped text, so 31 falls in the
                            // top colour band.
                            short sf = TestEra.eradll.user.StatoFreno;

                            // Boards whose third version field starts with "A" use the 25-level
                            // colour bands. Other boards spread their bands over roughly 30
                            // levels.
                            if (TestEra.eradll.ver2[2].StartsWith("A"))

                                if (sf == 0)
                                {
                                    textBox1.BackColor = Color.Green;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf >= 1 && sf <= 5)
                                {
                                    textBox1.BackColor = Color.Yellow;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf >= 6 && sf <= 9)
                                {
                                    textBox1.BackColor = Color.Gold;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf >= 10 && sf <= 13)
                                {
                                    textBox1.BackColor = Color.Orange;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf >= 14 && sf <= 17)
                                {
                                    textBox1.BackColor = Color.OrangeRed;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf >= 18 && sf <= 21)
                                {
                                    textBox1.BackColor = Color.Red;
                                    textBox1.ForeColor = Color.Black;
                                }
                                else if (sf > 21)
                                {
                                    textBox1.BackColor = Color.DarkRed;
                                    textBox1.ForeColor = Color.White;
                                }
                                else
                                {
                                    textBox1.BackColor = Color.White;
                                    textBox1.ForeColor = Color.Black;
                                }

                            else
                                if (sf == 0)
                            {
                                // Example: level 22 is red on these boards but dark red on boards
                                // whose third version part starts with "A".
                                textBox1.BackColor = Color.Green;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf >= 1 && sf <= 6)
                            {
                                textBox1.BackColor = Color.Yellow;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf >= 7 && sf <= 11)
                            {
                                textBox1.BackColor = Color.Gold;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf >= 12 && sf <= 16)
                            {
                                textBox1.BackColor = Color.Orange;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf >= 17 && sf <= 21)
                            {
                                textBox1.BackColor = Color.OrangeRed;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf >= 22 && sf <= 26)
                            {
                                textBox1.BackColor = Color.Red;
                                textBox1.ForeColor = Color.Black;
                            }
                            else if (sf > 26)
                            {
                                textBox1.BackColor = Color.DarkRed;
                                textBox1.ForeColor = Color.White;
                            }
                            else
                            {
                                textBox1.BackColor = Color.White;
                                textBox1.ForeColor = Color.Black;
                            }
                        }
                    }
                    else
                    {
                        // Other families use levels 0–6, one colour each. Levels 7–4999 show the
                        // number on white, and 5000 or more show "AW" on white.
                        if (StatoFreno >= 5000)
                        {
                            textBox1.Text = ("AW");
                        }
                        else
                        {
                            textBox1.Text = StatoFreno.ToString();
                        }
                        if (StatoFreno == 0)
                        {
                            textBox1.BackColor = Color.Green;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 1)
                        {
                            textBox1.BackColor = Color.Yellow;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 2)
                        {
                            textBox1.BackColor = Color.Gold;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 3)
                        {
                            textBox1.BackColor = Color.Orange;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 4)
                        {
                            textBox1.BackColor = Color.OrangeRed;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 5)
                        {
                            textBox1.BackColor = Color.Red;
                            textBox1.ForeColor = Color.Black;
                        }
                        else if (StatoFreno == 6)
                        {
                            textBox1.BackColor = Color.DarkRed;
                            textBox1.ForeColor = Color.White;
                        }
                        else
                        {
                            textBox1.BackColor = Color.White;
                            textBox1.ForeColor = Color.Black;
                        }
                    }
                }
                else
                {
                    // While the user is editing the brake value, the colours are not updated, so
                    // typing is not disturbed.
                    if (textBox1.Focused)
                    {
                        textBox1.BackColor = Color.White;
                        textBox1.ForeColor = Color.Black;
                    }
                }

                // The emergency list is read only when connUSB is set, whatever typeCONN is.
                if (connUSB)
                {
                    try
                    {
                        uint emergencyExtN;
                        // GetEmergencyList writes the extension word into the local variable
                        // through its address. Only the low byte is kept in emergencyExt.
                        TestEra.eradll.EmergencyList = TestEra.eradll.GetEmergencyList(TestEra.eradll.BoardHandle, &emergencyExtN);
                        TestEra.eradll.emergencyExt = emergencyExtN & 0xFF;

                        // The top bit of the emergency list means the link is lost. More than 60
                        // consecutive ticks with this bit set raise the communication error. The
                        // count is held at 60, so recovery takes a single good tick.
                        if ((TestEra.eradll.EmergencyList & 0x80000000) == 0x80000000)
                        {
                            cntAdbg++;
                            // Example: the error bit set on 61 ticks in a row takes cntA to 61,
                            // which enters the block and is clamped back to 60. cntAdbg has
                            // counted all 61 ticks.
                            if (++cntA > 60)
                            {
                                cntA = 60;
                                // cntAdbg2 counts link drops, meaning transitions out of the
                                // linked state. cntAdbg counts every tick that has the error bit
                                // set.
                                if (TestEra.eradll.fLink) cntAdbg2++;
                                TestEra.eradll.fLink = false;
                                nomeMD = "";
                                // The background alternates between red and yellow as fBlink flips
                                // every six ticks.
                                toolStripStatusLabel1.BackColor = Color.Red;
                                if (fBlink) toolStripStatusLabel1.BackColor = Color.Red;
                                else toolStripStatusLabel1.BackColor = Color.Yellow;
                                toolStripStatusLabel1.Text = "COMMUNICATION ERROR !!!";
                            }
                        }
                        else
                        {
                            // A good reading hides panel_md_non_connesso and restarts the error
                            // count at 0.
                            panel_md_non_connesso.Visible = false;
                            cntA = 0;
                            // On relinking, the firmware version is reread and ver2 and
                            // AppFeatureLevel are rebuilt. Every version check in this method
                            // depends on them.
                            if (TestEra.eradll.fLink == false)
                            {
                                // label34 shows the GetBoardLinked result, taken before
                                // SetBoardLinked is called.
                                label34.Text = TestEra.eradll.GetBoardLinked(TestEra.eradll.BoardHandle).ToString();
                                TestEra.eradll.SetBoardLinked(TestEra.eradll.BoardHandle);
                                TestEra.eradll.fLink = true;
                                // GetBoardVersion is called before GetVerSoft reads the version
                                // string.
                                TestEra.eradll.GetBoardVersion(TestEra.eradll.BoardHandle);
                                TestEra.eradll.ver = Marshal.PtrToStringAnsi(TestEra.eradll.GetVerSoft(TestEra.eradll.BoardHandle));
                                // Example: "04.01.A3" gives ver2 = {"04", "01", "A3"}. The family,
                                // second-part and board-letter checks read these three parts
                                // throughout the tick.
                                TestEra.eradll.ver2 = TestEra.eradll.ver.Split('.');
                                // The feature level comes from the first two characters of the
                                // major version. For example, "04" gives 4. A major part shorter
                                // than two characters throws, and the surrounding catch swallows
                                // the exception.
                                Int32.TryParse(TestEra.eradll.ver2[0].Substring(0, 2), out TestEra.eradll.AppFeatureLevel);

                                // The background goes back from the error colours to the normal
                                // control colour.
                                toolStripStatusLabel1.BackColor = SystemColors.ControlLight;
                                toolStripStatusLabel1.Text = Marshal.PtrToStringAnsi(TestEra.eradll.GetLinkParam(TestEra.eradll.BoardHandle));
                                toolStripStatusLabel1.Text = " " + serialPort1.BaudRate + " " + serialPort1.DataBits + "N1 ";
                                // Examples: family 03 on a non-A board keeps 28 and 6000 but
                                // resets 40 to 5. Family 04, like every family other than 02 and
                                // 03, uses the 0–6 range, so 10 becomes 5.
                                if (TestEra.eradll.ver2[0] == "02")
                                {
                                    // An out-of-range stored brake is reset to level 5 for the
                                    // family's manual range. Values from 5000 to 7000 are kept,
                                    // because they encode automatic modes.
                                    if ((StatoFreno < 0 || StatoFreno > 25) && (StatoFreno < 5000 || StatoFreno > 7000))
                                    {
                                        StatoFreno = 5;
                                    }
                                }
                                else

                                    if (TestEra.eradll.ver2[0] == "03")
                                {
                                    if (TestEra.eradll.ver2[2].StartsWith("A"))
                                    {
                                        if ((StatoFreno < 0 || StatoFreno > 25) && (StatoFreno < 5000 || StatoFreno > 7000))
                                        {
                                            StatoFreno = 5;
                                        }
                                    }
                                    else
                                    {
                                        if ((StatoFreno < 0 || StatoFreno > 30) && (StatoFreno < 5000 || StatoFreno > 7000))
                                        {
                                            StatoFreno = 5;
                                        }
                                    }
                                }
                                else
                                {
                                    if ((StatoFreno < 0 || StatoFreno > 6) && (StatoFreno < 5000 || StatoFreno > 7000))
                                    {
                                        StatoFreno = 5;
                                    }
                                }
                                // timerBTA is enabled only on a relink.
                                timerBTA.Enabled = true;
                            }
                        }

                    }
                    catch { }
                }

                // The title is rebuilt on every tick, so it shows a new firmware version after a
                // relink.
                this.Text = "MAGNETIC DAYS - Produced by QUARIRIX - Software ver: " + TestEra.eradll.verSoft + " - Firmware ver." + TestEra.eradll.ver;

                // The displayed step number is 1-based and is capped at the total.
                stepNOW = indexALL + 1;
                // Example: indexALL 9 with 10 steps shows 10. If indexALL goes beyond the last
                // step, the label stays at 10.
                if (stepNOW > stepTOT) stepNOW = stepTOT;
                label30.Text = stepNOW.ToString();
                label18.Text = stepTOT.ToString();

                // The two mode buttons swap black and white to mark whether fmode is 1 or 0.
                if (fmode == 1)
                {
                    button11.ForeColor = Color.Black;
                    button11.BackColor = Color.White;
                    button5.ForeColor = Color.White;
                    button5.BackColor = Color.Black;
                }
                else
                {
                    button5.ForeColor = Color.Black;
                    button5.BackColor = Color.White;
                    button11.ForeColor = Color.White;
                    button11.BackColor = Color.Black;
                }

                // player takes its numbers from the display strings, and any string that does not
                // parse gives 0. HR comes from label4, which changes only on the tenth-tick
                // refresh.
                if (!Int32.TryParse(label1Potenza, out player.Watt))
                    player.Watt = 0;
                if (!Int32.TryParse(label2Cadenza, out player.RPM))
                    player.RPM = 0;
                if (!float.TryParse(label3Velocita, out player.Kmh))
                    player.Kmh = 0;
                if (!Int32.TryParse(label4.Text, out player.HR))
                    player.HR = 0;

                // Values are refreshed every tenth tick.
                if (++contaT1 > 9)
                {
                    if (fSTART)
                    {
                        short powerPRF;
                        // A label that does not parse counts as 0. For example, an empty label10
                        // against a 150 W message differs by 150, so the message is shown.
                        if (!short.TryParse(label10.Text, out powerPRF))
                        { powerPRF = 0; }
                        short powerMSG;
                        if (!short.TryParse(label1Potenza, out powerMSG))
                        { powerMSG = 0; }

                        // The profile value from label10 is shown while the device message agrees
                        // with it to within 2 W. During a test panel, the test value wins within 4
                        // W, or within 2 W on the second path.
                        if (Math.Abs(powerMSG - powerPRF) > 2) //se messaggio e' molto diverso dalla memoria prf
                        {
                            if (panel_PI.Visible) //PRF_TEST
                            {
                                short powerTEST;
                                if (!short.TryParse(label_PI_watt.Text, out powerTEST))
                                { powerTEST = 0; }

                                // Example: a 203 W message and a 200 W profile differ by 3, so the
                                // test value is checked. A test value of 205 W is within 4 and is
                                // shown, while 210 W is not, so the message is shown.
                                if (Math.Abs(powerMSG - powerTEST) > 4)
                                { label1.Text = label1Potenza; }//visualizza il messaggio
                                else
                                { label1.Text = label_PI_watt.Text; }//visualizza test
                            }
                            else
                            { label1.Text = label1Potenza; }//visualizza il messaggio
                        }
                        else
                        {
                            // Within 2 W the profile value is shown, unless the test panel is
                            // visible, where the 2 W check against the test value decides instead.
                            label1.Text = label10.Text;
                            if (panel_PI.Visible) //PRF_TEST
                            {
                                short powerTEST;
                                if (!short.TryParse(label_PI_watt.Text, out powerTEST))
                                { powerTEST = 0; }

                                if (Math.Abs(powerMSG - powerTEST) > 2)
                                { label1.Text = label1Potenza; }
                                else
                                { label1.Text = label_PI_watt.Text; }
                            }
                        }
                    }
                    else
                        label1.Text = label1Potenza;

                    // Cadence is shown as received, with no comparison.
                    label2.Text = label2Cadenza;

                    float p, c;
                    if (!float.TryParse(label1Potenza, out p))
                    { p = 0; }
                    if (!float.TryParse(label2Cadenza, out c))
                    { c = 0; }

                    if (c > 0)
                    {
                        // Torque is computed as 60·P / (2π·rpm). For example, 200 W at 90 rpm
                        // gives about 21.221 N·m. At zero cadence it is shown as "0" to avoid
                        // dividing by zero.
                        label52.Text = ((60 * p) / (6.28318530f * c)).ToString("####0.000");
                    }
                    else label52.Text = "0";

                    // When the second version part is "01", label28 shows speed. Otherwise it
                    // shows the torque just computed.
                    if (TestEra.eradll.ver2[1] == "01")
                    {
                        label28.Text = label3Velocita;
                    }
                    else
                    {
                        label28.Text = label52.Text;
                    }
                    // contaT1 restarts inside the refresh, so the block runs on the 10th, 20th,
                    // 30th tick and so on.
                    contaT1 = 0;

                    // HR source: when tipoW is 0, typeHR decides, with 0 meaning
                    // inANTLibrary.HRClass channel 0, 2 meaning the serial port and anything else
                    // the trainer. Any other tipoW uses the trainer value.
                    if (tipoW == 0)
                    {
                        if (typeHR == 0)
                        {
                            // The channel assignment is copied from inANTLibrary.HRClass on each
                            // refresh.
                            ChAssigned[0] = inANTLibrary.HRClass.ChAssigned[0];

                            if (ChAssigned[0])
                            {
                                pictureBox4.Visible = false;
                                pictureBox7.Visible = true;
                                label22.Visible = true;
                                label22.Text = inANTLibrary.HRClass.ulSerialNumber[0].ToString();
                                // Serial number and heart rate are both taken from channel 0.
                                hr = inANTLibrary.HRClass.GetHeartRate(0, 50);
                            }
                            else
                            {
                                pictureBox4.Visible = true;
                                pictureBox7.Visible = false;
                                label22.Visible = false;
                                label22.Text = "-";
                                hr = 0;
                            }
                        }
                        else if (typeHR == 2)
                        {
                            // errC counts refreshes where the HR icon is shown and hr is 0, and it
                            // resets when the icon is hidden.
                            if (pictureBox7.Visible)
                            {
                                if (hr == 0)
                                    errC++;
                            }
                            else
                                errC = 0;

                            // After more than 60 refreshes with the HR icon shown and no beat, the
                            // HR serial port is closed. Beyond closing the port, this block does
                            // nothing further here.
                            if (errC > 60)
                            {
                                // Once the port is closed, the icon check below hides pictureBox7,
                                // so the next refresh resets errC to 0.
                                serialPort2.Close();
                            }

                            if (trySP > 0)
                            {
                                label21.Visible = true;
                                // trySP counts reconnect attempts, and the label shows how many of
                                // 6 remain.
                                label21.Text = (6 - trySP).ToString();
                            }
                            else
                                label21.Visible = false;

                            // With the serial source, the icon shows whether serialPort2 is open,
                            // not whether a reading arrived.
                            if (serialPort2.IsOpen)
                            {
                                pictureBox4.Visible = false;
                                pictureBox7.Visible = true;
                            }
                            else
                            {
                                pictureBox4.Visible = true;
                                pictureBox7.Visible = false;
                            }
                        }
                        else
                        {
                            // The trainer value is cast to int before the 0–240 check.
                            hr = (int)TestEra.eradll.user.hr;

                            // Heart rate values outside 0–240 are treated as no reading.
                            if ((hr < 0) || (hr > 240))
                                hr = 0;

                            if (hr > 0)
                            {
                                pictureBox4.Visible = false;
                                pictureBox7.Visible = true;
                            }
                            else
                            {
                                pictureBox4.Visible = true;
                                pictureBox7.Visible = false;
                            }
                        }
                        // For typeHR 2, hr is not assigned in this method, so the label shows its
                        // current value.
                        label4.Text = hr.ToString();

                    }
                    else
                    {
                        // A non-zero tipoW always uses the trainer's hr, with the same 0–240
                        // check.
                        hr = (int)TestEra.eradll.user.hr;

                        if ((hr < 0) || (hr > 240))
                            hr = 0;

                        if (hr > 0)
                        {
                            pictureBox4.Visible = false;
                            pictureBox7.Visible = true;
                        }
                        else
                        {
                            pictureBox4.Visible = true;
                            pictureBox7.Visible = false;
                        }

                        label4.Text = hr.ToString();
                    }

                    if (fSTART)
                        textBox1.ReadOnly = true;
                    else
                        textBox1.ReadOnly = false;

                }

                // The button check runs on every tick: CheckTastini for family 04 and
                // CheckTastini03 for all other families.
                if (TestEra.eradll.ver2[0] == "04")
                {
                    CheckTastini();
                }
                else
                {
                    CheckTastini03();
                }

                // Re-arms the timer only as far as lfTimer1 allows, so other code can stop the
                // cycle by clearing that flag. This does not depend on the timer being stopped at
                // this exact moment.
                timer1.Enabled = lfTimer1;
                inTimer1 = false;
            }

        }
    }
}
