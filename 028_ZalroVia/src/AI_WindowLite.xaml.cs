/*
 * Shows a small on-screen notice near the lower-right corner of the primary screen that names an
 * AI mode and lists the performance, lighting and audio settings that go with it. The constructor
 * picks a light or dark theme from a registry setting and loads the matching 179 animation frames.
 * It then applies language and colors, starts a BackgroundWorker that steps through those frames
 * in a loop, and sizes and places the window. A caller then invokes runMode with a mode number,
 * which fills the text blocks from registry flags and resources and starts a storyboard chosen by
 * how many lines were filled. When that storyboard completes, or the image is clicked, the worker
 * is cancelled and the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using UC_Dynamic;

namespace ZalroVia
{
    /// <summary>
    /// AI_WindowLite.xaml 的互動邏輯
    /// </summary>
    public partial class AI_WindowLite : Window
    {
        /// <summary>
        /// Holds the animation frames in display order, indexes 0 to 178. It is filled once in the
        /// constructor before the worker starts, and read by the progress and completion handlers
        /// on the UI thread.
        /// </summary>
        private ObservableCollection<BitmapImage> AI_bmList;
        /// <summary>
        /// The storyboard started by showStoryboardCount or testOSD; its Completed event closes the
        /// window.
        /// </summary>
        private Storyboard playingStoryboard;

        /// <summary>
        /// 檢查系統是否允許暗黑模式，回傳true為支援，false為不支援。
        /// </summary>
        /// <returns>是否支援系統顯示模式並因而改變愛的色</returns>
        [DllImport("UXTheme.dll", EntryPoint = "#138", SetLastError = true)]
        public static extern bool ShouldSystemUseDarkMode();

        /// <summary>
        /// According to system setting to return a value of color. 
        /// More easier for me to change the design to fit the light-weighted UI design.
        /// </summary>
        /// <returns>Fit design value.</returns>
        public int GetThemeFromSystem()
        {
            // Maps the OS setting to the theme codes used across the window: 1 for light mode, 2
            // for dark mode, and 3 for dark mode on a machine whose product name passes
            // IsSupportUkiyoe.
            int theme = ShouldSystemUseDarkMode() ? (IsSupportUkiyoe() ? 3: 2) : 1 ;
            return theme;
        }
        /// <summary>
        /// Returns true when the BIOS product name contains any of the listed substrings. The match
        /// is case-sensitive, and an empty name never matches.
        /// </summary>
        private bool IsSupportUkiyoe()
        {
            if (GetMarketingName().Contains("Ukiyo") || GetMarketingName().Contains("Ukiyo-e") || GetMarketingName().Contains("Prestige 13 Ukiyo-e Edition A2VMG"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the product name from the BIOS hardware description key; IsSupportUkiyoe calls it
        /// once for each substring check.
        /// </summary>
        private string GetMarketingName()
        {
            string name = "";
            string path = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
            try
            {
                // Registry.GetValue returns null when the key is missing, so ToString throws. That
                // and any other exception leave an empty string, which matches no model and keeps
                // a dark-mode theme at 2.
                name = Microsoft.Win32.Registry.GetValue(path, "SystemProductName", "").ToString();
            }
            catch (Exception)
            {
                name = "";
            }

            return name;
        }


        /// <summary>
        /// Drives the frame loop. DoWork runs on a pool thread and only reports indexes, while the
        /// handlers that touch the image run on the UI thread, because the worker is started from
        /// it. The constructor replaces it with a new instance before any handler is attached.
        /// </summary>
        BackgroundWorker AI_bw = new BackgroundWorker();
        /// <summary>
        /// Does all setup in one pass: theme, frames, UI text and colors, the frame worker, then
        /// placement. Frames are loaded before RunWorkerAsync because ProgressChanged and
        /// RunWorkerCompleted index AI_bmList.
        /// </summary>
        public AI_WindowLite()
        {
            AI_bmList = new ObservableCollection<BitmapImage>();

            // Reads the saved theme name through NativeNamedPipeClient.ReadRegistry. The result is
            // matched exactly below, so any other value, including an empty or null result, falls
            // to the light theme.
            string RegThemeSetting = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\", "CurrentTheme", out _);
            int theme = 1;
            // The three listed dark names all give 2. "System" defers to the OS setting, which may
            // also give 3.
            switch (RegThemeSetting)
            {
                case "Dark":
                case "VanGogh":
                    theme = 2;
                    break;
                case "AMG":
                    theme = 2;
                    break;
                case "System":
                    theme = GetThemeFromSystem();
                    break;
                default:
                    theme = 1;
                    break;
            }

            // Only theme 1 uses the light frame folder; themes 2 and 3 both load the dark set.
            if (theme == 1)
            {
                // Files 100.png to 278.png give 179 frames, stored at indexes 0 to 178. DoWork and
                // AI_bw_RunWorkerCompleted hard-code 178 as the last index, so this range and
                // those bounds must change together.
                for (int i = 100; i < 279; i++)
                {
                    BitmapImage bm1 = new BitmapImage(new Uri($"Image/LiteOSD/{i}.png", UriKind.RelativeOrAbsolute));
                    AI_bmList.Add(bm1);
                }
            }
            else
            {
                for (int i = 100; i < 279; i++)
                {
                    BitmapImage bm1 = new BitmapImage(new Uri($"Image/LiteOSD_Dark/{i}.png", UriKind.RelativeOrAbsolute));
                    AI_bmList.Add(bm1);
                }
            }
            

            // The localization and color calls receive this window, so they run after
            // InitializeComponent has loaded its XAML content.
            InitializeComponent();
            C_Localization.ChangeToSelectedLanguage(C_Localization.GetCurrentUILanguageResourceNameLite(), this);
            // Receives the full theme code; in this window it is the only consumer that can tell 3
            // apart from 2.
            C_Localization.ChangeUI_Color_S(theme, this);

            AI_bw = new BackgroundWorker();
            // Progress reporting carries the frame index, and cancellation lets the close paths
            // stop the loop. Without either flag, ReportProgress or CancelAsync would throw
            // InvalidOperationException.
            AI_bw.WorkerReportsProgress = true;
            AI_bw.WorkerSupportsCancellation = true;

            AI_bw.DoWork += AI_bw_DoWork;
            AI_bw.ProgressChanged += AI_bw_ProgressChanged;
            AI_bw.RunWorkerCompleted += AI_bw_RunWorkerCompleted;

            // The frame loop starts here, independent of runMode, and keeps repeating until a
            // cancel is requested.
            AI_bw.RunWorkerAsync();

            // Placement runs last, setting Width, Height, Left and Top directly.
            SizeChange();
        }

        /// <summary>
        /// Builds the notice for mode index 1 to 5. Each case reads its setting flags, adds one
        /// label line per enabled setting and sets the title; any other index leaves the title
        /// unchanged and passes an empty list. Example: index 3 with Performance "1", Lighting "1",
        /// MLSP not "1" and AudioSP "1" gives three lines (balanced, lighting on, noise
        /// cancellation), so uxCreationSP plays.
        /// </summary>
        public void runMode(int index)
        {
            bool isSteady = false;
            // Opens the BIOS key read-only. A missing key or value throws here before any text is
            // set.
            string ModelName;
            using (var biosKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS", false))
                ModelName = biosKey.GetValue("BaseBoardProduct").ToString();

            // An MLSP value of exactly "1" switches the lighting label to steady, or to color
            // cycle in mode 5. Any other value, including a failed read, keeps the "on" label.
            // Mode 4 ignores it.
            string readMlsp = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "MLSP", out bool mlspSuccess);
            if (readMlsp == "1")
            {
                isSteady = true;
            }

            bool _result = false;
            string readValue = string.Empty;
            // Collects label lines in display order. Their count, at most three from these cases,
            // later selects the storyboard.
            List<string> ShowStroyboard = new List<string>();
            switch (index)
            {
                case 1:
                    // A line is added when the flag reads "1" or when the read itself fails, so an
                    // unreadable flag still shows its line. A readable value other than "1" hides
                    // it.
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Performance", out _result);
                    if (readValue == "1" || !_result)
                    {
                        try
                        {
                            // TryFindResource returns null for a missing key, which casts to a
                            // null entry. The literal fallback is therefore used only when the
                            // resource exists but is not a string.
                            var useString = (string)TryFindResource("PerformanceP");
                            ShowStroyboard.Add(useString);
                        }
                        catch
                        {
                            ShowStroyboard.Add("Performance:  Extreme Performance");
                        }
                    }

                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Lighting", out _result);
                    if (readValue == "1" || !_result)
                    {
                        if (isSteady)
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingS");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: Steady");
                            }
                        }
                        else
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingOn");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: On");
                            }
                        }
                    }

                    // The title block shows the mode name for this case, using the same
                    // resource-then-literal pattern.
                    try
                    {
                        textBlock.Text = (string)TryFindResource("ObjectContent");
                    }
                    catch
                    {
                        textBlock.Text = "Content Creation";
                    }
                    break;
                case 2:

                    // Modes 2 and 3 show the balanced performance label, while modes 1 and 5 show
                    // extreme performance.
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Performance", out _result);
                    if (readValue == "1" || !_result)
                    {
                        try
                        {
                            var useString = (string)TryFindResource("PerformanceB");
                            ShowStroyboard.Add(useString);
                        }
                        catch
                        {
                            ShowStroyboard.Add("Performance: Balanced");
                        }
                    }

                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Lighting", out _result);
                    if (readValue == "1" || !_result)
                    {
                        if (isSteady)
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingS");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: Steady");
                            }
                        }
                        else
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingOn");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: On");
                            }
                        }
                    }

                    try
                    {
                        textBlock.Text = (string)TryFindResource("IntelligentW");
                    }
                    catch
                    {
                        textBlock.Text = "Intelligent Work";
                    }

                    break;
                case 3:
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Performance", out _result);
                    if (readValue == "1" || !_result)
                    {
                        try
                        {
                            var useString = (string)TryFindResource("PerformanceB");
                            ShowStroyboard.Add(useString);
                        }
                        catch
                        {
                            ShowStroyboard.Add("Performance: Balanced");
                        }
                    }

                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Lighting", out _result);
                    if (readValue == "1" || !_result)
                    {
                        if (isSteady)
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingS");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: Steady");
                            }
                        }
                        else
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingOn");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: On");
                            }
                        }
                    }

                    // AudioSP is not shown on a failed read: only an exact "1" adds the line, and
                    // a blank, "ERROR" or any other value leaves it out. The line is a fixed
                    // English string, not a resource.
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "AudioSP", out _result);
                    bool audioSP = true;

                    if (string.IsNullOrWhiteSpace(readValue) || readValue == "ERROR")
                        audioSP = false;

                    else if (readValue != "1")
                        audioSP = false;

                    if (audioSP)
                    {
                        ShowStroyboard.Add($"AI Noise Cancellation Pro: On");
                    }

                    try
                    {
                        textBlock.Text = (string)TryFindResource("IntelligentMeeting");
                    }
                    catch
                    {
                        textBlock.Text = "Intelligent Meeting";
                    }

                    break;
                case 4:
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Performance", out _result);
                    if (readValue == "1" || !_result)
                    {
                        // In mode 4 the performance label follows the live power state: balanced
                        // on mains power, ECO-Silent on battery or when the state is unknown.
                        if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Online)
                        {
                            try
                            {
                                var useString = (string)TryFindResource("PerformanceB");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Performance: Balanced");
                            }
                        }
                        else
                        {
                            try
                            {
                                var useString = (string)TryFindResource("PerformanceE");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Performance: ECO-Silent");
                            }
                        }
                    }

                    // Mode 4 labels lighting as off whenever the flag allows the line, regardless
                    // of MLSP.
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Lighting", out _result);
                    if (readValue == "1" || !_result)
                    {
                        try
                        {
                            var useString = (string)TryFindResource("LightingOff");
                            ShowStroyboard.Add(useString);
                        }
                        catch
                        {
                            ShowStroyboard.Add("Lighting: Off");
                        }
                    }

                    try
                    {
                        textBlock.Text = (string)TryFindResource("IntelligentEntertainment");
                    }
                    catch
                    {
                        textBlock.Text = "Intelligent Entertainment";
                    }

                    break;
                case 5:
                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Performance", out _result);
                    if (readValue == "1" || !_result)
                    {
                        try
                        {
                            var useString = (string)TryFindResource("PerformanceP");
                            ShowStroyboard.Add(useString);
                        }
                        catch
                        {
                            ShowStroyboard.Add("Performance:  Extreme Performance");
                        }
                    }

                    readValue = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\AI Engine", "Lighting", out _result);
                    if (readValue == "1" || !_result)
                    {
                        // Mode 5 uses the color cycle label where the other modes use steady.
                        if (isSteady)
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingCC");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: Color Cycle");
                            }
                        }
                        else
                        {
                            try
                            {
                                var useString = (string)TryFindResource("LightingOn");
                                ShowStroyboard.Add(useString);
                            }
                            catch
                            {
                                ShowStroyboard.Add("Lighting: On");
                            }
                        }
                    }

                    try
                    {
                        textBlock.Text = (string)TryFindResource("IntelligentG");
                    }
                    catch
                    {
                        textBlock.Text = "Intelligent Gaming";
                    }

                    break;
            }

            // Every index, including an unknown one with an empty list, reaches here and starts a
            // storyboard.
            showStoryboardCount(ShowStroyboard);

        }
        /// <summary>
        /// Copies the lines into textBlock1 to textBlock6 in order and picks the storyboard keyed
        /// to the line count. The loop runs i from 0 to Count and case i fills item i - 1, so i = 0
        /// writes nothing and each item is used once. For two items, i = 1 and 2 fill textBlock1
        /// and textBlock2, and the later blocks are not touched.
        /// </summary>
        private void showStoryboardCount(List<string> ListItem)
        {
            for (int i = 0; i <= ListItem.Count(); i++)
            {
                switch (i)
                {
                    case 1:
                        textBlock1.Text = ListItem[0];
                        break;
                    case 2:
                        textBlock2.Text = ListItem[1];
                        break;
                    case 3:
                        textBlock3.Text = ListItem[2];
                        break;
                    case 4:
                        textBlock4.Text = ListItem[3];
                        break;
                    case 5:
                        textBlock5.Text = ListItem[4];
                        break;
                    case 6:
                        textBlock6.Text = ListItem[5];
                        break;
                    default:
                        break;
                }
            }

            // The keys for three, four and six items do not follow the uxItemNSP pattern. The
            // count, not the mode, decides which one plays.
            switch (ListItem.Count())
            {
                case 0:
                    playingStoryboard = FindResource("uxItem0SP") as Storyboard;
                    break;
                case 1:
                    playingStoryboard = FindResource("uxItem1SP") as Storyboard;
                    break;
                case 2:
                    playingStoryboard = FindResource("uxItem2SP") as Storyboard;
                    break;
                case 3:
                    playingStoryboard = FindResource("uxCreationSP") as Storyboard;
                    break;
                case 4:
                    playingStoryboard = FindResource("uxGamingSP") as Storyboard;
                    break;
                case 5:
                    playingStoryboard = FindResource("uxItem5SP") as Storyboard;
                    break;
                case 6:
                    playingStoryboard = FindResource("uxMeetingSP") as Storyboard;
                    break;
                default:
                    break;
            }

            // Completed is attached before Begin, so the close path is in place when the animation
            // ends.
            playingStoryboard.Completed += PlayingStoryboard_Completed;
            playingStoryboard.Begin();
        }

        /// <summary>
        /// Plays the four-item storyboard without filling any text, leaving the text blocks as they
        /// are.
        /// </summary>
        public void testOSD()
        {
            playingStoryboard = FindResource("uxGamingSP") as Storyboard;
            playingStoryboard.Completed += PlayingStoryboard_Completed;
            playingStoryboard.Begin();
        }

        /// <summary>
        /// Cancelling first matters: without it, RunWorkerCompleted would start the frame loop
        /// again on a window that is closing.
        /// </summary>
        private void PlayingStoryboard_Completed(object sender, EventArgs e)
        {
            AI_bw.CancelAsync();
            this.Close();
        }

        /// <summary>
        /// Sizes the square window from the primary screen and places it near the lower-right
        /// corner. It mixes physical pixels from Windows Forms with WPF device-independent units.
        /// </summary>
        private void SizeChange()
        {
            var width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            var height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            var logicWidth = SystemParameters.PrimaryScreenWidth;
            var logicHeight = SystemParameters.PrimaryScreenHeight;

            // scale is physical pixels per device-independent unit; for example, 2880 physical
            // over 1920 logical gives 1.5.
            var scale = width / logicWidth;

            // The side is 450 at 1080 physical rows, scaled by the real height, converted to units
            // by scale, then reduced by 0.8. Example: a height of 1800 at scale 1.5 gives 450 ×
            // 1.667 / 1.5 × 0.8 = 400.
            var changeSize = 450 * (height / 1080.0) / scale * 0.8;

            var windowsWidth = changeSize;
            var windowsHeight = changeSize;

            Width = windowsWidth;
            Height = windowsHeight;

            // The taskbar position blob. If the value is absent, the default is the string "0",
            // the conversion yields null, and indexing it inside the try falls to the fallback.
            byte[] SettingByte = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\StuckRects3", "Settings", "0") as byte[];
            try
            {
                // The byte at offset 20 is used as the taskbar height in physical pixels and
                // divided by scale below. As a single byte, it is at most 255.
                int taskbarHeight = SettingByte[20];

                // The right margin is 40 at 1920 physical width, scaled to the actual width. With
                // 2880 physical and 1920 logical width, Left = 1920 − 400 − 60 = 1460.
                Left = (logicWidth) - windowsWidth - (width / 1920.0 * 40);
                // The bottom margin is 40 at 1080 rows, scaled by height and added above the
                // taskbar. With 1200 logical, 1800 physical and a 60 pixel taskbar at scale 1.5,
                // Top = 1200 − 400 − 40 − 66.7 ≈ 693.3.
                Top = logicHeight - windowsHeight - (taskbarHeight / scale) - (height / 1080.0 * 40);
            }
            catch
            {
                Left = (logicWidth) - windowsWidth - (width / 1920.0 * 40);
                // Without a readable byte, a fixed 40 units stands in for the taskbar height.
                Top = logicHeight - windowsHeight - 40 - (height / 1080.0 * 40);
            }




        }

        private void AI_bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The last frame is shown. The worker then restarts unless cancelled, so the frames
            // keep looping until the window closes.
            uxOSD_imag.Source = AI_bmList[178];
            if (e.Cancelled || AI_bw.CancellationPending)
                return;
            AI_bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the UI thread. ProgressPercentage carries a frame index from 0 to 178, not a
        /// percentage.
        /// </summary>
        private void AI_bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            uxOSD_imag.Source = AI_bmList[e.ProgressPercentage];
        }

        /// <summary>
        /// Steps through all 179 indexes about 33 ms apart, roughly 5.9 seconds per pass. It checks
        /// for cancellation before each frame, so a close stops it within one step.
        /// </summary>
        private void AI_bw_DoWork(object sender, DoWorkEventArgs e)
        {

            for (int i = 0; i <= 178; i++)
            {
                if (AI_bw.CancellationPending)

                {
                    // Setting Cancel makes the completion handler see Cancelled and skip the
                    // restart.
                    e.Cancel = true;
                    return;
                }

                // SpinUntil with a condition that never holds simply waits out the 33 ms timeout
                // on this worker thread.
                SpinWait.SpinUntil(() => { return false; }, 33);

                AI_bw.ReportProgress(i);

            }
        }

        /// <summary>
        /// Clicking the image dismisses the notice early, using the same cancel-then-close order as
        /// PlayingStoryboard_Completed.
        /// </summary>
        private void UxOSD_imag_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AI_bw.CancelAsync();
            this.Close();
        }
    }
}
