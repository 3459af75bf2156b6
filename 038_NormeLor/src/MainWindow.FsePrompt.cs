/*
 * Handles the prompt that asks the user to turn on the full-screen gaming experience, and listens
 * for changes to that mode. GetUwpVersion, CompareVersions and ParseVersion read and compare
 * installed package versions. The PreviewKeyDown handlers give the prompt's buttons arrow and Tab
 * navigation. Each handler moves focus to the first control that is visible or enabled, and sends
 * Enter or Space to the matching Click handler. The "don't remind" choice is sent as a registry
 * write over a named pipe, through a client stored in the shared mNPC_MainSrv field.
 * InitializeGamingExperience must run before RegisterNotification, and OnExperienceChanged then
 * runs on each change notification.
 */
using Microsoft.Win32;
using NamedPipeRpc;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UC_AiEngine;
using UC_Battery;
using UC_Bluetooth;
using UC_Connection;
using UC_ControlMode;
using UC_GameLibrary;
using UC_GeneralSettings;
using UC_LiveUpdate;
using UC_MysticLight;
using UC_Nahimic;
using UC_NewsAndUpdate;
using UC_NoiseCancellation;
using UC_OsdEditor;
using UC_Service;
using UC_Settings;
using UC_Storage;
using UC_SystemInfo;
using UC_UserScenario;
using UC_Wifi;
using SharedData;
using static SharedData.API;
using static System.Net.Mime.MediaTypeNames;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DockPanel = System.Windows.Controls.DockPanel;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextBox = System.Windows.Controls.TextBox;

namespace NormeLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        #region "for checking Xbox and GameBar version"
        string GetUwpVersion(string packageName)
        {
            Windows.ApplicationModel.PackageVersion packageVersion = new Windows.ApplicationModel.PackageVersion();
            var packageManager = new Windows.Management.Deployment.PackageManager();
            // An empty user security id asks the PackageManager for the current user's packages,
            // and FirstOrDefault takes the first match when there are several.
            var package = packageManager.FindPackagesForUser("")
                               .FirstOrDefault(p => p.Id.Name == packageName);

            if (package != null)
            {
                packageVersion = package.Id.Version;
            }
            else
            {
                Log("\"" + packageName + "\" not found.", false);
            }
            return $"{packageVersion.Major}.{packageVersion.Minor}.{packageVersion.Build}.{packageVersion.Revision}";

        }


        bool CompareVersions(string installedVersion, string requiredVersion)
        {
            if (string.IsNullOrEmpty(installedVersion) || string.IsNullOrEmpty(requiredVersion))
            {
                return false;
            }

            try
            {
                Version installed = ParseVersion(installedVersion);
                Version required = ParseVersion(requiredVersion);

                return installed >= required;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Warning: Could not compare versions '{installedVersion}' and '{requiredVersion}': {ex.Message}");
                // A thrown ArgumentException from ParseVersion ends up here and is reported as
                // "not new enough" instead of reaching the caller.
                return false;
            }
        }

        /// <summary>
        /// Trims the string and drops a single leading lowercase "v" before parsing. An uppercase
        /// "V" is kept, so such input can only get through the numeric fallback. Throws
        /// ArgumentException when fewer than two numeric parts can be found.
        /// </summary>
        Version ParseVersion(string versionString)
        {
            versionString = versionString.Trim();
            if (versionString.StartsWith("v"))
            {
                versionString = versionString.Substring(1);
            }


            // Standard dotted strings with two to four numeric parts are handled here and keep
            // their exact part count.
            if (Version.TryParse(versionString, out Version result))
            {
                return result;
            }

            // Fallback for strings such as "1.2-beta" or "3_1_0": it splits on dots, hyphens and
            // underscores.
            string[] parts = versionString.Split(new char[] { '.', '-', '_' });
            int[] numbers = new int[4];
            int partCount = 0;

            for (int i = 0; i < Math.Min(parts.Length, 4); i++)
            {
                if (int.TryParse(parts[i], out int num))
                {
                    numbers[i] = num;
                    partCount++;
                }
            }

            // Two numeric parts are enough. "1.2-beta" gives parts 1, 2 and "beta", which becomes
            // 1.2.0.0. The fallback always yields four defined parts, so it never produces the -1
            // placeholders that TryParse can.
            if (partCount >= 2)
            {
                return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
            }

            // Reached for input such as "beta-3", which has only one numeric part; CompareVersions
            // catches this.
            throw new ArgumentException($"Cannot parse version string: {versionString}");
        }


        /// <summary>
        /// Enter and Space run the scan directly with null arguments. Left goes to the Windows
        /// settings button if it is enabled, otherwise to the checkbox. Tab and Down walk through
        /// the update buttons, the settings button and the checkbox, taking the first one that is
        /// visible or enabled.
        /// </summary>
        private void Btn_scan_fse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_scan_fse_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                // Queues the focus change at Input priority, so it runs after this key event has
                // finished instead of moving focus in the middle of it.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input);
            }
            else if (e.Key == Key.Tab || e.Key == Key.Down)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_xbox.Visibility == Visibility.Visible)
                    {
                        btn_update_xbox.Focus();
                        return;
                    }
                    if (btn_update_GameBar.Visibility == Visibility.Visible)
                    {
                        btn_update_GameBar.Focus();
                        return;
                    }
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input);;

            }
            // Marks every key as handled, including keys not listed above. Up and Right therefore
            // do nothing here, and the button's own key handling never runs.
            e.Handled = true;
        }



        /// <summary>
        /// Runs the support check again, so the prompt can be refreshed after the user installs
        /// updates.
        /// </summary>
        private void Btn_scan_fse_Click(object sender, RoutedEventArgs e)
        {
            CheckIfXboxAndGameBarSupportedFSE();
        }

        /// <summary>
        /// Down and Tab skip to the dismiss button when the second update button is hidden. Up
        /// always returns to the scan button, which comes before this one.
        /// </summary>
        private void Btn_update_xbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_update_xbox_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input);
            }
            else if (e.Key == Key.Tab || e.Key == Key.Down)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_GameBar.Visibility == Visibility.Visible)
                    {
                        btn_update_GameBar.Focus();
                        return;
                    }
                    btn_dismiss.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Up)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input); ;

            }
            e.Handled = true;
        }

        /// <summary>
        /// Process.Start and the minimize share one try block. If opening the address throws, the
        /// window is not minimized and only a log line is written.
        /// </summary>
        private void Btn_update_xbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://apps.microsoft.com/detail/9mv0b5hzvk9z");
                SetWindowState(WindowState.Minimized, "Btn_update_xbox_Click");

            }
            catch (Exception ex)
            {
                Log("Exception on starting process. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Down and Tab prefer the settings button and fall back to dismiss. Up goes to the first
        /// update button only while it is visible, otherwise to scan.
        /// </summary>
        private void Btn_update_GameBar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_update_GameBar_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input);
            }
            else if (e.Key == Key.Tab || e.Key == Key.Down)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    btn_dismiss.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Up)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_xbox.Visibility == Visibility.Visible)
                    {
                        btn_update_xbox.Focus();
                        return;
                    }
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input); ;

            }
            e.Handled = true;
        }

        private void Btn_update_GameBar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the first update button: open the address through the shell,
                // then minimize so the page that opens is not hidden behind this window.
                Process.Start("https://apps.microsoft.com/detail/9nzkpstsnw4p");
                SetWindowState(WindowState.Minimized, "Btn_update_GameBar_Click");

            }
            catch (Exception ex)
            {
                Log("Exception on starting process. " + ex.Message, false);
            }
        }



        /// <summary>
        /// From the settings button, Left always goes to the checkbox and Tab or Right to dismiss.
        /// Up climbs back through whichever update buttons are visible before reaching scan.
        /// </summary>
        private void Btn_WindowsSettingsGameHome_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_WindowsSettingsGameHome_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Tab || e.Key == Key.Right)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_dismiss.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Up)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_GameBar.Visibility == Visibility.Visible)
                    {
                        btn_update_GameBar.Focus();
                        return;
                    }
                    if (btn_update_xbox.Visibility == Visibility.Visible)
                    {
                        btn_update_xbox.Focus();
                        return;
                    }
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input); ;

            }
            e.Handled = true;
        }

        private void Btn_WindowsSettingsGameHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets the flag to "1" before opening the Windows Settings page, so the prompt
                // stays suppressed later even if the page fails to open.
                SetUpDontRemindFlagInReg(true);
                Process.Start("ms-settings:gaming-fullscreen");

                // Hides the prompt before the admin check, so the need-admin panel, if it is
                // shown, is the only one left visible.
                Grid_FsePrompt.Visibility = Visibility.Collapsed;

                //if we're not a member of the administrators group, let users know we couldn't activate FSE without admin rights
                try
                {
                    if (!SharedData.API.IsCurrentUserInAdminGroup())
                    {
                        Grid_NeedAdmin.Visibility = Visibility.Visible;
                        // Focus() returns whether focus moved, and the result is only logged. A
                        // false here usually means the panel was not ready to take focus yet.
                        bool setFocusRlt = btn_NeedAdmin_warningMsg_Ok.Focus();
                        Log($"---- btn_NeedAdmin_warningMsg_Ok : Focus()= {setFocusRlt}", false);
                    }
                    else
                    {
                        MoveFocusToGameLibrary("Btn_dismiss_Click");
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on checking IsCurrentUserInAdminGroup. " + ex.Message, false);
                }

                // Runs only after the settings page has opened without throwing. If Process.Start
                // throws, the outer catch leaves the prompt and the window as they are.
                SetWindowState(WindowState.Minimized, "Btn_WindowsSettingsGameHome_Click");

            }
            catch (Exception ex)
            {
                Log("Exception on starting process. " + ex.Message, false);
            }
        }


        /// <summary>
        /// Tab wraps around to the scan button, which completes the cycle of controls. Down and
        /// Right are not listed but are still marked handled.
        /// </summary>
        private void Btn_dismiss_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_dismiss_Click(null, null);
            }
            else if (e.Key == Key.Left)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    chkBox_dontRemind.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Tab)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input); ;

            }
            else if (e.Key == Key.Up)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_GameBar.Visibility == Visibility.Visible)
                    {
                        btn_update_GameBar.Focus();
                        return;
                    }
                    if (btn_update_xbox.Visibility == Visibility.Visible)
                    {
                        btn_update_xbox.Focus();
                        return;
                    }
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input); ;

            }
            e.Handled = true;
        }

        /// <summary>
        /// Unlike the settings button, dismissing does not write the "don't remind" flag, so
        /// whether the prompt returns depends only on the checkbox.
        /// </summary>
        private void Btn_dismiss_Click(object sender, RoutedEventArgs e)
        {
            Grid_FsePrompt.Visibility = Visibility.Collapsed;

            //if we're not a member of the administrators group, let users know we couldn't activate FSE without admin rights
            try
            {
                if (!SharedData.API.IsCurrentUserInAdminGroup())
                {
                    Grid_NeedAdmin.Visibility = Visibility.Visible;
                    bool setFocusRlt = btn_NeedAdmin_warningMsg_Ok.Focus();
                    Log($"---- btn_NeedAdmin_warningMsg_Ok : Focus()= {setFocusRlt}", false);
                }
                else
                {
                    MoveFocusToGameLibrary("Btn_dismiss_Click");
                }
            }
            catch (Exception ex)
            {
                Log("Exception on checking IsCurrentUserInAdminGroup. " + ex.Message, false);
            }
        }

        private void ChkBox_dontRemind_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox events are the only place that writes "0", so unchecking is the only
            // way to turn reminders back on from this prompt.
            SetUpDontRemindFlagInReg(true);  //true means Not to Remind
        }

        private void ChkBox_dontRemind_Unchecked(object sender, RoutedEventArgs e)
        {
            SetUpDontRemindFlagInReg(false); //false means Allow to Remind
        }

        /// <summary>
        /// Enter and Space flip IsChecked, which raises Checked or Unchecked and so writes the
        /// registry value. Left is not listed, so it is swallowed without moving focus.
        /// </summary>
        private void ChkBox_dontRemind_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                // IsChecked is a nullable bool. Negating null leaves it null, in which case
                // neither Checked nor Unchecked fires.
                chkBox_dontRemind.IsChecked = !chkBox_dontRemind.IsChecked;
            }
            else if (e.Key == Key.Tab || e.Key == Key.Right)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_WindowsSettingsGameHome.IsEnabled)
                    {
                        btn_WindowsSettingsGameHome.Focus();
                        return;
                    }
                    btn_dismiss.Focus();
                }), DispatcherPriority.Input);

            }
            else if (e.Key == Key.Up)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_update_GameBar.Visibility == Visibility.Visible)
                    {
                        btn_update_GameBar.Focus();
                        return;
                    }
                    if (btn_update_xbox.Visibility == Visibility.Visible)
                    {
                        btn_update_xbox.Focus();
                        return;
                    }
                    btn_scan_fse.Focus();
                }), DispatcherPriority.Input);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Creates and connects the pipe client on first use and keeps it in mNPC_MainSrv for later
        /// calls. The request is a semicolon-separated text of sender, command, key path, value
        /// name, value type and data. The data is "1" to suppress the prompt or "0" to allow it.
        /// Errors from connecting or sending are logged only, so callers never see a failure.
        /// </summary>
        private void SetUpDontRemindFlagInReg(bool dontRemindFlag)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv");
                }
                string dataDontShowFsePrompt = dontRemindFlag ? "1" : "0";  // 1=Not to Remind, 0=Allow to Remind
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes("MainWindow;SetRegValue;" + "HKEY_CURRENT_USER\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings" + ";" + "DontShowFsePrompt" + ";string;" + dataDontShowFsePrompt));
            }
            catch (Exception ex)
            {
                Log("Exception on SetUpDontRemindFlagInReg : " + ex.Message, false);
            }
        }

        #endregion





        #region "GamingExperience代碼"
        /// <summary>
        /// Runs two checks in order: first whether the API set exists at all, then whether the
        /// system says the experience is supported. Change notifications are registered only when
        /// both pass. Otherwise the window never receives OnExperienceChanged.
        /// </summary>
        private void InitializeGamingExperience()
        {
            Log("正在檢查系統是否支援 Gaming Experience API...", false);

            // 1. 檢查 API 是否存在
            if (!GamingExperience.IsApiSetImplemented())
            {
                Log("❌ 錯誤：此系統不支援 api-ms-win-gaming-experience-l1-1-0.dll。", false);
                return;
            }

            // 2. 檢查系統旗標 (Feature Flags / 硬體與系統硬性綁定)
            bool isSupported = GamingExperience.IsGamingFullScreenExperienceSupported();
            Log("✅ API 已實作。硬體/系統支援狀態：" + (isSupported ? "支援" : "不支援"), false);

            // 若靜態旗標支援，才進行註冊
            if (isSupported)
            {
                RegisterNotification();
            }
        }

        private void RegisterNotification()
        {
            // Keeps the callback delegate in a field, so it stays reachable for the whole time the
            // registration refers to it.
            _changeCallback = OnExperienceChanged;

            // 呼叫 GamingExperience.cs 中的方法
            int hr = GamingExperience.RegisterGamingFullScreenExperienceChangeNotification(_changeCallback, IntPtr.Zero, out _registration);

            // Treats only a zero HRESULT as success. Any other value, including positive ones, is
            // logged in hex and leaves _isRegistered unchanged.
            if (hr == 0)
            {
                _isRegistered = true;
                Log("✅ 成功註冊「全螢幕體驗狀態變更」通知。", false);
            }
            else
            {
                Log($"❌ 註冊通知失敗，HRESULT 錯誤碼: 0x{hr:X}", false);
            }
        }

        /// <summary>
        /// Receives the change notification, with context always IntPtr.Zero as passed at
        /// registration. It moves the work to the UI thread because it reads WindowState and
        /// changes Topmost and the window's controls.
        /// </summary>
        private void OnExperienceChanged(IntPtr context)
        {
            // The lambda is async, so Invoke returns at the first await. The thread that sent the
            // notification is not held during the Topmost delay.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                Boolean FseActive = GamingExperience.IsFseActive();
                Log("🔔 [系統通知] 全螢幕體驗狀態已變更！目前狀態：" + (FseActive ? "啟用 (Active)" : "停用 (Inactive)"), false);
                // Acts only when the experience has turned off; activation just falls through to
                // the button update.
                if (!FseActive)
                {
                    if (WindowState != WindowState.Maximized)
                    {
                        // When the window is not maximized, the control mode is switched through
                        // SetControlMode.
                        SetControlMode(false, false, "OnExperienceChanged", true);
                    }
                    else
                    {
                        Log($"WindowState={WindowState} ; set Topmost to true then false in {DEBOUNCE_TIME_WM_DEVICECHANGE}ms.", false);
                        // When maximized, the window is made topmost for
                        // DEBOUNCE_TIME_WM_DEVICECHANGE milliseconds and then returned to normal
                        // stacking.
                        Topmost = true;
                        await Task.Delay(DEBOUNCE_TIME_WM_DEVICECHANGE);
                        Topmost = false;
                    }
                }


                // Runs on every notification, but on the maximized path it runs only after the
                // Topmost delay has finished.
                UpdateMinAndCloseButtonVisibility("OnExperienceChanged");

            });
        }
        #endregion
    }
}
