/*
 * Hosts a settings panel for choosing a scenario mode, a fan mode, a twelve-slider fan curve, four
 * manual power-limit sliders, a power-plan choice and an OverBoost toggle. User choices are
 * written to HKLM through NativeNamedPipeClient, and then a "Set;Component;Status" message goes
 * out through DataCenter.componentLoader on a new background thread. Two WMI registry watchers
 * feed outside changes to the Mode and Fan values back into the radio buttons through the
 * Dispatcher. OldScenarioMode and OldFanMode are shared by the watchers and the click or check
 * handlers so that reflecting a value does not write it back. Keyboard and on-screen hint panels
 * (uxKeySP, uxEnterSP, uxApplySP) drive hand-written focus routing between the mode buttons,
 * slider groups and buttons.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Management;
using UC_Dynamic;
using Microsoft.Win32;
using NamedPipeClientLib;
using System.Windows.Media.Animation;
using SharedData.Model;

namespace UC_UserScenario
{
    /// <summary>
    /// Interaction logic for UC_UserScenario.xaml
    /// </summary>
    public partial class UC_UserScenario : UserControl
    {
        /// <summary>
        /// Holds only the most recently started SetStatus thread; every send creates a new thread
        /// and overwrites this reference.
        /// </summary>
        internal Thread Thread_Set;
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE used for every pipe write and for the PowerPlaneMode
        /// read; the WMI queries name the same key, with backslashes doubled as WQL string literals
        /// require.
        /// </summary>
        private const String regeditPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        /// <summary>
        /// Chooses where Up goes from the scenario radio buttons: to uxOverBoostCB when true,
        /// otherwise up out of uxScenarioSP.
        /// </summary>
        private Boolean OverBoostSup = false;
        /// <summary>
        /// Stays false for the whole constructor, so the slider handlers skip the debounce timer
        /// and the power-plan and OverBoost handlers return early; the OverBoost handlers also
        /// clear it briefly to revert the checkbox without re-entering themselves.
        /// </summary>
        private Boolean isInit = false;//是否初始化
        /// <summary>
        /// Static, so it is shared by every instance and stays true once any constructor has set
        /// it; the mode and fan handlers return while it is false.
        /// </summary>
        static Boolean isRadioBottonInit = false;//是否初始化
        /// <summary>
        /// Last known scenario mode; each mode handler writes the registry only when its mode
        /// differs from this, and the Mode watcher sets it before checking a button, so a reflected
        /// value is not written back.
        /// </summary>
        public UserScenarioModeEnum OldScenarioMode = UserScenarioModeEnum.Non;//過往模式

        /// <summary>
        /// Last known fan mode, used the same way as OldScenarioMode by the Fan watcher and the fan
        /// handlers.
        /// </summary>
        public FanModeEnum OldFanMode = FanModeEnum.Non;//過往風扇模式

        /// <summary>
        /// Confirmation dialog shown modally by the OverBoost checkbox handlers; a new one is
        /// created for each toggle.
        /// </summary>
        private MessWin mw;
        /// <summary>
        /// Debounce timer for the four power-limit sliders; created at the end of the constructor,
        /// so the slider handlers must not touch it before isInit is true.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Returns a bool so it can be chained with || in Window_PreviewKeyUp; false means the
        /// element was null, which there means the cast to that type failed.
        /// </summary>
        private bool MoveFocus_Next(UIElement uiElement)
        {
            if (uiElement != null)
            {
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like MoveFocus_Next but moves focus to the left; returns false only for a null element.
        /// </summary>
        private bool MoveFocus_Break(UIElement uiElement)
        {
            if (uiElement != null)
            {
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the radio button instead of moving focus; returns false for null so the || chain
        /// in Window_PreviewKeyUp goes on to the next type.
        /// </summary>
        private bool MouseEnter(UIElement uiElement)
        {
            if (uiElement != null)
            {
                (uiElement as RadioButton).IsChecked = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: the handlers are wired, the watchers sync the UI, the power plan is read,
        /// and only then is isInit set, so that values loaded during construction are not echoed to
        /// the registry.
        /// </summary>
        public UC_UserScenario()
        {
            this.InitializeComponent();
            /// Language
            UC_Dynamic.C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);
            // Set before the watchers' first calls, so the Checked handlers that their posted UI
            // updates raise can run; OldScenarioMode and OldFanMode keep those handlers from
            // writing back.
            isRadioBottonInit = true;
            // The layout resources are swapped only when the current theme differs from the one
            // recorded in DataCenter.CurrentLayout, which is then updated so that later instances
            // skip the swap.
            string themename = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
            if (themename != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, themename, this);
                DataCenter.CurrentLayout = themename;
            }

            OldScenarioMode = UserScenarioModeEnum.Non;
            OldFanMode = FanModeEnum.Non;
            uxInfioSV.ScrollChanged += UxInfioSV_ScrollChanged;
            PreviewKeyDown += UC_UserScenario_PreviewKeyDown;
            this.IsVisibleChanged += UC_UserScenario_IsVisibleChanged;
            this.LostFocus += UC_UserScenario_LostFocus;
            this.GotFocus += UC_UserScenario_GotFocus;
            // Always a bool: true while a slider has focus. The Escape path in
            // UC_UserScenario_PreviewKeyDown unboxes it with (bool), so it must never be set to
            // anything else.
            uxApplySP.Tag = false;
            // Watches the Mode value under HKLM; EventArrived is raised on a WMI thread, which is
            // why the handler posts its UI work through the Dispatcher.
            WqlEventQuery wql = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='Mode'");
            ManagementEventWatcher watcherWolf = new ManagementEventWatcher(wql);
            watcherWolf.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            watcherWolf.Start();
            // Calling the handler directly with nulls loads the current Mode into the UI at once;
            // the handler ignores both arguments.
            WatcherWolf_EventArrived(null, null);


            // Same watcher for the Fan value, handled by WatcherWolf_EventArrived_Fan.
            WqlEventQuery wqlFan = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'" + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='Fan'");
            ManagementEventWatcher watcherWolfFan = new ManagementEventWatcher(wqlFan);
            watcherWolfFan.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_Fan);
            watcherWolfFan.Start();
            // Loads the current Fan value straight away, as for Mode.
            WatcherWolf_EventArrived_Fan(null, null);

            // Read straight from the registry, not through getReg; a missing value leaves the
            // buttons as they are. isInit is still false, so PowerPlane_RadioButton_Checked sends
            // nothing for this initial check.
            object value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + regeditPath, "PowerPlaneMode", null);
            if (value != null)
            {
                switch (value.ToString())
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
                        // Any value other than "1", "2" or "3" clears all three power-plan
                        // buttons, and UxMenu_RB_Checked then sends no plan.
                        PowerPlane_RadioButton1.IsChecked = false;
                        PowerPlane_RadioButton2.IsChecked = false;
                        PowerPlane_RadioButton3.IsChecked = false;
                        break;
                }
            }

            // Wired after the watchers; their slider updates are posted through BeginInvoke and
            // run after the constructor, when isInit is true, so those loads also start the
            // debounce timer.
            uxAC_PL1.ValueChanged += UxAC_PL1_ValueChanged;
            uxAC_PL2.ValueChanged += UxAC_PL2_ValueChanged;
            uxDC_PL1.ValueChanged += UxDC_PL1_ValueChanged;
            uxDC_PL2.ValueChanged += UxDC_PL2_ValueChanged;

            // Each slider change restarts this 500 ms interval, so one write happens 500 ms after
            // the last change; changes at 0, 200 and 400 ms give a single tick at 900 ms.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += new EventHandler(Timer_Tick_SliderValueChange);
            isInit = true;
        }

        /// <summary>
        /// GotFocus and LostFocus bubble from child controls, so uxKeySP stays visible while focus
        /// moves between children: the old child's LostFocus hides it and the new child's GotFocus
        /// shows it again.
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
        /// Keeps DC PL1 at or below DC PL2: lowering PL2 below PL1 drags PL1 down. With PL1 30 and
        /// PL2 moved to 25, PL1 becomes 25; PL1's own handler then sees 25 &gt; 25 as false and
        /// leaves PL2 alone. The clamp runs even before isInit is set.
        /// </summary>
        private void UxDC_PL2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue < uxDC_PL1.Value)
            {
                uxDC_PL1.Value = e.NewValue;
            } 
            if (!isInit)
            {
                return;
            }
            // Stopping and starting restarts the interval, so a continuous drag produces one write
            // rather than one per change.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// Mirror of the PL2 rule: raising DC PL1 above DC PL2 pushes PL2 up to match, so PL1 never
        /// exceeds PL2.
        /// </summary>
        private void UxDC_PL1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > uxDC_PL2.Value)
            {
                uxDC_PL2.Value = e.NewValue;
            }
            if (!isInit)
            {
                return;
            }
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// AC counterpart of UxDC_PL2_ValueChanged: lowering AC PL2 below AC PL1 drags PL1 down,
        /// then restarts the debounce timer.
        /// </summary>
        private void UxAC_PL2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue < uxAC_PL1.Value)
            {
                uxAC_PL1.Value = e.NewValue;
            }
            if (!isInit)
            {
                return;
            }
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// AC counterpart of UxDC_PL1_ValueChanged: raising AC PL1 above AC PL2 pushes PL2 up, then
        /// restarts the debounce timer.
        /// </summary>
        private void UxAC_PL1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > uxAC_PL2.Value)
            {
                uxAC_PL2.Value = e.NewValue;
            }
            if (!isInit)
            {
                return;
            }
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        /// <summary>
        /// Fires once per burst of slider changes. The timer is stopped first so it does not
        /// repeat; values are written only while manual mode (uxMenu_RB) is checked, and otherwise
        /// the tick does nothing.
        /// </summary>
        private void Timer_Tick_SliderValueChange(object sender, EventArgs e)
        {
            _timer.Stop();
            if (uxMenu_RB.IsChecked == true)
            {
                NativeNamedPipeClient.ConnectNamedPipeServer();                
                // Values are written with double.ToString, which uses the current culture;
                // loadTD_Value reads them back with Int32.TryParse, so non-integral text would
                // load as the fallback 20.
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1AC", uxAC_PL1.Value.ToString());
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2AC", uxAC_PL2.Value.ToString());
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1DC", uxDC_PL1.Value.ToString());
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2DC", uxDC_PL2.Value.ToString());
                // All four registry writes are issued before the ManualCom notification is started
                // on its own thread.
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "ManualCom", "" }));
            }
        }

        /// <summary>
        /// Runs on a WMI thread for real events and on the UI thread when the constructor calls it.
        /// A missing or unparsable value leaves FanIndex 0. OldFanMode is set before the UI update
        /// is posted, so the Checked handler it raises finds no change and does not write back.
        /// </summary>
        private void WatcherWolf_EventArrived_Fan(object sender, EventArrivedEventArgs e)
        {
            int FanIndex = 0;
            Int32.TryParse(getReg("Fan"), out FanIndex);
            OldFanMode = (FanModeEnum)FanIndex;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only 1 (auto) and 3 (advanced) are mapped; 2, which UxFanCoolRB_Checked writes,
                // and any other value leave the fan buttons unchanged.
                switch (FanIndex)
                {
                    case 1:
                        uxFanAutoRB.IsChecked = true;
                        break;
                    case 3:
                        uxFanAdvancedRB.IsChecked = true;
                        break;
                }
            }));
        }

        /// <summary>
        /// Mirrors the Mode value into the scenario buttons. Parse failure gives 0, which matches
        /// no case; OldScenarioMode is set first so UxMenu_RB_Checked, raised by the programmatic
        /// check, skips its registry write.
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;
            Int32.TryParse(getReg("Mode"), out ScearioIndex);
            OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ScearioIndex)
                {
                    // The numbers must match what each mode handler writes: 1 perform, 2 balanced,
                    // 3 super, 4 manual, 5 AI.
                    case 1:
                        uxPerform_RB.IsChecked = true;
                        // Loads the saved High_Fan curve into the twelve sliders.
                        UserFan();
                        break;
                    case 2:
                        uxBalanced_RB.IsChecked = true;
                        break;
                    case 3:
                        uxSuper_RB.IsChecked = true;
                        break;
                    case 4:
                        uxMenu_RB.IsChecked = true;
                        // Loads the saved power limits into the four PL sliders; because isInit is
                        // true by then, this also starts the debounce timer, which writes them
                        // back since manual mode is checked.
                        loadTD_Value();
                        break;
                    case 5:
                        uxAI_RB.IsChecked = true;
                        break;

                }
            }));
        }

        /// <summary>
        /// Reads a value from the key named by DataCenter.RegStging_Get, not from regeditPath. A
        /// missing value gives the "" default; a missing key makes GetValue return null, and the
        /// ToString exception is swallowed, so callers always get a string, possibly empty.
        /// </summary>
        private static string getReg(String Key)
        {
            String getString = "";
            try
            {
                getString = Microsoft.Win32.Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch { }
            return getString;
        }

        private void UxInfioSV_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// Marks slider focus for the Escape path. UxSlider1_ValueChanged also calls this with a
        /// null sender, which sets SliderFocus to null.
        /// </summary>
        private void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = true;
            SliderFocus = sender;
        }

        /// <summary>
        /// Shows the Enter hint and stores the focused control in its Tag, so clicking the hint
        /// (StackPanel_MouseLeftButtonDown_1) acts on it; a check box gets the select text,
        /// anything else the enter text.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Clears the slider flag so Escape takes the non-slider branch of
        /// UC_UserScenario_PreviewKeyDown.
        /// </summary>
        private void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = false;
        }

        /// <summary>
        /// Clearing the Tag makes StackPanel_MouseLeftButtonDown_1 do nothing until another control
        /// takes focus.
        /// </summary>
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Collapsed;
            uxEnterSP.Tag = null;
        }

        /// <summary>
        /// Also called with sender and e both null from StackPanel_MouseLeftButtonDown; the null
        /// sender skips the PageUp check and short-circuits the Escape test before e is read, so
        /// the call is treated as Escape.
        /// </summary>
        private void UC_UserScenario_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }
            if (sender != null)
            {
                if (e.Key == Key.PageUp)
                {
                    // PageUp applies pending slider edits only while the Apply hint is shown.
                    if (uxApplySP.Visibility == Visibility.Visible)
                        UxApplySP_MouseLeftButtonDown(null, null);
                }
            }
            if (sender == null || e.Key == Key.Escape)
            {
                // Acts only while uxKeySP is visible, which the GotFocus/LostFocus handlers tie to
                // focus being inside this control.
                if (uxKeySP.Visibility == Visibility.Visible)
                {
                    Slider slider;
                    if ((bool)uxApplySP.Tag)
                    {
                        if (SliderFocus != null)
                        {
                            slider = SliderFocus as Slider;
                            // Fan sliders form two groups of six: 1–6 belong to uxAdvanced_Fan1
                            // and 7–12 to uxAdvanced_Fan2; Escape returns focus to the group's
                            // radio button and leaves it unchecked.
                            if (uxPerform_RB.IsChecked == true)
                            {
                                switch (slider.Name)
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
                                }
                            }
                            else if (uxMenu_RB.IsChecked == true)
                            {
                                // In manual mode each PL slider returns to the radio button with
                                // its name plus _RB, left unchecked.
                                switch (slider.Name)
                                {
                                    case "uxAC_PL1":
                                        uxAC_PL1_RB.Focus();
                                        uxAC_PL1_RB.IsChecked = false;
                                        break;
                                    case "uxAC_PL2":
                                        uxAC_PL2_RB.Focus();
                                        uxAC_PL2_RB.IsChecked = false;
                                        break;
                                    case "uxDC_PL1":
                                        uxDC_PL1_RB.Focus();
                                        uxDC_PL1_RB.IsChecked = false;
                                        break;
                                    case "uxDC_PL2":
                                        uxDC_PL2_RB.Focus();
                                        uxDC_PL2_RB.IsChecked = false;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (uxPerform_RB.IsChecked == true)
                        {
                            // The 100-pixel offset marks the view as scrolled down; the first
                            // Escape scrolls back to the top and refocuses the mode button, and a
                            // second Escape asks the main UI to go back.
                            if (uxFanAdvancedRB.IsChecked == true && uxInfioSV.VerticalOffset > 100)
                            {
                                uxPerform_RB.Focus();
                                uxInfioSV.ScrollToVerticalOffset(0);
                            }
                            else
                            {
                                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                            }
                        }
                        else if (uxMenu_RB.IsChecked == true)
                        {
                            // From the power-plan options, Escape first returns to their parent
                            // button before any scroll or exit step.
                            if (PowerPlane_RadioButton1.IsFocused || PowerPlane_RadioButton2.IsFocused || PowerPlane_RadioButton3.IsFocused)
                            {
                                PowerPlanRadioButton.Focus();
                            }
                            else if (uxInfioSV.VerticalOffset > 100)
                            {
                                uxMenu_RB.Focus();
                                uxInfioSV.ScrollToVerticalOffset(0);
                            }
                            else
                            {
                                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                            }
                        }
                        else
                        {
                            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On becoming visible, focus is posted at Input priority so it is applied after the
        /// visibility change has been processed, rather than during the event.
        /// </summary>
        private void UC_UserScenario_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            if (element.IsVisible)
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    uxAI_RB.Focus();
                }), DispatcherPriority.Input, null);
            }
        }

        /// <summary>
        /// Gives the AI mode button the initial focus.
        /// </summary>
        private void UC_UserScenario_Loaded(object sender, RoutedEventArgs e)
        {
            uxAI_RB.Focus();
        }

        /// <summary>
        /// Custom keys for both slider kinds. Names containing "PL" are the power-limit sliders,
        /// which keep Left and Right for changing their value; the fan sliders use Left and Right
        /// to move between sliders. PageDown (Key.Next) is swallowed.
        /// </summary>
        private void Slider_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }
            Slider slider = sender as Slider;
            if (slider != null)
            {
                if (e.Key == Key.Next)
                {
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    if (uxPerform_RB.IsChecked == true)
                    {
                        switch (slider.Name)
                        {
                            case "uxSlider1":
                            case "uxSlider2":
                            case "uxSlider3":
                            case "uxSlider4":
                            case "uxSlider5":
                            case "uxSlider6":
                                uxAdvanced_Fan1.Focus();
                                MoveToFocUIElement(e);
                                uxAdvanced_Fan1.IsChecked = false;
                                break;
                            case "uxSlider7":
                            case "uxSlider8":
                            case "uxSlider9":
                            case "uxSlider10":
                            case "uxSlider11":
                            case "uxSlider12":
                                uxAdvanced_Fan2.Focus();
                                MoveToFocUIElement(e);
                                uxAdvanced_Fan2.IsChecked = false;
                                break;
                        }
                    }
                    else if (uxMenu_RB.IsChecked == true)
                    {
                        switch (slider.Name)
                        {
                            case "uxAC_PL1":
                                uxAC_PL1_RB.Focus();
                                MoveToFocUIElement(e);
                                uxAC_PL1_RB.IsChecked = false;
                                break;
                            case "uxAC_PL2":
                                uxAC_PL2_RB.Focus();
                                MoveToFocUIElement(e);
                                uxAC_PL2_RB.IsChecked = false;
                                break;
                            case "uxDC_PL1":
                                uxDC_PL1_RB.Focus();
                                MoveToFocUIElement(e);
                                uxDC_PL1_RB.IsChecked = false;
                                break;
                            case "uxDC_PL2":
                                uxDC_PL2_RB.Focus();
                                MoveToFocUIElement(e);
                                uxDC_PL2_RB.IsChecked = false;
                                break;
                        }
                    }
                }
                else if (e.Key == Key.Return || e.Key == Key.PageUp)
                {
                    e.Handled = true;
                    if (uxPerform_RB.IsChecked == true)
                    {
                        switch (slider.Name)
                        {
                            case "uxSlider1":
                            case "uxSlider2":
                            case "uxSlider3":
                            case "uxSlider4":
                            case "uxSlider5":
                            case "uxSlider6":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                            case "uxSlider7":
                            case "uxSlider8":
                            case "uxSlider9":
                            case "uxSlider10":
                            case "uxSlider11":
                            case "uxSlider12":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                        }
                    }
                    else if (uxMenu_RB.IsChecked == true)
                    {
                        switch (slider.Name)
                        {
                            case "uxAC_PL1":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                            case "uxAC_PL2":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                            case "uxDC_PL1":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                            case "uxDC_PL2":
                                UxApplySP_MouseLeftButtonDown(null, null);
                                break;
                        }
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Right)
                {
                    // Returning without setting Handled lets the Slider's own arrow handling
                    // change a PL value.
                    if (slider.Name.Contains("PL"))
                    {
                        return;
                    }
                    // Right wraps within each row of six: uxSlider6 goes to uxSlider1 and
                    // uxSlider12 to uxSlider7; other fan sliders take the next focus stop.
                    switch (slider.Name)
                    {
                        case "uxSlider6":
                            uxSlider1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxSlider12":
                            uxSlider7.Focus();
                            MoveToFocUIElement(e);
                            break;
                        default:
                            MoveToNextUIElement(e);
                            break;
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Left)
                {
                    if (slider.Name.Contains("PL"))
                    {
                        return;
                    }
                    // Left wraps the other way: uxSlider1 goes to uxSlider6 and uxSlider7 to
                    // uxSlider12.
                    switch (slider.Name)
                    {
                        case "uxSlider1":
                            uxSlider6.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxSlider7":
                            uxSlider12.Focus();
                            MoveToFocUIElement(e);
                            break;
                        default:
                            MoveToBreakUIElement(e);
                            break;
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Up)
                {
                    if (slider.Name.Contains("PL"))
                    {
                        // Up from PL1 goes to the AC or DC selector that is checked, and Up from
                        // PL2 goes to PL1 of the same group; the group is picked by uxManualAC.
                        if (slider.Name.Contains("PL1"))
                        {
                            if (uxManualAC.IsChecked == true)
                            {
                                uxManualAC.Focus();
                                MoveToFocUIElement(e);
                            }
                            else
                            {
                                uxManualDC.Focus();
                                MoveToFocUIElement(e);
                            }
                        }
                        else if (slider.Name.Contains("PL2"))
                        {
                            if (uxManualAC.IsChecked == true)
                            {
                                uxAC_PL1.Focus();
                                MoveToFocUIElement(e);
                            }
                            else
                            {
                                uxDC_PL1.Focus();
                                MoveToFocUIElement(e);
                            }
                        }
                        else
                        {
                            MoveFocus_Next(slider);
                        }
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Down)
                {
                    if (slider.Name.Contains("PL"))
                    {
                        // Down from PL1 goes to PL2 of the checked group; from PL2 the next focus
                        // stop is taken without marking the key handled.
                        if (slider.Name.Contains("PL1"))
                        {
                            if (uxManualAC.IsChecked == true)
                            {
                                uxAC_PL2.Focus();
                                MoveToFocUIElement(e);
                            }
                            else
                            {
                                uxDC_PL2.Focus();
                                MoveToFocUIElement(e);
                            }
                        }
                        else
                        {
                            MoveFocus_Next(slider);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left and Right swap focus between the fan Default and Apply buttons. Up from those goes
        /// to uxAdvanced_Fan2, left unchecked, and Up from the TDP buttons goes to the PL2 radio
        /// button of the checked AC/DC group.
        /// </summary>
        private void Button_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Button button = sender as Button;
            if (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
            {
                switch (button.Name)
                {
                    case "uxDefaultBtn":
                        uxApplyBtn.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "uxApplyBtn":
                        uxDefaultBtn.Focus();
                        MoveToFocUIElement(e);
                        break;
                }
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                switch (button.Name)
                {
                    case "uxDefaultBtn":
                    case "uxApplyBtn":
                        uxAdvanced_Fan2.Focus();
                        MoveToFocUIElement(e);
                        uxAdvanced_Fan2.IsChecked = false;
                        break;
                    case "uxDefaultTDPBtn":
                    case "uxApplyTDPBtn":
                        if(uxManualAC.IsChecked == true)
                        {
                            uxAC_PL2_RB.Focus();
                            MoveToFocUIElement(e);
                            uxAC_PL2_RB.IsChecked = false;
                        }
                        else
                        {
                            uxDC_PL2_RB.Focus();
                            MoveToFocUIElement(e);
                            uxDC_PL2_RB.IsChecked = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Drives keyboard movement between radio buttons. Which mapping applies depends on the
        /// checked scenario (uxPerform_RB or uxMenu_RB) as well as on the focused button's name.
        /// </summary>
        private void RadioButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }
            if (e.Key == System.Windows.Input.Key.Next || e.Key == System.Windows.Input.Key.PageUp)
            {
                // PageUp has already been handled by the control's PreviewKeyDown before this
                // bubbling handler runs; marking it handled here stops it from going further.
                e.Handled = true;
            }
            RadioButton radioButton = (RadioButton)sender;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter checks the focused button and then moves into its slider group or into the
                // power-plan options.
                radioButton.IsChecked = true;
                if (uxPerform_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        case "uxAdvanced_Fan1":
                            uxSlider1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan2":
                            uxSlider7.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
                else if (uxMenu_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        case "uxAC_PL1_RB":
                            uxAC_PL1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAC_PL2_RB":
                            uxAC_PL2.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxDC_PL1_RB":
                            uxDC_PL1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxDC_PL2_RB":
                            uxDC_PL2.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlanRadioButton":
                            PowerPlane_RadioButton1.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                // Up from any of the five scenario buttons leaves the row upward; the
                // mode-specific switches below match none of these names.
                if (radioButton.Name == "uxAI_RB"||
                    radioButton.Name == "uxPerform_RB"||
                    radioButton.Name == "uxBalanced_RB"||
                    radioButton.Name == "uxSuper_RB"||
                    radioButton.Name == "uxMenu_RB")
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
                if (uxPerform_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        case "uxAdvanced_Fan1":
                            uxFanAdvancedRB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAdvanced_Fan2":
                            uxFanAdvancedRB.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
                else if (uxMenu_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        case "uxAC_PL1_RB":
                            uxManualAC.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAC_PL2_RB":
                            uxAC_PL1_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxDC_PL1_RB":
                            uxManualDC.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxDC_PL2_RB":
                            uxDC_PL1_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlanRadioButton":
                            uxMenu_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
                // Every Up press scrolls the info viewer to the top, whatever the focus target.
                uxInfioSV.ScrollToVerticalOffset(0);
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                if (uxMenu_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        // Down from either AC/DC selector goes to the PL1 radio button of the
                        // checked group, leaving it unchecked.
                        case "uxManualAC":
                        case "uxManualDC":
                            if (uxManualAC.IsChecked == true)
                            {
                                uxAC_PL1_RB.Focus();
                                uxAC_PL1_RB.IsChecked = false;
                            }
                            else
                            {
                                uxDC_PL1_RB.Focus();
                                uxDC_PL1_RB.IsChecked = false;
                            }
                            MoveToFocUIElement(e);
                            break;
                        case "uxAC_PL1_RB":
                            uxAC_PL2_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxDC_PL1_RB":
                            uxDC_PL2_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxAC_PL2_RB":
                        case "uxDC_PL2_RB":
                            PowerPlanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        // Down on PowerPlanRadioButton does nothing and leaves the key unhandled;
                        // its options are entered with Enter.
                        case "PowerPlanRadioButton":
                            break;
                        case "PowerPlane_RadioButton1":
                            PowerPlane_RadioButton2.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlane_RadioButton2":
                        // Down steps 1 to 2 to 3 and then stays on 3.
                        case "PowerPlane_RadioButton3":
                            PowerPlane_RadioButton3.Focus();
                            MoveToFocUIElement(e);
                            break;
                        // Any other button in manual mode, including the scenario row, goes down
                        // to whichever AC/DC selector is checked.
                        default:
                            if (uxManualAC.IsChecked == true)
                            {
                                uxManualAC.Focus();
                            }
                            else
                            {
                                uxManualDC.Focus();
                            }

                            MoveToFocUIElement(e);
                            break;
                    }
                }
                else if (uxAI_RB.IsChecked == true)
                {
                    uxAdvSetBtn.Focus();
                    MoveToFocUIElement(e);
                }
                else if (uxPerform_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        // Down from the advanced fan choice switches to advanced fan mode
                        // directly, writing Fan 3 if it changed, and scrolls to offset 550 so the
                        // fan slider area is in view.
                        case "uxFanAdvancedRB":
                            uxAdvanced_Fan1.Focus();
                            uxAdvanced_Fan1.IsChecked = false;
                            UxAdvancedRB_Checked(null, null);
                            uxInfioSV.ScrollToVerticalOffset(550);
                            break;
                        case "uxAdvanced_Fan1":
                            uxDefaultBtn.Focus();
                            break;
                        case "uxAdvanced_Fan2":
                            uxDefaultBtn.Focus();
                            break;
                        // Other buttons in perform mode, including the scenario row, go down to
                        // the auto fan button.
                        default:
                            uxFanAutoRB.Focus();
                            break;
                    }
                    MoveToFocUIElement(e);
                }
                else if (radioButton.Name.Contains("uxManualAC"))
                {
                    if (uxManualAC.IsChecked == true)
                    {
                        uxAC_PL1.Focus();
                    }
                    else
                    {
                        uxDC_PL1.Focus();
                    }
                    MoveToFocUIElement(e);
                }
                else if (radioButton.Name.Contains("uxManualDC"))
                {
                    if (uxManualAC.IsChecked == true)
                    {
                        uxAC_PL1.Focus();
                    }
                    else
                    {
                        uxDC_PL1.Focus();
                    }
                    MoveToFocUIElement(e);
                }
                else
                {
                    MoveToNextUIElement(e);
                }
            }
            else if (e.Key == System.Windows.Input.Key.Right || e.Key == System.Windows.Input.Key.Left)
            {
                // Left and Right swap between the two fan group buttons, leaving the newly focused
                // one unchecked.
                if (uxPerform_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        case "uxAdvanced_Fan1":
                            uxAdvanced_Fan2.Focus();
                            MoveToFocUIElement(e);
                            uxAdvanced_Fan2.IsChecked = false;
                            break;
                        case "uxAdvanced_Fan2":
                            uxAdvanced_Fan1.Focus();
                            MoveToFocUIElement(e);
                            uxAdvanced_Fan1.IsChecked = false;
                            break;
                    }
                }
                else if (uxMenu_RB.IsChecked == true)
                {
                    switch (radioButton.Name)
                    {
                        // In manual mode Left and Right toggle between the PL radio column and
                        // PowerPlanRadioButton; coming back, the PL1 button of the checked group
                        // is focused.
                        case "uxAC_PL1_RB":
                        case "uxAC_PL2_RB":
                        case "uxDC_PL1_RB":
                        case "uxDC_PL2_RB":
                            PowerPlanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlanRadioButton":
                            if (uxManualDC.IsChecked == true)
                            {
                                uxDC_PL1_RB.Focus();
                            }
                            else if (uxManualAC.IsChecked == true)
                            {
                                uxAC_PL1_RB.Focus();
                            }
                            MoveToFocUIElement(e);
                            break;
                        case "uxManualAC":
                            uxManualDC.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "uxManualDC":
                            uxManualAC.Focus();
                            MoveToFocUIElement(e);
                            break;
                        // The three power-plan options wrap: Right goes 1→2→3→1 and Left goes
                        // 1→3→2→1.
                        case "PowerPlane_RadioButton1":
                            if(e.Key == System.Windows.Input.Key.Right)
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
                            if (e.Key == System.Windows.Input.Key.Right)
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
                            if (e.Key == System.Windows.Input.Key.Right)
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
            else if (e.Key == Key.Escape)
            {
                // Escape from a power-plan option returns to its parent button.
                switch (radioButton.Name)
                {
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
        /// Callers focus the target first; this asks WPF for a First-direction traversal from
        /// whatever now has keyboard focus and marks the key handled only if that move succeeds,
        /// otherwise the key continues to default handling.
        /// </summary>
        private void MoveToFocUIElement(System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Input.TraversalRequest moveFocus = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null && keyboardFocus.MoveFocus(moveFocus))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern as MoveToFocUIElement with the Next direction.
        /// </summary>
        private void MoveToNextUIElement(System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Input.TraversalRequest moveFocus = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null && keyboardFocus.MoveFocus(moveFocus))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same pattern with the Left direction.
        /// </summary>
        private void MoveToBreakUIElement(System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Input.TraversalRequest moveFocus = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Left);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null && keyboardFocus.MoveFocus(moveFocus))
            {
                e.Handled = true;
            }
        }

        private void Window_LoseFocus(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Hidden keeps the panel's layout space, unlike the Collapsed used by
            // RadioButton_LostFocus.
            uxEnterSP.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Turns Enter into a tab-like move. Text boxes that accept Return are left alone; for
        /// other elements the || chain stops at the first cast that succeeds, and a radio button is
        /// checked rather than left.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = Keyboard.FocusedElement;
                if (element != null)
                {
                    var textBoxBase = element as TextBoxBase;
                    if (textBoxBase != null)
                    {
                        if (!textBoxBase.AcceptsReturn)
                            MoveFocus_Next(textBoxBase);
                    }
                    else
                    {
                        if (!(MoveFocus_Next(element as ComboBox) ||//A
                            MoveFocus_Next(element as Button) ||//B
                            MoveFocus_Next(element as DatePicker) ||//C
                            MoveFocus_Next(element as CheckBox) ||//D
                            MoveFocus_Next(element as DataGrid) ||//E
                            MoveFocus_Next(element as TabItem) ||//F
                            MouseEnter(element as RadioButton) ||//G
                            MoveFocus_Next(element as ListBox) ||//H
                            MoveFocus_Next(element as ListView) ||//J
                            MoveFocus_Next(element as PasswordBox) ||//K
                            MoveFocus_Next(element as Window) ||//L
                            MoveFocus_Next(element as Page) ||//M
                            MoveFocus_Next(element as Frame)))//N
                        {

                        }
                    }
                }
            }
        }

        private void UxFanAdvancedRB_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// Clicking the back panel runs the Escape branch of UC_UserScenario_PreviewKeyDown by
        /// passing null for both arguments.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UC_UserScenario_PreviewKeyDown(null, null);
        }
        /// <summary>
        /// Applies whichever editor matches the checked scenario: the fan curve in perform mode,
        /// the power limits in manual mode, and nothing otherwise.
        /// </summary>
        private void UxApplySP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(uxPerform_RB.IsChecked == true)
            {
                UxApplyBtn_Click(null, null);
            }
            else if(uxMenu_RB.IsChecked == true)
            {
                UxApplyTDPBtn_Click(null, null);
            }
        }
        /// <summary>
        /// Slider that last raised Slider_GotFocus; UC_UserScenario_PreviewKeyDown reads it on
        /// Escape to choose which group button regains focus.
        /// </summary>
        private Object SliderFocus = null;
        /// <summary>
        /// Click handler for the Enter hint; it acts on the control stored in uxEnterSP.Tag by
        /// RadioButton_GotFocus, as the Enter key would.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (uxEnterSP.Tag != null)
            {
                if(uxEnterSP.Tag is RadioButton)
                {
                    RadioButton radioButton = uxEnterSP.Tag as RadioButton;
                    // A radio button is checked and focused, then focus moves into its slider
                    // group as Enter does in RadioButton_KeyDown.
                    radioButton.IsChecked = true;
                    radioButton.Focus();
                    if (uxPerform_RB.IsChecked == true)
                    {
                        switch (radioButton.Name)
                        {
                            case "uxAdvanced_Fan1":
                                uxSlider1.Focus();
                                break;
                            case "uxAdvanced_Fan2":
                                uxSlider7.Focus();
                                break;
                        }
                    }
                    else if (uxMenu_RB.IsChecked == true)
                    {
                        switch (radioButton.Name)
                        {
                            case "uxAC_PL1_RB":
                                uxAC_PL1.Focus();
                                break;
                            case "uxAC_PL2_RB":
                                uxAC_PL2.Focus();
                                break;
                            case "uxDC_PL1_RB":
                                uxDC_PL1.Focus();
                                break;
                            case "uxDC_PL2_RB":
                                uxDC_PL2.Focus();
                                break;
                        }
                    }
                }
                else if (uxEnterSP.Tag is CheckBox)
                {
                    // Any stored check box toggles uxOverBoostCB, which raises UxAiCB_Checked or
                    // UxAiCB_Unchecked and its confirmation dialog.
                    uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                }
                else
                {
                    // Anything that is neither a radio button nor a check box is treated as a
                    // Button and dispatched by name to its click handler.
                    Button button = uxEnterSP.Tag as Button;
                    button.Focus();
                    switch (button.Name)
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
                        
                        case "uxDefaultTDPBtn":
                            UxDefaultTDPBtn_Click(null, null);
                            break;
                        case "uxApplyTDPBtn":
                            UxApplyTDPBtn_Click(null, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the background thread started by each caller. The argument must be
        /// "Component;Status" with at least one ';': "ManualCom;" splits into ["ManualCom", ""] and
        /// is sent as the UTF-8 bytes of "Set;ManualCom;".
        /// </summary>
        private void SetStatus(object obj)
        {
            string str = obj as string;
            string[] strs = str.Split(';');
            String ComponentName = strs[0];
            String Status = strs[1];
            byte[] sendDataArray = Encoding.UTF8.GetBytes(String.Join(";", new string[] { "Set", ComponentName, Status }));
            DataCenter.componentLoader.SendData(sendDataArray);
        }

        /// <summary>
        /// Uses Checked rather than Click, so it also runs on programmatic checks; the
        /// OldScenarioMode comparison stops a watcher-driven check from rewriting Mode.
        /// </summary>
        private void UxMenu_RB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if(OldScenarioMode != UserScenarioModeEnum.Manual)
            {
                OldScenarioMode = UserScenarioModeEnum.Manual;
                uxApplySP.Visibility = Visibility.Hidden;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Mode", "4");
                // After switching to manual mode, the checked power plan is sent again; if none is
                // checked, no PowerPlaneChange is sent.
                string powerPlane = null;
                if (PowerPlane_RadioButton1.IsChecked == true)
                {
                    powerPlane = "1";
                }
                else if (PowerPlane_RadioButton2.IsChecked == true)
                {
                    powerPlane = "2";
                }
                else if (PowerPlane_RadioButton3.IsChecked == true)
                {
                    powerPlane = "3";
                }
                if (powerPlane != null)
                {
                    Thread_Set = new Thread(SetStatus);
                    Thread_Set.Start(string.Join(";", new string[] { "PowerPlaneChange", powerPlane }));
                }
            }
        }

        /// <summary>
        /// Click fires only for user action, not when the watcher sets IsChecked; writes Mode 3 if
        /// the mode changed and hides the Apply hint.
        /// </summary>
        private void UxSuper_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldScenarioMode != UserScenarioModeEnum.SuperBattery)
            {
                OldScenarioMode = UserScenarioModeEnum.SuperBattery;
                uxApplySP.Visibility = Visibility.Hidden;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Mode", "3");
            }
        }

        /// <summary>
        /// Writes Mode 2 and reloads the saved High_Fan curve into the sliders.
        /// </summary>
        private void UxBalanced_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldScenarioMode != UserScenarioModeEnum.Balanced)
            {
                OldScenarioMode = UserScenarioModeEnum.Balanced;
                uxApplySP.Visibility = Visibility.Hidden;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Mode", "2");
                UserFan();
            }
        }

        /// <summary>
        /// Writes Mode 1 only; the watcher's case 1 loads the fan curve when the registry change
        /// comes back.
        /// </summary>
        private void UxPerform_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldScenarioMode != UserScenarioModeEnum.HightPerformance)
            {
                OldScenarioMode = UserScenarioModeEnum.HightPerformance;
                uxApplySP.Visibility = Visibility.Hidden;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Mode", "1");
            }
        }

        /// <summary>
        /// Writes Mode 5 for the AI scenario when it differs from the last known mode.
        /// </summary>
        public void UxAI_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldScenarioMode != UserScenarioModeEnum.AI_Engine)
            {
                OldScenarioMode = UserScenarioModeEnum.AI_Engine;
                uxApplySP.Visibility = Visibility.Hidden;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Mode", "5");
            }
        }

        /// <summary>
        /// Writes Fan 1 and sends ExtremeFanCom; the watcher's earlier update of OldFanMode keeps a
        /// reflected check from writing again.
        /// </summary>
        public void UxFanAutoRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldFanMode != FanModeEnum.Auto)
            {
                OldFanMode = FanModeEnum.Auto;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Fan", "1");
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "ExtremeFanCom", "" }));
            }
        }

        /// <summary>
        /// Writes Fan 2 and sends ExtremeFanCom, guarded only by OldFanMode.
        /// </summary>
        private void UxFanCoolRB_Checked(object sender, RoutedEventArgs e)
        {
            if (OldFanMode != FanModeEnum.CoolerBoost)
            {
                OldFanMode = FanModeEnum.CoolerBoost;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Fan", "2");
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "ExtremeFanCom", "" }));
            }
        }
        /// <summary>
        /// Also called with nulls from RadioButton_KeyDown when Down is pressed on uxFanAdvancedRB.
        /// Writes Fan 3, scrolls to show the fan sliders and sends ExtremeFanCom.
        /// </summary>
        private void UxAdvancedRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            if (OldFanMode != FanModeEnum.Advanced)
            {
                OldFanMode = FanModeEnum.Advanced;
                NativeNamedPipeClient.ConnectNamedPipeServer();
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "Fan", "3");
                uxInfioSV.ScrollToVerticalOffset(550);
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "ExtremeFanCom", "" }));
            }
        }

        /// <summary>
        /// Shows the Default_Fan curve and also saves it as High_Fan, so later UserFan loads show
        /// the default curve.
        /// </summary>
        private void defalutFan()
        {
            string FanValue = getReg("Default_Fan");
            setUI_Fan(FanValue);
            NativeNamedPipeClient.ConnectNamedPipeServer();
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "High_Fan", FanValue);
        }

        private void UserFan()
        {
            string FanValue = getReg("High_Fan");
            setUI_Fan(FanValue);
        }

        /// <summary>
        /// Splits a ';' list into the twelve fan sliders with int.Parse, so each of the first
        /// twelve fields must be an integer string. Eight or fewer fields skip the update, so an
        /// empty getReg result, which splits into one field, is ignored.
        /// </summary>
        private void setUI_Fan(string FanValue)
        {
            string[] strs = FanValue.Split(';');
            if (strs.Count() >8)
            {
                uxSlider1.Value = int.Parse(strs[0]);
                uxSlider2.Value = int.Parse(strs[1]);
                uxSlider3.Value = int.Parse(strs[2]);
                uxSlider4.Value = int.Parse(strs[3]);
                uxSlider5.Value = int.Parse(strs[4]);
                uxSlider6.Value = int.Parse(strs[5]);
                uxSlider7.Value = int.Parse(strs[6]);
                uxSlider8.Value = int.Parse(strs[7]);
                uxSlider9.Value = int.Parse(strs[8]);
                uxSlider10.Value = int.Parse(strs[9]);
                uxSlider11.Value = int.Parse(strs[10]);
                uxSlider12.Value = int.Parse(strs[11]);
            }
        }

        /// <summary>
        /// Resets the curve to the defaults, sends ExtremeAdvancedCom on a new thread and hides the
        /// Apply hint.
        /// </summary>
        private void UxDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            defalutFan();
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start(string.Join(";", new string[] { "ExtremeAdvancedCom", "" }));
            uxApplySP.Visibility = Visibility.Hidden;
        }

        private void UxApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Builds the twelve slider values with a trailing ';'; values 10, 20 … 120 give
            // "10;20;…;120;", which splits back into 13 fields with an empty last one.
            string FanValue = uxSlider1.Value.ToString() + ";";
            FanValue += uxSlider2.Value.ToString() + ";";
            FanValue += uxSlider3.Value.ToString() + ";";
            FanValue += uxSlider4.Value.ToString() + ";";
            FanValue += uxSlider5.Value.ToString() + ";";
            FanValue += uxSlider6.Value.ToString() + ";";
            FanValue += uxSlider7.Value.ToString() + ";";
            FanValue += uxSlider8.Value.ToString() + ";";
            FanValue += uxSlider9.Value.ToString() + ";";
            FanValue += uxSlider10.Value.ToString() + ";";
            FanValue += uxSlider11.Value.ToString() + ";";
            FanValue += uxSlider12.Value.ToString() + ";";
            NativeNamedPipeClient.ConnectNamedPipeServer();
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "High_Fan", FanValue);
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start(string.Join(";", new string[] { "ExtremeAdvancedCom", "" }));
            uxApplySP.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Writes 20 to all four limits, sends ManualCom and then reloads the sliders from the
        /// registry; the reload's value changes restart the debounce timer, which writes the shown
        /// values again while manual mode is checked.
        /// </summary>
        private void UxDefaultTDPBtn_Click(object sender, RoutedEventArgs e)
        {
            NativeNamedPipeClient.ConnectNamedPipeServer();
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1AC", 20.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2AC", 20.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1DC", 20.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2DC", 20.ToString());
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start(string.Join(";", new string[] { "ManualCom", "" }));
            loadTD_Value();
            uxApplySP.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Saves the four limits and sends ManualCom. The Apply hint is hidden only for a real
        /// click; the keyboard and hint-panel paths pass a null sender and leave it as it is.
        /// </summary>
        private void UxApplyTDPBtn_Click(object sender, RoutedEventArgs e)
        {
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1AC", uxAC_PL1.Value.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2AC", uxAC_PL2.Value.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL1DC", uxDC_PL1.Value.ToString());
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, regeditPath, "ManualPL2DC", uxDC_PL2.Value.ToString());
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start(string.Join(";", new string[] { "ManualCom", "" }));
            if (sender!=null)
            {
                uxApplySP.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Any value that fails Int32.TryParse, including an empty one, loads as 20. The clamping
        /// handlers may adjust the partner slider: with stored AC PL2 25 and PL1 35, PL2 becomes
        /// 25, then PL1 35 pushes PL2 up, so both end at 35.
        /// </summary>
        private void loadTD_Value()
        {
            int Value = 0;
            if (Int32.TryParse(getReg("ManualPL2AC"), out Value))
            {
                uxAC_PL2.Value = Value;
            }
            else
            {
                uxAC_PL2.Value = 20;
            }
            if (Int32.TryParse(getReg("ManualPL1AC"), out Value))
            {
                uxAC_PL1.Value = Value;
            }
            else
            {
                uxAC_PL1.Value = 20;
            }
            if (Int32.TryParse(getReg("ManualPL2DC"), out Value))
            {
                uxDC_PL2.Value = Value;
            }
            else
            {
                uxDC_PL2.Value = 20;
            }
            if (Int32.TryParse(getReg("ManualPL1DC"), out Value))
            {
                uxDC_PL1.Value = Value;
            }
            else
            {
                uxDC_PL1.Value = 20;
            }
        }

        /// <summary>
        /// Asks the main UI to forward to the AiEngine component.
        /// </summary>
        private void UxAdvSetBtn_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ForwardToComponent;AiEngine"));
        }

        /// <summary>
        /// Only a change made while the slider itself has focus, not a programmatic load, shows the
        /// Apply hint; the null-sender call sets the slider flag but clears SliderFocus.
        /// </summary>
        private void UxSlider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ((sender as Slider).IsFocused)
            {
                uxApplySP.Visibility = Visibility.Visible;
                Slider_GotFocus(null, null);
            }
        }

        /// <summary>
        /// Marks touch-down handled so it does not keep routing up the element tree.
        /// </summary>
        private void UxAC_PL1_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation before sending OverBoostOn. On cancel the checkbox is flipped back
        /// with isInit false, so the Unchecked handler this raises returns at once; the UI thread
        /// then spins for about 100 ms before isInit is restored.
        /// </summary>
        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }
            mw = new MessWin();
            mw.setFocus();
            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();
            if (mw.IsUser_OK)
            {
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "OverBoostOn", "" }));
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
        /// Mirror of UxAiCB_Checked: confirms before sending OverBoostOff, and on cancel re-checks
        /// the box with the handlers suppressed.
        /// </summary>
        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }
            mw = new MessWin();
            mw.setFocus();
            mw.Owner = Application.Current.MainWindow;
            mw.ShowDialog();
            if (mw.IsUser_OK)
            {
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "OverBoostOff", "" }));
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
        /// Enter toggles the checkbox and so opens the confirmation dialog; Up leaves the scenario
        /// row upward and Down returns to the AI button.
        /// </summary>
        private void UxOverBoostCB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            if (e.Key == Key.Return)
            {
                checkBox.IsChecked = !checkBox.IsChecked;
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

        /// <summary>
        /// The checked option's Tag is sent as the PowerPlaneChange status; nothing is sent during
        /// construction or for an option with no Tag.
        /// </summary>
        private void PowerPlane_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
            RadioButton radioButton = sender as RadioButton;
            if (radioButton?.Tag != null)
            {
                string tag = radioButton.Tag.ToString();
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start(string.Join(";", new string[] { "PowerPlaneChange", tag }));
            }
        }
    }
}
