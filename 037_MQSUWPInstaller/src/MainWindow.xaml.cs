/*
 * Runs an unattended install or uninstall of a UWP Game Bar widget package from a hidden WPF
 * window. The constructor turns command-line switches into two flags, then starts a worker thread
 * that closes the widget and kills listed processes. It then either removes the packages, or
 * installs the bundles found in the working directory and writes the OEM widget registry value.
 * Installs go through PowerShell, run in-process with a powershell.exe retry when errors are
 * recorded, or through dism via StartProcess, and every step reports through Log. At the end the
 * thread posts back to the UI thread to close the window and exit the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Microsoft.Win32;
using System.Windows;
using System.Threading;
using Windows.Management.Deployment;
using Windows.ApplicationModel;

namespace MQSUWPInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Switch names are matched by prefix after leading '/' or '-' characters are trimmed, so
        /// an argument such as "/UninstallFirstNow" also sets the flag.
        /// </summary>
        private const string Argument_UninstallFirst = "UninstallFirst";
        private bool flag_UninstallFirst = false;

        private const string Argument_UninstallWidget = "UninstallWidget";
        private bool flag_UninstallWidget = false;

        /// <summary>
        /// A fixed en-US culture keeps the timestamps written by Log in the same format whatever
        /// the machine's regional settings are.
        /// </summary>
        private System.Globalization.CultureInfo mFormatProvider = new System.Globalization.CultureInfo("en-US");

        #region UWP configuration to modify
        /// <summary>
        /// Process names, given without extension, that the worker thread kills before anything is
        /// installed or removed.
        /// </summary>
        List<string> ExecFilenameList = new List<string>() { "GameBar_Widget" };

        /// <summary>
        /// Each entry is a substring matched with -like *name* against package names when
        /// uninstalling. The first entry is also the keyword that IsUwpInstalledSuccessfully checks
        /// after a dism install.
        /// </summary>
        List<string> UwpPackageNameToUninstall = new List<string>() { "GaltaTro" };

        /// <summary>
        /// Widget identifier sent in the ms-gamebar close URI at the start of the worker thread;
        /// the launch URI below embeds the same identifier.
        /// </summary>
        private const string GameBar_Widget_ID = @"9426TELLAREL.GaltaTro_kzh8wxbdkxb8p_App_SolmeBex";
        private readonly string GameBar_ActiveWidget_launch = @"ms-gamebar://launch/activate/9426TELLAREL.GaltaTro_kzh8wxbdkxb8p_App_SolmeBex/";

        PackageVersion _gameBarAppVersion;
        PackageVersion _gameBarWidgetVersion;
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            // The window starts minimized, off the taskbar and hidden, and nothing here shows it
            // again, so the run has no visible window even though Grid_Processing is made visible
            // below.
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Hide();

            // Element 0 is the executable path; it is not logged but is still tested against the
            // switches. Each argument is lower-cased and stripped of leading slashes and dashes,
            // e.g. "-uninstallwidget" becomes "uninstallwidget", which then matches
            // Argument_UninstallWidget ignoring case.
            string[] arguments = Environment.GetCommandLineArgs();
            for (int i = 0; i != arguments.Length; ++i)
            {
                if (i > 0)
                {
                    Log(string.Format("Argument[{0}]= {1}", i, arguments[i]), true);
                }

                string str = arguments[i].ToLower().TrimStart('/', '-');

                if (str.StartsWith(Argument_UninstallFirst, StringComparison.InvariantCultureIgnoreCase))
                {
                    flag_UninstallFirst = true;
                }
                else if (str.StartsWith(Argument_UninstallWidget, StringComparison.InvariantCultureIgnoreCase))
                {
                    flag_UninstallWidget = true;
                }
            }

            // Show & Enable the UI
            this.Grid_Processing.Visibility = Visibility.Visible;

            // All install work runs on a separate foreground thread so the UI thread stays free.
            // Log marshals its own UI updates through the Dispatcher, and the thread keeps the
            // process alive until Environment.Exit at the end.
            new Thread(() =>
            {
                // Asks Game Bar through its URI scheme to close the widget before its package is
                // touched; a failure is only logged and processing continues.
                try
                {
                    // Prepare : close GameBar, uninstall UWP, remove regkey
                    Process.Start("ms-gamebar:close/" + GameBar_Widget_ID + "/");
                }
                catch (Exception ex)
                {
                    Log("Failed to execute protocol \"ms-gamebar:close\". Error:" + ex.Message);
                }
                Log("");
                Log("");
                Log("Start Processing ...");
                // A null entry becomes an empty name, which TaskKill looks up like any other name.
                foreach (string str in ExecFilenameList)
                {
                    TaskKill(str ?? "");
                }

                String strArgument = "";

                // UninstallWidget takes precedence: with it set, nothing is installed, no registry
                // value is written and Game Bar is not relaunched, whatever UninstallFirst says.
                if (flag_UninstallWidget)
                {
                    UninstallUWP();
                }
                else
                {
                    //Check regkey and Toast settings
                    bool RegkeyInstallation = false;

                    // RegkeyInstallation ends up true whether or not the value exists, so the
                    // uninstall before install and the registry write below run on every install
                    // pass; the lookup only changes what is logged.
                    string regkeyGameBarWidget = GetOemGameBarWidgetRegistry();
                    if (string.IsNullOrEmpty(regkeyGameBarWidget))
                    {
                        Log("OemGameBarWidget regkey is missing.");
                        RegkeyInstallation = true;
                    }
                    else
                    {
                        Log("regkey exist.");
                        RegkeyInstallation = true;
                    }

                    // Packages are looked up in the process's current working directory, not in
                    // the executable's folder, and only at its top level.
                    string curr_directory = Directory.GetCurrentDirectory();
                    string[] CerFiles = Directory.GetFiles(curr_directory, "*.cer", SearchOption.TopDirectoryOnly);
                    // Any .cer file in the folder selects the signed-bundle branch; with none,
                    // every .msixbundle is provisioned with its own license file instead.
                    if ((CerFiles != null) && (CerFiles.Length > 0))// Description: Install MQS UWP
                    {
                        // Only files[0] is installed, and the certificate is expected to share its
                        // base name, e.g. "SeldeLix_1_UWP_Package.msixbundle" needs
                        // "SeldeLix_1_UWP_Package.cer".
                        string[] files = Directory.GetFiles(curr_directory, "SeldeLix_*_UWP_Package*.msixbundle", SearchOption.TopDirectoryOnly);
                        // When no matching bundle exists, nothing is uninstalled or installed, but
                        // the registry write and Game Bar relaunch below still run.
                        if ((files != null) && files.Length > 0)
                        {
                            if (flag_UninstallFirst || RegkeyInstallation)
                            {
                                UninstallUWP();
                            }

                            // Directory.GetFiles does not guarantee an order, so with several
                            // matching bundles the entry at index 0 is not fixed.
                            string filepath_msixbundle = files[0];

                            string filename_msixbundle = Path.GetFileNameWithoutExtension(files[0]);

                            string filepath_cer = Path.Combine(curr_directory, filename_msixbundle + ".cer");

                            Log("");
                            Log("Import Certificate : ");
                            // The certificate goes into the local machine TrustedPeople store
                            // before Add-AppPackage runs, because the bundle's signature has to be
                            // trusted at install time; both paths are single-quoted through
                            // QuoteForPowerShell.
                            ExecutePowerShellScript("Import-Certificate -FilePath " + QuoteForPowerShell(filepath_cer) + " -CertStoreLocation 'Cert:\\LocalMachine\\TrustedPeople' -Verbose");

                            Log("");
                            Log("Install UWP : ");
                            // -ForceApplicationShutdown lets the install go ahead even if
                            // processes belonging to the package are still running.
                            strArgument = "Add-AppPackage -Path " + QuoteForPowerShell(filepath_msixbundle) + " -ForceApplicationShutdown";
                            ExecutePowerShellScript(strArgument);
                        }
                    }
                    else //Description: Install a testing version, which has an xml file as a license.
                    {
                        // In this branch every bundle in the folder is provisioned, not just the
                        // first one.
                        string[] files = Directory.GetFiles(curr_directory, "*.msixbundle", SearchOption.TopDirectoryOnly);
                        if ((files != null) && (files.Length > 0))
                        {
                            if (flag_UninstallFirst || RegkeyInstallation)
                            {
                                UninstallUWP();
                            }

                            for (int i = 0; i < files.Length; i++)
                            {
                                string filepath_msixbundle = files[i];

                                string filename_msixbundle = Path.GetFileNameWithoutExtension(files[i]);

                                // Each bundle needs a license beside it named after the bundle
                                // plus "_License1.xml", e.g. "Pkg.msixbundle" pairs with
                                // "Pkg_License1.xml".
                                String filepath_xml = Path.Combine(Path.GetDirectoryName(files[i]), filename_msixbundle + "_License1.xml");

                                Log("");
                                Log("Install UWP : ");
                                // dism is started as a separate process, so its paths are wrapped
                                // in plain double quotes here rather than passed through
                                // QuoteForPowerShell.
                                strArgument = "/online /Add-ProvisionedAppxPackage /PackagePath:\"" + filepath_msixbundle + "\" /LicensePath:\"" + filepath_xml + "\"  /Region:\"all\" /NoRestart";
                                StartProcess("dism", strArgument);

                                // If no provisioned package whose display name contains the first
                                // uninstall keyword shows up after dism, the same package and
                                // license are provisioned again with the PowerShell cmdlet.
                                if (!IsUwpInstalledSuccessfully(UwpPackageNameToUninstall[0]))
                                {
                                    ExecutePowerShellScript("Add-ProvisionedAppxPackage -Online -PackagePath " + QuoteForPowerShell(filepath_msixbundle) + " -LicensePath " + QuoteForPowerShell(filepath_xml) + "  -Regions \"all\"");
                                }
                            }
                        }
                    }

                    if (RegkeyInstallation)
                    {
                        Log("");
                        Log("Write OemGameBarWidget regkey");

                        // The value is read back after writing so the log shows what is actually
                        // stored; SetRegValue only logs a failed write, so in that case this read
                        // shows the previous or empty value.
                        SetOemGameBarWidgetRegistry();

                        regkeyGameBarWidget = GetOemGameBarWidgetRegistry();
                        Log("Now OemGameBarWidget regkey is " + regkeyGameBarWidget);
                        Log("");

                        // Execute Game Bar
                        TaskKill("GameBar");

                        // Game Bar is killed first so that the activate URI below starts a fresh
                        // instance that opens the widget by its identifier.
                        try
                        {
                            Log(@"Execute GameBAr by executing protocol ""ms-gamebar://launch/activate/[GameBar_Widget_ID]/""");
                            Process.Start(GameBar_ActiveWidget_launch);
                        }
                        catch (Exception ex)
                        {
                            Log("Failed to execute protocol \"ms-gamebar://launch/activate\". Error:" + ex.Message);
                        }
                    }
                }

                // Close the window & leave
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Grid_Processing.Visibility = Visibility.Hidden;

                    // This runs on the UI thread through BeginInvoke; Environment.Exit(0) ends the
                    // process with exit code 0 whether or not any step failed.
                    Close();
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }), new object[0]);
            }).Start();
        }

        /// <summary>
        /// Builds a PowerShell single-quoted literal: each single-quote character, including the
        /// typographic variants PowerShell also accepts, is doubled so it stays literal. For
        /// example, C:\it's\a.cer becomes 'C:\it''s\a.cer', and null gives ''.
        /// </summary>
        private static string QuoteForPowerShell(string value)
        {
            string quoted = value ?? "";
            foreach (char quote in "'\u2018\u2019\u201A\u201B")
            {
                quoted = quoted.Replace(quote.ToString(), new string(quote, 2));
            }
            return "'" + quoted + "'";
        }

        /// <summary>
        /// For each keyword, removes the provisioned copy first and then the copies installed for
        /// all users. The keyword is inserted unquoted into a wildcard, so any package whose name
        /// contains it is removed.
        /// </summary>
        private void UninstallUWP()
        {
            Log("");
            Log("Uninstall UWP : ");
            foreach (String PackageName in UwpPackageNameToUninstall)
            {
                ExecutePowerShellScript("Get-AppxProvisionedPackage -online | Where-Object DisplayName -like *" + PackageName + "* | Remove-AppxProvisionedPackage -Online ");
                ExecutePowerShellScript("Get-AppxPackage -AllUsers | Where-Object Name -like *" + PackageName + "* | Remove-AppxPackage -AllUsers");
            }

        }


        /// <summary>
        /// Runs the script in an in-process runspace and logs each property of each returned object
        /// as "name : value". If the error stream holds any record, the same script text is handed
        /// to powershell.exe, so a partly failed script can run twice. Exceptions are logged and
        /// never rethrown.
        /// </summary>
        private void ExecutePowerShellScript(String script)
        {
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript(script);

                    List<PSObject> pSObjectResult = ps.Invoke().ToList();
                    if (pSObjectResult != null && pSObjectResult.Count > 0)
                    {
                        foreach (var reqMember in pSObjectResult)
                        {
                            foreach (var itemMember in reqMember.Members)
                            {
                                if (itemMember.MemberType == PSMemberTypes.Property)
                                {
                                    string propertyName = "";
                                    string propertyValue = "null";

                                    try
                                    {
                                        propertyName = itemMember.Name.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        propertyName = ex.Message;
                                    }
                                    try
                                    {
                                        // A null value sets propertyValue to null, which the
                                        // concatenation below prints as empty, not as the initial
                                        // text "null".
                                        propertyValue = itemMember.Value?.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        propertyValue = ex.Message;
                                    }

                                    Log(propertyName + " : " + propertyValue);
                                }
                            }

                        }
                    }
                    else
                    {
                        Log("PowerShell script execution finished.");
                    }

                    if (ps.Streams.Error != null && ps.Streams.Error.Count > 0)
                    {
                        foreach (var itemErrorRecord in ps.Streams.Error)
                        {
                            Log("PowerShell Exception: " + itemErrorRecord.ToString());
                        }

                        //Next code block is a fallback that runs the script via powershell.exe
                        string powershellExe = "powershell";
                        // The script becomes powershell.exe's command-line arguments; StartProcess
                        // then waits up to 60 seconds for it.
                        StartProcess(powershellExe, script);
                    }

                }
            }
            catch (Exception ex)
            {
                Log("Failed to execute PowerShell script: " + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Kills every running process with this name, given without extension. One failing Kill,
        /// for example on access denied, ends the loop, leaves later matches running and is only
        /// logged.
        /// </summary>
        private void TaskKill(string exeName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(exeName);
                if (processes != null)
                {
                    foreach (Process proc in processes)
                    {
                        proc.Kill();
                        Log("Kill process " + exeName);
                    }
                }
                else
                {
                    Log("Can not find process name: \"" + exeName + "\"");
                }
            }
            catch (Exception ex)
            {
                Log("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a process with no window, relays each non-empty stdout and stderr line to Log as
        /// it arrives, and blocks for at most 60 seconds. A launch failure is logged, not thrown.
        /// </summary>
        private void StartProcess(string execFilename, string execArgu)
        {
            try
            {
                Log("Execute command: " + execFilename + " " + execArgu);

                Process process = new Process();
                process.StartInfo.FileName = execFilename;

                //Hide command window.
                process.StartInfo.CreateNoWindow = true;// must set UseShellExecute=false to make it take effective
                // These UseShellExecute and RedirectStandardOutput values are overwritten below.
                // The final settings are UseShellExecute false with both streams redirected, which
                // CreateNoWindow and the output handlers require.
                process.StartInfo.UseShellExecute = string.IsNullOrEmpty(execArgu);
                process.StartInfo.RedirectStandardOutput = false;

                process.StartInfo.Arguments = execArgu;

                //Waiting for the process to exit
                process.EnableRaisingEvents = true;

                // The following lines are for redirecting console's output to C# console. Comments out if this is not what you want.
                //Redirect standard output of exec, then add output data handler.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        Log(execFilename + " Output: " + e.Data);
                    }
                };

                //Redirect standard error of exec, then add error data handler.
                process.StartInfo.RedirectStandardError = true;
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        Log(execFilename + " Error: " + e.Data);
                    }
                };

                process.Start(); //Execute

                //Start async reads from redirected streams.
                if (process.StartInfo.RedirectStandardOutput)
                {
                    // Asynchronous reads can only begin after Start; the condition is always true
                    // here because redirection was switched on above.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }
                // 60000 ms is 60 s. The result is ignored, so after a timeout the process keeps
                // running while the installer moves on to its next step.
                process.WaitForExit(60000);// Waiting
            }
            catch (Exception ex)
            {
                Log("[ERROR]: Failed to launch \"" + execFilename + "\" : " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true when at least one provisioned package's display name contains the keyword,
        /// logging its properties. It checks provisioning only, not per-user installs, and an error
        /// or exception leaves it false.
        /// </summary>
        private bool IsUwpInstalledSuccessfully(String KeywordOfUwpPackageName)
        {
            bool ret = false;
            string script = "Get-AppxProvisionedPackage -online | Where-Object DisplayName -like *" + KeywordOfUwpPackageName + "*";
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript(script);

                    List<PSObject> pSObjectResult = ps.Invoke().ToList();
                    if (pSObjectResult != null && pSObjectResult.Count > 0)
                    {
                        ret = true; // package existed to provision
                        foreach (var reqMember in pSObjectResult)
                        {
                            foreach (var itemMember in reqMember.Members)
                            {
                                if (itemMember.MemberType == PSMemberTypes.Property)
                                {
                                    string propertyName = "";
                                    string propertyValue = "null";

                                    try
                                    {
                                        propertyName = itemMember.Name.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        propertyName = ex.Message;
                                    }
                                    try
                                    {
                                        propertyValue = itemMember.Value?.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        propertyValue = ex.Message;
                                    }

                                    Log(propertyName + " : " + propertyValue);
                                }
                            }

                        }
                    }
                    else
                    {
                        Log("PowerShell script execution finished.");
                    }

                    if (ps.Streams.Error != null && ps.Streams.Error.Count > 0)
                    {
                        foreach (var itemErrorRecord in ps.Streams.Error)
                        {
                            Log("PowerShell Exception: " + itemErrorRecord.ToString());
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log("Failed to execute PowerShell script: " + Environment.NewLine + ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// keyName is a full path starting with the hive name. A missing key, for which
        /// Registry.GetValue returns null, and any exception both yield defaultValue, so callers
        /// cannot tell the two apart.
        /// </summary>
        public object GetRegValue(string keyName, string valueName, object defaultValue)
        {
            try
            {
                object regvalue = Registry.GetValue(keyName, valueName, defaultValue);
                // Registry.GetValue will return null if the registry key could not be found.
                // If so, just return the default value instead.
                if (regvalue == null)
                {
                    return defaultValue;
                }
                else
                {
                    return regvalue;
                }
            }
            catch (Exception) { }

            return defaultValue;
        }
        /// <summary>
        /// Registry.SetValue creates the key if needed; failures such as missing rights to write
        /// under HKEY_LOCAL_MACHINE are only logged.
        /// </summary>
        public void SetRegValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            try
            {
                Registry.SetValue(keyName, valueName, value, valueKind);
            }
            catch (Exception ex)
            {
                Log("Exception on SetRegValue via Win32 API:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads UBR from the CurrentVersion key. Only when reading or casting it throws does it
        /// fall back to the second dot-separated field of BuildLabEx, which for the example below
        /// is 508. A missing UBR value, a missing key or any error gives 0.
        /// </summary>
        private int GetOsRevisionNumber()
        {
            int RevisionNumber = 0; // An OS revision number, e.g. the UBR value of 629

            try
            {
                string regkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                using (RegistryKey baseReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regkey))
                {
                    if (baseReg != null)
                    {
                        // Example data: UBR --> 629
                        try
                        {
                            object getUbr = baseReg.GetValue("UBR");
                            if (getUbr != null)
                            {
                                RevisionNumber = (int)getUbr;
                            }
                        }
                        catch (Exception)
                        {
                            //Will skip this exception silently, instead try again with another registry value.

                            // Example data: BuildLabEx --> 19041.508.amd64fre.vb_release.191206-1406
                            try
                            {
                                object getBuildLabEx = baseReg.GetValue("BuildLabEx");
                                if (getBuildLabEx != null)
                                {
                                    string[] BuildLabEx = getBuildLabEx.ToString().Split('.');
                                    if (BuildLabEx.Length > 1)
                                    {
                                        Int32.TryParse(BuildLabEx[1], out RevisionNumber);
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Log("Error: " + ex2.Message);
                                RevisionNumber = 0;
                            }

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
                RevisionNumber = 0;
            }

            return RevisionNumber;
        }

        /// <summary>
        /// Starts at 22000, and the catch restores 22000 when the key or CurrentBuildNumber is
        /// missing. A value that is present but not numeric makes TryParse write 0, so the result
        /// is then 0.
        /// </summary>
        private int GetOsBuildNumber()
        {
            int BuildNumber = 22000; // MQS setup application was triggered by Windows 11 and targeted at it.
            try
            {
                // Detect Windows platform. Instruction to get Windows 10 version in .Net/C# https://stackoverflow.com/questions/31072230/how-to-get-windows-10-version-number-in-net-c
                string regkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                using (RegistryKey baseReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regkey))
                {
                    string osBuild = baseReg.GetValue("CurrentBuildNumber").ToString();
                    Int32.TryParse(osBuild, out BuildNumber);
                }
            }
            catch (Exception ex)
            {
                Log("Exception on getting Windows LCUVer number. " + ex.Message);
                BuildNumber = 22000;
            }
            return BuildNumber;
        }

        /// <summary>
        /// Returns the OEMGameBarWidget string, or an empty string when the value is missing,
        /// unreadable or not a string, for example a DWORD.
        /// </summary>
        private string GetOemGameBarWidgetRegistry()
        {
            object regkey_value = GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\GamingConfiguration", "OEMGameBarWidget", "");
            if (regkey_value is string)
            {
                return regkey_value as string;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Stores the widget identifier without its trailing _App_ segment as a REG_SZ under
        /// HKEY_LOCAL_MACHINE, which needs administrator rights.
        /// </summary>
        private void SetOemGameBarWidgetRegistry()
        {
            SetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\GamingConfiguration", "OEMGameBarWidget", "9426TELLAREL.GaltaTro_kzh8wxbdkxb8p", RegistryValueKind.String);
        }

        private PackageVersion GetInstalledGameBarAppVersion(bool showLog = false)
        {
            var pm = new PackageManager();
            var packages = pm.FindPackagesForUser("");

            // Microsoft.XboxGamingOverlay 25.82.5520.0
            var gameBarPkg = packages.FirstOrDefault(p =>
                                    p.Id.Name == "Microsoft.XboxGamingOverlay");

            PackageVersion ver = new PackageVersion();
            string ver_str = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
            if (gameBarPkg == null)
            {
                Log($"GameBar App not found.");
            }
            else
            {
                ver = gameBarPkg.Id.Version;
                ver_str = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
                if (showLog) Log($"GameBar App version is " + ver_str);
            }

            return ver;
        }

        /// <summary>
        /// Works like GetInstalledGameBarAppVersion, but takes the first package whose name
        /// contains the widget keyword; with several matches, which one wins depends on enumeration
        /// order.
        /// </summary>
        private PackageVersion GetInstalledGameBarWidgetVersion(bool showLog = false)
        {
            var pm = new PackageManager();
            var packages = pm.FindPackagesForUser("");

            var GaltaTroPG = packages.FirstOrDefault(p => p.Id.Name.Contains("GaltaTro"));
            PackageVersion ver = new PackageVersion();
            string ver_str = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
            if (GaltaTroPG == null)
            {
                Log($"GameBar widget GaltaTro not found.");
            }
            else
            {
                ver = GaltaTroPG.Id.Version;
                ver_str = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
                if (showLog) Log($"GameBar widget GaltaTro version is " + ver_str);
            }

            return ver;
        }
    }
}
