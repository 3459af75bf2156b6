/*
 * Launches the selected library entry when a list item is double-clicked, choosing how to start it
 * from the entry's Id, path and publisher. Shortcuts and plain executables are started directly
 * with the "runas" verb, and store packages go through LaunchUWPGameByPackageName. Launcher
 * entries pass their stored path as arguments to the programs in Steam_Exe, UbSoft_Exe or
 * Epic_Exe, and emulator entries go to an installed HD-Player.exe. After a launch that does not
 * throw, the entry's last-played time is stamped, the main UI is messaged, a registry flag is
 * written through the named pipe client, and the controller may switch to XInput mode. A re-sort
 * of the list then starts on background threads, guarded by bReorderTheGameLibraryFinished.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Json;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using Newtonsoft.Json;
using SharedData;
using Windows.System;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using NamedPipeClientLib;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl, IComponentConnector, IStyleConnector
    {

        /// <summary>
        /// Double-click handler: launches the selected library entry, then stamps its last-played
        /// time, notifies the main UI, may switch the controller mode and re-sorts the list.
        /// A launch that throws is logged and skips everything after it.
        /// </summary>
        private void ListBoxItem_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The loop walks Items with its own counter to reach the entry at SelectedIndex. When
            // nothing is selected, SelectedIndex is -1, no entry matches, and the handler does
            // nothing.
            int i = 0;
            foreach (Item GameItem in uc_gl_itemcontrols.Items)
            {
                if (i == uc_gl_itemcontrols.SelectedIndex)
                {
                    // Only the launch is inside this try. Its catch logs and breaks out of the
                    // loop, so a failed launch leaves LastExecuteDate, the UI messages, the
                    // registry write, the mode switch and the re-sort untouched.
                    try
                    {
                        // One Process object is prepared here and reused by whichever branch runs.
                        // Branches that start their program through the static Process.Start leave
                        // it unused.
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        // This check comes before any test of the path's extension, so an entry
                        // whose Id contains "lnk" is always started this way, whatever FileExePath
                        // looks like. The target's folder becomes the working directory.
                        if (GameItem.Id.Contains("lnk"))
                        { 
                            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(GameItem.FileExePath);
                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                            p.StartInfo.FileName = GameItem.FileExePath;
                            // The "runas" verb asks Windows to start the target elevated.
                            p.StartInfo.Verb = "runas";
                            p.Start();
                            // WaitForExit(0) returns at once rather than waiting for the game, and
                            // Close only releases this object's handle. The started program keeps
                            // running, and the handler goes straight on to the follow-up steps.
                            p.WaitForExit(0);
                            p.Close();
                        }
                        else if (!GameItem.FileExePath.EndsWith(".exe"))
                        {
                            // Publisher is matched case-sensitively against "XBox". The entry's
                            // FileExePath is then passed to LaunchUWPGameByPackageName as the
                            // package to start, instead of being run as a file.
                            if (GameItem.Publisher.Contains("XBox"))
                            {
                                LaunchUWPGameByPackageName(GameItem.FileExePath);
                            }
                            else if (GameItem.FileExePath.Contains("Steam") || GameItem.FileExePath.Contains("steam"))
                            {
                                // For launcher entries, the stored path is not a file to run but
                                // the argument string for the launcher executable, passed
                                // unchanged.
                                p.StartInfo.FileName = Steam_Exe;
                                p.StartInfo.Arguments = GameItem.FileExePath ?? "";
                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                p.Start();
                                p.WaitForExit(0);
                                p.Close();
                            }
                            else if (GameItem.FileExePath.Contains("Ubisoft") || GameItem.FileExePath.Contains("uplay"))
                            {
                                p.StartInfo.FileName = UbSoft_Exe;
                                p.StartInfo.Arguments = GameItem.FileExePath ?? "";
                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                p.Start();
                                p.WaitForExit(0);
                                p.Close();
                            }
                            else if (GameItem.FileExePath.Contains("Epic") || GameItem.FileExePath.Contains("Epic Games"))
                            {
                                p.StartInfo.FileName = Epic_Exe;
                                p.StartInfo.Arguments = GameItem.FileExePath ?? "";
                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                p.Start();
                                p.WaitForExit(0);
                                p.Close();
                            }
                            else if (GameItem.FileExePath.Contains("GOG Galaxy") || GameItem.FileExePath.Contains("GOG"))
                            {
                                // Example: a stored value of `C:\G\client.exe /command=runGame
                                // /gameId=1` splits into `C:\G\client.exe` and `/gameId=1`, and
                                // the separator text is put back in front of the second part. The
                                // value must contain " /command=runGame " with those surrounding
                                // spaces. Otherwise sArz has one element, reading sArz[1] throws,
                                // and the outer catch ends the handler.
                                String[] sArz = GameItem.FileExePath.Split(new string[] { " /command=runGame " }, StringSplitOptions.None);
                                p.StartInfo.FileName = sArz[0];
                                p.StartInfo.Arguments = "/command=runGame " + sArz[1];
                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                p.Start();
                                p.WaitForExit(0);
                                p.Close();
                            }
                            else if (GameItem.FileExePath.Contains("--instance Pie64") || GameItem.FileExePath.Contains("https://now.gg/play"))
                            {
                                // An entry containing "--instance Pie64" is for the emulator
                                // player. Anything else reaching this branch is a web URL, handled
                                // in the else below.
                                if (GameItem.FileExePath.Contains("--instance Pie64"))
                                {
                                    // Each path stays "" when no HD-Player.exe is found in its
                                    // folders. The 32-bit program files folder is probed before
                                    // the 64-bit one, so when both hold a player, the first wins.
                                    string osBlueStacksX_InstalledPath = "";
                                    string cnBlueStacksX_InstalledPath = "";
                                    string userLocation = GetWindowsCountryCode();
                                    if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5\HD-Player.exe"))
                                    {
                                        osBlueStacksX_InstalledPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5\HD-Player.exe";
                                    }
                                    else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5\HD-Player.exe"))
                                    {
                                        osBlueStacksX_InstalledPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5\HD-Player.exe";
                                    }
                                    if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5_cn\HD-Player.exe"))
                                    {
                                        cnBlueStacksX_InstalledPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5_cn\HD-Player.exe";
                                    }
                                    else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5_cn\HD-Player.exe"))
                                    {
                                        cnBlueStacksX_InstalledPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5_cn\HD-Player.exe";
                                    }

                                    // The CN install is used only when the Windows country code is
                                    // "cn". Otherwise the non-CN install is used. If no usable
                                    // install is found, the entry is started as a plain program
                                    // instead.
                                    if (cnBlueStacksX_InstalledPath != "" && userLocation.ToLower() == "cn")
                                    {
                                        p.StartInfo.FileName = cnBlueStacksX_InstalledPath;
                                        p.StartInfo.Arguments = GameItem.FileExePath;
                                        LoggerToFile.WriteAsync("Selected item argument: " + GameItem.FileExePath);
                                        p.Start();
                                        p.WaitForExit(0);
                                        p.Close();
                                        // After the entry's own arguments are passed to the
                                        // player, a second start of the same player opens the
                                        // console-mode package named in these arguments on the
                                        // same instance.
                                        System.Diagnostics.Process.Start(cnBlueStacksX_InstalledPath, @"--instance Pie64 --cmd launchApp --package ""com.bluestacks.consolemode""");
                                    }
                                    else if (osBlueStacksX_InstalledPath != "")
                                    {
                                        p.StartInfo.FileName = osBlueStacksX_InstalledPath;
                                        p.StartInfo.Arguments = GameItem.FileExePath;
                                        LoggerToFile.WriteAsync("Selected item argument: " + GameItem.FileExePath);
                                        p.Start();
                                        p.WaitForExit(0);
                                        p.Close();
                                        System.Diagnostics.Process.Start(osBlueStacksX_InstalledPath, @"--instance Pie64 --cmd launchApp --package ""com.bluestacks.consolemode""");
                                    }
                                    else
                                    {
                                        // Fallback example: "C:\G\a.exe -w" splits on ".exe" into
                                        // "C:\G\a" and " -w". That gives FileName "C:\G\a",
                                        // working directory "C:\G" and Arguments " -w". Any text
                                        // after a second ".exe" is dropped.
                                        String[] sArz = GameItem.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                        if (sArz.Length >= 1)
                                        {
                                            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(sArz[0]);
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.StartInfo.FileName = sArz[0];
                                            if (sArz.Length >= 2)
                                            {
                                                p.StartInfo.Arguments = sArz[1];
                                            }
                                            p.StartInfo.Verb = "runas";
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                        else
                                        {
                                            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(GameItem.FileExePath);
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.StartInfo.FileName = GameItem.FileExePath;
                                            p.StartInfo.Verb = "runas";
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // URL entries are handed to Process.Start as they are.
                                        // This inner catch logs and swallows a failure, so unlike
                                        // the other branches, the follow-up steps still run when
                                        // the URL cannot be opened.
                                        System.Diagnostics.Process.Start(GameItem.FileExePath);
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerToFile.WriteAsync("Launch URL:" + GameItem.FileExePath + " error: " + ex.Message + ".");
                                    }
                                }


                            }
                            else
                            {
                                // This is the same split as the emulator fallback above. The text
                                // before the first ".exe" becomes FileName and its directory the
                                // working directory. The text between the first and any second
                                // ".exe" becomes the arguments.
                                String[] sArz = GameItem.FileExePath.Split(new string[] { ".exe" }, StringSplitOptions.None);
                                if (sArz.Length >= 1)
                                {
                                    p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(sArz[0]);
                                    LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                    p.StartInfo.FileName = sArz[0];
                                    if (sArz.Length >= 2)
                                    {
                                        p.StartInfo.Arguments = sArz[1];
                                    }
                                    p.StartInfo.Verb = "runas";
                                    p.Start();
                                    p.WaitForExit(0);
                                    p.Close();
                                }
                                else
                                {
                                    p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(GameItem.FileExePath);
                                    LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                    p.StartInfo.FileName = GameItem.FileExePath;
                                    p.StartInfo.Verb = "runas";
                                    p.Start();
                                    p.WaitForExit(0);
                                    p.Close();
                                }
                            }



                        }
                        else
                        {
                            // Paths ending in ".exe" run directly from their own folder, with the
                            // same elevation request as shortcuts.
                            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(GameItem.FileExePath);
                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                            p.StartInfo.FileName = GameItem.FileExePath;
                            p.StartInfo.Verb = "runas";
                            p.Start();
                            p.WaitForExit(0);
                            p.Close();
                        }

                        
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("Exception: " + ex.Message);
                        break;
                    }
                    // The time is formatted with the en-US culture, so the stored string has a
                    // fixed month/day/year, 12-hour layout whatever the user's locale. The stamp
                    // is set before the re-sort below is started.
                    GameItem.LastExecuteDate = System.DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));
                    LoggerToFile.WriteAsync("LastExecuteDate: " + GameItem.LastExecuteDate);
                    // "PlayGame" is sent before "Minimize". Both go to the main UI as UTF-8
                    // encoded command strings.
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));

                    // This starts empty rather than at the registry default. If the read throws,
                    // the value stays "", which is not "0", so the mode switch is still
                    // considered; only a stored "0" turns it off.
                    string sDeviceStatusUserSet = "";
                    try
                    {
                        sDeviceStatusUserSet = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1").ToString();
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync("GetRegValue failed:" + ex.Message + ".");
                    }
                    // The GameLaunch value is written as "1" through the named pipe client on
                    // every successful launch, whatever the mode-switch settings are. Only its
                    // result is logged.
                    bool bSetGameLaunchResult = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                    LoggerToFile.WriteAsync($"Set GameLaunch result: {bSetGameLaunchResult}.");
                    if ("0" != sDeviceStatusUserSet)
                    {
                        // This defaults to "1", so a failed read keeps automatic switching on, and
                        // only a registry value other than "1" disables it. Example:
                        // DeviceStatusUserSet "1" with AutoSwitchMode "1" sends GoToXInputMode.
                        // DeviceStatusUserSet "0" skips both this read and the command.
                        string sAutoSwitchMode = "1";
                        try
                        {
                            sAutoSwitchMode = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario", "AutoSwitchMode", "1").ToString();
                        }
                        catch (Exception)
                        {
                        }
                        if (sAutoSwitchMode == "1")
                        {
                            // The reply bytes are decoded as UTF-8 only for the log; the handler
                            // does not act on them.
                            byte[] arrRetMC = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                            LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(arrRetMC));
                        }
                    }
                    try
                    {
                        // The flag gates the re-sort. It is cleared before the threads start, so
                        // later double-clicks skip this block until it is set true again.
                        // ReSortList and UnLockReSortList run on two separate threads started back
                        // to back, and nothing here sets the order between them.
                        if (bReorderTheGameLibraryFinished)
                        {
                            bReorderTheGameLibraryFinished = false;
                            Thread ThreadReSortList = new Thread(new ThreadStart(ReSortList));
                            ThreadReSortList.Start();
                            Thread ThreadUnLockReSortList = new Thread(new ThreadStart(UnLockReSortList));
                            ThreadUnLockReSortList.Start();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LoggerToFile.WriteAsync(ex.Message + ".");
                    }

                    // Only the selected entry is handled; the loop stops once it has been
                    // processed.
                    break;
                }
                i++;
            }
        }
    }
}
