#region

using Microsoft.Win32;
using NamedPipeClientLib;
using SharedData;
using SharedData.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using UC_Dynamic;
using static UC_UserScenario.MessWin;
using static UC_UserScenario.UC_Dynamic_UserScenario;
using Application = System.Windows.Application;
using ModuleType = SharedData.Utilities.ModuleType;
using TextBox = System.Windows.Controls.TextBox;
using UC_UserScenario.FanCurveControl;

#endregion

namespace UC_UserScenario
{
    public partial class UC_UserScenario_1T91 : UserControl
    {
        /// <summary>
        /// Holds the thread most recently started to run SetStatus; each send assigns a new thread
        /// here, and reassigning the field does not stop a thread that is still running.
        /// </summary>
        internal Thread Thread_Set;
        /// <summary>
        /// Relative key path under HKEY_LOCAL_MACHINE, used by every WriteRegistry call and by the
        /// power-plane read; the WMI queries in the constructor spell the same path out in their
        /// own strings, so a change here must be repeated there.
        /// </summary>
        private const string regeditPath = "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario";
        /// <summary>
        /// Static, so once the first instance sets it to true it stays true for any later instance;
        /// the scenario Click/Checked handlers return early while it is false.
        /// </summary>
        private static bool isRadioBottonInit;
        /// <summary>
        /// Static gate for the slider debounce timer, the power-plane handler and the over-boost
        /// handlers; it stays false until the end of the constructor, and the over-boost handlers
        /// clear it briefly to revert the checkbox without reopening their dialog.
        /// </summary>
        private static bool isInit;

        /// <summary>
        /// File logger used by Log; its folder is set in the constructor and its file name is
        /// switched to the current day by Log.
        /// </summary>
        private readonly LogWriter LogToFile = new LogWriter();

        /// <summary>
        /// Minimum distance kept between PL1 and PL2 by the two ValueChanged handlers; it defaults
        /// to 2 and GetLimitfromIni can replace it with any non-negative integer, including 0.
        /// </summary>
        private int m_PL1PL2Gap = 2;

        /// <summary>
        /// Last known scenario, set by the Mode watcher, by the visibility handler and by the
        /// scenario handlers; the handlers write "Mode" only when the new choice differs from it.
        /// </summary>
        public UserScenarioModeEnum OldScenarioMode;
        /// <summary>
        /// Last known fan mode, set by the Fan watcher and by the fan radio-button handlers, which
        /// write "Fan" only when the new mode differs from it.
        /// </summary>
        public FanModeEnum OldFanMode;
        /// <summary>
        /// Confirmation dialog, created anew each time the over-boost checkbox changes state.
        /// </summary>
        private MessWin mw;
        /// <summary>
        /// One-shot debounce timer: each PL slider change restarts it, and its tick writes the
        /// limits once the sliders have been still for 500 ms.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Last slider that received focus; Slider_LostFocus does not clear it, and Escape handling
        /// reads its name to pick the fan-group button to return to.
        /// </summary>
        private object SliderFocus;
        /// <summary>
        /// When true, Up on a scenario button goes to the over-boost checkbox instead of the
        /// generic upward focus traversal.
        /// </summary>
        private bool OverBoostSup;
        /// <summary>
        /// Filled by InitCpuCounters with one "% Processor Time" counter for each processor
        /// instance 0 to 13.
        /// </summary>
        private PerformanceCounter[] cpuCounters;
        
        // Nano Pen landing page URL
        private readonly string _nanoPenUrl = "https://nanopen.example/landing";

        /// <summary>
        /// Sets up logging, localization and skin, then for each of Fan, Mode, ManualPL1AC and
        /// ManualPL2AC starts a WMI watcher and calls its handler once with null arguments to load
        /// the current value. The power plane is read synchronously, while the watcher handlers
        /// queue their UI updates with BeginInvoke, so those updates run after the constructor
        /// returns, when the slider handlers are attached and isInit is true.
        /// </summary>
        public UC_UserScenario_1T91()
        {
            InitializeComponent();
            // Log files go to Log\UI\<component name> under the shared local-data root.
            LogToFile.SetPath(Path.Combine(SharedData.Data.Root_Folder_in_LocalData, "Log", "UI", DataCenter.ComponentName));
            Log("UC_UserScenario_1T91 Start");

            // Set early so the scenario handlers accept the programmatic check changes made by the
            // Mode watcher's first load.
            isRadioBottonInit = true;

            FanInfoGrid.Visibility = Visibility.Collapsed;

            C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);

            // The resource key is "Resx_Skin_" plus the theme name; the layout is swapped only
            // when it differs from the one recorded in DataCenter, which is then updated so later
            // controls skip the swap.
            var theType = "Resx_Skin_" + SharedData.API.GetTheme().ToString();

            if (theType != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, theType, this);
                DataCenter.CurrentLayout = theType;
            }

            // Non as a starting point so the first registry read from the watchers replaces both
            // modes.
            OldScenarioMode = UserScenarioModeEnum.Non;
            OldFanMode = FanModeEnum.Non;
            PreviewKeyDown += UC_UserScenario_PreviewKeyDown;
            IsVisibleChanged += UC_UserScenario_IsVisibleChanged;
            LostFocus += UC_UserScenario_LostFocus;
            GotFocus += UC_UserScenario_GotFocus;
            // The Tag of the apply panel carries a bool meaning "a slider has focus";
            // PreviewKeyDown unboxes it with (bool), so it must hold a bool before any key press.
            uxApplySP.Tag = false;

            //EventWatcher Fan
            ManagementEventWatcher WWCheckWatcher_Fan = new ManagementEventWatcher(
            new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
              "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
              @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario'" +
              " AND ValueName='Fan'"));
            // EventArrived is raised on a WMI thread, which is why every watcher handler marshals
            // its control updates through Dispatcher.BeginInvoke.
            WWCheckWatcher_Fan.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_Fan);
            WWCheckWatcher_Fan.Start();
            //first load
            WatcherWolf_EventArrived_Fan(null, null);
            //first User set
            UserFan();

            //EventWatcher
            ManagementEventWatcher WWCheckWatcher = new ManagementEventWatcher(
            new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
              "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
              @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario'" +
              " AND ValueName='Mode'"));
            // The Mode handler checks the matching scenario button; because OldScenarioMode is
            // updated before the check is queued, UxMenu_RB_Checked sees no change and does not
            // write Mode back.
            WWCheckWatcher.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            WWCheckWatcher.Start();
            //first load
            WatcherWolf_EventArrived(null, null);

            //power limit watcher-ac-pl1
            ManagementEventWatcher WWCheckWatcher_pl1 = new ManagementEventWatcher(
            new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
              "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
              @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario'" +
              " AND ValueName='ManualPL1AC'"));
            // PL1 and PL2 are watched through their AC values only; the DC values are written
            // alongside them by the timer tick but are not read back here.
            WWCheckWatcher_pl1.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_PL1);
            WWCheckWatcher_pl1.Start();
            //first load
            WatcherWolf_EventArrived_PL1(null, null);
            //power limit watcher-ac-pl2
            ManagementEventWatcher WWCheckWatcher_pl2 = new ManagementEventWatcher(
            new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
              "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
              @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario'" +
              " AND ValueName='ManualPL2AC'"));
            WWCheckWatcher_pl2.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_PL2);
            WWCheckWatcher_pl2.Start();
            //first load
            WatcherWolf_EventArrived_PL2(null, null);

            // power plane
            var planeValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\" + regeditPath, "PowerPlaneMode", null)?.ToString();
            // Registry.GetValue returns null when the value is absent, and then the three buttons
            // keep whatever state the XAML gave them.
            if (planeValue != null)
            {
                // "1" to "3" select one of the three buttons; any other string clears all three.
                // Checking a button raises PowerPlane_RadioButton_Checked, which sends nothing
                // while isInit is false.
                switch (planeValue)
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

            // Attached after the PL watchers' first loads were queued; those queued loads run
            // later and their value changes go through these handlers, including the debounce
            // timer.
            uxPL1.ValueChanged += uxPL1_ValueChanged;
            uxPL2.ValueChanged += uxPL2_ValueChanged;

            // A 500 ms interval means a burst of slider moves produces one registry write, 500 ms
            // after the last move.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += Timer_Tick_SliderValueChange;

            // From here on, slider changes start the timer and power-plane and over-boost changes
            // are acted on.
            isInit = true;

            // Taller fixed height for the 8-inch model.
            if (API.Is8inchModel())
            {
                this.Height = 1200;
            }
        }

        /// <summary>
        /// Pushes PL2 up so it stays at least m_PL1PL2Gap above PL1: with a gap of 2 and PL2 at 30,
        /// moving PL1 to 29 fails 29 &gt; 28? no, 29 &gt; 28 holds, so PL2 becomes 31. Setting
        /// uxPL2.Value raises uxPL2_ValueChanged, whose own test (31 &lt; 29 + 2) is false, so the
        /// two handlers do not bounce. The push happens even before isInit so the gap holds while
        /// values load.
        /// </summary>
        private void uxPL1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > uxPL2.Value - m_PL1PL2Gap)
            {
                uxPL2.Value = e.NewValue + m_PL1PL2Gap;
            }

            // Only the timer start is gated, so values loaded during construction do not schedule
            // a write.
            if (!isInit)
            {
                return;
            }

            // Reset the timer every time the slider value changes to avoid the last change being missed
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            _timer.Start();
        }

        /// <summary>
        /// Mirror of the PL1 handler: pushes PL1 down to keep the gap. With a gap of 2 and PL1 at
        /// 20, moving PL2 to 21 gives 21 &lt; 22, so PL1 becomes 19, and uxPL1_ValueChanged then
        /// finds 19 &gt; 19 false and leaves PL2 alone.
        /// </summary>
        private void uxPL2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue < uxPL1.Value + m_PL1PL2Gap)
            {
                uxPL1.Value = e.NewValue - m_PL1PL2Gap;
            }

            if (!isInit)
            {
                return;
            }

            // Reset the timer every time the slider value changes to avoid the last change being missed
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            _timer.Start();
        }

        /// <summary>
        /// Reads the slider limits and the PL gap from the section named by the model in an INI
        /// file under Program Files (x86). Any key that is missing, unparsable or zero leaves the
        /// matching limit as it was, and when the file is absent the method returns before changing
        /// anything.
        /// </summary>
        public void GetLimitfromIni(string a_Modelname)
        {
            //[Step1]取得 Program Files (x86) 目錄
            string exeDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            //[Step2]組合出 ini 檔案的完整路徑
            // 例如: "PELRAVEL\PELRAVEL Center M\UserScenarioConfig.ini"
            string iniPath = Path.Combine(exeDir, @"PELRAVEL\PELRAVEL Center M\UserScenarioConfig.ini");

            //[Step3]檢查是否存在
            if (!File.Exists(iniPath))
            {
                // A missing file is only reported on the console; the sliders keep their XAML
                // limits and the gap keeps its current value.
                Console.WriteLine("INI file not found: " + iniPath);
                return;
            }

            Log("GetLimitfromIni : iniPath =" + iniPath);

            IniReader ini = new IniReader(iniPath);
            string strValue;
            double dValue;
            int iValue;

            // PL1 Max
            strValue = ini.GetValue(a_Modelname, "ManualPL1Max", "");
            // double.TryParse uses the current culture, so the decimal separator in the file must
            // match it; an empty default string fails the parse and leaves the limit unchanged.
            if (double.TryParse(strValue, out dValue))
            {
                // Zero is treated as "not configured"; a nonzero value also updates the matching
                // text label next to the slider.
                if (dValue != 0)
                {
                    // WPF coerces Value into the new range, so lowering Maximum below the current
                    // value moves the slider and raises ValueChanged, which applies the gap rule.
                    uxPL1.Maximum = dValue;
                    txt_pl1max.Text = dValue.ToString();
                }
            }

            // PL1 Min
            strValue = ini.GetValue(a_Modelname, "ManualPL1Min", "");
            if (double.TryParse(strValue, out dValue))
            {
                if (dValue != 0)
                {
                    uxPL1.Minimum = dValue;
                    txt_pl1min.Text = dValue.ToString();
                }
            }

            // PL2 Max
            strValue = ini.GetValue(a_Modelname, "ManualPL2Max", "");
            if (double.TryParse(strValue, out dValue))
            {
                if (dValue != 0)
                {
                    uxPL2.Maximum = dValue;
                    txt_pl2max.Text = dValue.ToString();
                }
            }

            // PL2 Min
            strValue = ini.GetValue(a_Modelname, "ManualPL2Min", "");
            if (double.TryParse(strValue, out dValue))
            {
                if (dValue != 0)
                {
                    uxPL2.Minimum = dValue;
                    txt_pl2min.Text = dValue.ToString();
                }
            }

            // PL1PL2Gap
            strValue = ini.GetValue(a_Modelname, "PL1PL2Gap", "");
            // A negative gap is ignored, while 0 is accepted and lets PL1 and PL2 be equal.
            if (int.TryParse(strValue, out iValue))
            {
                if (iValue >= 0)
                {
                    m_PL1PL2Gap = iValue;
                }
            }
        }

        /// <summary>
        /// Runs once per burst because it stops the timer first; it writes only while the manual
        /// scenario is selected, so slider moves in any other mode are not persisted.
        /// </summary>
        private void Timer_Tick_SliderValueChange(object sender, EventArgs e)
        {
            _timer.Stop();

            // Do nothing if Performance mode is not selected
            if (uxMenu_RB.IsChecked != true)
            {
                return;
            }

            // Sync with the first phase
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NativeNamedPipeClient.WriteRegistry(
                NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                regeditPath,
                "ManualPL1AC",
                uxPL1.Value.ToString());

            NativeNamedPipeClient.WriteRegistry(
                NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                regeditPath,
                "ManualPL2AC",
                uxPL2.Value.ToString());

            NativeNamedPipeClient.WriteRegistry(
                NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                regeditPath,
                "ManualPL1DC",
                uxPL1.Value.ToString());

            NativeNamedPipeClient.WriteRegistry(
                NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                regeditPath,
                "ManualPL2DC",
                uxPL2.Value.ToString());

            // For AC
            Thread_Set = new Thread(SetStatus);
            // SetStatus requires a "type;parameter" string; the trailing ';' gives an empty
            // parameter, so the message sent is "Set;ManualCom;".
            Thread_Set.Start($"{nameof(DataCenter.EventType.ManualCom)};");
        }

        /// <summary>
        /// Called from the WMI thread or, with null arguments, from the constructor. An unparsable
        /// value leaves FanIndex at 0; only 1 (auto) and 3 (advanced) change the buttons, and any
        /// other value leaves them as they are. OldFanMode is set before the check is queued, so
        /// the Checked handler compares against the freshly read mode.
        /// </summary>
        private void WatcherWolf_EventArrived_Fan(object sender, EventArrivedEventArgs e)
        {
            var Fan = getReg("Fan");
            int FanIndex = 0;
            int.TryParse(Fan, out FanIndex);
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
                }
            }));
        }

        /// <summary>
        /// Maps the stored Mode to a scenario button: 3 selects the endurance (balanced) button, 4
        /// the manual button and also reloads PL1, and 5 the AI button; other values leave the
        /// buttons untouched.
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var Scenario = getReg("Mode");
            int ScearioIndex = 0;
            int.TryParse(Scenario, out ScearioIndex);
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
                        loadTD_Value();
                        break;
                    case 5:
                        uxAI_RB.IsChecked = true;
                        break;
                }
            }));
        }

        /// <summary>
        /// An unparsable or missing value gives 0, which WPF coerces to the slider's Minimum when
        /// assigned; the assignment runs on the UI thread, so the gap handler and the debounce
        /// timer react to it.
        /// </summary>
        private void WatcherWolf_EventArrived_PL1(object sender, EventArrivedEventArgs e)
        {
            var Scenario = getReg("ManualPL1AC");
            int ScearioIndex = 0;
            int.TryParse(Scenario, out ScearioIndex);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxPL1.Value = ScearioIndex;
            }));
        }

        /// <summary>
        /// Same as the PL1 handler, for ManualPL2AC and the PL2 slider.
        /// </summary>
        private void WatcherWolf_EventArrived_PL2(object sender, EventArrivedEventArgs e)
        {
            var Scenario = getReg("ManualPL2AC");
            int ScearioIndex = 0;
            int.TryParse(Scenario, out ScearioIndex);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxPL2.Value = ScearioIndex;
            }));
        }

        private void WatcherWolf_PowerModeChange(object sender, EventArrivedEventArgs e)
        {
            var PowerMode = getReg("PowerMode");
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (PowerMode)
                {
                    case "AC":
                    case "DC":
                        break;
                }
            }));
        }

        /// <summary>
        /// Unlike the PL1 watcher, this leaves the slider untouched when the stored value is
        /// missing or not an integer.
        /// </summary>
        private void loadTD_Value()
        {
            int ManualPL1AC_value = 0;
            bool state = int.TryParse(getReg("ManualPL1AC"), out ManualPL1AC_value);
            if (state)
            {
                uxPL1.Value = ManualPL1AC_value;
            }
        }

        /// <summary>
        /// While the fan-curve popup is visible the main grid cannot take focus, keeping keyboard
        /// focus inside the popup.
        /// </summary>
        private void UC_PopupGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Boolean isShow = FanInfoGrid.IsVisible;

            //Disable main page
            uxMainGrid.Focusable = !isShow;
        }
        /// <summary>
        /// Re-reads Mode and re-selects and focuses the scenario button each time the control
        /// becomes visible. The work is queued at Input priority, which runs after pending work at
        /// higher priorities such as layout and render, so the button can take focus.
        /// </summary>
        private void UC_UserScenario_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((UserControl)sender).IsVisible)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    String Scenario = getReg("Mode");
                    int ScearioIndex = 0;
                    int.TryParse(Scenario, out ScearioIndex);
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
                    }
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// GotFocus and LostFocus bubble from child elements, so the key-hint panel is shown while
        /// any element inside the control has focus.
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
        /// Tunnels before the children's KeyDown handlers. StackPanel_MouseLeftButtonDown calls it
        /// with both arguments null to mean Escape; every access to e below is guarded by a sender
        /// test first, so the null arguments are never dereferenced.
        /// </summary>
        private void UC_UserScenario_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }

            // Page Up applies the fan curve while the apply panel is shown; the key is not marked
            // handled, so the child KeyDown handlers still see it.
            if (sender != null && e.Key == Key.Prior && uxApplySP.Visibility == Visibility.Visible)
            {
                UxApplySP_MouseLeftButtonDown(null, null);
            }

            if (sender == null || e.Key == Key.Escape)
            {
                // Escape acts only while the key-hint panel is visible, that is, while focus is
                // inside this control.
                if (uxKeySP.Visibility != Visibility.Visible)
                {
                    return;
                }

                // When a slider has focus, Escape returns to the button of its fan group and
                // unchecks that button; sliders 1 to 6 belong to the first group and 7 to 12 to
                // the second, and a PL slider's name matches no case.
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
                        }
                    }
                }
                else if (uxMenu_RB.IsChecked == true)
                {
                    if (FanAuto_RadioButton.IsFocused || FanAdvance_RadioButton.IsFocused || FanAdvance_Button.IsFocused)
                    {
                        FanRadioButton.Focus();
                        return;
                    }

                    if (FanInfoGrid.Visibility == Visibility.Visible)
                    {
                        FanInfoGrid.Visibility = Visibility.Collapsed;
                        FanAdvance_RadioButton.Focus();
                        return;
                    }

                    if (PowerPlane_RadioButton1.IsFocused || PowerPlane_RadioButton2.IsFocused || PowerPlane_RadioButton3.IsFocused)
                    {
                        PowerPlanRadioButton.Focus();
                        return;
                    }

                    // The main UI is told to take over with the UTF-8 bytes of "ReturnToMainUI";
                    // any failure to send is swallowed and focus stays here.
                    try
                    {
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    }
                    catch
                    {
                        // ignored
                    }
                }
                else
                {
                    try
                    {
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Writes Mode "5" only when the scenario actually changes, so repeated clicks on the AI
        /// button send nothing; the apply panel is hidden on the change.
        /// </summary>
        private void UxAI_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
            {
                return;
            }

            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.AI_Engine)
                {
                    OldScenarioMode = UserScenarioModeEnum.AI_Engine;

                    uxApplySP.Visibility = Visibility.Collapsed;

                    // Sync with the first phase
                    NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NativeNamedPipeClient.WriteRegistry(
                        NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                        regeditPath,
                        "Mode",
                        "5");
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A Checked handler, unlike the other two scenario handlers, so it also runs when the Mode
        /// watcher checks the button; the OldScenarioMode comparison stops that case from writing
        /// Mode back. After writing "4" it resends the current power-plane choice, and sends
        /// nothing when no power-plane button is checked.
        /// </summary>
        private void UxMenu_RB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
            {
                return;
            }

            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Manual)
                {
                    OldScenarioMode = UserScenarioModeEnum.Manual;

                    uxApplySP.Visibility = Visibility.Collapsed;

                    // Sync with the first phase
                    NativeNamedPipeClient.WriteRegistry(
                        NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                        regeditPath,
                        "Mode",
                        "4");

                    // For AC
                    string value = null;
                    if (PowerPlane_RadioButton1.IsChecked == true)
                    {
                        value = "1"; 
                    } 
                    else if (PowerPlane_RadioButton2.IsChecked == true)
                    {
                        value = "2";
                    }
                    else if (PowerPlane_RadioButton3.IsChecked == true)
                    {
                        value = "3";
                    }

                    if (value != null)
                    {
                        Thread_Set = new Thread(SetStatus);
                        Thread_Set.Start($"{nameof(DataCenter.EventType.PowerPlaneChange)};{value}");
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Writes Mode "3" for the balanced scenario, again only when the scenario changes.
        /// </summary>
        private void uxEndurance_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
            {
                return;
            }

            try
            {
                if (OldScenarioMode != UserScenarioModeEnum.Balanced)
                {
                    OldScenarioMode = UserScenarioModeEnum.Balanced;

                    uxApplySP.Visibility = Visibility.Collapsed;

                    // Sync with the first phase
                    NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NativeNamedPipeClient.WriteRegistry(
                        NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                        regeditPath,
                        "Mode",
                        "3");
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Shared KeyDown handler for the radio buttons, which picks behaviour by element name, so
        /// the strings must match the XAML names. Page Down and Page Up are marked handled so the
        /// buttons do not act on them; the control's PreviewKeyDown has already seen Page Up by
        /// then.
        /// </summary>
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }

            RadioButton currentButton = (RadioButton)sender;

            if (e.Key == Key.Next || e.Key == Key.Prior)
            {
                e.Handled = true;
            }

            // Enter checks the focused button and, in manual mode, moves one level in: the TDP
            // button to the PL1 button, PL1/PL2 buttons to their sliders, the fan button to the
            // auto option, a fan-group button to its first slider, and the power-plane button to
            // its first option.
            if (e.Key == Key.Return)
            {
                currentButton.IsChecked = true;

                if (uxMenu_RB.IsChecked == true)
                {
                    if (currentButton.Name == "TDPRadioButton")
                    {
                        // Enter immersive TDP mode
                        PL1RadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PL1RadioButton")
                    {
                        // Focus on the PL1 slider
                        uxPL1.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PL2RadioButton")
                    {
                        // Focus on the PL2 slider
                        uxPL2.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "FanRadioButton")
                    {
                        // Enter immersive Fan mode
                        FanAuto_RadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "uxAdvanced_Fan1")
                    {
                        // Focus on the 1st slider
                        uxSlider1.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "uxAdvanced_Fan2")
                    {
                        // Focus on the 7th slider
                        uxSlider7.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PowerPlanRadioButton")
                    {
                        // Focus on the Power Plane Mode 1
                        PowerPlane_RadioButton1.Focus();
                        MoveToFocUIElement(e);
                    }
                }
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // Left and Right among the scenario buttons follow their order in uxScenarioSP
                // without wrapping: at index 0 Left finds no neighbour and, at the last index,
                // Right finds none, so the key is left unhandled.
                if (currentButton.Name == "uxAI_RB" || currentButton.Name == "uxEndurance_RB" || currentButton.Name == "uxMenu_RB")
                {
                    RadioButton currentRadioButton = sender as RadioButton;
                    int currentIndex = uxScenarioSP.Children.IndexOf(currentRadioButton);

                    RadioButton nextRadioButton = null;

                    if (e.Key == Key.Left)
                    {
                        // Find the previous RadioButton
                        if (currentIndex > 0)
                        {
                            nextRadioButton = uxScenarioSP.Children[currentIndex - 1] as RadioButton;
                        }
                    }
                    else if (e.Key == Key.Right)
                    {
                        // Find the next RadioButton
                        if (currentIndex < uxScenarioSP.Children.Count - 1)
                        {
                            nextRadioButton = uxScenarioSP.Children[currentIndex + 1] as RadioButton;
                        }
                    }

                    // MoveToFocUIElement runs before the explicit Focus call, so the final focus
                    // is the neighbour button, while the traversal decides whether the key is
                    // marked handled.
                    if (nextRadioButton != null)
                    {
                        // Focus the new RadioButton
                        MoveToFocUIElement(e);
                        nextRadioButton.Focus();
                    }
                }
                else if (uxMenu_RB.IsChecked == true)
                {
                    // Horizontal pairs toggle: power plane and fan, fan group 1 and 2, PL1 and
                    // PL2. Switching fan group also unchecks the target group's button.
                    if (currentButton.Name == "PowerPlanRadioButton")
                    {
                        FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "FanRadioButton")
                    {
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "uxAdvanced_Fan1")
                    {
                        uxAdvanced_Fan2.Focus();
                        MoveToFocUIElement(e);
                        uxAdvanced_Fan2.IsChecked = false;
                    }
                    else if (currentButton.Name == "uxAdvanced_Fan2")
                    {
                        uxAdvanced_Fan1.Focus();
                        MoveToFocUIElement(e);
                        uxAdvanced_Fan1.IsChecked = false;
                    }
                    else if (currentButton.Name == "PL1RadioButton")
                    {
                        PL2RadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PL2RadioButton")
                    {
                        PL1RadioButton.Focus();
                        MoveToFocUIElement(e); 
                    }
                    else if (currentButton.Name == "FanAuto_RadioButton" && e.Key == Key.Left)
                    {
                        FanAdvance_Button.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "FanAdvance_RadioButton" && e.Key == Key.Right && FanAdvance_Button.IsEnabled == false)
                    {
                        FanAuto_RadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PowerPlane_RadioButton1")
                    {
                        if (e.Key == Key.Right)
                        {
                            PowerPlane_RadioButton2.Focus();
                        }
                        else
                        {
                            PowerPlane_RadioButton3.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PowerPlane_RadioButton2")
                    {
                        if (e.Key == Key.Right)
                        {
                            PowerPlane_RadioButton3.Focus();
                        }
                        else
                        {
                            PowerPlane_RadioButton1.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PowerPlane_RadioButton3")
                    {
                        if (e.Key == Key.Right)
                        {
                            PowerPlane_RadioButton1.Focus();
                        }
                        else
                        {
                            PowerPlane_RadioButton2.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                // Up from a scenario button leaves the row: to the over-boost checkbox when
                // OverBoostSup is set, otherwise by the panel's own upward traversal.
                if (currentButton.Name == "uxAI_RB" || currentButton.Name == "uxEndurance_RB" || currentButton.Name == "uxMenu_RB")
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
                else if (uxMenu_RB.IsChecked == true)
                {
                    // In manual mode Up returns from an inner level to its parent; from the TDP
                    // button it scrolls to the top and goes back to the manual scenario button.
                    if (currentButton.Name == "FanRadioButton" || currentButton.Name == "PowerPlanRadioButton")
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PL1RadioButton" || currentButton.Name == "PL2RadioButton")
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "FanAuto_RadioButton" || currentButton.Name == "FanAdvance_RadioButton")
                    {
                        FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "uxAdvanced_Fan1" || currentButton.Name == "uxAdvanced_Fan2")
                    {
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "TDPRadioButton")
                    {
                        uxInfioSV.ScrollToVerticalOffset(0);
                        uxMenu_RB.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "PowerPlane_RadioButton1" || currentButton.Name == "PowerPlane_RadioButton2" || currentButton.Name == "PowerPlane_RadioButton3")
                    {
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                }
                // Runs for every Up on a radio button, so the info scroll viewer returns to its
                // top whatever branch ran above.
                uxInfioSV.ScrollToVerticalOffset(0);
            }
            else if (e.Key == Key.Down)
            {
                // With the AI scenario checked, Down from any radio button goes to the
                // advanced-settings button.
                if (uxAI_RB.IsChecked == true)
                {
                    uxAdvSetBtn.Focus();
                    MoveToFocUIElement(e);
                }
                else if(uxMenu_RB.IsChecked == true)
                {
                    // Down order in manual mode: scenario row to TDP, TDP to power plane, fan
                    // button to the first fan group only when TDP is checked, and either fan group
                    // to the default button.
                    if(currentButton.Name == "uxAI_RB" || currentButton.Name == "uxEndurance_RB" || currentButton.Name == "uxMenu_RB")
                    {
                        if (uxMenu_RB.IsChecked == true)
                        {
                            TDPRadioButton.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name.Contains("TDPRadioButton"))
                    {
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    
                    else if (currentButton.Name.Contains("FanRadioButton"))
                    {
                        if (TDPRadioButton.IsChecked == true)
                        {
                            uxAdvanced_Fan1.Focus();
                        }
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name.Contains("uxAdvanced_Fan"))
                    {
                        uxDefaultBtn.Focus();
                        MoveToFocUIElement(e);
                    }
                    else if (currentButton.Name == "RadioButton_8W" || currentButton.Name == "RadioButton_17W" || currentButton.Name == "RadioButton_30W" || currentButton.Name == "FanAuto_RadioButton" || currentButton.Name == "FanAdvance_RadioButton")
                    {
                        MoveToFocUIElement(e);
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape on a radio button steps back one level: fan options to the fan button,
                // fan-group buttons close the popup, fan/TDP buttons return to the scenario row at
                // the top, PL buttons to TDP, and power-plane options to the power-plane button.
                if (currentButton.Name == "FanAuto_RadioButton" || currentButton.Name == "FanAdvance_RadioButton")
                {
                    FanRadioButton.Focus();
                    MoveToFocUIElement(e);
                }
                else if (currentButton.Name == "uxAdvanced_Fan1" || currentButton.Name == "uxAdvanced_Fan2")
                {
                    FanInfoGrid.Visibility = Visibility.Collapsed;
                    FanAdvance_RadioButton.Focus();
                    MoveToFocUIElement(e);
                }
                else if (currentButton.Name == "FanRadioButton" || currentButton.Name == "TDPRadioButton")
                {
                    uxInfioSV.ScrollToVerticalOffset(0);
                    uxMenu_RB.Focus();
                    MoveToFocUIElement(e);
                }
                else if (currentButton.Name == "PL1RadioButton" || currentButton.Name == "PL2RadioButton")
                {
                    TDPRadioButton.Focus();
                    MoveToFocUIElement(e);
                }
                else if (currentButton.Name == "PowerPlane_RadioButton1" || currentButton.Name == "PowerPlane_RadioButton2" || currentButton.Name == "PowerPlane_RadioButton3")
                {
                    PowerPlanRadioButton.Focus();
                    MoveToFocUIElement(e);
                }
            }
        }

        /// <summary>
        /// Moves focus from the currently focused element in the First direction and marks the key
        /// handled only when the move succeeds; when it fails the key keeps its default handling.
        /// Callers usually set focus explicitly just before calling it.
        /// </summary>
        private void MoveToFocUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.First);
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern in the Next direction.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern in the Left direction.
        /// </summary>
        private void MoveToBreakUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Left);
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Shared by radio buttons, buttons and the checkbox; the focused element is stored in the
        /// Tag of the Enter hint so a click on that hint can replay Enter for it. A checkbox shows
        /// the "select" hint text and every other element the "enter" text.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = sender;
            if (sender is System.Windows.Controls.CheckBox)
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
        /// Clears the stored element so the Enter hint does nothing once focus has left.
        /// </summary>
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Visibility = Visibility.Collapsed;
            uxEnterSP.Tag = null;
        }

        /// <summary>
        /// Applies the fan curve only in manual mode; the null sender makes UxApplyBtn_Click leave
        /// the fan popup open.
        /// </summary>
        private void UxApplySP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (uxMenu_RB.IsChecked == true)
            {
                UxApplyBtn_Click(null, null);
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the Escape hint reuses the key handler through its null-sender path,
            // which acts as Escape.
            UC_UserScenario_PreviewKeyDown(null, null);
        }

        /// <summary>
        /// Replays Enter for the element stored by RadioButton_GotFocus. Unlike the keyboard path,
        /// TDP goes straight to the PL1 slider here; a stored checkbox toggles the over-boost
        /// checkbox, and anything else is treated as a Button.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is RadioButton)
                {
                    var radioButton = uxEnterSP.Tag as RadioButton;
                    radioButton.IsChecked = true;
                    radioButton.Focus();

                    if (uxMenu_RB.IsChecked == true)
                    {
                        switch (radioButton.Name)
                        {
                            case "TDPRadioButton":
                                uxPL1.Focus();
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
                        }
                    }
                }
                else if (uxEnterSP.Tag is CheckBox)
                {
                    // Toggling raises UxAiCB_Checked or UxAiCB_Unchecked, which open the
                    // confirmation dialog.
                    uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                }
                else
                {
                    var button = uxEnterSP.Tag as Button;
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
                        case "FanAdvance_Button":
                            FanAdvance_Button_Click(null, null);
                            break;
                    }
                }
            }
        }

        private void UxAdvSetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the main UI to forward to the AI engine component; the message is built
                // with nameof, giving "ForwardToComponent;AiEngine", and send failures are
                // swallowed.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes($"{nameof(API.ActionType.ForwardToComponent)};{nameof(ModuleType.AiEngine)}"));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Left and Right cycle the three popup buttons as a ring: Right goes default, apply,
        /// cancel, default; Left goes the other way. From the advanced-fan button only Right is
        /// handled, moving to the auto option.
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
                }
            }
            else if (e.Key == Key.Up)
            {
                // Up from the default or apply button returns to the second fan-group button and
                // unchecks it; Up from the advanced-settings button returns to the AI scenario
                // button.
                switch (button.Name)
                {
                    case "uxDefaultBtn":
                    case "uxApplyBtn":
                    case "uxAdvSetBtn":
                        switch (button.Name)
                        {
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
                        }
                        break;
                    case "FanAdvance_Button":
                        FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                }
            }
            else if (e.Key == Key.Down)
            {
                switch (button.Name)
                {
                    case "FanAdvance_Button":
                        MoveToFocUIElement(e);
                        break;
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape on any button closes the fan popup and returns to the advanced-fan
                // option.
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
        /// Runs on the background thread. The argument must be "eventType;parameter": "ManualCom;"
        /// splits into "ManualCom" and "", and "Set;ManualCom;" is sent as UTF-8. A string without
        /// ';' makes splitData[1] throw on that thread, so every caller appends the separator.
        /// </summary>
        private void SetStatus(object obj)
        {
            var strData = obj as string;
            var splitData = strData.Split(';');
            var eventType = splitData[0];
            var parameter = splitData[1];
            var data = Encoding.UTF8.GetBytes(string.Join(";", nameof(API.FuncType.Set), eventType, parameter));
            DataCenter.componentLoader.SendData(data);
        }

        private void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks that a slider has focus, which the Escape branch of PreviewKeyDown tests
            // before reading SliderFocus.
            uxApplySP.Tag = true;
            SliderFocus = sender;
        }

        private void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            uxApplySP.Tag = false;
        }

        /// <summary>
        /// Remaps the arrow keys by slider kind: fan sliders change value with Up/Down and move
        /// between sliders with Left/Right, while the PL sliders change value with Left/Right and
        /// leave upward with Up. Arrow keys are marked handled, so Down on a PL slider does
        /// nothing.
        /// </summary>
        private void Slider_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }

            var sl_Obj = sender as Slider;
            if (sl_Obj == null)
            {
                return;
            }
            
            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        // INCREASE value by SmallChange for FAN sliders
                        if (sl_Obj.Value < sl_Obj.Maximum)
                        {
                            // A fan slider at 40 with a SmallChange of 5 goes to 45; the Maximum
                            // test stops further increases, and WPF coerces any overshoot to
                            // Maximum.
                            sl_Obj.Value += sl_Obj.SmallChange;
                        }
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        // MOVE focus up to TDP RadioButton for PL sliders
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    break;

                case Key.Down:
                    e.Handled = true;
                    if ((IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name)))
                    {
                        // DECREASE value by SmallChange for FAN sliders
                        if (sl_Obj.Value > sl_Obj.Minimum)
                        {
                            sl_Obj.Value -= sl_Obj.SmallChange;
                        }
                    }
                    break;

                case Key.Left:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        // MOVE to previous slider for FAN sliders
                        MoveFocusToAdjacentSlider(sl_Obj, "Left");
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        // DECREASE value by SmallChange for PL sliders
                        if (sl_Obj.Value > sl_Obj.Minimum)
                        {
                            sl_Obj.Value -= sl_Obj.SmallChange;
                        }
                    }
                    break;

                case Key.Right:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        // MOVE to next slider for FAN sliders
                        MoveFocusToAdjacentSlider(sl_Obj, "Right");
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        // INCREASE value by SmallChange for PL sliders
                        if (sl_Obj.Value < sl_Obj.Maximum)
                        {
                            sl_Obj.Value += sl_Obj.SmallChange;
                        }
                    }
                    break;

                case Key.Enter:
                case Key.Prior: // Pg-Up
                    e.Handled = true;
                    // Enter and Page Up apply the fan curve only while advanced fan mode is
                    // checked, and UxApplySP_MouseLeftButtonDown also requires the manual
                    // scenario.
                    if (FanAdvance_RadioButton.IsChecked == true)
                    {
                        UxApplySP_MouseLeftButtonDown(null, null);
                    }
                    break;

                case Key.Escape:
                    // Escape on a PL slider returns to the TDP button; fan sliders are handled by
                    // HandleEscapeKey, which ignores PL slider names.
                    if (IsTDPSlider(sl_Obj.Name))
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    e.Handled = true;
                    HandleEscapeKey(sl_Obj);
                    break;

                case Key.Next: // Pg-Down
                case Key.End:
                case Key.Home:
                    // Let Default behavior be handled by the Slider's base implementation.
                    break;
            }
        }

        /// <summary>
        /// Moves focus within two rows of six fan sliders, wrapping inside each row: from uxSlider1
        /// (index 0) Left goes to index 5, uxSlider6; from uxSlider12 (index 11) Right goes to
        /// index 6, uxSlider7. Names not in the list are ignored, and the target is found with
        /// FindName in this control's name scope.
        /// </summary>
        private void MoveFocusToAdjacentSlider(Slider currentSlider, string direction)
        {
            // List of slider names in order
            List<string> sliderOrder = new List<string>
            {
                "uxSlider1",
                "uxSlider2",
                "uxSlider3",
                "uxSlider4",
                "uxSlider5",
                "uxSlider6",
                "uxSlider7",
                "uxSlider8",
                "uxSlider9",
                "uxSlider10",
                "uxSlider11",
                "uxSlider12"
            };

            int currentIndex = sliderOrder.IndexOf(currentSlider.Name);
            if (currentIndex == -1)
            {
                return; // Currently focused slider is not in the list
            }

            int nextIndex = -1;
            if (direction == "Left")
            {
                // Handle wrap-around for left
                if (currentIndex == 0 || currentIndex == 6)
                {
                    nextIndex = currentIndex + 5;
                }
                else
                {
                    nextIndex = currentIndex - 1;
                }
            }
            else if (direction == "Right")
            {
                // Handle wrap-around for right
                if (currentIndex == 5 || currentIndex == 11)
                {
                    nextIndex = currentIndex - 5;
                }
                else
                {
                    nextIndex = currentIndex + 1;
                }
            }

            if (nextIndex != -1 && nextIndex < sliderOrder.Count)
            {
                string nextSliderName = sliderOrder[nextIndex];
                Slider nextSlider = FindName(nextSliderName) as Slider;
                if (nextSlider != null)
                {
                    nextSlider.Focus();
                }
            }
        }

        private void HandleEscapeKey(Slider sl_Obj)
        {
            // Only in advanced fan mode does Escape from a fan slider go back to its group button,
            // which is unchecked.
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

        /// <summary>
        /// The name lists here must match the XAML slider names; the same names are used by
        /// MoveFocusToAdjacentSlider and the Escape branch of PreviewKeyDown.
        /// </summary>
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

        private bool IsTDPSlider(string sliderName)
        {
            List<string> TDPSliders = new List<string> { "uxPL1", "uxPL2" };
            return TDPSliders.Contains(sliderName);
        }

        private void UxSlider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// A Checked handler, so it runs both on user input and when the Fan watcher checks the
        /// button; OldFanMode keeps it from writing "1" back when that mode was just read. On a
        /// real change it writes Fan "1" and sends ExtremeFanCom.
        /// </summary>
        private void FanAuto_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OldFanMode != FanModeEnum.Auto)
            {
                OldFanMode = FanModeEnum.Auto;

                // Sync with the first phase
                NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NativeNamedPipeClient.WriteRegistry(
                    NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                    regeditPath,
                    "Fan",
                    "1");

                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start($"{nameof(DataCenter.EventType.ExtremeFanCom)};");
            }
        }

        /// <summary>
        /// Same as the auto handler, writing Fan "3" for the advanced mode.
        /// </summary>
        private void FanAdvance_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (OldFanMode != FanModeEnum.Advanced)
            {
                OldFanMode = FanModeEnum.Advanced;

                // Sync with the first phase
                NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NativeNamedPipeClient.WriteRegistry(
                    NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                    regeditPath,
                    "Fan",
                    "3");

                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start($"{nameof(DataCenter.EventType.ExtremeFanCom)};");
            }
        }

        /// <summary>
        /// Focus is requested both before and after the popup is made visible.
        /// </summary>
        private void FanAdvance_Button_Click(object sender, RoutedEventArgs e)
        {
            uxAdvanced_Fan1.Focus();

            //Show FanInfoGrid
            FanInfoGrid.Visibility = Visibility.Visible;
            uxAdvanced_Fan1.Focus();
        }

        private void UxAC_PL1_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch handled stops it from routing further up from this element.
            e.Handled = true;
        }

        /// <summary>
        /// Loads the Default_Fan curve into the sliders and writes it as High_Fan, so the stored
        /// user curve becomes the default one.
        /// </summary>
        private void defalutFan()
        {
            var reg = getReg("Default_Fan");
            setUI_Fan(reg);

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NativeNamedPipeClient.WriteRegistry(
              NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
              regeditPath,
              "High_Fan",
              reg);
        }

        /// <summary>
        /// Reads a value from the key in DataCenter.RegStging_Get and returns "" when it is
        /// missing. A missing key makes Registry.GetValue return null, whose ToString throws; that
        /// exception is caught and the empty string returned.
        /// </summary>
        private static String getReg(String Key)
        {
            string queryString = "";
            try
            {
                queryString = Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch (Exception)
            {
            }
            return queryString;
        }

        /// <summary>
        /// Shows the stored user curve (High_Fan) on the sliders.
        /// </summary>
        private void UserFan()
        {
            var reg = getReg("High_Fan");
            setUI_Fan(reg);
        }

        private void setUI_Fan(string FanValue)
        {
            // Expects the semicolon list written by UxApplyBtn_Click; fields 0 to 5 go to the
            // first fan group and 6 to 11 to the second. An empty string splits into one element
            // and leaves the sliders unchanged.
            string[] FanValue_Data = FanValue.Split(';');
            if (FanValue_Data.Count() > 8)
            {
                uxSlider1.Value = int.Parse(FanValue_Data[0]);
                uxSlider2.Value = int.Parse(FanValue_Data[1]);
                uxSlider3.Value = int.Parse(FanValue_Data[2]);
                uxSlider4.Value = int.Parse(FanValue_Data[3]);
                uxSlider5.Value = int.Parse(FanValue_Data[4]);
                uxSlider6.Value = int.Parse(FanValue_Data[5]);
                uxSlider7.Value = int.Parse(FanValue_Data[6]);
                uxSlider8.Value = int.Parse(FanValue_Data[7]);
                uxSlider9.Value = int.Parse(FanValue_Data[8]);
                uxSlider10.Value = int.Parse(FanValue_Data[9]);
                uxSlider11.Value = int.Parse(FanValue_Data[10]);
                uxSlider12.Value = int.Parse(FanValue_Data[11]);
            }
        }

        /// <summary>
        /// Restores the default curve and sends ExtremeAdvancedCom.
        /// </summary>
        private void UxDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            defalutFan();

            // Send for second and third phase
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start($"{nameof(DataCenter.EventType.ExtremeAdvancedCom)};");

            uxApplySP.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Joins the twelve slider values as "v1;v2;...;v12;" with a trailing separator, writes
        /// them as High_Fan, then sends ExtremeAdvancedCom. A null sender (keyboard or hint-panel
        /// path) keeps the popup open; a real button click closes it.
        /// </summary>
        private void UxApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            var slider_1 = uxSlider1.Value.ToString() + ";";
            slider_1 += uxSlider2.Value.ToString() + ";";
            slider_1 += uxSlider3.Value.ToString() + ";";
            slider_1 += uxSlider4.Value.ToString() + ";";
            slider_1 += uxSlider5.Value.ToString() + ";";
            slider_1 += uxSlider6.Value.ToString() + ";";
            slider_1 += uxSlider7.Value.ToString() + ";";
            slider_1 += uxSlider8.Value.ToString() + ";";
            slider_1 += uxSlider9.Value.ToString() + ";";
            slider_1 += uxSlider10.Value.ToString() + ";";
            slider_1 += uxSlider11.Value.ToString() + ";";
            slider_1 += uxSlider12.Value.ToString() + ";";

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NativeNamedPipeClient.WriteRegistry(
              NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
              regeditPath,
              "High_Fan",
              slider_1);


            // Send for second and third phase
            Thread_Set = new Thread(SetStatus);
            Thread_Set.Start($"{nameof(DataCenter.EventType.ExtremeAdvancedCom)};");

            //Hide FanInfoGrid
            if (sender != null)
            {
                FanInfoGrid.Visibility = Visibility.Collapsed;
                FanAdvance_RadioButton.Focus();
            }

            // Cancel App rectangle visibility
            uxApplySP.Visibility = Visibility.Collapsed;
        }

        private void UxEndurance_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }
        }

        /// <summary>
        /// Closes the popup without writing anything; the sliders keep any values edited since the
        /// last apply.
        /// </summary>
        private void UxCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            //Hide FanInfoGrid
            FanInfoGrid.Visibility = Visibility.Collapsed;
            FanAdvance_RadioButton.Focus();
        }

        /// <summary>
        /// Asks for confirmation in a modal dialog owned by the main window; on OK it sends
        /// OverBoostOn. On refusal it flips the checkbox back while isInit is false, so
        /// UxAiCB_Unchecked returns at once instead of opening another dialog.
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
                //For AC
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start($"{nameof(DataCenter.EventType.OverBoostOn)};");
            }
            else
            {
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                //Delay
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Mirror of the checked handler for turning over-boost off, sending OverBoostOff on OK and
        /// re-checking the box on refusal.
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
                Thread_Set.Start($"{nameof(DataCenter.EventType.OverBoostOff)};");
            }
            else
            {
                isInit = false;
                uxOverBoostCB.IsChecked = !uxOverBoostCB.IsChecked;
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        private void UxOverBoostCB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            if (e.Key == Key.Return)
            {
                // Enter toggles the checkbox, which runs the Checked or Unchecked handler and its
                // dialog.
                checkBox.IsChecked = !checkBox.IsChecked;
            }
            else if (e.Key == Key.Up)
            {
                uxScenarioSP.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
            else if (e.Key == Key.Down)
            {
                uxAI_RB.Focus();
                MoveToFocUIElement(e);
            }
        }

        private void uxAI_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }
        }

        private void uxMenu_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }            
        }

        /// <summary>
        /// Appends one line to a text file in a fixed log folder under Program Files (x86),
        /// creating the folder on first use. Non-empty text is prefixed with a "yyyy/MM/dd
        /// HH:mm:ss.fff" timestamp, an empty string writes a blank line, and any I/O failure is
        /// swallowed.
        /// </summary>
        public static void WriteLog(string sLog)
        {
            try
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolderOption.None) + @"\MSI\NormeLor\Log\UI\UserScenario";
                if (sLog == "")
                {
                    sLog = "\n";
                }
                else
                {
                    sLog = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + sLog;
                }

                if (!System.IO.Directory.Exists(strPath))
                {
                    System.IO.Directory.CreateDirectory(strPath);
                }
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(strPath + @"\MonitorPerformance.txt", true))
                {
                    writer.WriteLine(sLog);
                }
            }
            catch (Exception)
            {
            }
        }

        #region CPU Core Control
        /// <summary>
        /// Creates counters for processor instances "0" to "13". The first NextValue call on a rate
        /// counter returns 0, so it is called once here so that a later read returns a real value.
        /// </summary>
        private void InitCpuCounters()
        {
            int cpuCount = 14;
            cpuCounters = new PerformanceCounter[cpuCount];
            for (int i = 0; i < cpuCount; i++)
            {
                cpuCounters[i] = new PerformanceCounter("Processor", "% Processor Time", i.ToString());
                cpuCounters[i].NextValue();
            }
        }

        /// <summary>
        /// Applies one mask to every process it can change; bit i of the mask allows logical CPU i.
        /// The System process and process 0 are skipped, and processes that refuse the change or
        /// have exited throw and are passed over.
        /// </summary>
        private void SetAffinityForAllProcesses(long mask)
        {
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    if (proc.ProcessName == "System" || proc.Id == 0)
                        continue;

                    proc.ProcessorAffinity = (IntPtr)mask;
                }
                catch
                {
                    // 捕捉被保護或無權限的行程
                }
            }

            ShowMaskInfo(mask);
        }

        private void ShowMaskInfo(long mask)
        {
            // Lists the CPUs whose bits are set, among bits 0 to 13: a mask of 0b101 gives "CPU0,
            // CPU2".
            var cpus = Enumerable.Range(0, 14)
                                 .Where(i => (mask & (1L << i)) != 0)
                                 .Select(i => $"CPU{i}");
            string msg = string.Join(", ", cpus);
        }

        private void Auto_Click(object sender, RoutedEventArgs e)
        {
            // Bits 0 to 13 set, allowing all fourteen logical CPUs.
            long forceNoNPU = 0b_0011_1111_1111_1111;  // CPU0–CPU13
            SetAffinityForAllProcesses(forceNoNPU);
        }

        private void Pcore_Click(object sender, RoutedEventArgs e)
        {
            // P core: CPU0–CPU1
            long mask = 0b_0000_0000_0000_0011;
            SetAffinityForAllProcesses(mask);
        }

        private void Ecore_Click(object sender, RoutedEventArgs e)
        {
            // E core: CPU2–CPU13
            long mask = 0b_0011_1111_1111_1100;
            SetAffinityForAllProcesses(mask);
        }

        private void EcoreFirst_Click(object sender, RoutedEventArgs e)
        {
            // E core : CPU0 CPU2~CPU13
            long mask = 0b_0011_1111_1111_1101;
            SetAffinityForAllProcesses(mask);
        }

        /// <summary>
        /// An empty selection shows a message and leaves affinities unchanged, because a mask of 0
        /// would allow no CPU.
        /// </summary>
        private void Customize_Click(object sender, RoutedEventArgs e)
        {
            long custMask = BuildMaskFromCheckbox();
            if (custMask == 0)
            {
                MessageBox.Show("請至少勾選一個 CPU core");
                return;
            }
            SetAffinityForAllProcesses(custMask);
        }

        /// <summary>
        /// Checkboxes named cb0 to cb13 map to bits 0 to 13, and missing names are skipped: with
        /// cb0 and cb3 checked the mask is 0b1001, which is 9.
        /// </summary>
        private long BuildMaskFromCheckbox()
        {
            long mask = 0;
            for (int i = 0; i <= 13; i++)
            {
                var cb = (CheckBox)FindName($"cb{i}");
                if (cb != null && cb.IsChecked == true)
                    mask |= (1L << i);
            }
            return mask;
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it requeues itself on the dispatcher, so the
        /// write happens later and asynchronously. The file name is switched when it does not
        /// contain today's "yyyy-MM-dd", so logs roll daily as
        /// "&lt;component&gt;_&lt;date&gt;.log"; write failures go to the console.
        /// </summary>
        internal void Log(string log, bool showOnScreen = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<string, bool>(Log), log, showOnScreen);
                return;
            }
            try
            {
                //check logwriter filename: filename might only be created at Info component starting (before that CPU type has not been checked)
                var date = DateTime.Now.ToString("yyyy-MM-dd");
                if (!LogToFile.GetFilename().Contains(date))
                {
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + date + ".log");
                }

                LogToFile.WriteLine(log);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Ignored until isInit is true, so the constructor's initial check sends nothing.
        /// Otherwise the button's Tag, as a string, is sent as the parameter of a PowerPlaneChange
        /// event.
        /// </summary>
        private void PowerPlane_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
            {
                return;
            }

            var radioButton = sender as RadioButton;
            if (radioButton?.Tag != null)
            {
                string value = radioButton.Tag.ToString();
                Thread_Set = new Thread(SetStatus);
                Thread_Set.Start($"{nameof(DataCenter.EventType.PowerPlaneChange)};{value}");
            }
        }
    }
}
