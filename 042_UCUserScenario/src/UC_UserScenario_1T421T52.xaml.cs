/*
 * Backs a WPF panel where the user picks a scenario mode, sets the PL1 and PL2 sliders, picks a
 * fan mode, edits twelve fan curve sliders and picks a power plane, all of it usable from the
 * keyboard. The state lives in HKLM registry values. The constructor reads them once and starts
 * WMI registry watchers, and these push later outside changes into the controls through the
 * Dispatcher. User changes flow the other way: handlers write registry values through the named
 * pipe client, and SetStatus sends a "Set;item;index" message to the component loader on a new
 * thread. OldScenarioMode and OldFanMode hold the last mode seen, so a control checked by a
 * watcher update does not write the same value back, and the static isInit flag holds handlers off
 * until construction ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SharedData;
using Microsoft.Win32;
using System.IO;
using NamedPipeClientLib;
using System.Management;
using System.Threading;
using System.Windows.Threading;
using SharedData.Model;
using UC_Dynamic;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Ink;
using static System.Collections.Specialized.BitVector32;
using System.Windows.Media.Converters;

namespace UC_UserScenario
{
    /// <summary>
    /// UC_UserScenario.xaml 的互動邏輯
    /// </summary>
    public partial class UC_UserScenario_1T421T52 : UserControl
    {       
        /// <summary>
        /// Writes log lines. The constructor sets the folder, and Log picks the file name per day.
        /// </summary>
        private readonly LogWriter LogToFile = new LogWriter();
        /// <summary>
        /// Holds only the most recently started SetStatus thread. Each send starts a fresh thread,
        /// and earlier ones are not tracked.
        /// </summary>
        internal System.Threading.Thread Thread_Set;
        /// <summary>
        /// Minimum distance the slider handlers keep between PL1 and PL2. It starts at 1, and
        /// GetLimitfromIni can replace it with a non-zero PL1PL2Gap value.
        /// </summary>
        private int m_PL1PL2Gap = 1;

        /// <summary>
        /// Last slider that got focus. Escape uses its name to choose which fan group button to
        /// return to. Slider_LostFocus clears the Tag flag but leaves this set.
        /// </summary>
        private object SliderFocus = null;
        /// <summary>
        /// Last scenario mode written or read from the registry. The mode handlers compare against
        /// it, so a button checked by a registry update does not write the same mode back.
        /// </summary>
        public UserScenarioModeEnum OldScenarioMode;
        public FanModeEnum OldFanMode;
        /// <summary>
        /// Key path relative to HKLM, used by every WriteRegistry call. The watchers and getReg
        /// reach the same values through their own strings.
        /// </summary>
        const string regeditPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        string _nanoPenUrl = @"https://www.vendor.example/Landing/nano-pen";
        /// <summary>
        /// When true, Up from the scenario row goes to the over boost checkbox instead of moving
        /// focus out of the row.
        /// </summary>
        bool OverBoostSup = false;
        /// <summary>
        /// Static, so all instances share it. The mode handlers return early while it is false.
        /// </summary>
        static bool isRadioBottonInit;
        /// <summary>
        /// Static gate for the slider, power plane and checkbox handlers. It becomes true at the
        /// end of the constructor and is cleared briefly while a declined checkbox change is
        /// undone.
        /// </summary>
        static bool isInit;
        /// <summary>
        /// Confirmation dialog for the over boost checkbox. A new one is created for each change.
        /// </summary>
        MessWin mw = null;
        /// <summary>
        /// Debounce timer for the PL sliders. Each value change restarts it, and only a 500 ms
        /// pause lets the tick write the values.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Order matters here. The log path is set before the first Log call, each watcher is
        /// started and its handler then called once to load the current value, and isInit is set
        /// last so the startup checks send no commands.
        /// </summary>
        public UC_UserScenario_1T421T52()
        {
            InitializeComponent();
            // Log folder is the local data root plus Log\UI\ and the component name.
            LogToFile.SetPath((((System.IO.Path.Combine(SharedData.Data.Root_Folder_in_LocalData, "Log", "UI", DataCenter.ComponentName)))));
            Log("UC_UserScenario_1T421T52 Start", true);
            isRadioBottonInit = true;
            FanInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
            // Initialize
            UC_Dynamic.C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);
            // Resource key of the current theme. The layout resources are swapped only when it
            // differs from the applied one, and DataCenter.CurrentLayout is updated so the next
            // comparison matches.
            string currentLayout = "Resx_Skin_" + API.GetTheme();
            if (currentLayout != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, currentLayout, this);
                DataCenter.CurrentLayout = currentLayout;
            }

            // Both remembered modes start at Non so that the first registry reads below set them.
            this.OldScenarioMode = UserScenarioModeEnum.Non;
            this.OldFanMode = FanModeEnum.Non;

            // Preview keys reach this handler before any child, so the Escape and Page Up handling
            // here runs ahead of the child KeyDown handlers.
            PreviewKeyDown += new KeyEventHandler(UC_UserScenario_PreviewKeyDown);
            IsVisibleChanged += UC_UserScenario_IsVisibleChanged;

            // GotFocus and LostFocus bubble from child controls, so focusing any child shows the
            // key hint panel and leaving hides it.
            LostFocus += UC_UserScenario_LostFocus;
            GotFocus += UC_UserScenario_GotFocus;
            // The Tag serves as a flag that is true only while a slider has focus. The Escape path
            // casts it to bool, so it must be set before any key can arrive.
            uxApplySP.Tag = false;

            // Each watcher subscribes to WMI RegistryValueChangeEvent for one value in the
            // scenario key. WMI raises EventArrived on a worker thread, which is why the handlers
            // marshal control updates through the Dispatcher.
            ManagementEventWatcher watcher = new ManagementEventWatcher(
                new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'"
                + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='Fan'")
            );
            watcher.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_Fan);
            watcher.Start();
            // Calling the handler directly with nulls does the first read now. The handlers ignore
            // both arguments.
            WatcherWolf_EventArrived_Fan(null, null);

            // Loads the saved fan curve into the twelve sliders.
            UserFan();


            ManagementEventWatcher watcher2 = new ManagementEventWatcher(
                new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'"
                + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='Mode'")
            );
            watcher2.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            watcher2.Start();
            // The startup read sets OldScenarioMode before any radio button is checked, so the
            // Checked handlers see no change and write nothing.
            WatcherWolf_EventArrived(null, null);

            ManagementEventWatcher watcher3 = new ManagementEventWatcher(
                new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'"
                + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='ManualPL1AC'")
            );
            watcher3.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_PL1);
            watcher3.Start();
            // PL updates are queued with BeginInvoke and so run after the current dispatcher work,
            // this constructor included. By then the ValueChanged handlers are attached and isInit
            // is true, so they restart the debounce timer just as a user change would.
            WatcherWolf_EventArrived_PL1(null, null);

            ManagementEventWatcher watcher4 = new ManagementEventWatcher(
                new WqlEventQuery(@"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'"
                + @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' AND ValueName='ManualPL2AC'")
            );
            watcher4.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived_PL2);
            watcher4.Start();
            WatcherWolf_EventArrived_PL2(null, null);

            // 開機偵測一次
            object powerplaneValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario", "PowerPlaneMode", null);

            // A missing key gives null and leaves the three buttons as the XAML set them.
            if (powerplaneValue != null)
            {
                string powerplaneString = powerplaneValue.ToString();
                // 根据键值選擇
                switch (powerplaneString)
                {
                    // On first construction isInit is still false here, so
                    // PowerPlane_RadioButton_Checked returns early and no command is sent for the
                    // startup state.
                    case "1":
                        PowerPlane_RadioButton1.IsChecked = true;
                        break;
                    case "2":
                        PowerPlane_RadioButton2.IsChecked = true;
                        break;
                    case "3":
                        PowerPlane_RadioButton3.IsChecked = true;
                        break;
                    // Any other stored text clears all three buttons.
                    default:
                        PowerPlane_RadioButton1.IsChecked = false;
                        PowerPlane_RadioButton2.IsChecked = false;
                        PowerPlane_RadioButton3.IsChecked = false;
                        break;
                }
            }

            uxPL1.ValueChanged += UxPL1_ValueChanged;
            uxPL2.ValueChanged += UxPL2_ValueChanged;
            _timer = new DispatcherTimer();
            // With a 500 ms debounce, dragging a slider restarts the timer on every step, so only
            // the value held for half a second gets written.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += Timer_Tick_SliderValueChange;

            // From here on the slider, power plane and checkbox handlers act.
            isInit = true;

            // Uses a taller layout for the 8-inch model.
            if (API.Is8inchModel())
                this.Height = 1200;
        }
        /// <summary>
        /// Keeps PL2 at least m_PL1PL2Gap above PL1 by pushing PL2 up. With gap 1 and PL2 at 30,
        /// moving PL1 to 30 gives 30 &gt; 29, so PL2 becomes 31. That assignment fires
        /// UxPL2_ValueChanged, where 31 &lt; 30 + 1 is false, so the pair settles without looping.
        /// </summary>
        private void UxPL1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > uxPL2.Value - m_PL1PL2Gap)
                uxPL2.Value = e.NewValue + m_PL1PL2Gap;

            // The gap is enforced even before isInit is set; only the write-back is held off.
            if (!isInit)
                return;
            // Restarting the timer means the tick fires 500 ms after the last change to either
            // slider.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            _timer.Start();
        }

        /// <summary>
        /// Mirrors the PL1 rule: lowering PL2 below PL1 plus the gap pulls PL1 down. With gap 1,
        /// PL1 at 40 and PL2 moved to 40, the check 40 &lt; 41 sets PL1 to 39.
        /// </summary>
        private void UxPL2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue < uxPL1.Value + m_PL1PL2Gap)
                uxPL1.Value = e.NewValue - m_PL1PL2Gap;

            if (!isInit)
                return;
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }

            _timer.Start();
        }

        /// <summary>
        /// Reads per-model PL slider limits and the PL gap from the INI section named by
        /// a_Modelname. A missing file only prints to the console and changes nothing.
        /// </summary>
        public void GetLimitfromIni(string a_Modelname)
        {
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\MSI\PELRAVEL Center M\UserScenarioConfig.ini";

            if (!File.Exists(filePath))
            {
                Console.WriteLine("INI file not found: " + filePath);
                return;
            }
            Log("GetLimitfromIni : iniPath =" + filePath, true);
            IniReader iniReader = new IniReader(filePath);

            // Reused for each key. TryParse resets it on failure, and 0 counts the same as absent,
            // so a key set to 0 keeps the XAML limit.
            double valueatmp = 0;

            if (double.TryParse(iniReader.GetValue(a_Modelname, "ManualPL1Max", ""), out valueatmp))
            {
                if (valueatmp != 0)
                {
                    // Setting Maximum or Minimum makes the slider coerce Value into the new range.
                    // That can raise ValueChanged, enforce the gap and restart the debounce timer.
                    uxPL1.Maximum = valueatmp;
                    txt_pl1max.Text = valueatmp.ToString();
                }
            }

            if (double.TryParse(iniReader.GetValue(a_Modelname, "ManualPL1Min", ""), out valueatmp))
            {
                if (valueatmp != 0)
                {
                    uxPL1.Minimum = valueatmp;
                    txt_pl1min.Text = valueatmp.ToString();
                }
            }

            if (double.TryParse(iniReader.GetValue(a_Modelname, "ManualPL2Max", ""), out valueatmp))
            {
                if (valueatmp != 0)
                {
                    uxPL2.Maximum = valueatmp;
                    txt_pl2max.Text = valueatmp.ToString();
                }
            }

            if (double.TryParse(iniReader.GetValue(a_Modelname, "ManualPL2Min", ""), out valueatmp))
            {
                if (valueatmp != 0)
                {
                    uxPL2.Minimum = valueatmp;
                    txt_pl2min.Text = valueatmp.ToString();
                }
            }

            // Only a non-zero integer replaces the gap.
            int valueitmp = 0;
            if (int.TryParse(iniReader.GetValue(a_Modelname, "PL1PL2Gap", ""), out valueitmp))
            {
                if (valueitmp != 0)
                {
                    m_PL1PL2Gap = valueitmp;
                }
            }
        }
        /// <summary>
        /// Debounced write of the PL sliders. Nothing is written unless Manual mode is checked, so
        /// slider moves caused by registry updates in other modes are dropped.
        /// </summary>
        private void Timer_Tick_SliderValueChange(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot, firing once per pause.
            _timer.Stop();

            if (uxMenu_RB.IsChecked != true)
            {
                return;
            }

            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            // The same PL1 and PL2 values go to both the AC and the DC registry names.
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1AC", uxPL1.Value.ToString());
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2AC", uxPL2.Value.ToString());

            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL1DC", uxPL1.Value.ToString());
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "ManualPL2DC", uxPL2.Value.ToString());

            // After the registry writes, "ManualCom;" is sent to the component loader.
            this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
            this.Thread_Set.Start("ManualCom" + ";" + "");
        }

        /// <summary>
        /// Parses the Fan value, giving 0 when it is missing or not a number. It records the value
        /// in OldFanMode first, so the Checked handlers see no change, then checks the matching
        /// button on the UI thread. Values other than Auto or Advanced check nothing.
        /// </summary>
        void WatcherWolf_EventArrived_Fan(object sender, EventArrivedEventArgs e)
        {
            int FanIndex = 0;
            int.TryParse(getReg("Fan"), out FanIndex);
            OldFanMode = (FanModeEnum)FanIndex;
            //processing...
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (FanIndex)
                {
                    case (int)FanModeEnum.Auto:
                        FanAuto_RadioButton.IsChecked = true;
                        break;
                    case (int)FanModeEnum.Advanced:
                        FanAdvance_RadioButton.IsChecked = true;
                        break;
                }
            }));
        }

        /// <summary>
        /// Follows the same pattern for Mode. For Manual it also reloads PL1 from the registry once
        /// the button is checked.
        /// </summary>
        void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The lambda captures this local, so the queued UI update uses the value read on the
            // watcher thread.
            int ScearioIndex = 0;
            int.TryParse(getReg("Mode"), out ScearioIndex);
            this.OldScenarioMode = (UserScenarioModeEnum)ScearioIndex;
            //processing...
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ScearioIndex)
                {
                    case (int)UserScenarioModeEnum.AI_Engine:
                        uxAI_RB.IsChecked = true;
                        break;
                    case (int)UserScenarioModeEnum.Balanced:
                        uxEndurance_RB.IsChecked = true;
                        break;
                    case (int)UserScenarioModeEnum.Manual:
                        uxMenu_RB.IsChecked = true;
                        loadTD_Value();
                        break;
                }
            }));
        }
        /// <summary>
        /// Pushes the AC PL1 value into the slider. A missing value becomes 0, which the slider
        /// clamps to its Minimum, and the change then passes through the gap rule and the debounce
        /// timer.
        /// </summary>
        private void WatcherWolf_EventArrived_PL1(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;
            int.TryParse(getReg("ManualPL1AC"), out ScearioIndex);
            //processing...
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxPL1.Value = ScearioIndex;
            }));
        }

        /// <summary>
        /// Does the same for PL2 from its AC value.
        /// </summary>
        private void WatcherWolf_EventArrived_PL2(object sender, EventArrivedEventArgs e)
        {
            int ScearioIndex = 0;
            int.TryParse(getReg("ManualPL2AC"), out ScearioIndex);

            //processing...
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                uxPL2.Value = ScearioIndex;
            }));
        }

        void WatcherWolf_PowerModeChange(object sender, EventArrivedEventArgs e)
        {
            string PowerModeIndex = getReg("PowerMode");

            //processing...
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (PowerModeIndex)
                {
                    case "AC":
                        break;
                    case "DC":
                        break;
                }
            }));
        }

        /// <summary>
        /// Reloads PL1 from its AC registry value. Unlike the watcher handler, a missing or
        /// non-numeric value leaves the slider as it is.
        /// </summary>
        void loadTD_Value()
        {
            int cpu_num = 0;

            if (int.TryParse(getReg("ManualPL1AC"), out cpu_num))
            {
                uxPL1.Value = cpu_num;
            }
        }

        /// <summary>
        /// While the fan detail grid is shown, the main grid cannot take focus, so keyboard actions
        /// stay in the overlay.
        /// </summary>
        private void UC_PopupGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (FanInfoGrid.IsVisible)
            {
                //he的glass.IsVisible == true, 遮罩層可見,接觸不建議執行click相關功能
                uxMainGrid.Focusable = false;
            }
            else
            {
                uxMainGrid.Focusable = true;
            }
        }

        /// <summary>
        /// Each time the control becomes visible, rereads Mode, updates OldScenarioMode, then
        /// checks and focuses the matching button. It is queued at Input priority, below Loaded and
        /// Render, so it runs after the newly shown control is laid out and can take focus.
        /// </summary>
        private void UC_UserScenario_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((UserControl)sender).IsVisible)
            {
                // 回到主頁時，讀取註冊碼，以判斷當前模式
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    int index = 0;
                    int.TryParse(getReg("Mode"), out index);
                    this.OldScenarioMode = (UserScenarioModeEnum)index;
                    switch (index)
                    {
                        case (int)UserScenarioModeEnum.AI_Engine:
                            uxAI_RB.IsChecked = true;
                            uxAI_RB.Focus();
                            break;
                        case (int)UserScenarioModeEnum.Balanced:
                            uxEndurance_RB.IsChecked = true;
                            uxEndurance_RB.Focus();
                            break;
                        case (int)UserScenarioModeEnum.Manual:
                            uxMenu_RB.IsChecked = true;
                            uxMenu_RB.Focus();
                            break;
                    }
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// GotFocus bubbles, so the key hint panel appears when any child gains focus.
        /// </summary>
        private void UC_UserScenario_GotFocus(object sender, RoutedEventArgs e)
        {
            this.uxKeySP.Visibility = Visibility.Visible;
        }

        private void UC_UserScenario_LostFocus(object sender, RoutedEventArgs e)
        {
            this.uxKeySP.Visibility = Visibility.Collapsed;
        }

        // APP內操作快捷鍵
        private void UC_UserScenario_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 排除第二頁面的按鈕影響到第一頁面
            if (!this.IsVisible)
                return;

            // 按下Enter則表示Apply，並且要是有在Menu中輸入數值
            if (sender != null && e.Key == Key.Prior && uxApplySP.Visibility == Visibility.Visible)
            {
                // Page Up (Key.Prior) applies the fan curve while the Apply panel is shown. The
                // sender check keeps this off when StackPanel_MouseLeftButtonDown calls with
                // nulls, so e is never read on that path.
                this.UxApplySP_MouseLeftButtonDown(null, null);
            }

            // 主頁點擊Esc則離開程式
            if (sender == null || e.Key == Key.Escape)
            {
                // A null sender from StackPanel_MouseLeftButtonDown counts as Escape. Nothing
                // happens unless the key hint panel is showing, which needs something in the
                // control to hold focus.
                if (this.uxKeySP.Visibility != Visibility.Visible) return;

                // The Tag is true while a fan curve slider has focus. Escape then moves focus to
                // the group button of that slider's fan and unchecks it.
                if ((bool)this.uxApplySP.Tag)
                {
                    // 如果在adv menu準備要apply風扇數值，則表示回到menu
                    if (SliderFocus != null)
                    {
                        // 設定slist的位置
                        switch ((SliderFocus as Slider).Name)
                        {
                            // uxSlider1 to uxSlider6 form the first fan group and uxSlider7 to
                            // uxSlider12 the second, matching IsFan1Slider and IsFan2Slider.
                            case "uxSlider1":
                            case "uxSlider2":
                            case "uxSlider3":
                            case "uxSlider4":
                            case "uxSlider5":
                            case "uxSlider6":
                                // 回到風扇 風扇1
                                this.uxAdvanced_Fan1.Focus();
                                this.uxAdvanced_Fan1.IsChecked = false;
                                break;
                            case "uxSlider7":
                            case "uxSlider8":
                            case "uxSlider9":
                            case "uxSlider10":
                            case "uxSlider11":
                            case "uxSlider12":
                                // 回到風扇 風扇2
                                this.uxAdvanced_Fan2.Focus();
                                this.uxAdvanced_Fan2.IsChecked = false;
                                break;
                        }
                    }
                }
                // 在menu中離開
                else if (uxMenu_RB.IsChecked == true)
                {
                    //FanRadioButton
                    if (FanAuto_RadioButton.IsFocused || FanAdvance_RadioButton.IsFocused || FanAdvance_Button.IsFocused)
                    {
                        // In Manual mode Escape steps out one level at a time. The fan choices go
                        // to FanRadioButton, an open fan grid closes back to
                        // FanAdvance_RadioButton, the power plane choices go to
                        // PowerPlanRadioButton, and anything else asks the main UI to return.
                        FanRadioButton.Focus();
                    }
                    // 在FANMax/MIN離開
                    else if (FanInfoGrid.Visibility == Visibility.Visible)
                    {
                        this.FanInfoGrid.Visibility = Visibility.Collapsed;
                        FanAdvance_RadioButton.Focus();
                    }
                    // PowerPane
                    else if (PowerPlane_RadioButton1.IsFocused || PowerPlane_RadioButton2.IsFocused || PowerPlane_RadioButton3.IsFocused)
                    {
                        PowerPlanRadioButton.Focus();
                    }
                    // 回到Main UI
                    else
                    {
                        // Any failure sending to the main UI is ignored, and Escape then does
                        // nothing.
                        try { API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI")); } catch { }
                    }
                }
                else
                {
                    // 回到Main UI
                    try { API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ReturnToMainUI")); } catch { }
                }
            }

        }
        /// <summary>
        /// Click fires only on user action, so programmatic checks from registry updates do not
        /// reach here. The OldScenarioMode check also skips a repeat click on the active mode.
        /// </summary>
        private void UxAI_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;
            try
            {
                if (this.OldScenarioMode != UserScenarioModeEnum.AI_Engine)
                {
                    this.OldScenarioMode = UserScenarioModeEnum.AI_Engine;
                    uxApplySP.Visibility = Visibility.Collapsed;
                    NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    // Writes "5" under Mode after hiding the Apply panel. Any exception from the
                    // pipe calls is swallowed.
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "5");
                    
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles Checked, which also fires when a registry update checks the button. The watcher
        /// sets OldScenarioMode first, so such updates skip the write. A user change writes "4"
        /// under Mode, then resends the checked power plane, if any, as "PowerPlaneChange;" plus
        /// its number.
        /// </summary>
        private void UxMenu_RB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;

            try
            {
                if (this.OldScenarioMode != UserScenarioModeEnum.Manual)
                {
                    this.OldScenarioMode = UserScenarioModeEnum.Manual;
                    this.uxApplySP.Visibility = Visibility.Collapsed;
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "4");

                    string PowerPlaneName =null;

                    if (PowerPlane_RadioButton1.IsChecked == true)
                        PowerPlaneName = "1";
                    else if (PowerPlane_RadioButton2.IsChecked == true)
                        PowerPlaneName = "2";
                    else if (PowerPlane_RadioButton3.IsChecked == true)
                        PowerPlaneName = "3";
                    if (PowerPlaneName != null)
                    {
                        this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                        this.Thread_Set.Start("PowerPlaneChange" + ";" + PowerPlaneName);
                    }
                    
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Same pattern as UxAI_RB_Click, writing "2" under Mode.
        /// </summary>
        private void uxEndurance_RB_Click(object sender, RoutedEventArgs e)
        {
            if (!isRadioBottonInit)
                return;

            try
            {
                if (this.OldScenarioMode != UserScenarioModeEnum.Balanced)
                {
                   
                    this.OldScenarioMode = UserScenarioModeEnum.Balanced;
                    this.uxApplySP.Visibility = Visibility.Collapsed;
                    NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Mode", "2");
                   
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keyboard navigation for every radio button in the control. Focus targets depend on the
        /// button's Name and on which scenario mode is checked. Most branches focus a target
        /// explicitly and then call MoveToFocUIElement, which marks the key handled only if its own
        /// focus move succeeds.
        /// </summary>
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsVisible)
                return;

            var rb = (RadioButton)sender;

            // Page Down and Page Up are marked handled so that default handling further along does
            // not act on them.
            if (e.Key == Key.Next || e.Key == Key.Prior)
                e.Handled = true;

            if (e.Key == Key.Return)
            {
                // Enter checks the focused button, then in Manual mode moves focus into the group
                // it opens, for example from FanRadioButton to FanAuto_RadioButton or from
                // uxAdvanced_Fan2 to uxSlider7.
                rb.IsChecked = true;
                if (uxMenu_RB.IsChecked == true)
                {
                    switch (rb.Name)
                    {
                        // 切換TD為enter，就移動到PL1輸入
                     
                        case "TDPRadioButton":
                            PL1RadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PL1RadioButton":
                            uxPL1.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PL2RadioButton":
                            uxPL2.Focus();
                            MoveToFocUIElement(e);
                            break;

                        // 切換Fan為enter，就移動到Auto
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

                        // 切換Power Plane為enter，就移動到第一個power plane
                        case "PowerPlanRadioButton":
                            PowerPlane_RadioButton1.Focus();
                            MoveToFocUIElement(e);
                            break;                        
                    }
                }
            }
            // 相同區塊的RB也要可以切換
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // 主功能選項村左右
                if (rb.Name == "uxAI_RB" || rb.Name == "uxEndurance_RB" || rb.Name == "uxMenu_RB")
                {
                    // Left and Right in the scenario row step to the neighbouring child of
                    // uxScenarioSP. At either end, or when the neighbour is not a RadioButton,
                    // nextButton stays null and the key is left unhandled.
                    RadioButton button = sender as RadioButton;
                    // 得到在 StackPanel 中的索引位置
                    int index = uxScenarioSP.Children.IndexOf(button);

                    // 根据按键方向改变选择的索引
                    RadioButton nextButton = null;
                    if (e.Key == Key.Left && index > 0)
                    {
                        nextButton = uxScenarioSP.Children[index - 1] as RadioButton;
                    }
                    else if (e.Key == Key.Right && index < uxScenarioSP.Children.Count - 1)
                    {
                        nextButton = uxScenarioSP.Children[index + 1] as RadioButton;
                    }

                    if (nextButton == null)
                    {
                        return;
                    }


                    // MoveToFocUIElement runs before the new focus is set here, so its focus move
                    // starts from the button that received the key.
                    MoveToFocUIElement(e);
                    nextButton.Focus();
                }
                // Menu內的左右               
                else if (uxMenu_RB.IsChecked == true)
                {
                    // In Manual mode, paired buttons on one row swap focus whichever arrow is
                    // pressed. The three power plane buttons cycle, so Right on
                    // PowerPlane_RadioButton3 wraps to PowerPlane_RadioButton1 and Left on
                    // PowerPlane_RadioButton1 goes to PowerPlane_RadioButton3.
                    switch (rb.Name)
                    {
                        case "PowerPlanRadioButton":
                            this.FanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "FanRadioButton":
                            this.PowerPlanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;

                        // 風扇CPU和GPU在Set那一排
                        case "uxAdvanced_Fan1":
                            uxAdvanced_Fan2.Focus();
                            MoveToFocUIElement(e);
                            // The fan group button that receives focus is also unchecked, as the
                            // Escape paths do.
                            uxAdvanced_Fan2.IsChecked = false;
                            break;
                        case "uxAdvanced_Fan2":
                            uxAdvanced_Fan1.Focus();
                            MoveToFocUIElement(e);
                            uxAdvanced_Fan1.IsChecked = false;
                            break;

                        // PL1 PL2同一排
                        case "PL1RadioButton":
                            this.PL2RadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                        case "PL2RadioButton":
                            this.PL1RadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;

                        // Fan Auto和Fan Advance同一排
                        case "FanAuto_RadioButton":
                            // Fan Auto reacts only to Left, moving to FanAdvance_Button. Fan
                            // Advance reacts only to Right while FanAdvance_Button is disabled,
                            // wrapping to Fan Auto.
                            if (e.Key == Key.Left)
                            {
                                this.FanAdvance_Button.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;
                        case "FanAdvance_RadioButton":
                            if (e.Key == Key.Right && !FanAdvance_Button.IsEnabled)
                            {
                                this.FanAuto_RadioButton.Focus();
                                MoveToFocUIElement(e);
                            }
                            break;

                        // Power Plan在同一排
                        case "PowerPlane_RadioButton1":
                            if (e.Key == Key.Right)
                                PowerPlane_RadioButton2.Focus();
                            else
                                PowerPlane_RadioButton3.Focus();

                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlane_RadioButton2":
                            if (e.Key == Key.Right)
                                PowerPlane_RadioButton3.Focus();
                            else
                                PowerPlane_RadioButton1.Focus();

                            MoveToFocUIElement(e);
                            break;
                        case "PowerPlane_RadioButton3":
                            if (e.Key == Key.Right)
                                PowerPlane_RadioButton1.Focus();
                            else
                                PowerPlane_RadioButton2.Focus();

                            MoveToFocUIElement(e);
                            break;
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                // Up on the scenario row goes to the over boost checkbox when OverBoostSup is set.
                // Otherwise WPF moves focus upward out of uxScenarioSP.
                if (rb.Name == "uxAI_RB" || rb.Name == "uxEndurance_RB" || rb.Name == "uxMenu_RB")
                {
                    // over boost屬於例外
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
                    // In Manual mode, the second row jumps to TDPRadioButton, the fan choices to
                    // FanRadioButton and the power plane choices to PowerPlanRadioButton.
                    // TDPRadioButton scrolls up and returns to uxMenu_RB.
                    switch (rb.Name)
                    {
                        // Menu列第二排鍵盤往上直接跳到第一排                    
                        case "PL1RadioButton":
                        case "PL2RadioButton":
                        case "FanRadioButton":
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
                            // For the fan group buttons only MoveToFocUIElement runs, so the move
                            // starts from where focus already is.
                            MoveToFocUIElement(e);
                            break;
                        case "TDPRadioButton":
                            uxInfioSV.ScrollToVerticalOffset(0);
                            uxMenu_RB.Focus();
                            MoveToFocUIElement(e);
                            break;
                        // 第三排分別回到原位
                        case "PowerPlane_RadioButton1":
                        case "PowerPlane_RadioButton2":
                        case "PowerPlane_RadioButton3":
                            PowerPlanRadioButton.Focus();
                            MoveToFocUIElement(e);
                            break;
                    }
                }
                // 移動到最上方
                uxInfioSV.ScrollToVerticalOffset(0);
            }
            else if (e.Key == Key.Down)
            {
                // 下方AI Menu那排的向下 是回到AI Menu
                if (uxAI_RB.IsChecked == true)
                {
                    // While AI mode is checked, Down from any radio button goes to uxAdvSetBtn.
                    this.uxAdvSetBtn.Focus();
                    MoveToFocUIElement(e);
                }
                // Menu的第三排
                else if (uxMenu_RB.IsChecked == true)
                {
                    // 主功能選項村上下
                    if (rb.Name == "uxAI_RB" || rb.Name == "uxEndurance_RB" || rb.Name == "uxMenu_RB")
                    {
                        if (uxMenu_RB.IsChecked == true)
                            this.TDPRadioButton.Focus();

                        MoveToFocUIElement(e);
                    }
                    // Menu內第一排往下
                    else if (rb.Name.Contains("TDPRadioButton"))
                    {
                        PowerPlanRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    // Menu內第二排往下
                    else if (rb.Name.Contains("FanRadioButton"))
                    {
                        // From FanRadioButton, Down focuses uxAdvanced_Fan1 only while
                        // TDPRadioButton is checked. Otherwise MoveToFocUIElement moves from
                        // FanRadioButton itself.
                        if (TDPRadioButton.IsChecked == true)
                            uxAdvanced_Fan1.Focus();

                        MoveToFocUIElement(e);
                    }
                    else if (rb.Name.Contains("uxAdvanced_Fan"))
                    {
                        uxDefaultBtn.Focus();
                        MoveToFocUIElement(e);
                    }
                    // 第三三往下則不動作
                    else if (rb.Name == "RadioButton_8W" || rb.Name == "RadioButton_17W" || rb.Name == "RadioButton_30W"
                        || rb.Name == "FanAuto_RadioButton" || rb.Name == "FanAdvance_RadioButton")
                    {
                        // These names only go through MoveToFocUIElement, starting from the
                        // focused button itself.
                        MoveToFocUIElement(e);
                    }
                }

            }
            else if (e.Key == Key.Escape)
            {
                // 在MSI Default時，keyboard esc回到FanAdvance
                switch (rb.Name)
                {
                    // Escape steps focus back one level. The fan choices return to FanRadioButton,
                    // and the fan group buttons close the fan grid and return to
                    // FanAdvance_RadioButton. FanRadioButton and TDPRadioButton scroll to the top
                    // and return to uxMenu_RB. The control's PreviewKeyDown sees this Escape first
                    // and does not mark it handled, so both handlers run.
                    case "FanAuto_RadioButton":
                    case "FanAdvance_RadioButton":
                        this.FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "uxAdvanced_Fan1":
                    case "uxAdvanced_Fan2":
                        // 離開FAN右邊
                        this.FanInfoGrid.Visibility = Visibility.Collapsed;

                        FanAdvance_RadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "FanRadioButton":
                    case "TDPRadioButton":
                        uxInfioSV.ScrollToVerticalOffset(0);
                        uxMenu_RB.Focus();
                        MoveToFocUIElement(e);
                        break;
                    // 點擊第一排就回到TDP RB
                    case "PL2TRadioButton":
                    case "PL1RadioButton":
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                    // 第三排分別回到原位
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
        /// Asks the element that now has keyboard focus to move focus in the First direction. Only
        /// when that succeeds is e marked handled; otherwise the key continues to its default
        /// handling. With no focused UIElement nothing happens.
        /// </summary>
        private void MoveToFocUIElement(KeyEventArgs e)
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

        /// <summary>
        /// Same as MoveToFocUIElement but moves to the Next element in tab order.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same as MoveToFocUIElement but moves Left.
        /// </summary>
        private void MoveToBreakUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Left);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Shows the Enter hint panel and stores the focused control in its Tag for
        /// StackPanel_MouseLeftButtonDown_1. A CheckBox shows the select text; anything else shows
        /// the enter text.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            this.uxEnterSP.Visibility = Visibility.Visible;
            this.uxEnterSP.Tag = sender;

            if(sender is System.Windows.Controls.CheckBox)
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
        /// Clearing the Tag means a click on the hint panel after focus has left does nothing.
        /// </summary>
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            this.uxEnterSP.Visibility = Visibility.Collapsed;
            this.uxEnterSP.Tag = null;
        }

        /// <summary>
        /// Apply counts only in Manual mode. Passing null makes UxApplyBtn_Click keep the fan grid
        /// open.
        /// </summary>
        private void UxApplySP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (uxMenu_RB.IsChecked == true)
            {
                UxApplyBtn_Click(null, null);
            }
        }

        /// <summary>
        /// Clicking the Escape hint runs the Escape path by passing a null sender.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.UC_UserScenario_PreviewKeyDown(null, null);
        }

        /// <summary>
        /// Clicking the Enter hint repeats Enter for the control stored by RadioButton_GotFocus. A
        /// radio button is checked and focused and may move focus into its group, a checkbox
        /// toggles uxOverBoostCB, and a button runs its click handler.
        /// </summary>
        private void StackPanel_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (this.uxEnterSP.Tag != null)
            {

                if (this.uxEnterSP.Tag is RadioButton)
                {
                    RadioButton rb = (this.uxEnterSP.Tag as RadioButton);
                    rb.IsChecked = true;
                    rb.Focus();
                    if (uxMenu_RB.IsChecked == true)
                    {
                        switch (rb.Name)
                        {
                            // 切換TD為enter，就移動到PL1輸入
                            case "TDPRadioButton":
                                // Unlike the Enter key, TDPRadioButton here jumps straight to the
                                // PL1 slider.
                                uxPL1.Focus();
                                break;
                            // 切換Fan為enter，就移動到Auto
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
                else if(this.uxEnterSP.Tag is System.Windows.Controls.CheckBox)
                {
                    // Toggles uxOverBoostCB whichever checkbox was stored.
                    System.Windows.Controls.CheckBox tempCheckBox = uxOverBoostCB;

                    tempCheckBox.IsChecked = !uxOverBoostCB.IsChecked;
                }
                else
                {
                    // Buttons are matched by Name, and their click handlers are called with null
                    // arguments.
                    Button btn = (this.uxEnterSP.Tag as Button);
                    btn.Focus();
                    switch (btn.Name)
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
                        // 進入Fan menu
                        case "FanAdvance_Button":
                            FanAdvance_Button_Click(null, null);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the main UI to forward to another component. Failures are ignored.
        /// </summary>
        private void UxAdvSetBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ForwardToComponent;AiEngine"));
            }
            catch { }
        }

        /// <summary>
        /// Keyboard navigation for buttons. Left and Right cycle through Default, Apply and Cancel,
        /// so Right from Cancel wraps to Default and Left from Default goes to Cancel. Up from
        /// Default or Apply goes to the second fan group button, and Escape closes the fan grid.
        /// </summary>
        private void Button_KeyDown(object sender, KeyEventArgs e)
        {
            Button btn = sender as Button;

            // 讓save/ defalut按鈕動作
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                switch (btn.Name)
                {
                    case "uxDefaultBtn":
                        if (e.Key == Key.Right)
                        {
                            this.uxApplyBtn.Focus();
                        }
                        else
                        {
                            this.uxCancelBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    case "uxApplyBtn":
                        if (e.Key == Key.Right)
                        {
                            this.uxCancelBtn.Focus();
                        }
                        else
                        {
                            this.uxDefaultBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    case "uxCancelBtn":
                        if (e.Key == Key.Right)
                        {
                            this.uxDefaultBtn.Focus();
                        }
                        else
                        {
                            this.uxApplyBtn.Focus();
                        }
                        MoveToFocUIElement(e);
                        break;
                    // 移動到FanAuto_RadioButton
                    case "FanAdvance_Button":
                        // FanAdvance_Button handles only Right, moving to FanAuto_RadioButton.
                        if (e.Key == Key.Right)
                        {
                            this.FanAuto_RadioButton.Focus();
                            MoveToFocUIElement(e);
                        }
                        break;
                }

            }
            else if (e.Key == Key.Up)
            {
                switch (btn.Name)
                {
                    case "uxDefaultBtn":
                    case "uxApplyBtn":
                        this.uxAdvanced_Fan2.Focus();
                        MoveToFocUIElement(e);
                        this.uxAdvanced_Fan2.IsChecked = false;
                        break;
                    case "uxAdvSetBtn":
                        this.uxAI_RB.Focus();
                        MoveToFocUIElement(e);
                        break;
                    case "FanAdvance_Button":
                        this.FanRadioButton.Focus();
                        MoveToFocUIElement(e);
                        break;
                }
            }
            else if (e.Key == Key.Down)
            {
                // Down on FanAdvance_Button only runs MoveToFocUIElement from the button itself.
                if (btn.Name == "FanAdvance_Button")
                    MoveToFocUIElement(e);
            }
            else if (e.Key == Key.Escape)
            {
                // 離開FAN右邊
                this.FanInfoGrid.Visibility = Visibility.Collapsed;

                FanAdvance_RadioButton.Focus();
                MoveToFocUIElement(e);
            }
        }
        private void TDPRadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Runs on its own thread. It splits "item;index" and sends "Set;item;index" as UTF-8 to
        /// the component loader, so the argument needs at least one ';'. For example,
        /// "PowerPlaneChange;2" becomes "Set;PowerPlaneChange;2", and "ManualCom;" splits into
        /// "ManualCom" and an empty index, giving "Set;ManualCom;".
        /// </summary>
        private void SetStatus(object obj)
        {
            string[] arr = ((string)obj).Split(';');
            string item = arr[0];
            string Index = arr[1];

            byte[] _pipemessagebyte = System.Text.Encoding.UTF8.GetBytes("Set" + ";" + item + ";" + Index);

            DataCenter.componentLoader.SendData(_pipemessagebyte);

        }

        /// <summary>
        /// Marks a slider as focused for the Escape logic and remembers which one it is.
        /// </summary>
        private void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            this.uxApplySP.Tag = true;
            SliderFocus = sender;
        }

        private void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            this.uxApplySP.Tag = false;
        }

        /// <summary>
        /// Keyboard handling for the fan curve and PL sliders; each handled key is marked so the
        /// slider's own arrow handling does not also run. Fan sliders change value with Up and Down
        /// and move between sliders with Left and Right. PL sliders change value with Left and
        /// Right and leave with Up.
        /// </summary>
        private void Slider_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsVisible)
                return;

            Slider sl_Obj = sender as Slider;

            if (sl_Obj == null)
                return;

            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        // Each step is one SmallChange, and the Maximum check stops stepping at
                        // the top.
                        if (sl_Obj.Value < sl_Obj.Maximum)
                            sl_Obj.Value += sl_Obj.SmallChange;
                    }
                    else if (IsTDPSlider(sl_Obj.Name))
                    {
                        TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }
                    break;
                case Key.Down:
                    e.Handled = true;
                    if (IsFan1Slider(sl_Obj.Name) || IsFan2Slider(sl_Obj.Name))
                    {
                        if (sl_Obj.Value > sl_Obj.Minimum)
                            sl_Obj.Value -= sl_Obj.SmallChange;
                    }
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
                    break;
                case Key.Return:
                case Key.Prior:
                    // Enter or Page Up applies the fan curve only while Fan Advance is checked.
                    e.Handled = true;
                    // 增加Enter Apply的判斷 注意Fan3
                    if (FanAdvance_RadioButton.IsChecked == true)
                    {
                        this.UxApplySP_MouseLeftButtonDown(null, null);
                    }
                    break;
                case Key.Escape:

                    // Escape on a PL slider returns to TDPRadioButton. HandleEscapeKey then covers
                    // the fan sliders, returning to their fan group button.
                    if (IsTDPSlider(sl_Obj.Name))
                    {
                        this.TDPRadioButton.Focus();
                        MoveToFocUIElement(e);
                    }

                    e.Handled = true;
                    // Fan Advance
                    HandleEscapeKey(sl_Obj);
                    break;
            }
        }
        /// <summary>
        /// Moves focus within a row of six fan sliders and wraps at the ends. In the first row,
        /// index 0 Left goes to 5 and index 5 Right goes to 0; in the second, index 6 Left goes to
        /// 11 and index 11 Right goes to 6.
        /// </summary>
        private void MoveFocusToAdjacentSlider(Slider currentSlider, string direction)
        {
            var sliders = new List<string> { "uxSlider1", "uxSlider2", "uxSlider3", "uxSlider4", "uxSlider5", "uxSlider6", "uxSlider7", "uxSlider8", "uxSlider9", "uxSlider10", "uxSlider11", "uxSlider12" };
            // A name not in the list gives -1, and focus stays where it is.
            int currentIndex = sliders.IndexOf(currentSlider.Name);

            if (currentIndex == -1) return;

            int newIndex = -1;
            if (direction == "Left")
            {
                if (currentIndex == 0 || currentIndex == 6)
                {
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
                    newIndex = currentIndex - 5;
                }
                else
                {
                    newIndex = currentIndex + 1;
                }
            }

            if (newIndex != -1)
            {
                // Looks the slider up by name in the XAML name scope. A missing name gives null,
                // and focus stays.
                var adjacentSlider = this.FindName(sliders[newIndex]) as Slider;
                adjacentSlider?.Focus();
            }
        }
        /// <summary>
        /// Acts only while Fan Advance is checked, then returns focus to the group button of the
        /// slider's fan and unchecks it.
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
            // Builds a new list on each call and matches exact names only.
            return new List<string> { "uxSlider1", "uxSlider2", "uxSlider3", "uxSlider4", "uxSlider5", "uxSlider6" }.Contains(sliderName);
        }

        private bool IsFan2Slider(string sliderName)
        {
            return new List<string> { "uxSlider7", "uxSlider8", "uxSlider9", "uxSlider10", "uxSlider11", "uxSlider12" }.Contains(sliderName);
        }
        private bool IsTDPSlider(string sliderName)
        {
            return new List<string> { "uxPL1", "uxPL2" }.Contains(sliderName);
        }
        private void UxSlider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        //風扇模式
        private void FanAuto_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Compares with OldFanMode, so a check caused by the Fan watcher, which updates
            // OldFanMode first, does not write "1" back. A user check writes it and sends
            // "ExtremeFanCom;".
            if (this.OldFanMode != FanModeEnum.Auto)
            {
                this.OldFanMode = FanModeEnum.Auto;
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Fan", "1");
                this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                this.Thread_Set.Start("ExtremeFanCom" + ";" + "");
            }
        }

        private void FanAdvance_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Same for Advanced, writing "3" and sending "ExtremeFanCom;".
            if (this.OldFanMode != FanModeEnum.Advanced)
            {
                this.OldFanMode = FanModeEnum.Advanced;
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "Fan", "3");
                this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                this.Thread_Set.Start("ExtremeFanCom" + ";" + "");
            }
        }

        /// <summary>
        /// Opens the fan detail grid and focuses the first fan group button. Focus is requested
        /// again after the grid is made visible, because a collapsed element cannot take focus.
        /// </summary>
        private void FanAdvance_Button_Click(object sender, RoutedEventArgs e)
        {
            uxAdvanced_Fan1.Focus();
            this.FanInfoGrid.Visibility = Visibility.Visible;

            uxAdvanced_Fan1.Focus();
        }

        /// <summary>
        /// Marking touch-down handled stops it at this element.
        /// </summary>
        private void UxAC_PL1_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Restores the default fan curve: reads Default_Fan, shows it on the sliders and saves it
        /// as High_Fan.
        /// </summary>
        private void defalutFan()
        {

            string value = getReg("Default_Fan");
            setUI_Fan(value);

            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "High_Fan", value);

        }

        /// <summary>
        /// Reads one value from the key named by DataCenter.RegStging_Get. Registry.GetValue
        /// returns null for a missing key, and the exception from calling ToString on it is caught
        /// like any other, so the caller gets "" and its parse fails.
        /// </summary>
        static private string getReg(string Key)
        {
            string value = "";
            try
            {
                value = Registry.GetValue(DataCenter.RegStging_Get, Key, "").ToString();
            }
            catch
            {
            }
            return value;
        }

        private void UserFan()
        {
            // High_Fan is the saved fan curve that UxApplyBtn_Click writes.
            string value = getReg("High_Fan");
            setUI_Fan(value);
        }

        /// <summary>
        /// Splits the curve on ';' and, when more than eight pieces are present, assigns pieces 0
        /// to 11 to uxSlider1 to uxSlider12 in order. The string from UxApplyBtn_Click ends with
        /// ';', so twelve values give thirteen pieces, and the empty last one is not read.
        /// </summary>
        private void setUI_Fan(String FanValue)
        {
            string[] arr;
            arr = FanValue.Split(';');
            if (arr.Count() > 8)
            {
                uxSlider1.Value = int.Parse(arr[0]);
                uxSlider2.Value = int.Parse(arr[1]);
                uxSlider3.Value = int.Parse(arr[2]);
                uxSlider4.Value = int.Parse(arr[3]);
                uxSlider5.Value = int.Parse(arr[4]);
                uxSlider6.Value = int.Parse(arr[5]);
                uxSlider7.Value = int.Parse(arr[6]);
                uxSlider8.Value = int.Parse(arr[7]);
                uxSlider9.Value = int.Parse(arr[8]);
                uxSlider10.Value = int.Parse(arr[9]);
                uxSlider11.Value = int.Parse(arr[10]);
                uxSlider12.Value = int.Parse(arr[11]);
            }

        }

        /// <summary>
        /// Resets the curve to the default, sends "ExtremeAdvancedCom;" and hides the Apply panel.
        /// The fan grid stays open.
        /// </summary>
        private void UxDefaultBtn_Click(object sender, RoutedEventArgs e)
        {
            defalutFan();

            this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
            this.Thread_Set.Start("ExtremeAdvancedCom" + ";" + "");
            this.uxApplySP.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Appends each of the twelve slider values followed by ';', giving for example
        /// "40;45;...;55;", saves the result as High_Fan and sends "ExtremeAdvancedCom;". Only a
        /// real button click with a non-null sender closes the grid; the keyboard and hint-panel
        /// callers pass null.
        /// </summary>
        private void UxApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            string value = uxSlider1.Value.ToString() + ";";
            value = value + uxSlider2.Value.ToString() + ";";
            value = value + uxSlider3.Value.ToString() + ";";
            value = value + uxSlider4.Value.ToString() + ";";
            value = value + uxSlider5.Value.ToString() + ";";
            value = value + uxSlider6.Value.ToString() + ";";
            value = value + uxSlider7.Value.ToString() + ";";
            value = value + uxSlider8.Value.ToString() + ";";
            value = value + uxSlider9.Value.ToString() + ";";
            value = value + uxSlider10.Value.ToString() + ";";
            value = value + uxSlider11.Value.ToString() + ";";
            value = value + uxSlider12.Value.ToString() + ";";

            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKLM, regeditPath, "High_Fan", value);

            this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
            this.Thread_Set.Start("ExtremeAdvancedCom" + ";" + "");

            if (sender != null)
            {
                this.FanInfoGrid.Visibility = Visibility.Collapsed;

                FanAdvance_RadioButton.Focus();
            }
            this.uxApplySP.Visibility = Visibility.Collapsed;
        }
        private void UxEndurance_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

        }
        /// <summary>
        /// Closes the fan grid without saving, so slider changes stay on screen until the curve is
        /// reloaded.
        /// </summary>
        private void UxCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.FanInfoGrid.Visibility = Visibility.Collapsed;

            FanAdvance_RadioButton.Focus();
        }

        /// <summary>
        /// Asks for confirmation when over boost is turned on and sends "OverBoostOn;" if the user
        /// accepts. If the user declines, the checkbox is flipped back with isInit cleared, so the
        /// Unchecked handler that the flip raises returns at once instead of opening a second
        /// dialog. The thread then waits about 100 ms before setting isInit again.
        /// </summary>
        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            mw = new MessWin();
            mw.setFocus();
            mw.Owner = System.Windows.Application.Current.MainWindow;
            // ShowDialog blocks until the dialog closes, so IsUser_OK is read only after the user
            // answers.
            mw.ShowDialog();
            if (mw.IsUser_OK)
            {
                this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                this.Thread_Set.Start("OverBoostOn" + ";" + "");
            }
            else
            {
                isInit = false;
                this.uxOverBoostCB.IsChecked = !this.uxOverBoostCB.IsChecked;
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }
        /// <summary>
        /// Mirrors the on case for turning over boost off, sending "OverBoostOff;" on confirmation
        /// and flipping the checkbox back otherwise.
        /// </summary>
        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            mw = new MessWin();
            mw.setFocus();
            mw.Owner = System.Windows.Application.Current.MainWindow;
            mw.ShowDialog();
            if (mw.IsUser_OK)
            {
                this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                this.Thread_Set.Start("OverBoostOff" + ";" + "");
            }
            else
            {
                isInit = false;
                this.uxOverBoostCB.IsChecked = !this.uxOverBoostCB.IsChecked;
                SpinWait.SpinUntil(() => false, 100);
                isInit = true;
            }
        }

        /// <summary>
        /// Enter toggles the checkbox, Up asks uxScenarioSP to move focus upward, and Down goes to
        /// uxAI_RB. Only Down can mark the key handled.
        /// </summary>
        private void UxOverBoostCB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var rb = (System.Windows.Controls.CheckBox)sender;
            // RB Enter在第一個UI
            if (e.Key == Key.Return)
            {
                rb.IsChecked = !rb.IsChecked;
            }
            else if (e.Key == Key.Up)
            {
                uxScenarioSP.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
            // 下鍵移動到AI engine
            else if (e.Key == Key.Down)
            {
                uxAI_RB.Focus();
                MoveToFocUIElement(e);
            }
        }
        private void uxAI_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
        }

        private void uxMenu_RB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;
        }

        /// <summary>
        /// Callable from watcher or worker threads: off the UI thread it requeues itself through
        /// the Dispatcher and returns.
        /// </summary>
        internal void Log(string log, bool showOnScreen = true)
        {
            if (!this.Dispatcher.CheckAccess())
            {

                this.Dispatcher.BeginInvoke(new Action<string, bool>(Log), new object[] { log, showOnScreen });
                return;
            }
            try
            {
                // The file name carries the date, so the first line logged on a new day switches
                // to a new file named with the component and yyyy-MM-dd.
                var stringDate = DateTime.Now.ToString("yyyy-MM-dd"); //Log to different file depends on date.
                if(!LogToFile.GetFilename().Contains(stringDate))
                    LogToFile.SetFilename(DataCenter.ComponentName + "_" + stringDate + ".log");
                LogToFile.WriteLine(log);
            }
            catch (Exception ex)
            {
                // Logging failures go only to the console.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Sends the power plane taken from the button's Tag as "PowerPlaneChange;" plus the Tag
        /// text. A button without a Tag sends nothing.
        /// </summary>
        private void PowerPlane_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!isInit)
                return;

            // 獲取觸發事件的 RadioButton
            var radioButton = sender as RadioButton;

            if (radioButton?.Tag != null)
            {
                string selectedPowerPlane = radioButton.Tag.ToString();
                this.Thread_Set = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.SetStatus));
                this.Thread_Set.Start("PowerPlaneChange" + ";" + selectedPowerPlane);
            }

        }
    }
}
