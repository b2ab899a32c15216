/*
 * Runs several special program steps of the current trnData[indexALL] entry, each called
 * repeatedly with the current time: a HIIT sprint with recovery, a STOP wait, a Joule test, a
 * Joule progression and a one-shot FORZAPURA switch. It also derives watt, rpm and torque
 * references from a recorded test. Each routine reads its parameters from the vett_prog strings
 * and keeps its progress in Form1 fields between calls. The brake is driven by writing modoFreno2
 * and StatoFreno, and salta_avanti is called to move to the next program step. The inizializza_*
 * methods build step lists that the matching esegui_* methods then walk by time elapsed on
 * TestEra.eradll.user.Tempo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QUARIRIX.Properties;
using TestEra;
using System.Xml.Serialization;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        // sprint
        private void esegui_sprint_hiit(uint t)
        {
            // A pre_time_start of 0 means not yet set, so the first call latches t and the
            // pre-time window is measured from that moment.
            if (!pre_time_done)
            {
                if (pre_time_start < 1)
                {
                    pre_time_start = t;
                }
            }
            // For the first pre_time units after pre_time_start, only a fixed brake is applied and
            // no sprint data is collected.
            if ((t - pre_time_start) < pre_time)
            {
                #region pre tempo
                int freno_torno_zero_new;
                // The override rpm/watt pair is used only when both values are positive; otherwise
                // the standard reference pair is used. Either way the brake is computed from the
                // last accepted gear ratio in old_rapporto.
                if (HIITSprint.override_watt_riferimento > 0 && HIITSprint.override_rpm_riferimento > 0) freno_torno_zero_new = calcola_freno(old_rapporto, (short)HIITSprint.override_rpm_riferimento, (short)HIITSprint.override_watt_riferimento);
                else freno_torno_zero_new = calcola_freno(old_rapporto, (short)HIITSprint.rpm_riferimento, (short)HIITSprint.watt_da_fare);

                // The brake is cached in hiit_sprint_freno_da_mettere. Once it holds a value of 1
                // or more it is reused as is. For example, offset 10 and computed brake 120 give
                // 130 on the first call, and 130 is kept on later calls even if the ratio changes.
                int freno_da_mettere = (hiit_sprint_freno_da_mettere < 1) ? HIITSprint.offset_freno + freno_torno_zero_new : hiit_sprint_freno_da_mettere;
                hiit_sprint_freno_da_mettere = freno_da_mettere;
                // A computed brake under 1, or a total outside 0..maxF, only marks the step
                // description and returns, leaving the current brake untouched.
                if (freno_torno_zero_new < 1 || freno_da_mettere < 0 || freno_da_mettere > maxF)
                {
                    trnData[indexALL].desc = "RAPPORTO NON CORRETTO";
                    return;
                }
                // Mode 0 pairs StatoFreno with a brake value, as recovery type "B" does; mode 1
                // pairs it with watts, as type "W" does.
                modoFreno2 = 0;
                StatoFreno = (short)freno_da_mettere;

                VirtualRunStart();
                #endregion
            }
            else
            {
                // Once set, the flag keeps the pre-time block from re-latching pre_time_start for
                // the rest of the block.
                pre_time_done = true;

                // A new sprint starts only when neither a sprint nor a recovery is running: on the
                // first tick after pre-time, and after the end-of-block reset.
                if (hiit_sprint_start_time < 1 && hiit_sprint_recupero_start_time < 1)
                {
					hiit_sprint_start_time = t;
				}

				// salvo stato attuale
                hiit_rep_watt_list.Add(player.Watt);
                // These per-tick samples feed the repetition statistics. They are added before any
                // branch, so the lists are never empty when a sprint ends in the same call.
                hiit_rep_rpm_list.Add(player.RPM);
                hiit_rep_bpm_list.Add(player.HR);

                #region se è ora del recupero
                // A recovery start of 0 means no recovery is running, and the reset is then
                // harmless. For a real recovery, the index advances when it expires: a recovery
                // started at 100 with tempo_recupero 30 increments the step index at t=130 and
                // clears the start time.
                if ((t - hiit_sprint_recupero_start_time) >= HIITSprint.tempo_recupero)
                {
                    if (hiit_sprint_recupero_start_time != 0)
                    {
                        hiit_sprint_step_index++;
                    }
                    hiit_sprint_recupero_start_time = 0;
                }
                #region sono in recupero start
                // The recovery state holds only while a start time is set and its window has not
                // elapsed.
                if ((t - hiit_sprint_recupero_start_time) < HIITSprint.tempo_recupero && hiit_sprint_recupero_start_time != 0)
                {
                    // sono in recupero in ripetizione
                    hiit_sprint_is_recupero = true;
                    // first_step_done allows hiit_sprint_pre_freno_da_mettere to be computed
                    // further down once at least one recovery has taken place.
                    first_step_done = true;
                    // set freno
                    switch (HIITSprint.tipo_recupero)
                    {
                        case "S": // sprint
                            // Sprint-type recovery needs ver2[0] equal to "04" and firmware number
                            // 27 or more. Otherwise the brake is set to 0 and the step shows a
                            // firmware message.
                            if (TestEra.eradll.ver2[0] != "04" || firmware_version_last_number < 27)
                            {
                                modoFreno2 = 0;
                                StatoFreno = 0;
                                trnData[indexALL].desc = "AGGIORNARE FIRMWARE";
                                return;
                            }
                            VirtualRunStart();
                            // After the allowed number of failures, the brake is switched to the
                            // pre-brake already computed for the next HIIT step.
                            if (hiit_sprint_num_fallimenti >= HIITSprint.numero_fallimenti)
                            {
                                modoFreno2 = 0;
                                StatoFreno = (short)hiit_sprint_pre_freno_da_mettere;
                            }
                            break;
                        case "B": // freno
                            modoFreno2 = 0;
                            StatoFreno = (short)HIITSprint.freno_recupero;
                            break;
                        case "W": // w
                            modoFreno2 = 1;
                            StatoFreno = (short)HIITSprint.watt_recupero;
                            break;
                    }
                    // Samples taken during recovery are discarded, so the next repetition's
                    // statistics cover only sprint ticks.
                    hiit_rep_watt_list.Clear();
                    hiit_rep_rpm_list.Clear();
                    hiit_rep_bpm_list.Clear();
                }
                #endregion
                #region sono in recupero stop
                else
                {
                    // stacca il virtual run se è in attesa
                    VirtualRunStop();
                    hiit_sprint_is_recupero = false;
                    #region se finito\fallito
                    // The block ends when the step index passes numero_ripetizioni, or, with
                    // failure control on, when failures reach the limit. The repetitions are then
                    // saved to a CSV named with username, date, hour and minute, the state is
                    // reset and salta_avanti moves on. Because the sprint start is cleared, the
                    // sprint-end check below does not fire in this same call.
                    if (hiit_sprint_step_index > HIITSprint.numero_ripetizioni || (HIITSprint.controllo_fallimenti && hiit_sprint_num_fallimenti >= HIITSprint.numero_fallimenti))
                    {
						// fine step
						// salvo dati sprint
						save_sprint(hiit_lista_ripetizioni, TestEra.eradll.username_utente + "_sprint_" + DateTime.Now.ToShortDateString() + "_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + ".csv");

						// inizzializzo
						hiit_sprint_step_index = 0;
                        hiit_sprint_num_fallimenti = 0;
                        hiit_lista_ripetizioni.Clear();
                        salta_avanti(t);
                        hiit_sprint_inizializzato = false;
                        hiit_sprint_recupero_start_time = 0;
                        hiit_sprint_start_time = 0;
                    }
                    #endregion

                    #region se è finito lo sprint
                    // A sprint is over once HIITSprint.tempo has passed since its start; a start
                    // time of 0 means no sprint is running. Its statistics are stored and the
                    // recovery timer starts at t.
                    if ((t - hiit_sprint_start_time) >= HIITSprint.tempo && hiit_sprint_start_time != 0)
                    {
                        // comincio recupero
                        hiit_sprint_start_time = 0;
                        hiit_sprint_recupero_start_time = t;
                        ripetizione_sprint s = new ripetizione_sprint();
                        s.avg_watt = (int)hiit_rep_watt_list.Average();
                        s.max_watt = hiit_rep_watt_list.Max();
                        s.max_rpm = hiit_rep_rpm_list.Max();
                        s.avg_rpm = (int)hiit_rep_rpm_list.Average();
                        s.max_bpm = hiit_rep_bpm_list.Max();
                        s.avg_bpm = (int)hiit_rep_bpm_list.Average();
                        s.index_ripetizione = hiit_sprint_step_index;
                        // count is the number of ticks sampled during this sprint.
                        s.count = hiit_rep_watt_list.Count;
                        hiit_lista_ripetizioni.Add(s);
                        hiit_rep_watt_list.Clear();
                        hiit_rep_rpm_list.Clear();
                        hiit_rep_bpm_list.Clear();

                        // calcolo media watt e fallimenti

                        // recupero watt media prime 3
                        if (hiit_lista_ripetizioni.Count >= 3)
                        {
                            // The failure threshold is the mean of the first three repetitions'
                            // average or peak watts, depending on usa_media, using integer
                            // division. For example, averages of 300, 310 and 290 give 300.
                            hiit_sprint_watt_soglia_fallimento = (HIITSprint.usa_media) ? (hiit_lista_ripetizioni[0].avg_watt + hiit_lista_ripetizioni[1].avg_watt + hiit_lista_ripetizioni[2].avg_watt) / 3 : (hiit_lista_ripetizioni[0].max_watt + hiit_lista_ripetizioni[1].max_watt + hiit_lista_ripetizioni[2].max_watt) / 3;
                        }
                        else if (hiit_lista_ripetizioni.Count >= 2)
                        {
                            hiit_sprint_watt_soglia_fallimento = (HIITSprint.usa_media) ? (hiit_lista_ripetizioni[0].avg_watt + hiit_lista_ripetizioni[1].avg_watt) / 2 : (hiit_lista_ripetizioni[0].max_watt + hiit_lista_ripetizioni[1].max_watt) / 2;
                        }
                        else if (hiit_lista_ripetizioni.Count >= 1)
                        {
                            hiit_sprint_watt_soglia_fallimento = (HIITSprint.usa_media) ? hiit_lista_ripetizioni.First().avg_watt : hiit_lista_ripetizioni.First().max_watt;
                        }
                        // The minimum is soglia_fallimento percent of the threshold: a threshold
                        // of 300 at 90 gives 270.
                        int watt_minimo = (int)((hiit_sprint_watt_soglia_fallimento / 100f) * HIITSprint.soglia_fallimento);
                        hiit_sprint_soglia_fallimento_calcolata = watt_minimo;
                        // Failures are counted only from the fourth repetition on, because the
                        // first three set the threshold.
                        if (hiit_lista_ripetizioni.Count > 3 && s.avg_watt < watt_minimo) hiit_sprint_num_fallimenti++;
                    }
                    #endregion

                    #region check rapporto e calcolo freno
                    // il rapporto si aggiorna solo se la differenza supera .09 per più di 60 tick
                    float new_rapporto = calcola_rapporto(player.Kmh, player.RPM, 2095);
                    // With no valid ratio yet (0 or NaN), the new one is accepted at once.
                    if ((old_rapporto == 0 || float.IsNaN(old_rapporto))) old_rapporto = new_rapporto;
                    // The counter grows on every tick whose ratio differs by more than 0.09 and is
                    // not reset when the difference drops back. The 61st such tick therefore
                    // adopts the new ratio and restarts the count.
                    if (Math.Abs(old_rapporto - new_rapporto) > 0.09)
                    {
                        tick_calcola_rapporto++;
                        if (tick_calcola_rapporto > 60)
                        {
                            old_rapporto = new_rapporto;
                            tick_calcola_rapporto = 0;
                        }
                    }

                    int freno_torno_zero;
                    int offset_freno = HIITSprint.offset_freno;
                    if (HIITSprint.override_watt_riferimento > 0 && HIITSprint.override_rpm_riferimento > 0) freno_torno_zero = calcola_freno(old_rapporto, (short)HIITSprint.override_rpm_riferimento, (short)HIITSprint.override_watt_riferimento);
                    else freno_torno_zero = calcola_freno(old_rapporto, (short)HIITSprint.rpm_riferimento, (short)HIITSprint.watt_da_fare);
                    // The same caching as in pre-time applies: after the first valid value, the
                    // stored brake is kept.
                    int freno_da_mettere = (hiit_sprint_freno_da_mettere < 1) ? offset_freno + freno_torno_zero : hiit_sprint_freno_da_mettere;
					hiit_sprint_freno_da_mettere = freno_da_mettere;

					// setto hiit_sprint_pre_freno_da_mettere
					if (trnData[indexALL + 1].vett_prog[1].Contains("HIIT") && trnData[indexALL + 1].vett_prog[3] != null && trnData[indexALL + 1].vett_prog[3].Length > 0)
                    {
                        // When the next program entry is a HIIT step with a non-empty
                        // vett_prog[3], that field is parsed as the next offset (0 if it is not an
                        // integer). Only after a recovery has occurred is the pre-brake set to the
                        // base brake plus that offset.
                        int next_offset_freno;
                        if (!int.TryParse(trnData[indexALL + 1].vett_prog[3], out next_offset_freno)) next_offset_freno = 0;
                        if (first_step_done)
                        {
                            hiit_sprint_pre_freno_da_mettere = freno_torno_zero + next_offset_freno;
                        }
					}
                    else
                    {
						// Without a following HIIT step the pre-brake is 0, so a failure-ended
						// recovery applies brake 0.
						hiit_sprint_pre_freno_da_mettere = 0;
					}

                    // The pre-brake above is already updated even when this validity check returns
                    // early.
                    if (freno_torno_zero < 1 || freno_da_mettere < 0 || freno_da_mettere > maxF)
                    {
                        trnData[indexALL].desc = "RAPPORTO NON CORRETTO";
                        return;
                    }
                    modoFreno2 = 0;
                    StatoFreno = (short)freno_da_mettere;
                    // textBox1 mirrors the brake value just applied.
                    textBox1.Text = freno_da_mettere.ToString();
                    #endregion
                }
                #endregion
                #endregion
            }
        }

		// fine sprint

		private void esegui_stop(uint t)
        {
            // A STOP step holds a fixed brake value of 5 in brake mode for
            // trnData[indexALL].tempo, measured from its first call, and then advances. It needs
            // the same firmware level as sprint recovery.
            if (trnData[indexALL].vett_prog[1] == "STOP")
            {
                if (TestEra.eradll.ver2[0] != "04" || firmware_version_last_number < 27)
                {
                    modoFreno2 = 0;
                    StatoFreno = 0;
                    trnData[indexALL].desc = "AGGIORNARE FIRMWARE";
					return;
                }

                #region attesa
                trnData[indexALL].desc = "STOP";
                trnData[indexALL].rpm = "STOP";

                // primo giro
                if (stop_start_time < 1) stop_start_time = t;

                // se ho finito il tempo passo allo step successivo
                if (((t - stop_start_time)) >= trnData[indexALL].tempo)
                {
                    // passo 
                    stop_start_time = 0;
                    // The start time is cleared before advancing so the next STOP step times
                    // itself from scratch. The brake and virtual run are still set later in this
                    // same call.
                    salta_avanti(t);
                }
                #endregion
                modoFreno2 = 0;
                StatoFreno = 5;

                VirtualRunStart();
            }

            // STOP and SPRINTHIIT start and stop the virtual run in their own routines. Any other
            // step type, including PPTEST, leaves it running only while the step remains one of
            // these three.
            if (trnData[indexALL].vett_prog[1] != "STOP" && trnData[indexALL].vett_prog[1] != "SPRINTHIIT" && trnData[indexALL].vett_prog[1] != "PPTEST" && virtual_run)
            {
                VirtualRunStop();
            }
        }

        #region test joule
        /// <summary>
        /// The fields read are vett_prog[2] max watts, [3] watt increment, [4] step time, [5] total
        /// work, [6] suggested rpm, [7] description and [8] starting watts. The method returns true
        /// only when at least two steps were built.
        /// </summary>
        private bool inizializza_test_joule()
        {
            index_step_test_joule = 0;
            lista_step_test_joule.Clear();
            int watt_massimi = 0;
            int watt_iniziali = 0;
            int tempo_step = 0;
            int incremento_watt = 0;
            int totale_lavoro = 0;
            string descrizione = "-";
            string rpm_consigliati = "-";
            // The step list is already cleared before this check, so a non-TESTJOULE entry also
            // leaves the list empty.
            if (trnData[indexALL].vett_prog[1] == null || trnData[indexALL].vett_prog[1] != "TESTJOULE") return false;

            if (!int.TryParse(trnData[indexALL].vett_prog[2], out watt_massimi)) watt_massimi = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[3], out incremento_watt)) incremento_watt = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[4], out tempo_step)) tempo_step = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[5], out totale_lavoro)) totale_lavoro = 0;
            if (trnData[indexALL].vett_prog[6] != null) rpm_consigliati = trnData[indexALL].vett_prog[6];
            if (trnData[indexALL].vett_prog[7] != null) descrizione = trnData[indexALL].vett_prog[7];
            if (!int.TryParse(trnData[indexALL].vett_prog[8], out watt_iniziali)) watt_iniziali = 0;
            // Starting watts, step time, maximum watts and watt increment must all be positive, or
            // the test is not built.
            if (watt_iniziali < 1 || tempo_step < 1 || watt_massimi < 1 || incremento_watt < 1) return false;

            // il lavoro totale è sempre watt massimi per tempo dello step
            if (totale_lavoro != watt_massimi * tempo_step) totale_lavoro = watt_massimi * tempo_step;

            // Total work is forced to max watts × step time, so reaching max watts in the
            // constant-work phase keeps the original step time. Example: start 100, increment 50,
            // max 200, time 60 gives 100/150/200 W at 60 s each, then 250 W still at 60 s, 300 W
            // at 40 s, 350 W at 34 s. The work loop ends once watts exceed total work (12000
            // here).
            float tempo = tempo_step;
            int watt = watt_iniziali;
            // step a tempo costante fino ai watt massimi
            while (watt <= watt_massimi)
            {
                step_test_joule step = new step_test_joule();
                step.tempo = tempo;
                step.watt = watt;
                step.totale_lavoro = totale_lavoro;
                step.rpm_consigliati = rpm_consigliati;
                step.descrizione = descrizione;
                step.incremento_watt = incremento_watt;
                lista_step_test_joule.Add(step);
                watt += incremento_watt;
            }
            // step a lavoro costante, il tempo cala al crescere dei watt
            while (tempo >= 1f)
            {
                step_test_joule step = new step_test_joule();
                step.watt = watt;
                step.tempo = (int)Math.Round((double)tempo, 0);
                step.totale_lavoro = totale_lavoro;
                step.rpm_consigliati = rpm_consigliati;
                step.descrizione = descrizione;
                step.incremento_watt = incremento_watt;
                lista_step_test_joule.Add(step);
                watt += incremento_watt;
                tempo = (float)totale_lavoro / (float)watt;
            }
            // The timer for step 0 starts when the list is built.
            tempo_iniziale_test_joule = TestEra.eradll.user.Tempo;
            return lista_step_test_joule.Count > 1;
        }

        private void esegui_test_joule()
        {
            // If the FormTestJoule window is closed, salta_avanti is called, but the rest of this
            // method still runs in this call.
            Form form_test_joule = Application.OpenForms["FormTestJoule"];
            if (form_test_joule == null) salta_avanti(TestEra.eradll.user.Tempo);
            sotto_le_40(TestEra.eradll.user.Tempo);
            // The step advances when the index is already past the list or its time has elapsed.
            // Short-circuit evaluation keeps the list from being indexed past its end. Passing the
            // last step calls salta_avanti.
            if (index_step_test_joule >= lista_step_test_joule.Count || (float)(TestEra.eradll.user.Tempo - tempo_iniziale_test_joule) >= lista_step_test_joule[index_step_test_joule].tempo)
            {
                index_step_test_joule++;
                tempo_iniziale_test_joule = TestEra.eradll.user.Tempo;
                if (index_step_test_joule > lista_step_test_joule.Count - 1) salta_avanti(TestEra.eradll.user.Tempo);
            }
            if (index_step_test_joule < lista_step_test_joule.Count)
            {
                // With ver2[0] equal to "04" the watt target is sent in mode 1. Otherwise 5000 is
                // added to the watts and modoFreno2 is left as it was.
                if (TestEra.eradll.ver2[0] == "04")
                {
                    modoFreno2 = 1;
                    StatoFreno = (short)lista_step_test_joule[index_step_test_joule].watt;
                }
                else
                {
                    StatoFreno = (short)(5000 + lista_step_test_joule[index_step_test_joule].watt);
                }
            }
        }
        #endregion

        #region progressione joule
        /// <summary>
        /// The fields read are vett_prog[2] start watts, [3] end watts, [6] total work, [7] watt
        /// increment, [8] first step time, [9] rpm ramp time, [10]-[12] rpm start, end and
        /// increment, [14] description and [16] the massimale flag.
        /// </summary>
        private bool inizializza_progressione_joule()
        {
            lista_step_progressione_joule.Clear();
            index_step_progressione_joule = 0;
            tempo_iniziale_progressione_joule = 0;
            tempo_iniziale_progressione_joule_rpm = 0;
            int watt_iniziali = 0;
            int watt_finali = 0;
            int totale_lavoro = 0;
            int incremento_watt = 0;
            int tempo_primo_step = 0;
            int tempo_rampa_rpm = 0;
            int rpm_inizio = 0;
            int rpm_fine = 0;
            int incremento_rpm = 0;
            string descrizione = "";
            bool massimale = false;
            if (trnData[indexALL].vett_prog[1] == null || trnData[indexALL].vett_prog[1] != "PROJOULE") return false;

            if (!int.TryParse(trnData[indexALL].vett_prog[2], out watt_iniziali)) watt_iniziali = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[3], out watt_finali)) watt_finali = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[6], out totale_lavoro)) totale_lavoro = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[7], out incremento_watt)) incremento_watt = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[8], out tempo_primo_step)) tempo_primo_step = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[9], out tempo_rampa_rpm)) tempo_rampa_rpm = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[10], out rpm_inizio)) rpm_inizio = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[11], out rpm_fine)) rpm_fine = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[12], out incremento_rpm)) incremento_rpm = 0;
            if (trnData[indexALL].vett_prog[14] != null) descrizione = trnData[indexALL].vett_prog[14];
            if (!bool.TryParse(trnData[indexALL].vett_prog[16], out massimale)) massimale = false;
            // Without a watt increment the steps below would never end: no progression is built.
            if (incremento_watt < 1) return false;

            float tempo = tempo_primo_step;
            int watt = watt_iniziali;
            PJ_valore_rpm = rpm_inizio;
            // The rpm interval is the ramp time divided by the number of rpm increments. For
            // example, a 120 s ramp from 60 to 90 rpm in steps of 5 is 6 increments, giving a
            // change every 20 s.
            PJ_intervallo_tempo_rpm = (int)Math.Round((double)(tempo_rampa_rpm / (Math.Abs((float)rpm_fine - (float)rpm_inizio) / incremento_rpm)), 0);
            PJ_rpm_inizio = rpm_inizio;
            PJ_rpm_fine = rpm_fine;
            PJ_inremento_rpm = incremento_rpm;
            PJ_max = massimale;
            if (trnData[indexALL].vett_prog[10] != null) PJ_rpm_string = trnData[indexALL].vett_prog[10];

            // Only the first step uses tempo_primo_step; each later step lasts totale_lavoro /
            // watts, rounded. Example: 100 to 200 W by 50, total 6000, first time 60 gives 100 W
            // for 60 s, 150 W for 40 s and 200 W for 30 s. Decreasing runs mirror this downward.
            if (!massimale)
            {
                if (watt_iniziali < watt_finali)
                {
                    // progressione crescente
                    while (watt <= watt_finali)
                    {
                        step_progressione_joule step = new step_progressione_joule();
                        step.tempo_watt = (int)Math.Round((double)tempo, 0);
                        step.watt = watt;
                        step.descrizione = descrizione;
                        step.totale_lavoro = totale_lavoro;
                        step.incremento_watt = incremento_watt;
                        watt += incremento_watt;
                        tempo = (float)totale_lavoro / (float)watt;
                        lista_step_progressione_joule.Add(step);
                    }
                }
                else
                {
                    // progressione decrescente
                    while (watt >= watt_finali)
                    {
                        step_progressione_joule step = new step_progressione_joule();
                        step.tempo_watt = (int)Math.Round((double)tempo, 0);
                        step.watt = watt;
                        step.descrizione = descrizione;
                        step.totale_lavoro = totale_lavoro;
                        step.incremento_watt = incremento_watt;
                        watt -= incremento_watt;
                        tempo = (float)totale_lavoro / (float)watt;
                        lista_step_progressione_joule.Add(step);
                    }
                }
            }
            else
            {
                // fino a che lo step dura almeno un secondo
                while (tempo >= 1f)
                {
                    // In massimale mode, watts keep rising with no end value. The loop stops once
                    // the computed time rounds below 1 s, which happens when watts exceed
                    // totale_lavoro.
                    step_progressione_joule step = new step_progressione_joule();
                    step.tempo_watt = (int)Math.Round((double)tempo, 0);
                    step.watt = watt;
                    step.descrizione = descrizione;
                    step.totale_lavoro = totale_lavoro;
                    step.incremento_watt = incremento_watt;
                    watt += incremento_watt;
                    tempo = (float)totale_lavoro / (float)watt;
                    lista_step_progressione_joule.Add(step);
                }
            }
            tempo_iniziale_progressione_joule = TestEra.eradll.user.Tempo;
            tempo_iniziale_progressione_joule_rpm = TestEra.eradll.user.Tempo;
            // Both timers start now. As with the Joule test, a single-step list counts as failure.
            return lista_step_progressione_joule.Count > 1;
        }

        private void esegui_progressione_joule()
        {
            Form form_progressione_joule = Application.OpenForms["FormProgressioneJoule"];
            // A closed window or an exhausted list advances the program and returns without
            // touching the brake.
            if (form_progressione_joule == null || index_step_progressione_joule >= lista_step_progressione_joule.Count)
            {
                salta_avanti(TestEra.eradll.user.Tempo);
                return;
            }
            sotto_le_40(TestEra.eradll.user.Tempo);
            // The step index advances once its tempo_watt has elapsed since that step began.
            if (index_step_progressione_joule < lista_step_progressione_joule.Count && (TestEra.eradll.user.Tempo - tempo_iniziale_progressione_joule) >= lista_step_progressione_joule[index_step_progressione_joule].tempo_watt)
            {
                index_step_progressione_joule++;
                tempo_iniziale_progressione_joule = TestEra.eradll.user.Tempo;
            }
            // aggiorno gli rpm consigliati
            if ((TestEra.eradll.user.Tempo - tempo_iniziale_progressione_joule_rpm) >= PJ_intervallo_tempo_rpm)
            {
                // The suggested rpm moves one increment per interval toward rpm_fine and is
                // clamped there in either direction; for example, 60 to 90 by 5 goes 65, 70, … and
                // then holds at 90. Equal start and end values stay fixed.
                tempo_iniziale_progressione_joule_rpm = TestEra.eradll.user.Tempo;
                if (PJ_rpm_fine > PJ_rpm_inizio) PJ_valore_rpm = Math.Min(PJ_valore_rpm + PJ_inremento_rpm, PJ_rpm_fine);
                else if (PJ_rpm_fine < PJ_rpm_inizio) PJ_valore_rpm = Math.Max(PJ_valore_rpm - PJ_inremento_rpm, PJ_rpm_fine);
                else PJ_valore_rpm = PJ_rpm_inizio;
            }
            // The increment above can leave the index equal to Count, so this guard prevents
            // reading past the list. The brake encoding matches the Joule test.
            if (index_step_progressione_joule < lista_step_progressione_joule.Count)
            {
                if (TestEra.eradll.ver2[0] == "04")
                {
                    modoFreno2 = 1;
                    StatoFreno = (short)lista_step_progressione_joule[index_step_progressione_joule].watt;
                }
                else
                {
                    StatoFreno = (short)(5000 + lista_step_progressione_joule[index_step_progressione_joule].watt);
                }
            }
            // The step's rpm field shows the current suggested rpm as text.
            trnData[indexALL].rpm = PJ_valore_rpm.ToString();
        }
        #endregion

        #region forza pura
        private void controlla_forza_pura()
        {
            // A FORZAPURA step advances immediately, sets both forza-pura flags and clears fSTART.
            if (trnData[indexALL].vett_prog[1] != "FORZAPURA") return;
            salta_avanti(TestEra.eradll.user.Tempo);
            is_forza_pura = true;
            was_forza_pura = true;
            fSTART = false;
        }
        #endregion

        /// <summary>
        /// Converts km/h to m/s, divides by the gear ratio and by the circumference scaled by
        /// 1/1000, then multiplies by 60 for a per-minute value. Example: 36 km/h is 10 m/s; with
        /// ratio 2 and circumference 2000 this gives 10/2/2 = 2.5, × 60 = 150.
        /// </summary>
        private uint calcRpmBySpeedAndRatio(float speedKmh, float gearRatio, int circumference)
        {
            float velocita_ms = speedKmh * 1000f / 3600f;
            return (uint)(velocita_ms / gearRatio / (circumference / 1000f) * 60f);
        }

		#region test watt

		/// <summary>
		/// The watt and rpm references depend on tipo_test: "PI" uses the peak-power samples, "NM"
		/// plain averages, and "PS" a duration-scaled average. For any other type the previous
		/// references are kept, and torque and labels are still recomputed from them.
		/// </summary>
		private void CalcolaSlave(float perce_watt, List<MS_dataS> lista, string tipo_test)
        {
            if (tipo_test == "PI")
            {
                // The watt reference is perce_watt percent of the highest sample power.
                MS_max_watt_test_PI = lista.Max(r => r.Potenza);
                MS_watt_rif = (uint)(((float)MS_max_watt_test_PI / 100) * perce_watt);

                uint MS_watt_rif_65 = 0;
                uint MS_watt_rif_80 = 0;
                try
                {
                    MS_watt_rif_65 = (uint)(((float)MS_max_watt_test_PI / 100) * 65);
                    MS_watt_rif_80 = (uint)(((float)MS_max_watt_test_PI / 100) * 80);
                }
                catch (Exception)
                {
                }

                // Samples with power strictly between 65% and 80% of the peak supply the rpm
                // reference as their mean rpm. For a 1000 W peak, that is samples between 650 and
                // 800 W, exclusive.
                List<MS_dataS> picksDataFromTestList = lista.FindAll(c => c.Potenza > MS_watt_rif_65 && c.Potenza < MS_watt_rif_80);

                uint add_rpm_picco = 0;
                foreach (MS_dataS mSdata in picksDataFromTestList)
                {
                    add_rpm_picco += mSdata.Rpm;
                }

                // potenza giusta
                MS_dataS maxPotenzaMS = lista.Find(x => x.Potenza == MS_watt_rif);

                // When either threshold truncates to 0, the rpm comes instead from the sample
                // whose power exactly equals the watt reference.
                if (MS_watt_rif_65 == 0 || MS_watt_rif_80 == 0)
                {
                    MS_rpm_rif = maxPotenzaMS.Rpm;
                }
                else
                {
                    MS_rpm_rif = (uint)((float)add_rpm_picco / picksDataFromTestList.Count);
                }

            }
            else if (tipo_test == "NM")
            {
                // For "NM", both references are the plain means over all samples.
                uint add_watt_nm = 0;
                uint add_rpm_nm = 0;
                foreach (MS_dataS mSdata in lista)
                {
                    add_watt_nm += mSdata.Potenza;
                    add_rpm_nm += mSdata.Rpm;
                }
                MS_watt_rif = (uint)((float)add_watt_nm / lista.Count);
                MS_rpm_rif = (uint)((float)add_rpm_nm / lista.Count);
            }
            else if (tipo_test == "PS")
            {
                // The percentage is chosen by half of MS_dAll.Count, while the averages come from
                // lista. Below 60, a message is shown and the method returns without changing any
                // reference.
                int lenTrn = (MS_dAll.Count / 2);
                uint add_watt_ms = 0;
                uint add_rpm_ms = 0;
                foreach (MS_dataS mSdata in lista)
                {
                    add_watt_ms += mSdata.Potenza;
                    add_rpm_ms += mSdata.Rpm;
                }
                uint avg_watt_ms = (uint)((float)add_watt_ms / lista.Count);
                uint avg_rpm_ms = (uint)((float)add_rpm_ms / lista.Count);

                uint percentuale = 0;
                if (lenTrn >= 60 && lenTrn < 120) percentuale = 70;
                else if (lenTrn >= 120 && lenTrn < 300) percentuale = 80;
                else if (lenTrn >= 300 && lenTrn < 480) percentuale = 85;
                else if (lenTrn >= 480 && lenTrn < 600) percentuale = 90;
                else if (lenTrn >= 600 && lenTrn < 720) percentuale = 91;
                else if (lenTrn >= 720 && lenTrn < 810) percentuale = 92;
                else if (lenTrn >= 810 && lenTrn < 900) percentuale = 93;
                else if (lenTrn >= 900 && lenTrn < 1050) percentuale = 94;
                else if (lenTrn >= 1050 && lenTrn < 1200) percentuale = 96;
                else if (lenTrn >= 1200 && lenTrn < 1500) percentuale = 98;
                else if (lenTrn >= 1500 && lenTrn < 1800) percentuale = 99;
                else if (lenTrn >= 1800) percentuale = 100;
                else
                {
                    MessageBox.Show("Questo test non è valido, è troppo corto per permettere un ricalcolo automatico degli step successivi");
                    return;
                }

                // For example, an average of 300 W with lenTrn 200 falls in the 80% band, giving a
                // 240 W reference.
                MS_watt_rif = (uint)(((float)avg_watt_ms / 100) * percentuale);
                MS_rpm_rif = avg_rpm_ms;
            }

            // Torque comes from P = 2π·n·T/60, so T = 60·P / (2π·rpm). For example, 240 W at 90
            // rpm gives about 25.5 Nm.
            MS_nm_rif = (60 * (float)MS_watt_rif) / ((float)2 * (float)Math.PI * (float)MS_rpm_rif);

            // mostro e calcolo
            MS_calcola((int)MS_watt_rif, (int)MS_rpm_rif, MS_nm_rif);

            // The computed references replace the shared watt, rpm and torque references and are
            // shown on the labels.
            WattReference = (int)MS_watt_rif;
            RpmReference2 = (int)MS_rpm_rif;
            TorqueReference = MS_nm_rif;
            set_rif_labels(WattReference, RpmReference2, TorqueReference);
        }

        #endregion
    }
}
