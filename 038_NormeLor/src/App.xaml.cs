/*
 * Starts the WPF application by parsing command-line switches, which may carry a URI-scheme
 * prefix, and setting up a dated log file. It may then terminate an older instance named by PID,
 * and finally either hands off to an already running instance or picks the first window to show.
 * OnStartup raises the priority, applies software rendering and records flags around
 * base.OnStartup, which raises Startup. Application_Startup reads the arguments again, including
 * the PID-bearing form, logs process and user details, and looks for an SDK package beside the
 * install folder. The instance fields it fills (flags, admin state, executable path, package path)
 * decide between the restart, update, install, no-SDK, not-supported and main windows. A separate
 * thread runs RunRemindRegister, which may launch a helper executable through a named-pipe service
 * via RunByService.
 */
using NAudio.Wave;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Drawing = System.Drawing;
using Image = System.Drawing.Image;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace NormeLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Registry value name read during startup; a value above 0 shows Window_NeedRestart and
        /// skips every SDK and main-window check.
        /// </summary>
        const string REG_Restart_WMIACPI = "Restart_WMIACPI";

        /// <summary>
        /// Switch that exempts a launch from the duplicate-instance exit, so an install run
        /// continues even when another instance is open.
        /// </summary>
        const string Argu_InstallSDK = "InstallSDK";
        bool _flag_InstallSDK = false;

        /// <summary>
        /// Switch that also exempts a launch from the duplicate-instance exit. When an SDK update
        /// is due, it opens Window_InstallSDK in update mode instead of Window_NeedUpdate.
        /// </summary>
        const string Argu_UpdateSDK = "UpdateSDK";
        bool _flag_UpdateSDK = false;

        /// <summary>
        /// Static, so the named mutex handle created by IsAlreadyRunning stays referenced for the
        /// life of the process and later launches can detect it.
        /// </summary>
        static Mutex mutex;
        /// <summary>
        /// Reads as true when a mutex named after the executable's file name already exists in this
        /// logon session's Local namespace. The getter creates a mutex each time it is read;
        /// Application_Startup reads it once, as the first operand of its exit test.
        /// </summary>
        static bool IsAlreadyRunning
        {
            get
            {
                bool result = false;

                string AppName = new FileInfo(Assembly.GetExecutingAssembly().Location).Name;
                // result is true only when this call created the mutex. Example: a first launch
                // gets true and returns false; a second launch of the same file name, while the
                // first still holds its handle, gets false and returns true.
                mutex = new Mutex(true, @"Local\" + AppName, out result);

                if (result)
                {
                    // Ownership is dropped right away; the open handle alone keeps the named
                    // object alive for other processes to see.
                    mutex.ReleaseMutex();
                }

                return !result;
            }
        }

        /// <summary>
        /// Switch telling this launch to replace an older instance; the old PID may be appended to
        /// it, e.g. WaitForNewInstance4321.
        /// </summary>
        const string Argu_WaitForNewInstance = "WaitForNewInstance";
        bool _flag_WaitForNewInstance = false;

        const string Argu_AutoRun = "AutoRun";

        /// <summary>
        /// Shared log file data to keep locking the specifid file.
        /// </summary>
        private readonly SharedData.LogWriter LogToFile = SharedData.LogWriter.GlobalInstance;

        /// <summary>
        /// PID of the instance to terminate, taken from the WaitForNewInstance argument; -1 means
        /// none or unparsable, and values of 0 or below are never killed.
        /// </summary>
        int _pid_WaitForNewInstance = -1;

        /// <summary>
        /// Holds the full path of the executing assembly file, or an exception message if that
        /// lookup failed; RunRemindRegister receives its folder through Path.GetDirectoryName.
        /// </summary>
        string _currentDirectory;
        bool _isAdmin;
        bool _isInAdminGroup;
        System.Diagnostics.Process _currentProcess;
        string _currentUserName;

        /// <summary>
        /// Profile optimization starts in the constructor, so the recorded JIT profile covers the
        /// startup code that runs after this point.
        /// </summary>
        public App()
        {
            // 啟用 Profile Optimization
            SetupProfileOptimization();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 提升進程優先級
            BoostProcessPriority();

            // The Startup handler shows windows inside base.OnStartup, so the render mode is set
            // first.
            if (e.Args.Any(a => a.Replace("pelravel-mcm:", "").IgnoreCaseEquals("/RenderModeSoftwareOnly")))
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }

            base.OnStartup(e);

            // This scan matches whole switches only. A WaitForNewInstance argument with a PID
            // appended fails every compare here and is logged as invalid, although
            // Application_Startup accepts it.
            bool flag_RenderMode = false;
            for (int i = 0; i != e.Args.Length; i++)
            {
                // Arguments may arrive with the "pelravel-mcm:" URI scheme prefix, so it is
                // stripped before the case-insensitive compare.
                if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals("/RenderModeSoftwareOnly"))
                {
                    flag_RenderMode = true;
                }
                else if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_InstallSDK))
                {
                    _flag_InstallSDK = true;
                }
                else if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_UpdateSDK))
                {
                    _flag_UpdateSDK = true;
                }
                else if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_WaitForNewInstance))
                {
                    _flag_WaitForNewInstance = true;
                }
                else if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_AutoRun))
                {
                    DataCenter.Flag_StartFromAutoRun = true;
                }
                else
                {
                    Log($"OnStartup : Invalid parameter [{i}] = \"{e.Args[i]}\"");
                }
            }

            if (flag_RenderMode)
            {
                // Set process-wide (already applied before base.OnStartup), so every window
                // renders in software.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// Writes one line to the shared log, switching to a per-day file first. When the current
        /// file name lacks today's yyyy-MM-dd text, the name becomes ExeFilename_&lt;date&gt;.log,
        /// so a run that crosses midnight continues in the next day's file. Failures go to the
        /// console, since the log itself cannot be used.
        /// </summary>
        private void Log(string log)
        {
            try
            {
                string folder_date = DateTime.Now.ToString("yyyy-MM-dd");

                if (!(LogToFile.GetFilename().Contains(folder_date)))
                {
                    LogToFile.SetFilename(LogToFile.ExeFilename + "_" + folder_date + ".log");
                }

                LogToFile.WriteLine(log);
            }
            catch (IOException ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex.Message} ; {ex.HResult} ; {ex.InnerException}");
            }
        }

        /// <summary>
        /// Main startup path: parses switches, may kill an old instance, logs the environment and
        /// locates the SDK package. It then either defers to a running instance and exits, or shows
        /// one first window chosen by machine support, SDK state and the registry restart flag.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The log folder is set before the first Log call, so the dated file is created under
            // the shared data root's Log\UI folder.
            LogToFile.SetPath(Path.Combine(SharedData.Data.Root_Folder_in_PData, "Log", "UI"));
            Log("\n");
            Log("Arguments:" + String.Join(" ", e.Args));

            // Each switch is accepted with or without the URI-scheme prefix; unknown arguments are
            // only logged.
            for (int i = 0; i != e.Args.Length; i++)
            {
                if (e.Args[i].IgnoreCaseEquals(Argu_InstallSDK) || e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_InstallSDK))
                {
                    _flag_InstallSDK = true;
                }
                else if (e.Args[i].IgnoreCaseEquals(Argu_UpdateSDK) || e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_UpdateSDK))
                {
                    _flag_UpdateSDK = true;
                }
                else if (e.Args[i].IgnoreCaseEquals(Argu_WaitForNewInstance) || e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_WaitForNewInstance) || e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseContains(Argu_WaitForNewInstance))
                {
                    _flag_WaitForNewInstance = true;

                    // Removing the prefix and the switch name leaves the PID text, e.g. the
                    // prefixed form of WaitForNewInstance4321 gives "4321". A bare switch leaves
                    // an empty string, which fails to parse.
                    string PID_str = e.Args[i].Replace("pelravel-mcm:", "").Replace(Argu_WaitForNewInstance, "");
                    if (int.TryParse(PID_str, out _pid_WaitForNewInstance))
                    {
                        Log("Wait for old MCM process (" + PID_str + ") to exit.");
                    }
                    else
                    {
                        Log("Failed to parse the PID string " + PID_str + " to wait for exit.");
                        // TryParse leaves 0 on failure, so -1 is assigned explicitly to mark that
                        // no PID was given.
                        _pid_WaitForNewInstance = -1;
                    }

                    //** Kill the old instance by PID.
                    if (_pid_WaitForNewInstance > 0)
                    {
                        // Any failure to look up or kill the process ends the whole argument loop
                        // through the break below, so arguments after this one are not parsed.
                        try
                        {
                            var oldProcess = System.Diagnostics.Process.GetProcessById(_pid_WaitForNewInstance);

                            // Only a process with the app's own process name is killed. A PID now
                            // held by another program is left alone, and the loop moves on to the
                            // next argument.
                            if (!string.Equals(oldProcess.ProcessName, "PELRAVEL Center M", StringComparison.OrdinalIgnoreCase))
                            {
                                Log($"Process id={_pid_WaitForNewInstance} ({oldProcess.ProcessName}) is not an MCM process. Skip killing it.");
                                _pid_WaitForNewInstance = -1;
                                continue;
                            }

                            oldProcess.Kill();
                            Log($"Killing old MCM process id={_pid_WaitForNewInstance}");
                            var killTime = DateTime.Now;
                            double dur_TotallyExitTime = 0;
                            // Polls about once per second, for up to roughly 5 s after the kill,
                            // until the PID no longer resolves. Example: if the process disappears
                            // 2.3 s after Kill, lookups succeed at about 0, 1 and 2 s, each
                            // followed by a 1 s wait. The lookup at about 3 s then throws, and
                            // roughly 3000 ms is logged.
                            do
                            {
                                try
                                {
                                    if (oldProcess.HasExited)
                                    {
                                        Log("old MCM process is exited. Try GetProcessById until it's totally terminated.");
                                    }
                                    else
                                    {
                                        Log("old MCM process is not exited yet. wait for 1 more second.");
                                    }

                                    // GetProcessById throws ArgumentException once no process has
                                    // this id, which is the normal way out of the loop.
                                    oldProcess = System.Diagnostics.Process.GetProcessById(_pid_WaitForNewInstance);
                                    // The predicate never becomes true, so this blocks the calling
                                    // thread for the full 1000 ms timeout.
                                    SpinWait.SpinUntil(() => false, 1000);
                                    dur_TotallyExitTime = DateTime.Now.Subtract(killTime).TotalMilliseconds;
                                    Log($"Wait {dur_TotallyExitTime} ms for old MCM process totally terminated");
                                }
                                catch (ArgumentException ex)
                                {
                                    // The duration is still 0 when the very first lookup fails,
                                    // meaning the process was gone before any wait.
                                    if (dur_TotallyExitTime > 0)
                                    {
                                        Log($"ArgumentException: old MCM process exited after {dur_TotallyExitTime}ms. {ex.Message}");
                                    }
                                    else
                                    {
                                        Log("ArgumentException: old MCM process exited. " + ex.Message);
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // Any other error ends the wait at once instead of retrying.
                                    Log("Exception on waiting old MCM process to exit. " + ex.Message);
                                    break;
                                }
                            } while (dur_TotallyExitTime < 5000);
                        }
                        catch (Exception ex)
                        {
                            Log("Exception on killing old MCM process by id. " + ex.Message);
                            break;
                        }
                    }

                }
                else if (e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals("/RenderModeSoftwareOnly"))
                {
                    // Handled in OnStartup.
                }
                else if (e.Args[i].IgnoreCaseEquals(Argu_AutoRun) || e.Args[i].Replace("pelravel-mcm:", "").IgnoreCaseEquals(Argu_AutoRun))
                {
                    DataCenter.Flag_StartFromAutoRun = true;
                }
                else
                {
                    Log($"Application_Startup : Invalid parameter [{i}] = \"{e.Args[i]}\"");
                }
            }

            _currentDirectory = "";
            try
            {
                _currentDirectory = Assembly.GetExecutingAssembly().Location;
            }
            catch (Exception ex) { _currentDirectory = ex.Message; }

            // Both admin checks default to false when the API call throws; _isAdmin is later
            // passed to Window_NeedUpdate.
            _isAdmin = false;
            try
            {
                _isAdmin = SharedData.API.IsCurrentProcessAdmin();
            }
            catch (Exception) { }

            _isInAdminGroup = false;
            try
            {
                _isInAdminGroup = SharedData.API.IsCurrentUserInAdminGroup();
            }
            catch (Exception) { }

            _currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            _currentUserName = SharedData.API.GetProcessUser(_currentProcess);

            SharedData.API.GetMonitorParams();

            Log("================================================================================");
            Log($"| PELRAVEL Center M UWP (PID:{_currentProcess.Id}) launched from {_currentDirectory}");
            Log($"| UserName={_currentUserName}");
            Log($"| IsAdmin={_isAdmin}");
            Log($"| IsInAdminGroup={_isInAdminGroup}");
            try
            {
                string version = SharedData.API.ConvertToVersionString(Assembly.GetExecutingAssembly().GetName().Version);
                Log($"| File version= " + version);
            }
            catch (Exception) { }
            foreach (SharedData.Data.MonitorBasicDisplayParams monitor in SharedData.Data.MonitorBasicDisplayParamsList)
            {
                Log($"| {monitor.InstanceName} ; ({monitor.MaxHorizontalImageSize} x {monitor.MaxVerticalImageSize}) ; Diagonal= {monitor.Diagonal}");
            }
            Log("================================================================================");

            // Collects the owners of every process with the app's process name, which can include
            // this one. Names starting with "Exception" are treated as failed lookups and left
            // out.
            var users = new List<string>();
            var pros = System.Diagnostics.Process.GetProcessesByName("PELRAVEL Center M");
            if (pros != null && pros.Length != 0)
            {
                foreach (var pro in pros)
                {
                    string userName = SharedData.API.GetProcessUser(pro);
                    if (pro.Id == _pid_WaitForNewInstance)
                    {
                        // Old instance has not been terminated yet.
                        Log($"old MCM process ({_pid_WaitForNewInstance}) is still running.");
                    }

                    if (!userName.StartsWith("Exception", StringComparison.InvariantCultureIgnoreCase))
                    {
                        users.Add(userName);
                    }
                    Log($"Found PELRAVEL Center M.exe (PID:{pro.Id}) running from {userName}");
                }
            }

            // Built-in version used for the update check when no package file is found; the
            // package file's FileVersion replaces it when one exists.
            string sdkVersion = "2.0.2501.0601";
            // The package folder is a sibling of the executable's folder, e.g. an exe in C:\X\App
            // gives C:\X\Packages.
            string sdk_package_folder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "Packages");
            string sdk_filename = "PELRAVEL Center M SDK.exe";
            string sdkPackagePath = "";
            try
            {
                // If the folder is missing, GetFiles throws and the catch logs it, leaving
                // sdkPackagePath empty. An empty path later selects Window_NoSDK, or skips the
                // update prompt when the SDK is installed.
                var sdkFilenames = Directory.GetFiles(sdk_package_folder, sdk_filename);
                if ((sdkFilenames != null) && (sdkFilenames.Length > 0))
                {
                    sdkVersion = FileVersionInfo.GetVersionInfo(sdkFilenames[0]).FileVersion;
                    sdkPackagePath = sdkFilenames[0];
                    Log("SDK version in package = " + sdkVersion);
                }
            }
            catch (Exception ex)
            {
                Log("Exception on getting SDK package name. " + ex.Message);
            }

            // Exits in favour of the running copy only when the named mutex already exists, the
            // same user owns a running process of this name, and neither SDK switch was given.
            // Install or update launches fall through to the window choice.
            if (IsAlreadyRunning && users.Contains(_currentUserName) && !_flag_InstallSDK && !_flag_UpdateSDK)
            {
                string title = "PELRAVEL Center M";
                // Custom window message number posted to existing instances; wParam and lParam are
                // zero and carry no data.
                uint wmDuplicateInstance = 13065;
                // Looks up a top-level window by its exact title; IntPtr.Zero means none was
                // found, and then only the log records it.
                IntPtr runningWindowHandle = SharedData.NativeMethods.FindWindow(null, title);
                if (runningWindowHandle == IntPtr.Zero)
                {
                    Console.WriteLine("Can not find the window named: " + title);
                    Log("Can not find the window named: " + title);
                }
                else
                {
                    IntPtr ret = SharedData.NativeMethods.PostMessage(runningWindowHandle, wmDuplicateInstance, IntPtr.Zero, IntPtr.Zero);
                    Log($"PostMessage({wmDuplicateInstance}) to {runningWindowHandle.ToString("X")} = {ret}");

                    // PostMessage returns zero on failure, in which case the fallback sends the
                    // text "Maximize" as UTF-8 bytes through SendDataToMainUI.
                    if (ret == IntPtr.Zero)
                    {
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Maximize"));
                    }
                }

                try
                {
                    // Also posts the message to the MainWindowHandle of every other process with
                    // this name. Any error here is ignored, so the exit below still runs.
                    var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    var theOthers = System.Diagnostics.Process.GetProcessesByName("PELRAVEL Center M");
                    if ((theOthers != null) && (theOthers.Length > 0))
                    {
                        for (int i = 0; i < theOthers.Length; i++)
                        {
                            if (currentProcess.Id != theOthers[i].Id)
                            {
                                IntPtr ret = SharedData.NativeMethods.PostMessage(theOthers[i].MainWindowHandle, wmDuplicateInstance, IntPtr.Zero, IntPtr.Zero);
                                Log($"PostMessage({wmDuplicateInstance}) to {theOthers[i].Id}::{theOthers[i].MainWindowHandle.ToString("X")} = {ret}");

                                if (ret == IntPtr.Zero)
                                {
                                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Maximize"));
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                try
                {
                    Current.Shutdown();
                }
                catch (Exception ex)
                {
                    Log("Exception when shuts down this application. " + ex.Message);
                }

                try
                {
                    // Environment.Exit(0) ends the process immediately after Shutdown, without
                    // returning to the dispatcher loop.
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    Log("Exception when exit this application. " + ex.Message);
                }
            }
            else
            {
                // The 8-inch model overrides the DataCenter default heights with 1200.
                if (SharedData.API.Is8inchModel())
                {
                    DataCenter.DefaultScreenHeight = 1200;
                    DataCenter.DefaultHeight = 1200;
                }

                Log($"Default PrimaryScreen size is ({SystemParameters.PrimaryScreenWidth} x {SystemParameters.PrimaryScreenHeight}) for {SharedData.API.GetModelName()}");

                // Debug mode bypasses both the machine-compatibility check and the SDK-installed
                // check.
                if (SharedData.API.IsCompatibleMachine(true) || SharedData.API.IsDebugMode())
                {
                    // RunRemindRegister can block about 10 s on pipe retries, so it runs on a
                    // separate thread. A new Thread is a foreground thread by default and keeps
                    // the process alive until it finishes.
                    new Thread(() =>
                    {
                        RunRemindRegister(Path.GetDirectoryName(_currentDirectory));
                    }).Start();

                    if (SharedData.API.IsSdkInstalled() || SharedData.API.IsDebugMode())
                    {
                        // The absence of the server process is only logged; startup carries on
                        // either way.
                        var normelor_servers = System.Diagnostics.Process.GetProcessesByName("NormeLor_Server");
                        if ((normelor_servers == null) || (normelor_servers.Length == 0))
                        {
                            Log("NormeLor_Server.exe is not running");
                        }

                        int needRestart = (int)SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M", REG_Restart_WMIACPI, 0);
                        if (needRestart > 0)
                        {
                            Window_NeedRestart window_NeedRestart = new Window_NeedRestart();
                            window_NeedRestart.Show();
                        }
                        else if (SharedData.API.IsSdkNeedUpdate(sdkVersion) && !string.IsNullOrEmpty(sdkPackagePath))
                        {
                            // Reached when IsSdkNeedUpdate reports true for the package version
                            // and a package file exists. UpdateSDK opens the installer directly;
                            // otherwise Window_NeedUpdate asks first and is given the admin state.
                            if (_flag_UpdateSDK)
                            {
                                Window_InstallSDK window_InstallSDK = new Window_InstallSDK(true, sdkPackagePath);
                                window_InstallSDK.Show();
                            }
                            else
                            {
                                Window_NeedUpdate window_NeedUpdate = new Window_NeedUpdate(_isAdmin, sdkPackagePath);
                                window_NeedUpdate.Show();
                            }
                        }
                        else
                        {
                            MainWindow mainWindow = new MainWindow();
                            // When launched by auto-run while GamingExperience.IsFseActive is
                            // true, the main window opens minimized and not topmost.
                            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
                            {
                                mainWindow.Topmost = false;
                                mainWindow.WindowState = WindowState.Minimized; //最小化視窗
                            }
                            mainWindow.Show();
                        }
                    }
                    else
                    {
                        // SDK not installed: without a package file only Window_NoSDK can be
                        // shown; with one, Window_InstallSDK opens in install mode (false).
                        if (string.IsNullOrEmpty(sdkPackagePath))
                        {
                            Window_NoSDK window_NoSDK = new Window_NoSDK();
                            window_NoSDK.Show();
                        }
                        else
                        {
                            // Both branches show the same window; only the logged text differs.
                            if (_isAdmin || _flag_InstallSDK)
                            {
                                Log("Show Window_InstallSDK");
                            }
                            else
                            {
                                Log($"Show Window_InstallSDK and ask to run admin");
                            }
                            Window_InstallSDK window_InstallSDK = new Window_InstallSDK(false, sdkPackagePath);
                            window_InstallSDK.Show();
                        }
                    }
                }
                else
                {
                    // Shown when IsCompatibleMachine(true) fails and debug mode is off.
                    Window_NotSupport window_NotSupport = new Window_NotSupport();
                    window_NotSupport.Show();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and ensures a barcode value exists under a fixed registry key,
        /// running RemindRegister.exe from the given folder when the value is empty. Every error
        /// ends in the log, and nothing is returned to the caller.
        /// </summary>
        private void RunRemindRegister(string path)
        {
            try
            {
                string fullKeyname = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\One Dragon Center\NB";
                string currentBarcode = "";
                try
                {
                    // Registry.GetValue returns null when the key is absent and the supplied empty
                    // default when only the value is missing; either case leaves currentBarcode
                    // empty.
                    var oBar = Microsoft.Win32.Registry.GetValue(fullKeyname, @"Barcode", string.Empty);
                    if (oBar != null)
                    {
                        currentBarcode = oBar.ToString(); //Barcode
                    }
                }
                catch (Exception ex)
                {
                    currentBarcode = "";
                    Log("Exception on getting Barcode from registry. " + ex.Message);
                }

                string RemindRegister = Path.Combine(path, "RemindRegister.exe");
                if (string.IsNullOrEmpty(currentBarcode))
                {
                    if (File.Exists(RemindRegister))
                    {
                        // The helper is first copied, overwriting any old copy, into a fixed
                        // folder under local application data and run from there. If the copy
                        // fails, the original path is kept.
                        string franco = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Packages\9426SYVANOINTERNATION.64797CC12EF8E_kzh8wxbdkxb8p\LocalCache\Local\"), "RemindRegister.exe");
                        try
                        {
                            File.Copy(RemindRegister, franco, true);
                            RemindRegister = franco;
                        }
                        catch (Exception ex)
                        {
                            Log("Exception when copying RemindRegister. " + ex.Message);
                        }

                        string ret = RunByService(RemindRegister, "", out int processID, out bool runResult);
                        // Success means the service returned an empty message or reported
                        // runResult true; only then is the barcode read again and logged.
                        if (string.IsNullOrEmpty(ret) || runResult)
                        {
                            try
                            {
                                // If the key is still absent, GetValue returns null and ToString
                                // throws; the catch then logs the error and leaves the barcode
                                // empty.
                                currentBarcode = Microsoft.Win32.Registry.GetValue(fullKeyname, @"Barcode", string.Empty).ToString(); //Barcode
                            }
                            catch (Exception ex)
                            {
                                currentBarcode = "";
                                Log("Exception on getting Barcode from registry. " + ex.Message);
                            }

                            Log($"Generated Barcode = \"{currentBarcode}\".");
                        }
                        else
                        {
                            Log("Failed to execute \"RemindRegister\" ByService. Error Message:" + ret);
                        }
                    }
                    else
                    {
                        Log(RemindRegister + " does not exist.");
                    }
                }
                else
                {
                    Log($"Barcode = \"{currentBarcode}\".");
                }
            }
            catch (Exception ex)
            {
                Log("Exception on RunRemindRegister() : " + ex.Message);
            }
        }

        /// <summary>
        /// Asks a named-pipe service to start exeFilename with the given arguments. It returns the
        /// service's message (RunRemindRegister treats an empty one as success), "Exception" when
        /// the call throws, or a fixed text when no connection is made. processID stays -1 and
        /// runResult false unless the service fills them.
        /// </summary>
        private string RunByService(string exeFilename, string arguments, out int processID, out bool runResult)
        {
            bool isConnected = false;
            try
            {
                // One attempt plus up to 10 retries spaced 1 s apart, so an absent service holds
                // the caller for about 10 s before giving up.
                isConnected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                int retryCount = 0;
                while (!isConnected && retryCount < 10)
                {
                    retryCount++;
                    SpinWait.SpinUntil(() => false, 1000);
                    isConnected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                isConnected = false;
                Log("Failed on connecting to service. Exception Message:" + ex.Message);
            }

            if (isConnected)
            {
                // Out parameters start unassigned, so they must be given values here before they
                // can be passed by ref to RunExecutableByService.
                processID = -1;
                runResult = false;

                string strResult = "";
                ProcessStartInfo processStartInfo = null;

                try
                {
                    processStartInfo = new ProcessStartInfo();
                    processStartInfo.FileName = exeFilename;
                    processStartInfo.Arguments = arguments;
                }
                catch (Exception ex)
                {
                    processStartInfo = null;
                    Log("Failed to create ProcessStartInfo instance. Exception Message:" + ex.Message);
                }

                try
                {
                    if (processStartInfo == null)
                    {
                        strResult = "Can not execute component \"{exeFilename}\" without ProcessStartInfo";
                    }
                    else
                    {
                        // The service writes the started process id and its success flag back
                        // through the ref arguments.
                        strResult = NamedPipeClientLib.NativeNamedPipeClient.RunExecutableByService(processStartInfo, ref processID, ref runResult);
                    }

                    Log($"RunByService result = \"{strResult}\" ; processID = \"{processID}\"");
                }
                catch (Exception ex)
                {
                    Log("Failed to execute component \"" + exeFilename + "\" ByService. Exception Message:" + ex.Message);
                    strResult = "Exception";
                }
                return strResult;
            }
            else
            {
                processID = -1;
                runResult = false;
                return "Can not connect to PELRAVEL AP Service.";
            }
        }

        /// <summary>
        /// Only a Win32Exception whose stack trace mentions UpdateWindowSettings is marked handled
        /// and logged. Every other unhandled UI-thread exception stays unhandled and follows WPF's
        /// default termination.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // 捕捉並處理 Win32Exception
            if (e.Exception is Win32Exception win32Ex && e.Exception.StackTrace.Contains("UpdateWindowSettings"))
            {
                e.Handled = true; // 讓程式繼續運行
                Log("忽略 WPF 渲染層的 Win32Exception");
            }
        }

        /// <summary>
        /// Enables multicore JIT: a first run records JIT-compiled methods into a profile file
        /// named after the app domain. Later runs use that file to compile those methods on
        /// background threads. Any failure, such as an unwritable folder, is swallowed and startup
        /// continues without profiling.
        /// </summary>
        private void SetupProfileOptimization()
        {
            try
            {
                // 設置 Profile 的目錄
                string profileRoot = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "PELRAVEL", "NormeLor", "JitProfiles"
                );

                // 確保目錄存在
                if (!Directory.Exists(profileRoot))
                {
                    Directory.CreateDirectory(profileRoot);
                }

                // 設置 Profile 根目錄
                ProfileOptimization.SetProfileRoot(profileRoot);

                // 啟動 Profile Optimization（自動記錄 JIT 編譯的方法來生成 Profile）
                ProfileOptimization.StartProfile(AppDomain.CurrentDomain.FriendlyName + ".profile");
            }
            catch
            {
                // 忽略 Profile Optimization 的任何錯誤
            }
        }

        /// <summary>
        /// Raises the whole process to the High priority class; a failure, such as lacking
        /// permission, is ignored.
        /// </summary>
        private void BoostProcessPriority()
        {
            try
            {
                // Disposing the Process object releases only its handle; the priority change on
                // the running process remains.
                using (var process = System.Diagnostics.Process.GetCurrentProcess())
                {
                    // 設置為 High Priority（比 Normal 更高，但低於 RealTime）
                    process.PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
                }
            }
            catch
            {
                // 忽略設置優先級失敗的錯誤
            }
        }
    }
}
