using System;
using System.Collections.Generic;
using System.IO;

using System.Net;

using System.Runtime.InteropServices;

namespace TestEra
{
    partial class eradll
    {
        //---------------------------------------------------------
        public const int MF_BYPOSITION = 0x400;
        /// <summary>
        /// With MF_BYPOSITION the second argument is a zero-based position, not a command id.
        /// Removing an item moves every later item down by one, so removing from the end keeps the
        /// other positions unchanged.
        /// </summary>
        [DllImport("User32", EntryPoint = "RemoveMenu")]
        public static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);
        /// <summary>
        /// bRevert = false returns the window's system menu for changing; true restores the default
        /// menu instead.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetSystemMenu")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        /// <summary>
        /// The argument is a menu handle, such as the one GetSystemMenu returns. Positions run from
        /// 0 to the count minus one.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetMenuItemCount")]
        public static extern int GetMenuItemCount(IntPtr hWnd);



        // utilizzo seriale COM
        //---------------------------------------------------------

        public static IntPtr BoardHandle;      // handler di comunicazione con la scheda di controllo

        public static UInt16 SviluppoRuota;
        public static string ver;
        /// <summary>
        /// Selects the USER layout: at 3 or more, saveUSER and loadUSER add the 60-byte extended
        /// block.
        /// </summary>
        public static int AppFeatureLevel;
        public static int AppBuildLevel;
        public static string login;
        public static string passw;
        public static UInt32 emergencyExt;
        public static UInt32 EmergencyList;


        // Funzioni Varie DLL
        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerDLL();                 // ritorna la versione DLL attualmente caricata


        // Funzioni di utilizzo per pi— di una scheda ERA
        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        public static extern void ForceCom(short com);           // permanente, se -1 attiva la ricerca automatica

        /// <summary>
        /// Strings go to the DLL as ANSI, the DllImport default, and bool results are read as
        /// 4-byte Win32 BOOLs. The same holds for every import in this class. The enum travels as
        /// its int value. The handle comes back through out and is the handler every later call
        /// takes.
        /// </summary>
        [DllImport("EraDLL.dll")]
        public static extern bool AddComHandler(TBoardType t, string idKey, out IntPtr handler);     // aggiunge uno nuovo com handler
        [DllImport("EraDLL.dll")]
        public static extern bool DelComHandler(out IntPtr handler);                                 // rimuove handler precedentemente definito
        [DllImport("EraDLL.dll")]
        public static extern bool CheckComHandler(IntPtr handler);                                   // verifica validit? handler
        [DllImport("EraDLL.dll")]
        public static extern bool ChangeComHandler(IntPtr handler, short com);                       // permanente, se -1 attiva la ricerca automatica

        /// <summary>
        /// funct is a native function pointer. If it comes from
        /// Marshal.GetFunctionPointerForDelegate, the delegate must stay referenced from managed
        /// code until DelCallBackFunction. Otherwise the garbage collector can reclaim it while the
        /// DLL still calls it.
        /// </summary>
        [DllImport("EraDLL.dll")]
        public static extern bool AddCallBackFunction(IntPtr handler, IntPtr funct);             // aggiunge callback function
        [DllImport("EraDLL.dll")]
        public static extern bool DelCallBackFunction(IntPtr handler);                           // toglie callback function precedentemnete aggiunta


        // Funzioni di Sistema
        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        public static extern bool SetDecimals(IntPtr handler, UInt16 decimals);      // l'arrotondamento dei numeri viene fatto ad 1/1000 nel caso di gestione float
                                                                                     // se il parametro <> 0, l'arrotondamento viene fatto per difetto
                                                                                     // esempio al decimo il numero 714.87 diventa 714.8

        [DllImport("EraDLL.dll")]
        public static extern bool SetBlockedCmd(IntPtr handler, bool on);            // se on = true i comandi di start asse sono disabilitati, on = false, abilitati
        [DllImport("EraDLL.dll")]
        public static extern bool GetBlockedCmd(IntPtr handler);                     // richiede se i comandi di start asse sono disabilitati

        /// <summary>
        /// Returns a pointer to a native string, not a .NET string. Convert it with one of the
        /// Marshal.PtrToString methods before use. The other IntPtr version and serial calls work
        /// the same way.
        /// </summary>
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerSoft(IntPtr handler);                      // ritorna la versione del programma su scheda
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerKernel(IntPtr handler);                    // ritorna la versione del kernel su scheda
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerSysLib(IntPtr handler);                    // ritorna la versione della syslib utilizzata su scheda
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerMotLib(IntPtr handler);                    // ritorna la versione della motlib utilizzata su scheda

        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetSerialNumber(IntPtr handler);                 // ritorna il numero di serie della scheda
        [DllImport("EraDLL.dll")]
        public static extern IntPtr GetLinkParam(IntPtr handler);                    // ritorna informazioni di utilizzo del collegamento

        [DllImport("EraDLL.dll")]
        public static extern int GetLastErrorCode(IntPtr handler);                   // ultimo errore rilevato di comunicazione(0=no error)
        [DllImport("EraDLL.dll")]
        public static extern void ResetLastErrorCode(IntPtr handler);                // reinizializza l'ultimo errore rilevato


        // Statistiche di traffico
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        public static extern bool SetStats(IntPtr handler);                          // reset conteggio statistiche

        /// <summary>
        /// The four counters come back through out, so the static cntTX, cntRX, cntTO and cntCRC of
        /// this class can be passed directly.
        /// </summary>
        [DllImport("EraDLL.dll")]
        public static extern bool GetStats(IntPtr handler, out UInt32 cntTX, out UInt32 cntRX, out UInt32 cntTO, out UInt32 cntCRC);

                                                                                     // lettura statistiche:
                                                                                     // cntTX=contatore trasmessi; cntRX=contatore ricevuti;
                                                                                     // cntTO=contatore timeout; cntCRC=errori CRC

        [DllImport("EraDLL.dll")]
        public static extern bool GetEmergency(IntPtr handler);                      // ritorna stato emergency

        /// <summary>
        /// extended must point to a UInt32 the DLL can write, such as the address of a local in an
        /// unsafe block. The main mask is the return value.
        /// </summary>
        [DllImport("EraDLL.dll")]
        public static unsafe extern UInt32 GetEmergencyList(IntPtr handler, UInt32* extended); // ritorna mask emergency



        // Informazioni di sistema
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        public static extern bool SetBoardBooting(IntPtr handler);                   // forza la scheda alla modalit? di BOOT
        [DllImport("EraDLL.dll")]
        public static extern bool GetBoardVersion(IntPtr handler);                   // ritorna la versione di scheda
        [DllImport("EraDLL.dll")]
        public static extern bool GetBoardSerial(IntPtr handler);                    // ritorna numero di serie di scheda

        [DllImport("EraDLL.dll")]
        public static extern bool SetBoardLinked(IntPtr handler);                    // setta la scheda come linked, cio? cn due integratori
        [DllImport("EraDLL.dll")]
        public static extern bool GetBoardLinked(IntPtr handler);                    // ritorna true se la scheda ? linked
        [DllImport("EraDLL.dll")]
        public static extern bool SetUtilityTest(IntPtr handler, short op);          // funzioni per la produzione. per attivare la funzione viene abilitada in automatico la modalit? TEST

        [DllImport("EraDLL.dll")]
        public static extern bool SetTest(IntPtr handler, bool on);                  // setta lo stato di test di scheda
        [DllImport("EraDLL.dll")]
        public static extern bool GetTest(IntPtr handler);                           // ritorna se la scheda ? in test

        [DllImport("EraDLL.dll")]
        public static extern bool SetWork(IntPtr handler, bool on);                  // setta lo stato di works di scheda
        [DllImport("EraDLL.dll")]
        public static extern bool GetWork(IntPtr handler);                           // ritorna se la scheda ? in works

        [DllImport("EraDLL.dll")]
        public static extern bool SetPVT(IntPtr handler, bool on);                   // setta lo stato di scheda per backdoor per PVT (produzione)
        [DllImport("EraDLL.dll")]
        public static extern bool GetPVT(IntPtr handler);                            // ritorna se la scheda ? in stato PVT


        // Gestione Uscite Digitali
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        public static extern bool SetHwOverride(IntPtr handler, UInt16 i, bool on);    // i=numero overrider da 0 a 15

        [DllImport("EraDLL.dll")]
        public static extern bool GetHwOverride(IntPtr handler, UInt16 i);             // i=numero overrider da 0 a 15

        [DllImport("EraDLL.dll")]
        public static extern bool SetOverrideValue(IntPtr handler, UInt16 i, UInt16 ovr);

        [DllImport("EraDLL.dll")]
        public static extern UInt16 GetOverrideValue(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        public static extern bool PauseOverride(IntPtr handler);                       // pausa il limite di spazio di Override

        [DllImport("EraDLL.dll")]
        public static extern bool ResumeOverride(IntPtr handler);                      // continua conteggio limite spazio di Override


        [DllImport("EraDLL.dll")]
        public static extern bool ResetTimersInterrupt(IntPtr handler);
        [DllImport("EraDLL.dll")]
        public static extern short GetCurrentTimerInterrupt(IntPtr handler);
        [DllImport("EraDLL.dll")]
        public static extern short GetMinTimerInterrupt(IntPtr handler);
        [DllImport("EraDLL.dll")]
        public static extern short GetMaxTimerInterrupt(IntPtr handler);

        // Gestione Uscite Analogiche
        //---------------------------------------------------------

        /// Setta/Resetta segnale di enable per l'asse i
        [DllImport("EraDLL.dll")]
        public static extern bool SetAEnableSignal(IntPtr handler, UInt16 i, bool on);

        /// Rilegge segnale di enable per l'asse i
        [DllImport("EraDLL.dll")]
        public static extern bool GetAEnableSignal(IntPtr handler, UInt16 i);

        /// Setta/Resetta segnale di direzione per l'asse i
        [DllImport("EraDLL.dll")]
        public static extern bool SetADirectionSignal(IntPtr handler, UInt16 i, bool on);

        /// Rilegge segnale di direzione per l'asse i
        [DllImport("EraDLL.dll")]
        public static extern bool GetADirectionSignal(IntPtr handler, UInt16 i);

        /// Setta/Resetta uscita digitale
        [DllImport("EraDLL.dll")]
        public static extern bool SetOutput(IntPtr handler, UInt16 n, bool st);

        [DllImport("EraDLL.dll")]
        public static extern bool GetOutput(IntPtr handler, UInt16 n);

        [DllImport("EraDLL.dll")]
        public static extern char GetOutputByte(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Setta maschera di NC sulle uscite
        public static extern bool SetOutputMask(IntPtr handler, UInt16 i, bool nc);

        [DllImport("EraDLL.dll")]
        /// Legge maschera di NC sulle uscite
        public static extern bool GetOutputMask(IntPtr handler, UInt16 i);
        //---------------------------------------------------------

        // Gestione Ingressi Digitali
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Rilegge ingresso digitale
        public static extern bool GetInput(IntPtr handler, UInt16 n);

        [DllImport("EraDLL.dll")]
        public static extern char GetInputByte(IntPtr handler, UInt16 n);

        [DllImport("EraDLL.dll")]
        /// Setta maschera di NC sugli ingressi
        public static extern bool SetInputMask(IntPtr handler, UInt16 i, bool nc);

        [DllImport("EraDLL.dll")]
        /// Legge maschera di NC sugli ingressi
        public static extern bool GetInputMask(IntPtr handler, UInt16 i);
        //---------------------------------------------------------

        // Gestione Ingressi Altri Ritorni
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Setta Triggers di Fault
        public static extern bool SetAFaultTrigger(IntPtr handler, UInt16 i, UInt16 type);

        [DllImport("EraDLL.dll")]
        /// Legge Triggers di Fault
        public static extern Int16 GetAFaultTrigger(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Rilegge ingresso Fault
        public static extern bool GetAFault(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Reinizializza contatore fault motori / azionamenti
        public static extern bool ResetAFaultCounter(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Rilegge contatore fault motori / azionamenti
        public static extern UInt16 GetAFaultCounter(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Setta Triggers di Tacca
        public static extern bool SetATaccaTrigger(IntPtr handler, UInt16 i, UInt16 type);

        [DllImport("EraDLL.dll")]
        /// Legge Triggers di Tacca
        public static extern Int16 GetATaccaTrigger(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Rilegge ingresso Tacca
        public static extern bool GetATacca(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Reinizializza contatore fault motori / azionamenti
        public static extern bool ResetATaccaCounter(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Rilegge contatore fault motori / azionamenti
        public static extern UInt16 GetATaccaCounter(IntPtr handler, UInt16 i);

        //---------------------------------------------------------


        // Gestione Uscite Asse Analogico
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Setta il valore analogico dell'uscita i
        public static extern bool SetAuxDac(IntPtr handler, UInt16 i, int val);

        [DllImport("EraDLL.dll")]
        /// setta i valori analogici degli assi esterni
        public static extern bool SetAuxMod(IntPtr handler, IntPtr tab);

        //---------------------------------------------------------

        // Gestione Asse Analogico
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Reset errore asse
        public static extern bool ResetAError(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Setta/Resetta abilitazione asse analogico
        public static extern bool SetAEnable(IntPtr handler, UInt16 i, bool on);

        [DllImport("EraDLL.dll")]
        /// Legge abilitazione asse analogico
        public static extern bool GetAEnable(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Imposta asse
        public static extern bool PresetA(IntPtr handler, UInt16 i, float pos);

        [DllImport("EraDLL.dll")]
        /// Setta/Resetta abilitazione segnale link su asse analogico
        public static extern bool SetALink(IntPtr handler, UInt16 i, bool on);

        [DllImport("EraDLL.dll")]
        /// Legge abilitazione segnale link su asse analogico
        public static extern bool GetALink(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Richiesta stato calibrazione axis (start/stop)
        public static extern bool SetACalibration(IntPtr handler, UInt16 i, bool on);

        [DllImport("EraDLL.dll")]
        /// Legge stato calibrazione axis (start/stop)
        public static extern bool GetACalibration(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Legge stato calibrazione axis (running)
        public static extern bool GetACalibrationRunning(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Legge esito stato calibrazione axis (running)
        public static extern Int16 GetACalibrationError(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Configura paramentri di calibrazione
        public static extern bool SetACalibrationParam(IntPtr handler, UInt16 i, Int16 inp, Int16 imsk, Int16 tac, Int16 tmsk);

        [DllImport("EraDLL.dll")]
        /// Start manuale di un asse analogico
        public static extern bool StartJog(IntPtr handler, UInt16 i, UInt16 dir, float vel, float acc, float dec, float jerk);

        [DllImport("EraDLL.dll")]
        /// Stop manuale di un asse analogico (come se andasse in errore)
        public static extern bool StopJog(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Monitoraggio start manuale in corso
        public static extern bool GetJog(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Start manuale di un asse analogico per ISO
        public static extern bool StartA(IntPtr handler, UInt16 i, float pos, float vel, float acc, float dec, float jerk);

        [DllImport("EraDLL.dll")]
        /// Stop manuale di un asse analogico per ISO (come se andasse in errore usando la decellerazione impostata)
        public static extern bool StopA(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Stop manuale di un asse analogico per ISO (come se andasse in errore con fermo immediato)
        public static extern bool StopAE(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Stop immediato di tutti gli assi analogici
        public static extern bool StopAll(IntPtr handler);


        //---------------------------------------------------------
        // Gestione e stato istruzioni BASIC
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Sospende l'esecuzione del programma
        public static extern bool SuspendInterp(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ripreude l'esecuzione del programma
        public static extern bool ResumeInterp(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Fornisce una singola indicazione [HOLD] per ogni elemento di trama precedentemente dichiarato [HOLD FRAME]
        public static extern bool ResetExecuted(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Disabilita per una trama l'indicazione [HOLD]
        public static extern bool ResetHold(IntPtr handler);


        //---------------------------------------------------------
        // Gestione LINKED
        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Accoda nuova linea linked da inviare
        public static extern bool SetIso(IntPtr handler, string line, int size);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Trasmette una lista linked di funzioni
        public static extern bool SetIsoList(IntPtr handler, string filename);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Cancella buffer linked da inviare
        public static extern bool ResetIsoList(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ottiene lo stato di invio delle linked
        public static extern bool GetIsoLoading(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ottiene percentuale di trasmissione delle linked
        public static extern UInt32 GetIsoProgress(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Aggiunge linea linked ad una lista che sar? trasmessa
        public static extern bool AddItemIsoList(IntPtr handler, IntPtr line, int size);


        //---------------------------------------------------------
        // Gestione TRAJ
        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Accoda nuova linea di trajettoria da inviare
        public static extern bool SetTraj(IntPtr handler, IntPtr frame, int size);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Trasmette una lista di linee trajettoria
        public static extern bool SetFrameList(IntPtr handler, IntPtr frame, int nframes);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Cancella buffer trajettoria da inviare
        public static extern bool ResetFrameList(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ottiene lo stato di invio delle trajettorie
        public static extern bool GetFrameLoading(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ottiene percentuale di trasmissione delle trajettorie
        public static extern UInt32 GetFrameProgress(IntPtr handler);


        //---------------------------------------------------------
        // Gestione SETUP
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Legge il campo Setup dalla scheda 
        public static extern bool SetSetup(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Trasmette il campo Setup verso la scheda
        public static extern bool GetSetup(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Legge un elemento del campo Setup dalla scheda 
        public static extern bool SetSetupItem(IntPtr handler, int offset, int size);

        [DllImport("EraDLL.dll")]
        /// Trasmette un elemento del campo Setup verso la scheda
        public static extern bool GetSetupItem(IntPtr handler, int offset, int size);


        //---------------------------------------------------------
        // Gestione PARAM
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Legge il campo Param dalla scheda 
        public static extern bool SetParam(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Trasmette il campo Param verso la scheda
        public static extern bool GetParam(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Legge un elemento del campo Param dalla scheda 
        public static extern bool SetParamItem(IntPtr handler, int offset, int size);

        [DllImport("EraDLL.dll")]
        /// Trasmette un elemento del campo Param verso la scheda
        public static extern bool GetParamItem(IntPtr handler, int offset, int size);

        /// <summary>
        /// data must point to at least size bytes that stay fixed for the whole call, for example a
        /// fixed pointer into one of the 512-byte USER buffers wrapped in an IntPtr.
        /// </summary>
        [DllImport("EraDLL.dll")]
        /// Legge area dati memoria
        public static extern bool SetDataMem(IntPtr handler, IntPtr data, int offset, int size);

        [DllImport("EraDLL.dll")]
        /// Write area dati memoria
        public static extern bool GetDataMem(IntPtr handler, IntPtr data, int offset, int size);

        [DllImport("EraDLL.dll")]
        /// Legge area dati user
        public static extern bool SetDataUser(IntPtr handler, IntPtr data, int offset, int size);

        [DllImport("EraDLL.dll")]
        /// Write area dati user
        public static extern bool GetDataUser(IntPtr handler, IntPtr data, int offset, int size);


        //---------------------------------------------------------
        // Lettura informazioni
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ritorna stato funzionamento asse  (running/not running)
        public static extern bool GetARunning(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna stato posizionato asse
        public static extern bool GetAInPos(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna stato tolleranza asse
        public static extern bool GetAInTol(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna posizione corrente
        public static extern float GetAPos(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna velocit? corrente
        public static extern float GetAVel(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna accelerazione corrente
        public static extern float GetAAcc(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna errore di posizione corrente
        public static extern float GetAErr(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna valore corrente inviato in uscita su asse analogico
        public static extern Int32 GetAOut(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna valore corrente adc
        public static extern UInt16 GetAdc(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna valore corrente adc per assi aux
        public static extern Int32 GetAuxAdc(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna valore corrente dac per assi aux
        public static extern Int32 GetAuxDac(IntPtr handler, UInt16 i);



        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame LINKED accodate
        public static extern Int16 IsoBufferCount(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero massimo di trame LINKED accodabili
        public static extern Int16 IsoBufferMax(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame LINKED libere in coda
        public static extern Int16 IsoBufferFree(IntPtr handler);



        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame Basic accodate
        public static extern Int16 ProgBufferCount(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero massimo di trame Basic accodabili
        public static extern Int16 ProgBufferMax(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame Basic libere in coda
        public static extern Int16 ProgBufferFree(IntPtr handler);



        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame traiettoria accodate
        public static extern Int16 TrajBufferCount(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero massimo di trame traiettoria accodabili
        public static extern Int16 TrajBufferMax(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Ritorna numero di trame traiettoria libere in coda
        public static extern Int16 TrajBufferFree(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Richiede stato di interpretazione attivo/non attivo
        public static extern bool GetInterpOn(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Monitoraggio comando di RUN in corso
        public static extern bool GetInterpRun(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Attesa fine RUN (in caso di trame Basic richiede se non ci sono pi? RUN)
        public static extern bool GetInterpEnd(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Lettura linea hold vuota
        public static extern bool GetInterpEmpty(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Monitoraggio linea H
        public static extern bool GetInterpHold(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Monitoraggio linea U
        public static extern bool GetInterpUpDown(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Attesa di un BreakPoint per la trama Iso corrente
        public static extern bool GetInterpBreakPoint(IntPtr handler);


        [DllImport("EraDLL.dll")]
        /// Lettura classe di errore rilevato su trame Iso
        public static extern Int16 GetIsoErrorClass(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Lettura codice di errore rilevato su trame Iso
        public static extern Int16 GetIsoErrorCode(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Lettura valore associato a codice di errore rilevato su trame Iso
        public static extern Int16 GetIsoErrorValue(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Lettura numero linea errore rilevato su trame Iso
        public static extern UInt32 GetIsoErrorIsoLine(IntPtr handler);


        /// <summary>
        /// The path is sent as an ANSI string, so characters outside the current code page do not
        /// reach the DLL intact. The same holds for the other file-name imports.
        /// </summary>
        [DllImport("EraDLL.dll")]
        /// Carica setup da file.
        public static extern bool LoadSetupFile(IntPtr handler, string filename);

        [DllImport("EraDLL.dll")]
        /// Salva setup in file.
        public static extern bool SaveSetupFile(IntPtr handler, string filename);

        [DllImport("EraDLL.dll")]
        /// Carica parametri da file.
        public static extern bool LoadParamFile(IntPtr handler, string filename);

        [DllImport("EraDLL.dll")]
        /// Salva parametri in file.
        public static extern bool SaveParamFile(IntPtr handler, string filename);


        // Funzioni di lettura informazioni
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Legge array di double con le informazioni di posizione
        public static extern bool ReadInfo(IntPtr handler, double[] pos, Byte[] inp, Byte[] outp);

        /// <summary>
        /// The pointers must stay fixed for the call. The arrays are pinned and passed by address
        /// with no length, so each must be at least as long as the data the DLL writes.
        /// </summary>
        [DllImport("EraDLL.dll")]
        /// Legge i valori delle info di un asse possibilmente utilizzando la lettura estesa di tempo campione
        public static unsafe extern bool ReadInfoExtended(IntPtr handler, double* tcamp, TInfoAxisDataType* info, Byte[] inp, Byte[] outp, int[] dacext);

        [DllImport("EraDLL.dll")]
        /// Legge i valori delle info di un asse
        public static unsafe extern bool ReadInfoAxis(IntPtr handler, double* tcamp, TInfoAxisDataType* info, Int16 nAxis);



        // Funzioni di utilita'
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Converte da float a long da inviare al controllare DSP
        public static extern Int32 FloatToLong(IntPtr handler, float x);

        [DllImport("EraDLL.dll")]
        /// Converte da long da controllare DSP a float positivo
        public static extern float LongToFloat(IntPtr handler, Int32 x);

        [DllImport("EraDLL.dll")]
        /// Calcola valore dac da inviare per ottenere posizione percentuale
        public static extern Int32 PercToDac(IntPtr handler, UInt16 i, float x);

        [DllImport("EraDLL.dll")]
        /// Calcola posizione percentuale data una lettura conseguente a una posizione dac
        public static extern float DacToPerc(IntPtr handler, UInt16 i, Int32 x);

        [DllImport("EraDLL.dll")]
        /// Seleziona asse (deprecated)
        public static extern void SelectAxis(IntPtr handler, bool x, bool y, bool z, bool w);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Setta altri parametri di MC
        public static extern void SetMotionSetup(IntPtr handler, Int16 nAxis, Int32 usecRate);

        [DllImport("EraDLL.dll")]
        /// param 1= rapporto abitatore per controllo anello assi (normalmente c= 1024)
        public static extern void SetMotionParam(IntPtr handler, double enc, double mm, double qtol, Int16 i);

        [DllImport("EraDLL.dll")]
        /// Setta parametri generazine traiettoria con spline
        public static extern void SetSplineParam(IntPtr handler, double minTime, Int16 minSeq, double reduceFact);

        [DllImport("EraDLL.dll")]
        /// Inizio sequenza istruzione di movimento
        public static extern bool SetMoveListStart(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Fine sequenza istruzione di movimento
        public static extern bool SetMoveListEnd(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// modalit? di lavoro: 0=spline su tutti gli assi, 1=spline sugli assi XY
        public static extern void SetMoveMode(IntPtr handler, Int16 mode);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Setta velocit? generale per tutti gli assi di movimento
        public static extern void SetMoveSpeed(IntPtr handler, double vel);

        [DllImport("EraDLL.dll")]
        /// Setta accelerazione generale per tutti gli assi di movimento
        public static extern void SetMoveAccel(IntPtr handler, double acc);
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Muove il un asse dalla posizione corrente alle coordinate indicate
        public static extern bool MoveAxis(IntPtr handler, double pos, double vel, double acc, double jerk, Int16 i);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Muove l'asse dalla posizione corrente alle coordinate indicate
        public static extern bool Move(IntPtr handler, double[] pos, double vel, double acc, Int16 nAxis);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Muove l'asse 0 dalla posizione corrente alle coordinate indicate
        public static extern bool Move1(IntPtr handler, double pos1);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove l'asse 0+1 dalla posizione corrente alle coordinate indicate
        public static extern bool Move2(IntPtr handler, double pos1, double pos2);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove l'asse 0+1+2 dalla posizione corrente alle coordinate indicate
        public static extern bool Move3(IntPtr handler, double pos1, double pos2, double pos3);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove l'asse 0+1+2+3 dalla posizione corrente alle coordinate indicate
        public static extern bool Move4(IntPtr handler, double pos1, double pos2, double pos3, double pos4);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove gli asse ix ed iy come un arco dalla posizione corrente a cordinate indicate
        public static extern bool MoveArc(IntPtr handler, double[] pos, double angle, double division, double vel, double acc, Int16 ix, Int16 iy, Int16 nAxis);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove gli assi XY per ERA1010
        public static extern bool MoveXYandZ(IntPtr handler, double x, double y, double z, double vel, double acc);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        public static extern bool MoveXYandW(IntPtr handler, double x, double y, double w, double vel, double acc);

        //---------------------------------------------------------
        [DllImport("EraDLL.dll")]
        /// Muove gli assi XY, Z e W
        public static extern bool MoveXYandZW(IntPtr handler, double x, double y, double z, double w, double vel, double acc);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ritorna stato di fine movimento degli assi
        public static extern bool AxisDone(IntPtr handler, Int16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna stato di fine movimento di tutti gli assi
        public static extern bool AllDone(IntPtr handler);

        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ritorna posizione ultimo Status di una trajettoria coordinata
        public static extern bool TrajGetLastPos(IntPtr handler, double[] pos);

        [DllImport("EraDLL.dll")]
        /// Ritorna info segnale di input su ultimo Status di una trajettoria coordinata
        public static extern bool TrajGetLastInp(IntPtr handler, [In, Out] char[] inp);

        [DllImport("EraDLL.dll")]
        /// Ritorna info segnale di input item su ultimo Status di una trajettoria coordinata
        public static extern bool TrajGetLastInpItem(IntPtr handler, UInt16 i);

        [DllImport("EraDLL.dll")]
        /// Ritorna info segnale di output su ultimo Status di una trajettoria coordinata
        public static extern bool TrajGetLastOut(IntPtr handler, [In, Out] char[] outp);

        [DllImport("EraDLL.dll")]
        /// Ritorna info segnale di output item su ultimo Status di una trajettoria coordinata
        public static extern bool TrajGetLastOutItem(IntPtr handler, UInt16 i);


        [DllImport("EraDLL.dll")]
        /// Aggiorna array delle posizione su ogni step di CONTOUR
        public static extern bool TrajGetLastInfo(IntPtr handler, double[] pos, [In, Out] char[] inp, [In, Out] char[] outp);

        //---------------------------------------------------------

        // Controllo per traiettoria coordinata
        //---------------------------------------------------------

        [DllImport("EraDLL.dll")]
        /// Ottiene info di input e errori da Status
        public static extern void TrajDisableHoldFrame(IntPtr handler, bool op);

        [DllImport("EraDLL.dll")]
        /// Ottiene delay prima di info su CONTOUR
        public static extern void TrajStartDelay(IntPtr handler, bool op);

        [DllImport("EraDLL.dll")]
        /// Inserisce istruzione di trajettoria con fine Hold
        public static extern bool TrajSetEnd(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Inserisce istruzione di trajettoria di hold
        public static extern bool TrajHold(IntPtr handler);

        /// <summary>
        /// msec is 16-bit, so one step lasts at most 65535 ms.
        /// </summary>
        [DllImport("EraDLL.dll")]
        /// Inserisce istruzione di trajettoria
        public static extern bool TrajTime(IntPtr handler, UInt16 msec);


        [DllImport("EraDLL.dll")]
        /// Modifica un ingresso corrente (in imput) durante il passo di trajettoria in controllo
        public static extern bool TrajInput(IntPtr handler, UInt16 i, bool on);

        [DllImport("EraDLL.dll")]
        /// Modifica un'uscita per il passo di trajettoria in esecuzione
        public static extern bool TrajOutput(IntPtr handler, UInt16 i, bool on);



        /// <summary>
        /// Same 16-bit limit: at most 65535 ms per wait.
        /// </summary>
        [DllImport("EraDLL.dll")]
        /// Programma il tempo di attesa di un ciclo di interpolazione di spline
        public static extern bool TrajLoadTime(IntPtr handler, UInt16 msec);

        [DllImport("EraDLL.dll")]
        /// Istruzione di attesa del tempo di cui sopra
        public static extern bool TrajWaitTime(IntPtr handler);


        [DllImport("EraDLL.dll")]
        /// Setta il valore di entit? da utilizzare su scheda + una
        public static extern bool TrajSetEntity(IntPtr handler, UInt32 entity);

        [DllImport("EraDLL.dll")]
        /// Legge il valore di entit? corrente della scheda
        public static extern UInt32 TrajGetEntity(IntPtr handler);

        [DllImport("EraDLL.dll")]
        /// Imposta il funzionamento per polling del controllo di trajettoria con parametro utente
        public static extern bool TrajSetCyclePolling(IntPtr handler, UInt32 cycle, IntPtr parm);

        [DllImport("EraDLL.dll")]
        /// Imposta il funzionamento per interrupt del controllo di trajettoria con parametro utente
        public static extern bool TrajSetCycleInterrupt(IntPtr handler, UInt32 cycle, IntPtr parm);

        [DllImport("EraDLL.dll")]
        /// Imposta o resetta lo stato di calibrazione degli assi master (solo per usi debug)
        public static extern bool DEBUG_SetCalibrationState(IntPtr handler, UInt16 i, bool on);

        [DllImport("EraDLL.dll")]
        /// Gestione form di setting.
        public static extern bool FormSetupParam(IntPtr handler, IntPtr MainApp, string nameSetup, string nameParam, bool nocheck);

        [DllImport("EraDLL.dll")]
        /// Forza l'interfaccia verso le schede dei comandi.
        public static extern bool ForceDevInterface(TDevInterfaceType dev);

        //
        // COEFFICIENTI
        //---------------------------------------------------------

        [DllImport("PlugIn_ISO.dll")]
        /// PlugIn da utilizzare con eradll versione 1.8 e successive
        /// Versione del file PlugIn_ISO.dll
        public unsafe static extern void GetVer(Char* Ver);


        [DllImport("PlugIn_ISO.dll")]
        /// Setta il coefficiente di table change (cambio utensile) (v.3.6.0 e superiori)
        public static extern bool SetTastTab(IntPtr handler, Int16 i, Int16 dirOn, float velOn, Int16 dirOff, float velOff, Int16 nInp, Int16 nAxe);

        /// <summary>
        /// Each result comes back through a pointer, so the caller passes addresses of locals from
        /// an unsafe block.
        /// </summary>
        [DllImport("PlugIn_ISO.dll")]
        /// Legge il coefficiente di table change (cambio utensile) (v.3.6.0 e superiori)
        public static unsafe extern bool GetTastTab(IntPtr handler, Int16 i, Int16* dirOn, float* velOn, Int16* dirOff, float* velOff, Int16* nInp, Int16* nAxe);


        [DllImport("PlugIn_ISO.dll")]
        /// Imposta la maschera di abilitazione per la gestione delle emergency (v.3.6.0 e superiori)
        public static extern bool SetEmergencyMask(IntPtr handler, UInt32 mask);

        [DllImport("PlugIn_ISO.dll")]
        /// Legge la maschera di abilitazione per la gestione delle emergency (v.3.6.0 e superiori)
        public static unsafe extern bool GetEmergencyMask(IntPtr handler, uint* mask);

        [DllImport("PlugIn_ISO.dll")]
        /// Resetta il tentativo di recover verso il fermo macchina
        public static extern bool ResetEmergencyLatch(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Legge la maschera di abilitazione per la gestione delle emergency (v.3.6.0 e superiori)
        public static unsafe extern bool GetEmergencyLatch(IntPtr handler, uint* mask);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna se la scheda ha sincronizzato il valore del tool (v.3.6.0 e superiori)
        public static extern bool GetToolSync(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna il valore del tool presente sulla scheda (v.3.6.0 e superiori)
        public static unsafe extern bool GetTool(IntPtr handler, uint* tool);

        [DllImport("PlugIn_ISO.dll")]
        /// Setta il valore del tool da utilizzare sulla scheda (v.3.6.0 e superiori)
        public static extern bool SetTool(IntPtr handler, UInt32 tool);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna se la scheda ha sincronizzato il valore  dell'ORIG (v.3.6.0 e superiori)
        public static extern bool GetOrigSync(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna il valore dell'ORIGIN presente sulla scheda (v.3.6.0 e superiori)
        public static unsafe extern bool GetOrig(IntPtr handler, uint* orig);

        [DllImport("PlugIn_ISO.dll")]
        /// Setta il valore dell'ORIGIN da utilizzare sulla scheda (v.3.6.0 e superiori)
        public static extern bool SetOrig(IntPtr handler, UInt32 orig);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna se la scheda ha sincronizzato il valore del piano (v.3.6.0 e superiori)
        public static extern bool GetPianoSync(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna il valore del piano presente sulla scheda (v.3.6.0 e superiori)
        public static unsafe extern bool GetPiano(IntPtr handler, Int16* piano);


        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna il valore della lunghezza iniziale della sonda presente sulla scheda (v.3.6.0 e superiori)
        public static unsafe extern bool GetProbeZero(IntPtr handler, float* len);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna il valore della lunghezza della sonda presente sulla scheda (v.3.6.0 e superiori)
        public static unsafe extern bool GetProbe(IntPtr handler, float* len);

        [DllImport("PlugIn_ISO.dll")]
        /// Ritorna se la scheda ha sincronizzato il valore  della probe (v.3.6.0 e superiori)
        public static extern bool GetProbeSync(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// path file xml di configurazione degli assi hw del MC (v.3.6.0 e superiori)
        public static extern bool SetAxisPhy(IntPtr handler, string str);

        [DllImport("PlugIn_ISO.dll")]
        /// path file xml di configurazione degli assi software del MC  (v.3.6.0 e superiori)
        public static extern bool SetAxisInt(IntPtr handler, string str);

        [DllImport("PlugIn_ISO.dll")]
        /// Setta il valore dell'asse ausiliario (v.3.6.0 e superiori)
        public static extern bool SetAxisOffset(IntPtr handler, Int16 i, float offset);

        [DllImport("PlugIn_ISO.dll")]
        /// Legge il valore dell'asse ausiliario (v.3.6.0 e superiori)
        public static unsafe extern bool GetAxisOffset(IntPtr handler, Int16 i, float* offset);

        [DllImport("PlugIn_ISO.dll")]
        /// Resetta valore dell'area dati memoria (v.3.6.0 e superiori)
        public static extern bool ResetUserMemory(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Resetta valore dell'area dati memoria index=102 e 103 (v.3.6.0 e superiori)
        public static extern bool ResetPLCMemory(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Attiva movimento relativo da volantino del singolo asse (v.3.6.0 e superiori)
        public static extern bool SetVolantino(IntPtr handler, float Scale, Int16 nInp, Int16 nAxe, Int16 shift);

        [DllImport("PlugIn_ISO.dll")]
        /// Resetta movimento relativo da volantino (v.3.6.0 e superiori)
        public static extern bool ResetVolantino(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        /// Setta il movimento relativo da volantino (v.3.6.0 e superiori)
        public static extern bool MoveVolantino(IntPtr handler, Int32 colpi);

        [DllImport("PlugIn_ISO.dll")]
        ///Setta valore delle variabili tipo MEM
        public static extern bool PLCSetMem(IntPtr handler, Int32 mem, Int32 value);

        [DllImport("PlugIn_ISO.dll")]
        ///Legge valore delle variabili tipo MEM
        public static unsafe extern bool PLCGetMem(IntPtr handler, Int32 mem, Int32* value);

        [DllImport("PlugIn_ISO.dll")]
        ///Legge valore delle variabili tipo BIT
        public static unsafe extern bool PLCGetBit(IntPtr handler, Int32 mem, bool* state);

        [DllImport("PlugIn_ISO.dll")]
        ///Setta a 1 il valore bit della variabile BIT
        public static extern bool PLCSetBit(IntPtr handler, Int32 mem);

        [DllImport("PlugIn_ISO.dll")]
        ///Setta a 0 il valore bit della variabile BIT
        public static extern bool PLCResetBit(IntPtr handler, Int32 mem);

        [DllImport("PlugIn_ISO.dll")]
        ///Inverte (NOT) il valore bit della variabile BIT
        public static extern bool PLCNotBit(IntPtr handler, Int32 mem);

        [DllImport("PlugIn_ISO.dll")]
        ///Resetta valore MEM errore ISO
        public static extern bool ResetIsoError(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        public static extern float GetFeed(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        public static extern float GetSpindle(IntPtr handler);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool SetSpindle(IntPtr handler, float perc);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool SetACalibrationStop(IntPtr handler, UInt16 i, Int16 fRampa);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool SetOverrideScale(IntPtr handler, float scale);

        [DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetOverrideScale(IntPtr handler, float* scale);


        [DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Inp(IntPtr handler, Int16 i, bool n);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Adc(IntPtr handler, Int16 i, Int16 n);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Tacca(IntPtr handler, Int16 i, bool on);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Fault(IntPtr handler, Int16 i, bool on);

        [DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool SendDataUser(IntPtr handler, void* data, Int32 offset, Int32 size);

        [DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool RecvDataUser(IntPtr handler, void* data, Int32 offset, Int32 size);

        /// <summary>
        /// Byte arrays are blittable, so they are pinned and the DLL writes straight into them. No
        /// length is sent, so each must be as long as the DLL expects.
        /// </summary>
        [DllImport("PlugIn_ISO.dll")]
        public static extern bool ReadIO(IntPtr handler, Byte[] inp, Byte[] outp, Byte[] ncinp, Byte[] ncoutp);

        [DllImport("PlugIn_ISO.dll")]
        public static extern bool GetFlagSync(IntPtr handler, UInt16 size);

        //
        //---------------------------------------------------------

        // MSG DLL
        //---------------------------------------------------------
        public static string[] msgfrm = new string[300];      // MESSAGGI PER USO CON ECCEZIONI DLL (vedi nello specifico file txt)

        public static bool fLink = false;

        // ACCESSO VERSIONE DLL
        //---------------------------------------------------------
        public static string[] ver2 = new string[3];
        
        //---------------------------------------------------------
        //*** TACXAPP FILE FUNCTIONS ***//
        //*************************//
        public static void load_str_error(string path)
        {
            // ReadAllLines replaces the array, so its length becomes the file's line count and the
            // declared 200 slots are dropped. If the path does not exist, the exception reaches
            // the caller.
            eradll.error_msg = System.IO.File.ReadAllLines(path); 
        }
        public static void load_str_print(string path)
        {
            // Replaces print_msg the same way; its length becomes the line count of the file.
            eradll.print_msg = System.IO.File.ReadAllLines(path);
        }
        public static void load_str_warning(string path)
        {
            // Replaces warning_msg the same way; indexes beyond the file's last line throw.
            eradll.warning_msg = System.IO.File.ReadAllLines(path);
        }
        // DATI USER BIKE
        //-------------------------------------------------------
        public static string[] error_msg = new string[200];
        /// <summary>
        /// These sizes only hold until the load_str_ methods run and replace the arrays.
        /// </summary>
        public static string[] print_msg = new string[120];
        public static string[] warning_msg = new string[200];


        // DATI USER ERG
        //-------------------------------------------------------
        public static UInt32 cntTX = 0;          // contatore trasmessi
        public static UInt32 cntRX = 0;          // contatore ricevuti
        public static UInt32 cntTO;              // contatore timeout
        public static UInt32 cntCRC;             // errori CRC

        /// <summary>
        /// Number of Freno_Pos words packed by saveUSER_BU and loadUSER_BU. Changing it moves every
        /// later field of the SettingParam area, and Freno_Pos must hold at least this many
        /// entries.
        /// </summary>
        public static int MAX_FRENO_LIMITE = 50;
        /// <summary>
        /// Number of WattDiff/Inc/Dec triples packed. Each step adds 6 bytes, 60 at the default of
        /// 10.
        /// </summary>
        public static int MAX_DRV_STEPS = 10;              //step curva
        public static int ANT_SETUP_MAX = 8;
        //
        //*** Internet connection ***//
        //*************************//
        public static string urlMD = "http://www.trainer-portal.example";
        public static string urlMDdemo = "http://beta.trainer-portal.example";
        public static int opensaveLocale = 0;
        public static bool newuserOK = false;
        public static bool oldSite = false;
        // login data
        public static string AccountUser = String.Empty, AccountPassword = String.Empty, id_utente = String.Empty, username_utente = String.Empty,file_selezionato_da_eseguire = String.Empty;
        public static string id_all = String.Empty, nome_all = String.Empty, data_all = String.Empty, cookie_all = String.Empty;
        public static int syncAuto = 1;
        public static string verSoft = String.Empty;
        
        /// <summary>
        /// Json.NET target. Keys absent from the reply leave the property null, and success is kept
        /// as text.
        /// </summary>
        public class TrainingProgramList
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "data")]
            public List<Record> data { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "success")]
            public string success { get; set; }
        }

        /// <summary>
        /// Shape of the login reply: status, error and cookie as text, plus the nested user object.
        /// </summary>
        [Serializable]
        public class UtenteLogin
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
            public string status { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
            public string error { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "cookie")]
            public string cookie { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "user")]
            public DatiUtenteLogin user { get; set; }
        }

        [Serializable]
        public class DatiUtenteLogin
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
            public string id { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
            public string username { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "firstname")]
            public string firstname { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "lastname")]
            public string lastname { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "registered")]
            public string registered { get; set; }

            /// <summary>
            /// The JSON key "capabilities" fills a property named user. Serialising this class
            /// writes "capabilities", not "user".
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "capabilities")]
            public CapabilitiesUtenteLogin user { get; set; }
        }

        [Serializable]
        public class CapabilitiesUtenteLogin
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "allenatore")]
            public bool allenatore { get; set; }
        }

        /// <summary>
        /// Every field is a string, so ids and the prg_lastMod value are kept as text and no date
        /// parsing happens here.
        /// </summary>
        public class Record
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_id")]
            public string ID { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_name")]
            public string nomeFile { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_userId")]
            public string UserID { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_trainerID")]
            public string TrainerID { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_lastMod")]
            public string dataFile { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_modifBy")]
            public string modifBy { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "prg_visto")]
            public string visto { get; set; }
        }

        public class WorkoutListResponse
        {
            /// <summary>
            /// The JSON key "status" fills the property named success.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
            public string success { get; set; }
            /// <summary>
            /// "allenamenti" is read as a list, so the reply must carry an array there. A single
            /// object makes deserialisation throw.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "allenamenti")]
            public List<Record2> data { get; set; }
        }

        public class Record2
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
            public string ID { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "nome")]
            public string nomeFile { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "tipo")]
            public string tipo { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "deleted")]
            public string deleted { get; set; }
        }
        /// <summary>
        /// Same rule for "allenamento": it is bound to a list and must be a JSON array.
        /// </summary>
        public class WorkoutDataResponse
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
            public string success { get; set; }
            [Newtonsoft.Json.JsonProperty(PropertyName = "allenamento")]
            public List<Record3> data { get; set; }
            /// <summary>
            /// "dati" becomes a string array, one entry per element of the JSON array.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "dati")]
            public string[] riga_dati { get; set; }
        }

        public class Record3
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
            public string ID { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "nome")]
            public string nomeFile { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "tipo")]
            public string tipo { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "id_allenatore")]
            public string id_allenatore { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "licenza")]
            public string licenza { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "dati_cuore")]
            public string dati_cuore { get; set; }

            [Newtonsoft.Json.JsonProperty(PropertyName = "deleted")]
            public string deleted { get; set; }
        }

        //--------------
        public class Shutdown
        {
            // to shutdown a Win32 system, we need to manipulate the Shutdown Privilege,
            // so we need the following structs defined.
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct TokPriv1Luid
            {
                /// <summary>
                /// Count, Luid and Attr follow TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES entry.
                /// Pack = 1 keeps Luid at offset 4 and the struct at 16 bytes, as in the native
                /// layout. Default packing would move Luid to offset 8 and break the call.
                /// </summary>
                public int Count;
                public long Luid;
                public int Attr;
            }

            //the following constants are needed for the AdjustTokenPrivileges API call
            internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
            internal const int TOKEN_QUERY = 0x00000008;
            internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
            /// <summary>
            /// Passed to LookupPrivilegeValue to get the local LUID of the shutdown privilege.
            /// </summary>
            internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

            //  win32 api call to get access token for specified process.
            [DllImport("kernel32.dll", ExactSpelling = true)]
            internal static extern IntPtr GetCurrentProcess();

            //  win32 api call to open the process token.
            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

            // win32 api call to retrieve LUID for the privilege we want to adjust (Shutdown in this instance)
            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

            // win32 api call to acutally adjust the access token's privileges
            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool
                AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len,
                                      IntPtr prev, IntPtr relen);

            // win32 api call to initiate the shutdown, or log off.
            [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool ExitWindowsEx(int flg, int rea);

            //the following are the possible flags we can use with the above call.
            internal const int EWX_LOGOFF = 0x00000000;
            internal const int EWX_SHUTDOWN = 0x00000001;
            internal const int EWX_REBOOT = 0x00000002;
            internal const int EWX_FORCE = 0x00000004;
            internal const int EWX_POWEROFF = 0x00000008;
            /// <summary>
            /// EWX_FORCEIFHUNG forces only processes that do not answer the shutdown request.
            /// EWX_FORCE would end all of them without asking.
            /// </summary>
            internal const int EWX_FORCEIFHUNG = 0x00000010;


            /// <summary>
            /// The order matters. The token is opened with adjust rights, the LUID is looked up,
            /// and the privilege is enabled before ExitWindowsEx, which refuses to shut down or
            /// power off a process without SeShutdownPrivilege enabled.
            /// </summary>
            private static void DoExitWin(int flg)
            {
                bool ok;
                TokPriv1Luid tp;
                // This is a pseudo-handle standing for the current process; it needs no closing.
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                // TOKEN_ADJUST_PRIVILEGES is the right AdjustTokenPrivileges needs; TOKEN_QUERY is
                // requested with it (0x20 | 0x08 = 0x28).
                ok = OpenProcessToken(hproc,
                                      TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY,
                                      ref htok);
                // One privilege entry. SE_PRIVILEGE_ENABLED in Attr enables it rather than
                // disabling or removing it.
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                // A null host looks the privilege up on the local system. tp.Luid is passed by
                // ref, so the result lands straight in the struct field.
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                // disall = false changes only the listed privilege. A length of 0 with null
                // pointers means the previous state is not returned.
                ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                // The reason code is 0. The call returns once shutdown has started, not when it
                // ends, so code after avvia can still run briefly.
                ok = ExitWindowsEx(flg, 0);
            }

            public static void avvia()
            {
                // 0x08 | 0x10 = 0x18: power off, forcing only hung applications closed.
                DoExitWin(EWX_POWEROFF | EWX_FORCEIFHUNG);
            }
        }
        //--------------

        // TIPI
        //.D1---------------------------------------------------------
        //------------------------------------------------------------
        public enum Input
        {
            /// <summary>
            /// Values equal the 1-based n that ReadInput takes: 1..8 land in inp[0] and 9..16 in
            /// inp[1]. I_DUMMY = 0 reads false. Cast to byte before passing.
            /// </summary>
            I_DUMMY = 0,        //0
            I_FREE1 = 1,
            I_FREE2 = 2,
            I_FREE3 = 3,
            I_FREE4 = 4,
            I_FREE5 = 5,
            I_FREE6 = 6,
            I_FREE7 = 7,
            I_FREE8 = 8,
            I_FREE9 = 9,
            I_FREE10 = 10,
            I_FREE11 = 11,
            I_FREE12 = 12,
            I_FREE13 = 13,
            I_FREE14 = 14,
            I_FREE15 = 15,      //15
            I_FREE16 = 16,      //16
        }
        //---------------------------------------------------------

        public static bool[] allarmi = new bool[64];
        /// <summary>
        /// One hold flag per logical input, shared by ReadInputDW, ReadInputPulseOn and
        /// ReadInputPulseOff. Valid indexes are 0..63.
        /// </summary>
        public static bool[] inp_hold = new bool[64];
        public static bool[] warning = new bool[64];
        public static int[] dacext = new int[2];
        /// <summary>
        /// ReadInput and ReadOutput use only bytes 0 and 1 of inp and outp, for logical numbers
        /// 1..16.
        /// </summary>
        public static Byte[] inp = new Byte[4], outp = new Byte[4], inp_nomsk = new Byte[4], mask_inp = new Byte[4];
        public static int[] dacextexp = new int[2];
        public static Byte[] inpexp = new Byte[4], outpexp = new Byte[4], inpexp_nomsk = new Byte[4], mask_inpexp = new Byte[4];
        /// <summary>
        /// ReadInput and ReadOutput use bytes 4..7 of input and output for logical numbers 33..64;
        /// bytes 0..3 are not read there.
        /// </summary>
        public static Byte[] input = new Byte[8], output = new Byte[8], ncinput = new Byte[8], ncoutput = new Byte[8];

        //---------------------------------------------------------
        [StructLayout(LayoutKind.Explicit)]
        private struct InvDW
        {
            /// <summary>
            /// tmp and the four bytes share the same storage, so writing tmp and reading b1..b4
            /// splits a value without shifts or masks. b4 is at offset 0, so on a little-endian
            /// host b4 is the least significant byte and b1 the most significant.
            /// </summary>
            [FieldOffset(0)]
            public UInt32 tmp;
            [FieldOffset(0)]
            public byte b4;
            [FieldOffset(1)]
            public byte b3;
            [FieldOffset(2)]
            public byte b2;
            [FieldOffset(3)]
            public byte b1;
        }
        //---------------------------------------------------------
        [StructLayout(LayoutKind.Explicit)]
        private struct InvW
        {
            /// <summary>
            /// Same overlay for 16 bits. b2 sits at offset 0, so on a little-endian host it holds
            /// the low byte: 0x1234 splits into b2 = 0x34 and b1 = 0x12.
            /// </summary>
            [FieldOffset(0)]
            public Int16 tmp;
            [FieldOffset(0)]
            public byte b2;
            [FieldOffset(1)]
            public byte b1;
        }
        //---------------------------------------------------------



        // TIPI
        //.D1---------------------------------------------------------
        //------------------------------------------------------------
        public enum Output
        {
            /// <summary>
            /// Values equal the 1-based n of ReadOutput, SetOut and ResetOut. 1..8 land in outp[0]
            /// and 9..16 in outp[1].
            /// </summary>
            O_DUMMY = 0,        //0
            O_FREE1 = 1,
            O_FREE2 = 2,
            O_FREE3 = 3,
            O_FREE4 = 4,
            O_FREE5 = 5,
            O_FREE6 = 6,
            O_FREE7 = 7,
            O_FREE8 = 8,
            O_FREE9 = 9,
            O_FREE10 = 10,
            O_FREE11 = 11,
            O_FREE12 = 12,
            O_FREE13 = 13,
            O_FREE14 = 14,
            O_FREE15 = 15,      //15
            O_FREE16 = 16,      //16
        }
        //---------------------------------------------------------

        #region Classi per la gestione dei dati salvati sulla scheda ERA

        ///---------------------------------------------------------
        ///Dati standard della struttura USER
        ///sull'ERA
        public struct userdata
        {
            /// <summary>
            /// This struct is never marshalled as a block; saveUSER and loadUSER pack it field by
            /// field. Reordering fields here changes nothing on the wire, and a new field needs a
            /// matching Put and Get.
            /// </summary>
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
            public Int16 statoauto;
            public UInt16 DeviceNumPC_SRM;
            public UInt16 DeviceNumBP;
            public UInt16 DeviceNumHRM;
            public UInt16 DeviceNumBSC;
            public UInt16 DeviceNumBC;
            public UInt16 DeviceNumBS;
            public UInt16 DeviceNumCTRL;
            /// <summary>
            /// dummy_Serial2..6 are stepped over by saveUSER and loadUSER, leaving those 10 bytes
            /// as they are.
            /// </summary>
            public UInt16 dummy_Serial2;
            public UInt16 dummy_Serial3;
            public UInt16 dummy_Serial4;
            public UInt16 dummy_Serial5;
            public UInt16 dummy_Serial6;
            public UInt16 FreqZeroBP;
            public UInt16 SlopeBP;
            public UInt16 workmodeUSB;
            public UInt16 wRif;
            public Int16 tipoGestione;
            public Int16 faseGestione;
            public Int16 rangeMOT;
            public Int16 diff;
            public UInt16 meta;
            /// <summary>
            /// Travels as a signed 32-bit word; loadUSER divides it by 100.
            /// </summary>
            public float metaf;
            public Int16 csfo;
            /// <summary>
            /// PotenzaDebug, numF and dummy13..24 are not packed by saveUSER or loadUSER.
            /// </summary>
            public Int32 PotenzaDebug;
            public UInt16 numF;
            public UInt16 dummy13;
            public UInt16 dummy14;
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
        //---------------------------------------------------------
        [StructLayout(LayoutKind.Explicit)]
        private struct sInvDW
        {
            /// <summary>
            /// Signed twin of InvDW, so Int32 values cross the buffer without casts. Bytes FF FF FF
            /// FF read back as -1.
            /// </summary>
            [FieldOffset(0)]
            public Int32 tmp;
            [FieldOffset(0)]
            public byte b4;
            [FieldOffset(1)]
            public byte b3;
            [FieldOffset(2)]
            public byte b2;
            [FieldOffset(3)]
            public byte b1;
        }
        //---------------------------------------------------------
        public static userdata user = new userdata();

        // buffer di scambio con la scheda
        public static byte[] USER_RX = new byte[512];
        /// <summary>
        /// Each exchange buffer is 512 bytes. That covers the 100-byte USER layout and the 510-byte
        /// SettingParam layout at the default sizes.
        /// </summary>
        public static byte[] USER_TX = new byte[512];
        public static byte[] USER_RX_NOMEMD = new byte[512];
        public static byte[] USER_TX_RESET = new byte[512];
        public static byte[] USER_SENSORI_RX = new byte[512];
        public static byte[] USER_SENSORI_TX = new byte[512];

        ///---------------------------------------------------------
        ///Dati standard della struttura SettingParam
        ///sull'ERA
        public struct SETDataBU_t
        {
            /// <summary>
            /// The array fields start null, even in user_bu. saveUSER_BU and loadUSER_BU index them
            /// directly, so they need: btName, name and password 17 entries; addr, mask and gateway
            /// 4; dummy 236; Freno_Pos MAX_FRENO_LIMITE; and the three tables MAX_DRV_STEPS.
            /// </summary>
            public char[] btName;
            public Int16[] Freno_Pos;
            public UInt16[] Tab_WattDiff;
            public Int16[] Tab_Inc;
            public Int16[] Tab_Dec;
            public UInt16 SRM_Serial;
            public UInt16 BP_Serial;
            public UInt16 HRM_Serial;
            public UInt16 BSC_Serial;
            public UInt16 BC_Serial;
            public UInt16 BS_Serial;
            public UInt16 dummy_Serial1;
            public UInt16 dummy_Serial2;
            public UInt16 dummy_Serial3;
            public UInt16 dummy_Serial4;
            public UInt16 dummy_Serial5;
            public UInt16 dummy_Serial6;
            public UInt16 BPOffset;									//--> offset da applicare per ruota libera in gara
            public UInt16 BPOffsetAuto;							    //--> offset da applicare per ruota libera in training
            public UInt16 BPSlope;									//--> slope da applicare per ruota libera in gara
            public UInt16 BPSlopeAuto;							    //--> slope da applicare per ruota libera in training
            public UInt16 BPSmooth;
            public UInt16 RapportoRuota;							//--> fattore di conversione ruota
            public UInt16 SviluppoRuota;							//--> fattore di conversione ruota

            public UInt16 KEY_PowerStep;							//--> norendy
            public UInt16 RifTemperature;							//--> norendy
            public UInt16 CoffCorrTemp;								//--> norendy
            public byte mode;										    //--> 0=off; 1=manual;2=dhcp -->per ERA3 e RENDY
            public byte[] addr;										//--> da utilizzare se manuale -->per ERA3 e RENDY
            public byte[] mask;										//--> da utilizzare se manuale -->per ERA3 e RENDY
            public byte[] gateway;									//--> da utilizzare se manuale -->per ERA3 e RENDY
            public UInt16 port;									    //--> -->per ERA3 e RENDY
            public char[] name;										//--> -->per ERA3 e RENDY
            public char[] password;									//--> -->per ERA3 e RENDY
            public byte tipoRPM;										//--> -->per ERA3
            public byte antRXenabled;										//--> -->per ERA3
            public byte antTXenabled;										//--> -->per ERA3
            public byte[] dummy;
            public byte cfd;
            /// <summary>
            /// Neither saveUSER_BU nor loadUSER_BU reads or writes crc.
            /// </summary>
            public UInt16 crc;
        }
        //---------------------------------------------------------
        public static SETDataBU_t user_bu = new SETDataBU_t();
        ///---------------------------------------------------------
        ///---------------------------------------------------------

        #endregion


        #region Enum 

        public enum TBoardType :
            int
        {
            /// <summary>
            /// Passed to AddComHandler as its int value, so entries keep their numbers.
            /// </summary>
            BOARDTYPE_NONE = 0,
            BOARDTYPE_T1100_4 = 1,
            BOARDTYPE_T1100_2 = 2,
            BOARDTYPE_T1110 = 3,
            BOARDTYPE_A1060 = 4,
            BOARDTYPE_A1090 = 5,
            BOARDTYPE_A1001 = 6,

            /// <summary>
            /// Equals the count of the entries before it (0..6) and names no board.
            /// </summary>
            BOARDTYPE_END = 7
        }

        public enum TBoardErrors :
            int
        {
            /// <summary>
            /// Values run 0..31, one per bit of a 32-bit mask, so read_bitl(mask, (byte)value)
            /// tests one.
            /// </summary>
            BOARD_ERR_FAULT1 = 0,
            BOARD_ERR_FAULT2 = 1,
            BOARD_ERR_FAULT3 = 2,
            BOARD_ERR_FAULT4 = 3,
            BOARD_ERR_ERRINS1 = 4,
            BOARD_ERR_ERRINS2 = 5,
            BOARD_ERR_ERRINS3 = 6,
            BOARD_ERR_ERRINS4 = 7,
            BOARD_ERR_ERRRIF1 = 8,
            BOARD_ERR_ERRRIF2 = 9,
            BOARD_ERR_ERRRIF3 = 10,
            BOARD_ERR_ERRRIF4 = 11,
            BOARD_ERR_ERRTOL1 = 12,
            BOARD_ERR_ERRTOL2 = 13,
            BOARD_ERR_ERRTOL3 = 14,
            BOARD_ERR_ERRTOL4 = 15,
            BOARD_ERR_16 = 16,
            BOARD_ERR_17 = 17,
            BOARD_ERR_18 = 18,
            BOARD_ERR_19 = 19,
            BOARD_ERR_20 = 20,
            BOARD_ERR_21 = 21,
            BOARD_ERR_22 = 22,
            BOARD_ERR_23 = 23,
            BOARD_ERR_24 = 24,
            BOARD_ERR_25 = 25,
            BOARD_ERR_26 = 26,
            BOARD_ERR_27 = 27,
            BOARD_ERR_28 = 28,
            BOARD_ERR_PARAM = 29,
            BOARD_ERR_SETUP = 30,
            BOARD_ERR_CONNECT = 31,
        }

        public enum TBoardErrorsExt :
            int
        {
            /// <summary>
            /// Same 0..31 bit numbering, one per bit of a 32-bit mask.
            /// </summary>
            BOARD_ERREXT_ENABLED1 = 0,
            BOARD_ERREXT_ENABLED2 = 1,
            BOARD_ERREXT_ENABLED3 = 2,
            BOARD_ERREXT_ENABLED4 = 3,
            BOARD_ERREXT_LINKED1 = 4,
            BOARD_ERREXT_LINKED2 = 5,
            BOARD_ERREXT_LINKED3 = 6,
            BOARD_ERREXT_LINKED4 = 7,
            BOARD_ERREXT_8 = 8,
            BOARD_ERREXT_9 = 9,
            BOARD_ERREXT_10 = 10,
            BOARD_ERREXT_11 = 11,
            BOARD_ERREXT_12 = 12,
            BOARD_ERREXT_13 = 13,
            BOARD_ERREXT_14 = 14,
            BOARD_ERREXT_15 = 15,
            BOARD_ERREXT_16 = 16,
            BOARD_ERREXT_17 = 17,
            BOARD_ERREXT_18 = 18,
            BOARD_ERREXT_19 = 19,
            BOARD_ERREXT_20 = 20,
            BOARD_ERREXT_21 = 21,
            BOARD_ERREXT_22 = 22,
            BOARD_ERREXT_23 = 23,
            BOARD_ERREXT_24 = 24,
            BOARD_ERREXT_25 = 25,
            BOARD_ERREXT_26 = 26,
            BOARD_ERREXT_27 = 27,
            BOARD_ERREXT_28 = 28,
            BOARD_ERREXT_29 = 29,
            BOARD_ERREXT_30 = 30,
            BOARD_ERREXT_31 = 31,
        }

        public enum TDevInterfaceType :
            int
        {
            DEVINTTYPE_NONE = 0,
            DEVINTTYPE_COMPORT = 1,
            DEVINTTYPE_USB = 2,

            /// <summary>
            /// Equals the count of the entries before it and names no interface.
            /// </summary>
            DEVINTTYPE_END = 3
        }

        #endregion


        /// <summary>
        /// Nuovo utente
        /// </summary>
        //--------------------------------------------------------- 
        public struct newUser
        {

            public String nome;
            public String cognome;
            public String email;
            public String datanascita;
            public String username;
            public String password;
            public String idutente;
            public String registrato;
            public String peso;
            public String altezza;
            public String sesso;
        };
        //---------------------------------------------------------
        public static newUser newUserData = new newUser();
        //---------------------------------------------------------

        // Scrittura / lettura byte sul buffer di scambio
        //---------------------------------------------------------
        private static unsafe void PutDW(ref byte* buff, UInt32 value)
        {
            // Writes b4, b3, b2, b1 in that order. b4 overlays offset 0, so this is the order the
            // bytes already sit in memory on a little-endian host. On x86, 0x12345678 goes out as
            // 78 56 34 12. Through the ref argument the pointer moves on by 4, so successive Put
            // calls lay fields end to end.
            InvDW dw = new InvDW();
            dw.tmp = value;
            *buff++ = dw.b4;
            *buff++ = dw.b3;
            *buff++ = dw.b2;
            *buff++ = dw.b1;
        }

        private static unsafe void PutSDW(ref byte* buff, Int32 value)
        {
            // Same byte order as PutDW. On a little-endian host -2 goes out as FE FF FF FF.
            sInvDW dw = new sInvDW();
            dw.tmp = value;
            *buff++ = dw.b4;
            *buff++ = dw.b3;
            *buff++ = dw.b2;
            *buff++ = dw.b1;
        }

        private static unsafe void PutW(ref byte* buff, Int16 value)
        {
            // Low byte first on a little-endian host: 0x1234 goes out as 34 12. The pointer moves
            // on by 2.
            InvW w = new InvW();
            w.tmp = value;
            *buff++ = w.b2;
            *buff++ = w.b1;
        }

        private static unsafe UInt32 GetDW(ref byte* buff)
        {
            // Exact inverse of PutDW: the first byte read lands in b4 at offset 0, so 78 56 34 12
            // reads back as 0x12345678 on a little-endian host. Each Get must pair with the Put of
            // the same width at the same position, or every later field is misread.
            InvDW dw = new InvDW();
            dw.b4 = *buff++;
            dw.b3 = *buff++;
            dw.b2 = *buff++;
            dw.b1 = *buff++;
            return dw.tmp;
        }

        private static unsafe Int32 GetSDW(ref byte* buff)
        {
            // Inverse of PutSDW. A set top bit in the last byte gives a negative result, so 00 00
            // 00 80 reads as Int32.MinValue.
            sInvDW dw = new sInvDW();
            dw.b4 = *buff++;
            dw.b3 = *buff++;
            dw.b2 = *buff++;
            dw.b1 = *buff++;
            return dw.tmp;
        }

        private static unsafe Int16 GetW(ref byte* buff)
        {
            // Inverse of PutW. The result is Int16, so unsigned fields are cast back by the
            // caller: bytes 40 9C read as -25536, and (UInt16) turns that into 40000.
            InvW w = new InvW();
            w.b2 = *buff++;
            w.b1 = *buff++;
            return w.tmp;
        }

        // Area USER
        //---------------------------------------------------------
        public static unsafe void saveUSER(byte* buff)
        {
            // Packs the USER area field by field. The order of these calls, not the order of the
            // fields in userdata, fixes the layout. The base block is 40 bytes: six doublewords,
            // two words, three doublewords. With AppFeatureLevel at 3 or more another 60 bytes follow, 100
            // in all. No bounds are checked, so buff must point to at least that many writable
            // bytes, such as a pinned USER_TX. buff is a copy, so the caller's pointer does not
            // move.
            PutDW(ref buff, user.Velocita);
            PutDW(ref buff, user.Potenza);
            PutDW(ref buff, user.Spazio);
            PutDW(ref buff, user.Tempo);
            PutDW(ref buff, user.SpazioTOT);
            PutDW(ref buff, user.TempoTOT);
            PutW(ref buff, user.StatoFreno);
            // The unchecked cast keeps the bit pattern, so 40000 goes out as 40 9C and loadUSER
            // turns it back into 40000. In a checked-arithmetic context this cast would throw for
            // values above 32767.
            PutW(ref buff, (Int16)user.SviluppoRuota);
            PutDW(ref buff, user.hr);
            PutDW(ref buff, user.Cadenza);
            PutDW(ref buff, user.timer);

            // The extended block is written only when AppFeatureLevel is 3 or more. Otherwise only the 40
            // base bytes are touched. loadUSER applies the same test, so packing and unpacking
            // with different AppFeatureLevel values misplace every extended field.
            if (AppFeatureLevel >= 3)
            {
                PutDW(ref buff, user.timerP);
                PutDW(ref buff, user.motore);
                PutW(ref buff, user.temperatura);
                PutW(ref buff, user.statoauto);
                PutW(ref buff, (Int16)user.DeviceNumPC_SRM);
                PutW(ref buff, (Int16)user.DeviceNumBP);
                PutW(ref buff, (Int16)user.DeviceNumHRM);
                PutW(ref buff, (Int16)user.DeviceNumBSC);
                PutW(ref buff, (Int16)user.DeviceNumBC);
                PutW(ref buff, (Int16)user.DeviceNumBS);
                PutW(ref buff, (Int16)user.DeviceNumCTRL);
                // Moves past five 16-bit slots without writing them. Those 10 bytes keep whatever
                // the buffer already held, and FreqZeroBP lands at offset 76.
                buff += 10;                                     // dummy_Serial2..6 non trasmessi
                PutW(ref buff, (Int16)user.FreqZeroBP);
                PutW(ref buff, (Int16)user.SlopeBP);
                PutW(ref buff, (Int16)user.workmodeUSB);
                PutW(ref buff, (Int16)user.wRif);
                PutW(ref buff, user.tipoGestione);
                PutW(ref buff, user.faseGestione);
                PutW(ref buff, user.rangeMOT);
                PutW(ref buff, user.diff);
                PutW(ref buff, (Int16)user.meta);
                PutSDW(ref buff, (Int32)Math.Round(user.metaf * 100d));
                // csfo ends at byte 100 and is the last field packed. PotenzaDebug, numF and
                // dummy13..24 are never written.
                PutW(ref buff, user.csfo);
            }
        }

        public static unsafe void loadUSER(byte* buff)
        {
            // Mirror of saveUSER. It reads 40 bytes, or 100 with AppFeatureLevel at 3 or more, into the
            // static user. Fields outside that range keep their previous values.
            user.Velocita = GetDW(ref buff);
            user.Potenza = GetDW(ref buff);
            user.Spazio = GetDW(ref buff);
            user.Tempo = GetDW(ref buff);
            user.SpazioTOT = GetDW(ref buff);
            user.TempoTOT = GetDW(ref buff);
            user.StatoFreno = GetW(ref buff);
            // The Int16 read back is reinterpreted as UInt16, so -25536 becomes 40000 again.
            user.SviluppoRuota = (UInt16)GetW(ref buff);
            user.hr = GetDW(ref buff);
            user.Cadenza = GetDW(ref buff);
            user.timer = GetDW(ref buff);

            // Same AppFeatureLevel gate as saveUSER. With AppFeatureLevel below 3, the extended fields of user are
            // left as they were.
            if (AppFeatureLevel >= 3)
            {
                user.timerP = GetDW(ref buff);
                user.motore = GetDW(ref buff);
                user.temperatura = GetW(ref buff);
                user.statoauto = GetW(ref buff);
                user.DeviceNumPC_SRM = (UInt16)GetW(ref buff);
                user.DeviceNumBP = (UInt16)GetW(ref buff);
                user.DeviceNumHRM = (UInt16)GetW(ref buff);
                user.DeviceNumBSC = (UInt16)GetW(ref buff);
                user.DeviceNumBC = (UInt16)GetW(ref buff);
                user.DeviceNumBS = (UInt16)GetW(ref buff);
                user.DeviceNumCTRL = (UInt16)GetW(ref buff);
                // Steps over the five dummy_Serial slots, so FreqZeroBP is read from offset 76,
                // where saveUSER writes it.
                buff += 10;                                     // dummy_Serial2..6 non letti
                user.FreqZeroBP = (UInt16)GetW(ref buff);
                user.SlopeBP = (UInt16)GetW(ref buff);
                user.workmodeUSB = (UInt16)GetW(ref buff);
                user.wRif = (UInt16)GetW(ref buff);
                user.tipoGestione = GetW(ref buff);
                user.faseGestione = GetW(ref buff);
                user.rangeMOT = GetW(ref buff);
                user.diff = GetW(ref buff);
                user.meta = (UInt16)GetW(ref buff);
                // The signed 32-bit value is divided by 100 in double, then narrowed to float:
                // 1250 loads as 12.5 and -5 as -0.05.
                user.metaf = (float)(GetSDW(ref buff) / 100d);
                user.csfo = GetW(ref buff);
            }
        }

        // Area SettingParam
        //---------------------------------------------------------
        public static unsafe void saveUSER_BU(byte* buff)
        {
            // Packs the SettingParam area in a fixed order. First come a 17-byte btName,
            // MAX_FRENO_LIMITE words, MAX_DRV_STEPS triples of words, 22 words and the network
            // block. Then name, password, three flag bytes, 236 reserved bytes and cfd. With the
            // defaults 50 and 10 that makes 510 bytes, which fits the 512-byte buffers. crc is
            // never written. The array fields start null and are indexed without checks, so each
            // must already exist with at least the length used here.
            int i;

            // Exactly 17 bytes go out whatever the text length, so btName must hold at least 17
            // chars. The cast keeps only the low byte of each char, so characters above U+00FF do
            // not survive.
            for (i = 0; i < 17; i++)
                *buff++ = (byte)user_bu.btName[i];

            // The count comes from the mutable MAX_FRENO_LIMITE, so changing it moves every byte
            // that follows. loadUSER_BU reads with the same field, so both sides shift together.
            for (i = 0; i < MAX_FRENO_LIMITE; i++)
                PutW(ref buff, user_bu.Freno_Pos[i]);

            // Each step writes its three words side by side (WattDiff, Inc, Dec), not three
            // separate tables. With the default sizes, step 0 occupies bytes 117..122.
            for (i = 0; i < MAX_DRV_STEPS; i++)
            {
                PutW(ref buff, (Int16)user_bu.Tab_WattDiff[i]);
                PutW(ref buff, user_bu.Tab_Inc[i]);
                PutW(ref buff, user_bu.Tab_Dec[i]);
            }

            // With the default sizes the 22 single words start at offset 177 and end at 221.
            // Unsigned fields are cast so that their bit pattern, not their numeric range, is
            // kept.
            PutW(ref buff, (Int16)user_bu.SRM_Serial);
            PutW(ref buff, (Int16)user_bu.BP_Serial);
            PutW(ref buff, (Int16)user_bu.HRM_Serial);
            PutW(ref buff, (Int16)user_bu.BSC_Serial);
            PutW(ref buff, (Int16)user_bu.BC_Serial);
            PutW(ref buff, (Int16)user_bu.BS_Serial);
            PutW(ref buff, (Int16)user_bu.dummy_Serial1);
            PutW(ref buff, (Int16)user_bu.dummy_Serial2);
            PutW(ref buff, (Int16)user_bu.dummy_Serial3);
            PutW(ref buff, (Int16)user_bu.dummy_Serial4);
            PutW(ref buff, (Int16)user_bu.dummy_Serial5);
            PutW(ref buff, (Int16)user_bu.dummy_Serial6);
            PutW(ref buff, (Int16)user_bu.BPOffset);
            PutW(ref buff, (Int16)user_bu.BPOffsetAuto);
            PutW(ref buff, (Int16)user_bu.BPSlope);
            PutW(ref buff, (Int16)user_bu.BPSlopeAuto);
            PutW(ref buff, (Int16)user_bu.BPSmooth);
            PutW(ref buff, (Int16)user_bu.RapportoRuota);
            PutW(ref buff, (Int16)user_bu.SviluppoRuota);
            PutW(ref buff, (Int16)user_bu.KEY_PowerStep);
            PutW(ref buff, (Int16)user_bu.RifTemperature);
            PutW(ref buff, (Int16)user_bu.CoffCorrTemp);

            *buff++ = user_bu.mode;
            // mode is at offset 221. addr, mask and gateway follow at 222..233, four bytes each in
            // array order, so each array needs at least 4 entries.
            for (i = 0; i < 4; i++)
                *buff++ = user_bu.addr[i];
            for (i = 0; i < 4; i++)
                *buff++ = user_bu.mask[i];
            for (i = 0; i < 4; i++)
                *buff++ = user_bu.gateway[i];
            // port is a word at 234. name (236..252), password (253..269), the three flag bytes
            // (270..272) and the reserved bytes follow, up to cfd at 509.
            PutW(ref buff, (Int16)user_bu.port);

            for (i = 0; i < 17; i++)
                *buff++ = (byte)user_bu.name[i];
            for (i = 0; i < 17; i++)
                *buff++ = (byte)user_bu.password[i];

            *buff++ = user_bu.tipoRPM;
            *buff++ = user_bu.antRXenabled;
            *buff++ = user_bu.antTXenabled;

            // user_bu.dummy must hold at least 236 bytes. They are copied as they are, so whatever
            // loadUSER_BU read is written back unchanged.
            for (i = 0; i < 236; i++)
                *buff++ = user_bu.dummy[i];

            *buff++ = user_bu.cfd;
        }

        /// <summary>
        /// Reads the same 510-byte layout back into user_bu. Nothing here allocates the arrays, so
        /// they must already exist with the lengths saveUSER_BU uses. crc is left as it was.
        /// </summary>
        public static unsafe void loadUSER_BU(byte* buff)
        {
            int i;

            // Each byte widens to the char with the same code, so bytes 0x80..0xFF become
            // U+0080..U+00FF, not characters of any code page.
            for (i = 0; i < 17; i++)
                user_bu.btName[i] = (char)*buff++;

            for (i = 0; i < MAX_FRENO_LIMITE; i++)
                user_bu.Freno_Pos[i] = GetW(ref buff);

            for (i = 0; i < MAX_DRV_STEPS; i++)
            {
                user_bu.Tab_WattDiff[i] = (UInt16)GetW(ref buff);
                user_bu.Tab_Inc[i] = GetW(ref buff);
                user_bu.Tab_Dec[i] = GetW(ref buff);
            }

            user_bu.SRM_Serial = (UInt16)GetW(ref buff);
            user_bu.BP_Serial = (UInt16)GetW(ref buff);
            user_bu.HRM_Serial = (UInt16)GetW(ref buff);
            user_bu.BSC_Serial = (UInt16)GetW(ref buff);
            user_bu.BC_Serial = (UInt16)GetW(ref buff);
            user_bu.BS_Serial = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial1 = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial2 = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial3 = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial4 = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial5 = (UInt16)GetW(ref buff);
            user_bu.dummy_Serial6 = (UInt16)GetW(ref buff);
            user_bu.BPOffset = (UInt16)GetW(ref buff);
            user_bu.BPOffsetAuto = (UInt16)GetW(ref buff);
            user_bu.BPSlope = (UInt16)GetW(ref buff);
            user_bu.BPSlopeAuto = (UInt16)GetW(ref buff);
            user_bu.BPSmooth = (UInt16)GetW(ref buff);
            user_bu.RapportoRuota = (UInt16)GetW(ref buff);
            user_bu.SviluppoRuota = (UInt16)GetW(ref buff);
            user_bu.KEY_PowerStep = (UInt16)GetW(ref buff);
            user_bu.RifTemperature = (UInt16)GetW(ref buff);
            user_bu.CoffCorrTemp = (UInt16)GetW(ref buff);

            user_bu.mode = *buff++;
            for (i = 0; i < 4; i++)
                user_bu.addr[i] = *buff++;
            for (i = 0; i < 4; i++)
                user_bu.mask[i] = *buff++;
            for (i = 0; i < 4; i++)
                user_bu.gateway[i] = *buff++;
            // Read like every other word, low byte first on a little-endian host: 502 (0x01F6)
            // comes from the bytes F6 01.
            user_bu.port = (UInt16)GetW(ref buff);

            for (i = 0; i < 17; i++)
                user_bu.name[i] = (char)*buff++;
            for (i = 0; i < 17; i++)
                user_bu.password[i] = (char)*buff++;

            user_bu.tipoRPM = *buff++;
            user_bu.antRXenabled = *buff++;
            user_bu.antTXenabled = *buff++;

            for (i = 0; i < 236; i++)
                user_bu.dummy[i] = *buff++;

            // cfd is the last byte read, at offset 509 with the default sizes.
            user_bu.cfd = *buff++;
        }

        // Gestione bit
        //---------------------------------------------------------
        public static bool read_bitl(UInt32 reg, byte n)
        {
            // Shift binds tighter than &, so this is (reg >> n) & 1. A UInt32 shift count is taken
            // modulo 32, so n = 32 reads bit 0 again. Example: reg 0x0000000A with n = 3 gives
            // true.
            return ((reg >> n & 1) == 1);
        }

        public static bool read_bit(byte reg, byte n)
        {
            // reg is widened to int before the shift, so n from 8 to 31 always reads false.
            return ((reg >> n & 1) == 1);
        }

        public static byte set_bit(byte reg, byte n)
        {
            // 1 << n is an int. For n from 8 to 31 the set bit falls outside the byte and the cast
            // drops it, so reg comes back unchanged. Example: reg 0x01 with n = 3 gives 0x09.
            return (byte)(reg | 1 << n);
        }

        public static byte clear_bit(byte reg, byte n)
        {
            // (1 << n) ^ 0xFF is a mask with only bit n cleared: n = 3 gives 0xF7. For n from 8 to
            // 31 the mask keeps all eight low bits, so reg comes back unchanged.
            return (byte)(reg & ((1 << n) ^ 0xFF));
        }

        // Gestione ingressi / uscite logiche (numerazione da 1)
        //---------------------------------------------------------
        public static bool ReadInput(byte n)
        {
            // Maps the 1-based logical number n onto the mirrored bytes. 1..8 use inp[0] and 9..16
            // use inp[1]. 33..40 use input[4], and so on up to 57..64 in input[7]. 17..32 always
            // read false. Example: n = 35 reads bit 2 of input[4]. n = 0 also reads false, because
            // an int shift by -1 is taken as 31. Only the arrays are read; the board is not
            // queried.
            if (n > 56) return (input[7] >> (n - 56 - 1) & 1) == 1;
            else if (n > 48) return (input[6] >> (n - 48 - 1) & 1) == 1;
            else if (n > 40) return (input[5] >> (n - 40 - 1) & 1) == 1;
            else if (n > 32) return (input[4] >> (n - 32 - 1) & 1) == 1;
            else if (n > 24) return false;
            else if (n > 16) return false;
            else if (n > 8) return (inp[1] >> (n - 8 - 1) & 1) == 1;
            else return (inp[0] >> (n - 1) & 1) == 1;
        }

        /// <summary>
        /// Reports a release. It returns true once, on the first call after a call that saw the
        /// input on, and false while the input is held or idle. inp_hold has 64 slots, so n must
        /// stay at 63 or below here, although ReadInput accepts 64.
        /// </summary>
        public static bool ReadInputDW(byte n)
        {
            if (ReadInput(n))
            {
                // Remembers that n was seen on, so the next call that sees it off can report the
                // release.
                inp_hold[n] = true;
                return false;
            }
            // The hold is cleared whether or not a release is reported, so each release is
            // reported once.
            bool released = !ReadInput(n) && inp_hold[n];
            inp_hold[n] = false;
            return released;
        }

        public static bool ReadInputPulseOn(byte n)
        {
            // Rising-edge detector that shares inp_hold with ReadInputDW and ReadInputPulseOff. It
            // only sets the hold, so it fires again only after one of those two has seen the input
            // off and cleared the slot. Using two detectors on the same n makes them consume each
            // other's edges.
            if (ReadInput(n) && !inp_hold[n])
            {
                inp_hold[n] = true;
                return true;
            }
            return false;
        }

        public static bool ReadInputPulseOff(byte n)
        {
            // Falling-edge counterpart of ReadInputPulseOn. It returns true once when the input is
            // off after a hold was set, and clears that hold.
            if (!ReadInput(n) && inp_hold[n])
            {
                inp_hold[n] = false;
                return true;
            }
            return false;
        }

        public static bool ReadOutput(byte n)
        {
            // Same numbering as ReadInput, over outp and output: 1..8 use outp[0], 9..16 use
            // outp[1], 33..64 use output[4..7], and 17..32 always read false. It reads the mirror
            // only.
            if (n > 56) return (output[7] >> (n - 56 - 1) & 1) == 1;
            else if (n > 48) return (output[6] >> (n - 48 - 1) & 1) == 1;
            else if (n > 40) return (output[5] >> (n - 40 - 1) & 1) == 1;
            else if (n > 32) return (output[4] >> (n - 32 - 1) & 1) == 1;
            else if (n > 24) return false;
            else if (n > 16) return false;
            else if (n > 8) return (outp[1] >> (n - 8 - 1) & 1) == 1;
            else return (outp[0] >> (n - 1) & 1) == 1;
        }

        /// <summary>
        /// Sets the mirror bit only; nothing is sent to the board. The tests are not chained with
        /// else, so for n above 32 the lower-array lines also run. Their shift count is then 8 or
        /// more, which set_bit turns into no change. For n = 60, bit 3 of output[7] is set and
        /// output[4..6] stay as they were. 17..32 return before outp is touched.
        /// </summary>
        public static void SetOutLogic(byte n)
        {
            if (n > 56) output[7] = set_bit(output[7], (byte)(n - 56 - 1));
            if (n > 48) output[6] = set_bit(output[6], (byte)(n - 48 - 1));
            if (n > 40) output[5] = set_bit(output[5], (byte)(n - 40 - 1));
            if (n > 32) output[4] = set_bit(output[4], (byte)(n - 32 - 1));
            if (n > 24) return;
            if (n > 16) return;
            if (n > 8) outp[1] = set_bit(outp[1], (byte)(n - 8 - 1));
            else outp[0] = set_bit(outp[0], (byte)(n - 1));
        }

        public static void ResetOutLogic(byte n)
        {
            // Clears the mirror bit only. The tests fall through as in SetOutLogic; with shift
            // counts of 8 or more, clear_bit returns the other bytes unchanged.
            if (n > 56) output[7] = clear_bit(output[7], (byte)(n - 56 - 1));
            if (n > 48) output[6] = clear_bit(output[6], (byte)(n - 48 - 1));
            if (n > 40) output[5] = clear_bit(output[5], (byte)(n - 40 - 1));
            if (n > 32) output[4] = clear_bit(output[4], (byte)(n - 32 - 1));
            if (n > 24) return;
            if (n > 16) return;
            if (n > 8) outp[1] = clear_bit(outp[1], (byte)(n - 8 - 1));
            else outp[0] = clear_bit(outp[0], (byte)(n - 1));
        }

        public static void SetOut(byte n)
        {
            // Sends a command only when the mirror shows the output off, so repeated calls cost a
            // single board write. If the mirror disagrees with the board, the call does nothing. BoardHandle
            // must already be a board handle.
            if (!ReadOutput(n))
            {
                // SetOutput gets n - 1, so logical output 1 is index 0 there. The board is written
                // first and the mirror updated after.
                SetOutput(BoardHandle, (UInt16)(n - 1), true);
                SetOutLogic(n);
            }
        }

        public static void ResetOut(byte n)
        {
            // Mirror of SetOut: it acts only when the mirror shows the output on.
            if (ReadOutput(n))
            {
                SetOutput(BoardHandle, (UInt16)(n - 1), false);
                ResetOutLogic(n);
            }
        }

        public static void TogleOut(byte n)
        {
            // Sends the inverse of the mirror state and updates the mirror to match, so a second
            // call toggles back.
            bool on = !ReadOutput(n);
            SetOutput(BoardHandle, (UInt16)(n - 1), on);
            if (on) SetOutLogic(n); else ResetOutLogic(n);
        }
        //
        public static string HttpGet(string URI)
        {
            // Create sits outside the try, so a malformed or unsupported URI throws to the caller.
            // Only WebException is handled below.
            WebRequest req = WebRequest.Create(URI);
            try
            {
                // On success the whole body is returned with leading and trailing white space
                // removed.
                using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
                    return sr.ReadToEnd().Trim();
            }
            catch (WebException ex)
            {
                // On failure the result is the server's error body if one can be read, otherwise
                // the literal "error". The type alone does not tell either apart from a real
                // reply.
                string error = "error";
                try
                {
                    // ex.Response is null when no reply arrived, such as on a timeout or
                    // name-resolution failure. This line then throws, and the empty catch keeps
                    // "error". The error body is returned untrimmed, unlike the success path.
                    using (var stream = new System.IO.StreamReader(ex.Response.GetResponseStream()))
                    {
                        error = stream.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                }

                return error;
            }
        }
    }

}
