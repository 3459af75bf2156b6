/*
 * Presents a full-screen, always-on-top picker for the key a mapping should use and hands the
 * choice back in str_SelectKeyContent. The constructor reads the key name and image from
 * DataCenter, focuses the center key and, on 8-inch screens, swaps in the background and L2/R2
 * artwork for that size and model. Focus changes and clicks both turn the button's Name into a key
 * string; a click also closes the window, Escape clears the string before closing, and Back or
 * Select close with whatever value was last stored. While open, losing activation pulls the window
 * back to the front.
 */
namespace UC_ControlMode
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;


    /// <summary>
    /// Window_KeyMappingSettings.xaml 的互動邏輯
    /// </summary>
    public partial class Window_KeyMappingSettings : Window
    {
        private const int DefaultScreenWidth = 1920;
        private const int DefaultScreenHeight = 1080;
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;

        // 儲存原始的 KEY
        public string str_OriginalKeyContent = string.Empty;

        // 儲存目前的 KEY
        public string str_SelectKeyContent = string.Empty;

        /// <summary>
        /// Same sizing as SizeChange in Window_CombinationKeys: the computed size equals the WPF
        /// primary screen size, then anything other than exactly 1280 wide or 720 high becomes 1920
        /// or 1080, with the window pinned to the top-left corner.
        /// </summary>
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
            if (this.Width != 1280)
                this.Width = DefaultScreenWidth;
            if (this.Height != 720)
                this.Height = DefaultScreenHeight;

            DataCenter.Log($"Window Size Change(Key Mapping Settings) Width={this.Width} Height={this.Height}");
        }

        /// <summary>
        /// Handles the UserPreferenceChanged event of the SystemEvents control. for 系統顯示大小 為 100%，70% 其外執行序方式。
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Microsoft.Win32.UserPreferenceChangedEventArgs"/> instance containing the event data.</param>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            DataCenter.Log($"Window State Maximized(Key Mapping Settings)");

            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
            // Activate is queued at Render priority so it runs after the style and state changes
            // above have been processed.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render); // 调用异步方法
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Window_KeyMappingSettings"/> class. for Key Mapping
        /// </summary>
        public Window_KeyMappingSettings()
        {
            InitializeComponent();
            // The center key gets initial focus, so keyboard or pad navigation starts from the
            // Unassigned choice.
            Btn_CenterKey.Focus();
            tb_KeyName.Text = DataCenter.str_SelectKeyName;
            // str_SelectKeyImg must be an absolute URI string; the Uri constructor throws on a
            // relative path, which aborts window creation.
            Img_EnterKey.Source = new BitmapImage(new Uri(DataCenter.str_SelectKeyImg));

            // Only the 8-inch layout replaces artwork; other screen sizes keep the images set in
            // the markup.
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                if (Img_KeyMapping_BG != null)
                {
                    // The 1T91 model gets its own gamepad background; every other model on an
                    // 8-inch screen shares one.
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        // TryFindResource returns null when the key is missing, and the as cast
                        // yields null for a resource that is not a BitmapImage, so either case
                        // leaves the image blank instead of throwing.
                        Img_KeyMapping_BG.Source = this.TryFindResource("PNG_Mapping_GamePadMode_1T91") as BitmapImage;
                    }
                    else
                    {
                        Img_KeyMapping_BG.Source = this.TryFindResource("PNG_Mapping_GamePadMode_8") as BitmapImage;
                    }
                }

                if (Img_L2 != null)
                {
                    // L2 and R2 get the same 89 by 34 size and the same top offset of 424,
                    // differing only in left offset, 638 versus 1192.
                    Img_L2.Width = 89;
                    Img_L2.Height = 34;
                    Img_L2.Margin = new Thickness(638, 424, 0, 0);
                    Img_L2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_L2_8") as BitmapImage;
                }

                if (Img_R2 != null)
                {
                    Img_R2.Width = 89;
                    Img_R2.Height = 34;
                    Img_R2.Margin = new Thickness(1192, 424, 0, 0);
                    Img_R2.Source = this.TryFindResource("PNG_Mapping_img_keymapping_R2_8") as BitmapImage;
                }
            }

            // WindowStyle None combined with Maximized and Topmost makes the window cover the
            // screen above other windows.
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.Topmost = true;
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape clears the selection so the caller receives an empty string, which sets
                // cancel apart from choosing the center key, which yields Unassigned.
                str_SelectKeyContent = "";
                Close();        //關閉視窗
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            DataCenter.Log($"Detect Window deactivated(Key Mapping Settings)");
            // Whenever another window takes activation, the full-screen styling is reapplied and
            // the window reactivated, queued at Render priority so it runs after the deactivation
            // has been processed; the window keeps returning to the front until it closes.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.Topmost = true;
                this.Activate();
            }), System.Windows.Threading.DispatcherPriority.Render); // 调用异步方法
        }

        private void Settings_Key_Click(object sender, RoutedEventArgs e)
        {
            // The table matches on the button's Name, so renaming a button in the markup drops it
            // out of its case; a name with no case, or a sender that is not a Button, leaves the
            // earlier selection in place.
            if (sender is Button)
            {
                string stringList = (sender as Button).Name;

                switch (stringList)
                {
                    case "Btn_L1":
                        str_SelectKeyContent = "LT";
                        break;

                    case "Btn_L2":
                        str_SelectKeyContent = "LB";
                        break;

                    case "Btn_Left_JoyStick_Click":
                        str_SelectKeyContent = "Left Stick Click";
                        break;

                    case "Btn_Left_JoyStick_Up":
                        str_SelectKeyContent = "Left Stick Up";
                        break;

                    case "Btn_Left_JoyStick_Left":
                        str_SelectKeyContent = "Left Stick Left";
                        break;

                    case "Btn_Left_JoyStick_Right":
                        str_SelectKeyContent = "Left Stick Right";
                        break;

                    case "Btn_Left_JoyStick_Down":
                        str_SelectKeyContent = "Left Stick Down";
                        break;

                    case "Btn_Arrow_Up":
                        str_SelectKeyContent = "Up";
                        break;

                    case "Btn_Arrow_Left":
                        str_SelectKeyContent = "Left";
                        break;

                    case "Btn_Arrow_Right":
                        str_SelectKeyContent = "Right";
                        break;

                    case "Btn_Arrow_Down":
                        str_SelectKeyContent = "Down";
                        break;

                    case "Btn_R1":
                        str_SelectKeyContent = "RT";
                        break;

                    case "Btn_R2":
                        str_SelectKeyContent = "RB";
                        break;

                    case "Btn_Y":
                        str_SelectKeyContent = "Y";
                        break;

                    case "Btn_X":
                        str_SelectKeyContent = "X";
                        break;

                    case "Btn_B":
                        str_SelectKeyContent = "B";
                        break;

                    case "Btn_A":
                        str_SelectKeyContent = "A";
                        break;

                    case "Btn_Right_JoyStick_Click":
                        str_SelectKeyContent = "Right Stick Click";
                        break;

                    case "Btn_Right_JoyStick_Up":
                        str_SelectKeyContent = "Right Stick Up";
                        break;

                    case "Btn_Right_JoyStick_Left":
                        str_SelectKeyContent = "Right Stick Left";
                        break;

                    case "Btn_Right_JoyStick_Right":
                        str_SelectKeyContent = "Right Stick Right";
                        break;

                    case "Btn_Right_JoyStick_Down":
                        str_SelectKeyContent = "Right Stick Down";
                        break;

                    case "Btn_CenterKey":
                        str_SelectKeyContent = "Unassigned";
                        break;
                }
            }

            // The window closes on every click, whether or not a case matched.
            Close();    //關閉視窗
        }

        /// <summary>
        /// Back closes without touching the result, so the caller gets whatever focus or an earlier
        /// click last stored.
        /// </summary>
        private void Bt_Back_Click(object sender, RoutedEventArgs e)
        {
            Close();//關閉視窗
        }

        /// <summary>
        /// Select likewise closes with the value last stored, which on this window is set by focus
        /// rather than by this button.
        /// </summary>
        private void Bt_Select_Click(object sender, RoutedEventArgs e)
        {
            Close();//關閉視窗
        }

        /// <summary>
        /// Uses the same name-to-key table as Settings_Key_Click but runs on focus, so moving
        /// between buttons updates the result before any click; a sender that is not a Button
        /// changes nothing.
        /// </summary>
        private void Btn_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                string stringList = (sender as Button).Name;

                switch (stringList)
                {
                    case "Btn_L1":
                        str_SelectKeyContent = "LT";
                        break;

                    case "Btn_L2":
                        str_SelectKeyContent = "LB";
                        break;

                    case "Btn_Left_JoyStick_Click":
                        str_SelectKeyContent = "Left Stick Click";
                        break;

                    case "Btn_Left_JoyStick_Up":
                        str_SelectKeyContent = "Left Stick Up";
                        break;

                    case "Btn_Left_JoyStick_Left":
                        str_SelectKeyContent = "Left Stick Left";
                        break;

                    case "Btn_Left_JoyStick_Right":
                        str_SelectKeyContent = "Left Stick Right";
                        break;

                    case "Btn_Left_JoyStick_Down":
                        str_SelectKeyContent = "Left Stick Down";
                        break;

                    case "Btn_Arrow_Up":
                        str_SelectKeyContent = "Up";
                        break;

                    case "Btn_Arrow_Left":
                        str_SelectKeyContent = "Left";
                        break;

                    case "Btn_Arrow_Right":
                        str_SelectKeyContent = "Right";
                        break;

                    case "Btn_Arrow_Down":
                        str_SelectKeyContent = "Down";
                        break;

                    case "Btn_R1":
                        str_SelectKeyContent = "RT";
                        break;

                    case "Btn_R2":
                        str_SelectKeyContent = "RB";
                        break;

                    case "Btn_Y":
                        str_SelectKeyContent = "Y";
                        break;

                    case "Btn_X":
                        str_SelectKeyContent = "X";
                        break;

                    case "Btn_B":
                        str_SelectKeyContent = "B";
                        break;

                    case "Btn_A":
                        str_SelectKeyContent = "A";
                        break;

                    case "Btn_Right_JoyStick_Click":
                        str_SelectKeyContent = "Right Stick Click";
                        break;

                    case "Btn_Right_JoyStick_Up":
                        str_SelectKeyContent = "Right Stick Up";
                        break;

                    case "Btn_Right_JoyStick_Left":
                        str_SelectKeyContent = "Right Stick Left";
                        break;

                    case "Btn_Right_JoyStick_Right":
                        str_SelectKeyContent = "Right Stick Right";
                        break;

                    case "Btn_Right_JoyStick_Down":
                        str_SelectKeyContent = "Right Stick Down";
                        break;

                    case "Btn_CenterKey":
                        str_SelectKeyContent = "Unassigned";
                        break;

                    // Unlike the click handler, focus on a Button with an unlisted name resets the
                    // result to empty, so a key chosen earlier is not returned.
                    default:
                        str_SelectKeyContent = "";
                        break;
                }
            }
        }
    }
}
