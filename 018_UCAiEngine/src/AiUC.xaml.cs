/*
 * Builds a settings panel whose four check boxes mirror registry values under the local machine's
 * Component keys and write changes back through NativeNamedPipeClient.WriteRegistry. The
 * constructor reads each value once and then sets ini, so the Checked and Unchecked handlers skip
 * the initial assignments; after that they do the writing. A WMI watcher on the User Scenario Mode
 * value keeps uxAiCB in step with outside changes. Focus handlers move a selection marker
 * (uxSelctSP) and record the focused control in uxEnterSP.Tag, so a click on uxEnterSP toggles
 * that box or opens the InfoWin dialog. Escape or the back panel asks the main UI to return to the
 * previous component.
 */
using Microsoft.Win32;
using NamedPipeClientLib;
using SharedData;
using System;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using UC_Dynamic;

namespace UC_AiEngine
{
    /// <summary>
    /// AiUC.xaml 的互動邏輯
    /// </summary>
    public partial class AiUC : UserControl
    {
        /// <summary>
        /// Replaced by a fresh InfoWin each time settings open. The focus handlers read its
        /// visibility, so focus moves while it is shown leave the selection marker alone.
        /// </summary>
        InfoWin iWin=new InfoWin();
        /// <summary>
        /// False during construction. Every Checked and Unchecked handler returns early while it is
        /// false, so loading registry values into the check boxes does not write the same values
        /// straight back.
        /// </summary>
        private bool ini = false;
        public AiUC()
        {
            InitializeComponent();

            C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);
            ChangeUI_Layout((int)API.GetTheme());


            // Opened here because every write this control makes goes through
            // NativeNamedPipeClient.
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            string NahimicRegeditPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\Nahimic";
            // Drops the last seven characters (the final key name) and appends "AI Engine", giving
            // the sibling AI Engine key under the same Component key.
            string AiRegeditPath= NahimicRegeditPath.Substring(0, NahimicRegeditPath.Length - 7) + "AI Engine";
            string MenuIndex = "1";
            try
            {
                // A missing key makes Registry.GetValue return null, so ToString throws and the
                // catch keeps "1". A missing value returns the supplied "1". Any other value, such
                // as "0", unchecks the box.
                MenuIndex = Microsoft.Win32.Registry.GetValue(AiRegeditPath, "Lighting", "1").ToString();
            }
            catch
            {
            }
            switch (MenuIndex)
            {
                case "1":
                    this.uxLightCB.IsChecked = true;
                    break;
                default:
                    this.uxLightCB.IsChecked = false;
                    break;
            }

            MenuIndex = "1";
            try
            {
                MenuIndex = Microsoft.Win32.Registry.GetValue(NahimicRegeditPath, "NahimicSupport", "1").ToString();
            }
            catch
            {
                // Unlike the other reads, a failure here counts as unsupported, which collapses
                // the audio box instead of showing it checked.
                MenuIndex = "0";
            }
            // The audio box appears only when the support flag reads "1"; otherwise it is
            // collapsed and never loaded from the registry.
            if (MenuIndex == "1")
            {
                try
                {
                    // On failure MenuIndex keeps the "1" just read, so the box defaults to
                    // checked.
                    MenuIndex = Microsoft.Win32.Registry.GetValue(AiRegeditPath, "Audio", "1").ToString();
                }
                catch
                {
                }
                switch (MenuIndex)
                {
                    case "1":
                        this.uxAudioCB.IsChecked = true;
                        break;
                    default:
                        this.uxAudioCB.IsChecked = false;
                        break;
                }
            }
            else
            {
                this.uxAudioCB.Visibility = Visibility.Collapsed;
            }

            MenuIndex = "1";
            try
            {
                MenuIndex = Microsoft.Win32.Registry.GetValue(AiRegeditPath, "Performance", "1").ToString();
            }
            catch
            {
            }
            switch (MenuIndex)
            {
                case "1":
                    this.uxPerCB.IsChecked = true;
                    break;
                default:
                    this.uxPerCB.IsChecked = false;
                    break;
            }


            this.PreviewKeyDown += new KeyEventHandler(AiUC_PreviewKeyDown);

            // Watches only HKLM for changes to the Mode value. Each quadrupled backslash in the C#
            // literal becomes the doubled backslash that a WQL string needs for each key
            // separator.
            ManagementEventWatcher watcherWolf = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\User Scenario' AND ValueName='Mode'"));
            watcherWolf.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            watcherWolf.Start();
            // One manual call loads the current Mode. Its UI update is queued through BeginInvoke,
            // so it runs after ini is set below and can raise uxAiCB's Checked or Unchecked
            // handler.
            WatcherWolf_EventArrived(null, null);
            ini = true;
            // Loaded rereads Lighting each time the control is loaded, for example each time
            // MapToContent adds the cached instance again.
            this.Loaded += new RoutedEventHandler(AiUC_Loaded);
        }
        /// <summary>
        /// Applies the theme index to this control and forwards it to the current InfoWin, so an
        /// open dialog matches.
        /// </summary>
        public void ChangeUI_Layout(int LayoutIndex)
        {
            C_Localization.ChangeUI_Color(LayoutIndex, this);
            if (iWin != null)
                iWin.ChangeUI_Layout(LayoutIndex);
        }

        /// <summary>
        /// Same Lighting read as in the constructor. Because ini is already true, a changed value
        /// here raises the Checked or Unchecked handler, which writes back the value just read.
        /// </summary>
        private void AiUC_Loaded(object sender, RoutedEventArgs e)

        {
            string AiRegeditPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine";
            string MenuIndex = "1";
            try
            {
                MenuIndex = Microsoft.Win32.Registry.GetValue(AiRegeditPath, "Lighting", "1").ToString();
            }
            catch
            {
            }
            switch (MenuIndex)
            {
                case "1":
                    this.uxLightCB.IsChecked = true;
                    break;
                default:
                    this.uxLightCB.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// EventArrived is raised off the UI thread, so the box is updated through the dispatcher.
        /// A missing key (null) and a missing value (the default) both map to "5", which checks
        /// uxAiCB; any other Mode unchecks it.
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string aiRegeditPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario";
            string ScearioIndex = (Microsoft.Win32.Registry.GetValue(aiRegeditPath, "Mode", "5") ?? "5").ToString();

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (ScearioIndex)
                {

                    case "5":
                        this.uxAiCB.IsChecked = true;
                        break;
                    default:
                        this.uxAiCB.IsChecked = false;
                        break;
                }
            }));
        }
        private void AiUC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // MapToContent reuses one instance that stays alive after it leaves view, so only a
            // visible instance reacts to Escape.
            if(this.IsVisible)
            {
                if (e.Key == Key.Escape)
                {
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                }
            }
        }
        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            // The cast assumes the handler is wired only to CheckBox controls. Toggling raises
            // Checked or Unchecked, and those handlers write the registry.
            CheckBox selectedRadioButton = (CheckBox)sender;
            if (e.Key == Key.Enter)
            {
                selectedRadioButton.IsChecked = !selectedRadioButton.IsChecked;
            }
        }


        /// <summary>
        /// Shows the marker and stores the focused control in uxEnterSP.Tag for
        /// UxEnterSP_MouseLeftButtonDown. Among buttons only uxSetting counts; for other controls
        /// nothing changes while the InfoWin dialog is visible.
        /// </summary>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                if ((sender as Button).Name == "uxSetting")
                {
                    uxSelctSP.Visibility = Visibility.Visible;
                    uxEnterSP.Tag = sender;
                }
            }
            else
            {
                if (!iWin.IsVisible)
                {
                    uxSelctSP.Visibility = Visibility.Visible;
                    uxEnterSP.Tag = sender;
                }
            }
        }
        /// <summary>
        /// Mirrors GotFocus: hides the marker and clears Tag under the same conditions, so a click
        /// on uxEnterSP with nothing focused does nothing.
        /// </summary>
        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                if ((sender as Button).Name == "uxSetting")
                {
                    uxSelctSP.Visibility = Visibility.Collapsed;
                    uxEnterSP.Tag = null;
                }
                    
            }
            else
            {
                if (!iWin.IsVisible)
                {
                    uxSelctSP.Visibility = Visibility.Collapsed;
                    uxEnterSP.Tag = null;
                }
            }
            return;
 
        }
        /// <summary>
        /// When keyboard focus first enters the control (false to true), focus moves to uxAiCB. The
        /// second Focus call, queued at Input priority, repeats the move after pending input work
        /// in case that work shifts focus elsewhere.
        /// </summary>
        private void AiUC_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool NewValue =(bool) e.NewValue;
            bool OldValue = (bool)e.OldValue;
            if(NewValue==true && OldValue==false)
            {
                this.uxAiCB.Focus();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.uxAiCB.Focus();
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the marker is hidden and Tag cleared
        /// before it and both are restored to uxSetting after. Each call builds a new InfoWin,
        /// sized to uxtestGrid's current size and owned by the main window.
        /// </summary>
        private void UxSetting_Click(object sender, RoutedEventArgs e)
        {
            uxSelctSP.Visibility = Visibility.Collapsed;
            uxEnterSP.Tag = null;

            iWin = new InfoWin();
            iWin.uxDownControlGrid.Width = uxtestGrid.ActualWidth;
            iWin.uxDownControlGrid.Height = uxtestGrid.ActualHeight;
            iWin.setFocus();
            iWin.Owner = System.Windows.Application.Current.MainWindow;
            iWin.ShowDialog();

            uxSelctSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = uxSetting;
        }

        /// <summary>
        /// WPF raises Checked or Unchecked before Click for the same toggle. Checked writes Mode
        /// "5". Unchecked with uxPerCB checked writes "2" when BaseBoardProduct contains "1T41" and
        /// "4" otherwise. With both unchecked nothing is written. MainEntry must have set
        /// BaseBoardProduct first.
        /// </summary>
        private void UxAiCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxAiCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "5");
            }
            else if (this.uxPerCB.IsChecked == true)
            {
                if (DataCenter.BaseBoardProduct.Contains("1T41"))
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "2");
                }
                else
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "4");
                }
            }
            return;
        }
        /// <summary>
        /// Writes "1" when checked and "0" otherwise, which includes the null indeterminate state.
        /// </summary>
        public void UxLightCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxLightCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "0");
            }
            return;
        }
        public void UxAudioCB_Click(object sender, RoutedEventArgs e)
        {
            if (this.uxAudioCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "0");
            }
            return;
        }

        private void UxEnterSP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tag holds whichever control last gained focus. Toggling a check box raises its
            // Checked or Unchecked handler, which writes the registry. A Button tag can only be
            // uxSetting, so the settings dialog opens.
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is CheckBox)
                {
                    CheckBox myCheckBox = uxEnterSP.Tag as CheckBox;
                    myCheckBox.IsChecked = !myCheckBox.IsChecked;
                    myCheckBox.Focus();
                }
                else if (uxEnterSP.Tag is Button)
                {
                    UxSetting_Click(null, null);
                }
            }
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sends the same request as Escape, triggered by a click on the back panel.
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        /// <summary>
        /// Handles both user and watcher-driven unchecks. The watcher unchecks only after Mode has
        /// already left "5", so the requirement that Mode still reads "5" (a missing key counts as
        /// "5") stops those updates from writing. A visible user uncheck with uxPerCB checked
        /// writes "2" or "4" as in UxAiCB_Click.
        /// </summary>
        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxAiCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "5");
            }
            else if(this.IsVisible && this.uxPerCB.IsChecked == true && (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "5") ?? "5").ToString() == "5")
            {
                if (DataCenter.BaseBoardProduct.Contains("1T41"))
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "2");
                }
                else
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "4");
                }
            }
        }

        /// <summary>
        /// Writes "5" when checked; the uxPerCB branch follows the same board rule as UxAiCB_Click.
        /// </summary>
        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxAiCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "5");
            }
            else if (this.uxPerCB.IsChecked == true)
            {
                if (DataCenter.BaseBoardProduct.Contains("1T41"))
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "2");
                }
                else
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario", "Mode", "4");
                }
            }
            return;
        }
        /// <summary>
        /// The Lighting, Audio and Performance handlers each write "1" or "0" to their AI Engine
        /// value from the box's current state once ini is set.
        /// </summary>
        public void UxLightCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxLightCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "0");
            }
            return;
        }
        private void UxLightCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxLightCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "0");
            }
        }
        private void UxAudioCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxAudioCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "0");
            }
        }
        /// <summary>
        /// Performance updates only its own value. When uxAiCB is unchecked, the Mode fallback
        /// reads uxPerCB's state at that moment.
        /// </summary>
        private void UxPerCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxPerCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Performance", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Performance", "0");
            }
        }
        private void UxPerCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxPerCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Performance", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Performance", "0");
            }
        }
        public void UxAudioCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;

            if (this.uxAudioCB.IsChecked == true)
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "1");
            }
            else
            {
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "0");
            }
            return;
        }
    }
}
