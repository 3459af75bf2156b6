/*
 * Manages a "shift mode" byte kept in the embedded controller. It reads the byte, changes its
 * support, activation and mode bits, and writes it back through either a WMI helper on newer
 * controllers or a request string sent over the named pipe "\\.\pipe\simple". Setting
 * CurrentShiftType triggers the write, either at once or after a 2-second restart of a shared
 * one-shot timer when IsS3 is set. The write is suppressed until InitiateShiftMode clears the
 * initializing flag, and while m_bIsResuming is true. The class also tracks AC/DC state, records a
 * label for the current mode in the registry and reads the active power scheme GUID from powercfg.
 */
using Microsoft.Win32;
using NamedPipeClientLib;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dragon_Center.Controls.TuneMgr.SetFunction
{
    /// <summary>
    /// Holds the controller-side shift-mode state for one device. The Timer it uses is static, so
    /// every instance shares it.
    /// </summary>
    public class Shift
    {
        /// <summary>
        /// The numeric values are used directly only by
        /// BuildShiftModeValueAccordingToCurrentSettings: SportMode 0, ComfortMode 1, GreenMode 2,
        /// ECO 3, User 4, Manual 6 and None -1. CalculateNewShiftModeValueInEC uses its own table.
        /// </summary>
        public enum ShiftType
        {
            SportMode,
            ComfortMode,
            GreenMode,
            ECO,
            User,

            Manual = 6,
            None = -1
        };

        /// <summary>
        /// Selects which bit edit CalculateNewShiftModeValueInEC applies.
        /// </summary>
        public enum ShiftModeCalcType
        {
            Active,
            Deactive,
            ChangeToCurrentShiftType
        };

        public enum ECOModes
        {
            ECO_GAMMING,
            ECO_MOVIE,
            ECO_PRESENTATION,
            ECO_OFFICE,
            ECO_TURBOBATTERY,
            ECO_DISABLE,
            BALANCED,
            HIGH_PERFORMANCE,
            SAVING
        }

        public int CurrentPowerSceme { get => m_currentPowerSceme; set => m_currentPowerSceme = value; }
        
        /// <summary>
        /// Bit 6 (64) of the controller byte reflects this flag.
        /// </summary>
        public bool IsShiftModeActivated
        {
            get
            {
                return m_bIsShiftModeActivated;
            }
            // Only a change to false touches the hardware: it reads the byte, clears bit 6 while
            // keeping bit 7, writes it back and, when supported, sets CurrentShiftType to None.
            // Setting true only stores the flag.
            set
            {
                m_bIsShiftModeActivated = value;
                if (!m_bIsShiftModeActivated)
                {
                    int data = GetShiftModeValueInEC();
                    data = CalculateNewShiftModeValueInEC(data, ShiftModeCalcType.Deactive);
                    SetShiftModeValueInEC(data);

                    if (IsHavingAbilityToSupportShiftMode)
                        this.CurrentShiftType = ShiftType.None;
                }
            }
        }
        public bool IsHavingAbilityToSupportShiftMode
        {
            get
            {
                return m_bIsHavingAbilityToSupportShiftMode;
            }
            // Mirrors the value into IsSupportShiftMode, which raises PropertyChanged.
            set
            {
                m_bIsHavingAbilityToSupportShiftMode = value;
                if (value)
                    this.IsSupportShiftMode = true;
                else
                    this.IsSupportShiftMode = false;
            }
        }
        public bool IsSupportShiftMode
        {
            get
            {
                return isSupportShiftMode;
            }
            set
            {
                isSupportShiftMode = value;
                this.OnPropertyChanged("IsSupportShiftMode");
            }
        }
        public ShiftType CurrentShiftType
        {
            get
            {
                return m_currentShiftType;
            }
            // While m_bIsInitializing is true the new value is dropped, not stored, so a mode
            // chosen before InitiateShiftMode is lost.
            set
            {
                if (m_bIsInitializing)
                {
                    return;
                }
                m_currentShiftType = value;
                // Restart the timer
                if (isS3)
                {
                    aTimer.Enabled = false;
                    aTimer.Enabled = true;
                }
                else
                {
                    // Otherwise the write runs on the calling thread; on the old-controller path
                    // this includes the pipe delays.
                    aTimer_Elapsed(null, null);
                }



            }
        }
        public bool IsDcMode
        {
            get { return m_bIsDcMode; }
            set { m_bIsDcMode = value; }
        }
        public bool SupportedIntelOverClock
        {
            get { return supportedIntelOverClock; }
            set { supportedIntelOverClock = value; this.OnPropertyChanged("SupportedIntelOverClock"); }
        }
        public bool IsS3
        {
            get { return isS3; }
            set { isS3 = value; }
        }
        public bool IsMeetMode
        {
            get { return isMeetMode; }
            set { isMeetMode = value; }
        }

        private bool _isNewEC;

        /// <summary>
        /// Starts true, which blocks CurrentShiftType and the timer write until InitiateShiftMode
        /// sets it false.
        /// </summary>
        private bool m_bIsInitializing = true;
        /// <summary>
        /// Public flag that makes aTimer_Elapsed skip the controller write while true.
        /// </summary>
        public bool m_bIsResuming = false;
        private int m_currentPowerSceme;
        private bool m_bIsHavingAbilityToSupportShiftMode;
        private bool isSupportShiftMode = true;
        public bool m_bIsShiftModeActivated;
        private bool m_bIsDcMode;
        private ShiftType m_currentShiftType = ShiftType.ComfortMode;
        private bool supportedIntelOverClock;
        private bool isS3;
        private bool isMeetMode;
        private string power_Options_GUID;

        /// <summary>
        /// Process.Start is error-prone when dealing with concurrent processes. We are using CallNamedPipe to workaround it.
        /// https://docs.microsoft.com/en-us/windows/desktop/api/winbase/nf-winbase-callnamedpipea
        /// https://msdn.microsoft.com/zh-tw/library/windows/desktop/aa365144(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CallNamedPipe(
           string lpNamedPipeName,
           IntPtr lpInBuffer,
           uint nInBufferSize,
           IntPtr lpOutBuffer,
           uint nOutBufferSize,
           out uint lpBytesRead,
           uint nTimeOut
        );

        /// <summary>
        /// restart timer to prevet multiple writes when dragging the Slider
        /// </summary>
        private const int __MAX_ERROR_COUNT__ = 6;
        /// <summary>
        /// Static, so constructing a second Shift replaces the timer that earlier instances use.
        /// </summary>
        private static System.Timers.Timer aTimer;

        /// <summary>
        /// isNewEC picks the controller access path for every later read and write.
        /// </summary>
        public Shift(bool isNewEC)
        {

            _isNewEC = isNewEC;
            aTimer = new System.Timers.Timer(2000);
            // Hook up the Elapsed event for the timer.
            aTimer.Elapsed += aTimer_Elapsed;
            // AutoReset false makes each start fire exactly once.
            aTimer.AutoReset = false;
            aTimer.Enabled = false;

            // Initial AC/DC state comes from the current power line status;
            // SystemEvents_PowerModeChanged refreshes it later.
            this.IsDcMode = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;

            Microsoft.Win32.SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// Shared by the timer and the direct call from CurrentShiftType, which passes null
        /// arguments.
        /// </summary>
        private void aTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            aTimer.Enabled = false;

            // No write is made for None, during initialization or while resuming.
            if (this.m_currentShiftType != ShiftType.None && this.m_bIsInitializing == false && m_bIsResuming == false)
            {
                int shiftModeValueInEC = this.GetShiftModeValueInEC();
                shiftModeValueInEC = this.CalculateNewShiftModeValueInEC(shiftModeValueInEC, ShiftModeCalcType.ChangeToCurrentShiftType, this.isS3);
                // isS3 is cleared once used, so the next CurrentShiftType set writes at once
                // unless IsS3 is set again.
                isS3 = false;
                this.SetShiftModeValueInEC(shiftModeValueInEC);
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            this.IsDcMode = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
        }

        /// <summary>
        /// In DC mode the shift type becomes None. On AC it comes from
        /// GetShiftTypeFromConfigSettingInAcMode, which returns SportMode.
        /// </summary>
        private void ChangeShiftTypeAccordingToAcDc()
        {
            if (!this.IsHavingAbilityToSupportShiftMode)
                return;

            if (this.m_bIsDcMode == true)
            {
                this.CurrentShiftType = ShiftType.None;
            }
            else
            {
                this.CurrentShiftType = this.GetShiftTypeFromConfigSettingInAcMode();
            }
        }

        public ShiftType GetShiftTypeFromConfigSettingInAcMode()
        {
            return ShiftType.SportMode;
        }

        /// <summary>
        /// Returns the controller byte. The new-controller path returns -1 when the WMI read fails.
        /// The pipe path falls back to BuildShiftModeValueAccordingToCurrentSettings when the pipe
        /// fails, the reply is not an integer, or an exception occurs.
        /// </summary>
        private int GetShiftModeValueInEC()
        {

            int ret = -1;
            try
            {
                if (_isNewEC)
                {
                    bool ok = false;
                    // Takes the third byte of the Get_AP(0) reply as the shift-mode byte.
                    byte[] value = NativeNamedPipeClient.WMI2.Get_AP(0, out ok);

                    if (ok)
                    {
                        ret = value[2];
                    }
                }
                else
                {
                    // The old path waits 500 ms before the first pipe call, in addition to any
                    // retry waits.
                    int eventId = 7;

                    Thread.Sleep(500);
                    uint numBytesRead = 0;
                    // Query request in the "namespace:Q:class:instance:id" form; the set path uses
                    // ":S:" and appends the value.
                    string cmd = "root\\WMI:Q:MSI_System:System:" + (eventId).ToString();
                    IntPtr lpInBuffer = Marshal.StringToHGlobalAnsi(cmd);
                    // The reply buffer is 360 bytes and is read back as an ANSI string. cmd.Length
                    // + 1 includes the terminating null.
                    IntPtr lpOutBuffer = Marshal.AllocHGlobal(360);
                    bool result = CallNamedPipe(
                            "\\\\.\\pipe\\simple",
                            lpInBuffer,
                            (uint)(cmd.Length + 1),
                            lpOutBuffer,
                            360,
                            out numBytesRead,
                            0);
                    // Up to six more tries, 500 ms apart. With the first wait, a pipe that never
                    // answers costs about 3.5 seconds of sleep.
                    for (int i = 0; !result && i < __MAX_ERROR_COUNT__; i++)
                    {
                        Thread.Sleep(500);
                        result = CallNamedPipe(
                            "\\\\.\\pipe\\simple",
                            lpInBuffer,
                            (uint)(cmd.Length + 1),
                            lpOutBuffer,
                            360,
                            out numBytesRead,
                            0
                            );
                    }
                    if (result == true)
                    {
                        string strResult = Marshal.PtrToStringAnsi(lpOutBuffer);
                        Marshal.FreeHGlobal(lpInBuffer);
                        Marshal.FreeHGlobal(lpOutBuffer);

                        int shiftModeValueInEC = 0;
                        // The text is parsed with invariant culture, so a reply such as "196"
                        // yields 196 and anything non-numeric falls back to the cached settings.
                        if (int.TryParse(strResult, NumberStyles.Integer, CultureInfo.InvariantCulture, out shiftModeValueInEC) == false)
                            return this.BuildShiftModeValueAccordingToCurrentSettings();

                        return shiftModeValueInEC;
                    }
                    else
                    {
                        Marshal.FreeHGlobal(lpInBuffer);
                        Marshal.FreeHGlobal(lpOutBuffer);
                        return this.BuildShiftModeValueAccordingToCurrentSettings();
                    }
                }
                return ret;
            }
            catch
            {
                // Any exception on either path yields the value rebuilt from in-memory state.
                return this.BuildShiftModeValueAccordingToCurrentSettings();
            }
        }

        /// <summary>
        /// Rebuilds the byte from cached fields. Bit 7 comes from the support flag, bit 6 from the
        /// activated flag, and the mode number is added. For example, supported, active and
        /// ComfortMode give 128 | 64 = 192, and 192 + 1 = 193.
        /// </summary>
        private int BuildShiftModeValueAccordingToCurrentSettings()
        {
            var shiftModeValueInEC = 0;
            if (this.IsHavingAbilityToSupportShiftMode)
            {
                shiftModeValueInEC = shiftModeValueInEC | 128;
            }
            else
            {
                shiftModeValueInEC = shiftModeValueInEC & 127;
            }
            if (this.m_bIsShiftModeActivated)
            {
                shiftModeValueInEC = shiftModeValueInEC | 64;
            }
            else
            {
                shiftModeValueInEC = shiftModeValueInEC & 191;
            }
            // The 195 mask keeps bits 7, 6, 1 and 0 before the enum value is added; None adds -1.
            shiftModeValueInEC = shiftModeValueInEC & 195;
            shiftModeValueInEC = shiftModeValueInEC + (int)this.m_currentShiftType;
            return shiftModeValueInEC;
        }

        /// <summary>
        /// Returns 0 regardless of calcType.
        /// </summary>
        private int CalculateNewShiftModeValueInEC(ShiftModeCalcType calcType)
        {
            return 0;
        }

        /// <summary>
        /// Keeps bits 7, 6, 1 and 0 of the input, then forces bits 7 and 6 on. For example, 0x05
        /// becomes 0xC1.
        /// </summary>
        private int CalculateNewShiftModeValueInEC(int ShiftModeValueInEC)
        {
            ShiftModeValueInEC = ShiftModeValueInEC & 195;
            ShiftModeValueInEC = ShiftModeValueInEC | 128;
            ShiftModeValueInEC = ShiftModeValueInEC | 64;
            return ShiftModeValueInEC;


        }

        /// <summary>
        /// Always keeps only bits 7, 6, 1 and 0 first. Active sets bits 7 and 6. Deactive sets bit
        /// 7 and clears bit 6. ChangeToCurrentShiftType sets both, clears bits 1 and 0, then adds a
        /// per-mode code. For example, 0xFF with SportMode gives 0xC3, then 0xC0, then 0xC4 (196).
        /// </summary>
        private int CalculateNewShiftModeValueInEC(int ShiftModeValueInEC, ShiftModeCalcType calcType, bool isS3=false)
        {
            ShiftModeValueInEC = ShiftModeValueInEC & 195;
            switch (calcType)
            {
                case ShiftModeCalcType.Active:
                    ShiftModeValueInEC = ShiftModeValueInEC | 128;
                    ShiftModeValueInEC = ShiftModeValueInEC | 64;
                    break;
                case ShiftModeCalcType.Deactive:
                    ShiftModeValueInEC = ShiftModeValueInEC | 128;
                    ShiftModeValueInEC = ShiftModeValueInEC & (~64);
                    break;
                case ShiftModeCalcType.ChangeToCurrentShiftType:
                    ShiftModeValueInEC = ShiftModeValueInEC | 128;
                    ShiftModeValueInEC = ShiftModeValueInEC | 64;
                    // 252 clears the two low bits, so only the per-mode code added below
                    // determines them.
                    ShiftModeValueInEC = ShiftModeValueInEC & 252;
                    // None adds nothing here, leaving 0xC0.
                    switch (m_currentShiftType)
                    {
                        case ShiftType.SportMode:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x04;
                            break;
                        case ShiftType.ComfortMode:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x00;
                            break;
                        case ShiftType.GreenMode:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x01;
                            break;
                        case ShiftType.ECO:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x02;
                            break;
                        case ShiftType.User:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x03;
                            break;
                        case ShiftType.Manual:
                            ShiftModeValueInEC = ShiftModeValueInEC + 0x06;
                            break;
                    }
                    break;
            }

            

            return ShiftModeValueInEC;
        }

        /// <summary>
        /// Each read starts a hidden cmd.exe, runs "Powercfg -getactivescheme" and scans the
        /// space-separated output. It returns the token after the first one containing "GUID". If
        /// that token does not parse, the empty Guid is returned. If no "GUID" token appears, the
        /// stored field or the empty Guid is returned. The setter does nothing.
        /// </summary>
        public string Power_Options_GUID
        {
            get
            {
                Process cmd = new Process();
                ProcessStartInfo cmd_PSI = new ProcessStartInfo();
                cmd_PSI.FileName = "cmd.exe";
                cmd_PSI.RedirectStandardInput = true;
                cmd_PSI.RedirectStandardOutput = true;
                cmd_PSI.UseShellExecute = false;
                cmd_PSI.WindowStyle = ProcessWindowStyle.Hidden;
                cmd_PSI.CreateNoWindow = true;
                cmd.StartInfo = cmd_PSI;
                cmd.Start();
                // Disposing the writer closes cmd's standard input, which lets cmd exit so
                // ReadToEnd below can finish.
                using (StreamWriter write = cmd.StandardInput)
                {
                    if (write.BaseStream.CanWrite)
                    {
                        write.WriteLine("Powercfg -getactivescheme");
                    }
                }

                string[] data = cmd.StandardOutput.ReadToEnd().Split(' ');
                bool isGetGUID = false;

                foreach (var p in data)
                {

                    if (isGetGUID)
                    {
                        Guid GUIDResult = new Guid();

                        Guid.TryParse(p, out GUIDResult);
                        return GUIDResult.ToString();
                    }
                    if (p.Contains("GUID"))
                        isGetGUID = true;
                }

                return this.power_Options_GUID ?? Guid.Empty.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Writes the low 8 bits: the new-controller path casts to byte for WMI id 210, and the old
        /// path sends the value as text over the pipe. Any exception is caught and ignored, so
        /// callers get no signal of failure.
        /// </summary>
        private void SetShiftModeValueInEC(int ShiftModeValueInEC)
        {
            int value = ShiftModeValueInEC;
            try
            {
                if (_isNewEC)
                {
                    NativeNamedPipeClient.WMI2.Set_Data(210, new byte[] { (byte)value });
                }
                else
                {
                    int id = 7;
                    string classname = "System";
                    uint numBytesRead = 0;
                    // For example, a value of 196 produces the request
                    // "root\WMI:S:MSI_System:System:7:196".
                    string cmd = "root\\WMI:S:MSI_" + classname + ":" + classname + ":" + (id).ToString() + ":" + value.ToString(); ;

                    IntPtr lpInBuffer = Marshal.StringToHGlobalAnsi(cmd);
                    IntPtr lpOutBuffer = Marshal.AllocHGlobal(360);

                    bool result = CallNamedPipe(
                            "\\\\.\\pipe\\simple",
                            lpInBuffer,
                            (uint)(cmd.Length + 1),
                            lpOutBuffer,
                            360,
                            out numBytesRead,
                            0);
                    // The set path retries up to twelve more times at 500 ms, which is longer than
                    // the six retries on the read path.
                    for (int i = 0; !result && i < 12; i++)
                    {
                        Thread.Sleep(500);
                        result = CallNamedPipe(
                            "\\\\.\\pipe\\simple",
                            lpInBuffer,
                            (uint)(cmd.Length + 1),
                            lpOutBuffer,
                            360,
                            out numBytesRead,
                            0
                            );
                    }

                    Marshal.FreeHGlobal(lpInBuffer);
                    Marshal.FreeHGlobal(lpOutBuffer);
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Cycles Sport to Comfort to Green and back to Sport. From any other type nothing changes
        /// and no write happens.
        /// </summary>
        public void SwitchToNextShift()
        {
            switch (this.m_currentShiftType)
            {
                case ShiftType.SportMode:
                    this.CurrentShiftType = ShiftType.ComfortMode;
                    break;
                case ShiftType.ComfortMode:
                    this.CurrentShiftType = ShiftType.GreenMode;
                    break;
                case ShiftType.GreenMode:
                    this.CurrentShiftType = ShiftType.SportMode;
                    break;
            }
        }
        /// <summary>
        /// Must run before CurrentShiftType has any effect. It sets both support and activation to
        /// true; setting activation to true does not write to the controller.
        /// </summary>
        public void InitiateShiftMode(bool isS3=false)
        {
            int shiftModeValueInEC = this.GetShiftModeValueInEC();

            shiftModeValueInEC = shiftModeValueInEC & 195;
            this.IsHavingAbilityToSupportShiftMode = true;
            this.IsShiftModeActivated = true;
            // Clearing this flag is what unblocks the CurrentShiftType setter and the timer
            // handler.
            this.m_bIsInitializing = false;

            shiftModeValueInEC = this.CalculateNewShiftModeValueInEC(shiftModeValueInEC, ShiftModeCalcType.Active);
            shiftModeValueInEC = this.CalculateNewShiftModeValueInEC(shiftModeValueInEC, ShiftModeCalcType.ChangeToCurrentShiftType, isS3);
            this.m_bIsInitializing = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Copies the delegate to a local first so that a handler removed on another thread between
        /// the check and the call does not cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Writes a text label for the current mode to the "Shift" value under an HKLM software
        /// key. CreateSubKey creates the key if it is missing and needs write access to HKLM.
        /// </summary>
        public void ChangeShiftModeUI()
        {
            // Get Registry
            String softwareKeyString = "SOFTWARE\\Wow6432Node\\Dragon Center";
            RegistryKey softwareKey = Registry.LocalMachine.CreateSubKey(softwareKeyString);

            try
            {
                if (this.m_currentShiftType == ShiftType.None)
                {
                    // Modify key value
                    softwareKey.SetValue("Shift", "None", RegistryValueKind.String);
                }
                else
                {
                    // The labels are offset from the enum names: SportMode writes "TurboMode",
                    // ComfortMode writes "SportMode" and GreenMode writes "ComfortMode". Manual
                    // writes nothing.
                    switch (this.m_currentShiftType)
                    {
                        case ShiftType.SportMode:
                            softwareKey.SetValue("Shift", "TurboMode", RegistryValueKind.String);
                            break;
                        case ShiftType.ComfortMode:
                            softwareKey.SetValue("Shift", "SportMode", RegistryValueKind.String);
                            break;
                        case ShiftType.GreenMode:
                            softwareKey.SetValue("Shift", "ComfortMode", RegistryValueKind.String);
                            break;
                        case ShiftType.ECO:
                            softwareKey.SetValue("Shift", "ECO", RegistryValueKind.String);
                            break;
                        case ShiftType.User:
                            softwareKey.SetValue("Shift", "User", RegistryValueKind.String);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Close key
            softwareKey.Close();
        }
    }
}
