/*
 * Drives the main window's sliding menu highlight frame, two keyboard-driven warning dialogs and
 * the check-and-update flow for the Game Bar app and its widget package. When a menu button takes
 * keyboard focus, a frame image slides to that button's slot; the slot spacing comes from a margin
 * resource that the version check selects. Version lookups try a cached registry string first,
 * fall back to querying installed packages, and forward any version they find to the server
 * process through mNPC_MainSrv. The widget install runs on a worker thread: it asks the server to
 * install, polls until the version is current or a timeout passes, then queues the matching UI
 * state on the dispatcher. Shared flags, positions and the margin are read and written under
 * MainWindow.syncLockObj.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TabControl = System.Windows.Controls.TabControl;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.ComponentModel;
using NamedPipeRpc;
using System.Linq;
using Windows.Management.Deployment;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Threading;

namespace NormeLor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        #region Menu Item Frame
        /// <summary>
        /// Runs before a menu button receives keyboard focus. The sender must be a MainMenuButton,
        /// or the cast throws. The handler works out the focused button's slot and animates the
        /// frame there from the previous target.
        /// </summary>
        private void MainMenuItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var senderBtn = (MainMenuButton)sender;
            Console.WriteLine($"MainMenuItem_PreviewGotKeyboardFocus from {senderBtn.Content} , sender.IsKeyboardFocusWithin= {senderBtn.IsKeyboardFocusWithin}");

            if (Keyboard.FocusedElement is UIElement FocusedElement)
                System.Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + FocusedElement.ToString());

            // IndexOf returns -1 for a button that is not in mMenuButtonList, which would give a
            // negative end position. The list is rebuilt when the OSD editor button is hidden, so
            // that indexes match the visible slots.
            int focusedMenuIndex = mMenuButtonList.IndexOf(sender as MainMenuButton);

            // Raised before the move so that anything bound to WidthOfSelectedMainMenuButton
            // updates alongside the frame.
            OnPropertyChanged(nameof(WidthOfSelectedMainMenuButton));
            // Each slot is the frame width plus the size of the selected margin's left side. For
            // example, index 2 with a frame 100 wide and a left margin of -10 gives 2 × 110 = 220.
            // The old end becomes the new start, so quick focus changes chain from target to
            // target rather than from where the frame is drawn mid-animation.
            lock (MainWindow.syncLockObj)
            {
                //标识切换
                mStartPos_animation = mEndPos_animation;//位移的起点
                mEndPos_animation = focusedMenuIndex * (imgFrame.Width + Math.Abs(mMainMenuItem_GotFocus_Margin.Left));
            }
            // Called outside the lock with the values just computed, so the animation does not
            // hold syncLockObj while it starts.
            StartAnimation(mStartPos_animation, mEndPos_animation);

            lock (MainWindow.syncLockObj)
            {
                // The focused index is recorded only after the animation has been started.
                mIndexOfFocusedMainMenuItem = focusedMenuIndex;
            }
        }

        /// <summary>
        /// Reuses a single DoubleAnimation on the frame's TranslateTransform X. BeginAnimation
        /// replaces any animation already running on that property, so a new focus change
        /// interrupts the old slide and starts a fresh 200 ms one.
        /// </summary>
        private void StartAnimation(double startPos, double endPos)
        {
            if (null == mMenuItemBkgFrameAnimation)
            {
                mMenuItemBkgFrameAnimation = new DoubleAnimation();
            }
            mMenuItemBkgFrameAnimation.From = startPos;
            mMenuItemBkgFrameAnimation.To = endPos;
            mMenuItemBkgFrameAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            imgFrameTranslateTransform.BeginAnimation(TranslateTransform.XProperty, mMenuItemBkgFrameAnimation);
        }
        #endregion Menu Item Frame

        #region Security Error Warning Message of updating to PELRAVEL Center M
        private void Grid_NeedAdmin_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// While the admin warning grid is visible, any change of focus within it sends focus back
        /// to its OK button. The Focus call is queued at Input priority, so it runs after the
        /// current focus change completes rather than inside it.
        /// </summary>
        private void Grid_NeedAdmin_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Grid_NeedAdmin.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        btn_NeedAdmin_warningMsg_Ok.Focus();
                    }),
                    System.Windows.Threading.DispatcherPriority.Input
                    );
            }
        }

        /// <summary>
        /// Enter or Space acts as a click. Every key is marked handled, so while this button has
        /// focus, no key moves focus away or reaches the rest of the window.
        /// </summary>
        private void Btn_NeedAdmin_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.key?redirectedfrom=MSDN&view=net-5.0#remarks
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                // The click handler ignores both arguments, so passing null is enough here.
                Btn_NeedAdmin_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void Btn_NeedAdmin_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Hiding the grid and handing focus back to the game library are queued together, so
            // the dialog is gone before focus moves.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Grid_NeedAdmin.Visibility = Visibility.Hidden;
                    MoveFocusToGameLibrary("btn_NeedAdmin_warningMsg_Ok_Click");
                }),
                System.Windows.Threading.DispatcherPriority.Input
                );
        }
        #endregion Security Error Warning Message of updating to PELRAVEL Center M

        #region Update Warning Message
        private void Grid_NeedUpdate_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_NeedUpdate_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every change of focus within the update grid, with no visibility check. Each
            // time, it queues focus back to the OK button.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    btn_NeedUpdate_warningMsg_Ok.Focus();
                }),
                System.Windows.Threading.DispatcherPriority.Input
                );
        }

        /// <summary>
        /// Enter or Space clicks OK, and Right or Tab moves focus to the Exit button. All other
        /// keys are swallowed, so keyboard focus can only alternate between the dialog's two
        /// buttons.
        /// </summary>
        private void Btn_NeedUpdate_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.key?redirectedfrom=MSDN&view=net-5.0#remarks
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_NeedUpdate_warningMsg_Ok_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        btn_NeedUpdate_warningMsg_Exit.Focus();
                    }),
                    System.Windows.Threading.DispatcherPriority.Input
                    );
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void Btn_NeedUpdate_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Sends the upgrade request to the server. If the send fails, the exception is dropped
            // so the application still closes below.
            try
            {
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes("MainWindow;Start_Upgrade"));
            }
            catch (Exception)
            {
            }

            try
            {
                // Shutdown starts WPF's orderly close. Environment.Exit(0) then ends the process
                // with code 0. Each call has its own try, so a failure in the first still reaches
                // the second.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Log("Exception when shuts down this application. " + ex.Message);
            }
            try
            {
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log("Exception when exit this application. " + ex.Message);
            }
        }

        private void Btn_NeedUpdate_warningMsg_Exit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.key?redirectedfrom=MSDN&view=net-5.0#remarks
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_NeedUpdate_warningMsg_Exit_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        btn_NeedUpdate_warningMsg_Ok.Focus();
                    }),
                    System.Windows.Threading.DispatcherPriority.Input
                    );
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void Btn_NeedUpdate_warningMsg_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Exit declines the update and keeps the application running: the dialog is hidden and
            // focus goes back to the game library.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Grid_NeedUpdate.Visibility = Visibility.Hidden;
                    MoveFocusToGameLibrary("btn_NeedUpdate_warningMsg_Exit_Click");
                }),
                System.Windows.Threading.DispatcherPriority.Input
                );
        }
        #endregion Update Warning Message

        #region Update GameBar
        /// <summary>
        /// Returns the installed Game Bar app version. With regFirst, a cached registry string is
        /// returned only if it parses and meets the GameBarAppVer minimum. Otherwise, or on a parse
        /// error, the installed packages are queried. When no package matches, a default
        /// PackageVersion with all parts zero comes back, which fails the up-to-date test.
        /// mIsGettingGameBarAppVersion stays true while this runs, so CheckGameBarVersion skips
        /// overlapping checks.
        /// </summary>
        private Windows.ApplicationModel.PackageVersion GetInstalledGameBarAppVersion(bool regFirst)
        {
            lock (MainWindow.syncLockObj)
            {
                mIsGettingGameBarAppVersion = true;
            }
            //-------------------------
            //Data exists in HKEY_LOCAL_MACHINE\Software\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameBarVer, like 3.216.7000.0
            if (regFirst == true)
            {
                try
                {
                    var obj = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", REG_GameBarVer, "");
                    string regVer = obj as string;
                    if (!string.IsNullOrEmpty(regVer) && !regVer.StartsWith("0."))
                    {
                        // System.Version throws on malformed text. The catch below logs it and the
                        // package query runs instead.
                        System.Version ver3Sets = new System.Version(regVer);
                        if (ver3Sets.Major >= GameBarAppVer_Major)
                        {
                            if (ver3Sets.Major > GameBarAppVer_Major || ver3Sets.Minor > GameBarAppVer_Minor || (ver3Sets.Minor == GameBarAppVer_Minor && ver3Sets.Build >= GameBarAppVer_Build))
                            {
                                // Only Major, Minor and Build are copied, so Revision is 0 in a
                                // version taken from the registry.
                                Windows.ApplicationModel.PackageVersion packageVersion = new Windows.ApplicationModel.PackageVersion()
                                {
                                    Major = (ushort)ver3Sets.Major,
                                    Minor = (ushort)ver3Sets.Minor,
                                    Build = (ushort)ver3Sets.Build,
                                };
                                // The busy flag is cleared on every return path, and this early
                                // return is one of them.
                                lock (MainWindow.syncLockObj)
                                {
                                    mIsGettingGameBarAppVersion = false;
                                }
                                return packageVersion;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on converting GameBarVer from string in Reg. " + ex.Message);
                }
            }

            //-------------------------
            PackageManager pkgManager = new PackageManager();
            var results = pkgManager.FindPackagesForUser("");
            // Takes the first package whose Id.Name equals PackageName_GameBar exactly; any later
            // duplicates are ignored.
            var targetted = results.FirstOrDefault(p => p.Id.Name == PackageName_GameBar);//"Microsoft.XboxGamingOverlay"

            if (targetted == null)
            {
                Log("GameBar App not found.");
                lock (MainWindow.syncLockObj)
                {
                    mIsGettingGameBarAppVersion = false;
                }
                return new Windows.ApplicationModel.PackageVersion();
            }
            Windows.ApplicationModel.PackageVersion ver = targetted.Id.Version;
            string verStr = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
            Log("GameBar App version is " + verStr);
            //-------------------------
            //Write the version info to Registry:
            //  For 3.x, the Registry item is "HKEY_LOCAL_MACHINE\Software\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameBarVer", like Value= 3.113.7000.0 , Type= REG_SZ
            if (!"0.0.0.0".Equals(verStr))
            {
                // The registry write is not made here. A semicolon-separated request naming the
                // key path, the value name, the type "string" and the four-part version is sent to
                // the server. An all-zero version is never forwarded.
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes($"MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;{REG_GameBarVer};string;" + verStr));
                Log("Write GameBarVer=" + verStr + " into Registry");
            }
            lock (MainWindow.syncLockObj)
            {
                mIsGettingGameBarAppVersion = false;
            }
            return ver;
        }

        /// <summary>
        /// Does the same lookup for the widget package, with two differences: the registry shortcut
        /// uses a fixed minimum of 1.0.15, and the package is found by IgnoreCaseContains on its
        /// name. The result feeds IsGameBarWidgetVersionUpToDate, and the busy flag is handled the
        /// same way as for the app.
        /// </summary>
        private Windows.ApplicationModel.PackageVersion GetInstalledGameBarWidgetVersion()
        {
            lock (MainWindow.syncLockObj)
            {
                mIsGettingGameBarWidgetVersion = true;
            }
            //-------------------------
            //Data exists in HKEY_LOCAL_MACHINE\Software\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameBarWidgetVer, like 3.216.0.15
            try
            {
                var obj = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", REG_GameBarWidgetVer, "");
                string regVer = obj as string;
                if (!string.IsNullOrEmpty(regVer) && !regVer.StartsWith("0."))
                {
                    System.Version ver3Sets = new System.Version(regVer);
                    //GameBar worked on 1.0.2 seems not stable, worked 1.0.15 stable
                    if (ver3Sets >= new System.Version(1, 0, 15))
                    {
                        Windows.ApplicationModel.PackageVersion packageVersion = new Windows.ApplicationModel.PackageVersion()
                        {
                            Major = (ushort)ver3Sets.Major,
                            Minor = (ushort)ver3Sets.Minor,
                            Build = (ushort)ver3Sets.Build,
                        };
                        lock (MainWindow.syncLockObj)
                        {
                            mIsGettingGameBarWidgetVersion = false;
                        }
                        return packageVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Exception on converting GameBarVer from string in Reg. " + ex.Message);
            }
            //-------------------------
            PackageManager pkgManager = new PackageManager();
            var results = pkgManager.FindPackagesForUser("");
            // The first package whose name contains the text is used, so if several match, list
            // order decides.
            var targetted = results.FirstOrDefault(p => p.Id.Name.IgnoreCaseContains("PELRAVELQuickSettings"));

            if (targetted == null)
            {
                Log("GameBar Widget PELRAVELQuickSettings not found.");
                lock (MainWindow.syncLockObj)
                {
                    mIsGettingGameBarWidgetVersion = false;
                }
                return new Windows.ApplicationModel.PackageVersion();
            }
            Windows.ApplicationModel.PackageVersion ver = targetted.Id.Version;
            string verStr = $"{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}";
            Log("GameBar Widget PELRAVELQuickSettings version is " + verStr);
            //-------------------------
            //Write the version info to Registry:
            //  the Registry item is "HKEY_LOCAL_MACHINE\Software\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameBarWidgetVer", like Value= 3.113.7000.0 , Type= REG_SZ
            if (!"0.0.0.0".Equals(verStr))
            {
                // Forwards the found widget version to the server for storage, in the same message
                // layout as the app version.
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes($"MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;{REG_GameBarWidgetVer};string;" + verStr));
                Log("Write GameBarWidgetVer=" + verStr + " into Registry");
            }
            lock (MainWindow.syncLockObj)
            {
                mIsGettingGameBarWidgetVersion = false;
            }
            return ver;
        }

        private bool IsGameBarAppVersionUpToDate()
        {
            // Passes regFirst as true, so a cached registry value that already meets the minimum
            // avoids the package query.
            Windows.ApplicationModel.PackageVersion ver = GetInstalledGameBarAppVersion(true);
            // Same rule as the registry shortcut in GetInstalledGameBarAppVersion: major above 7,
            // or major 7 with minor above GameBarAppVer_Minor, or equal minor with build at least
            // GameBarAppVer_Build. Keep both copies in step or the cached value and the live value
            // will disagree.
            return (ver.Major > GameBarAppVer_Major) || (ver.Major == GameBarAppVer_Major && (ver.Minor > GameBarAppVer_Minor || (ver.Minor == GameBarAppVer_Minor && ver.Build >= GameBarAppVer_Build)));
        }

        /// <summary>
        /// Widget versions below 1.0.1, including the all-zero result for a missing package, return
        /// false. Versions of 1.0.15 or above return true. For versions in between, the result
        /// depends on the SDK installer check.
        /// </summary>
        private bool IsGameBarWidgetVersionUpToDate()
        {
            Windows.ApplicationModel.PackageVersion ver = GetInstalledGameBarWidgetVersion();
            // Only Major, Minor and Build are compared. Example: 1.0.8 gives true for the 1.0.1
            // test and false for the 1.0.15 test, so it enters the SDK branch below.
            bool ver_is_ge_1_0_1 = new System.Version(ver.Major, ver.Minor, ver.Build) >= new System.Version(1, 0, 1);
            bool ver_is_ge_1_0_15 = new System.Version(ver.Major, ver.Minor, ver.Build) >= new System.Version(1, 0, 15);
            if (ver_is_ge_1_0_1 && !ver_is_ge_1_0_15) //Version of PELRAVELQuickSettings >= 1.0.1 but < 1.0.15
            {
                try
                {
                    // Looks in a Packages folder beside the directory that holds the running
                    // assembly. An assembly in X\bin gives X\Packages.
                    string packagePath = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "Packages");
                    string searchPattern = "PELRAVEL Center M SDK.exe";
                    string[] arr = Directory.GetFiles(packagePath, searchPattern);
                    if (arr != null && arr.Length != 0)
                    {
                        // Only the first matching file is read. When API.IsSdkNeedUpdate returns
                        // true for its FileVersion, the widget counts as current. If no file is
                        // found, the result stays false.
                        string SDK_version = FileVersionInfo.GetVersionInfo(arr[0]).FileVersion;
                        if (API.IsSdkNeedUpdate(SDK_version))
                        {
                            ver_is_ge_1_0_15 = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while locating or reading the installer also makes the widget
                    // count as current.
                    Log("Exception on getting SDK package name. " + ex.Message);
                    ver_is_ge_1_0_15 = true;
                }
            }
            return ver_is_ge_1_0_15;
        }

        /// <summary>
        /// Sets mIsSupportedNewUI and picks the margin used for slot spacing. If either version
        /// lookup is in progress, it returns and leaves the previous values in place. Because
        /// &amp;&amp; short-circuits, the widget lookup is skipped when the app check fails.
        /// </summary>
        private void CheckGameBarVersion()
        {
            if (mIsGettingGameBarAppVersion || mIsGettingGameBarWidgetVersion)
            {
                return;
            }

            if (IsGameBarAppVersionUpToDate() && IsGameBarWidgetVersionUpToDate())
            {
                lock (MainWindow.syncLockObj)
                {
                    // The flag and the margin are set under one lock, so the focus handler never
                    // pairs a new margin with an old mode. The named resource must exist, because
                    // unboxing a null from TryFindResource to Thickness throws.
                    mIsSupportedNewUI = true;
                    mMainMenuItem_GotFocus_Margin = (Thickness)TryFindResource("MainMenuItem_WithoutOsdEditor_GotFocus_Margin");
                }
                // Called after the lock is released.
                HideOsdEditorButton("CheckGameBarVersion");
            }
            else
            {
                lock (MainWindow.syncLockObj)
                {
                    mIsSupportedNewUI = false;
                    mMainMenuItem_GotFocus_Margin = (Thickness)TryFindResource("MainMenuItem_GotFocus_Margin");
                }
            }
            return;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread, it queues itself with the same
        /// argument and returns. For each of the three known statuses, exactly one image ends up
        /// visible; any other value changes nothing.
        /// </summary>
        private void SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar imageStatus)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                    new Action<ImageStatusOfUpdateGameBar>(SetImageStatus_UpdateGameBar),
                    System.Windows.Threading.DispatcherPriority.Input,
                    imageStatus
                    );
                return;
            }

            switch (imageStatus)
            {
                case ImageStatusOfUpdateGameBar.Loading:
                    {
                        Img_loading_UpdateGameBar.Visibility = Visibility.Visible;
                        Img_Pop_Done_UpdateGameBar.Visibility = Visibility.Hidden;
                        Img_Pop_Error_UpdateGameBar.Visibility = Visibility.Hidden;
                        break;
                    }
                case ImageStatusOfUpdateGameBar.Done:
                    {
                        Img_loading_UpdateGameBar.Visibility = Visibility.Hidden;
                        Img_Pop_Done_UpdateGameBar.Visibility = Visibility.Visible;
                        Img_Pop_Error_UpdateGameBar.Visibility = Visibility.Hidden;
                        break;
                    }
                case ImageStatusOfUpdateGameBar.Error:
                    {
                        Img_loading_UpdateGameBar.Visibility = Visibility.Hidden;
                        Img_Pop_Done_UpdateGameBar.Visibility = Visibility.Hidden;
                        Img_Pop_Error_UpdateGameBar.Visibility = Visibility.Visible;
                        break;
                    }
            }
        }

        /// <summary>
        /// Same marshalling and visibility rule as the Game Bar images, applied to the widget's
        /// three images.
        /// </summary>
        private void SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar imageStatus)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                    new Action<ImageStatusOfUpdateGameBar>(SetImageStatus_UpdateGameBarWidget),
                    System.Windows.Threading.DispatcherPriority.Input,
                    imageStatus
                    );
                return;
            }

            switch (imageStatus)
            {
                case ImageStatusOfUpdateGameBar.Loading:
                    {
                        Img_loading_UpdateGameBarWidget.Visibility = Visibility.Visible;
                        Img_Pop_Done_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        Img_Pop_Error_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        break;
                    }
                case ImageStatusOfUpdateGameBar.Done:
                    {
                        Img_loading_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        Img_Pop_Done_UpdateGameBarWidget.Visibility = Visibility.Visible;
                        Img_Pop_Error_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        break;
                    }
                case ImageStatusOfUpdateGameBar.Error:
                    {
                        Img_loading_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        Img_Pop_Done_UpdateGameBarWidget.Visibility = Visibility.Hidden;
                        Img_Pop_Error_UpdateGameBarWidget.Visibility = Visibility.Visible;
                        break;
                    }
            }
        }

        /// <summary>
        /// When the app is already current, completion runs directly. Otherwise the update thread
        /// starts. The isUpdatingGameBarApp check stops a second start, or an early completion,
        /// while an update is running.
        /// </summary>
        private void StartUpdateGameBar()
        {
            if (IsGameBarAppVersionUpToDate())
            {
                if (!isUpdatingGameBarApp)
                {
                    Log("call UpdateGameBarAppCompleted() since GameBar App is up-to-date.");
                    UpdateGameBarAppCompleted();
                }
            }else
            {
                if (!isUpdatingGameBarApp)
                {
                    StartUpdateGameBarAppThread();
                }
            }
        }

        private void StartUpdateGameBarAppThread()
        {
            try
            {
                // The thread object is created once and kept in a field for later calls.
                if (Thread_updatingGameBarApp == null)
                {
                    Thread_updatingGameBarApp = new Thread(new ThreadStart(UpdateGameBarApp));
                }
                // Traced by thread state. A new thread is Unstarted, so the else branch starts it.
                // A running thread is alive and is left alone. A finished thread reaches Start
                // here, which throws ThreadStateException, and the catch then replaces it with a
                // fresh thread.
                if (Thread_updatingGameBarApp.IsAlive == false && Thread_updatingGameBarApp.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    Thread_updatingGameBarApp.Start();
                }
                else if (Thread_updatingGameBarApp.ThreadState == System.Threading.ThreadState.Unstarted)
                {
                    Thread_updatingGameBarApp.Start();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on StartUpdateGameBarAppThread: " + ex.Message);
                // A thread cannot be restarted, so after any failure a new thread is built and
                // started in place of the old one.
                Thread_updatingGameBarApp = new Thread(new ThreadStart(UpdateGameBarApp));
                Thread_updatingGameBarApp.Start();
            }
        }

        private void StartUpdateGameBarWidgetThread()
        {
            try
            {
                // Follows the same create, start and replace-on-failure pattern as the app thread,
                // with InstallGameBarWidgetFromServerSide as the body.
                if (Thread_updatingGameBarWidget == null)
                {
                    Thread_updatingGameBarWidget = new Thread(new ThreadStart(InstallGameBarWidgetFromServerSide));
                }
                if (Thread_updatingGameBarWidget.IsAlive == false && Thread_updatingGameBarWidget.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    Thread_updatingGameBarWidget.Start();
                }
                else if (Thread_updatingGameBarWidget.ThreadState == System.Threading.ThreadState.Unstarted)
                {
                    Thread_updatingGameBarWidget.Start();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on StartUpdateGameBarWidgetThread: " + ex.Message);
                Thread_updatingGameBarWidget = new Thread(new ThreadStart(InstallGameBarWidgetFromServerSide));
                Thread_updatingGameBarWidget.Start();
            }
        }

        private void Grid_UpdateGameBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to Visible starts the update. Hiding the grid does nothing.
            if (Grid_UpdateGameBar.Visibility == Visibility.Visible)
            {
                StartUpdateGameBar();
            }
        }

        /// <summary>
        /// Runs on a worker thread. It asks the server to install the widget, waits for the version
        /// to become current, then updates the UI through the dispatcher. The final UI depends only
        /// on mIsSupportedNewUI as set by CheckGameBarVersion, not on the server's reply.
        /// </summary>
        private void InstallGameBarWidgetFromServerSide()
        {
            //send request to Server to install PELRAVEL QuickSettings
            try
            {
                byte[] reply = mNPC_MainSrv.Send(Encoding.UTF8.GetBytes("MainWindow;InstallGameBarWidget"));
                string result = Encoding.UTF8.GetString(reply);
                Log("Result of sending command InstallGameBarWidget to Server=" + result);
                // Polling happens only if the reply is longer than one character, contains TRUE
                // and the widget is still not current. If the widget is already current, the code
                // goes straight to the version check.
                if (result.Length > 1 && result.IgnoreCaseContains("TRUE") && !IsGameBarWidgetVersionUpToDate())
                {
                    lock (MainWindow.syncLockObj)
                    {
                        isUpdatingGameBarWidget = true;
                        TimeStamp_updatingGameBarWidget = DateTime.Now;
                        isTimeout_updatingGameBarWidget = false;
                    }
                    while (true)
                    {
                        // Elapsed time is measured from the timestamp set above. Passing
                        // Timeout_updatingGameBarWidget sets the timeout flag and leaves the loop.
                        if (DateTime.Now.Subtract(TimeStamp_updatingGameBarWidget).TotalMilliseconds > Timeout_updatingGameBarWidget)// 20s
                        {
                            lock (MainWindow.syncLockObj)
                            {
                                isTimeout_updatingGameBarWidget = true;
                            }
                            break;
                        }
                        // The condition is always false, so this simply waits
                        // DEBOUNCE_TIME_WM_DEVICECHANGE milliseconds. Each pass then re-queries
                        // the widget version, which may be answered from the registry.
                        System.Threading.SpinWait.SpinUntil(() => false, DEBOUNCE_TIME_WM_DEVICECHANGE);
                        lock (MainWindow.syncLockObj)
                        {
                            isUpdatingGameBarWidget = !IsGameBarWidgetVersionUpToDate();
                        }
                        // The loop continues only while there is no timeout and the widget is
                        // still outdated; a current version ends it.
                        if (!isTimeout_updatingGameBarWidget && isUpdatingGameBarWidget)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the send or the polling is logged, and the flow still goes on to
                // the version check and UI update.
                Log("Exception on sending data to Server: " + ex.Message);
            }
            // Runs on this worker thread and sets mIsSupportedNewUI, which chooses between the two
            // branches below. If a lookup is still marked busy, the check returns early and the
            // previous value decides.
            CheckGameBarVersion();
            if (mIsSupportedNewUI)
            {
                // Success branch: both images show done, the start button is shown and focused,
                // and the error and retry controls are hidden.
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Done);
                        SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Done);
                        tblk_title_UpdateGameBar.Text = (string)TryFindResource("Str_Checking_for_Updates");
                        Sp_GetStart.Visibility = Visibility.Visible;
                        grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Hidden;
                        Sp_CancelRetry.Visibility = Visibility.Hidden;
                        
                        bool ret = btn_UpdateGameBar_GetStart.Focus();
                        Log($"---- btn_UpdateGameBar_GetStart : Focus()= {ret}");
                        
                        // If the OSD editor button is still visible, it is hidden, the remaining
                        // buttons get the narrower margin, and the list is rebuilt with five
                        // entries. This keeps focus indexes and frame slots in line with the
                        // visible buttons.
                        if (btn_OsdEditor.Visibility == Visibility.Visible)
                        {
                            Log("---- hide the OsdEditor button ----");
                            btn_OsdEditor.Visibility = Visibility.Hidden;
                            Thickness margin_WithoutOsdEditor = (Thickness)TryFindResource("MainMenuItem_WithoutOsdEditor_GotFocus_Margin");
                            btn_ControlMode.Margin = margin_WithoutOsdEditor;
                            btn_NewsAndUpdate.Margin = margin_WithoutOsdEditor;
                            btn_Connection.Margin = margin_WithoutOsdEditor;
                            btn_Settings.Margin = margin_WithoutOsdEditor;
                            mMenuButtonList = new List<MainMenuButton>() { btn_UserScenario, btn_ControlMode, btn_NewsAndUpdate, btn_Connection, btn_Settings };
                        }
                        else
                        {
                            Log("---- show the OsdEditor button ----");
                        }
                    }),
                    System.Windows.Threading.DispatcherPriority.Input
                    );
            }
            else
            {
                // Failure branch: the app image shows done and the widget image shows error. The
                // failure title and the cancel/retry buttons are shown, and Cancel gets focus.
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Done);
                        SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Error);
                        Sp_GetStart.Visibility = Visibility.Hidden;
                        grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Visible;
                        tblk_title_UpdateGameBar.Text = (string)TryFindResource("Str_Update_Failed");
                        Sp_CancelRetry.Visibility = Visibility.Visible;
                        
                        bool ret = btn_cancelUpdateGameBar.Focus();
                        Log($"---- btn_cancelUpdateGameBar : Focus()= {ret}");
                    }),
                    System.Windows.Threading.DispatcherPriority.Input
                    );
            }
        }
        #endregion Update GameBar
    }
}
