/*
 * Updates the GameBar app package through the Windows Store install API and drives the update
 * screen that reports the result. UpdateGameBarApp kills running GameBar processes and starts the
 * update by package family name. It then polls until the install manager's handlers clear
 * isUpdatingGameBarApp or a timeout fires, and its ending paths lead into
 * UpdateGameBarAppCompleted, which checks installed versions and switches the screen to success or
 * to the Cancel/Retry error state. Flags shared by the polling loop and the handlers are changed
 * under syncLockObj, and UI changes are posted to the Dispatcher at Input priority. A second group
 * checks whether two installed packages meet minimum versions and updates the prompt buttons.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Windows.ApplicationModel.Store.Preview.InstallControl;

namespace NormeLor
{
    public partial class MainWindow
    {
        private void UpdateGameBarApp()
        {
            // Terminate App service process.
            try
            {
                Process[] allProcesses = Process.GetProcessesByName("GameBar");
                if (allProcesses != null && allProcesses.Length >= 1)
                {
                    foreach (var aProcess in allProcesses)
                    {
                        // With EnableRaisingEvents off, the Exited event is not raised for a
                        // process this loop kills.
                        aProcess.EnableRaisingEvents = false;
                        aProcess.Kill();
                    }
                }
            }
            catch (Exception ex2)
            {
                // A failure here, such as a process that has already exited, is only logged, and
                // the update below still starts.
                Log("Exception in KillProcess: " + ex2.Message);
            }

            try
            {
                // Cleared so a status left from an earlier attempt is not reused; it is set again
                // only when a status event for the GameBar package family arrives.
                appInstallStatus = null;
                // A new manager is created for each attempt, and both handlers are attached before
                // the update call so events raised right after the start reach them.
                appInstallManager = new AppInstallManager();
                appInstallManager.ItemCompleted += AppInstallManager_ItemCompleted;
                appInstallManager.ItemStatusChanged += AppInstallManager_ItemStatusChanged;
                // A null result means the update could not be started, and the else branch handles
                // it; otherwise the returned operation's Status is logged.
                updateResult = appInstallManager.UpdateAppByPackageFamilyNameAsync(GameBarApp_PackageFamilyName);
                if (updateResult != null)
                {
                    // The handlers end the wait below by calling UpdateGameBarAppCompleted, which
                    // clears this flag under the same lock.
                    lock(syncLockObj) { isUpdatingGameBarApp = true; }
                    Log($"GameBarApp UpdateResult Status={updateResult.Status} ");
                    // The timestamp and the timeout flag are reset together, so the elapsed-time
                    // checks in the loop measure from this point.
                    lock (syncLockObj) { TimeStamp_updatingGameBarApp = DateTime.Now; isTimeout_updatingGameBarApp = false; }
                    // Each pass waits DEBOUNCE_TIME_WM_DEVICECHANGE milliseconds in SpinUntil,
                    // because its condition never becomes true. The loop ends when a handler
                    // clears isUpdatingGameBarApp, or when one of the two timeout branches sets
                    // the timeout flag and calls completion itself. The loop blocks whichever
                    // thread runs this method.
                    while (!isTimeout_updatingGameBarApp && isUpdatingGameBarApp)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // While the update runs, the Get Start panel is kept collapsed
                            // whenever its button has focus.
                            if(btn_UpdateGameBar_GetStart.IsFocused && Sp_GetStart.Visibility != Visibility.Collapsed) { Sp_GetStart.Visibility = Visibility.Collapsed; }
                        }), System.Windows.Threading.DispatcherPriority.Input);
                        // Timeout_updatingGameBarApp is in milliseconds. When both connection
                        // flags are false, the second branch ends the wait after 30000 ms (30 s).
                        // That branch is reached only while Timeout_updatingGameBarApp is larger
                        // than 30000.
                        if (DateTime.Now.Subtract(TimeStamp_updatingGameBarApp).TotalMilliseconds > Timeout_updatingGameBarApp)
                        {
                            lock (syncLockObj) { isTimeout_updatingGameBarApp = true; }
                            Log($"call UpdateGameBarAppCompleted() since it's timeout to update GameBar App.");
                            UpdateGameBarAppCompleted();
                            break;
                        }
                        else if(DateTime.Now.Subtract(TimeStamp_updatingGameBarApp).TotalMilliseconds > 30000
                            && !isLanConnected && !isWiFiConnected)
                        // no Internet connection --> timeout earlier
                        {
                            // This is the same ending as the general timeout, taken earlier when
                            // neither the LAN flag nor the Wi-Fi flag is set.
                            lock (syncLockObj) { isTimeout_updatingGameBarApp = true; }
                            Log($"call UpdateGameBarAppCompleted() since there is no Internet connection, timeout to update GameBar App earlier.");
                            UpdateGameBarAppCompleted();
                            break;
                        }
                        else { SpinWait.SpinUntil(() => false, DEBOUNCE_TIME_WM_DEVICECHANGE); }
                    }
                }
                else
                {
                    // When the update never started, completion runs at once. It still reports
                    // success if the installed version is already current.
                    Log("GameBarApp UpdateResult is null.");
                    Log($"{appInstallManager}");
                    Log($"call UpdateGameBarAppCompleted() since failed to start updating GameBar App.");
                    UpdateGameBarAppCompleted();
                }
            }
            catch (Exception ex)
            {
                // When an exception ends this method, UpdateGameBarAppCompleted is not called from
                // here, so the screen keeps whatever state it had.
                Log("Exception on UpdateGameBarApp: " + ex.Message);
            }
        }

        /// <summary>
        /// Can be reached from the polling loop, from the status and completed event handlers, and
        /// from the retry button, so one attempt may run it more than once. It clears the updating
        /// flag first, which stops the polling loop.
        /// </summary>
        private void UpdateGameBarAppCompleted()
        {
            lock (syncLockObj) { isUpdatingGameBarApp = false; }

            // Success or failure is decided by the installed version, not by how the update ended.
            // A timeout, cancel or pause still shows Done if the version is current.
            if (IsGameBarAppVersionUpToDate())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Done);
                }), System.Windows.Threading.DispatcherPriority.Input);
                // When the widget is also current, the registry write is requested as a
                // semicolon-separated text message through mNPC_MainSrv, not done here. Otherwise
                // the widget update thread starts, and the Get Start state is not shown yet.
                if (IsGameBarWidgetVersionUpToDate())
                {
                    // Write OSDVer to value 2, means that GameBar OSD is ready
                    mNPC_MainSrv.Send(System.Text.Encoding.UTF8.GetBytes("MainWindow;SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M;OSDVer;dword;2"));
                    Log($"Write OSDVer=2 into Registry");

                    // Success layout: the title shows the checking-for-updates string, Get Start
                    // is shown, the error text and Cancel/Retry are hidden, and focus moves to Get
                    // Start.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Done);
                        tblk_title_UpdateGameBar.Text = (string)this.TryFindResource("Str_Checking_for_Updates");
                        Sp_GetStart.Visibility = Visibility.Visible;
                        grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Collapsed;
                        Sp_CancelRetry.Visibility = Visibility.Collapsed;
                        var focusResult = btn_UpdateGameBar_GetStart.Focus();
                        Log($"---- btn_UpdateGameBar_GetStart : Focus()= {focusResult}");
                    
                        // Collapsing the OsdEditor button also applies the reduced margin to the
                        // remaining menu buttons and rebuilds mMenuButtonList with the five
                        // remaining buttons.
                        if (btn_OsdEditor.Visibility == Visibility.Visible)
                        {
                            Log("---- hide the OsdEditor button ----");
                            btn_OsdEditor.Visibility = Visibility.Collapsed;
                            // The unboxing cast needs this resource to exist as a Thickness;
                            // TryFindResource yields null when it is missing, and the cast would
                            // then throw.
                            Thickness marginVal = (Thickness)this.TryFindResource("MainMenuItem_WithoutOsdEditor_GotFocus_Margin");
                            btn_ControlMode.Margin = marginVal;
                            btn_NewsAndUpdate.Margin = marginVal;
                            btn_Connection.Margin = marginVal;
                            btn_Settings.Margin = marginVal;
                            mMenuButtonList = [
                                btn_UserScenario,
                                btn_ControlMode,
                                btn_NewsAndUpdate,
                                btn_Connection,
                                btn_Settings];
                        }
                        else
                        {
                            Log("---- show the OsdEditor button ----");
                        }
                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
                else
                {
                    StartUpdateGameBarWidgetThread();
                }
            }
            else
            {
                // Failure layout: the app icon shows Error, and the widget icon shows Done or
                // Error depending on its own version check.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Error);

                    // bypass WidgetVersion if it's up to date
                    if (IsGameBarWidgetVersionUpToDate())
                    {
                        SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Done);
                    }
                    else
                    {
                        SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Error);
                    }

                    // Get Start is replaced by the error message and the Cancel/Retry buttons, and
                    // focus goes to Cancel.
                    Sp_GetStart.Visibility = Visibility.Collapsed;
                    grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Visible;
                    tblk_title_UpdateGameBar.Text = (string)this.TryFindResource("Str_Update_Failed");
                    Sp_CancelRetry.Visibility = Visibility.Visible;
                    var focusResult = btn_cancelUpdateGameBar.Focus();
                    Log($"---- btn_cancelUpdateGameBar : Focus()= {focusResult}");
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Only events for the GameBar package family update appInstallStatus. The switch still
        /// reads the last stored status, so an event for another package can act on GameBar's
        /// earlier state. If no GameBar status has been stored yet, reading InstallState throws,
        /// and the catch below logs it.
        /// </summary>
        private void AppInstallManager_ItemStatusChanged(AppInstallManager sender, AppInstallManagerItemEventArgs args)
        {
            try
            {
                // set appInstallStatus
                if (args.Item.PackageFamilyName.Equals(GameBarApp_PackageFamilyName))
                {
                    appInstallStatus = args.Item.GetCurrentStatus();
                    Log($"AppInstMgr_ItemStatusChanged: Assigned AppInstallStatus for " + args.Item.PackageFamilyName);
                }
                Log($"AppInstMgr_ItemStatusChanged: {appInstallStatus?.PercentComplete}% : {appInstallStatus?.InstallState}");
                // handle Error or Canceled or Paused
                switch (appInstallStatus.InstallState)
                {
                    // Canceled, Error and every paused state end the wait through completion,
                    // which reports by installed version. Any other state, such as a download in
                    // progress, changes nothing.
                    case AppInstallState.Canceled:
                    // Error state. 
                    case AppInstallState.Error:
                    case AppInstallState.Paused:
                    case AppInstallState.PausedLowBattery:
                    case AppInstallState.PausedWiFiRecommended:
                    case AppInstallState.PausedWiFiRequired:
                        UpdateGameBarAppCompleted();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("Exception on AppInstMgr_ItemStatusChanged(" + args.Item.PackageFamilyName + "): " + ex.Message);
            }
        }

        /// <summary>
        /// The installed version is read again before completion so the version check sees the
        /// newly installed package.
        /// </summary>
        private void AppInstallManager_ItemCompleted(AppInstallManager sender, AppInstallManagerItemEventArgs args)
        {
            Log("AppInstallManager_ItemCompleted: " + args.Item.PackageFamilyName + " ; call UpdateGameBarAppCompleted() ");
            GetInstalledGameBarAppVersion(false);
            UpdateGameBarAppCompleted();
        }

        /// <summary>
        /// Preview events tunnel down before child controls see them. While the grid is visible but
        /// neither Get Start nor Cancel/Retry is showing (the updating state), every key is
        /// swallowed here.
        /// </summary>
        private void Grid_UpdateGameBar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Log($"MainWindow:Grid_UpdateGameBar_PreviewKeyDown: Key= {e.Key}");
            if(Grid_UpdateGameBar.Visibility == Visibility.Visible
                && Sp_GetStart.Visibility != Visibility.Visible
                && Sp_CancelRetry.Visibility != Visibility.Visible)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// If keyboard focus leaves the visible grid, it is pulled back to Get Start. In the error
        /// state that button is collapsed, so Focus returns false, and the logged result shows
        /// this.
        /// </summary>
        private void Grid_UpdateGameBar_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Grid_UpdateGameBar.Visibility == Visibility.Visible && !Grid_UpdateGameBar.IsKeyboardFocusWithin)
            {
                var focusResult = btn_UpdateGameBar_GetStart.Focus();
                Log($"---- Grid_UpdateGameBar_IsKeyboardFocusWithinChanged:btn_UpdateGameBar_GetStart : Focus()= {focusResult}");
            }
            else if (Grid_UpdateGameBar.Visibility == Visibility.Visible)
            {
                Log($"---- Grid_UpdateGameBar_IsKeyboardFocusWithinChanged: : NewValue= {e.NewValue}");
            }
        }

        /// <summary>
        /// Enter, Return and Space act as a click, Left moves to Cancel, and Tab or Up moves to the
        /// error text. Every other key is marked handled, so no other key moves focus. Focus moves
        /// are posted so they run after the current key event finishes.
        /// </summary>
        private void Btn_retryUpdateGameBar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                // The click handler does not read its arguments, so nulls are passed.
                Btn_retryUpdateGameBar_Click(null, null);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_cancelUpdateGameBar.Focus();
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Tab || e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    tblk_UpdateGameBar_newErrorMsg.Focus();
                    Keyboard.Focus(tblk_UpdateGameBar_newErrorMsg);
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// If the app is already current, the retry skips the update and goes straight to the
        /// success path. Otherwise both icons show Loading, all three panels are hidden, and a new
        /// update attempt starts.
        /// </summary>
        private void Btn_retryUpdateGameBar_Click(object sender, RoutedEventArgs e)
        {
            if (IsGameBarAppVersionUpToDate())
            {
                Log($"call UpdateGameBarAppCompleted() since GameBar App is up-to-date.");
                UpdateGameBarAppCompleted();
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                SetImageStatus_UpdateGameBar(ImageStatusOfUpdateGameBar.Loading);
                SetImageStatus_UpdateGameBarWidget(ImageStatusOfUpdateGameBar.Loading);
                Sp_GetStart.Visibility = Visibility.Collapsed;
                grid_UpdateGameBar_newErrorMsg.Visibility = Visibility.Collapsed;
                Sp_CancelRetry.Visibility = Visibility.Collapsed;
            }), System.Windows.Threading.DispatcherPriority.Input);

            // start updating GameBar App
            StartUpdateGameBarAppThread();
        }

        /// <summary>
        /// Enter, Return and Space act as a click, Right or Tab moves to Retry, and Up moves to the
        /// error text; all other keys are swallowed.
        /// </summary>
        private void Btn_cancelUpdateGameBar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_cancelUpdateGameBar_Click(null, null);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right || e.Key == Key.Tab)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_retryUpdateGameBar.Focus();
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    tblk_UpdateGameBar_newErrorMsg.Focus();
                    Keyboard.Focus(tblk_UpdateGameBar_newErrorMsg);
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Leaves the update screen. The GameBar version is checked again, the OsdEditor button is
        /// hidden again where the new UI is supported, and the grid is collapsed. Non-admin users
        /// then see the admin warning with its OK button focused; others get focus moved to the
        /// game library. If the admin check throws, it is only logged, and no panel takes focus.
        /// </summary>
        private void Btn_cancelUpdateGameBar_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                CheckGameBarVersion();
                if (mIsSupportedNewUI && btn_OsdEditor.Visibility == Visibility.Visible)
                {
                    Log($"---- hide the OsdEditor button again ----");
                    HideOsdEditorButton("Btn_cancelUpdateGameBar_Click");
                }
                Grid_UpdateGameBar.Visibility = Visibility.Collapsed;

                try
                {
                    if(!SharedData.API.IsCurrentUserInAdminGroup())
                    {
                        Grid_NeedAdmin.Visibility = Visibility.Visible;
                        var focusResult = btn_NeedAdmin_warningMsg_Ok.Focus();
                        Log($"---- btn_NeedAdmin_warningMsg_Ok : Focus()= {focusResult}");
                    }
                    else
                    {
                        MoveFocusToGameLibrary("Btn_cancelUpdateGameBar_Click");
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on checking IsCurrentUserInAdminGroup. " + ex.Message);
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// The animation is created on first use and reused afterwards. It turns 0 to 360 degrees
        /// every 1500 ms without end. It starts when the image becomes visible, and passing null to
        /// BeginAnimation removes it when the image is hidden.
        /// </summary>
        private void Img_loading_UpdateGameBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (mLoadingImageAnimation_UpdateGameBar == null)
                {
                    mLoadingImageAnimation_UpdateGameBar = new DoubleAnimation();
                    mLoadingImageAnimation_UpdateGameBar.From = 0;
                    mLoadingImageAnimation_UpdateGameBar.To = 360; // rotate one round
                    mLoadingImageAnimation_UpdateGameBar.Duration = new Duration(TimeSpan.FromMilliseconds(1500));
                    mLoadingImageAnimation_UpdateGameBar.RepeatBehavior = RepeatBehavior.Forever;
                }
                imgLoadingUpdateGameBarRotateTransform.BeginAnimation(RotateTransform.AngleProperty, mLoadingImageAnimation_UpdateGameBar);
            }
            else
            {
                imgLoadingUpdateGameBarRotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Same scheme as the app loading image, with its own animation instance and rotate
        /// transform.
        /// </summary>
        private void Img_loading_UpdateGameBarWidget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (mLoadingImageAnimation_UpdateGameBarWidget == null)
                {
                    mLoadingImageAnimation_UpdateGameBarWidget = new DoubleAnimation();
                    mLoadingImageAnimation_UpdateGameBarWidget.From = 0;
                    mLoadingImageAnimation_UpdateGameBarWidget.To = 360; // rotate one round
                    mLoadingImageAnimation_UpdateGameBarWidget.Duration = new Duration(TimeSpan.FromMilliseconds(1500));
                    mLoadingImageAnimation_UpdateGameBarWidget.RepeatBehavior = RepeatBehavior.Forever;
                }
                imgLoadingUpdateGameBarWidgetRotateTransform.BeginAnimation(RotateTransform.AngleProperty, mLoadingImageAnimation_UpdateGameBarWidget);
            }
            else
            {
                imgLoadingUpdateGameBarWidgetRotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Only Enter, Return and Space are acted on; all other keys are marked handled so they
        /// cannot move focus.
        /// </summary>
        private void Btn_UpdateGameBar_GetStart_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_UpdateGameBar_GetStart_Click(null, null);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The guard ignores the button while the Get Start panel is hidden or either loading image
        /// is visible, which covers key presses that reach it during an update. Past the guard, it
        /// follows the same exit sequence as the Cancel button.
        /// </summary>
        private void Btn_UpdateGameBar_GetStart_Click(object sender, RoutedEventArgs e)
        {
            if (Sp_GetStart.Visibility != Visibility.Visible
                || Img_loading_UpdateGameBar.Visibility == Visibility.Visible
                || Img_loading_UpdateGameBarWidget.Visibility == Visibility.Visible)
            {
                Log("Updating GameBar so ignore GetStart button event.");
                return;
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                CheckGameBarVersion();
                if (mIsSupportedNewUI && btn_OsdEditor.Visibility == Visibility.Visible)
                {
                    Log($"---- hide the OsdEditor button again ----");
                    HideOsdEditorButton("Btn_UpdateGameBar_GetStart_Click");
                }

                Grid_UpdateGameBar.Visibility = Visibility.Collapsed;

                try
                {
                    if (!SharedData.API.IsCurrentUserInAdminGroup())
                    {
                        Grid_NeedAdmin.Visibility = Visibility.Visible;
                        var focusResult = btn_NeedAdmin_warningMsg_Ok.Focus();
                        Log($"---- btn_NeedAdmin_warningMsg_Ok : Focus()= {focusResult}");
                    }
                    else
                    {
                        MoveFocusToGameLibrary("Btn_UpdateGameBar_GetStart_Click");
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on checking IsCurrentUserInAdminGroup. " + ex.Message);
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Opens a Store product page through the ms-windows-store protocol, then minimizes this
        /// window. Failures are only logged, and the window state then stays as it was.
        /// </summary>
        private void OpenXboxPageInMsStore()
        {
            try
            {
                System.Diagnostics.Process.Start(@"ms-windows-store://pdp:/?productid=9nzkpstsnw4p");
                SetWindowState(WindowState.Minimized, "OpenXboxPageInMsStore");
            }
            catch (Exception ex)
            {
                Log("Exception on OpenXboxPageInMsStore: " + ex.Message);
            }
        }

        /// <summary>
        /// Enter, Return and Space open the Store page, Right, Tab or Down move to Retry, and Left
        /// moves to Cancel. All other keys are swallowed.
        /// </summary>
        private void Tblk_UpdateGameBar_newErrorMsg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                OpenXboxPageInMsStore();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Right || e.Key == Key.Tab || e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_retryUpdateGameBar.Focus();
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_cancelUpdateGameBar.Focus();
                }), System.Windows.Threading.DispatcherPriority.Input);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        private void Tblk_UpdateGameBar_newErrorMsg_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Hyperlink_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Hyperlink_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Hyperlink_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Hyperlink_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs Get-AppxPackage with the name between wildcards, so any package whose name contains
        /// packageName counts. It returns true only when the printed count parses and is above
        /// zero. Unparsable output gives false, and an exception shows a message box before
        /// returning false.
        /// </summary>
        private bool IsUwpAppInstalled_PS(string packageName)
        {
            if (string.IsNullOrWhiteSpace(packageName))
                return false;

            try
            {
                // Single quotes are doubled because the name sits inside a PowerShell
                // single-quoted string, for example a'b becomes a''b. Double quotes are removed
                // because the whole command is wrapped in double quotes.
                string safeName = packageName.Replace("'", "''").Replace("\"", string.Empty);
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -Command \"(Get-AppxPackage -Name '*{safeName}*').Count\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(psi);
                string result = process.StandardOutput.ReadToEnd();
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe while this thread waits.
                process.WaitForExit();

                // 解析回應，輸出為數字字串其次判斷
                if (int.TryParse(result.Trim(), out int count))
                    return count > 0;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("檢查安裝狀態時發生錯誤: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Asks the package manager for the current user's packages (empty user id) and requires an
        /// exact case-insensitive match on Id.Name, unlike the wildcard match of the PowerShell
        /// variant. Any error shows a message box and returns false.
        /// </summary>
        private bool IsUwpAppInstalled_PM(string packageName)
        {
            if (string.IsNullOrWhiteSpace(packageName))
                return false;

            try
            {
                var pkgMgr = new Windows.Management.Deployment.PackageManager();
                var packages = pkgMgr.FindPackagesForUser(string.Empty);

                return packages.Any(p => string.Equals(p.Id.Name, packageName, StringComparison.OrdinalIgnoreCase));
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show("權限不足，無法查詢套件。請確認 UWP 封裝是否已宣告 packageQuery 權限。\n錯誤: " + ex.Message);
                return false;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("檢查安裝狀態時發生錯誤: " + ex.Message);
                return false;
            }
        }

        private bool CheckIfNeedToShowFsePrompt()
        {
            return false;
        }

        /// <summary>
        /// When called off the UI thread, it re-posts itself to the Dispatcher and returns.
        /// Compatibility is computed first so the IsUpToDate flags are set before focus is chosen.
        /// Focus goes to the first outdated package's update button, or to dismiss when both are
        /// current.
        /// </summary>
        private void ShowGridFsePrompt()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(ShowGridFsePrompt), System.Windows.Threading.DispatcherPriority.Input);
                return;
            }

            CheckIfXboxAndGameBarSupportedFSE();
            CloseLoadingMainUI("ShowGridFsePrompt");
            this.Grid_FsePrompt.Visibility = Visibility.Visible;
            
            if (!IsUpToDate_Xbox)
            {
                var focusResult = btn_update_xbox.Focus();
                Log($"---- ShowGridFsePrompt:btn_update_xbox : Focus()= {focusResult}");
            }
            else if (!IsUpToDate_GameBar)
            {
                var focusResult = btn_update_GameBar.Focus();
                Log($"---- ShowGridFsePrompt:btn_update_GameBar : Focus()= {focusResult}");
            }
            else
            {
                var focusResult = btn_dismiss.Focus();
                Log($"---- ShowGridFsePrompt:btn_dismiss : Focus()= {focusResult}");
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits. When the first check fails, the GameBar check does not
        /// run, so IsUpToDate_GameBar and its button keep their previous values.
        /// </summary>
        private void CheckIfXboxAndGameBarSupportedFSE()
        {
            IsXboxAndGameBarSupportedFSE = IsXboxVersionCompatibleWIthFSE() && IsGameBarVersionCompatibleWIthFSE();
            UpdateFseUI_WindowsSettings();
        }

        /// <summary>
        /// The Windows settings button is enabled only when both packages passed.
        /// </summary>
        private void UpdateFseUI_WindowsSettings()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateFseUI_WindowsSettings), System.Windows.Threading.DispatcherPriority.Input);
                return;
            }
            btn_WindowsSettingsGameHome.IsEnabled = IsXboxAndGameBarSupportedFSE;
        }

        /// <summary>
        /// The log lines treat a true CompareVersions result as the installed version being at or
        /// above MinimumVersion_Xbox. The flag is stored before the UI update, which reads it.
        /// </summary>
        private bool IsXboxVersionCompatibleWIthFSE()
        {
            var version = GetUwpVersion(PackageName_Xbox);
            IsUpToDate_Xbox = CompareVersions(version, MinimumVersion_Xbox);
            if (IsUpToDate_Xbox)
            {
                Log($"Microsoft.GamingApp installed version {version} >= 2509.1001.8.0");
            }
            else
            {
                Log($"Microsoft.GamingApp installed version {version} < 2509.1001.8.0");
            }
            UpdateFseUI_Xbox();
            return IsUpToDate_Xbox;
        }

        /// <summary>
        /// Marshals to the UI thread like the other UpdateFseUI methods. The update button is shown
        /// only while the package is out of date.
        /// </summary>
        private void UpdateFseUI_Xbox()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateFseUI_Xbox), System.Windows.Threading.DispatcherPriority.Input);
                return;
            }
            if (IsUpToDate_Xbox)
            {
                btn_update_xbox.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_update_xbox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same steps as the other package check, for PackageName_GameBar against
        /// MinimumVersion_GameBar, setting IsUpToDate_GameBar.
        /// </summary>
        private bool IsGameBarVersionCompatibleWIthFSE()
        {
            var version = GetUwpVersion(PackageName_GameBar);
            IsUpToDate_GameBar = CompareVersions(version, MinimumVersion_GameBar);
            if(IsUpToDate_GameBar)
            {
                Log($"Microsoft.XboxGamingOverlay installed version {version} >= 7.325.9112.0");
            }
            else
            {
                Log($"Microsoft.XboxGamingOverlay installed version {version} < 7.325.9112.0");
            }
            UpdateFseUI_GameBar();
            return IsUpToDate_GameBar;
        }

        private void UpdateFseUI_GameBar()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(UpdateFseUI_GameBar), System.Windows.Threading.DispatcherPriority.Input);
                return;
            }
            if (IsUpToDate_GameBar)
            {
                btn_update_GameBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_update_GameBar.Visibility = Visibility.Visible;
            }
        }

    }
}
