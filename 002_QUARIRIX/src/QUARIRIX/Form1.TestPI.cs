using System;
using TestEra;

namespace QUARIRIX
{
    public partial class Form1
    {
        #region test PI (potenza incrementale)

        /// <summary>
        /// Ends the PI test on screen and clears its running state; the results (MS_dAll,
        /// MS_max_watt_test_PI, MS_watt_rif, MS_rpm_rif) are kept.
        /// </summary>
        void reset_test_PI()
        {
            PI_first_time = false;
            PI_innesco = false;
            PI_in_recupero = false;
            PI_check_recupero = false;
            PI_backup_eradll = false;
            PI_contatore = 0;
            PI_step_timer = 0;
            panel_PI.Visible = false;
        }

        /// <summary>
        /// TI2: the test in one field, vett_prog[2] = "watt#intervallo#incremento#ripetizioni#rpm",
        /// and the recovery in vett_prog[3] = "tipo#soglia#tempo#freno" (rpm as "min//max").
        /// </summary>
        void inizializza_test_PI2()
        {
            reset_test_PI();
            test_fatto = false;
            if (trnData[indexALL].vett_prog[2] == null) return;
            string[] dati = trnData[indexALL].vett_prog[2].Split('#');
            if (dati.Length < 5) return;
            int.TryParse(dati[0], out PI_watt);
            int.TryParse(dati[1], out PI_intervallo);
            int.TryParse(dati[2], out PI_incremento);
            int.TryParse(dati[3], out PI_ripetizioni);
            PI_rpm_string = dati[4];

            string[] rec = (trnData[indexALL].vett_prog[3] ?? "").Split('#');
            PI_tipo_recupero = 0; PI_soglia_recupero = 0; PI_tempo_recupero = 0; PI_freno_recupero = 0;
            if (rec.Length >= 4)
            {
                int.TryParse(rec[0], out PI_tipo_recupero);
                int.TryParse(rec[1], out PI_soglia_recupero);
                int.TryParse(rec[2], out PI_tempo_recupero);
                int.TryParse(rec[3], out PI_freno_recupero);
            }
            avvia_test_PI();
        }

        /// <summary>
        /// TEST_PI: vett_prog [2] watt iniziali, [3] secondi per gradino, [4] incremento watt,
        /// [5] gradini, [6] rpm "min//max", [7] tipo recupero, [8] soglia, [9] secondi, [10] freno.
        /// </summary>
        void inizializza_test_PI()
        {
            reset_test_PI();
            test_fatto = false;
            if (!int.TryParse(trnData[indexALL].vett_prog[2], out PI_watt)) PI_watt = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[3], out PI_intervallo)) PI_intervallo = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[4], out PI_incremento)) PI_incremento = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[5], out PI_ripetizioni)) PI_ripetizioni = 0;
            PI_rpm_string = trnData[indexALL].vett_prog[6] ?? "0//0";
            if (!int.TryParse(trnData[indexALL].vett_prog[7], out PI_tipo_recupero)) PI_tipo_recupero = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[8], out PI_soglia_recupero)) PI_soglia_recupero = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[9], out PI_tempo_recupero)) PI_tempo_recupero = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[10], out PI_freno_recupero)) PI_freno_recupero = 0;
            avvia_test_PI();
        }

        /// <summary>
        /// Starts the test when its values are usable: watts, seconds per step and steps above 0.
        /// The step becomes a master "PI" step, so the samples fill MS_dAll.
        /// </summary>
        void avvia_test_PI()
        {
            // The minimum cadence is the first number of "min//max".
            string[] rpm = PI_rpm_string.Split(new[] { "//" }, StringSplitOptions.None);
            if (!int.TryParse(rpm[0], out PI_rpm)) PI_rpm = 0;
            if (PI_watt < 1 || PI_intervallo < 1 || PI_ripetizioni < 1) return;

            MS_dAll.Clear();
            MS_max_watt_test_PI = 0;
            kk_ini_rec = 0;
            mem_kk_rec = -1;
            trnData[indexALL].master = true;
            trnData[indexALL].tipo_step = "PI;" + indexALL.ToString();

            PI_backup_timer = eradll.user.Tempo;
            PI_backup_tempo = eradll.user.Tempo;
            PI_first_time = true;
            LABEL_TEST_IN_CORSO.Text = "TEST IN CORSO";
            panel_PI.Visible = true;
            panel_PI.BringToFront();
            if (PI_tempo_recupero > 0 && !PI_lancia_grafico_bool)
            {
                PI_lancia_grafico_bool = true;
                lancia_grafico();
            }
        }

        /// <summary>
        /// One tick of the PI test: the watts grow by PI_incremento every PI_intervallo seconds for
        /// PI_ripetizioni steps, or until the cadence, once above PI_rpm, falls below it. Then the
        /// reference values are computed (CalcolaSlave) and the recovery runs, if it has a time;
        /// when the test is done the program moves on.
        /// </summary>
        void esegui_test_PI()
        {
            uint t = eradll.user.Tempo;
            if (test_fatto)
            {
                test_fatto = false;
                reset_test_PI();
                salta_avanti(t);
                return;
            }
            if (!PI_first_time)
            {
                if (trnData[indexALL].vett_prog[1] == "TI2") inizializza_test_PI2();
                else inizializza_test_PI();
                // A step without usable values is skipped.
                if (!PI_first_time) salta_avanti(t);
                return;
            }
            if (PI_in_recupero)
            {
                esegui_recupero_PI();
                return;
            }

            PI_step_timer = (int)(t - PI_backup_tempo);
            if (PI_step_timer >= PI_intervallo)
            {
                PI_contatore++;
                PI_backup_tempo = t;
                PI_step_timer = 0;
            }
            if (player.RPM > PI_rpm) PI_innesco = true;

            if (PI_contatore >= PI_ripetizioni || (PI_innesco && player.RPM < PI_rpm))
            {
                if (MS_dAll.Count > 0) CalcolaSlave(100, MS_dAll, "PI");
                if (PI_tempo_recupero > 0)
                {
                    PI_in_recupero = true;
                    PI_check_recupero = true;
                    LABEL_TEST_IN_CORSO.Text = "RECUPERO";
                    label_PI_watt.Text = "-";
                    label_PI_tempo.Text = PI_tempo_recupero.ToString() + " s";
                }
                else
                {
                    reset_test_PI();
                    test_fatto = true;
                }
                return;
            }

            int watt = PI_watt + PI_contatore * PI_incremento;
            if (eradll.ver2[0] == "04")
            {
                modoFreno2 = 1;
                StatoFreno = (short)watt;
            }
            else StatoFreno = (short)(5000 + watt);

            label_PI_tempo.Text = (PI_intervallo - PI_step_timer).ToString() + " s  " + (PI_contatore + 1).ToString() + "/" + PI_ripetizioni.ToString();
            label_PI_watt.Text = watt.ToString();
            label_PI_rpm.Text = PI_rpm_string.Replace("//", " - ");
        }

        #endregion

        #region ritmi ideali

        /// <summary>
        /// vett_prog [2] watt di riferimento, [3] rpm di partenza, [4] rpm in più per gradino,
        /// [5] percentuale di watt in più ogni 100 rpm in più, [6] secondi per gradino. The step
        /// lasts trnData.tempo seconds. Returns false when a value is missing.
        /// </summary>
        bool inizializza_ritmi_ideali()
        {
            int step_tabella;
            if (!int.TryParse(trnData[indexALL].vett_prog[2], out RI_WATT_RIF)) return false;
            if (!int.TryParse(trnData[indexALL].vett_prog[3], out RI_rpm_100)) return false;
            if (!int.TryParse(trnData[indexALL].vett_prog[4], out RI_step_rpm)) RI_step_rpm = 0;
            if (!float.TryParse(trnData[indexALL].vett_prog[5], out RI_perce_watt)) RI_perce_watt = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[6], out step_tabella)) step_tabella = 0;
            if (RI_WATT_RIF < 1 || RI_rpm_100 < 1 || step_tabella < 1) return false;

            RI_step_tabella = (uint)step_tabella;
            RI_appoggio_tempo = eradll.user.Tempo;
            RI_incremento_tempo = 0;
            trnData[indexALL].tipo_step = "RITMI_IDEALI;" + indexALL.ToString();
            panel_sost_watt.Visible = false;
            timer_nm.Enabled = false;
            timer_step.Enabled = false;
            return true;
        }

        /// <summary>
        /// Every RI_step_tabella seconds the suggested cadence grows by RI_step_rpm, and the watts
        /// by RI_perce_watt percent of RI_WATT_RIF for each 100 rpm above the starting cadence:
        /// 200 W, 10 % and 130 rpm from 100 give 206 W.
        /// </summary>
        void esegui_ritmi_ideali()
        {
            uint t = eradll.user.Tempo;
            RI_incremento_tempo = t - RI_appoggio_tempo;
            if (RI_incremento_tempo >= (uint)trnData[indexALL].tempo)
            {
                salta_avanti(t);
                return;
            }
            int rpm = RI_rpm_100 + (int)(RI_incremento_tempo / RI_step_tabella) * RI_step_rpm;
            int watt = (int)(RI_WATT_RIF * (1 + RI_perce_watt / 100f * (rpm - RI_rpm_100) / 100f));
            if (eradll.ver2[0] == "04")
            {
                modoFreno2 = 1;
                StatoFreno = (short)watt;
            }
            else StatoFreno = (short)(5000 + watt);

            trnData[indexALL].watt = watt.ToString();
            trnData[indexALL].rpm = rpm.ToString();
            TimeSpan ttt = new TimeSpan(0, 0, (int)((uint)trnData[indexALL].tempo - RI_incremento_tempo));
            label9.Text = ttt.Hours.ToString("00") + ":" + ttt.Minutes.ToString("00") + ":" + ttt.Seconds.ToString("00");
            label10.Text = trnData[indexALL].watt;
            label11.Text = trnData[indexALL].rpm;
            label13.Text = trnData[indexALL].desc;
        }

        #endregion

        /// <summary>
        /// Keeps old_rapporto, the gear ratio the sprints compute their brake from, up to date
        /// while the rider pedals outside a sprint, with the band of esegui_sprint: a new ratio is
        /// taken when it differs by more than 0.09 for more than 60 ticks in a row (unlike
        /// esegui_sprint, the count restarts when the difference falls back).
        /// </summary>
        void calcola_rapporto_pre_sprint()
        {
            string tipo = trnData[indexALL].vett_prog[1];
            if (tipo == "SPRINT" || tipo == "SPRINTHIIT" || tipo == "PPTEST") return;
            if (player.RPM < 20 || player.Kmh <= 0) return;

            float nuovo_rapporto = calcola_rapporto(player.Kmh, player.RPM, 2095);
            if (old_rapporto == 0 || float.IsNaN(old_rapporto)) old_rapporto = nuovo_rapporto;
            if (Math.Abs(old_rapporto - nuovo_rapporto) > 0.09)
            {
                tick_calcola_rapporto++;
                if (tick_calcola_rapporto > 60)
                {
                    old_rapporto = nuovo_rapporto;
                    tick_calcola_rapporto = 0;
                }
            }
            else tick_calcola_rapporto = 0;
            tss_rapporto.Text = old_rapporto.ToString("0.00");
        }

        /// <summary>
        /// Abandon of the step under 40 rpm (enabled by the s4.md flag file): armed once the
        /// cadence goes above 48 rpm, it moves to the next step when the cadence falls below 40.
        /// </summary>
        void sotto_le_40(uint t)
        {
            if (!controllo_sotto_40_abilitato) return;
            if (player.RPM > 48)
            {
                innesco_sotto_40 = true;
            }
            else if (player.RPM < 40 && innesco_sotto_40)
            {
                innesco_sotto_40 = false;
                salta_avanti(t);
            }
        }
    }
}
