/*
 * Binds the native board control library and its ISO plugin through P/Invoke, and keeps the
 * process-wide static state that all code talking to one board shares: the board handle, byte
 * mirrors of inputs and outputs, two device data records and message tables. saveUSER/loadUSER and
 * saveUSER_BU/loadUSER_BU turn the user and user_bu records into flat byte buffers field by field.
 * AppFeatureLevel and AppBuildLevel choose which buffer layout applies, so they must be set before
 * any buffer is built or parsed. The I/O helpers number points from 1, read the inp/outp and
 * input/output mirrors, and push changes to the board through SetOutput with BoardHandle. JSON
 * reply classes, HTTP GET helpers, file serializers and a Windows power-off routine complete the
 * set. The #define makes DEBUG defined for this file only, so calls made here to methods marked
 * Conditional("DEBUG") are kept in every build.
 */
#define DEBUG

using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace TestEra
{
    internal partial class eradll
    {
        /// <summary>
        /// Handle passed as the first argument of every board call. SetOut, ResetOut and TogleOut
        /// read it directly, so it must already hold a valid handle, such as the one AddComHandler
        /// writes through its out parameter, before those helpers run.
        /// </summary>
        public static IntPtr BoardHandle;
        /// <summary>
        /// Separate from user.SviluppoRuota and user_bu.SviluppoRuota; loadUSER and loadUSER_BU
        /// fill those struct fields and never touch this one.
        /// </summary>
        public static UInt16 SviluppoRuota;
        public static String ver;
        /// <summary>
        /// At 3 or more, saveUSER and loadUSER also carry the block of fields after user.timer.
        /// Below 3 they stop after the first 40 bytes.
        /// </summary>
        public static int AppFeatureLevel;
        /// <summary>
        /// Above 30, saveUSER_BU and loadUSER_BU use a 32-byte name, a 63-byte password and 122
        /// padding bytes; at 30 or below they use 17, 17 and 236. Both sides of a transfer must
        /// agree on this value or every later field shifts.
        /// </summary>
        public static int AppBuildLevel;
        public static String login;
        public static String passw;
        /// <summary>
        /// Same names and UInt32 type as the cntTO and cntCRC out parameters of GetStats, so these
        /// can be passed there directly.
        /// </summary>
        public static UInt32 cntTO;
        public static UInt32 cntCRC;
        /// <summary>
        /// Both fields are UInt32, the type GetEmergencyList returns and writes through its
        /// extended pointer.
        /// </summary>
        public static UInt32 emergencyExt;
        public static UInt32 EmergencyList;

        /// <summary>
        /// Win32 flag that makes RemoveMenu read nPosition as a zero-based item position rather
        /// than a command identifier.
        /// </summary>
        public const int MF_BYPOSITION = 0x00000400;
        
        /// <summary>
        /// These three User32 calls work together: GetSystemMenu(hWnd, false) returns the window's
        /// system menu handle, GetMenuItemCount gives the item count of a menu handle, and
        /// RemoveMenu with MF_BYPOSITION deletes one item. Removing items from the last index
        /// downward keeps the positions of the remaining items valid while the loop runs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [System.Runtime.InteropServices.DllImport("User32")]
        public static extern int GetMenuItemCount(IntPtr hWnd);

        //DLL funtions
        //general functions
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerDLL();
        /// <summary>
        /// This call and all the EraDLL.dll imports below are resolved at their first call. A
        /// missing DLL or entry point shows up then as DllNotFoundException or
        /// EntryPointNotFoundException, not at startup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void ForceCom(Int16 com);
        /// <summary>
        /// The enum goes to native code as its integer value, and idKey as a copied ANSI string
        /// under the default DllImport character set. The bool result is read as a 4-byte Win32
        /// BOOL, the default for bool returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool AddComHandler(TBoardType t, string idKey, out IntPtr handler);
        /// <summary>
        /// Takes the handle by out reference, so the native side can write the variable back. Pass
        /// the same variable that holds the live handle, typically BoardHandle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool DelComHandler(out IntPtr handler);
        /// <summary>
        /// Takes the handle by value. It is a plain yes/no query on a handle that already exists.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool CheckComHandler(IntPtr handler);
        /// <summary>
        /// Moves an existing handle to another COM index without deleting and re-adding it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ChangeComHandler(IntPtr handler, Int16 com);
        /// <summary>
        /// funct is a raw native function pointer. If it comes from
        /// Marshal.GetFunctionPointerForDelegate, the delegate must stay referenced for as long as
        /// the DLL can call it, or the garbage collector may reclaim it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool AddCallBackFunction(IntPtr handler, IntPtr funct);
        /// <summary>
        /// Clears what AddCallBackFunction registered for this handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool DelCallBackFunction(IntPtr handler);
        /// <summary>
        /// Sets the DLL-side decimal count for the handle. FloatToLong and LongToFloat below
        /// convert through the same handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetDecimals(IntPtr handler, UInt16 decimals);
        /// <summary>
        /// Set/Get pair for one board flag; Get returns the current state as a bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetBlockedCmd(IntPtr handler, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetBlockedCmd(IntPtr handler);
        /// <summary>
        /// These version and identity calls return raw native pointers, not managed strings. The
        /// marshaller neither copies nor frees what they point to, so the caller must turn the
        /// pointer into a value before the DLL reuses it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerSoft(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerKernel(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerSysLib(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetVerMotLib(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetSerialNumber(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern IntPtr GetLinkParam(IntPtr handler);
        /// <summary>
        /// Paired with ResetLastErrorCode below; both work per handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern int GetLastErrorCode(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void ResetLastErrorCode(IntPtr handler);
        /// <summary>
        /// SetStats and GetStats work as a pair on the same handle's transfer counters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetStats(IntPtr handler);
        /// <summary>
        /// All four counters come back through out parameters in one call. The static cntTX, cntRX,
        /// cntTO and cntCRC fields have matching names and types.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetStats(IntPtr handler, out UInt32 cntTX, out UInt32 cntRX, out UInt32 cntTO, out UInt32 cntCRC);
        /// <summary>
        /// Plain bool query; the detailed bit set comes from GetEmergencyList.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetEmergency(IntPtr handler);
        /// <summary>
        /// Needs an unsafe context and the address of a UInt32. A local can be passed as
        /// &amp;local, but a static field such as emergencyExt lives in movable memory and must be
        /// pinned with fixed before its address is taken.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static unsafe extern UInt32 GetEmergencyList(IntPtr handler, UInt32* extended);
        /// <summary>
        /// Board-wide state switches that take only the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetBoardBooting(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetBoardVersion(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetBoardSerial(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetBoardLinked(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetBoardLinked(IntPtr handler);
        /// <summary>
        /// op is a signed 16-bit code handed to the DLL unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetUtilityTest(IntPtr handler, Int16 op);
        /// <summary>
        /// Set/Get pairs for board-wide modes: the Set call takes the new state and the Get call
        /// returns the current one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetTest(IntPtr handler, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetTest(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetWork(IntPtr handler, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetWork(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetPVT(IntPtr handler, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetPVT(IntPtr handler);
        /// <summary>
        /// Per-axis override calls; i selects the axis, and for SetOverrideValue ovr is a 16-bit
        /// unsigned value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetHwOverride(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetHwOverride(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetOverrideValue(IntPtr handler, UInt16 i, UInt16 ovr);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt16 GetOverrideValue(IntPtr handler, UInt16 i);
        /// <summary>
        /// PauseOverride and ResumeOverride work as a pair on the whole board.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool PauseOverride(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResumeOverride(IntPtr handler);
        /// <summary>
        /// ResetTimersInterrupt and the three Get calls below work together: the Get calls return
        /// 16-bit signed current, minimum and maximum timer values, and the reset call clears them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetTimersInterrupt(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetCurrentTimerInterrupt(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetMinTimerInterrupt(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetMaxTimerInterrupt(IntPtr handler);
        /// <summary>
        /// Per-axis enable and direction signal lines, indexed by i.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetAEnableSignal(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetAEnableSignal(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetADirectionSignal(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetADirectionSignal(IntPtr handler, UInt16 i);
        /// <summary>
        /// n is counted from 0 here. SetOut, ResetOut and TogleOut in this class count from 1 and
        /// pass n - 1.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetOutput(IntPtr handler, UInt16 n, bool st);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetOutput(IntPtr handler, UInt16 n);
        /// <summary>
        /// A char return is marshaled as a single byte under the default ANSI character set. Cast
        /// it to byte to get the raw bit pattern.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern char GetOutputByte(IntPtr handler, UInt16 i);
        /// <summary>
        /// Per-point mask flags; nc is the flag value passed to the DLL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetOutputMask(IntPtr handler, UInt16 i, bool nc);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetOutputMask(IntPtr handler, UInt16 i);
        /// <summary>
        /// Same 0-based point numbering as SetOutput.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInput(IntPtr handler, UInt16 n);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern char GetInputByte(IntPtr handler, UInt16 n);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetInputMask(IntPtr handler, UInt16 i, bool nc);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInputMask(IntPtr handler, UInt16 i);
        /// <summary>
        /// Fault trigger, state and counter calls per axis; the counter is 16-bit unsigned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetAFaultTrigger(IntPtr handler, UInt16 i, UInt16 type);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetAFaultTrigger(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetAFault(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetAFaultCounter(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt16 GetAFaultCounter(IntPtr handler, UInt16 i);
        /// <summary>
        /// Same pattern as the fault calls above, applied to the Tacca signal of axis i.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetATaccaTrigger(IntPtr handler, UInt16 i, UInt16 type);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetATaccaTrigger(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetATacca(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetATaccaCounter(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt16 GetATaccaCounter(IntPtr handler, UInt16 i);
        /// <summary>
        /// val is a signed 32-bit raw value. PercToDac below converts a percentage into this unit
        /// for a given axis.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetAuxDac(IntPtr handler, UInt16 i, Int32 val);
        /// <summary>
        /// tab is a raw pointer whose memory must stay valid and unmoved for the whole call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetAuxMod(IntPtr handler, IntPtr tab);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetAError(IntPtr handler, UInt16 i);
        /// <summary>
        /// Per-axis enable with a matching Get.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetAEnable(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetAEnable(IntPtr handler, UInt16 i);
        /// <summary>
        /// Sets the current position of axis i to pos without moving it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool PresetA(IntPtr handler, UInt16 i, float pos);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetALink(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetALink(IntPtr handler, UInt16 i);
        /// <summary>
        /// Calibration control: switch on/off, then poll Running and read the 16-bit error code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetACalibration(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetACalibration(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetACalibrationRunning(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetACalibrationError(IntPtr handler, UInt16 i);
        /// <summary>
        /// Input number and mask plus Tacca number and mask, all 16-bit signed, for axis i.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetACalibrationParam(IntPtr handler, UInt16 i, Int16 inp, Int16 imsk, Int16 tac, Int16 tmsk);
        /// <summary>
        /// dir, then velocity, acceleration, deceleration and jerk as 32-bit floats. StopJog and
        /// GetJog work on the same axis index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StartJog(IntPtr handler, UInt16 i, UInt16 dir, float vel, float acc, float dec, float jerk);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StopJog(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetJog(IntPtr handler, UInt16 i);
        /// <summary>
        /// Point-to-point move of one axis with its own motion limits. StopA, StopAE and StopAll
        /// below stop one axis or all of them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StartA(IntPtr handler, UInt16 i, float pos, float vel, float acc, float dec, float jerk);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StopA(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StopAE(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool StopAll(IntPtr handler);
        /// <summary>
        /// Interpolator hold and resume on the whole board.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SuspendInterp(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResumeInterp(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetExecuted(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetHold(IntPtr handler);
        /// <summary>
        /// line is copied to native memory as an ANSI string; size is passed separately and not
        /// derived from it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetIso(IntPtr handler, string line, Int32 size);
        /// <summary>
        /// Loads a list from a file path; progress is read by polling GetIsoLoading and
        /// GetIsoProgress.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetIsoList(IntPtr handler, string filename);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetIsoList(IntPtr handler);
        /// <summary>
        /// Polled while a list transfer runs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetIsoLoading(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt32 GetIsoProgress(IntPtr handler);
        /// <summary>
        /// line is a raw pointer, so the caller owns that memory and must keep it valid for size
        /// bytes during the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool AddItemIsoList(IntPtr handler, IntPtr line, Int32 size);
        /// <summary>
        /// frame points to caller-owned memory. SetTraj takes a byte size, while SetFrameList takes
        /// a frame count.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetTraj(IntPtr handler, IntPtr frame, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetFrameList(IntPtr handler, IntPtr frame, Int32 nframes);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ResetFrameList(IntPtr handler);
        /// <summary>
        /// Polled like the ISO loading pair.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetFrameLoading(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt32 GetFrameProgress(IntPtr handler);
        /// <summary>
        /// Whole-block transfers; the Item forms move only size bytes from a byte offset.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetSetup(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetSetup(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetSetupItem(IntPtr handler, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetSetupItem(IntPtr handler, Int32 offset, Int32 size);
        /// <summary>
        /// Same whole-block and Item pattern as the setup calls above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetParam(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetParam(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetParamItem(IntPtr handler, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetParamItem(IntPtr handler, Int32 offset, Int32 size);
        /// <summary>
        /// data must point to at least size bytes, for example a pinned 512-byte array such as
        /// USER_TX. The DLL writes into it for the Get forms, so it must stay pinned until the call
        /// returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetDataMem(IntPtr handler, IntPtr data, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetDataMem(IntPtr handler, IntPtr data, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetDataUser(IntPtr handler, IntPtr data, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetDataUser(IntPtr handler, IntPtr data, Int32 offset, Int32 size);
        /// <summary>
        /// Per-axis status flags and live values, each read with a separate native call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetARunning(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetAInPos(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetAInTol(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float GetAPos(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float GetAVel(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float GetAAcc(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float GetAErr(IntPtr handler, UInt16 i);
        /// <summary>
        /// Raw integer outputs and converter readings, per index i.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int32 GetAOut(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt16 GetAdc(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int32 GetAuxAdc(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int32 GetAuxDac(IntPtr handler, UInt16 i);
        /// <summary>
        /// Each buffer reports its count, its maximum and its free space as 16-bit signed values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 IsoBufferCount(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 IsoBufferMax(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 IsoBufferFree(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 ProgBufferCount(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 ProgBufferMax(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 ProgBufferFree(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 TrajBufferCount(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 TrajBufferMax(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 TrajBufferFree(IntPtr handler);
        /// <summary>
        /// Interpolator state flags, one native call per flag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpOn(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpRun(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpEnd(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpEmpty(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpHold(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpUpDown(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool GetInterpBreakPoint(IntPtr handler);
        /// <summary>
        /// Error class, code and value as 16-bit numbers, plus the line number as UInt32,
        /// describing the last ISO error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetIsoErrorClass(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetIsoErrorCode(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int16 GetIsoErrorValue(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt32 GetIsoErrorIsoLine(IntPtr handler);
        /// <summary>
        /// File paths are copied as ANSI strings.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool LoadSetupFile(IntPtr handler, string filename);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SaveSetupFile(IntPtr handler, string filename);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool LoadParamFile(IntPtr handler, string filename);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SaveParamFile(IntPtr handler, string filename);
        /// <summary>
        /// Blittable arrays are passed as pointers to their first element, with no length. The
        /// caller must size pos, inp and outp to what the DLL writes, for example the 4-byte inp
        /// and outp fields.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ReadInfo(IntPtr handler, double[] pos, byte[] inp, byte[] outp);
        /// <summary>
        /// Needs an unsafe context for the two pointers. dacext has the shape of the 2-element
        /// dacext field.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static unsafe extern bool ReadInfoExtended(IntPtr handler, double* tcamp, TInfoAxisDataType* info, byte[] inp, byte[] outp, Int32[] dacext);
        /// <summary>
        /// nAxis is the only count the DLL receives for the info buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static unsafe extern bool ReadInfoAxis(IntPtr handler, double* tcamp, TInfoAxisDataType* info, Int16 nAxis);
        /// <summary>
        /// Converts between float and a 32-bit integer representation using the handle's decimal
        /// setting.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int32 FloatToLong(IntPtr handler, float x);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float LongToFloat(IntPtr handler, Int32 x);
        /// <summary>
        /// Per-axis conversion between a percentage and the raw integer taken by SetAuxDac.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern Int32 PercToDac(IntPtr handler, UInt16 i, float x);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern float DacToPerc(IntPtr handler, UInt16 i, Int32 x);
        /// <summary>
        /// One flag per axis named x, y, z and w.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SelectAxis(IntPtr handler, bool x, bool y, bool z, bool w);
        /// <summary>
        /// Motion setup values are passed by value and have no return status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetMotionSetup(IntPtr handler, Int16 nAxis, Int32 usecRate);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetMotionParam(IntPtr handler, double enc, double mm, double qtol, Int16 i);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetSplineParam(IntPtr handler, Double minTime, Int16 minSeq, Double reduceFact);
        /// <summary>
        /// SetMoveListStart and SetMoveListEnd bracket the Move calls that build one list.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetMoveListStart(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool SetMoveListEnd(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetMoveMode(IntPtr handler, Int16 mode);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetMoveSpeed(IntPtr handler, double vel);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void SetMoveAccel(IntPtr handler, double acc);        
        /// <summary>
        /// Single-axis move, with axis index i given last.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool MoveAxis(IntPtr handler, double pos, double vel, double acc, double jerk, Int16 i);        
        /// <summary>
        /// pos is passed as a bare pointer, so nAxis is the only length the DLL sees; the array
        /// must hold at least nAxis values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool Move(IntPtr handler, double[] pos, double vel, double acc, Int16 nAxis);        
        /// <summary>
        /// Fixed-arity forms taking one to four positions and no array.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool Move1(IntPtr handler, double pos1);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool Move2(IntPtr handler, double pos1, double pos2);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool Move3(IntPtr handler, double pos1, double pos2, double pos3);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool Move4(IntPtr handler, double pos1, double pos2, double pos3, double pos4);        
        /// <summary>
        /// Same array rule as Move: pos must hold at least nAxis values. ix and iy pick the two
        /// axes of the arc.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool MoveArc(IntPtr handler, double[] pos, double angle,
          double division, double vel, double acc, Int16 ix, Int16 iy, Int16 nAxis);        
        /// <summary>
        /// Moves on named axis combinations with shared velocity and acceleration.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool MoveXYandZ(IntPtr handler, double x, double y, double z, double vel, double acc);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool MoveXYandW(IntPtr handler, double x, double y, double w, double vel, double acc);        
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool MoveXYandZW(IntPtr handler, double x, double y, double z, double w,
          double vel, double acc);        
        /// <summary>
        /// Completion queries for one axis or for all axes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool AxisDone(IntPtr handler, Int16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool AllDone(IntPtr handler);
        /// <summary>
        /// pos receives positions by pointer and must be sized by the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastPos(IntPtr handler, double[] pos);
        /// <summary>
        /// char arrays are not blittable under the ANSI character set, so they are copied. The [In,
        /// Out] attribute makes the copy come back into the managed array after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastInp(IntPtr handler, [In, Out] char[] inp);
        /// <summary>
        /// Reads one input or output point of the last trajectory frame by index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastInpItem(IntPtr handler, UInt16 i);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastOut(IntPtr handler, [In, Out] char[] outp);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastOutItem(IntPtr handler, UInt16 i);
        /// <summary>
        /// Combines the three TrajGetLast calls in one native call, with the same [In, Out] copying
        /// rule for both char arrays.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajGetLastInfo(IntPtr handler, double[] pos, [In, Out] char[] inp, [In, Out] char[] outp);
        /// <summary>
        /// Switches with no status returned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void TrajDisableHoldFrame(IntPtr handler, bool op);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern void TrajStartDelay(IntPtr handler, bool op);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajSetEnd(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajHold(IntPtr handler);
        /// <summary>
        /// Trajectory timing and I/O steps take 16-bit millisecond or index values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajTime(IntPtr handler, UInt16 msec);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajInput(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajOutput(IntPtr handler, UInt16 i, bool on);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajLoadTime(IntPtr handler, UInt16 msec);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajWaitTime(IntPtr handler);
        /// <summary>
        /// Set and get a 32-bit entity value on the trajectory.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajSetEntity(IntPtr handler, UInt32 entity);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern UInt32 TrajGetEntity(IntPtr handler);
        /// <summary>
        /// parm is a raw pointer passed to the DLL unchanged together with the cycle value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajSetCyclePolling(IntPtr handler, UInt32 cycle, IntPtr parm);
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool TrajSetCycleInterrupt(IntPtr handler, UInt32 cycle, IntPtr parm);
        /// <summary>
        /// Per-axis calibration state switch.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool DEBUG_SetCalibrationState(IntPtr handler, UInt16 i, bool on);
        /// <summary>
        /// Names go as ANSI strings; MainApp is a raw handle passed through unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool FormSetupParam(IntPtr handler, IntPtr MainApp, string nameSetup, string nameParam, bool nocheck);
        /// <summary>
        /// Takes no board handle and works on the DLL as a whole.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("EraDLL.dll")]
        public static extern bool ForceDevInterface(TDevInterfaceType dev);


        //plugin functions
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern unsafe void GetVer(char* Ver);
        /// <summary>
        /// Values for entry i go in by value. GetTastTab below returns the same six fields through
        /// pointers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetTastTab(IntPtr handler, Int16 i, Int16 dirOn, float velOn,
          Int16 dirOff, float velOff, Int16 nInp, Int16 nAxe);
        /// <summary>
        /// Every output is a pointer, so the caller needs an unsafe context and pinned or local
        /// targets.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetTastTab(IntPtr handler, Int16 i, Int16* dirOn, float* velOn,
          Int16* dirOff, float* velOff, Int16* nInp, Int16* nAxe);
        /// <summary>
        /// Set/Get pair for a 32-bit mask. The Get form writes through a UInt32 pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetEmergencyMask(IntPtr handler, UInt32 mask);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetEmergencyMask(IntPtr handler, UInt32* mask);
        /// <summary>
        /// ResetEmergencyLatch and GetEmergencyLatch work as a pair.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ResetEmergencyLatch(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetEmergencyLatch(IntPtr handler, UInt32* mask);
        /// <summary>
        /// Each Sync query is paired with a Get call that writes its value through a pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool GetToolSync(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetTool(IntPtr handler, UInt32* tool);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetTool(IntPtr handler, UInt32 tool);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool GetOrigSync(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetOrig(IntPtr handler, UInt32* orig);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetOrig(IntPtr handler, UInt32 orig);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool GetPianoSync(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetPiano(IntPtr handler, Int16* piano);
        /// <summary>
        /// Probe lengths come back as floats through pointers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetProbeZero(IntPtr handler, float* len);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetProbe(IntPtr handler, float* len);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool GetProbeSync(IntPtr handler);
        /// <summary>
        /// String arguments are copied to native memory as ANSI text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetAxisPhy(IntPtr handler, String str);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetAxisInt(IntPtr handler, String str);
        /// <summary>
        /// Per-axis float offset with a pointer-based Get.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetAxisOffset(IntPtr handler, Int16 i, float offset);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetAxisOffset(IntPtr handler, Int16 i, float* offset);
        /// <summary>
        /// Clear calls that take only the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ResetUserMemory(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ResetPLCMemory(IntPtr handler);
        /// <summary>
        /// SetVolantino configures, MoveVolantino applies a signed pulse count, and ResetVolantino
        /// clears.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetVolantino(IntPtr handler, float Scale, Int16 nInp, Int16 nAxe, Int16 shift);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ResetVolantino(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool MoveVolantino(IntPtr handler, Int32 colpi);
        /// <summary>
        /// PLC memory is addressed by a 32-bit index. PLCGetBit writes through a bool pointer, and
        /// a C# bool occupies one byte, so native code must write a single byte there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool PLCSetMem(IntPtr handler, Int32 mem, Int32 value);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool PLCGetMem(IntPtr handler, Int32 mem, Int32* value);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool PLCGetBit(IntPtr handler, Int32 mem, bool* state);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool PLCSetBit(IntPtr handler, Int32 mem);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool PLCResetBit(IntPtr handler, Int32 mem);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool PLCNotBit(IntPtr handler, Int32 mem);
        /// <summary>
        /// Clears the ISO error state read by GetIsoErrorClass and the related calls.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ResetIsoError(IntPtr handler);
        /// <summary>
        /// Feed and spindle values as floats; SetSpindle takes a percentage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern float GetFeed(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern float GetSpindle(IntPtr handler);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetSpindle(IntPtr handler, float perc);
        /// <summary>
        /// fRampa is passed as a 16-bit signed value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetACalibrationStop(IntPtr handler, UInt16 i, Int16 fRampa);
        /// <summary>
        /// Set/Get pair for a float scale; the Get form writes through a pointer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool SetOverrideScale(IntPtr handler, float scale);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool GetOverrideScale(IntPtr handler, float* scale);
        /// <summary>
        /// Simula calls inject input, converter, Tacca and fault states for index i.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Inp(IntPtr handler, Int16 i, bool n);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Adc(IntPtr handler, Int16 i, Int16 n);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Tacca(IntPtr handler, Int16 i, bool on);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool Simula_Fault(IntPtr handler, Int16 i, bool on);
        /// <summary>
        /// data is an untyped pointer that must cover size bytes from offset for the whole call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool SendDataUser(IntPtr handler, void* data, Int32 offset, Int32 size);
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static unsafe extern bool RecvDataUser(IntPtr handler, void* data, Int32 offset, Int32 size);
        /// <summary>
        /// All four arrays go as pointers with no length. The 8-byte input, output, ncinput and
        /// ncoutput fields have the matching shape.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool ReadIO(IntPtr handler, byte[] inp, byte[] outp, byte[] ncinp, byte[] ncoutp);
        /// <summary>
        /// size is a 16-bit unsigned value passed unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PlugIn_ISO.dll")]
        public static extern bool GetFlagSync(IntPtr handler, ushort size);


        //Strutture
        public class BlockList
        {
            /// <summary>
            /// Reply carrying status, error and two string lists. The JSON keys whitelist and
            /// blacklist bind to wList and bList, so renaming the C# properties keeps parsing
            /// working while changing a PropertyName string does not.
            /// </summary>
            [JsonProperty(PropertyName = "status")]
            public String status { get; set; }
            [JsonProperty(PropertyName = "error")]
            public String error { get; set; }
            [JsonProperty(PropertyName = "whitelist")]
            public List<String> wList { get; set; }
            [JsonProperty(PropertyName = "blacklist")]
            public List<String> bList { get; set; }
        }

        /// <summary>
        /// Minimal status/error reply shape, with both fields kept as strings.
        /// </summary>
        public class upload_answer
        {
            [JsonProperty(PropertyName = "status")]
            public String status { get; set; }
            [JsonProperty(PropertyName = "error")]
            public String error { get; set; }
        }

        /// <summary>
        /// Serializable is needed because WriteToBinaryFile and ReadFromBinaryFile use
        /// BinaryFormatter, which rejects any type in the graph lacking it; Allenatore_MD carries
        /// it for the same reason.
        /// </summary>
        [Serializable]
        public class Elenco_Allenatori_MD
        {
            [JsonProperty(PropertyName = "status")]
            public String status { get; set; }
            [JsonProperty(PropertyName = "error")]
            public String error { get; set; }
            [JsonProperty(PropertyName = "allenatori")]
            public List<Allenatore_MD> allenatori { get; set; }
        }

        [Serializable]
        public class Allenatore_MD
        {
            /// <summary>
            /// Every field is kept as a string, whatever JSON type the reply uses.
            /// </summary>
            [JsonProperty(PropertyName = "id_utente")]
            public String id_utente { get; set; }
            [JsonProperty(PropertyName = "nome")]
            public String nome { get; set; }
            [JsonProperty(PropertyName = "cognome")]
            public String cognome { get; set; }
            [JsonProperty(PropertyName = "email")]
            public String email { get; set; }
            [JsonProperty(PropertyName = "username")]
            public String username { get; set; }
            [JsonProperty(PropertyName = "colore_calendario")]
            public String colore_calendario { get; set; }
        }

        /// <summary>
        /// success is a string, so callers compare text instead of testing a bool.
        /// </summary>
        public class TrainingProgramList
        {
            [JsonProperty(PropertyName = "data")]
            public List<Record> data { get; set; }
            [JsonProperty(PropertyName = "success")]
            public String success { get; set; }
        }

        public class Record
        {
            /// <summary>
            /// The prg_ keys map onto differently named properties: prg_name goes into nomeFile and
            /// prg_lastMod into dataFile.
            /// </summary>
            [JsonProperty(PropertyName = "prg_id")]
            public String ID { get; set; }
            [JsonProperty(PropertyName = "prg_name")]
            public String nomeFile { get; set; }
            [JsonProperty(PropertyName = "prg_userId")]
            public String UserID { get; set; }
            [JsonProperty(PropertyName = "prg_trainerID")]
            public String TrainerID { get; set; }
            [JsonProperty(PropertyName = "prg_lastMod")]
            public String dataFile { get; set; }
            [JsonProperty(PropertyName = "prg_modifBy")]
            public String modifBy { get; set; }
            [JsonProperty(PropertyName = "prg_visto")]
            public String visto { get; set; }
        }

        /// <summary>
        /// The status key lands in a property named success, and the allenamenti list lands in
        /// data.
        /// </summary>
        public class WorkoutListResponse
        {
            [JsonProperty(PropertyName = "status")]
            public String success { get; set; }
            [JsonProperty(PropertyName = "allenamenti")]
            public List<Record2> data { get; set; }
        }

        /// <summary>
        /// One workout entry. The JSON key data is bound to data_creazione, not to a property
        /// called data.
        /// </summary>
        public class Record2
        {
            [JsonProperty(PropertyName = "id")]
            public String ID { get; set; }
            [JsonProperty(PropertyName = "nome")]
            public String nomeFile { get; set; }
            [JsonProperty(PropertyName = "tipo")]
            public String tipo { get; set; }
            [JsonProperty(PropertyName = "tipo_workout")]
            public String tipo_workout { get; set; }
            [JsonProperty(PropertyName = "deleted")]
            public String deleted { get; set; }
            [JsonProperty(PropertyName = "id_allenatore")]
            public String id_allenatore { get; set; }
            [JsonProperty(PropertyName = "licenza")]
            public String licenza { get; set; }
            [JsonProperty(PropertyName = "data_aggiornamento")]
            public String data_aggiornamento { get; set; }
            [JsonProperty(PropertyName = "data")]
            public String data_creazione { get; set; }
            [JsonProperty(PropertyName = "expired")]
            public String expired { get; set; }
            /// <summary>
            /// The two counters are int, unlike the string properties around them; a JSON null here
            /// makes Json.NET throw during deserialization.
            /// </summary>
            [JsonProperty(PropertyName = "max_executions")]
            public int max_executions { get; set; }
            [JsonProperty(PropertyName = "remaining_downloads")]
            public int remaining_downloads { get; set; }
        }

        /// <summary>
        /// Holds the workout entries and the raw dati lines side by side in one reply.
        /// </summary>
        public class WorkoutDataResponse
        {
            [JsonProperty(PropertyName = "status")]
            public String success { get; set; }
            [JsonProperty(PropertyName = "allenamento")]
            public List<Record3> data { get; set; }

            /// <summary>
            /// The dati key maps to a plain string array, one element per JSON array entry.
            /// </summary>
            [JsonProperty(PropertyName = "dati")]
            public string[] riga_dati { get; set; } 
        }

        /// <summary>
        /// Full workout detail; every value, including the reference figures, is kept as a string.
        /// </summary>
        public class Record3
        {
            [JsonProperty(PropertyName = "id")]
            public String ID { get; set; }
            [JsonProperty(PropertyName = "nome")]
            public String nomeFile { get; set; }
            [JsonProperty(PropertyName = "tipo")]
            public String tipo { get; set; }
            [JsonProperty(PropertyName = "tipo_workout")]
            public String tipo_workout { get; set; }
            [JsonProperty(PropertyName = "id_allenatore")]
            public String id_allenatore { get; set; }
            [JsonProperty(PropertyName = "licenza")]
            public String licenza { get; set; }
            [JsonProperty(PropertyName = "dati_cuore")]
            public String dati_cuore { get; set; }
            [JsonProperty(PropertyName = "deleted")]
            public String deleted { get; set; }
            [JsonProperty(PropertyName = "watt_rif")]
            public String watt_rif { get; set; }
            [JsonProperty(PropertyName = "rpm_rif")]
            public String rpm_rif { get; set; }
            [JsonProperty(PropertyName = "bpm_rif")]
            public String bpm_rif { get; set; }
            [JsonProperty(PropertyName = "nm_rif")]
            public String nm_rif { get; set; }
            [JsonProperty(PropertyName = "data_aggiornamento")]
            public String data_aggiornamento { get; set; }
            /// <summary>
            /// Here the data key binds to a property that is also named data, unlike Record2.
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public String data { get; set; }
        }

        /// <summary>
        /// Powers the machine off: it enables the shutdown privilege on the current process token
        /// and then asks Windows to exit.
        /// </summary>
        public class Shutdown
        {
            /// <summary>
            /// Pack = 1 lays this out as TOKEN_PRIVILEGES with exactly one entry: Count at offset
            /// 0, the 64-bit LUID at offset 4 and Attr at offset 12, 16 bytes in all. Without
            /// packing, the Int64 would be padded to offset 8 and no longer match the native
            /// layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct TokPriv1Luid
            {
                public Int32 Count;
                public Int64 Luid;
                public Int32 Attr;
            }

            /// <summary>
            /// Win32 values for enabling a privilege and for the token access rights that
            /// OpenProcessToken needs.
            /// </summary>
            internal const Int32 SE_PRIVILEGE_ENABLED = 0x00000002;
            internal const Int32 TOKEN_QUERY = 0x00000008;
            internal const Int32 TOKEN_ADJUST_PRIVILEGES = 0x00000020;
            internal const String SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
            /// <summary>
            /// ExitWindowsEx flags, combined with bitwise OR; avvia passes POWEROFF | FORCEIFHUNG,
            /// which is 0x18.
            /// </summary>
            internal const Int32 EWX_LOGOFF = 0x00000000;
            internal const Int32 EWX_SHUTDOWN = 0x00000001;
            internal const Int32 EWX_REBOOT = 0x00000002;
            internal const Int32 EWX_FORCE = 0x00000004;
            internal const Int32 EWX_POWEROFF = 0x00000008;
            internal const Int32 EWX_FORCEIFHUNG = 0x00000010;

            /// <summary>
            /// Returns a pseudo-handle for the calling process, which does not need closing.
            /// </summary>
            [DllImport("kernel32.dll", ExactSpelling = true)]
            internal static extern IntPtr GetCurrentProcess();

            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern Boolean OpenProcessToken(IntPtr h, Int32 acc, ref IntPtr phtok);

            /// <summary>
            /// A null host looks the privilege name up on the local system.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern Boolean LookupPrivilegeValue(String host, String name, ref Int64 pluid);

            /// <summary>
            /// With len 0 and null prev/relen, the previous state is not returned.
            /// </summary>
            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern Boolean AdjustTokenPrivileges(IntPtr htok, Boolean disall, ref TokPriv1Luid newst, Int32 len, IntPtr prev, IntPtr relen);

            [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern Boolean ExitWindowsEx(Int32 flg, Int32 rea);

            /// <summary>
            /// The steps must run in this order: open the token with adjust rights, look up the
            /// LUID of SeShutdownPrivilege, enable it, then call ExitWindowsEx. Windows refuses a
            /// shutdown or power-off request from a process whose token lacks that enabled
            /// privilege.
            /// </summary>
            private static void DoExitWin(Int32 flg)
            {
                Boolean ok;
                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                // Count 1 matches the single LUID/attribute entry the struct holds.
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                // Fills tp.Luid in place through the ref parameter.
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                // ExitWindowsEx starts the shutdown and returns; the shutdown itself continues
                // afterwards.
                ok = ExitWindowsEx(flg, 0);
            }
            /// <summary>
            /// Power-off that forces only applications that do not respond to close.
            /// </summary>
            public static void avvia()
            {
                DoExitWin(EWX_POWEROFF | EWX_FORCEIFHUNG);
            }
        }

        public static string IP_STAmode = String.Empty;
        /// <summary>
        /// Starts at 1024 alongside an empty IP_STAmode string.
        /// </summary>
        public static UInt16 Port_STAmode = 1024;
        /// <summary>
        /// 300 slots, all null until filled.
        /// </summary>
        public static String[] msgfrm = new String[300];
        public static bool fLink = false;
        public static String[] ver2 = new String[3];

        /// <summary>
        /// These are static fields, not constants, so changing them at run time changes the loop
        /// counts in saveUSER_BU and loadUSER_BU. Freno_Pos must hold at least MAX_FRENO_LIMITE
        /// entries, and the three drive tables at least MAX_DRV_STEPS each.
        /// </summary>
        public static int MAX_FRENO_LIMITE = 50;
        public static int MAX_DRV_STEPS = 10;
        public static int ANT_SETUP_MAX = 10;

        /// <summary>
        /// HttpGet and HttpGet_old take a full URI and do not read this field themselves.
        /// </summary>
        public static String urlMD = "http://www.trainer-portal.example";
        public static int opensaveLocale = 0;
        public static bool newuserOK = false;
        public static bool oldSite = false;

        public static String AccountUser = String.Empty;
        public static String AccountPassword = String.Empty;
        public static String id_utente = String.Empty;
        public static String username_utente = String.Empty;
        public static String file_selezionato_da_eseguire = String.Empty;
        public static String id_all = String.Empty;
        public static String nome_all = String.Empty;
        public static String data_all = String.Empty;
        public static String cookie_all = String.Empty;

        public static String file_da_sovrascrivere = String.Empty;
        public static Int32 id_da_eliminare = -1;

        public static String metodologia = String.Empty;

        public static Int32 syncAuto = 1;

        public static String verSoft = String.Empty;

        public static bool APmode = false;

        public static short[] timerHRPS = new short[4];
        /// <summary>
        /// Default struct value: every string field is null until assigned.
        /// </summary>
        public static newUser newUserData = new newUser();

        /// <summary>
        /// Marked Serializable so it can go through WriteToBinaryFile and ReadFromBinaryFile; all
        /// fields are public strings.
        /// </summary>
        [Serializable]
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

        //Variabili
        //Interne
        public static string[] error_msg = new string[200];
        public static string[] print_msg = new string[120];
        public static string[] warning_msg = new string[200];
        /// <summary>
        /// Same names and types as the cntTX and cntRX out parameters of GetStats.
        /// </summary>
        public static UInt32 cntTX = 0;
        public static UInt32 cntRX = 0;
        /// <summary>
        /// Static struct field: saveUSER reads its members and loadUSER assigns them in place, so
        /// changes land in this field and not in a copy.
        /// </summary>
        public static userdata user = new userdata();
        /// <summary>
        /// new SETDataBU_t() leaves every array member null. They must be allocated with the
        /// lengths saveUSER_BU and loadUSER_BU loop over before either is called, or the first
        /// array access throws NullReferenceException.
        /// </summary>
        public static SETDataBU_t user_bu = new SETDataBU_t();

        /// <summary>
        /// 512-byte byte buffers, allocated once and shared by all callers.
        /// </summary>
        public static byte[] USER_RX = new byte[512];
        public static byte[] USER_TX = new byte[512];
        public static byte[] USER_TX_KEY = new byte[512];

        public static byte[] USER_RX_NOMEMD = new byte[512];

        public static byte[] USER_TX_RESET = new byte[512];
        public static byte[] USER_SENSORI_RX = new byte[512];
        public static byte[] USER_SENSORI_TX = new byte[512];
        /// <summary>
        /// 64 flags each, allocated once and all false at start.
        /// </summary>
        public static bool[] allarmi = new bool[64];
        public static bool[] warning = new bool[64];
        public static Int32[] dacext = new Int32[2];
        /// <summary>
        /// Mirror of inputs 1 to 16: ReadInput reads inputs 1 to 8 from inp[0] and 9 to 16 from
        /// inp[1].
        /// </summary>
        public static byte[] inp = new byte[4];
        /// <summary>
        /// Edge latch per input number, shared by ReadInputDW, ReadInputPulseOn and
        /// ReadInputPulseOff. The 64 entries cover numbers 0 to 63.
        /// </summary>
        public static bool[] inp_hold = new bool[64];            
        /// <summary>
        /// Logic mirror of outputs 1 to 16, read by ReadOutput and changed by SetOutLogic and
        /// ResetOutLogic.
        /// </summary>
        public static byte[] outp = new byte[4];
        public static byte[] inp_nomsk = new byte[4];
        public static byte[] mask_inp = new byte[4];
        public static Int32[] dacextexp = new Int32[2];
        public static byte[] inpexp = new byte[4];
        public static byte[] outpexp = new byte[4];
        public static byte[] inpexp_nomsk = new byte[4];
        public static byte[] mask_inpexp = new byte[4];

        //GLOBAL
        public static byte[] input = new byte[8];
        /// <summary>
        /// For input and output, only bytes 4 to 7 are read by the I/O helpers: they hold points 33
        /// to 64, one bit each, bit 0 of byte 4 being point 33.
        /// </summary>
        public static byte[] output = new byte[8];
        /// <summary>
        /// Same 8-byte shape as the ncinp and ncoutp arrays ReadIO fills.
        /// </summary>
        public static byte[] ncinput = new byte[8];
        public static byte[] ncoutput = new byte[8];

        //Enumerativi
        //USr182 Gestione I/O
        public enum Input
        {
            /// <summary>
            /// Numbering is 1-based to match ReadInput, which reads 1 to 8 from inp[0] and 9 to 16
            /// from inp[1]; 0 is a placeholder.
            /// </summary>
            I_DUMMY     =   0,
            I_FREE1     =   1,
            I_FREE2     =   2,
            I_FREE3     =   3,
            I_FREE4     =   4,
            I_FREE5     =   5,
            I_FREE6     =   6,
            I_FREE7     =   7,
            I_FREE8     =   8,
            I_FREE9     =   9,
            I_FREE10    =   10,
            I_FREE11    =   11,
            I_FREE12    =   12,
            I_FREE13    =   13,
            I_FREE14    =   14,
            I_FREE15    =   15,
            I_FREE16    =   16,
        }
        public enum Output
        {
            /// <summary>
            /// Same 1-based numbering as Input, matching ReadOutput, SetOut and ResetOut.
            /// </summary>
            O_DUMMY     =   0,
            O_FREE1     =   1,
            O_FREE2     =   2,
            O_FREE3     =   3,
            O_FREE4     =   4,
            O_FREE5     =   5,
            O_FREE6     =   6,
            O_FREE7     =   7,
            O_FREE8     =   8,
            O_FREE9     =   9,
            O_FREE10     =  10,
            O_FREE11     =  11,
            O_FREE12     =  12,
            O_FREE13     =  13,
            O_FREE14     =  14,
            O_FREE15     =  15,
            O_FREE16     =  16,
        }

        /// <summary>
        /// Implicit values run from 0 (BOARD_ERR_FAULT1) to 31 (BOARD_ERR_CONNECT), one per bit of
        /// a 32-bit word. Cast to byte, a member can serve as the n of read_bitl; BOARD_ERR_ERRINS1
        /// is 4, for example.
        /// </summary>
        public enum TBoardErrors
        {
            BOARD_ERR_FAULT1,
            BOARD_ERR_FAULT2,
            BOARD_ERR_FAULT3,
            BOARD_ERR_FAULT4,
            BOARD_ERR_ERRINS1,
            BOARD_ERR_ERRINS2,
            BOARD_ERR_ERRINS3,
            BOARD_ERR_ERRINS4,
            BOARD_ERR_ERRRIF1,
            BOARD_ERR_ERRRIF2,
            BOARD_ERR_ERRRIF3,
            BOARD_ERR_ERRRIF4,
            BOARD_ERR_ERRTOL1,
            BOARD_ERR_ERRTOL2,
            BOARD_ERR_ERRTOL3,
            BOARD_ERR_ERRTOL4,
            BOARD_ERR_16,
            BOARD_ERR_17,
            BOARD_ERR_18,
            BOARD_ERR_19,
            BOARD_ERR_20,
            BOARD_ERR_21,
            BOARD_ERR_22,
            BOARD_ERR_23,
            BOARD_ERR_24,
            BOARD_ERR_25,
            BOARD_ERR_26,
            BOARD_ERR_27,
            BOARD_ERR_28,
            BOARD_ERR_PARAM,
            BOARD_ERR_SETUP,
            BOARD_ERR_CONNECT,
        }
        /// <summary>
        /// Also numbered 0 to 31, so each member is one bit position in a 32-bit word.
        /// </summary>
        public enum TBoardErrorsExt
        {
          BOARD_ERREXT_ENABLED1,
          BOARD_ERREXT_ENABLED2,
          BOARD_ERREXT_ENABLED3,
          BOARD_ERREXT_ENABLED4,
          BOARD_ERREXT_LINKED1,
          BOARD_ERREXT_LINKED2,
          BOARD_ERREXT_LINKED3,
          BOARD_ERREXT_LINKED4,
          BOARD_ERREXT_8,
          BOARD_ERREXT_9,
          BOARD_ERREXT_10,
          BOARD_ERREXT_11,
          BOARD_ERREXT_12,
          BOARD_ERREXT_13,
          BOARD_ERREXT_14,
          BOARD_ERREXT_15,
          BOARD_ERREXT_16,
          BOARD_ERREXT_17,
          BOARD_ERREXT_18,
          BOARD_ERREXT_19,
          BOARD_ERREXT_20,
          BOARD_ERREXT_21,
          BOARD_ERREXT_22,
          BOARD_ERREXT_23,
          BOARD_ERREXT_24,
          BOARD_ERREXT_25,
          BOARD_ERREXT_26,
          BOARD_ERREXT_27,
          BOARD_ERREXT_28,
          BOARD_ERREXT_29,
          BOARD_ERREXT_30,
          BOARD_ERREXT_31,
        }

        /// <summary>
        /// Implicit values from 0 (NONE) to 7 (END); END only marks the end of the range.
        /// AddComHandler receives the value as an integer.
        /// </summary>
        public enum TBoardType
        {
            BOARDTYPE_NONE,
            BOARDTYPE_T1100_4,
            BOARDTYPE_T1100_2,
            BOARDTYPE_T1110,
            BOARDTYPE_A1060,
            BOARDTYPE_A1090,
            BOARDTYPE_A1001,
            BOARDTYPE_END,
        }
        /// <summary>
        /// NONE is 0 and END is 3, which marks the end of the range.
        /// </summary>
        public enum TDevInterfaceType
        {
          DEVINTTYPE_NONE,
          DEVINTTYPE_COMPORT,
          DEVINTTYPE_USB,
          DEVINTTYPE_END,
        }  

        //Conversions utils
        //Strutture
        [StructLayout(LayoutKind.Explicit)]
        private struct InvDW
        {
            /// <summary>
            /// All fields share the same four bytes. b4 sits at the lowest address and b1 at the
            /// highest, so on a little-endian host 0x12345678 gives b4 = 0x78, b3 = 0x56, b2 =
            /// 0x34, b1 = 0x12. Writing b4, b3, b2, b1 therefore emits the bytes in memory order:
            /// 78 56 34 12.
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
        /// <summary>
        /// Signed twin of InvDW, used for the scaled metaf value: -250 stored in tmp reads back as
        /// b4 = 0x06 and b3, b2, b1 = 0xFF on a little-endian host.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct sInvDW
        {
            //long signed
            [FieldOffset(0)]
            public int tmp;
            [FieldOffset(0)]
            public byte b4;
            [FieldOffset(1)]
            public byte b3;
            [FieldOffset(2)]
            public byte b2;
            [FieldOffset(3)]
            public byte b1;
        }
        /// <summary>
        /// 16-bit overlay: on a little-endian host, 0x1234 gives b2 = 0x34 and b1 = 0x12, and
        /// writing b2 then b1 emits 34 12.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct InvW
        {
            [FieldOffset(0)]
            public Int16 tmp;
            [FieldOffset(0)]
            public byte b2;
            [FieldOffset(1)]
            public byte b1;
        }

        //Ram di sistema
        public struct userdata
        {
            /// <summary>
            /// The byte layout of this record comes only from the statement order in saveUSER and
            /// loadUSER, not from this declaration, because the struct is never marshaled as a
            /// whole. A new field here has no effect on any buffer until those methods handle it.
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

            /// <summary>
            /// From here on, fields are carried only when AppFeatureLevel is 3 or more.
            /// </summary>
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
            /// The five dummy_Serial fields line up with the 10 bytes that saveUSER and loadUSER
            /// skip with buff += 10. Neither method fills them.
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
            /// Carried as a signed 32-bit integer equal to the value times 100, so only two
            /// decimals survive a round trip.
            /// </summary>
            public float metaf;
            public Int16 csfo;
            /// <summary>
            /// PotenzaDebug, numF, WorkMode and KeyPressed are filled by loadUSER only; saveUSER
            /// stops at csfo.
            /// </summary>
            public Int32 PotenzaDebug;
            public UInt16 numF;
            public UInt16 WorkMode;
            public UInt16 KeyPressed;
            /// <summary>
            /// dummy15 to dummy24 are never read or written by the methods in this class.
            /// </summary>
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

        public struct SETDataBU_t
        {
            /// <summary>
            /// saveUSER_BU and loadUSER_BU loop over exactly 17 entries, so the array needs at
            /// least that many. Each char is cut to its low byte on save and widened back on load.
            /// </summary>
            public char[] btName;   //BYTE btName[17];
            /// <summary>
            /// Needs at least MAX_FRENO_LIMITE entries.
            /// </summary>
            public short[] Freno_Pos;   //WORD Freno_Pos[MAX_FRENO_LIMITE];
            public UInt16[] Tab_WattDiff;              //WORD Tab_WattDiff[MAX_DRV_STEPS];
            public Int16[] Tab_Inc;                    //short Tab_Inc[MAX_DRV_STEPS];
            public Int16[] Tab_Dec;                    //short Tab_Dec[MAX_DRV_STEPS];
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
            public UInt16 BPOffset;
            public UInt16 BPOffsetAuto;
            public UInt16 BPSlope;
            public UInt16 BPSlopeAuto;
            public UInt16 BPSmooth;
            public UInt16 RapportoRuota;
            public UInt16 SviluppoRuota;
            public UInt16 KEY_PowerStep;
            public UInt16 RifTemperature;
            public UInt16 CoffCorrTemp;
            public byte mode;   //BYTE mode;
            /// <summary>
            /// Each of the three address arrays needs at least 4 entries, copied in index order.
            /// </summary>
            public byte[] addr; //BYTE addr[4];
            public byte[] mask; //BYTE mask[4];
            public byte[] gateway;  //BYTE gateway[4];
            public UInt16 port;
            /// <summary>
            /// Needs 32 entries when AppBuildLevel is above 30, otherwise 17.
            /// </summary>
            public char[] name; //BYTE name[17];
            /// <summary>
            /// Needs 63 entries when AppBuildLevel is above 30, otherwise 17.
            /// </summary>
            public char[] password; //BYTE password[17];
            public byte tipoRPM;    //BYTE tipoRPM;
            public byte antRXenabled;   //BYTE antRXenabled;
            public byte antTXenabled;   //BYTE antTXenabled;
            public byte dummyFEC;   //BYTE dummyFEC;
            public UInt32 SerialExt_SRM;
            public UInt32 SerialExt_BP;
            public UInt32 SerialExt_HRM;
            public UInt32 SerialExt_BSC;
            public UInt32 SerialExt_BC;
            public UInt32 SerialExt_BS;
            public UInt32 SerialExt_CTRL;
            public UInt32 SerialExt_FEC;
            /// <summary>
            /// saveUSER_BU writes 16 zero bytes in place of this array, while loadUSER_BU reads 4
            /// values into it, so it needs 4 entries.
            /// </summary>
            public UInt32[] dummy_SerialExt;            //DWORD dummy_SerialExt[4];
            public byte WiFiChannel;    //BYTE WiFiChannel;
            public byte AntProxSearch;  //BYTE AntProxSearch;
            public Int16 offsetFEC;     //SWORD offsetFEC;
            /// <summary>
            /// Needs 122 entries when AppBuildLevel is above 30 and 236 otherwise; allocating 236
            /// serves both.
            /// </summary>
            public byte[] dummy;    //BYTE dummy[216];
            public byte cfd;    //BYTE cfd;
            /// <summary>
            /// Neither saveUSER_BU nor loadUSER_BU reads or writes this field.
            /// </summary>
            public UInt16 crc; //WORD crc;
        };
        //Funzioni
        public static void load_str_error(string path)
        {
            // Replaces the preallocated array with one line per entry. A missing file throws, and
            // any index at or past the new line count throws IndexOutOfRangeException.
            error_msg = System.IO.File.ReadAllLines(path);
        }
        public static void load_str_print(string path)
        {
            // Same replacement rule as load_str_error, applied to print_msg.
            print_msg = System.IO.File.ReadAllLines(path);
        }
        public static void load_str_warning(string path)
        {
            // Same replacement rule, applied to warning_msg.
            warning_msg = System.IO.File.ReadAllLines(path);
        }

        //numerico intero
        unsafe public static void saveUSER(byte* buff)
        {
            // Writes user into buff as fixed-width fields in host byte order: 40 bytes through
            // timer, or 100 bytes when AppFeatureLevel is 3 or more. buff must have room for that
            // many bytes, and nothing records the length written. loadUSER reads the same offsets
            // back.
            InvDW u = new InvDW();
            InvW short_u = new InvW();
            sInvDW s_u = new sInvDW();

            //Conversione byte-driver
            u.tmp = user.Velocita;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            // Each 32-bit field takes the next 4 bytes: Velocita at offset 0, Potenza at 4, Spazio
            // at 8, Tempo at 12, SpazioTOT at 16 and TempoTOT at 20.
            u.tmp = user.Potenza;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.Spazio;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.Tempo;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.SpazioTOT;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.TempoTOT;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            // StatoFreno at offset 24 and SviluppoRuota at offset 26 take 2 bytes each.
            short_u.tmp = user.StatoFreno;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            // Casting ushort to short keeps the same 16 bits in the default unchecked context. For
            // example, 40000 becomes -25536 but produces the same two bytes.
            short_u.tmp = (short)user.SviluppoRuota;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            // hr at offset 28, Cadenza at 32 and timer at 36 finish the base block at 40 bytes.
            u.tmp = user.hr;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.Cadenza;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            u.tmp = user.timer;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            // Extended block: timerP at 40 and motore at 44, then 16-bit fields from offset 48.
            if (AppFeatureLevel >= 3)
            {
                u.tmp = user.timerP;
                *buff++ = u.b4;
                *buff++ = u.b3;
                *buff++ = u.b2;
                *buff++ = u.b1;

                u.tmp = user.motore;
                *buff++ = u.b4;
                *buff++ = u.b3;
                *buff++ = u.b2;
                *buff++ = u.b1;

                short_u.tmp = user.temperatura;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user.statoauto;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                // The seven DeviceNum fields fill offsets 52 to 65.
                short_u.tmp = (short)user.DeviceNumPC_SRM;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumBP;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumHRM;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumBSC;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumBC;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumBS;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.DeviceNumCTRL;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                // Advances past 10 bytes without writing them, so whatever buff already held at
                // offsets 66 to 75 stays there.
                buff += 10; //dummy

                // Nine 16-bit fields from FreqZeroBP to meta fill offsets 76 to 93.
                short_u.tmp = (short)user.FreqZeroBP;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.SlopeBP;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.workmodeUSB;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.wRif;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user.tipoGestione;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user.faseGestione;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user.rangeMOT;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user.diff;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = (short)user.meta;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                // Scales by 100 and rounds to an integer, so 1.237 becomes 124 and reads back as
                // 1.24. Math.Round rounds halves to even.
                s_u.tmp = (int)Math.Round(user.metaf * 100d);
                *buff++ = s_u.b4;
                *buff++ = s_u.b3;
                *buff++ = s_u.b2;
                *buff++ = s_u.b1;

                // Last field, at offsets 98 and 99.
                short_u.tmp = user.csfo;
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;
            }
        }
        unsafe public static void loadUSER(byte* buff)
        {
            // Fills user from buff using the offsets saveUSER writes. With AppFeatureLevel 3 or
            // more it goes on past csfo and reads PotenzaDebug, numF, WorkMode and KeyPressed,
            // consuming 108 bytes instead of 100; otherwise it reads 40.
            InvDW u = new InvDW();
            InvW short_u = new InvW();
            sInvDW s_u = new sInvDW();

            //Conversione byte-driver
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            // Bytes are placed b4 to b1 in memory order, so the host's byte order rebuilds the
            // value written by saveUSER.
            user.Velocita = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.Potenza = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.Spazio = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.Tempo = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.SpazioTOT = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.TempoTOT = u.tmp;
           
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user.StatoFreno = short_u.tmp;
            
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            // Reading into short and casting back to ushort restores values above 32767 unchanged.
            user.SviluppoRuota = (ushort)short_u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.hr = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.Cadenza = u.tmp;
            
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user.timer = u.tmp;

            // Must match the AppFeatureLevel the sender used, or every following field is read
            // from the wrong offset.
            if (AppFeatureLevel >= 3)
            {
                u.b4 = *buff++;
                u.b3 = *buff++;
                u.b2 = *buff++;
                u.b1 = *buff++;
                user.timerP = u.tmp;
                
                u.b4 = *buff++;
                u.b3 = *buff++;
                u.b2 = *buff++;
                u.b1 = *buff++;
                user.motore = u.tmp;
                
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.temperatura = short_u.tmp;
                
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.statoauto = short_u.tmp;
                
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumPC_SRM = (ushort)short_u.tmp;
     
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumBP = (ushort)short_u.tmp;
               
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumHRM = (ushort)short_u.tmp;
                
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumBSC = (ushort)short_u.tmp;
                
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumBC = (ushort)short_u.tmp;
               
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumBS = (ushort)short_u.tmp;
              
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.DeviceNumCTRL = (ushort)short_u.tmp;
               
                // Skips offsets 66 to 75 without reading them, so the dummy_Serial fields keep
                // their previous values.
                buff += 10; //dummy

                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.FreqZeroBP = (ushort)short_u.tmp;
               
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.SlopeBP = (ushort)short_u.tmp;
             
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.workmodeUSB = (ushort)short_u.tmp;
              
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.wRif = (ushort)short_u.tmp;
              
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.tipoGestione = short_u.tmp;
              
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.faseGestione = short_u.tmp;
               
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.rangeMOT = short_u.tmp;
               
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.diff = short_u.tmp;
              
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.meta = (ushort)short_u.tmp;
               
                s_u.b4 = *buff++;
                s_u.b3 = *buff++;
                s_u.b2 = *buff++;
                s_u.b1 = *buff++;

                // Dividing the scaled integer by 100.0 restores two decimals: 250 becomes 2.5 and
                // -250 becomes -2.5.
                user.metaf = (float)(s_u.tmp / 100.0);

                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.csfo = short_u.tmp;

                u.b4 = *buff++;
                u.b3 = *buff++;
                u.b2 = *buff++;
                u.b1 = *buff++;
                // Casting the UInt32 to int keeps the bits, so a value of 0xFFFFFFFF reads as -1.
                user.PotenzaDebug = (int)u.tmp;

                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user.numF = (ushort)short_u.tmp;

                // WorkMode and KeyPressed each take a single byte, so they only range from 0 to
                // 255 although they are UInt16 fields.
                user.WorkMode = *buff++;
                user.KeyPressed = *buff++;
            }
        }
        //Dati configurazioni
        unsafe public static void saveUSER_BU(byte* buff)
        {
            // Writes user_bu into buff field by field in host byte order. With default table sizes
            // and AppBuildLevel above 30 the layout is: btName 0–16, Freno_Pos 17–116, drive
            // tables 117–176, serials 177–200, then the rest; the whole record takes 510 bytes.
            // loadUSER_BU must use the same levels to read it back.
            InvDW u = new InvDW();
            InvW short_u = new InvW();
            
            int i = 0;

            // Exactly 17 bytes, whatever the array length is.
            for (i = 0; i < 17; i++)
            {
                *buff++ = (byte)user_bu.btName[i];
            }
            // Two bytes per entry; with MAX_FRENO_LIMITE at 50 this is 100 bytes.
            for (i = 0; i < MAX_FRENO_LIMITE; i++)
            {
                short_u.tmp = user_bu.Freno_Pos[i];
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

            }
            // The three drive tables are interleaved per step (WattDiff, Inc, Dec), 6 bytes per
            // step, not written as three separate tables; step 0 occupies offsets 117 to 122.
            for (i = 0; i < MAX_DRV_STEPS; i++)
            {
                short_u.tmp = (short)user_bu.Tab_WattDiff[i];
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user_bu.Tab_Inc[i];
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

                short_u.tmp = user_bu.Tab_Dec[i];
                *buff++ = short_u.b2;
                *buff++ = short_u.b1;

            }

            // Twelve 16-bit serial fields follow in fixed order, including the six dummy_Serial
            // slots.
            short_u.tmp = (short)user_bu.SRM_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BP_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.HRM_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BSC_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BC_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BS_Serial;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial1;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial2;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial3;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial4;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial5;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.dummy_Serial6;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            // Five BP values, then three wheel and power values, then two temperature values, 2
            // bytes each.
            short_u.tmp = (short)user_bu.BPOffset;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BPOffsetAuto;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BPSlope;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BPSlopeAuto;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.BPSmooth;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            short_u.tmp = (short)user_bu.RapportoRuota;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.SviluppoRuota;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.KEY_PowerStep;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            short_u.tmp = (short)user_bu.RifTemperature;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            short_u.tmp = (short)user_bu.CoffCorrTemp;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            *buff++ = user_bu.mode;

            // Address bytes are copied in array order, with no byte swapping.
            for (i = 0; i < 4; i++)
            {
                *buff++ = user_bu.addr[i];
            }

            for (i = 0; i < 4; i++)
            {
                *buff++ = user_bu.mask[i];
            }
            for (i = 0; i < 4; i++)
            {
                *buff++ = user_bu.gateway[i];
            }

            // port takes 2 bytes in host byte order like the other 16-bit fields.
            short_u.tmp = (short)user_bu.port;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;

            // This choice of field widths must match the one made in loadUSER_BU.
            if (AppBuildLevel > 30)
            {
                for (i = 0; i < 32; i++)
                {
                    *buff++ = (byte)user_bu.name[i];
                }
                for (i = 0; i < 63; i++)
                {
                    *buff++ = (byte)user_bu.password[i];
                }
            }
            else
            {
                for (i = 0; i < 17; i++)
                {
                    *buff++ = (byte)user_bu.name[i];
                }
                for (i = 0; i < 17; i++)
                {
                    *buff++ = (byte)user_bu.password[i];
                }
            }
            *buff++ = user_bu.tipoRPM;
            *buff++ = user_bu.antRXenabled;
            *buff++ = user_bu.antTXenabled;
            *buff++ = user_bu.dummyFEC;
            
            // Eight 32-bit serials, 4 bytes each in host byte order.
            u.tmp = user_bu.SerialExt_SRM;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_BP;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_HRM;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_BSC;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_BC;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_BS;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_CTRL;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;
            u.tmp = user_bu.SerialExt_FEC;
            *buff++ = u.b4;
            *buff++ = u.b3;
            *buff++ = u.b2;
            *buff++ = u.b1;

            // Sixteen zero bytes stand where the four dummy_SerialExt values sit, so the array
            // itself is not read here.
            for (i = 0; i < 4; i++)
            {
                *buff++ = (byte)0; //dummy
                *buff++ = (byte)0; //dummy
                *buff++ = (byte)0; //dummy
                *buff++ = (byte)0; //dummy
            }

            *buff++ = user_bu.WiFiChannel;
            *buff++ = user_bu.AntProxSearch;
            
            // offsetFEC is signed and written as 2 bytes.
            short_u.tmp = user_bu.offsetFEC;
            *buff++ = short_u.b2;
            *buff++ = short_u.b1;
            
            // Padding length depends on AppBuildLevel so the wider name and password fields are
            // offset by a shorter padding block.
            byte nd;
            if (AppBuildLevel > 30)
              nd = 122;
            else
              nd = 236;
            // Copies nd bytes from user_bu.dummy, which therefore needs at least nd entries.
            for (i = 0; i < nd; i++)
            {
                *buff++ = user_bu.dummy[i];
            }

            *buff++ = user_bu.cfd;
        }
        unsafe public static void loadUSER_BU(byte* buff)
        {
            // Reverses saveUSER_BU at the same offsets, except that it reads the four
            // dummy_SerialExt values instead of skipping them. The arrays of user_bu must already
            // be allocated with the lengths the loops use.
            InvW short_u = new InvW();     
            InvDW u = new InvDW();

            int i = 0;

            for (i = 0; i < 17; i++)
            {
                // Each byte is widened to a char with the same numeric value, so 0xE9 becomes
                // U+00E9.
                user_bu.btName[i] = (char)(*buff++);
            }

            for (i = 0; i < MAX_FRENO_LIMITE; i++)
            {
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user_bu.Freno_Pos[i] = short_u.tmp;
            }
            // Reads the three tables interleaved per step, matching the write order of
            // saveUSER_BU.
            for (i = 0; i < MAX_DRV_STEPS; i++)
            {
                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user_bu.Tab_WattDiff[i] = (ushort)short_u.tmp;

                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user_bu.Tab_Inc[i] = short_u.tmp;

                short_u.b2 = *buff++;
                short_u.b1 = *buff++;
                user_bu.Tab_Dec[i] = short_u.tmp;
            }

            // Each 16-bit value is rebuilt from two bytes and cast back to ushort.
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.SRM_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BP_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.HRM_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BSC_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BC_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BS_Serial = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial1 = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial2 = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial3 = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial4 = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial5 = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.dummy_Serial6 = (ushort)short_u.tmp;


            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BPOffset = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BPOffsetAuto = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BPSlope = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BPSlopeAuto = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.BPSmooth = (ushort)short_u.tmp;

            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.RapportoRuota = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.SviluppoRuota = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.KEY_PowerStep = (ushort)short_u.tmp;

            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.RifTemperature = (ushort)short_u.tmp;
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.CoffCorrTemp = (ushort)short_u.tmp;

            // mode is a single raw byte.
            user_bu.mode = *buff++;

            for (i = 0; i < 4; i++)
            {
                user_bu.addr[i] = *buff++;
            }
            for (i = 0; i < 4; i++)
            {
                user_bu.mask[i] = *buff++;
            }
            for (i = 0; i < 4; i++)
            {
                user_bu.gateway[i] = *buff++;
            }

            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.port = (ushort)short_u.tmp;

            // Must use the same AppBuildLevel as the writer, or every field after port shifts.
            if (AppBuildLevel > 30)
            {
                for (i = 0; i < 32; i++)
                {
                    user_bu.name[i] = (char)(*buff++);
                }
                for (i = 0; i < 63; i++)
                {
                    user_bu.password[i] = (char)(*buff++);
                }
            }
            else
            {
                for (i = 0; i < 17; i++)
                {
                    user_bu.name[i] = (char)(*buff++);
                }
                for (i = 0; i < 17; i++)
                {
                    user_bu.password[i] = (char)(*buff++);
                }
            }
            user_bu.tipoRPM = *buff++;
            user_bu.antRXenabled = *buff++;
            user_bu.antTXenabled = *buff++;
            user_bu.dummyFEC = *buff++;

            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_SRM = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_BP = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_HRM = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_BSC = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_BC = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_BS = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_CTRL = u.tmp;
            u.b4 = *buff++;
            u.b3 = *buff++;
            u.b2 = *buff++;
            u.b1 = *buff++;
            user_bu.SerialExt_FEC = u.tmp;
            // Reads into dummy_SerialExt what saveUSER_BU writes as zeros.
            for (i = 0; i < 4; i++)
            {
                u.b4 = *buff++;
                u.b3 = *buff++;
                u.b2 = *buff++;
                u.b1 = *buff++;
                user_bu.dummy_SerialExt[i] = u.tmp;
            }

            user_bu.WiFiChannel = *buff++;
            user_bu.AntProxSearch = *buff++;
            
            short_u.b2 = *buff++;
            short_u.b1 = *buff++;
            user_bu.offsetFEC = short_u.tmp;

            // Same padding length rule as in saveUSER_BU.
            byte nd;
            if (AppBuildLevel > 30)
              nd = 122;
            else
              nd = 236;
            for (i = 0; i < nd; i++)
            {
                user_bu.dummy[i] = *buff++;
            }

            // cfd is the last byte read; crc is not read from the buffer.
            user_bu.cfd = *buff++;
        }

        //Funzioni per gestire i bit delle porte hw
        public static bool read_bitl(UInt32 reg, byte n)
        {
            // Bit n of a 32-bit value, counted from 0: reg 0x10 with n = 4 gives true.
            return ((reg >> n) & 1) == 1;
        }
        /// <summary>
        /// Same test on a byte: reg 0x05 with n = 2 gives true.
        /// </summary>
        public static bool read_bit(byte reg, byte n)
        {
            //Legge il bit n  nella variabile reg
            return ((reg >> n) & 1) == 1;
        }
        /// <summary>
        /// Returns a new byte and leaves the argument unchanged: reg 0x01 with n = 3 gives 0x09.
        /// </summary>
        public static byte set_bit(byte reg, byte n)
        {
            //Setta il bit n  nella variabile reg
            return (byte)(reg | (1 << n));
        }
        /// <summary>
        /// The mask is the bit XORed with 0xFF: for n = 3 it is 0xF7, so 0xFF becomes 0xF7.
        /// </summary>
        public static byte clear_bit(byte reg, byte n)
        {
            //Resetta il bit n  nella variabile reg
            return (byte)(reg & ((1 << n) ^ 0xff));
        }
        
        /// <summary>
        /// Reads one input point by its 1-based number from the byte mirrors, without calling the
        /// board.
        /// </summary>
        public static bool ReadInput(byte n)
        {
            // Mapping: 1–8 read inp[0] and 9–16 read inp[1]; 17–32 always give false; 33–64 read
            // input[4] to input[7]. For example, n = 10 reads bit 1 of inp[1] and n = 33 reads bit
            // 0 of input[4]. For n = 0 the shift count is -1, which C# masks to 31, so the result
            // is false.
            if (n > 56)
                return ((input[7] >> (n - 56 - 1)) & 1) == 1; //leggo il bit che mi interessa
            else if (n > 48)
                return ((input[6] >> (n - 48 - 1)) & 1) == 1;
            else if (n > 40)
                return ((input[5] >> (n - 40 - 1)) & 1) == 1;
            else if (n > 32)
                return ((input[4] >> (n - 32 - 1)) & 1) == 1;
            else if (n > 24)
                return false;
            else if (n > 16)
                return false;
            else if (n > 8)
                return ((inp[1] >> (n - 8 - 1)) & 1) == 1;
            else
                return ((inp[0] >> (n - 1)) & 1) == 1;
        }
        /// <summary>
        /// Falling-edge detector: while the input is on it sets the latch and returns false, and
        /// the first call that finds it off returns true and clears the latch. Readings on, on,
        /// off, off give false, false, true, false. It shares inp_hold with the two Pulse methods,
        /// so mixing them on one input changes their results.
        /// </summary>
        public static bool ReadInputDW(byte n)
        {
            if (ReadInput(n))
            {
                inp_hold[n] = true;
                return false;
            }
            else
            {
              bool ret = (!ReadInput(n) && inp_hold[n]);
              inp_hold[n] = false;
              return ret;
            }
        }
        /// <summary>
        /// Rising-edge detector: it returns true once when the input is on and the latch is clear,
        /// then sets the latch. Only ReadInputPulseOff or ReadInputDW clear the latch, so it needs
        /// one of them on the same input to fire again.
        /// </summary>
        public static bool ReadInputPulseOn(byte n)
        {
            //Legge il valore di un ingresso - rilevamento fronte asc
            if (ReadInput(n) && !inp_hold[n])
            {
              inp_hold[n] = true;
              return true; 
            }
            else return false; 
        }
        /// <summary>
        /// Returns true once when the input is off and the latch is set, then clears the latch;
        /// this is what re-arms ReadInputPulseOn.
        /// </summary>
        public static bool ReadInputPulseOff(byte n)
        {
            //Legge il valore di un ingresso - rilevamento fronte disc
            if (!ReadInput(n) && inp_hold[n])
            {
                inp_hold[n] = false;
                return true; 
            }
            else return false; 
        }
        /// <summary>
        /// Same point mapping as ReadInput, applied to outp and output, so it reports the logic
        /// mirror and not a fresh board reading.
        /// </summary>
        public static bool ReadOutput(byte n)
        {
            //Legge il valore di un'uscita
            
            if (n > 56)
                return ((output[7] >> (n - 56 - 1)) & 1) == 1; //leggo il bit che mi interessa
            else if (n > 48)
                return ((output[6] >> (n - 48 - 1)) & 1) == 1;
            else if (n > 40)
                return ((output[5] >> (n - 40 - 1)) & 1) == 1;
            else if (n > 32)
                return ((output[4] >> (n - 32 - 1)) & 1) == 1;
            else if (n > 24)
                return false;
            else if (n > 16)
                return false;
            else if (n > 8)
                return ((outp[1] >> (n - 8 - 1)) & 1) == 1;
            else
                return ((outp[0] >> (n - 1)) & 1) == 1;
        }
        /// <summary>
        /// Changes only the mirror and never the board. For n from 1 to 16 it sets one bit of outp,
        /// bit 0 of outp[1] for n = 9; for n from 17 to 32 it returns unchanged. The checks are
        /// separate ifs, so for n from 33 to 40 it sets bit n - 33 of output[4] and then returns at
        /// the n &gt; 24 test.
        /// </summary>
        public static void SetOutLogic(byte n)
        {
            //Setta il valore di un'uscita logica
            if (n > 56)
                output[7] = set_bit(output[7], (byte)(n - 56 - 1));
            if (n > 48)
                output[6] = set_bit(output[6], (byte)(n - 48 - 1));
            if (n > 40)
                output[5] = set_bit(output[5], (byte)(n - 40 - 1));
            if (n > 32)
                output[4] = set_bit(output[4], (byte)(n - 32 - 1));
            if (n > 24)
                return;
            if (n > 16)
                return;
            if (n > 8)
                outp[1] = set_bit(outp[1], (byte)(n - 8 - 1));
            else
                outp[0] = set_bit(outp[0], (byte)(n - 1));
        }
        /// <summary>
        /// Mirror-only counterpart of SetOutLogic with the same chain of separate checks: for n =
        /// 3, bit 2 of outp[0] is cleared.
        /// </summary>
        public static void ResetOutLogic(byte n)
        {
            //Resetta il valore di un'uscita logica
            if (n > 56)
                output[7] = clear_bit(output[7], (byte)(n - 56 - 1));
            if (n > 48)
                output[6] = clear_bit(output[6], (byte)(n - 48 - 1));
            if (n > 40)
                output[5] = clear_bit(output[5], (byte)(n - 40 - 1));
            if (n > 32)
                output[4] = clear_bit(output[4], (byte)(n - 32 - 1));
            if (n > 24)
                return;
            if (n > 16)
                return;
            if (n > 8)
                outp[1] = clear_bit(outp[1], (byte)(n - 8 - 1));
            else
                outp[0] = clear_bit(outp[0], (byte)(n - 1));
        }
        /// <summary>
        /// Writes to the board only when the mirror shows the output off. If the mirror and the
        /// board disagree, the call does nothing. The board is written first, then the mirror.
        /// </summary>
        public static void SetOut(byte n)
        {
            //Setta il valore di un'uscita fisico solo se non ampiegato
            if (!ReadOutput(n))
            {
                eradll.SetOutput(eradll.BoardHandle, (ushort)(n - 1), true);
                eradll.SetOutLogic(n);
            }
        }
        /// <summary>
        /// Writes to the board only when the mirror shows the output on, then clears the mirror
        /// bit.
        /// </summary>
        public static void ResetOut(byte n)
        {
            //Resetta il valore di un'uscita fisico solo se non ampiegato
            if (ReadOutput(n))
            {
                eradll.SetOutput(eradll.BoardHandle, (ushort)(n - 1), false);
                eradll.ResetOutLogic(n);
            }
        }
        /// <summary>
        /// Always writes to the board, with the inverse of the mirrored state, then updates the
        /// mirror to match.
        /// </summary>
        public static void TogleOut(byte n)
        {
            bool on = !ReadOutput(n);
            eradll.SetOutput(eradll.BoardHandle, (ushort)(n - 1), on);
            if (on) eradll.SetOutLogic(n); else eradll.ResetOutLogic(n);
        }
        

        /// <summary>
        /// Plain GET with a fixed user-agent header. On success the body is trimmed of surrounding
        /// whitespace.
        /// </summary>
        public static string HttpGet_old(String URI)
        {
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URI);
                request.UserAgent = "MD_Training (5.1.8) / Windows";
                // GetResponse throws WebException for error status codes as well as for network
                // failures, which sends both cases to the catch below.
                System.Net.WebResponse resp = request.GetResponse();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                    return sr.ReadToEnd().Trim();
            }
            catch (WebException httpE)
            {
              // Returns the body of the server's error reply when there is one. With no response
              // at all, httpE.Response is null, the read throws, the inner catch ignores it, and
              // the text error is returned.
              var response = "error";
              try
              {
                using (StreamReader reader = new StreamReader(httpE.Response.GetResponseStream()))
                {
                  response = reader.ReadToEnd();
                }
              }
              catch (Exception) { }
              return response;
            }
        }
        /// <summary>
        /// GET that returns the body as sent, untrimmed. Any WebException becomes the text error,
        /// while other exceptions, such as UriFormatException from a malformed uri, reach the
        /// caller.
        /// </summary>
        public static string HttpGet(String uri)
        {
          try
          {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            // Lets the request accept gzip and deflate replies and decompress them before the
            // reader sees the text.
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
              using (var stream = response.GetResponseStream())
              {
                using (var reader = new StreamReader(stream))
                {
                  return reader.ReadToEnd();
                }
              }
            }
          }
          catch (WebException)
          {
            return "error";
          }
        }
        /// <summary>
        /// Serializes objectToWrite with BinaryFormatter. FileMode.Create truncates an existing
        /// file, while append adds another serialized object after what is there. Every type in the
        /// object graph needs the Serializable attribute, or Serialize throws
        /// SerializationException.
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Serialize(stream, objectToWrite);
            }
        }
        /// <summary>
        /// Opens an existing file (a missing one throws FileNotFoundException) and deserializes the
        /// first object in it. The cast throws InvalidCastException if the stored type is not T.
        /// </summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream stream = File.Open(filePath, FileMode.Open))
            {
                var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                return (T)binaryFormatter.Deserialize(stream);
            }
        }
        /// <summary>
        /// Serializes to JSON text with Json.NET default settings and writes it with a
        /// StreamWriter, which replaces the file unless append is true. The new() constraint is not
        /// used in the body.
        /// </summary>
        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            try
            {
                // Serialization runs before the file is opened, so if it throws the file is left
                // untouched and writer stays null.
                var contentsToWriteToFile = Newtonsoft.Json.JsonConvert.SerializeObject(objectToWrite);
                writer = new StreamWriter(filePath, append);
                writer.Write(contentsToWriteToFile);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        //Read the JSON config file
        public static T ReadFromJsonFile<T>(string filePath) where T : new()
        {
            // Reads the whole file into memory and deserializes it as T with Json.NET; the finally
            // block closes the reader whether parsing succeeds or throws.
            TextReader reader = null;
            try
            {
                reader = new StreamReader(filePath);
                var fileContents = reader.ReadToEnd();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(fileContents);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
    }
}
