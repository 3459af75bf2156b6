/*
 * Backs a WPF settings page that shows registry-backed options, watches the stored theme and
 * pushes every change out as text commands rather than writing most settings itself. Checkbox
 * changes from a click, the Enter key or footer A each end in one of three setters. These send
 * "UC_Main;SetRegValue;<key path>;<value name>;<type>;<data>" over the lazily opened mNPC_MainSrv
 * pipe connection, which the reset path reuses. Navigation and theme notices go to the main UI
 * through SharedData.API.SendDataToMainUI. Each focusable control records itself in uxEnterSP.Tag
 * on focus, so footer A later acts on the last focused control.
 */
using NamedPipeClientLib;
using NamedPipeRpc;
using SharedData;
using UC_Dynamic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Management;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace UC_GeneralSettings
{
    /// <summary>
    /// UC_Main.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Main : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Pipe client to the "MCXNPS__MainSrv" server, created and connected on first use by
        /// SetUpAutoRunAnswer, SetUpGdprAnswer or SetOSDSwitch and then reused by them and by the
        /// reset branch of btn_Click.
        /// </summary>
        NamedPipeRpc.TORVITRO_NPC mNPC_MainSrv;
        public UC_Main()
        {
            InitializeComponent();

            // Settings are read in Loaded rather than here, so the checkboxes and version text
            // reflect the registry each time the control is loaded.
            Loaded += UC_Main_Loaded;
            // Drives the footer visibility: the footer is shown only while keyboard focus is
            // somewhere inside this control.
            IsKeyboardFocusWithinChanged += UC_Main_IsKeyboardFocusWithinChanged;

            // to detect registry change of `CurrentTheme`
            WqlEventQuery query = new WqlEventQuery(
                            "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' " +
                            "AND KeyPath = 'SOFTWARE\\\\WOW6432Node\\\\PELRAVEL\\\\PELRAVEL Center M' " +
                            "AND ValueName = 'CurrentTheme'");

            // The WMI watcher raises EventArrived on a worker thread, which is why
            // OnRegistryValueChanged marshals to the UI dispatcher. It is held only in this local
            // variable.
            ManagementEventWatcher watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += OnRegistryValueChanged;
            watcher.Start();
            // Called once directly with null arguments so the theme combo box matches the stored
            // value before any change event arrives. The handler reads neither argument.
            OnRegistryValueChanged(null, null); // HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M : CurrentTheme change check
        }
        private void UC_Main_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsKeyboardFocusWithin already holds the new value when this event is raised, so the
            // footer follows focus entering or leaving the control.
            if (IsKeyboardFocusWithin)
                grid_footer.Visibility = Visibility.Visible;
            else
                grid_footer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the stored theme string to a combo box index: Dark is 0, Light is 1 and System is
        /// 2.
        /// </summary>
        private void OnRegistryValueChanged(object sender, EventArrivedEventArgs e)
        {
            //// 檢查主題並更新下拉選單
            string theme = ReadRegistryTheme();  // HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M : CurrentTheme
            // Invoke is synchronous, so the WMI thread waits until the selection is applied.
            // Setting SelectedIndex to a different index also raises
            // Cbx_ThemeSetting_SelectionChanged, which calls SetTheme and notifies the main UI.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The checks are ordinal and case-sensitive and run in this order, so a value
                // containing both "Dark" and "Light" selects Dark. "Unknown" or any other text
                // matches nothing and leaves the current selection unchanged.
                if (theme.Contains("Dark")) // Dark Theme
                    cbx_ThemeSetting.SelectedIndex = 0;
                else if (theme.Contains("Light"))
                    cbx_ThemeSetting.SelectedIndex = 1;
                else if (theme.Contains("System"))
                    cbx_ThemeSetting.SelectedIndex = 2;
            });
        }

        // to read `CurrentTheme` from the registry
        public static string ReadRegistryTheme()
        {
            // Any exception is logged to the console, and the method falls through to the
            // "Unknown" result.
            try
            {
                // A missing key gives null here. A value that exists but is not a string, such as
                // a DWORD, also skips the return below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("CurrentTheme");
                        if (value is string themeValue)
                        {
                            return themeValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"讀取 `CurrentTheme` 時發生錯誤: {ex.Message}");
            }

            // Fallback for a missing key, a missing or non-string value, or an exception.
            // OnRegistryValueChanged treats it as no match.
            return "Unknown";
        }
        private void UC_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies localized strings for the current UI culture's LCID. The unchecked cast only
            // reinterprets the int as the uint the API takes.
            UC_Dynamic.Localization.ChangeToSelectedLanguage(this, unchecked((uint)CultureInfo.CurrentUICulture.LCID));



            //Set Autorun
            if (SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings", "AutoRun", "") as string == "1")
            {
                // Only the exact string "1" counts as enabled. A missing value (the "" default),
                // "0", or a non-string value that the as-cast turns into null leaves the box
                // unchecked.
                Chk_AutoRun.IsChecked = true;
            }
            else
            {
                Chk_AutoRun.IsChecked = false;
            }

            // This flag is read from HKEY_CURRENT_USER, unlike the other two, which come from
            // HKEY_LOCAL_MACHINE. SetUpGdprAnswer writes to the same HKCU path.
            if (SharedData.API.GetRegValue("HKEY_CURRENT_USER\\Software\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings", "AcceptGDPR", "") as string == "1")
            {
                Chk_AcceptGDPR.IsChecked = true;
            }
            else
            {
                Chk_AcceptGDPR.IsChecked = false;
            }

            //Set Osd Switch
            if (SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GeneralSettings", "OSDSwitch", "") as string == "1")
            {
                // Same "1"-only rule as AutoRun, read from the GeneralSettings subkey that
                // SetOSDSwitch writes.
                Chk_OSD_Switch.IsChecked = true;
            }
            else
            {
                Chk_OSD_Switch.IsChecked = false;
            }


            // Builds text such as "1.2 (SDK:3.4)" from UWP_Version "1.2" and SDK_Version "3.4". A
            // missing or non-string part contributes an empty string, so both missing gives "
            // (SDK:)".
            tb_Version.Text = SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", "UWP_Version", "") as string + 
                                    " (SDK:" + SharedData.API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M", "SDK_Version", "")?.ToString() + ")";

            // Taller layout for the model detected by API.Is8inchModel. The grid height is copied
            // from the new control height so both stay at 1200.
            if (API.Is8inchModel())
            {
                this.Height = 1200;
                grid_General_Main.Height = this.Height;
            }

        }

        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            // Same message Object_PreviewKeyUp sends on Escape.
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
        }

        private void btn_Customize_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same action as footer A: it acts on whatever control last stored itself in
            // uxEnterSP.Tag.
            Button_A_Event();
            return;
        }

        private void Chk_SetDefaultStartup_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised after the toggle, so IsChecked already holds the new state that is
            // sent.
            SetUpAutoRunAnswer(Chk_AutoRun.IsChecked.Value);
        }

        private void Chk_SetDefaultStartup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter toggles the box by hand and sends the new state through the same setter as
                // the click path.
                Chk_AutoRun.IsChecked = !Chk_AutoRun.IsChecked.Value;
                SetUpAutoRunAnswer(Chk_AutoRun.IsChecked.Value);
            }
        }

        private void Chk_UserExperience_Click(object sender, RoutedEventArgs e)
        {
            // Sends the GDPR choice as "1" or "0" to the HKCU Settings key.
            SetUpGdprAnswer(Chk_AcceptGDPR.IsChecked.Value);
        }

        private void Chk_UserExperience_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Same manual Enter toggle as Chk_SetDefaultStartup_PreviewKeyDown, for the GDPR
                // box.
                Chk_AcceptGDPR.IsChecked = !Chk_AcceptGDPR.IsChecked.Value;
                SetUpGdprAnswer(Chk_AcceptGDPR.IsChecked.Value);
            }
        }

        private void Chk_OSD_Switch_Click(object sender, RoutedEventArgs e)
        {
            // Sends the OSD state as "1" or "0" to the GeneralSettings key.
            SetOSDSwitch(Chk_OSD_Switch.IsChecked.Value);
        }

        private void Chk_OSD_Switch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Same manual Enter toggle, for the OSD box.
                Chk_OSD_Switch.IsChecked = !Chk_OSD_Switch.IsChecked.Value;
                SetOSDSwitch(Chk_OSD_Switch.IsChecked.Value);
            }
        }

        /// <summary>
        /// Shared handler keyed on the button's Name. Button_A_Event also calls it with a null
        /// RoutedEventArgs, which works because only sender is read. Names not listed in the switch
        /// do nothing.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                switch (((Button)sender).Name)
                {
                    case "btn_Policy":
                        // LCIDs 1041, 1028 and 2052 each open their own regional page. Any other
                        // culture, for example 1033, takes the final branch.
                        if (CultureInfo.CurrentUICulture.LCID == 1041) // JP
                        {
                            Process.Start("https://jp.vendor.example/page/privacy-policy");
                        }
                        else if (CultureInfo.CurrentUICulture.LCID == 1028) // TW
                        {
                            Process.Start("https://tw.vendor.example/page/privacy-policy");
                        }
                        else if (CultureInfo.CurrentUICulture.LCID == 2052) // CN
                        {
                            Process.Start("https://www.vendor-cn.example/page/privacy-policy");
                        }
                        else
                        {
                            Process.Start("https://www.vendor.example/page/privacy-policy");
                        }
                        // After the browser is started, the main UI is told to minimize. The same
                        // is done for the terms and website buttons.
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                        break;
                    case "btn_Terms":
                        // Same LCID choice as btn_Policy, for the terms page.
                        if (CultureInfo.CurrentUICulture.LCID == 1041) // JP
                        {
                            Process.Start("https://jp.vendor.example/page/website-terms-of-use");
                        }
                        else if (CultureInfo.CurrentUICulture.LCID == 1028) // TW
                        {
                            Process.Start("https://tw.vendor.example/page/website-terms-of-use");
                        }
                        else if (CultureInfo.CurrentUICulture.LCID == 2052) // CN
                        {
                            Process.Start("https://www.vendor-cn.example/page/website-terms-of-use");
                        }
                        else
                        {
                            Process.Start("https://www.vendor.example/page/website-terms-of-use");
                        }
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                        break;
                    case "btn_Website":
                        // Opens one fixed page for every culture, then minimizes like the other
                        // link buttons.
                        Process.Start("https://www.vendor.example/");
                        SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));

                        break;
                    case "btn_Reset":
                        // Every failure in the reset sequence, including the dialog, pipe sends
                        // and registry reads, is swallowed here, and any steps after the failing
                        // one are skipped.
                        try
                        {
                            // The dialog is stored in DataCenter.dialog and shown modally, so
                            // bool_return is read only after it closes.
                            DataCenter.dialog = new Wnd_ResetDialog();
                            DataCenter.dialog.Owner = Window.GetWindow(this);
                            DataCenter.dialog.ShowDialog();
                            if (DataCenter.dialog.bool_return)
                            {

                                // Reset restores AutoRun to off and OSD to on, updating both the
                                // checkbox and the registry through the usual setters.
                                Chk_AutoRun.IsChecked = false;
                                SetUpAutoRunAnswer(false);

                                Chk_OSD_Switch.IsChecked = true;
                                SetOSDSwitch(true);

                                string str_ModelName = SharedData.API.GetModelName();
                                string str_PLValue = "0.3";
                                // Uses mNPC_MainSrv directly instead of through a setter. The two
                                // setter calls above have just ensured the connection exists.
                                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor;RealTimeMonitorShapeAndPosition;string;" + str_PLValue));
                                // Tells the main UI that defaults were applied, between the
                                // OsdEditor write and the User Scenario writes.
                                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ResetToDefault"));

                                // Mode is written as DWORD 5 for every model. The model-specific
                                // values below are then chosen by substring tests on the model
                                // name.
                                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;Mode;DWord;5"));

                                // The branches are tested in order and matching ignores case, so a
                                // name containing both "1T8K" and "1T41" gets only the first
                                // branch. A name matching none gets no model-specific values but
                                // still gets Mode and Fan.
                                if (str_ModelName.IgnoreCaseContains("1T8K"))
                                {
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualSPL;DWord;28"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualSPPT;DWord;40"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualFPPT;DWord;48"));
                                }
                                else if (str_ModelName.IgnoreCaseContains("1T42") || str_ModelName.IgnoreCaseContains("1T52") || str_ModelName.IgnoreCaseContains("1T91"))
                                {
                                    // The 1T42, 1T52 and 1T91 models share one value set: 17 for
                                    // ManualPL1AC and ManualPL1DC, and 37 for ManualPL2AC and
                                    // ManualPL2DC.
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL1AC;DWord;17"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL1DC;DWord;17"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL2AC;DWord;37"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL2DC;DWord;37"));
                                }
                                else if (str_ModelName.IgnoreCaseContains("1T41"))
                                {
                                    // For 1T41 all four values are 20.
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL1AC;DWord;20"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL1DC;DWord;20"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL2AC;DWord;20"));
                                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;ManualPL2DC;DWord;20"));
                                }
                                // Fan is written as the string "1" over the RPC pipe before the
                                // fan default is copied below.
                                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario;Fan;string;1"));

                                // Reads Default_Fan directly from the registry. An existing empty
                                // value, or the "" default used when the value is absent, skips
                                // the copy below.
                                string fan = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Default_Fan", "").ToString();
                                // The copy goes through a different channel,
                                // NativeNamedPipeClient.WriteRegistry, which writes Default_Fan's
                                // value into High_Fan.
                                if (fan != "")
                                {
                                    bool connectionBool = false;
                                    int counter = 0;
                                    // At most 11 connection attempts are made. Each pass first
                                    // checks whether the counter has reached 10 and then pauses
                                    // about one second. A successful connect writes once, still
                                    // pauses once, and then the loop condition ends it. Counter 0
                                    // to 9 gives retries, and the attempt at counter 10 breaks out
                                    // immediately.
                                    while (!connectionBool)
                                    {
                                        connectionBool = NativeNamedPipeClient.ConnectNamedPipeServer(System.IntPtr.Zero);
                                        if (connectionBool)
                                        {
                                            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "High_Fan", fan);
                                        }
                                        if (counter >= 10)
                                        {
                                            break;
                                        }
                                        counter++;

                                        // A predicate that always returns false makes SpinUntil
                                        // simply wait out its 1000 ms timeout on the calling
                                        // thread.
                                        SpinWait.SpinUntil(() =>
                                        {
                                            return false;
                                        }, 1000);

                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "btn_ColorMode":
                        {
                            // Moves focus to the theme combo box so it can then be opened with
                            // Enter or footer A.
                            cbx_ThemeSetting.Focus();
                            break;
                        }
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Lazily connects mNPC_MainSrv on first use, then sends "1" or "0" to the HKLM Settings
        /// AutoRun value. A connect or send failure is silently ignored, so the checkbox can differ
        /// from the stored value.
        /// </summary>
        private void SetUpAutoRunAnswer(bool wantToAutoRun)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv");
                }
                string str_AutoRun = wantToAutoRun ? "1" : "0";
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings;AutoRun;string;" + str_AutoRun));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same lazy connect and silent-failure pattern. The target is the HKCU Settings key read
        /// in UC_Main_Loaded.
        /// </summary>
        private void SetUpGdprAnswer(bool acceptGDPR)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv");
                }
                string str_AcceptGDPR = acceptGDPR ? "1" : "0";
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_CURRENT_USER\\Software\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Settings;AcceptGDPR;string;" + str_AcceptGDPR));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern, targeting the GeneralSettings OSDSwitch value.
        /// </summary>
        private void SetOSDSwitch(bool OSDSwitch)
        {
            try
            {
                if (mNPC_MainSrv == null)
                {
                    mNPC_MainSrv = new NamedPipeRpc.TORVITRO_NPC();
                    mNPC_MainSrv.Connect("MCXNPS__MainSrv");
                }
                string str_OSDSwitch = OSDSwitch ? "1" : "0";
                mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(this.GetType().Name + ";SetRegValue;HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\GeneralSettings;OSDSwitch;string;" + str_OSDSwitch));
            }
            catch (Exception)
            {
            }
        }

        private void Object_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape is handled on key up, and it sends the same message as btn_Back_Click.
            if (e.Key == Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
            }
        }

        /// <summary>
        /// Runs for user choices and also for the SelectedIndex changes made by
        /// OnRegistryValueChanged, so a registry change is pushed back through SetTheme.
        /// </summary>
        private void Cbx_ThemeSetting_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            if (comboBox != null)
            {
                int selectedIndex = comboBox.SelectedIndex;
                // The cases mirror the index order used in OnRegistryValueChanged. Any other
                // index, such as -1, sets no theme, but the notice and layout check below still
                // run.
                switch (selectedIndex)
                {
                    case 0:
                        SharedData.API.SetTheme(API.CustomTheme.Dark);
                        break;
                    case 1:
                        SharedData.API.SetTheme(API.CustomTheme.Light);
                        break;
                    case 2:
                        SharedData.API.SetTheme(API.CustomTheme.System);
                        break;
                }

                // The main UI is notified of every selection change.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("ChangeThemeTo"));

                // The layout name is derived from the resulting theme, for example
                // "Resx_Skin_Dark". It is reapplied only when it differs from
                // DataCenter.CurrentLayout, which is then updated so repeated selections do
                // nothing.
                string newLayout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
                if (newLayout != DataCenter.CurrentLayout)
                {
                    SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, newLayout, this);
                    DataCenter.CurrentLayout = newLayout;
                }
            }
        }
        private void Cbx_ThemeSetting_DropDownClosed(object sender, EventArgs e)
        {
            // When the dropdown closes, focus returns to the combo box so keyboard navigation
            // continues from it.
            cbx_ThemeSetting.Focus();
        }
        private void btn_ColorMode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up goes to btn_Reset, Down goes to btn_Policy, and Enter moves into the theme combo
            // box.
            switch (e.Key)
            {
                case Key.Up:
                    btn_Reset.Focus();
                    break;
                case Key.Down:
                    btn_Policy.Focus();
                    break;
                case Key.Enter:
                    cbx_ThemeSetting.Focus();
                    break;
                default:
                    break;
            }
            // Every key is marked handled, not just the three above, so no other key reaches the
            // button or default navigation.
            e.Handled = true;
        }
        private void cbx_ThemeSetting_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            switch (e.Key)
            {
                // Enter either opens the closed dropdown, or selects the focused item and closes
                // it. This is the same logic Button_A_Event uses for this combo box.
                case Key.Enter:
                    if (comboBox != null)
                    {
                        // change ComboBox selection
                        if (comboBox.IsDropDownOpen)
                        {
                            // While the dropdown is open, keyboard focus is on a ComboBoxItem
                            // inside the popup, not on the combo box. That focused item is the one
                            // that gets selected.
                            ComboBoxItem comboBoxItem = Keyboard.FocusedElement as ComboBoxItem;
                            if (comboBoxItem != null)
                            {
                                comboBox.SelectedItem = comboBoxItem; // keep original function of ComboBox "SelectionChanged " 
                            }
                            // The dropdown closes even when no item had focus, leaving the
                            // selection unchanged.
                            comboBox.IsDropDownOpen = false;
                        }
                        // from ColorMode to ComboBox
                        else
                        {
                            comboBox.IsDropDownOpen = true;
                        }
                    }
                    // Marked handled so the ComboBox's own Enter handling does not run in addition
                    // to this logic.
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // Escape leaves the combo box for btn_ColorMode and is marked handled. Other
                    // keys fall through to the ComboBox's default handling.
                    btn_ColorMode.Focus();
                    e.Handled = true;
                    return;
                default:
                    break;
            }

        }

        /// <summary>
        /// Finds the focused element for console logging, with an optional prefix. It first looks
        /// in the focus scope of Application.Current.Windows[0], then falls back to global keyboard
        /// focus, and returns null when neither is a UIElement.
        /// </summary>
        UIElement GetFocusedElement(string messagePrefix = "")
        {
            /// Check.1 : Get current Window's FocusedElement
            if (FocusManager.GetFocusedElement(Application.Current.Windows[0]) is UIElement focusedElement)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}FocusManager.GetFocusedElement() = {focusedElement}" +
                    $" , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return focusedElement;
            }
            /// Check.2 : keyboard focused on all window!! (e.g: cbx_ThemeSetting Dropdown Items)
            else if (Keyboard.FocusedElement is UIElement keyboardFocus)
            {
                Console.WriteLine($"{(string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : ")}Keyboard.FocusedElement = {keyboardFocus.ToString()}" +
                    $" , this.IsKeyboardFocusWithin={this.IsKeyboardFocusWithin}");
                return keyboardFocus;
            }
            return null;
        }


        #region Footer_A_Event
        /// <summary>
        /// Mouse and touch on footer A both run Button_A_Event.
        /// </summary>
        private void Footer_A_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_A_Event();
        }
        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            Button_A_Event();
        }

        #endregion

        #region Footer_B_Event
        /// <summary>
        /// Mouse and touch on footer B both send "BackToPreviousComponent".
        /// </summary>
        private void Footer_B_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button_B_Event();
        }
        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            Button_B_Event();
        }

        private void Button_B_Event()
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }
        #endregion

        /// <summary>
        /// Acts on the control stored by Button_GotFocus in uxEnterSP.Tag. A button is clicked
        /// through btn_Click, a checkbox is toggled and its value sent, and the theme combo box is
        /// opened or committed. With no stored control, nothing happens.
        /// </summary>
        private void Button_A_Event()
        {
            // Get Focus Button to Simulate Button Click
            if (uxEnterSP.Tag != null)
            {
                // Button Click
                if (uxEnterSP.Tag is Button)
                {
                    // Focus is set before the click so the button stays the recorded target.
                    Button bBtn = uxEnterSP.Tag as Button;
                    bBtn.Focus();
                    btn_Click(bBtn, null);
                }

                // Button Checkbox
                else if (uxEnterSP.Tag is CheckBox)
                {
                    CheckBox bCheckBox = uxEnterSP.Tag as CheckBox;
                    // A null (indeterminate) state becomes checked. The new state is then sent
                    // through the same setter its Click handler uses.
                    if (bCheckBox.IsChecked.HasValue)
                    {
                        // Toggling IsChecked in code raises no Click event, so the matching setter
                        // is called explicitly below.
                        if (bCheckBox.IsChecked.Value)
                            bCheckBox.IsChecked = false;
                        else
                            bCheckBox.IsChecked = true;
                    }
                    else
                        bCheckBox.IsChecked = true;

                    // Checkboxes are matched by reference. Any other checkbox is toggled on screen
                    // only, with nothing sent.
                    if (bCheckBox == Chk_AutoRun)
                        SetUpAutoRunAnswer(Chk_AutoRun.IsChecked.Value);
                    else if (bCheckBox == Chk_AcceptGDPR)
                        SetUpGdprAnswer(Chk_AcceptGDPR.IsChecked.Value);
                    else if (bCheckBox == Chk_OSD_Switch)
                        SetOSDSwitch(Chk_OSD_Switch.IsChecked.Value);
                }

                // ComboBox
                else if (uxEnterSP.Tag is ComboBox)
                {
                    // Only the combo box named cbx_ThemeSetting is handled. Its open and commit
                    // logic matches cbx_ThemeSetting_PreviewKeyDown.
                    ComboBox bComboBox = uxEnterSP.Tag as ComboBox;

                    // UC_GeneralSettings
                    if (bComboBox.Name == "cbx_ThemeSetting")
                    {
                        // change ComboBox selection
                        if (bComboBox.IsDropDownOpen)
                        {
                            // The focused ComboBoxItem in the open popup becomes the selection,
                            // which raises Cbx_ThemeSetting_SelectionChanged.
                            ComboBoxItem comboBoxItem = Keyboard.FocusedElement as ComboBoxItem;
                            if (comboBoxItem != null)
                            {
                                bComboBox.SelectedItem = comboBoxItem; // keep original function of ComboBox "SelectionChanged " 
                            }
                            bComboBox.IsDropDownOpen = false;
                        }
                        // from ColorMode to ComboBox
                        else
                        {
                            bComboBox.IsDropDownOpen = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Records the focused control as footer A's target. It is never cleared, so the last
        /// focused control stays the target after focus leaves.
        /// </summary>
        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            uxEnterSP.Tag = sender;
        }
        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
