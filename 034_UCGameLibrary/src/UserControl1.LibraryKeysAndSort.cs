/*
 * Handles keyboard input for the game library tiles and the sort panel, and applies the five sort
 * orders. On a tile, Return launches the selected item, Page Down opens its profile page, Escape
 * closes the library, Page Up opens the sort panel and Up moves focus out of the first tiles.
 * While uc_gl_btn_delete_gl is visible the same keys work the delete checkboxes instead. A
 * successful launch stamps LastExecuteDate, notifies the main UI, writes a registry flag and may
 * start the reorder threads. Each sort handler orders a copy of glItems, rebinds the list and
 * passes it to ReOrderGameLibraryList.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NamedPipeClientLib;
using SharedData;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Path = System.IO.Path;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region -------- TemplateControl key down event --------
        /// <summary>
        /// Preview handler for every tile, so it runs before the list box's own key handling. While
        /// any of the three overlay grids is shown it returns without setting e.Handled, and the
        /// event keeps routing to whatever has focus. Several cases read delete mode from the
        /// visibility of uc_gl_btn_delete_gl.
        /// </summary>
        private void ListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (uc_gl_grid_sortby.Visibility == Visibility.Visible)
            {
                return;
            }
            if (uc_gl_grid_addgame.Visibility == Visibility.Visible)
            {
                return;
            }
            if (uc_gl_grid_delete.Visibility == Visibility.Visible)
            {
                return;
            }
            switch (e.Key)
            {
                // Only the first four items are checked. If one of them has focus, focus moves up
                // from the list control. For a focused tile at index 4 or later this case does
                // nothing, and normal navigation applies because e.Handled is never set here.
                case Key.Up:
                    try
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // With fewer than four items, Items[i] throws, and a container that
                            // has not been generated comes back null, so IsFocused throws. The
                            // catch below logs both cases.
                            ListBoxItem myListBoxItem = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[i]));
                            if (myListBoxItem.IsFocused)
                            {
                                uc_gl_itemcontrols.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                                LoggerToFile.WriteAsync("Touch then move up");
                                break;
                            };
                        };
                    }
                    catch (Exception ex)
                    {
                        LoggerToFile.WriteAsync(ex.Message ?? "");
                    }
                    break;
                // In delete mode Return toggles the checkbox of the focused tile. Otherwise it
                // launches the item at SelectedIndex.
                case Key.Return:
                    if (uc_gl_btn_delete_gl.IsVisible)
                    {
                        int index = 0;
                        foreach (var item in uc_gl_itemcontrols.Items)
                        {
                            // The checkbox lives inside the item template. It is found by taking
                            // the tile's ContentPresenter, asking the tile's
                            // ContentTemplateSelector for the template in use, and calling
                            // FindName against that presenter. The lookup runs for every tile up
                            // to the focused one. The Page Down and Escape cases repeat the same
                            // pattern.
                            ListBoxItem myListBoxItem = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[index]));
                            ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                            DataTemplate myDataTemplate = myListBoxItem.ContentTemplateSelector.SelectTemplate(myListBoxItem.Content, myContentPresenter);
                            CheckBox uc_gl_chkbox = (CheckBox)myDataTemplate.FindName("uc_gl_chkbox", myContentPresenter);
                            if (myListBoxItem.IsFocused)
                            {
                                // Selecting the focused tile makes SelectedIndex match the tile
                                // whose checkbox was toggled.
                                myListBoxItem.IsSelected = true;
                                if (uc_gl_chkbox.IsChecked == true)
                                {
                                    uc_gl_chkbox.IsChecked = false;
                                }
                                else
                                {
                                    uc_gl_chkbox.IsChecked = true;
                                }
                                // Stops after the focused tile, so only one checkbox changes per
                                // key press.
                                break;
                            };
                            // The counter keeps Items[index] in step with the foreach position.
                            index++;
                        }
                    }
                    else
                    {
                        // Walks the items with a counter until it reaches SelectedIndex. When
                        // nothing is selected (SelectedIndex is -1), nothing launches and none of
                        // the bookkeeping after the launch runs.
                        int index = 0;
                        foreach (Item item in uc_gl_itemcontrols.Items)
                        {
                            if (index == uc_gl_itemcontrols.SelectedIndex)
                            {
                                try
                                {
                                    // One Process object is configured per branch. Branches that
                                    // launch through LaunchUWPGameByPackageName or the static
                                    // Process.Start leave it unused.
                                    Process p = new Process();

                                    #region ---- .lnk ----
                                    // This test comes before the extension test, so any Id
                                    // containing "lnk" takes this branch even when FileExePath
                                    // ends with ".exe".
                                    if (item.Id.Contains("lnk"))
                                    {
                                        p.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                        LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                        p.StartInfo.FileName = item.FileExePath;
                                        p.StartInfo.Verb = "runas"; //--> Admin
                                        p.Start();
                                        // WaitForExit(0) returns at once, so the key handler never
                                        // blocks on the game. Close releases only the Process
                                        // component, and the started program keeps running.
                                        p.WaitForExit(0);
                                        p.Close();
                                    }
                                    #endregion
                                    else if (!item.FileExePath.EndsWith(".exe"))
                                    {
                                        // Paths not ending in ".exe" are dispatched by substring
                                        // tests in a fixed order: the Publisher check first, then
                                        // path keywords. A path containing both "Steam" and "Epic"
                                        // goes to the Steam_Exe branch because that test comes
                                        // first. Every check is case-sensitive apart from the two
                                        // spellings listed.
                                        if (item.Publisher.Contains("XBox"))
                                        {
                                            LaunchUWPGameByPackageName(item.FileExePath);
                                        }
                                        else if (item.FileExePath.Contains("Steam") || item.FileExePath.Contains("steam"))
                                        {
                                            // The item's whole FileExePath becomes the argument
                                            // string for the launcher executable held in
                                            // Steam_Exe. The Ubisoft and Epic branches below do
                                            // the same with UbSoft_Exe and Epic_Exe.
                                            p.StartInfo.FileName = Steam_Exe;
                                            p.StartInfo.Arguments = item.FileExePath ?? "";
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                        else if (item.FileExePath.Contains("Ubisoft") || item.FileExePath.Contains("uplay"))
                                        {
                                            p.StartInfo.FileName = UbSoft_Exe;
                                            p.StartInfo.Arguments = item.FileExePath ?? "";
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                        else if (item.FileExePath.Contains("Epic") || item.FileExePath.Contains("Epic Games"))
                                        {
                                            p.StartInfo.FileName = Epic_Exe;
                                            p.StartInfo.Arguments = item.FileExePath ?? "";
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                        else if (item.FileExePath.Contains("GOG Galaxy") || item.FileExePath.Contains("GOG"))
                                        {
                                            // FileExePath holds the executable and its arguments
                                            // joined by " /command=runGame ". Index 0 becomes
                                            // FileName, and the separator, minus its leading
                                            // space, is put back in front of index 1. Example:
                                            // "C:\GOG\Client.exe /command=runGame /gameId=42"
                                            // gives FileName "C:\GOG\Client.exe" and Arguments
                                            // "/command=runGame /gameId=42".
                                            var item_filepath = item.FileExePath.Split(new[] { " /command=runGame " }, StringSplitOptions.None);
                                            p.StartInfo.FileName = item_filepath[0];
                                            p.StartInfo.Arguments = "/command=runGame " + item_filepath[1];
                                            LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                            p.Start();
                                            p.WaitForExit(0);
                                            p.Close();
                                        }
                                        else if (item.FileExePath.Contains("--instance Pie64") || item.FileExePath.Contains("https://now.gg/play"))
                                        {
                                            // Entries carrying "--instance Pie64" are started
                                            // through an HD-Player.exe. The other marker in this
                                            // branch's condition is handed straight to the shell
                                            // in the else branch below.
                                            if (item.FileExePath.Contains("--instance Pie64"))
                                            {
                                                string BlueStacksPath = "";
                                                // There are two candidate folders per build, one
                                                // under Program Files (x86) and one under Program
                                                // Files. The x86 location wins when both exist, and
                                                // each path variable stays "" when neither file
                                                // exists.
                                                string _BlueStacksPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5\HD-Player.exe";
                                                string _bsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5\HD-Player.exe";

                                                string BlueStacksPath_CN = "";
                                                string _BlueStacksPath_CN = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\BlueStacks X_pelravel5_cn\HD-Player.exe";
                                                string _bsPath_CN = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\BlueStacks_pelravel5_cn\HD-Player.exe";

                                                // The Windows country code picks the build. "cn"
                                                // uses the China build when it is installed, and
                                                // otherwise the global build when it is installed.
                                                // Every other case falls through to the generic
                                                // split below.
                                                string get_country_code = GetWindowsCountryCode();

                                                if (File.Exists(_BlueStacksPath))
                                                {
                                                    BlueStacksPath = _BlueStacksPath;
                                                }
                                                else if (File.Exists(_bsPath))
                                                {
                                                    BlueStacksPath = _bsPath;
                                                }

                                                if (File.Exists(_BlueStacksPath_CN))
                                                {
                                                    BlueStacksPath_CN = _BlueStacksPath_CN;
                                                }
                                                else if (File.Exists(_bsPath_CN))
                                                {
                                                    BlueStacksPath_CN = _bsPath_CN;
                                                }

                                                // ToLower lets the check match both "CN" and "cn".
                                                if (BlueStacksPath_CN != "" && get_country_code.ToLower() == "cn")
                                                {
                                                    p.StartInfo.FileName = BlueStacksPath_CN;

                                                    // The full FileExePath, including "--instance
                                                    // Pie64", is passed as the argument string.
                                                    p.StartInfo.Arguments = item.FileExePath;
                                                    LoggerToFile.WriteAsync("Selected item argument: " + item.FileExePath);
                                                    p.Start();
                                                    p.WaitForExit(0);
                                                    p.Close();

                                                    // After the item starts, a second HD-Player process
                                                    // is started with the same instance and a fixed
                                                    // launchApp package argument. This is not awaited or
                                                    // logged.
                                                    Process.Start(BlueStacksPath_CN, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");

                                                }
                                                else if (BlueStacksPath != "")
                                                {
                                                    p.StartInfo.FileName = BlueStacksPath;

                                                    p.StartInfo.Arguments = item.FileExePath;
                                                    LoggerToFile.WriteAsync("Selected item argument: " + item.FileExePath);
                                                    p.Start();
                                                    p.WaitForExit(0);
                                                    p.Close();

                                                    Process.Start(BlueStacksPath, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");

                                                }
                                                else
                                                {
                                                    // Splitting on ".exe" removes that text. Example:
                                                    // "C:\A\P.exe --instance Pie64" gives ["C:\A\P", "
                                                    // --instance Pie64"], so FileName is "C:\A\P" and
                                                    // Arguments is " --instance Pie64". If ".exe" occurs
                                                    // twice, only the text between the first and second
                                                    // occurrence becomes Arguments.
                                                    var vms_path = item.FileExePath.Split(new[] { ".exe" }, StringSplitOptions.None);
                                                    if (vms_path.Length >= 1)
                                                    {
                                                        p.StartInfo.WorkingDirectory = Path.GetDirectoryName(vms_path[0]);
                                                        LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                                        p.StartInfo.FileName = vms_path[0];

                                                        if (vms_path.Length >= 2)
                                                        {
                                                            p.StartInfo.Arguments = vms_path[1];
                                                        }

                                                        p.StartInfo.Verb = "runas"; //--> Admin
                                                        p.Start();
                                                        p.WaitForExit(0);
                                                        p.Close();
                                                    }
                                                    else
                                                    {
                                                        p.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                                        LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                                        p.StartInfo.FileName = item.FileExePath;
                                                        p.StartInfo.Verb = "runas"; //--> Admin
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
                                                    // A launch failure here is caught and logged
                                                    // locally. It never reaches the outer catch, so the
                                                    // LastExecuteDate stamp and the notifications below
                                                    // still run.
                                                    Process.Start(item.FileExePath);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LoggerToFile.WriteAsync($"Launch URL:{item.FileExePath} error: {ex.Message}.");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is the fallback for non-".exe" paths that match
                                            // no launcher keyword, and it uses the same split on
                                            // ".exe" as the generic player case. Example:
                                            // "C:\G\g.exe -windowed" gives FileName "C:\G\g" and
                                            // Arguments " -windowed".
                                            var fileExePath_split = item.FileExePath.Split(new[] { ".exe" }, StringSplitOptions.None);
                                            if (fileExePath_split.Length >= 1)
                                            {
                                                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileExePath_split[0]);
                                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                                p.StartInfo.FileName = fileExePath_split[0];

                                                if (fileExePath_split.Length >= 2)
                                                {
                                                    p.StartInfo.Arguments = fileExePath_split[1];
                                                }
                                                p.StartInfo.Verb = "runas"; //--> Admin
                                                p.Start();
                                                p.WaitForExit(0);
                                                p.Close();
                                            }
                                            else
                                            {
                                                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                                LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                                p.StartInfo.FileName = item.FileExePath;
                                                p.StartInfo.Verb = "runas"; //--> Admin
                                                p.Start();
                                                p.WaitForExit(0);
                                                p.Close();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This branch is reached only when EndsWith(".exe") is
                                        // true, which is case-sensitive; a path ending in ".EXE"
                                        // goes through the substring dispatch above instead. The
                                        // process starts elevated, with the executable's folder as
                                        // the working directory.
                                        p.StartInfo.WorkingDirectory = Path.GetDirectoryName(item.FileExePath);
                                        LoggerToFile.WriteAsync("Selected item exe path: " + p.StartInfo.WorkingDirectory);
                                        p.StartInfo.FileName = item.FileExePath;
                                        p.StartInfo.Verb = "runas"; //--> Admin
                                        p.Start();
                                        p.WaitForExit(0);
                                        p.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The break leaves the foreach, so a failed launch skips all
                                    // the bookkeeping after the launch block, including the
                                    // reorder threads.
                                    LoggerToFile.WriteAsync("Exception: " + ex.Message);
                                    break;
                                }

                                // A failed launch skips this. The en-US format is fixed because the
                                // recent-play sort parses it back with the same culture.
                                item.LastExecuteDate = DateTime.Now.ToString(new CultureInfo("en-US"));
                                LoggerToFile.WriteAsync("LastExecuteDate: " + item.LastExecuteDate);

                                // If the read throws, the value stays "". Because "" differs from
                                // "0", the mode switch below still runs.
                                string DeviceStatusUserSetValue = "";
                                try
                                {
                                    DeviceStatusUserSetValue = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1").ToString();
                                }
                                catch (Exception ex)
                                {
                                    LoggerToFile.WriteAsync($"GetRegValue failed:{ex.Message}.");
                                }

                                // The order is fixed: the main UI receives "PlayGame", then
                                // "Minimize". Then the GameLaunch value is set to "1" through the
                                // named-pipe client. Its result is only logged, and a false result
                                // stops nothing.
                                API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));

                                API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                                bool bSetGameLaunchResult = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                                LoggerToFile.WriteAsync($"Set GameLaunch result: {bSetGameLaunchResult}.");

                                #region ---- auto set DeviceStatus '0' to '1'  ----
                                // The switch is skipped only when the stored setting is exactly
                                // "0". AutoSwitchMode starts as "1" and keeps it if the read
                                // throws, so the "GoToXInputMode" command is sent when that value
                                // cannot be read. The reply bytes are decoded as UTF-8 for the
                                // log.
                                if ("0" != DeviceStatusUserSetValue)
                                {
                                    string _autoSwitchMode = "1";
                                    try
                                    {
                                        _autoSwitchMode = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario", "AutoSwitchMode", "1").ToString();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (_autoSwitchMode == "1")
                                    {
                                        var controlmode_return = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                                        LoggerToFile.WriteAsync($"GoToXInputMode command returns: " + Encoding.UTF8.GetString(controlmode_return));
                                    }
                                }
                                #endregion

                                try
                                {
                                    // The flag works as a gate. It is cleared before ReSortList
                                    // and UnLockReSortList start on their own threads, so a second
                                    // launch that arrives before something sets it true again
                                    // starts no new pair.
                                    if (bReorderTheGameLibraryFinished)
                                    {
                                        bReorderTheGameLibraryFinished = false;
                                        Thread thd = new Thread(ReSortList);
                                        thd.Start();
                                        Thread t = new Thread(UnLockReSortList);
                                        t.Start();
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
                    break;
                // Key.Next is the same key as Page Down. In delete mode it opens the delete
                // confirmation grid, but only when at least one checkbox is checked. Otherwise it
                // switches to the profile page for the selected item.
                case Key.Next:

                    if (uc_gl_btn_delete_gl.IsVisible)
                    {
                        bool bcheck_status_exist = false;

                        int index = 0;
                        foreach (var item in uc_gl_itemcontrols.Items)
                        {
                            ListBoxItem myListBoxItem = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[index]));
                            ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                            DataTemplate myDataTemplate = myListBoxItem.ContentTemplateSelector.SelectTemplate(myListBoxItem.Content, myContentPresenter);
                            CheckBox uc_gl_chkbox = (CheckBox)myDataTemplate.FindName("uc_gl_chkbox", myContentPresenter);

                            if (uc_gl_chkbox.IsChecked == true)
                            {
                                bcheck_status_exist = true;
                                break;
                            }
                            index++;
                        }

                        // With nothing checked, the key is marked handled and nothing opens.
                        if (bcheck_status_exist == false)
                        {
                            e.Handled = true;
                            return;
                        }

                        uc_gl_grid_delete.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // The library is hidden, the profile page is shown with its info tab
                        // checked, and the two DataCenter flags are flipped so they match what is
                        // visible.
                        bFormPage = 1;

                        uc_gamelibrary.Visibility = Visibility.Hidden;

                        radiobtn_gameinfo.IsChecked = true;
                        uc_gameprofile.Visibility = Visibility.Visible;
                        DataCenter.bUC_gamelibraryactive = false;
                        DataCenter.bUC_gameprofileactive = true;

                        int index = 0;
                        foreach (Item item in uc_gl_itemcontrols.Items)
                        {
                            if (index == uc_gl_itemcontrols.SelectedIndex)
                            {
                                // The profile shows the Id upper-cased, WorkPath or "N/A" when
                                // WorkPath is null or empty, and CreateDate as stored text,
                                // whatever format it is in.
                                uc_gp_game_name.Text = item.Id.ToUpper();
                                if (String.IsNullOrEmpty(item.WorkPath))
                                {
                                    uc_gp_gameinfo_btn_location.Content = "N/A";
                                }
                                else
                                {
                                    uc_gp_gameinfo_btn_location.Content = item.WorkPath;
                                }
                                uc_gp_gameinfo_date.Text = item.CreateDate;

                                #region ---------- PreviewPanel display panel ----------

                                #region ---------- uc_gp_gi_gameCover setting ----------
                                // GameCover false means the default cover. ImageType "1" shows
                                // ImageSource. Any other type hides that image and shows
                                // Default_ImageSource over the LGBrush background. GameCover true
                                // means a custom cover, whose file name goes into the text box.
                                // The matching radio button is checked in each case.
                                if (!item.GameCover)
                                {
                                    if (item.ImageType == "1")
                                    {
                                        uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                                        uc_gp_gi_gameCover_img.Source = item.ImageSource;
                                    }
                                    else
                                    {
                                        uc_gp_gi_gameCover_img.Visibility = Visibility.Hidden;
                                        uc_gp_gi_gameCover_icon_img.Source = item.Default_ImageSource;
                                        uc_gp_gi_gameCover_icon_img_bg.Background = item.LGBrush;

                                    }
                                    uc_gp_gi_gamecover_default_radiobtn.IsChecked = true;
                                }
                                else
                                {
                                    uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                                    uc_gp_gi_gameCover_img.Source = item.ImageSource;
                                    try
                                    {
                                        // The name is the last path segment of Source.ToString().
                                        // A null Source makes ToString throw, and the catch clears
                                        // the text box.
                                        string imageFileName = Path.GetFileName(uc_gp_gi_gameCover_img.Source.ToString());
                                        uc_gp_gi_gamecover_custom_txt.Text = imageFileName;
                                    }
                                    catch (Exception ex)
                                    {
                                        uc_gp_gi_gamecover_custom_txt.Text = "";
                                        Console.WriteLine(ex.Message);
                                    }
                                    uc_gp_gi_gamecover_custom_radiobtn.IsChecked = true;
                                }
                                #endregion

                                #region ---------- uc_gp_gi_backingSetting setting ----------
                                // This mirrors the cover logic, but the default image for
                                // ImageType "1" is Default_BgImageSource and a custom background
                                // uses BgImageSource.
                                if (!item.BackgroundSetting)
                                {
                                    if (item.ImageType == "1")
                                    {
                                        uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                        uc_gp_gi_backingSetting_img.Source = item.Default_BgImageSource;
                                    }
                                    else
                                    {
                                        uc_gp_gi_backingSetting_img.Visibility = Visibility.Hidden;
                                        uc_gp_gi_backingSetting_icon_img.Source = item.Default_ImageSource;
                                        uc_gp_gi_backingSetting_icon_img_bg.Background = item.LGBrush;
                                    }
                                    uc_gp_gi_bgsetting_default_radiobtn.IsChecked = true;
                                }
                                else
                                {
                                    uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                    uc_gp_gi_backingSetting_img.Source = item.BgImageSource;
                                    try
                                    {
                                        string imageFileName = Path.GetFileName(uc_gp_gi_backingSetting_img.Source.ToString());
                                        uc_gp_gi_bgsetting_custom_txt.Text = imageFileName;
                                    }
                                    catch (Exception ex)
                                    {
                                        uc_gp_gi_bgsetting_custom_txt.Text = "";
                                        Console.WriteLine(ex.Message);
                                    }
                                    uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = true;
                                }
                                #endregion
                                #endregion
                                // Only the selected item fills the profile, so the loop ends here.
                                break;
                            }
                            index++;
                        }
                    }
                    break;
                // In delete mode Escape hides and unchecks every checkbox, restores the toolbar
                // buttons, hides the delete-mode button and its navigation bar, and asks the main
                // UI to show its header. Otherwise it hides the library and shows gl_main through
                // GL_main_Do_When_VisibleChanged(true).
                case Key.Escape:
                    if (uc_gl_btn_delete_gl.IsVisible)
                    {
                        int index = 0;
                        foreach (var item in uc_gl_itemcontrols.Items)
                        {
                            ListBoxItem myListBoxItem = (ListBoxItem)(uc_gl_itemcontrols.ItemContainerGenerator.ContainerFromItem(uc_gl_itemcontrols.Items[index]));
                            ContentPresenter myContentPresenter = FindVisualChild<ContentPresenter>(myListBoxItem);
                            DataTemplate myDataTemplate = myListBoxItem.ContentTemplateSelector.SelectTemplate(myListBoxItem.Content, myContentPresenter);
                            CheckBox uc_gl_chkbox = (CheckBox)myDataTemplate.FindName("uc_gl_chkbox", myContentPresenter);

                            // Hidden keeps each checkbox's layout space, so the tiles do not shift
                            // when delete mode ends.
                            if (uc_gl_chkbox.IsVisible)
                            {
                                uc_gl_chkbox.Visibility = Visibility.Hidden;
                            }
                            if (uc_gl_chkbox.IsChecked == true)
                            {
                                uc_gl_chkbox.IsChecked = false;
                            }
                            index++;
                        }
                        uc_gl_btn_background.Visibility = Visibility.Visible;

                        uc_gl_btn_delete.Visibility = Visibility.Visible;
                        uc_gl_btn_addgame.Visibility = Visibility.Visible;
                        uc_gl_btn_scan.Visibility = Visibility.Visible;

                        uc_gl_btn_delete_gl.Visibility = Visibility.Collapsed;

                        #region ---- Show PELRAVEL Center M Menu Bar ----
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                        uc_gl_popup_delete_navibar.Visibility = Visibility.Hidden;
                        HiddenIcBtn(false);
                        #endregion
                    }
                    else 
                    {
                        uc_gamelibrary.Visibility = Visibility.Hidden;
                        gl_main.Visibility = Visibility.Visible;
                        GL_main_Do_When_VisibleChanged(true);

                        DataCenter.bUC_gamelibraryactive = false;
                    }
                    break;
                // Page Up opens the sort panel through the sort button's click handler, passing
                // null for both sender and args. In delete mode the key is consumed and nothing
                // opens.
                case Key.PageUp:
                    if (uc_gl_btn_delete_gl.IsVisible)
                    {
                        e.Handled = true;
                        return;
                    }
                    Uc_gl_btn_sortby_Click(null, null);
                    break;
            }
        }
        /// <summary>
        /// Keys for the sort panel. Tab cycles focus in a ring: rpg, natz, nzta, radd, gp, then
        /// back to rpg. Tab is marked handled even when the panel is hidden, so default Tab
        /// navigation never runs from here. Escape hides the panel and shows the header. Return
        /// clicks the focused option.
        /// </summary>
        private void Uc_gl_radiobtns_collection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    if (uc_gl_grid_sortby.Visibility == Visibility.Visible)
                    {
                        if (uc_gl_sortby_rpg.IsFocused)
                        {
                            uc_gl_sortby_natz.Focus();
                        }
                        else if (uc_gl_sortby_natz.IsFocused)
                        {
                            uc_gl_sortby_nzta.Focus();
                        }
                        else if (uc_gl_sortby_nzta.IsFocused)
                        {
                            uc_gl_sortby_radd.Focus();
                        }
                        else if (uc_gl_sortby_radd.IsFocused)
                        {
                            uc_gl_sortby_gp.Focus();
                        }
                        else if (uc_gl_sortby_gp.IsFocused)
                        {
                            uc_gl_sortby_rpg.Focus();
                        }
                    }
                    e.Handled = true;
                    break;
                
                case Key.Escape:
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));
                    uc_gl_grid_sortby.Visibility = Visibility.Hidden;
                    break;

                case Key.Return:
                    if(GLSortbyRadioBtnsList.Any(x => x.IsFocused))
                    {
                        // Raising the click routed event runs the option's Click handler, and that
                        // handler sets IsChecked itself. If no option has focus, Return does
                        // nothing.
                        GLSortbyRadioBtnsList.Find(x => x.IsFocused)
                                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    break;
            }
        }
        #endregion


        #region ---- uc_gl_sortby_rpg Click event ----
        /// <summary>
        /// Sorts by last play, newest first. The comparison puts items with no LastExecuteDate
        /// before dated ones and orders dated ones ascending, and the Reverse below flips this.
        /// Example: with A played after B and C never played, the ascending order is C, B, A, and
        /// the reversal gives A, B, C.
        /// </summary>
        private void Uc_gl_sortby_rpg_Click(object sender, RoutedEventArgs e)
        {
            // The guard tests the items currently displayed, while the sort itself reads glItems.
            if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            uc_gl_sortby_rpg.IsChecked = true;

            LoggerToFile.WriteAsync("Receive game library list sort by current play game.");
            // Each sort handler sends "SetGLSortMode :" followed by its own digit: 0 here, 1 for
            // natz, 2 for nzta, 3 for radd and 4 for gp.
            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLSortMode :" + "0" + ""));

            CultureInfo cultureInfo = new CultureInfo("en-US");
            var yList = glItems.ToList();
            // Dates are parsed with en-US, the culture used when LastExecuteDate is written on
            // launch. If any date fails to parse, Sort throws. The catch logs it, and the list is
            // still reversed and bound in whatever order the interrupted sort left.
            try
            {
                yList.Sort(delegate (Item a, Item b)
                {
                    var aIsEmpty = string.IsNullOrEmpty(a.LastExecuteDate);
                    var bIsEmpty = string.IsNullOrEmpty(b.LastExecuteDate);
                    if (aIsEmpty && bIsEmpty)
                        return 0;
                    else if (aIsEmpty && !bIsEmpty)
                        return -1;
                    else if (!aIsEmpty && bIsEmpty)
                        return 1;
                    else
                    {
                        var a1 = DateTime.Parse(a.LastExecuteDate, cultureInfo);
                        var b1 = DateTime.Parse(b.LastExecuteDate, cultureInfo);
                        return DateTime.Compare(a1, b1);
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Uc_gl_sortby_rpg_Click order failed: " + ex.Message + ".");
            }
            yList.Reverse();
            // ToList made a separate list, so the order of glItems itself is unchanged. The old
            // source is cleared before the sorted copy is bound, and ReOrderGameLibraryList
            // receives the same list in display order.
            if (uc_gl_itemcontrols.ItemsSource != null)
            {
                uc_gl_itemcontrols.ItemsSource = null;
            }
            uc_gl_itemcontrols.ItemsSource = yList;

            ReOrderGameLibraryList(yList);
        }
        #endregion

        #region ---- uc_gl_sortby_natz Click event ----
        private void Uc_gl_sortby_natz_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            uc_gl_sortby_natz.IsChecked = true;

            LoggerToFile.WriteAsync("Receive game library list sort by name a to z.");
            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLSortMode :" + "1" + ""));

            var yList = glItems.ToList();
            // String.CompareTo compares with the current culture's rules, not raw character codes.
            yList.Sort(delegate (Item a, Item b)
            {
               return a.Id.CompareTo(b.Id);
            });
            if (uc_gl_itemcontrols.ItemsSource != null)
            {
                uc_gl_itemcontrols.ItemsSource = null;
            }
            uc_gl_itemcontrols.ItemsSource = yList;

            ReOrderGameLibraryList(yList);
        }
        #endregion

        #region ---- uc_gl_sortby_nzta Click event ----
        private void Uc_gl_sortby_nzta_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            uc_gl_sortby_nzta.IsChecked = true;

            LoggerToFile.WriteAsync("Receive game library list sort by name z to a.");
            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLSortMode :" + "2" + ""));

            var yList = glItems.ToList();
            // Sorting ascending and then reversing gives Z to A. List.Sort is not stable, so items
            // with equal Ids have no fixed relative order.
            yList.Sort(delegate (Item a, Item b)
            {
                return a.Id.CompareTo(b.Id);
            });
            yList.Reverse();

            if (uc_gl_itemcontrols.ItemsSource != null)
            {
                uc_gl_itemcontrols.ItemsSource = null;
            }
            uc_gl_itemcontrols.ItemsSource = yList;

            ReOrderGameLibraryList(yList);
        }
        #endregion

        #region ---- uc_gl_sortby_radd Click event ----
        /// <summary>
        /// Sorts by date added, newest first. First, dotted CreateDate texts in glItems are
        /// rewritten in en-US form. The rewrite also shows up through yList, which was copied
        /// before the loop, because the list holds references to the same Item objects.
        /// </summary>
        private void Uc_gl_sortby_radd_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            uc_gl_sortby_radd.IsChecked = true;

            LoggerToFile.WriteAsync("Receive game library list sort by current add.");

            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLSortMode :" + "3" + ""));

            CultureInfo cultureInfo = new CultureInfo("en-US");
            var yList = glItems.ToList();

            try
            {
                if (glItems != null && glItems.Count != 0)
                {
                    int index = 0;
                    foreach (var item in glItems)
                    {
                        // An item with Publisher "BlueStack" whose date has no dots splits into
                        // one part and is left unchanged. Only the first three dot-separated parts
                        // are rejoined.
                        if (item.CreateDate.Contains('.') || item.Publisher == "BlueStack")
                        {
                            var split_c_d = item.CreateDate.Split('.');
                            if (split_c_d.Length >= 3)
                            {
                                string createDate = split_c_d[0] + '/' + split_c_d[1] + '/' + split_c_d[2];
                                // The text is read as day/month/year, with or without the time
                                // that earlier versions appended. Example: "05.03.2021" becomes
                                // "05/03/2021", which is 5 March. If parsing fails, the stored
                                // text is kept.
                                if (DateTime.TryParseExact(createDate, new[] { "dd/MM/yyyy", "dd/MM/yyyy H:mm:ss" }, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime outDate))
                                {
                                    // The date is written with en-US, the same culture the sort
                                    // below parses with.
                                    item.CreateDate = outDate.ToString(cultureInfo);
                                }
                            }
                        }
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                // A throw here, for example a null CreateDate, stops normalizing the remaining
                // items. The sort still runs on the mixed texts.
                LoggerToFile.WriteAsync(ex.Message ?? "");
            }

            try
            {
                yList.Sort(delegate (Item a, Item b)
                {
                    // Any CreateDate still not parseable as en-US makes Sort throw. The catch logs
                    // it, and the list is still reversed and bound.
                    return DateTime.Compare(DateTime.Parse(a.CreateDate, cultureInfo), DateTime.Parse(b.CreateDate, cultureInfo));
                });
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Uc_gl_sortby_radd_Click create time order failed: " + ex.Message + ".");
            }

            // Reversing the ascending order puts the most recently added items first.
            yList.Reverse();

            if (uc_gl_itemcontrols.ItemsSource != null)
            {
                uc_gl_itemcontrols.ItemsSource = null;
            }
            uc_gl_itemcontrols.ItemsSource = yList;

            ReOrderGameLibraryList(yList);
        }
        #endregion

        #region ---- uc_gl_sortby_gp Click event ----
        /// <summary>
        /// Groups items by Publisher in ascending culture order, with no reversal. Because
        /// List.Sort is not stable, items from the same publisher have no fixed order among
        /// themselves.
        /// </summary>
        private void Uc_gl_sortby_gp_Click(object sender, RoutedEventArgs e)
        {
            if (uc_gl_itemcontrols == null || uc_gl_itemcontrols.Items.Count == 0)
            {
                return;
            }

            uc_gl_sortby_gp.IsChecked = true;

            LoggerToFile.WriteAsync("Receive game library list sort by game platform.");
            DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLSortMode :" + "4" + ""));

            var yList = glItems.ToList();
            yList.Sort(delegate (Item a, Item b)
            {
                return a.Publisher.CompareTo(b.Publisher);
            });
            if (uc_gl_itemcontrols.ItemsSource != null)
            {
                uc_gl_itemcontrols.ItemsSource = null;
            }
            uc_gl_itemcontrols.ItemsSource = yList;

            ReOrderGameLibraryList(yList);
        }

        #endregion
    }
}
