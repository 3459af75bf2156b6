/*
 * Code-behind for the sound-profile page: an on/off box, five profile radio buttons and a box that
 * plays a sample for the chosen profile. User changes write the status-set and profile-set
 * registry values through the pipe client. Two WMI watchers on the matching get values refresh the
 * controls on the UI thread. The ini flag is cleared during those refreshes so the
 * Checked/Unchecked forwarders don't write values back. The folder holding the samples is fetched
 * from the host on a background thread through DataCenter.componentLoader.
 */
using SharedData;
using System;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using NamedPipeClientLib;
using Microsoft.Win32;

namespace UC_Nahimic
{
    public partial class NahimicUC : UserControl
    {
        /// <summary>
        /// Background thread started by CheckLocation that asks the host for the sample folder.
        /// </summary>
        internal Thread Thread_Set;
        /// <summary>
        /// Sample folder from the host's reply; null until PlayStatus returns, and put in front of
        /// PlayMusicFile when playing.
        /// </summary>
        private string LocationPath;
        /// <summary>
        /// False during construction and while watcher callbacks set controls; the
        /// Checked/Unchecked forwarders do nothing while it is false.
        /// </summary>
        private bool ini = false;

        private MediaPlayer player = new MediaPlayer();
        /// <summary>
        /// Sample file name for the current profile, with a leading backslash so it appends
        /// directly to LocationPath; empty until a profile is shown.
        /// </summary>
        private string PlayMusicFile = "";

        public NahimicUC()
        {
            InitializeComponent();

            // update language
            UC_Dynamic.C_Localization.ChangeToSelectedLanguage(DataCenter.CurrentUICultureName, this);

            // update theme
            ChangeUI_Layout((int)API.GetTheme());

            // first update from registry
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            // Both refreshes are queued on the dispatcher, so they run once the dispatcher is free
            // and not inside this constructor.
            WatcherWolf_EventArrived(null, null);
            WatcherWolfCurrent_EventArrived(null, null);

            // user input
            this.PreviewKeyDown += NahimicUC_PreviewKeyDown;

            // registry watcher (for Nahimic Enable/Disable)
            ManagementEventWatcher watcher1 = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\Nahimic' AND ValueName='NahimicStatusGet'"));
            // WMI raises EventArrived on a worker thread, which is why each handler marshals its
            // work through Dispatcher.BeginInvoke.
            watcher1.EventArrived += WatcherWolf_EventArrived;
            watcher1.Start();
            // Read again after Start so a change made before the watcher began is still shown.
            WatcherWolf_EventArrived(null, null);

            // registry watcher (for Profile Set up)
            ManagementEventWatcher watcher2 = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\Nahimic' AND ValueName='NahimicProfileGet'"));
            watcher2.EventArrived += WatcherWolfCurrent_EventArrived;
            watcher2.Start();
            WatcherWolfCurrent_EventArrived(null, null);

            player.MediaEnded += Player_MediaEnded;

            // From here on, Checked/Unchecked changes reach the click handlers.
            ini = true;
        }

        /// <summary>
        /// Unchecking the box lets the Unchecked forwarder run UxPlayCB_Click, which stops the
        /// player.
        /// </summary>
        private void Player_MediaEnded(object sender, EventArgs e)
        {
            uxPlayCB.IsChecked = false;
        }

        /// <summary>
        /// LayoutIndex is the theme from API.GetTheme cast to int; the shared localization helper
        /// applies the colors.
        /// </summary>
        public void ChangeUI_Layout(int LayoutIndex)
        {
			UC_Dynamic.C_Localization.ChangeUI_Color(LayoutIndex, this);
		}

        public void CheckLocation()
        {
            // Initial ini
            Thread_Set = new Thread(new ParameterizedThreadStart(PlayStatus));
            // PlayStatus splits this on ';' and reads two parts, so it must hold a command and a
            // location; here the location is empty.
            Thread_Set.Start(String.Join(";", new string[] { "StartCom", "" }));
        }

        private void RadioButton_KeyDown(object sender, KeyEventArgs e)
        {
            // The page stays alive in DataCenter between displays, so keys are ignored while it is
            // hidden.
            if (!this.IsVisible) return;
            if (sender is CheckBox)
            {
                CheckBox cb = (CheckBox)sender;
                if (e.Key == Key.Return)
                    cb.IsChecked = !cb.IsChecked;
            }
            else
            {
                // Any sender that isn't a CheckBox is cast to RadioButton, which throws for other
                // types; Return only selects an unselected radio button and never clears one.
                RadioButton rb = (RadioButton)sender;
                if (e.Key == Key.Return)
                    if (rb.IsChecked != true)
                        rb.IsChecked = !rb.IsChecked;
            }
        }

        /// <summary>
        /// Asks the host for the location of the sample sound files
        /// </summary>
        private void PlayStatus(object obj)
        {
            // Runs on Thread_Set. For "StartCom;" the split gives "StartCom" and "", and the
            // request sent is "StartCom;StartCom;". SendData returns only when the host's handler
            // does, and its UTF-8 reply becomes LocationPath.
            string[] objs = (obj as string).Split(';');
            string m_cmd = objs[0];
            string m_Location = objs[1];
            byte[] pipeData2 = Encoding.UTF8.GetBytes(String.Join(";", new string[] { "StartCom", m_cmd, m_Location }));
            byte[] resultData2 = DataCenter.componentLoader.SendData(pipeData2);
            LocationPath = Encoding.UTF8.GetString(resultData2);
        }

        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            // The focused control is kept in the Enter panel's Tag so clicking the panel acts on
            // it, and the panel is visible only while such a control has focus.
            uxSelctSP.Visibility = Visibility.Visible;
            uxEnterSP.Tag = sender;
        }

        private void RadioButton_LostFocus(object sender, RoutedEventArgs e)
        {
            uxSelctSP.Visibility = Visibility.Collapsed;
            uxEnterSP.Tag = null;
        }

        private void NahimicUC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsVisible) return;
            if (e.Key == Key.Escape)
            {
                // Escape asks the main UI to go back, the same message the back panel sends.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
            }
        }

        /// <summary>
        /// Shows the sound profile currently stored in the registry
        /// </summary>
        private void WatcherWolfCurrent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Values 0 to 4 select music, movie, communication, gaming and smart; any other value
            // leaves the controls as they were. Example: "2" checks uxComRB and sets the sample to
            // CommunicationSound.mp3.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var ret = "1";
                // Cleared so checking a radio button here doesn't trigger a registry write through
                // the forwarders.
                ini = false;
                try // 2023.09.01 всегда считали реестр проблемной ерундой, так что TRY ловит эту ошибку на всякий пожарный
                {
                    // If the read throws, ret stays "1" and the movie profile is shown.
                    ret = Registry.GetValue(DataCenter.NahimicString, "NahimicProfileGet", "1").ToString();
                }
                catch
                {
                }

                switch (ret)
                {
                    case "0":
                        uxMusicRB.IsChecked = true;
                        uxPlayCB.IsChecked = false;
                        uxPlayCB.Visibility = Visibility.Visible;
                        PlayMusicFile = @"\MusicSound.mp3";
                        break;

                    case "1":
                        uxMovieRB.IsChecked = true;
                        uxPlayCB.IsChecked = false;
                        uxPlayCB.Visibility = Visibility.Visible;
                        PlayMusicFile = @"\MovieSound.wav";
                        break;

                    case "2":
                        uxComRB.IsChecked = true;
                        uxPlayCB.IsChecked = false;
                        uxPlayCB.Visibility = Visibility.Visible;
                        PlayMusicFile = @"\CommunicationSound.mp3";
                        break;

                    case "3":
                        uxGamRB.IsChecked = true;
                        uxPlayCB.IsChecked = false;
                        uxPlayCB.Visibility = Visibility.Visible;
                        PlayMusicFile = @"\GamingSound.wav";
                        break;

                    case "4":
                        uxSmartRB.IsChecked = true;
                        uxPlayCB.IsChecked = false;
                        // The smart profile has no sample, so the play box is hidden and
                        // PlayMusicFile keeps its previous value.
                        uxPlayCB.Visibility = Visibility.Collapsed;
                        break;
                }
                ini = true;
            }));
        }

        /// <summary>
        /// Shows whether Nahimic is enabled or not
        /// </summary>
        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var ret = "1";
                ini = false;
                try // 2023.09.01 всегда считали реестр проблемной ерундой, так что TRY ловит эту ошибку на всякий пожарный
                {
                    ret = Registry.GetValue(DataCenter.NahimicString, "NahimicStatusGet", "1").ToString();
                }
                catch
                {
                }

                // Any value other than "1" shows the effect as off; a failed read keeps the
                // default "1", so it shows on.
                if (ret == "1")
                    uxAiCB.IsChecked = true;
                else
                    uxAiCB.IsChecked = false;

                // Playback stops on every status refresh.
                player.Stop();
                ini = true;
            })); // enddispather
        }

        private void UxAiCB_Click(object sender, RoutedEventArgs e)
        {
            // The pipe connection is opened before each write, as in each write path of this page
            // and the loader.
            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic On/Off
            if (uxAiCB.IsChecked == true)
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicStatusSet", "1");
            else
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicStatusSet", "0");

            // Turning the effect on or off stops any sample and clears the play box.
            player.Stop();
            uxPlayCB.IsChecked = false;
        }

        /// <summary>
        /// Each profile handler takes the same steps: stop playback, clear and show or hide the
        /// play box, write the profile number (music 0, movie 1, communication 2, gaming 3, smart
        /// 4) and set that profile's sample file.
        /// </summary>
        private void UxMusicRB_Click(object sender, RoutedEventArgs e)
        {
            // Stop Play
            player.Stop();
            uxPlayCB.IsChecked = false;
            uxPlayCB.Visibility = Visibility.Visible;

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic Profile
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "0");
            PlayMusicFile = @"\MusicSound.mp3";
        }

        private void UxMovieRB_Click(object sender, RoutedEventArgs e)
        {
            // Stop Play
            player.Stop();
            uxPlayCB.IsChecked = false;
            uxPlayCB.Visibility = Visibility.Visible;

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic Profile
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "1");
            PlayMusicFile = @"\MovieSound.wav";
        }

        private void UxComRB_Click(object sender, RoutedEventArgs e)
        {
            // Stop Play
            player.Stop();
            uxPlayCB.IsChecked = false;
            uxPlayCB.Visibility = Visibility.Visible;

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic Profile
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "2");
            PlayMusicFile = @"\CommunicationSound.mp3";
        }

        /// <summary>
        /// Public because ComponentLoader calls it for the ResetToDefault command.
        /// </summary>
        public void UxGamRB_Click(object sender, RoutedEventArgs e)
        {
            // Stop Play
            player.Stop();
            uxPlayCB.IsChecked = false;
            uxPlayCB.Visibility = Visibility.Visible;

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic Profile
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "3");
            PlayMusicFile = @"\GamingSound.wav";
        }

        private void UxSmartRB_Click(object sender, RoutedEventArgs e)
        {
            // Stop Play
            player.Stop();
            uxPlayCB.IsChecked = false;
            uxPlayCB.Visibility = Visibility.Collapsed;

            NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);

            // Set Nahimic Profile
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "4");
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
        }

        private void UxEnterSP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GotFocus sets Tag and LostFocus clears it, so a click with nothing focused does
            // nothing.
            if (uxEnterSP.Tag != null)
            {
                if (uxEnterSP.Tag is CheckBox)
                {
                    CheckBox cb = uxEnterSP.Tag as CheckBox;
                    cb.IsChecked = !cb.IsChecked;
                    cb.Focus();
                }
                else if (uxEnterSP.Tag is RadioButton)
                {
                    RadioButton rb = uxEnterSP.Tag as RadioButton;
                    if (rb.IsChecked != true)
                        rb.IsChecked = !rb.IsChecked;
                    // Focus goes back to the control, which raises GotFocus again if focus had
                    // moved away.
                    rb.Focus();
                }
            }
        }

        private void UxPlayCB_Click(object sender, RoutedEventArgs e)
        {
            // Set Media
            if (uxPlayCB.IsChecked == true)
            {
                // Stops any current sample before opening the new one. The Uri is LocationPath
                // plus PlayMusicFile, for example C:\Sounds with \MusicSound.mp3 gives
                // C:\Sounds\MusicSound.mp3; a relative or empty path makes the absolute Uri
                // constructor throw.
                player.Stop();

                // Load your media
                Uri LocationUri = new Uri(LocationPath + PlayMusicFile, UriKind.Absolute);
                player.Open(LocationUri);
                player.Play();
                return;
            }
            player.Stop();
        }

        private void UxAiCB_Checked(object sender, RoutedEventArgs e)
        {
            // Apart from construction and watcher refreshes, every Checked or Unchecked change,
            // including ones made in code, runs the matching click handler.
            if (!ini) return;
            UxAiCB_Click(null, null);
        }

        private void UxAiCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxAiCB_Click(null, null);
        }

        private void UxMusicRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxMusicRB_Click(null, null);
        }

        private void UxMusicRB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxMusicRB_Click(null, null);
        }

        private void UxMovieRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxMovieRB_Click(null, null);
        }

        private void UxMovieRB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxMovieRB_Click(null, null);
        }

        private void UxComRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxComRB_Click(null, null);
        }

        private void UxComRB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxComRB_Click(null, null);
        }

        private void UxGamRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxGamRB_Click(null, null);
        }

        private void UxGamRB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxGamRB_Click(null, null);
        }

        private void UxSmartRB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxSmartRB_Click(null, null);
        }

        private void UxSmartRB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxSmartRB_Click(null, null);
        }

        private void UxPlayCB_Checked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxPlayCB_Click(null, null);
        }

        private void UxPlayCB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!ini) return;
            UxPlayCB_Click(null, null);
        }

        internal static class ComDef
        {
            internal const string StartCom = "StartCom";
            internal const string StopCom = "StopCom";
        }
    }
}
