/*
 * Backs a WPF control for choosing a power scenario (AI, Endurance or Manual) and, under Manual, a
 * wattage preset and a fan mode with a fan-curve editor of twelve sliders. Stored choices are read
 * with getReg and shown in the controls. User changes are written with WriteRegistry, most of them
 * after ConnectNamedPipeServer, and then announced by SetStatus on a new thread as
 * "Set;command;value". A WMI watcher on the registry value Mode, plus a visibility handler, keeps
 * the scenario buttons in step with changes made elsewhere. The OldScenarioMode and OldFanMode
 * fields and the static init flags decide when a change should be written back. Most other
 * handlers move keyboard focus by control name, with on-screen hint panels whose clicks replay
 * Enter or Escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SharedData;
using SharedData.Model;
using Microsoft.Win32;
using System.IO.Pipes;
using NamedPipeClientLib;
using static NamedPipeClientLib.NativeNamedPipeClient;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Runtime;
using System.Net.Mail;

namespace UC_UserScenario
{
    /// <summary>
    /// UC_UserScenario_202408.xaml 的互動邏輯
    /// </summary>
    public partial class UC_UserScenario_202408 : UserControl
    {
        /// <summary>
        /// Command names used with SetStatus, which sends each one prefixed with Set and followed
        /// by a value field.
        /// </summary>
        internal static class ComDef
        {
            internal const string Get = "Get";
            internal const string Set = "Set";
            internal const string IsSupport = "IsSupport";

            internal const string NotSupported = "NotSupported";
            internal const string Supported = "Supported";
            internal const string ExtremeFanCom = "ExtremeFanCom";
            internal const string ExtremeAdvancedCom = "ExtremeAdvancedCom";
            internal const string ManualCom = "ManualCom";
            internal const string FpsBalanced = "FpsBalanced";
            internal const string FpsSuperBattery = "FpsSuperBattery";
            internal const string OverBoostOn = "OverBoostOn";
            internal const string OverBoostOff = "OverBoostOff";
        }
        /// <summary>
        /// Holds only the most recently started sender thread; each SetStatus call gets its own new
        /// thread, and earlier threads are not tracked.
        /// </summary>
        internal Thread Thread_Set;
        /// <summary>
        /// Last slider that received focus. It is not cleared when focus leaves, so Escape handling
        /// reads it only while uxApplySP.Tag says a slider is focused.
        /// </summary>
        private object SliderFocus;
        /// <summary>
        /// Scenario the UI believes is active. Handlers compare against it before writing, and code
        /// that mirrors the registry sets it first so the resulting check does not write the same
        /// value back.
        /// </summary>
        public UserScenarioModeEnum OldScenarioMode = UserScenarioModeEnum.Non;
        public FanModeEnum OldFanMode = FanModeEnum.Non;
        /// <summary>
        /// Registry key that all writes in this control target; the WMI query in the constructor
        /// watches the same path under HKEY_LOCAL_MACHINE.
        /// </summary>
        private const string regeditPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        private bool OverBoostSup = false;
        /// <summary>
        /// Static, so the value is shared by every instance of this control; it is set right after
        /// InitializeComponent.
        /// </summary>
        private static bool isRadioBottonInit = false;
        /// <summary>
        /// Static flag that stays false until the constructor ends. The wattage and OverBoost
        /// handlers return early while it is false, and the OverBoost handlers also clear it
        /// briefly to revert the checkbox without reacting.
        /// </summary>
        private static bool isInit = false;
        private MessWin mw;

        public UC_UserScenario_202408()
        {
            // Controls must exist before the code below touches FanInfoGrid, the fan radio buttons
            // or the sliders.
            InitializeComponent();
            isRadioBottonInit = true;
            FanInfoGrid.Visibility = Visibility.Collapsed;
            UC_Dynamic.C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);
            // Picks a skin resource set from the current theme, and swaps layout resources only
            // when it differs from the shared DataCenter.CurrentLayout, which is then updated so
            // later controls see the new layout.
            string newLayout = "Resx_Skin_" + API.GetTheme().ToString();
            if (newLayout != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, newLayout, this);
                DataCenter.CurrentLayout = newLayout;
            }

            OldScenarioMode = UserScenarioModeEnum.Non;
            OldFanMode = FanModeEnum.Non;
            PreviewKeyDown += UC_UserScenario_PreviewKeyDown;
            IsVisibleChanged += UC_UserScenario_IsVisibleChanged;
            LostFocus += UC_UserScenario_LostFocus;
            GotFocus += UC_UserScenario_GotFocus;
            // uxApplySP.Tag holds a bool that is true only while a slider has focus; Escape
            // handling casts it, so it must start as false rather than null.
            this.uxApplySP.Tag = false;

            int FanIndex = 0;
            // A missing or non-numeric Fan value leaves FanIndex at 0, which matches neither case
            // below, so neither fan radio button is checked.
            int.TryParse(getReg("Fan"), out FanIndex);

            // Set before the deferred check below, so that when a fan radio button is checked its
            // Checked handler can see the stored mode and skip the write.
            OldFanMode = (FanModeEnum)FanIndex;
            // Deferred through the dispatcher, so the radio button is checked after construction
            // finishes. 1 selects Auto and 3 selects Advanced, the same values the Checked
            // handlers write.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (FanIndex)
                {
                    case 1:
                        FanAuto_RadioButton.IsChecked = true;
                        break;
                    case 3:
                        FanAdvance_RadioButton.IsChecked = true;
                        break;
                }
            }));
            // Loads the saved fan curve from High_Fan into the sliders. No slider has focus yet,
            // so the apply panel stays hidden.
            UserFan();


            // WQL needs each backslash doubled inside a string literal, so the C# text holds four
            // backslashes per separator. Only changes to the value Mode raise the event.
            ManagementEventWatcher watcherWolf = new ManagementEventWatcher(new
                WqlEventQuery(
                    "SELECT * FROM RegistryValueChangeEvent " +
                    "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                    "AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' " +
                    "AND ValueName='Mode'"));

            //Create the eventhandler to watch from external service(PELRAVEL COM)
            watcherWolf.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            watcherWolf.Start();
            //啟動第一次呼叫函示
            WatcherWolf_EventArrived(null, null);

            isInit = true;

            if (SharedData.API.Is8inchModel())
            {
                // Height override used only when Is8inchModel reports true.
                Height = 1200;
            }
        }
        /// <summary>
        /// May run on a WMI thread when a Mode change arrives. The registry read happens on that
        /// thread, while control updates go through Dispatcher.BeginInvoke. 2 maps to Endurance, 4
        /// to Manual (which also reloads the wattage preset) and 5 to AI; any other value,
        /// including 0 from a failed parse, changes nothing.
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            //Write the registry status to local variables;
            int ScearioIndex = 0;
            int.TryParse(getReg("Mode"), out ScearioIndex);
            // Set before the deferred check so UxMenu_RB_Checked sees the same mode and does not
            // write Mode again. The AI and Endurance buttons react only to Click, which setting
            // IsChecked does not raise.
            OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ScearioIndex)
                {
                    case 2:
                        uxEndurance_RB.IsChecked = true;
                        break;
                    case 4:
                        uxMenu_RB.IsChecked = true;
                        loadTD_Value();
                        break;
                    case 5:
                        uxAI_RB.IsChecked = true;
                        break;
                }
            }));
        }
        /// <summary>
        /// Mirrors ManualPL1AC into the wattage buttons: 8 checks 8W, 30 checks 30W, and any other
        /// integer checks 17W. A value that does not parse checks nothing. Checking a button runs
        /// its Checked handler, which writes the presets again once isInit is true.
        /// </summary>
        void loadTD_Value()
        {
            int DataIndex = 0;
            if (int.TryParse(getReg("ManualPL1AC"), out DataIndex))
            {
                if (DataIndex == 8)
                {
                    RadioButton_8W.IsChecked = true;
                }
                else
                if (DataIndex == 30)
                {
                    RadioButton_30W.IsChecked = true;
                }
                else
                {
                    RadioButton_17W.IsChecked = true;
                }
            }
        }



        /// <summary>
        /// While the fan-curve popup is visible, the main grid cannot take focus, so keyboard focus
        /// stays inside the popup.
        /// </summary>
        private void UC_PopupGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool NewValue = FanInfoGrid.IsVisible;
            uxMainGrid.Focusable = !NewValue;
        }

        /// <summary>
        /// Each time the control becomes visible, the scenario is read again and the matching
        /// button is checked and focused. Input priority runs this after pending layout and
        /// rendering, so the button can take focus. Unlike the WMI path, this does not reload the
        /// wattage preset.
        /// </summary>
        private void UC_UserScenario_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //如果 UserScenario 可現示
            if ((sender as UserControl).IsVisible)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    //Write the registry status to local variables;
                    int ScearioIndex = 0;
                    int.TryParse(getReg("Mode"), out ScearioIndex);
                    OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;
                    switch (ScearioIndex)
                    {
                        case 2:
                            uxEndurance_RB.IsChecked = true;
                            uxEndurance_RB.Focus();
                            break;
                        case 4:
                            uxMenu_RB.IsChecked = true;
                            uxMenu_RB.Focus();
                            break;
                        case 5:
                            uxAI_RB.IsChecked = true;
                            uxAI_RB.Focus();
                            break;
                    }
                }), DispatcherPriority.Input);
            }
        }
        /// <summary>
        /// GotFocus bubbles, so focus on any child shows the key hint panel. Escape handling relies
        /// on that panel being visible as a sign that focus is inside this control.
        /// </summary>
        private void UC_UserScenario_GotFocus(object sender, RoutedEventArgs e)
        {
            uxKeySP.Visibility = Visibility.Visible;
        }
        private void UC_UserScenario_LostFocus(object sender, RoutedEventArgs e)
        {
            uxKeySP.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Also called with both arguments null from a click on the Escape hint. The sender checks
        /// come before any use of e, so that call is treated as Escape without reading e.Key.
        /// </summary>
        private void UC_UserScenario_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible)
                return;

            // PageUp applies the fan curve only while the apply panel is visible, and the target
            // then applies only when Manual is checked.
            if ((sender != null) && (e.Key == Key.PageUp) && (uxApplySP.Visibility == Visibility.Visible))
            {
                UxApplySP_MouseLeftButtonDown(null, null);
            }

            if (((sender == null) || (e.Key == Key.Escape)) )
            {

                if (uxKeySP.Visibility != Visibility.Visible)
                    return;
                // True while a slider has focus: Escape leaves the slider and goes back to its
                // fan's toggle (sliders 1 to 6 belong to Fan1, 7 to 12 to Fan2), unchecks that
                // toggle, and stops there.
                if ((bool)uxApplySP.Tag)
                {
                    if (SliderFocus != null)
                    {
                        switch ((SliderFocus as Slider).Name)
                        {
                            case "uxSlider1":
                            case "uxSlider2":
                            case "uxSlider3":
                            case "uxSlider4":
                            case "uxSlider5":
                            case "uxSlider6":
                                uxAdvanced_Fan1.Focus();
                                uxAdvanced_Fan1.IsChecked = false;
                                break;
                            case "uxSlider7":
                            case "uxSlider8":
                            case "uxSlider9":
                            case "uxSlider10":
                            case "uxSlider11":
                            case "uxSlider12":
                                uxAdvanced_Fan2.Focus();
                                uxAdvanced_Fan2.IsChecked = false;
                                break;
                            default:
                                break;
                        }
                    }
                    return;
                }

                // Under Manual, Escape climbs one level: from a wattage button to the wattage
                // header, from a fan option to the fan header, or closes the fan popup. Only when
                // none of these applies does it ask the main UI to go back.
                if (uxMenu_RB.IsChecked.GetValueOrDefault())
                { 
                                     
                    if (RadioButton_8W.IsFocused || RadioButton_17W.IsFocused || RadioButton_30W.IsFocused)
                    {
                        TDPRadioButton.Focus();
                    }
                    else if (FanAuto_RadioButton.IsFocused || FanAdvance_RadioButton.IsFocused || FanAdvance_Button.IsFocused)
                    {
                        FanRadioButton.Focus();
                    }
                    else if (FanInfoGrid.Visibility == Visibility.Visible)
                    {
                        FanInfoGrid.Visibility = Visibility.Collapsed;
                        FanAdvance_RadioButton.Focus();
                    }
                    else
                    {
                        try
                        {
                            // The UTF-8 message ReturnToMainUI goes to the main window through
                            // SharedData.API. Any exception is swallowed, so a failed send leaves
                            // the user on this page.
                            SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                        }
                        catch { }
                    }
                }
                else
                {
                    //注意 進入者 才有的動作
                    try
                    {
                        SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Uses Click rather than Checked, so only user action writes Mode 5. The OldScenarioMode
        /// guard skips the write when AI is already active.
        /// </summary>
        private void UxAI_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.AI_Engine)
                {
                    OldScenarioMode = UserScenarioModeEnum.AI_Engine;
                    uxApplySP.Visibility = Visibility.Collapsed;
                    // The registry write follows ConnectNamedPipeServer here, in the same order
                    // used by the other writers in this control.
                    ConnectNamedPipeServer(IntPtr.Zero);
                    WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "5");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Reacts to Checked, so it also fires when the registry mirror checks the button; the
        /// OldScenarioMode guard, set first by the mirror, stops it from writing Mode 4 back.
        /// Unlike the other two scenario handlers, it calls WriteRegistry without
        /// ConnectNamedPipeServer first.
        /// </summary>
        private void UxMenu_RB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Manual)
                {
                    OldScenarioMode = UserScenarioModeEnum.Manual;
                    uxApplySP.Visibility = Visibility.Collapsed;
                    WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "4");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes Mode 2 for Endurance, which this code tracks as UserScenarioModeEnum.Balanced. It
        /// runs only on Click and only when that mode is not already recorded.
        /// </summary>
        private void uxEndurance_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Balanced)
                {
                    OldScenarioMode = UserScenarioModeEnum.Balanced;
                    uxApplySP.Visibility = Visibility.Collapsed;
                    ConnectNamedPipeServer(IntPtr.Zero);
                    WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "2");
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Shared key handler for the scenario buttons, the Manual headers, the wattage and fan
        /// options, and the Fan1/Fan2 toggles. Navigation depends on the sender's Name and, for
        /// most keys, on whether Manual is checked. Where focus is moved explicitly,
        /// MoveToFocUIElement then marks the key handled when its focus move succeeds.
        /// </summary>
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible)
                return;
            var RadioButtonObj = ((RadioButton)sender);

            // PageUp and PageDown are swallowed here; PageUp still reaches the control-level
            // PreviewKeyDown, which runs earlier.
            if (e.Key == Key.PageDown || e.Key == Key.PageUp)
            {
                e.Handled = true;
            }
            // Enter checks the focused button and, under Manual, moves into its next level: the
            // wattage header to 8W, the fan header to Auto, and each fan toggle to its first
            // slider (1 or 7).
            if (e.Key == Key.Enter)
            {
                RadioButtonObj.IsChecked = true;

                if (uxMenu_RB.IsChecked.GetValueOrDefault())
                {
                    switch (RadioButtonObj.Name)
                    {
                        case "TDPRadioButton":
                            RadioButton_8W.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "FanRadioButton":
                            FanAuto_RadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan1":
                            uxSlider1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan2":
                            uxSlider7.Focus();
                            MoveToFocUIElement(e);
                            break;
                        default:
                            break;
                    }
                }
            }
            else if ((e.Key == Key.Left) || (e.Key == Key.Right))
            {
                if ((RadioButtonObj.Name == "uxAI_RB") || (RadioButtonObj.Name == "uxEndurance_RB")
                    || (RadioButtonObj.Name == "uxMenu_RB"))
                {
                    RadioButton radioButton = sender as RadioButton;
                    // Left and Right step through the scenario panel's children by index without
                    // wrapping. For example, Left on index 0 or Right on the last child leaves
                    // nextRadioButton null, so the key falls through to default handling.
                    int currentIndex = uxScenarioSP.Children.IndexOf(radioButton);
                    RadioButton nextRadioButton = null;

                    if (e.Key == Key.Left && currentIndex > 0)
                    {
                        nextRadioButton = uxScenarioSP.Children[currentIndex - 1] as RadioButton;
                    }
                    else if (e.Key == Key.Right && currentIndex < uxScenarioSP.Children.Count - 1)
                    {
                        nextRadioButton = uxScenarioSP.Children[currentIndex + 1] as RadioButton;
                    }

                    if (nextRadioButton != null)
                    {
                        MoveToFocUIElement(e);
                        nextRadioButton.Focus();
                    }
                }
                else
                if (uxMenu_RB.IsChecked.GetValueOrDefault())
                {

                    // Under Manual, the headers and the fan toggles swap with their partner. The
                    // wattage row wraps only at its ends (Left on 8W goes to 30W, Right on 30W to
                    // 8W). Auto's Left goes to the Advanced button, and Advanced's Right returns
                    // to Auto only when that button is disabled.
                    switch (RadioButtonObj.Name)
                    {
                        case "TDPRadioButton":
                            FanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "FanRadioButton":
                            TDPRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan1":
                            uxAdvanced_Fan2.Focus();
                            MoveToFocUIElement(e);
                            // The toggle is unchecked after the move so that arriving at a fan
                            // toggle by arrow key does not leave it checked.
                            uxAdvanced_Fan2.IsChecked = false;
                            break;
                        case "uxAdvanced_Fan2":
                            uxAdvanced_Fan1.Focus();
                            MoveToFocUIElement(e);
                            uxAdvanced_Fan1.IsChecked = false;
                            break;
                        case "RadioButton_8W":
                            if (e.Key == Key.Left)
                            {
                                RadioButton_30W.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;
                        case "RadioButton_30W":
                            if (e.Key == Key.Right)
                            {
                                RadioButton_8W.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;
                        case "FanAuto_RadioButton":
                            if (e.Key == Key.Left)
                            {
                                FanAdvance_Button.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;
                        case "FanAdvance_RadioButton":
                            if (e.Key == Key.Right && !FanAdvance_Button.IsEnabled)
                            {
                                FanAuto_RadioButton.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                if ((RadioButtonObj.Name == "uxAI_RB") || (RadioButtonObj.Name == "uxEndurance_RB")
                    || (RadioButtonObj.Name == "uxMenu_RB"))
                {
                    // From the scenario row, Up goes to the OverBoost checkbox when OverBoostSup
                    // is true; otherwise WPF moves focus upward out of the scenario panel.
                    if (OverBoostSup)
                    {
                        uxOverBoostCB.Focus();
                        MoveToFocUIElement(e);
                    }
                    else
                    {
                        uxScenarioSP.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    }
                }
                else
                if (uxMenu_RB.IsChecked.GetValueOrDefault())
                {

                    switch (RadioButtonObj.Name)
                    {
                        case "RadioButton_8W":
                        case "RadioButton_17W":
                        case "RadioButton_30W":
                            TDPRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "FanAuto_RadioButton":
                        case "FanAdvance_RadioButton":
                            FanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan1":
                        case "uxAdvanced_Fan2":
                            MoveToFocUIElement(e);
                            break;
                        case "FanRadioButton":
                        case "TDPRadioButton":
                            uxInfioSV.ScrollToVerticalOffset(0);
                            uxMenu_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        default:
                            break;
                    }
                }
                // Every Up press resets the details scroller to the top, whichever branch ran
                // above.
                uxInfioSV.ScrollToVerticalOffset(0);
            }
            else if (e.Key == Key.Down)
            {
                // Down with AI checked always goes to the AI settings button, whichever button had
                // focus.
                if (uxAI_RB.IsChecked.GetValueOrDefault())
                {
                    uxAdvSetBtn.Focus();
                    MoveToFocUIElement(e);
                }
                else
                if (uxMenu_RB.IsChecked.GetValueOrDefault())
                {
                    // Under Manual: from the scenario row go to the wattage header; from the
                    // wattage header go to 17W, but only when that header is checked; from the fan
                    // header or a fan toggle go further down as below. Options in the last rows
                    // only call MoveToFocUIElement.
                    if ((RadioButtonObj.Name == "uxAI_RB") || (RadioButtonObj.Name == "uxEndurance_RB")
                        || (RadioButtonObj.Name == "uxMenu_RB"))
                    {
                        if (uxMenu_RB.IsChecked.GetValueOrDefault())
                        {
                            TDPRadioButton.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else
                    if (RadioButtonObj.Name.Contains("TDPRadioButton"))
                    {
                        if (TDPRadioButton.IsChecked.GetValueOrDefault())
                        {
                            RadioButton_17W.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else
                    if (RadioButtonObj.Name.Contains("FanRadioButton"))
                    {
                        if (TDPRadioButton.IsChecked.GetValueOrDefault())
                        {
                            uxAdvanced_Fan1.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else
                    if (RadioButtonObj.Name.Contains("uxAdvanced_Fan"))
                    {
                        uxDefaultBtn.Focus();
                        MoveToFocUIElement(e);
                    }
                    else
                    if ((RadioButtonObj.Name == "RadioButton_8W") || (RadioButtonObj.Name == "RadioButton_17W") || (RadioButtonObj.Name == "RadioButton_30W") ||
                        (RadioButtonObj.Name == "FanAuto_RadioButton") || (RadioButtonObj.Name == "FanAdvance_RadioButton"))
                    {
                        MoveToFocUIElement(e);
                    }
                }
            }
            else if (e.Key==Key.Escape)
            {
                // Escape climbs one level, as in the control-level handler: options go to their
                // header, fan toggles close the popup and return to Advanced, and headers return
                // to the Manual button with the scroller at the top.
                switch (RadioButtonObj.Name)
                {
                    case "RadioButton_8W":
                    case "RadioButton_17W":
                    case "RadioButton_30W":
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "FanAuto_RadioButton":
                    case "FanAdvance_RadioButton":
                        FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "uxAdvanced_Fan1":
                    case "uxAdvanced_Fan2":
                        FanInfoGrid.Visibility = Visibility.Collapsed;
                        FanAdvance_RadioButton.Focus();
                        MoveToFocUIElement(e);
                        break; 
                    case "FanRadioButton":
                    case "TDPRadioButton":
                        uxInfioSV.ScrollToVerticalOffset(0);
                        uxMenu_RB.Focus();
                        MoveToFocUIElement(e);
                        break;
                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// Asks WPF for a First traversal starting from whatever now has keyboard focus. Callers
        /// call Focus on the target first, so the request starts from the new target. The key is
        /// marked handled only if the move succeeds; otherwise it continues to default handling.
        /// </summary>
        void MoveToFocUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.First);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }

        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shows the Enter hint and remembers the focused control in its Tag, so a click on the
            // hint can act on that control. A CheckBox shows the select wording instead of the
            // enter wording.
            uxEnterSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = sender;
            if (sender is CheckBox)
            {
                uxSelectTB.Visibility = Visibility.Visible;
                uxEnterTB.Visibility = Visibility.Collapsed;
            }
            else
            {
                uxSelectTB.Visibility = Visibility.Collapsed;
                uxEnterTB.Visibility = Visibility.Visible;
            }
        }

        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Collapsed;
            // Clearing the Tag means a later hint click with nothing focused does nothing.
            uxEnterSP.Tag = null;
        }

        /// <summary>
        /// Applies the fan curve only while Manual is checked, passing a null sender so
        /// UxApplyBtn_Click leaves the fan popup open.
        /// </summary>
        private void UxApplySP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (uxMenu_RB.IsChecked.GetValueOrDefault())
            {
                UxApplyBtn_Click(null, null);
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Click on the Escape hint: calling the preview handler with nulls runs its Escape
            // branch without a real key event.
            UC_UserScenario_PreviewKeyDown(null, null);
        }

        /// <summary>
        /// Replays Enter for the control stored in the hint's Tag. Radio buttons are checked,
        /// focused and, under Manual, descend as Enter does, but without MoveToFocUIElement. The
        /// CheckBox toggles OverBoost, and any other control is treated as a Button whose click
        /// handler is called with null arguments.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is RadioButton)
                {
                    //你先找出誰碰到Enter KEY
                    var objName = (uxEnterSP.Tag as RadioButton);
                    //再check它
                    objName.IsChecked = true;
                    //refresh focus
                    objName.Focus();
                    //根據名稱做出判斷與動作
                    if (uxMenu_RB.IsChecked.GetValueOrDefault())
                    {
                        switch (objName.Name)
                        {
                            case "TDPRadioButton":
                                RadioButton_8W.Focus();
                                break;
                            case "FanRadioButton":
                                FanAuto_RadioButton.Focus();
                                break;
                            case "uxAdvanced_Fan1":
                                uxSlider1.Focus();
                                break;
                            case "uxAdvanced_Fan2":
                                uxSlider7.Focus();
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    if (uxEnterSP.Tag is CheckBox)
                    {
                        uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                    }
                    else
                    {
                        var objName2 = (uxEnterSP.Tag as Button);
                        objName2.Focus();
                        switch (objName2.Name)
                        {
                            case "uxAdvSetBtn":
                                UxAdvSetBtn_Click(null, null);
                                break;
                            case "uxDefaultBtn":
                                UxDefaultBtn_Click(null, null);
                                break;
                            case "uxApplyBtn":
                                UxApplyBtn_Click(null, null);
                                break;
                            case "FanAdvance_Button":
                                FanAdvance_Button_Click(null, null);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        private void UxAdvSetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the main UI, through SharedData.API, to open the AiEngine component; any
                // exception is swallowed.
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ForwardToComponent;AiEngine"));
            }
            catch { }
        }


        /// <summary>
        /// Arrow handling for the popup buttons. Left and Right cycle Default, Apply and Cancel
        /// with wrap-around: for example, Right goes Default to Apply to Cancel to Default. Escape
        /// on any button closes the fan popup and returns focus to the Advanced option.
        /// </summary>
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            var ButtonObj = sender as Button;
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                switch (ButtonObj.Name)
                {
                    case "uxDefaultBtn":
                        if (e.Key == Key.Right)
                        {
                            uxApplyBtn.Focus();
                        }
                        else
                        {
                            uxCancelBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    case "uxApplyBtn":
                        if (e.Key == Key.Right)
                        {
                            uxCancelBtn.Focus();
                        }
                        else
                        {
                            uxDefaultBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    case "uxCancelBtn":
                        if (e.Key == Key.Right)
                        {
                            uxDefaultBtn.Focus();
                        }
                        else
                        {
                            uxApplyBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    // Right from the Advanced button returns to Auto, pairing with Auto's Left in
                    // RadioButton_KeyDown.
                    case "FanAdvance_Button":
                        if (e.Key == Key.Right)
                        {
                            FanAuto_RadioButton.Focus();
                            MoveToFocUIElement(e);
                        }
                        break;
                    default:
                        break;
                }

            }
            else if (e.Key == Key.Up)
            {
                switch (ButtonObj.Name)
                {
                    // Up from the bottom buttons goes to the Fan2 toggle and unchecks it.
                    case "uxDefaultBtn":
                    case "uxApplyBtn":
                        uxAdvanced_Fan2.Focus();
                        MoveToFocUIElement(e);
                        uxAdvanced_Fan2.IsChecked = false;
                        break;
                    case "uxAdvSetBtn":
                        uxAI_RB.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "FanAdvance_Button":
                        FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    default:
                        break;
                }

            }
            else if (e.Key == Key.Down)
            {
                switch (ButtonObj.Name)
                {
                    case "FanAdvance_Button":
                        MoveToFocUIElement(e);
                        break;
                    default:
                        break;
                }

            }
            else if (e.Key == Key.Escape)
            {

                FanInfoGrid.Visibility = Visibility.Collapsed;
                FanAdvance_RadioButton.Focus();
                MoveToFocUIElement(e);
            }
        }

        private void TDPRadioButton_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void FanRadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on a worker thread started by the callers below. obj must be "command;value". For
        /// example, "ExtremeFanCom;" splits into ExtremeFanCom and an empty value, and the bytes
        /// sent are the UTF-8 of "Set;ExtremeFanCom;". A string with no ';' makes data[1] throw on
        /// that thread.
        /// </summary>
        private void SetStatus(object obj)
        {
            string[] data = ((string)obj).Split(';');
            string com = data[0];
            string val = data[1];

            IEnumerable<string> dataNew = new List<string>() { ComDef.Set, com, val};
            string outputNew = string.Join(";", dataNew);
            byte[] bytesNew = System.Text.Encoding.UTF8.GetBytes(outputNew);
            DataCenter.componentLoader.SendData(bytesNew);
        }

        /// <summary>
        /// Marks that a slider has focus; the Escape and PageUp handling reads this flag to decide
        /// whether to leave the slider group.
        /// </summary>
        private void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = true;
            SliderFocus = sender;
        }

        private void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = false;
        }

        /// <summary>
        /// Up and Down change the value by SmallChange; RangeBase coerces any overshoot. For
        /// example, 95 plus a step of 10 with a maximum of 100 ends at 100. Left and Right move
        /// between sliders, Enter and PageUp apply while Advanced is checked, and Escape returns to
        /// the fan toggle.
        /// </summary>
        private void Slider_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible)
                return;

            Slider sl_Obj = sender as Slider;
            if (sl_Obj == null)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    if (sl_Obj.Value < sl_Obj.Maximum)
                    {
                        sl_Obj.Value += sl_Obj.SmallChange; // 增加 Slider 的值
                    }
                    break;

                case Key.Down:
                    e.Handled = true;
                    if (sl_Obj.Value > sl_Obj.Minimum)
                    {
                        sl_Obj.Value -= sl_Obj.SmallChange; // 减少 Slider 的值
                    }
                    break;

                case Key.Left:
                    e.Handled = true;
                    MoveFocusToAdjacentSlider(sl_Obj, "Left"); // 移动到相应的组的前一个 slider
                    break;

                case Key.Right:
                    e.Handled = true;
                    MoveFocusToAdjacentSlider(sl_Obj, "Right"); // 移动到相应的组的后一个 slider
                    break;
                case Key.Enter:
                case Key.PageUp:
                    e.Handled = true;
                    if ((FanAdvance_RadioButton.IsChecked == true))
                    {
                        UxApplySP_MouseLeftButtonDown(null, null);                        
                    }
                    break;
                case Key.Escape:
                    e.Handled = true;
                    HandleEscapeKey(sl_Obj);
                    break;

                // These keys are not marked handled, so they reach the slider's default handling.
                case Key.PageDown:
                case Key.End:
                case Key.Home:
                    break;
            }
        }

        /// <summary>
        /// The twelve sliders form two rings of six, one per fan, and moves wrap within each ring.
        /// For example, Left from index 0 goes to 5 (uxSlider6), Left from 6 goes to 11, and Right
        /// from 11 goes back to 6. A slider not in the list is ignored.
        /// </summary>
        private void MoveFocusToAdjacentSlider(Slider currentSlider, string direction)
        {
            // 根據滑桿名稱前綴或特定名稱來組織 slider 列表
            List<string> allSliders = new List<string>
            {
            "uxSlider1", "uxSlider2", "uxSlider3", "uxSlider4", "uxSlider5", "uxSlider6",
            "uxSlider7", "uxSlider8", "uxSlider9", "uxSlider10", "uxSlider11", "uxSlider12"
            };

            int currentIndex = allSliders.IndexOf(currentSlider.Name);

            if (currentIndex == -1)
                return; // 如果找不到當前滑桿，則退出

            int newIndex = -1;

            if (direction == "Left")
            {
                if (currentIndex == 0 || currentIndex == 6)
                {
                    // 左邊界，循環到相對應組的最後一個 slider
                    newIndex = currentIndex + 5;
                }
                else
                {
                    newIndex = currentIndex - 1;
                }
            }
            else if (direction == "Right")
            {
                if (currentIndex == 5 || currentIndex == 11)
                {
                    // 右邊界，循環到相對應組的第一個 slider
                    newIndex = currentIndex - 5;
                }
                else
                {
                    newIndex = currentIndex + 1;
                }
            }

            if (newIndex != -1)
            {
                // Looks the slider up by its XAML name, so renaming a slider in markup without
                // updating this list breaks navigation silently.
                var newSlider = this.FindName(allSliders[newIndex]) as Slider;
                if (newSlider != null)
                {
                    newSlider.Focus();
                }
            }
        }

        /// <summary>
        /// Escape on a slider has an effect only while Advanced fan mode is checked; it returns
        /// focus to the owning fan toggle and unchecks it.
        /// </summary>
        private void HandleEscapeKey(Slider sl_Obj)
        {
            if (FanAdvance_RadioButton.IsChecked == true)
            {
                if (IsFan1Slider(sl_Obj.Name))
                {
                    uxAdvanced_Fan1.Focus();
                    uxAdvanced_Fan1.IsChecked = false;
                }
                else if (IsFan2Slider(sl_Obj.Name))
                {
                    uxAdvanced_Fan2.Focus();
                    uxAdvanced_Fan2.IsChecked = false;
                }
            }
        }

        private bool IsFan1Slider(string sliderName)
        {
            List<string> fan1Sliders = new List<string> { "uxSlider1", "uxSlider2", "uxSlider3", "uxSlider4", "uxSlider5", "uxSlider6" };
            return fan1Sliders.Contains(sliderName);
        }

        private bool IsFan2Slider(string sliderName)
        {
            List<string> fan2Sliders = new List<string> { "uxSlider7", "uxSlider8", "uxSlider9", "uxSlider10", "uxSlider11", "uxSlider12" };
            return fan2Sliders.Contains(sliderName);
        }

        /// <summary>
        /// Shows the apply panel only when the value changed while the slider had focus, that is,
        /// by the user. Values loaded by setUI_Fan into unfocused sliders do not show it.
        /// </summary>
        private void UxSlider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var myslider = (sender as Slider);
            if (myslider.IsFocused)
            {
                uxApplySP.Visibility = Visibility.Visible;
                Slider_GotFocus(myslider, null);
            }
        }
        #region Radio Botton Event
        /// <summary>
        /// 切換到Auto Mode
        /// </summary>
        private void FanAuto_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Writes Fan 1 and sends ExtremeFanCom only when Auto is not already recorded in
            // OldFanMode, which the constructor sets from the stored Fan value.
            if (OldFanMode != FanModeEnum.Auto)
            {
                OldFanMode = FanModeEnum.Auto;
                ConnectNamedPipeServer(IntPtr.Zero);
                WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Fan", "1");
                Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
                Thread_Set.Start(string.Join(";", new string[] { ComDef.ExtremeFanCom, "" }));
            }
        }
        /// <summary>
        /// 切換到進階Mode
        /// </summary>
        private void FanAdvance_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Same as Auto, but writes Fan 3; both send ExtremeFanCom with an empty value.
            if (OldFanMode != FanModeEnum.Advanced)
            {
                OldFanMode = FanModeEnum.Advanced;
                ConnectNamedPipeServer(IntPtr.Zero);
                WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Fan", "3");
                Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
                Thread_Set.Start(string.Join(";", new string[] { ComDef.ExtremeFanCom, "" }));                
            }
        }
        #endregion
        /// <summary>
        /// Focus is requested again after the grid's Visibility is set to Visible, because the
        /// first request is made while the grid can still be collapsed.
        /// </summary>
        private void FanAdvance_Button_Click(object sender, RoutedEventArgs e)
        {
            uxAdvanced_Fan1.Focus();
            FanInfoGrid.Visibility = Visibility.Visible;

            uxAdvanced_Fan1.Focus();
        }
        private void UxAC_PL1_TouchDown(object sender, TouchEventArgs e)
        {
            //Handle the current touch event so touch event will not trigger slider change but only drag change
            e.Handled = true;
        }

        #region ===  Fan && Reg ===
        /// <summary>
        /// Resets the user curve: reads Default_Fan, shows it in the sliders, and stores the same
        /// text as High_Fan.
        /// </summary>
        private void defalutFan()
        {
            string fanVal = getReg("Default_Fan");

            setUI_Fan(fanVal);

            
            ConnectNamedPipeServer(IntPtr.Zero);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "High_Fan", fanVal);
            
        }
        /// <summary>
        /// 讀檔用的
        /// </summary>
        /// <returns></returns>
        private static string getReg(string Key)
        {
            string rtnVal = "";
            try
            {
                rtnVal = Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch { }
            return rtnVal;
        }

        private void UserFan()
        {
            string fanVal = getReg("High_Fan");

            setUI_Fan(fanVal);
        }
        /// <summary>
        /// Expects the ';'-separated text written by UxApplyBtn_Click. For example,
        /// "40;45;...;12th;" splits into 13 parts with an empty last part, and indices 0 to 11 fill
        /// sliders 1 to 12. Text with 8 or fewer parts, such as "" from a failed read, changes
        /// nothing. int.Parse throws on a field that is not an integer, and nothing here catches
        /// it.
        /// </summary>
        private void setUI_Fan(string FanValue)
        {
            string[] clVal = FanValue.Split(';');

            if (clVal.Count() > 8)
            {
                uxSlider1.Value = int.Parse(clVal[0]);
                uxSlider2.Value = int.Parse(clVal[1]);
                uxSlider3.Value = int.Parse(clVal[2]);
                uxSlider4.Value = int.Parse(clVal[3]);
                uxSlider5.Value = int.Parse(clVal[4]);
                uxSlider6.Value = int.Parse(clVal[5]);
                uxSlider7.Value = int.Parse(clVal[6]);
                uxSlider8.Value = int.Parse(clVal[7]);
                uxSlider9.Value = int.Parse(clVal[8]);
                uxSlider10.Value = int.Parse(clVal[9]);
                uxSlider11.Value = int.Parse(clVal[10]);
                uxSlider12.Value = int.Parse(clVal[11]);
            }
        }
        #endregion

        /// <summary>
        /// After restoring the default curve, sends ExtremeAdvancedCom so the component picks up
        /// the new High_Fan value, then hides the apply panel.
        /// </summary>
        private void UxDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            defalutFan();


            Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
            Thread_Set.Start(string.Join(";", new string[] { ComDef.ExtremeAdvancedCom, "" }));

            uxApplySP.Visibility = Visibility.Collapsed;
        }
        private void UxApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each of the twelve values is followed by ';', giving the trailing separator that
            // setUI_Fan's split tolerates.
            string str = uxSlider1.Value.ToString() + ";";
            str = str + uxSlider2.Value.ToString() + ";";
            str = str + uxSlider3.Value.ToString() + ";";
            str = str + uxSlider4.Value.ToString() + ";";
            str = str + uxSlider5.Value.ToString() + ";";
            str = str + uxSlider6.Value.ToString() + ";";
            str = str + uxSlider7.Value.ToString() + ";";
            str = str + uxSlider8.Value.ToString() + ";";
            str = str + uxSlider9.Value.ToString() + ";";
            str = str + uxSlider10.Value.ToString() + ";";
            str = str + uxSlider11.Value.ToString() + ";";
            str = str + uxSlider12.Value.ToString() + ";";

            ConnectNamedPipeServer(IntPtr.Zero);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "High_Fan", str);

            // Sent after the registry write, so the component is notified only once High_Fan holds
            // the new curve.
            Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
            Thread_Set.Start(string.Join(";", new string[] { ComDef.ExtremeAdvancedCom, "" }));

            // Only a real button click closes the popup. Keyboard and hint paths pass a null
            // sender and keep it open.
            if (sender != null)
            {
                FanInfoGrid.Visibility = Visibility.Collapsed;
                FanAdvance_RadioButton.Focus();
            }
            uxApplySP.Visibility = Visibility.Collapsed;
        }
        #region Manual Scenario
        /// <summary>
        /// Each wattage preset writes its value to both PL1 values and a fixed 37 to both PL2
        /// values, then sends ManualCom. isInit blocks writes during construction. loadTD_Value
        /// later reads back only ManualPL1AC.
        /// </summary>
        private void RadioButton_8W_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
            ConnectNamedPipeServer(IntPtr.Zero);
            string str = "8";
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1AC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1DC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2AC", "37");
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2DC", "37");

            Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
            Thread_Set.Start(string.Join(";", new string[] { ComDef.ManualCom, "" }));
        }

        private void RadioButton_17W_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
            ConnectNamedPipeServer(IntPtr.Zero);
            string str = "17";
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1AC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1DC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2AC", "37");
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2DC", "37");

            Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
            Thread_Set.Start(string.Join(";", new string[] { ComDef.ManualCom, "" }));
        }

        private void RadioButton_30W_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
            ConnectNamedPipeServer(IntPtr.Zero);
            string str = "30";
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1AC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1DC", str);
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2AC", "37");
            WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2DC", "37");

            Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
            Thread_Set.Start(string.Join(";", new string[] { ComDef.ManualCom, "" }));
        }
        #endregion

        #region Person X2 settings

        private void UxEndurance_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInit)
            {
                // log mark
            }
        }

        #endregion

        /// <summary>
        /// Closes the popup without saving; slider values already moved stay on screen until
        /// reloaded.
        /// </summary>
        private void UxCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            FanInfoGrid.Visibility = Visibility.Collapsed;
            FanAdvance_RadioButton.Focus();
        }

        #region OverboostTrigger
        /// <summary>
        /// Confirms the OverBoost change with a modal dialog owned by the main window. On
        /// confirmation it sends OverBoostOn; otherwise it reverts the checkbox.
        /// </summary>
        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            mw = new MessWin();
            mw.setFocus();

            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();
            if (mw.IsUser_OK == true)
            {
                Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
                Thread_Set.Start(string.Join(";", new string[] { ComDef.OverBoostOn, "" }));
            }
            else
            {
                // Clearing isInit makes the Unchecked handler, run synchronously by the revert,
                // return at once instead of showing a second dialog. The spin blocks the UI thread
                // for about 100 ms before the flag is restored.
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: it sends OverBoostOff on confirmation and reverts the
        /// checkbox otherwise, with the same isInit guard.
        /// </summary>
        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            mw = new MessWin();
            mw.setFocus();

            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();
            if (mw.IsUser_OK == true)
            {
                Thread_Set = new Thread(new ParameterizedThreadStart(SetStatus));
                Thread_Set.Start(string.Join(";", new string[] { ComDef.OverBoostOff, "" }));
            }
            else
            {
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Enter toggles the checkbox and so runs the confirmation dialog. Up leaves the scenario
        /// panel upward, and Down goes to the AI button.
        /// </summary>
        private void UxOverBoostCB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (e.Key == Key.Enter)
            {
                cb.IsChecked = !cb.IsChecked;
            }
            if (e.Key == Key.Up)
            {
                uxScenarioSP.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
            else if (e.Key == Key.Down)
            {
                uxAI_RB.Focus();
                MoveToFocUIElement(e);
            }
        }
        #endregion

        private void uxAI_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInit)
            {
                //log mark
            }
        }

        private void uxMenu_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInit)
            {
                //log mark
            }
        }
    }
}
