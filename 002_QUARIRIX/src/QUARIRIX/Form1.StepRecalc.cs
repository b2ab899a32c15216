/*
 * Recalculates a training program held in dataGridView1 and the parallel trnData array from the
 * user's power, cadence and torque, and runs a course-based race and the brake set point.
 * MS_calcola walks the first 200 grid rows and handles those checked in column 5. For each, it
 * rewrites the vett_prog slots and grid cells by the row's Freno text, converting between watts,
 * rpm and newton metres with P = 2π·rpm·Nm/60, and then copies the grid cells back into trnData.
 * inizializza_gara parses '@'-separated legs into shared fields, opens FormCronoNmGara and makes
 * the first esegui_gara call; esegui_gara then adds up distance leg by leg and sets StatoFreno,
 * and finisci_gara clears that shared state for the next race. lancia_grafico and chiudi_grafico
 * start and kill an external chart program through the shared process1 object, and
 * inizializza_sost_watt loads the current row's watts into the brake.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Management;
using Newtonsoft.Json;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms.DataVisualization.Charting;
using System.Data.SqlServerCe;
using System.Runtime.Remoting.Messaging;
using TestEra;


namespace QUARIRIX
{
    public partial class Form1 : Form
    {



        /// <summary>
        /// Applies the power, cadence and torque offsets to each checked row, then stores the grid
        /// back into trnData. Returns false only when a steady-state row's Tempo cell doesn't parse
        /// as an integer. A steady-state row with a time below 1 second ends the row loop early,
        /// but the call still reaches the copy-back loop and returns true. Both loops index rows 0
        /// to 199 without checking a count, so the grid needs at least 200 rows.
        /// </summary>
        private bool MS_calcola(int MS_potenza, int MS_cadence, float MS_newtonmetro)
        {

            int watt_perce, rpm_perce, N_secondi, potenzaL, cadenceL, joule_seconds;
            float perce_Nm, NmDiffSalita, NmDiffFinale, watt_perce_Nm, watt_charge, rpm_charge, newton_charge;
            float fRpmBase, fRpmAlta, fwatt_PbRange, fwatt_PaRange, fwattM_tempoTot, fwattM_Finale, fwattM_Base;
            int temposaliscendi;
            int Rpm_def_b, Rpm_def_a, Bpm_cadenza_b, Bpm_tempid, Bpm_tempovol, TotPercentBPM;
            float userWATT_to_Nm_1, userWATT_to_Nm_2;
            int userWatt_tcb, userWatt_1, userWatt_2, userWatt_perce1, userWatt_perce2;
            // Running totals of joules and seconds over steady-state rows; they are local and
            // start from zero on each call.
            int jouleSEDUTA = 0;
            int tempoSEDUTA = 0;

            // Working copies of the arguments. TEST Nm rows set perce_Nm and cadenceL back to the
            // arguments, and no branch changes them in between, so every row sees the same
            // offsets.
            perce_Nm = MS_newtonmetro;
            cadenceL = MS_cadence;
            potenzaL = MS_potenza;



            // A row can enter more than one of the if blocks below; only PROG. RPM and its else
            // branch exclude each other.
            int next_tx = 0;
            while (next_tx < 200)
            {
                int totale_metri = 0;
                int metri_curva = 0;
                // The column 5 value is cast straight to bool, so each of the 200 rows must hold a
                // bool there.
                if (!(bool)dataGridView1.Rows[next_tx].Cells[5].Value) { next_tx++; continue; }




    

                //CRONO NM
                if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "Crono Nm Km")
                {
                    // Slot 2 holds legs separated by '@'. Each leg has '#' fields in this order:
                    // distance in km, climb, slope, final rpm, initial rpm, which is also the
                    // order the rebuild below writes them back.
                    string[] app_int = trnData[next_tx].vett_prog[2].Split('@');
                    int indice_app_int = 0;
                    int tempocrono = 0;
                    string strapp = string.Empty;
                    foreach (string stap in app_int)
                    {
                        // Parsing stops at the first leg without '#', including the empty piece
                        // after the trailing '@' this loop writes, and only the legs handled so
                        // far are rebuilt into slot 2.
                        if (!stap.Contains('#'))
                            break;

                        float distanza = 0, pendenza_salita = 0, pendenza = 0;
                        int rpm_iniziali = 0;
                        int rpm_finali = 0;
                        string tr_libere = "libere";
                        float velocita = 0;
                        int tsp = 0, tempo_step = 0;

                        string[] app_int_2 = stap.Split('#');

                        float.TryParse(app_int_2[0], out distanza);
                        float.TryParse(app_int_2[2], out pendenza);
                        float.TryParse(app_int_2[1], out pendenza_salita);

                        // -100 is the marker for "no cadence given". It is tested just below and
                        // stored in the rebuilt leg as "libere", with the initial rpm field kept as
                        // given, so the leg stays free on the next call.
                        if (!int.TryParse(app_int_2[4], out rpm_iniziali))
                            rpm_iniziali = -100;
                        int.TryParse(app_int_2[3], out rpm_finali);

                        // The climb is always recomputed as slope plus the user torque offset, so
                        // the stored climb read at index 1 is not used; slope 3.0 with offset 2
                        // gives climb 5.
                        pendenza_salita = pendenza + perce_Nm;

                        if (rpm_iniziali > -100)
                        {
                            // With an initial cadence, the final cadence becomes initial plus the
                            // user cadence offset, e.g. 70 + 10 = 80, and that number replaces
                            // "libere" in the rebuilt leg.
                            rpm_finali = rpm_iniziali + cadenceL;
                            tr_libere = rpm_finali.ToString();
                        }
                        else
                        {
                            rpm_iniziali = 0;
                        }

                        tsp = potenzaL;


                        // The slope is counted in steps of 0.5 before CalcolaVelocita, so 3.0
                        // becomes 6 and 2.7 truncates from 5.4 to 5.
                        int pendenza_intera = (int)(pendenza / 0.5); // trasformazione pendenza in intero
                        // The argument list matches the one in esegui_gara, with 75 in the place
                        // where esegui_gara passes the player weight.
                        velocita = CalcolaVelocita(tsp, pendenza_intera, 75, 0.01f, false); // m/s
                        // Leg time in seconds is km·1000 divided by m/s: 2 km at 5 m/s gives 400
                        // s. The int cast truncates, and the leg times add up into tempocrono for
                        // the Tempo cell.
                        tempo_step = (int)((distanza * 1000) / velocita);           //distanza::m -> (Km*1000)/velocita::m/s = tempo::sec    
                        tempocrono = tempocrono + tempo_step;

                        // The climb is written with no decimals and the slope with one, so a climb
                        // of 5.4 is stored as "5".
                        app_int[indice_app_int] = app_int_2[0] + "#" + pendenza_salita.ToString("0") + "#" + pendenza.ToString("0.0") + "#" + tr_libere + "#" + (tr_libere == "libere" ? app_int_2[4] : rpm_iniziali.ToString());
                        strapp = strapp + app_int[indice_app_int] + "@";
                        indice_app_int++;
                    }
                    dataGridView1.Rows[next_tx].Cells["Tempo"].Value = tempocrono.ToString();
                    // The climb and final cadence are recomputed from the slope and initial
                    // cadence, not from their stored values, so repeated calls with the same
                    // offsets give the same string.
                    trnData[next_tx].vett_prog[2] = strapp;
                }


                // Slot 2 holds passages separated by '#', each with '&' fields: base value,
                // torque, final torque, initial rpm and final rpm. The value -100 marks a field
                // that is missing or doesn't parse.
                if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "TEST Nm")
                {
                    int vNumStep = 0;
                    int i_NumRpm = -100, i_NumRpmF = -100;
                    float i_NumNm = -100, i_NumNmF = -100;


                    perce_Nm = MS_newtonmetro;
                    cadenceL = MS_cadence;


                    string[] allstep = trnData[next_tx].vett_prog[2].Split('#');  // divisione per singolo passaggio di salita ( split(#) )
                    string nuovo_allstep = string.Empty;
                    if (allstep.Count() > 0)
                        for (int ks = 0; ks < allstep.Count(); ks++)                      // ciclo per tutti i passaggi di salita
                        {
                            string[] OneStep = allstep[ks].Split('&');                    //divisione di un passaggio in inBASE, inSALITA, inRpm1, inRpm2
                            // The guard only checks for more than three fields, so a passage with
                            // exactly four fields has no final rpm and takes it as missing.
                            if (OneStep.Count() > 3)
                            {
                                vNumStep = 0;
                                if (!int.TryParse(OneStep[0], out vNumStep))    //carica pendenza di base (BASE)
                                {
                                    vNumStep = 0;
                                }

                                if (!float.TryParse(OneStep[1], out i_NumNm))    //carica pendenza di salita (BASE + SALITA)
                                {
                                    i_NumNm = -100;
                                }

                                if (!float.TryParse(OneStep[2], out i_NumNmF))    //carica pendenza di salita (BASE + SALITA)
                                {
                                    i_NumNmF = -100;
                                }

                                if (!int.TryParse(OneStep[3], out i_NumRpm))    //carica cadenza inziale
                                {
                                    i_NumRpm = -100;
                                }

                                if (OneStep.Count() < 5 || !int.TryParse(OneStep[4], out i_NumRpmF))    //carica cadenza finale
                                {
                                    i_NumRpmF = -100;
                                }
                                // Modifiche Nm, RPM
                                if (i_NumNm < 0 && i_NumNmF > -100)
                                    i_NumNm = perce_Nm + i_NumNmF;           // alza o abbassa di ciò eventualmente inserito nei tastini tastieri personali

                                // An initial rpm cell that is blank or "-" takes the user's
                                // cadence plus the final-rpm offset, when that offset is present;
                                // otherwise the initial rpm stays missing.
                                if ((OneStep[3] == null || OneStep[3] == "" || OneStep[3] == " " || OneStep[3] == "-") && i_NumRpmF > -100)
                                    i_NumRpm = cadenceL + i_NumRpmF;  // alza o abbassa di ciò eventualmente inserito nei tastini tastieri personali

                                // The passage is rebuilt as base&torque&finaltorque&rpm&finalrpm,
                                // with "-" for a missing torque or final value and "libere" for a
                                // missing initial rpm. For example, "2&-&3&-&5" with torque offset
                                // 10 and cadence 80 becomes "2&13&3&85&5". Once filled, the torque
                                // and rpm are stored as numbers, so a later call with other
                                // offsets leaves them as they are. Any negative torque, not only
                                // -100, counts as missing for the torque fill above.
                                allstep[ks] = vNumStep.ToString() + "&";      // cancello tutto ma lascio potenza di base

                                // riaggiungo a capo elimanato da split
                                if (i_NumNm > -100)
                                    allstep[ks] += i_NumNm.ToString()+"&";
                                else allstep[ks] += "-&";

                                if (i_NumNmF > -100)
                                    allstep[ks] += i_NumNmF.ToString()+"&";
                                else allstep[ks] += "-&";

                                if (i_NumRpm > -100)
                                    allstep[ks] += i_NumRpm.ToString() + "&";
                                else allstep[ks] += "libere&";


                                if (i_NumRpmF > -100)
                                    allstep[ks] += i_NumRpmF.ToString();
                                else allstep[ks] += "-";
                                
                                
                            }  // fine if vector nr.cifre = 5
                            // Passages are joined again with '#' in their original order; a
                            // passage with three or fewer fields is copied unchanged.
                            if (ks > 0)
                                nuovo_allstep += "#";
                            nuovo_allstep += allstep[ks];


                        }
                    trnData[next_tx].vett_prog[2] = nuovo_allstep;  // memorizzo gli step per next_tx programma train

                }

                // Slots 4 and 5 are torque offsets for the low and high ends, and slots 14 and 15
                // are cadence offsets. Nothing in this block changes unless the user torque
                // argument is non-zero.
                if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "PROG. Nm")
                {
                    // Nm -> W

                    if (!float.TryParse(trnData[next_tx].vett_prog[4], out NmDiffFinale))   //carica pendenza ridotta in _basso $
                        NmDiffFinale = 0;

                    if (!float.TryParse(trnData[next_tx].vett_prog[5], out NmDiffSalita))   //carica pendenza massima in _alto $
                        NmDiffSalita = 0;
                    if (!float.TryParse(trnData[next_tx].vett_prog[14], out fRpmBase))   //carica cadenza iniziale _rpm $ 
                        fRpmBase = 0;
                    if (!float.TryParse(trnData[next_tx].vett_prog[15], out fRpmAlta))   //carica cadenza finale _rpm_alto $
                        fRpmAlta = 0;


                    float new_nm = MS_newtonmetro;
                    int new_cad = MS_cadence;

                    if (new_nm != 0)      // area nm Programma Nm
                    {
                        // Low and high torque are the slot offsets plus the user torque; offsets 0
                        // and 10 with torque 30 give 30 and 40.
                        float rNm_b = NmDiffFinale + new_nm;
                        float rNm_a = NmDiffSalita + new_nm;

                        // An empty, blank or "0" initial rpm in slot 12 is filled from the cadence
                        // offsets plus the user cadence, into slots 12 and 13; offsets 0 and 20
                        // with cadence 80 give 80 and 100.
                        if ((trnData[next_tx].vett_prog[12] == "" || trnData[next_tx].vett_prog[12] == " ") || trnData[next_tx].vett_prog[12] == "0")
                        {
                            if (float.TryParse(trnData[next_tx].vett_prog[14], out  fRpmBase))   //carica cadenza iniziale _rpm $ 
                            {
                                int app_rpmB = (int)fRpmBase + new_cad;
                                trnData[next_tx].vett_prog[12] = app_rpmB.ToString();
                            }
                            if (float.TryParse(trnData[next_tx].vett_prog[15], out  fRpmAlta))   //carica cadenza finale _rpm_alto $
                            {
                                int app_rpmA = (int)fRpmAlta + new_cad;
                                trnData[next_tx].vett_prog[13] = app_rpmA.ToString();
                            }

                        }
                        else
                        {
                            int iNum = 0;
                            int.TryParse(trnData[next_tx].vett_prog[12], out iNum);
                            // A stored initial rpm is recomputed only when it is positive and no
                            // longer equals base offset plus cadence, as after a cadence change.
                            // fRpmBase here still holds slot 14 as parsed above, with 0 on
                            // failure.
                            if (iNum != (int)fRpmBase + new_cad && iNum > 0)
                            {
                                if (float.TryParse(trnData[next_tx].vett_prog[14], out fRpmBase))   //carica cadenza iniziale _rpm $ 
                                {
                                    int app_rpmB = (int)fRpmBase + new_cad;
                                    trnData[next_tx].vett_prog[12] = app_rpmB.ToString();  //$32
                                }
                                if (float.TryParse(trnData[next_tx].vett_prog[15], out fRpmAlta))   //carica cadenza finale _rpm_alto $
                                {
                                    int app_rpmA = (int)fRpmAlta + new_cad;
                                    trnData[next_tx].vett_prog[13] = app_rpmA.ToString();  //$33
                                }

                            }
                        }

                        // The high torque goes into slot 3 only when that slot is empty, while
                        // slot 2 is overwritten with the low torque on every call.
                        if (trnData[next_tx].vett_prog[3] == "") trnData[next_tx].vett_prog[3] = rNm_a.ToString("0.0"); // Nm_finale

                        trnData[next_tx].vett_prog[2] = rNm_b.ToString("0.0");
                        if (!float.TryParse(trnData[next_tx].vett_prog[13], out  fRpmAlta))   //carica cadenza finale $33 
                            fRpmAlta = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[12], out  fRpmBase))   //carica cadenza iniziale $32
                            fRpmBase = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[16], out fwatt_PbRange))   //$34
                            fwatt_PbRange = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[17], out fwatt_PaRange))   //carica moltiplicatore di intervallo su _alto $35
                            fwatt_PaRange = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[6], out fwattM_tempoTot))   //$19
                            fwattM_tempoTot = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[3], out fwattM_Finale)) //$30
                            fwattM_Finale = 0;
                        if (!float.TryParse(trnData[next_tx].vett_prog[2], out fwattM_Base))  //$29
                            fwattM_Base = 0;
                        // Time per up/down cycle is the rpm span divided by slot 16 and multiplied
                        // by slot 17: rpm 80 to 100 with 5 and 30 gives 20 / 5 * 30 = 120 s. With
                        // slot 16 at 0 the time is 0.
                        if (fwatt_PbRange != 0)
                            temposaliscendi = (int)(Math.Abs((fRpmBase) - fRpmAlta) / fwatt_PbRange * fwatt_PaRange);
                        else temposaliscendi = 0;

                        trnData[next_tx].vett_prog[8] = temposaliscendi.ToString();  // set time per ciclo di salite/discese
                        // When slot 7 is "0", empty or null, it is derived as cycle time divided
                        // by (torque span / total time in slot 6), and stays unset when either of
                        // those is 0. Otherwise slot 7 is a multiplier (1 if it doesn't parse),
                        // and the cycle time is recomputed as torque span / total time · slot 7,
                        // replacing slot 8.
                        if ((trnData[next_tx].vett_prog[7] == "0" || trnData[next_tx].vett_prog[7] == "") || trnData[next_tx].vett_prog[7] == null) // volume=0 oppure empty allora $20(NON USO IL VOLUME)
                        {
                            if (Math.Abs(fwattM_Base - fwattM_Finale) != 0)
                                if (fwattM_tempoTot != 0)
                                    trnData[next_tx].vett_prog[7] = (temposaliscendi / (Math.Abs(fwattM_Base - fwattM_Finale) / fwattM_tempoTot)).ToString(); //imposta tempo di base di ciascun passaggio salita/discesa
                        }
                        else // volume diverso da zero e da empty ($20)
                        {
                            float tempovolKM = 0;
                            if (!float.TryParse(trnData[next_tx].vett_prog[7], out tempovolKM)) tempovolKM = 1;
                            temposaliscendi = (int)(Math.Abs(fwattM_Base - fwattM_Finale) / fwattM_tempoTot * tempovolKM);
                            trnData[next_tx].vett_prog[8] = temposaliscendi.ToString(); //imposta tempo di base di ciascun passaggio salita/discesa 

                        }
                        // The grid shows the cycle time, the low torque and the initial rpm from
                        // slot 12.
                        dataGridView1.Rows[next_tx].Cells["Tempo"].Value = temposaliscendi.ToString();           //imposta time in tabella
                        dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value = fwattM_Base.ToString();       //imposta newton in tabella
                        dataGridView1.Rows[next_tx].Cells["Rpm"].Value = trnData[next_tx].vett_prog[12];       //imposta rpm in tabella

                        float Rpm = 0;
                        float.TryParse(dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString(), out Rpm);
                        // Power from cadence and torque: 80 rpm at 30 Nm gives about 251 W. An Rpm
                        // text that doesn't parse gives 0 W.
                        float watt_conv_Nm = 2 * (float)Math.PI * Rpm * fwattM_Base / 60;
                        dataGridView1.Rows[next_tx].Cells["Watt"].Value = watt_conv_Nm.ToString("###0");
                        trnData[next_tx].vett_prog[1] = "G";
                    }

                }//fine

                // Slots 5 and 6 are low and high cadence offsets added to the user cadence and
                // stored in slots 2 and 3. Slot 7 divides the rpm span and slot 8 multiplies it to
                // give the row time.
                if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "PROG. RPM")
                {
                    //Base Rpm Program  //
                    if (!int.TryParse(trnData[next_tx].vett_prog[5], out Rpm_def_b))   //carica pendenza ridotta in _basso
                        Rpm_def_b = 0;

                    if (!int.TryParse(trnData[next_tx].vett_prog[6], out Rpm_def_a))   //carica pendenza massima in _alto
                        Rpm_def_a = 0;
                    int Cadencerpm_def = MS_cadence;
                    if (!int.TryParse(trnData[next_tx].vett_prog[4], out Bpm_cadenza_b))   //carica pendenza bpm
                        Bpm_cadenza_b = 0;

                    if (!int.TryParse(trnData[next_tx].vett_prog[7], out Bpm_tempid))   //carica pendenza bpm
                        Bpm_tempid = 0;

                    if (!int.TryParse(trnData[next_tx].vett_prog[8], out Bpm_tempovol))   //carica pendenza tempo volume
                        Bpm_tempovol = 0;
                    int RPM_basso = Cadencerpm_def + Rpm_def_b;
                    int RPM_alto = Cadencerpm_def + Rpm_def_a;
                    trnData[next_tx].vett_prog[2] = RPM_basso.ToString();
                    trnData[next_tx].vett_prog[3] = RPM_alto.ToString();

                    // Tempo is set only when all four values are non-zero, and the division is
                    // integer. Cadence 80 with offsets -10 and +10, slot 7 at 6 and slot 8 at 30
                    // gives 20 / 6 = 3, then 90 s.
                    if (Bpm_tempid != 0 && RPM_basso != 0 && RPM_alto != 0 && Bpm_tempovol != 0)
                    {
                        dataGridView1.Rows[next_tx].Cells["Tempo"].Value = (Math.Abs(RPM_alto - RPM_basso) / Bpm_tempid * Bpm_tempovol).ToString();
                        dataGridView1.Rows[next_tx].Cells["Rpm"].Value = RPM_basso.ToString();          // rpm base di passaggio
                    }
                    // The description is rebuilt on every call from slots 2 and 3, e.g. "PROG. RPM
                    // :70 >90".
                    dataGridView1.Rows[next_tx].Cells["Descrizione"].Value = "PROG. RPM :" + trnData[next_tx].vett_prog[2] + " >" + trnData[next_tx].vett_prog[3];

                }
                else
                {
                    // Every row type except PROG. RPM reaches this branch, so Crono, TEST and
                    // PROG. Nm rows also get their BPM cell here. BPM is a percentage of bpmRIF
                    // when that is positive and of hMAx otherwise; 80% of 150 gives 120. A
                    // percentage of 0, or one that doesn't parse, leaves BPM unchanged.
                    if (dataGridView1.Rows[next_tx].Cells["perceBPM"].Value != null)
                    {
                        if (!int.TryParse(dataGridView1.Rows[next_tx].Cells["perceBPM"].Value.ToString(), out TotPercentBPM)) // iTotPercentualeBPM
                            TotPercentBPM = 0;
                        int bpmMax = hMAx;
                        int bpmRif = bpmRIF;
                        if (bpmRif > 0)
                        {
                            if (TotPercentBPM != 0)
                                dataGridView1.Rows[next_tx].Cells["BPM"].Value = (bpmRIF * ((TotPercentBPM / 100f))).ToString("0");  // set BPM valore riferimento
                        }
                        else
                        {
                            if (TotPercentBPM != 0)
                                dataGridView1.Rows[next_tx].Cells["BPM"].Value = (bpmMax * (TotPercentBPM / 100f)).ToString("0");  // set BPM valore max %
                        }
                    }

                    //PROGRAMMA WATT

                    if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "PROG. W")
                    {

                        // WATT -> Nm

                        if (!float.TryParse(trnData[next_tx].vett_prog[6], out userWATT_to_Nm_1))   //carica pendenza ridotta in _basso
                            userWATT_to_Nm_1 = 0;

                        // Slot 6 is the step divisor, slot 7 the time per step and slot 8 the
                        // total time. Slots 13 and 14 are low and high offsets, with -100 for
                        // missing, and slots 4 and 5 are percentages of the user power.
                        if (!float.TryParse(trnData[next_tx].vett_prog[7], out userWATT_to_Nm_2))   //carica pendenza massima in _alto
                            userWATT_to_Nm_2 = 0;

                        if (!int.TryParse(trnData[next_tx].vett_prog[8], out userWatt_tcb))   //carica pendenza trasformazione peso da _cb (Y)
                            userWatt_tcb = 0;

                        if (!int.TryParse(trnData[next_tx].vett_prog[13], out userWatt_1))  //carica pendenza WATT ridotta in _Bpb
                            userWatt_1 = -100;

                        if (!int.TryParse(trnData[next_tx].vett_prog[14], out userWatt_2))   //carica pendenza WATT massimi  in _Bpa
                            userWatt_2 = -100;

                        if (!int.TryParse(trnData[next_tx].vett_prog[4], out userWatt_perce1))   //carica pendenza WATT PERC ridotta in _perceW1_!
                            userWatt_perce1 = 0;

                        if (!int.TryParse(trnData[next_tx].vett_prog[5], out userWatt_perce2))   //carica pendenza WATT PERC massimi  in _perceW2_!
                            userWatt_perce2 = 0;

                        // With both percentages set, the low and high watts in slots 2 and 3
                        // follow the user power: 60% and 90% of 200 W give 120 and 180. If either
                        // percentage is 0, the stored watts stay as they are.
                        if (userWatt_perce1 != 0 && userWatt_perce2 != 0)
                        {
                            trnData[next_tx].vett_prog[2] = (potenzaL * (userWatt_perce1 / 100f)).ToString("0");
                            trnData[next_tx].vett_prog[3] = (potenzaL * (userWatt_perce2 / 100f)).ToString("0");
                        }
                        int iTemp = 0, iTemp2 = 0;
                        int iTemp3 = -100, iTemp4 = -100;
                        int iTemp5 = 0;
                        // The stored rpm in slots 11 and 12 are cleared when both are non-zero and
                        // the offsets in slots 13 and 14 differ, so they get rebuilt below. Slot
                        // 15 is then set to "1" when it is 0 or doesn't parse, since a failed
                        // TryParse leaves 0.
                        if (int.TryParse(trnData[next_tx].vett_prog[11], out iTemp))   //carica $43
                        {
                            if (int.TryParse(trnData[next_tx].vett_prog[12], out iTemp2)) //carica$44
                            {
                                if (iTemp != 0 && iTemp2 != 0) // $43 $44  in RPM
                                {
                                    if (userWatt_1 != userWatt_2)  //WATT_1!=WATT_2
                                    {
                                        trnData[next_tx].vett_prog[11] = "";               //cancello $43 e $44
                                        trnData[next_tx].vett_prog[12] = "";
                                    }
                                    int.TryParse(trnData[next_tx].vett_prog[15], out iTemp5);   //carica $45
                                    if (iTemp5 == 0)
                                    {
                                        trnData[next_tx].vett_prog[15] = "1";             //metto $45 a 1
                                    }
                                }

                            }
                        }
                        // When slots 13 and 14 both parse with values above -100, slots 11 and 12
                        // are cleared whatever the test above decided, and slot 15 is set the same
                        // way.
                        if (int.TryParse(trnData[next_tx].vett_prog[13], out iTemp3))   //carica $35 Watt in Basso $43
                        {
                            if (int.TryParse(trnData[next_tx].vett_prog[14], out iTemp4))  //carica $36 Watt in Alto $44
                            {
                                if (iTemp3 > -100 && iTemp4 > -100)                //Condiz1 $35 >-100and $36>-100
                                {
                                    trnData[next_tx].vett_prog[11] = "";              //cancello $43 e $44
                                    trnData[next_tx].vett_prog[12] = "";
                                    int.TryParse(trnData[next_tx].vett_prog[15], out iTemp5);   //carica $45
                                    if (iTemp5 == 0)
                                    {
                                        trnData[next_tx].vett_prog[15] = "1";         //metto $45 a 1
                                    }
                                }

                            }

                        }
                        // Empty, "0" or null rpm slots are refilled as offset plus the user
                        // cadence; offset -5 with cadence 80 gives 75. With a cadence of 0 they
                        // are left as they are.
                        if (userWatt_1 > -100 || userWatt_2 > -100)   //condizione $35 >-100 or $36 >-100
                        {
                            if (userWatt_1 > -100)             //condizione $35 >-100 RPM in Basso $43
                            {
                                if (cadenceL != 0)
                                {
                                    if (trnData[next_tx].vett_prog[11] == "" || trnData[next_tx].vett_prog[11] == "0" || trnData[next_tx].vett_prog[11] == null)
                                        trnData[next_tx].vett_prog[11] = (userWatt_1 + cadenceL).ToString();   // carica $43 = WATT Ridotti + tastino Watt
                                }

                            }
                            if (userWatt_2 > -100)           //condizione $36 >-100  RPM in Alto $44
                            {
                                if (cadenceL != 0)
                                {
                                    if (trnData[next_tx].vett_prog[12] == "" || trnData[next_tx].vett_prog[12] == "0" || trnData[next_tx].vett_prog[12] == null)
                                        trnData[next_tx].vett_prog[12] = (userWatt_2 + cadenceL).ToString();    // carica $44 = WATT Massimi + tastino Watt
                                }
                            }
                        }

                        // Low and high watts and the initial rpm are read back after the changes
                        // above, each with 0 on failure.
                        if (!int.TryParse(trnData[next_tx].vett_prog[2], out iTemp)) iTemp = 0;         //carica $29
                        if (!int.TryParse(trnData[next_tx].vett_prog[3], out iTemp2)) iTemp2 = 0;       //carica $30

                        if (!int.TryParse(trnData[next_tx].vett_prog[11], out iTemp3)) iTemp3 = 0;      //carica $43

                        // On first use, with both slots 6 and 7 at 0, the step time is derived as
                        // the total time divided by the watt span, and the divisor is set to 1.
                        // Equal low and high watts give no span, and nothing is derived.
                        if (userWatt_tcb > 0 && userWATT_to_Nm_2 == 0 && userWATT_to_Nm_1 == 0 && iTemp2 != iTemp) //x caricare per la prima volta $35
                        {
                            // For example, a total of 600 s over 120 to 180 W gives 600 / 60 = 10
                            // s per step, an integer result.
                            trnData[next_tx].vett_prog[7] = (userWatt_tcb / (Math.Abs(iTemp2 - iTemp))).ToString();   //$35
                            trnData[next_tx].vett_prog[6] = "1";

                            if (!float.TryParse(trnData[next_tx].vett_prog[6], out userWATT_to_Nm_1)) userWATT_to_Nm_1 = 0;

                            if (!float.TryParse(trnData[next_tx].vett_prog[7], out  userWATT_to_Nm_2)) userWATT_to_Nm_2 = 0;
                        }
                        // With all four values non-zero, Tempo is span / divisor · step time plus
                        // one more step time, and slot 8 holds the same without the extra step: 60
                        // / 1 * 10 + 10 = 610 s shown, 600 stored. The int casts make the division
                        // integer.
                        if (userWATT_to_Nm_2 != 0 && userWATT_to_Nm_1 != 0 && iTemp2 != 0 && iTemp != 0)
                        {
                            dataGridView1.Rows[next_tx].Cells["Tempo"].Value = (Math.Abs(iTemp2 - iTemp) / (int)userWATT_to_Nm_1 * (int)userWATT_to_Nm_2 + (int)userWATT_to_Nm_2).ToString();
                            trnData[next_tx].vett_prog[8] = (Math.Abs(iTemp2 - iTemp) / (int)userWATT_to_Nm_1 * (int)userWATT_to_Nm_2).ToString();
                            dataGridView1.Rows[next_tx].Cells["Watt"].Value = iTemp.ToString();  // set WATT in basso + AG
                            // An Rpm cell holding "libere" is not overwritten.
                            if (dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString() != "libere")
                                dataGridView1.Rows[next_tx].Cells["Rpm"].Value = iTemp3.ToString();    // set RPM in basso + AG
                        }


                        float rWatt;
                        float rRpMiniz;
                        float rNewton;
                        if (dataGridView1.Rows[next_tx].Cells["Watt"].Value != null && dataGridView1.Rows[next_tx].Cells["Watt"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["Watt"].Value.ToString(), out rWatt)) rWatt = 0; }
                        else rWatt = 0;
                        if (dataGridView1.Rows[next_tx].Cells["Rpm"].Value != null && dataGridView1.Rows[next_tx].Cells["Rpm"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString(), out rRpMiniz)) rRpMiniz = 0; }
                        else rRpMiniz = 0;
                        if (dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value != null && dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value.ToString(), out rNewton)) rNewton = 0; }// x ridare la coppia preimpostata mentre avanzo con i watt
                        else rNewton = 0;
                        // Torque follows from watts and rpm, Nm = 60·W/(2π·rpm): 120 W at 80 rpm
                        // gives about 14.32 Nm. If either value is 0 or doesn't parse, the
                        // NewtonMetro cell keeps its value.
                        if (rRpMiniz > 0 && rWatt > 0)
                        {
                            rNewton = 60 * rWatt / (2 * (float)Math.PI * rRpMiniz);
                            dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value = rNewton.ToString("####0.00");
                        }
                        dataGridView1.Rows[next_tx].Cells["Descrizione"].Value = "PROG. W :" + trnData[next_tx].vett_prog[2] + " >" + trnData[next_tx].vett_prog[3] + " " + trnData[next_tx].vett_prog[10];
                    }
                    else if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() != "PROG. Nm" && dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() != "TEST Nm" && dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() != "Crono Nm Km")
                    {
                        //steady state
                        if (!int.TryParse(dataGridView1.Rows[next_tx].Cells["Tempo"].Value.ToString(), out N_secondi)) // lettura secondi
                        {
                            // The message appears only for the first row, but a row at any index
                            // whose time doesn't parse ends the call with false. The vett_prog
                            // changes already made to earlier rows remain, and the copy-back loop
                            // is skipped.
                            if (next_tx == 0)
                                MessageBox.Show("Nessun valore TEMPO di allenamento", "Errore valore Tempo(sec)", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return false;
                        }
                        if (N_secondi < 1)//conversione in sec  
                        {
                            if (next_tx == 0)
                                MessageBox.Show("Nessun valore TEMPO di allenamento", "Errore valore Tempo(sec)", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            // break leaves the row loop, so later rows are not recalculated, but
                            // the copy-back loop still runs and the call returns true.
                            break;
                        }
                        if (potenzaL > 0)
                        {
                            if (dataGridView1.Rows[next_tx].Cells["PerceW"].Value != null)
                            {
                                if (int.TryParse(dataGridView1.Rows[next_tx].Cells["PerceW"].Value.ToString(), out watt_perce)) // lettura potenza % utente
                                {
                                    // Watts are the PerceW percentage of the user power; 75% of
                                    // 200 gives 150. With power 0 the cell keeps its value.
                                    dataGridView1.Rows[next_tx].Cells["Watt"].Value = (potenzaL * ((watt_perce / 100f))).ToString("0");  // set watt  $24 
                                }
                            }
                        }
                        if (cadenceL > 0)
                        {
                            if (dataGridView1.Rows[next_tx].Cells["PerceR"].Value != null)
                            {
                                if (int.TryParse(dataGridView1.Rows[next_tx].Cells["PerceR"].Value.ToString(), out rpm_perce)) // lettura cadenza % utente
                                {
                                    // Rows painted LightGreen keep their Rpm cell. Otherwise rpm
                                    // is the user cadence plus the PerceR offset, e.g. 80 + 5 =
                                    // 85.
                                    if (dataGridView1.Rows[next_tx].DefaultCellStyle.BackColor != Color.LightGreen)
                                        dataGridView1.Rows[next_tx].Cells["Rpm"].Value = (cadenceL + rpm_perce).ToString();  // set rpm $25
                                }
                            }
                        }
                        if (perce_Nm > 0)
                        {
                            if (dataGridView1.Rows[next_tx].Cells["perceN"].Value != null)
                            {
                                if (float.TryParse(dataGridView1.Rows[next_tx].Cells["perceN"].Value.ToString(), out watt_perce_Nm)) // lettura coppia utente
                                {
                                    // Torque is the user torque plus the perceN offset, and is set
                                    // only when the user torque is positive.
                                    dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value = (perce_Nm + watt_perce_Nm).ToString();  // set newton $23
                                }
                            }
                        }
                        if (dataGridView1.Rows[next_tx].Cells["Watt"].Value != null && dataGridView1.Rows[next_tx].Cells["Watt"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["Watt"].Value.ToString(), out watt_charge)) watt_charge = 0; }
                        else watt_charge = 0;
                        if (dataGridView1.Rows[next_tx].Cells["Rpm"].Value != null && dataGridView1.Rows[next_tx].Cells["Rpm"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString(), out rpm_charge)) rpm_charge = 0; }
                        else rpm_charge = 0;
                        if (dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value != null && dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value != "")
                        { if (!float.TryParse(dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value.ToString(), out newton_charge)) newton_charge = 0; }
                        else newton_charge = 0;
                        // Whichever of watts, rpm and torque is missing is derived from the other
                        // two, in a fixed order. With all three present, AUTO Nm rows recompute
                        // watts from rpm and torque, while other rows recompute torque from watts
                        // and rpm.
                        if (dataGridView1.Rows[next_tx].Cells["Freno"].Value.ToString() == "AUTO Nm")
                        {
                            if (newton_charge > 0 && rpm_charge > 0)
                            {
                                watt_charge = 2 * (float)Math.PI * rpm_charge * newton_charge / 60;
                                dataGridView1.Rows[next_tx].Cells["Watt"].Value = watt_charge.ToString("####0");
                            }
                            else if (newton_charge > 0 && watt_charge > 0)
                            {
                                rpm_charge = 60 * watt_charge / (2 * (float)Math.PI * newton_charge);
                                if (dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString() != "libere")
                                    dataGridView1.Rows[next_tx].Cells["Rpm"].Value = rpm_charge.ToString("####0");
                            }
                            else if (rpm_charge > 0 && watt_charge > 0)
                            {
                                newton_charge = 60 * watt_charge / (2 * (float)Math.PI * rpm_charge);
                                dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value = newton_charge.ToString("####0.00");
                            }

                        }
                        else
                        {
                            // For example, 200 W at 80 rpm gives about 23.87 Nm.
                            if (rpm_charge > 0 && watt_charge > 0)
                            {
                                newton_charge = 60 * watt_charge / (2 * (float)Math.PI * rpm_charge);
                                dataGridView1.Rows[next_tx].Cells["NewtonMetro"].Value = newton_charge.ToString("####0.00");
                            }
                            else if (newton_charge > 0 && rpm_charge > 0)
                            {
                                watt_charge = 2 * (float)Math.PI * rpm_charge * newton_charge / 60;
                                dataGridView1.Rows[next_tx].Cells["Watt"].Value = watt_charge.ToString("####0");
                            }
                            else if (newton_charge > 0 && watt_charge > 0)
                            {
                                rpm_charge = 60 * watt_charge / (2 * (float)Math.PI * newton_charge);
                                if (dataGridView1.Rows[next_tx].Cells["Rpm"].Value.ToString() != "libere")
                                    dataGridView1.Rows[next_tx].Cells["Rpm"].Value = rpm_charge.ToString("####0");
                            }

                        }

                        // Joules are seconds times whole watts: 300 s at 200.6 W gives 300 * 200 =
                        // 60000. A conversion exception is swallowed, and that row adds nothing to
                        // the totals.
                        try
                        {
                            N_secondi = Convert.ToInt32(dataGridView1.Rows[next_tx].Cells["Tempo"].Value); //read_init
                            if (N_secondi > 0 && watt_charge > 0)
                            {
                                joule_seconds = N_secondi * (int)watt_charge;
                                dataGridView1.Rows[next_tx].Cells["joule"].Value = joule_seconds.ToString("0");
                                jouleSEDUTA = jouleSEDUTA + joule_seconds;


                            }
                            if (N_secondi > 0)
                                tempoSEDUTA = tempoSEDUTA + N_secondi;     //tempo in secondi


                        }
                        catch
                        { }
                    }//fine else PROG.W                                    
                }
                next_tx++;
            } //fine ciclo leggi tutto il datagridview1
         
            //finear memorizzo i dati in tutte le prig_
            int iii = 0;
            // Copies each checked row's grid cells into trnData; a null cell becomes empty text or
            // 0.
            while (iii < 200)
            {
                if (!(bool)dataGridView1.Rows[iii].Cells[5].Value) { iii++; continue; }

                if (dataGridView1.Rows[iii].Cells["Rapporto"].Value == null) trnData[iii].rapp = "";
                else trnData[iii].rapp = dataGridView1.Rows[iii].Cells["Rapporto"].Value.ToString();   //rapp
                // The Freno cell holds names such as "PROG. W", which don't parse as integers, so
                // freno is stored as 0 for those rows.
                if (!int.TryParse(dataGridView1.Rows[iii].Cells["Freno"].Value == null ? "" : dataGridView1.Rows[iii].Cells["Freno"].Value.ToString(), out trnData[iii].freno))
                    trnData[iii].freno = 0;
                if (!int.TryParse(dataGridView1.Rows[iii].Cells["Tempo"].Value == null ? "" : dataGridView1.Rows[iii].Cells["Tempo"].Value.ToString(), out trnData[iii].tempo))
                    trnData[iii].tempo = 0;//s
                if (dataGridView1.Rows[iii].Cells["Watt"].Value == null) trnData[iii].watt = string.Empty;
                else trnData[iii].watt = dataGridView1.Rows[iii].Cells["Watt"].Value.ToString();   //imposto watt per sicurezza
                if (dataGridView1.Rows[iii].Cells["Rpm"].Value == null) trnData[iii].rpm = string.Empty;
                else trnData[iii].rpm = dataGridView1.Rows[iii].Cells["Rpm"].Value.ToString();    // set rpm per sicurezza
                if (dataGridView1.Rows[iii].Cells["BPM"].Value == null) trnData[iii].bpm = string.Empty;
                else trnData[iii].bpm = dataGridView1.Rows[iii].Cells["BPM"].Value.ToString();    // set BPM per sicurezza
                if (dataGridView1.Rows[iii].Cells["Descrizione"].Value == null) trnData[iii].desc = "";
                else trnData[iii].desc = dataGridView1.Rows[iii].Cells["Descrizione"].Value.ToString(); // set descrizione step allenamento
                // MediaValori maps Min, Med and Max to 1, 2 and 3; any other text, or null, maps
                // to 0.
                if (dataGridView1.Rows[iii].Cells["MediaValori"].Value == null)
                {
                    trnData[iii].mediaV = 0;
                }
                else
                {
                    if (dataGridView1.Rows[iii].Cells["MediaValori"].Value.ToString() == "Min")
                        trnData[iii].mediaV = 1;
                    else if (dataGridView1.Rows[iii].Cells["MediaValori"].Value.ToString() == "Med")
                        trnData[iii].mediaV = 2;
                    else if (dataGridView1.Rows[iii].Cells["MediaValori"].Value.ToString() == "Max")
                        trnData[iii].mediaV = 3;
                    else trnData[iii].mediaV = 0;
                }

                // memorizzo il nome del file
                nomeALL = textBox1.Text;


                iii++;
            }  // fine trasferimento dati in trnData[iii]

            return true;
        }


        /// <summary>
        /// Kills the process that lancia_grafico started through the shared process1 object.
        /// </summary>
        private void chiudi_grafico()
        {
            process1.Kill();
        }
        /// <summary>
        /// Starts RalvaLio.exe from the application folder unless a process with that name is
        /// already running. Any failure is silently ignored.
        /// </summary>
        private void lancia_grafico()
        {
            try
            {
                // avvio RalvaLio.exe
                if (graficiAttivi() == 0)
                {
                    process1.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "RalvaLio.exe");
                    // The second argument depends on the recovery mode. Mode 1 and unknown modes
                    // pass PI_soglia_recupero as it is, while mode 0 turns it into that percentage
                    // of player.piccoHR and mode 2 of player.piccoWatt; 70 with piccoHR 200 gives
                    // 140.
                    if (PI_tipo_recupero == 1)
                        process1.StartInfo.Arguments = "IgraphMD " + PI_tipo_recupero.ToString() + " " + PI_soglia_recupero.ToString();
                    else if (PI_tipo_recupero == 0)
                    {
                        int soglia = (int)(player.piccoHR / 100f * PI_soglia_recupero);
                        process1.StartInfo.Arguments = "IgraphMD " + PI_tipo_recupero + " " + soglia.ToString("0");
                    }
                    else if (PI_tipo_recupero == 2)
                    {
                        int soglia = (int)(player.piccoWatt / 100f * PI_soglia_recupero);
                        process1.StartInfo.Arguments = "IgraphMD " + PI_tipo_recupero + " " + soglia.ToString("0");
                    }
                    else
                    {
                        process1.StartInfo.Arguments = "IgraphMD " + PI_tipo_recupero.ToString() + " " + PI_soglia_recupero.ToString();
                    }
                    process1.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads race legs separated by '@', each with '#' fields for km, torque and slope, and
        /// adds each leg's first field, parsed as an integer, to somma_totale_km_gara. It then
        /// loads leg 0 into km_totali_step and pendenza, opens FormCronoNmGara and runs the first
        /// esegui_gara step. Returns false when leg 0 has no '#' or an exception occurs.
        /// somma_totale_km_gara is added to, not reset, so finisci_gara has to run between races.
        /// </summary>
        private bool inizializza_gara(string dati_gara)
        {
            try
            {
                float pendenza_step = 0;
                appoggio_nm = dati_gara.Split('@');
                foreach (string editt in appoggio_nm)
                {
                    if (!editt.Contains('#'))
                        break;
                    int kn = 0;
                    app_nm = editt.Split('#');
                    int.TryParse(app_nm[0], out kn);
                    somma_totale_km_gara += kn;
                }

                indice_step_gara = 0;
                if (!appoggio_nm[indice_step_gara].Contains('#'))
                    return false;
                app_nm = appoggio_nm[indice_step_gara].Split('#');
                float.TryParse(app_nm[0], out km_totali_step);
                float.TryParse(app_nm[2], out pendenza_step);
                pendenza = (int)(pendenza_step / 0.5);  // sul treno c'è la moltipl x 2 quindi è pend*0,5 e non pend/0,5  come in modalità Rouvy

                tempo_step = 0;
                // The form is shown before esegui_gara runs, because esegui_gara calls
                // salta_avanti whenever Application.OpenForms has no form under that name.
                FormCronoNmGara form_m = new FormCronoNmGara(this, indice_step_gara, indexALL);
                form_m.Show();
                esegui_gara(pendenza, eradll.user.Tempo);
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Closes the race form and sets the race fields listed here back to zero or false, so the
        /// next inizializza_gara starts its km sum, leg index and distance totals from zero.
        /// </summary>
        private void finisci_gara()
        {
            Form form_cronoNm = Application.OpenForms["FormCronoNmGara"];
            if (form_cronoNm != null)
                form_cronoNm.Close();

            Nm_step = 0;
            chiudi_form = false;
            gara_inizializzata = false;
            indice_step_gara = 0;
            km_totali_step = 0;
            km_fatti_step = 0;
            km_totali_all = 0f;
            appoggio_giri_timer = 0;
            pendenza = 0;
            tempo_step = 0;
            velocita_media_step = 0;
            somma_velocita_step = 0;
            velocita_media_step_kmh = 0;
            somma_totale_km_gara = 0;
            velocita_istant = 0;
            appoggio_tempo = 0;
        }
        /// <summary>
        /// Advances the race by one sample. It averages the speeds sampled since eradll.user.Tempo
        /// last changed and adds that average over one second to the leg distance. It then samples
        /// a new speed from player.Watt and the given slope, moves to the next leg when less than
        /// 0.007 km remain, and sets StatoFreno from the leg torque. The parameter t is only passed
        /// on to salta_avanti.
        /// </summary>
        private void esegui_gara(int pendenza_l, uint t)
        {
            Form form_cronoNm = Application.OpenForms["FormCronoNmGara"];
            if (form_cronoNm == null)
                salta_avanti(t);

            float Nm_l = 0;
            int peso = 75;
            // Speeds of 5, 6 and 7 m/s sampled during one Tempo tick average 6 m/s, which adds
            // 0.006 km. The first call has no samples and skips this.
            if (eradll.user.Tempo > appoggio_tempo && appoggio_giri_timer > 0)
            {
                appoggio_tempo = eradll.user.Tempo;
                velocita_media_step = somma_velocita_step / appoggio_giri_timer;            //m/s
                float km_passati_step = (velocita_media_step * 1 / 1000);                   //Km
                km_fatti_step += km_passati_step;
                velocita_media_step = 0;
                somma_velocita_step = 0;

                appoggio_giri_timer = 0;
            }
            appoggio_giri_timer++;
            // A player weight of 15 or less is ignored and 75 is used.
            if (player.Peso > 15)
            {
                peso = (int)player.Peso;
            }
            // Speed uses the slope passed in; a leg change later in this call updates the pendenza
            // field but not this call's speed.
            float velocita = CalcolaVelocita(player.Watt, pendenza_l, peso, 0.01f, false);
            velocita_istant = velocita;
            velocita_media_step_kmh = velocita * 3.6f;
            somma_velocita_step += velocita;

            // A leg ends when within 0.007 km of its length: the distance done goes into
            // km_totali_all and the next '@' leg is loaded. If that leg has no '#', salta_avanti
            // is called and the method returns before the brake and tipo_step updates.
            if (km_totali_step - km_fatti_step <= 0.007)
            {
                km_totali_all += km_fatti_step;
                km_fatti_step = 0;
                velocita_media_step = 0;
                somma_velocita_step = 0;



                indice_step_gara++;
                indice_step_gara_curva++;
                    float pendenza_step = 0;
                    if (!appoggio_nm[indice_step_gara].Contains('#'))
                    {
                        salta_avanti(t);
                        return;
                    }



                    app_nm = appoggio_nm[indice_step_gara].Split('#');
                    float.TryParse(app_nm[0], out km_totali_step);
                    float.TryParse(app_nm[2], out pendenza_step);
                    pendenza = (int)(pendenza_step / 0.5);  // sul treno c'è la moltipl x 2 quindi è pend*0,5 e non pend/0,5  come in modalità Rouvy
                

            }

            // Torque comes from field 1 of the current leg, which after a leg change is the new
            // leg. A torque of 0 leaves StatoFreno and Nm_step untouched.
            float.TryParse(app_nm[1], out Nm_l);
            int watt = 0;
            int rpm = player.RPM;
            if (Nm_l != 0)
            {
                Nm_step = Nm_l;
                // With gara_tastini_Nm_WATT set, watts are the sum of the two tastini watt fields.
                // Otherwise they come from P = 2π·rpm·Nm/60 with Nm_tastini added to the leg
                // torque: 90 rpm and 20 + 2 Nm give about 207 W.
                if (gara_tastini_Nm_WATT)
                {
                    watt = Nm_tastini_watt_FRENO + Nm_tastini_watt;     //Nm_tastini_watt è sommato al feedback blueno... Nm_tastini_watt_FRENO  vedilo in global per Nm_tastini_watt_FRENO
                }
                else
                {
                    watt = (int)(2 * (float)Math.PI * rpm * (Nm_l + Nm_tastini) / 60);
                }
                // When the first entry of eradll.ver2 is "04", modoFreno2 is set to 1 and
                // StatoFreno takes the watts directly; otherwise 5000 is added to them. The short
                // cast needs the result to stay within the short range.
                if (eradll.ver2[0] == "04")
                {
                    modoFreno2 = 1;
                    StatoFreno = (short)watt;
                }
                else
                {
                    StatoFreno = (short)(5000 + watt);
                }

            }

            // tipo_step joins with '#' the leg index, the speed in km/h with one decimal, the
            // slope argument, the current leg torque and the leg km, then adds ';' and indexALL.
            // It uses the slope passed in, not the pendenza field loaded on a leg change in this
            // call.
            trnData[indexALL].tipo_step = "GARA#" + indice_step_gara.ToString() + "#" + velocita_media_step_kmh.ToString("0.0") + "#" + pendenza_l.ToString() + "#" + Nm_step + "#" + km_totali_step + ";" + indexALL.ToString();
        }

        // aggiorna potenza in sostituzione sensore watt mentre la prog dove c'è
        private void inizializza_sost_watt()
        {

            // When the current row's slot 1 is "SostWATT" and slot 2 is set, slot 2 is parsed into
            // step_watt_sost, which becomes 0 if it doesn't parse.
            if (trnData[indexALL].vett_prog[1] == "SostWATT" && trnData[indexALL].vett_prog[2] != null)
            {
                int.TryParse(trnData[indexALL].vett_prog[2], out step_watt_sost);
            }

            // The brake is set from the row's watt text, 0 when it doesn't parse, in the same two
            // ways as esegui_gara: the watts directly with modoFreno2 = 1 when eradll.ver2[0] is
            // "04", otherwise 5000 plus the watts.
            int watt = 0;
            int.TryParse(trnData[indexALL].watt, out watt);         //converto in watt             
            if (eradll.ver2[0] == "04")
            {
                modoFreno2 = 1;
                StatoFreno = (short)watt;
            }
            else
            {
                StatoFreno = (short)(5000 + watt);
            }

        }
    }
}
