/*
 * Drives the steps of a training program from WinForms timer ticks and from per-second step
 * methods. The current step is trnData[indexALL], and its type is chosen by vett_prog[1]. Each
 * step method and timer changes the step's watt, rpm or torque target and sends a brake command
 * through StatoFreno. When eradll.ver2[0] is "04" it also sets modoFreno2; otherwise a wattage is
 * sent with 5000 added. salta_avanti and salta_indietro move indexALL and recompute offsetT and
 * appT so the step clock lines up with the new step, and the end of the row list resets the
 * display. The same class also writes semicolon-separated log files and stores and reloads grid
 * contents in a small binary format.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;
using TestEra;
using System.Net.NetworkInformation;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.Runtime.InteropServices;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a constant-watt step. It counts its own seconds, shows the elapsed time on a panel
        /// laid over groupBox1, and calls salta_avanti once the count reaches the step's tempo.
        /// </summary>
        void esegui_sost_watt()
        {

            // The counter goes up by one each time eradll.user.Tempo moves past the last value
            // seen, however large the jump. If the method is called several times within the same
            // Tempo value, that time is counted only once.
            if (eradll.user.Tempo > watt_sost_bk_tempo)
            {
                watt_sost_bk_tempo = TestEra.eradll.user.Tempo;
                watt_sost_inc_tempo++;
            }

            // For example, a count of 75 is shown as 00:01:15.
            TimeSpan t = TimeSpan.FromSeconds(watt_sost_inc_tempo);
            string temposost = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                        t.Hours,
                                        t.Minutes,
                                        t.Seconds,
                                        t.Milliseconds);
            // The panel is resized to groupBox1 minus a 10-pixel margin on each side and brought
            // to the front, so it covers the normal step display while the step runs.
            panel_sost_watt.Visible = true;
            panel_sost_watt.Location = new Point(groupBox1.Location.X + 10,groupBox1.Location.Y + 20);
            panel_sost_watt.Width = groupBox1.Width - 20;
            panel_sost_watt.Height = groupBox1.Height - 20;

            panel_sost_watt.BringToFront();            
            groupBox1.SendToBack();

            // label_timer_avanti is placed 10 pixels under the time label and copies its text from
            // label9. label_sost_watt and label_test_sost are then stacked below it, so these
            // assignments depend on the labels above them already being positioned.
            label_timer_avanti.Location = new Point(label_sost_tempo.Location.X, label_sost_tempo.Location.Y + label_sost_tempo.Height + 10);
            label_timer_avanti.Text = label9.Text;
            label_timer_avanti.Height = label_sost_watt.Height;
            label_timer_avanti.Width = label_sost_watt.Width;
            label_timer_avanti.Visible = true;
            label_timer_avanti.Font = label_sost_tempo.Font;
            label_timer_avanti.TextAlign = label_sost_tempo.TextAlign;
            label_sost_tempo.Font = label9.Font;

            label_sost_watt.Location = new Point(label_timer_avanti.Location.X, label_timer_avanti.Location.Y + label_timer_avanti.Height);

            label_test_sost.Location = new Point(label_PI_rpm.Location.X, label_PI_rpm.Location.Y + 100);
            label_test_sost.Width = label_PI_rpm.Width;

            label_sost_watt.Font = label_sost_tempo.Font;
            label_sost_tempo.Text = temposost;
            label_sost_tempo.Width = panel_sost_watt.Width;
            label_test_sost.Width = panel_sost_watt.Width;
            label_test_sost.Location = new Point(label_sost_watt.Location.X, label_sost_watt.Location.Y + label_sost_watt.Height + 10);

            label_sost_watt.Text = "Scegli i \n tuoi watt";
            label_sost_watt.Width = panel_sost_watt.Width;
            label_sost_watt.Height = label_sost_tempo.Height * 3;
            label_sost_watt.TextAlign = ContentAlignment.TopCenter;

            label_sost_tempo.ForeColor = System.Drawing.Color.Lime;
            label_timer_avanti.ForeColor = System.Drawing.Color.Red;

            //--## salva tipo step nei report
            trnData[indexALL].tipo_step = "SOSTWATT;" + indexALL.ToString();


            // When the step ends, both counters are cleared before jumping ahead, so the next
            // constant-watt step starts counting from zero. For example, with tempo 60 the jump
            // happens on the 60th counted second.
            if (watt_sost_inc_tempo >= (uint)trnData[indexALL].tempo)
            {
                watt_sost_bk_tempo = 0;
                watt_sost_inc_tempo = 0;                
                salta_avanti(eradll.user.Tempo);               
            }

        }

        /// <summary>
        /// Finds a speed by stepping velocity up by precisione until the modelled power reaches the
        /// input power divided by 0.8. H is divided by 100 before use, and P multiplies the slope
        /// and rolling terms. The result is the first grid value that meets the goal, in m/s, or in
        /// km/h when Kmh is set.
        /// </summary>
        private float CalcolaVelocita(int potenza, int H, int P, float precisione, bool Kmh)
        {
            float C = 0.01f, F = 0.021f, g = 9.81f;
            float h = ((float)H) / 100;
            // For example, potenza 80 gives goal 100. With H 0, P 100 and precisione 1, the value
            // is 74 at velocity 5 and 103 at velocity 6, so the method returns 6, or 21.6 when Kmh
            // is set. A potenza of 0 gives goal 0, so the loop never runs and the result is 0.
            int goal = (int)(potenza / .8f);
            float velocity = 0;
            int value = 0;

            while (value < goal)
            {
                velocity += precisione;
                value = (int)((P * (h + C) + F * velocity * velocity) * velocity * g);
            }

            if (Kmh) return velocity * 3.6f; else return velocity;
        }


        /// <summary>
        /// Solves the same kind of power balance in closed form. It treats Cr·v³ + P_in·v² +
        /// P_fin·v + Cd = 0 as a cubic and applies Cardano's formula to the depressed cubic with
        /// coefficients p and q.
        /// </summary>
        private float CalcolaVelocitaCardano3(int potenza, int H, int P, bool Kmh)
        {
            float eta = 0.8f;
            float h = (float)H / 100;
            float velocita = 0;
            int value = (int)(potenza / eta);
            // alfa is the sine of the slope angle whose tangent is H/100.
            float alfa = (float)Math.Sin(Math.Atan(h));
            float Cr = .020f;

            float P_in = 0.0f;
            float P_fin = P * (alfa + 0.002f);
            // Cd is the negated input power, after the 0.8 efficiency, divided by g, so it is the
            // constant term that the speed polynomial must cancel.
            float Cd = -1 * (value / 9.81f);

            // These are the standard depressed-cubic coefficients. Because P_in is 0, p reduces to
            // P_fin/Cr and q reduces to Cd/Cr. With non-negative P and H, p is at least zero, so
            // Delta is non-negative and its square root is real.
            float p = ((3 * Cr * P_fin) - (P_in * P_in)) / 3 / Cr / Cr;
            float q = ((2 * P_in * P_in * P_in) - (9 * Cr * P_in * P_fin) + (27 * Cr * Cr * Cd)) / 27 / Cr / Cr / Cr;

            double Delta = Math.Pow(p / 3, 3) + Math.Pow(q / 2, 2);
            double oneThird = 0.33333333333333333f, x = Math.Pow(-1 * q / 2 + (float)Math.Sqrt(Delta), oneThird);
            // Math.Pow returns NaN for a negative base with a fractional exponent. The second cube
            // root is therefore taken of the absolute value of (-q/2 - sqrt(Delta)), and the sign
            // is put back afterwards.
            float def = -1 * q / 2, asqrt = (float)Math.Sqrt(Delta);
            float apr = def - asqrt; if (def - asqrt < 0) apr = -1 * (def - asqrt);
            double valo = Math.Pow(apr, oneThird); if (def - asqrt < 0) valo = -1 * valo;
            // With potenza 0, q is 0, so the two cube roots are equal and opposite and the speed
            // comes out as 0.
            velocita = (float)(x + valo);

            if (Kmh) return velocita * 3.6f; else return velocita;
        }
        /// <summary>
        /// Holds the recovery brake load of the PI test, starts the recovery clock on the first
        /// call, and ends the test when the recovery time has passed. It also records the sample
        /// count at which heart rate first drops below the recovery threshold.
        /// </summary>
        void esegui_recupero_PI()
        {
            switch (PI_tipo_recupero)
            {
                // Type 0 sets the brake as a percentage of the player's peak watts; for example,
                // piccoWatt 400 and PI_freno_recupero 25 give 100.
                case 0:
                    //freno %

                    int valore_freno_r = (int)((float)player.piccoWatt / 100 * PI_freno_recupero);

                    // On "04" the raw value is sent with modoFreno2 0. On other values of
                    // eradll.ver2[0], 5000 is added, the same offset this file uses when it sends
                    // a wattage.
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = (short)valore_freno_r;
                    }
                    else
                    {
                        StatoFreno = (short)(5000 + valore_freno_r);
                    }

                    break;
                // Type 1 passes PI_freno_recupero unchanged on both firmware branches. Any other
                // PI_tipo_recupero leaves the brake as it was.
                case 1:
                    // freno manuale
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = (short)PI_freno_recupero;
                    }
                    else
                    {
                        StatoFreno = (short)PI_freno_recupero;
                    }
                    break;
            }

            // The flag makes this block run once per recovery, so the start time and kk_ini_rec
            // keep their first values. kk_ini_rec is taken from countA only while it is still
            // below 1.
            if (!PI_backup_eradll)
            {
                PI_backup_eradll = true;
                PI_backup_eradll_tempo_recupero = eradll.user.Tempo;
                if (kk_ini_rec < 1) kk_ini_rec = countA;
            }

            // Once Tempo passes the recorded start plus PI_tempo_recupero, the test is reset,
            // marked as done, and its chart is closed.
            if (eradll.user.Tempo > PI_backup_eradll_tempo_recupero + PI_tempo_recupero)
            {
                reset_test_PI();
                test_fatto = true;
                chiudi_grafico();
            }

            // The threshold is a percentage of peak heart rate; for example, piccoHR 180 at 60
            // percent gives 108. Only the first crossing is stored, because mem_kk_rec stays at 1
            // or more after that.
            if (player.HR < (int)((float)player.piccoHR / 100 * PI_soglia_recupero))
            {
                if (mem_kk_rec < 1)
                {
                    mem_kk_rec = (int)countA;
                    initialHeartRate = (int)((float)player.piccoHR / 100 * PI_soglia_recupero);
                    TipoSoglia = 0; SogliaRecupero = PI_soglia_recupero;
                }
            }
        }

        /// <summary>
        /// Sets up a PS test only on the first call. It copies the PS settings into test.setup,
        /// opens FormTPS, and then sends the starting brake command.
        /// </summary>
        void esegui_test_PS()
        {
            if (!PS_first_time)
            {
                PS_first_time = true;

                test.setup.AvvioTest = 0;
                test.setup.Tipo = PS_tipo_test;
                test.setup.fRecup = PS_recupero;
                test.setup.Secondi = PS_secondi_test;
                test.setup.WattTarget = PS_watt_target;
                test.setup.watt_auto_test = PS_auto_watt_test;
                test.setup.Freno = (byte)PS_freno_test;
                test.setup.FrenoRecupero = (byte)PS_freno_recupero;
                test.setup.SogliaRecupero = PS_soglia_recupero;

                new FormTPS(this, true).Show();

                // Type 2 is an auto-watt test. StatoFreno first receives PS_auto_watt_test and is
                // then replaced by the current step's watt. If that watt does not parse, the value
                // sent is 0, or 5000 off the "04" branch.
                if (PS_tipo_test == 2)
                {
                    //--## auto watt
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 1;
                        StatoFreno = (short)PS_auto_watt_test;

                        int pos_watt;
                        int.TryParse(trnData[indexALL].watt, out pos_watt);
                        StatoFreno = (short)pos_watt;

                    }
                    else
                    {
                        StatoFreno = (short)(5000 + PS_auto_watt_test);

                        int pos_watt;
                        int.TryParse(trnData[indexALL].watt, out pos_watt);
                        StatoFreno = (short)(5000 + pos_watt);
                    }

                }
                else
                {
                    // Other test types send the fixed brake value. Off the "04" branch the value
                    // is also written into the step's freno field.
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = (short)PS_freno_test;
                    }
                    else
                    {
                        StatoFreno = (short)PS_freno_test;
                        trnData[indexALL].freno = PS_freno_test;
                    }

                }
            }
        }

        /// <summary>
        /// Acts only on steps whose tempo is the -1 marker. Such a step is closed at once: its watt
        /// is set to its start value, it is left, and the program ends if no step follows.
        /// </summary>
        void esegui_zone(uint t)
        {
            if (trnData[indexALL].tempo == -1)
            {
                appT += trnData[indexALL].tempo;
                timer_step.Enabled = false;
                timer_rpm.Enabled = false;

                trnData[indexALL].watt = trnData[indexALL].vett_prog[2];

                // The bounds test comes first, so trnData is never read past nrig - 1. A following
                // step with tempo 0 also counts as the end of the program.
                indexALL++; if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
                {
                    label8.Text = "-"; label9.Text = "-"; label10.Text = "-"; label11.Text = "-";
                    label38.Text = "-"; label39.Text = "-"; label17.Text = "-"; label16.Text = "-";
                    label19.Text = ""; label15.Text = "-"; label14.Text = "-";
                    if (eradll.ver2[0] == "04") { modoFreno2 = 0; StatoFreno = 5; }
                    else { StatoFreno = 5; }
                    fSTART = false;
                    button10.ForeColor = Color.Lime;
                    button12.ForeColor = Color.DarkGray;
                    label13.Text = "End of Training";
                    RESET(false);
                    fCampiona = -1;
                }
                else
                {
                    primaV = true;

                    label_newton.Visible = false;
                    label58.Visible = false;
                }
            }
        }

        /// <summary>
        /// Runs a G-type step. When its time has run out it moves to the next step or ends the
        /// program; otherwise it overlays the step's torque display on label28.
        /// </summary>
        void esegui_prog_G(uint t)
        {
            // The step has ended once the elapsed time t + offsetT passes appT plus the step's
            // tempo. For example, appT 120, tempo 60, t 170 and offsetT 15 give 180 - 185 = -5, so
            // the program moves on.
            if (appT + (trnData[indexALL].tempo) - (t + offsetT) < 0)
            {
                appT += trnData[indexALL].tempo;
                timer_nm.Enabled = false;
                timer_step.Enabled = false;
                timer_rpm.Enabled = false;


                // Before leaving, the step's watt is put back to its start value from
                // vett_prog[2].
                trnData[indexALL].watt = trnData[indexALL].vett_prog[2];

                indexALL++; if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
                {
                    label8.Text = "-"; label9.Text = "-"; label10.Text = "-"; label11.Text = "-";
                    label38.Text = "-"; label39.Text = "-"; label17.Text = "-"; label16.Text = "-";
                    label19.Text = ""; label15.Text = "-"; label14.Text = "-";
                    if (eradll.ver2[0] == "04") { modoFreno2 = 0; StatoFreno = 5; }
                    else { StatoFreno = 5; }
                    fSTART = false;
                    button10.ForeColor = Color.Lime;
                    button12.ForeColor = Color.DarkGray;
                    label13.Text = "End of Training";
                    fCampiona = -1;

                    // When eradll.ver2[1] is not "01", the user is asked whether to save. Yes
                    // saves the data, and No sends the session through uploadF_new instead.
                    if (eradll.ver2[1] != "01")
                    {
                        DialogResult risp = MessageBox.Show("Vuoi salvare l'allenamento ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (risp == System.Windows.Forms.DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            //## UPLOAD SPORTKEEP
                            uploadF_new(countA, 1);
                        }
                    }


                    RESET(false);
                    return;
                }
                else primaV = true;


                // The return above stops the torque display from reading a step past the end. On a
                // normal advance, primo_step_tempo tells the per-step code that a new timed step
                // has started.
                primo_step_tempo = true;

            }

            // label_newton copies label28's position, size and alignment so that it sits exactly
            // over it.
            label_newton.Location = label28.Location;
            label_newton.Size = label28.Size;
            label_newton.TextAlign = label28.TextAlign;
            label_newton.Visible = true;

            float newton;
            if (!(float.TryParse(trnData[indexALL].Nm, out newton))) newton = 0;


            float lng;
            if (!(float.TryParse(label28.Text, out lng))) lng = 0;

            // The torque value is shown only while label28 holds a non-zero number. An unparsable
            // label counts as 0 and leaves label_newton's text unchanged.
            if (lng != 0)
            {
                if (lng >= newton && lng < newton + 0.5)
                {
                }
                else if (lng > newton - .5 && lng <= newton)
                {
                }


                // newton_per_l38g is the torque that timer_nm_Tick last sent to the brake.
                label_newton.Text = newton_per_l38g.ToString("###0.00");
            }

        }

        /// <summary>
        /// On each tick, steps the watt target of an A step or the rpm target of a C step toward
        /// its arrival value and disables itself when the target is reached. B steps are left
        /// unchanged.
        /// </summary>
        private void timer_step_Tick(object sender, EventArgs e)
        {

            //--## piu' veloce per uscire da STOP
            if (label3.ForeColor == System.Drawing.Color.Yellow)
            {
                // While label3 is yellow, an A step's watt jumps straight to its start value and
                // the ramp is stopped. The block at the end of this method repeats the jump after
                // the ramp code has run.
                if (trnData[indexALL].vett_prog[1] == "A")
                {
                    int _msg_dest;
                    if (!(int.TryParse(trnData[indexALL].vett_prog[2], out _msg_dest))) _msg_dest = 0;

                    trnData[indexALL].watt = _msg_dest.ToString();
                    timer_step.Enabled = false;
                }
            }

            if (trnData[indexALL].vett_prog[1] == "A")
            {
                // vett_prog[6] is the watt step, [3] the arrival value and [2] the start value;
                // the current target is read back from the step's watt field.
                int _msgA, _meA, _wA, _dA;
                byte _dir_msg = 0;
                if (!(int.TryParse(trnData[indexALL].vett_prog[6], out _msgA))) _msgA = 0;
                if (!(int.TryParse(trnData[indexALL].vett_prog[3], out _meA))) _meA = 0;
                if (!(int.TryParse(trnData[indexALL].watt, out _wA))) _wA = 0;
                if (!(int.TryParse(trnData[indexALL].vett_prog[2], out _dA))) _dA = 0;

                // The step's sign comes from comparing arrival with start. For example, start 200,
                // arrival 100 and step 10 make a step of -10.
                if (_meA < _dA) _msgA *= -1;


                //--# calcolo MSG
                if (_msgA > 0)
                {
                    // + a -
                    _wA = _wA + _msgA;
                    // Setting primaV marks the new target so it is applied to the brake. The same
                    // flag is set after each change in this method.
                    trnData[indexALL].watt = _wA.ToString();
                    primaV = true;
                    if (_dir_msg == 0)
                    {
                        // An arrival of 0 means there is no end value, so the ramp runs until the
                        // timer is stopped elsewhere. For example, start 100, arrival 200 and step
                        // 10 move 100, 110, ... and clamp at 200, at which point the timer stops.
                        if (_meA != 0 && _wA >= _meA)
                        {
                            trnData[indexALL].watt = _meA.ToString();
                            timer_step.Enabled = false;
                        }
                       
                    }                                       
                }
                else if (_msgA < 0)
                {
                    // _msg e' negativo quindi sommandolo si decrementa
                    _wA = _wA + _msgA;
                    trnData[indexALL].watt = _wA.ToString();
                    primaV = true;
                    // Going down, the timer stops once the watt falls to arrival minus the
                    // negative step. For example, arrival 100 with step -10 stops as soon as the
                    // watt is 110 or less.
                    if (_meA != 0 && _wA <= (_meA - _msgA)) //(naturalmente meno)
                    {
                        timer_step.Enabled = false; //(in teoria attraversi il valore)
                    }
                }
            }
            else if (trnData[indexALL].vett_prog[1] == "B")
            {
            }
            else if (trnData[indexALL].vett_prog[1] == "C")
            {
                // For C steps, vett_prog[7] is the rpm step and [3] the arrival value. Here the
                // sign of the step alone sets the direction, and each branch moves only while the
                // rpm is still on its side of the arrival.
                int _msgC, _meC, _rC;
                if (!(int.TryParse(trnData[indexALL].vett_prog[7], out _msgC))) _msgC = 0;
                if (!(int.TryParse(trnData[indexALL].vett_prog[3], out _meC))) _meC = 0;
                if (!(int.TryParse(trnData[indexALL].rpm, out _rC))) _rC = 0;


                if (_msgC > 0 && _rC < _meC)
                {
                    // + a -
                    _rC = _rC + _msgC;
                    trnData[indexALL].rpm = _rC.ToString();
                    primaV = true;
                    if (_meC != 0 && _rC >= _meC) //(=+ e' facile)
                    {
                        timer_step.Enabled = false;
                    }
                }
                else if (_msgC < 0 && _rC > _meC)
                {
                    // _msg e' negativo quindi sommandolo si decrementa
                    _rC = _rC + _msgC;
                    trnData[indexALL].rpm = _rC.ToString();
                    primaV = true;
                    // An arrival of 0 never stops the timer in either direction.
                    if (_meC != 0 && _rC <= _meC - _msgC) //(naturalmente meno)
                    {
                        timer_step.Enabled = false; //(in teoria attraversi il valore)
                    }
                }
            }

            //--## piu' veloce per uscire da STOP
            if (label3.ForeColor == System.Drawing.Color.Yellow)
            {
                // While label3 is yellow, the targets are forced to their start values whatever
                // the ramp just computed: an A step gets watt [2] and rpm [11], a C step gets rpm
                // [2].
                if (trnData[indexALL].vett_prog[1] == "A")
                {
                    int _msg_dest; int _rpm_dest;
                    if (!(int.TryParse(trnData[indexALL].vett_prog[2], out _msg_dest))) _msg_dest = 0;
                    if (!(int.TryParse(trnData[indexALL].vett_prog[11], out _rpm_dest))) _rpm_dest = 0;

                    trnData[indexALL].watt = _msg_dest.ToString();
                    trnData[indexALL].rpm = _rpm_dest.ToString();
                    timer_step.Enabled = false;
                }

                if (trnData[indexALL].vett_prog[1] == "C")
                {
                    int _msg_dest;
                    if (!(int.TryParse(trnData[indexALL].vett_prog[2], out _msg_dest))) _msg_dest = 0;

                    trnData[indexALL].rpm = _msg_dest.ToString();
                    timer_step.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Cadence ramp for the current step. It stops itself instead of ramping while label3 is
        /// yellow.
        /// </summary>
        private void timer_rpm_Tick(object sender, EventArgs e)
        {
            if (label3.ForeColor == System.Drawing.Color.Yellow)
            {
                timer_rpm.Enabled = false; return;
            }


            // Cadence ramp from vett_prog[11] towards vett_prog[12] by vett_prog[15], which is 1
            // when missing and negated when the arrival is below the start. An unparsable current
            // rpm restarts from vett_prog[11]. The ramp holds at the arrival and then stops.
            int _rpm_dest;
            if (!(int.TryParse(trnData[indexALL].vett_prog[11], out _rpm_dest))) _rpm_dest = 0;
            int _rpm_arr;
            if (!(int.TryParse(trnData[indexALL].vett_prog[12], out _rpm_arr))) _rpm_arr = 0;
            int _rpm_ist;
            if (!(int.TryParse(trnData[indexALL].rpm, out _rpm_ist)))
            {
                _rpm_ist = _rpm_dest;
            }
            int _msg_rpm;
            if (!(int.TryParse(trnData[indexALL].vett_prog[15], out _msg_rpm))) _msg_rpm = 1;

            if (_rpm_arr < _rpm_dest) _msg_rpm *= -1;

            // For example, start 80 and arrival 60 give a step of -5. From rpm 62 the next value
            // is Max(57, 60) = 60, and the timer stops because 57 is at or below 60.
            trnData[indexALL].rpm = (_msg_rpm > 0 ? Math.Min(_rpm_ist + _msg_rpm, _rpm_arr) : Math.Max(_rpm_ist + _msg_rpm, _rpm_arr)).ToString();

            if (_msg_rpm > 0 && _rpm_ist + _msg_rpm >= _rpm_arr) timer_rpm.Enabled = false;
            if (_msg_rpm < 0 && _rpm_ist + _msg_rpm <= _rpm_arr) timer_rpm.Enabled = false;
        }

        /// <summary>
        /// Steps through up to ten "text:seconds" entries in the step's vett_tab, showing each text
        /// in label59 for its number of seconds.
        /// </summary>
        private void timer_tab_Tick(object sender, EventArgs e)
        {
            // The index is advanced before reading, so the caller presumably leaves
            // step_tempo_tabella one below the first entry it wants shown.
            step_tempo_tabella++;
            if (step_tempo_tabella > 9) timer_tab.Enabled = false;

            if (trnData[indexALL].vett_tab[step_tempo_tabella] != null)
            {
                string[] vet = trnData[indexALL].vett_tab[step_tempo_tabella].Split(':');
                if (vet[0] != null && vet[1] != null)
                {
                    // The interval is the entry's seconds times 1000; for example, "Sprint:30"
                    // shows "Sprint" for 30000 ms before the next tick moves on.
                    timer_tab.Interval = (1000 * Convert.ToInt32(vet[1]));
                    timer_tab.Enabled = true;
                    label59.Visible = true;
                    label59.Text = vet[0];
                }
                else
                {
                    timer_tab.Enabled = false;
                    label59.Visible = false;
                }
            }
            else
            {
                timer_tab.Enabled = false;
                label59.Visible = false;
            }

            // After the tenth entry the label is hidden, even when the read above made it visible.
            if (step_tempo_tabella > 9) label59.Visible = false;
        }

        /// <summary>
        /// Shows a short mode badge for the current step. For table steps it is chosen by
        /// tipo_tabella: 0 gives "ATs", 10 gives "ATN" and any other value gives "AT+". For D, G,
        /// NM and CM steps it is "AN", and label_newton is highlighted.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            if (trnData[indexALL].usa_tabella)
            {
                textBox_new.Visible = true;
                if (trnData[indexALL].tipo_tabella == 0) { textBox_new.Text = "ATs"; }
                else if (trnData[indexALL].tipo_tabella == 10) { textBox_new.Text = "ATN"; }
                else textBox_new.Text = "AT+";
            }
            else
            {
                if ((trnData[indexALL].vett_prog[1] == "D")
                    || (trnData[indexALL].vett_prog[1] == "G")
                    || (trnData[indexALL].vett_prog[1] == "NM")
                    || (trnData[indexALL].vett_prog[1] == "CM"))
                {
                    textBox_new.Visible = true;
                    textBox_new.Text = "AN";

                    label_newton.ForeColor = System.Drawing.Color.Red;
                    // A new Font is built only when the bold style or the size differs from the
                    // wanted one, so ticks that find the font already correct allocate nothing.
                    if (!label_newton.Font.Bold || label_newton.Font.Size != label28.Font.Size + 5) label_newton.Font = new Font("Microsoft Sans Serif", label28.Font.Size + 5, FontStyle.Bold);
                }
                else
                {
                    textBox_new.Visible = false;
                    label_newton.ForeColor = label1.ForeColor;
                    if (label_newton.Font.Bold || label_newton.Font.Size != label28.Font.Size) label_newton.Font = new Font(label28.Font, FontStyle.Regular);
                }
            }
        }

        /// <summary>
        /// State kept across timer_nm ticks. NmG is the torque being sent, TstepNm and TstepRPM
        /// count ticks between updates, and the _inc fields hold the tick thresholds built from the
        /// step settings.
        /// </summary>
        float NmG = 0, TstepNm = 0, TstepNm_inc = 0, TstepRPM = 0, TstepRPM_inc = 0;

        /// <summary>
        /// Drives a G step. It ramps torque from vett_prog[2] toward [3] by [6] and turns torque
        /// and the live cadence into a wattage for the brake. It also ramps the rpm target toward
        /// [13] by [16], each ramp on its own tick counter.
        /// </summary>
        private void timer_nm_Tick(object sender, EventArgs e)
        {
            if (trnData[indexALL].vett_prog[1] != "G") { timer_nm.Enabled = false; return; }

            // si incrementa con step di t
            // fino a raggiungere newton arrivo

            int rpm_g; if (!(int.TryParse(label2.Text, out rpm_g))) rpm_g = 0;
            float watt_g;
            // An unparsable field counts as 0, except the rpm tick factor in vett_prog[17], which
            // defaults to 1.
            float tmpN_p, tmpN_a; if (!(float.TryParse(trnData[indexALL].vett_prog[2], out tmpN_p))) tmpN_p = 0; if (!(float.TryParse(trnData[indexALL].vett_prog[3], out tmpN_a))) tmpN_a = 0;
            float msgN; if (!(float.TryParse(trnData[indexALL].vett_prog[6], out msgN))) msgN = 0;
            float tmpStepNm; if (!(float.TryParse(trnData[indexALL].vett_prog[7], out tmpStepNm))) tmpStepNm = 0; int stepNm = (int)tmpStepNm;
            float tmpStepRPM = 1; if (!(float.TryParse(trnData[indexALL].vett_prog[17], out tmpStepRPM))) tmpStepRPM = 1; int stepRPM = (int)tmpStepRPM;
            int rpm_a, rpm_d, rpm_inc; if (!(int.TryParse(trnData[indexALL].rpm, out rpm_a))) rpm_a = 0;
            if (!(int.TryParse(trnData[indexALL].vett_prog[13], out rpm_d))) rpm_d = 0;
            if (!(int.TryParse(trnData[indexALL].vett_prog[16], out rpm_inc))) rpm_inc = 0;

            // salita di newton oppure discesa
            if (tmpN_p > tmpN_a) msgN *= -1;

            // With the counters below, an update happens once every (inc - 1) ticks. For example,
            // stepNm 1 gives inc 10: the counter climbs from 0 to 8, and the ninth tick applies
            // the change and resets it.
            TstepNm_inc = (float)stepNm * 10;
            TstepRPM_inc = (float)stepRPM * 10;



            // With no arrival, or with arrival equal to start, the torque is held at the start
            // value. A start of 0 leaves NmG unchanged.
            if (tmpN_a == 0 || tmpN_p == tmpN_a)
            {
                if (tmpN_p != 0)
                {
                    NmG = tmpN_p;
                }
            }
            else
            {
                if (tmpN_a != 0)
                {
                    // Increasing / Decreasing
                    if (TstepNm < TstepNm_inc - 2)
                    {
                        TstepNm++;
                    }
                    else
                    {
                        TstepNm = 0;
                        if (tmpN_p < tmpN_a)
                        {
                            // Each update adds the step's size to NmG. Once NmG reaches the
                            // arrival it is set back to 0 and the timer stops, so the next G step
                            // starts its ramp from 0.
                            NmG = NmG + msgN; if (NmG >= tmpN_a) { NmG = 0; timer_nm.Enabled = false; }
                        }
                        else
                        {
                            NmG = NmG - Math.Abs(msgN); if (NmG <= tmpN_a) { NmG = 0; timer_nm.Enabled = false; }
                        }
                    }
                }
            }


            // Power is 2π × rpm × torque / 60; for example, 90 rpm at 20 Nm gives about 188 W.
            watt_g = 6.2831855F * rpm_g * NmG / 60;

            if (eradll.ver2[0] == "04")
            {
                modoFreno2 = 1;
                StatoFreno = (short)(watt_g);
                newton_per_l38g = NmG;
            }
            else
            {
                // Off the "04" branch, a new command is sent only when the wattage differs by more
                // than 3 from the value already in StatoFreno, which holds 5000 plus watts.
                // newton_per_l38g is updated only with such a send.
                if (Math.Abs(watt_g + 5000 - StatoFreno) > 3) { StatoFreno = (short)(5000 + (int)(watt_g)); newton_per_l38g = NmG; }
            }

            // rpm target
            if (TstepRPM < TstepRPM_inc - 2)
            {
                TstepRPM++;
            }
            else
            {
                TstepRPM = 0;
                // The direction is decided again on every update, because rpm_a is read back from
                // the rpm this method writes. A target of 0 means the rpm ramp never stops the
                // timer.
                if (rpm_a < rpm_d)
                {
                    rpmG = rpmG + rpm_inc;
                    // rpmG builds up from its stored value. Until it reaches 10, nothing is
                    // written and the method returns before the rpm target changes.
                    if (rpmG < 10) return;

                    // The step's rpm before the first ramp write is kept in rpmNewtonAppoggio, but
                    // only while that field is empty.
                    if (rpmNewtonAppoggio == string.Empty) rpmNewtonAppoggio = trnData[indexALL].rpm;

                    trnData[indexALL].rpm = rpmG.ToString();
                    if (rpmG > rpm_d) if (rpm_d != 0) { rpmG = 0; timer_nm.Enabled = false; }
                }
                else if ((rpm_a) > rpm_d)
                {
                    rpmG = rpmG - rpm_inc;
                    if (rpmG < 10) return;
                    trnData[indexALL].rpm = rpmG.ToString();
                    if (rpmG < rpm_d) if (rpm_d != 0) { rpmG = 0; timer_nm.Enabled = false; }
                }
            }
        }

        /// <summary>
        /// Appends an event to a CSV file in a folder named day_month without zero padding, so the
        /// fifth of March becomes 5_3. CreateDirectory does nothing if the folder already exists.
        /// </summary>
        public void log_file(string log)
        {
            DateTime dataset = DateTime.Now;

            string dir = @"C:\QUARIRIX\LOG\" + dataset.Day + "_" + dataset.Month;
            Directory.CreateDirectory(dir);

            DateTime dt = dataset;
            dir = dir + "\\MDLog.csv";
            string head = "MD Log File - Data creazione: ;" + dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year;
            string data = dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year;
            string ora = dt.Hour + ":" + dt.Minute + ":" + dt.Second;

            // Only the first write of the file gets the header and a date and time column. Later
            // calls append the log text as given, so callers must add their own separators.
            if (!(File.Exists(dir)))
            {
                StreamWriter sw = new StreamWriter(dir, false);
                sw.WriteLine(head);
                sw.WriteLine("");
                sw.WriteLine("Data" + ";Ora" + ";Evento");
                sw.WriteLine("");
                sw.WriteLine(data + ";" + ora + ";" + log);
                sw.Close();
            }
            else
            {
                StreamWriter sw = new StreamWriter(dir, true);
                sw.WriteLine(log);
                sw.Close();
            }

        }

        /// <summary>
        /// Same layout as log_file, written to the second log file in the same daily folder.
        /// </summary>
        public void log_file2(string log)
        {
            DateTime dataset = DateTime.Now;

            string dir = @"C:\QUARIRIX\LOG\" + dataset.Day + "_" + dataset.Month;
            Directory.CreateDirectory(dir);

            DateTime dt = dataset;
            dir = dir + "\\MD_Jarvis_Log.csv";
            string head = "Jarvis Log File - Data creazione: ;" + dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year;
            string data = dt.Day.ToString() + "/" + dt.Month.ToString() + "/" + dt.Year;
            string ora = dt.Hour + ":" + dt.Minute + ":" + dt.Second;

            if (!(File.Exists(dir)))
            {
                StreamWriter sw = new StreamWriter(dir, false);
                sw.WriteLine(head);
                sw.WriteLine("");
                sw.WriteLine("Data" + ";Ora" + ";Evento");
                sw.WriteLine("");
                sw.WriteLine(data + ";" + ora + ";" + log);
                sw.Close();
            }
            else
            {
                StreamWriter sw = new StreamWriter(dir, true);
                sw.WriteLine(log);
                sw.Close();
            }

        }

        /// <summary>
        /// Ends the current step now, at clock value t, and moves on. It closes the two named forms
        /// if they are open, clears the per-step initialised flags, calls finisci_gara, and sets
        /// the time offset so the next step starts at t.
        /// </summary>
        private void salta_avanti(uint t)
        {
            Form fc = Application.OpenForms["FormCronoNmGara"];
            if (fc != null)
            {
                fc.Close();
            }

            Form f = Application.OpenForms["FormSprintHiit"];
            if (f != null)
            {
                f.Close();
            }

            app_rpm_A = false;
            innesco_sotto_40 = false;
            timer_nm.Enabled = false;
            RI_inizializzato = false;
            PI_inizializzato = false;
            test_joule_inizializzato = false;
            progressione_joule_inizializzato = false;
            finisci_gara();            

            int tmp = 0;
            offsetT = 0;

            // tmp is the planned end of the current step minus t. For example, steps of 60 and 120
            // with indexALL 1 and t 100 give offsetT = 80 and appT = 180, so t + offsetT equals
            // the new step's start and the end test in esegui_prog_G counts its full tempo.
            for (int j = 0; j < indexALL; j++)
            {
                tmp += trnData[j].tempo;
            }
            tmp += trnData[indexALL].tempo;
            tmp -= (int)t;

            offsetT += tmp;

            appT = (int)t + offsetT;

            indexALL++;
            timer_step.Enabled = false;
            timer_rpm.Enabled = false;
            // The bounds test comes first, so trnData is never read past nrig - 1. A next step
            // with tempo 0 ends the program.
            if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
            {
                label8.Text = "-"; label9.Text = "-"; label10.Text = "-"; label11.Text = "-";
                label38.Text = "-"; label39.Text = "-"; label17.Text = "-"; label16.Text = "-";
                label19.Text = ""; label15.Text = "-"; label14.Text = "-";
                if (eradll.ver2[0] == "04") { modoFreno2 = 0; StatoFreno = 5; }
                else { StatoFreno = 5; }


                fSTART = false;
                button10.ForeColor = Color.Lime;
                button12.ForeColor = Color.DarkGray;
                label13.Text = "End of Training";
                fCampiona = -1;
                // Unlike the end of a G step, answering No here saves nothing and uploads nothing.
                if (eradll.ver2[1] != "01")
                {
                    DialogResult risp = MessageBox.Show("Vuoi salvare l'allenamento/test ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (risp == System.Windows.Forms.DialogResult.Yes)
                    {
                        save_data();
                    }
                }


                RESET(false);
            }
            else primaV = true;
        }

        /// <summary>
        /// Returns to the previous step and restarts it from its beginning at clock value t. The
        /// per-step flags are cleared even when there is no previous step.
        /// </summary>
        private void salta_indietro(uint t)
        {
            RI_inizializzato = false;
            PI_inizializzato = false;
            test_joule_inizializzato = false;
            progressione_joule_inizializzato = false;

            // On the first step nothing moves. Only the flags above have been cleared.
            if (indexALL < 1) return;

            indexALL--;

            int tmp = 0;
            offsetT = 0;

            for (int j = 0; j < indexALL; j++)
            {
                tmp += trnData[j].tempo;
            }
            tmp += trnData[indexALL].tempo;
            tmp -= (int)t;
            // Adding the step's tempo and then taking it away leaves tmp = the planned start of
            // the new step minus t. For example, with steps 60, 120, 90, index 2 and t 250, the
            // index becomes 1, tmp is -190, and appT and t + offsetT both come to 60.
            tmp -= trnData[indexALL].tempo;

            offsetT += tmp;

            appT = (int)t + offsetT;

            timer_step.Enabled = false;
            timer_rpm.Enabled = false;
            if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
            {
                label8.Text = "-"; label9.Text = "-"; label10.Text = "-"; label11.Text = "-";
                label38.Text = "-"; label39.Text = "-"; label17.Text = "-"; label16.Text = "-";
                label19.Text = ""; label15.Text = "-"; label14.Text = "-";
                if (eradll.ver2[0] == "04") { modoFreno2 = 0; StatoFreno = 5; }
                else { StatoFreno = 5; }

                fSTART = false;
                button10.ForeColor = Color.Lime;
                button12.ForeColor = Color.DarkGray;
                label13.Text = "End of Training";
                RESET(false);
                fCampiona = -1;
            }
            else primaV = true;
        }

        /// <summary>
        /// Blinks the live cadence label while a session runs and the cadence is 5 or more rpm off
        /// its target. For example, target 90 and actual 84 toggle it on every tick, while 87 keeps
        /// it shown.
        /// </summary>
        private void timer_lampeggia_Tick(Object sender, EventArgs e)
        {
            int rpm_ist, _rpm_dest;
            if (!(int.TryParse(label2.Text, out rpm_ist))) rpm_ist = 0;
            if (!(int.TryParse(label11.Text, out _rpm_dest))) _rpm_dest = 0;

            // A zero or unparsable value on either side keeps the label visible. When no session
            // is running, the label's visibility is left as it is.
            if (fSTART)
            {
                if (rpm_ist != 0 && _rpm_dest != 0)
                {
                    if (Math.Abs(rpm_ist - _rpm_dest) >= 5)
                    {
                        if (label2.Visible)
                            label2.Visible = false;
                        else
                            label2.Visible = true;
                    }
                    else
                        label2.Visible = true;
                }
                else
                    label2.Visible = true;
            }
        }

        /// <summary>
        /// Fires once after the start delay and sets the low-rpm flag for the current step type A,
        /// C or D, then stops. For B, or for any other type, it keeps running without setting a
        /// flag.
        /// </summary>
        private void timer_sotto_rpm_Tick(object sender, EventArgs e)
        {
            if (trnData[indexALL].vett_prog[1] == "A")
            {
                app_rpm_AT = true;
                timer_sotto_rpm.Enabled = false;
            }
            else if (trnData[indexALL].vett_prog[1] == "B")
            {
                return;
            }
            else if (trnData[indexALL].vett_prog[1] == "C")
            {
                app_rpm_CT = true;
                timer_sotto_rpm.Enabled = false;
            }
            else if (trnData[indexALL].vett_prog[1] == "D")
            {
               app_rpm_DT = true;
               timer_sotto_rpm.Enabled = false;
            }
        }

        /// <summary>
        /// Keeps the brake-limit panel shown on every tick while a session runs. The first tick
        /// after fSTART goes false hides the panel and stops the timer.
        /// </summary>
        private void timer_lampa_freno_battuta_Tick(object sender, EventArgs e)
        {
            panel_freno_battuta.Visible = true;
            if (!fSTART) { panel_freno_battuta.Visible = false; timer_lampa_freno_battuta.Enabled = false; }
        }

        /// <summary>
        /// One-shot: after one interval it clears test_pi_eseguito and stops itself.
        /// </summary>
        private void timer_test_eseguito_Tick(object sender, EventArgs e)
        {
            test_pi_eseguito = false;
            timer_test_eseguito.Enabled = false;
        }

        private void label39_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Writes every cell of the grid to a binary file, replacing any earlier copy. The file
        /// starts with the column count and the row count as int32 values, followed by each cell
        /// row by row.
        /// </summary>
        public void backup_datagrid(DataGridView datagrid)
        {
            string dir1 = @"C:\QUARIRIX\QUARIRIX\AlvoZo\";
            string file1 = dir1 + "all_E.dat";

            DataGridView tabella = datagrid;

            using (var writer = new BinaryWriter(File.Open(file1, FileMode.Create)))
            {
                writer.Write(tabella.Columns.Count);
                writer.Write(tabella.Rows.Count);
                foreach (DataGridViewRow row in tabella.Rows)
                {
                    for (int i = 0; i < tabella.Columns.Count; i++)
                    {
                        Object val = row.Cells[i].Value;
                        // A missing value is written as two false booleans. A present value is
                        // written as true followed by its ToString text, which BinaryWriter
                        // prefixes with its length, so original cell types are not kept.
                        if (val == null)
                        {
                            writer.Write(false);
                            writer.Write(false);
                        }
                        else
                        {
                            writer.Write(true);
                            writer.Write(val.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a file written by backup_datagrid back into the grid after clearing it. The grid
        /// must already have at least as many columns as the file records.
        /// </summary>
        public void restore_datagrid(DataGridView datagrid)
        {
            string dir1 = @"C:\QUARIRIX\QUARIRIX\AlvoZo\";
            string file1 = dir1 + "all_E.dat";

            DataGridView tabella = datagrid;
            tabella.Rows.Clear();

            using (var reader = new BinaryReader(File.Open(file1, FileMode.Open)))
            {
                // A missing file makes File.Open throw, and by then the grid has already been
                // cleared.
                int columns = reader.ReadInt32();
                int rows = reader.ReadInt32();

                for (int j = 0; j < rows; j++)
                {
                    tabella.Rows.Add();
                    for (int i = 0; i < columns; i++)
                    {
                        // A false flag is followed by a second boolean, which is read and
                        // discarded to stay in step with the writer. Row headers are numbered only
                        // on rows that have at least one value.
                        bool valpresent = reader.ReadBoolean();
                        if (valpresent)
                        {
                            tabella.Rows[j].Cells[i].Value = reader.ReadString();
                            tabella.Rows[j].HeaderCell.Value = j.ToString();
                        }
                        else
                            reader.ReadBoolean();
                    }
                }
            }
        }

        /// <summary>
        /// Same format as backup_datagrid, written to a separate file.
        /// </summary>
        public void backup_datagrid_DE(DataGridView datagrid)
        {
            string dir1 = @"C:\QUARIRIX\QUARIRIX\AlvoZo\";
            string file1 = dir1 + "all_DE.dat";

            DataGridView tabella = datagrid;

            using (var writer = new BinaryWriter(File.Open(file1, FileMode.Create)))
            {
                writer.Write(tabella.Columns.Count);
                writer.Write(tabella.Rows.Count);
                foreach (DataGridViewRow row in tabella.Rows)
                {
                    for (int i = 0; i < tabella.Columns.Count; i++)
                    {
                        Object val = row.Cells[i].Value;
                        if (val == null)
                        {
                            writer.Write(false);
                            writer.Write(false);
                        }
                        else
                        {
                            writer.Write(true);
                            writer.Write(val.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the file written by backup_datagrid_DE, using the same record layout as
        /// restore_datagrid.
        /// </summary>
        public void restore_datagrid_DE(DataGridView datagrid)
        {
            string dir1 = @"C:\QUARIRIX\QUARIRIX\AlvoZo\";
            string file1 = dir1 + "all_DE.dat";

            DataGridView tabella = datagrid;
            tabella.Rows.Clear();

            using (var reader = new BinaryReader(File.Open(file1, FileMode.Open)))
            {
                int columns = reader.ReadInt32();
                int rows = reader.ReadInt32();

                for (int j = 0; j < rows; j++)
                {
                    tabella.Rows.Add();
                    for (int i = 0; i < columns; i++)
                    {
                        bool valpresent = reader.ReadBoolean();
                        if (valpresent)
                        {
                            tabella.Rows[j].Cells[i].Value = reader.ReadString();
                            tabella.Rows[j].HeaderCell.Value = j.ToString();
                        }
                        else
                            reader.ReadBoolean();
                    }
                }
            }
        }

        /// <summary>
        /// Formats a time as a zero-padded year-month-day, followed by a 24-hour hour and minute
        /// with no seconds.
        /// </summary>
        public string data_x_sito(DateTime data)
        { 
            return data.Year.ToString("0000") + "-" + data.Month.ToString("00") + "-" + data.Day.ToString("00") + " " + data.Hour.ToString("00") + ":" + data.Minute.ToString("00");
        }

    }
}
