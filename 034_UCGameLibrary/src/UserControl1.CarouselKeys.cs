/*
 * Handles keys on the game library carousel. Up and Down move focus, Left and Right slide the
 * carousel, Enter opens a built-in tile or launches the selected game, and Page Down opens that
 * game's profile page. Tab passes through and every other key is swallowed. The key handler gates
 * each action on shared busy flags (bActioning_Move, bActioning_FadeInOut,
 * bAnimationGLFocusChanging). Left and Right raise the first two and hand off to
 * AnimationMoveByKeyTwoGeneration, which either clears them again when it declines or builds and
 * starts the slide storyboard sb_lv. Launching picks a starter by the shape of the item's
 * FileExePath, then records the time, notifies the main UI, writes registry flags and may start a
 * background re-sort.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace UC_GameLibrary
{
    public partial class UserControl1 : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Preview handler for keys on carousel items. Setting e.Handled stops a key here; branches
        /// that return without setting it let the key continue to the list view's normal handling,
        /// which happens for Up, Down, Left, Right, Enter and Page Down once they act, and for Tab.
        /// </summary>
        private void GL_PF_LVItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Until the first layout has finished, every key is swallowed.
            if (!this._isInitialLayoutDone)
            {
                e.Handled = true;
                return;
            }
            // Debounce: a key arriving within 50 ms of _lastJoystickInput is dropped and the
            // stored time moves to now, so repeats closer than 50 ms apart keep being dropped
            // until a longer gap appears. Example: stored time 0, keys at 30 and 70 ms; the 30 ms
            // key is dropped and stores 30, so the 70 ms key is 40 ms later and is dropped too.
            if ((DateTime.Now - this._lastJoystickInput).TotalMilliseconds < 50.0)
            {
                this._lastJoystickInput = DateTime.Now;
                e.Handled = true;
                return;
            }
            // While a slide, fade or focus-change animation runs, all keys are dropped, so a new
            // move cannot start on top of a running storyboard.
            if (this.bActioning_Move)
            {
                e.Handled = true;
                return;
            }
            if (this.bActioning_FadeInOut)
            {
                e.Handled = true;
                return;
            }
            if (this.bAnimationGLFocusChanging)
            {
                e.Handled = true;
                return;
            }
            // Up moves keyboard focus from the list view to the element above, and the key is left
            // unhandled.
            if (e.Key == Key.Up)
            {
                if (!this.bActioning_Move && !this.bActioning_FadeInOut && !this.bAnimationGLFocusChanging)
                {
                    if (this.bAnimationGLFocusChanging || this.bActioning_Move || this.bActioning_FadeInOut)
                    {
                        e.Handled = true;
                        return;
                    }
                    // Left and Right disable the zoom-out button for a slide; Up turns it back on,
                    // Down does not.
                    if (!this.btn_pf_zoomout.IsEnabled)
                    {
                        this.btn_pf_zoomout.IsEnabled = true;
                    }
                    this.listView_GL.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    return;
                }
            }
            else if (e.Key == Key.Down)
            {
                // Down moves focus to the element below and, like Up, returns with the key
                // unhandled.
                if (!this.bActioning_Move && !this.bActioning_FadeInOut && !this.bAnimationGLFocusChanging)
                {
                    if (this.bAnimationGLFocusChanging || this.bActioning_Move || this.bActioning_FadeInOut)
                    {
                        e.Handled = true;
                        return;
                    }
                    this.listView_GL.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    return;
                }
            }
            else if (e.Key == Key.Right)
            {
                // Sliding is allowed only while lV_GL_All is hidden and nothing is animating.
                if (this.bActioning_Move || this.bActioning_FadeInOut || this.bAnimationGLFocusChanging || this.lV_GL_All.Visibility != Visibility.Hidden)
                {
                    e.Handled = true;
                    return;
                }
                // The busy flags are raised before the animation is built so a second arrow key
                // arriving meanwhile hits the guards above. AnimationMoveByKeyTwoGeneration clears
                // bActioning_Move and bActioning_FadeInOut itself when it declines; otherwise they
                // stay set after the storyboard starts. The focus-within handler is detached here
                // and this method does not reattach it.
                this._isMoveAnimationRunning = true;
                this.bActioning_Move = true;
                this.bActioning_FadeInOut = true;
                this.btn_pf_zoomout.IsEnabled = false;
                this.listView_GL.IsKeyboardFocusWithinChanged -= this.GL_LV_Container_IsKeyboardFocusWithinChanged;
                this.AnimationMoveByKeyTwoGeneration(Key.Right);
                return;
            }
            else if (e.Key == Key.Left)
            {
                // Mirror of the Right branch; only the direction passed on differs.
                if (this.bActioning_Move || this.bActioning_FadeInOut || this.bAnimationGLFocusChanging || this.lV_GL_All.Visibility != Visibility.Hidden)
                {
                    e.Handled = true;
                    return;
                }
                this._isMoveAnimationRunning = true;
                this.bActioning_Move = true;
                this.bActioning_FadeInOut = true;
                this.btn_pf_zoomout.IsEnabled = false;
                this.listView_GL.IsKeyboardFocusWithinChanged -= this.GL_LV_Container_IsKeyboardFocusWithinChanged;
                this.AnimationMoveByKeyTwoGeneration(Key.Left);
                return;
            }
            else if (e.Key == Key.Return)
            {
                // Enter acts on the item at SelectedIndex, found by counting through
                // listView_GL.Items in order. With no selection (SelectedIndex -1) no item
                // matches, the loop runs to the end and nothing happens.
                if (!this.bActioning_Move && !this.bActioning_FadeInOut && !this.bAnimationGLFocusChanging)
                {
                    int num = 0;
                    using (IEnumerator<Item> enumerator = this.listView_GL.Items.Cast<Item>().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Item selectedItem = enumerator.Current;
                            if (num == this.listView_GL.SelectedIndex)
                            {
                                // The two built-in tiles are not games. "game library" swaps the
                                // carousel for the library panel; "add game" does the same and
                                // then raises a Click on the add button as if it had been pressed.
                                if (selectedItem.IdentificationCode == "game library")
                                {
                                    this.gl_main.Visibility = Visibility.Hidden;
                                    this.GL_main_Do_When_VisibleChanged(isVisible: false);
                                    this.uc_gamelibrary.Visibility = Visibility.Visible;
                                    DataCenter.bUC_gamelibraryactive = true;
                                    break;
                                }
                                if (selectedItem.IdentificationCode == "add game")
                                {
                                    this.gl_main.Visibility = Visibility.Hidden;
                                    this.GL_main_Do_When_VisibleChanged(isVisible: false);
                                    this.uc_gamelibrary.Visibility = Visibility.Visible;
                                    this.uc_gl_btn_addgame.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                                    DataCenter.bUC_gamelibraryactive = true;
                                    break;
                                }
                                // An exception while starting the game is logged and ends the
                                // search with break. The bookkeeping below (LastExecuteDate, main
                                // UI messages, registry writes, re-sort) therefore runs only when
                                // starting succeeded.
                                try
                                {
                                    Process process = new Process();
                                    // Items whose Id contains "lnk" are started straight from
                                    // FileExePath with the "runas" verb, in the directory of that
                                    // path.
                                    if (selectedItem.Id.Contains("lnk"))
                                    {
                                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(selectedItem.FileExePath);
                                        LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                        process.StartInfo.FileName = selectedItem.FileExePath;
                                        process.StartInfo.Verb = "runas";
                                        process.Start();
                                        // WaitForExit(0) returns at once and Close only releases
                                        // this Process object, so the started game keeps running
                                        // while the UI carries on.
                                        process.WaitForExit(0);
                                        process.Close();
                                    }
                                    else if (!selectedItem.FileExePath.EndsWith(".exe"))
                                    {
                                        // This branch does not check for null. A null Publisher
                                        // throws, and the outer catch turns that into a log entry
                                        // and skips the bookkeeping after the try.
                                        if (selectedItem.Publisher.Contains("XBox"))
                                        {
                                            // For a Publisher containing "XBox", FileExePath is
                                            // what LaunchUWPGameByPackageName receives.
                                            this.LaunchUWPGameByPackageName(selectedItem.FileExePath);
                                        }
                                        else if (selectedItem.FileExePath.Contains("Steam") || selectedItem.FileExePath.Contains("steam"))
                                        {
                                            // In the Steam, Ubisoft and Epic branches, the client
                                            // executable held in the matching field is started and
                                            // the whole FileExePath string becomes its arguments.
                                            // The tests are case-sensitive substring checks tried
                                            // in order, so a string matching more than one store
                                            // goes to the first match.
                                            process.StartInfo.FileName = this.Steam_Exe;
                                            process.StartInfo.Arguments = (selectedItem.FileExePath ?? "");
                                            LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                            process.Start();
                                            process.WaitForExit(0);
                                            process.Close();
                                        }
                                        else if (selectedItem.FileExePath.Contains("Ubisoft") || selectedItem.FileExePath.Contains("uplay"))
                                        {
                                            process.StartInfo.FileName = this.UbSoft_Exe;
                                            process.StartInfo.Arguments = (selectedItem.FileExePath ?? "");
                                            LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                            process.Start();
                                            process.WaitForExit(0);
                                            process.Close();
                                        }
                                        else if (selectedItem.FileExePath.Contains("Epic") || selectedItem.FileExePath.Contains("Epic Games"))
                                        {
                                            process.StartInfo.FileName = this.Epic_Exe;
                                            process.StartInfo.Arguments = (selectedItem.FileExePath ?? "");
                                            LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                            process.Start();
                                            process.WaitForExit(0);
                                            process.Close();
                                        }
                                        else if (selectedItem.FileExePath.Contains("GOG Galaxy") || selectedItem.FileExePath.Contains("GOG"))
                                        {
                                            // GOG strings hold the executable and its command in
                                            // one string joined by " /command=runGame ". Example:
                                            // "C:\\GOG\\client.exe /command=runGame /gameId=1"
                                            // splits into "C:\\GOG\\client.exe" and "/gameId=1",
                                            // and the command prefix is put back in front of the
                                            // second part. Without the separator, array[1] throws
                                            // and the outer catch logs it.
                                            string[] array = selectedItem.FileExePath.Split(new string[]
                                            {
                                                " /command=runGame "
                                            }, StringSplitOptions.None);
                                            process.StartInfo.FileName = array[0];
                                            process.StartInfo.Arguments = "/command=runGame " + array[1];
                                            LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                            process.Start();
                                            process.WaitForExit(0);
                                            process.Close();
                                        }
                                        else if (selectedItem.FileExePath.Contains("--instance Pie64") || selectedItem.FileExePath.Contains("https://now.gg/play"))
                                        {
                                            // Strings with "--instance Pie64" are passed as
                                            // arguments to an HD-Player.exe found in one of the
                                            // install folders below. A now.gg string is opened as
                                            // a URL instead.
                                            if (selectedItem.FileExePath.Contains("--instance Pie64"))
                                            {
                                                string text = "";
                                                // Two regular and two "_cn" install paths are
                                                // probed. In each pair the ProgramFilesX86 path wins
                                                // when both exist, and an empty string means neither
                                                // was found.
                                                string text2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\BlueStacks X_pelravel5\\HD-Player.exe";
                                                string text3 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\BlueStacks_pelravel5\\HD-Player.exe";
                                                string text4 = "";
                                                string text5 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\BlueStacks X_pelravel5_cn\\HD-Player.exe";
                                                string text6 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\BlueStacks_pelravel5_cn\\HD-Player.exe";
                                                string text7 = GetWindowsCountryCode();
                                                if (File.Exists(text2))
                                                {
                                                    text = text2;
                                                }
                                                else if (File.Exists(text3))
                                                {
                                                    text = text3;
                                                }
                                                // The "_cn" pair is probed independently of the
                                                // regular pair, so both players may be found. The
                                                // country code is only lowered and compared when a
                                                // "_cn" player exists, because && skips ToLower
                                                // otherwise.
                                                if (File.Exists(text5))
                                                {
                                                    text4 = text5;
                                                }
                                                else if (File.Exists(text6))
                                                {
                                                    text4 = text6;
                                                }
                                                // The "_cn" player is only chosen when it exists and
                                                // the Windows country code is "cn". Any other region
                                                // uses the regular player, which the "cn" region also
                                                // uses when the "_cn" player is missing. With no
                                                // usable player, the code falls back to treating the
                                                // string as an exe path.
                                                if (text4 != "" && text7.ToLower() == "cn")
                                                {
                                                    // The player is started once with the item's string
                                                    // as its arguments. It is then started again with a
                                                    // fixed command that launches the console-mode
                                                    // package on the same Pie64 instance. The Process
                                                    // returned by that second start is neither kept nor
                                                    // closed here.
                                                    process.StartInfo.FileName = text4;
                                                    process.StartInfo.Arguments = selectedItem.FileExePath;
                                                    LoggerToFile.WriteAsync("Selected item argument: " + selectedItem.FileExePath);
                                                    process.Start();
                                                    process.WaitForExit(0);
                                                    process.Close();
                                                    Process.Start(text4, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                                }
                                                else if (text != "")
                                                {
                                                    // Regular player: the same two-step start as above,
                                                    // using the path found in the non-"_cn" folders.
                                                    process.StartInfo.FileName = text;
                                                    process.StartInfo.Arguments = selectedItem.FileExePath;
                                                    LoggerToFile.WriteAsync("Selected item argument: " + selectedItem.FileExePath);
                                                    process.Start();
                                                    process.WaitForExit(0);
                                                    process.Close();
                                                    Process.Start(text, "--instance Pie64 --cmd launchApp --package \"com.bluestacks.consolemode\"");
                                                }
                                                else
                                                {
                                                    // The string is split at ".exe" and run as an
                                                    // executable with arguments. Example: "C:\\A\\p.exe
                                                    // --instance Pie64" gives ["C:\\A\\p", " --instance
                                                    // Pie64"]. FileName becomes the text before ".exe",
                                                    // without the extension, the working directory
                                                    // "C:\\A", and the rest the arguments. Pieces after
                                                    // a second ".exe" are ignored.
                                                    string[] array2 = selectedItem.FileExePath.Split(new string[]
                                                    {
                                                        ".exe"
                                                    }, StringSplitOptions.None);
                                                    if (array2.Length >= 1)
                                                    {
                                                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(array2[0]);
                                                        LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                                        process.StartInfo.FileName = array2[0];
                                                        if (array2.Length >= 2)
                                                        {
                                                            process.StartInfo.Arguments = array2[1];
                                                        }
                                                        process.StartInfo.Verb = "runas";
                                                        process.Start();
                                                        process.WaitForExit(0);
                                                        process.Close();
                                                    }
                                                    else
                                                    {
                                                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(selectedItem.FileExePath);
                                                        LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                                        process.StartInfo.FileName = selectedItem.FileExePath;
                                                        process.StartInfo.Verb = "runas";
                                                        process.Start();
                                                        process.WaitForExit(0);
                                                        process.Close();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A now.gg URL is handed to the shell's default
                                                // handler. A failure is logged here and, unlike
                                                // other launch failures, does not skip the
                                                // bookkeeping after the outer try.
                                                try
                                                {
                                                    Process.Start(selectedItem.FileExePath);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LoggerToFile.WriteAsync(string.Concat(new string[]
                                                    {
                                                        "Launch URL:",
                                                        selectedItem.FileExePath,
                                                        " error: ",
                                                        ex.Message,
                                                        "."
                                                    }));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other string not ending in ".exe" is split at
                                            // ".exe" into path and arguments, as in the Pie64
                                            // fallback above.
                                            string[] array3 = selectedItem.FileExePath.Split(new string[]
                                            {
                                                ".exe"
                                            }, StringSplitOptions.None);
                                            if (array3.Length >= 1)
                                            {
                                                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(array3[0]);
                                                LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                                process.StartInfo.FileName = array3[0];
                                                if (array3.Length >= 2)
                                                {
                                                    process.StartInfo.Arguments = array3[1];
                                                }
                                                process.StartInfo.Verb = "runas";
                                                process.Start();
                                                process.WaitForExit(0);
                                                process.Close();
                                            }
                                            else
                                            {
                                                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(selectedItem.FileExePath);
                                                LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                                process.StartInfo.FileName = selectedItem.FileExePath;
                                                process.StartInfo.Verb = "runas";
                                                process.Start();
                                                process.WaitForExit(0);
                                                process.Close();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A FileExePath ending in ".exe" is started as it is with
                                        // the "runas" verb, from its own directory.
                                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(selectedItem.FileExePath);
                                        LoggerToFile.WriteAsync("Selected item exe path: " + process.StartInfo.WorkingDirectory);
                                        process.StartInfo.FileName = selectedItem.FileExePath;
                                        process.StartInfo.Verb = "runas";
                                        process.Start();
                                        process.WaitForExit(0);
                                        process.Close();
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    LoggerToFile.WriteAsync("Exception: " + ex2.Message);
                                    break;
                                }
                                // The launch time is stored as text in en-US format, so its shape
                                // does not depend on the user's locale.
                                selectedItem.LastExecuteDate = DateTime.Now.ToString(new CultureInfo("en-US"));
                                LoggerToFile.WriteAsync("LastExecuteDate: " + selectedItem.LastExecuteDate);
                                // text8 stays "" if the registry read throws, and "" is not "0",
                                // so a failed read counts like an enabled setting and the mode
                                // switch below is still considered.
                                string text8 = "";
                                try
                                {
                                    // DeviceStatusUserSet is read with a default of "1"; the value
                                    // is turned into text so it can be compared with "0" below.
                                    text8 = SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1").ToString();
                                }
                                catch (Exception ex3)
                                {
                                    LoggerToFile.WriteAsync("GetRegValue failed:" + ex3.Message + ".");
                                }
                                // The main UI is told a game is playing and to minimize.
                                // GameLaunch=1 is then written under HKLM through
                                // NativeNamedPipeClient.WriteRegistry, whose bool result is only
                                // logged.
                                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                                bool flag = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GameLibrary", "GameLaunch", "1");
                                LoggerToFile.WriteAsync(string.Format("Set GameLaunch result: {0}.", flag));
                                // AutoSwitchMode is consulted only when DeviceStatusUserSet is not
                                // "0". It defaults to "1" both as the registry default and when
                                // the read throws, and "1" sends GoToXInputMode to the ControlMode
                                // endpoint.
                                if ("0" != text8)
                                {
                                    string text9 = "1";
                                    try
                                    {
                                        text9 = SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "AutoSwitchMode", "1").ToString();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (text9 == "1")
                                    {
                                        // The reply bytes are decoded as UTF-8 only to write them
                                        // to the log.
                                        byte[] results = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                                        LoggerToFile.WriteAsync("GoToXInputMode command returns: " + Encoding.UTF8.GetString(results));
                                    }
                                }
                                try
                                {
                                    // bReorderTheGameLibraryFinished gates the re-sort. It is
                                    // cleared before ReSortList and UnLockReSortList start on two
                                    // new threads, so a launch while it is false starts no further
                                    // sort. This method never sets it back to true, and nothing
                                    // here orders the two threads.
                                    if (this.bReorderTheGameLibraryFinished)
                                    {
                                        this.bReorderTheGameLibraryFinished = false;
                                        Thread thread = new Thread(new ThreadStart(this.ReSortList));
                                        thread.Start();
                                        Thread thread2 = new Thread(new ThreadStart(this.UnLockReSortList));
                                        thread2.Start();
                                    }
                                    // break ends the item search once the launch is done; the
                                    // method then returns without marking Enter handled.
                                    break;
                                }
                                catch (Exception ex4)
                                {
                                    LoggerToFile.WriteAsync(ex4.Message + ".");
                                    break;
                                }
                            }
                            num++;
                        }
                        return;
                    }
                }
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Next)
            {
                // Page Down (Key.Next) opens the profile page for the selected game.
                if (!this.bActioning_Move && !this.bActioning_FadeInOut && !this.bAnimationGLFocusChanging)
                {
                    // The test is > 0, so the item at index 0 never opens a profile, and with no
                    // selection the key passes on unhandled. The check reads Manipulate_GL_Items
                    // while the fields below come from listView_GL.Items at the same index, so
                    // both lists are expected to share one order.
                    if (this.listView_GL.SelectedIndex > 0)
                    {
                        if (this.Manipulate_GL_Items[this.listView_GL.SelectedIndex].IdentificationCode == "game library" || this.Manipulate_GL_Items[this.listView_GL.SelectedIndex].IdentificationCode == "add game")
                        {
                            e.Handled = true;
                            return;
                        }
                        // The profile always opens on its game-info tab: bFormPage is reset and
                        // the game-info radio button is checked before the carousel is hidden.
                        this.bFormPage = 0;
                        this.radiobtn_gameinfo.IsChecked = new bool?(true);
                        this.uc_gameprofile.Visibility = Visibility.Visible;
                        this.gl_main.Visibility = Visibility.Hidden;
                        this.GL_main_Do_When_VisibleChanged(isVisible: false);
                        DataCenter.bUC_gameprofileactive = true;
                        int num2 = 0;
                        foreach (Item item in this.listView_GL.Items)
                        {
                            if (num2 == this.listView_GL.SelectedIndex)
                            {
                                // The title is the item's Id in upper case; a null or empty
                                // WorkPath shows "N/A" as the location.
                                this.uc_gp_game_name.Text = item.Id.ToUpper();
                                if (string.IsNullOrEmpty(item.WorkPath))
                                {
                                    this.uc_gp_gameinfo_btn_location.Content = "N/A";
                                }
                                else
                                {
                                    this.uc_gp_gameinfo_btn_location.Content = item.WorkPath;
                                }
                                this.uc_gp_gameinfo_date.Text = item.CreateDate;
                                // When GameCover is false the default art is shown: the image when
                                // ImageType is "1", otherwise an icon over the item's LGBrush
                                // background. When true, the custom ImageSource is shown and its
                                // file name goes into the text box.
                                if (!item.GameCover)
                                {
                                    if (item.ImageType == "1")
                                    {
                                        this.uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                                        this.uc_gp_gi_gameCover_img.Source = item.ImageSource;
                                    }
                                    else
                                    {
                                        this.uc_gp_gi_gameCover_img.Visibility = Visibility.Hidden;
                                        this.uc_gp_gi_gameCover_icon_img.Source = item.Default_ImageSource;
                                        this.uc_gp_gi_gameCover_icon_img_bg.Background = item.LGBrush;
                                    }
                                    this.uc_gp_gi_gamecover_default_radiobtn.IsChecked = new bool?(true);
                                }
                                else
                                {
                                    this.uc_gp_gi_gameCover_img.Visibility = Visibility.Visible;
                                    this.uc_gp_gi_gameCover_img.Source = item.ImageSource;
                                    try
                                    {
                                        // The file name is taken from the source's string form; if
                                        // that throws, for instance on a null Source, the box is
                                        // emptied and the message goes to the console.
                                        string text10 = Path.GetFileName(this.uc_gp_gi_gameCover_img.Source.ToString());
                                        this.uc_gp_gi_gamecover_custom_txt.Text = text10;
                                    }
                                    catch (Exception ex5)
                                    {
                                        this.uc_gp_gi_gamecover_custom_txt.Text = "";
                                        Console.WriteLine(ex5.Message);
                                    }
                                    this.uc_gp_gi_gamecover_custom_radiobtn.IsChecked = new bool?(true);
                                }
                                // The background follows the same pattern, using
                                // BackgroundSetting, Default_BgImageSource and BgImageSource. Both
                                // of its paths end the loop with break.
                                if (!item.BackgroundSetting)
                                {
                                    if (item.ImageType == "1")
                                    {
                                        this.uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                        this.uc_gp_gi_backingSetting_img.Source = item.Default_BgImageSource;
                                    }
                                    else
                                    {
                                        this.uc_gp_gi_backingSetting_img.Visibility = Visibility.Hidden;
                                        this.uc_gp_gi_backingSetting_icon_img.Source = item.Default_ImageSource;
                                        this.uc_gp_gi_backingSetting_icon_img_bg.Background = item.LGBrush;
                                    }
                                    this.uc_gp_gi_bgsetting_default_radiobtn.IsChecked = new bool?(true);
                                    break;
                                }
                                this.uc_gp_gi_backingSetting_img.Visibility = Visibility.Visible;
                                this.uc_gp_gi_backingSetting_img.Source = item.BgImageSource;
                                try
                                {
                                    string text11 = Path.GetFileName(this.uc_gp_gi_backingSetting_img.Source.ToString());
                                    this.uc_gp_gi_bgsetting_custom_txt.Text = text11;
                                }
                                catch (Exception ex6)
                                {
                                    this.uc_gp_gi_bgsetting_custom_txt.Text = "";
                                    Console.WriteLine(ex6.Message);
                                }
                                this.uc_gp_gi_bgsetting_custom_radiobtn.IsChecked = new bool?(true);
                                break;
                            }
                            num2++;
                        }
                        return;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            else if (e.Key != Key.Tab)
            {
                // Keys other than Tab are swallowed here; Tab reaches this point unhandled so
                // normal focus traversal can still run.
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Builds and starts sb_lv, which slides every carousel item one slot, or declines and
        /// clears the busy flags. Right targets the next item, Left the previous one. Each decline
        /// resets bActioning_Move, bActioning_FadeInOut and both grid-click flags and reattaches
        /// the left and right mouse handlers. It does this with -= then +=, so each handler ends up
        /// attached exactly once.
        /// </summary>
        private void AnimationMoveByKeyTwoGeneration(Key direct)
        {
            // While a focus-change animation is marked as running, no slide starts.
            if (this.bAnimationGLFocusChanging)
            {
                this.bActioning_FadeInOut = false;
                this.bRightGridClick = false;
                this.lV_GL_Right.PreviewMouseLeftButtonDown -= this.LV_GL_Right_PreviewMouseLeftButtonDown;
                this.lV_GL_Right.PreviewMouseLeftButtonDown += this.LV_GL_Right_PreviewMouseLeftButtonDown;
                this.bLeftGridClick = false;
                this.lV_GL_Left.PreviewMouseLeftButtonDown -= this.LV_GL_Left_PreviewMouseLeftButtonDown;
                this.lV_GL_Left.PreviewMouseLeftButtonDown += this.LV_GL_Left_PreviewMouseLeftButtonDown;
                this.bActioning_Move = false;
                return;
            }
            if (direct == Key.Left)
            {
                // With fewer than five items the carousel stops at its ends, so Left at index 0
                // and Right at the last index are refused. Example: four items with index 3
                // selected, Right gives 3 >= 3 and is refused.
                if (this.Manipulate_GL_Items.Count < 5 && this.listView_GL.SelectedIndex == 0)
                {
                    this.bActioning_Move = false;
                    this.bActioning_FadeInOut = false;
                    this.bRightGridClick = false;
                    this.lV_GL_Right.PreviewMouseLeftButtonDown -= this.LV_GL_Right_PreviewMouseLeftButtonDown;
                    this.lV_GL_Right.PreviewMouseLeftButtonDown += this.LV_GL_Right_PreviewMouseLeftButtonDown;
                    this.bLeftGridClick = false;
                    this.lV_GL_Left.PreviewMouseLeftButtonDown -= this.LV_GL_Left_PreviewMouseLeftButtonDown;
                    this.lV_GL_Left.PreviewMouseLeftButtonDown += this.LV_GL_Left_PreviewMouseLeftButtonDown;
                    return;
                }
            }
            else if (direct == Key.Right)
            {
                if (this.Manipulate_GL_Items.Count < 5 && this.listView_GL.SelectedIndex >= this.listView_GL.Items.Count - 1)
                {
                    this.bActioning_Move = false;
                    this.bActioning_FadeInOut = false;
                    this.bRightGridClick = false;
                    this.lV_GL_Right.PreviewMouseLeftButtonDown -= this.LV_GL_Right_PreviewMouseLeftButtonDown;
                    this.lV_GL_Right.PreviewMouseLeftButtonDown += this.LV_GL_Right_PreviewMouseLeftButtonDown;
                    this.bLeftGridClick = false;
                    this.lV_GL_Left.PreviewMouseLeftButtonDown -= this.LV_GL_Left_PreviewMouseLeftButtonDown;
                    this.lV_GL_Left.PreviewMouseLeftButtonDown += this.LV_GL_Left_PreviewMouseLeftButtonDown;
                    return;
                }
            }
            // Any previous slide is stopped, and a focus-change storyboard is stopped with its
            // flag cleared, before a new sb_lv replaces the old one.
            if (this.sb_lv != null)
            {
                this.sb_lv.Stop();
            }
            if (this.sb_lv_focus_changing != null)
            {
                this.sb_lv_focus_changing.Stop();
                this.bAnimationGLFocusChanging = false;
            }
            this.sb_lv = new Storyboard();
            // One margin animation per carousel item, indexed by position in the loop below, so
            // the item list is expected to hold no more than seven entries.
            ThicknessAnimation[] array = new ThicknessAnimation[]
            {
                new ThicknessAnimation(),
                new ThicknessAnimation(),
                new ThicknessAnimation(),
                new ThicknessAnimation(),
                new ThicknessAnimation(),
                new ThicknessAnimation(),
                new ThicknessAnimation()
            };
            IEnumerable<ListViewItem> list = ViewClass.GetListViewItemsFromList(this.listView_GL);
            // num becomes the index that will be selected after the slide. Example: SelectedIndex
            // 2 and Right give 3.
            int num = this.listView_GL.SelectedIndex;
            if (direct == Key.Right)
            {
                num++;
            }
            else if (direct == Key.Left)
            {
                num--;
            }
            // Out-of-range targets are refused with the same reset as the other declines. Example:
            // index 0 and Left give -1; with five or more items the check above lets this through,
            // so this is where the start of the list stops it.
            if (num < 0 || num >= list.Count<ListViewItem>())
            {
                this.bActioning_FadeInOut = false;
                this.bRightGridClick = false;
                this.lV_GL_Right.PreviewMouseLeftButtonDown -= this.LV_GL_Right_PreviewMouseLeftButtonDown;
                this.lV_GL_Right.PreviewMouseLeftButtonDown += this.LV_GL_Right_PreviewMouseLeftButtonDown;
                this.bLeftGridClick = false;
                this.lV_GL_Left.PreviewMouseLeftButtonDown -= this.LV_GL_Left_PreviewMouseLeftButtonDown;
                this.lV_GL_Left.PreviewMouseLeftButtonDown += this.LV_GL_Left_PreviewMouseLeftButtonDown;
                this.bActioning_Move = false;
                return;
            }
            // The second-part panel fades out when the target is one of the two built-in tiles and
            // fades in for a game, inside the same storyboard as the slide.
            ObservableCollection<Item> list2 = this.Manipulate_GL_Items;
            string identificationCode = list2[num].IdentificationCode;
            if (identificationCode == "game library" || identificationCode == "add game")
            {
                this.AddOpacityAnimation(this.sb_lv, this.grid_gl_listView_bigF2_second_part_for_manipulate, 0.0);
            }
            else
            {
                this.AddOpacityAnimation(this.sb_lv, this.grid_gl_listView_bigF2_second_part_for_manipulate, 1.0);
            }
            int num2 = 0;
            using (IEnumerator<ListViewItem> enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ListViewItem lvit = enumerator.Current;
                    // Each animation begins at time zero so all items move together, and it
                    // targets the item's Margin. Only the left side comes from the slot tables;
                    // the other three sides animate to 0.
                    array[num2].BeginTime = new TimeSpan?(new TimeSpan(0L));
                    array[num2].SetValue(Storyboard.TargetProperty, lvit);
                    Storyboard.SetTargetProperty(array[num2], new PropertyPath(FrameworkElement.MarginProperty));
                    if (direct == Key.Right)
                    {
                        try
                        {
                            // With five or more items, Right sends the item at position i to
                            // array_gl_item_location_right[i]. With fewer, the item's current left
                            // margin is matched by exact double equality in the same table, and
                            // the item moves to the slot before it. A margin at slot 0 or absent
                            // from the table makes the index negative; the exception is swallowed
                            // and that item's animation keeps no To value.
                            if (this.Manipulate_GL_Items.Count >= 5)
                            {
                                if (num2 == 0)
                                {
                                    array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_right[0], 0.0, 0.0, 0.0));
                                }
                                else
                                {
                                    array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_right[num2], 0.0, 0.0, 0.0));
                                }
                            }
                            else
                            {
                                int index = this.array_gl_item_location_right.ToList<double>().FindIndex((double r) => r == lvit.Margin.Left);
                                array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_right[index - 1], 0.0, 0.0, 0.0));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // Left uses array_gl_item_location_left. With five or more items,
                            // position i goes to slot i+1, except position 6, which goes to slot
                            // 6. With fewer, the item moves to the slot after its current one. A
                            // margin absent from the table gives index -1 and so slot 0, and a
                            // margin at the last slot throws, which is swallowed.
                            if (this.Manipulate_GL_Items.Count >= 5)
                            {
                                if (num2 == 6)
                                {
                                    array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_left[6], 0.0, 0.0, 0.0));
                                }
                                else
                                {
                                    array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_left[num2 + 1], 0.0, 0.0, 0.0));
                                }
                            }
                            else
                            {
                                int index2 = this.array_gl_item_location_left.ToList<double>().FindIndex((double r) => r == lvit.Margin.Left);
                                array[num2].To = new Thickness?(new Thickness(this.array_gl_item_location_left[index2 + 1], 0.0, 0.0, 0.0));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Every item uses the same duration, animation_moving_timer seconds, with a
                    // requested 60 frames per second and sine easing in and out.
                    array[num2].Duration = new Duration(TimeSpan.FromSeconds(this.animation_moving_timer));
                    Timeline.SetDesiredFrameRate(array[num2], new int?(60));
                    array[num2].EasingFunction = new SineEase
                    {
                        EasingMode = EasingMode.EaseInOut
                    };
                    this.sb_lv.Children.Add(array[num2]);
                    // The flag is true only for the item at the target index num.
                    // AnimationZoomItem adds its animations to the same sb_lv.
                    bool flag = num2 == num;
                    this.AnimationZoomItem(this.sb_lv, lvit, list2[num2], flag);
                    num2++;
                }
            }
            // The direction is kept in global_key; this method does not read it back.
            this.global_key = direct;
            // The title switches to the neighbour's Id before the slide begins. Reading
            // SelectedIndex ± 1 matches num because the selection has not changed yet.
            if (direct == Key.Right)
            {
                this.gl_listview_big_game_txtF2_second_part.Text = this.Manipulate_GL_Items[this.listView_GL.SelectedIndex + 1].Id.ToUpper();
            }
            else
            {
                this.gl_listview_big_game_txtF2_second_part.Text = this.Manipulate_GL_Items[this.listView_GL.SelectedIndex - 1].Id.ToUpper();
            }
            // sb_lv is a new storyboard, so -= then += leaves exactly one Completed handler.
            // Nothing in this method clears the busy flags once the slide has started.
            this.sb_lv.Completed -= this.Sb_lv_Completed;
            this.sb_lv.Completed += this.Sb_lv_Completed;
            Timeline.SetDesiredFrameRate(this.sb_lv, new int?(60));
            this.sb_lv.Begin();
        }
    }
}
