/*
 * Handles the trainer's front-panel keys, periodic motor and brake diagnostic logging, the
 * reference watt/rpm/torque labels, the heart-rate stop check and virtual run on/off for Form1.
 * Two timers build a status string and pass it to log_file2, but only when ver2[0] is "04" and
 * speed is above 2. CheckTastini and CheckTastini03 first make sure the device is in work mode 3,
 * then debounce each key code and forward it as a click on button3 or button4. Both methods share
 * the counters and the tasti_premuti latch. A heart-rate stop clears fSTART and sets the brake on,
 * so later log lines show free pedalling.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Management;
using Microsoft.VisualBasic;
using inANTLibrary;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;


namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        private void timer3_Tick(object sender, EventArgs e)
        {
            string status = string.Empty;
            // Logging happens only for version "04" with speed above 2; in every other case status
            // stays empty and nothing is written.
            if (TestEra.eradll.ver2[0] == "04")
            {
                if (TestEra.eradll.user.Velocita > 2)
                {
                    // fSTART only picks the state heading (training or free pedalling); the rest
                    // of the line is the same in both branches.
                    if (fSTART)
                        status = "STATO : IN ALLENAMENTO  - DATI MOTORE - Pos. Comandata : " + TestEra.eradll.user.motore.ToString() +
                             " Pos. Reale : " + TrainerProtocol.user.MotPos.ToString() +
                             " Temp : " + TrainerProtocol.user.MotTemp.ToString() + " C°  Volt : " + ((float)(TrainerProtocol.user.MotVolt / 10)).ToString("0.00") + " V" +
                             "  - DATI NOW - StatoFreno : " + TestEra.eradll.user.StatoFreno.ToString() +
                             " Velocita : " + TestEra.eradll.user.Velocita.ToString() +
                             " Watt : " + label1.Text + "   tss1 : " + toolStripStatusLabel1.Text +
                             " tss2 : " + toolStripStatusLabel2.Text + " tss8 : " + toolStripStatusLabel8.Text +
                             " tss3 : " + toolStripStatusLabel3.Text + " tss4 : " + toolStripStatusLabel4.Text +
                             " tss5 : " + toolStripStatusLabel5.Text + " tss6 : " + toolStripStatusLabel6.Text + "\n\n\n";
                    else
                        status = "STATO : PEDALATA LIBERA  - DATI MOTORE - Pos. Comandata : " + TestEra.eradll.user.motore.ToString() +
                             " Pos. Reale : " + TrainerProtocol.user.MotPos.ToString() +
                             " Temp : " + TrainerProtocol.user.MotTemp.ToString() + " C°  Volt : " + ((float)(TrainerProtocol.user.MotVolt / 10)).ToString("0.00") + " V" +
                             " - DATI NOW - StatoFreno : " + TestEra.eradll.user.StatoFreno.ToString() +
                             " Velocita : " + TestEra.eradll.user.Velocita.ToString() +
                             " Watt : " + label1.Text + "   tss1 : " + toolStripStatusLabel1.Text +
                             " tss2 : " + toolStripStatusLabel2.Text + " tss8 : " + toolStripStatusLabel8.Text +
                             " tss3 : " + toolStripStatusLabel3.Text + " tss4 : " + toolStripStatusLabel4.Text +
                             " tss5 : " + toolStripStatusLabel5.Text + " tss6 : " + toolStripStatusLabel6.Text + "\n\n\n";
                    // Each tick writes one line: motor data, brake state, speed, the watt label
                    // and the status-bar texts, separated by blank lines.
                    log_file2(status);
                }
            }
        }

        private void timer_tastini_Tick(object sender, EventArgs e)
        {
        }

        private unsafe void CheckTastini()
        {
            tss_valore_tastini.Text = TrainerProtocol.user.KeyPressed.ToString();
            // WorkMode becomes an 8-digit binary string and its last four characters are compared.
            // For example 35 gives "00100011", so "0011" matches and key handling runs; 5 gives
            // "0101", so work mode 3 is requested instead.
            string estesa = Convert.ToString(TrainerProtocol.user.WorkMode, 2).PadLeft(8, '0');
            string lH = estesa.Substring(4);
            if (lH != "0011")
            {
                // Pinning USER_TX_KEY keeps the buffer at a fixed address while sendWorkMode uses
                // the pointer; no key is handled on this tick.
                fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                {
                    TrainerProtocol.sendWorkMode(_p, 3);
                }
            }
            else
            {
                // Debounce: each call that sees key 1 with no press latched adds one to counter1,
                // and the press acts only when the counter reaches sensibilita_tastini. With a
                // value of 3, the first two calls return early and the third one acts.
                if (TrainerProtocol.user.KeyPressed == 1 && !tasti_premuti)
                {
                    counter1++;
                    if (counter1 < sensibilita_tastini)
                        return;
                    counter1 = 0;
                    // Setting the latch means later reports of the same key only send a reset,
                    // with no second click, until KeyPressed reads 0.
                    tasti_premuti = true;
                    last_tasto = true;
                    tssTastini.Text = "Premuto : +";
                    // The "+" key runs button3's click handler exactly as a mouse click on it
                    // would.
                    button3.PerformClick();
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        // Sending the reset asks the device to clear its key code once the press
                        // has been consumed.
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TrainerProtocol.user.KeyPressed == 2 && !tasti_premuti)
                {
                    counter2++;
                    if (counter2 < sensibilita_tastini)
                        return;
                    counter2 = 0;
                    tssTastini.Text = "Premuto : -";
                    tasti_premuti = true;
                    last_tasto = true;
                    button4.PerformClick();
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TrainerProtocol.user.KeyPressed == 3 && !tasti_premuti)
                {
                    // Both keys together (code 3) latch and send a reset but click no button.
                    counter3++;
                    if (counter3 < sensibilita_tastini)
                        return;
                    counter3 = 0;
                    tssTastini.Text = "Premuto : + -";
                    tasti_premuti = true;
                    last_tasto = true;
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TrainerProtocol.user.KeyPressed == 1 && tasti_premuti)
                {
                    // While latched, repeat reports of key 1 or 2 only send another reset; no
                    // branch handles code 3 while latched, so nothing happens.
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TrainerProtocol.user.KeyPressed == 2 && tasti_premuti)
                {
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TrainerProtocol.user.KeyPressed == 0 && tasti_premuti)
                {
                    // Only code 0 (key released) clears the latch and allows the next press.
                    tssTastini.Text = "Premuto : no";
                    tasti_premuti = false;
                }
            }
        }

        private unsafe void CheckTastini03()
        {
            // Same logic as CheckTastini, but it reads TestEra.eradll.user and shows the raw
            // WorkMode and KeyPressed values. It uses the same counters and latch, so running both
            // methods would share debounce progress.
            tssTastini.Text = "WorkMode " + TestEra.eradll.user.WorkMode.ToString() + " KeyPressed " + TestEra.eradll.user.KeyPressed.ToString();
            string estesa = Convert.ToString((int)TestEra.eradll.user.WorkMode, 2).PadLeft(8, '0');
            string lH = estesa.Substring(4);
            if (lH != "0011")
            {
                fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                {
                    TrainerProtocol.sendWorkMode(_p, 3);
                }
            }
            else
            {
                if (TestEra.eradll.user.KeyPressed == 1 && !tasti_premuti)
                {
                    counter1++;
                    if (counter1 < sensibilita_tastini)
                        return;
                    counter1 = 0;
                    tasti_premuti = true;
                    last_tasto = true;
                    button3.PerformClick();
                    //Invio del pacchetto di Reset per Key pressed alla MD3G
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TestEra.eradll.user.KeyPressed == 2 && !tasti_premuti)
                {
                    counter2++;
                    if (counter2 < sensibilita_tastini)
                        return;
                    counter2 = 0;
                    tasti_premuti = true;
                    last_tasto = true;
                    button4.PerformClick();
                    //Invio del pacchetto di Reset per Key pressed alla MD3G
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TestEra.eradll.user.KeyPressed == 3 && !tasti_premuti)
                {
                    counter3++;
                    if (counter3 < sensibilita_tastini)
                        return;
                    counter3 = 0;
                    tasti_premuti = true;
                    last_tasto = true;
                    //Invio del pacchetto di Reset per Key pressed alla MD3G
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TestEra.eradll.user.KeyPressed == 1 && tasti_premuti)
                {
                    //Invio del pacchetto di Reset per Key pressed alla MD3G
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TestEra.eradll.user.KeyPressed == 2 && tasti_premuti)
                {
                    //Invio del pacchetto di Reset per Key pressed alla MD3G
                    fixed (byte* _p = &TestEra.eradll.USER_TX_KEY[0])
                    {
                        TrainerProtocol.sendResetKeyPressed(_p);
                    }
                }
                else if (TestEra.eradll.user.KeyPressed == 0 && tasti_premuti)
                {
                    tasti_premuti = false;
                }
            }
        }

        private void tssTastini_Click(object sender, EventArgs e)
        {

        }

        private void timer4_Tick(object sender, EventArgs e)
        {
            string status = string.Empty;
            if (TestEra.eradll.ver2[0] == "04")
            {
                if (TestEra.eradll.user.Velocita > 2)
                {
                    // Unlike timer3, the commanded position here comes from
                    // TrainerProtocol.user.Motore. The flywheel temperature is divided by ten and
                    // shown with one decimal, and oldStatoFreno, statoauto and power are added.
                    status = "DATI MOTORE - Pos. Comandata : " + TrainerProtocol.user.Motore.ToString() +
                                   " Pos. Reale : " + TrainerProtocol.user.MotPos.ToString() +
                                   " Temp : " + TrainerProtocol.user.MotTemp.ToString() + " C°  Volt : " + ((float)(TrainerProtocol.user.MotVolt / 10)).ToString("0.00") + " V" + "   Temp. Volano : " + (TestEra.eradll.user.temperatura / 10f).ToString("#0.0") +
                           "\nDATI NOW - :  oldStatoFreno : " + oldStatoFreno.ToString() + " modoFreno : " + TrainerProtocol.user.statoauto.ToString() + " StatoFreno : " + TestEra.eradll.user.StatoFreno.ToString() +
                                   " Velocita : " + TestEra.eradll.user.Velocita.ToString() +
                                   " Potenza : " + TestEra.eradll.user.Potenza.ToString() + "\n\n";
                    // Written only under the same version and speed conditions as timer3.
                    log_file2(status);

                }
            }
        }

        private void label24_Click(object sender, EventArgs e)
        {
        }

        private void set_rif_labels(string watt, string rpm)
        {
            // Torque stays 0 unless both strings parse to positive integers; the watt and rpm
            // labels still show the raw strings either way.
            float nm = 0;

            int w, r;
            int.TryParse(watt, out w);
            int.TryParse(rpm, out r);
            if (w > 0 && r > 0)
                nm = (w * 60) / (r * 2 * (float)Math.PI);
            lb_watt_rif.Text = watt;
            lb_rpm_rif.Text = rpm;
            lb_nm_rif.Text = nm.ToString("0.0");
        }
        private void set_rif_labels(int watt, int rpm)
        {

            // This overload leaves lb_nm_rif showing its previous value.
            lb_watt_rif.Text = watt.ToString();
            lb_rpm_rif.Text = rpm.ToString();
        }
        private void set_rif_labels(int watt, int rpm, float nm)
        {

            // Torque is taken as given, with no check that it matches watt and rpm.
            lb_watt_rif.Text = watt.ToString();
            lb_rpm_rif.Text = rpm.ToString();
            lb_nm_rif.Text = nm.ToString("0.0");
        }

        private void PictureBox6_Click(object sender, EventArgs e)
        {

        }

        private void ricalcola_per_soglia_cuore(int watt, int rpm, float percentuale_ricalcolo)
        {

            // Lowers the watts by the given percentage, truncated to int. For example, 200 W with
            // 10 gives 200 - (int)(2.0*10) = 180.
            int W_ricalc = watt - (int)((watt / 100.0f) * percentuale_ricalcolo);
            // Torque is recomputed from the reduced watts and the unchanged rpm. With 180 W at 90
            // rpm: 10800/565.49 ≈ 19.10.
            float Nm_ricalc = (W_ricalc * 60) / (rpm * 2 * (float)Math.PI);


            // MS_calcola receives the reduced watts, the original rpm and the new torque.
            MS_calcola(W_ricalc, rpm, Nm_ricalc);
        }

        private void stop_for_heart_value(bool stop)
        {
            // A false argument leaves the run and brake state untouched.
            if (!stop)
                return;
            {
                // Clearing fSTART ends training, so timer3 then logs "PEDALATA LIBERA".
                fSTART = false;
                if (TestEra.eradll.ver2[0] == "04")
                {
                    // On version "04", modoFreno2 is also reset to 0; the brake is set on in both
                    // branches.
                    modoFreno2 = 0;
                    StatoFreno = (short)FRENO.ON;
                }
                else
                {
                    StatoFreno = (short)FRENO.ON;
                }
            }
        }
       private unsafe void Tss_info_Click(object sender, EventArgs e)
        {
            fixed (byte * _p = &TestEra.eradll.USER_SENSORI_TX[0])
            {
                // fService has to be set before the sends so that the MEM_DAT and MEM_RUN packets
                // built from USER_SENSORI_TX carry SetAvanzate.
                TrainerProtocol.setMEMRUN.fService= (byte)FSERVICE.SetAvanzate;
                TrainerProtocol.send_MEM_DAT(_p);
                // MEM_DAT is sent first, then MEM_RUN.
                TrainerProtocol.send_MEM_RUN(_p);
            }
        }

        void controlla_cuore(hr_control controllo, int valore_reale, tipo_step tipostep, uint tick)
        {
            if (!controllo.Enabled)
                return;
            // Readings below 10 or above 250 are ignored, as is any heart control that is not
            // enabled.
            if (valore_reale < 10 || valore_reale > 250)
                return;
            // The action comes from the controllo_cuore field's Tipo_controllo (0 means STOP),
            // while the threshold comes from the controllo argument.
            tipo_azione_controllo_cuore azione = (controllo_cuore.Tipo_controllo == 0) ? tipo_azione_controllo_cuore.STOP : tipo_azione_controllo_cuore.RICALCOLA;

            bool stop = false;

            switch (azione)
            {
                case Form1.tipo_azione_controllo_cuore.STOP:
                    // Example: with a reading of 180 and a threshold of 170, the run is stopped;
                    // at 160 it continues.
                    if (valore_reale >= controllo.Soglia_cuore)
                        stop = true;
                    break;

                case Form1.tipo_azione_controllo_cuore.RICALCOLA:
                    // In RICALCOLA mode the heart value is not compared. The listed step types
                    // continue unchanged, and any other step type stops.
                    switch (tipostep)
                    {
                        case tipo_step.AUTO:
                        case tipo_step.AUTO_Nm:

                        case tipo_step.PROG_RPM:
                        case tipo_step.PROG_W:
                        case tipo_step.PROG_Nm:
                        case tipo_step.Prog_Joule:
                            break;
                        default:
                            stop = true;
                            break;

                    }

                    break;
            }

            // Applies the decision; stop_for_heart_value does nothing when stop is false.
            stop_for_heart_value(stop);
            return;
        }

        private unsafe void VirtualRunStart()
        {
            // The flag is set before the virtual-run ON packet is sent through the pinned USER_TX
            // buffer.
            virtual_run = true;
            
            fixed (byte* _p = &TestEra.eradll.USER_TX[0])
            {
                TrainerProtocol.sendfRunVirtON(_p);
            }
        }

        private unsafe void VirtualRunStop()
        {
            // Clears the flag, then sends the matching OFF packet on the same buffer.
            virtual_run = false;
            fixed (byte* _p = &TestEra.eradll.USER_TX[0])
            {
                TrainerProtocol.sendfRunVirtOFF(_p);
            }
        }
        void BloccaRullo()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Container components are released only on explicit disposal, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
