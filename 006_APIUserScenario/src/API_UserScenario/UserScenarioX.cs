/*
 * Applies a selected performance scenario to the machine: power limits in the embedded controller
 * (EC), fan curves, the cooler-boost bit, a frame-rate cap, lighting, and the Windows power mode,
 * all driven by registry values. initFunction detects the EC generation and the model, seeds
 * registry defaults through GetScenario, builds the shared DataCenter.Shift_Data, and applies the
 * current scenario; after that, timers, registry watchers and power events re-apply it.
 * SetScenario_Value maps a mode index to a shift type, a fan mode and a set of power-limit fields.
 * setPowerLimit or setPowerLimit_AMD then writes only the limits that changed, and the *_Current
 * fields record what was last written. Every hardware access takes one of two paths: WMI2
 * Get_Data/Set_Data on numbered offsets when DataCenter.isNew_EC is set, or memory words at
 * BaseAddress plus a hex offset, and root\WMI objects, otherwise.
 */
using Dragon_Center.Controls.TuneMgr.SetFunction;
using Microsoft.Win32;
using MSIWMIACPI2;
using NamedPipeClientLib;
using PowerModeLib;
using SharedData;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace API_UserScenario
{
    internal static class UserScenarioX
    {
        /// <summary>
        /// Callers in this class treat the return value as the byte count read into box, with 0
        /// meaning failure, and pass that same count back as len to SetUEFIVariableEx.
        /// </summary>
        [DllImport("UEFIVaribleDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetUEFIVariableEx(string name, string guid, byte[] box);

        [DllImport("UEFIVaribleDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetUEFIVariableEx(string name, string guid, byte[] box, int len);

        [DllImport("intelGEDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getEGmode();

        [DllImport("intelGEDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setEGmode(int setMode);

        /// <summary>
        /// SetFPS30 treats a return of 0 from this call as success. SetFPS_Unlimit ignores the
        /// return value.
        /// </summary>
        [DllImport("intelGEDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int setEGControlMode(int gaming_control, int gaming_mode);

        /// <summary>
        /// Shared by every method through Log, which changes the file name once per calendar day.
        /// </summary>
        private static readonly LogWriter LogToFile = new LogWriter();

        private static bool amdFRTCInitialized = false;

        /// <summary>
        /// Set the first time Check_Fan captures an empty temperature or fan string, so that
        /// automatic retry happens at most once per process.
        /// </summary>
        private static bool isReCheckFan = false;

        /// <summary>
        /// Created only on the 1T8K path of initFunction. SetFPS_Unlimit and SetFPS30_AMD call into
        /// it inside try blocks, so a null or failed instance ends up as a logged "Fail" and never
        /// reaches the caller.
        /// </summary>
        private static FRTC amdFRTC;

        /// <summary>
        /// Scenario index read from the registry value "Mode". In SetScenario_Value, 1 to 4 select
        /// the performance, balanced, super-battery and manual branches, and 5 defers to the
        /// AIModeM value.
        /// </summary>
        private static int ScearioIndex = 0;

        /// <summary>
        /// PL_1 and PL_2 are the targets that the Set*Power methods compute for models other than
        /// 1T8K. They reach the EC only when setPowerLimit is called afterwards.
        /// </summary>
        private static int PL_1 = 0;

        private static int PL_2 = 0;

        /// <summary>
        /// These values match the row positions (11 to 16 for fans, 4 to 9 for temperatures) that
        /// Adv_Fan and Check_Fan enumerate, but those methods use literal case labels, so editing a
        /// constant here does not move those rows.
        /// </summary>
        private const int FanCPUT1Percentage = 11;

        private const int FanCPUT2Percentage = 12;

        private const int FanCPUT3Percentage = 13;

        private const int FanCPUT4Percentage = 14;

        private const int FanCPUT5Percentage = 15;

        private const int FanCPUT6Percentage = 16;

        private const int FanTemperature1 = 4;

        private const int FanTemperature2 = 5;

        private const int FanTemperature3 = 6;

        private const int FanTemperature4 = 7;

        private const int FanTemperature5 = 8;

        private const int FanTemperature6 = 9;

        private const int FanVGAT1Percentage = 11;

        private const int FanVGAT2Percentage = 12;

        private const int FanVGAT3Percentage = 13;

        private const int FanVGAT4Percentage = 14;

        private const int FanVGAT5Percentage = 15;

        private const int FanVGAT6Percentage = 16;

        /// <summary>
        /// m_SPL, m_SPPT and m_FPPT are the 1T8K targets passed to setPowerLimit_AMD. Their initial
        /// values 28/40/48 equal the ManualSPL/SPPT/FPPT defaults that GetScenario writes.
        /// </summary>
        private static int m_SPL = 28;

        private static int m_SPPT = 40;
        private static int m_FPPT = 48;

        /// <summary>
        /// initFunction normalises this to exactly one of "1T41", "1T42", "1T52", "1T8K" or "1T91",
        /// and every model branch below compares against those literal strings.
        /// </summary>
        private static string ModelName;
        /// <summary>
        /// Checks whether the current file name contains today's yyyy-MM-dd stamp. If it does not,
        /// it switches to ExeFilename_&lt;date&gt;_UserScenario.log, so each day's entries go to
        /// their own file.
        /// </summary>
        public static void Log(string log)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            if (!LogToFile.GetFilename().Contains(today))
            {
                LogToFile.SetFilename(LogToFile.ExeFilename + "_" + today + "_UserScenario.log");
            }
            LogToFile.WriteLine(log);
        }

        /// <summary>
        /// A 2-second one-shot timer. initFunction creates it stopped, and ShiftTimer_Elapsed
        /// restarts it when Mode changes while a scenario is being applied.
        /// </summary>
        public static System.Timers.Timer shiftTimer = null;

        /// <summary>
        /// A 500 ms one-shot debounce timer. Every registry watcher event restarts it, so a burst
        /// of edits to the manual limit values collapses into a single ManaulValueTimer_Elapsed
        /// call.
        /// </summary>
        public static System.Timers.Timer ManaulValueTimer = null;

        private static int FanMode = 1;

        /// <summary>
        /// The fan mode that setFan last applied. Its starting value of 0 matches no valid mode, so
        /// the first setFan(1) is never skipped as a repeat.
        /// </summary>
        private static int CurrentFanMode = 0;

        /// <summary>
        /// The manual-mode Windows power plan as the string "1", "2" or "3", loaded from the
        /// PowerPlaneMode registry value and used by SetWindowsPowerMode when the scenario is 4.
        /// </summary>
        private static string CurrentPowerMode = "1";

        private static bool isCoolerBoost = false;

        /// <summary>
        /// Cooler boost is bit 7 of a status byte. On the new EC it is the byte at WMI2 offset 152;
        /// on the old EC it is the low byte of the word at EC offset "98". The getter reports false
        /// when the new-EC read fails, and the setter does a read-modify-write so that the other
        /// seven bits keep their values.
        /// </summary>
        public static bool IsCoolerBoost
        {
            get
            {
                int statusByte = 0;
                if (DataCenter.isNew_EC)
                {
                    bool success = false;
                    byte[] var_value2 = NativeNamedPipeClient.WMI2.Get_Data(152, out success);
                    // A failed read returns false here without updating the isCoolerBoost cache.
                    return success && var_value2[0].GetBit(7);
                }
                else
                {
                    // On the old EC the status byte is the low byte of the little-endian word at
                    // offset 98, and bit 7 (value >= 128) is the boost flag. Read_To_Byte_Array
                    // returns null when both reads give 0, and that is taken as a zero status byte.
                    statusByte = int.Parse(((Read_To_Byte_Array("98") ?? new byte[4])[0]).ToString(), NumberFormatInfo.InvariantInfo);
                    // 128 is 0x80, so this comparison tests bit 7 alone. For example, 0xA5 (165)
                    // counts as on and 0x25 (37) counts as off.
                    if (statusByte >= 128)
                    {
                        isCoolerBoost = true;
                    }
                    else
                    {
                        isCoolerBoost = false;
                    }
                    return isCoolerBoost;
                }
            }
            set
            {
                // The cache is updated before any hardware write, so it holds the requested state
                // even if the write below fails or is skipped.
                isCoolerBoost = value;
                if (DataCenter.isNew_EC)
                {
                    bool success;
                    byte[] b = NativeNamedPipeClient.WMI2.Get_Data(152, out success);
                    if (success)
                    {
                        // Only bit 7 changes. If the read fails, nothing is written at all.
                        b[0] = b[0].SetBit(7, isCoolerBoost);
                        NativeNamedPipeClient.WMI2.Set_Data(152, b);
                    }
                }
                else
                {
                    try
                    {
                        // Worked example: a status byte of 0x25 with boost requested gives 0x25 |
                        // 0x80 = 0xA5. Turning boost off from 0xA5 gives 0xA5 & 0x7F = 0x25.
                        int statusByte = int.Parse(((Read_To_Byte_Array("98") ?? new byte[4])[0]).ToString(), NumberFormatInfo.InvariantInfo);
                        int newStatusByte = 0;
                        if (isCoolerBoost)
                        {
                            newStatusByte = statusByte | 0x80;
                        }
                        else
                        {
                            newStatusByte = statusByte & 0x7F;
                        }
                        // The hex text has no padding, so 0x05 becomes "5". Write left-pads it to
                        // "05" before merging it into the word.
                        string newValue = Convert.ToString(newStatusByte, 16).ToUpper();
                        Write("98", newValue);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The *_Current fields hold the last value sent for each limit. setPowerLimit and
        /// setPowerLimit_AMD skip any limit whose target equals its stored value. The starting
        /// value 10 means that a first request for any other value is always written.
        /// </summary>
        private static int PL_1_Current = 10;

        private static int PL_2_Current = 10;

        private static int SPL_Current = 10;

        private static int SPPT_Current = 10;

        private static int FPPT_Current = 10;

        /// <summary>
        /// LimitValue_PowerLow is the interim PL1 that setPowerLimit writes before changing PL1.
        /// LimitValue_PowerHeigh is the ceiling applied to PL2. initFunction sets them to 8/37 by
        /// default, 15/100 for 1T41 and 8/45 for 1T91.
        /// </summary>
        private static int LimitValue_PowerLow;
        private static int LimitValue_PowerHeigh;
 
        /// <summary>
        /// False until initFunction has finished. It gates the debounce handler,
        /// SetWindowsPowerMode and the lighting step in SetShift, so the first scenario applied
        /// during init does none of these.
        /// </summary>
        private static bool isInit = false;

        /// <summary>
        /// Cleared by StartTimer when the system resumes and set again 10 seconds later. SetShift
        /// writes no lighting value while it is false.
        /// </summary>
        private static bool isResumed_10S = true;

        /// <summary>
        /// Held in a static field so the timer stays reachable until it fires; a
        /// System.Threading.Timer referenced only from a local variable can be garbage-collected
        /// first.
        /// </summary>
        private static System.Threading.Timer _timer;

        /// <summary>
        /// Set when setPowerLimit_AMDSTAMP(true) sets bit 1 at offset 197. While it is set, the
        /// next 1T8K limit write also calls setPowerLimit_AMDSTAMP(false).
        /// </summary>
        private static bool Should_RestAMDSTAMP = false;

        /// <summary>
        /// Taken from bit 7 of offset 197 by setPowerLimit_CheckIsSupportAMDSTAMP.
        /// setPowerLimit_AMDSTAMP does nothing while it is false.
        /// </summary>
        private static bool IsSupportAMDSTAMP = false;

        private static bool isTestMode = false;

        /// <summary>
        /// Old-EC addresses are this prefix followed by a two-digit hex offset. For example,
        /// "FC0008" + "98" = "FC000898", which parses as hex to 0xFC000898. Any other offset length
        /// fails the 8-character check in the readers and writers.
        /// </summary>
        private const string BaseAddress = "FC0008";

        /// <summary>
        /// Written and read through the Registry class; WatcherWolf_EventArrived reacts to changes
        /// in its Export_context value.
        /// </summary>
        private const string str_reg_SystemInfo_Path = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\SystemInfo";

        /// <summary>
        /// Called from ResumeAutomatic. Each call replaces _timer, and 10,000 ms later
        /// callbackMethod sets isResumed_10S back to true. Timeout.Infinite makes the timer fire
        /// only once.
        /// </summary>
        public static void StartTimer()
        {
            isResumed_10S = false;
            _timer = new System.Threading.Timer(callbackMethod, null, 10000, Timeout.Infinite);
        }

        static void callbackMethod(object state)
        {
            isResumed_10S = true;
            Log("is Resumed :10S");
        }

        /// <summary>
        /// SpinUntil with a condition that is never true simply waits out the timeout: 1.5 s before
        /// the first attempt, and 3 s before a single retry after any exception. An exception from
        /// the retry propagates to the caller.
        /// </summary>
        internal static void init()
        {
            try
            {
                SpinWait.SpinUntil(() => false, 1500);
                initFunction();
            }
            catch
            {
                SpinWait.SpinUntil(() => false, 3000);
                initFunction();
            }
        }

        internal static void initFunction()
        {
            // Log files go under the common application data folder, and every later Log call
            // writes there.
            LogToFile.SetPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSI", "NormeLor", "Log", "API"));
            Log("initFunction start");
            // The WMI2 major version picks the hardware path for the whole class. Versions above 1
            // use the numbered Get_Data/Set_Data offsets; version 1 or lower uses EC memory words
            // and root\WMI objects.
            DataCenter.isNew_EC = (NativeNamedPipeClient.WMI2.WmiMajorVersion > 1);
            ModelName = API.GetModelName();
            // The model is found by case-insensitive substring matching, and the first match wins.
            // Any model string that matches none of the four tokens is treated as 1T91, with a PL2
            // ceiling of 45.
            LimitValue_PowerLow = 8;
            LimitValue_PowerHeigh = 37;
            if (ModelName.IgnoreCaseContains("1T41"))
            {
                ModelName = "1T41";
                LimitValue_PowerLow = 15;
                LimitValue_PowerHeigh = 100;
            }
            else if (ModelName.IgnoreCaseContains("1T42"))
            {
                ModelName = "1T42";
            }
            else if (ModelName.IgnoreCaseContains("1T52"))
            {
                ModelName = "1T52";
            }
            else if (ModelName.IgnoreCaseContains("1T8K"))
            {
                ModelName = "1T8K";
                // This order matters: the STAMP support probe must run before
                // setPowerLimit_AMDSTAMP(false), because that method does nothing while
                // IsSupportAMDSTAMP is still false.
                InitializeAMDObjects();
                setPowerLimit_CheckIsSupportAMDSTAMP();
                setPowerLimit_AMDSTAMP(false);
            }
            else
            {
                ModelName = "1T91";
                LimitValue_PowerHeigh = 45;
                isTestMode = true;
            }
            Log("ModelName = " + ModelName);
            try
            {
                // nRet is the number of bytes read, and 0 skips everything. When byte 1 is zero it
                // is set to 1, and the buffer is written back with the same length. OverBoostSup
                // follows byte 7. OverBoost follows byte 6, but only when byte 7 is nonzero;
                // otherwise both are "0".
                byte[] uefiData = new byte[4096];
                int nRet = GetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData);
                if (nRet != 0)
                {
                    if (uefiData[1] == 0)
                    {
                        uefiData[1] = 1; SetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData, nRet);

                    }
                    if (uefiData[7] != 0)
                    {
                        setReg("OverBoostSup", "1");
                        if (uefiData[6] != 0)
                        {
                            setReg("OverBoost", "1");
                        }
                        else
                        {
                            setReg("OverBoost", "0");
                        }
                    }
                    else
                    {
                        setReg("OverBoostSup", "0");
                        setReg("OverBoost", "0");
                    }
                }
                else
                {
                    setReg("OverBoostSup", "0");
                    setReg("OverBoost", "0");
                }
            }
            catch
            {
                // An exception resets only OverBoostSup, so OverBoost keeps whatever value the
                // registry already held.
                setReg("OverBoostSup", "0");
            }
            // Order matters here. Check_Fan refreshes the stored fan curves, GetScenario fills
            // ScearioIndex and the registry defaults, and Shift_Data must exist before SetScenario
            // because SetShift reads and writes its CurrentShiftType.
            Check_Fan();
            GetScenario();
            DataCenter.Shift_Data = new Dragon_Center.Controls.TuneMgr.SetFunction.Shift(DataCenter.isNew_EC);
            DataCenter.Shift_Data.InitiateShiftMode(false);
            SetScenario();
            // Both timers are created enabled and then stopped at once, so they sit idle until
            // something calls Start. AutoReset false makes each Start fire only once.
            shiftTimer = new System.Timers.Timer();
            shiftTimer.Interval = 2000.0;
            shiftTimer.AutoReset = false;
            shiftTimer.Enabled = true;
            shiftTimer.Stop();
            shiftTimer.Elapsed += ShiftTimer_Elapsed;

            ManaulValueTimer = new System.Timers.Timer();
            ManaulValueTimer.Interval = 500.0;
            ManaulValueTimer.AutoReset = false;
            ManaulValueTimer.Enabled = true;
            ManaulValueTimer.Stop();
            ManaulValueTimer.Elapsed += ManaulValueTimer_Elapsed;

            // From here on, the power-line state is kept in Shift_Data.IsDcMode and mirrored to
            // the PowerMode registry value as "AC" or "DC". SystemEvents_PowerModeChanged keeps
            // both up to date.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            DataCenter.Shift_Data.IsDcMode = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
            if (DataCenter.Shift_Data.IsDcMode)
            {
                setReg("PowerMode", "DC");
            }
            else
            {
                setReg("PowerMode", "AC");

            }

            // Creates Export_context as "0" if it is missing, before the watcher below starts.
            if (Registry.GetValue(str_reg_SystemInfo_Path, "Export_context", null) == null)
            {
                Registry.SetValue(str_reg_SystemInfo_Path, "Export_context", "0");
            }
            // WQL needs each registry backslash doubled, which is why the C# literal contains
            // four. Every change to Export_context raises WatcherWolf_EventArrived on a WMI
            // thread.
            ManagementEventWatcher managementEventWatcher = new ManagementEventWatcher(new WqlEventQuery(
"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\SystemInfo' " +
"AND ValueName='Export_context'"));
            managementEventWatcher.EventArrived += WatcherWolf_EventArrived;
            managementEventWatcher.Start();

            // 1T8K watches its three manual limits (SPL, SPPT, FPPT); every other model watches
            // the four PL1/PL2 AC/DC values. All of them feed the same debounce handler.
            if (ModelName == "1T8K")
            {
                m_SPL = 20; int.TryParse(getReg("ManualSPL"), out m_SPL);
                m_SPPT = 20; int.TryParse(getReg("ManualSPPT"), out m_SPPT);
                m_FPPT = 20; int.TryParse(getReg("ManualFPPT"), out m_FPPT);
                ManagementEventWatcher watcherWolfManualSPL = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualSPL'"));
                watcherWolfManualSPL.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualSPL.Start();
                ManagementEventWatcher watcherWolfManualSPPT = new ManagementEventWatcher(
    new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
    "AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
    "AND ValueName='ManualSPPT'"));
                watcherWolfManualSPPT.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualSPPT.Start();
                ManagementEventWatcher watcherWolfManualFPPT = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualFPPT'"));
                watcherWolfManualFPPT.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualFPPT.Start();
                WatcherWolf_EventArrived_UserScenarioUpdate(null, null);
            }
            else
            {
                ManagementEventWatcher watcherWolfManualPL1AC = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualPL1AC'"));
                watcherWolfManualPL1AC.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualPL1AC.Start();
                ManagementEventWatcher watcherWolfManualPL1DC = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualPL1DC'"));
                watcherWolfManualPL1DC.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualPL1DC.Start();
                ManagementEventWatcher watcherWolfManualPL2AC = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualPL2AC'"));
                watcherWolfManualPL2AC.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualPL2AC.Start();
                ManagementEventWatcher watcherWolfManualPL2DC = new ManagementEventWatcher(
new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
"AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
"AND ValueName='ManualPL2DC'"));
                watcherWolfManualPL2DC.EventArrived += WatcherWolf_EventArrived_UserScenarioUpdate;
                watcherWolfManualPL2DC.Start();
                WatcherWolf_EventArrived_UserScenarioUpdate(null, null);
            }
            // From this point, watcher events, SetWindowsPowerMode and the lighting step in
            // SetShift take effect.
            isInit = true;
            Log("isInit");
        }
        
        /// <summary>
        /// Restarting the timer on every event means only the last of several quick changes
        /// triggers an apply, 500 ms after it arrives.
        /// </summary>
        private static void WatcherWolf_EventArrived_UserScenarioUpdate(object sender, EventArrivedEventArgs e)
        {
            if (isInit)
            {
                ManaulValueTimer.Stop();
                ManaulValueTimer.Start();
            }
        }

        /// <summary>
        /// Re-reads Mode and applies the manual limits only when the scenario is 4. In any other
        /// mode, edited manual values stay in the registry until manual mode is selected.
        /// </summary>
        private static void ManaulValueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ManaulValueTimer.Stop();
            int.TryParse(getReg("Mode"), out ScearioIndex);
            if (ScearioIndex == 4)
            {
                Log("Mode =" + ScearioIndex.ToString());
                setPowerLimit_DCAC();
            }

        }

        /// <summary>
        /// Only a true result from Initialize sets amdFRTCInitialized. Exceptions are logged and
        /// never reach initFunction.
        /// </summary>
        public static void InitializeAMDObjects()
        {
            Log("Enter InitializeAMDObjects()");

            try
            {
                amdFRTC = new FRTC();

                if (amdFRTC.Initialize())
                {
                    amdFRTCInitialized = true;
                    Log("amdFRTC initialized Successed!");
                }
                else
                {
                    Log("amdFRTC initialized failed!");
                }
            }
            catch (System.Exception ex)
            {
                Log("InitializeAMDObjects exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns at once for models other than 1T8K, because only that model creates amdFRTC.
        /// </summary>
        public static void DestoryAMDObjects()
        {
            Log("Enter DestoryAMDObjects()");

            if (ModelName != "1T8K")
            {
                return;
            }
            try
            {
                if (amdFRTC != null)
                {
                    amdFRTC.Leave();
                }
            }
            catch (System.Exception ex)
            {
                Log("DestoryAMDObjects exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// When Export_context is "1", runs ExportSystemInfo.exe from the startup folder, blocks
        /// this event thread until it exits, and then writes "0" back. That write raises one more
        /// event, which reads "0" and does nothing. Process.Start can return null with shell
        /// execute, and that case is logged.
        /// </summary>
        private static void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                Log("Export_context Get");
                // 開啟 Registry 路徑
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\SystemInfo"))
                {
                    if (key != null)
                    {
                        // 嘗試讀取 Export_context 值
                        object value = key.GetValue("Export_context");

                        if (value != null)
                        {
                            if (value.ToString() == "1")
                            {
                                string path = System.Windows.Forms.Application.StartupPath + "\\ExportSystemInfo.exe";
                                ProcessStartInfo psi = new ProcessStartInfo
                                {
                                    FileName = path,
                                    UseShellExecute = true
                                };

                                using (Process proc = Process.Start(psi))
                                {
                                    if (proc != null)
                                    {
                                        proc.WaitForExit();
                                        Log("ExportSystemInfo.exe 執行完畢");

                                        // 重設值為 0
                                        Registry.SetValue(str_reg_SystemInfo_Path, "Export_context", "0");
                                        Log("Export_context 已重設為 0");

                                    }
                                    else
                                    {
                                        Log("無法啟動 ExportSystemInfo.exe");
                                    }
                                }
                            }
                        }

                        else
                        {
                            Log("Export_context do not exist");
                        }
                    }
                    else
                    {
                        Log("指定的登錄路徑無法開啟");
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Only sets the target fields and the frame cap; the caller writes the limits. 1T8K uses
        /// 28/45/55 whatever the power source. For the other models, AC gives 43/45 and DC gives
        /// 35/35, and 1T42, 1T52 and 1T91 override both with 30/37. 1T41 keeps the base numbers and
        /// gets no frame-cap call.
        /// </summary>
        private static void SetPerformancePower()
        {
            if (ModelName == "1T8K")
            {
                m_SPL = 28;
                m_SPPT = 45;
                m_FPPT = 55;
                SetFPS_Unlimit();
                return;
            }

            if (!DataCenter.Shift_Data.IsDcMode)
            {
                PL_1 = 43;
                PL_2 = 45;

                if (ModelName == "1T42" || ModelName == "1T52" || ModelName == "1T91")
                {
                    PL_1 = 30;
                    PL_2 = 37;
                    SetFPS_Unlimit();
                }
            }
            else
            {
                PL_1 = 35;
                PL_2 = 35;
                if (ModelName == "1T42" || ModelName == "1T52" || ModelName == "1T91")
                {
                    PL_1 = 30;
                    PL_2 = 37;
                    SetFPS_Unlimit();
                }
            }
        }

        /// <summary>
        /// 1T8K gets 20/33/43. For the other models the base is 35/35 on AC and 30/30 on DC. 1T42
        /// and 1T52 override with 12/37 and cap at 30 FPS on DC. 1T91 overrides with 25/37 and
        /// stays uncapped.
        /// </summary>
        private static void SetBalancedPower()
        {
            if (ModelName == "1T8K")
            {
                m_SPL = 20;
                m_SPPT = 33;
                m_FPPT = 43;
                SetFPS_Unlimit();
                return;
            }

            if (!DataCenter.Shift_Data.IsDcMode)
            {
                PL_1 = 35;
                PL_2 = 35;
                if (ModelName == "1T42" || ModelName == "1T52")
                {
                    PL_1 = 12;
                    PL_2 = 37;
                    SetFPS_Unlimit();
                }
                else if (ModelName == "1T91")
                {
                    PL_1 = 25;
                    PL_2 = 37;
                    SetFPS_Unlimit();
                }
            }
            else
            {
                PL_1 = 30;
                PL_2 = 30;
                if (ModelName == "1T42" || ModelName == "1T52")
                {
                    PL_1 = 12;
                    PL_2 = 37;
                    SetFPS30();
                }
                else if (ModelName == "1T91")
                {
                    PL_1 = 25;
                    PL_2 = 37;
                    SetFPS_Unlimit();
                }
            }
        }

        /// <summary>
        /// 1T8K gets 15/28/33, with a 30 FPS FRTC cap on battery only. For the other models the
        /// base is 20/20. 1T42 and 1T52 use PL1 8 and take PL2 from ManualPL2AC on both AC and DC.
        /// 1T91 uses 15/20 and caps at 30 FPS on DC.
        /// </summary>
        private static void SetSuperBatteryPower()
        {
            if (ModelName == "1T8K")
            {
                m_SPL = 15;
                m_SPPT = 28;
                m_FPPT = 33;


                if (!DataCenter.Shift_Data.IsDcMode)
                {
                    SetFPS_Unlimit();
                }
                else
                {
                    SetFPS30_AMD();
                }
                return;
            }

            PL_1 = 20;
            PL_2 = 20;
            if (!DataCenter.Shift_Data.IsDcMode)
            {
                if (ModelName == "1T42" || ModelName == "1T52")
                {
                    PL_1 = 8;
                    int.TryParse(getReg("ManualPL2AC"), out PL_2);
                    SetFPS_Unlimit();
                }
                else if (ModelName == "1T91")
                {
                    PL_1 = 15;
                    PL_2 = 20;
                    SetFPS_Unlimit();
                }
            }
            else
            {
                if (ModelName == "1T42" || ModelName == "1T52")
                {
                    PL_1 = 8;
                    int.TryParse(getReg("ManualPL2AC"), out PL_2);
                    SetFPS_Unlimit();
                }
                else if (ModelName == "1T91")
                {
                    PL_1 = 15;
                    PL_2 = 20;
                    SetFPS30();
                }
            }
        }

        /// <summary>
        /// Reads the manual limits that match the current power source. For 1T42 and 1T52, a manual
        /// PL1 of exactly 8 switches to scenario 3 instead. For example, ManualPL1AC=8 runs
        /// SetScenario_Value(3), which sets PL_1=8, takes PL_2 from ManualPL2AC and writes both.
        /// </summary>
        private static void SetManualPower()
        {
            if(ModelName == "1T8K")
            {
                m_SPL = 20; int.TryParse(getReg("ManualSPL"), out m_SPL);
                m_SPPT = 20; int.TryParse(getReg("ManualSPPT"), out m_SPPT);
                m_FPPT = 20; int.TryParse(getReg("ManualFPPT"), out m_FPPT);
                SetFPS_Unlimit();
                return;
            }

            if (!DataCenter.Shift_Data.IsDcMode)
            {
                PL_1 = 20; int.TryParse(getReg("ManualPL1AC"), out PL_1);
                PL_2 = 20; int.TryParse(getReg("ManualPL2AC"), out PL_2);
                Log("PL_1 = " + PL_1.ToString());
                Log("PL_2 = " + PL_2.ToString());

                if (ModelName == "1T42" || ModelName == "1T52")
                {

                    if (PL_1 == 8)
                    {
                        SetScenario_Value(3);
                    }
                    else
                    {
                        SetFPS_Unlimit();
                    }
                }
                else if (ModelName == "1T91")
                {
                    SetFPS_Unlimit();
                }
            }
            else
            {
                PL_1 = 20; int.TryParse(getReg("ManualPL1DC"), out PL_1);
                PL_2 = 20; int.TryParse(getReg("ManualPL2DC"), out PL_2);
                if (ModelName == "1T42" || ModelName == "1T52")
                {
                    if (PL_1 == 8)
                    {
                        SetScenario_Value(3);
                    }
                    else
                    {
                        SetFPS_Unlimit();
                    }
                }
                else if (ModelName == "1T91")
                {
                    SetFPS_Unlimit();
                }
            }
        }

        /// <summary>
        /// Sends control mode 2 with mode 2; a return of 0 is logged as success.
        /// </summary>
        private static void SetFPS30()
        {
            Log("setEGControlMode 30FPS:");
            if (setEGControlMode(2, 2) == 0)
            {
                Log("Sucesse");
            }
            else
            {
                Log("Fail");
            }
        }
        /// <summary>
        /// 1T8K disables the FRTC cap. 1T42, 1T52 and 1T91 send control mode 0 with mode 2. 1T41
        /// matches neither, so no cap is cleared on that model.
        /// </summary>
        private static void SetFPS_Unlimit()
        {
            try
            {
                Log("set FPS_Unlimit");
                if (ModelName == "1T8K")
                {
                    amdFRTC.Disable();
                }

                if (ModelName == "1T42" || ModelName == "1T52" || ModelName == "1T91")
                {
                    setEGControlMode(0, 2);
                }
            }
            catch (Exception EX)
            {
                Log("set FPS_Unlimit : Fail");
            }
        }

        /// <summary>
        /// Fixes the FRTC target at 30 frames per second. A null or uninitialised amdFRTC throws,
        /// and that is logged as a failure.
        /// </summary>
        private static void SetFPS30_AMD()
        {
            try
            {
                amdFRTC.Enable(30);
                Log("set AMD 30FPS : Sucesse");
            }
            catch (Exception EX)
            {
                Log("set AMD 30FPS : Fail");
            }
        }

        /// <summary>
        /// Reacts only to StatusChange events, which cover AC/DC switches. 1T41 recomputes its full
        /// limits for the current scenario and writes them. The other models only toggle the frame
        /// cap in their battery-saving scenario: index 2 for 1T42/1T52 and index 3 for 1T8K/1T91.
        /// Their power limits are not recomputed here.
        /// </summary>
        private static void SystemEvents_PowerModeChanged(
           object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                if (e.Mode == PowerModes.StatusChange)
                {
                    DataCenter.Shift_Data.IsDcMode = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
                    if (DataCenter.Shift_Data.IsDcMode)
                    {
                        setReg("PowerMode", "DC");
                    }
                    else
                    {
                        setReg("PowerMode", "AC");

                    }
                }
                else
                {
                    return;
                }
                if (ModelName == "1T41")
                {
                    switch (ScearioIndex)
                    {
                        case 1:
                            {
                                SetPerformancePower();
                                break;
                            }
                        case 2:
                            {
                                SetBalancedPower();
                                break;
                            }
                        case 3:
                            {
                                SetSuperBatteryPower();
                                break;
                            }
                        case 4:
                            {
                                SetManualPower();
                                break;
                            }
                        case 5:
                            {
                                // In scenario 5, AIModeM chooses the limits. A value of 0, 5, or
                                // one that cannot be parsed (TryParse leaves 0) is treated as
                                // balanced.
                                int ScearioIndexTemp = 5;
                                int.TryParse(getAiReg("AIModeM"), out ScearioIndexTemp);
                                if (ScearioIndexTemp == 5 || ScearioIndexTemp == 0)
                                {
                                    SetBalancedPower();
                                }
                                else
                                {
                                    switch (ScearioIndexTemp)
                                    {
                                        case 1:
                                            {
                                                SetPerformancePower();
                                                break;
                                            }
                                        case 2:
                                            {
                                                SetBalancedPower();
                                                break;
                                            }
                                        case 3:
                                            {
                                                SetSuperBatteryPower();
                                                break;
                                            }
                                        case 4:
                                            {
                                                SetManualPower();
                                                break;
                                            }
                                    }
                                }
                                break;
                            }
                    }
                    // Scenario indexes outside 1 to 5 skip every branch above, so the PL_1 and
                    // PL_2 values from the previous apply are written again.
                    setPowerLimit(PL_1, PL_2);
                }
                else if (ModelName == "1T42" || ModelName == "1T52")
                {
                    if (ScearioIndex == 2)
                    {
                        if (DataCenter.Shift_Data.IsDcMode)
                        {
                            SetFPS30();
                        }
                        else
                        {
                            SetFPS_Unlimit();
                        }
                    }
                }
                else if (ModelName == "1T8K")
                {
                    if (ScearioIndex == 3)
                    {
                        if (DataCenter.Shift_Data.IsDcMode)
                        {
                            SetFPS30_AMD();
                        }
                        else
                        {
                            SetFPS_Unlimit();
                        }
                    }
                }
                else if (ModelName == "1T91")
                {
                    if (ScearioIndex == 3)
                    {
                        if (DataCenter.Shift_Data.IsDcMode)
                        {
                            SetFPS30();
                        }
                        else
                        {
                            SetFPS_Unlimit();
                        }
                    }
                }

            }
            catch
            {

            }
        }


        /// <summary>
        /// Does nothing when the variable cannot be read. Otherwise it writes 0 to byte 6, waits
        /// 600 ms on each side of the write, and restarts the machine. SetOverBoost_Off is
        /// identical except that it writes 1.
        /// </summary>
        public static void SetOverBoost_On()
        {

            byte[] uefiData = new byte[4096];
            int nRet = GetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData);
            if (nRet == 0)
            {
                return;
            }
            uefiData[6] = 0;
            SpinWait.SpinUntil(() => false, 600);
            bool isOK = SetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData, nRet);
            SpinWait.SpinUntil(() => false, 600);
            RestartComputer();
        }

        public static void SetOverBoost_Off()
        {

            byte[] uefiData = new byte[4096];
            int nRet = GetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData);
            if (nRet == 0)
            {
                return;
            }
            uefiData[6] = 1;
            SpinWait.SpinUntil(() => false, 600);
            bool isOK = SetUEFIVariableEx("MsiDCVarData", "{DD96BAAF-145E-4F56-B1CF-193256298E99}", uefiData, nRet);
            SpinWait.SpinUntil(() => false, 600);
            RestartComputer();
        }
        /// <summary>
        /// shutdown /r /f /t 0 restarts immediately and closes running applications without asking.
        /// </summary>
        public static void RestartComputer()
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("shutdown", "/r /f /t 0");
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            System.Diagnostics.Process.Start(startInfo);
        }
        /// <summary>
        /// Applies the current Mode, then reads Mode again. If it changed while the scenario was
        /// being applied, ScearioIndex is put back to the value that was applied and the timer is
        /// restarted, so the newer value gets applied 2 s later. For example, 2 is applied, the
        /// reread returns 3, and the next tick applies 3.
        /// </summary>
        private static void ShiftTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            shiftTimer.Stop();
            if (int.TryParse(getReg("Mode"), out ScearioIndex))
            {
                SetScenario();
                int ScearioIndexTemp = 0;
                ScearioIndexTemp = ScearioIndex;
                if (int.TryParse(getReg("Mode"), out ScearioIndex))
                {
                    if (ScearioIndex != ScearioIndexTemp)
                    {
                        ScearioIndex = ScearioIndexTemp;

                        shiftTimer.Start();
                    }
                }
            }
        }


        /// <summary>
        /// The m_bIsResuming flag is on only for the duration of InitiateShiftMode(true).
        /// StartTimer then holds off lighting writes for 10 s. SetScenario(true) re-applies the
        /// registry scenario, and SetShift only updates the in-memory shift type without writing to
        /// the registry.
        /// </summary>
        public static void ResumeAutomatic()
        {
            DataCenter.Shift_Data.m_bIsResuming = true;
            DataCenter.Shift_Data.InitiateShiftMode(true);
            DataCenter.Shift_Data.m_bIsResuming = false;
            DataCenter.Shift_Data.IsS3 = true;
            StartTimer();
            GetScenario();
            SetScenario(true);
            Log("ResumeAutomatic");
        }

        /// <summary>
        /// Writes a default for each missing or non-numeric registry value, so later reads find
        /// numbers. The one exception is a missing Mode: it is written as "5" while ScearioIndex
        /// and CurrentMode are set to 2, so this run starts balanced and later reads of Mode return
        /// 5.
        /// </summary>
        public static void GetScenario()
        {
            int FanValue = 1;
            if (!int.TryParse(getReg("Fan"), out FanValue))
            {
                setReg("Fan", "1");
            }
            int ManualValue = 20;
            if (!int.TryParse(getReg("Mode"), out ScearioIndex))
            {
                ScearioIndex = 2;
                setReg("CurrentMode", "2");
                setReg("Mode", "5");
            }

            if (ModelName == "1T41")
            {
                if (!int.TryParse(getReg("ManualPL1AC"), out ManualValue))
                {
                    setReg("ManualPL1AC", "20");
                }
                if (!int.TryParse(getReg("ManualPL2AC"), out ManualValue))
                {
                    setReg("ManualPL2AC", "20");
                }
                if (!int.TryParse(getReg("ManualPL1DC"), out ManualValue))
                {
                    setReg("ManualPL1DC", "20");
                }
                if (!int.TryParse(getReg("ManualPL2DC"), out ManualValue))
                {
                    setReg("ManualPL2DC", "20");
                }
            }
            else if (ModelName == "1T42" || ModelName == "1T52")
            {

                if (!int.TryParse(getReg("ManualPL1AC"), out ManualValue))
                {
                    setReg("ManualPL1AC", "17");
                }
                if (!int.TryParse(getReg("ManualPL2AC"), out ManualValue))
                {
                    setReg("ManualPL2AC", "37");
                }
                if (!int.TryParse(getReg("ManualPL1DC"), out ManualValue))
                {
                    setReg("ManualPL1DC", "17");
                }
                if (!int.TryParse(getReg("ManualPL2DC"), out ManualValue))
                {
                    setReg("ManualPL2DC", "37");
                }
            }
            else if (ModelName == "1T8K")
            {
                if (!int.TryParse(getReg("ManualSPL"), out ManualValue))
                {
                    setReg("ManualSPL", "28");
                    Log("setReg ManualSPL = 28");
                }
                if (!int.TryParse(getReg("ManualSPPT"), out ManualValue))
                {
                    setReg("ManualSPPT", "40");
                    Log("setReg ManualSPPT = 40");
                }
                if (!int.TryParse(getReg("ManualFPPT"), out ManualValue))
                {
                    setReg("ManualFPPT", "48");
                    Log("setReg ManualFPPT = 48");
                }
            }
            else if (ModelName == "1T91")
            {
                // 1T91 takes its defaults from the model's section of UserScenarioConfig.ini and
                // falls back to 17/37 when GetDefaultfromIni returns null.
                if (!int.TryParse(getReg("ManualPL1AC"), out ManualValue))
                {
                    string PL_11_AC = GetDefaultfromIni(ModelName, "ManualPL1AC");
                    setReg("ManualPL1AC", PL_11_AC ?? "17"); // 默認值 17 當 PL_11_AC 為 null 時
                }
                if (!int.TryParse(getReg("ManualPL2AC"), out ManualValue))
                {
                    string PL_12_AC = GetDefaultfromIni(ModelName, "ManualPL2AC");
                    setReg("ManualPL2AC", PL_12_AC ?? "37"); // 默認值 37 當 PL_12_AC 為 null 時
                }
                if (!int.TryParse(getReg("ManualPL1DC"), out ManualValue))
                {
                    string PL_11_DC = GetDefaultfromIni(ModelName, "ManualPL1DC");
                    setReg("ManualPL1DC", PL_11_DC ?? "17"); // 默認值 17 當 PL_11_DC 為 null 時
                }
                if (!int.TryParse(getReg("ManualPL2DC"), out ManualValue))
                {
                    string PL_12_DC = GetDefaultfromIni(ModelName, "ManualPL2DC");
                    setReg("ManualPL2DC", PL_12_DC ?? "37"); // 默認值 37 當 PL_12_DC 為 null 時
                }
            }
            // getReg returns "" rather than null for a missing value, so the empty-string check is
            // enough to seed PowerPlaneMode with "1".
            CurrentPowerMode = getReg("PowerPlaneMode");
            if (CurrentPowerMode == "")
            {
                CurrentPowerMode = "1";
                setReg("PowerPlaneMode", "1");
            }
            Log("GetScenario done");
        }
        /// <summary>
        /// Returns null when the INI file is missing, the value does not parse as a number, or it
        /// parses to zero. Any other value is parsed as a double and turned back into text. For
        /// example, "017" comes back as "17" and "0" comes back as null, so the caller's fallback
        /// applies.
        /// </summary>
        public static string GetDefaultfromIni(string a_Modelname, string key)
        {
            // 获取 INI 文件路径
            string iniPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\PELRAVEL\PELRAVEL Center M\UserScenarioConfig.ini";

            // 检查文件是否存在
            if (!File.Exists(iniPath))
            {
                Console.WriteLine("INI file not found: " + iniPath);
                return null;
            }

            // 读取 INI 文件中的值
            IniReader iniReader = new IniReader(iniPath);
            if (double.TryParse(iniReader.GetValue(a_Modelname, key), out double value))
            {
                if (value != 0.0)
                {
                    return value.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Programs the hardware state first, then the Windows power mode. The second step is
        /// skipped until isInit is set.
        /// </summary>
        public static void SetScenario(bool isResume = false)
        {
            SetScenario_Value(ScearioIndex, isResume);
            SetWindowsPowerMode();
        }

        /// <summary>
        /// Gives AC and DC the same plan. Index 1 selects performance and 3 selects efficiency.
        /// Index 4 uses the manual PowerPlaneMode choice and returns without reading the modes
        /// back. Index 5 and any other value select balanced. On 1T42 and 1T52, index 2 is first
        /// remapped to 3, so balanced on those models selects efficiency.
        /// </summary>
        public static void SetWindowsPowerMode()
        {
            if(!isInit)
            {
                return;
            }

            int  powerMode_index = ScearioIndex;

            if(ModelName == "1T42" || ModelName == "1T52")
            {
                if(powerMode_index == 2)
                {
                    powerMode_index = 3;
                }
            }

            switch (powerMode_index)
            {
                case 1:     // Performence
                    {
                        bool isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Performance);
                        Log("Switch AC mode to Performance: " + isOK);
                        isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Performance);
                        Log("Switch DC mode to Performance: " + isOK);
                        break;
                    }
                case 5:     // Balanced   
                default:
                    {
                        bool isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Balanced);
                        Log("Switch AC mode to Balanced: " + isOK);
                        isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Balanced);
                        Log("Switch DC mode to Balanced: " + isOK);
                        break;
                    }
                case 3:     // Effcienc Mode
                    {
                        bool isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Effective);
                        Log("Switch AC mode to Effective: " + isOK);
                        isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Effective);
                        Log("Switch DC mode to Effective: " + isOK);
                        break;
                    }
                case 4:    // Manual Mode
                    {
                        SetManualModePowerMode(CurrentPowerMode);
                        return;
                    }
            }
            PowerModeHelper.PowerMode mode;
            mode = PowerModeHelper.GetACPowerMode();
            Log("GetACPowerMode = " + mode);
            mode = PowerModeHelper.GetDCPowerMode();
            Log("GetDCPowerMode = " + mode);
        }

        /// <summary>
        /// "2" selects balanced and "3" selects efficiency; "1" and any other text select
        /// performance. The given string is stored in PowerPlaneMode unchanged, including an
        /// unknown value.
        /// </summary>
        public static void SetManualModePowerMode(string a_CurrentPowerMode)
        {
            Log("SetManualModePowerMode start");
            if (a_CurrentPowerMode != CurrentPowerMode)
            {
                CurrentPowerMode = a_CurrentPowerMode;
            }

            switch (a_CurrentPowerMode)
            {
                case "1":
                default:
                    bool isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Performance);
                    Log("Switch AC mode to Performance: " +  isOK);
                    isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Performance);
                    Log("Switch DC mode to Performance: " + isOK);
                    break;
                case "2":
                    isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Balanced);
                    Log("Switch AC mode to Balanced: " + isOK);
                    isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Balanced);
                    Log("Switch DC mode to Balanced: " + isOK);
                    break;
                case "3":
                    isOK = PowerModeHelper.SetACPowerMode(PowerModeHelper.PowerMode.Effective);
                    Log("Switch AC mode to Effective: " + isOK);
                    isOK = PowerModeHelper.SetDCPowerMode(PowerModeHelper.PowerMode.Effective);
                    Log("Switch DC mode to Effective: " + isOK);
                    break;
            }

            setReg("PowerPlaneMode", a_CurrentPowerMode.ToString());
            PowerModeHelper.PowerMode mode;
            mode = PowerModeHelper.GetACPowerMode();
            Log("GetACPowerMode = " + mode);
            mode = PowerModeHelper.GetDCPowerMode();
            Log("GetDCPowerMode = " + mode);
        }


        /// <summary>
        /// Makes the very first SetShift call skip the lighting write, whatever the other flags
        /// say.
        /// </summary>
        private static bool isFirsRun_LightingBrightness = true;


        /// <summary>
        /// Lighting is written only after the first call, outside resume, after init, and once the
        /// 10-second resume window has passed. On models other than 1T42/1T52, scenario 5 with
        /// shift 3 writes "1" and then "0", so lighting ends off. On resume only the in-memory
        /// shift type changes. Otherwise the registry records the new ShiftMode and the previous
        /// CurrentShiftType: for example, going from 2 to 0 writes ShiftMode "0" and
        /// CurrentShiftType "2".
        /// </summary>
        private static void SetShift(int ShiftMode,bool isResume = false)
        {
            Log("ShiftMode " + ShiftMode);
            Log("isResume " + isResume);

            if (isFirsRun_LightingBrightness)
            {
                isFirsRun_LightingBrightness = false;
            }

            else   if (!isResume && isInit && isResumed_10S)
            {
                if(ModelName == "1T42" || ModelName == "1T52")
                {
                    if(ScearioIndex == 5)
                    {
                        Log("LightingBrightness on");
                        setLightBrigReg("LightingBrightness", "1");
                    }
                    else if (ShiftMode == 2)
                    {
                        Log("LightingBrightness off");
                        setLightBrigReg("LightingBrightness", "0");
                    }
                    else
                    {
                        Log("LightingBrightness on");
                        setLightBrigReg("LightingBrightness", "1");
                    }
                }
                else
                {
                    if(ScearioIndex == 5)
                    {
                        Log("LightingBrightness on");
                        setLightBrigReg("LightingBrightness", "1");
                    }

                    if (ShiftMode == 3)
                    {
                        Log("LightingBrightness off");
                        setLightBrigReg("LightingBrightness", "0");
                    }
                    else
                    {
                        Log("LightingBrightness on");
                        setLightBrigReg("LightingBrightness", "1");
                    }
                }
            }

            if (isResume)
            {
                DataCenter.Shift_Data.CurrentShiftType = (Dragon_Center.Controls.TuneMgr.SetFunction.Shift.ShiftType)ShiftMode;
                return;
            }
            else
            {
                setReg("ShiftMode", ShiftMode.ToString());
                setReg("CurrentShiftType", ((int)DataCenter.Shift_Data.CurrentShiftType).ToString());

                if (ShiftMode != (int)DataCenter.Shift_Data.CurrentShiftType)
                {
                    DataCenter.Shift_Data.CurrentShiftType = (Dragon_Center.Controls.TuneMgr.SetFunction.Shift.ShiftType)ShiftMode;
                }
            }
        }

        /// <summary>
        /// Each case sets a shift type, a fan mode and the target limits. Modes 1 and 4 use the
        /// registry Fan value; modes 2 and 3 force fan mode 1. Cases 1 to 4, and any unmatched
        /// value, reach the limit write at the end. Case 5 returns early, either through a
        /// recursive call or its own direct writes.
        /// </summary>
        public static void SetScenario_Value(int Mode, bool isResume = false)
        {
                Log("SetScenario_Value :" + Mode);
            switch (Mode)
            {
                case 1:
                    SetShift(0,isResume);
                    int FanValue_Performence = 1;
                    int.TryParse(getReg("Fan"),out FanValue_Performence);
                    setFan(FanValue_Performence);
                    SetPerformancePower();

                    break;
                case 2:
                    SetShift(2, isResume);
                    setFan(1);
                    SetBalancedPower();
                    break;
                case 3:
                    SetShift(3, isResume);
                    setFan(1);
                    SetSuperBatteryPower();
                    break;
                case 4:
                    if (ModelName == "1T91")
                    {
                        SetShift(6, isResume);
                    }
                    else
                    {
                        SetShift(0, isResume);
                    }
                    int FanValue_Manual = 1;
                    int.TryParse(getReg("Fan"), out FanValue_Manual);
                    setFan(FanValue_Manual);
                    SetManualPower();
                    break;
                case 5:
                    // AIModeM values 0 and 5 become 2, so the recursive calls below always receive
                    // a different mode and cannot loop back into case 5.
                    int ScearioIndexTemp = 5;
                    int.TryParse(getAiReg("AIModeM"),out ScearioIndexTemp);
                    if(ScearioIndexTemp == 5 || ScearioIndexTemp == 0)
                    {
                        ScearioIndexTemp = 2;
                    }
                    if (ModelName == "1T8K")
                    {
                        // On 1T8K, AI mode 7 maps to super battery. Mode 8 gets dedicated limits
                        // of 35/50/60, which equal the clamps in setPowerLimit_AMD, and turns
                        // STAMP on, which in turn sets Should_RestAMDSTAMP.
                        if(ScearioIndexTemp == 7)
                        {
                            ScearioIndexTemp = 3;
                        }

                        if (ScearioIndexTemp != 8)
                        {
                            SetScenario_Value(ScearioIndexTemp, isResume);
                        }
                        else
                        {
                            Log("1T8K  AiMode 8");
                            SetShift(0, isResume);
                            int FanValue_1T8K = 1;
                            int.TryParse(getReg("Fan"), out FanValue_1T8K);
                            setFan(FanValue_1T8K);
                            m_SPL = 35;
                            m_SPPT = 50;
                            m_FPPT = 60;
                            setPowerLimit_AMD(m_SPL, m_SPPT, m_FPPT);
                            setPowerLimit_AMDSTAMP(true);
                        }
                        return;
                    }
                    else  if (ModelName == "1T42" || ModelName == "1T52")
                    {
                        // 1T42 and 1T52 write fixed limits directly for AI modes 2 (17/37) and 7
                        // (12/37), always uncapped. Any other AI mode goes through the matching
                        // scenario.
                        if(ScearioIndexTemp == 2)
                        {
                            SetShift(2, isResume);
                            setFan(1);
                            PL_1 = 17;
                            PL_2 = 37;
                            setPowerLimit(PL_1, PL_2);
                            Log("PL_1=" + PL_1);
                            Log("PL_2=" + PL_2);
                            SetFPS_Unlimit();
                            return;
                        }
                        else if (ScearioIndexTemp == 7)
                        {
                            SetShift(2, isResume);
                            setFan(1);
                            PL_1 = 12;
                            PL_2 = 37;
                            setPowerLimit(PL_1, PL_2);
                            SetFPS_Unlimit();
                            return;
                        }
                        else
                        {
                            SetScenario_Value(ScearioIndexTemp, isResume);
                        }
                    }
                    else
                    {
                        SetScenario_Value(ScearioIndexTemp, isResume);
                    }
                    return;
            }
            // STAMP is switched back off only after a previous AI mode 8 turned it on, which is
            // what Should_RestAMDSTAMP records.
            if (ModelName == "1T8K")
            {
                setPowerLimit_AMD(m_SPL, m_SPPT, m_FPPT);
                if (Should_RestAMDSTAMP)
                {
                    setPowerLimit_AMDSTAMP(false);
                }

            }
            else
            {
                setPowerLimit(PL_1, PL_2);
            }

        }




        /// <summary>
        /// PL1 goes to offset 80 as a single byte, so values above 255 wrap (300 becomes 44). The
        /// gate is the same version test that initFunction uses to set isNew_EC. On the old EC
        /// nothing is written and PL_1_Current stays as it was.
        /// </summary>
        static void setPowerLimit_PL1(int PLValue)
        {
            if (NativeNamedPipeClient.WMI2.WmiMajorVersion > 1)
            {
                byte var_value = (byte)PLValue;
                NativeNamedPipeClient.WMI2.Set_Data(80, new byte[1] { var_value });
                PL_1_Current = PLValue;
            }
        }

        /// <summary>
        /// PL2 goes to offset 81 as one byte. PL_2_Current changes only on the new EC path.
        /// </summary>
        static void setPowerLimit_PL2(int PLValue)
        {
            if (DataCenter.isNew_EC)
            {
                byte var_value = (byte)PLValue;
                NativeNamedPipeClient.WMI2.Set_Data(81, new byte[1] { var_value });
                PL_2_Current = PLValue;
            }
        }


        /// <summary>
        /// The 1T8K limits share offsets with the PL writers: SPL uses 80 like PL1, SPPT uses 81
        /// like PL2, and FPPT uses 82. Only one of the two sets is used for a given model.
        /// </summary>
        static void setPowerLimit_SPL(int PLValue)
        {
            if (DataCenter.isNew_EC)
            {
                byte var_value = (byte)PLValue;
                NativeNamedPipeClient.WMI2.Set_Data(80, new byte[1] { var_value });
                SPL_Current = PLValue;
            }
        }

        static void setPowerLimit_SPPT(int PLValue)
        {
            if (DataCenter.isNew_EC)
            {
                byte var_value = (byte)PLValue;
                NativeNamedPipeClient.WMI2.Set_Data(81, new byte[1] { var_value });
                SPPT_Current = PLValue;
            }
        }
        static void setPowerLimit_FPPT(int PLValue)
        {
            if (DataCenter.isNew_EC)
            {
                byte var_value = (byte)PLValue;
                NativeNamedPipeClient.WMI2.Set_Data(82, new byte[1] { var_value });
                FPPT_Current = PLValue;
            }
        }

        /// <summary>
        /// Reads offset 197 and acts only when bit 7 is set. Off sets bit 0 and on sets bit 1. Bits
        /// are only ever set, never cleared here, and the write preserves the rest of the byte.
        /// </summary>
        static void setPowerLimit_AMDSTAMP(bool Is_On)
        {
            if (DataCenter.isNew_EC && IsSupportAMDSTAMP)
            {
                bool success;
                byte[] b = NativeNamedPipeClient.WMI2.Get_Data(197, out success);
                if (success)
                {
                    if (b[0].GetBit(7))
                    {
                        if(!Is_On)
                        {
                            b[0] = b[0].SetBit(0, true);
                            Should_RestAMDSTAMP = false;
                        }
                        else
                        {
                            b[0] = b[0].SetBit(1, true);
                            Should_RestAMDSTAMP = true;
                        }
                        NativeNamedPipeClient.WMI2.Set_Data(197, b);
                    }
                }
            }
        }

        /// <summary>
        /// A failed read, or the old EC, leaves IsSupportAMDSTAMP false, which disables
        /// setPowerLimit_AMDSTAMP.
        /// </summary>
        static void setPowerLimit_CheckIsSupportAMDSTAMP()
        {
            if (DataCenter.isNew_EC)
            {
                bool success;
                byte[] b = NativeNamedPipeClient.WMI2.Get_Data(197, out success);
                if (success)
                {
                    if (b[0].GetBit(7))
                    {
                        IsSupportAMDSTAMP = true;
                    }
                    else
                    {
                        IsSupportAMDSTAMP = false;
                    }
                }
            }
        }

        /// <summary>
        /// This is the debounced manual apply. On 1T42 and 1T52 the AC value ManualPL1AC decides,
        /// whatever the power source, whether shift 0 and the registry fan mode are applied.
        /// SetManualPower then recomputes the limits for the current power source, and the result
        /// is written.
        /// </summary>
        public static void setPowerLimit_DCAC()
        {
            Log("setPowerLimit_DCAC");
            if (ModelName == "1T42" || ModelName == "1T52")
            {
                int.TryParse(getReg("ManualPL1AC"), out PL_1);
                int.TryParse(getReg("ManualPL2AC"), out PL_2);
                if (PL_1 != 8)
                {
                    SetShift(0);
                    int FanValue = 1;
                    int.TryParse(getReg("Fan"), out FanValue);
                    setFan(FanValue);
                }
            }

            SetManualPower();

            if (ModelName == "1T8K")
            {
                setPowerLimit_AMD(m_SPL, m_SPPT, m_FPPT);
                Log("m_SPL = " + m_SPL);
                Log("m_SPPT = " + m_SPPT);
                Log("m_FPPT = " + m_FPPT);
                if (Should_RestAMDSTAMP)
                {
                    setPowerLimit_AMDSTAMP(false);
                }

            }
            else
            {
                setPowerLimit(PL_1, PL_2);
            }

        }



        /// <summary>
        /// When PL1 changes, it is first dropped to LimitValue_PowerLow, then PL2 is written capped
        /// at the ceiling, then the final PL1 is written. Example on 1T42 going from 12/37 to
        /// 30/37: PL1 is written 8 and then 30, and PL2 is untouched. A PL2 request above the
        /// ceiling is sent again every time, because the stored value is the clamped one.
        /// </summary>
        static void setPowerLimit(int PL1, int PL2)
        {
            if (PL2 != PL_2_Current || PL1 != PL_1_Current)
            {
                if (PL1 != PL_1_Current)
                {
                    setPowerLimit_PL1(LimitValue_PowerLow);
                }

                if (PL2 != PL_2_Current)
                {
                    if (PL2 > LimitValue_PowerHeigh)
                    {
                        PL2 = LimitValue_PowerHeigh;
                    }
                    setPowerLimit_PL2(PL2);
                }
                if (PL1 != PL_1_Current)
                {
                    setPowerLimit_PL1(PL1);
                }
            }
        }

        /// <summary>
        /// Changed values are first dropped to SPL 7 and SPPT 9. Then FPPT (capped at 60), SPPT
        /// (capped at 50) and SPL (capped at 35) are written. Example, going from 28/45/55 to
        /// 20/33/43: SPL 7, SPPT 9, FPPT 43, SPPT 33, SPL 20. The log shows the clamped values.
        /// </summary>
        static void setPowerLimit_AMD(int SPL, int SPPT, int FPPT)
        {
            if (SPL != SPL_Current || SPPT != SPPT_Current || FPPT != FPPT_Current)
            {
                if (SPL != SPL_Current)
                {
                    setPowerLimit_SPL(7);
                }
                if (SPPT != SPPT_Current)
                {
                    setPowerLimit_SPPT(9);
                }
                if (FPPT != FPPT_Current)
                {
                    if (FPPT > 60)
                    {
                        FPPT = 60;
                    }
                    setPowerLimit_FPPT(FPPT);
                }
                if (SPPT != SPPT_Current)
                {
                    if (SPPT > 50)
                    {
                        SPPT = 50;
                    }
                    setPowerLimit_SPPT(SPPT);
                }

                if (SPL != SPL_Current)
                {
                    if (SPL > 35)
                    {
                        SPL = 35;
                    }
                    setPowerLimit_SPL(SPL);
                }
                Log(String.Format("SPL={0}, SPPT={1}, FPPT={2}", SPL, SPPT, FPPT));
            }
        }

        public static void setFPS(int fpsMode)
        {
            switch (fpsMode)
            {
                case 0:     // 無限制
                    break;
                case 1:     // 30FPS
                    break;
                case 2:     // 待機
                    break;
                case 3:     // 關閉
                    break;
            }
        }

        /// <summary>
        /// A repeat of the current mode is skipped unless ComandSet is true. Mode 1 clears boost,
        /// loads the Default_Fan curve and then calls Auto_Fan, which must run after the curve
        /// because Adv_Fan sets the manual-fan bit that Auto_Fan clears. Mode 2 only sets boost.
        /// Mode 3 loads High_Fan with boost off.
        /// </summary>
        public static void setFan(int fanMode, bool ComandSet = false)
        {
            if (!ComandSet && CurrentFanMode == fanMode)
            {
                return;
            }

            CurrentFanMode = fanMode;

            Log(String.Format("fanMode={0}", fanMode));

            switch (fanMode)
            {
                case 1:     // Auto
                    
                    string fanValue = getReg("Default_Fan");
                    IsCoolerBoost = false;
                    fan_UserOrDefault(1);
                    Auto_Fan();
                    break;
                case 2:     // Cooler Boost
                    IsCoolerBoost = true;
                    break;
                case 3:     // Advanced

                    string fanValue2 = getReg("High_Fan");
                    fan_UserOrDefault(3);
                    IsCoolerBoost = false;
                    break;
                default:
                    return;
            }
        }
        private static void fan_UserOrDefault(string fanValue)
        {
            const int CPU_Fan1 = 0, CPU_Fan2 = 1, CPU_Fan3 = 2, CPU_Fan4 = 3, CPU_Fan5 = 4, CPU_Fan6 = 5;
            const int GPU_Fan1 = 6, GPU_Fan2 = 7, GPU_Fan3 = 8, GPU_Fan4 = 9, GPU_Fan5 = 10, GPU_Fan6 = 11;

            string[] b = fanValue.Split(';');

            if (b.Count() > 8)
            {
                Adv_Fan(true, int.Parse(b[CPU_Fan1]), int.Parse(b[CPU_Fan2]), int.Parse(b[CPU_Fan3]), int.Parse(b[CPU_Fan4]), int.Parse(b[CPU_Fan5]), int.Parse(b[CPU_Fan6]));
                Adv_Fan(false, int.Parse(b[GPU_Fan1]), int.Parse(b[GPU_Fan2]), int.Parse(b[GPU_Fan3]), int.Parse(b[GPU_Fan4]), int.Parse(b[GPU_Fan5]), int.Parse(b[GPU_Fan6]));
            } 
            else
            {
                Check_Fan(true);
            }
        }

        /// <summary>
        /// Needs twelve values: six CPU, then six GPU. Strings written by Check_Fan end with ';',
        /// so a new-EC curve splits into thirteen parts with an empty last one. An empty or short
        /// value (eight parts or fewer) recaptures the curves with Check_Fan(true) instead.
        /// int.Parse throws if any of the twelve fields is not numeric.
        /// </summary>
        private static void fan_UserOrDefault(int fanMode = 1)
        {
            const int CPU_Fan1 = 0, CPU_Fan2 = 1, CPU_Fan3 = 2, CPU_Fan4 = 3, CPU_Fan5 = 4, CPU_Fan6 = 5;
            const int GPU_Fan1 = 6, GPU_Fan2 = 7, GPU_Fan3 = 8, GPU_Fan4 = 9, GPU_Fan5 = 10, GPU_Fan6 = 11;

            string[] fan;
            switch (fanMode)
            {
                case 1:
                    fan = getReg("Default_Fan").Split(';');
                    break;
                case 3:
                    fan = getReg("High_Fan").Split(';');
                    break;
                default:
                    fan = getReg("Default_Fan").Split(';');
                    break;
            }

            if (fan.Count() > 8)
            {
                Adv_Fan(true, int.Parse(fan[CPU_Fan1]), int.Parse(fan[CPU_Fan2]), int.Parse(fan[CPU_Fan3]), int.Parse(fan[CPU_Fan4]), int.Parse(fan[CPU_Fan5]), int.Parse(fan[CPU_Fan6]));
                Adv_Fan(false, int.Parse(fan[GPU_Fan1]), int.Parse(fan[GPU_Fan2]), int.Parse(fan[GPU_Fan3]), int.Parse(fan[GPU_Fan4]), int.Parse(fan[GPU_Fan5]), int.Parse(fan[GPU_Fan6]));
            }
            else
            {
                Check_Fan(true);
            }
        }
        /// <summary>
        /// New EC: clears bit 7 of offset 212 and writes the byte back. Old EC: masks the System
        /// value of the tenth WMI system object (index 9) with 0x3F, which clears bits 6 and 7.
        /// Old-EC exceptions are swallowed.
        /// </summary>
        public static void Auto_Fan()
        {
            if (DataCenter.isNew_EC)
            {
                bool v_bool = false;
                byte[] var_value = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Data(212, out v_bool);
                if (v_bool)
                {
                    var_value[0] = var_value[0].SetBit(7, false);
                }
                v_bool = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Set_Data(212, var_value);
            }
            else
            {
                int imagineInt = 0;
                try
                {
                    ManagementObjectSearcher FindNode = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_System");
                    ManagementObjectCollection PowerProfile = FindNode.Get();
                    foreach (ManagementObject Settings in PowerProfile)
                    {
                        if (imagineInt == 9)
                        {
                            int value;
                            int.TryParse(Settings["System"].ToString(), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value);
                            value &= 0b00111111;
                            Settings.SetPropertyValue("System", value);
                            Settings.Put();
                            break;
                        }
                        else
                        {
                            imagineInt++;
                            continue;
                        }
                    }
                }
                catch (Exception) { }
            }

        }

        /// <summary>
        /// New EC: fan table 1 is the CPU and 2 is the GPU. Bytes 1 to 6 are replaced and byte 0 is
        /// kept. Afterwards the Get_AP(1) byte is written to offset 212 with bit 7 set. Old EC:
        /// rows 11 to 16 of the CPU or VGA WMI class receive the six values, and then bit 7 is set
        /// in row 9 of the system class.
        /// </summary>
        private static void Adv_Fan(bool isCPU, int value0, int value1, int value2, int value3, int value4, int value5)
        {
            if (DataCenter.isNew_EC)
            {
                byte index = 1;
                if (!isCPU)
                {
                    index = 2;
                }

                bool success = false;
                byte[] dataBytes = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Fan(index, out success);
                if (success)
                {
                    dataBytes[1] = (byte)value0;
                    dataBytes[2] = (byte)value1;
                    dataBytes[3] = (byte)value2;
                    dataBytes[4] = (byte)value3;
                    dataBytes[5] = (byte)value4;
                    dataBytes[6] = (byte)value5;
                }
                else
                {
                    Console.WriteLine(($"Failed to read data by Get_Fan({index}) method. "));
                }
                NamedPipeClientLib.NativeNamedPipeClient.WMI2.Set_Fan(index, dataBytes);

                success = false;
                // A failed Get_AP read or Set_Data write is logged and returns without any further
                // change.
                byte[] v_bytes = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_AP(1, out success);
                byte data212 = 0x00;
                if (success)
                {
                    data212 = v_bytes[0];
                    data212 = data212.SetBit(7, true);

                    success = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Set_Data(212, new byte[1] { data212 });
                    if (!success)
                    {
                        Log(String.Format("Failed to write data {0} into EC address 0xD4. ", data212));
                        return;
                    }
                }
                else
                {
                    Log(String.Format("Failed to Get_AP(0x01) into EC address 0xD4. "));
                    return;
                }
            }
            else
            {
                int imagineInt = 0;
                ManagementObjectSearcher FindNode;
                string stringName = "CPU";
                if (!isCPU)
                {
                    stringName = "VGA";
                    FindNode = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_VGA");
                }
                else
                {
                    FindNode = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_CPU");
                }
                try
                {
                    ManagementObjectCollection PowerProfile = FindNode.Get();
                    foreach (ManagementObject Settings in PowerProfile)
                    {
                        switch (imagineInt)
                        {
                            case 11:
                                Settings.SetPropertyValue(stringName, value0);
                                Settings.Put();
                                break;
                            case 12:
                                Settings.SetPropertyValue(stringName, value1);
                                Settings.Put();
                                break;
                            case 13:
                                Settings.SetPropertyValue(stringName, value2);
                                Settings.Put();
                                break;
                            case 14:
                                Settings.SetPropertyValue(stringName, value3);
                                Settings.Put();
                                break;
                            case 15:
                                Settings.SetPropertyValue(stringName, value4);
                                Settings.Put();
                                break;
                            case 16:
                                Settings.SetPropertyValue(stringName, value5);
                                Settings.Put();
                                break;
                            default:
                                break;
                        }
                        // Rows are numbered by enumeration order, so the case labels rely on WMI
                        // returning the instances in a stable order.
                        imagineInt++;
                    }
                    imagineInt = 0;
                    ManagementObjectSearcher FindNode2 = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_System");
                    ManagementObjectCollection PowerProfile2 = FindNode2.Get();
                    foreach (ManagementObject Settings in PowerProfile2)
                    {
                        if (imagineInt == 9)
                        {
                            int value;
                            if (!int.TryParse(Settings["System"].ToString(), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value))
                            {
                                break;
                            }
                            value |= 0b10000000;
                            Settings.SetPropertyValue("System", value);
                            Settings.Put();
                            break;
                        }
                        else
                        {
                            imagineInt++;
                            continue;
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Recaptures the default temperature and fan tables only when forced or when the EC
        /// version string differs from the stored ECversion. The new-EC version is bytes 1 to 28 of
        /// Get_EC as UTF-8. The old-EC version is the four words at offset "A0" as hex. ECversion
        /// is stored even when the capture was empty, so the next start does not recheck unless
        /// forced.
        /// </summary>
        internal static void Check_Fan (bool isReCheck = false)
        {
            string isSupportEC = "";
            if (DataCenter.isNew_EC)
            {
                bool v_bool = false;
                byte[] utf8 = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_EC(out v_bool);
                isSupportEC = System.Text.Encoding.UTF8.GetString(utf8, 1, 28);
            }
            else
            {
                isSupportEC = Read_To_Hex_String("A0", 16ul);
            }


            string isECVersion = getReg("ECversion"); 
            if (isReCheck || isECVersion != isSupportEC)            
            {
                int imagineInt = 0;
                string temperature = "";
                string fan = "";
                if (DataCenter.isNew_EC)
                {
                    bool v_bool = false;
                    byte[] v_bytes = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Temperature(1, out v_bool);
                    if (v_bool)
                    {
                        // Temperature bytes 0 and 3 to 7 become six ';'-terminated entries per
                        // sensor set, CPU first and then GPU (from 1984), for twelve in all.
                        temperature = temperature + v_bytes[0].ToString() + ";";
                        temperature = temperature + v_bytes[3].ToString() + ";";
                        temperature = temperature + v_bytes[4].ToString() + ";";
                        temperature = temperature + v_bytes[5].ToString() + ";";
                        temperature = temperature + v_bytes[6].ToString() + ";";
                        temperature = temperature + v_bytes[7].ToString() + ";";
                    }
                    v_bool = false;
                    byte[] var_CPUFan = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Fan(1, out v_bool);
                    if (v_bool)
                    {
                        {
                            if (v_bool)
                            {
                                // Fan bytes 1 to 6 are taken, the same positions that Adv_Fan
                                // later overwrites. The CPU values come first so they land at
                                // indexes 0 to 5 of the stored curve.
                                fan = fan + var_CPUFan[1].ToString() + ";";
                                fan = fan + var_CPUFan[2].ToString() + ";";
                                fan = fan + var_CPUFan[3].ToString() + ";";
                                fan = fan + var_CPUFan[4].ToString() + ";";
                                fan = fan + var_CPUFan[5].ToString() + ";";
                                fan = fan + var_CPUFan[6].ToString() + ";";
                            }
                        }
                    }
                }
                else
                {
                    ManagementObjectSearcher FindNode = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_CPU");
                    imagineInt = 0;
                    foreach (ManagementObject Settings in FindNode.Get())
                    {
                        switch (imagineInt)
                        {
                            // CPU
                            case 4:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 5:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 6:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 7:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 8:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 9:
                                temperature = temperature + Settings["CPU"].ToString() + ";";
                                break;
                            case 11:
                                // Row 11 starts the fan string with "=" rather than appending to
                                // it. The VGA rows 9 and 16 further down append without a trailing
                                // ';', so old-EC strings split into exactly twelve parts.
                                fan = Settings["CPU"].ToString() + ";";
                                break;
                            case 12:
                                fan = fan + Settings["CPU"].ToString() + ";";
                                break;
                            case 13:
                                fan = fan + Settings["CPU"].ToString() + ";";
                                break;
                            case 14:
                                fan = fan + Settings["CPU"].ToString() + ";";
                                break;
                            case 15:
                                fan = fan + Settings["CPU"].ToString() + ";";
                                break;
                            case 16:
                                fan = fan + Settings["CPU"].ToString() + ";";
                                break;
                            default:
                                break;
                        }
                        imagineInt++;
                    }
                }
                if (DataCenter.isNew_EC)
                {
                    bool v_bool = false;
                    byte[] v_bytes = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Temperature(2, out v_bool);
                    if (v_bool)
                    {
                        temperature = temperature + v_bytes[0].ToString() + ";";
                        temperature = temperature + v_bytes[3].ToString() + ";";
                        temperature = temperature + v_bytes[4].ToString() + ";";
                        temperature = temperature + v_bytes[5].ToString() + ";";
                        temperature = temperature + v_bytes[6].ToString() + ";";
                        temperature = temperature + v_bytes[7].ToString() + ";";
                    }

                    v_bool = false;
                    byte[] var_GPUFan = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Fan(2, out v_bool);
                    if (v_bool)
                    {
                        {
                            if (v_bool)
                            {
                                fan = fan + var_GPUFan[1].ToString() + ";";
                                fan = fan + var_GPUFan[2].ToString() + ";";
                                fan = fan + var_GPUFan[3].ToString() + ";";
                                fan = fan + var_GPUFan[4].ToString() + ";";
                                fan = fan + var_GPUFan[5].ToString() + ";";
                                fan = fan + var_GPUFan[6].ToString() + ";";
                            }
                        }

                    }
                }
                else
                {
                    ManagementObjectSearcher FindNode = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSI_VGA");
                    imagineInt = 0;
                    foreach (ManagementObject Settings in FindNode.Get())
                    {
                        switch (imagineInt)
                        {
                            // GPU
                            case 4:
                                temperature = temperature + Settings["VGA"].ToString() + ";";
                                break;
                            case 5:
                                temperature = temperature + Settings["VGA"].ToString() + ";";
                                break;
                            case 6:
                                temperature = temperature + Settings["VGA"].ToString() + ";";
                                break;
                            case 7:
                                temperature = temperature + Settings["VGA"].ToString() + ";";
                                break;
                            case 8:
                                temperature = temperature + Settings["VGA"].ToString() + ";";
                                break;
                            case 9:
                                temperature += Settings["VGA"].ToString();
                                break;
                            case 11:
                                fan = fan + Settings["VGA"].ToString() + ";";
                                break;
                            case 12:
                                fan = fan + Settings["VGA"].ToString() + ";";
                                break;
                            case 13:
                                fan = fan + Settings["VGA"].ToString() + ";";
                                break;
                            case 14:
                                fan = fan + Settings["VGA"].ToString() + ";";
                                break;
                            case 15:
                                fan = fan + Settings["VGA"].ToString() + ";";
                                break;
                            case 16:
                                fan += Settings["VGA"].ToString();
                                break;
                            default:
                                break;
                        }
                        imagineInt++;
                    }
                }

                // If either string is empty, an error flag is written, the method waits 2 s and
                // recurses once with a forced recheck; isReCheckFan stops any further retries.
                // Otherwise the captured fan curve is stored as both Default_Fan and High_Fan.
                if (String.IsNullOrWhiteSpace(temperature) || String.IsNullOrWhiteSpace(fan))
                {
                    if(!isReCheckFan)
                    {
                        isReCheckFan = true;
                        setReg("error", "FAN");
                        SpinWait.SpinUntil(() => false, 2000);
                        Check_Fan(true);
                    }
                }
                else
                {
                    setReg("Default_Temp", temperature);
                    setReg("Default_Fan", fan);
                    setReg("High_Fan", fan);
                }

                setReg("ECversion", isSupportEC);
            }
        }

        /// <summary>
        /// Replaces only the least significant byte of the 32-bit EC word at the offset. Example:
        /// reading "123456" + "78" with new data "A5" gives "123456A5", which is written as
        /// 0x123456A5. That byte is element [0] of Read_To_Byte_Array. The write is skipped if the
        /// address or the data is not valid hex.
        /// </summary>
        internal static void Write(string ECRAM, string Data)
        {
            string ArriveAddressTemp = BaseAddress + ECRAM;

            ulong ArriveAddress = 0;
            uint Input = 0;
            if (ArriveAddressTemp.Length == 8 &&
                ulong.TryParse(ArriveAddressTemp, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out ArriveAddress) &&
                uint.TryParse(Data, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out Input))
            {
                string CurrentHexData = Read_To_Hex_String(ECRAM, 4ul);
                CurrentHexData = CurrentHexData.Remove(6);
                Data = Data.PadLeft(2, '0');
                CurrentHexData += Data;
                Write64(ArriveAddress, 4ul, CurrentHexData);
            }
        }

        /// <summary>
        /// Expects one space-separated hex word per 4 bytes of length. If the count does not match,
        /// nothing is written. Word i goes to address + 4·i.
        /// </summary>
        private static void Write64(ulong address, ulong length, string valueToWrite)
        {
            ulong arriveAddress = address;

            ulong InterValAddress = 0x4;
            ulong ReadLength = length;

            string[] newValueArray = valueToWrite.Split(' ');

            if (newValueArray.Length == (int)(ReadLength / 4))
            {
                for (ulong i = 0; i < ReadLength / 4; i++)
                {
                    uint newValue;
                    ulong modefiedAddress = arriveAddress + (InterValAddress * i);
                    newValue = uint.Parse(newValueArray[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    Service_WriteMemory(modefiedAddress, newValue);
                }
            }
        }

        /// <summary>
        /// Writes go through the named-pipe service under DataCenter.RegString, while getReg reads
        /// DataCenter.RegStging_Get directly; the two paths must name the same key for a value to
        /// round-trip.
        /// </summary>
        private static void setReg(string Key, string Value)
        {
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LocalMachine, DataCenter.RegString, Key, Value);
        }
        private static void setLightBrigReg(string Key, string Value)
        {
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LocalMachine, DataCenter.RegStringLightingBrightness, Key, Value);
        }
        /// <summary>
        /// Registry.GetValue returns null when the key is missing, and the resulting ToString
        /// exception is caught, so callers always get a string: "" for a missing key or value.
        /// </summary>
        public static string getReg(string Key)
        {
            string outValue = "";
            try
            {
                outValue = Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch { }
            return outValue;
        }

        public static string getAiReg(string Key)
        {
            string outValue = "";
            try
            {
                outValue = Microsoft.Win32.Registry.GetValue(DataCenter.RegStgingAI_Get,Key,"").ToString();
            }
            catch { }
            return outValue;
        }

        /// <summary>
        /// Reads length/4 words, at +0, +4, +8 and so on. For example, length 16 gives four reads
        /// and up to 32 hex digits. A zero word makes Service_ReadMemory_To_HexString return null,
        /// which adds nothing to the string, so the result can be shorter. An empty result or a bad
        /// address gives "00000000".
        /// </summary>
        internal static string Read_To_Hex_String(string ECRAM, ulong length)
        {
            string ArriveAddressTemp = BaseAddress + ECRAM;
            ulong ArriveAddress = 0;
            if (ArriveAddressTemp.Length == 8 &&
                ulong.TryParse(ArriveAddressTemp, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out ArriveAddress))
            {
                string Hex_String = "";
                ulong InterValAddress = 0x4;
                ulong ReadLength = length;
                ulong modefiedAddress = 0;

                for (ulong i = 0; i < ReadLength / 4; i++)
                {
                    modefiedAddress = ArriveAddress + (InterValAddress * i);
                    Hex_String += Service_ReadMemory_To_HexString(modefiedAddress);
                }
                if (String.IsNullOrWhiteSpace(Hex_String))
                    return "00000000";
                return Hex_String;
            }
            return "00000000";
        }

        /// <summary>
        /// Makes one attempt plus up to three retries 1 s apart, so a failing write blocks for
        /// about 3 s. Exceptions are swallowed.
        /// </summary>
        private static void Service_WriteMemory(ulong EcRamAddress, uint value)
        {
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            try
            {
                bool checkStatus = NativeNamedPipeClient.WriteMemory(EcRamAddress, value);

                int retryCount = 0;
                while (!checkStatus && retryCount++ < 3)
                {
                    System.Threading.Thread.Sleep(1000);
                    checkStatus = NativeNamedPipeClient.WriteMemory(EcRamAddress, value);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The offset must form an 8-digit hex address that fits a uint. The four bytes come from
        /// BitConverter in machine byte order, so on little-endian Windows, [0] is the low byte of
        /// the word.
        /// </summary>
        internal static byte[] Read_To_Byte_Array(string ECRAM)
        {
            string ArriveAddressTemp = BaseAddress + ECRAM;
            uint ArriveAddress = 0;
            if (ArriveAddressTemp.Length == 8 &&
                uint.TryParse(ArriveAddressTemp, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out ArriveAddress))
            {
                return Service_ReadMemory_To_Byte_Array(ArriveAddress);
            }
            return null;
        }
        /// <summary>
        /// A zero read counts as a failure and is retried once after 200 ms. A second zero returns
        /// null, so a word that really is 0 reads as null, and callers substitute new byte[4].
        /// </summary>
        private static byte[] Service_ReadMemory_To_Byte_Array(ulong EcRamAddress)
        {
            uint result = Service_ReadMemory_To_UINT32(EcRamAddress);
            if (result == 0)
            {
                SpinWait.SpinUntil(() => false, 200);
                result = Service_ReadMemory_To_UINT32(EcRamAddress);
                if (result == 0)
                {
                    return null;
                }
                return BitConverter.GetBytes(result);
            }
            return BitConverter.GetBytes(result);
        }

        /// <summary>
        /// Zero gives null. Other values become 8 uppercase hex digits: for example, 0x1A becomes
        /// "0000001A".
        /// </summary>
        private static string Service_ReadMemory_To_HexString(ulong EcRamAddress)
        {
            uint result = Service_ReadMemory_To_UINT32(EcRamAddress);
            if (result == 0)
            {
                return null;
            }
            return result.ToString("X").PadLeft(8, '0');
        }

        /// <summary>
        /// Retries up to three times, 1 s apart, while the service reports failure, and returns the
        /// last result even if status is still false. An exception returns 0, which the callers
        /// above treat as a failed read.
        /// </summary>
        private static uint Service_ReadMemory_To_UINT32(ulong EcRamAddress)
        {
            int retryCount = 3;
            uint result = 0;
            try
            {
                bool status = false;
                NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                result = NativeNamedPipeClient.ReadMemory(EcRamAddress, out status);
                int checkTime = 0;

                while (!status && checkTime++ < retryCount)
                {
                    System.Threading.Thread.Sleep(1000);
                    result = NativeNamedPipeClient.ReadMemory(EcRamAddress, out status);
                }
            }
            catch
            {
                result = 0;
            }
            return result;
        }
    }
}
