/*
 * Drives the main window's component area and its modal overlays, and runs its UI work on the
 * dispatcher thread. ChangeComponent shows a component page, connects that component's named-pipe
 * client when needed, and (when not clearing) pushes the outgoing page onto the parallel
 * PreviousComponents/PreviousComponentsName stacks that BackToPreviousComponent pops.
 * ForwardToComponent maps sub-page names to a host component by sending it a
 * "ChangeComponent;<name>" message before showing the host. Waiting, loading, footer and focus
 * handlers keep keyboard, mouse and touch input routed while overlays are up. CheckGDPRAndAutoRun
 * reads registry settings to pick which consent or auto-run overlay to show, and answers are
 * written through a named-pipe message to a main service; shared DataCenter flags are written
 * under syncLockObj.
 */
using NamedPipeRpc;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UC_GameLibrary;
using UC_LiveUpdate;
using UC_NewsAndUpdate;
using UC_Settings;
using UC_UserScenario;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using SharedData;
using Window = System.Windows.Window;

namespace NormeLor
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        /// <summary>
        /// Replaces the page in Grid_Component with the component registered under cmptName; with
        /// flagToClearChildren false the outgoing page is kept on the back stack so
        /// BackToPreviousComponent can restore it.
        /// </summary>
        private void ChangeComponent(string cmptName, bool flagToClearChildren = true)
        {
            // Calls from other threads are re-queued at Input priority with the same arguments, so
            // the switch happens later and the caller returns right away.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action<string, bool>(ChangeComponent), DispatcherPriority.Input, cmptName, flagToClearChildren);
                return;
            }

            try
            {
                lock (syncLockObj)
                {
                    // Marks that the user has entered a component page; the flag lives in shared
                    // DataCenter state, so it is set under the shared lock.
                    DataCenter.Flag_UserDidEnteredComponent = true;
                }

                var cnt = Grid_Component.Children.Count;
                // Clearing drops the current page without recording it, so Back cannot return to
                // it and falls through to the main UI once the stack is empty.
                if (flagToClearChildren)
                {
                    Grid_Component.Children.Clear();
                    mCurrentComponentName = "";
                }
                else if (Grid_Component.Children.Count > 0 && cmptName.IgnoreCaseEquals(mCurrentComponentName) == false)
                {
                    // Only the last child is kept as the page to go back to. When cmptName matches
                    // the current page (case-insensitive), neither the grid nor the stack is
                    // touched.
                    var uiElm = Grid_Component.Children[Grid_Component.Children.Count - 1];
                    var uiElmName = mCurrentComponentName;
                    Grid_Component.Children.Clear();
                    mCurrentComponentName = "";
                    if (PreviousComponents.Contains(uiElm))
                    {
                        PreviousComponents.Add(uiElm);
                        // The name pushed is the name of the page being pushed, not the target
                        // page. BackToPreviousComponent reads this list back as the name
                        // of the restored page.
                        PreviousComponentsName.Add(uiElmName);
                    }
                    else
                    {
                        // Both lists are pushed together; BackToPreviousComponent pops them as a
                        // pair and relies on equal counts.
                        PreviousComponents.Add(uiElm);
                        PreviousComponentsName.Add(uiElmName);
                    }
                }

                // An unknown cmptName throws KeyNotFoundException here and is only logged; by then
                // the grid may already be cleared, which leaves the area empty.
                if(mCmptNpcPair[cmptName].IsConnected() == false)
                {
                    // The pipe name is NPS_Prefix joined with the loader's ComponentName(), and
                    // the connection is opened only the first time the page is shown or after it
                    // drops.
                    var npsName = NPS_Prefix + mCmptLoaderPair[cmptName].ComponentName();
                    mCmptNpcPair[cmptName].Connect(npsName);
                }

                // The loader puts its content into Grid_Component under the first entry of its
                // DisplayName() list.
                mCmptLoaderPair[cmptName].MapToContent(mCmptLoaderPair[cmptName].DisplayName()[0], Grid_Component);
                mCurrentComponentName = cmptName;
                // Showing the grid also disables the main menu and game library, which routes
                // input to the component.
                SetGridComponentVisibilityAndEnable(Visibility.Visible);
            }
            catch (Exception ex)
            {
                Log("Exception on ChangeComponent : " + ex.Message);
            }

            // Runs after both success and a logged exception, because it sits outside the try
            // block.
            FlushMemory();
        }

        /// <summary>
        /// Names that appear in none of the lists below are ignored without any log.
        /// </summary>
        private void ForwardToComponent(string cmptName)
        {
            if (cmptName.Equals("UserScenario") ||
                cmptName.Equals("ControlMode") ||
                cmptName.Equals("OsdEditor") ||
                cmptName.Equals("Settings") ||
                cmptName.Equals("Connection"))
            {
                // These are top-level pages, so they are opened directly and the current page is
                // pushed for Back.
                ChangeComponent(cmptName, false);
            }
            else if (cmptName.Equals("AiEngine") ||
                     cmptName.Equals("MysticLight") ||
                     cmptName.Equals("Nahimic") ||
                     cmptName.Equals("NoiseCancellation") ||
                     cmptName.Equals("MediaGallery") ||
                     cmptName.Equals("SystemInfo") ||
                     cmptName.Equals("Storage") ||
                     cmptName.Equals("Battery") ||
                     cmptName.Equals("Service") ||
                     cmptName.Equals("GeneralSettings"))
            {
                // Sub-pages of the settings host: the host first receives "ChangeComponent;<name>"
                // so it opens that section, then it is shown. For example "Battery" sends
                // "ChangeComponent;Battery" to "Settings". Both steps are queued together so they
                // run in that order on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mCmptLoaderPair["Settings"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
                    ChangeComponent("Settings", false);
                }), DispatcherPriority.Input);
            }
            else if (cmptName.Equals("Wifi") || cmptName.Equals("Bluetooth"))
            {
                // "Wifi" and "Bluetooth" are hosted by the "Connection" component in the same way.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mCmptLoaderPair["Connection"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
                    ChangeComponent("Connection", false);
                }), DispatcherPriority.Input);
            }
            else if (cmptName.Equals("LiveUpdate"))
            {
                // "LiveUpdate" is a section of the "NewsAndUpdate" component.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mCmptLoaderPair["NewsAndUpdate"].DataReceived(Encoding.UTF8.GetBytes("ChangeComponent;" + cmptName));
                    ChangeComponent("NewsAndUpdate", false);
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Pops the most recent page off the back stack and shows it again, restoring keyboard
        /// focus; with an empty stack it returns to the main UI.
        /// </summary>
        private void BackToPreviousComponent()
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action(BackToPreviousComponent), DispatcherPriority.Input);
                return;
            }

            try
            {
                if (PreviousComponents.Count > 0)
                {
                    // The stored UIElement instance is re-added as it is, so the page keeps the
                    // state it had when it was pushed.
                    var prevUiElm = PreviousComponents[PreviousComponents.Count - 1];
                    PreviousComponents.RemoveAt(PreviousComponents.Count - 1);
                    var prevUiName = PreviousComponentsName[PreviousComponentsName.Count - 1];
                    PreviousComponentsName.RemoveAt(PreviousComponentsName.Count - 1);
                    Grid_Component.Children.Clear();
                    // The name is reset while the grid is empty and then set to the popped name,
                    // so the two stay in step.
                    mCurrentComponentName = "";
                    Grid_Component.Children.Add(prevUiElm);
                    mCurrentComponentName = prevUiName;
                    if (Grid_Component.Children.Count > 0)
                    {
                        // The restored page may not hold keyboard focus. The fallbacks run in
                        // order: focus the page, then its first focusable descendant, then move
                        // down from the header bar. Each step runs only if the one before it
                        // returned false.
                        if (Grid_Component.Children[0].IsKeyboardFocusWithin == false)
                        {
                            Console.WriteLine($"KeyboardFocus Is NOT Within {Grid_Component.Children[0]}");
                            var result = Grid_Component.Children[0].Focus();
                            Console.WriteLine($"Try to Focus(), result = {result}");
                            if (result == false)
                            {
                                result = Grid_Component.Children[0].MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                                Console.WriteLine($"Try to Children.MoveFocus().First, result = {result}");
                                if (result == false)
                                {
                                    result = Sp_Header.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                                    Console.WriteLine($"Try to Sp_Header.MoveFocus().Down, result = {result}");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no history left, Back leaves the component area altogether.
                    ReturnToMainUI();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on BackToPreviousComponent : " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the window state on the UI thread; caller is only a prefix for the log line, so
        /// "Tray" logs "Tray : Set WindowState to Minimized".
        /// </summary>
        private void SetWindowState(WindowState state, string caller = "")
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action<WindowState, string>(SetWindowState), DispatcherPriority.Input, state, caller);
                return;
            }

            try
            {
                Log(string.Format("{0}Set WindowState to {1}", string.IsNullOrEmpty(caller) ? "" : caller + " : ", state));
                WindowState = state;
            }
            catch (Exception ex)
            {
                Log("Exception on SetWindowState : " + ex.Message);
            }
        }

        /// <summary>
        /// A thread-safe visibility setter; calls from other threads are queued, so the change is
        /// not visible yet when the call returns.
        /// </summary>
        private void SetUiElementVisibility(UIElement uIElement, Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action<UIElement, Visibility>(SetUiElementVisibility), DispatcherPriority.Input, uIElement, visibility);
                return;
            }

            try
            {
                uIElement.Visibility = visibility;
            }
            catch (Exception ex)
            {
                Log("Exception on SetUiElementVisibility : " + ex.Message);
            }
        }

        /// <summary>
        /// Switches between the component page and the entry UI. Any value other than Visible
        /// (Hidden or Collapsed) takes the entry-UI branch.
        /// </summary>
        private void SetGridComponentVisibilityAndEnable(Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(new Action<Visibility>(SetGridComponentVisibilityAndEnable), DispatcherPriority.Input, visibility);
                return;
            }

            if (visibility == Visibility.Visible)
            {
                // While a component is showing, the main menu and game library are disabled so
                // they cannot take focus or clicks behind it; isInEntryUI records which mode is
                // active for other threads.
                Sp_MainMenu.IsEnabled = false;
                Grid_GameLibrary.IsEnabled = false;
                lock (syncLockObj)
                {
                    isInEntryUI = false;
                }
                ChangeHeaderBarToDarkThemeInLightThemeSetting();
            }
            else
            {
                // Returning to the entry UI re-enables the menu and library and discards the
                // component page, so no back-stack entry is made here.
                Sp_MainMenu.IsEnabled = true;
                Grid_GameLibrary.IsEnabled = true;
                lock (syncLockObj)
                {
                    isInEntryUI = true;
                }
                ChangeHeaderBarToDarkThemeInLightThemeSetting();
                // Workaround to stop UserScenario timer when navigated timeout.
                if (Grid_Component.Children.Count > 0 && Grid_Component.Children[0] is UC_UserScenario.UC_UserScenario)
                {
                    (Grid_Component.Children[0] as UC_UserScenario.UC_UserScenario).RaiseEvent(new RoutedEventArgs { RoutedEvent = FrameworkElement.UnloadedEvent });
                    var backupUsUI = Grid_Component.Children[0] as UC_UserScenario.UC_UserScenario;
                    if (backupUsUI != null)
                    {
                        var usUI = (UC_UserScenario.UC_UserScenario)backupUsUI;
                        Grid_Component.Children.Clear();
                        mCurrentComponentName = "";
                    }
                }
                // Clears any page that is not the user-scenario control; for that control the grid
                // was already cleared above after the raised Unloaded event.
                Grid_Component.Children.Clear();
                mCurrentComponentName = "";
            }
            // Visibility is applied last, after the children and enabled states have been set.
            Grid_Component.Visibility = visibility;
        }

        /// <summary>
        /// Returns the focused element, preferring FocusManager's logical focus in the main window
        /// over Keyboard.FocusedElement; returns null when neither is a UIElement.
        /// </summary>
        private UIElement GetFocusedUiElement()
        {
            var uiElmFromFocusManager = FocusManager.GetFocusedElement(Application.Current.MainWindow) as UIElement;
            if (uiElmFromFocusManager != null)
            {
                Console.WriteLine($"MainWindow : FocusManager.GetFocusedElement()= {uiElmFromFocusManager}"
                    + $" , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
            }
            var uiElmFromKeyboard = Keyboard.FocusedElement as UIElement;
            if (uiElmFromKeyboard != null)
            {
                Console.WriteLine($"MainWindow : Keyboard.FocusedElement= {uiElmFromKeyboard.ToString()}"
                    + $" , this.IsKeyboardFocusWithin= {this.IsKeyboardFocusWithin}");
            }
            if (uiElmFromFocusManager != null)
            { 
                return uiElmFromFocusManager; 
            }
            if (uiElmFromKeyboard != null)
            {
                return uiElmFromKeyboard;
            }
            return null;
        }

        /// <summary>
        /// Clicks inside the content band restore focus to the game library when focus has drifted
        /// out of the menu and header.
        /// </summary>
        private void GridRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            try
            {
                var currPoint = e.GetPosition(Grid_Root);
                Log("---- GridRoot MouseLeftButtonDown at (" + currPoint.X.ToString("0.00") + ", " + currPoint.Y.ToString("0.00") + ")");
                Console.WriteLine("---- GridRoot MouseLeftButtonDown at (" + currPoint.X.ToString("0.00") + ", " + currPoint.Y.ToString("0.00") + ")");
                // The band lies strictly between the header height and DataCenter.DefaultHeight
                // minus the footer height; for example a 80 high header, 1080 default height and
                // 60 high footer accept 80 < Y < 1020. A NaN Height makes the comparisons false,
                // so nothing happens.
                if (currPoint.Y > Sp_Header.Height && currPoint.Y < DataCenter.DefaultHeight - grid_footer.Height)
                {
                    CheckAndMoveFocusToGameLibrary();
                }
            }
            catch (Exception ex)
            {
                // Errors here are written only to the console, not to the log.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The touch version of the mouse handler, with the same band test done as two nested
        /// checks.
        /// </summary>
        private void GridRoot_TouchDown(object sender, TouchEventArgs e)
        {
            var touchPoint = e.GetTouchPoint(Grid_Root);
            if (touchPoint != null)
            {
                Log("---- GridRoot TouchDown on (" + touchPoint.Position.X.ToString("0.00") + ", " + touchPoint.Position.Y.ToString("0.00") + ")");
                Console.WriteLine("---- GridRoot TouchDown on (" + touchPoint.Position.X.ToString("0.00") + ", " + touchPoint.Position.Y.ToString("0.00") + ")");
                if (touchPoint.Position.Y > Sp_Header.Height)
                {
                    if (touchPoint.Position.Y < DataCenter.DefaultHeight - grid_footer.Height)
                    {
                        CheckAndMoveFocusToGameLibrary();
                    }
                }
            }
        }

        /// <summary>
        /// Moves focus to the game library only when the window holds keyboard focus, no component
        /// page is up (Grid_Component is Collapsed), and neither the main menu nor the header
        /// contains the focus.
        /// </summary>
        private void CheckAndMoveFocusToGameLibrary()
        {
            try
            {
                if (this.IsKeyboardFocusWithin && Grid_Component.Visibility == Visibility.Collapsed)
                {
                    if (Sp_MainMenu.IsKeyboardFocusWithin == false && Sp_Header.IsKeyboardFocusWithin == false)
                    {
                        Log("The Focus is missing from Main Menu and Header.");
                        Console.WriteLine("The Focus is missing from Main Menu and Header.");
                        MoveFocusToGameLibrary("CheckAndMoveFocusToGameLibrary");
                    }
                    else
                    {
                        // Focus already in menu or header is left alone; the log names whichever
                        // of the two holds it.
                        Log("KeyboardFocusWithin:" + (Sp_MainMenu.IsKeyboardFocusWithin == true ? "MainMenu" : "") + " " + (Sp_Header.IsKeyboardFocusWithin == true ? "HeaderBar" : ""));
                        Console.WriteLine("KeyboardFocusWithin:" + (Sp_MainMenu.IsKeyboardFocusWithin == true ? "MainMenu" : "") + " " + (Sp_Header.IsKeyboardFocusWithin == true ? "HeaderBar" : ""));
                    }
                }
            }

            catch (Exception ex)
            {
                Log("Exception on CheckAndMoveFocusToGameLibrary() : " + ex.Message);
            }
        }

        private void Grid_Component_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Used only for tracing; sender is assumed to be a UIElement.
        /// </summary>
        private void Grid_GameLibrary_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"Grid_GameLibrary_IsKeyboardFocusWithinChanged={(sender as UIElement).IsKeyboardFocusWithin}");
            Log($"---- Grid GameLibrary IsKeyboardFocusWithinChanged={(sender as UIElement).IsKeyboardFocusWithin}");
        }

        private void Grid_Component_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine($"MainWindow:Grid_Component_PreviewKeyDown: Key= {e.Key}");
        }

        private void Grid_Component_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine($"MainWindow:Grid_Component_IsKeyboardFocusedChanged={(sender as UIElement).IsKeyboardFocusWithin}");
        }

        /// <summary>
        /// Cancels a cancellable wait. The component that started the wait is told
        /// "UserCancelWaiting"; if it cannot be found, every loaded component is told. Then the
        /// overlay is hidden.
        /// </summary>
        private void HideWaiting_Cancellable()
        {
            var btnIndex = DataCenter.Sender_Of_ShowWaiting_Cancellable;
            // The sender may be stored with a "UC_" prefix, so the exact key is tried first and
            // then the prefix-stripped one. For example "UC_Settings" falls back to the "Settings"
            // key.
            if (string.IsNullOrEmpty(DataCenter.Sender_Of_ShowWaiting_Cancellable) == false &&
                (mCmptLoaderPair.ContainsKey(btnIndex) ||
                 mCmptLoaderPair.ContainsKey(btnIndex.Replace("UC_", ""))))
            {
                try
                {
                    if (mCmptLoaderPair.ContainsKey(btnIndex) == false)
                    {
                        btnIndex = btnIndex.Replace("UC_", "");
                    }
                    mCmptLoaderPair[btnIndex].DataReceived(Encoding.UTF8.GetBytes("UserCancelWaiting"));
                }
                catch (Exception ex)
                {
                    Log("Exception on Grid_Waiting_PreviewKeyDown sending 'UserCancelWaiting' to component '" + DataCenter.Sender_Of_ShowWaiting_Cancellable + "' : " + ex.Message);
                }
            }
            else
            {
                // Each component is messaged in its own try block so one failing component does
                // not stop the rest.
                foreach (var item in mCmptLoaderPair)
                {
                    try
                    {
                        item.Value.DataReceived(Encoding.UTF8.GetBytes("UserCancelWaiting"));
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on Grid_Waiting_PreviewKeyDown sending 'UserCancelWaiting' to component '" + item.Key + "' : " + ex.Message);
                    }
                }
            }
            // The flag and sender are reset under the lock before the overlay is hidden, so a new
            // ShowWaiting request cannot be matched against the old sender.
            lock (syncLockObj)
            {
                DataCenter.Flag_ShowWaiting_Cancellable = false;
                DataCenter.Sender_Of_ShowWaiting_Cancellable = "";
            }
            SetUiElementVisibility(Grid_Waiting, Visibility.Collapsed);
            SetUiElementVisibility(grid_footer_CancellableWaiting, Visibility.Collapsed);
        }

        /// <summary>
        /// Every key is swallowed while the waiting overlay has focus; only Escape does anything,
        /// and only when the wait is cancellable.
        /// </summary>
        private void Grid_Waiting_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (DataCenter.Flag_ShowWaiting_Cancellable)
                {
                    HideWaiting_Cancellable();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Window-level guard that blocks all keys from reaching pages under a visible waiting
        /// overlay, whatever element holds focus.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Grid_Waiting.IsVisible)
            {
                if (e.Key == Key.Escape)
                {
                    if (DataCenter.Flag_ShowWaiting_Cancellable)
                    {
                        HideWaiting_Cancellable();
                    }
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The animation is created once and reused; it turns the loading image through 360 degrees
        /// every 1.5 s and repeats forever.
        /// </summary>
        private void StartLoadingAnimation()
        {
            if (mLoadingImageAnimation == null)
            {
                mLoadingImageAnimation = new DoubleAnimation
                {
                    From = 0.0,
                    To = 360,
                    Duration = new Duration(TimeSpan.FromMilliseconds(1500)),
                    RepeatBehavior = RepeatBehavior.Forever
                };
            }
            // Starting again on the same property replaces any running clock, so repeated calls do
            // not stack rotations.
            imgLoadingRotateTransform.BeginAnimation(RotateTransform.AngleProperty, mLoadingImageAnimation);
        }

        private void Img_loading_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                StartLoadingAnimation();
            }
            else
            {
                // Passing null removes the animation from the angle property, which stops the
                // rotation while the image is hidden.
                imgLoadingRotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        private void Grid_WarningMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_WarningMessage_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Btn_warningMsg_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Btn_warningMsg_Ok_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// WPF also raises a promoted mouse event for a touch, so a mouse-down within 200 ms of the
        /// last footer touch is ignored. For example, a mouse-down 50 ms after the touch is skipped
        /// because Footer_TouchDown already fired the click.
        /// </summary>
        private void Footer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Workaround for 2 quick MouseLeftButtonDown events
            if ((DateTime.Now.Subtract(dt_Footer_TouchDown)).TotalMilliseconds > 200)
            {
                ClickEventOnFooter();
            }
        }

        private void Footer_TouchDown(object sender, TouchEventArgs e)
        {
            // The timestamp is stored before the click so that the promoted mouse event can
            // compare against it.
            dt_Footer_TouchDown = DateTime.Now;
            ClickEventOnFooter();
        }

        /// <summary>
        /// Fires Click on whichever menu button has focus; menu buttons are checked before header
        /// buttons, and nothing happens if neither list has a focused button.
        /// </summary>
        private void ClickEventOnFooter()
        {
            if (mMenuButtonList.Any(x => x.IsFocused))
            {
                mMenuButtonList.Find(x => x.IsFocused)
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (mHeaderButtonList.Any(x => x.IsFocused))
            {
                mHeaderButtonList.Find(x => x.IsFocused)
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            } 
            else
            {
                Log("No menu item focused.");
            }
        }

        /// <summary>
        /// Same 200 ms touch/mouse guard as the main footer, with its own timestamp, so the two
        /// footers do not suppress each other.
        /// </summary>
        private void Footer_CancellableWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Workaround for 2 quick MouseLeftButtonDown events
            if ((DateTime.Now.Subtract(dt_Footer_CancellableWaiting_TouchDown)).TotalMilliseconds > 200)
            {
                ClickEventOnFooter_CancellableWaiting();
            }
        }

        private void Footer_CancellableWaiting_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_CancellableWaiting_TouchDown = DateTime.Now;
            ClickEventOnFooter_CancellableWaiting();
        }

        /// <summary>
        /// The footer button cancels the wait only while the cancellable flag is set; otherwise it
        /// just logs.
        /// </summary>
        private void ClickEventOnFooter_CancellableWaiting()
        {
            if (DataCenter.Flag_ShowWaiting_Cancellable)
            {
                HideWaiting_Cancellable();
            }
            else
            {
                Log("Waiting_Cancellable is Hiidden.");
            }
        }

        /// <summary>
        /// Runs the startup checks: the first consent grid is shown when its registry value is
        /// missing or empty; otherwise the terms-of-use value decides between recording acceptance
        /// and showing the second grid. After that the AutoRun value is resolved.
        /// </summary>
        private void CheckGDPRAndAutoRun()
        {
            // Accepted GDPR?
            try
            {
                // A missing value and an empty string both count as not yet answered.
                if (string.IsNullOrEmpty(API.GetRegValue("HKEY_CURRENT_USER\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings", "AcceptGDPR", "") as string))
                {
                    ShowGridGDPR();
                }
                else
                {
                    try
                    {
                        var regValInPELRAVELGamingApp = (API.GetRegValue("HKEY_CURRENT_USER\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings", "AcceptTermsOfUse", "") as string);
                        // An empty terms-of-use value is recorded as accepted; a value starting
                        // with "0" shows the second grid; any other value is also recorded as
                        // accepted.
                        if (string.IsNullOrEmpty(regValInPELRAVELGamingApp))
                        {
                            SetUpTermsOfUseAnswer(true);
                        }
                        else
                        {
                            if (regValInPELRAVELGamingApp.StartsWith("0"))
                            {
                                ShowGridGDPR2();
                            }
                            else
                            {
                                SetUpTermsOfUseAnswer(true);
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on checking GDPR2 - Terms of Use settings. " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch is separate from the AutoRun check below, so a failed consent check
                // still lets AutoRun be evaluated.
                Log("Exception on checking GDPR settings. " + ex.Message);
            }

            // Enabled AutoRun?
            try
            {
                // AutoRun is read from the machine hive, while the consent values come from the
                // user hive.
                var regValInAppSettingsMode = (API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings", "AutoRun", "") as string);
                if (string.IsNullOrEmpty(regValInAppSettingsMode))
                {
                    // With no stored value, the default depends on GamingExperience.IsFseActive():
                    // active gives "0" (off), otherwise "1" (on). The choice is written back and
                    // also used for the flag below.
                    if (GamingExperience.IsFseActive())
                    {
                        regValInAppSettingsMode = "0";
                        SetUpAutoRunAnswer(false);
                    }
                    else
                    {
                        regValInAppSettingsMode = "1";
                        SetUpAutoRunAnswer(true);
                    }                    
                }
                if (string.IsNullOrEmpty(regValInAppSettingsMode))
                {
                    // When a consent grid is on screen, the auto-run overlay is deferred through
                    // needToShowGridAutoRun instead of stacking on top of it.
                    if (Grid_GDPR_1.Visibility == Visibility.Visible ||
                        Grid_GDPR_2.Visibility == Visibility.Visible)
                    {
                        needToShowGridAutoRun = true;
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Grid_AutoRun.Visibility = Visibility.Visible;
                            var lastResult = btn_autoRun_Yes.Focus();
                            Log($"---- btn_autoRun_Yes : Focus()= {lastResult}");
                        }), DispatcherPriority.Input);
                    }                        
                }
                else
                {
                    // "1" turns auto-run on; "0" and any other value turn it off.
                    if (regValInAppSettingsMode.IgnoreCaseEquals("1"))
                    {
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_IsAutoRun = true;
                        }
                    }
                    else if (regValInAppSettingsMode.IgnoreCaseEquals("0"))
                    {
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_IsAutoRun = false;
                        }
                    }
                    else
                    {
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_IsAutoRun = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Exception on checking AutoRun settings. " + ex.Message);
            }
        }

        private void Grid_AutoRun_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Saves the answer, closes the overlay, and then either shows the update-Game-Bar overlay
        /// or returns focus to the game library. mIsSupportedNewUI is read after
        /// CheckGameBarVersion runs.
        /// </summary>
        private void Btn_autoRun_Yes_Click(object sender, RoutedEventArgs e)
        {
            SetUpAutoRunAnswer(true);

            Grid_AutoRun.Visibility = Visibility.Collapsed;
            CheckGameBarVersion();
            if (mIsSupportedNewUI == false)
            {
                ShowGridUpdateGameBar();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MoveFocusToGameLibrary("Btn_autoRun_Yes_Click");
                }), DispatcherPriority.Input);
            }

        }

        /// <summary>
        /// Same flow as the Yes button with a false answer.
        /// </summary>
        private void Btn_autoRun_No_Click(object sender, RoutedEventArgs e)
        {
            SetUpAutoRunAnswer(false);

            Grid_AutoRun.Visibility = Visibility.Collapsed;
            CheckGameBarVersion();
            if (mIsSupportedNewUI == false)
            {
                ShowGridUpdateGameBar();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MoveFocusToGameLibrary("Btn_autoRun_No_Click");
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Saves the auto-run choice by sending a registry write request to the main service pipe
        /// instead of writing the registry here.
        /// </summary>
        private void SetUpAutoRunAnswer(bool wantToAutoRun)
        {
            try
            {
                // The pipe client is created and connected lazily on first use and then reused.
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv");
                }
                var autoRunVal = wantToAutoRun ? "1" : "0";
                // The message holds semicolon-separated fields: sender, command, key path, value
                // name, type, value. For example false ends with ";AutoRun;string;0".
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(
                    "MainWindow;" +
                    "SetRegValue;" +
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings;" +
                    "AutoRun;" +
                    "string;" +
                    $"{autoRunVal}"));
            }
            catch (Exception ex)
            {
                Log("Exception on SetUpAutoRunAnswer : " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps keyboard control inside the two-button dialog: Right moves to No, Enter/Space
        /// confirm, and every other key (Tab and arrows included) is swallowed.
        /// </summary>
        private void Btn_autoRun_Yes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                // The focus move is queued so it runs after this key event has finished routing.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_autoRun_No.Focus();
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_autoRun_Yes_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirror of the Yes handler: Left returns to Yes, and all other keys are swallowed.
        /// </summary>
        private void Btn_autoRun_No_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_autoRun_Yes.Focus();
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_autoRun_No_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// If focus leaves the overlay while it is still visible, it is pulled back to the Yes
        /// button.
        /// </summary>
        private void Grid_AutoRun_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false && Grid_AutoRun.IsVisible)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_autoRun_Yes.Focus();
                }), DispatcherPriority.Input);
            }
        }

        private void Grid_GDPR_1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// On the first consent page, Up goes to the first available of the checkbox, the visible
        /// scroll-to-end button, and the scroll viewer; Right goes to the scroll viewer; other keys
        /// are swallowed.
        /// </summary>
        private void Btn_gdprPrivacy_Next_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (chkBox_gdprPrivacy.IsEnabled)
                    {
                        chkBox_gdprPrivacy.Focus();
                    }
                    else if (btn_gdprPrivacy_ScrollToTheEnd.IsEnabled && btn_gdprPrivacy_ScrollToTheEnd.Visibility == Visibility.Visible)
                    {
                        btn_gdprPrivacy_ScrollToTheEnd.Focus();
                    }
                    else
                    {
                        scrollViewer_GDPR_1.Focus();
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                // Unlike the Up branch, this focus change happens right away rather than being
                // queued.
                scrollViewer_GDPR_1.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Space)
            {
                Btn_gdprPrivacy_Next_Click(null, null);
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Records the checkbox answer, stores a false terms-of-use answer before the second page
        /// is shown, and then switches to that page.
        /// </summary>
        private void Btn_gdprPrivacy_Next_Click(object sender, RoutedEventArgs e)
        {
            SetUpGdprAnswer(chkBox_gdprPrivacy.IsChecked.Value);
            SetUpTermsOfUseAnswer(false);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid_GDPR_1.Visibility = Visibility.Collapsed;
                Grid_GDPR_2.Visibility = Visibility.Visible;
                // Focus goes to the scroll viewer first; if that fails it goes to the first
                // enabled of the checkbox, the OK button and the Quit button.
                if (scrollViewer_GDPR_2.Focus() == false)
                {
                    if (chkBox_gdpr.IsEnabled)
                    {
                        chkBox_gdpr.Focus();
                    }
                    else if (btn_gdprServiceTerms_Ok.IsEnabled)
                    {
                        btn_gdprServiceTerms_Ok.Focus();
                    }
                    else if (btn_gdprServiceTerms_Quit.IsEnabled)
                    {
                        btn_gdprServiceTerms_Quit.Focus();
                    }
                }
            }), DispatcherPriority.Input);

        }
    }
}
