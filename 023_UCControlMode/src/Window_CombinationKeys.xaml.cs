/*
 * Shows a borderless, maximized, always-on-top window that closes on the back button or the Escape
 * key. The constructor applies the full-screen styling, the user-preference handler reapplies it
 * and brings the window forward, and SizeChange sizes the window from the primary screen and logs
 * the result through DataCenter.
 */
namespace UC_ControlMode
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;


    /// <summary>
    /// Window_CombinationKeys.xaml 的互動邏輯
    /// </summary>
    public partial class Window_CombinationKeys : Window
    {
        private const int DefaultScreenWidth = 1920;
        private const int DefaultScreenHeight = 1080;
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;
        private void SizeChange()
        {
            //主要螢幕尺寸(Windows 設定為準)
            //主要螢幕真實尺寸
            double iPrimaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double iPrimaryScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            //將主要螢幕尺寸轉換成實際尺寸，因Windows 對螢幕設定會影響
            double real_ScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double real_ScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

            //計算出真實尺寸
            double real_iWidth = iPrimaryScreenWidth / real_ScreenWidth;
            double real_iHeight = iPrimaryScreenHeight / real_ScreenHeight;

            //超過尺寸的比例 ==> 視窗尺寸同比調整
            this.Width = DefaultWidth * (iPrimaryScreenWidth / DefaultScreenWidth) / real_iWidth;
            this.Height = DefaultHeight * (iPrimaryScreenHeight / DefaultScreenHeight) / real_iHeight;

            Top = 0;
            Left = 0;
            // The computed width is kept only when it is exactly 1280, and the height only when it
            // is exactly 720; any other value, such as 1706.67, becomes 1920 or 1080.
            if (this.Width != 1280)
                this.Width = DefaultScreenWidth;
            if (this.Height != 720)
                this.Height = DefaultScreenHeight;

            DataCenter.Log($"Window Size Change(Combination Keys) Width={this.Width} Height={this.Height}");
        }

        /// <summary>
        /// Handles the UserPreferenceChanged event of the SystemEvents control. for 系統顯示大小 為 100%，70% 其外執行序方式。
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Microsoft.Win32.UserPreferenceChangedEventArgs"/> instance containing the event data.</param>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            DataCenter.Log($"Window State Maximized(Combination Keys)");

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            // Activate is queued on the window's dispatcher at Render priority, so it runs after
            // the style and state changes above have been processed.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render); // 调用异步方法
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Window_CombinationKeys"/> class. for Electronic Game Controller
        /// </summary>
        public Window_CombinationKeys()
        {
            InitializeComponent();

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
        }


        private void Bt_Back_Click(object sender, RoutedEventArgs e)
        {
            Close(); //關閉視窗
        }

        /// <summary>
        /// Preview tunnels from the window downward, so Escape closes the window even when a
        /// focused child control would handle the key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();        //關閉視窗
            }
        }
    }
}
