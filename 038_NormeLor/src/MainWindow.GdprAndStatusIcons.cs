/*
 * Runs two consent screens and keeps a set of status-bar bindings current. On the first screen,
 * reaching the bottom of the text enables the checkbox and the Next button. On the second,
 * reaching the bottom enables a checkbox, and checking it enables OK. OK sends the acceptance to a
 * named-pipe server and then picks the next screen; Quit sends the checkbox state and ends the
 * process. Most focus moves are queued on the Dispatcher at Input priority. A minute-boundary WMI
 * watcher, battery reports and a registry watcher feed the clock, battery icon and airplane
 * indicator; audio endpoint notifications are only written to the console.
 */
using Newtonsoft.Json;
using NAudio.CoreAudioApi;
using SharedData;
using System;
using System.ComponentModel;
using System.Data;
using System.IO.MemoryMappedFiles;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Diagnostics;
using Windows.Devices.WiFi;
using System.Windows.Threading;
using System.Windows.Interop;
using Task = System.Threading.Tasks.Task;
using System.Diagnostics.Eventing.Reader;
using System.Security.Principal;
using System.Threading.Tasks;

namespace NormeLor
{
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged,
            NAudio.CoreAudioApi.Interfaces.IMMNotificationClient
        {
        #region GDPR 1
        /// <summary>
        /// Arrow-key handling for the first consent text. Left leaves the text for the first usable
        /// control in the order scroll-to-end button, checkbox, Next. Down scrolls by a fixed step
        /// and moves focus on once the bottom is reached. Other keys are left unhandled, so the
        /// ScrollViewer's own key handling still applies to them.
        /// </summary>
        private void ScrollViewer_GDPR_1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                // The focus change is queued at Input priority, so it runs after this key event
                // has finished routing instead of in the middle of it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The shortcut button is a target only while it is both enabled and visible.
                    // It is collapsed once the end of the text has been reached, and the next
                    // choice is then the checkbox.
                    if ((btn_gdprPrivacy_ScrollToTheEnd.IsEnabled) && btn_gdprPrivacy_ScrollToTheEnd.Visibility == Visibility.Visible)
                    {
                        btn_gdprPrivacy_ScrollToTheEnd.Focus();
                    }
                    else if (chkBox_gdprPrivacy.IsEnabled)
                    {
                        chkBox_gdprPrivacy.Focus();
                    }
                    else
                    {
                        btn_gdprPrivacy_Next.Focus();
                    }

                }), DispatcherPriority.Input);
                // Marking Left as handled stops the ScrollViewer from also treating it as a
                // horizontal scroll.
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                try
                {
                    ScrollViewer sv = sender as ScrollViewer;

                    // Adds the fixed step to the current offset. For example, offset 380 with a
                    // step of 50 requests 430.
                    sv.ScrollToVerticalOffset(sv.VerticalOffset + ScrollViewerVerticalOffsetIncrement);

                    // Pulls an offset that reads past the end back to ScrollableHeight. In the
                    // example, with a scrollable height of 400, 430 becomes 400.
                    if (sv.VerticalOffset > sv.ScrollableHeight)
                    {
                        sv.ScrollToVerticalOffset(sv.ScrollableHeight);
                    }

                    // At the bottom, focus leaves the text and Down is consumed. Above the bottom,
                    // Down is not marked handled, so it also reaches the ScrollViewer.
                    if (sv.VerticalOffset >= sv.ScrollableHeight)
                    {

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if ((btn_gdprPrivacy_ScrollToTheEnd.IsEnabled) && btn_gdprPrivacy_ScrollToTheEnd.Visibility == Visibility.Visible)
                            {
                                btn_gdprPrivacy_ScrollToTheEnd.Focus();
                            }
                            else if (chkBox_gdprPrivacy.IsEnabled)
                            {
                                chkBox_gdprPrivacy.Focus();
                            }
                            else
                            {
                                btn_gdprPrivacy_Next.Focus();
                            }

                        }), DispatcherPriority.Input);
                        e.Handled = true;
                        return;
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlocks the first screen when the offset equals ScrollableHeight, whether that comes
        /// from the arrow keys, the mouse or the scroll-to-end button. Text that fits without
        /// scrolling has offset 0 and scrollable height 0, so it unlocks as soon as a ScrollChanged
        /// event arrives.
        /// </summary>
        private void ScrollViewer_GDPR_1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                btn_gdprPrivacy_Next.IsEnabled = true;
                chkBox_gdprPrivacy.IsEnabled = true;
                chkBox_gdprPrivacy.Focus();
                // Once the end has been seen, the shortcut button is hidden. The focus rules in
                // the key handlers then skip it, because they require it to be visible.
                btn_gdprPrivacy_ScrollToTheEnd.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keeps keyboard focus inside the first consent grid while the grid is on screen. When
        /// focus leaves the grid, it is pulled back to Next if Next is enabled, otherwise to the
        /// text.
        /// </summary>
        private void Grid_GDPR_1_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.NewValue) == false && Grid_GDPR_1.IsVisible)
            {
                // If Next or the text already holds focus, nothing is queued, so focus is not
                // pulled back a second time.
                if (btn_gdprPrivacy_Next.IsFocused || scrollViewer_GDPR_1.IsFocused)
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_gdprPrivacy_Next.IsEnabled)
                    {
                        // Focus() returns false when the button cannot take focus. In that case
                        // the text is used as the fallback.
                        if (!btn_gdprPrivacy_Next.Focus() && !btn_gdprPrivacy_Next.IsFocused)
                        {
                            scrollViewer_GDPR_1.Focus();
                        }
                    }
                    else
                    {
                        scrollViewer_GDPR_1.Focus();
                    }
                }), DispatcherPriority.Input);
            }
        }



        /// <summary>
        /// The checkbox has no effect on this screen. Next is enabled by reaching the end of the
        /// text, not by checking the box.
        /// </summary>
        private void ChkBox_gdprPrivacy_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChkBox_gdprPrivacy_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Key handling for the first checkbox. Down goes to Next, and Enter, Return or Space
        /// toggles the box. Up goes back to the shortcut button if it is still showing, otherwise
        /// to the text.
        /// </summary>
        private void ChkBox_gdprPrivacy_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_gdprPrivacy_Next.Focus();

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                // IsChecked is a nullable bool, and negating it flips true and false. Setting it
                // raises Checked or Unchecked just as a click would.
                chkBox_gdprPrivacy.IsChecked = !chkBox_gdprPrivacy.IsChecked;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                if ((btn_gdprPrivacy_ScrollToTheEnd.IsEnabled) && btn_gdprPrivacy_ScrollToTheEnd.Visibility == Visibility.Visible)
                {
                    btn_gdprPrivacy_ScrollToTheEnd.Focus();
                }
                else
                {
                    scrollViewer_GDPR_1.Focus();
                }

                e.Handled = true;
                return;
            }
            // Every other key, including Tab, Left and Right, is swallowed, so only the keys
            // listed above can move focus away from the checkbox.
            e.Handled = true;
        }

        /// <summary>
        /// Key handling for the first scroll-to-end button. Right and Up return to the text, and
        /// Down goes to the checkbox if it is enabled, otherwise to Next. Enter, Return or Space
        /// acts like a click, and every other key is swallowed.
        /// </summary>
        private void btn_gdprPrivacy_ScrollToTheEnd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Up)
            {
                scrollViewer_GDPR_1.Focus();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                if (chkBox_gdprPrivacy.IsEnabled)
                {
                    chkBox_gdprPrivacy.Focus();
                }
                else
                {
                    btn_gdprPrivacy_Next.Focus();
                }

                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                // Calls the click handler directly with null arguments. The handler reads neither
                // argument.
                btn_gdprPrivacy_ScrollToTheEnd_Click(null, null);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// ScrollToEnd moves the offset to ScrollableHeight, and the resulting ScrollChanged event
        /// runs the unlock logic above. The button is also collapsed here directly.
        /// </summary>
        private void btn_gdprPrivacy_ScrollToTheEnd_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_GDPR_1.ScrollToEnd();
            btn_gdprPrivacy_ScrollToTheEnd.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region GDPR 2
        private void Grid_GDPR_2_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// The OK button of the second screen follows the checkbox, so acceptance cannot be
        /// confirmed until the box is checked.
        /// </summary>
        private void ChkBox_gdpr_Checked(object sender, RoutedEventArgs e)
        {
            btn_gdprServiceTerms_Ok.IsEnabled = true;
        }

        private void ChkBox_gdpr_Unchecked(object sender, RoutedEventArgs e)
        {
            btn_gdprServiceTerms_Ok.IsEnabled = false;
        }

        /// <summary>
        /// Key handling for the second checkbox. It has the same layout as the first, except that
        /// Down goes to OK only when OK is enabled and falls back to Quit otherwise.
        /// </summary>
        private void ChkBox_gdpr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if ((btn_gdprServiceTerms_Ok.IsEnabled))
                    {
                        btn_gdprServiceTerms_Ok.Focus();
                    }
                    else
                    {
                        btn_gdprServiceTerms_Quit.Focus();
                    }

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                // Toggling here raises Checked or Unchecked, which in turn enables or disables OK.
                chkBox_gdpr.IsChecked = !chkBox_gdpr.IsChecked;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                if ((btn_gdprServiceTerms_ScrollToTheEnd.IsEnabled) && btn_gdprServiceTerms_ScrollToTheEnd.Visibility == Visibility.Visible)
                {
                    btn_gdprServiceTerms_ScrollToTheEnd.Focus();
                }
                else
                {
                    scrollViewer_GDPR_2.Focus();
                }

                e.Handled = true;
                return;
            }
            // All keys not listed above are consumed while the checkbox has focus.
            e.Handled = true;
        }

        /// <summary>
        /// Key handling for OK. Right goes to Quit, and Up climbs back to the checkbox, then the
        /// shortcut button, then the text, taking the first one that is usable. Enter, Return or
        /// Space confirms, and every other key is swallowed.
        /// </summary>
        private void Btn_gdprServiceTerms_Ok_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn_gdprServiceTerms_Quit.Focus();

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (chkBox_gdpr.IsEnabled)
                    {
                        chkBox_gdpr.Focus();
                    }
                    else
                    {
                        if ((btn_gdprServiceTerms_ScrollToTheEnd.IsEnabled) && btn_gdprServiceTerms_ScrollToTheEnd.Visibility == Visibility.Visible)
                        {
                            btn_gdprServiceTerms_ScrollToTheEnd.Focus();
                        }
                        else
                        {
                            scrollViewer_GDPR_2.Focus();
                        }
                    }

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_gdprServiceTerms_Ok_Click(null, null);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Confirms the terms and picks the next screen in this order: the auto-run prompt if
        /// needToShowGridAutoRun is set; otherwise the update screen when mIsSupportedNewUI is
        /// false; otherwise the FSE prompt if CheckIfNeedToShowFsePrompt says so; otherwise the
        /// game library for members of the admin group, or the need-admin message for other users.
        /// </summary>
        private void Btn_gdprServiceTerms_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The acceptance is sent before the grid is hidden, so the answer is recorded
            // whichever screen follows.
            SetUpTermsOfUseAnswer(true);
            Grid_GDPR_2.Visibility = Visibility.Collapsed;
            if (needToShowGridAutoRun)
            {
                Grid_AutoRun.Visibility = Visibility.Visible;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var bRes = btn_autoRun_Yes.Focus();
                    // The result of Focus() is logged to show whether the auto-run button actually
                    // took focus.
                    Log($"---- btn_autoRun_Yes : Focus()= {bRes}", false);
                }), DispatcherPriority.Input);
            }
            else
            {
                CheckGameBarVersion();
                // mIsSupportedNewUI is read right after CheckGameBarVersion has run.
                if (!mIsSupportedNewUI)
                {
                    ShowGridUpdateGameBar();
                }
                else
                {
                    if (CheckIfNeedToShowFsePrompt())
                    {
                        ShowGridFsePrompt();
                    }
                    else
                    {
                        try
                        {
                            // If the admin-group check throws, this method only writes a log line
                            // and shows no further screen.
                            if (API.IsCurrentUserInAdminGroup())
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    MoveFocusToGameLibrary("Btn_gdprServiceTerms_Ok_Click");
                                }), DispatcherPriority.Input);
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Grid_NeedAdmin.Visibility = Visibility.Visible;
                                    bool bResult = btn_NeedAdmin_warningMsg_Ok.Focus();
                                    Log($"---- btn_NeedAdmin_warningMsg_Ok : Focus()= {bResult}", false);
                                }), DispatcherPriority.Input);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("Exception on checking IsCurrentUserInAdminGroup. " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the answer by sending one UTF-8 command string over the shared pipe client. No
        /// registry write happens in this method. The command has semicolon-separated fields:
        /// caller, SetRegValue, key path, value name, value type, value. The client is created and
        /// connected on first use and reused by SetUpTermsOfUseAnswer. Failures are logged and not
        /// rethrown.
        /// </summary>
        void SetUpGdprAnswer(bool acceptGDPR)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv"); //Connect Main RPC Server
                }
                // The answer is stored as the string "1" or "0". For example, false sends a
                // command ending in ";AcceptGDPR;string;0".
                string valueStr = acceptGDPR ? "1" : "0";
                string sendStr = "MainWindow;SetRegValue;" + "HKEY_CURRENT_USER\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings" + ";" + "AcceptGDPR" + ";" + "string" + ";" + valueStr;
                var bytesSent = mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(sendStr));
            }
            catch (Exception ex)
            {
                Log("Exception on SetUpGdprAnswer : " + ex.Message);
            }
        }

        /// <summary>
        /// Works like SetUpGdprAnswer but writes the AcceptTermsOfUse value. It uses the same
        /// lazily connected mNPC_MainSrv client, so whichever of the two methods runs first opens
        /// the connection.
        /// </summary>
        void SetUpTermsOfUseAnswer(bool acceptTermsOfUse)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv"); //Connect Main RPC Server
                }
                string valueStr = acceptTermsOfUse ? "1" : "0";
                string sendStr = "MainWindow;SetRegValue;" + "HKEY_CURRENT_USER\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings" + ";" + "AcceptTermsOfUse" + ";" + "string" + ";" + valueStr;
                var bytesSent = mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(sendStr));
            }
            catch (Exception ex)
            {
                Log("Exception on SetUpTermsOfUseAnswer : " + ex.Message);
            }
        }


        /// <summary>
        /// Key handling for Quit. Right wraps around to the text, and Left goes to OK only while OK
        /// is enabled, otherwise focus stays here. Up follows the same chain as OK's Up. Enter,
        /// Return or Space quits, and every other key is swallowed.
        /// </summary>
        private void Btn_gdprServiceTerms_Quit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    scrollViewer_GDPR_2.Focus();

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (btn_gdprServiceTerms_Ok.IsEnabled)
                    {
                        btn_gdprServiceTerms_Ok.Focus();
                    }
                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (chkBox_gdpr.IsEnabled)
                    {
                        chkBox_gdpr.Focus();
                    }
                    else
                    {
                        if ((btn_gdprServiceTerms_ScrollToTheEnd.IsEnabled) && btn_gdprServiceTerms_ScrollToTheEnd.Visibility == Visibility.Visible)
                        {
                            btn_gdprServiceTerms_ScrollToTheEnd.Focus();
                        }
                        else
                        {
                            scrollViewer_GDPR_2.Focus();
                        }
                    }

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                Btn_gdprServiceTerms_Quit_Click(null, null);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sends the current checkbox state rather than a fixed false, then ends the application.
        /// The Shutdown call and the Environment.Exit call each have their own try block, so a
        /// failure in the first still lets the second run. Environment.Exit(0) ends the process
        /// with exit code 0.
        /// </summary>
        private void Btn_gdprServiceTerms_Quit_Click(object sender, RoutedEventArgs e)
        {
            SetUpTermsOfUseAnswer(chkBox_gdpr.IsChecked.Value);
            try
            {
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

        /// <summary>
        /// Reaching the bottom of the second text only enables the checkbox. OK stays disabled
        /// until the checkbox is actually checked.
        /// </summary>
        private void ScrollViewer_GDPR_2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
            {
                chkBox_gdpr.IsEnabled = true;
                chkBox_gdpr.Focus();
                btn_gdprServiceTerms_ScrollToTheEnd.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Arrow-key handling for the second consent text. It mirrors the first screen's handler,
        /// with Quit as the last fallback because OK may still be disabled.
        /// </summary>
        private void ScrollViewer_GDPR_2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    if ((btn_gdprServiceTerms_ScrollToTheEnd.IsEnabled) && btn_gdprServiceTerms_ScrollToTheEnd.Visibility == Visibility.Visible)
                    {
                        btn_gdprServiceTerms_ScrollToTheEnd.Focus();
                    }
                    else if (chkBox_gdpr.IsEnabled)
                    {
                        chkBox_gdpr.Focus();
                    }
                    else
                    {
                        btn_gdprServiceTerms_Quit.Focus();
                    }

                }), DispatcherPriority.Input);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                try
                {
                    ScrollViewer sv = sender as ScrollViewer;

                    // Same fixed step and clamp as on the first screen. For example, offset 380
                    // with a step of 50 and a scrollable height of 400 becomes 400.
                    sv.ScrollToVerticalOffset(sv.VerticalOffset + ScrollViewerVerticalOffsetIncrement);

                    if (sv.VerticalOffset > sv.ScrollableHeight)
                    {
                        sv.ScrollToVerticalOffset(sv.ScrollableHeight);
                    }

                    // Focus moves on only when the offset equals ScrollableHeight exactly.
                    // Otherwise Down is left unhandled and also reaches the ScrollViewer.
                    if (sv.VerticalOffset == sv.ScrollableHeight)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if ((btn_gdprServiceTerms_ScrollToTheEnd.IsEnabled) && btn_gdprServiceTerms_ScrollToTheEnd.Visibility == Visibility.Visible)
                            {
                                btn_gdprServiceTerms_ScrollToTheEnd.Focus();
                            }
                            else if (chkBox_gdpr.IsEnabled)
                            {
                                chkBox_gdpr.Focus();
                            }
                            else
                            {
                                btn_gdprServiceTerms_Quit.Focus();
                            }

                        }), DispatcherPriority.Input);
                        e.Handled = true;
                        return;
                    }

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Pulls keyboard focus back into the second consent grid while it is visible. Any of its
        /// four interactive elements counts as being inside.
        /// </summary>
        private void Grid_GDPR_2_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.NewValue) == false && Grid_GDPR_2.IsVisible)
            {
                if (chkBox_gdpr.IsFocused || scrollViewer_GDPR_2.IsFocused || btn_gdprServiceTerms_Ok.IsFocused || btn_gdprServiceTerms_Quit.IsFocused)
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The text is tried first. Only if it refuses focus is the first enabled
                    // control among checkbox, OK and Quit used.
                    if (!scrollViewer_GDPR_2.Focus())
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
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Key handling for the second scroll-to-end button. Right and Up return to the text. Down
        /// goes to the checkbox if it is enabled, otherwise to Quit, and leaves the event unhandled
        /// so it keeps routing. Enter, Return or Space scrolls to the end, and every other key is
        /// swallowed.
        /// </summary>
        private void btn_gdprServiceTerms_ScrollToTheEnd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Up)
            {
                scrollViewer_GDPR_2.Focus();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                if (chkBox_gdpr.IsEnabled)
                {
                    chkBox_gdpr.Focus();
                    return;
                }

                btn_gdprServiceTerms_Quit.Focus();
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter || e.Key == Key.Space)
            {
                btn_gdprServiceTerms_ScrollToTheEnd_Click(null, null);
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Jumps to the end of the second text. The resulting ScrollChanged event enables the
        /// checkbox and moves focus to it.
        /// </summary>
        private void btn_gdprServiceTerms_ScrollToTheEnd_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_GDPR_2.ScrollToEnd();
            btn_gdprServiceTerms_ScrollToTheEnd.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Local Time


        /// <summary>
        /// Passes the link's URI string to Process.Start and does nothing else.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }



        #endregion

        /// <summary>
        /// WMI events arrive on a watcher thread, so the update is queued onto the UI thread before
        /// the bound property changes. The time uses the current culture's short time format.
        /// </summary>
        private void LocalTimeWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                CurrentTime = System.DateTime.Now.ToShortTimeString();
            }));
        }

        /// <summary>
        /// Shows the current time at once, then starts the WMI watcher on a separate thread so that
        /// retries do not block the caller. The watcher stays in _localTimeWatcher after this
        /// method returns.
        /// </summary>
        void InitWmiEventForCurrentTime()
        {
            CurrentTime = System.DateTime.Now.ToShortTimeString();

            // The thread is not marked as background, so while it is still retrying it keeps the
            // process alive.
            Thread thread = new Thread(() =>
            {
                bool initialized = false;
                int retryCount = 0;
                int maxRetries = 10;
                int retryInterval = 500;

                // WMI checks Win32_LocalTime about once a second and matches only when Second is
                // 0, so the clock updates once per minute, on the minute.
                string str_binding = @"__InstanceModificationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_LocalTime'" +
                                    @" AND TargetInstance.Second = 0";

                // There are at most 10 attempts, 500 ms apart. Only 9 sleeps happen, so giving up
                // takes about 4.5 s of waiting in total.
                while (!initialized && retryCount < maxRetries)
                {
                    string query = $"SELECT * FROM {str_binding}";

                    try
                    {
                        // Each attempt creates a new watcher and subscribes the handler to it.
                        _localTimeWatcher = new ManagementEventWatcher(query);
                        _localTimeWatcher.EventArrived
                                            += new EventArrivedEventHandler(LocalTimeWatcher_EventArrived);
                        _localTimeWatcher.Start();

                        initialized = true;
                        Log($"Starting LocalTime watcher");
                    }
                    catch (Exception e)
                    {
                        retryCount++;

                        Log($"Exception on starting LocalTime watcher, (retry {retryCount}/{maxRetries})：{e.Message}");

                        // No sleep follows the final failed attempt; the loop then ends with the
                        // watcher not started.
                        if (retryCount < maxRetries)
                        {
                            Thread.Sleep(retryInterval);
                        }
                    }
                }

            });

            thread.Start();
        }


        #region Battery Status
        /// <summary>
        /// Each setter raises a change notification for data binding on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public string CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                OnPropertyChanged("CurrentTime");
            }
        }


        public BitmapImage CurrentBatteryStatus
        {
            get { return _currentBatteryStatus; }
            set
            {
                _currentBatteryStatus = value;
                OnPropertyChanged(nameof(CurrentBatteryStatus));
            }
        }

        public Visibility CurrentBatteryVisibility
        {
            get { return _currentBatteryVisibility; }
            set { _currentBatteryVisibility = value; OnPropertyChanged("CurrentBatteryVisibility"); }
        }

        public string CurrentBatteryPercentage
        {
            get { return _currentBatteryPercentage; }
            set
            {
                _currentBatteryPercentage = value;
                OnPropertyChanged("CurrentBatteryPercentage");
            }
        }

        /// <summary>
        /// Battery report events come from the Windows runtime rather than the UI thread. The new
        /// report is read and applied inside a Dispatcher call.
        /// </summary>
        private async void AggregateBatteryOnReportUpdated(Windows.Devices.Power.Battery sender, object args)
        {
            await this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateBatteryUI(sender.GetReport());
            }));
        }
        /// <summary>
        /// Turns a battery report into a percentage string and an icon. If called off the UI
        /// thread, it re-queues itself at Input priority with the same report. The battery display
        /// is hidden when there is no report, either capacity is missing, or the status is
        /// NotPresent.
        /// </summary>
        private void UpdateBatteryUI(Windows.Devices.Power.BatteryReport batteryReportDetails)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<Windows.Devices.Power.BatteryReport>(UpdateBatteryUI), DispatcherPriority.Input, batteryReportDetails);
            }
            else
            {
                // Full Charge Capacity
                // Remaining Capacity
                if ((batteryReportDetails != null) &&
                    (batteryReportDetails.RemainingCapacityInMilliwattHours.HasValue) &&
                    (batteryReportDetails.FullChargeCapacityInMilliwattHours.HasValue))
                {
                    if (batteryReportDetails.Status != Windows.System.Power.BatteryStatus.NotPresent)
                    {
                        // The charge level is remaining capacity over full capacity. For example,
                        // 30000 / 60000 mWh gives 0.5.
                        double ratio = (double)batteryReportDetails.RemainingCapacityInMilliwattHours.Value / (double)batteryReportDetails.FullChargeCapacityInMilliwattHours.Value;
                        // The % format multiplies by 100 and drops decimals. For example, 0.5
                        // gives "50%" and 0.876 gives "88%".
                        string percentage = ratio.ToString("##%");
                        Windows.System.Power.BatteryStatus status = batteryReportDetails.Status;
                        CurrentBatteryPercentage = percentage;
                        // When charging, the icon is picked by quarters of the charge level: up to
                        // 0.25, up to 0.5, up to 0.75, and above. For example, 0.6 selects the
                        // third charging icon.
                        if (status == Windows.System.Power.BatteryStatus.Charging)
                        {
                            if (ratio <= 0.25)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryCharging_1";
                            }
                            else if (ratio <= 0.5)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryCharging_2";
                            }
                            else if (ratio <= 0.75)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryCharging_3";
                            }
                            else
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryCharging";
                            }
                        }
                        else
                        {
                            // The report may not say Charging while the PC still runs on mains
                            // power. In that case the full charging icon is shown whatever the
                            // charge level.
                            System.Windows.Forms.PowerStatus powerSt = System.Windows.Forms.SystemInformation.PowerStatus;

                            // Displayed as "Charging" if PC power supply is AC Adapter and battery is not fully charged
                            if(powerSt.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryCharging";
                            }
                            else if (ratio <= 0.25)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryState_1";
                            }
                            else if (ratio <= 0.5)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryState_2";
                            }
                            else if (ratio <= 0.75)
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryState_3";
                            }
                            else
                            {
                                ResourceKey_CurrentBatteryStatus = "Icon_BatteryState_4";
                            }

                        }

                        object result = null;
                        // With the light theme on the entry UI, the icon key gets
                        // Keyword_forEntryUI appended, so a separate image resource is looked up.
                        if (API.GetTheme() == API.CustomTheme.Light && isInEntryUI)
                        {
                            result = this.TryFindResource(ResourceKey_CurrentBatteryStatus + Keyword_forEntryUI);
                        }
                        else
                        {
                            result = this.TryFindResource(ResourceKey_CurrentBatteryStatus);
                        }

                        // If no BitmapImage is found under the key, the previous image stays
                        // bound.
                        if (result != null && result is BitmapImage)
                        {
                            CurrentBatteryStatus = result as BitmapImage;
                        }
                        // Returning here skips the hide step below. CurrentBatteryVisibility keeps
                        // whatever value it had.
                        return;
                    }

                }

                // Reached when the report is null, lacks either capacity, or says no battery is
                // present.
                CurrentBatteryVisibility = Visibility.Collapsed;
            }
        }

        #endregion



        #region Airplane Mode
        public Visibility CurrentAirplaneVisibility
        {
            get
            {
                return _currentAirplaneVisibility;
            }
            set { _currentAirplaneVisibility = value; OnPropertyChanged("CurrentAirplaneVisibility"); }
        }

        /// <summary>
        /// Reads the radio-state registry value once. Only if it exists is a WMI watcher started
        /// for that value, followed by an initial update. Without the value, the airplane indicator
        /// is never updated here.
        /// </summary>
        private void InitializeAirplaneMode()
        {
            object value = Registry.GetValue(str_reg_airplanemode, "", null);

            if (value != null)
            {

                ManagementEventWatcher mEventWatcher = new ManagementEventWatcher(new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                                                                                                      @"AND KeyPath = 'SYSTEM\\ControlSet001\\Control\\RadioManagement\\SystemRadioState' AND ValueName=''"));

                // The event arguments are ignored, and each change re-reads the registry through
                // GetAirplaneModeStatus.
                mEventWatcher.EventArrived += new EventArrivedEventHandler((o_sender, args) =>
                {
                    WatcherAirplaneMode_EventArrived();
                });
                mEventWatcher.Start();

                // 최초 업데이트
                WatcherAirplaneMode_EventArrived();
            }
        }

        /// <summary>
        /// Shows the airplane indicator when the radio state reads as on, and hides it otherwise.
        /// </summary>
        private void WatcherAirplaneMode_EventArrived()
        {
            if (GetAirplaneModeStatus())
            {
                CurrentAirplaneVisibility = Visibility.Visible;
            }
            else
            {
                CurrentAirplaneVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Any non-zero value counts as airplane mode on. For example, 1 returns true and 0 returns
        /// false. A missing value or any failure reading or converting it returns false.
        /// </summary>
        private bool GetAirplaneModeStatus()
        {
            try
            {
                object value = Registry.GetValue(str_reg_airplanemode, "", null);

                if (value != null)
                {
                    if (Convert.ToInt32(value) == 0)
                    { return false; }
                    else { return true; }

                }
                else
                { return false; }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Earphones
        public Visibility CurrentEarphonesVisibility
        {
            get { return _currentEarphonesVisibility; }
            set { _currentEarphonesVisibility = value; OnPropertyChanged("CurrentEarphonesVisibility"); }
        }

        /// <summary>
        /// Lists the active and unplugged render endpoints to the console, then registers this
        /// window for endpoint notifications. The enumerator is kept in _enumerator, which the
        /// registration depends on.
        /// </summary>
        void InitializeEarphonesDetect()
        {
            _enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var e = _enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active | DeviceState.Unplugged);

            foreach (var i in e)
            {
                Console.WriteLine("AudioEndPoints : {0} - {1}", i.DeviceFriendlyName, i.State);
            }

            // After this call, the IMMNotificationClient methods below are invoked for device
            // changes.
            _enumerator.RegisterEndpointNotificationCallback(this);
        }



        /// <summary>
        /// The state-change callback only writes the device id and new state to the console.
        /// </summary>
        void NAudio.CoreAudioApi.Interfaces.IMMNotificationClient.OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState)
        {
            Console.WriteLine("AudioEndPoints : OnDeviceStateChanged\n Device Id -->{0} : Device State {1}", deviceId, newState);
        }

        /// <summary>
        /// The added, removed, default-changed and property-changed callbacks each write to the
        /// console along with the result of IsAudioEndPointActive(), and change no bound property.
        /// </summary>
        void NAudio.CoreAudioApi.Interfaces.IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
            Console.WriteLine($"AudioEndPoints : OnDeviceAdded\n Device Id -->{pwstrDeviceId} : IsAudioEndPointActive={IsAudioEndPointActive()}");
        }

        void NAudio.CoreAudioApi.Interfaces.IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
            Console.WriteLine($"AudioEndPoints : OnDeviceRemoved\n Device Id -->{deviceId} : IsAudioEndPointActive={IsAudioEndPointActive()}");
        }

        void NAudio.CoreAudioApi.Interfaces.IMMNotificationClient.OnDefaultDeviceChanged(NAudio.CoreAudioApi.DataFlow flow, NAudio.CoreAudioApi.Role role, string defaultDeviceId)
        {
            Console.WriteLine($"AudioEndPoints : OnDefaultDeviceChanged\n Device Id -->{defaultDeviceId} : IsAudioEndPointActive={IsAudioEndPointActive()}");
        }

        void NAudio.CoreAudioApi.Interfaces.IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, NAudio.CoreAudioApi.PropertyKey key)
        {
            Console.WriteLine($"AudioEndPoints : OnPropertyValueChanged\n Device Id -->{pwstrDeviceId} : PropertyKey {key} : IsAudioEndPointActive={IsAudioEndPointActive()}");
        }

        #endregion

    }
}
