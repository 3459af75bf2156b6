/*
 * Hosts three tabs: a live-update component loaded into Grid_Component, and two web pages shown in
 * a WebView2 inside Grid_News. ChangeComponent records the requested tab in _targetComponent and
 * queues the panel swap on the dispatcher. For a web tab it picks _webAddress and calls
 * StartNavigate, which starts a 30-second DispatcherTimer, asks the main UI for a waiting overlay
 * and navigates. WebView_NavigationCompleted reveals the page once document.readyState reports
 * complete; a timer Tick instead reaches CancelWaiting, which shows the no-connection panel, and
 * both take _navigationLock around the _timeOut and loaded flags. Keyboard and gamepad keys and
 * the footer's touch and mouse buttons move focus among the tab radio buttons and the content,
 * check the focused element, or send messages to the main UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;

using SharedData;
using RadioButtonWithIcon = UC_Dynamic.RadioButtonWithIcon;
using Localization = SharedData.Localization;


namespace UC_NewsAndUpdate
{
    /// <summary>
    /// UC_News.xaml 的互動邏輯
    /// </summary>
    public partial class UC_NewsAndUpdate1 : UserControl
    {
        /// <summary>
        /// Maps the tab names "NEWS", "Forum" and "LiveUpdate" to their radio buttons. It is built
        /// once, in the first Loaded event, so it is null before that; the focus handlers test for
        /// null and fall back to rbtn_NEWS.
        /// </summary>
        Dictionary<string, RadioButtonWithIcon> mCmptRbtnPair;
        /// <summary>
        /// Radio button of the tab last switched to. The Rbtn_*_Checked handlers compare their
        /// sender with it and return early, so checking the current tab's button again does not
        /// call ChangeComponent a second time.
        /// </summary>
        private RadioButtonWithIcon _oldFocusedCmpt = null;

        //Log file
        private readonly LogWriter LogToFile = new LogWriter();
       

        /// <summary>
        /// Starts as an empty delegate, so OnPropertyChanged can invoke it without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        //For Navigate
        private string _webAddress = @"https://www.vendor.example/Handheld/Recommended/game-settings";
        /// <summary>
        /// Name of the tab most recently requested, set at once by ChangeComponent. The network,
        /// navigation-completed and timeout handlers read it to decide whether a web result still
        /// matters. It stays empty until the first ChangeComponent call.
        /// </summary>
        private string _targetComponent = string.Empty;
        /// <summary>
        /// Becomes true only after a page has fully loaded and been shown, and is reset to false
        /// each time a web tab is chosen. While it is true, CancelWaiting returns at once, so a
        /// late timeout cannot hide a page that is already displayed.
        /// </summary>
        private bool alreadyLoadedWebToDisplay;
        /// <summary>
        /// A DispatcherTimer, so its Tick runs on the UI thread. StartNavigate starts it; a
        /// complete load or CancelWaiting stops it.
        /// </summary>
        private DispatcherTimer _navigationTimeoutTimer;
        /// <summary>
        /// Taken by both WebView_NavigationCompleted and CancelWaiting, so the check of _timeOut
        /// and the setting of it cannot interleave.
        /// </summary>
        private readonly object _navigationLock = new object();
        /// <summary>
        /// Set by CancelWaiting and cleared by StartNavigate. While it is true,
        /// WebView_NavigationCompleted ignores results, so a page that finishes after the timeout
        /// is not shown over the no-connection panel.
        /// </summary>
        private bool _timeOut = false;

        // Constants for GetUserGeoID
        private const int GEOCLASS_NATION = 16;
        /// <summary>
        /// Win32 values: GEOCLASS_NATION selects the nation geo class for GetUserGeoID, and
        /// GEO_ISO2 asks GetGeoInfo for the two-letter ISO country code.
        /// </summary>
        private const int GEO_FRIENDLYNAME = 8;
        private const int GEO_ISO2 = 4;

        #region P/Invoke Declarations
        /// <summary>
        /// GetGeoInfo writes at most cchData characters into lpGeoData and returns the number of
        /// characters written, or 0 on failure; langid 0 lets the system choose the language.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int GeoClass);
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern bool Wow64EnableWow64FsRedirection(bool Wow64FsEnableRedirection);
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int GetGeoInfo(int geoid, int GeoType, System.Text.StringBuilder lpGeoData, int cchData, int langid);
        #endregion

        /// <summary>
        /// Rolls the log file daily. If the current file name does not contain today's yyyy-MM-dd
        /// string, the name is switched to "&lt;ComponentName&gt;_&lt;date&gt;.log" before writing.
        /// Every exception is swallowed, so a logging failure never reaches the caller.
        /// </summary>
        internal void Log(string log)
        {
            try
            {
                string date = DateTime.Now.ToString("yyyy-MM-dd");

                if (!LogToFile.GetFilename().Contains(date))
                {
                    LogToFile.SetFilename($"{DataCenter.ComponentName}_" + date + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read-only view of the tab map; it returns null until the control has been loaded once.
        /// </summary>
        public Dictionary<string, RadioButtonWithIcon> CmptRbtnPair { get { return mCmptRbtnPair; } }

        /// <summary>
        /// Raises PropertyChanged with this control as the sender and the given property name.
        /// </summary>
        protected virtual void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public UC_NewsAndUpdate1()
        {
            InitializeComponent();
            // Applies the localized strings for the current UI language to this control's
            // resources.
            Localization.ChangeToCurrentUILanguage(this);
            API.CustomTheme currTheme = API.GetTheme();
            currTheme.ToString();
            // NetworkAvailabilityChanged is a static event raised on a worker thread, which is why
            // its handler marshals to the dispatcher.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);

            // Log files go under the shared data root, in Log\UI\<ComponentName>.
            LogToFile.SetPath(Path.Combine(Data.Root_Folder_in_PData, @"Log", "UI", DataCenter.ComponentName));
            Console.WriteLine("---- UC_NewsAndUpdate ----");

            // The 8-inch model gets a fixed 1200-unit height on both the control and its root
            // grid.
            if (API.Is8inchModel())
            {
                this.Height = 1200;
                grid_root.Height = 1200;
            }

            // The no-connection panel starts hidden and is shown only when a web tab is offline or
            // times out.
            Grid_noConnection.Visibility = System.Windows.Visibility.Collapsed;
            // GotFocus and LostFocus are routed events that bubble up from children, so the
            // footer's visibility follows focus entering and leaving anything inside this control.
            this.LostFocus += UC_Main_LostFocus;
            this.GotFocus += UC_Main_GotFocus;

            // Gives each navigation 30 seconds; if it is not fully loaded by then, the Tick
            // reaches CancelWaiting.
            _navigationTimeoutTimer = new DispatcherTimer();
            _navigationTimeoutTimer.Interval = TimeSpan.FromSeconds(30);
            _navigationTimeoutTimer.Tick += NavigationTimeoutTimer_Tick;

            // Ties WebView disposal to process exit, not to Unloaded; Unloaded only stops
            // navigation.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            //To check Windows setting is TW or CN
            string win_cty_code = GetWindowsCountryCode();
            // Only an exact "CN" hides the NEWS and Forum buttons, leaving just LiveUpdate. The
            // "Unknown" and "Error: ..." results never match, so those tabs stay visible.
            if (@"CN" == win_cty_code)
            {
                rbtn_NEWS.Visibility = Visibility.Collapsed;
                rbtn_Forum.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tries the user's geo ID from GetUserGeoID first, then the registry's Geo\Nation value,
        /// and turns either ID into a two-letter code with GetGeoInfo. It returns "Unknown" when
        /// neither yields a code, and "Error: " plus the message if an exception is thrown.
        /// </summary>
        private string GetWindowsCountryCode()
        {
            try
            {
                // Method 1: Use GetUserGeoID API for Windows
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                if (geoId != 0)
                {
                    // A capacity of 10 easily holds a two-letter code plus its terminator.
                    StringBuilder countryCode = new StringBuilder(10);
                    int result = GetGeoInfo(geoId, GEO_ISO2, countryCode, countryCode.Capacity, 0);
                    if (result != 0)
                    {
                        return countryCode.ToString();
                    }
                }

                // Method 2: Registry-based approach for Windows (ORIGINAL GetUserCountry)
                using (RegistryKey geoKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
                {
                    if (geoKey != null)
                    {
                        // The Nation value is a decimal geo ID stored as a string. If it is
                        // missing, null or not numeric, TryParse fails and the method ends with
                        // "Unknown".
                        string nationValue = geoKey.GetValue("Nation")?.ToString();
                        if (int.TryParse(nationValue, out int nationId))
                        {
                            StringBuilder countryCode = new StringBuilder(10);
                            int result = GetGeoInfo(nationId, GEO_ISO2, countryCode, countryCode.Capacity, 0);
                            if (result != 0)
                            {
                                return countryCode.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }

            return "Unknown";
        }






        /// <summary>
        /// Swaps the skin resources from the opposite theme to the requested one. For example,
        /// "Light" replaces Resx_Skin_Dark with Resx_Skin_Light. Any other string leaves the skin
        /// unchanged.
        /// </summary>
        public void ChangeUITheme(string theme = "Dark")
        {
            switch (theme)
            {
                case "Dark":
                    Localization.ChangeToSelectedLayout("Resx_Skin_Light", "Resx_Skin_" + theme, this);
                    break;
                case "Light":
                    Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + theme, this);
                    break;
            }
        }
        
        /// <summary>
        /// Runs when the process exits and disposes the WebView; any exception is logged instead of
        /// being thrown.
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            try
            {
                if(null != webView || null != webView.CoreWebView2)
                {
                    webView.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on OnProcessExit webView.Dispose fail : " + ex.Message);
            }
        }
        private void WebView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }
        /// <summary>
        /// Does nothing while the LiveUpdate tab is the target, because that tab does not use the
        /// WebView. Otherwise it restarts navigation to the last _webAddress when the network comes
        /// back, or hides the WebView and shows the no-connection panel when it is lost.
        /// </summary>
        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {// Action Trigger By Other Thread, Need use this.Dispatcher.Invoke() or will raise System.InvalidOperationException : The calling thread cannot access this object because a different thread owns it.
                if (_targetComponent.Equals("LiveUpdate"))
                {
                    return;
                }
                if (e.IsAvailable)
                {
                    Grid_noConnection.Visibility = System.Windows.Visibility.Collapsed;
                    StartNavigate();
                }
                else
                {
                    webView.Visibility = Visibility.Collapsed;
                    Grid_noConnection.Visibility = System.Windows.Visibility.Visible;
                }
            }));
        }

        private void WebView_SourceChanged(object sender)
        {
            string curr_url = webView.Source.ToString();
            Console.WriteLine("New Source URL:", curr_url);
        }
        #region Keyboard and Gamepad events
        /// <summary>
        /// Runs each time the control is loaded. It builds the tab map only once, starts WebView2
        /// initialization without waiting for it, checks the LiveUpdate button and switches to that
        /// tab, then queues keyboard focus on it.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("---- UC_NewsAndUpdate : UserControl_Loaded ----");


            if (mCmptRbtnPair == null)
            {
                mCmptRbtnPair = new Dictionary<string, RadioButtonWithIcon>()
                {
                    { "NEWS", rbtn_NEWS},
                    { "Forum", rbtn_Forum},
                    { "LiveUpdate", rbtn_LiveUpdate},
                };
            }
            // InitializeAsync is async void, so this returns before the WebView2 core exists; the
            // web tabs create or wait for it themselves later.
            InitializeAsync();
            rbtn_LiveUpdate.IsChecked = true;
            Thread.Sleep(300);
            ChangeComponent("LiveUpdate");
            // Recording LiveUpdate as the current tab makes a later Checked event on its button
            // return early in Rbtn_LiveUpdate_Checked.
            _oldFocusedCmpt = rbtn_LiveUpdate;
            // Queued at Input priority so focus is set after the queued ChangeComponent work has
            // run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                rbtn_LiveUpdate.Focus();
                Console.WriteLine(@"UC_NewsAndUpdate : focus on " + rbtn_LiveUpdate.Name);
            }), DispatcherPriority.Input);
        }
        /// <summary>
        /// Clears the component content and stops any WebView navigation in progress; exceptions
        /// are logged.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("---- UC_NewsAndUpdate : UserControl_Unloaded ----");
            try
            {
                if (_oldFocusedCmpt != rbtn_NEWS || _oldFocusedCmpt != rbtn_Forum)
                    Grid_Component.Children.Clear();
                if (null != webView && null != webView.CoreWebView2)
                {

                    // Stop is called only when the core exists, because CoreWebView2 is null until
                    // initialization completes.
                    webView.Stop();
                }
            }
            catch (Exception ex)
            {
                Log("Exception on UserControl_Unloaded: " + ex.Message);
            }
        }
        /// <summary>
        /// Records the target tab right away, then swaps the content on the dispatcher. Event
        /// handlers that read _targetComponent therefore see the new tab before the UI changes.
        /// </summary>
        public void ChangeComponent(string cmptName)
        {
            Log("Change to " + cmptName);
            _targetComponent = cmptName;
            // The UI work runs later at Input priority. Only the Log call and the _targetComponent
            // assignment happen on the caller's thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    {
                        // Hides all three panels first, so the branch below only has to make
                        // visible the ones the chosen tab needs.
                        Grid_Component.Visibility = Visibility.Collapsed;
                        Grid_News.Visibility = Visibility.Collapsed;
                        Grid_noConnection.Visibility = Visibility.Collapsed;
                        if (cmptName.Equals("LiveUpdate"))
                        {
                            Grid_Component.Visibility = Visibility.Visible;
                            try
                            {
                                Grid_Component.Children.Clear();
                                // Looks up the loader registered under cmptName and maps its first
                                // display name's content into Grid_Component. A missing key throws
                                // KeyNotFoundException, which is logged here without stopping the
                                // radio button sync below.
                                DataCenter.componentLoader.CmptLoaderPair[cmptName].MapToContent(DataCenter.componentLoader.CmptLoaderPair[cmptName].DisplayName()[0], Grid_Component);
                            }
                            catch (Exception ex)
                            {
                                Log("Exception on ChangeComponent(" + cmptName + "): " + ex.Message);
                            }
                        }
                        else
                        {
                            // Reset before each web navigation, so the timeout for this navigation
                            // can still reach CancelWaiting's main path.
                            alreadyLoadedWebToDisplay = false;
                            Grid_News.Visibility = Visibility.Visible;
                            // Checks the network before navigating. When offline, it skips
                            // navigation and shows the no-connection panel with the tab's
                            // localized title.
                            if (NetworkInterface.GetIsNetworkAvailable())
                            {
                                Grid_noConnection.Visibility = Visibility.Collapsed;
                                if (cmptName.Equals("NEWS"))
                                {
                                    // Each web tab has its own address. A name other than NEWS or
                                    // Forum keeps whatever address was set last.
                                    _webAddress = @"https://www.vendor.example/Handheld/Recommended/game-settings";
                                }
                                else if (cmptName.Equals("Forum"))
                                {
                                    _webAddress = @"https://forum.vendor.example/index.php?forums/gaming-handhelds.182/";
                                }

                                Log("Start Navigate");
                                if (null != webView)
                                {
                                    if (null == webView.CoreWebView2)
                                    {
                                        Log("webView.CoreWebView2 is null. Start Navigate");
                                        // Setting Source before the core exists makes the WPF
                                        // WebView2 start initializing implicitly and navigate
                                        // there itself.
                                        webView.Source = new Uri(_webAddress);
                                        // Hidden, not Collapsed, keeps the web area's layout space
                                        // while the page loads; WebView_NavigationCompleted sets
                                        // it back to Visible.
                                        Grid_News.Visibility = Visibility.Hidden;

                                        // Every branch here reaches StartNavigate, so the timeout
                                        // timer and waiting overlay are started whatever state the
                                        // WebView is in.
                                        StartNavigate();
                                    }
                                    else
                                    {
                                        Log("webView.CoreWebView2 is not null. Start Navigate");
                                        Thread.Sleep(100);
                                        Grid_News.Visibility = Visibility.Hidden;
                                        StartNavigate();
                                    }
                                }
                                else
                                {
                                    Log("webView is null. Start Navigate");
                                    Thread.Sleep(100);
                                    Grid_News.Visibility = Visibility.Hidden;
                                    StartNavigate();
                                }

                            }
                            else
                            {
                                // The offline title comes from the same string resources that
                                // CancelWaiting uses, so both no-connection views read the same.
                                if (cmptName.Equals("NEWS"))
                                {

                                    label_title.Content = this.FindResource("Str_NEWS");
                                }
                                else if (cmptName.Equals("Forum"))
                                {

                                    label_title.Content = this.FindResource("Str_Forum");
                                }

                                webView.Visibility = Visibility.Collapsed;
                                Grid_noConnection.Visibility = Visibility.Visible;
                            }
                        }

                    }
                    // Keeps the tab buttons in step with the content. _oldFocusedCmpt is set
                    // before IsChecked, so a Checked handler raised by that assignment sees its
                    // sender as current and returns instead of calling ChangeComponent again. An
                    // unknown name throws KeyNotFoundException, which the outer catch logs.
                    if (mCmptRbtnPair != null)
                    {
                        _oldFocusedCmpt = mCmptRbtnPair[cmptName];

                        if (_oldFocusedCmpt.IsChecked == false)
                        {
                            _oldFocusedCmpt.IsChecked = true;
                        }

                        if (!_oldFocusedCmpt.IsFocused)
                            _oldFocusedCmpt.Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything thrown in the queued work, so it is logged instead of
                    // reaching the dispatcher.
                    Log("dasds " + ex.Message);
                }

            }), DispatcherPriority.Input);
        }
        private void Grid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            return;
        }
        /// <summary>
        /// Switches to NEWS unless its button is already the current tab.
        /// </summary>
        private void Rbtn_NEWS_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == _oldFocusedCmpt)
                return;

            ChangeComponent("NEWS");
        }
        /// <summary>
        /// Switches to LiveUpdate unless its button is already the current tab.
        /// </summary>
        private void Rbtn_LiveUpdate_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == _oldFocusedCmpt)
                return;

            ChangeComponent("LiveUpdate");
        }
        /// <summary>
        /// Key map for the tab buttons. Right moves focus toward the content, Enter checks the
        /// button, Escape asks the main UI to go back, and PageDown starts a live-update scan. In
        /// WPF, Key.Enter equals Key.Return and Key.Next equals Key.PageDown, so each pair matches
        /// one key.
        /// </summary>
        private void Rbtn_SubMenu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_PreviewKeyDown: sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));
            if (e.Key == System.Windows.Input.Key.Right)
            {
                MoveToTheRight();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                // Checking the button is queued, so the key event finishes routing first; the
                // resulting Checked event then drives ChangeComponent.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"BackToPreviousComponent"));
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.PageDown || e.Key == System.Windows.Input.Key.Next)
            {
                Button_X_Event();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Starts the timer before navigating, so even a navigation that throws here ends in
        /// CancelWaiting after 30 seconds and shows the no-connection panel. It also asks the main
        /// UI to show a cancellable waiting overlay and hides the footer until the page loads or
        /// the wait is cancelled.
        /// </summary>
        private void StartNavigate()
        {

            try
            {
                _navigationTimeoutTimer.Start();
                _timeOut = false;


                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"ShowWaiting_Cancellable;;"));
                grid_footer.Visibility = Visibility.Collapsed;
                // Not awaited: if the core is not ready yet, the Navigate call below can throw,
                // and the catch path handles that.
                InitializeAsync();
                webView.CoreWebView2.Navigate(_webAddress);

                Log("Start Navigate OK");
            }
            catch (Exception ex)
            {
                Log("Start Navigate fail : " + ex.Message);
                // Retry mechanism

                try
                {
                    // SpinUntil with a predicate that never returns true just waits for the full
                    // 500 ms timeout before the one retry. A second failure is only logged, and
                    // the running timer still ends the wait.
                    SpinWait.SpinUntil(() => { return false; }, 500);
                    webView.CoreWebView2.Navigate(_webAddress);
                    Log("Start Navigate RETRY OK");
                }
                catch (Exception ex2)
                {
                    Log("Start Navigate fail2 : " + ex2.Message);

                }
            }
        }

        /// <summary>
        /// Key map for the top tab button. It is the same as the general one, except Up wraps focus
        /// to the last element of the submenu.
        /// </summary>
        private void Rbtn_SubMenu_Top_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Top_PreviewKeyDown : sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));
            if (e.Key == System.Windows.Input.Key.Right)
            {
                MoveToTheRight();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // FocusNavigationDirection.Last sends focus to the last focusable element in
                    // Sp_subMenu, which gives top-to-bottom wrapping.
                    bool result = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Top_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"BackToPreviousComponent"));
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.PageDown || e.Key == System.Windows.Input.Key.Next)
            {
                Button_X_Event();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Key map for the bottom tab button. Right moves focus up within the content grid, and
        /// Down wraps to the first submenu element. This map has no PageDown case.
        /// </summary>
        private void Rbtn_SubMenu_Bottom_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Bottom_PreviewKeyDown : sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));
            if (e.Key == Key.Right)
            {

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool result = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Top_PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool result = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Bottom_PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"BackToPreviousComponent"));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Queued at Input priority, it tries three moves in order and stops at the first that
        /// succeeds: the first focusable element in Grid_Component, then the next submenu item to
        /// the right, then upward within Grid_Component. Each result is written to the console and
        /// the log.
        /// </summary>
        private void MoveToTheRight()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool result = false;
                if (!result)
                {
                    result = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : PreviewKeyDown : Grid_Component.MoveFocus().First, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Grid_Component.MoveFocus().First, result = {0}", result));
                }
                if (!result)
                {
                    result = Sp_subMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Sp_subMenu.MoveFocus().Right, result = {0}", result));
                }
                if (!result)
                {
                    result = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                    Log(string.Format("PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                }
            }), DispatcherPriority.Input);
        }
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key currentKeyStroke = e.Key;

        }

        /// <summary>
        /// When the control becomes visible, it queues focus on the checked tab button. If the map
        /// is not built yet, or no button is checked, it checks rbtn_NEWS and focuses that instead.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(@"-------- UC_NewsAndUpdate is " + ((bool)e.NewValue ? "visible" : "invisible") + ". --------");
            if (sender is UIElement element)
            {
                if (element.IsVisible)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        bool result = false;
                        RadioButtonWithIcon checkedRDBtn = rbtn_NEWS;
                        if (mCmptRbtnPair == null)
                            checkedRDBtn.IsChecked = true;
                        else if (mCmptRbtnPair.Values.Any(x => x.IsChecked == true))
                            checkedRDBtn = mCmptRbtnPair.Values.First(x => x.IsChecked == true);
                        else
                            checkedRDBtn.IsChecked = true;
                        result = checkedRDBtn.Focus();
                        Console.WriteLine(string.Format("UC_NewsAndUpdate : UserControl_IsVisibleChanged : Focus() on checked button ({0}) = {1} , this.IsKeyboardFocusWithin= {2}", checkedRDBtn.Name, result, this.IsKeyboardFocusWithin));
                        // If Focus() returns false, it tries Keyboard.Focus on the same button as
                        // a fallback and logs whichever element ends up focused.
                        if (!result)
                        {
                            IInputElement newFocusedElement = Keyboard.Focus(checkedRDBtn);
                            Console.WriteLine(string.Format("UC_NewsAndUpdate : UserControl_IsVisibleChanged : Keyboard.Focus({0}) = {1} , this.IsKeyboardFocusWithin= {2}", checkedRDBtn.Name, (newFocusedElement as UIElement)?.ToString(), this.IsKeyboardFocusWithin));
                        }
                    }), DispatcherPriority.Input);
                }
            }

        }

        /// <summary>
        /// Prefers the logical focus that FocusManager reports for the application's first window,
        /// then Keyboard.FocusedElement, and returns null when neither is a UIElement.
        /// messagePrefix only changes the console text. It needs at least one open application
        /// window.
        /// </summary>
        private UIElement GetFocusedElement(string messagePrefix = "")
        {
            UIElement focusedElement_fromFocusManger = FocusManager.GetFocusedElement(System.Windows.Application.Current.Windows[0]) as UIElement;

            if (null != focusedElement_fromFocusManger)
            {
                Console.WriteLine(string.Format("UC_NewsAndUpdate : {0}FocusManager.GetFocusedElement() = {1} , this.IsKeyboardFocusWithin= {2}", (string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "), focusedElement_fromFocusManger, this.IsKeyboardFocusWithin));
            }

            UIElement focusedElement_fromKeyboard = Keyboard.FocusedElement as UIElement;
            if (null != focusedElement_fromKeyboard)
            {
                Console.WriteLine(string.Format("UC_NewsAndUpdate : {0}Keyboard.FocusedElement = {1} , this.IsKeyboardFocusWithin= {2}", (string.IsNullOrEmpty(messagePrefix) ? "" : messagePrefix + " : "), focusedElement_fromKeyboard.ToString(), this.IsKeyboardFocusWithin));
            }

            if (null != focusedElement_fromFocusManger)
            {
                return focusedElement_fromFocusManger;
            }
            else if (null != focusedElement_fromKeyboard)
            {
                return focusedElement_fromKeyboard;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// When keyboard focus enters the submenu and no tab is checked yet, or the map is not
        /// built, it checks NEWS and moves focus to the submenu's first element.
        /// </summary>
        private void Sp_subMenu_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Sp_subMenu_IsKeyboardFocusWithinChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));
            if ((sender as UIElement).IsKeyboardFocusWithin)
            {
                if (mCmptRbtnPair == null)
                {
                    rbtn_NEWS.IsChecked = true;
                    bool result = (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {0}", result));
                    Log(string.Format("Sp_subMenu_IsKeyboardFocusWithinChanged : MoveFocus().First = {0}", result));
                }
                else if (!mCmptRbtnPair.Values.Any(x => x.IsChecked == true))
                {
                    rbtn_NEWS.IsChecked = true;
                    bool result = (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    Console.WriteLine(string.Format("UC_NewsAndUpdate : Sp_subMenu_IsKeyboardFocusWithinChanged2 : MoveFocus() = {0}", result));
                    Log(string.Format("Sp_subMenu_IsKeyboardFocusWithinChanged2 : MoveFocus() = {0}", result));
                }
            }
        }
        private void Sp_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handles Enter in the bubbling KeyDown phase for buttons whose PreviewKeyDown handler did
        /// not mark it handled; checking the button is queued, as in the preview handlers.
        /// </summary>
        private void Rbtn_SubMenu_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
        }

        private void Sp_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Grid_subMenu_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Grid_subMenu_IsKeyboardFocusedChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));
        }
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : UserControl_IsKeyboardFocusWithinChanged= {0}", (sender as UIElement).IsKeyboardFocusWithin));
        }
        #endregion
        #region Button A
        /// <summary>
        /// Time of the last touch on footer button A. Touch input is also promoted to a mouse
        /// event, so a mouse-down within 200 ms of a touch is skipped. For example, a touch at t
        /// and a promoted mouse-down at t+50 ms give 50 &lt; 200, so the action runs only once.
        /// </summary>
        DateTime dt_Footer_A_TouchDown = System.DateTime.Now;
        private void Footer_A_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((System.DateTime.Now.Subtract(dt_Footer_A_TouchDown)).TotalMilliseconds > 200)
                Button_A_Event();
        }

        private void Footer_A_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_A_TouchDown = System.DateTime.Now;
            Button_A_Event();
        }

        /// <summary>
        /// Acts as the gamepad A button on whatever has focus. A Button gets a Click event raised
        /// on it, a CheckBox toggles (unset or false becomes true, true becomes false), and a
        /// RadioButtonWithIcon is checked. Any other element is only logged.
        /// </summary>
        private void Button_A_Event()
        {
            {
                UIElement focusedElement = GetFocusedElement();
                if (null != focusedElement)
                {
                    if (focusedElement is Button)
                    {
                        focusedElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else if (focusedElement is System.Windows.Controls.CheckBox)
                    {
                        System.Windows.Controls.CheckBox checkBox = focusedElement as System.Windows.Controls.CheckBox;
                        if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                            checkBox.IsChecked = false;
                        else
                            checkBox.IsChecked = true;
                    }
                    else if (focusedElement is RadioButtonWithIcon)
                    {
                        (focusedElement as RadioButtonWithIcon).IsChecked = true;
                    }
                    else
                    {
                        Log(string.Format("Button_A_Event but not recognized focused element : {0}", focusedElement));
                    }
                }

            }
        }
        #endregion
        #region Button B
        /// <summary>
        /// Same 200 ms touch-to-mouse filter as button A, for footer button B.
        /// </summary>
        DateTime dt_Footer_B_TouchDown = System.DateTime.Now;
        private void Footer_B_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((System.DateTime.Now.Subtract(dt_Footer_B_TouchDown)).TotalMilliseconds > 200)
                Button_B_Event();
        }

        private void Footer_B_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_B_TouchDown = System.DateTime.Now;
            Button_B_Event();
        }

        /// <summary>
        /// Button B asks the main UI to go back to the previous component.
        /// </summary>
        private void Button_B_Event()
        {
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"BackToPreviousComponent"));

            }
        }
        #endregion
        #region Button X
        /// <summary>
        /// Same 200 ms touch-to-mouse filter as button A, for footer button X.
        /// </summary>
        DateTime dt_Footer_X_TouchDown = System.DateTime.Now;
        private void Footer_X_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((System.DateTime.Now.Subtract(dt_Footer_X_TouchDown)).TotalMilliseconds > 200)
                Button_X_Event();
        }

        private void Footer_X_TouchDown(object sender, TouchEventArgs e)
        {
            dt_Footer_X_TouchDown = System.DateTime.Now;
            Button_X_Event();
        }
        /// <summary>
        /// Sends the UTF-8 "Scan" message directly to the LiveUpdate loader. It requires a loader
        /// registered under "LiveUpdate"; otherwise the lookup throws.
        /// </summary>
        private void Button_X_Event()
        {
            DataCenter.componentLoader.CmptLoaderPair["LiveUpdate"].DataReceived(Encoding.UTF8.GetBytes(@"Scan"));
        }
        #endregion 
        /// <summary>
        /// async void: callers cannot await it and return at the first await, and an initialization
        /// exception surfaces on the dispatcher instead of in the caller.
        /// </summary>
        private async void InitializeAsync()
        {
            await webView.EnsureCoreWebView2Async();
        }

        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
        }
        private void Dp_WebView_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isFocused = dp_WebView.IsKeyboardFocusWithin;
        }

        #region webView event handler
        private void ButtonGo_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Going back only happens when the WebView reports a back entry.
        /// </summary>
        private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
        {
            if (webView.CanGoBack)
                webView.GoBack();
        }

        /// <summary>
        /// Going forward only happens when the WebView reports a forward entry.
        /// </summary>
        private void ButtonGoForward_Click(object sender, RoutedEventArgs e)
        {
            if (webView.CanGoForward)
                webView.GoForward();
        }
        /// <summary>
        /// Ignores completions while the LiveUpdate tab is the target or after a timeout, and shows
        /// a page only when the target tab still matches the address it set. The readyState script
        /// result is JSON-encoded (for example "\"complete\""), which is why Contains is used. On
        /// success it stops the timer, shows the page, hides the waiting overlay and sets the
        /// loaded flag. On failure it only logs, so the running timer later calls CancelWaiting.
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            string cuur_url = webView.CoreWebView2?.Source;
            lock (_navigationLock)
            {
                if (_targetComponent.Equals("LiveUpdate") || _timeOut)
                {
                    Log("return. Page is " + _targetComponent + " timeOut " + _timeOut);
                    return;
                }
            }

            if ((_targetComponent.Contains("NEWS") && _webAddress == @"https://www.vendor.example/Handheld/Recommended/game-settings")
                || (_targetComponent.Contains("Forum") && _webAddress == @"https://forum.vendor.example/index.php?forums/gaming-handhelds.182/"))
            {
                if (e.IsSuccess)
                {
                    Log("WebView_NavigationCompleted");
                    string readyStateResult = await webView.ExecuteScriptAsync("document.readyState");
                    if (readyStateResult.Contains("complete"))
                    {
                        _navigationTimeoutTimer.Stop();
                        Grid_News.Visibility = Visibility.Visible;
                        webView.Visibility = Visibility.Visible;
                        Grid_noConnection.Visibility = Visibility.Collapsed;
                        Log("Document fully loaded");

                        API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"HideWaiting"));

                        grid_footer.Visibility = Visibility.Visible;
                        alreadyLoadedWebToDisplay = true;
                    }
                    else
                    {
                        Log("Document can not load");
                    }

                }
                else
                {
                    Log("WebView_Navigation Error: " + e.WebErrorStatus.ToString());
                }
            }
        }
        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            string uri = e.Uri;
            if (!uri.StartsWith("https://"))
            {
                string safeUri = uri.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "");
                webView.CoreWebView2.ExecuteScriptAsync($"alert('{safeUri} is not safe, try an https link')");
                e.Cancel = true;
            }
        }
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            return;
        }
        private void WebView_ZoomFactorChanged(object sender, EventArgs e)
        {
            return;
        }
        private void WebView_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            return;
        }
        private void WebView_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isFocused = (bool)e.NewValue;
        }
        #endregion
        /// <summary>
        /// Switches to Forum unless its button is already the current tab.
        /// </summary>
        private void Rbtn_Forum_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == _oldFocusedCmpt)
                return;

            ChangeComponent("Forum");
        }
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // 處理 WebView2 行程失敗，顯示錯誤訊息
            System.Windows.MessageBox.Show("WebView2 process failed: " + e.Reason.ToString());
        }
        /// <summary>
        /// Key map for the middle tab button. Right moves focus up within the content grid, Enter
        /// checks the button, and Escape asks the main UI to go back.
        /// </summary>
        private void Rbtn_SubMenu_Middle_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Top_PreviewKeyDown : sender= {0} ; Key= {1}", (sender as RadioButtonWithIcon).Name, e.Key));
            if (e.Key == System.Windows.Input.Key.Right)
            {
                if (e.Key == Key.Right)
                {

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        bool result = Grid_Component.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                        Console.WriteLine(string.Format("UC_NewsAndUpdate : Rbtn_SubMenu_Top_PreviewKeyDown : Grid_Component.MoveFocus().Up, result = {0}", result));
                    }), DispatcherPriority.Input);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as RadioButtonWithIcon).IsChecked = true;
                }), DispatcherPriority.Input);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"BackToPreviousComponent"));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Fires 30 seconds after StartNavigate unless a complete load stopped the timer first.
        /// </summary>
        private void NavigationTimeoutTimer_Tick(object sender, EventArgs e)
        {
            CancelWaiting(true);
        }
        /// <summary>
        /// Ends a pending wait, and does nothing once a page has been shown. It stops the timer,
        /// sets _timeOut so a late completion is ignored, and stops the WebView. A web tab then
        /// gets the no-connection panel with its localized title; the LiveUpdate tab gets every web
        /// panel hidden. isNeedSendHideWaiting controls whether the main UI is told to hide its
        /// overlay and the footer is shown again.
        /// </summary>
        public void CancelWaiting(bool isNeedSendHideWaiting)
        {
            lock (_navigationLock)
            {
                if (alreadyLoadedWebToDisplay)
                    return;

                _navigationTimeoutTimer.Stop();
                _timeOut = true;
                webView.CoreWebView2?.Stop();
                if (!_targetComponent.Equals("LiveUpdate"))
                {
                    webView.Visibility = Visibility.Collapsed;
                    Grid_News.Visibility = Visibility.Visible;
                    Grid_noConnection.Visibility = Visibility.Visible;
                    Log("WebView_NavigationCompleted and Fail to Load Web and in web page.");
                    if (_targetComponent.Equals("NEWS"))
                    {
                        label_title.Content = this.FindResource("Str_NEWS");
                    }
                    else if (_targetComponent.Equals("Forum"))
                    {
                        label_title.Content = this.FindResource("Str_Forum");
                    }
                    webView.Visibility = Visibility.Collapsed;
                    Grid_noConnection.Visibility = Visibility.Visible;
                }
                else if (_targetComponent.Equals("LiveUpdate"))
                {
                    // live Update handle
                    webView.Visibility = Visibility.Collapsed;
                    Grid_News.Visibility = Visibility.Collapsed;
                    Grid_noConnection.Visibility = Visibility.Collapsed;
                    Log("WebView_NavigationCompleted and Fail to Load Web and in live update.");
                }
                if (isNeedSendHideWaiting)
                {
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"HideWaiting"));

                    grid_footer.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The footer shows whenever focus lands anywhere inside the control. When focus moves
        /// between two children, LostFocus runs before GotFocus, so the footer ends up visible.
        /// </summary>
        private void UC_Main_GotFocus(object sender, RoutedEventArgs e)
        {
            grid_footer.Visibility = Visibility.Visible;
        }

        private void UC_Main_LostFocus(object sender, RoutedEventArgs e)
        {
            grid_footer.Visibility = Visibility.Collapsed;
        }
    }
}
