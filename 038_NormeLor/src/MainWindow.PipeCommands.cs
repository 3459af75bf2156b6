/*
 * Handles text commands that arrive as UTF-8 byte arrays and turns each into an action on the main
 * window, and sends back a byte array reply. A message is split on ';' into the caller's name, a
 * command and optional arguments. A switch then does one of several things: it queues UI changes
 * on the dispatcher, updates shared flags in DataCenter under syncLockObj, forwards text to a
 * component loader in mCmptLoaderPair, or calls SharedData.API. After the switch, the same command
 * is checked again against the DataCenter lock and unlock byte sequences. ReturnToMainUI moves the
 * window back to the main menu and restores keyboard focus there, and marshals itself onto the UI
 * thread when needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using System.Threading;
using System.Windows.Controls.Primitives;
using Application = System.Windows.Application;
using static SharedData.API;
using SharedData;
using System.Linq;
using System.Linq.Expressions;
using System.Diagnostics.Contracts;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Drawing.Drawing2D;
using Point = System.Drawing.Point;
using System.Runtime.InteropServices.ComTypes;
using Newtonsoft.Json.Linq;

namespace NormeLor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        /// <summary>
        /// Builds the reply to one received message. Many cases queue their work with
        /// Dispatcher.BeginInvoke at Input priority and return at once. A 0x01 reply therefore
        /// means the command was accepted, not that the queued UI work has finished. Work that is
        /// not queued runs on the thread that delivered the message.
        /// </summary>
        private Byte[] NPS_MainUI_DataReceivedEvent(Byte[] data)
        {
            // This is the default reply, a single zero byte. Several cases never overwrite it,
            // including OSDShow, OSDHide, BlockChangingControlMode, Calibration*, ResetToDefault,
            // LaunchMcxMainUI and a successful ChangeThemeTo or ChangeLanguageTo. Those cases
            // reply with this zero byte unless one of the lock checks after the switch matches.
            Byte[] returnByteArray = new Byte[1];

            try
            {
                // For example, "Settings;ChangeComponent;Battery" gives the caller "Settings", the
                // command "ChangeComponent" and the argument "Battery" at index 2.
                String dataStr = UnicodeEncoding.UTF8.GetString(data);
                Log("Received:" + dataStr);
                String[] dataStrArray = dataStr.Split(';');

                // A message with only one field gets the zero-byte reply and nothing else happens.
                // Cases that read index 2 without checking the length, such as ChangeComponent and
                // ForwardToComponent, throw when the argument is missing. The catch at the end
                // then turns that into the zero-byte reply.
                if (dataStrArray?.Length > 1)
                {
                    String cmptNameCaller = dataStrArray[0];
                    String command = dataStrArray[1];

                    // Only the command is trimmed. Whitespace around the caller name or the
                    // arguments is kept, and it affects the Equals and Contains checks below.
                    command = command.Trim();

                    // Cases match exact, case-sensitive strings. An unknown command reaches the
                    // default branch and is only logged, but it can still match a lock command
                    // after the switch.
                    switch (command)
                    {
                        case "ChangeComponent":
                            String componentName = dataStrArray[2];

                            // Settings sub-pages, Wifi and Bluetooth all call
                            // ChangeComponent(name, false). LiveUpdate passes true, and every
                            // other name uses the one-argument overload. The call is queued, so
                            // the 0x01 reply is sent before the component actually changes.
                            if (componentName.Equals("AiEngine") || componentName.Equals("MysticLight") || componentName.Equals("Nahimic") || componentName.Equals("NoiseCancellation") || componentName.Equals("MediaGallery") || componentName.Equals("SystemInfo")
                                || componentName.Equals("Storage") || componentName.Equals("Battery") || componentName.Equals("Service") || componentName.Equals("GeneralSettings"))
                            {
                                this.Dispatcher.BeginInvoke(() => { ChangeComponent(componentName, false); }, System.Windows.Threading.DispatcherPriority.Input);
                            }
                            else if(componentName.Equals("Wifi")|| componentName.Equals("Bluetooth"))
                            {
                                this.Dispatcher.BeginInvoke(() => { ChangeComponent(componentName, false); }, System.Windows.Threading.DispatcherPriority.Input);
                            }
                            else if(componentName.Equals("LiveUpdate"))
                            {
                                this.Dispatcher.BeginInvoke(() => { ChangeComponent(componentName, true); }, System.Windows.Threading.DispatcherPriority.Input);
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(() => { ChangeComponent(componentName); }, System.Windows.Threading.DispatcherPriority.Input);
                            }

                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "ForwardToComponent":
                            String componentNameToForward = dataStrArray[2];
                            // Unlike ChangeComponent, this runs directly on the receiving thread
                            // instead of through the dispatcher.
                            ForwardToComponent(componentNameToForward);
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "BackToPreviousComponent":
                            // The caller is matched by substring, so any caller name that contains
                            // one of these words counts. A PresentationCore caller counts only
                            // while the Settings button is the recorded main-menu selection. For
                            // these callers, the Settings loader is told "BackToSubMenu" so the
                            // Settings menu stays open; any other caller leaves the current
                            // component.
                            if ((cmptNameCaller.Contains("AiEngine") || cmptNameCaller.Contains("MysticLight") || cmptNameCaller.Contains("Nahimic") || cmptNameCaller.Contains("NoiseCancellation") || cmptNameCaller.Contains("MediaGallery") || cmptNameCaller.Contains("SystemInfo")
                                || cmptNameCaller.Contains("Storage") || cmptNameCaller.Contains("Battery") || cmptNameCaller.Contains("Service") || cmptNameCaller.Contains("GeneralSettings")
                                || (cmptNameCaller.Contains("PresentationCore") && mSelectedCmpt_FromMainMenu != null && mSelectedCmpt_FromMainMenu == btn_Settings)))
                            {
                                this.Dispatcher.BeginInvoke(() => { mCmptLoaderPair["Settings"].DataReceived(UnicodeEncoding.UTF8.GetBytes("BackToSubMenu")); }, System.Windows.Threading.DispatcherPriority.Input);
                            }
                            else
                            {
                                BackToPreviousComponent();
                            }
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "Minimize":
                            // The window is set Topmost before it is minimized. This change is
                            // queued, so it may run after the navigation steps below, which run at
                            // once on this thread.
                            this.Dispatcher.BeginInvoke(() => {
                                if (!Topmost)
                                {
                                    Topmost = true;
                                }
                                SetWindowState(WindowState.Minimized, "DataReceived:Minimize");
                            });

                            // If the component was opened from the header, the header flag is
                            // cleared and navigation goes back to the previous component.
                            // Otherwise it returns to the main UI. Imgbtn_close_Click is then
                            // called with a null sender and null arguments, so that handler must
                            // not use them.
                            if (mFlag_EnterFromHeader)
                            {
                                mFlag_EnterFromHeader = false;
                                BackToPreviousComponent();
                           }
                            else
                            {
                                ReturnToMainUI();
                            }
                            
                            Imgbtn_close_Click(null , null); 
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "Maximize":

                            String displaySource = "Maximize";
                            // The label "Maximize" is passed to Show_MainWindow as the display
                            // source.
                            Show_MainWindow(displaySource);

                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "ShowHeader":
                            SetUiElementVisibility(Sp_Header, Visibility.Visible);
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "HideHeader":
                            SetUiElementVisibility(Sp_Header, Visibility.Collapsed);
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "ShowWaiting":
                            // Flag_ProcessingShowWaiting is set here, before the dispatcher work
                            // is queued. A HideWaiting that arrives before that work has run will
                            // therefore wait for it, instead of hiding an overlay that is about to
                            // appear.
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_ShowWaiting_Cancellable = false;
                                DataCenter.Sender_Of_ShowWaiting_Cancellable = "";
                                DataCenter.Flag_ProcessingShowWaiting = true;
                            }

                            // The game library is told to minimize and the block flag set by
                            // PlayGame is cleared. Both happen on the UI thread.
                            this.Dispatcher.BeginInvoke(()=> {
                                mCmptLoaderPair["GameLibrary"].DataReceived(UnicodeEncoding.UTF8.GetBytes("Minimize"));
                                mFlag_minimizedByGameLibrary_blockStateChanged = false;
                            });

                            // The non-cancellable overlay is shown with the cancel footer hidden.
                            SetUiElementVisibility(Grid_Waiting, Visibility.Visible);
                            SetUiElementVisibility(grid_footer_CancellableWaiting, Visibility.Collapsed);
                            // The percentage, title and content (fields 2 to 4) are shown; this also
                            // clears Flag_ProcessingShowWaiting, which HideWaiting waits for.
                            this.Dispatcher.BeginInvoke(() => { DataCenter_SignalTransfer_ShowWaitingEvent(dataStrArray); }, System.Windows.Threading.DispatcherPriority.Input);

                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "ShowWaiting_Cancellable":

                            // The caller is recorded as the sender of the cancellable wait. Unlike
                            // ShowWaiting, this path leaves Flag_ProcessingShowWaiting alone. It
                            // also updates the message through the UpdateWaitingMessage event
                            // instead of the ShowWaiting event.
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_ShowWaiting_Cancellable = true;
                                DataCenter.Sender_Of_ShowWaiting_Cancellable = cmptNameCaller;
                            }

                            this.Dispatcher.BeginInvoke(()=> {
                                // Only a LiveUpdate caller makes the game library minimize here.
                                if (cmptNameCaller.Contains("LiveUpdate"))
                                {
                                    mCmptLoaderPair["GameLibrary"].DataReceived(UnicodeEncoding.UTF8.GetBytes("Minimize"));
                                }
                                });

                            SetUiElementVisibility(Grid_Waiting, Visibility.Visible);
                            // The flag was set to true just above, so the footer is shown. The
                            // Collapsed branch is reached only if another message cleared the flag
                            // in between.
                            if (DataCenter.Flag_ShowWaiting_Cancellable)
                            {
                                SetUiElementVisibility(grid_footer_CancellableWaiting, Visibility.Visible);
                            }
                            else
                            {
                                if (grid_footer_CancellableWaiting.Visibility == Visibility.Visible)
                                {
                                    SetUiElementVisibility(grid_footer_CancellableWaiting, Visibility.Collapsed);
                                }
                            }
                            this.Dispatcher.BeginInvoke(() => { DataCenter_SignalTransfer_UpdateWaitingMessageEvent(dataStrArray); }, System.Windows.Threading.DispatcherPriority.Input);

                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "HideWaiting":

                            // Each pass waits 500 ms, because SpinUntil with a condition that is
                            // always false runs until its timeout. There are at most 10 passes, so
                            // this thread blocks for up to about 5 seconds while a ShowWaiting is
                            // still being processed. After that the overlay is hidden even if the
                            // flag is still set.
                            for (Int32 waitingCount = 0; (DataCenter.Flag_ProcessingShowWaiting == true && waitingCount < 10); waitingCount++)
                            {
                                System.Threading.SpinWait.SpinUntil(() => { return false; }, 500);
                            }

                            // The cancellable state is cleared before the overlay and footer are
                            // hidden.
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_ShowWaiting_Cancellable = false;
                                DataCenter.Sender_Of_ShowWaiting_Cancellable = "";
                            }

                            SetUiElementVisibility(Grid_Waiting, Visibility.Collapsed);
                            SetUiElementVisibility(grid_footer_CancellableWaiting, Visibility.Collapsed);

                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;
                        case "ReturnToMainUI":
                            // The header flag is checked first, so a component opened from the
                            // header goes back to the previous component even if it is a Settings
                            // sub-page. A ControlMode caller also goes back, but only while the
                            // ControlMode button is the recorded main-menu selection.
                            if (mFlag_EnterFromHeader || ((cmptNameCaller.Contains("ControlMode") && mSelectedCmpt_FromMainMenu != null && mSelectedCmpt_FromMainMenu == btn_ControlMode)))
                            {
                                mFlag_EnterFromHeader = false;
                                BackToPreviousComponent();
                            }
                            else if (cmptNameCaller.Contains("AiEngine") || cmptNameCaller.Contains("MysticLight") || cmptNameCaller.Contains("Nahimic") || cmptNameCaller.Contains("NoiseCancellation") || cmptNameCaller.Contains("MediaGallery") || cmptNameCaller.Contains("SystemInfo")
                                || cmptNameCaller.Contains("Storage") || cmptNameCaller.Contains("Battery") || cmptNameCaller.Contains("Service") || cmptNameCaller.Contains("GeneralSettings")
                                || (cmptNameCaller.Contains("PresentationCore") && mSelectedCmpt_FromMainMenu != null && mSelectedCmpt_FromMainMenu == btn_Settings) )
                            {
                                this.Dispatcher.BeginInvoke(() => { mCmptLoaderPair["Settings"].DataReceived(UnicodeEncoding.UTF8.GetBytes("BackToSubMenu")); }, System.Windows.Threading.DispatcherPriority.Input);
                            }
                            else
                            {
                                ReturnToMainUI();
                            }
                                                       
                            returnByteArray = new Byte[1]; returnByteArray[0] = 0x01;
                            break;

                        case "Hotkey_MainUI":
                            // This runs on the UI thread and does nothing while
                            // mFlag_ProcessingHotkey_MainUI is set. The 0x01 reply is sent before
                            // it runs and does not depend on its result.
                            this.Dispatcher.BeginInvoke(() =>
                            {
                                Log($"Process hotkey from server, WindowState = {WindowState} and IsVisible = {IsVisible}");
                                if (mFlag_ProcessingHotkey_MainUI == false)
                                {
                                    SetWindowState(WindowState.Maximized, "DataReceived:Hotkey_MainUI");
                                    Activate();
                                    Show();
                                    ShowInTaskbar = true;
                                    // Setting Topmost to true and then straight back to false
                                    // brings the window to the front of the z-order without
                                    // leaving it pinned above other windows.
                                    Topmost = true;
                                    Topmost = false;
                                    Boolean success = Focus();

                                    // Focus falls back in steps. First the window itself is tried,
                                    // then the next element downward, and last the game library.
                                    // The focused element is logged after each failed step.
                                    if (!success)
                                    {
                                        System.Windows.IInputElement focusedElement = GetFocusedUiElement();
                                        Log($"Process hotkey from server, Focus() = {success}, Focus is currently on {focusedElement}");

                                        success = MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                                        if (!success)
                                        {
                                            System.Windows.IInputElement focusedElement_2 = GetFocusedUiElement();
                                            Log($"Process hotkey from server, MoveFocus().Down = {success}, Focus is currently on {focusedElement_2}");

                                            MoveFocusToGameLibrary("NPS_MainUI_DataReceivedEvent:Hotkey_MainUI");

                                            System.Windows.IInputElement focusedElement_3 = GetFocusedUiElement();
                                            Log($"Process hotkey from server, after MoveFocusToGameLibrary(), Focus is currently on {focusedElement_3}");
                                        }
                                        else
                                        {
                                            Log($"Process hotkey from server, MoveFocus().Down = {success}");
                                        }
                                    }
                                    else
                                    {
                                        Log($"Process hotkey from server, Focus() = {success}");
                                    }
                                }
                            }, System.Windows.Threading.DispatcherPriority.Input);

                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "ShowTitleAndMainMenu":
                            // The visibility change is queued. isInEntryUI is set and the header
                            // theme is adjusted at once on this thread, so both can happen before
                            // the menu and title become visible.
                            this.Dispatcher.BeginInvoke(() => {
                                Sp_MainMenu.Visibility = Visibility.Visible;
                                image_title.Visibility = Visibility.Visible;
                            });
                            lock (syncLockObj)
                            {
                                isInEntryUI = true;
                            }

                            ChangeHeaderBarToDarkThemeInLightThemeSetting();

                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "HideTitleAndMainMenu":
                            this.Dispatcher.BeginInvoke(() => {
                                Sp_MainMenu.Visibility = Visibility.Collapsed;
                                image_title.Visibility = Visibility.Collapsed;
                            });
                            lock (syncLockObj)
                            {
                                isInEntryUI = false;
                            }

                            ChangeHeaderBarToDarkThemeInLightThemeSetting();

                            returnByteArray = new Byte[1] { 0x01 };
                            break;

                        case "PlayGame":
                            // The flag is set without syncLockObj. A later ShowWaiting clears it
                            // again on the UI thread.
                            mFlag_minimizedByGameLibrary_blockStateChanged = true;
                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "GoToXInputMode":

                            // The DeviceStatusUserSet value is read with -1 as the default. Only a
                            // stored 0 stops the request and sends the zero-byte reply. A missing
                            // value gives -1, and the command is then sent.
                            var isGamepadEnabled = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                            if ((int)isGamepadEnabled == 0)
                            {
                                returnByteArray = new Byte[1];
                                break;
                            }
                            // The command goes to the ControlMode component through
                            // SharedData.API. Its reply is decoded as UTF-8 for the log only, and
                            // the caller still gets 0x01.
                            var getByte = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToXInputMode"));
                            Log(cmptNameCaller + " requests GoToXInputMode command and returns: " + Encoding.UTF8.GetString(getByte));

                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "GoToDesktopMode":

                            // Same gate as GoToXInputMode: a stored 0 in DeviceStatusUserSet
                            // blocks the request, and a missing value lets it through.
                            var isGamepadEnabled2 = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", -1);
                            if ((int)isGamepadEnabled2 == 0)
                            {
                                returnByteArray = new Byte[1];
                                break;
                            }
                            var getByte2 = SharedData.API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                            Log(cmptNameCaller + " requests GoToDesktopMode command and returns: " + Encoding.UTF8.GetString(getByte2));

                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "SwitchToControlModeMacroPage":

                            // Both steps run directly on this thread. The ControlMode component is
                            // changed to first, and its loader is then sent the macro-page
                            // command.
                            ChangeComponent("ControlMode" , true);
                            mCmptLoaderPair["ControlMode"].DataReceived(UnicodeEncoding.UTF8.GetBytes("SwitchToControlModeMacroPage"));

                            returnByteArray = new Byte[1] { 0x01 };
                            break;
                        case "BlockChangingControlMode":
                            // The local flag is set under the lock before AiEngine is told. No
                            // reply is set, so the caller gets the zero byte.
                            lock (syncLockObj)
                            {
                                mFlag_DoNotChangeControlMode = true;
                            }

                            var resultBlockChanging = SharedData.API.SendDataToAPI("AiEngine", Encoding.UTF8.GetBytes("FlagDoNotChangeControlMode;true"));
                            Log("Send FlagDoNotChangeControlMode command to AI Engine and returns: " + Encoding.UTF8.GetString(resultBlockChanging));

                            break;
                        case "RestoreChangingControlMode":
                            lock (syncLockObj)
                            {
                                mFlag_DoNotChangeControlMode = false;
                            }

                            // Mirrors BlockChangingControlMode: the flag is cleared locally, then
                            // "FlagDoNotChangeControlMode;false" is sent to AiEngine.
                            var resultRestoreChanging = SharedData.API.SendDataToAPI("AiEngine", Encoding.UTF8.GetBytes("FlagDoNotChangeControlMode;false"));
                            Log("Send FlagDoNotChangeControlMode command to AI Engine and returns: " + Encoding.UTF8.GetString(resultRestoreChanging));

                            break;
                        case "TransferCommandToUIComponent":
                            // The expected form is caller;TransferCommandToUIComponent;target;cmd,
                            // and the target must be a key in mCmptLoaderPair. For example,
                            // "X;TransferCommandToUIComponent;Settings;BackToSubMenu" sends
                            // "BackToSubMenu" to the Settings loader. Fields after index 3 are
                            // dropped, because the split on ';' has already separated them.
                            if (dataStrArray.Length >= 4 && !String.IsNullOrEmpty(dataStrArray[2]) && mCmptLoaderPair.ContainsKey(dataStrArray[2]) && (!String.IsNullOrEmpty(dataStrArray[3])))
                            {
                                String cmptNameWhichReceivesCmd = dataStrArray[2];
                                String cmd = dataStrArray[3];

                                // The target loader's own reply is passed back unchanged as this
                                // message's reply.
                                returnByteArray = mCmptLoaderPair[cmptNameWhichReceivesCmd].DataReceived(UnicodeEncoding.UTF8.GetBytes(cmd));

                            }
                            else
                            {
                                // A short field list, an unknown target or an empty command all
                                // get this text reply.
                                returnByteArray = UnicodeEncoding.UTF8.GetBytes("invalid format");
                            }

                            break;
                        case "OSDShow":
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_OSDShow = true;
                            }
                            break;
                        case "OSDHide":
                            lock (syncLockObj)
                            {
                                DataCenter.Flag_OSDShow = false;
                            }

                            // The check runs on the UI thread. If the window is maximized and
                            // visible, it blocks that thread for 200 ms before asking for the
                            // control mode.
                            this.Dispatcher.BeginInvoke(() =>
                            {
                                if (WindowState == WindowState.Maximized && IsVisible)
                                {
                                    System.Threading.SpinWait.SpinUntil
                                    (() => { return (false); }, 200);

                                    String getControlMode = GetControlMode("OSDHide");
                                    // Anything that is not an PELRAVEL mode, including an empty
                                    // answer, triggers the switch.
                                    if (getControlMode.IgnoreCaseContains("Desktop") || getControlMode.IgnoreCaseContains("XInput") || (!getControlMode.IgnoreCaseContains("PELRAVEL")))
                                    {
                                        // --- debug
                                        Log("---- 200ms after OSD hide and window is Maximized and IsVisible, Set ControlMode to PELRAVELMode from " + getControlMode);
                                        // A result of "done", or an empty string, counts as
                                        // success and clears the retry flag. Any other text sets
                                        // Flag_RetryingSetControlMode and starts
                                        // RetrySetControlModeInThread with a count of 3.
                                        String result = SetControlMode(true, false, "OSDHide");
                                        if ((!result.IgnoreCaseEquals("done")) && (!result.IgnoreCaseEquals("")))
                                        {
                                            lock (syncLockObj) { DataCenter.Flag_RetryingSetControlMode = true; }
                                            RetrySetControlModeInThread("OSDHide", 3, true);
                                        }
                                        else
                                        {
                                            lock (syncLockObj) { DataCenter.Flag_RetryingSetControlMode = false; }
                                        }
                                    }
                                    else
                                    {
                                        // --- debug
                                        Log("---- 200ms after OSD hide and window is Maximized and IsVisible, ControlMode is " + getControlMode);
                                    }
                                }
                            });

                            break;
                        case "ResetToDefault":
                            // Every loader gets "ResetToDefault" and their replies are ignored. If
                            // one loader throws, the remaining loaders are skipped and the catch
                            // below sends the zero-byte reply.
                            foreach (SharedData.IComponentLoader loader in mCmptLoaderPair.Values)
                            {
                                loader.DataReceived(UnicodeEncoding.UTF8.GetBytes("ResetToDefault"));
                            }
                            break;
                        case "GoToSleepFromOSD":
                            lock (syncLockObj)
                            {
                                // The flag is set under the lock for the code that handles
                                // entering sleep.
                                DataCenter.Flag_EnterS3S4FromOSD = true;
                            }
                            System.Threading.SpinWait.SpinUntil(() => { return (DataCenter.Flag_EnterS3S4FromOSD == true); }, DEBOUNCE_TIME_WM_DEVICECHANGE);
                            break;
                        case "ChangeThemeTo":
                            {
                                String dstTheme;
                                // The current theme is the fallback. An optional third field
                                // replaces it.
                                SharedData.API.CustomTheme defaultValue = SharedData.API.GetTheme();
                                dstTheme = defaultValue.ToString();

                                if (dataStrArray.Length > 2)
                                {
                                    dstTheme = dataStrArray[2];
                                }

                                // Enum.TryParse without the ignoreCase argument is case-sensitive.
                                // A name that does not match the CustomTheme enum gets the text
                                // reply, and no layout changes.
                                if (Enum.TryParse(dstTheme, out SharedData.API.CustomTheme resultEnum))
                                {
                                    // The window swaps its resources from the Resx_Skin_Light set
                                    // to "Resx_Skin_" plus the theme name. The game library swaps
                                    // from Resx_Skin_Dark instead.
                                    SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Light", "Resx_Skin_" + dstTheme, this);
                                    ChangeHeaderBarToDarkThemeInLightThemeSetting();

                                    try
                                    {
                                        if (uc_gameLib != null)
                                        {
                                            SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + dstTheme, uc_gameLib);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in the game library swap is only logged. The
                                        // theme command is still forwarded to the components.
                                        Log("Exception on ChangeToSelectedLayout(uc_gameLib) : " + ex.Message);
                                    }

                                    TransferChangeThemeCommandToComponent(dstTheme);
                                }
                                else
                                {
                                    returnByteArray = UnicodeEncoding.UTF8.GetBytes("The selected theme \"" + dstTheme + "\" is not support.");
                                }
                            }
                            break;
                        case "ChangeLanguageTo":
                            if (dataStrArray.Length > 2)
                            {
                                String dstLanguageLCID = dataStrArray[2];
                                UInt32 lcidInt = 0;
                                // An LCID that does not parse leaves lcidInt at 0. The components
                                // still receive the raw text, and they are told before the main
                                // window changes its own language.
                                UInt32.TryParse(dstLanguageLCID, out lcidInt);

                                foreach (SharedData.IComponentLoader loader in mCmptLoaderPair.Values)
                                {
                                    _ = loader.DataReceived(UnicodeEncoding.UTF8.GetBytes("ChangeLanguageTo;" + dstLanguageLCID));
                                }

                                SharedData.Localization.ChangeToSelectedLanguage(this, lcidInt);
                            }
                            else
                            {
                                returnByteArray = UnicodeEncoding.UTF8.GetBytes("invalid format");
                            }
                            break;
                        case "CalibrationON":
                            // The flag is read outside the lock and written inside it. A repeated
                            // CalibrationON is only logged, so the gamepad listener is stopped at
                            // most once for each calibration.
                            if (!DataCenter.Flag_ControlModeIsCalibrating)
                            {
                                lock (syncLockObj)
                                {
                                    DataCenter.Flag_ControlModeIsCalibrating = true;
                                }
                                mGamePadListener?.Stop();
                                Log("Stop GamepadListener when CalibrationON");
                            }
                            else
                            {
                                Log("Ignore CalibrationON since ControlMode Is Calibrating.");
                            }
                            break;
                        case "CalibrationOFF":
                            // The control mode is set again before the gamepad listener restarts.
                            // A CalibrationOFF without an earlier CalibrationON is only logged.
                            if (DataCenter.Flag_ControlModeIsCalibrating)
                            {
                                lock (syncLockObj)
                                {
                                    DataCenter.Flag_ControlModeIsCalibrating = false;
                                }
                                SetControlMode(true, false, "CalibrationOFF");
                                mGamePadListener?.Start();
                                Log("Start GamepadListener when CalibrationOFF");
                            }
                            else
                            {
                                Log("Ignore CalibrationOFF since ControlMode Is NOT Calibrating.");
                            }
                            break;
                        case "IsUwpAppInstalled":
                            // The reply is 0x01 only when a package name is given and
                            // IsUwpAppInstalled_PM reports it installed. Otherwise it is a single
                            // zero byte.
                            if (dataStrArray.Length > 2)
                            {
                                String pkgName = dataStrArray[2];
                                if(IsUwpAppInstalled_PM(pkgName))
                                {
                                    returnByteArray = new Byte[1] { 0x01 };
                                }
                                else
                                {
                                    returnByteArray = new Byte[1];
                                }
                            }
                            else
                            {
                                returnByteArray = new Byte[1];
                            }
                            break;
                        case "LaunchMcxMainUI":
                            if(dataStrArray.Length > 2)
                            {
                                // The optional timestamp must match DateTimeFormat exactly, parsed
                                // with the invariant culture. A mismatch throws, and the catch
                                // then skips the debounced event and sends the zero-byte reply.
                                Timestamps_LaunchMcxMainUI_FromServer = DateTime.ParseExact(dataStrArray[2], DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            // The request is passed to the debounced hardware event handler with
                            // "Server_WMI" as its source.
                            ProcessHardwareEventWithDebounce(WMIEventCode.LaunchMcxMainUI, "Server_WMI");
                            break;
                        default:
                            // Unknown commands are logged as hex bytes, so hidden characters show
                            // up. For example, "Ab" is logged as "41, 62".
                            Log("Received command in byte : " + string.Join(", ", Array.ConvertAll(UnicodeEncoding.UTF8.GetBytes(command), b => b.ToString("X2"))));
                            break;
                    }

                    // This check runs after every command, including those handled in the switch.
                    // Lock commands fall through the default branch and are handled here. A match
                    // always replaces the reply with 0x01.
                    byte[] dataFromCmptNameCaller = UnicodeEncoding.UTF8.GetBytes(command);
                    // The UI is locked under syncLockObj, and the Settings loader receives the
                    // same command bytes.
                    if (dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_LockUI))
                    {
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = true;
                        }

                        mCmptLoaderPair["Settings"].DataReceived(dataFromCmptNameCaller);
                        returnByteArray = new Byte[1] { 0x01 };
                    }
                    else if (dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI) || dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Close) || dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_Exit))
                    {
                        DataCenter.Flag_LockUI = false;
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                        }
                        mCmptLoaderPair["Settings"].DataReceived(dataFromCmptNameCaller);

                        // For example, if the lock was triggered from the header Close button,
                        // unlocking runs Action_Header_Close. None, and any unlisted value, run
                        // nothing.
                        switch (DataCenter.TriggerLockUiFrom)
                        {
                            case DataCenter.SourceToTriggerLockUi.Header_BT:
                                {
                                    Action_Header_BT();
                                    break;
                                }
                            case DataCenter.SourceToTriggerLockUi.Header_WiFi:
                                {
                                    Action_Header_WiFi();
                                    break;
                                }
                            case DataCenter.SourceToTriggerLockUi.Header_Close:
                                {
                                    Action_Header_Close();
                                    break;
                                }
                            case DataCenter.SourceToTriggerLockUi.Tray_Exit:
                                {
                                    Action_Tray_Exit();
                                    break;
                                }
                            case DataCenter.SourceToTriggerLockUi.None:
                                {
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }

                        lock (syncLockObj)
                        {
                            // Resetting to None means a later unlock does not repeat the same
                            // deferred action.
                            DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.None;
                        }

                        returnByteArray = new Byte[1] { 0x01 };
                    }
                    else if (dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_UnLockUI_ML))
                    {
                        // This unlock clears the lock and the recorded trigger, but runs no
                        // deferred action.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = false;
                        }
                        mCmptLoaderPair["Settings"].DataReceived(dataFromCmptNameCaller);
                        lock (syncLockObj)
                        {
                            DataCenter.TriggerLockUiFrom = DataCenter.SourceToTriggerLockUi.None;
                        }

                        returnByteArray = new Byte[1] { 0x01 };
                    }
                    else if (dataFromCmptNameCaller.SequenceEqual(DataCenter.CMD_MysticLight_LockUI_ML))
                    {
                        // This lock leaves TriggerLockUiFrom unchanged, so a later plain unlock
                        // still runs whatever action was recorded before.
                        lock (syncLockObj)
                        {
                            DataCenter.Flag_LockUI = true;
                        }
                        mCmptLoaderPair["Settings"].DataReceived(dataFromCmptNameCaller);

                        returnByteArray = new Byte[1] { 0x01 };
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown on this thread are caught here. Work queued with
                // BeginInvoke runs later on the UI thread, and its exceptions do not reach this
                // handler.
                Log("Exception on DataReceived: " + ex.Message);
                returnByteArray = new Byte[1];
            }

            return returnByteArray;
        }

        /// <summary>
        /// Hides the component area and puts keyboard focus back on the main menu. When called off
        /// the UI thread, it queues itself at Input priority and returns at once, so callers cannot
        /// rely on the change having happened when it returns.
        /// </summary>
        private void ReturnToMainUI()
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(ReturnToMainUI, System.Windows.Threading.DispatcherPriority.Input);
                return;
            }

            try
            {
                IInputElement focusedElement = GetFocusedUiElement();

                Console.WriteLine($"Return To Main UI , Currently Focused on {focusedElement}");
                Log($"Return To Main UI , Currently Focused on {focusedElement}");

                // The component grid is hidden before focus moves, so focus does not stay inside a
                // component that is disappearing.
                SetGridComponentVisibilityAndEnable(Visibility.Collapsed);

                Console.WriteLine($"ReturnToMainUI : SelectedCmpt_FromMainMenu={mSelectedCmpt_FromMainMenu} ; Flag_EnterFromHeader={mFlag_EnterFromHeader}");

                // With no recorded main-menu button, focus moves up from the main menu. If the
                // component was opened from the header, the game library is asked to focus its
                // header and the header flag is cleared.
                if (mSelectedCmpt_FromMainMenu == null)
                { 
                    Boolean success = Sp_MainMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Log($"ReturnToMainUI : MainMenu.MoveFocus().Up= {success}");
                    Console.WriteLine($"ReturnToMainUI : MainMenu.MoveFocus().Up= {success}");

                    if (mFlag_EnterFromHeader)
                    {
                        mCmptLoaderPair["GameLibrary"].DataReceived(UnicodeEncoding.UTF8.GetBytes("MoveFocusToHeader"));
                        mFlag_EnterFromHeader = false;
                    }

                }
                else
                {
                    Console.WriteLine($"ReturnToMainUI : {mSelectedCmpt_FromMainMenu}.IsFocused= {((MainMenuButton)mSelectedCmpt_FromMainMenu).IsFocused}");

                    // The recorded selection is cast to MainMenuButton. A failed cast throws, and
                    // the catch logs it and leaves the selection recorded.
                    Boolean success = ((MainMenuButton)mSelectedCmpt_FromMainMenu).Focus();
                    Log($"ReturnToMainUI : {mSelectedCmpt_FromMainMenu}.Focus()= {success}");
                    Console.WriteLine($"ReturnToMainUI : {mSelectedCmpt_FromMainMenu}.Focus()= {success}");
                    // Whether Focus succeeds or fails, the recorded selection is cleared. On
                    // failure, the game library is first asked to move focus to the main menu.
                    if (success)
                    {
                        mSelectedCmpt_FromMainMenu = null;
                    }
                    else
                    {
                        mCmptLoaderPair["GameLibrary"].DataReceived(UnicodeEncoding.UTF8.GetBytes("MoveFocusToMainMenu"));
                        mSelectedCmpt_FromMainMenu = null;
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the method returns without retrying.
                Log("Exception on ReturnToMainUI : " + ex.Message);
                return;
            }
        }



    }
}
