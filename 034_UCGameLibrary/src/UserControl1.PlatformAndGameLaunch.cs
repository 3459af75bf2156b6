/*
 * Starts game platforms and library entries, and adds games picked in the add-game panel to the
 * library. Each launch path reads the OsdEditor DeviceStatusUserSet value and sends "PlayGame" and
 * "Minimize" to the main UI. It writes GameLaunch = "1" through the named-pipe registry client.
 * Unless the device status is "0" and while AutoSwitchMode is "1", it also sends a ControlMode
 * command: GoToDesktopMode for platform buttons and GoToXInputMode for library entries. The
 * add-game apply handler maps ticked rows of listbox_addgame to AddGameItems by position, appends
 * them to glItems, prunes their ids from the delete file and syncs them to the main library.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NamedPipeClientLib;
using Newtonsoft.Json;
using static NamedPipeClientLib.NativeNamedPipeClient;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// The Ubisoft button passes its exe field, its URL field and itself, so the shared
        /// launcher can pick the target and use this button's TabIndex as the new focus position.
        /// </summary>
        private void Btn_gp_ubisoft_Click(object sender, RoutedEventArgs e)
        {
            LaunchGamePlatform(UbSoft_Exe, UbSoft_Url, btn_gp_ubisoft);
        }

        /// <summary>
        /// Starts a game platform: the installed client when its exe exists, otherwise its
        /// download page; the red frame then moves to the platform's button.
        /// </summary>
        private void LaunchGamePlatform(string exePath, string url, Button button)
        {
            string url_or_path = string.Empty;
            // File.Exists returns false for a missing file and also for a null or empty path, so
            // an unset exe field falls back to the URL; whichever string is chosen is later handed
            // unchanged to Process.Start.
            if (File.Exists(exePath))
            {
                url_or_path = exePath;
            }
            else
            {
                url_or_path = url;
            }
            try
            {
                // curValue starts empty so that a failed registry read leaves a value that is not
                // "0"; the check below then treats the device like the non-"0" case, e.g. "" !=
                // "0" is true and the mode switch is still tried.
                var curValue = "";
                try
                {
                    // The third argument "1" is passed to GetRegValue as its default; the result
                    // is turned into a string so it can be compared with "0" below.
                    var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1");
                    curValue = curReg.ToString();
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync($"GetRegValue failed:{ex.Message}.");
                }

                // Both notifications go to the main UI before the client is started, and they are
                // sent even when the device status could not be read.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                // The GameLaunch flag is written through the named-pipe client, and the returned
                // flag is only logged, so a failed write does not stop the launch.
                bool setGameLaunchRetFlag = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                LoggerToFile.WriteAsync($"Set GameLaunch result: {setGameLaunchRetFlag}.");

                // Trace: a DeviceStatusUserSet of "0" skips the whole mode switch; "1", any other
                // value, or "" after a failed read goes into it.
                if ("0" != curValue)
                {   // OsdEditor > DeviceStatusUserSet != "0" 表示是笔记本
                    // autoSwitchModeValue starts at "1" and read failures are swallowed, so when
                    // AutoSwitchMode cannot be read the desktop-mode command is still sent.
                    var autoSwitchModeValue = "1";
                    try
                    {
                        var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "AutoSwitchMode", "1");
                        autoSwitchModeValue = curReg.ToString();
                    }
                    catch (Exception) { }

                    if (autoSwitchModeValue == "1")
                    {   // Component.UserScenario > AutoSwitchMode == "1" 表示要 自动切换模式
                        // Platform launches ask the ControlMode endpoint for desktop mode; the
                        // reply bytes are decoded as UTF-8 only so they can be written to the log.
                        var ret = API.
                            SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(ret));
                    }
                }
                // Process.Start is the last step inside the try, so an exception from the
                // notifications, the registry write or the mode switch skips the start and is only
                // logged.
                System.Diagnostics.Process.Start(url_or_path);
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Launh gaming platom failed: " + ex.Message);
            }

            // The focus move sits after the try/catch, so it runs whether or not the start
            // succeeded. Dispatcher.Invoke runs it synchronously on the UI thread. last_focusIndex
            // is updated only after StartAnimationAction, so the animation receives the old and
            // the new TabIndex.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StartAnimationAction(last_focusIndex, button.TabIndex);
                last_focusIndex = button.TabIndex;
            });
        }

        private void Btn_gp_msiapp_PreviewTouchDown(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Follows the same order of steps as LaunchGamePlatform: notify the UI, write the flag,
        /// switch mode, then start the target. The target here comes from GetBlueStacksPathOrURL,
        /// keyed by the Windows country code, and focus moves to btn_gp_msiapp.
        /// </summary>
        private void Btn_gp_msiapp_Click(object sender, RoutedEventArgs e)
        {
            string url_or_path = string.Empty;
            // The country code is resolved before the try. Failures come back as the strings
            // "Error: ..." or "Unknown" rather than as exceptions, and both of those pick the
            // non-cn target.
            string windowsCountryCode = GetWindowsCountryCode();
            url_or_path = GetBlueStacksPathOrURL(windowsCountryCode);

            try
            {
                var curValue = "";
                try
                {
                    var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1");
                    curValue = curReg.ToString();
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync($"GetRegValue failed:{ex.Message}.");
                }

                API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                bool setGameLaunchRetFlag = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                LoggerToFile.WriteAsync($"Set GameLaunch result: {setGameLaunchRetFlag}.");

                if ("0" != curValue)
                {   // OsdEditor > DeviceStatusUserSet != "0" 表示是笔记本
                    var autoSwitchModeValue = "1";
                    try
                    {
                        var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "AutoSwitchMode", "1");
                        autoSwitchModeValue = curReg.ToString();
                    }
                    catch (Exception) { }

                    if (autoSwitchModeValue == "1")
                    {   // Component.UserScenario > AutoSwitchMode == "1" 表示要 自动切换模式
                        var ret = API.
                            SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(ret));
                    }
                }
                System.Diagnostics.Process.Start(url_or_path);
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Launh gaming platom failed: " + ex.Message);
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                StartAnimationAction(last_focusIndex, btn_gp_msiapp.TabIndex);
                last_focusIndex = btn_gp_msiapp.TabIndex;
            });
        }

        /// <summary>
        /// Performs only the mode switch and starts no process. As elsewhere, only "0" in the first
        /// argument skips it. With AutoSwitchMode at "1", bexe true sends GoToXInputMode and false
        /// sends GoToDesktopMode; the reply is logged in each case.
        /// </summary>
        private void LaunchGamePlatformWithBigPicture(string str_SendCmdToControlModeOrNot, bool bexe)
        {
            if ("0" != str_SendCmdToControlModeOrNot)
            {   // OsdEditor > DeviceStatusUserSet != "0" 表示是笔记本
                var autoSwitchModeValue = "1";
                try
                {
                    var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "AutoSwitchMode", "1");
                    autoSwitchModeValue = curReg.ToString();
                }
                catch (Exception) { }

                // A missing or unreadable AutoSwitchMode keeps the preset "1", so the command is
                // sent by default.
                if (autoSwitchModeValue == "1")
                {   // Component.UserScenario > AutoSwitchMode == "1" 表示要 自动切换模式
                    if (bexe)
                    {
                        var ret = API.
                            SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                        LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(ret));
                    }
                    else
                    {
                        var ret = API.
                            SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                        LoggerToFile.WriteAsync("GoToDesktopMode command returns: " + Encoding.UTF8.GetString(ret));
                    }
                }
            }
        }

        /// <summary>
        /// The country code comes from GetGeoInfo type GEO_ISO2 into a 10-character buffer. When
        /// the API returns nothing, the Nation id in the user's registry is tried. An exception gives
        /// "Error: ..." and other failures give "Unknown", and callers treat both as non-cn.
        /// </summary>
        private string GetWindowsCountryCode()
        {
            // One try covers both the API route and the registry route, so an exception from
            // either returns "Error: " plus its message and the other route is not tried.
            try
            {
                // 先嘗試呼叫 Windows API
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                // Only a nonzero geo id is passed to GetGeoInfo; any other result drops through to
                // the registry lookup below.
                if (geoId != 0)
                {
                    // The builder's capacity of 10 is passed as the buffer size, which is enough
                    // for a two-letter ISO code. GetGeoInfo returns 0 on failure, and that also
                    // falls through to the registry.
                    StringBuilder sb = new StringBuilder(10);
                    if (GetGeoInfo(geoId, GEO_ISO2, sb, sb.Capacity, 0) != 0)
                    {
                        return sb.ToString();  // 成功則回傳
                    }
                }

                // 如果 API 失敗就改讀 Registry
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
                {
                    if (key != null)
                    {
                        // The Nation value under HKCU\Control Panel\International\Geo holds a
                        // numeric geo id. A missing value gives null, and int.TryParse(null)
                        // returns false, so the code moves on to "Unknown".
                        object value = key.GetValue("Nation");
                        if (int.TryParse(value?.ToString(), out int geoIdFromReg))
                        {
                            StringBuilder sb = new StringBuilder(10);
                            if (GetGeoInfo(geoIdFromReg, GEO_ISO2, sb, sb.Capacity, 0) != 0)
                            {
                                return sb.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }

            // Reached when the API id is 0 or unusable and the registry key, its Nation value or
            // its lookup gives nothing.
            return "Unknown";
        }

        /// <summary>
        /// Picks the cn or non-cn emulator target. It reads the default value of the matching class
        /// key's DefaultIcon. When there is no entry it uses the stored exe field if that file
        /// exists, otherwise the URL. When an entry exists, it may first replace the exe field with
        /// the path found there.
        /// </summary>
        private string GetBlueStacksPathOrURL(string windowsCountryCode)
        {
            string str_path = "unknown";
            try
            {
                // ToLower makes the test case-insensitive, so a code such as "CN" also takes the
                // cn branch.
                if (windowsCountryCode.ToLower() == "cn")
                {
                    // An empty value name reads the key's default value, and "None" is the default
                    // passed in, so "None" here means no usable entry was found.
                    var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\BlueStacksXmsi5cn\\DefaultIcon", "", "None");
                    if (curReg == "None")
                    {
                        if (File.Exists(MSIAPP_Cn_Exe))
                        {
                            str_path = MSIAPP_Cn_Exe;
                        }
                        else
                        {
                            str_path = MSIAPP_Cn_Url;
                        }
                    }
                    else
                    {
                        var curValue = curReg.ToString();
                        // Example: a DefaultIcon value "C:\E\app.exe,0" splits into two parts.
                        // When the first part differs from MSIAPP_Cn_Exe ignoring case, it
                        // replaces the field. A value without a comma gives one part and leaves
                        // the field unchanged.
                        var pathSet = curValue.Split(',');
                        if (pathSet.Length >= 2 && string.Compare(pathSet[0], MSIAPP_Cn_Exe, true) != 0)
                        {
                            // Overwriting the field keeps the registry path for later calls and
                            // for the fallback below.
                            MSIAPP_Cn_Exe = pathSet[0];
                        }
                        if (File.Exists(MSIAPP_Cn_Exe))
                        {
                            str_path = MSIAPP_Cn_Exe;
                        }
                        else
                        {
                            str_path = MSIAPP_Cn_Url;
                        }
                    }
                }
                else
                {
                    var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\BlueStacksXmsi5\\DefaultIcon", "", "None");
                    if (curReg == "None")
                    {
                        if (File.Exists(MSIAPP_Exe))
                        {
                            str_path = MSIAPP_Exe;
                        }
                        else
                        {
                            str_path = MSIAPP_Url;
                        }
                    }
                    else
                    {
                        var curValue = curReg.ToString();
                        var pathSet = curValue.Split(',');
                        // Same rule as the cn branch: the non-cn field takes the DefaultIcon path
                        // only when the value has a comma-separated index and the path differs
                        // ignoring case.
                        if (pathSet.Length >= 2 && string.Compare(pathSet[0], MSIAPP_Exe, true) != 0)
                        {
                            MSIAPP_Exe = pathSet[0];
                        }
                        if (File.Exists(MSIAPP_Exe))
                        {
                            str_path = MSIAPP_Exe;
                        }
                        else
                        {
                            str_path = MSIAPP_Url;
                        }
                    }
                }
            }
            catch (Exception) { }

            // str_path is still "unknown" only when an exception escaped the try before any
            // assignment, for example from GetRegValue. The same exe-or-URL choice is then made
            // without the registry.
            if (str_path == "unknown")
            {
                if (windowsCountryCode.ToLower() == "cn")
                {
                    if (File.Exists(MSIAPP_Cn_Exe))
                    {
                        str_path = MSIAPP_Cn_Exe;
                    }
                    else
                    {
                        str_path = MSIAPP_Cn_Url;
                    }
                }
                else
                {
                    if (File.Exists(MSIAPP_Exe))
                    {
                        str_path = MSIAPP_Exe;
                    }
                    else
                    {
                        str_path = MSIAPP_Url;
                    }
                }
            }
            return str_path;
        }

        private void Grid_gl_listView_big_PreviewTouchDown(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Clicks are ignored while a move or fade animation is running. The loop counts positions
        /// to find the selected item. The "game library" and "add game" codes switch views; any
        /// other item is started according to the shape of its path, then recorded, announced and
        /// followed by a mode switch and a reorder.
        /// </summary>
        private void Grid_gl_listView_big_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bActioning_Move == false && bActioning_FadeInOut == false)
            {
                int index = 0;

                // index is advanced by hand to match SelectedIndex, so with no selection (-1)
                // nothing matches and the click does nothing.
                foreach (Item item in listView_GL.Items)
                {
                    if (index == listView_GL.SelectedIndex)
                    {
                        // gl menu
                        if (item.IdentificationCode == "game library")
                        {
                            LoggerToFile.WriteAsync($"From main GL enter to uc_gamelibrary.");
                            gl_main.Visibility = Visibility.Collapsed;
                            // The main view is collapsed before
                            // GL_main_Do_When_VisibleChanged(false) runs, and the library control
                            // is shown after it.
                            GL_main_Do_When_VisibleChanged(false);
                            uc_gamelibrary.Visibility = Visibility.Visible;
                            DataCenter.bUC_gamelibraryactive = true;
                            break;
                        }

                        if (item.IdentificationCode == "add game")
                        {
                            LoggerToFile.WriteAsync($"From main GL enter to raise the add game button event.");
                            gl_main.Visibility = Visibility.Collapsed;
                            GL_main_Do_When_VisibleChanged(false);

                            uc_gamelibrary.Visibility = Visibility.Visible;

                            // RaiseEvent with ClickEvent runs the add-game button's Click handlers
                            // as if it had been clicked. The library control is made visible first
                            // so the add-game panel opens inside a shown control.
                            uc_gl_btn_addgame.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                            DataCenter.bUC_gamelibraryactive = true;
                            break;
                        }



                        try
                        {
                            Process gameproc = new Process();
                            // Ids containing "lnk" are started directly from FileExePath, with its
                            // folder as the working directory and the "runas" verb.
                            if (item.Id.Contains("lnk"))
                            {
                                gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                gameproc.StartInfo.FileName = item.FileExePath;
                                gameproc.StartInfo.Verb = "runas";
                                gameproc.Start();
                                // WaitForExit(0) checks once and returns at once, so the handler
                                // never blocks on the game; Close frees the Process object without
                                // ending the game.
                                gameproc.WaitForExit(0);
                                gameproc.Close();
                            }
                            else
                            {
                                // 无法正常添加uwp游戏，添加了通过链接打开
                                if (!item.FileExePath.EndsWith(".exe"))
                                {
                                    if (item.Publisher.Contains("XBox"))
                                    {
                                        LaunchUWPGameByPackageName(item.FileExePath);
                                    }
                                    else if (item.FileExePath.Contains("Steam") || item.FileExePath.Contains("steam"))
                                    {
                                        // The whole FileExePath is passed as the argument string
                                        // to the Steam client; the same pattern is used for the
                                        // Ubisoft and Epic clients below.
                                        gameproc.StartInfo.FileName = Steam_Exe;
                                        gameproc.StartInfo.Arguments = item.FileExePath ?? "";
                                        LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                        gameproc.Start();
                                        gameproc.WaitForExit(0);
                                        gameproc.Close();
                                    }
                                    else if (item.FileExePath.Contains("Ubisoft") || item.FileExePath.Contains("uplay"))
                                    {
                                        gameproc.StartInfo.FileName = UbSoft_Exe;
                                        gameproc.StartInfo.Arguments = item.FileExePath ?? "";
                                        LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                        gameproc.Start();
                                        gameproc.WaitForExit(0);
                                        gameproc.Close();
                                    }
                                    else if (item.FileExePath.Contains("Epic")
                                          || item.FileExePath.Contains("Epic Games"))
                                    {
                                        gameproc.StartInfo.FileName = Epic_Exe;
                                        gameproc.StartInfo.Arguments = item.FileExePath ?? "";
                                        LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                        gameproc.Start();
                                        gameproc.WaitForExit(0);
                                        gameproc.Close();
                                    }
                                    else if (item.FileExePath.Contains("GOG Galaxy")
                                          || item.FileExePath.Contains("GOG"))
                                    {
                                        // The stored path holds both the client and its arguments.
                                        // Example: "C:\G\Galaxy.exe /command=runGame X" splits on
                                        // " /command=runGame " into FileName "C:\G\Galaxy.exe" and
                                        // Arguments "/command=runGame X".
                                        string[] exeArgs = item.FileExePath.Split(new string[] { " /command=runGame " }, StringSplitOptions.None);

                                        gameproc.StartInfo.FileName = exeArgs[0];
                                        gameproc.StartInfo.Arguments = "/command=runGame " + exeArgs[1];
                                        LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                        gameproc.Start();
                                        gameproc.WaitForExit(0);
                                        gameproc.Close();
                                    }
                                    else if (item.FileExePath.Contains("--instance Pie64")
                                          || item.FileExePath.Contains("https://now.gg/play"))
                                    {
                                        // "--instance Pie64" entries are arguments for an
                                        // HD-Player.exe install; other matches of this branch, the
                                        // now.gg links, are opened through Process.Start as they
                                        // stand.
                                        if (item.FileExePath.Contains("--instance Pie64"))
                                        {
                                            string Path32 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5\HD-Player.exe";
                                            string Path64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5\HD-Player.exe";
                                            string newPath = "";
                                            string Path32_cn = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5_cn\HD-Player.exe";
                                            string Path64_cn = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5_cn\HD-Player.exe";
                                            string newPath_cn = "";
                                            string windowsCountryCode = GetWindowsCountryCode();

                                            // Each install variant is resolved on its own,
                                            // checking the x86 Program Files folder before the
                                            // 64-bit one; an empty string means that variant is
                                            // not installed.
                                            if (File.Exists(Path32))
                                            {
                                                newPath = Path32;
                                            }
                                            else if (File.Exists(Path64))
                                            {
                                                newPath = Path64;
                                            }

                                            if (File.Exists(Path32_cn))
                                            {
                                                newPath_cn = Path32_cn;
                                            }
                                            else if (File.Exists(Path64_cn))
                                            {
                                                newPath_cn = Path64_cn;
                                            }

                                            // The emulator build is picked by region: the cn
                                            // install is used only when the country code is "cn",
                                            // and the other build otherwise; with no usable build
                                            // the entry is run as a plain command line.
                                            if (newPath_cn != "" && windowsCountryCode.ToLower() == "cn")
                                            {
                                                gameproc.StartInfo.FileName = newPath_cn;
                                                gameproc.StartInfo.Arguments = item.FileExePath;
                                                LoggerToFile.WriteAsync($"Selected item argument: " + item.FileExePath);
                                                gameproc.Start();
                                                gameproc.WaitForExit(0);
                                                gameproc.Close();
                                                // After the entry is started, a second HD-Player
                                                // process is started with a fixed launchApp command
                                                // for the console-mode package.
                                                Process.Start(newPath_cn, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                            }
                                            else if (newPath != "")
                                            {
                                                gameproc.StartInfo.FileName = newPath;
                                                gameproc.StartInfo.Arguments = item.FileExePath;
                                                LoggerToFile.WriteAsync($"Selected item argument: " + item.FileExePath);
                                                gameproc.Start();
                                                gameproc.WaitForExit(0);
                                                gameproc.Close();
                                                Process.Start(newPath, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                            }
                                            else
                                            {
                                                // Example: "C:\G\game.exe -w" splits on ".exe" into
                                                // "C:\G\game" and " -w". FileName is the text before
                                                // the first ".exe" and Arguments the text after it,
                                                // including the leading space.
                                                string[] exeArgs = item.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                                if (exeArgs.Length >= 1)
                                                {
                                                    gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeArgs[0]);
                                                    LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                                    gameproc.StartInfo.FileName = exeArgs[0];
                                                    if (exeArgs.Length >= 2)
                                                    {
                                                        gameproc.StartInfo.Arguments = exeArgs[1];
                                                    }
                                                    gameproc.StartInfo.Verb = "runas";
                                                    gameproc.Start();
                                                    gameproc.WaitForExit(0);
                                                    gameproc.Close();
                                                }
                                                else
                                                {
                                                    gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                                    LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                                    gameproc.StartInfo.FileName = item.FileExePath;
                                                    gameproc.StartInfo.Verb = "runas";
                                                    gameproc.Start();
                                                    gameproc.WaitForExit(0);
                                                    gameproc.Close();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                System.Diagnostics.Process.Start(item.FileExePath);
                                            }
                                            catch (Exception ex)
                                            {
                                                LoggerToFile.WriteAsync($"Launch URL:" + item.FileExePath + " error: " + ex.Message + ".");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other non-".exe" entries use the same split: the part
                                        // before the first ".exe" is the file and the rest becomes
                                        // the arguments.
                                        string[] exeArgs = item.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                        if (exeArgs.Length >= 1)
                                        {
                                            gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeArgs[0]);
                                            LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                            gameproc.StartInfo.FileName = exeArgs[0];
                                            if (exeArgs.Length >= 2)
                                            {
                                                gameproc.StartInfo.Arguments = exeArgs[1];
                                            }
                                            gameproc.StartInfo.Verb = "runas";
                                            gameproc.Start();
                                            gameproc.WaitForExit(0);
                                            gameproc.Close();
                                        }
                                        else
                                        {
                                            gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                            LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                            gameproc.StartInfo.FileName = item.FileExePath;
                                            gameproc.StartInfo.Verb = "runas";
                                            gameproc.Start();
                                            gameproc.WaitForExit(0);
                                            gameproc.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain ".exe" paths start directly, with their own folder as
                                    // the working directory.
                                    gameproc.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                    LoggerToFile.WriteAsync($"Selected item exe path: " + gameproc.StartInfo.WorkingDirectory);
                                    gameproc.StartInfo.FileName = item.FileExePath;
                                    gameproc.StartInfo.Verb = "runas";
                                    gameproc.Start();
                                    gameproc.WaitForExit(0);
                                    gameproc.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync($"Exception: " + ex.Message);
                            // A failed start logs the error and leaves the loop, so the date, the
                            // UI notifications, the registry flag and the mode switch are all
                            // skipped for that click.
                            break;
                        }

                        // The launch time is recorded in en-US format; a failed start skips it.
                        item.LastExecuteDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));
                        LoggerToFile.WriteAsync($"LastExecuteDate: " + item.LastExecuteDate);

                        // The device status is read again here because this path never went
                        // through the platform launcher; "" after a failure still counts as not
                        // "0".
                        var curValue = "";
                        try
                        {
                            var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1");
                            curValue = curReg.ToString();
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync($"GetRegValue failed:{ex.Message}.");
                        }

                        // Unlike the platform buttons, the notifications here come after the game
                        // has been started.
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                        bool setGameLaunchRetFlag = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                        LoggerToFile.WriteAsync($"Set GameLaunch result: {setGameLaunchRetFlag}.");

                        if ("0" != curValue)
                        {   // OsdEditor > DeviceStatusUserSet != "0" 表示是笔记本
                            var autoSwitchModeValue = "1";
                            try
                            {
                                var curReg = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "AutoSwitchMode", "1");
                                autoSwitchModeValue = curReg.ToString();
                            }
                            catch (Exception) { }

                            if (autoSwitchModeValue == "1")
                            {   // Component.UserScenario > AutoSwitchMode == "1" 表示要 自动切换模式
                                // Library entries ask for XInput mode, whereas platform launches
                                // ask for desktop mode.
                                var ret = API.
                                    SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                                LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(ret));
                            }
                        }
                        try
                        {
                            // The flag is cleared before the two threads start, so further
                            // launches start no new reorder until other code sets it back to true.
                            if (bReorderTheGameLibraryFinished)
                            {
                                bReorderTheGameLibraryFinished = false;

                                // ReSortList and UnLockReSortList run on two separate threads at
                                // the same time; neither is joined, so the click returns before
                                // they finish.
                                System.Threading.Thread thread = new System.Threading.Thread(ReSortList);
                                thread.Start();

                                System.Threading.Thread thread_checktheUC_Movelist_and_Reset = new System.Threading.Thread(UnLockReSortList);
                                thread_checktheUC_Movelist_and_Reset.Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerToFile.WriteAsync(ex.Message + ".");
                        }

                        break;
                    }
                    index++;
                }
            }
        }

        private void UC_GLibrary_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Collects IconLocation in list order, so the i-th location pairs with the i-th program,
        /// and then replaces AddGameItems with the built items.
        /// </summary>
        void GetIcon(List<StarMenuData_Program> jsonsList)
        {
            List<string> iconlocations = new List<string>();
            foreach (StarMenuData_Program jsonname in jsonsList)
            {
                iconlocations.Add(jsonname.IconLocation);
            }
            AddGameItems = AddGameItem.GetGameItems(jsonsList, iconlocations);
        }

        private void UiElem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The checkbox is looked up by name inside the row's template; rows in checkbox mode
            // toggle on a click anywhere in the row, and other rows just become selected.
            var item_container = sender as ListBoxItem;
            var chkBx = item_container.Template.FindName("uc_gl_chkbox", item_container) as CheckBox;
            if (chkBx.IsVisible)
            {
                if (chkBx.IsMouseOver)
                {
                    // A press over the checkbox itself is marked handled, so it does not route on
                    // further; the toggle is still done here.
                    e.Handled = true;
                }
                // An unchecked or indeterminate (null) box becomes true, and only a checked box
                // becomes false.
                if (chkBx.IsChecked == true)
                {
                    chkBx.IsChecked = false;
                }
                else
                {
                    chkBx.IsChecked = true;
                }
            }
            else
            {
                item_container.IsSelected = true;
            }
        }

        private void Uc_gl_btn_addgame_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only restores the header and hides the panel; no list or file is changed.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
            uc_gl_grid_addgame.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rows of listbox_addgame are matched to AddGameItems by position, which assumes the list
        /// box is bound to AddGameItems. index is advanced for every row, including skipped and
        /// unticked ones, so the positions stay aligned.
        /// </summary>
        private void Uc_gl_btn_addgame_apply_Click(object sender, RoutedEventArgs e)
        {
            bool dataexist = false;
            bool anyexist = false;
            ObservableCollection<Item> templist = new ObservableCollection<Item>();
            List<Item> titlelist = new List<Item>();
            int index = 0;
            foreach (var curitem in listbox_addgame.Items)
            {
                // ContainerFromItem returns null for rows whose container has not been generated
                // yet, so such rows are skipped.
                var itemcontainer = (ListBoxItem)listbox_addgame.ItemContainerGenerator.ContainerFromItem(curitem);
                if (itemcontainer == null)
                {
                    index++;
                    continue;
                }
                var chkBx = itemcontainer.Template.FindName("uc_gl_addgame_ckbx", itemcontainer) as CheckBox;
                if (chkBx.IsChecked == true)
                {
                    try
                    {
                        // Both CreateDate and LastExecuteDate are set to now in en-US format, and
                        // Index keeps the row position as a uint.
                        Item item = new Item()
                        {
                            Id = AddGameItems[index].Name, // AddGameItems[index].Name is ContentPath
                            FileExePath = AddGameItems[index].FileExecutionPath,
                            ImageSource = (AddGameItems[index].GameIconImage), // GameIconImage is ImagePath
                            BgImageSource = (AddGameItems[index].GameBGImage),
                            Default_ImageSource = AddGameItems[index].Default_GameIconImage,
                            Default_BgImageSource = (AddGameItems[index].Default_GameBGImage),
                            CreateDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                            LastExecuteDate = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")),
                            Publisher = AddGameItems[index].Publisher,
                            Index = (uint)index,
                            ImageType = AddGameItems[index].ImageType,
                            LGBrush = AddGameItems[index].LGBrush,
                            WorkPath = AddGameItems[index].FileWorkPath
                        };

                        // For ImageType "0", the default icon is preferred. When it is null, the
                        // extracted icon is used and also saved as the default. The background is
                        // always the default one, and the cover and background flags are turned
                        // off.
                        if (item.ImageType == "0")
                        {
                            if (AddGameItems[index].Default_GameIconImage != null)
                            {
                                item.ImageSource = AddGameItems[index].Default_GameIconImage;
                            }
                            else
                            {
                                item.ImageSource = (AddGameItems[index].GameIconImage);
                                item.Default_ImageSource = AddGameItems[index].GameIconImage;
                            }

                            item.BgImageSource = (AddGameItems[index].Default_GameBGImage);

                            item.GameCover = false;

                            item.BackgroundSetting = false;

                            // 20230418 : 小遊戲圖標改成預設自動提取主色替換，不讀取jpg內的色彩值
                            // 所以把調值色彩前的一段代碼移到此處執行
                            try
                            {
                                string Imgpath = "";
                                if (item.ImageSource != null)
                                {
                                    // UnescapeDataString turns escapes such as %20 back into
                                    // spaces, so File.Exists receives a plain file path.
                                    Imgpath = Uri.UnescapeDataString(item.ImageSource.UriSource.AbsolutePath);
                                }
                                else if (AddGameItems[index].GameIconImage != null)
                                {
                                    Imgpath = Uri.UnescapeDataString(AddGameItems[index].GameIconImage.UriSource.AbsolutePath);
                                }

                                if (Imgpath.Contains("file:///"))
                                {
                                    Imgpath = Imgpath.Replace("file:///", "");
                                }
                                // The brush is recomputed from the icon's colours only when the
                                // file exists; otherwise the LGBrush copied from the add-game
                                // entry is kept.
                                if (File.Exists(Imgpath))
                                {
                                    item.LGBrush = CalculateIconColorInsideClass(Imgpath);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // if file does not exist.
                        // If picture does not exist.
                        try
                        {
                            // A missing icon file or a null icon falls back to the default icon.
                            // If reading UriSource throws, the exception is swallowed and the
                            // image is left as it is.
                            if (item.ImageSource != null)
                            {
                                string pa = Uri.UnescapeDataString(item.ImageSource.UriSource.AbsolutePath);

                                if (!File.Exists(pa))
                                {
                                    item.ImageSource = AddGameItems[index].Default_GameIconImage;
                                }
                            }
                            else
                            {
                                item.ImageSource = AddGameItems[index].Default_GameIconImage;
                            }
                        }
                        catch (Exception)
                        {

                        }

                        try
                        {
                            // Same rule for the background: a missing file or null falls back to
                            // the default background, and errors leave it unchanged.
                            if (item.BgImageSource != null)
                            {
                                string pa = Uri.UnescapeDataString(item.BgImageSource.UriSource.AbsolutePath);

                                if (!File.Exists(pa))
                                {
                                    item.BgImageSource = AddGameItems[index].Default_GameBGImage;
                                }
                            }
                            else
                            {
                                item.BgImageSource = AddGameItems[index].Default_GameBGImage;
                            }
                        }
                        catch (Exception)
                        {

                        }


                        // dataexist is reset for each ticked row, and a duplicate means the same
                        // Id already exists in glItems.
                        dataexist = false;
                        // check already has same data.
                        foreach (var curdata in glItems)
                        {
                            if (item.Id == curdata.Id)
                            {
                                dataexist = true;
                                break;
                            }
                        }

                        // A duplicate item is skipped and the warning is shown; the other ticked
                        // items are still added and synced, and the add-game panel stays open.
                        if (dataexist == true)
                        {
                            uc_gl_grid_addgame_warning_message.Visibility = Visibility.Visible;

                            uc_gl_grid_addgame_warning_tb.Text = (string)TryFindResource("String_uc_gl_addgame_warning_des");
                            uc_gl_grid_addgame_warning_btn.Focus();
                            anyexist = true;
                        }
                        else
                        {
                            if (glItems == null)
                            {
                                glItems = new ObservableCollection<Item>();
                            }
                            // A new item goes into three lists: templist for the sync to the main
                            // library, glItems for the display, and titlelist for pruning the
                            // delete file.
                            templist.Add(item);
                            glItems.Add(item);
                            titlelist.Add(item);
                            var items = uc_gl_itemcontrols.Items;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync($"{ex.Message}");
                    }
                }
                index++;
            }



            // When nothing was added, the handler returns before touching files or bindings; with
            // a duplicate warning showing, the panel stays open.
            if (titlelist.Count != 0 && titlelist != null)
            {
                List<ItemSave> tempdeletelist = new List<ItemSave>();
                List<uint> tempdeleteList = new List<uint>();
                // The delete file holds a JSON list of ItemSave records. A missing file leaves the
                // list empty, and JSON content of null gives null, which the next check treats the
                // same way.
                if (File.Exists(pathOfDeleteFile))
                {
                    tempdeletelist = JsonConvert.DeserializeObject<List<ItemSave>>(
                                File.ReadAllText(
                                    pathOfDeleteFile,
                                    new UTF8Encoding(false)
                                )
                            );
                }
                if (tempdeletelist != null && tempdeletelist.Count != 0)
                {
                    // Each saved record is given its position as Index, then positions whose Id
                    // matches an added item are removed. Example: records A, B, C with B re-added
                    // get Indexes 0, 1, 2, tempdeleteList becomes [1], and A and C remain.
                    uint Index = 0;
                    foreach (ItemSave savedata in tempdeletelist)
                    {
                        savedata.Index = Index;
                        foreach (Item titleitem in titlelist)
                        {
                            if (titleitem.Id == savedata.Id)
                            {
                                tempdeleteList.Add(Index);
                            }
                        }
                        Index++;
                    }
                    tempdeletelist.RemoveAll(r => tempdeleteList.Any(a => a == r.Index));
                    string tsJson = "";
                    try
                    {
                        tsJson = JsonConvert
                                    .SerializeObject(tempdeletelist);

                        File.WriteAllText(
                            pathOfDeleteFile,
                            tsJson,
                            Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        // If writing the file fails, the JSON is sent to the component loader with
                        // the "SetDeleteData:" prefix instead.
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetDeleteData:" + tsJson));
                        LoggerToFile.WriteAsync($"{ex.Message}.");
                    }

                    try
                    {
                        // After the delete list shrinks, AddGameItems is rebuilt from the data
                        // file through GetIcon. The list box is cleared and then rebound so its
                        // rows are generated again from the new collection.
                        if (File.Exists(pathOfDataFile))
                        {
                            List<StarMenuData_Program> jsonsList =
                                JsonConvert.DeserializeObject<List<StarMenuData_Program>>(
                                                    File.ReadAllText(
                                                        pathOfDataFile,
                                                        new UTF8Encoding(false)));
                            GetIcon(jsonsList);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Get SM list failed: " + ex.Message);
                    }

                    if (listbox_addgame != null)
                    {
                        listbox_addgame.ItemsSource = null;
                    }

                    listbox_addgame.ItemsSource = AddGameItems;
                }
            }
            else
            {
                return;
            }
            // The library view is rebound to glItems, and only the newly added items in templist
            // are synced to the main library with the "add" action.
            uc_gl_itemcontrols.ItemsSource = glItems;
            SynctheAddOrDeleteGameManualSourceToMainGL(templist, "add");
            // Returning here skips ShowHeader, so the panel stays up behind the duplicate warning.
            if (anyexist)
            {
                return;
            }

            API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
            uc_gl_grid_addgame.Visibility = Visibility.Collapsed;
        }
    }
}
