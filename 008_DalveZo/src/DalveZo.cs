/*
 * Runs a topmost, full-screen, transparent overlay window that shows live readings: CPU and GPU
 * usage and clock, CPU and system power draw, fan speed, battery level and the frame rate of the
 * foreground process. The constructor reads screen and locale settings and starts native, counter
 * and helper-process setup on background threads without waiting for them. It also forces the
 * registry display values to a hidden start state and starts WMI watchers so that later edits of
 * those values show, hide or re-lay out the overlay. While the window is visible, two two-second
 * timers refresh private fields shared with the draw handler, which formats, measures and paints
 * them each frame as a block or bar panel. Run creates the window and then blocks on it.
 */
using DalveZo.Properties;
using Newtonsoft.Json.Linq;
using NamedPipeClientLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using GameOverlay.Drawing;
using GameOverlay.Windows;
using Microsoft.Win32;
using Windows.Management.Deployment;

namespace DalveZo
{
    /// <summary>
    /// Owns the overlay window, its brush, font and image dictionaries, the two refresh timers and
    /// every cached reading. Dispose releases the window and the ipf client. The finalizer runs
    /// only if Dispose was not called, and it also calls TerminateADLX.
    /// </summary>
    public class DalveZo : IDisposable
    {
        /// <summary>
        /// Primary screen size in pixels, set by GetVariables on a background thread and again
        /// after display changes. Until GetVariables runs, both stay 0. The draw handler sizes the
        /// window to them and anchors right, middle and bottom panel positions against them.
        /// </summary>
        public static int screenWidth = 0;
        public static int screenHeight = 0;
        /// <summary>
        /// Initial size values that no shown member reads.
        /// </summary>
        public static int osdWidth = 800;
        public static int osdHeight = 600;
        /// <summary>
        /// Ratio of the primary display's current mode width to its screen bounds width, rounded to
        /// two places by GetScaleFactor. It stays 1.00 until computed or when that computation
        /// throws.
        /// </summary>
        public static float scaleFactor = 1.00f;
        /// <summary>
        /// Reading labels. These English defaults are replaced from resources by
        /// GetMultiLanguageString on a background thread, so early frames may use them. Titles are
        /// formed by appending " : ", and drawing removes every ':' from the title, including any
        /// inside a translated label.
        /// </summary>
        public static string sCPUUsageFrequency = "CPU";
        public static string sGPUUsageFrequency = "GPU";
        public static string sCPUPowerConsumption = "CPU PWR";
        public static string sCPUTemperature = "CPU Temp";
        public static string sFPS = "FPS";
        public static string sFanRPM = "Fan RPM";
        public static string sBatteryCapacity = "Battery";
        public static string sSystemPowerConsumption = "TTL PWR";
        /// <summary>
        /// sCalculating stands in the text wherever a reading is not available. sCharging replaces
        /// the system power value on AC power, or when that value is not positive.
        /// </summary>
        public static string sCalculating = "Calculating";
        public static string sCharging = "Charging";
        /// <summary>
        /// Captured once when the type is initialised. Later UI culture changes do not alter the
        /// language picked by GetMultiLanguageString.
        /// </summary>
        public static int iUILCID = CultureInfo.CurrentUICulture.LCID;
        /// <summary>
        /// Readings written by the timer threads and read by the draw handler; -1 means "not read
        /// yet". The format code turns negatives (in GetWindowSize, anything at or below zero) into
        /// sCalculating for most readings, but the CPU usage value is printed as stored.
        /// </summary>
        private int _cpuUsage = -1;
        private int _cpuClockFrequency = -1;
        private int _gpuClockFrequency = -1;
        private int _cpuTemperature = -1;
        private int _gpuTemperature = -1;
        private int _gpuUsage = -1;
        /// <summary>
        /// Power readings in watts. _systemPowerConsumption is rounded to a whole number when it is
        /// computed, and it is refreshed only while running on battery.
        /// </summary>
        private float _cpuPowerConsumption = -1;
        private float _systemPowerConsumption = -1;
        /// <summary>
        /// Fan speed from GetCPUFanRPM: 0 when the read reports failure, -1 when it throws, and
        /// possibly infinity when the two bytes are equal. The draw handler accepts only 0 to
        /// 100000.
        /// </summary>
        private float _cpuFanRPM;
        /// <summary>
        /// Frame counter for FlushMemory; it is reset after reaching five times the window FPS,
        /// which is 50 frames at the FPS of 10 set in the constructor.
        /// </summary>
        private int iFlushMemoryTime;
        /// <summary>
        /// Frame counter for the fan text. The text is rebuilt only on every 30th frame, about
        /// every three seconds at 10 FPS, so the fan value does not flicker.
        /// </summary>
        private int iDrawTimes;
        /// <summary>
        /// Cached fan line, title included. It is empty only before the first frame, which forces a
        /// rebuild on that frame.
        /// </summary>
        private string fanRPM = "";

        /// <summary>
        /// Native entry points from a DLL under the Lib folder, each returning true on success. The
        /// out values are read only after a true result. A missing DLL throws at first call, and
        /// every shown caller catches that.
        /// </summary>
        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_CPU_Initialize();

        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_CPU_Frequency(out int Freqency);

        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_GPU_Initialize();

        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_GPU_Unload();

        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_GPU_Counts(out int Count);

        /// <summary>
        /// GetGPUCurrentClockFrequency asks only for index 0, and only after initialisation
        /// succeeded and gpu_count is positive.
        /// </summary>
        [DllImport(@"Lib\MSIAMDLibraryx64.dll", CharSet = CharSet.Unicode)]
        public static extern bool AMD_GPU_CoreClock(int index, out int clock);

        /// <summary>
        /// FlushMemory passes -1 for both sizes, which asks Windows to remove as many pages as
        /// possible from the process working set.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        /// <summary>
        /// Field order and sizes follow the Win32 DEVMODE layout so the struct can be passed by
        /// reference to EnumDisplaySettings. The two 32-character names are marshalled inline as
        /// ANSI, which matches the ANSI entry point selected by the import's default character set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr,
                SizeConst = 32)] public string dmDeviceName;

            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            /// <summary>
            /// Fills the 4-byte orientation slot of the display branch of the native union; the
            /// WinForms enum is int-sized. GetScaleFactor reads only dmPelsWidth.
            /// </summary>
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr,
                SizeConst = 32)] public string dmFormName;

            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        };

        /// <summary>
        /// GetScaleFactor passes -1 as the mode number, the Win32 value that returns the current
        /// display settings instead of a listed mode. dmSize must be filled in before the call.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(
            string lpszDeviceName,
            int iModeNum,
            ref DEVMODE lpDevMode
        );

        /// <summary>
        /// Created on a background thread by the constructor, so it is null until that thread
        /// finishes; GetInformation reads it every two seconds. A rate counter's first NextValue
        /// returns 0, and each later call measures the time since the previous call.
        /// </summary>
        private PerformanceCounter cpuPerformanceCounter;
        /// <summary>
        /// Set by AMDFunctionInitialize on its own thread. While false, or while gpu_count is 0,
        /// the clock readers skip the native calls and keep their previous values.
        /// </summary>
        private bool bInitCPU;
        private bool bInitGPU;
        private int gpu_count;
        /// <summary>
        /// Category, counter and instance of the total processor utility counter created in the
        /// constructor.
        /// </summary>
        private const string CategoryName_CPU = "Processor Information";
        private const string CounterName_CPU = "% Processor Utility";
        private const string InstanceName_CPU = "_Total";
        /// <summary>
        /// Registry key and value holding the frame-rate text. GetFPS expects entries of
        /// "name,processId,fps" separated by ';', and writes an empty value here when it cannot be
        /// read.
        /// </summary>
        private const string str_reg_key = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        private const string str_reg_value = @"FPS";
        /// <summary>
        /// Holds at most one process id: the most recent foreground process that is neither this
        /// process nor a companion process. It is empty until the first such process is seen, and
        /// it keeps the old id while excluded processes have focus.
        /// </summary>
        List<int> int_LastActive = new List<int>();
        /// <summary>
        /// Starts at the Calculating sentinel so the first frames show the calculating text, until
        /// a timer tick stores a real value or a status.
        /// </summary>
        float _fps = (float)FPSStatus.Calculating;
        string sFPSInRegistry = "";
        /// <summary>
        /// Rebuilt from scratch on every GetFPS call; entries that fail to parse are left out.
        /// </summary>
        List<FPSinfo> fpsInfos = new List<FPSinfo>();
        /// <summary>
        /// Detects the platform from the first processor's name in the registry. A failed read, or
        /// any exception, counts as not matching, so native clock calls are not attempted.
        /// </summary>
        private bool IsAMD()
        {
            try
            {
                bool success;
                // The name is read through the named-pipe client. Only a read reported successful
                // is examined.
                string processorName = NativeNamedPipeClient.ReadRegistry(NativeNamedPipeClient.RegistryRoot.LM, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString", out success);
                if (success)
                {
                    // Lowercasing first makes the substring test ignore case.
                    return processorName.ToLower().Contains("amd") ? true : false;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs once on a background thread when the platform matched. It sets bInitCPU, bInitGPU
        /// and gpu_count, which the clock readers check. Any exception is swallowed, leaving
        /// whichever flags were not yet set at false.
        /// </summary>
        private void AMDFunctionInitialize()
        {
            try
            {
                WriteLog("Process initializing, please wait.");
                bInitCPU = AMD_CPU_Initialize();
                if (bInitCPU)
                {
                    WriteLog("AMD CPU Initialization successfully.");
                }

                // GPU initialisation is attempted even when CPU initialisation failed; the two
                // flags are independent.
                bInitGPU = AMD_GPU_Initialize();
                if (bInitGPU)
                {
                    WriteLog("AMD GPU Initialization successfully.");
                    // gpu_count is meaningful only when this returns true; otherwise it stays 0
                    // and native GPU clock reads are skipped.
                    if (AMD_GPU_Counts(out gpu_count))
                    {
                        WriteLog("Check AMD GPU Count: " + gpu_count);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// First part of the "shape.position" registry value, converted by a plain cast. A number
        /// outside 0 to 6 still casts: the layout switches then draw nothing, and the timer switch
        /// treats it like Off.
        /// </summary>
        private enum RealtimeMonitorShape
        {
            Off = 0,
            BlockSmall = 1,
            BlockMiddle = 2,
            BlockLarge = 3,
            BarSmall = 4,
            BarMiddle = 5,
            BarLarge = 6
        }

        /// <summary>
        /// Second part of the "shape.position" registry value. There is no 0 member; an unmatched
        /// value falls to the top-left default in the draw handler.
        /// </summary>
        private enum RealtimeMonitorPosition
        {
            UpperLeft = 1,
            UpperMiddle = 2,
            UpperRight = 3,
            BottomLeft = 4,
            BottomMiddle = 5,
            BottomRight = 6
        }

        /// <summary>
        /// Negative sentinels stored in _fps in place of a frame rate. The draw handler shows
        /// sCalculating for the first one and "- -" for the second.
        /// </summary>
        private enum FPSStatus
        {
            Calculating = -1,
            ActiveProcessIsNotGame = -2
        }

        /// <summary>
        /// One parsed "name,processId,fps" entry from the registry text.
        /// </summary>
        private struct FPSinfo
        {
            public string processName;
            public int processID;
            public float fps;
        }

        /// <summary>
        /// Root code, key path and value names used with ReadRegistry and the WMI watchers. "LM"
        /// selects HKEY_LOCAL_MACHINE in ReadRegistry, and the key path equals str_reg_key.
        /// </summary>
        public static string mibeToMonitorRootRegistry = "LM";
        public static string mibeToMonitorRegistry = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        public static string mibeToMonitorRegistryValue_RealTimeMonitor = @"RealTimeMonitor";
        public static string mibeToMonitorRegistryValue_RealTimeMonitorShapeAndPosition = @"RealTimeMonitorShapeAndPosition";

        //Real time monitor shape and position
        private int iOSDInfoMode = 4;//0 : OSD is OFF. 1: FPS. 2: Monitor. 3: FPS + Monitor, 4 : OSD will shutdown
        /// <summary>
        /// Initial window size. GetWindowSize recomputes these from measured text, and the draw
        /// handler sizes its panel independently.
        /// </summary>
        private int iWidthInitialBlock = 600;
        private int iHeightInitialBlock = 300;
        /// <summary>
        /// Field initialisers run before the constructor body, so this reads screenWidth before
        /// this instance's GetVariables thread runs; on a first instance it is 0.
        /// </summary>
        private int iWidthInitialBar = screenWidth;
        private int iHeightInitialBar = 300;
        /// <summary>
        /// The constructor parses only the shape part of the registry value, so this stays
        /// UpperLeft until the change handler parses the position part.
        /// </summary>
        private RealtimeMonitorPosition realtimeMonitorPosition = RealtimeMonitorPosition.UpperLeft;
        /// <summary>
        /// Cleared by GetCPUPowerConsumption on the 1T8K model when ADLXInitialized is false. Once
        /// cleared, nothing in this class sets it back. Clearing it removes the CPU power row from
        /// the block and bar layouts.
        /// </summary>
        private bool showCPUPowerConsumption = true;
        private RealtimeMonitorShape realtimeMonitorShape;

        //AMD power
        private bool ADLXInitialized = false;
        /// <summary>
        /// Computed synchronously in the constructor before any thread or timer that reads them
        /// starts. isAMDPlatform takes priority over isModel1T91 in both clock readers.
        /// </summary>
        private bool isAMDPlatform = false;
        private bool isModel1T91 = false;

        //Model 1T91
        private Ipf.IIpfEfClient ipf;
        /// <summary>
        /// Core count converted from the client's reply. A null reply becomes 0, and
        /// cpuFrequencyByCore then stays null.
        /// </summary>
        private int? cpuCoreCount = 0;

        //Model 1T91's cpu clock frequency is the max clock frequency by cores.
        private int[] cpuFrequencyByCore;

        /// <summary>
        /// Startup order matters: isAMDPlatform and isModel1T91 are set before threads that read
        /// them, registry values are reset before the watchers start, and timers exist before the
        /// window is created. Any exception in the first block runs rebuildPerformanceCounter,
        /// after which window creation is still attempted.
        /// </summary>
        public DalveZo()
        {
            try
            {
                // Runs before the first WriteLog so an oversized log is deleted before this
                // session appends to it.
                RemoveLogFile();
                WriteLog("Enter DalveZo");
                // Screen size and scale are read on a separate thread that the constructor does
                // not wait for.
                Thread getVariableThread = new Thread(() => { GetVariables(); });
                getVariableThread.Start();

                // Both checks read the registry synchronously because the branches below and later
                // timer ticks depend on them.
                isAMDPlatform = IsAMD();
                isModel1T91 = IsModel1T91();

                if (isAMDPlatform)
                {
                    // Native initialisation can be slow, so it runs on its own thread. Clock reads
                    // skip native calls until it sets the flags.
                    Thread aMDFunctionInitializeThread = new Thread(() => { AMDFunctionInitialize(); });
                    aMDFunctionInitializeThread.Start();
                }

                if (isModel1T91)
                {
                    try
                    {
                        // If construction throws, the catch below logs it. ipf then stays null,
                        // cpuCoreCount stays 0 and cpuFrequencyByCore stays null.
                        ipf = new Ipf.ClientApiJson();
                        // Newtonsoft's explicit int? conversion turns a null token into null. That
                        // case is handled just below.
                        cpuCoreCount = (int?)GetCoreCount();
                        if (!cpuCoreCount.HasValue)
                        {
                            cpuCoreCount = 0;
                        }
                        else
                        {
                            // For example, a core count of 8 gives slots 0 to 7.
                            // GetCPUCurrentClockFrequency fills them and takes the maximum.
                            cpuFrequencyByCore = new int[cpuCoreCount.Value];
                        }

                        WriteLog($"Model : 1T91 ipf {ipf}, cpuCoreCount : {cpuCoreCount}");
                    }
                    catch (Exception)
                    {

                        // Reached when the client or the core count lookup throws. The frequency
                        // readers then fall back to -1 or 0.
                        WriteLog($"ipf = new ClientApiJson() failed");
                    }
                }

                // Label resources are loaded on another thread. Frames drawn before it finishes
                // use the English defaults.
                Thread getMultiLanguageStringThread = new Thread(() => { GetMultiLanguageString(); });
                getMultiLanguageStringThread.Start();

                // Called once here, before the registry writes that follow.
                NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                // SystemEvents is static, so this subscription lasts for the process lifetime. The
                // handler recomputes screen size and shows or hides the window.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
                // Starts the frame-rate helper in the background. GetFPS calls the same method on
                // every tick, which starts the helper again if it is not running.
                Thread createFPSGettingProcessThread = new Thread(() => { CreateFPSGettingProcess(); });
                createFPSGettingProcessThread.Start();
                // The value read here is discarded. The write below forces display mode 4, so
                // every launch starts with the overlay hidden.
                ReadRegistry(mibeToMonitorRootRegistry, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitor);
                // The WMI watchers start only at the end of this block, so these startup writes do
                // not pass through the change handlers.
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LM, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitor, "4");

                iOSDInfoMode = 4;

                // ReadRegistry returns the literal "ReadRegistryERROR" on any failure, which is
                // the case tested next.
                string sReadRegistry_RealTimeMonitorShapeAndPosition = ReadRegistry(mibeToMonitorRootRegistry, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitorShapeAndPosition);
                if (sReadRegistry_RealTimeMonitorShapeAndPosition == "ReadRegistryERROR")
                {
                    // No stored value: default to shape 0 (Off) at position 3.
                    sReadRegistry_RealTimeMonitorShapeAndPosition = "0.3";
                }
                else {
                    // Replaces the first character with "0" and keeps the rest. For example, "5.3"
                    // becomes "0.3", so the shape always starts Off while the saved position text
                    // is written back unchanged.
                    sReadRegistry_RealTimeMonitorShapeAndPosition = "0" + sReadRegistry_RealTimeMonitorShapeAndPosition.Substring(1, sReadRegistry_RealTimeMonitorShapeAndPosition.Length - 1);
                }

                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LM, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitorShapeAndPosition, sReadRegistry_RealTimeMonitorShapeAndPosition);
                try
                {
                    // Only the shape part is parsed here. With the text forced above, "0.3" gives
                    // Off; a parse failure also gives Off.
                    string[] sReadRegistry_RealTimeMonitorShapeAndPosition_split = sReadRegistry_RealTimeMonitorShapeAndPosition.Split('.');
                    realtimeMonitorShape = (RealtimeMonitorShape)Convert.ToInt32(sReadRegistry_RealTimeMonitorShapeAndPosition_split[0]); ;
                }
                catch
                {
                    // A conversion failure falls back to Off, which keeps the window hidden.
                    realtimeMonitorShape = RealtimeMonitorShape.Off;
                }



                WriteLog("Ready to new PerformanceCounter");

                // The counter is created on a thread because construction can block. Until it is
                // assigned, GetInformation throws on the first step and skips the rest of that
                // tick.
                Thread newPerformanceCounterThread = new Thread(() => cpuPerformanceCounter = new PerformanceCounter(CategoryName_CPU, CounterName_CPU, InstanceName_CPU));
                newPerformanceCounterThread.Start();

                WriteLog("Finish new PerformanceCounter");

                WriteLog("Ready to GetGPUUsage");
                // Takes a first GPU sample in the background; after it completes, _gpuUsage holds
                // a value from 0 to 100.
                Thread getGPUUsage = new Thread(() => { GetGPUUsage(); });
                getGPUUsage.Start();

                WriteLog("Finished GetGPUUsage");

                // The timers are null at this point, so both are created here. They are not
                // started: the two ChangeInfo methods set Enabled. Elapsed runs on thread-pool
                // threads, alongside drawing.
                if (_timerGetInformation == null)
                {
                    // The interval is 2000 ms and repeats by default. The handlers do nothing
                    // while the window is hidden.
                    _timerGetInformation = new System.Timers.Timer(2000);
                    _timerGetInformation.Elapsed += _timerGetInformation_Elapsed;
                }
                if (_timerGetGPUUsage == null)
                {
                    _timerGetGPUUsage = new System.Timers.Timer(2000);
                    _timerGetGPUUsage.Elapsed += _timerGetGPUUsage_Elapsed;
                }

                // InitializeADLX runs on its own thread. An exception is logged and leaves
                // ADLXInitialized false, which makes the 1T8K power path hide the CPU power row.
                Thread initializeADLX = new Thread(() =>
                    {
                        try
                        {
                            ADLXInitialized = InitializeADLX();
                            WriteLog("ADLXInitialized : " + ADLXInitialized);
                        }
                        catch (Exception ex)
                        {

                            WriteLog("ADLXInitialized exception : " + ex.ToString());
                        }

                    }
                    );
                initializeADLX.Start();

                // Watchers start last so that the startup writes above do not trigger them; later
                // edits of either value call the matching handler.
                RegistryKeyMonitor_RealTimeMonitor(mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitor);
                RegistryKeyMonitor_RealTimeMonitorShapAndPosition(mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitorShapeAndPosition);

            }
            catch (Exception)
            {
                // Any exception in the startup block above, including from the watcher setup,
                // rebuilds the system's performance counter settings; window creation below still
                // runs.
                rebuildPerformanceCounter();
            }

            try
            {
                WriteLog("Assign resource");
                // The readonly dictionaries can be assigned here because this is the constructor.
                // They must exist before the window raises its setup and draw events.
                _brushes = new Dictionary<string, SolidBrush>();
                _fonts = new Dictionary<string, Font>();
                _images = new Dictionary<string, Image>();
                WriteLog("Assign resource finished");

                WriteLog("ready to new Graphics");
                // MeasureFPS makes gfx.FPS report the overlay's own measured drawing rate, which
                // GetWindowSize reads.
                var gfx = new GameOverlay.Drawing.Graphics()
                {
                    MeasureFPS = true,
                    PerPrimitiveAntiAliasing = true,
                    TextAntiAliasing = true
                };
                WriteLog("finish new Graphics");
                WriteLog("ready to new GraphicsWindow");
                // The window starts at 0,0 with the initial block size; SetupGraphics then resizes
                // it to the full screen. FPS 10 sets both the redraw rate and the memory flush
                // interval of 50 frames.
                _window = new GraphicsWindow(0, 0, iWidthInitialBlock, iHeightInitialBlock, gfx)
                {
                    FPS = 10,
                    IsTopmost = true,
                    IsVisible = realtimeMonitorShape == RealtimeMonitorShape.Off ? false : true
                };
                WriteLog("Finish new GraphicsWindow");
                // SetupGraphics creates brushes and fonts, DrawGraphics paints each frame, and
                // DestroyGraphics disposes the resources.
                _window.DestroyGraphics += _window_DestroyGraphics;
                _window.DrawGraphics += _window_DrawGraphics;
                _window.SetupGraphics += _window_SetupGraphics;

                // Both calls set visibility and both timers, so the shape-based call, made second,
                // decides the final state. At startup the shape is Off, so the overlay stays
                // hidden.
                ChangeInfoTimerStateDependsOnRealtimeMonitor();
                ChangeInfoTimerStateDependsOnRealtimeMonitorShapAndPosition();

                WriteLog("Leave DalveZo");
            }
            catch (Exception ex)
            {
                WriteLog("DalveZo exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// True when any process with the helper's name is running, whoever started it.
        /// </summary>
        private bool IsGetFPSPorcessRunning()
        {
            Process[] processes = Process.GetProcessesByName("PresentMon-dev-x64");
            if (processes.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the frame-rate helper from the folder of the executing assembly, only when no
        /// copy is running and the executable exists. It is started through the named-pipe service;
        /// the returned id and success flag are ignored, and exceptions are swallowed.
        /// </summary>
        private void CreateFPSGettingProcess()
        {
            try
            {
                // The process check is repeated inside via IsGetFPSPorcessRunning just before
                // launching.
                if (Process.GetProcessesByName("PresentMon-dev-x64").Length <= 0)
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    // Resolved from the assembly location rather than the working directory.
                    string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "PresentMon-dev-x64.exe";
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.Arguments = "-stop_existing_session";
                    processStartInfo.FileName = fileName;
                    int ProcessId = 0;
                    bool success = false;
                    if (File.Exists(fileName))
                    {
                        if (!IsGetFPSPorcessRunning())
                        {
                            // ProcessId and success are filled by the call but not examined.
                            NativeNamedPipeClient.RunExecutableByService(processStartInfo, ref ProcessId, ref success);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Compares iOSDInfoMode with the integer values of RealtimeMonitorShape: 1, 2 and 3 show
        /// the window and start both timers; 0, 4 and any other value hide it and stop them.
        /// _window and both timers must already exist.
        /// </summary>
        private void ChangeInfoTimerStateDependsOnRealtimeMonitor()
        {
            switch (iOSDInfoMode)
            {
                // 0 shares the default body, so any unlisted mode also hides the window.
                case ((int)RealtimeMonitorShape.Off):
                default:
                    {
                        _window.IsVisible = false;
                        _timerGetInformation.Enabled = false;
                        _timerGetGPUUsage.Enabled = false;
                    }
                    break;
                // Modes 1 to 3 line up with the three block shape values.
                case ((int)RealtimeMonitorShape.BlockSmall):
                case ((int)RealtimeMonitorShape.BlockMiddle):
                case ((int)RealtimeMonitorShape.BlockLarge):
                    {
                        _window.IsVisible = true;
                        _timerGetInformation.Enabled = true;
                        _timerGetGPUUsage.Enabled = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Raised after a resolution or orientation change. It waits, refreshes the cached screen
        /// size, then hides the overlay in portrait, or shows it in landscape if either setting
        /// asks for it.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // The condition is always false, so this waits the full 1000 ms timeout before the new
            // bounds are read.
            SpinWait.SpinUntil(() => { return false; }, 1000);
            GetVariables();
            // Compares the cached values just refreshed; a square screen counts as not vertical.
            if (IsDisplayVertical())
            {
                _window.Hide();
            }
            else
            {
                // Shows the window when it is hidden and either mode is not 4 or the shape is not
                // Off. For example, mode 4 with shape BarSmall shows it.
                if (((iOSDInfoMode != 4) && !_window.IsVisible) || ((realtimeMonitorShape != RealtimeMonitorShape.Off) && !_window.IsVisible))
                {
                    _window.Show();
                }
            }
        }

        /// <summary>
        /// The GPU sample is taken only while the overlay is visible, so hidden periods cost no
        /// counter reads.
        /// </summary>
        private void _timerGetGPUUsage_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_window != null && _window.IsVisible)
            {
                GetGPUUsage();
            }
        }

        /// <summary>
        /// Runs every two seconds while visible. The foreground process id is updated first because
        /// GetFPS matches frame-rate entries against it.
        /// </summary>
        private void _timerGetInformation_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_window != null && _window.IsVisible)
            {
                // Must run before GetInformation so that GetFPS sees the current foreground
                // process.
                GetLastActiveProcessID();
                GetInformation();
            }

        }

        /// <summary>
        /// Changes the colour of the one shared "random" brush in place, so every holder of that
        /// brush sees the latest colour. _random must already be set; the draw handler assigns it
        /// at the end of each frame.
        /// </summary>
        private SolidBrush GetRandomColor()
        {
            var brush = _brushes["random"];
            brush.Color = new Color(_random.Next(0, 256), _random.Next(0, 256), _random.Next(0, 256), 255);
            return brush;
        }

        /// <summary>
        /// Creates the drawing resources; RecreateResources is true when the device resources must
        /// be rebuilt. Fonts, grid bounds, window size and visibility are set only on the first
        /// setup, because a rebuild returns right after the brushes.
        /// </summary>
        private void _window_SetupGraphics(object sender, SetupGraphicsEventArgs e)
        {
            var gfx = e.Graphics;

            // Old brushes and images are disposed before new brushes replace them under the same
            // keys. Fonts are not touched on this path.
            if (e.RecreateResources)
            {
                foreach (var pair in _brushes)
                    pair.Value.Dispose();

                foreach (var pair in _images)
                    pair.Value.Dispose();
            }

            _brushes["black"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["white"] = gfx.CreateSolidBrush(255, 255, 255);
            _brushes["red"] = gfx.CreateSolidBrush(255, 0, 0);
            _brushes["green"] = gfx.CreateSolidBrush(0, 255, 0);
            _brushes["blue"] = gfx.CreateSolidBrush(0, 0, 255);
            _brushes["background"] = gfx.CreateSolidBrush(0, 0, 0, 0);
            _brushes["grid"] = gfx.CreateSolidBrush(255f, 255f, 255f, 0.2f);
            _brushes["random"] = gfx.CreateSolidBrush(0, 0, 0);
            _brushes["transparent"] = gfx.CreateSolidBrush(0, 0, 0, 0);

            _brushes["osd_background"] = gfx.CreateSolidBrush(51, 54, 63, 175);
            _brushes["title"] = gfx.CreateSolidBrush(255, 255, 255);
            _brushes["info"] = gfx.CreateSolidBrush(0, 229, 255);
            _brushes["backcolor_block"] = gfx.CreateSolidBrush(0, 0, 0, 127);
            _brushes["backcolor_bar"] = gfx.CreateSolidBrush(0, 0, 0, 153);
            _brushes["seperator"] = gfx.CreateSolidBrush(255, 255, 255, 51);
            // Returning here keeps the existing fonts and the current window size and visibility.
            if (e.RecreateResources)
                return;

            // osd_display is the font every panel text is measured and drawn with.
            _fonts["arial"] = gfx.CreateFont("Arial", 12);
            _fonts["consolas"] = gfx.CreateFont("Consolas", 30);
            _fonts["osd_display"] = gfx.CreateFont("Segoe UI Regular", 20);
            _gridBounds = new GameOverlay.Drawing.Rectangle(20, 60, gfx.Width - 20, gfx.Height - 20);

            //ここでサイズ変更
            GetWindowSize(gfx);
            // The window covers the whole primary screen; the draw handler places the visible
            // panel inside it.
            _window.Width = screenWidth;
            _window.Height = screenHeight;
            // Display mode 4, forced at startup, keeps the window hidden.
            _window.IsVisible = iOSDInfoMode == 4 ? false : true;
        }

        /// <summary>
        /// Disposes every entry but leaves the disposed objects in the dictionaries; SetupGraphics
        /// overwrites them under the same keys.
        /// </summary>
        private void _window_DestroyGraphics(object sender, DestroyGraphicsEventArgs e)
        {
            foreach (var pair in _brushes)
                pair.Value.Dispose();

            foreach (var pair in _fonts)
                pair.Value.Dispose();

            foreach (var pair in _images)
                pair.Value.Dispose();
        }
        /// <summary>
        /// Builds the same title and value texts as the draw handler, measures them with a 20-point
        /// font, and stores the initial block and bar sizes in the four size fields. Any exception
        /// leaves the fields unchanged. It runs only from the first SetupGraphics.
        /// </summary>
        private void GetWindowSize(GameOverlay.Drawing.Graphics gfx)
        {
            try
            {
                // A font separate from osd_display, created at the same face and size for these
                // measurements.
                Font osdTitleFont = gfx.CreateFont("Segoe UI Regular", 20);
                string sCPUUsageFrequencyTitle = sCPUUsageFrequency + " : ";
                string sGPUUsageFrequencyTitle = sGPUUsageFrequency + " : ";
                string sCPUPowerConsumptionTitle = sCPUPowerConsumption + " : ";
                string sCPUTempratureTitle = sCPUTemperature + " : ";
                string sFPSTitle = sFPS + " : ";
                string sFanRPMTitle = sFanRPM + " : ";
                string sBatteryCapacityTitle = sBatteryCapacity + " : ";
                string sSystemPowerConsumptionTitle = sSystemPowerConsumption + " : ";
                string sGPUUsageFrequencyTextForReplace = "";
                string sCPUUsageFrequencyTextForReplace = "";
                string sCPUPowerConsumptionText = "";
                string sFPSText = "";
                string sFanRPMText = "";
                string sBatteryCapacityText = "";
                string sSystemPowerConsumptionText = "";

                // Here any value at or below zero counts as not available. For example, usage 0
                // with clock 2400 gives the calculating text followed by "% / 2400 MHz".
                if (_cpuUsage <= 0)
                {
                    if (_cpuClockFrequency <= 0)
                    {
                        sCPUUsageFrequencyTextForReplace = new StringBuilder().Append(sCPUUsageFrequencyTitle).Append(sCalculating).ToString();
                    }
                    else
                    {
                        sCPUUsageFrequencyTextForReplace = new StringBuilder().Append(sCPUUsageFrequencyTitle).Append(sCalculating).Append("% / ").Append(_cpuClockFrequency).Append(" MHz").ToString();
                    }
                }
                else
                {
                    if (_cpuClockFrequency <= 0)
                    {
                        sCPUUsageFrequencyTextForReplace = new StringBuilder().Append(sCPUUsageFrequencyTitle).Append(_cpuUsage).Append("%").ToString();
                    }
                    else
                    {
                        sCPUUsageFrequencyTextForReplace = new StringBuilder().Append(sCPUUsageFrequencyTitle).Append(_cpuUsage).Append("% / ").Append(_cpuClockFrequency).Append(" MHz").ToString();
                    }
                }


                // Same rule for the GPU, with a "%" after the calculating text even when there is
                // no clock.
                if (_gpuUsage <= 0)
                {
                    if (_gpuClockFrequency <= 0)
                    {
                        sGPUUsageFrequencyTextForReplace = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).Append("%").ToString();
                    }
                    else
                    {
                        sGPUUsageFrequencyTextForReplace = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).Append("% / ").Append(_gpuClockFrequency).Append(" MHz").ToString();
                    }
                }
                else
                {
                    if (_gpuClockFrequency <= 0)
                    {
                        sGPUUsageFrequencyTextForReplace = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(_gpuUsage).Append("%").ToString();
                    }
                    else
                    {
                        sGPUUsageFrequencyTextForReplace = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(_gpuUsage).Append("% / ").Append(_gpuClockFrequency).Append(" MHz").ToString();
                    }
                }
                // Power values at or below zero show the calculating text; 12.5 shows "12.5 W" in
                // the current culture's number format.
                if (_cpuPowerConsumption <= 0)
                {
                    sCPUPowerConsumptionText = sCalculating;
                }
                else
                {
                    sCPUPowerConsumptionText = _cpuPowerConsumption.ToString() + " W";
                }
                string sCPUPowerConsumptionTextForReplace = new StringBuilder().Append(sCPUPowerConsumptionTitle).Append(sCPUPowerConsumptionText).ToString();
                // Uses gfx.FPS, the overlay's own measured draw rate, as the sample FPS text.
                if (gfx.FPS <= 0)
                {
                    sFPSText = sCalculating;
                }
                else
                {
                    sFPSText = gfx.FPS.ToString();
                }
                string sFPSTextForReplace = new StringBuilder().Append(sFPSTitle).Append(sFPSText).ToString();

                if (_cpuFanRPM <= 0)
                {
                    sFanRPMText = sCalculating;
                }
                else
                {
                    sFanRPMText = ((int)_cpuFanRPM).ToString() + " RPM";
                }
                string sFanRPMTextForReplace = new StringBuilder().Append(sFanRPMTitle).Append(sFanRPMText).ToString();
                // BatteryLifePercent is a fraction, so 0.87 becomes 87; 0 or below shows the
                // calculating text.
                int iBatteryPercent = (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
                if (iBatteryPercent <= 0)
                {
                    sBatteryCapacityText = sCalculating;
                }
                else
                {
                    sBatteryCapacityText = iBatteryPercent.ToString() + "%";
                }
                string sBatteryCapacityTextForReplace = new StringBuilder().Append(sBatteryCapacityTitle).Append(sBatteryCapacityText).ToString();

                if (_systemPowerConsumption <= 0)
                {
                    sSystemPowerConsumptionText = sCalculating;
                }
                else
                {
                    sSystemPowerConsumptionText = _systemPowerConsumption.ToString() + " W";
                }
                string sSystemPowerConsumptionTextForReplace = new StringBuilder().Append(sSystemPowerConsumptionTitle).Append(sSystemPowerConsumptionText).ToString();


                // Measurements are taken inside a scene that the ClearScene call at the end
                // clears.
                gfx.BeginScene();

                var sizeCPUUsageTitle = gfx.MeasureString(osdTitleFont, sCPUUsageFrequencyTitle);
                var sizeGPUUsageTitle = gfx.MeasureString(osdTitleFont, sGPUUsageFrequencyTitle);
                var sizeCPUPowerConsumptionTitle = gfx.MeasureString(osdTitleFont, sCPUPowerConsumptionTitle);
                var sizeFPSTitle = gfx.MeasureString(osdTitleFont, sFPSTitle);
                var sizeFanRPMTitle = gfx.MeasureString(osdTitleFont, sFanRPMTitle);
                var sizeBatteryTitle = gfx.MeasureString(osdTitleFont, sBatteryCapacityTitle);
                var sizeSystemPowerConsumptionTitle = gfx.MeasureString(osdTitleFont, sSystemPowerConsumptionTitle);

                // Removing the title leaves only the value part, so titles and values are measured
                // separately as the layout needs.
                sCPUUsageFrequencyTextForReplace = sCPUUsageFrequencyTextForReplace.Replace(sCPUUsageFrequencyTitle, "");
                var sizeCPUUse = gfx.MeasureString(osdTitleFont, sCPUUsageFrequencyTextForReplace);
                sGPUUsageFrequencyTextForReplace = sGPUUsageFrequencyTextForReplace.Replace(sGPUUsageFrequencyTitle, "");
                var sizeGPUUse = gfx.MeasureString(osdTitleFont, sGPUUsageFrequencyTextForReplace);
                sCPUPowerConsumptionTextForReplace = sCPUPowerConsumptionTextForReplace.Replace(sCPUPowerConsumptionTitle, "");
                var sizeCPUPower = gfx.MeasureString(osdTitleFont, sCPUPowerConsumptionTextForReplace);
                sFPSTextForReplace = sFPSTextForReplace.Replace(sFPSTitle, "");
                var sizeFPS = gfx.MeasureString(osdTitleFont, sFPSTextForReplace);
                sFanRPMTextForReplace = sFanRPMTextForReplace.Replace(sFanRPMTitle, "");
                var sizeFanSpeed = gfx.MeasureString(osdTitleFont, sFanRPMTextForReplace);
                sBatteryCapacityTextForReplace = sBatteryCapacityTextForReplace.Replace(sBatteryCapacityTitle, "");
                var sizeBattery = gfx.MeasureString(osdTitleFont, sBatteryCapacityTextForReplace);
                sSystemPowerConsumptionTextForReplace = sSystemPowerConsumptionTextForReplace.Replace(sSystemPowerConsumptionTitle, "");
                var sizeSystem = gfx.MeasureString(osdTitleFont, sSystemPowerConsumptionTextForReplace);

                int iMaxTitleWidth = Convert.ToInt32(new List<int> { (int)sizeCPUUsageTitle.X, (int)sizeCPUUsageTitle.X, (int)sizeCPUPowerConsumptionTitle.X, (int)sizeFanRPMTitle.X, (int)sizeBatteryTitle.X, (int)sizeSystemPowerConsumptionTitle.X, (int)sizeFPSTitle.X }.Max());


                // Half the line height is used as vertical padding; a 27-pixel line gives 13.
                int iOffsetY = (int)(sizeCPUUse.Y * 0.5);
                int iMargin = 25;
                int iSpace = 30;
                int iSeperatorWidth = 15;

                // Widest value plus the widest title, as in the block layout, where titles sit
                // left and values right.
                int iMaxInfoWidth = Convert.ToInt32(new List<int> { (int)sizeCPUUse.X + iMaxTitleWidth, (int)sizeGPUUse.X + iMaxTitleWidth, (int)sizeCPUPower.X + iMaxTitleWidth, (int)sizeFanSpeed.X + iMaxTitleWidth, (int)sizeBattery.X + iMaxTitleWidth, (int)sizeSystem.X + iMaxTitleWidth, (int)sizeFPS.X + iMaxTitleWidth }.Max());
                // For example, a widest title of 120 and a widest value of 180 give 300 + 2 × 25 =
                // 350.
                iWidthInitialBlock = iMaxInfoWidth + 2 * iMargin;
                // Seven rows plus eight half-line paddings; with a 27-pixel line that is 189 + 104
                // = 293.
                iHeightInitialBlock = Convert.ToInt32(sizeCPUUse.Y * 7) + 2 * iOffsetY + 6 * iOffsetY;

                int[] aiWidthInitalBar = { (int)sizeCPUUse.X + (int)sizeCPUUsageTitle.X,
                         (int)sizeGPUUse.X + (int)sizeCPUUsageTitle.X,
                         (int)sizeCPUPower.X + (int)sizeCPUPowerConsumptionTitle.X,
                         (int)sizeFanSpeed.X + (int)sizeFanRPMTitle.X,
                         (int)sizeBattery.X + (int)sizeBatteryTitle.X,
                         (int)sizeSystem.X + (int)sizeSystemPowerConsumptionTitle.X,
                         (int)sizeFPS.X + (int)sizeFPSTitle.X};
                // All seven items side by side, plus 30 pixels at each end and 15 pixels on both
                // sides of six separators.
                iWidthInitialBar = aiWidthInitalBar.Sum() + 2 * iSpace + 12 * iSeperatorWidth;
                // One line plus the half-line padding.
                iHeightInitialBar = Convert.ToInt32(sizeCPUUsageTitle.Y) + iOffsetY;


                // The background brush has zero alpha, so the scene is cleared to fully
                // transparent.
                gfx.ClearScene(_brushes["background"]);
            }
            catch
            {

            }

        }
        /// <summary>
        /// Called by the window for every frame at its FPS. It formats the cached readings,
        /// measures them, sizes the panel for the current shape, places it for the current
        /// position, rebuilds the theme brushes, and paints the panel. It also counts frames for
        /// the fan text and the memory flush.
        /// </summary>
        private void _window_DrawGraphics(object sender, DrawGraphicsEventArgs e)
        {
            // Hidden frames return before any work, so the counters below advance only while the
            // overlay is shown.
            if (!_window.IsVisible)
            {
                return;
            }
            var gfx = e.Graphics;

            // Clears the full-screen window to transparent, so only the panel drawn below is
            // visible.
            gfx.ClearScene(_brushes["background"]);

            // Titles are the label plus " : ". Drawing removes ':' from the title and replaces the
            // title inside the full text with a space, which leaves a leading space on each value.
            string sCPUUsageFrequencyTitle = sCPUUsageFrequency + " : ";
            string sGPUUsageFrequencyTitle = sGPUUsageFrequency + " : ";
            string sCPUPowerConsumptionTitle = sCPUPowerConsumption + " : ";
            string sCPUTempratureTitle = sCPUTemperature + " : ";
            string sFPSTitle = sFPS + " : ";
            string sFanRPMTitle = sFanRPM + " : ";
            string sBatteryCapacityTitle = sBatteryCapacity + " : ";
            string sSystemPowerConsumptionTitle = sSystemPowerConsumption + " : ";

            StringBuilder sb = new StringBuilder();

            string sCPUUsageFrequencyText = "";
            string sGPUUsageFrequencyText = "";
            // Read from the registry on every frame. On failure it is the sentinel
            // "ReadRegistryERROR", which contains neither model code, so the generic GPU format is
            // used.
            string model = GetModel();
            //CPU GPU format
            {

                //CPU
                if (_cpuClockFrequency <= 0)
                {
                    // The usage is printed as stored, and the clock is added only when positive.
                    // For example, 37 and 3200 give "<label> : 37% 3200 MHz".
                    sCPUUsageFrequencyText = sb.Append(sCPUUsageFrequencyTitle).Append(_cpuUsage).Append("%").ToString();
                }
                else
                {
                    sCPUUsageFrequencyText = sb.Append(sCPUUsageFrequencyTitle).Append(_cpuUsage).Append("% ").Append(_cpuClockFrequency).Append(" MHz").ToString();
                }

                //GPU
                if (model.ToUpper().Contains("1T8K") || model.ToUpper().Contains("1T91"))
                {
                    // GetGPUUsage clamps _gpuUsage to 0 to 100, so the calculating branches below
                    // are reached only while it still holds its initial -1.
                    if (_gpuUsage >= 0)
                    {
                        if (_gpuClockFrequency <= 0)
                        {
                            sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(_gpuUsage).Append("%").ToString();
                        }
                        else
                        {
                            sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(_gpuUsage).Append("% ").Append(_gpuClockFrequency).Append(" MHz").ToString();
                        }

                    }
                    else
                    {
                        sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).Append(" ").Append(_gpuClockFrequency).Append(" MHz").ToString();
                        if (_gpuClockFrequency <= 0)
                        {
                            sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).Append("").ToString();
                        }
                        else
                        {
                            sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).Append(" ").Append(_gpuClockFrequency).Append(" MHz").ToString();
                        }
                    }
                }
                else
                {
                    // Other models show usage only, never a clock.
                    if (_gpuUsage >= 0)
                    {
                        sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(_gpuUsage).Append("%").ToString();
                    }
                    else
                    {
                        sGPUUsageFrequencyText = new StringBuilder().Append(sGPUUsageFrequencyTitle).Append(sCalculating).ToString();
                    }
                }
            }


            string sCPUPowerConsumptionText = "";
            // Zero counts as a valid reading here, unlike in GetWindowSize; 15 prints "15 W".
            if (_cpuPowerConsumption >= 0)
            {
                sCPUPowerConsumptionText = new StringBuilder().Append(sCPUPowerConsumptionTitle).Append(_cpuPowerConsumption).Append(" W").ToString();
            }
            else
            {
                sCPUPowerConsumptionText = new StringBuilder().Append(sCPUPowerConsumptionTitle).Append(sCalculating).ToString();
            }
            string sCPUTemperatureText = new StringBuilder().Append(sCPUTempratureTitle).Append(_cpuTemperature).Append("°C").ToString();
            string sFPSTitleText = "";
            // Convert.ToInt32 rounds halves to even, so 59.5 shows 60 and 58.5 shows 58.
            if (_fps >= 0)
            {
                sFPSTitleText = new StringBuilder().Append(sFPSTitle).Append(Convert.ToInt32(_fps)).ToString();
            }
            else
            {
                // A negative value that is neither sentinel leaves the FPS text empty.
                if (_fps == (float)FPSStatus.Calculating)
                {
                    sFPSTitleText = new StringBuilder().Append(sFPSTitle).Append(sCalculating).ToString();
                }
                else if (_fps == (float)FPSStatus.ActiveProcessIsNotGame)
                {
                    sFPSTitleText = new StringBuilder().Append(sFPSTitle).Append("- -").ToString();
                }
            }

            string sFanRPMText = "";
            // The fan text is rebuilt every 30th frame, or when no text has been cached yet; other
            // frames reuse fanRPM.
            iDrawTimes++;
            if (iDrawTimes == 30 || fanRPM == "")
            {
                // Values from 0 to 100000 are shown, so a failed read (0) prints "0 RPM", while -1
                // or infinity prints the calculating text.
                if (_cpuFanRPM >= 0 && _cpuFanRPM <= 100000)
                {
                    sFanRPMText = new StringBuilder().Append(sFanRPMTitle).Append(((int)_cpuFanRPM).ToString()).Append(" RPM").ToString();
                }
                else
                {
                    sFanRPMText = new StringBuilder().Append(sFanRPMTitle).Append(sCalculating).ToString();
                }
                fanRPM = sFanRPMText;
                iDrawTimes = 0;
            }

            // For example, 0.62 becomes 62, shown as "62%".
            int iBatteryPercent = (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            string sBatteryCapacityText = new StringBuilder().Append(sBatteryCapacityTitle).Append(iBatteryPercent).Append("%").ToString();

            bool bCharging = true;
            string sSystemPowerConsumptionText = "";
            // On AC power the charging label replaces the wattage. On battery, the rounded wattage
            // is shown when positive, otherwise the charging label.
            if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online)
            {
                sSystemPowerConsumptionText = new StringBuilder().Append(sSystemPowerConsumptionTitle).ToString();
                bCharging = true;
                sSystemPowerConsumptionText += sCharging;
            }
            else
            {
                if (_systemPowerConsumption > 0)
                {
                    // The "0" format rounds to a whole number; the value is already whole after
                    // GetSystemPowerConsumption.
                    sSystemPowerConsumptionText = new StringBuilder().Append(sSystemPowerConsumptionTitle).Append(_systemPowerConsumption.ToString("0")).Append(" W").ToString();
                }
                else
                {
                    sSystemPowerConsumptionText = new StringBuilder().Append(sSystemPowerConsumptionTitle).Append(sCharging).ToString();
                }
                bCharging = true;
            }

            // Title widths; each layout below adds these to the matching value widths.
            var sizeCPUUse = gfx.MeasureString(_fonts["osd_display"], sCPUUsageFrequencyTitle);
            var sizeGPUUse = gfx.MeasureString(_fonts["osd_display"], sGPUUsageFrequencyTitle);
            var sizeCPUPower = gfx.MeasureString(_fonts["osd_display"], sCPUPowerConsumptionTitle);
            var sizeCPUTemprature = gfx.MeasureString(_fonts["osd_display"], sCPUTempratureTitle);
            var sizeFPS = gfx.MeasureString(_fonts["osd_display"], sFPSTitle);
            var sizeFanSpeed = gfx.MeasureString(_fonts["osd_display"], sFanRPMTitle);
            var sizeBattery = gfx.MeasureString(_fonts["osd_display"], sBatteryCapacityTitle);
            var sizeSystem = gfx.MeasureString(_fonts["osd_display"], sSystemPowerConsumptionTitle);

            // Each value is measured without its title. The fan value comes from the cached
            // fanRPM, not from this frame's local string.
            string sTextForMeasure = sCPUUsageFrequencyText.Replace(sCPUUsageFrequencyTitle, "");
            var sizeCPUUsage = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sGPUUsageFrequencyText.Replace(sGPUUsageFrequencyTitle, "");
            var sizeGPUUsage = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sCPUPowerConsumptionText.Replace(sCPUPowerConsumptionTitle, "");
            var sizeCPUPowerConsumption = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sCPUTemperatureText.Replace(sCPUTempratureTitle, "");
            var sizeCPUTempratureText = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sFPSTitleText.Replace(sFPSTitle, "");
            var sizeFPSText = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = fanRPM.Replace(sFanRPMTitle, "");
            var sizeFanSpeedText = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sBatteryCapacityText.Replace(sBatteryCapacityTitle, "");
            var sizeBatteryText = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);
            sTextForMeasure = sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, "");
            var sizeSystemText = gfx.MeasureString(_fonts["osd_display"], sTextForMeasure);

            int iTitleWidth = 0;
            int iWidth = 0;
            int iHeight = 0;
            // Vertical padding is half the CPU value's line height; for example, 27 gives 13.
            int iOffsetY = (int)(sizeCPUUsage.Y * 0.5);
            int iMargin = 25;
            int iSpace = 30;
            int iSeperatorWidth = 15;
            // Starts as a quarter line; the bar branches recompute it to centre their separators.
            int iMarginBlock = (int)(iOffsetY * 0.5);
            int iLeft;
            int iTop;

            // Block shapes: titles are left-aligned and values right-aligned, so width = widest
            // (value + widest title) + 50. For example, titles 60 and 110 with values 40 and 50
            // give max(150, 160) + 50 = 210. Bar shapes sum all item widths and add separator gaps
            // and end spaces.
            switch (realtimeMonitorShape)
            {
                case RealtimeMonitorShape.BlockSmall:
                    {
                        // BlockSmall shows only FPS and battery.
                        int[] k_width = { (int)sizeFPS.X, (int)sizeBattery.X };
                        iTitleWidth = k_width.Max();
                        int[] k_width2 = { (int)sizeFPSText.X + iTitleWidth, (int)sizeBatteryText.X + iTitleWidth };
                        iWidth = k_width2.Max();
                        iWidth += 2 * iMargin;
                    }
                    break;
                case RealtimeMonitorShape.BlockMiddle:
                    {
                        int[] k_width;
                        if (showCPUPowerConsumption)
                        {
                            // BlockMiddle adds CPU power (when enabled) and system power.
                            k_width = new int[] { (int)sizeFPS.X, (int)sizeBattery.X, (int)sizeCPUPower.X, (int)sizeSystem.X };
                        }
                        else
                        {
                            k_width = new int[] { (int)sizeFPS.X, (int)sizeBattery.X, (int)sizeSystem.X };
                        }
                        iTitleWidth = k_width.Max();
                        int[] k_width2;
                        if (showCPUPowerConsumption)
                        {
                            k_width2 = new int[] { (int)sizeFPSText.X + iTitleWidth, (int)sizeBatteryText.X + iTitleWidth, (int)sizeCPUPowerConsumption.X + iTitleWidth, (int)sizeSystemText.X + iTitleWidth };
                        }
                        else
                        {
                            k_width2 = new int[] { (int)sizeFPSText.X + iTitleWidth, (int)sizeBatteryText.X + iTitleWidth, (int)sizeSystemText.X + iTitleWidth };
                        }

                        iWidth = k_width2.Max();
                        iWidth += 2 * iMargin;
                    }
                    break;
                case RealtimeMonitorShape.BlockLarge:
                    {
                        int[] k_width;
                        if (showCPUPowerConsumption)
                        {
                            k_width = new int[] { (int)sizeFPS.X, (int)sizeBattery.X, (int)sizeCPUPower.X, (int)sizeSystem.X, (int)sizeCPUUse.X, (int)sizeGPUUse.X, (int)sizeFanSpeed.X };
                        }
                        else
                        {
                            k_width = new int[] { (int)sizeFPS.X, (int)sizeBattery.X, (int)sizeSystem.X, (int)sizeCPUUse.X, (int)sizeGPUUse.X, (int)sizeFanSpeed.X };
                        }

                        iTitleWidth = k_width.Max();
                        int[] k_width2;
                        if (showCPUPowerConsumption)
                        {
                            k_width2 = new int[] { (int)sizeFPSText.X + iTitleWidth, (int)sizeBatteryText.X + iTitleWidth, (int)sizeCPUPowerConsumption.X + iTitleWidth, (int)sizeSystemText.X + iTitleWidth, (int)sizeCPUUsage.X + iTitleWidth, (int)sizeGPUUsage.X + iTitleWidth, (int)sizeFanSpeedText.X + iTitleWidth };
                        }
                        else
                        {
                            k_width2 = new int[] { (int)sizeFPSText.X + iTitleWidth, (int)sizeBatteryText.X + iTitleWidth, (int)sizeSystemText.X + iTitleWidth, (int)sizeCPUUsage.X + iTitleWidth, (int)sizeGPUUsage.X + iTitleWidth, (int)sizeFanSpeedText.X + iTitleWidth };

                        }

                        iWidth = k_width2.Max();
                        iWidth += 2 * iMargin;
                    }

                    break;
                case RealtimeMonitorShape.BarSmall:
                    {
                        // Two items joined by one separator with 15 pixels on each side, plus 30
                        // at each end. For example, (80 + 60) + (110 + 50) + 30 + 60 = 390.
                        int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X };
                        iWidth = k_width.Sum();
                        iWidth += (iSeperatorWidth * 2);
                        iWidth += 2 * iSpace;
                    }

                    break;
                case RealtimeMonitorShape.BarMiddle:
                    {
                        if (bCharging)
                        {

                            if (showCPUPowerConsumption)
                            {
                                // BarMiddle items: FPS, battery, optional CPU power and system
                                // power when bCharging is set.
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeCPUPowerConsumption.X + (int)sizeCPUPower.X, (int)sizeSystemText.X + (int)sizeSystem.X };
                                iWidth = k_width.Sum();
                            }
                            else
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeSystemText.X + (int)sizeSystem.X };
                                iWidth = k_width.Sum();
                            }
                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeCPUPowerConsumption.X + (int)sizeCPUPower.X };
                                iWidth = k_width.Sum();
                            }
                            else
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X };
                                iWidth = k_width.Sum();
                            }
                        }

                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                // Each gap between neighbouring items costs two separator widths,
                                // so n items add 2 × (n − 1) × 15. Four items add 6 × 15 = 90.
                                iWidth += (iSeperatorWidth * 6);
                            }
                            else
                            {
                                iWidth += (iSeperatorWidth * 4);
                            }

                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iWidth += (iSeperatorWidth * 4);
                            }
                            else
                            {
                                iWidth += (iSeperatorWidth * 2);
                            }
                        }
                        iWidth += 2 * iSpace;
                    }

                    break;
                case RealtimeMonitorShape.BarLarge:
                    {
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeCPUPowerConsumption.X + (int)sizeCPUPower.X, (int)sizeSystemText.X + (int)sizeSystem.X, (int)sizeCPUUsage.X + (int)sizeCPUUse.X, (int)sizeGPUUsage.X + (int)sizeGPUUse.X, (int)sizeFanSpeedText.X + (int)sizeFanSpeed.X };
                                iWidth = k_width.Sum();
                            }
                            else
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeSystemText.X + (int)sizeSystem.X, (int)sizeCPUUsage.X + (int)sizeCPUUse.X, (int)sizeGPUUsage.X + (int)sizeGPUUse.X, (int)sizeFanSpeedText.X + (int)sizeFanSpeed.X };
                                iWidth = k_width.Sum();
                            }


                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeCPUPowerConsumption.X + (int)sizeCPUPower.X, (int)sizeCPUUsage.X + (int)sizeCPUUse.X, (int)sizeGPUUsage.X + (int)sizeGPUUse.X, (int)sizeFanSpeedText.X + (int)sizeFanSpeed.X };
                                iWidth = k_width.Sum();
                            }
                            else
                            {
                                int[] k_width = { (int)sizeFPSText.X + (int)sizeFPS.X, (int)sizeBatteryText.X + (int)sizeBattery.X, (int)sizeCPUUsage.X + (int)sizeCPUUse.X, (int)sizeGPUUsage.X + (int)sizeGPUUse.X, (int)sizeFanSpeedText.X + (int)sizeFanSpeed.X };
                                iWidth = k_width.Sum();
                            }
                        }

                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                iWidth += (iSeperatorWidth * 12);
                            }
                            else
                            {
                                iWidth += (iSeperatorWidth * 10);
                            }

                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iWidth += (iSeperatorWidth * 10);
                            }
                            else
                            {
                                iWidth += (iSeperatorWidth * 8);
                            }
                        }
                        iWidth += 2 * iSpace;
                    }
                    break;
            }

            // The window is kept at full screen size on every frame; the panel coordinates below
            // are screen pixels.
            _window.Width = screenWidth;
            _window.Height = screenHeight;

            // Sets the panel's top-left corner. The horizontal position depends on the corner; the
            // vertical position for bottom corners is replaced inside each shape branch once the
            // panel height is known.
            switch (realtimeMonitorPosition)
            {
                case RealtimeMonitorPosition.UpperLeft:
                    iLeft = 0;
                    iTop = 0;
                    break;
                case RealtimeMonitorPosition.UpperMiddle:
                    // Centred: a 1920-pixel screen and a 400-pixel panel give (1920 − 400) × 0.5 =
                    // 760.
                    iLeft = (int)((screenWidth - iWidth) * 0.5);
                    iTop = 0;
                    break;
                case RealtimeMonitorPosition.UpperRight:
                    iLeft = screenWidth - iWidth;
                    iTop = 0;
                    break;
                case RealtimeMonitorPosition.BottomLeft:
                    iLeft = 0;
                    // The window height equals screenHeight here, so this is 0 until the shape
                    // branch sets screenHeight − iHeight.
                    iTop = screenHeight - _window.Height;
                    break;
                case RealtimeMonitorPosition.BottomMiddle:
                    iLeft = (int)((screenWidth - iWidth) * 0.5);
                    iTop = screenHeight - _window.Height;
                    break;
                case RealtimeMonitorPosition.BottomRight:
                    iLeft = screenWidth - iWidth;
                    iTop = screenHeight - _window.Height;
                    break;
                default:
                    iLeft = 0;
                    iTop = 0;
                    break;
            }

            // Theme brushes are created again on every frame. The earlier brushes under the same
            // keys are disposed before they are replaced in the dictionary.
            foreach (var key in new[] { "title", "info", "backcolor_block", "backcolor_bar", "seperator" })
                _brushes[key].Dispose();
            // Picks title and background colours for the current skin theme on every frame, so a
            // theme change applies on the next frame. The info colour is the same in both themes.
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                _brushes["title"] = gfx.CreateSolidBrush(255, 255, 255);
                _brushes["info"] = gfx.CreateSolidBrush(0, 229, 255);
                _brushes["backcolor_block"] = gfx.CreateSolidBrush(0, 0, 0, 127);
                _brushes["backcolor_bar"] = gfx.CreateSolidBrush(0, 0, 0, 153);
                _brushes["seperator"] = gfx.CreateSolidBrush(255, 255, 255, 51);
            }
            else
            {
                // The light theme uses black titles on a light grey translucent background.
                _brushes["title"] = gfx.CreateSolidBrush(0x00, 0x00, 0x00);
                _brushes["info"] = gfx.CreateSolidBrush(0, 229, 255);
                _brushes["backcolor_block"] = gfx.CreateSolidBrush(0xcf, 0xcf, 0xcf, 153);
                _brushes["backcolor_bar"] = gfx.CreateSolidBrush(0xcf, 0xcf, 0xcf, 153);
                _brushes["seperator"] = gfx.CreateSolidBrush(0xff, 0xff, 0xff, 51);

            }



            // Running x position for bar layouts, moved right as each title, value and separator
            // is drawn.
            int iCurrentPositionX = 0;
            switch (realtimeMonitorShape)
            {
                case RealtimeMonitorShape.BlockSmall:
                    {
                        // Two rows plus top and bottom padding; a 27-pixel line and 13-pixel
                        // padding give 80.
                        iHeight = 2 * iOffsetY + (int)(sizeGPUUse.Y * 2);
                        // Bottom positions put the panel flush with the screen's bottom edge,
                        // using this shape's height.
                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }
                        // GameOverlay takes left, top, right and bottom here, not a width and
                        // height; the corner radius is 5.
                        gfx.FillRoundedRectangle(_brushes["backcolor_block"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        // The title is drawn at the left margin with its ':' removed.
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY, sFPSTitle.Replace(":", ""));
                        // The value is right-aligned: its measured width is subtracted from the
                        // panel's right edge minus the margin.
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeFPSText.X, iTop + iOffsetY, sFPSTitleText.Replace(sFPSTitle, " "));

                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeBatteryText.X, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));
                    }
                    break;
                case RealtimeMonitorShape.BlockMiddle:
                    {
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                // Row count: FPS, battery, optional CPU power and, when bCharging
                                // is set, system power. That gives 4, 3, 3 or 2 rows.
                                iHeight = (int)(2 * iOffsetY + sizeFPS.Y * 4);
                            }
                            else
                            {
                                iHeight = (int)(2 * iOffsetY + sizeFPS.Y * 3);
                            }
                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iHeight = (int)(2 * iOffsetY + sizeFPS.Y * 3);
                            }
                            else
                            {
                                iHeight = (int)(2 * iOffsetY + sizeFPS.Y * 2);
                            }
                        }

                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }

                        gfx.FillRoundedRectangle(_brushes["backcolor_block"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY, sFPSTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeFPSText.X, iTop + iOffsetY, sFPSTitleText.Replace(sFPSTitle, " "));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeBatteryText.X, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));
                        if (showCPUPowerConsumption)
                        {
                            // The CPU power row is the third row (index 2).
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeCPUPower.Y * 2, sCPUPowerConsumptionTitle.Replace(":", ""));
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeCPUPowerConsumption.X, iTop + iOffsetY + sizeCPUPower.Y * 2, sCPUPowerConsumptionText.Replace(sCPUPowerConsumptionTitle, " "));
                        }

                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                // The system power row moves up one row when the CPU power row is
                                // hidden.
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeSystem.Y * 3, sSystemPowerConsumptionTitle.Replace(":", ""));
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeSystemText.X, iTop + iOffsetY + sizeSystem.Y * 3, sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                            }
                            else
                            {
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeSystem.Y * 2, sSystemPowerConsumptionTitle.Replace(":", ""));
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeSystemText.X, iTop + iOffsetY + sizeSystem.Y * 2, sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                            }

                        }

                    }
                    break;
                case RealtimeMonitorShape.BlockLarge:
                    {
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                // Seven rows at most: the four middle rows, then CPU, GPU and fan.
                                // Each optional row that is left out removes one row.
                                iHeight = (int)(2 * iOffsetY + (sizeFPS.Y * 7));
                            }
                            else
                            {
                                iHeight = (int)(2 * iOffsetY + (sizeFPS.Y * 6));
                            }

                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iHeight = (int)(2 * iOffsetY + (sizeFPS.Y * 6));
                            }
                            else
                            {
                                iHeight = (int)(2 * iOffsetY + (sizeFPS.Y * 5));
                            }
                        }
                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }

                        gfx.FillRoundedRectangle(_brushes["backcolor_block"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY, sFPSTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeFPSText.X, iTop + iOffsetY, sFPSTitleText.Replace(sFPSTitle, " "));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeBatteryText.X, iTop + iOffsetY + sizeBattery.Y, sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));
                        if (showCPUPowerConsumption)
                        {
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeCPUPower.Y * 2, sCPUPowerConsumptionTitle.Replace(":", ""));
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeCPUPowerConsumption.X, iTop + iOffsetY + sizeCPUPower.Y * 2, sCPUPowerConsumptionText.Replace(sCPUPowerConsumptionTitle, " "));
                        }

                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeSystem.Y * 3, sSystemPowerConsumptionTitle.Replace(":", ""));
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeSystemText.X, iTop + iOffsetY + sizeSystem.Y * 3, sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                            }
                            else
                            {
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iOffsetY + sizeSystem.Y * 2, sSystemPowerConsumptionTitle.Replace(":", ""));
                                gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeSystemText.X, iTop + iOffsetY + sizeSystem.Y * 2, sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                            }

                        }
                        // Vertical offset of the CPU row: row index times line height, plus
                        // padding. For example, index 4 with a 27-pixel line and 13-pixel padding
                        // gives 121.
                        float iTopTemp = sizeCPUUse.Y;
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp = iTopTemp *= (4);
                            }
                            else
                            {
                                iTopTemp = iTopTemp *= (3);
                            }
                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp = iTopTemp *= 3;
                            }
                            else
                            {
                                iTopTemp = iTopTemp *= 2;
                            }
                        }
                        iTopTemp = iTopTemp += iOffsetY;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iTopTemp, sCPUUsageFrequencyTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeCPUUsage.X, iTop + iTopTemp, sCPUUsageFrequencyText.Replace(sCPUUsageFrequencyTitle, " "));

                        // The GPU row sits one row below the CPU row in every case.
                        iTopTemp = sizeGPUUse.Y;
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp = iTopTemp *= (5);
                            }
                            else
                            {
                                iTopTemp = iTopTemp *= (4);
                            }
                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp = iTopTemp *= 4;
                            }
                            else
                            {
                                iTopTemp = iTopTemp *= 3;
                            }
                        }
                        iTopTemp = iTopTemp += iOffsetY;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iTopTemp, sGPUUsageFrequencyTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeGPUUsage.X, iTop + iTopTemp, sGPUUsageFrequencyText.Replace(sGPUUsageFrequencyTitle, " "));

                        // The fan row follows the GPU row and draws the cached fanRPM text.
                        iTopTemp = sizeFanSpeed.Y;
                        if (bCharging)
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp *= (6);
                            }
                            else
                            {
                                iTopTemp *= (5);
                            }
                        }
                        else
                        {
                            if (showCPUPowerConsumption)
                            {
                                iTopTemp *= 5;
                            }
                            else
                            {
                                iTopTemp *= 4;
                            }
                        }
                        iTopTemp = iTopTemp += iOffsetY;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iLeft + iMargin, iTop + iTopTemp, sFanRPMTitle.Replace(":", ""));
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iLeft + iWidth - iMargin - sizeFanSpeedText.X, iTop + iTopTemp, fanRPM.Replace(sFanRPMTitle, " "));

                    }
                    break;
                case RealtimeMonitorShape.BarSmall:
                    {
                        // One line plus padding; text is drawn half a padding below the top. For
                        // example, 27 + 13 = 40, with text at 6.
                        iHeight = iOffsetY + (int)(sizeGPUUse.Y);
                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }
                        gfx.FillRoundedRectangle(_brushes["backcolor_bar"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        //FPS
                        iCurrentPositionX += iLeft + iSpace;
                        // Each item is drawn as a title at the cursor, then the value right after
                        // the title's measured width.
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeFPS.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitleText.Replace(sFPSTitle, " "));
                        //seperator
                        iCurrentPositionX += iSeperatorWidth;
                        iCurrentPositionX += (int)sizeFPSText.X;
                        // Centres the separators on the text line: for example, (40 − 27) × 0.5
                        // gives 6, so a separator spans top + 6 to top + 34.
                        iMarginBlock = (int)((iHeight - sizeFPS.Y) * 0.5);
                        // Separators are 2 pixels wide, with 15 pixels of gap added before and
                        // after each one.
                        gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        //battery
                        iCurrentPositionX += iSeperatorWidth;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeBattery.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));

                    }
                    break;
                case RealtimeMonitorShape.BarMiddle:
                    {
                        iHeight = iOffsetY + (int)(sizeGPUUse.Y);
                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }

                        gfx.FillRoundedRectangle(_brushes["backcolor_bar"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        //FPS
                        iCurrentPositionX += iLeft + iSpace;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeFPS.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitleText.Replace(sFPSTitle, " "));
                        //seperator
                        iCurrentPositionX += iSeperatorWidth;
                        iCurrentPositionX += (int)sizeFPSText.X;
                        iMarginBlock = (int)((iHeight - sizeFPS.Y) * 0.5);
                        gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        //battery
                        iCurrentPositionX += iSeperatorWidth;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeBattery.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));
                        // The cursor passes the battery value before the next separator. This
                        // block is skipped entirely when CPU power is hidden.
                        if (showCPUPowerConsumption)
                        {
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeBatteryText.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                            //CPU Power
                            iCurrentPositionX += iSeperatorWidth;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUPowerConsumptionTitle.Replace(":", ""));
                            iCurrentPositionX += (int)sizeCPUPower.X;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUPowerConsumptionText.Replace(sCPUPowerConsumptionTitle, " "));

                        }
                        // The cursor steps over the CPU power value's width before the separator
                        // that leads to system power.
                        if (bCharging)
                        {
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeCPUPowerConsumption.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                            iCurrentPositionX += iSeperatorWidth;
                            //System Power
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sSystemPowerConsumptionTitle.Replace(":", ""));
                            iCurrentPositionX += (int)sizeSystem.X;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                        }
                    }
                    break;
                case RealtimeMonitorShape.BarLarge:
                    {

                        // BarLarge continues the BarMiddle sequence with CPU, GPU and fan items,
                        // all on one line.
                        iHeight = iOffsetY + (int)(sizeGPUUse.Y);
                        switch (realtimeMonitorPosition)
                        {
                            case RealtimeMonitorPosition.BottomLeft:
                            case RealtimeMonitorPosition.BottomMiddle:
                            case RealtimeMonitorPosition.BottomRight:
                                {
                                    iTop = screenHeight - iHeight;
                                }
                                break;
                        }


                        gfx.FillRoundedRectangle(_brushes["backcolor_bar"], iLeft, iTop, iLeft + iWidth, iTop + iHeight, 5);
                        //FPS
                        iCurrentPositionX += iLeft + iSpace;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeFPS.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFPSTitleText.Replace(sFPSTitle, " "));
                        //seperator
                        iCurrentPositionX += iSeperatorWidth;
                        iCurrentPositionX += (int)sizeFPSText.X;
                        iMarginBlock = (int)((iHeight - sizeFPS.Y) * 0.5);
                        gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        //battery
                        iCurrentPositionX += iSeperatorWidth;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeBattery.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sBatteryCapacityText.Replace(sBatteryCapacityTitle, " "));
                        // Same CPU power step as in BarMiddle.
                        if (showCPUPowerConsumption)
                        {
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeBatteryText.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                            //CPU Power consumption
                            iCurrentPositionX += iSeperatorWidth;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUPowerConsumptionTitle.Replace(":", ""));
                            iCurrentPositionX += (int)sizeCPUPower.X;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUPowerConsumptionText.Replace(sCPUPowerConsumptionTitle, " "));

                        }
                        // When bCharging is set, system power is drawn, followed by a separator
                        // before the CPU item.
                        if (bCharging)
                        {
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeCPUPowerConsumption.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);

                            //System Power
                            iCurrentPositionX += iSeperatorWidth;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sSystemPowerConsumptionTitle.Replace(":", ""));
                            iCurrentPositionX += (int)sizeSystem.X;
                            gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sSystemPowerConsumptionText.Replace(sSystemPowerConsumptionTitle, " "));
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeSystemText.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        }
                        else
                        {
                            // Without the system power item, a single separator follows the CPU
                            // power value.
                            iCurrentPositionX += iSeperatorWidth;
                            iCurrentPositionX += (int)sizeCPUPowerConsumption.X;
                            gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        }
                        // From here the CPU, GPU and fan items are drawn the same way in every
                        // case.
                        iCurrentPositionX += iSeperatorWidth;
                        //CPU Usage
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUUsageFrequencyTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeCPUUse.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sCPUUsageFrequencyText.Replace(sCPUUsageFrequencyTitle, " "));

                        iCurrentPositionX += iSeperatorWidth;
                        iCurrentPositionX += (int)sizeCPUUsage.X;
                        gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        //GPU Usage
                        iCurrentPositionX += iSeperatorWidth;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sGPUUsageFrequencyTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeGPUUse.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sGPUUsageFrequencyText.Replace(sGPUUsageFrequencyTitle, " "));

                        iCurrentPositionX += iSeperatorWidth;
                        iCurrentPositionX += (int)sizeGPUUsage.X;
                        gfx.FillRectangle(_brushes["seperator"], iCurrentPositionX, iTop + iMarginBlock, iCurrentPositionX + 2, iTop + iHeight - iMarginBlock);
                        //Fan RPM
                        iCurrentPositionX += iSeperatorWidth;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["title"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), sFanRPMTitle.Replace(":", ""));
                        iCurrentPositionX += (int)sizeFanSpeed.X;
                        gfx.DrawTextWithBackground(_fonts["osd_display"], _brushes["info"], _brushes["transparent"], iCurrentPositionX, iTop + (int)(iOffsetY * 0.5), fanRPM.Replace(sFanRPMTitle, " "));

                    }
                    break;
                default:
                    break;
            }

            // At 10 FPS the flush runs every 50 drawn frames, about every five seconds while
            // visible. The exact equality test uses the window's current FPS.
            iFlushMemoryTime++;
            if (iFlushMemoryTime == 5 * _window.FPS)
            {
                FlushMemory();
                iFlushMemoryTime = 0;
            }

            // The seed changes only on the first frame, or once FrameTime has moved more than 2500
            // past the stored value.
            if (_lastRandomSet == 0 || e.FrameTime - _lastRandomSet > 2500)
            {
                _lastRandomSet = e.FrameTime;
            }
            // A new generator is made every frame from the same seed, so frames within one seed
            // period get the same random sequence.
            _random = new Random((int)_lastRandomSet);
        }

        /// <summary>
        /// Calls one delegate from _randomFigures chosen with _random. With an empty list, Next(0,
        /// 0) returns 0 and the index throws.
        /// </summary>
        private void DrawRandomFigure(GameOverlay.Drawing.Graphics gfx, float x, float y)
        {
            _randomFigures[_random.Next(0, _randomFigures.Count)](gfx, x, y);
        }

        /// <summary>
        /// Create starts the overlay window; Join blocks the calling thread until the window's
        /// thread ends.
        /// </summary>
        public void Run()
        {
            _window.Create();
            _window.Join();
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization. It is
        /// the only place in this class that calls TerminateADLX.
        /// </summary>
        ~DalveZo()
        {
            WriteLog("Enter Deconstructor");
            // Called whether or not InitializeADLX ever succeeded.
            TerminateADLX();
            WriteLog("TerminateADLX End");
            Dispose(false);
        }

        /// <summary>
        /// Forces a full collection, waits for finalizers, then trims the working set. Failures are
        /// ignored. It runs every few seconds while drawing and whenever the overlay is hidden by a
        /// registry change.
        /// </summary>
        private void FlushMemory()
        {
            try
            {
                // Waiting for finalizers after the collection lets objects freed by finalizers be
                // reclaimed before the trim.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Both sizes set to -1 trims as many pages as possible from the working set.
                    SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Refreshes the static scale factor and primary screen size; called at startup on a thread
        /// and after every display change.
        /// </summary>
        private static void GetVariables()
        {
            scaleFactor = GetScaleFactor();
            screenWidth = Screen.PrimaryScreen.Bounds.Width;
            screenHeight = Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// Uses the cached size, so the result can be stale until GetVariables has run.
        /// </summary>
        public static bool IsDisplayVertical()
        {
            if (screenHeight > screenWidth)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Off, and any cast value outside the six shapes, hides the window and stops both timers;
        /// each of the six shapes shows it and starts them. _window and both timers must exist.
        /// </summary>
        private void ChangeInfoTimerStateDependsOnRealtimeMonitorShapAndPosition()
        {
            switch (realtimeMonitorShape)
            {
                case RealtimeMonitorShape.Off:
                // Unlisted shape values share the Off body.
                default:
                    {
                        _window.IsVisible = false;
                        _timerGetInformation.Enabled = false;
                        _timerGetGPUUsage.Enabled = false;
                    }
                    break;
                case RealtimeMonitorShape.BlockSmall:
                case RealtimeMonitorShape.BlockMiddle:
                case RealtimeMonitorShape.BlockLarge:
                case RealtimeMonitorShape.BarSmall:
                case RealtimeMonitorShape.BarMiddle:
                case RealtimeMonitorShape.BarLarge:
                    {
                        _window.IsVisible = true;
                        _timerGetInformation.Enabled = true;
                        _timerGetGPUUsage.Enabled = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Returns the board product text from the BIOS registry key, or "ReadRegistryERROR" when
        /// it cannot be read. It is called every frame and on every power read.
        /// </summary>
        public static string GetModel()
        {
            string biosPath = @"HARDWARE\DESCRIPTION\System\BIOS";
            return ReadRegistry("LM", biosPath, "BaseBoardProduct");
        }

        /// <summary>
        /// Case-insensitive containment test. The sentinel text returned on a failed read does not
        /// match, so a missing value gives false.
        /// </summary>
        public static bool IsModel1T91()
        {
            string biosPath = @"HARDWARE\DESCRIPTION\System\BIOS";
            string model = ReadRegistry("LM", biosPath, "BaseBoardProduct");
            WriteLog("IsModel1T91 model : " + model);
            if (model.ToUpper().Contains("1T91"))
            {
                return true;
            }
            return false;
        }

        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose(bool) call a no-op.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Disposes the window whether called from Dispose or from the finalizer; the disposing
        /// flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                _window.Dispose();

                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the window once, stops the finalizer from running, then disposes ipf when it
        /// exists.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // After this, the finalizer, and with it TerminateADLX, no longer runs for this
            // instance.
            GC.SuppressFinalize(this);

            if (ipf != null)
            {
                ipf.Dispose();
            }

        }
        #endregion


        /// <summary>
        /// Picks the resource strings for the UI culture's LCID, using the _de, _es, _fr and other
        /// suffixed sets; any unlisted LCID gets the _en set. It runs on a background thread, so
        /// labels can change between frames.
        /// </summary>
        private static void GetMultiLanguageString()
        {
            // The power label uses the APU wording on boards whose model contains 1T8K; every
            // language branch repeats this choice.
            bool isSingleAPU = GetModel().ToUpper().Contains("1T8K");
            // For example, LCID 1041 selects the _ja strings and 1033 falls to the default _en
            // strings.
            switch (iUILCID)
            {
                case 1031:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_de;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_de;
                        sCPUTemperature = Resources.String_CPU_Temperature_de;
                        sFPS = Resources.String_FPS_de;
                        sFanRPM = Resources.String_Fan_RPM_de;
                        sBatteryCapacity = Resources.String_Battery_Capacity_de;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_de;
                        sCalculating = Resources.String_Calculating_de;
                        sCharging = Resources.String_System_Power_Charging_de;
                        // Same model-based choice as every other branch, made with the value
                        // computed once above.
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_de;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_de;
                        }
                    }
                    break;

                case 3082:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_es;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_es;
                        sCPUTemperature = Resources.String_CPU_Temperature_es;
                        sFPS = Resources.String_FPS_es;
                        sFanRPM = Resources.String_Fan_RPM_es;
                        sBatteryCapacity = Resources.String_Battery_Capacity_es;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_es;
                        sCalculating = Resources.String_Calculating_es;
                        sCharging = Resources.String_System_Power_Charging_es;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_es;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_es;
                        }
                    }
                    break;

                case 1036:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_fr;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_fr;
                        sCPUTemperature = Resources.String_CPU_Temperature_fr;
                        sFPS = Resources.String_FPS_fr;
                        sFanRPM = Resources.String_Fan_RPM_fr;
                        sBatteryCapacity = Resources.String_Battery_Capacity_fr;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_fr;
                        sCalculating = Resources.String_Calculating_fr;
                        sCharging = Resources.String_System_Power_Charging_fr;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_fr;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_fr;
                        }
                    }
                    break;

                case 1040:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_it;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_it;
                        sCPUTemperature = Resources.String_CPU_Temperature_it;
                        sFPS = Resources.String_FPS_it;
                        sFanRPM = Resources.String_Fan_RPM_it;
                        sBatteryCapacity = Resources.String_Battery_Capacity_it;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_it;
                        sCalculating = Resources.String_Calculating_it;
                        sCharging = Resources.String_System_Power_Charging_it;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_it;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_it;
                        }
                    }
                    break;

                case 1041:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_ja;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_ja;
                        sCPUTemperature = Resources.String_CPU_Temperature_ja;
                        sFPS = Resources.String_FPS_ja;
                        sFanRPM = Resources.String_Fan_RPM_ja;
                        sBatteryCapacity = Resources.String_Battery_Capacity_ja;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_ja;
                        sCalculating = Resources.String_Calculating_ja;
                        sCharging = Resources.String_System_Power_Charging_ja;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_ja;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_ja;
                        }
                    }
                    break;

                case 1042:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_ko;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_ko;
                        sCPUTemperature = Resources.String_CPU_Temperature_ko;
                        sFPS = Resources.String_FPS_ko;
                        sFanRPM = Resources.String_Fan_RPM_ko;
                        sBatteryCapacity = Resources.String_Battery_Capacity_ko;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_ko;
                        sCalculating = Resources.String_Calculating_ko;
                        sCharging = Resources.String_System_Power_Charging_ko;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_ko;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_ko;
                        }
                    }
                    break;

                case 1045:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_pl;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_pl;
                        sCPUTemperature = Resources.String_CPU_Temperature_pl;
                        sFPS = Resources.String_FPS_pl;
                        sFanRPM = Resources.String_Fan_RPM_pl;
                        sBatteryCapacity = Resources.String_Battery_Capacity_pl;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_pl;
                        sCalculating = Resources.String_Calculating_pl;
                        sCharging = Resources.String_System_Power_Charging_pl;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_pl;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_pl;
                        }
                    }
                    break;

                case 2070:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_pt;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_pt;
                        sCPUTemperature = Resources.String_CPU_Temperature_pt;
                        sFPS = Resources.String_FPS_pt;
                        sFanRPM = Resources.String_Fan_RPM_pt;
                        sBatteryCapacity = Resources.String_Battery_Capacity_pt;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_pt;
                        sCalculating = Resources.String_Calculating_pt;
                        sCharging = Resources.String_System_Power_Charging_pt;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_pt;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_pt;
                        }
                    }
                    break;

                case 1055:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_tr;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_tr;
                        sCPUTemperature = Resources.String_CPU_Temperature_tr;
                        sFPS = Resources.String_FPS_tr;
                        sFanRPM = Resources.String_Fan_RPM_tr;
                        sBatteryCapacity = Resources.String_Battery_Capacity_tr;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_tr;
                        sCalculating = Resources.String_Calculating_tr;
                        sCharging = Resources.String_System_Power_Charging_tr;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_tr;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_tr;
                        }
                    }
                    break;

                case 1049:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_ru;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_ru;
                        sCPUTemperature = Resources.String_CPU_Temperature_ru;
                        sFPS = Resources.String_FPS_ru;
                        sFanRPM = Resources.String_Fan_RPM_ru;
                        sBatteryCapacity = Resources.String_Battery_Capacity_ru;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_ru;
                        sCalculating = Resources.String_Calculating_ru;
                        sCharging = Resources.String_System_Power_Charging_ru;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_ru;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_ru;
                        }
                    }
                    break;

                case 1028:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_zh_tw;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_zh_tw;
                        sCPUTemperature = Resources.String_CPU_Temperature_zh_tw;
                        sFPS = Resources.String_FPS_zh_tw;
                        sFanRPM = Resources.String_Fan_RPM_zh_tw;
                        sBatteryCapacity = Resources.String_Battery_Capacity_zh_tw;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_zh_tw;
                        sCalculating = Resources.String_Calculating_zh_tw;
                        sCharging = Resources.String_System_Power_Charging_zh_tw;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_zh_tw;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_zh_tw;
                        }
                    }
                    break;

                case 2052:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_zh_cn;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_zh_cn;
                        sCPUTemperature = Resources.String_CPU_Temperature_zh_cn;
                        sFPS = Resources.String_FPS_zh_cn;
                        sFanRPM = Resources.String_Fan_RPM_zh_cn;
                        sBatteryCapacity = Resources.String_Battery_Capacity_zh_cn;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_zh_cn;
                        sCalculating = Resources.String_Calculating_zh_cn;
                        sCharging = Resources.String_System_Power_Charging_zh_cn;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_zh_cn;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_zh_cn;
                        }
                    }
                    break;

                // Any LCID without a case, including English locales, ends here.
                default:
                    {
                        sCPUUsageFrequency = Resources.String_CPU_Usage_Frequency_en;
                        sGPUUsageFrequency = Resources.String_GPU_Usage_Frequency_en;
                        sCPUTemperature = Resources.String_CPU_Temperature_en;
                        sFPS = Resources.String_FPS_en;
                        sFanRPM = Resources.String_Fan_RPM_en;
                        sBatteryCapacity = Resources.String_Battery_Capacity_en;
                        sSystemPowerConsumption = Resources.String_System_Power_Consumption_en;
                        sCalculating = Resources.String_Calculating_en;
                        sCharging = Resources.String_System_Power_Charging_en;
                        if (isSingleAPU)
                        {
                            sCPUPowerConsumption = Resources.String_APU_Power_Consumption_en;
                        }
                        else
                        {
                            sCPUPowerConsumption = Resources.String_CPU_Power_Consumption_en;
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Starts a WMI watcher for changes to one named value under an HKEY_LOCAL_MACHINE key.
        /// Events call RegistryValueChanged_RealTimeMonitor on a WMI thread. Only
        /// ManagementException is handled here; other exceptions propagate to the constructor's
        /// catch.
        /// </summary>
        private void RegistryKeyMonitor_RealTimeMonitor(string keyPath, string keyValue)
        {
            try
            {
                ManagementEventWatcher watcher = new ManagementEventWatcher();
                // Backslashes are doubled for the WQL string literal, so SOFTWARE\A becomes
                // SOFTWARE\\A in the query.
                WqlEventQuery query = new WqlEventQuery(
      "SELECT * FROM RegistryValueChangeEvent " +
      "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
      "AND KeyPath = '" + keyPath.Replace("\\", "\\\\") + "' " +
      "AND ValueName='" + keyValue + "'"
  );
                watcher.Query = query;

                Console.WriteLine("Waiting for an event...");
                watcher.EventArrived += new EventArrivedEventHandler(RegistryValueChanged_RealTimeMonitor);
                // The watcher is kept only in a local variable after it starts.
                watcher.Start();
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
            }
        }

        /// <summary>
        /// Re-reads the display mode after a change and applies it: 1, 2 and 3 show the window,
        /// anything else hides it and trims memory. It ignores the shape setting, so whichever
        /// handler runs last decides visibility.
        /// </summary>
        private void RegistryValueChanged_RealTimeMonitor(object sender, EventArrivedEventArgs e)
        {
            string sReadRegistry = ReadRegistry(mibeToMonitorRootRegistry, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitor);
            try
            {
                // A non-numeric value, including the read-error sentinel, falls back to mode 4.
                iOSDInfoMode = Convert.ToInt32(sReadRegistry);
            }
            catch
            {
                iOSDInfoMode = 4;
            }
            ChangeInfoTimerStateDependsOnRealtimeMonitor();
            // The show and hide calls repeat what the timer method just set, using the raw text
            // rather than the parsed mode.
            if (sReadRegistry == "1")
            {
                _window.Show();
            }
            else if (sReadRegistry == "2")
            {
                _window.Show();
            }
            else if (sReadRegistry == "3")
            {
                _window.Show();
            }
            else
            {
                // Hiding also trims memory, because the draw handler stops flushing while hidden.
                _window.Hide();
                FlushMemory();
            }
        }
        /// <summary>
        /// Same watcher pattern as RegistryKeyMonitor_RealTimeMonitor, for the "shape.position"
        /// value.
        /// </summary>
        private void RegistryKeyMonitor_RealTimeMonitorShapAndPosition(string keyPath, string keyValue)
        {
            try
            {
                ManagementEventWatcher watcher = new ManagementEventWatcher();
                WqlEventQuery query = new WqlEventQuery(
      "SELECT * FROM RegistryValueChangeEvent " +
      "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
      "AND KeyPath = '" + keyPath.Replace("\\", "\\\\") + "' " +
      "AND ValueName='" + keyValue + "'"
  );
                watcher.Query = query;

                Console.WriteLine("Waiting for an event...");
                watcher.EventArrived += new EventArrivedEventHandler(RegistryValueChanged_RealTimeMonitorShapeAndPosition);
                watcher.Start();
            }
            catch (ManagementException e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
            }
        }

        /// <summary>
        /// Parses "shape.position" after a change. For example, "5.3" gives BarMiddle at
        /// UpperRight. A value with no '.' throws on the second index, which shows a message box,
        /// resets to Off at UpperLeft and hides the overlay.
        /// </summary>
        private void RegistryValueChanged_RealTimeMonitorShapeAndPosition(object sender, EventArrivedEventArgs e)
        {
            string sReadRegistry = ReadRegistry(mibeToMonitorRootRegistry, mibeToMonitorRegistry, mibeToMonitorRegistryValue_RealTimeMonitorShapeAndPosition);
            try
            {
                string[] sReadRegistry_split = sReadRegistry.Split('.');
                realtimeMonitorShape = (RealtimeMonitorShape)Convert.ToInt32(sReadRegistry_split[0]);
                // The position is parsed here only; the constructor ignores this part.
                realtimeMonitorPosition = (RealtimeMonitorPosition)Convert.ToInt32(sReadRegistry_split[1]);

            }
            catch (Exception ex)
            {
                // The message box blocks this event thread until it is dismissed.
                MessageBox.Show("RegistryValueChanged_RealTimeMonitorShapeAndPosition exception : " + sReadRegistry + ex.ToString());
                realtimeMonitorShape = RealtimeMonitorShape.Off;
                realtimeMonitorPosition = RealtimeMonitorPosition.UpperLeft;
            }
            ChangeInfoTimerStateDependsOnRealtimeMonitorShapAndPosition();
            // Off zeroes the window size as well as hiding it. The draw handler restores
            // full-screen size on the first frame drawn after the overlay is shown again.
            if (realtimeMonitorShape == RealtimeMonitorShape.Off)
            {
                _window.Width = 0;
                _window.Height = 0;
                _window.Hide();
                FlushMemory();
            }
            else
            {
                _window.Show();
            }
        }
        /// <summary>
        /// Reads a value as text from the root given by "LM" or "CU"; any other root, a missing
        /// key, a missing value or an exception gives "ReadRegistryERROR". Callers test for that
        /// exact text. A DWORD 5 comes back as "5".
        /// </summary>
        public static string ReadRegistry(string sRoot, string sKeyName, string sValueName)
        {
            string sReturnString = "ReadRegistryERROR";
            try
            {
                RegistryKey regkey = null;
                // An unknown root leaves regkey null and takes the error path below.
                switch (sRoot)
                {
                    case "LM":
                        regkey = Registry.LocalMachine.OpenSubKey(sKeyName);
                        break;
                    case "CU":
                        regkey = Registry.CurrentUser.OpenSubKey(sKeyName);
                        break;
                    default:
                        break;
                }

                if (regkey != null)
                {
                    // GetValue returns null for a missing value, which is also mapped to the
                    // sentinel.
                    object obj = regkey.GetValue(sValueName);
                    if (obj != null)
                    {
                        sReturnString = obj.ToString();
                    }
                    else
                    {
                        sReturnString = "ReadRegistryERROR";
                    }
                }
                else
                {
                    sReturnString = "ReadRegistryERROR";
                }
            }
            catch (Exception)
            {
                sReturnString = "ReadRegistryERROR";
            }
            return sReturnString;
        }

        /// <summary>
        /// Computes the primary display's current mode width divided by its screen bounds width.
        /// For example, a 3840 mode with 2560 bounds gives 1.5. Any exception, including a zero
        /// bounds width, returns 1.00.
        /// </summary>
        private static float GetScaleFactor()
        {
            try
            {
                float dpi = 1.00f;
                Screen[] screens = Screen.AllScreens;
                foreach (var screen in screens)
                {
                    if (screen.Primary)
                    {
                        // dmSize must hold the struct size before the call so the API knows how
                        // much of the struct it may fill.
                        DEVMODE dm = new DEVMODE();
                        dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                        // The return value is not checked; if the call fills nothing, dmPelsWidth
                        // stays 0 and the ratio is 0.
                        EnumDisplaySettings(screen.DeviceName, -1, ref dm);
                        // Decimal division, then rounding to two places, before converting to
                        // float.
                        dpi = (float)Math.Round(Decimal.Divide(dm.dmPelsWidth, screen.Bounds.Width), 2);
                    }
                }
                return dpi;
            }
            catch
            {
                return 1.00f;
            }

        }

        /// <summary>
        /// Cdecl imports from GPUPower.dll: initialisation on a constructor thread, termination in
        /// the finalizer, and GetGPUPower read each tick on the 1T8K model.
        /// </summary>
        [DllImport("GPUPower.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InitializeADLX();

        [DllImport("GPUPower.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TerminateADLX();

        /// <summary>
        /// Negative results are ignored by GetCPUPowerConsumption, which keeps its previous value.
        /// </summary>
        [DllImport("GPUPower.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetGPUPower();

        #region Method

        /// <summary>
        /// Created in the constructor. If creation throws, it stays null and the timer handlers
        /// skip their work.
        /// </summary>
        private GameOverlay.Windows.GraphicsWindow _window = null;
        /// <summary>
        /// Keyed by name. The theme keys are disposed and recreated every frame; the rest are
        /// disposed and recreated when resources are rebuilt.
        /// </summary>
        private readonly Dictionary<string, SolidBrush> _brushes;
        private readonly Dictionary<string, Font> _fonts;
        private readonly Dictionary<string, Image> _images;
        private GameOverlay.Drawing.Geometry _gridGeometry;
        private GameOverlay.Drawing.Rectangle _gridBounds;
        /// <summary>
        /// The two two-second refresh timers, switched on and off together by the two ChangeInfo
        /// methods.
        /// </summary>
        private System.Timers.Timer _timerGetInformation = null;
        private System.Timers.Timer _timerGetGPUUsage = null;
        /// <summary>
        /// Replaced at the end of every drawn frame; null until the first frame.
        /// </summary>
        private Random _random;
        /// <summary>
        /// FrameTime value when the random seed was last changed; 0 forces a new seed on the next
        /// frame.
        /// </summary>
        private long _lastRandomSet = 0;
        private List<Action<GameOverlay.Drawing.Graphics, float, float>> _randomFigures;
        #endregion

        #region Get Information
        /// <summary>
        /// Runs lodctr /R through a hidden cmd.exe to rebuild the system's performance counter
        /// settings. It blocks until cmd exits and is called only from the constructor's catch.
        /// </summary>
        private void rebuildPerformanceCounter()
        {
            Process process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.CreateNoWindow = true;
            processStartInfo.FileName = "cmd.exe";
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.UseShellExecute = false;
            process.StartInfo = processStartInfo;
            // cmd reads its commands from the redirected standard input written below.
            process.Start();
            StreamWriter streamWriter = process.StandardInput;
            if (streamWriter.BaseStream.CanWrite)
            {
                // The cd makes the following command run from the system32 folder on the current
                // drive.
                streamWriter.WriteLine(@"cd\windows\system32");
                streamWriter.WriteLine(@"lodctr /R");
            }
            // Closing stdin ends cmd's input, so it exits and WaitForExit returns.
            streamWriter.Close();
            process.WaitForExit();
            process.Close();
        }

        /// <summary>
        /// One refresh pass over all readings, in a fixed order. Any exception ends the pass early,
        /// so a failure in an early step (such as the counter still being null) leaves every later
        /// reading unchanged for that tick.
        /// </summary>
        private void GetInformation()
        {
            try
            {
                // LimitToRange clamps the value and truncates it to a whole number, so Ceiling has
                // nothing left to round. For example, 37.8 gives 37, 104.2 gives 100, and -3 gives
                // 0.
                _cpuUsage = (int)Math.Ceiling(LimitToRange(cpuPerformanceCounter.NextValue(), 0, 100));
                GetCPUCurrentClockFrequency();
                GetGPUCurrentClockFrequency();
                GetCPUPowerConsumption();
                _cpuFanRPM = GetCPUFanRPM();
                // System power is refreshed only on battery; on AC the draw handler shows the
                // charging label instead.
                if (SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Online)
                {
                    GetSystemPowerConsumption();
                }
                // Must follow GetLastActiveProcessID, run by the timer, because it matches entries
                // against int_LastActive.
                _fps = GetFPS();
            }
            catch (Exception ex)
            {
                WriteLog("GetInformation exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Calls GetInformation repeatedly with no pause while the window is visible. It returns
        /// only if an exception escapes, and GetInformation catches its own.
        /// </summary>
        public void GetInformationLoop()
        {
            try
            {
                while (true)
                {
                    if (_window != null)
                    {
                        if (_window.IsVisible)
                        {
                            GetInformation();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the maximum clock in MHz from WMI. Once a positive value is stored, it returns
        /// immediately. Failures store 0, which allows a retry on the next call.
        /// </summary>
        private void GetCPUMaxClockSpeed()
        {
            try
            {
                if (_cpuClockFrequency > 0)
                {
                    return;
                }
                ManagementObjectSearcher core = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor");
                foreach (ManagementObject mo in core.Get())
                {
                    // With more than one processor object, the last one read wins.
                    _cpuClockFrequency = Convert.ToInt32(mo["MaxClockSpeed"]);
                }
            }
            catch
            {
                _cpuClockFrequency = 0;
            }
        }

        /// <summary>
        /// Takes the first two bytes of the temperature reply as CPU and GPU temperature. The
        /// success flag is not checked; a shorter or null reply throws and keeps the previous
        /// values.
        /// </summary>
        private void GetCPUTemperature()
        {
            try
            {
                bool success = false;

                // The meaning of argument 0 is defined by the WMI2 wrapper.
                byte[] buffer = NativeNamedPipeClient.WMI2.Get_Temperature(0, out success);
                _cpuTemperature = buffer[0];
                _gpuTemperature = buffer[1];

            }
            catch
            {
            }
        }

        /// <summary>
        /// On the 1T8K model, the native GetGPUPower value is used once ADLX is initialised;
        /// otherwise the CPU power row is hidden. Other models take the first byte of a WMI2 data
        /// reply. Any exception stores -1, which shows the calculating text.
        /// </summary>
        private void GetCPUPowerConsumption()
        {
            try
            {
                if (GetModel().ToUpper().Contains("1T8K"))
                {
                    if (ADLXInitialized)
                    {
                        WriteLog("GetCPUPowerConsumption ADLXInitialized = true");
                        // Logged on every two-second tick together with the result.
                        int cpupwr = GetGPUPower();
                        WriteLog("GetCPUPowerConsumption GetGPUPower = " + cpupwr);
                        if (cpupwr >= 0)
                        {
                            _cpuPowerConsumption = cpupwr;
                        }
                    }
                    else
                    {
                        WriteLog("GetCPUPowerConsumption ADLXInitialized = false");
                        // Removes the CPU power row from every layout, with no path in this class
                        // that restores it.
                        showCPUPowerConsumption = false;
                    }
                }
                else
                {
                    bool success = false;
                    // Only the first byte is used, so the value ranges from 0 to 255 W.
                    byte[] buffer = NativeNamedPipeClient.WMI2.Get_Data(221, out success);
                    _cpuPowerConsumption = buffer[0];
                }
            }
            catch (Exception ex)
            {
                WriteLog("GetCPUPowerConsumption exception : " + ex.ToString());
                _cpuPowerConsumption = -1;
            }
        }
        /// <summary>
        /// Combines two bytes into each of two 16-bit values, then multiplies the scaled values and
        /// rounds the product to whole watts. Success flags are not checked; any exception stores
        /// -1.
        /// </summary>
        private void GetSystemPowerConsumption()
        {
            try
            {
                bool success = false;
                byte[] currentLow = NativeNamedPipeClient.WMI2.Get_Data(70, out success);
                byte[] currentHigh = NativeNamedPipeClient.WMI2.Get_Data(71, out success);
                // The high byte is shifted up by 8 bits; for example, 0xFF and 0x38 give 0xFF38.
                int current = currentHigh[0];
                current <<= 8;
                current |= currentLow[0];
                // The bitwise NOT, masked to 16 bits, turns 0xFF38 into 0x00C7, which is 199.
                current = ~current;
                current &= 0xFFFF;

                byte[] voltageLow = NativeNamedPipeClient.WMI2.Get_Data(74, out success);
                byte[] voltageHigh = NativeNamedPipeClient.WMI2.Get_Data(75, out success);
                int voltage = voltageHigh[0];
                voltage <<= 8;
                voltage |= voltageLow[0];
                // For example, 199 and 12000 give 0.199 × 12.0 = 2.388.
                _systemPowerConsumption = (float)current / 1000 * ((float)voltage / 1000);
                // Convert.ToInt32 rounds to the nearest whole number, halves to even, so 2.388
                // becomes 2.
                _systemPowerConsumption = Convert.ToInt32(_systemPowerConsumption);
            }
            catch
            {
                _systemPowerConsumption = -1;
            }
        }

        /// <summary>
        /// Appends a timestamped line to a fixed log file under the 32-bit Program Files folder,
        /// creating the folder if needed. Any failure, such as missing write access or another
        /// thread holding the file open, drops the line silently.
        /// </summary>
        public static void WriteLog(string sLog)
        {
            try
            {
                // An empty message is not written.
                if (sLog != "")
                {
                    DateTime currentTime = DateTime.Now;
                    string sCurrentTime = currentTime.ToString("yyyy/MM/dd HH:mm:ss.fff ");
                    sLog = sCurrentTime + "," + sLog;
                    // Built from the special folder path, so it follows where Windows places that
                    // folder.
                    string sAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\MSI\NormeLor" + @"\OSD");
                    if (!Directory.Exists(sAppDataPath))
                    {
                        Directory.CreateDirectory(sAppDataPath);
                    }
                    // Opened in append mode and closed after each line, so the file is not held
                    // open between calls.
                    using (System.IO.StreamWriter newTask = new System.IO.StreamWriter(sAppDataPath + @"\MCMOSDInfo.txt", true))
                    {
                        newTask.WriteLine(sLog);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes the log at startup when it exceeds 2 MiB. The size is checked only here, so a
        /// single run can grow the log past that size.
        /// </summary>
        private void RemoveLogFile()
        {
            try
            {
                string sAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\MSI\NormeLor" + @"\OSD") + @"\MCMOSDInfo.txt";
                if (File.Exists(sAppDataPath))
                {
                    FileInfo fileInfo = new FileInfo(sAppDataPath);
                    // 2097152 bytes is 2 × 1024 × 1024.
                    if (fileInfo.Length > 2097152)
                    {
                        File.Delete(sAppDataPath);
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Reads two fan bytes through WMI2 and converts them with CalculateRPM: 0 when the read
        /// reports failure, -1 on exception.
        /// </summary>
        private float GetCPUFanRPM()
        {
            try
            {
                bool success = false;
                byte[] buffer = NativeNamedPipeClient.WMI2.Get_Fan(0, out success);
                if (success)
                {
                    return CalculateRPM(buffer[0], buffer[1]);
                }
                else
                {
                    // The draw handler prints 0 as "0 RPM", unlike -1, which shows the calculating
                    // text.
                    return 0;
                }
            }
            catch
            {
                // -1 falls outside the draw handler's accepted range, so the calculating text is
                // shown.
                return -1;
            }
        }
        /// <summary>
        /// Converts the difference of two bytes into a rate: 60000000 ÷ (|difference| × 2 × 62.5).
        /// </summary>
        private float CalculateRPM(byte highByte, byte lowByte)
        {
            try
            {
                // For example, bytes 40 and 10 give 30 × 125 = 3750, and 60000000 ÷ 3750 = 16000.
                // Reversed bytes give the same result through Abs. Equal bytes divide by float
                // zero and give infinity, which the draw handler shows as calculating.
                return Math.Abs(60000000.0f / (float)((highByte - lowByte) * 2 * 62.5));
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// Reads the buffer returned by WMI2.Get_EC and decodes it with the system's default
        /// encoding into a local variable. Errors are ignored.
        /// </summary>
        private void GetEC()
        {
            try
            {
                bool success = false;
                byte[] buffer = NativeNamedPipeClient.WMI2.Get_EC(out success);

                var data = Encoding.Default.GetString(buffer);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Chooses the clock source: native on isAMDPlatform, per-core client values on 1T91,
        /// otherwise the WMI maximum read once. Any exception stores 0.
        /// </summary>
        private void GetCPUCurrentClockFrequency()
        {
            try
            {
                if (isAMDPlatform)
                {
                    int freqency;
                    // A failed native call keeps the previous value.
                    if (bInitCPU && AMD_CPU_Frequency(out freqency))
                    {
                        _cpuClockFrequency = freqency;                        
                    }
                }
                else if (isModel1T91)
                {
                    // A null array means the core count was unknown at startup, so -1 is stored
                    // and no MHz is shown.
                    if (cpuFrequencyByCore == null)
                    {
                        _cpuClockFrequency = -1;
                    }
                    else
                    {
                        Array.Clear(cpuFrequencyByCore, 0, cpuFrequencyByCore.Length);
                        // cpuCoreCount is int?, so the comparison is false when it is null and the
                        // loop does not run. Each core is logged on every tick.
                        for (int i = 0; i < cpuCoreCount; i++)
                        {
                            cpuFrequencyByCore[i] = (int)GetCoreFrequency(i);
                            WriteLog($"cpuFrequencyByCore[{i}] :{cpuFrequencyByCore[i]}");
                        }
                        // For example, cores at 2400, 3100 and 2800 MHz give 3100.
                        _cpuClockFrequency = cpuFrequencyByCore.Max();
                    }

                }
                else
                {
                    // After the first positive WMI read, WMI is not queried again.
                    if (_cpuClockFrequency > 0)
                    {
                        return;
                    }
                    ManagementObjectSearcher core = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor");
                    foreach (ManagementObject mo in core.Get())
                    {
                        _cpuClockFrequency = Convert.ToInt32(mo["MaxClockSpeed"]);
                    }
                }

            }
            catch
            {
                _cpuClockFrequency = 0;
            }
        }
        /// <summary>
        /// Native clock on isAMDPlatform, client value on 1T91; other platforms leave the clock at
        /// -1, so no MHz is shown. Any exception stores 0.
        /// </summary>
        private void GetGPUCurrentClockFrequency()
        {
            try
            {
                if (isAMDPlatform)
                {
                    int freqency;
                    // Only adapter 0 is read, and only after successful initialisation with at
                    // least one adapter.
                    if (bInitGPU && gpu_count > 0 && AMD_GPU_CoreClock(0, out freqency))
                    {
                        _gpuClockFrequency = freqency;
                    }
                }else if (isModel1T91) {
                    // The int conversion of the client reply gives -1 when ipf is null.
                    _gpuClockFrequency = (int)GetGpuFrequency();
                }
            }
            catch
            {
                _gpuClockFrequency = 0;
            }
        }
        /// <summary>
        /// Clamps to the range and truncates in-range values toward zero; the result is returned as
        /// decimal. For example, 37.8 gives 37.
        /// </summary>
        private decimal LimitToRange(float value, int iMin, int iMax)
        {
            if (value < iMin)
            {
                return iMin;
            }
            else if (value > iMax)
            {
                return iMax;
            }
            else
            {
                // The int cast drops the fraction before the decimal conversion.
                return (int)value;
            }
        }

        /// <summary>
        /// Records the foreground window's process as the one whose frame rate to show, unless it
        /// is this process or a companion process. Exceptions leave the previous id.
        /// </summary>
        private void GetLastActiveProcessID()
        {
            try
            {
                int iLastActive = GetLastActive();
                // Focus on the overlay itself keeps the previous id.
                if (iLastActive != Process.GetCurrentProcess().Id)
                {
                    // Companion processes are skipped too, so the last game stays selected while
                    // they have focus.
                    if (!IsProcessNormeLorRelative(iLastActive))
                    {
                        int_LastActive.Clear();
                        int_LastActive.Add(iLastActive);
                    }
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads and parses the frame-rate registry text and returns the entry whose process id
        /// matches the last foreground process. It returns Calculating when there is no text or no
        /// foreground id yet, and ActiveProcessIsNotGame when no entry matches.
        /// </summary>
        private float GetFPS()
        {
            float fFPS = (float)FPSStatus.Calculating;
            try
            {
                // Called on every tick, so a helper that exited is started again.
                CreateFPSGettingProcess();
                sFPSInRegistry = ReadRegistry("LM", str_reg_key, str_reg_value);
                // A missing value is created empty, so the next read finds text rather than the
                // error sentinel.
                if (sFPSInRegistry == "ReadRegistryERROR")
                {
                    sFPSInRegistry = "";
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LM, str_reg_key, str_reg_value, sFPSInRegistry);
                }
                if (sFPSInRegistry == "")
                {
                    // Still FPSStatus.Calculating, so the overlay shows the calculating text.
                    return fFPS;
                }
                // For example, "a.exe,1234,59.8;b.exe,99,30;" gives two entries, and the trailing
                // empty piece is skipped.
                string[] sSeparator = sFPSInRegistry.Split(';');
                fpsInfos.Clear();
                if (sSeparator.Length != 0)
                {
                    for (int i = 0; i < sSeparator.Length; i++)
                    {

                        if (sSeparator[i] == "")
                        {
                            continue;
                        }
                        try
                        {
                            // An entry with fewer than three fields, or with unparsable numbers,
                            // throws and is skipped by the inner catch.
                            string[] sProcessInfo = sSeparator[i].Split(',');
                            FPSinfo fPSinfo;
                            fPSinfo.processName = sProcessInfo[0];
                            fPSinfo.processID = Convert.ToInt32(sProcessInfo[1]);
                            // The invariant culture makes "59.8" parse the same way whatever the
                            // user's locale.
                            fPSinfo.fps = float.Parse(sProcessInfo[2], CultureInfo.InvariantCulture);
                            fpsInfos.Add(fPSinfo);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // No foreground process has been seen yet.
                if (int_LastActive.Count <= 0)
                {
                    return fFPS;
                }

                bool bTemp = false;
                for (int i = 0; i < fpsInfos.Count; i++)
                {
                    // The first match wins if the same id appears twice.
                    if (int_LastActive[0] == fpsInfos[i].processID)
                    {
                        
                        fFPS = fpsInfos[i].fps;
                        bTemp = true;
                        break;
                    }

                }
                // Text was present but had no entry for the foreground process, so the overlay
                // shows "- -".
                if (!bTemp)
                {
                    fFPS = (float)FPSStatus.ActiveProcessIsNotGame;
                }

                return fFPS;
            }
            catch
            {
                
                return fFPS;
            }
        }

        /// <summary>
        /// Same parsing as GetFPS, but returns text: the fps and process name on a match, the id
        /// and name of the foreground process when there is no match, or "Debug" when there is
        /// nothing to match.
        /// </summary>
        private string GetFPSForDebug()
        {
            string fFPS = "Debug";
            try
            {
                CreateFPSGettingProcess();
                sFPSInRegistry = ReadRegistry("LM", str_reg_key, str_reg_value);
                if (sFPSInRegistry == "ReadRegistryERROR")
                {
                    sFPSInRegistry = "";
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LM, str_reg_key, str_reg_value, sFPSInRegistry);
                }
                if (sFPSInRegistry == "")
                {
                    return fFPS;
                }
                string[] sSeparator = sFPSInRegistry.Split(';');
                fpsInfos.Clear();
                if (sSeparator.Length != 0)
                {
                    for (int i = 0; i < sSeparator.Length; i++)
                    {

                        if (sSeparator[i] == "")
                        {
                            continue;
                        }
                        try
                        {
                            string[] sProcessInfo = sSeparator[i].Split(',');
                            FPSinfo fPSinfo;
                            fPSinfo.processName = sProcessInfo[0];
                            fPSinfo.processID = Convert.ToInt32(sProcessInfo[1]);
                            fPSinfo.fps = float.Parse(sProcessInfo[2], CultureInfo.InvariantCulture);

                            fpsInfos.Add(fPSinfo);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                if (int_LastActive.Count <= 0)
                {
                    return fFPS;
                }

                bool bTemp = false;
                for (int i = 0; i < fpsInfos.Count; i++)
                {
                    if (int_LastActive[0] == fpsInfos[i].processID)
                    {
                        // Also logs the matched entry.
                        fFPS = fpsInfos[i].fps.ToString() + " " + fpsInfos[i].processName;
                        bTemp = true;
                        WriteLog(fpsInfos[i].processName + " ," + "fps:" + fpsInfos[i].fps.ToString());
                        break;
                    }

                }
                // If the process has exited, GetProcessById throws, and the catch returns
                // "ActiveProcessIsNotGame", which was stored just before.
                if (!bTemp)
                {
                    fFPS = "ActiveProcessIsNotGame";
                    Process process = Process.GetProcessById(int_LastActive[0]);
                    string sTemp = "int_LastActive=" + int_LastActive[0].ToString() + ", Name=" + process.ProcessName;
                    fFPS = sTemp;
                }
                return fFPS;
            }
            catch
            {

                return fFPS;
            }
        }

        /// <summary>
        /// True when the id belongs to a running process with either of the two companion names.
        /// Exceptions give false.
        /// </summary>
        private bool IsProcessNormeLorRelative(int processID)
        {
            try
            {
                foreach (Process item in Process.GetProcessesByName("Command Center"))
                {
                    if (item.Id == processID)
                    {
                        return true;
                    }
                }

                foreach (Process item in Process.GetProcessesByName("LightBrightnessControl"))
                {
                    if (item.Id == processID)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the id of the process that owns the current foreground window.
        /// </summary>
        public int GetLastActive()
        {
            uint p_id;
            NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out p_id);
            return (int)p_id;
        }

        /// <summary>
        /// Returns the client's actual-frequency value, or -1 when there is no client; the caller
        /// converts it to int.
        /// </summary>
        public JToken GetGpuFrequency()
        {
            if (ipf == null) {
                return -1;
            }
            return ipf.GetValue("Platform.Graphics.IGfx.Performance.Frequency.ActualFrequency");
        }

        /// <summary>
        /// 0 without a client; the constructor converts the reply to int? and treats null as
        /// unknown.
        /// </summary>
        public JToken GetCoreCount()
        {
            if (ipf == null)
            {
                return 0;
            }
            return ipf.GetValue("Platform.SOC.Info.CoreCount");
        }
        /// <summary>
        /// The path embeds the core index, so core 3 reads
        /// "Platform.CPU.Performance.Core.3.Frequency"; -1 is returned without a client.
        /// </summary>
        public JToken GetCoreFrequency(int coreId)
        {
            string name = $"Platform.CPU.Performance.Core.{coreId}.Frequency";
            if (ipf == null)
            {
                return -1;
            }
            return ipf.GetValue(name);
        }

        /// <summary>
        /// Looks up the overlay app package by exact name among the packages returned for the given
        /// user and returns its version, or a default version when it is absent.
        /// </summary>
        private static Windows.ApplicationModel.PackageVersion GetInstalledGameBarAppVersion()
        {
            var packageManager = new PackageManager();
            // The first match by exact package name is used.
            var package = packageManager.FindPackagesForUser("").FirstOrDefault(p => p.Id.Name == "Microsoft.XboxGamingOverlay");

            if (package == null)
            {
                WriteLog("Game Bar App not found.");
                // The default PackageVersion has every part at zero.
                return new Windows.ApplicationModel.PackageVersion();
            }

            return package.Id.Version;
        }

        /// <summary>
        /// Finds the widget package by a substring of its name, logs its four-part version, and
        /// returns it.
        /// </summary>
        private static Windows.ApplicationModel.PackageVersion GetInstalledGameBarWidgetVersion()
        {
            var packageManager = new PackageManager();
            // Contains allows publisher suffixes in the name; the first match wins.
            var package = packageManager.FindPackagesForUser("").FirstOrDefault(p => p.Id.Name.Contains("PELRAVELQuickSettings"));

            if (package == null)
            {
                WriteLog("Game Bar widget PELRAVELQuickSettings not found.");
                return new Windows.ApplicationModel.PackageVersion();
            }

            var packageVersion = package.Id.Version;
            var versionString = $"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}";
            WriteLog("Game Bar widget PELRAVELQuickSettings version is " + versionString);
            return packageVersion;
        }

        /// <summary>
        /// True only when both packages meet the minimum versions. Any exception from the package
        /// queries returns false. For example, app 7.225 with widget 1.0.0 fails on the widget.
        /// </summary>
        public static bool IsInstalledGameBarOSD()
        {
            try
            {
                var appVersion = GetInstalledGameBarAppVersion();
                var widgetVersion = GetInstalledGameBarWidgetVersion();
                // The parts are compared as an ordered version number. A package that is missing
                // gives a zeroed version, which fails the test.
                if (new Version(appVersion.Major, appVersion.Minor) >= new Version(7, 224) &&
                    new Version(widgetVersion.Major, widgetVersion.Minor, widgetVersion.Build) >= new Version(1, 0, 1))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the GPU counter list on each call, samples it, and clamps the stored usage to 0
        /// to 100. The clamp also turns the initial -1 into 0 when no counters are found.
        /// </summary>
        private void GetGPUUsage()
        {
            try
            {
                var gpuCounters = GetGPUCounters();
                WriteLog("GPU Counters count : " + (gpuCounters != null ? gpuCounters.Count.ToString() : "null"));
                if (gpuCounters != null)
                {
                    // The float result is truncated; 42.9 becomes 42.
                    _gpuUsage = (int)GetGPUUsage(gpuCounters);
                    
                }
                WriteLog("GPU Usage : " + _gpuUsage.ToString());
                // After this clamp the draw handler's GPU calculating branches are no longer
                // reached.
                if (_gpuUsage < 0)
                {
                    _gpuUsage = 0;
                }
                else if (_gpuUsage > 100)
                {
                    _gpuUsage = 100;
                }
            }
            catch (Exception ex)
            {
                WriteLog("GetGPUUsage exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns every "Utilization Percentage" counter of the GPU Engine instances ending in
        /// "engtype_3D". The result is empty when no instance matches and null when the category
        /// cannot be read.
        /// </summary>
        public List<PerformanceCounter> GetGPUCounters()
        {
            try
            {
                PerformanceCounterCategory performanceCounterCategory = new PerformanceCounterCategory("GPU Engine");
                // Instance names carry the engine type as a suffix, so only 3D engines are kept.
                return performanceCounterCategory
                    .GetInstanceNames()
                    .Where(counterName => counterName.EndsWith("engtype_3D"))
                    .SelectMany(counterName => performanceCounterCategory.GetCounters(counterName))
                    .Where(counter => counter.CounterName.Equals("Utilization Percentage"))
                    .ToList();
            }
            catch (Exception ex)
            {
                WriteLog("GetGPUCounters exception : " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the busiest 3D engine's utilisation, capped at 100. An empty list makes Max
        /// throw, and the catch returns 0.
        /// </summary>
        public float GetGPUUsage(List<PerformanceCounter> gpuCounters)
        {
            try
            {
                // Takes a first sample of every counter, because a rate counter's first NextValue
                // returns 0.
                gpuCounters.ForEach(x => x.NextValue());

                // The second samples measure the short interval since the first pass; the highest
                // engine value is returned, never above 100.
                return Math.Min(gpuCounters.Max(x => x.NextValue()), 100);
            }
            catch (Exception ex)
            {
                WriteLog("GetGPUUsage exception : " + ex.ToString());
                return 0;
            }
        }


        #endregion
    }
}
