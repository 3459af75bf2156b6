/*
 * A WPF page for noise-cancellation settings that lists the active speaker and microphone
 * endpoints through NAudio and turns each user choice into a short UTF-8 text command sent through
 * SendCMD_NoResponse. The constructor swaps in the theme's resource dictionary before
 * InitializeComponent. UserControl_Loaded applies the theme again and starts InitDevice on a
 * thread, which hands its work straight back to the UI thread. There it builds the two drop-down
 * lists and restores the switch states from the registry, and the checkbox handlers send the
 * matching commands. SoundDeviceChangedEventWatcher_EventArrived rebuilds the lists whenever a
 * device-change event arrives, turns both switches off and reports the default devices again. Each
 * list button's Tag holds the device's index in the unfiltered active-endpoint list, and that
 * index is the number sent with Spe_Change and Mic_Change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using NAudio.CoreAudioApi;
using System.Threading;
using System.Threading.Tasks;
using SharedData;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UC_NoiseCancellation
{
    /// <summary>
    /// Interaction logic for UC_Main.xaml
    /// </summary>
    public partial class UC_Main : UserControl
    {
        /// <summary>
        /// Registry key that InitDevice reads the saved switch states from; each value is read as a
        /// string and counts as on only when it equals "true".
        /// </summary>
        public const string RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\NoiseCancellation";
        /// <summary>
        /// True while Sp_SpeakerOption is shown; Btn_Speaker_CB_Click toggles it, and choosing a
        /// device or turning the speaker switch off resets it.
        /// </summary>
        bool SpeakerOptionIsOpen;
        bool MicOptionIsOpen;

        public UC_Main()
        {
            // The theme swap runs before InitializeComponent so that the XAML's resource lookups
            // resolve against the dictionary for the current theme.
            string currentTheme = SharedData.API.GetTheme().ToString();
            System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();
            List<ResourceDictionary> RemoveList = new List<ResourceDictionary>();
            foreach (var item in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                // Only dictionaries loaded from this assembly's pack URI are candidates, so
                // dictionaries merged by other components are left alone.
                if (item.Source.ToString().Contains("pack://application:,,,/UC_NoiseCancellation;Component/"))
                {
                    RemoveList.Add(item);
                }
            }
            // Matches are gathered first and removed in a second pass, because removing from
            // MergedDictionaries inside the foreach would invalidate the enumerator.
            // ResourceDictionary.Contains tests for a resource key, so a candidate is removed only
            // if it defines a key named Dark or Light.
            for (int i = 0; i < RemoveList.Count; i++)
            {
                if (RemoveList[i].Contains("Dark") || RemoveList[i].Contains("Light"))
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(RemoveList[i]);
                }
            }
            // If building the theme-named URI or loading that dictionary throws, the Dark
            // dictionary is loaded instead.
            try
            {
                dict.Source = new Uri(string.Format("pack://application:,,,/UC_NoiseCancellation;Component/Resources/{0}.xaml", currentTheme), UriKind.RelativeOrAbsolute);
            }
            catch
            {
                dict.Source = new Uri("pack://application:,,,/UC_NoiseCancellation;Component/Resources/Dark.xaml", UriKind.RelativeOrAbsolute);
            }
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);

            InitializeComponent();

            // Keyboard focus entering or leaving the control shows or hides the back and select
            // hints.
            this.IsKeyboardFocusWithinChanged += UC_Main_IsKeyboardFocusWithinChanged;
            // On the 8-inch model the page is 1200 pixels tall, and the lists, tips and footer
            // hints get fixed absolute positions to match.
            if (API.Is8inchModel())
            {
                this.Height = 1200;
                grid_Main.Height = 1200;

                br_Speaker.Height = 709;
                br_Mic.Height = 709;

                tb_Speaker_On_Tips.Margin = new Thickness(40, 1035, 0, 0);
                tb_Mic_On_Tips.Margin = new Thickness(738, 1035, 0, 0);

                Btn_Back.Margin = new Thickness(1097, 1149, 0, 0);
                Btn_TextBack.Margin = new Thickness(1161, 1146, 0, 0);
                img_A.Margin = new Thickness(1273, 1149, 0, 0);
                tb_Select.Margin = new Thickness(1337, 1146, 0, 0);
            }
        }

        /// <summary>
        /// Rebuilds both device lists when a device-change event arrives. The event arrives off the
        /// UI thread, so the whole rebuild runs inside Dispatcher.Invoke, and the caller waits
        /// until it finishes. Any exception is swallowed, which can leave the lists partly built.
        /// </summary>
        public void SoundDeviceChangedEventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Clearing first stops the rebuild from adding duplicate entries.
                    Sp_SpeakerOption.Children.Clear();
                    Sp_MicOption.Children.Clear();

                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                    MMDeviceCollection Speaker = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                    MMDeviceCollection Microphone = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

                    // Unchecking runs the Unchecked handlers, which disable the controls, close
                    // the lists and send DisabledDL and DisabledUL. The 100 ms spin blocks the UI
                    // thread between the two commands.
                    CheckBox_Speaker_OnOff.IsChecked = false;
                    SpinWait.SpinUntil(() => false, 100);
                    CheckBox_Mic_OnOff.IsChecked = false;

                    List<MMDevice> SpeakerDevices = Speaker.ToList();
                    MMDevice speakerDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    // Names that contain any of the three filtered substrings, compared in lower
                    // case, are skipped, but i still counts them. With an active list [A, virtual
                    // line X, B], B gets Tag 2, and choosing it sends "Spe_Change,2".
                    for (int i = 0; i < SpeakerDevices.Count; i++)
                    {
                        if (!SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("virtual line") && !SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("pelravel sound tune") && !SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("intelligo"))
                        {
                            Button button = new Button();
                            button.Tag = i;
                            button.Content = SpeakerDevices[i].FriendlyName;
                            button.Style = TryFindResource("Style_UC_Combobox_Btn_ItemContainer") as Style;
                            button.Margin = new Thickness(0, -0.5, 0, 0);
                            button.Click += Container_Speaker_Click;
                            button.SetValue(AutomationProperties.NameProperty, SpeakerDevices[i].FriendlyName);
                            Sp_SpeakerOption.Children.Add(button);

                            // The default endpoint is matched by friendly name, and each matching
                            // button sends Spe_Change. If no default render device exists,
                            // GetDefaultAudioEndpoint throws, the catch swallows it and the
                            // microphone list is not rebuilt.
                            if (SpeakerDevices[i].FriendlyName.Equals(speakerDevice.FriendlyName))
                            {
                                Btn_Speaker_CB.Content = SpeakerDevices[i].FriendlyName;
                                SendCMD_NoResponse("Spe_Change," + button.Tag.ToString());
                            }
                        }
                    }

                    // Spins for 100 ms on the UI thread before the microphone list is built, so
                    // the Mic_Change command comes after the speaker command.
                    SpinWait.SpinUntil(() => false, 100);

                    List<MMDevice> MicrophoneDevices = Microphone.ToList();
                    MMDevice microphoneDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                    for (int i = 0; i < MicrophoneDevices.Count; i++)
                    {
                        if (!MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("virtual line") && !MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("pelravel sound tune") && !MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("intelligo"))
                        {
                            Button button = new Button();
                            button.Tag = i;
                            button.Content = MicrophoneDevices[i].FriendlyName;
                            button.Style = TryFindResource("Style_UC_Combobox_Btn_ItemContainer") as Style;
                            button.Margin = new Thickness(0, -0.5, 0, 0);
                            button.Click += Container_Mic_Click;
                            button.SetValue(AutomationProperties.NameProperty, MicrophoneDevices[i].FriendlyName);
                            Sp_MicOption.Children.Add(button);

                            // As with speakers, the current default capture device is shown and
                            // its unfiltered index is sent as "Mic_Change,<index>".
                            if (MicrophoneDevices[i].FriendlyName.Equals(microphoneDevice.FriendlyName))
                            {
                                Btn_Mic_CB.Content = MicrophoneDevices[i].FriendlyName;
                                SendCMD_NoResponse("Mic_Change," + button.Tag.ToString());
                            }
                        }
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the hints keep their layout space while invisible.
        /// </summary>
        private void UC_Main_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsKeyboardFocusWithin == true)
            {
                Btn_Back.Visibility = Visibility.Visible;
                Btn_TextBack.Visibility = Visibility.Visible;
                img_A.Visibility = Visibility.Visible;
                tb_Select.Visibility = Visibility.Visible;
            }
            else
            {
                Btn_Back.Visibility = Visibility.Hidden;
                Btn_TextBack.Visibility = Visibility.Hidden;
                img_A.Visibility = Visibility.Hidden;
                tb_Select.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Thread that runs InitDevice. Its body is dispatched back to the UI thread, so the thread
        /// itself does little more than wait.
        /// </summary>
        Thread initDeviceThread;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Sp_SpeakerOption.Children.Clear();
                Sp_MicOption.Children.Clear();
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                MMDeviceCollection Speaker = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                MMDeviceCollection Microphone = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                // InitDevice calls Dispatcher.Invoke, and the UI thread is busy inside this
                // handler, so the device lists are built only after Loaded returns and the theme
                // below is in place.
                initDeviceThread = new Thread(InitDevice);
                initDeviceThread.Start();
                // Applies the theme again with the same remove-then-add steps as the constructor.
                string currentTheme = SharedData.API.GetTheme().ToString();
                System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();
                List<ResourceDictionary> RemoveList = new List<ResourceDictionary>();
                foreach (var item in System.Windows.Application.Current.Resources.MergedDictionaries)
                {
                    if (item.Source.ToString().Contains("pack://application:,,,/UC_NoiseCancellation;Component/"))
                    {
                        RemoveList.Add(item);
                    }
                }
                for (int i = 0; i < RemoveList.Count; i++)
                {
                    if (RemoveList[i].Contains("Dark") || RemoveList[i].Contains("Light"))
                    {
                        System.Windows.Application.Current.Resources.MergedDictionaries.Remove(RemoveList[i]);
                    }
                }
                try
                {
                    dict.Source = new Uri(string.Format("pack://application:,,,/UC_NoiseCancellation;Component/Resources/{0}.xaml", currentTheme), UriKind.RelativeOrAbsolute);
                }
                catch
                {
                    dict.Source = new Uri("pack://application:,,,/UC_NoiseCancellation;Component/Resources/Dark.xaml", UriKind.RelativeOrAbsolute);
                }
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception exception)
            {
                new StackTrace(exception, true).GetFrame(0).GetFileLineNumber();
            }
        }

        /// <summary>
        /// Shows the chosen name, closes the list, returns focus to the drop-down button and sends
        /// "Spe_Change,&lt;Tag&gt;". It then shows the auto-volume checkbox again, which
        /// Btn_Speaker_CB_Click hid while the list was open.
        /// </summary>
        private void Container_Speaker_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button SelectButton = sender as Button;
                Btn_Speaker_CB.Content = SelectButton.Content;
                Sp_SpeakerOption.Visibility = Visibility.Hidden;
                Btn_Speaker_CB.Focus();
                SpeakerOptionIsOpen = false;
                SendCMD_NoResponse("Spe_Change," + SelectButton.Tag);
                CheckBox_AutoVolume.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Microphone version of Container_Speaker_Click: sends "Mic_Change,&lt;Tag&gt;" and shows
        /// the voice-amplify checkbox again.
        /// </summary>
        private void Container_Mic_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button SelectButton = sender as Button;
                Btn_Mic_CB.Content = SelectButton.Content;
                Sp_MicOption.Visibility = Visibility.Hidden;
                Btn_Mic_CB.Focus();
                MicOptionIsOpen = false;
                SendCMD_NoResponse("Mic_Change," + SelectButton.Tag);
                CheckBox_VoiceAmplify.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens or closes the speaker list. The auto-volume checkbox is hidden only when the list
        /// has two or more entries, so a one-entry list leaves it visible.
        /// </summary>
        private void Btn_Speaker_CB_Click(object sender, RoutedEventArgs e)
        {
            if (!SpeakerOptionIsOpen)
            {
                SpeakerOptionIsOpen = true;
                Sp_SpeakerOption.Visibility = Visibility.Visible;
                if (Sp_SpeakerOption.Children.Count > 1)
                {
                    CheckBox_AutoVolume.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                SpeakerOptionIsOpen = false;
                Sp_SpeakerOption.Visibility = Visibility.Hidden;
                CheckBox_AutoVolume.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens or closes the microphone list. The voice-amplify checkbox is hidden only when the
        /// list has more than one entry.
        /// </summary>
        private void Btn_Mic_CB_Click(object sender, RoutedEventArgs e)
        {
            if (!MicOptionIsOpen)
            {
                MicOptionIsOpen = true;
                Sp_MicOption.Visibility = Visibility.Visible;
                if (Sp_MicOption.Children.Count > 1)
                {
                    CheckBox_VoiceAmplify.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                MicOptionIsOpen = false;
                Sp_MicOption.Visibility = Visibility.Hidden;
                CheckBox_VoiceAmplify.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns the speaker side on: enables its controls, sends EnabledDL and shows the tip for
        /// about 3 seconds. The wait spins on a thread-pool thread, and the tip is hidden through
        /// the dispatcher of DataCenter._UC_Main, not through this instance's own dispatcher.
        /// </summary>
        private async void CheckBox_Speaker_OnOff_Checked(object sender, RoutedEventArgs e)
        {
            _img_Speaker_OnOff.Source = TryFindResource("PNG_NoiseCancellation_Speaker_On") as BitmapImage;
            tb_Speaker_On_Tips.Visibility = Visibility.Visible;
            Btn_Speaker_CB.IsEnabled = true;
            CheckBox_AutoVolume.IsEnabled = true;
            SendCMD_NoResponse("EnabledDL");
            await Task.Run(() =>
            {

                SpinWait.SpinUntil(() => false, 3000);
                DataCenter._UC_Main.Dispatcher.Invoke(() =>
                {
                    tb_Speaker_On_Tips.Visibility = Visibility.Hidden;
                });
            });
        }

        /// <summary>
        /// Ignores sender and e, so InitDevice can call it directly with nulls to force the off
        /// state.
        /// </summary>
        private void CheckBox_Speaker_OnOff_Unchecked(object sender, RoutedEventArgs e)
        {
            _img_Speaker_OnOff.Source = TryFindResource("PNG_NoiseCancellation_Speaker_Off") as BitmapImage;
            tb_Speaker_On_Tips.Visibility = Visibility.Hidden;
            Btn_Speaker_CB.IsEnabled = false;
            CheckBox_AutoVolume.IsEnabled = false;
            Sp_SpeakerOption.Visibility = Visibility.Hidden;
            SpeakerOptionIsOpen = false;
            SendCMD_NoResponse("DisabledDL");
        }

        /// <summary>
        /// Turns the microphone side on: enables its controls, sends EnabledUL and hides the tip
        /// again after about 3 seconds, in the same way as the speaker handler.
        /// </summary>
        private async void CheckBox_Mic_OnOff_Checked(object sender, RoutedEventArgs e)
        {
            _img_Mic_OnOff.Source = TryFindResource("PNG_NoiseCancellation_Mic_On") as BitmapImage;
            Btn_Mic_CB.IsEnabled = true;
            CheckBox_VoiceAmplify.IsEnabled = true;
            tb_Mic_On_Tips.Visibility = Visibility.Visible;
            SendCMD_NoResponse("EnabledUL");
            await Task.Run(() =>
            {
                SpinWait.SpinUntil(() => false, 3000);
                DataCenter._UC_Main.Dispatcher.Invoke(() =>
                {
                    tb_Mic_On_Tips.Visibility = Visibility.Hidden;
                });
            });
        }

        /// <summary>
        /// Turns the microphone side off, closes its list and sends DisabledUL. InitDevice also
        /// calls it directly with null arguments.
        /// </summary>
        private void CheckBox_Mic_OnOff_Unchecked(object sender, RoutedEventArgs e)
        {
            _img_Mic_OnOff.Source = TryFindResource("PNG_NoiseCancellation_Mic_Off") as BitmapImage;
            tb_Mic_On_Tips.Visibility = Visibility.Hidden;
            Btn_Mic_CB.IsEnabled = false;
            CheckBox_VoiceAmplify.IsEnabled = false;
            Sp_MicOption.Visibility = Visibility.Hidden;
            MicOptionIsOpen = false;
            SendCMD_NoResponse("DisabledUL");
        }

        /// <summary>
        /// Asks the main UI to go back; Escape in UserControl_PreviewKeyDown sends the same
        /// message.
        /// </summary>
        private void Btn_Back_Click(object sender, RoutedEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        /// <summary>
        /// The auto-volume and voice-amplify checkboxes each send only an enable or disable command
        /// and change no other control.
        /// </summary>
        private void CheckBox_AutoVolume_Checked(object sender, RoutedEventArgs e)
        {
            SendCMD_NoResponse("EnabledAutoVolume");
        }

        private void CheckBox_AutoVolume_Unchecked(object sender, RoutedEventArgs e)
        {
            SendCMD_NoResponse("DisabledAutoVolume");
        }

        private void CheckBox_VoiceAmplify_Checked(object sender, RoutedEventArgs e)
        {
            SendCMD_NoResponse("EnabledVoiceAmplify");
        }

        private void CheckBox_VoiceAmplify_Unchecked(object sender, RoutedEventArgs e)
        {
            SendCMD_NoResponse("DisabledVoiceAmplify");
        }

        /// <summary>
        /// Encodes the command as UTF-8 and sends it labelled with DataCenter.ComponentName; it
        /// does not wait for a reply.
        /// </summary>
        public void SendCMD_NoResponse(string cmd)
        {
            var cmdData = Encoding.UTF8.GetBytes(cmd);
            API.SendDataToAPI(DataCenter.ComponentName, cmdData);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                    break;
            }
        }

        /// <summary>
        /// Return toggles the switch, and with it the Checked or Unchecked handler. A null
        /// (indeterminate) IsChecked counts as unchecked and becomes true.
        /// </summary>
        private void CheckBox_Speaker_OnOff_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_Speaker_OnOff.IsChecked == true)
                {
                    CheckBox_Speaker_OnOff.IsChecked = false;
                }
                else
                {
                    CheckBox_Speaker_OnOff.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Return toggles auto-volume in the same way, which sends EnabledAutoVolume or
        /// DisabledAutoVolume.
        /// </summary>
        private void CheckBox_AutoVolume_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_AutoVolume.IsChecked == true)
                {
                    CheckBox_AutoVolume.IsChecked = false;
                }
                else
                {
                    CheckBox_AutoVolume.IsChecked = true;
                }
            }
        }

        private void CheckBox_Mic_OnOff_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_Mic_OnOff.IsChecked == true)
                {
                    CheckBox_Mic_OnOff.IsChecked = false;
                }
                else
                {
                    CheckBox_Mic_OnOff.IsChecked = true;
                }
            }
        }

        private void CheckBox_VoiceAmplify_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (CheckBox_VoiceAmplify.IsChecked == true)
                {
                    CheckBox_VoiceAmplify.IsChecked = false;
                }
                else
                {
                    CheckBox_VoiceAmplify.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Unchecking fires the Unchecked handlers, so DisabledDL and DisabledUL are sent only for
        /// switches that were on.
        /// </summary>
        public void OneClickReset()
        {
            CheckBox_Speaker_OnOff.IsChecked = false;
            CheckBox_Mic_OnOff.IsChecked = false;
        }

        /// <summary>
        /// Builds both lists and restores the switch states from the registry, all on the UI thread
        /// through Dispatcher.Invoke. Unlike the device-change handler, it does not clear the lists
        /// first and does not send Spe_Change or Mic_Change.
        /// </summary>
        public void InitDevice()
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                    MMDeviceCollection Speaker = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
                    MMDeviceCollection Microphone = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

                    List<MMDevice> SpeakerDevices = Speaker.ToList();
                    MMDevice speakerDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    for (int i = 0; i < SpeakerDevices.Count; i++)
                    {
                        if (!SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("virtual line") && !SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("pelravel sound tune") && !SpeakerDevices[i].FriendlyName.ToLowerInvariant().Contains("intelligo"))
                        {
                            Button button = new Button();
                            button.Tag = i;
                            button.Content = SpeakerDevices[i].FriendlyName;
                            button.Style = TryFindResource("Style_UC_Combobox_Btn_ItemContainer") as Style;
                            button.Margin = new Thickness(0, -0.5, 0, 0);
                            button.Click += Container_Speaker_Click;
                            button.SetValue(AutomationProperties.NameProperty, SpeakerDevices[i].FriendlyName);
                            Sp_SpeakerOption.Children.Add(button);

                            // Only the displayed name is set here; no device-change command is
                            // sent.
                            if (SpeakerDevices[i].FriendlyName.Equals(speakerDevice.FriendlyName))
                            {
                                Btn_Speaker_CB.Content = SpeakerDevices[i].FriendlyName;
                            }
                        }

                    }
                    List<MMDevice> MicrophoneDevices = Microphone.ToList();
                    MMDevice microphoneDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                    for (int i = 0; i < MicrophoneDevices.Count; i++)
                    {
                        if (!MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("virtual line") && !MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("pelravel sound tune") && !MicrophoneDevices[i].FriendlyName.ToLowerInvariant().Contains("intelligo"))
                        {
                            Button button = new Button();
                            button.Tag = i;
                            button.Content = MicrophoneDevices[i].FriendlyName;
                            button.Style = TryFindResource("Style_UC_Combobox_Btn_ItemContainer") as Style;
                            button.Margin = new Thickness(0, -0.5, 0, 0);
                            button.Click += Container_Mic_Click;
                            button.SetValue(AutomationProperties.NameProperty, MicrophoneDevices[i].FriendlyName);
                            Sp_MicOption.Children.Add(button);

                            if (MicrophoneDevices[i].FriendlyName.Equals(microphoneDevice.FriendlyName))
                            {
                                Btn_Mic_CB.Content = MicrophoneDevices[i].FriendlyName;
                            }
                        }
                    }

                    // Missing values default to "false". The comparison is case-sensitive, so
                    // "True" would restore the switch as off.
                    string enableDl = SharedData.API.GetRegValue(RegPath, "EnabledDL", "false").ToString();
                    string autoLevelValue = SharedData.API.GetRegValue(RegPath, "AutoVolumeStatus", "false").ToString();
                    if (enableDl.Equals("true"))
                    {
                        // Setting true fires Checked, which sends EnabledDL and shows the tip. If
                        // the box is already checked, no event fires and nothing is sent.
                        CheckBox_Speaker_OnOff.IsChecked = true;
                    }
                    else
                    {
                        CheckBox_Speaker_OnOff.IsChecked = false;
                        // Setting IsChecked to a value it already has raises no Unchecked event,
                        // so the handler is called directly to disable the speaker controls and
                        // send DisabledDL. If the box was checked before, DisabledDL is sent
                        // twice.
                        CheckBox_Speaker_OnOff_Unchecked(null, null);
                    }
                    // Auto-volume is restored regardless of the speaker switch, but stays disabled
                    // while the speaker switch is off.
                    if (autoLevelValue.Equals("true"))
                    {
                        CheckBox_AutoVolume.IsChecked = true;
                    }
                    else
                    {
                        CheckBox_AutoVolume.IsChecked = false;
                    }
                    string enableUl = SharedData.API.GetRegValue(RegPath, "EnabledUL", "false").ToString();
                    string enhanceVoiceValue = SharedData.API.GetRegValue(RegPath, "VoiceAmplifyStatus", "false").ToString();
                    if (enableUl.Equals("true"))
                    {
                        CheckBox_Mic_OnOff.IsChecked = true;
                    }
                    else
                    {
                        CheckBox_Mic_OnOff.IsChecked = false;
                        // Forces the microphone off state for the same reason as the speaker
                        // branch above.
                        CheckBox_Mic_OnOff_Unchecked(null, null);
                    }
                    if (enhanceVoiceValue.Equals("true"))
                    {
                        CheckBox_VoiceAmplify.IsChecked = true;
                    }
                    else
                    {
                        CheckBox_VoiceAmplify.IsChecked = false;
                    }
                }
                catch(Exception e)
                {
                    // A failure here only writes to the console, and any states not yet restored
                    // keep their current values.
                    Console.WriteLine(e.ToString());
                }

            });
        }
    }
}
