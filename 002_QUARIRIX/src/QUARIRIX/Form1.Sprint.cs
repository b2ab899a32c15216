using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Newtonsoft.Json;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Called each tick with time t. It ends after the duration in vett_prog[2], and sets the
        /// brake only while the rider pedals at 20 RPM or more.
        /// </summary>
        private void esegui_sprint(uint t)
        {
            // A start time of 0 means the sprint has not started yet.
            if (sprint_start_time < 1)
            {
                sprint_start_time = t;
            }
            int sprint_duration = 0;
            int sprint_incline = 130;
            int offset_freno = 0;
            int soglia_avanzamento = 0;
            int manual_watt_freno = 0;
            int manual_rpm_freno = 0;
            // A missing or unparsable duration becomes 0, which ends the sprint on the first tick.
            if(trnData[indexALL].vett_prog[2] == null || !int.TryParse(trnData[indexALL].vett_prog[2], out sprint_duration)) sprint_duration = 0;

            // After salta_avanti the rest of this call still runs against the current indexALL.
            if (t - sprint_start_time >= sprint_duration)
            {
                sprint_start_time = 0;
                salta_avanti(t);
            }

            if(trnData[indexALL].vett_prog[4] == null || !int.TryParse(trnData[indexALL].vett_prog[4], out sprint_incline)) sprint_incline = 130;
            if (trnData[indexALL].vett_prog[1] != null && trnData[indexALL].vett_prog[1] == "SPRINT" && player.RPM>=20)
            {
                if(trnData[indexALL].vett_prog[8] == null || !int.TryParse(trnData[indexALL].vett_prog[8], out offset_freno)) offset_freno = 0;
                if(trnData[indexALL].vett_prog[11] == null || !int.TryParse(trnData[indexALL].vett_prog[11], out soglia_avanzamento)) soglia_avanzamento = 0;

                // vett_prog[18] holds "watt#rpm". Without a '#' the manual target is off.
                if (trnData[indexALL].vett_prog[18] == null || !trnData[indexALL].vett_prog[18].Contains("#"))
                {
                    manual_watt_freno = 0;
                    manual_rpm_freno = 0;
                }
                else
                {
                    string[] manual_output = trnData[indexALL].vett_prog[18].Split('#');
                    int.TryParse(manual_output[0],out manual_watt_freno);
                    int.TryParse(manual_output[1],out manual_rpm_freno);
                }

                // The first seen value seeds the held ratio.
                float rapporto_finale = calcola_rapporto(player.Kmh, player.RPM, 2095);

                if(old_rapporto == 0) old_rapporto = rapporto_finale;

                // The same hysteresis as in the power-peak test, but with a wider band of 0.09 and
                // more than 60 calls.
                if (Math.Abs(old_rapporto - rapporto_finale) > 0.09)
                {
                    tick_calcola_rapporto++;

                    if (tick_calcola_rapporto > 60)
                    {
                        old_rapporto = rapporto_finale;
                        tick_calcola_rapporto = 0;
                    }  
                }

                // The manual watt/rpm pair replaces the incline and threshold only when both
                // values are positive.
                int freno_finale = manual_watt_freno > 0 && manual_rpm_freno > 0
                                       ? calcola_freno(old_rapporto, (short) manual_rpm_freno, (short) manual_watt_freno)
                                       : calcola_freno(old_rapporto, (short) sprint_incline,
                                                       (short) soglia_avanzamento);
                // The offset is added after calcola_freno, so it is not limited by calcola_freno
                // itself; the range check below covers the sum.
                int output_freno_finale = offset_freno + freno_finale;

                // The brake must lie between 0 and maxF, and calcola_freno must give at least 1;
                // otherwise the brake stays as it was.
                if (freno_finale < 1 || output_freno_finale < 0 || output_freno_finale > maxF)
                {
                    trnData[indexALL].desc = "RAPPORTO NON CORRETTO";
                }
                else
                {
                    // With modoFreno2 at 0, StatoFreno is a brake level; at 1, as in the "W"
                    // recovery, it is a watt value.
                    modoFreno2 = 0;
                    StatoFreno = (short) output_freno_finale;
                    textBox1.Text = output_freno_finale + "";
                    trnData[indexALL].desc = "SPRINTA!  NON CAMBIARE RAPPORTO";
                }
            }
        }


        /// <summary>
        /// vett_prog layout: [2] effort time, [3] brake offset, [4] repetitions, [5] failure check,
        /// [6] allowed failures, [7] failure percentage, [8]-[12] and [15] reference targets, [13]
        /// description, [16] "type#time#watt#percent#brake", [17] "AVG" to use averages, [18]
        /// "watt#rpm" override.
        /// </summary>
        private void inizializza_sprint_hiit()
        {
            this.pre_time_done = false;
            this.pre_time_start = 0;
            this.first_step_done = false;
            this.HIITSprint = new sprint_hiit();
            // Starts from the brake that the previous HIIT step prepared; 0 means compute a new
            // one.
            hiit_sprint_freno_da_mettere = hiit_sprint_pre_freno_da_mettere;
            int tempo_sprint = 0;
            // If the effort time is not a number, nothing more is set, hiit_sprint_inizializzato
            // stays false and no window opens.
            if (!int.TryParse(trnData[indexALL].vett_prog[2], out tempo_sprint)) return;
            int offset_freno = 0;
            int.TryParse(trnData[indexALL].vett_prog[3], out offset_freno);
            int num_repetizioni = 0;
            int.TryParse(trnData[indexALL].vett_prog[4], out num_repetizioni);
            this.HIITSprint.tempo = tempo_sprint;
            this.HIITSprint.offset_freno = offset_freno;
            this.HIITSprint.numero_ripetizioni = num_repetizioni;

            bool controllo_fallimenti = false;
            bool.TryParse(trnData[indexALL].vett_prog[5], out controllo_fallimenti);
            float soglia_fallimento = 0;
            int numero_fallimenti = 0;
            int.TryParse(trnData[indexALL].vett_prog[6], out numero_fallimenti);
            float.TryParse(trnData[indexALL].vett_prog[7], out soglia_fallimento);
            this.HIITSprint.controllo_fallimenti = controllo_fallimenti;
            this.HIITSprint.soglia_fallimento = soglia_fallimento;
            this.HIITSprint.numero_fallimenti = numero_fallimenti;

            this.HIITSprint.usa_media = trnData[indexALL].vett_prog[17].Contains("AVG") ? true : false;
            // The recovery fields apply only if vett_prog[16] contains '#'; otherwise the new
            // object keeps its defaults.
            if (trnData[indexALL].vett_prog[16].Contains("#"))
            {
                string[] rec = trnData[indexALL].vett_prog[16].Split('#');
                int rec_time = 0,
                    rec_watt = 0,
                    rec_freno = 0;
                float rec_percentage = 0;
                int.TryParse(rec[1], out rec_time);
                int.TryParse(rec[2], out rec_watt);
                float.TryParse(rec[3], out rec_percentage);
                int.TryParse(rec[4], out rec_freno);
                this.HIITSprint.tipo_recupero = rec[0];
                this.HIITSprint.tempo_recupero = rec_time;
                this.HIITSprint.watt_recupero = rec_watt;
                this.HIITSprint.perce_watt_recupero = rec_percentage;
                this.HIITSprint.freno_recupero = rec_freno;
            }
            int incremento_soglia = 0,
                soglia_avanzamento = 0,
                rpm_avanzamento = 0,
                incremento_watt = 0,
                watt_avanzamento = 0,
                watt_da_fare = 0,
                override_watt_riferimento = 0,
                override_rpm_riferimento = 0;

            int.TryParse(trnData[indexALL].vett_prog[8], out incremento_soglia);
            int.TryParse(trnData[indexALL].vett_prog[9], out incremento_watt);
            int.TryParse(trnData[indexALL].vett_prog[10], out rpm_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[11], out soglia_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[12], out watt_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[15], out watt_da_fare);
            this.HIITSprint.soglia_riferimento = soglia_avanzamento;
            this.HIITSprint.watt_riferimento = watt_avanzamento;
            this.HIITSprint.rpm_riferimento = rpm_avanzamento;
            this.HIITSprint.incremento_soglia = incremento_soglia;
            this.HIITSprint.incremento_watt = incremento_watt;
            this.HIITSprint.watt_da_fare = watt_da_fare;

            if (trnData[indexALL].vett_prog[18].Contains("#"))
            {
                string[] manual_output = trnData[indexALL].vett_prog[18].Split('#');
                int.TryParse(manual_output[0], out override_watt_riferimento);
                int.TryParse(manual_output[1], out override_rpm_riferimento);
                this.HIITSprint.override_watt_riferimento = override_watt_riferimento;
                this.HIITSprint.override_rpm_riferimento = override_rpm_riferimento;
            }

            this.HIITSprint.descrizione = trnData[indexALL].vett_prog[13];
            this.hiit_sprint_inizializzato = true;
            var frm = new FormSprintHiit(this, (int)T_ERG.HIIT_SPRINT);
            frm.Show();
        }

        /// <summary>
        /// Same as inizializza_sprint_hiit, except vett_prog[3] is a '#'-separated list of
        /// per-repetition brake offsets and the single offset is fixed at 0.
        /// </summary>
        private void inizializza_power_peak_test()
        {
            this.pre_time_done = false;
            this.pre_time_start = 0;
            this.first_step_done = false;
            this.HIITSprint = new sprint_hiit();
            hiit_sprint_freno_da_mettere = hiit_sprint_pre_freno_da_mettere;
            int tempo_sprint = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[2], out tempo_sprint)) return;
            int offset_freno = 0;
            int num_repetizioni = 0;
            int.TryParse(trnData[indexALL].vett_prog[4], out num_repetizioni);
            this.HIITSprint.tempo = tempo_sprint;
            this.HIITSprint.offset_freno = 0;
            this.HIITSprint.numero_ripetizioni = num_repetizioni;
            this.HIITSprint.offset_freno_ripetizione = new List<int>();
            foreach (var s in trnData[indexALL].vett_prog[3].Split('#'))
            {
                // Empty parts, such as those left by a trailing '#', are skipped. Unparsable parts
                // are added as 0, so every listed position still matches a repetition.
                if (s.Length > 0)
                {
                    int.TryParse(s, out offset_freno);
                    this.HIITSprint.offset_freno_ripetizione.Add(offset_freno);
                }
            }

            bool controllo_fallimenti = false;
            bool.TryParse(trnData[indexALL].vett_prog[5], out controllo_fallimenti);
            int numero_fallimenti = 0;
            int.TryParse(trnData[indexALL].vett_prog[6], out numero_fallimenti);
            float soglia_fallimento = 0;
            float.TryParse(trnData[indexALL].vett_prog[7], out soglia_fallimento);
            this.HIITSprint.controllo_fallimenti = controllo_fallimenti;
            this.HIITSprint.soglia_fallimento = soglia_fallimento;
            this.HIITSprint.numero_fallimenti = numero_fallimenti;
            this.HIITSprint.usa_media = trnData[indexALL].vett_prog[17].Contains("AVG") ? true : false;
            if (trnData[indexALL].vett_prog[16].Contains("#"))
            {
                string[] rec = trnData[indexALL].vett_prog[16].Split('#');
                int rec_time = 0,
                    rec_watt = 0,
                    rec_freno = 0;
                float rec_percentage = 0;
                int.TryParse(rec[1], out rec_time);
                int.TryParse(rec[2], out rec_watt);
                float.TryParse(rec[3], out rec_percentage);
                int.TryParse(rec[4], out rec_freno);
                this.HIITSprint.tipo_recupero = rec[0];
                this.HIITSprint.tempo_recupero = rec_time;
                this.HIITSprint.watt_recupero = rec_watt;
                this.HIITSprint.perce_watt_recupero = rec_percentage;
                this.HIITSprint.freno_recupero = rec_freno;
            }
            int incremento_soglia = 0,
                soglia_avanzamento = 0,
                rpm_avanzamento = 0,
                incremento_watt = 0,
                watt_avanzamento = 0,
                watt_da_fare = 0,
                override_watt_riferimento = 0,
                override_rpm_riferimento = 0;

            int.TryParse(trnData[indexALL].vett_prog[8], out incremento_soglia);
            int.TryParse(trnData[indexALL].vett_prog[9], out incremento_watt);
            int.TryParse(trnData[indexALL].vett_prog[10], out rpm_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[11], out soglia_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[12], out watt_avanzamento);
            int.TryParse(trnData[indexALL].vett_prog[15], out watt_da_fare);
            this.HIITSprint.soglia_riferimento = soglia_avanzamento;
            this.HIITSprint.watt_riferimento = watt_avanzamento;
            this.HIITSprint.rpm_riferimento = rpm_avanzamento;
            this.HIITSprint.incremento_soglia = incremento_soglia;
            this.HIITSprint.incremento_watt = incremento_watt;
            this.HIITSprint.watt_da_fare = watt_da_fare;

            if (trnData[indexALL].vett_prog[18].Contains("#"))
            {
                string[] manual_output = trnData[indexALL].vett_prog[18].Split('#');
                int.TryParse(manual_output[0], out override_watt_riferimento);
                int.TryParse(manual_output[1], out override_rpm_riferimento);
                this.HIITSprint.override_watt_riferimento = override_watt_riferimento;
                this.HIITSprint.override_rpm_riferimento = override_rpm_riferimento;
            }

            this.HIITSprint.descrizione = trnData[indexALL].vett_prog[13];
            this.hiit_sprint_inizializzato = true;
            var frm = new FormSprintHiit(this, (int)T_ERG.HIIT_POWER_PEAK);
            frm.Show();
        }

        /// <summary>
        /// Phases: a pre-time holding the brake until the wheel is still, then alternating efforts
        /// and recoveries until numero_ripetizioni steps are done, and then saving and moving on.
        /// </summary>
        private void esegui_power_peak_test(uint t)
        {
            if (!pre_time_done && pre_time_start < 1)
            {
                VirtualRunStart();
                pre_time_start = t;
            }

            // While the pre-time is running, any nonzero speed resets its start, so the countdown
            // only completes once the wheel has stayed still for pre_time.
            if (t - pre_time_start < pre_time)
            {
                if(TestEra.eradll.user.Velocita!=0) pre_time_start = t; // Reset the start time;

                int freno_finale = HIITSprint.override_watt_riferimento > 0 && HIITSprint.override_rpm_riferimento > 0
                                     ? calcola_freno(old_rapporto, (short)HIITSprint.override_rpm_riferimento, (short)HIITSprint.override_watt_riferimento)
                                     : calcola_freno(old_rapporto, (short)HIITSprint.rpm_riferimento, (short)HIITSprint.watt_da_fare);
                // The brake is latched: once hiit_sprint_freno_da_mettere is between 1 and maxF,
                // new calcola_freno results are ignored and the first valid value is kept for the
                // whole test.
                int freno_da_mettere = hiit_sprint_freno_da_mettere < 1 || hiit_sprint_freno_da_mettere > maxF ? HIITSprint.offset_freno + freno_finale : hiit_sprint_freno_da_mettere;
                hiit_sprint_freno_da_mettere = freno_da_mettere;
                if (freno_finale < 1 || freno_da_mettere < 0 || freno_da_mettere > maxF)
                {
                    trnData[indexALL].desc = "RAPPORTO NON CORRETTO";
                }
                else
                {
                    modoFreno2 = 0;
                    // The first repetition's offset, if any, is applied during the pre-time.
                    StatoFreno = (short)(freno_da_mettere + (HIITSprint.offset_freno_ripetizione.Count > 0 ? HIITSprint.offset_freno_ripetizione[0] : 0));
                    VirtualRunStart();
                }
            }
            else
            {
                this.pre_time_done = true;
                if (hiit_sprint_start_time < 1 && hiit_sprint_recupero_start_time < 1)
                {
                    hiit_sprint_start_time = t;
                }

                hiit_rep_watt_list.Add(player.Watt);
                hiit_rep_rpm_list.Add(player.RPM);
                hiit_rep_bpm_list.Add(player.HR);

                // A recovery start of 0 means no recovery is running, so this test also passes
                // then; the step index only advances when a real recovery has just ended.
                if (t - hiit_sprint_recupero_start_time >= HIITSprint.tempo_recupero)
                {
                    if (hiit_sprint_recupero_start_time != 0)
                    {
                        hiit_sprint_step_index++;
                    }
                    hiit_sprint_recupero_start_time = 0;
                }

                // True only while a recovery started earlier is still inside tempo_recupero.
                if (t - hiit_sprint_recupero_start_time < HIITSprint.tempo_recupero && hiit_sprint_recupero_start_time != 0)
                {
                    this.hiit_sprint_is_recupero = true;
                    this.first_step_done = true;
                    VirtualRunStart();
                    switch (HIITSprint.tipo_recupero)
                    {
                        // This guarded case must stay above the plain "S" case, or firmware that
                        // is not "04" with a last number of at least 27 would get the
                        // per-repetition brake.
                        case "S" when TestEra.eradll.ver2[0] != "04" || firmware_version_last_number < 27:
                            modoFreno2 = 0;
                            StatoFreno = 0;
                            trnData[indexALL].desc = "AGGIORNARE FIRMWARE";
                            return;
                        case "S":

                            // Once the allowed number of failures is reached, the brake drops to
                            // the value prepared for the next step instead of the next
                            // repetition's offset.
                            if (HIITSprint.numero_fallimenti > 0 && hiit_sprint_num_fallimenti >= HIITSprint.numero_fallimenti)
                            {
                                  modoFreno2 = 0; 
                                  StatoFreno = (short)hiit_sprint_pre_freno_da_mettere;
                            }
                            else
                            {
                                if (hiit_sprint_step_index < HIITSprint.offset_freno_ripetizione.Count)
                                {
                                    StatoFreno = (short) (hiit_sprint_freno_da_mettere +
                                                          HIITSprint.offset_freno_ripetizione[hiit_sprint_step_index]);
                                }
                            }
                            
                            break;

                        case "B":
                            modoFreno2 = 0;
                            StatoFreno = (short)HIITSprint.freno_recupero;
                            break;
                        case "W":
                            modoFreno2 = 1;
                            StatoFreno = (short)HIITSprint.watt_recupero;
                            break;
                    }

                    // Samples taken during recovery are discarded so they never enter the next
                    // repetition's statistics.
                    hiit_rep_watt_list.Clear();
                    hiit_rep_rpm_list.Clear();
                    hiit_rep_bpm_list.Clear();
                }
                else
                {
                    VirtualRunStop();
                    this.hiit_sprint_is_recupero = false;
                    // Runs before the effort-end check, so the last repetition must already have
                    // been recorded by an earlier call.
                    if (hiit_sprint_step_index >= HIITSprint.numero_ripetizioni)
                    {
                        // The file name holds only date, hour and minute, and the writer
                        // overwrites, so two tests finished in the same minute share one file.
                        save_sprint(hiit_lista_ripetizioni,
                                TestEra.eradll.username_utente + "_sprint_" + DateTime.Now.ToShortDateString() + "_" + DateTime.Now.Hour +
                                "_" + DateTime.Now.Minute + ".csv");
                        hiit_sprint_step_index = 0;
                        hiit_sprint_num_fallimenti = 0;
                        hiit_lista_ripetizioni.Clear();
                        salta_avanti(t);
                        hiit_sprint_inizializzato = false;
                        hiit_sprint_recupero_start_time = 0;
                        hiit_sprint_start_time = 0;
                    }
                    // End of an effort: recovery starts at this tick, and the samples collected
                    // since the effort began become one repetition.
                    if (t - hiit_sprint_start_time >= HIITSprint.tempo && hiit_sprint_start_time != 0)
                    {
                        hiit_sprint_start_time = 0;
                        hiit_sprint_recupero_start_time = t;

                        ripetizione_sprint ripetizione = new ripetizione_sprint();
                        ripetizione.avg_watt = (int) hiit_rep_watt_list.Average();
                        ripetizione.max_watt = hiit_rep_watt_list.Max();
                        ripetizione.max_rpm = hiit_rep_rpm_list.Max();
                        ripetizione.avg_rpm = (int) hiit_rep_rpm_list.Average();
                        ripetizione.max_bpm = hiit_rep_bpm_list.Max();
                        ripetizione.avg_bpm = (int) hiit_rep_bpm_list.Average();
                        // The index is the step count before recovery ends, so the first
                        // repetition is 0.
                        ripetizione.index_ripetizione = hiit_sprint_step_index;
                        ripetizione.count = hiit_rep_watt_list.Count;

                        hiit_lista_ripetizioni.Add(ripetizione);

                        hiit_rep_watt_list.Clear();
                        hiit_rep_rpm_list.Clear();
                        hiit_rep_bpm_list.Clear();
                        // The failure reference comes from the first repetitions only. With four
                        // or more it is the mean of the first three, for example 600, 580 and 560
                        // W give 580; with exactly three it is the mean of the first two; with one
                        // or two it is the first alone. Integer division drops any fraction.
                        if (hiit_lista_ripetizioni.Count > 3)
                        {
                            hiit_sprint_watt_soglia_fallimento =
                                HIITSprint.usa_media
                                    ? (hiit_lista_ripetizioni[0].avg_watt + hiit_lista_ripetizioni[1].avg_watt +
                                       hiit_lista_ripetizioni[2].avg_watt)/3
                                    : (hiit_lista_ripetizioni[0].max_watt + hiit_lista_ripetizioni[1].max_watt +
                                       hiit_lista_ripetizioni[2].max_watt)/3;
                        }
                        else if (hiit_lista_ripetizioni.Count > 2)
                        {
                            hiit_sprint_watt_soglia_fallimento =
                                HIITSprint.usa_media
                                    ? (hiit_lista_ripetizioni[0].avg_watt + hiit_lista_ripetizioni[1].avg_watt)/2
                                    : (hiit_lista_ripetizioni[0].max_watt + hiit_lista_ripetizioni[1].max_watt)/2;
                        }
                        else if (hiit_lista_ripetizioni.Count >= 1)
                        {
                            hiit_sprint_watt_soglia_fallimento =
                                HIITSprint.usa_media
                                    ? hiit_lista_ripetizioni.First().avg_watt
                                    : hiit_lista_ripetizioni.First().max_watt;
                        }

                        // soglia_fallimento is a percentage of the reference, for example 580 W at
                        // 90 gives (580 / 100) * 90 = 522 W.
                        int soglia = (int) ((hiit_sprint_watt_soglia_fallimento/100f)*HIITSprint.soglia_fallimento);

                        hiit_sprint_soglia_fallimento_calcolata = soglia;

                        // The first repetition is never counted as a failure, and only average
                        // power is compared, even when the reference uses maxima.
                        if (hiit_lista_ripetizioni.Count > 1 && ripetizione.avg_watt < soglia)
                        {
                            hiit_sprint_num_fallimenti++;
                        }
                    }
                    // Gear-ratio hysteresis. The ratio is replaced only after more than 50 calls
                    // in which it differs from the held value by over 0.04. The counter is not
                    // reset when the difference falls back, so those calls need not be
                    // consecutive.
                    float rapporto_finale = calcola_rapporto(player.Kmh, player.RPM, 2095);
                    // A zero or NaN held ratio is seeded from the current reading, so the first
                    // valid sample is used at once.
                    if (old_rapporto == 0 || float.IsNaN(old_rapporto)) old_rapporto = rapporto_finale;
                    if (Math.Abs(old_rapporto - rapporto_finale) > 0.04)
                    {
                        tick_calcola_rapporto++;

                        if (tick_calcola_rapporto > 50)
                        {
                            old_rapporto = rapporto_finale;
                            tick_calcola_rapporto = 0;
                        }
                    }

                    int freno_finale = HIITSprint.override_watt_riferimento > 0 && HIITSprint.override_rpm_riferimento > 0
                                     ? calcola_freno(old_rapporto, (short)HIITSprint.override_rpm_riferimento, (short)HIITSprint.override_watt_riferimento)
                                     : calcola_freno(old_rapporto, (short)HIITSprint.rpm_riferimento, (short)HIITSprint.watt_da_fare);
                    int freno_da_mettere = hiit_sprint_freno_da_mettere < 1 || hiit_sprint_freno_da_mettere > maxF ? freno_finale : hiit_sprint_freno_da_mettere;
                    hiit_sprint_freno_da_mettere = freno_da_mettere;

                    // Reads the following program entry, so indexALL + 1 must exist. A following
                    // HIIT step with an offset gets its brake prepared here.
                    if (trnData[indexALL + 1].vett_prog[1] != null && trnData[indexALL + 1].vett_prog[1].Contains("HIIT") &&
                        trnData[indexALL + 1].vett_prog[3] != null && trnData[indexALL + 1].vett_prog[3].Length > 0)
                    {
                        int next_offset_freno;
                        if(!int.TryParse(trnData[indexALL + 1].vett_prog[3], out next_offset_freno)) next_offset_freno = 0;
                        // The next step's brake is prepared only after this test has gone through
                        // at least one recovery.
                        if (first_step_done)
                        {
                            hiit_sprint_pre_freno_da_mettere = freno_finale + next_offset_freno;
                        }
                    }
                    else
                    {
                        // If the next entry is not HIIT, or has no offset, it gets no prepared
                        // brake and computes its own.
                        hiit_sprint_pre_freno_da_mettere = 0;
                    }

                    // An out-of-range result leaves the brake at its last value and shows a
                    // message instead.
                    if (freno_finale < 1 || freno_da_mettere < 0 || freno_da_mettere > maxF)
                    {
                        trnData[indexALL].desc = "RAPPORTO NON CORRETTO";
                    }
                    else
                    {
                        modoFreno2 = 0;
                        // Past the end of the offset list, the bare latched brake is used.
                        if(HIITSprint.offset_freno_ripetizione.Count > 0 && hiit_sprint_step_index < HIITSprint.offset_freno_ripetizione.Count)
                            StatoFreno = (short) (freno_da_mettere + HIITSprint.offset_freno_ripetizione[hiit_sprint_step_index]);
                        else
                            StatoFreno = (short) freno_da_mettere;
                        // Shows the latched brake without the repetition offset.
                        textBox1.Text = freno_da_mettere + "";
                    }

                }
            }
        }

        /*--------HIIT SPRINT ---------*/

        private void save_sprint(List<ripetizione_sprint> lista, string file_name)
        {
            // Results go to the MD_SPRINT folder on the desktop, which is created when missing.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\MD_SPRINT";
            // A short date can contain '/', which is not allowed in a file name.
            string full_path = path + "\\" + file_name.Replace('/', '_');
            Directory.CreateDirectory(path);
            StreamWriter sw = new StreamWriter(full_path, false);

            // Values are separated by ';' with no quoting.
            sw.WriteLine("Durata;Max Watt;Avg Watt;Max Rpm; Avg Rpm; Max Bpm; Avg Bpm");
            foreach (var r in lista)
            {
                sw.WriteLine(string.Join(";",
                    (r.count * timer1.Interval / 1000f).ToString("0.0"),
                    r.max_watt,
                    r.avg_watt,
                    r.max_rpm,
                    r.avg_rpm,
                    r.max_bpm,
                    r.avg_bpm));
            }
            sw.WriteLine("Max Wat TOT; Max RPM Tot; Max BPM TOT; Avg Watt TOT; Avg RPM TOT; Avg BPM Tot");
            // The totals cover every recorded dAll sample, not just the repetitions.
            var campioni = this.dAll.ToList().FindAll(x => x.Tempo > TimeSpan.Zero);
            if (campioni != null && campioni.Count > 0)
            {
                uint maxWatt = campioni.Max(x => x.Potenza);
                uint maxRpm = campioni.Max(x => x.Rpm);
                int maxBpm = campioni.Max(x => x.heartrate);
                int avgWatt = (int) campioni.Average(x => x.Potenza);
                int avgRpm = (int) campioni.Average(x => x.Rpm);
                int avgBpm = (int) campioni.Average(x => x.heartrate);

                sw.WriteLine(string.Join(";",
                    maxWatt, maxRpm, maxBpm, avgWatt, avgRpm, avgBpm));
            }

            sw.Close();
        }


        /// <summary>
        /// If the sprint window is closed while a test is initialised, the results so far are saved
        /// and the program moves to the next step, as at a normal end.
        /// </summary>
        private void controlla_fine_sprint()
        {
            Form openForm = Application.OpenForms["FormSprintHiit"];
            if (hiit_sprint_inizializzato && openForm == null)
            {
                save_sprint(hiit_lista_ripetizioni,
                        TestEra.eradll.username_utente + "_sprint_" + DateTime.Now.ToShortDateString() + "_" + DateTime.Now.Hour +
                        "_" + DateTime.Now.Minute + ".csv");
                hiit_sprint_step_index = 0;
                hiit_sprint_num_fallimenti = 0;
                hiit_lista_ripetizioni.Clear();
                salta_avanti(TestEra.eradll.user.Tempo);
                hiit_sprint_inizializzato = false;
                hiit_sprint_recupero_start_time = 0;
                hiit_sprint_start_time = 0;
                VirtualRunStop();
            }
        }

        public static TimeSpan ElapsedTime;
    }
}
