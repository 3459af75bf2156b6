/*
 * Shows an install-progress window that runs the packaged installer executable elevated, tracks
 * it, and then relaunches this application. Window_Loaded starts a BackgroundWorker that animates
 * the progress bar. It also starts a thread that launches the installer from the package folder,
 * or from a local copy when the package sits under Program Files\WindowsApps. Process_Exited sets
 * _flag_processExited, which switches Worker_DoWork from slow pacing to finishing. Worker_DoWork
 * waits for the named pipe and starts a new instance of this executable. The dispatcher then shuts
 * this one down.
 */
using NamedPipeRpc;
using SharedData;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace NormeLor
{
    /// <summary>
    /// Window_InstallSDK.xaml 的互動邏輯
    /// </summary>
    public partial class Window_InstallSDK : Window
    {
        /// <summary>
        /// Shared log writer; Log keeps pointing it at a file named for the current day before each
        /// write.
        /// </summary>
        private readonly LogWriter LogToFile_0 = LogWriter.GlobalInstance;
        private bool _isUpdateSDK;
        private string _fullPath_SdkPackage = "";
        /// <summary>
        /// Percentage the bar shows on open and the index Worker_DoWork starts counting from.
        /// </summary>
        private int _progressBarStartValue = 5;
        private System.ComponentModel.BackgroundWorker _worker;
        private string _sourceFolder = "";
        private string _destFolder = "";

        private const string Argu_InstallSDK = "InstallSDK";
        private const string Argu_UpdateSDK = "UpdateSDK";
        private const string Argu_WaitForNewInstance = "WaitForNewInstance";
        private const string Filename_MCM_EXE = @"PELRAVEL Center M.exe";
        private const string Filename_MCM_SDK_EXE = @"PELRAVEL Center M SDK.exe";
        /// <summary>
        /// Set from the installer's Exited event; once true, Worker_DoWork stops polling for the
        /// installer and runs its finishing path.
        /// </summary>
        private bool _flag_processExited;
        /// <summary>
        /// Set the first time Worker_DoWork sees the installer's child process running; after that
        /// the loop only reports progress instead of polling.
        /// </summary>
        private bool _flag_sdkProcessStarted;
        /// <summary>
        /// Upper bound on one-second waits for the named pipe after the installer exits before the
        /// loop carries on without it.
        /// </summary>
        private const Int32 TimeoutAfterSeconds = 15;
        /// <summary>
        /// Counts those pipe waits; it is never reset, so the 15-wait budget covers the whole run.
        /// </summary>
        private Int32 _secondsToTimeout;
        /// <summary>
        /// Time budget for stepping the bar from its value at installer exit to 99 on the install
        /// (non-update) path.
        /// </summary>
        private int totalMilliSecondsToEnd = 4000;
        /// <summary>
        /// Per-step delay, computed once on the first iteration after exit; -1 means not yet
        /// computed.
        /// </summary>
        private int stepIntervalAfterProcessExited = -1;
        /// <summary>
        /// Static lock taken when either flag is written, since the flags are set from the Exited
        /// event, the worker and the installer thread.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// Sizes the window from DataCenter defaults scaled to the primary screen, then converts
        /// physical pixels to WPF device-independent units.
        /// </summary>
        private void SizeChange()
        {
            double screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            double WPFWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double WPFHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            // The ratio of physical pixels to WPF units is the DPI scale: at 150% scaling a
            // 2880-pixel screen reports 1920 units, giving 1.5.
            double widthRate = screenWidth / WPFWidth;
            double heightRate = screenHeight / WPFHeight;

            // For example, if the scaled width works out to 1500 pixels on that screen, dividing
            // by 1.5 sets Width to 1000 units.
            Width = (DataCenter.DefaultWidth * (screenWidth / DataCenter.DefaultScreenWidth)) / widthRate;
            Height = (DataCenter.DefaultHeight * (screenHeight / DataCenter.DefaultScreenHeight)) / heightRate;
        }

        /// <summary>
        /// Re-runs sizing on any preference change, because display and scaling changes arrive here
        /// too; only General category changes can alter the theme.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            SizeChange();

            Log("SystemEvents_UserPreferenceChanged: " + e.Category.GetDescription());

            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                UpdateThemeAndBroadcastToComponent();
            }
        }

        /// <summary>
        /// Switches to a new ExeFilename_yyyy-MM-dd.log file whenever today's date is not in the
        /// current name, so logs roll over daily. Write failures only go to the console and never
        /// propagate.
        /// </summary>
        private void Log(string log)
        {
            try
            {
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile_0.GetFilename().Contains(currentDate))
                {
                    LogToFile_0.SetFilename(LogToFile_0.ExeFilename + "_" + currentDate + ".log");
                }
                LogToFile_0.WriteLine($"{nameof(Window_InstallSDK)} : {log}");
            }
            catch (IOException ioE)
            {
                System.Console.WriteLine($"{ioE.Message} ; {ioE.HResult} ; {ioE.InnerException}");
            }
            catch (UnauthorizedAccessException accessE)
            {
                System.Console.WriteLine($"{accessE.Message} ; {accessE.HResult} ; {accessE.InnerException}");
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine($"{e.Message} ; {e.HResult} ; {e.InnerException}");
            }
        }

        private void UpdateThemeAndBroadcastToComponent()
        {
            // Swaps the skin resources only when the helper reports that the theme follows the
            // system, replacing the dark skin dictionary with Resx_Skin_<theme>.
            if (API.UpdateThemeAccordingToSystem())
            {
                string styleDictName = API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + styleDictName, this);
                Log("Change current theme to " + styleDictName + " according to the result of ShouldSystemUseDarkMode()");
            }
        }

        /// <summary>
        /// OnSourceInitialized is the first point where the HWND exists, so the attribute is
        /// applied here as well as in Window_Loaded.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetDWMWA_TRANSITIONS_FORCEDISABLED();
        }

        private void SetDWMWA_TRANSITIONS_FORCEDISABLED()
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd != IntPtr.Zero)
            {
                try
                {
                    /* set Window attribute */
                    int valueToDisableDefaultAnimation = 1;
                    // Attribute 3 is DWMWA_TRANSITIONS_FORCEDISABLED; the value 1 disables DWM
                    // open and close animations, and 4 is the byte size of the int.
                    WinApi.DwmSetWindowAttribute(hWnd, 3, ref valueToDisableDefaultAnimation, 4);
                }
                catch (Exception ex)
                {
                    Log("Exception on setting WindowAttribute to Disable default animation. " + ex.Message);
                }
            }
            else
            {
                Log("Window handle is null");
            }
        }

        /// <summary>
        /// InitializeComponent must run first so Grid_Root and the resource targets exist.
        /// UpdateSDK only changes the message text and what happens when the installer fails to
        /// start.
        /// </summary>
        public Window_InstallSDK(bool UpdateSDK, string fullPath_SdkPackage)
        {
            InitializeComponent();
            if (API.Is8inchModel()) { Grid_Root.Height = DataCenter.DefaultHeight; }
            SharedData.Localization.ChangeToCurrentUILanguage(this);
            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + API.GetTheme().ToString(), this);
            SizeChange();
            // Subscribes to a static system event, so theme and size changes are applied while
            // this window is open.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            SetControlMode(true);
            _isUpdateSDK = UpdateSDK;
            _fullPath_SdkPackage = fullPath_SdkPackage;
            progressBar.Value = _progressBarStartValue;
            // Log path is set after SetControlMode, so that call reports only to the console.
            LogToFile_0.SetPath(Path.Combine(Data.Root_Folder_in_PData, "Log", "UI"));
            Log($"{nameof(Window_InstallSDK)}({nameof(UpdateSDK)}:{UpdateSDK}, {nameof(fullPath_SdkPackage)}:{fullPath_SdkPackage})");
        }

        /// <summary>
        /// Starts the progress worker, then either launches the installer on a new thread or, when
        /// the package file is missing, opens MainWindow at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isUpdateSDK)
            {
                tblk_message.Text = (string)TryFindResource("Str_WaitForSdkUpdate");
            }
            // RunWorkerAsync returns immediately, so the worker keeps running on the thread pool
            // after this block ends.
            using (_worker = new System.ComponentModel.BackgroundWorker())
            {
                _worker.WorkerReportsProgress = true;
                _worker.DoWork += Worker_DoWork;    //start the job
                _worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(Worker_ProgressChanged);     //event for change obtained from DoWork
                _worker.RunWorkerAsync();
            }
            SetDWMWA_TRANSITIONS_FORCEDISABLED();
            // The launch runs on a separate thread so that copying files and the elevation prompt
            // do not block the UI thread.
            if (File.Exists(_fullPath_SdkPackage))
            {
                new Thread(new ThreadStart(() => {
                    try
                    {
                        // Case-insensitive match on the Program Files\WindowsApps prefix. In that
                        // case both executables are copied to a per-user LocalCache folder and
                        // launched from there.
                        if (_fullPath_SdkPackage.IgnoreCaseContains(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WindowsApps")))
                        {
                            _sourceFolder = System.IO.Path.GetDirectoryName(_fullPath_SdkPackage);
                            _destFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                @"Packages\9426SYVANOINTERNATION.64797CC12EF8E_kzh8wxbdkxb8p\LocalCache\Local\");
                            try
                            {
                                // Both files are overwritten if present; a copy failure is only
                                // logged and the launch is still attempted from the destination
                                // folder.
                                File.Copy(System.IO.Path.Combine(_sourceFolder, Filename_MCM_EXE), System.IO.Path.Combine(_destFolder, Filename_MCM_EXE), true);
                                File.Copy(System.IO.Path.Combine(_sourceFolder, Filename_MCM_SDK_EXE), System.IO.Path.Combine(_destFolder, Filename_MCM_SDK_EXE), true);
                            }
                            catch (Exception e)
                            {
                                Log("Exception when copying SDK. " + e.Message);
                            }
                        }
                        else
                        {
                            _sourceFolder = System.IO.Path.GetDirectoryName(_fullPath_SdkPackage);
                            // Outside WindowsApps the installer runs in place, so the cleanup in
                            // Process_Exited targets the package folder itself.
                            _destFolder = _sourceFolder;
                        }

                        Log("Start to install SDK.");
                        ProcessStartInfo sInfo = new ProcessStartInfo();
                        sInfo.CreateNoWindow = false;
                        // The runas verb, which requests elevation, only works with shell execute.
                        sInfo.UseShellExecute = true;
                        sInfo.FileName = System.IO.Path.Combine(_destFolder, Filename_MCM_EXE);
                        sInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        sInfo.Verb = "runas";
                        try
                        {
                            Process p = new Process { StartInfo = sInfo, EnableRaisingEvents = true };
                            // EnableRaisingEvents must be true before Start for Exited to fire;
                            // that event is what lets the progress loop finish.
                            p.Exited += Process_Exited;
                            p.Start();
                        }
                        catch (Exception ex)
                        {
                            Log("Failed to start installation of PELRAVEL Center M SDK. Error:" + ex.Message);
                            // Start failed, so the worker will never see an exit. The UI thread
                            // either falls back to MainWindow in update mode or ends the whole
                            // process on a fresh install.
                            this.Dispatcher.BeginInvoke(
                                new Action(() => {
                                    if (_isUpdateSDK)
                                    {
                                        MainWindow _MainWindow = new MainWindow();
                                        Application.Current.MainWindow = _MainWindow;
                                        Close();
                                        _MainWindow.Show();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Application.Current.Shutdown();
                                        }
                                        catch (Exception exA)
                                        {
                                            Log("Exception when shuts down this application. " + exA.Message);
                                        }
                                        try
                                        {
                                            Environment.Exit(0);
                                        }
                                        catch (Exception exB)
                                        {
                                            Log("Exception when exit this application. " + exB.Message);
                                        }
                                    }
                                }
                                ));
                        }
                    }
                    catch (Exception e)
                    {
                        Log("Exception when installing SDK. " + e.Message);
                    }
                })).Start();
            }
            else
            {
                // No package file means nothing to install: MainWindow replaces this window and
                // becomes Application.MainWindow before Close, so closing this one does not end
                // the app.
                try
                {
                    MainWindow _MainWindow = new MainWindow();
                    Application.Current.MainWindow = _MainWindow;
                    Close();
                    _MainWindow.Show();
                }
                catch (Exception ex)
                {
                    Log("Failed to start PELRAVEL Center M. Error:" + ex.Message);
                    try
                    {
                        Application.Current.Shutdown();
                    }
                    catch (Exception exA)
                    {
                        Log("Exception when shuts down this application. " + exA.Message);
                    }
                    try
                    {
                        Environment.Exit(0);
                    }
                    catch (Exception exB)
                    {
                        Log("Exception when exit this application. " + exB.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread when the elevated installer ends. It sets the flag the
        /// worker polls, then deletes both executables from _destFolder.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                lock (syncObject)
                {
                    _flag_processExited = true;
                }
                Log("Process_Exited.");

                try
                {
                    // An empty _destFolder means the launch thread never set a folder, so no
                    // deletion is tried.
                    if (!String.IsNullOrEmpty(_destFolder))
                    {
                        if (File.Exists(System.IO.Path.Combine(_destFolder, Filename_MCM_SDK_EXE)))
                        {
                            File.Delete(System.IO.Path.Combine(_destFolder, Filename_MCM_SDK_EXE));
                        }
                        if (File.Exists(System.IO.Path.Combine(_destFolder, Filename_MCM_EXE)))
                        {
                            File.Delete(System.IO.Path.Combine(_destFolder, Filename_MCM_EXE));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception when deleting SDK. " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Log("Failed to process Process_Exited event. Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Raised on the UI thread. Once the bar has reached 100 it stays pinned there; otherwise
        /// it takes the reported percentage.
        /// </summary>
        private void Worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (progressBar.Value < 100)
            {
                progressBar.Value = e.ProgressPercentage;
            }
            else
            {
                progressBar.Value = 100;
            }
        }

        /// <summary>
        /// Drives the bar from _progressBarStartValue to 99. Before the installer's child process
        /// appears, i does not advance. While it runs, the bar steps by paced delays and holds at
        /// 99. After the installer exits, it finishes on the pipe and time budget and relaunches
        /// this executable.
        /// </summary>
        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            for (int i = _progressBarStartValue; i < 100; i++)
            {
                // Once the child process is seen or the installer has exited, each iteration just
                // reports the current step.
                if (_flag_sdkProcessStarted || _flag_processExited)
                {
                    (sender as System.ComponentModel.BackgroundWorker).ReportProgress(i);
                }
                else
                {
                    try
                    {
                        // Polls by process name; on the iteration the process is first found,
                        // nothing is reported and i still advances.
                        Process[] processes = Process.GetProcessesByName("PELRAVEL Center M SDK");
                        if (processes != null && processes.Length > 0)
                        {
                            lock (syncObject)
                            {
                                _flag_sdkProcessStarted = true;
                            }
                            Log("SDK Installation process start.");
                        }
                        else
                        {
                            // Undoing the loop's increment keeps the bar at its start value while
                            // waiting, polling once a second.
                            i--; //if process is not started, stay i unchanged.
                            SpinWait.SpinUntil(() => false, 1000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on getting installation process. " + ex.Message);
                    }
                }

                if (_flag_processExited)
                {
                    // Spreads the remaining steps over totalMilliSecondsToEnd: exit at i = 60
                    // gives 4000 / 40 = 100 ms per step. Since i is at most 99, the divisor is at
                    // least 1.
                    if (stepIntervalAfterProcessExited < 0) { stepIntervalAfterProcessExited = totalMilliSecondsToEnd / (100 - i); }

                    //check namepipe
                    if (!ExistNamedPipe("MCXNPS__MainSrv"))
                    {
                        // While the pipe is missing, each iteration waits a second and advances
                        // the bar by one. After 15 misses, or on reaching 99, the loop stops
                        // waiting and proceeds.
                        if (++_secondsToTimeout < TimeoutAfterSeconds && i != 99)
                        {
                            Log($"{nameof(Window_InstallSDK)}: Wait for pipe. {_secondsToTimeout}");
                            SpinWait.SpinUntil(() => false, 1000);
                            (sender as System.ComponentModel.BackgroundWorker).ReportProgress(i);
                            continue;   //keep ++
                        }
                    }

                    // The update path jumps straight to the relaunch; the install path paces one
                    // step per stepIntervalAfterProcessExited.
                    if (_isUpdateSDK)
                    {
                        i = 99;
                    }
                    else
                    {
                        SpinWait.SpinUntil(() => false, stepIntervalAfterProcessExited);
                    }

                    // Only the final step relaunches. Every failure path still calls
                    // Environment.Exit, so this instance never outlives the handoff.
                    if (i == 99)
                    {
                        try
                        {
                            string path = Assembly.GetExecutingAssembly().Location;
                            ProcessStartInfo sInfo = new ProcessStartInfo();
                            sInfo.CreateNoWindow = false;
                            sInfo.UseShellExecute = true;
                            sInfo.FileName = path;
                            // The argument is WaitForNewInstance followed directly by this
                            // process's id with no separator, for example WaitForNewInstance1234.
                            sInfo.Arguments = Argu_WaitForNewInstance + Process.GetCurrentProcess().Id;
                            Log($"Finished progress bar and run UWP with argu {Argu_WaitForNewInstance}{Process.GetCurrentProcess().Id}.");
                            try
                            {
                                Process p = new Process { StartInfo = sInfo, EnableRaisingEvents = true };
                                p.Start();
                                // Shutdown must run on the UI thread; Environment.Exit follows so
                                // the process ends even if windows or threads linger.
                                this.Dispatcher.BeginInvoke(
                                    new Action(() => {
                                        try {
                                            Log($"Shutdown PELRAVEL Center M.");
                                            App.Current.Shutdown();
                                            Environment.Exit(0);
                                        }
                                        catch (Exception ex) {
                                            Log($"Failed to shutdown PELRAVEL Center M. Error:" + ex.Message);
                                            Environment.Exit(0);
                                        } }
                                    ));
                            }
                            catch (Exception ex)
                            {
                                Log($"Failed to execute PELRAVEL Center M with argument installSDK. Error:" + ex.Message);
                                Environment.Exit(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log($"Failed to start PELRAVEL Center M. Error:" + ex.Message);
                            Environment.Exit(0);
                        }
                    }
                }
                else
                {
                    // Pacing before exit slows as the bar fills: 500 ms per step below 50, 600
                    // below 70, 700 below 80, then 500.
                    if (i < 50)
                    {
                        SpinWait.SpinUntil(() => false, 500);
                    }
                    else if (i < 70)
                    {
                        SpinWait.SpinUntil(() => false, 600);
                    }
                    else if (i < 80)
                    {
                        SpinWait.SpinUntil(() => false, 700);
                    }
                    else
                    {
                        // Decrementing here cancels the loop's increment, so the bar holds at 99
                        // until the installer exits.
                        if (i == 99 && _flag_processExited == false) { i--; }
                        SpinWait.SpinUntil(() => false, 500);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the \\.\pipe\ namespace filtered by the pipe name; returns false both when no
        /// entry matches and when listing throws.
        /// </summary>
        private bool ExistNamedPipe(string pipeName)
        {
            try
            {
                var _getFiles = System.IO.Directory.GetFiles(@"\\.\pipe\", pipeName);
                if (_getFiles != null && _getFiles.Length > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log($"Exception when checking namedpipe \"{pipeName}\" existence. " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// When the registry value DeviceStatusUserSet is 0, it returns without sending, leaving
        /// the device's mode as the user set it. A missing value reads as -1 and so allows the
        /// command.
        /// </summary>
        private void SetControlMode(bool gotoPELRAVELMode)
        {
            try
            {
                if ((int)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1) == 0)
                {
                    // if user set means this app should ignore other app setting
                    return;
                }
                if (gotoPELRAVELMode)
                {
                    // Sends the mode-switch command on the ControlMode channel and prints the
                    // reply decoded as UTF-8.
                    byte[] res = API.SendDataToAPI("ControlMode", System.Text.Encoding.UTF8.GetBytes("GotoPELRAVELMode"));
                    System.Console.WriteLine("GotoPELRAVELMode command returns: " + System.Text.Encoding.UTF8.GetString(res));
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Exception when SetControlMode({gotoPELRAVELMode}) : {ex.Message}");
            }
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Enter, Return and Space act as a click. Right and Tab post an empty Input-priority
        /// action and are marked handled, so focus does not move. All other keys are swallowed too.
        /// </summary>
        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_warningMsg_Ok_Click(null, null);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks the main service over the MCXNPS__MainSrv pipe to start the upgrade; any pipe
        /// failure is ignored so shutdown always follows.
        /// </summary>
        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TORVITRO_NPC npc = new TORVITRO_NPC();
                npc.Connect("MCXNPS__MainSrv");
                npc.Send(System.Text.Encoding.UTF8.GetBytes("Start_Upgrade"));
            }
            catch (Exception)
            {
            }
            // Shutdown and Exit are tried separately, so a failure in the first still lets the
            // process end.
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception exA)
            {
                Log("Exception when shuts down this application. " + exA.Message);
            }
            try
            {
                Environment.Exit(0);
            }
            catch (Exception exB)
            {
                Log("Exception when exit this application. " + exB.Message);
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
