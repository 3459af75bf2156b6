/*
 * Shows and edits a device's user scenario settings: the scenario mode, three linked power-limit
 * sliders, the fan mode with a twelve-slider fan table, a power plan choice and an overboost
 * checkbox. Current values are read with getReg, and WMI RegistryValueChangeEvent watchers on the
 * User Scenario key push later changes onto the UI thread through Dispatcher.BeginInvoke. User
 * changes are written through NamedPipeClientLib.WriteRegistry, and a worker thread running
 * SetStatus then sends a "Set;Type;Option" UTF-8 message through DataCenter.componentLoader. The
 * Old* fields remember the last known mode so that handlers skip rewriting a value that is already
 * stored. The static isInit flag mutes several handlers while the constructor loads values and
 * while a checkbox is reverted, and the key handlers wire keyboard and remote-style navigation by
 * hand between named controls.
 */
using Microsoft.Win32;
using SharedData;
using SharedData.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace UC_UserScenario
{
    /// <summary>
    /// Interaction logic for UC_UserScenario_1T8K.xaml
    /// </summary>
    public partial class UC_UserScenario_1T8K : UserControl
    {
        /// <summary>
        /// Holds the most recently started SetStatus worker. Each send replaces the reference, and
        /// earlier threads run to completion on their own.
        /// </summary>
        internal System.Threading.Thread Thread_Set;
        /// <summary>
        /// Last slider that received focus. Slider_LostFocus does not clear it, so the Escape
        /// branch of UC_UserScenario_PreviewKeyDown uses it to decide which fan group toggle to
        /// return to.
        /// </summary>
        private object SliderFocus = null;

        /// <summary>
        /// Last scenario mode read from the registry or chosen by the user. The scenario click
        /// handlers compare against it so that they only write Mode when the choice actually
        /// changes.
        /// </summary>
        public UserScenarioModeEnum OldScenarioMode;
        /// <summary>
        /// Last fan mode read from the registry or chosen. The fan Checked handlers compare against
        /// it so that re-checking the current mode writes nothing.
        /// </summary>
        public FanModeEnum OldFanMode;

        /// <summary>
        /// Key path under HKEY_LOCAL_MACHINE used for every write made through the named pipe
        /// client.
        /// </summary>
        const string regeditPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        /// <summary>
        /// Only read by the Up key handling of the scenario radios. While it is false, Up moves
        /// focus out of uxScenarioSP instead of to uxOverBoostCB.
        /// </summary>
        bool OverBoostSup = false;
        /// <summary>
        /// Static, so it is shared by all instances. The scenario click and check handlers return
        /// early while it is false.
        /// </summary>
        static bool isRadioBottonInit = false;


        /// <summary>
        /// Static flag that gates the power-limit slider, power plan and overboost handlers. It is
        /// false until the end of the first constructor, and it is cleared briefly while an
        /// overboost checkbox change is reverted.
        /// </summary>
        static bool isInit = false;

        /// <summary>
        /// Confirmation dialog shown before overboost is switched on or off. A new dialog is
        /// created for each toggle.
        /// </summary>
        private MessWin mw;

        /// <summary>
        /// Debounce timer for the three power-limit sliders. Each slider change restarts it, and
        /// its tick writes all three values once.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;

        public UC_UserScenario_1T8K()
        {
            InitializeComponent();
            // Set after InitializeComponent, so scenario radio events raised while the XAML
            // applies its initial states return early on the first instance.
            isRadioBottonInit = true;

            // Both overlays start hidden. Their IsVisibleChanged handlers toggle whether
            // uxMainGrid can take focus.
            WarningGrid.Visibility = Visibility.Hidden;
            FanInfoGrid.Visibility = Visibility.Hidden;
            UC_Dynamic.C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);

            // The theme-specific resource set is chosen by name. It is only reapplied when it
            // differs from the layout recorded in DataCenter, and recording it there lets later
            // controls skip the swap.
            string NewLayout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
            if (NewLayout != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, NewLayout, this);

                DataCenter.CurrentLayout = NewLayout;
            }

            OldScenarioMode = UserScenarioModeEnum.Non;
            OldFanMode = FanModeEnum.Non;

            this.PreviewKeyDown += UC_UserScenario_PreviewKeyDown;
            this.IsVisibleChanged += UC_UserScenario_IsVisibleChanged;
            this.LostFocus += UC_UserScenario_LostFocus;
            this.GotFocus += UC_UserScenario_GotFocus;
            // uxApplySP.Tag serves as a boolean meaning "a slider has focus". It is initialised to
            // false because the (bool) unboxing in the Escape handling would throw on a null Tag.
            uxApplySP.Tag = false;

            #region Fans
            // Watches the Fan value. Backslashes in the WQL KeyPath are doubled because WQL string
            // literals escape them. EventArrived fires on a non-UI thread, which is why the
            // handler marshals its UI work through the Dispatcher.
            ManagementEventWatcher w = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM RegistryValueChangeEvent " +
            "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
            @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
            "AND ValueName='Fan'"));
            w.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_Fan);
            w.Start();
            // Calling the handler directly with nulls loads the current Fan value at start-up. The
            // handler never reads its arguments.
            WatcherWolf_EventArrived_Fan(null, null);

            // Loads the twelve fan-table sliders from High_Fan.
            UserFan();
            #endregion

            ManagementEventWatcher w2 = new ManagementEventWatcher(new WqlEventQuery(
                "SELECT * FROM RegistryValueChangeEvent " +
            "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
            @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
            "AND ValueName='Mode'"));
            w2.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            w2.Start();
            // Initial sync of the scenario radios from Mode. The radio update is queued, so it
            // runs after the constructor returns.
            WatcherWolf_EventArrived(null, null);

            // Fills the power-limit sliders before their ValueChanged handlers are attached, so
            // loading stored values neither reorders them nor starts the debounce write.
            loadTD_Value();

            uxSPL.ValueChanged += uxSPL_ValueChanged;
            uxSPPT.ValueChanged += uxSPPT_ValueChanged;
            uxFPPT.ValueChanged += uxFPPT_ValueChanged;

            // Three watchers, one each for ManualSPL, ManualSPPT and ManualFPPT, keep the sliders
            // in step with writes made elsewhere.
            ManagementEventWatcher powerLimitWatcher = new ManagementEventWatcher(new WqlEventQuery(
            "SELECT * FROM RegistryValueChangeEvent " +
            "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
            @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
            "AND ValueName='ManualSPL'"));
            powerLimitWatcher.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_SPL);
            powerLimitWatcher.Start();
            // The slider assignment inside the handler is queued and runs after the constructor,
            // when isInit is already true. If the resulting value differs from what loadTD_Value
            // set (for example, a missing value parsed as 0), the ordering rule and the debounce
            // timer run.
            WatcherWolf_EventArrived_SPL(null, null);

            ManagementEventWatcher powerLimitWatcher2 = new ManagementEventWatcher(new WqlEventQuery(
            "SELECT * FROM RegistryValueChangeEvent " +
            "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
            @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
            "AND ValueName='ManualSPPT'"));
            powerLimitWatcher2.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_SPPT);
            powerLimitWatcher2.Start();
            WatcherWolf_EventArrived_SPPT(null, null);

            ManagementEventWatcher powerLimitWatcher3 = new ManagementEventWatcher(new WqlEventQuery(
            "SELECT * FROM RegistryValueChangeEvent " +
            "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
            @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
            "AND ValueName='ManualFPPT'"));
            powerLimitWatcher3.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_FPPT);
            powerLimitWatcher3.Start();
            WatcherWolf_EventArrived_FPPT(null, null);

            // Reads PowerPlaneMode directly by its full HKLM path. "1" to "3" check the matching
            // radio, any other text clears all three, and a missing value (null) leaves the XAML
            // defaults. isInit is still false here, so PowerPlane_RadioButton_Checked sends
            // nothing for these assignments.
            object currentPowerPlans = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario", "PowerPlaneMode", null);
            if (currentPowerPlans != null)
            {
                switch (currentPowerPlans.ToString())
                {
                    case "1":
                        PowerPlane_RadioButton1.IsChecked = true;
                        break;

                    case "2":
                        PowerPlane_RadioButton2.IsChecked = true;
                        break;

                    case "3":
                        PowerPlane_RadioButton3.IsChecked = true;
                        break;

                    default:
                        PowerPlane_RadioButton1.IsChecked = false;
                        PowerPlane_RadioButton2.IsChecked = false;
                        PowerPlane_RadioButton3.IsChecked = false;
                        break;
                }
            }
            // One-shot 2-second debounce. Timer_Tick_SliderValueChange stops it on the first tick.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += Timer_Tick_SliderValueChange;
            // Set last, after _timer exists, because the slider ValueChanged handlers dereference
            // _timer once isInit is true.
            isInit = true;

            // The 8-inch model gets a fixed height of 1200.
            if (SharedData.API.Is8inchModel() == true)
            {
                this.Height = 1200;
            }

        }

        /// <summary>
        /// Runs for ManualSPL changes and once from the constructor. A missing or non-numeric value
        /// yields 0. Setting the slider raises uxSPL_ValueChanged, so an external change also goes
        /// through the ordering rule and restarts the debounce timer.
        /// </summary>
        private void WatcherWolf_EventArrived_SPL(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;

            int.TryParse(getReg("ManualSPL"), out ScearioIndex);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxSPL.Value = ScearioIndex;
            }));
        }

        private void WatcherWolf_EventArrived_SPPT(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;

            // getReg returns "" when the value cannot be read, so TryParse fails and ScearioIndex
            // keeps 0.
            int.TryParse(getReg("ManualSPPT"), out ScearioIndex);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxSPPT.Value = ScearioIndex;
            }));
        }

        private void WatcherWolf_EventArrived_FPPT(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;

            // Same pattern as the other two watchers: the parse happens on the watcher thread and
            // only the slider assignment is marshalled.
            int.TryParse(getReg("ManualFPPT"), out ScearioIndex);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxFPPT.Value = ScearioIndex;
            }));
        }

        /// <summary>
        /// Keeps the three limits in the order SPL ≤ SPPT ≤ FPPT by raising the other two when SPL
        /// rises above them. For example, with SPL 30, SPPT 25 and FPPT 28, moving SPL to 35 sets
        /// SPPT and FPPT to 35. Those assignments raise their own handlers, which find nothing left
        /// to change.
        /// </summary>
        private void uxSPL_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores value changes made while the control is loading or while isInit is cleared.
            if (!isInit) { return; }
            // 調整 uxSPPT 
            if (e.NewValue > uxSPPT.Value)
            {
                uxSPPT.Value = e.NewValue;
            }

            // 調整 uxFPPT 
            if (e.NewValue > uxFPPT.Value)
            {
                uxFPPT.Value = e.NewValue;
            }
            // Stopping first makes Start begin a fresh 2-second interval, so only the last change
            // in a burst of slider moves is written.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();

        }

        /// <summary>
        /// SPPT sits in the middle of the order, so it lowers SPL and raises FPPT. For example,
        /// with SPL 30, SPPT 40 and FPPT 45, moving SPPT to 25 sets SPL to 25 and leaves FPPT at
        /// 45.
        /// </summary>
        private void uxSPPT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isInit) { return; }
            // 調整 uxSPL 
            if (e.NewValue < uxSPL.Value)
            {
                uxSPL.Value = e.NewValue;
            }

            // 調整 uxFPPT 
            if (e.NewValue > uxFPPT.Value)
            {
                uxFPPT.Value = e.NewValue;
            }
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// FPPT is the top of the order, so lowering it pulls SPL and SPPT down to it. For example,
        /// SPL 30, SPPT 40 and FPPT dropped to 35 gives SPPT 35, with SPL staying at 30.
        /// </summary>
        private void uxFPPT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isInit) { return; }
            // 調整 uxSPL 
            if (e.NewValue < uxSPL.Value)
            {
                uxSPL.Value = e.NewValue;
            }

            // 調整 uxSPPT 
            if (e.NewValue < uxSPPT.Value)
            {
                uxSPPT.Value = e.NewValue;
            }
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// Fires once, 2 seconds after the last slider change. It writes all three limits and then
        /// sends "ManualCom" on a worker thread.
        /// </summary>
        private void Timer_Tick_SliderValueChange(object sender, EventArgs e)
        {
            // Stopped first so the tick acts only once per burst.
            _timer.Stop();
            // Values are written only in the manual scenario. In other modes the moved sliders are
            // not stored.
            if (!(bool)uxMenu_RB.IsChecked)
                return;

            // Connects to the pipe server before the three writes.
            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "ManualSPL", uxSPL.Value.ToString());
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "ManualSPPT", uxSPPT.Value.ToString());
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "ManualFPPT", uxFPPT.Value.ToString());


            Thread_Set = new System.Threading.Thread(SetStatus);
            // Joining with an empty option gives "ManualCom;", which SetStatus turns into
            // "Set;ManualCom;".
            Thread_Set.Start(String.Join(";", "ManualCom", ""));
        }

        /// <summary>
        /// Maps the stored Fan value onto the radios: 1 checks Auto, 3 checks Advance, and any
        /// other value leaves the radios as they are.
        /// </summary>
        private void WatcherWolf_EventArrived_Fan(object sender, EventArrivedEventArgs e)
        {
            int FanIndex = 0;
            int.TryParse(getReg("Fan"), out FanIndex);
            // Updated here, before the radio is checked on the UI thread, so the fan Checked
            // handler can see that the mode came from the registry and skip writing it back when
            // the values match.
            OldFanMode = (FanModeEnum)FanIndex;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (FanIndex)
                {
                    case 1:
                        FanAuto_RadioButton.IsChecked = true;
                        break;
                    case 3:
                        FanAdvance_RadioButton.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }));
        }
        /// <summary>
        /// Maps the stored Mode onto the scenario radios: 3 is Endurance, 4 is Manual and 5 is AI,
        /// matching what the three scenario handlers write. Other values leave the radios
        /// unchanged.
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;

            int.TryParse(getReg("Mode"), out ScearioIndex);
            // Recorded before the radio is checked, so the scenario handlers, which compare
            // against OldScenarioMode, can skip rewriting Mode.
            OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;


            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ScearioIndex)
                {
                    case 3:
                        uxEndurance_RB.IsChecked = true;
                        break;

                    case 4:
                        uxMenu_RB.IsChecked = true;
                        break;

                    case 5:
                        uxAI_RB.IsChecked = true;
                        break;

                    default:
                        break;
                }

            }));
        }

        private void WatcherWolf_PowerModeChange(object sender, EventArrivedEventArgs e)
        {
            string PowerModeIndex = getReg("PowerMode");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (PowerModeIndex)
                {
                    case "AC":
                        break;
                    case "DC":
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Unlike the watcher handlers, a slider is only assigned when its value parses. A missing
        /// value keeps the slider's XAML default rather than 0.
        /// </summary>
        private void loadTD_Value()
        {
            int Value = 0;
            if (int.TryParse(getReg("ManualSPL"), out Value))
                uxSPL.Value = Value;
            if (int.TryParse(getReg("ManualSPPT"), out Value))
                uxSPPT.Value = Value;
            if (int.TryParse(getReg("ManualFPPT"), out Value))
                uxFPPT.Value = Value;
        }
        /// <summary>
        /// While the fan table overlay is visible, uxMainGrid cannot take focus, so keyboard
        /// navigation stays inside the overlay.
        /// </summary>
        private void UC_PopupGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool focus = FanInfoGrid.IsVisible;
            uxMainGrid.Focusable = !focus;
        }

        /// <summary>
        /// Same rule for the warning overlay.
        /// </summary>
        private void UC_WarningGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool Focus = WarningGrid.IsVisible;
            uxMainGrid.Focusable = !Focus;
        }

        /// <summary>
        /// Each time the control is shown, it re-reads Mode, checks the matching scenario radio and
        /// gives it focus, so keyboard navigation starts from the active mode.
        /// </summary>
        private void UC_UserScenario_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as UserControl).IsVisible == true)
            {
                // Queued at Input priority, which is below layout and render, so the focus change
                // runs after the newly visible control has been laid out.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    int ScearioIndex = 0;

                    int.TryParse(getReg("Mode"), out ScearioIndex);
                    OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;


                    switch (ScearioIndex)
                    {
                        case 3:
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

                        default:
                            break;
                    }

                }), System.Windows.Threading.DispatcherPriority.Input);
            }
            return;
        }

        /// <summary>
        /// GotFocus bubbles from child controls, so the key hint panel shows whenever anything
        /// inside the control has focus. The Escape handling relies on this panel's visibility to
        /// know that focus is inside.
        /// </summary>
        private void UC_UserScenario_GotFocus(object sender, RoutedEventArgs e)
        {
            uxKeySP.Visibility = Visibility.Visible;
        }

        private void UC_UserScenario_LostFocus(object sender, RoutedEventArgs e)
        {
            uxKeySP.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Handles PageUp and Escape for the whole control. It is also called with both arguments
        /// null from StackPanel_MouseLeftButtonDown, and then acts as Escape. In that case the
        /// first test stops at sender != null and the second at sender is null, so e is never read.
        /// </summary>
        private void UC_UserScenario_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsVisible == false) return;
            // Key.Prior is PageUp. It applies the fan table when the apply panel is showing.
            if ((sender != null) && (e.Key == Key.Prior) && (uxApplySP.Visibility == Visibility.Visible))
            {
                UxApplySP_MouseLeftButtonDown(null, null);
            }

            if ((sender is null) || (e.Key == Key.Escape))
            {
                if (uxKeySP.Visibility != Visibility.Visible) { return; }

                // While a fan slider has focus, Escape returns to that slider's group toggle and
                // unchecks it: sliders 1 to 6 go to Fan1 and 7 to 12 go to Fan2. The power-limit
                // sliders match no case, so focus stays where it is and the key is not passed on.
                if (((bool)uxApplySP.Tag) == true)
                {
                    if (SliderFocus != null)
                    {
                        switch ((SliderFocus as System.Windows.Controls.Slider).Name)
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


                // In manual mode, Escape climbs one level per press: a focused option goes back to
                // its group header, and the open fan overlay closes. Only when none of these apply
                // does it ask the main UI to return.
                if ((bool)uxMenu_RB.IsChecked)
                {
                    if (SPLRadioButton.IsFocused || SPPTRadioButton.IsFocused || FPPTRadioButton.IsFocused)
                    {
                        TDPRadioButton.Focus();
                        return;
                    }
                    if (FanAuto_RadioButton.IsFocused || FanAdvance_RadioButton.IsFocused || FanAdvance_Button.IsFocused)
                    {
                        FanRadioButton.Focus();
                        return;
                    }
                    if (FanInfoGrid.Visibility == Visibility.Visible)
                    {
                        FanInfoGrid.Visibility = System.Windows.Visibility.Hidden;
                        FanAdvance_RadioButton.Focus();
                        return;
                    }
                    if (PowerPlane_RadioButton1.IsFocused || PowerPlane_RadioButton2.IsFocused || PowerPlane_RadioButton3.IsFocused)
                    {
                        PowerPlanRadioButton.Focus();
                        return;
                    }
                    try
                    {
                        // Sending "ReturnToMainUI" hands control back to the main UI. A failure to
                        // send is swallowed, and the key then does nothing.
                        SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    }
                    catch
                    {
                        return;
                    }

                }
                else
                {
                    try
                    {
                        SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    }
                    catch
                    {
                        return;
                    }
                }

            }
            return;
        }

        /// <summary>
        /// Switches to the AI scenario by writing Mode "5", but only when it is not already
        /// recorded as the current mode. OldScenarioMode is set before the write, so if the write
        /// throws, the exception is swallowed and the mode still reads as AI.
        /// </summary>
        private void UxAI_RB_Click(object sender, RoutedEventArgs e)
        {
            if (isRadioBottonInit == false) { return; }

            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.AI_Engine)
                {
                    OldScenarioMode = UserScenarioModeEnum.AI_Engine;
                    // The fan apply panel belongs to the manual fan table, so it is hidden when
                    // leaving for another mode.
                    uxApplySP.Visibility = Visibility.Hidden;
                    NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "Mode", "5");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Switches to the manual scenario by writing Mode "4". Unless isShowWarning is "1", it
        /// shows the warning overlay, and it then re-sends the checked power plan. For example,
        /// with the second plan checked it starts SetStatus with "PowerPlaneChange;2", which is
        /// sent as "Set;PowerPlaneChange;2". When no plan radio is checked, nothing is sent.
        /// </summary>
        private void UxMenu_RB_Checked(object sender, RoutedEventArgs e)
        {
            if (isRadioBottonInit == false) { return; }

            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Manual)
                {
                    OldScenarioMode = UserScenarioModeEnum.Manual;
                    uxApplySP.Visibility = Visibility.Hidden;

                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "Mode", "4");

                    // getReg returns "" for a missing value, so the warning shows until
                    // uxBtn_OK_Click stores "1".
                    if (getReg("isShowWarning") != "1")
                    {
                        WarningGrid.Visibility = Visibility.Visible;
                        uxCheckBox_Warning.Focus();
                    }

                    string selectedPowerPlan = null;
                    if (PowerPlane_RadioButton1.IsChecked == true)
                    {
                        selectedPowerPlan = "1";

                    }
                    else if (PowerPlane_RadioButton2.IsChecked == true)
                    {
                        selectedPowerPlan = "2";
                    }
                    else if (PowerPlane_RadioButton3.IsChecked == true)
                    {
                        selectedPowerPlan = "3";
                    }
                    if (selectedPowerPlan != null)
                    {
                        Thread_Set = new System.Threading.Thread(SetStatus);
                        Thread_Set.Start(string.Join(";", "PowerPlaneChange", selectedPowerPlan));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches to the Endurance scenario by writing Mode "3". It uses the same change check
        /// and exception handling as the AI handler.
        /// </summary>
        private void uxEndurance_RB_Click(object sender, RoutedEventArgs e)
        {

            if (isRadioBottonInit == false) { return; }
            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Balanced)
                {
                    OldScenarioMode = UserScenarioModeEnum.Balanced;
                    uxApplySP.Visibility = Visibility.Hidden;

                    NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "Mode", "3");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hand-wired navigation for every radio. PageDown and PageUp are swallowed, and Return
        /// checks the radio and, in manual mode, moves into its group. Left and Right move along
        /// rows, Up climbs toward the headers and Down descends. Where MoveToFocUIElement succeeds
        /// it marks the key handled, so WPF's own arrow navigation does not move focus a second
        /// time.
        /// </summary>
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsVisible == false) return;

            RadioButton radioButton = (RadioButton)sender;
            if (e.Key == Key.Next || e.Key == Key.Prior)
                e.Handled = true;

            // Return both checks the radio and, in manual mode, moves focus to the first control
            // of the section that radio heads.
            if (e.Key == Key.Return)
            {
                radioButton.IsChecked = true;
                if ((bool)uxMenu_RB.IsChecked)
                {
                    switch (radioButton.Name)
                    {
                        case "TDPRadioButton":
                            SPLRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "SPLRadioButton":
                            uxSPL.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "SPPTRadioButton":
                            uxSPPT.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "FPPTRadioButton":
                            uxFPPT.Focus();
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
                        case "PowerPlanRadioButton":
                            PowerPlane_RadioButton1.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }

                }
                return;
            }

            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // The scenario radios move by their index among uxScenarioSP's children without
                // wrapping: Left on index 0 or Right on the last child does nothing. If the radio
                // is not a direct child, IndexOf gives -1, Left does nothing and Right picks child
                // 0.
                if (radioButton.Name == "uxAI_RB" || radioButton.Name == "uxEndurance_RB" || radioButton.Name == "uxMenu_RB")
                {
                    RadioButton rb = sender as RadioButton;

                    int currentIndex = uxScenarioSP.Children.IndexOf(rb);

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
                {
                    // The other rows only respond in manual mode. Each row wraps around, for
                    // example Left on SPL goes to FPPT and Right on FPPT goes back to SPL.
                    if ((bool)uxMenu_RB.IsChecked)
                    {
                        switch (radioButton.Name)
                        {
                            case "PowerPlanRadioButton":
                                FanRadioButton.Focus();
                                MoveToFocUIElement(e);
                                break;
                            case "FanRadioButton":
                                PowerPlanRadioButton.Focus();
                                MoveToFocUIElement(e);
                                break;
                            case "uxAdvanced_Fan1":
                                uxAdvanced_Fan2.Focus();
                                MoveToFocUIElement(e);
                                // Moving between the two fan group toggles leaves the newly
                                // focused one unchecked.
                                uxAdvanced_Fan2.IsChecked = false;
                                break;
                            case "uxAdvanced_Fan2":
                                uxAdvanced_Fan1.Focus();
                                MoveToFocUIElement(e);
                                uxAdvanced_Fan1.IsChecked = false;
                                break;
                            case "SPLRadioButton":
                                if (e.Key == Key.Left)
                                {
                                    FPPTRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                else if (e.Key == Key.Right)
                                {
                                    SPPTRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                break;
                            case "SPPTRadioButton":
                                if (e.Key == Key.Left)
                                {
                                    SPLRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                else if (e.Key == Key.Right)
                                {
                                    FPPTRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                break;
                            case "FPPTRadioButton":
                                if (e.Key == Key.Left)
                                {
                                    SPPTRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                else if (e.Key == Key.Right)
                                {
                                    SPLRadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                break;
                            case "FanAuto_RadioButton":
                                if (e.Key == Key.Left)
                                {
                                    FanAdvance_Button.Focus();
                                    MoveToFocUIElement(e);
                                }
                                else
                                {
                                    FanAdvance_RadioButton.Focus();
                                    MoveToFocUIElement(e);
                                }
                                break;
                            case "FanAdvance_RadioButton":
                                if (e.Key == Key.Right)
                                {
                                    // When the Advance button is disabled, Right wraps straight
                                    // back to the Auto radio instead of landing on the button.
                                    if (FanAdvance_Button.IsEnabled == false)
                                    {
                                        FanAuto_RadioButton.Focus();
                                        MoveToFocUIElement(e);
                                        break;
                                    }

                                    FanAdvance_Button.Focus();

                                    MoveToFocUIElement(e);
                                    break;
                                }

                                FanAuto_RadioButton.Focus();

                                MoveToFocUIElement(e);
                                break;

                            // The three power plan radios form a wrapping row: Right from 3 goes
                            // to 1, and Left from 1 goes to 3.
                            case "PowerPlane_RadioButton1":
                                if (e.Key == Key.Right)
                                {
                                    PowerPlane_RadioButton2.Focus();
                                }
                                else
                                {
                                    PowerPlane_RadioButton3.Focus();
                                }
                                MoveToFocUIElement(e);
                                break;
                            case "PowerPlane_RadioButton2":
                                if (e.Key == Key.Right)
                                {
                                    PowerPlane_RadioButton3.Focus();
                                }
                                else
                                {
                                    PowerPlane_RadioButton1.Focus();
                                }
                                MoveToFocUIElement(e);
                                break;
                            case "PowerPlane_RadioButton3":
                                if (e.Key == Key.Right)
                                {
                                    PowerPlane_RadioButton1.Focus();
                                }
                                else
                                {
                                    PowerPlane_RadioButton2.Focus();
                                }
                                MoveToFocUIElement(e);
                                break;
                        }
                    }
                }
                return;
            }

            // Up from a scenario radio goes to the overboost checkbox only when OverBoostSup is
            // set. In manual mode, options climb to their group header and headers climb to TDP.
            // Up on TDP returns to the Manual radio.
            if (e.Key == Key.Up)
            {
                if (radioButton.Name == "uxAI_RB" || radioButton.Name == "uxEndurance_RB" || radioButton.Name == "uxMenu_RB")
                {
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
                else if ((bool)uxMenu_RB.IsChecked)
                {
                    switch (radioButton.Name)
                    {
                        case "SPLRadioButton":
                        case "FanRadioButton":
                        case "SPPTRadioButton":
                        case "FPPTRadioButton":
                        case "PowerPlanRadioButton":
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
                        case "TDPRadioButton":
                            uxInfioSV.ScrollToVerticalOffset(0);
                            uxMenu_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlane_RadioButton1":
                        case "PowerPlane_RadioButton2":
                        case "PowerPlane_RadioButton3":
                            PowerPlanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
                // Every Up on a radio scrolls the info panel to the top, whichever branch ran.
                uxInfioSV.ScrollToVerticalOffset(0);

                return;
            }
            // Down in AI mode always goes to the advanced settings button. In manual mode, the
            // scenario radios go to TDP, TDP goes to the power plan header, the fan group toggles
            // go to the default button and the fan mode radios move to their first focusable
            // element.
            if (e.Key == Key.Down)
            {
                if ((bool)uxAI_RB.IsChecked)
                {
                    uxAdvSetBtn.Focus();
                    MoveToFocUIElement(e);
                    return;
                }

                if ((bool)uxMenu_RB.IsChecked)
                {
                    if (radioButton.Name == "uxAI_RB" || radioButton.Name == "uxEndurance_RB" || radioButton.Name == "uxMenu_RB")
                    {
                        if ((bool)uxMenu_RB.IsChecked)
                        {
                            TDPRadioButton.Focus();
                        }
                        MoveToFocUIElement(e);
                        return;
                    }

                    // Contains is used for this name test, so any radio whose name includes the
                    // text matches.
                    if (radioButton.Name.Contains("TDPRadioButton"))
                    {
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        return;
                    }

                    if (radioButton.Name.Contains("uxAdvanced_Fan"))
                    {
                        uxDefaultBtn.Focus();
                        MoveToFocUIElement(e);
                        return;
                    }

                    if (radioButton.Name == "FanAuto_RadioButton" || radioButton.Name == "FanAdvance_RadioButton")
                    {
                        MoveToFocUIElement(e);
                        return;
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape on a fan group toggle closes the fan overlay and returns to the Advance
                // radio. Escape on the TDP or Fan headers scrolls up and returns to the Manual
                // radio.
                switch (radioButton.Name)
                {
                    case "uxAdvanced_Fan1":
                    case "uxAdvanced_Fan2":
                        FanInfoGrid.Visibility = System.Windows.Visibility.Hidden;
                        FanAdvance_RadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "FanRadioButton":
                    case "TDPRadioButton":
                        uxInfioSV.ScrollToVerticalOffset(0);
                        uxMenu_RB.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "PowerPlane_RadioButton1":
                    case "PowerPlane_RadioButton2":
                    case "PowerPlane_RadioButton3":
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                }
            }
        }

        /// <summary>
        /// Callers first call Focus on their target, so Keyboard.FocusedElement is the new control
        /// and the First traversal starts from it. The key is marked handled only when the
        /// traversal reports success, otherwise WPF's default handling still runs.
        /// </summary>
        void MoveToFocUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.First);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern as MoveToFocUIElement, but traverses to the next element in tab order.
        /// </summary>
        void MoveToNextUIElement(KeyEventArgs e)
        {

            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

            // Gets the element with keyboard focus.
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                    e.Handled = true;
            }
        }
        /// <summary>
        /// Same pattern, traversing to the element on the left.
        /// </summary>
        void MoveToBreakUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Left);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the Enter hint and stores the focused control in uxEnterSP.Tag, which
        /// StackPanel_MouseLeftButtonDown_1 reads when the hint is clicked. A CheckBox shows the
        /// select text and any other control shows the enter text.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = sender;
            if (sender is CheckBox)
            {
                uxSelectTB.Visibility = Visibility.Visible;
                uxEnterTB.Visibility = Visibility.Hidden;
            }
            else
            {
                uxSelectTB.Visibility = Visibility.Hidden;
                uxEnterTB.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Clearing Tag means a click on the hint with nothing focused does nothing.
        /// </summary>
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Hidden;
            uxEnterSP.Tag = null;

        }

        /// <summary>
        /// The fan table is applied only in manual mode. Passing a null sender tells
        /// UxApplyBtn_Click to leave the fan overlay open.
        /// </summary>
        private void UxApplySP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((bool)uxMenu_RB.IsChecked)
                UxApplyBtn_Click(null, null);
        }

        /// <summary>
        /// A click on the back hint behaves like Escape by calling the key handler with null
        /// arguments.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UC_UserScenario_PreviewKeyDown(null, null);
        }

        /// <summary>
        /// A click on the Enter hint replays Enter for the control stored in uxEnterSP.Tag. A radio
        /// is checked and focused and, in manual mode, Fan and the two fan group toggles move into
        /// their sections. A CheckBox toggles uxOverBoostCB. A Button has its click handler called
        /// by name.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is RadioButton)
                {
                    var rb = uxEnterSP.Tag as RadioButton;
                    rb.IsChecked = true;
                    rb.Focus();

                    if ((bool)uxMenu_RB.IsChecked)
                    {
                        switch (rb.Name)
                        {
                            case "FanRadioButton":
                                FanAuto_RadioButton.Focus();
                                break;
                            case "uxAdvanced_Fan1":
                                uxSlider1.Focus();
                                break;
                            case "uxAdvanced_Fan2":
                                uxSlider7.Focus();
                                break;
                        }
                    }
                }
                else
                {
                    if (uxEnterSP.Tag is CheckBox)
                    {
                        // Toggling the checkbox raises its Checked or Unchecked handler, which
                        // opens the overboost confirmation dialog.
                        uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                        return;
                    }
                    else
                    {
                        var rb = uxEnterSP.Tag as Button;
                        rb.Focus();
                        switch (rb.Name)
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

        /// <summary>
        /// Asks the main UI to open the AI engine component by sending
        /// "ForwardToComponent;AiEngine". A send failure is swallowed.
        /// </summary>
        private void UxAdvSetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SharedData.API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ForwardToComponent;AiEngine"));
            }
            catch
            { }
        }

        /// <summary>
        /// Arrow navigation between buttons. Default, Apply and Cancel form a wrapping row, for
        /// example Right on Cancel goes to Default. Right on the Advance button wraps to the Auto
        /// radio. uxBtn_OK swallows arrows so focus stays in the warning overlay, except Left,
        /// which goes to its checkbox.
        /// </summary>
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            Button button = sender as Button;

            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                switch (button.Name)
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

                    case "FanAdvance_Button":
                        if (e.Key == Key.Right)
                        {
                            FanAuto_RadioButton.Focus();
                            MoveToFocUIElement(e);
                        }
                        break;

                    case "uxBtn_OK":
                        if (e.Key == Key.Left)
                        {
                            uxCheckBox_Warning.Focus();
                            MoveToFocUIElement(e);
                        }
                        else
                        {
                            e.Handled = true;
                        }
                        break;
                }

                return;
            }

            // Up from Default or Apply returns to the Fan2 toggle, leaving it unchecked, and Up
            // from the AI settings button returns to the AI radio.
            if (e.Key == Key.Up)
            {
                switch (button.Name)
                {
                    case "uxDefaultBtn":
                        uxAdvanced_Fan2.Focus();
                        MoveToFocUIElement(e);
                        uxAdvanced_Fan2.IsChecked = false;
                        break;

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

                    case "uxBtn_OK":
                        e.Handled = true;
                        break;
                }
                return;
            }
            // The Down branch does not return, so execution continues to the Escape test below,
            // which a Down key never matches.
            if (e.Key == Key.Down)
            {
                switch (button.Name)
                {
                    case "FanAdvance_Button":
                        MoveToFocUIElement(e);
                        break;
                    case "uxBtn_OK":
                        e.Handled = true;
                        break;
                }
            }

            // Escape on any button this handler serves closes the fan overlay and returns focus to
            // the Advance radio.
            if (e.Key == Key.Escape)
            {
                FanInfoGrid.Visibility = System.Windows.Visibility.Hidden;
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
        /// Runs on a worker thread. It expects "Type;Option" and sends "Set;Type;Option" through
        /// the component loader. For example, "OverBoostOn;" splits into "OverBoostOn" and "", and
        /// the message sent is "Set;OverBoostOn;". Every caller joins two parts, so at least one
        /// ';' is always present and str[1] exists. Any pieces after a second ';' are dropped.
        /// </summary>
        private void SetStatus(object obj)
        {
            string[] str = (obj as string).Split(';');

            string Type = str[0];
            string Option = str[1];

            byte[] data = Encoding.UTF8.GetBytes(String.Join(";", "Set", Type, Option));
            DataCenter.componentLoader.SendData(data);
        }

        /// <summary>
        /// Marks that a slider has focus and remembers which one, for the Escape handling in
        /// UC_UserScenario_PreviewKeyDown.
        /// </summary>
        private void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = true;
            SliderFocus = sender;
        }

        /// <summary>
        /// Only the flag is reset. SliderFocus keeps the last slider.
        /// </summary>
        private void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = false;
        }

        /// <summary>
        /// Remaps arrow keys per slider group. Fan sliders change value with Up and Down and move
        /// between sliders with Left and Right. Power-limit sliders change value with Left and
        /// Right, and Up leaves to the TDP header. Arrows that do nothing for a group are still
        /// marked handled and swallowed. For example, with Value 98, SmallChange 5 and Maximum 100,
        /// Up gives 103, which the slider clamps to 100.
        /// </summary>
        private void Slider_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsVisible) return;
            if (!(sender is Slider sl_Obj)) return;

            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        if (sl_Obj.Value < sl_Obj.Maximum)
                            sl_Obj.Value += sl_Obj.SmallChange;
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else
                    {
                        return;
                    }
                    break;

                case Key.Down:
                    e.Handled = true;
                    if ((IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name)) &&
                         sl_Obj.Value > sl_Obj.Minimum)
                        sl_Obj.Value -= sl_Obj.SmallChange;
                    else
                        return;
                    break;
                case Key.Left:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        MoveFocusToAdjacentSlider(sl_Obj, "Left");
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        if (sl_Obj.Value > sl_Obj.Minimum)
                            sl_Obj.Value -= sl_Obj.SmallChange;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case Key.Right:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        MoveFocusToAdjacentSlider(sl_Obj, "Right");
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        if (sl_Obj.Value < sl_Obj.Maximum)
                            sl_Obj.Value += sl_Obj.SmallChange;
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Return and PageUp apply the fan table only while the Advance fan radio is
                // checked, and only in manual mode, through UxApplySP_MouseLeftButtonDown.
                case Key.Return:
                case Key.Prior:
                    e.Handled = true;
                    if ((bool)FanAdvance_RadioButton.IsChecked)
                        UxApplySP_MouseLeftButtonDown(null, null);
                    break;
                // For a power-limit slider, TDP gets focus both here and in HandleEscapeKey. For a
                // fan slider, HandleEscapeKey picks the group toggle.
                case Key.Escape:
                    if (IsTDPSlider(sl_Obj.Name))
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    e.Handled = true;
                    HandleEscapeKey(sl_Obj);
                    MoveToFocUIElement(e);
                    break;
                // These keys, and any key not listed, return without setting Handled, so the
                // slider's own key handling still applies.
                case Key.Next:
                case Key.End:
                case Key.Home:
                default: return;
            }
        }
        /// <summary>
        /// Treats the twelve fan sliders as two wrapping rows of six: indices 0 to 5 for Fan1 and 6
        /// to 11 for Fan2. For example, Left on index 0 (uxSlider1) goes to index 5 (uxSlider6),
        /// Right on index 11 goes to index 6, and Right on index 3 goes to index 4. Names outside
        /// the list do nothing.
        /// </summary>
        private void MoveFocusToAdjacentSlider(Slider currentSlider, string direction)
        {
            List<string> sliderNames = new List<string>
            {
                "uxSlider1", "uxSlider2", "uxSlider3",
                "uxSlider4", "uxSlider5", "uxSlider6",
                "uxSlider7", "uxSlider8", "uxSlider9",
                "uxSlider10", "uxSlider11", "uxSlider12"
            };

            int currentIndex = sliderNames.IndexOf(currentSlider.Name);
            if (currentIndex == -1) return;

            int adjacentIndex = -1;
            if (direction == "Left")
            {
                if (currentIndex == 0 || currentIndex == 6)
                {
                    adjacentIndex = currentIndex + 5;
                }
                else
                {
                    adjacentIndex = currentIndex - 1;
                }
            }
            else if (direction == "Right")
            {
                if (currentIndex == 5 || currentIndex == 11)
                {
                    adjacentIndex = currentIndex - 5;
                }
                else
                {
                    adjacentIndex = currentIndex + 1;
                }
            }

            if (adjacentIndex != -1)
            {
                // FindName looks up the slider by its XAML name. A null result does nothing.
                var adjacentSlider = this.FindName(sliderNames[adjacentIndex]) as Slider;
                adjacentSlider?.Focus();
            }
        }


        /// <summary>
        /// Escape target for a slider: TDP sliders return to the TDP header. Fan sliders return to
        /// their group toggle and uncheck it, but only while the Advance fan mode is checked.
        /// </summary>
        private void HandleEscapeKey(Slider sl_Obj)
        {
            if (IsTDPSlider(sl_Obj.Name))
            {
                TDPRadioButton.Focus();
            }
            else if (FanAdvance_RadioButton.IsChecked == true)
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

        /// <summary>
        /// Group membership is decided by control name alone. The two fan lists must match the row
        /// split used in MoveFocusToAdjacentSlider.
        /// </summary>
        private bool IsFan1Slider(string sliderName)
        {
            return new List<string> { "uxSlider1", "uxSlider2", "uxSlider3", "uxSlider4", "uxSlider5", "uxSlider6" }.Contains(sliderName);
        }

        private bool IsFan2Slider(string sliderName)
        {
            return new List<string> { "uxSlider7", "uxSlider8", "uxSlider9", "uxSlider10", "uxSlider11", "uxSlider12" }.Contains(sliderName);
        }

        private bool IsTDPSlider(string sliderName)
        {
            return new List<string> { "uxSPL", "uxSPPT", "uxFPPT" }.Contains(sliderName);
        }

        private void UxSlider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// Writes Fan "1" and notifies with "ExtremeFanCom". There is no isInit guard, so a check
        /// made by the Fan watcher also arrives here. The OldFanMode comparison keeps an unchanged
        /// mode from being written again.
        /// </summary>
        private void FanAuto_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OldFanMode != FanModeEnum.Auto)
            {
                OldFanMode = FanModeEnum.Auto;
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "Fan", "1");
                Thread_Set = new System.Threading.Thread(SetStatus);
                Thread_Set.Start(String.Join(";", "ExtremeFanCom", ""));
            }
        }

        /// <summary>
        /// Same as the Auto handler, but writes Fan "3".
        /// </summary>
        private void FanAdvance_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OldFanMode != FanModeEnum.Advanced)
            {
                OldFanMode = FanModeEnum.Advanced;
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "Fan", "3");
                Thread_Set = new System.Threading.Thread(SetStatus);
                Thread_Set.Start(String.Join(";", "ExtremeFanCom", ""));
            }
        }

        /// <summary>
        /// Opens the fan table overlay. Focus on the Fan1 toggle is requested both before and after
        /// the overlay is made visible, and the first request runs while the overlay is still
        /// hidden.
        /// </summary>
        private void FanAdvance_Button_Click(object sender, RoutedEventArgs e)
        {
            uxAdvanced_Fan1.Focus();
            FanInfoGrid.Visibility = Visibility.Visible;
            uxAdvanced_Fan1.Focus();
        }

        private void UxAC_PL1_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch handled stops it from reaching parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Restores the fan table defaults: it shows the Default_Fan values on the sliders and
        /// copies them into High_Fan, the value UserFan loads.
        /// </summary>
        private void defalutFan()
        {
            string FanValue = getReg("Default_Fan");
            setUI_Fan(FanValue);

            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "High_Fan", FanValue);
        }
        /// <summary>
        /// Reads a value through the DataCenter.RegStging_Get key. A missing value gives the ""
        /// default. A missing key makes GetValue return null, and the NullReferenceException from
        /// ToString is caught, so the result is also "". Callers that TryParse the result therefore
        /// get 0.
        /// </summary>
        private static string getReg(string Key)
        {
            string SK = "";

            try
            {
                SK = Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch { }

            return SK;
        }

        /// <summary>
        /// Loads the user's saved fan table from High_Fan onto the twelve sliders.
        /// </summary>
        public void UserFan()
        {
            string FanValue = getReg("High_Fan");
            setUI_Fan(FanValue);

        }

        /// <summary>
        /// Expects the twelve slider values in order, separated by ';', as UxApplyBtn_Click writes
        /// them. A string ending in ';' splits into 13 parts and the empty last part is ignored.
        /// Eight or fewer parts, including "", leave the sliders unchanged.
        /// </summary>
        private void setUI_Fan(string FanValue)
        {
            string[] Value = FanValue.Split(';');
            if (Value.Count() > 8)
            {
                uxSlider1.Value = int.Parse(Value[0]);
                uxSlider2.Value = int.Parse(Value[1]);
                uxSlider3.Value = int.Parse(Value[2]);
                uxSlider4.Value = int.Parse(Value[3]);
                uxSlider5.Value = int.Parse(Value[4]);
                uxSlider6.Value = int.Parse(Value[5]);
                uxSlider7.Value = int.Parse(Value[6]);
                uxSlider8.Value = int.Parse(Value[7]);
                uxSlider9.Value = int.Parse(Value[8]);
                uxSlider10.Value = int.Parse(Value[9]);
                uxSlider11.Value = int.Parse(Value[10]);
                uxSlider12.Value = int.Parse(Value[11]);
            }
        }

        /// <summary>
        /// Resets the fan table to the defaults, notifies with "ExtremeAdvancedCom" and hides the
        /// apply panel.
        /// </summary>
        private void UxDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            defalutFan();
            Thread_Set = new System.Threading.Thread(SetStatus);
            Thread_Set.Start(String.Join(";", "ExtremeAdvancedCom", ""));
            uxApplySP.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Saves the fan table as "v1;...;v12;" with a trailing ';' and notifies with
        /// "ExtremeAdvancedCom". Only a real button click, which has a non-null sender, closes the
        /// overlay. The keyboard and hint paths pass null and leave it open.
        /// </summary>
        private void UxApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            string Value = uxSlider1.Value.ToString() + ";";
            Value += uxSlider2.Value.ToString() + ";";
            Value += uxSlider3.Value.ToString() + ";";
            Value += uxSlider4.Value.ToString() + ";";
            Value += uxSlider5.Value.ToString() + ";";
            Value += uxSlider6.Value.ToString() + ";";
            Value += uxSlider7.Value.ToString() + ";";
            Value += uxSlider8.Value.ToString() + ";";
            Value += uxSlider9.Value.ToString() + ";";
            Value += uxSlider10.Value.ToString() + ";";
            Value += uxSlider11.Value.ToString() + ";";
            Value += uxSlider12.Value.ToString() + ";";

            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "High_Fan", Value);

            Thread_Set = new System.Threading.Thread(SetStatus);
            Thread_Set.Start(String.Join(";", "ExtremeAdvancedCom", ""));
            if (sender != null)
            {

                FanInfoGrid.Visibility = System.Windows.Visibility.Hidden;
                FanAdvance_RadioButton.Focus();
            }
            uxApplySP.Visibility = Visibility.Hidden;
        }

        private void UxEndurance_RB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the overlay without writing anything. The sliders keep their edited positions and
        /// are not reloaded from High_Fan.
        /// </summary>
        private void UxCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            FanInfoGrid.Visibility = System.Windows.Visibility.Hidden;
            FanAdvance_RadioButton.Focus();
        }

        /// <summary>
        /// Turning overboost on needs confirmation in MessWin. On OK, "OverBoostOn" is sent. On
        /// cancel, the checkbox is flipped back while isInit is false, so the Unchecked handler
        /// raised by that flip returns without opening a second dialog. The UI thread then waits
        /// about 100 ms before isInit is restored, and the power-limit and power plan handlers are
        /// also muted during that time.
        /// </summary>
        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit) return;


            mw = new MessWin();
            mw.setFocus();
            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();

            if (mw.IsUser_OK)
            {
                Thread_Set = new System.Threading.Thread(SetStatus);
                Thread_Set.Start(String.Join(";", "OverBoostOn", ""));
            }
            else
            {
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                System.Threading.SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Mirror of UxAiCB_Checked: confirms, then sends "OverBoostOff", or restores the checked
        /// state under the same isInit guard.
        /// </summary>
        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit) return;


            mw = new MessWin();
            mw.setFocus();
            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();

            if (mw.IsUser_OK)
            {
                Thread_Set = new System.Threading.Thread(SetStatus);
                Thread_Set.Start(String.Join(";", "OverBoostOff", ""));
            }
            else
            {
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                System.Threading.SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Return toggles the checkbox, which opens the confirmation dialog. Up leaves uxScenarioSP
        /// upward and Down moves to the AI radio.
        /// </summary>
        private void UxOverBoostCB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ck_Obj = (CheckBox)sender;

            if (e.Key == Key.Return)
                ck_Obj.IsChecked = !ck_Obj.IsChecked;
            if (e.Key == Key.Up)
            {
                uxScenarioSP.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                return;
            }
            if (e.Key == Key.Down)
            {
                uxAI_RB.Focus();

                MoveToFocUIElement(e);
            }
        }

        /// <summary>
        /// Every key is marked handled, so focus cannot leave the warning overlay by the keyboard.
        /// Return toggles the checkbox and Right moves to OK.
        /// </summary>
        private void UxCheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ck_Obj = (CheckBox)sender;

            if (e.Key == Key.Return)
                ck_Obj.IsChecked = !ck_Obj.IsChecked;

            if (e.Key == Key.Right)
            {
                uxBtn_OK.Focus();

                MoveToFocUIElement(e);
            }
            e.Handled = true;
        }

        private void uxAI_RB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void uxMenu_RB_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void uxCheckBox_Warning_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stores isShowWarning "1" only when the "don't show again" checkbox is ticked. After
        /// that, UxMenu_RB_Checked no longer shows the warning. Focus then moves to the TDP header.
        /// </summary>
        private void uxBtn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (uxCheckBox_Warning.IsChecked == true)
            {
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, regeditPath, "isShowWarning", "1");
            }
            WarningGrid.Visibility = Visibility.Hidden;
            TDPRadioButton.Focus();
        }

        /// <summary>
        /// Each power plan radio carries its plan number in Tag, and that number is sent as
        /// "PowerPlaneChange;&lt;Tag&gt;". Nothing is written to the registry here. The handler
        /// does nothing while isInit is false, so the constructor's initial selection is not sent.
        /// </summary>
        private void PowerPlane_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit) return;

            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Tag != null)
            {
                string selectedMode = radioButton.Tag.ToString();
                Thread_Set = new System.Threading.Thread(SetStatus);
                Thread_Set.Start(string.Join(";", "PowerPlaneChange", selectedMode));
            }
        }
    }
}
