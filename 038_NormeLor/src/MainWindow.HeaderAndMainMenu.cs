/*
 * Handles the main window's header buttons (Wi-Fi, minimize, close) and its main menu: clicks,
 * arrow-key focus moves, and the grow/shrink animation of the menu bar. The Wi-Fi and close clicks
 * first check DataCenter.Flag_LockUI; when it is set they send a lock-UI command, compare the byte
 * reply with known commands, and then either stop, clear the flag, or record which header action
 * triggered the lock. Components are looked up by name in mCmptLoaderPair and driven with UTF-8
 * text messages such as "ChangeComponent;Wifi" and "HideByHotkey". The flags mFlag_EnterFromHeader
 * and Flag_UserDidHideOrMinimize and the animation positions are written under syncLockObj. When
 * keyboard focus enters or leaves the main menu, one of two storyboards is built on first use and
 * played, and its Completed handler writes the final margin and border style.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NamedPipeClientLib;
using SharedData;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Text;
using System;
using Newtonsoft.Json;
using static SharedData.NativeMethods;
using System.Linq;
using System.Resources;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using System.Windows.Markup;

namespace NormeLor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged, NAudio.CoreAudioApi.Interfaces.IMMNotificationClient
    {
        #region Click_Handler

        /// <summary>
        /// If the Connection or Wifi component is already current, only the Wifi sub-page is
        /// requested and focus leaves the header downward. Otherwise navigation goes through the
        /// lock-UI check, and Action_Header_WiFi runs only when Flag_LockUI is false at the time of
        /// the click.
        /// </summary>
        private void Imgbtn_wifi_Click(object sender, RoutedEventArgs e)
        {
            // While a wired LAN connection is reported, the Wifi button does nothing at all.
            if (isLanConnected == true)
            {
                return;
            }
            if (mCurrentComponentName == "Wifi" || mCurrentComponentName == "Connection")
            {
                // The Connection component gets the Wifi switch as a UTF-8 text message, and the
                // window does not change component.
                mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;Wifi"));
                // Posting the focus move at Input priority lets it run after the current click has
                // been fully processed.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                }), DispatcherPriority.Input);
            }
            else//從首頁前往 Wifi
            {
                // When the UI is locked, the click becomes a lock-UI request, and its byte reply
                // picks one of four outcomes below.
                if (DataCenter.Flag_LockUI)
                {
                    // The reply is compared by content with SequenceEqual, so a reply that matches
                    // none of the three known commands takes the final else branch.
                    byte[] rtnCmd = SendDataToMysticLight(DataCenter.CMD_MysticLight_LockUI);
                    // A LockUI_ML reply means the UI stays locked, so the click is dropped without
                    // any state change.
                    if (rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_LockUI_ML))
                    {
                        return;
                    }
                    else if(rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_ML))
                    {
                        // The flag is cleared and the reply is forwarded to the Settings component
                        // while the lock is held, so no other thread sees the flag cleared before
                        // Settings is told. The method then returns without navigating.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                            mCmptLoaderPair["Settings"].DataReceived(DataCenter.CMD_MysticLight_UnLockUI_ML);
                        }
                        return;
                    }
                    else if (rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI))
                    {
                        // Only the flag is cleared here, and the method then ends. A later click
                        // finds Flag_LockUI false and reaches Action_Header_WiFi.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                        }
                    }
                    else//MysticLightClient Or UC_Settings did process and keep Flag_LockUI on
                    {
                        //記錄觸發當下的頁面
                        DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.Header_WiFi;
                        // The header Wi-Fi button is stored as the source in
                        // DataCenter.TriggerLockUiFrom, and control is left with the other
                        // handlers.
                        return;
                    }
                }
                else
                {
                    Action_Header_WiFi();
                }
            }

        }

        /// <summary>
        /// Step order matters. ControlMode gets "HideByHotkey" first, mFlag_EnterFromHeader is set
        /// next so that Btn_Connection_Click neither records a menu selection nor passes true to
        /// ChangeComponent, and the Wifi sub-page is requested before Connection becomes the
        /// current component.
        /// </summary>
        private void Action_Header_WiFi()
        {
            mCmptLoaderPair["ControlMode"].DataReceived(Encoding.UTF8.GetBytes("HideByHotkey"));//為了須讓 TestModeController再收到一次確認訊息
            lock (syncLockObj)
            {
                // The flag is not cleared again anywhere in this file, so it stays true after this
                // path until other code resets it.
                mFlag_EnterFromHeader = true;
            }
            mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;Wifi"));
            // The click handler is called directly with null event args. It reads only its sender,
            // so passing btn_Connection is enough.
            Btn_Connection_Click(btn_Connection, null);
        }

        /// <summary>
        /// A window flagged as a tool window counts as not in the taskbar, and one flagged as an
        /// app window counts as in it. Otherwise the window counts as in the taskbar only when it
        /// has no owner window. Example: an extended style with both bits set returns false,
        /// because the tool-window bit is tested first.
        /// </summary>
        private bool IsWindowInTaskbar(IntPtr hWnd)
        {
            // Get extended window styles
            int style = WinApi.GetWindowLong(hWnd, -20);

            // Check if window has tool window style (typically no taskbar presence)
            if ((style & 0x80) != 0)
            {
                return false;
            }

            // Check if window has app window style (likely has taskbar presence)
            if ((style & 0x40000) != 0)
            {
                return true;
            }

            // Use GetWindow function for a more reliable check
            return SharedData.NativeMethods.GetWindow(hWnd, GW.OWNER) == IntPtr.Zero;
        }

        /// <summary>
        /// All of the work is posted at Input priority and runs on the UI thread. It marks that the
        /// user minimized the window, moves focus out of the main menu if no component is open,
        /// then minimizes.
        /// </summary>
        private void Imgbtn_min_Click(object sender, RoutedEventArgs e)
        {
            Log($"Imgbtn_min_Click from {sender} ; IsFseActive()={GamingExperience.IsFseActive()}", false);
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                lock (syncLockObj)
                {
                    DataCenter.Flag_UserDidHideOrMinimize = true;
                }
                // With the component grid collapsed, focus can only be in the header or the main
                // menu, so it is moved up out of the menu before minimizing.
                if (Grid_Component.Visibility == Visibility.Collapsed)
                {
                    Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                }
                // Topmost is set before minimizing, so the window is topmost when it is restored.
                if (!this.Topmost) this.Topmost = true;

                SetWindowState(WindowState.Minimized, "Imgbtn_min_Click");
                lock (syncLockObj)
                {
                    // Setting this flag makes the next News or Connection menu click skip
                    // recording its sender as the selected menu button.
                    mFlag_EnterFromHeader = true;
                }
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Works like the Wifi click but sends the close variant of the unlock command and records
        /// Header_Close as the source. When the reply is plain UnLockUI, the flag is cleared but
        /// the window is not closed on this click.
        /// </summary>
        private void Imgbtn_close_Click(object sender, RoutedEventArgs e)
        {
            if (DataCenter.Flag_LockUI)
            {
                byte[] rtnCmd = SendDataToMysticLight(DataCenter.CMD_MysticLight_UnLockUI_Close);
                if (rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_LockUI_ML))
                {
                    return;
                }
                else if(rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_ML))
                {
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_LockUI = false;
                        // Settings receives the same reply bytes so it can update its own state.
                        // This happens inside the lock, together with clearing the flag.
                        mCmptLoaderPair["Settings"].DataReceived(DataCenter.CMD_MysticLight_UnLockUI_ML);//MysticLight Clinet is Checked Client=off in dll
                    }
                    return;
                }
                else if (rtnCmd.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI))
                {
                    lock (syncLockObj)
                    {
                        DataCenter.Flag_LockUI = false;
                    }
                }
                else//MysticLightClient Or UC_Settings did process and keep Flag_LockUI on
                {
                    //記錄觸發當下的頁面
                    DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.Header_Close;
                    // The window stays open, and the close is left to whichever handler acts on
                    // TriggerLockUiFrom.
                    return; // 把控制權交由其他模組
                }
            }
            else
            {
                Action_Header_Close();
            }
        }

        /// <summary>
        /// Hides the window completely. It first re-posts itself if called off the UI thread, moves
        /// focus out of the main menu, tells every component to hide, minimizes, collapses any open
        /// component, then removes the window from screen and taskbar.
        /// </summary>
        private void Action_Header_Close()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // The method re-enters itself through the dispatcher, so every later step runs on
                // the UI thread that owns the controls.
                this.Dispatcher.BeginInvoke(new Action(Action_Header_Close), DispatcherPriority.Input);
                return;
            }
            lock (syncLockObj)
            {
                DataCenter.Flag_UserDidHideOrMinimize = true;
            }
            bool rtn = Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            Log($"Action_Header_Close : MainMenu.MoveFocus().Up= {rtn}", false);
            // If focus could not move up from the menu, the element that currently has keyboard
            // focus is moved down instead. The result is only logged.
            if (!rtn)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Down);
                UIElement keyboardFocus;
                if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
                {
                    rtn = keyboardFocus.MoveFocus(request);
                    Log($"Action_Header_Close : Keyboard.FocusedElement.MoveFocus().Up= {rtn}", false);

                }
            }
            if (!this.Topmost) this.Topmost = true;

            // The checks allow an empty or missing loader map. In that case no component is
            // notified and the window is still hidden.
            if (mCmptLoaderPair != null && mCmptLoaderPair.Values != null && mCmptLoaderPair.Values.Count > 0)
            {
                // Each loader gets its own try block, so an exception from one component is logged
                // and the loop still notifies the rest.
                for (int i = 0; i < mCmptLoaderPair.Values.Count; i++)
                {
                    try
                    {
                        mCmptLoaderPair.Values.ElementAt<IComponentLoader>(i).DataReceived(Encoding.UTF8.GetBytes("HideByHotkey"));
                    }
                    catch (Exception)
                    {
                        Log("Exception on notifying component the hotkey event.", false);
                    }
                }
            }
            // The window is minimized before Hide, so it comes back through the minimized state
            // when shown again.
            SetWindowState(WindowState.Minimized, "Action_Header_Close");

            if (Grid_Component.Visibility == Visibility.Visible)
            {
                Log($"Action_Header_Close : SetGridComponentVisibilityAndEnable(Collapsed)", false);
                SetGridComponentVisibilityAndEnable(Visibility.Collapsed);
                // Only a Connection selection is forgotten when the grid collapses. A selection of
                // any other menu button survives the close.
                if (mSelectedCmpt_FromMainMenu == btn_Connection)
                {
                    mSelectedCmpt_FromMainMenu = null;
                }
            }
        
            // Hide removes the window from the screen, and ShowInTaskbar false removes its taskbar
            // button as well.
            this.Hide();
            this.ShowInTaskbar = false;

            lock (syncLockObj)
            {
                mFlag_EnterFromHeader = true;
            }

            // FlushMemory is called last, after every hide step above has run.
            FlushMemory();
        }
        #endregion



        #region Header Logic
        /// <summary>
        /// Diagnostic only: writes the focus change to the console and changes no state.
        /// </summary>
        private void Imgbtn_bt_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"Imgbtn_bt_IsKeyboardFocusedChanged from {e.OldValue} to {e.NewValue}");
        }

        private void Imgbtn_min_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"Imgbtn_min_IsKeyboardFocusedChanged from {e.OldValue} to {e.NewValue}");
        }

        /// <summary>
        /// Up is swallowed so focus cannot leave the header upward, and Down posts a move into the
        /// content below. Left is handled only on the leftmost visible button. Example: with
        /// Bluetooth hidden and Wifi shown, Left on imgbtn_wifi moves focus left from the header
        /// panel, while Left on imgbtn_min falls through to default navigation.
        /// </summary>
        private void Header_Item_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"MainWindow : Header_Item_PreviewKeyDown: Key= {e.Key}");
            #region "三個 Button 上、下、左 的控制"
            // Marking Up as handled stops WPF's default directional navigation for this key.
            if (e.Key == Key.Up)
                e.Handled = true;
            else if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                // The Left cases grow stricter from left to right: imgbtn_bt always qualifies,
                // imgbtn_wifi only when Bluetooth is not visible, and imgbtn_min only when neither
                // Wifi nor Bluetooth is visible.
                if (sender is ImageButton)
                {
                    if (sender == imgbtn_bt)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        }), DispatcherPriority.Input);
                        e.Handled = true;
                    }
                    else if (sender == imgbtn_wifi && CurrentBluetoothVisibility != Visibility.Visible)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        }), DispatcherPriority.Input);
                        e.Handled = true;
                    }
                    else if (sender == imgbtn_min && CurrentWifiVisibility != Visibility.Visible && CurrentBluetoothVisibility != Visibility.Visible)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        }), DispatcherPriority.Input);
                        e.Handled = true;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Logging only. ImageButtons are named by their Name property and other elements by
        /// ToString, and the event is not handled.
        /// </summary>
        private void Sp_Header_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            #region show "old focus" and "new focus"
            string oldName = e.OldFocus?.ToString();
            string newName = e.NewFocus?.ToString();
            if (e.OldFocus is ImageButton)
            {
                oldName = (e.OldFocus as ImageButton).Name;
            }
            if (e.NewFocus is ImageButton)
            {
                newName = (e.NewFocus as ImageButton).Name;
            }
            Console.WriteLine($"Sp_Header_PreviewGotKeyboardFocus from {oldName} to {newName} : sender={(sender is StackPanel ? (sender as StackPanel).Name : sender)}");
            #endregion
        }
        private void Sp_Header_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"Sp_Header_IsKeyboardFocusWithinChanged from {e.OldValue} to {e.NewValue} ; sender={(sender is StackPanel ? (sender as StackPanel).Name : sender)}");
        }

        /// <summary>
        /// Marshals itself onto the UI thread, then shows or hides the minimize and close buttons
        /// together depending on GamingExperience.IsFseActive(). The caller text appears only in
        /// the log line.
        /// </summary>
        private void UpdateMinAndCloseButtonVisibility(string caller)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<string>(UpdateMinAndCloseButtonVisibility), DispatcherPriority.Input, caller);
                return;
            }
            if (GamingExperience.IsFseActive())
            {
                // Hidden rather than Collapsed keeps the space of both buttons, so the other
                // header buttons stay where they are.
                imgbtn_min.Visibility = Visibility.Hidden;
                imgbtn_close.Visibility = Visibility.Hidden;
                Log($"{caller}:Hide minimize button and close button.", true);
            }
            else
            {
                imgbtn_min.Visibility = Visibility.Visible;
                imgbtn_close.Visibility = Visibility.Visible;
                Log($"{caller}:Show minimize button and close button.", true);
            }
        }

        #endregion

        #region MainMenu Logic

        /// <summary>
        /// Every menu click handler follows the same order: record the sender as the selected
        /// button, stop the repeated focus thread, then switch component by name. UserScenario also
        /// sets Flag_UC_UserScen on the Settings loader, so that loader must be a
        /// UC_Settings.ComponentLoader.
        /// </summary>
        private void Btn_UserScenario_Click(object sender, RoutedEventArgs e)
        {
            (mCmptLoaderPair["Settings"] as UC_Settings.ComponentLoader).Flag_UC_UserScen = true;
            mSelectedCmpt_FromMainMenu = sender;
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("UserScenario", true);
        }
        private void Btn_ControlMode_Click(object sender, RoutedEventArgs e)
        {
            mSelectedCmpt_FromMainMenu = sender;
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("ControlMode", true);
        }
        /// <summary>
        /// When mFlag_EnterFromHeader is true, the sender is not recorded and false is passed to
        /// ChangeComponent. The red dot is cleared on any click, whatever the source.
        /// </summary>
        private void Btn_NewsAndUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (!mFlag_EnterFromHeader)
            {
                mSelectedCmpt_FromMainMenu = sender;
            }
            if (btn_NewsAndUpdate.ShowRedDot)
            {
                btn_NewsAndUpdate.ShowRedDot = false;//讓 User click 後就清掉小紅點
            }
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("NewsAndUpdate", !mFlag_EnterFromHeader);
        }
        private void Btn_OsdEditor_Click(object sender, RoutedEventArgs e)
        {
            mSelectedCmpt_FromMainMenu = sender;
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("OsdEditor", true);
        }
        /// <summary>
        /// Reached both from the menu and from Action_Header_WiFi. The header path sets
        /// mFlag_EnterFromHeader first, so btn_Connection is not recorded and ChangeComponent
        /// receives false.
        /// </summary>
        private void Btn_Connection_Click(object sender, RoutedEventArgs e)
        {
            if (!mFlag_EnterFromHeader)
            {
                mSelectedCmpt_FromMainMenu = sender;
            }
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("Connection", !mFlag_EnterFromHeader);
        }
        private void Btn_Settings_Click(object sender, RoutedEventArgs e)
        {
            mSelectedCmpt_FromMainMenu = sender;
            Stop_GetFocusRepeatedly_Thread();
            ChangeComponent("Settings", true);
        }

        /// <summary>
        /// Up posts a focus move out of the menu to the area above, and Down is swallowed so focus
        /// cannot move below the menu. Left and Right keep their default navigation between menu
        /// buttons.
        /// </summary>
        private void MainMenuItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// When focus enters a menu button from outside the menu, it is sent back to the button at
        /// mIndexOfFocusedMainMenuItem. The null checks only log and do not return early.
        /// </summary>
        private void MainMenu_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender == null)
                Log("MainMenu_PreviewGotKeyboardFocus: sender is null", false);
            if (e.OldFocus == null)
                Log("MainMenu_PreviewGotKeyboardFocus: e.OldFocus is null", false);
            if (mMenuButtonList == null)
                Log("MainMenu_PreviewGotKeyboardFocus: mMenuButtonList is null", false);

            Console.WriteLine($"MainMenu_PreviewGotKeyboardFocus, IsKeyboardFocusWithin={(sender as UIElement).IsKeyboardFocusWithin}");
            UIElement keyboardFocus;
            if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + keyboardFocus.ToString());
                #region special take for UserScenario
                // The case applies only to focus arriving from an element that is not a
                // MainMenuButton. Moving between menu buttons never reaches the redirect.
                if (e.NewFocus is MainMenuButton && !(e.OldFocus is MainMenuButton))//可以判斷
                {
                    // If the panel does not yet hold focus, this is an entry into the menu rather
                    // than a move inside it.
                    if (!Sp_MainMenu.IsKeyboardFocusWithin)
                        if (mMenuButtonList.Contains(e.NewFocus as MainMenuButton))
                        {
                            int index = mMenuButtonList.IndexOf(e.NewFocus as MainMenuButton);
                            // The width notification is raised before the index comparison, so it
                            // fires on every entry, even when no redirect follows.
                            OnPropertyChanged("WidthOfSelectedMainMenuButton");
                            if (mIndexOfFocusedMainMenuItem != index)
                            {
                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    // The lambda reads mIndexOfFocusedMainMenuItem when it runs,
                                    // not when it was queued.
                                    bool rtn = mMenuButtonList[mIndexOfFocusedMainMenuItem].Focus();
                                    Console.WriteLine($"MainMenu_PreviewGotKeyboardFocus : try to FOCUS on {mMenuButtonList[mIndexOfFocusedMainMenuItem]}= {rtn}");
                                }), DispatcherPriority.Input);

                                lock (syncLockObj)
                                {
                                    // Start and end positions are set to the same offset, the
                                    // index times one button slot. Example: index 2,
                                    // imgFrame.Width 100 and a margin Left of -10 give 2 × (100 +
                                    // 10) = 220.
                                    mStartPos_animation = mIndexOfFocusedMainMenuItem * (imgFrame.Width + Math.Abs(mMainMenuItem_GotFocus_Margin.Left));
                                    mEndPos_animation = mIndexOfFocusedMainMenuItem * (imgFrame.Width + Math.Abs(mMainMenuItem_GotFocus_Margin.Left));
                                }
                                // Handling the preview event cancels focus moving to the button
                                // the user arrived on, leaving only the posted Focus call.
                                e.Handled = true;
                            }
                        }

                }
                #endregion
            }


        }
        /// <summary>
        /// Logging only; the same pattern is used by the next two focus handlers.
        /// </summary>
        private void MainMenu_GotFocus(object sender, RoutedEventArgs e)
        {
            Console.WriteLine($"MainMenu_GotFocus, IsKeyboardFocusWithin={(sender as UIElement).IsKeyboardFocusWithin}");
            UIElement keyboardFocus;
            if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + keyboardFocus.ToString());

            }
        }
        private void MainMenu_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Console.WriteLine($"MainMenu_PreviewLostKeyboardFocus, IsKeyboardFocusWithin={(sender as UIElement).IsKeyboardFocusWithin}");
            UIElement keyboardFocus;
            if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + keyboardFocus.ToString());

            }
        }
        private void MainMenu_LostFocus(object sender, RoutedEventArgs e)
        {
            Console.WriteLine($"MainMenu_LostFocus, IsKeyboardFocusWithin={(sender as UIElement).IsKeyboardFocusWithin}");
            UIElement keyboardFocus;
            if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + keyboardFocus.ToString());

            }
        }
        /// <summary>
        /// Gaining focus-within plays the grow storyboard, and losing it plays the shrink
        /// storyboard and resets both animation positions to 0. Each storyboard is built once, with
        /// the 200 ms duration of its first use, and then reused.
        /// </summary>
        private void MainMenu_Container_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"MainMenu_Container_IsKeyboardFocusWithinChanged={(sender as UIElement).IsKeyboardFocusWithin}");
            UIElement keyboardFocus;
            if ((keyboardFocus = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ : Keyboard.FocusedElement= " + keyboardFocus.ToString());

            }

            TimeSpan timeSpan = TimeSpan.FromMilliseconds(200);
            if ((sender as UIElement).IsKeyboardFocusWithin == true)
            {
                // The storyboard is created lazily because the menu buttons and their templates
                // must already exist when the animations are attached.
                if (mStoryboard_MainMenu_GotFocus == null)
                    CreateStoryBoard_GotFocus(timeSpan);
                mStoryboard_MainMenu_GotFocus.Begin();

            }
            else
            {

                if (mStoryboard_MainMenu_LostFocus == null)
                    CreateStoryBoard_LostFocus(timeSpan);
                mStoryboard_MainMenu_LostFocus.Begin();
                lock (syncLockObj)
                {
                    mStartPos_animation = 0;
                    mEndPos_animation = 0;
                }
            }
            UIElement keyboardFocus2;
            if ((keyboardFocus2 = Keyboard.FocusedElement as UIElement) != null)
            {
                Console.WriteLine("MainMenu_ After IsKeyboardFocusWithinChanged process: Keyboard.FocusedElement= " + keyboardFocus2.ToString());

            }
        }

        /// <summary>
        /// No From value is set, so each animation starts from the property's current value, which
        /// lets a shrink interrupt a grow smoothly. The target is set as an object reference, so no
        /// name lookup is needed.
        /// </summary>
        private DoubleAnimation CreateDoubleAnimation(TimeSpan animationDuration, double toValue, PropertyPath propertyPath, DependencyObject dependencyObject)
        {
            var animation = new DoubleAnimation()
            {
                Duration = animationDuration,
                To = toValue
            };

            Storyboard.SetTargetProperty(animation, propertyPath);
            Storyboard.SetTarget(animation, dependencyObject);

            return animation;
        }
        /// <summary>
        /// Collects the grow animations into one storyboard: background border height, background
        /// frame opacity to 1, the height of each menu button and of its template part named
        /// "border", and the container margin. Each resource used must exist with the type it is
        /// cast to, since TryFindResource returns null when a key is not found.
        /// </summary>
        private void CreateStoryBoard_GotFocus(TimeSpan animationDuration)
        {
            // Create a storyboard for the animation
            mStoryboard_MainMenu_GotFocus = new Storyboard();
            mStoryboard_MainMenu_GotFocus.Completed += Storyboard_MainMenu_GotFocus_Completed;

            // Add animation for border height
            mStoryboard_MainMenu_GotFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("BorderHeight_mainMenuBackground_GotFocus"), new PropertyPath(FrameworkElement.HeightProperty), border_mainMenuBackground));

            // Add animation for background frame opacity
            mStoryboard_MainMenu_GotFocus.Children.Add(CreateDoubleAnimation(animationDuration, 1, new PropertyPath(UIElement.OpacityProperty), MainMenu_BackgroundFrame));

            for (int i = 0; i < mMenuButtonList.Count; i++)
            {
                // A button with an unset Height reports NaN, and a DoubleAnimation with no From
                // cannot start from NaN. The opposite-state height is assigned first so that the
                // animation has a real starting value.
                if (double.IsNaN(mMenuButtonList[i].Height))
                    mMenuButtonList[i].Height = (double)TryFindResource("MainMenuButton_Height_LostFocus");
                mStoryboard_MainMenu_GotFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("MainMenuButton_Height_GotFocus"), new PropertyPath(FrameworkElement.HeightProperty), mMenuButtonList[i]));
                // FindName on the template only finds the part if the template has been applied to
                // that button.
                var innerBorder = mMenuButtonList[i].Template.FindName("border", mMenuButtonList[i]) as Border;
                mStoryboard_MainMenu_GotFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("MainMenuButton_Height_GotFocus"), new PropertyPath(FrameworkElement.HeightProperty), innerBorder));
            }

            // Add animation for margin
            var marginAnimation = new ThicknessAnimation();
            // The margin animation uses a ThicknessAnimation with the same duration, so all parts
            // of the menu finish together.
            marginAnimation.Duration = animationDuration;
            marginAnimation.To = (Thickness)TryFindResource("MainMenuContainer_GotFocus_Margin");
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard.SetTarget(marginAnimation, Sp_MainMenu);
            mStoryboard_MainMenu_GotFocus.Children.Add(marginAnimation);
        }
        /// <summary>
        /// Mirrors the grow storyboard with the lost-focus resources, and the background frame
        /// fades to opacity 0.
        /// </summary>
        private void CreateStoryBoard_LostFocus(TimeSpan animationDuration)
        {
            // Create a storyboard for the animation
            mStoryboard_MainMenu_LostFocus = new Storyboard();
            mStoryboard_MainMenu_LostFocus.Completed += Storyboard_MainMenu_LostFocus_Completed;

            // Add animation for border height
            mStoryboard_MainMenu_LostFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("BorderHeight_mainMenuBackground_LostFocus"), new PropertyPath(FrameworkElement.HeightProperty), border_mainMenuBackground));

            // Add animation for background frame opacity
            mStoryboard_MainMenu_LostFocus.Children.Add(CreateDoubleAnimation(animationDuration, 0, new PropertyPath(UIElement.OpacityProperty), MainMenu_BackgroundFrame));

            for (int i = 0; i < mMenuButtonList.Count; i++)
            {
                // Here NaN is replaced with the got-focus height, because the shrink starts from
                // the expanded state.
                if (double.IsNaN(mMenuButtonList[i].Height))
                    mMenuButtonList[i].Height = (double)TryFindResource("MainMenuButton_Height_GotFocus");
                mStoryboard_MainMenu_LostFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("MainMenuButton_Height_LostFocus"), new PropertyPath(FrameworkElement.HeightProperty), mMenuButtonList[i]));
                var innerBorder = mMenuButtonList[i].Template.FindName("border", mMenuButtonList[i]) as Border;
                mStoryboard_MainMenu_LostFocus.Children.Add(CreateDoubleAnimation(animationDuration, (double)TryFindResource("MainMenuButton_Height_LostFocus"), new PropertyPath(FrameworkElement.HeightProperty), innerBorder));
            }

            // Add animation for margin
            var marginAnimation = new ThicknessAnimation();
            marginAnimation.Duration = animationDuration;
            marginAnimation.To = (Thickness)TryFindResource("MainMenuContainer_LostFocus_Margin");
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard.SetTarget(marginAnimation, Sp_MainMenu);
            mStoryboard_MainMenu_LostFocus.Children.Add(marginAnimation);
        }

        /// <summary>
        /// After the shrink finishes, the lost-focus margin is written as the container's local
        /// value and the background border switches to its lost-focus style.
        /// </summary>
        private void Storyboard_MainMenu_LostFocus_Completed(object sender, EventArgs e)
        {
            Console.WriteLine("Storyboard_MainMenu_LostFocus_Completed-----------------------");
            Sp_MainMenu.Margin = (Thickness)TryFindResource("MainMenuContainer_LostFocus_Margin");
            border_mainMenuBackground.Style = (Style)TryFindResource($"BorderStyle_MainMenuBackground_LostFocus");

        }

        /// <summary>
        /// After the grow finishes, the same is done with the got-focus margin and style, matching
        /// the end values of the animation.
        /// </summary>
        private void Storyboard_MainMenu_GotFocus_Completed(object sender, EventArgs e)
        {
            Console.WriteLine("Storyboard_MainMenu_GotFocus_Completed-----------------------");
            Sp_MainMenu.Margin = (Thickness)TryFindResource("MainMenuContainer_GotFocus_Margin");
            border_mainMenuBackground.Style = (Style)TryFindResource($"BorderStyle_MainMenuBackground_GotFocus");
        }
        #endregion

    }
}
