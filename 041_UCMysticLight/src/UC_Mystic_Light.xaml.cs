/*
 * Runs a WPF page that edits device lighting: it loads three profiles from INI files into the
 * shared DataCenter model, shows the options of the selected style, and sends the whole profile
 * list as JSON to the API after each change. Every change goes through ML_LockUI, which enables
 * Apply and Cancel and sets DataCenter.bModified_ML. Apply writes the current style to its profile
 * file and asks for a ROM save; Cancel reloads the saved profile. A pop-up palette edits one color
 * slot through a working color shared by the palette image, brightness bar and RGB sliders. Key
 * handlers steer focus inside the pop-ups, and a discard prompt holds back profile switches and
 * Back while edits are pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Drawing;
using Microsoft.Win32;
using System.Reflection;
using SharedData;
using Class_API;
using API_MysticLight;
using static API_MysticLight.Class_LightingBrightness;
// The styles offered as buttons are the service's styles.
using Enum_StyleButton = API_MysticLight.EnumStyle;

namespace UC_MysticLight
{
    /// <summary>
    /// UC_Mystic_Light.xaml 的互動邏輯
    /// </summary>

    public partial class UC_Mystic_Light : UserControl
    {
        /// <summary>
        /// Set by a Shift key press and cleared by its release in UserControl_PreviewKeyUp. It lets
        /// the Tab handler tell Shift+Tab from Tab, so focus can wrap backward from the first color
        /// pick to the palette's cancel button.
        /// </summary>
        bool bShiftKeyDown = false;
        /// <summary>
        /// Edit mode of the RGB sliders, flipped by Enter or by Button_A_Click while a slider has
        /// focus. While it is false, arrow keys on a slider move focus. While it is true, the arrow
        /// handlers leave the key unhandled so the slider itself changes its value.
        /// </summary>
        bool bSlider_ColorPallete_Enter = false;

        /// <summary>
        /// True from a left press on the palette image until mouse up, mouse leave or loss of
        /// marker focus. Mouse moves pick colors only while it is set, so hovering without a press
        /// changes nothing.
        /// </summary>
        bool ColorPalette_MouseFocus = false;
        /// <summary>
        /// The brightness bar's counterpart to ColorPalette_MouseFocus: set on a press over the bar
        /// and cleared on release, leave or loss of focus. Mouse moves only change brightness while
        /// it is true.
        /// </summary>
        bool BrightnessBar_MouseFocus = false;
        /// <summary>
        /// Marker position on the brightness bar, measured down from its top: 0 is full brightness
        /// and Border_BrightnessBar.Height is black. ParseBrightnessBar turns it into a scale
        /// factor of 1 - Y / Height.
        /// </summary>
        double BrightnessBar_Y = 0;
        /// <summary>
        /// The working color of the palette pop-up. The palette image, the brightness bar, the
        /// sliders and a recent-color click all write it. The text blocks, the sliders and the pick
        /// button whose Tag is Checked are then synced from it.
        /// </summary>
        ColorSetting colorSetting_ColorPalette = new ColorSetting();
        /// <summary>
        /// The working color scaled so its largest channel is 255. It is the top stop of the
        /// brightness gradient, and ParseBrightnessBar multiplies it by the bar position to get the
        /// working color back.
        /// </summary>
        ColorSetting colorSetting_BrightnesBar = new ColorSetting();
        /// <summary>
        /// Center of the palette marker in Image_ColorPalette coordinates, apart from its margin.
        /// Arrow keys step it by one unit, and ParseCirclePoint samples the bitmap at this point.
        /// </summary>
        double Button_ColorPallete_X = 0;
        double Button_ColorPallete_Y = 0;
        /// <summary>
        /// Delays the registry write of the lighting toggle by 500 ms after the last click, so
        /// quick repeated clicks end in a single write of the final state.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _debounceTimer;


        /// <summary>
        /// Sizes the layout for the model, then loads the language and theme dictionaries. The
        /// debounce timer is created last, but before any click can reach
        /// ToggleButton_LightingBrightness_Click, which stops and starts it.
        /// </summary>
        public UC_Mystic_Light()
        {
            #region UI顯示比例
            InitializeComponent();
            // On 8-inch models the control is made 1200 tall. On the others the title and main
            // grid are shifted, and the hardware lighting toggle is disabled and collapsed. That
            // is why only 8-inch models run Check_LightingBrightness_Status on load.
            if (SharedData.API.Is8inchModel())
            {
                this.Height = 1200;
            }
            else
            {
                WrapPanel_Title.Height = 56;
                WrapPanel_Title.Margin = new Thickness(40, 125, 0, 0);
                Grid_Level2.Margin = new Thickness(0, -36, 0, 0);

                ToggleButton_LightingBrightness.IsEnabled = false;
                ToggleButton_LightingBrightness.Visibility = Visibility.Collapsed;
            }
            #endregion

            #region 語系設定
            // Language and theme are merged into the application resources before first layout, so
            // resource lookups such as ML_String_Back resolve from the start.
            ResourceDictionary_Init();
            #endregion

            InitDebounceTimer();
        }

        #region System Function

        /// <summary>
        /// ResourceDictionary_Init
        /// 初始化語系
        /// </summary>
        private void ResourceDictionary_Init()
        {
            // Merges the language dictionary named by DataCenter.LCID_UI, then loads the theme.
            // Every failure is logged and swallowed, so the control still opens without strings or
            // styles.
            try
            {
                #region 語系設定
                try
                {
                    ResourceDictionary _ResourceDictionary = new ResourceDictionary();
                    try
                    {
                        // Setting Source loads the XAML right away, so a missing file for the
                        // current LCID throws here. The catch logs it, switches the shared
                        // DataCenter.LCID_UI to 1033 and loads that file instead, so later readers
                        // of LCID_UI also see 1033.
                        _ResourceDictionary.Source = new Uri(String.Format("pack://application:,,,/UC_MysticLight;Component/Resources/Langs/{0}.xaml", DataCenter.LCID_UI), UriKind.RelativeOrAbsolute);
                    }
                    catch (Exception)
                    {
                        DataCenter.Log_Writer.Print(String.Format("Init Lnags Resource Error, LCID : {0}", DataCenter.LCID_UI));
                        DataCenter.LCID_UI = 1033;
                        _ResourceDictionary.Source = new Uri(String.Format("pack://application:,,,/UC_MysticLight;Component/Resources/Langs/{0}.xaml", DataCenter.LCID_UI), UriKind.RelativeOrAbsolute);
                    }
                    // Only a dictionary whose Source was set is merged. If the 1033 fallback also
                    // throws, the outer catch logs it and nothing is added.
                    if (_ResourceDictionary.Source != null)
                    {
                        // The dictionary goes into Application.Current, so its keys are visible to
                        // the whole application and not only to this control.
                        Application.Current.Resources.MergedDictionaries.Add(_ResourceDictionary);
                    }
                }
                catch (Exception ex)
                {
                    DataCenter.Log_Writer.Print(String.Format("Init Lnags Resource Error : {0}", ex));
                }

                #endregion

                #region Load UI Style

                // Theme loading runs after the language, inside the same outer catch, so a theme
                // failure does not undo the language merge.
                ResourceDictionary_UI_Style_Init();

                #endregion
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// ResourceDictionary_UI_Style_Init
        /// 初始化UI顏色
        /// </summary>
        private void ResourceDictionary_UI_Style_Init()
        {
            // Picks the theme dictionary named after the value of SharedData.API.GetTheme(). If
            // reading the theme or loading its file throws, it uses Dark.xaml instead. It runs
            // from the constructor and again on every Loaded event.
            try
            {
                ResourceDictionary _ResourceDictionary = new ResourceDictionary();
                try
                {
                    #region Default

                    // The theme is stored in DataCenter.Current_CustomTheme before the file is
                    // loaded, so other code sees the theme name this control used.
                    DataCenter.Current_CustomTheme = SharedData.API.GetTheme();
                    // The file name is the enum name of the theme; for example a theme value named
                    // Dark loads Resources/UI Style/Dark.xaml from this assembly.
                    _ResourceDictionary.Source = new Uri(String.Format("pack://application:,,,/UC_MysticLight;Component/Resources/UI Style/{0}.xaml", DataCenter.Current_CustomTheme.ToString()), UriKind.RelativeOrAbsolute);

                    #endregion
                }
                catch (Exception)
                {
                    _ResourceDictionary.Source = new Uri("pack://application:,,,/UC_MysticLight;Component/Resources/UI Style/Dark.xaml", UriKind.RelativeOrAbsolute);
                }

                if (DataCenter.ResourceDictionary_UI_Style == null)
                {
                    // The dictionary is merged into the application resources only while
                    // DataCenter.ResourceDictionary_UI_Style is null.
                    Application.Current.Resources.MergedDictionaries.Add(_ResourceDictionary);
                }
                else
                {
                    DataCenter.ResourceDictionary_UI_Style = _ResourceDictionary;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// UserControl_Loaded
        /// 初始化
        /// </summary>
        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs each time the control is loaded. It reapplies the theme, reads the saved
            // profile index from ProfileInfo.cfg (default 0), rebuilds the style buttons and
            // clicks the saved profile's button, so model, options and device all follow that
            // profile.
            try
            {
                ResourceDictionary_UI_Style_Init();

                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                // A non-numeric value in the file makes Convert.ToInt32 throw, and the catch skips
                // the rest of loading.
                DataCenter.CurrentProfileIndex = Convert.ToInt32(_Class_INI.IniReadValue("CurrentProfileIndex", "Index", "0"));

                // SetStyleZone must run before the profile click, because Button_Profile_Click
                // looks up the button for DataCenter.CurrentStyle in WrapPanel_Style.
                SetStyleZone();

                // Profile buttons carry their zero-based index in Uid. If none matches the saved
                // index, no profile is clicked and the page keeps whatever it showed before.
                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    if (Convert.ToInt32(bt.Uid) == DataCenter.CurrentProfileIndex)
                    {
                        // The handlers called with null event args never read them, so passing
                        // null is enough to reuse the click logic.
                        Button_Profile_Click(bt, null);
                        break;
                    }
                }

                // On 8-inch models the toggle state decides the masks and runs the AI engine check
                // inside. On other models the toggle is hidden, so only the AI engine check runs
                // here.
                if (SharedData.API.Is8inchModel())
                {
                    Check_LightingBrightness_Status();
                }
                else
                {
                    // When the check is true the main buttons and the toggle become unfocusable
                    // and the AI mask covers the page. Otherwise focus is restored and the mask is
                    // hidden.
                    if (Check_AIEngine_Status())
                    {
                        Set_Grid_Main_FocusableToFalse();
                        ToggleButton_LightingBrightness.Focusable = false;

                        Grid_PopWindow_AIEngineMask.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Set_Grid_Main_FocusableToTrue();

                        Grid_PopWindow_AIEngineMask.Visibility = Visibility.Collapsed;
                    }
                }

                // Apply and Cancel are disabled after the profile click, so the page opens with
                // them off even if that click called ML_LockUI.
                Button_Apply.IsEnabled = false;
                Button_Cancel.IsEnabled = false;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// UserControl_PreviewKeyDown
        /// 處理鍵盤操作的部分
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles keys in the tunneling phase, before the focused control sees them. Setting
            // e.Handled stops the control's own handling, which lets the code move focus or
            // markers by hand. Most cases act only while the palette pop-up or the discard prompt
            // is visible.
            switch (e.Key)
            {
                default:
                    {
                        break;
                    }
                case Key.Tab:
                    {
                        // Tab wraps inside the palette pop-up. Shift+Tab from the first color pick
                        // jumps to the palette's cancel button, and Tab from that cancel button
                        // returns to the first pick. Tab also ends the edit mode of the marker or
                        // slider it leaves.
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            if (bShiftKeyDown)
                            {
                                //從colorpalette的button到叉叉
                                if (Button_ColorPick1.IsFocused) //左上
                                {
                                    e.Handled = true;
                                    Button_ColorPallete_Cancel.Focus();
                                    return;
                                }
                            }
                            else
                            {
                                if (Button_ColorPallete_Cancel.IsFocused) //最後的取消
                                {
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    return;
                                }
                                else if (Button_ColorPallete.IsFocused)
                                {
                                    // Leaving the palette marker with Tab clears its keyboard edit
                                    // mode and the mouse drag flag, so arrow keys on the next
                                    // visit move focus again.
                                    Button_ColorPallete.Tag = "UnChecked";
                                    ColorPalette_MouseFocus = false;
                                }
                                else if (Button_ColorBrightness.IsFocused)
                                {
                                    // Same for the brightness marker: its edit mode and drag flag
                                    // end when Tab leaves it.
                                    Button_ColorBrightness.Tag = "UnChecked";
                                    BrightnessBar_MouseFocus = false;
                                }
                                else if (Slider_ColorPallete_R.IsFocused || Slider_ColorPallete_G.IsFocused || Slider_ColorPallete_B.IsFocused)
                                {
                                    // Leaving a slider with Tab ends slider edit mode, so arrows
                                    // move focus again when the slider is focused next time.
                                    bSlider_ColorPallete_Enter = false;
                                }
                            }
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            if (Button_DiscardChange_Discard.IsFocused)
                            {
                                // In the discard prompt the Tab key is not handled, so the normal
                                // focus move runs first. The queued dispatcher call runs after it
                                // and puts focus on the other prompt button, making Tab flip
                                // between the two.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Cancel.Focus();
                                }));
                            }
                            else if (Button_DiscardChange_Cancel.IsFocused)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Discard.Focus();
                                }));
                            }
                        }
                        break;
                    }
                case Key.Escape:
                    {
                        // Escape does what the B button does: it cancels the open pop-up, or asks
                        // about unsaved edits, or goes back to the previous component.
                        Button_B_Click(Button_B, null);
                        break;
                    }
                case Key.PageUp:
                    //view右側
                    {
                        break;
                    }
                // Key.Next is Page Down. It confirms the open pop-up the way its X button does:
                // the palette commits as Done, and the prompt discards the edits.
                case Key.Next:
                    {
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            Button_X_Click(Button_X_ColorPallete, null);
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            Button_X_Click(Button_X, null);
                        }
                        break;
                    }
                case Key.End:
                    {
                        break;
                    }
                case Key.Home:
                    {
                        break;
                    }
                case Key.LeftShift:
                    {
                        // Both Shift keys set the same flag, which the Tab case reads for backward
                        // wrapping.
                        bShiftKeyDown = true;
                        break;
                    }
                case Key.RightShift:
                    {
                        bShiftKeyDown = true;
                        break;
                    }
                case Key.Enter:
                    {
                        // Enter toggles the edit mode of the focused palette marker or brightness
                        // marker. A Tag of "Checked" means arrow keys move the marker instead of
                        // focus. On a slider, Enter flips slider edit mode.
                        if (Button_ColorPallete.IsFocused)
                        {
                            Button_ColorPallete.Tag = Button_ColorPallete.Tag.ToString() == "Checked" ? "UnChecked" : "Checked";
                        }
                        else if(Button_ColorBrightness.IsFocused)
                        {
                            Button_ColorBrightness.Tag = Button_ColorBrightness.Tag.ToString() == "Checked" ? "UnChecked" : "Checked";
                        }
                        else if (Slider_ColorPallete_R.IsFocused || Slider_ColorPallete_G.IsFocused || Slider_ColorPallete_B.IsFocused)
                        {
                            bSlider_ColorPallete_Enter = !bSlider_ColorPallete_Enter;
                        }
                        break;
                    }
                case Key.Up:
                    {
                        // Up from any color pick jumps to the palette marker, and Up from any
                        // recent color jumps to the Done button. Each returns early so no later
                        // check runs.
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                            {
                                if (bt.IsFocused)
                                {
                                    e.Handled = true;
                                    Button_ColorPallete.Focus();
                                    return;
                                }
                            }
                            foreach (Button bt in WrapPanel_RecnetColors.Children.OfType<Button>())
                            {
                                if (bt.IsFocused)
                                {
                                    e.Handled = true;
                                    Button_ColorPallete_Done.Focus();
                                    return;
                                }
                            }
                            // In edit mode Up moves the palette marker one unit up. The new point
                            // is first tried with ParseCirclePoint, and if that returns false
                            // (black pixel or outside the bitmap) the stored Y is left unchanged.
                            if (Button_ColorPallete.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorPallete.Tag.ToString() == "Checked")
                                {
                                    double tempValue = Button_ColorPallete_Y - 1;
                                    if (!ParseCirclePoint(Button_ColorPallete_X, tempValue))
                                        return;
                                    Button_ColorPallete_Y--;
                                    // Y is clamped at 0, the top edge of the palette image.
                                    Button_ColorPallete_Y = Button_ColorPallete_Y < 0 ? 0 : Button_ColorPallete_Y;
                                    // CreateBrightnessGradient rebuilds the bar from the newly
                                    // picked color and places the bar marker so that the working
                                    // color comes out the same.
                                    CreateBrightnessGradient();
                                }
                                else
                                {
                                    // Outside edit mode Up just moves focus to the previous
                                    // control in traversal order.
                                    Button_ColorPallete.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                                }
                            }
                            else if (Button_ColorBrightness.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorBrightness.Tag.ToString() == "Checked")
                                {
                                    // Up moves the brightness marker one unit toward the top,
                                    // which is brighter. It stops at 0, and ParseBrightnessBar
                                    // then recomputes the working color.
                                    BrightnessBar_Y--;
                                    BrightnessBar_Y = BrightnessBar_Y < 0 ? 0 : BrightnessBar_Y;
                                    ParseBrightnessBar(BrightnessBar_Y);
                                }
                                else
                                {
                                    Button_ColorBrightness.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                                }
                            }
                            else if (Slider_ColorPallete_R.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_R.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                            else if (Slider_ColorPallete_G.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_G.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                            else if (Slider_ColorPallete_B.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_B.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            // In the discard prompt, Up jumps straight between its two buttons and
                            // handles the key, so focus cannot leave the prompt.
                            if (Button_DiscardChange_Discard.IsFocused)
                            {
                                e.Handled = true;
                                Button_DiscardChange_Cancel.Focus();
                            }
                            else if (Button_DiscardChange_Cancel.IsFocused)
                            {
                                e.Handled = true;
                                Button_DiscardChange_Discard.Focus();
                            }
                        }
                        break;
                    }
                case Key.Left:
                    {
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            // Left from the first color pick wraps to the fifth recent color,
                            // closing the row of picks and recent colors into a loop.
                            if (Button_ColorPick1.IsFocused)
                            {
                                e.Handled = true;
                                Button_RecnetColor5.Focus();
                            }
                            else if (Button_ColorPallete.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorPallete.Tag.ToString() == "Checked")
                                {
                                    // In edit mode Left moves the palette marker one unit left if
                                    // ParseCirclePoint accepts the point. Otherwise X stays as it
                                    // was.
                                    double tempValue = Button_ColorPallete_X - 1;
                                    if (!ParseCirclePoint(tempValue, Button_ColorPallete_Y))
                                        return;
                                    Button_ColorPallete_X--;
                                    // X is clamped at 0, the left edge of the image.
                                    Button_ColorPallete_X = Button_ColorPallete_X < 0 ? 0 : Button_ColorPallete_X;
                                    CreateBrightnessGradient();
                                }
                                else
                                {
                                    Button_ColorPallete.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                                }
                            }
                            else if (Button_ColorBrightness.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorBrightness.Tag.ToString() == "Checked")
                                {
                                    // On the brightness marker Left acts like Up: one unit
                                    // brighter, clamped at 0.
                                    BrightnessBar_Y--;
                                    BrightnessBar_Y = BrightnessBar_Y < 0 ? 0 : BrightnessBar_Y;
                                    ParseBrightnessBar(BrightnessBar_Y);
                                }
                                else
                                {
                                    Button_ColorBrightness.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                                }
                            }
                            else if (Slider_ColorPallete_R.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                // Sliders outside edit mode hand Left to focus traversal. In edit
                                // mode the key reaches the slider and lowers its value.
                                e.Handled = true;
                                Slider_ColorPallete_R.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                            else if (Slider_ColorPallete_G.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_G.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                            else if (Slider_ColorPallete_B.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_B.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            }
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            if (Button_DiscardChange_Discard.IsFocused)
                            {
                                // As with Tab, the prompt's focus flip is queued so it runs after
                                // the key's own handling.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Cancel.Focus();
                                }));
                            }
                            else if (Button_DiscardChange_Cancel.IsFocused)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Discard.Focus();
                                }));
                            }
                        }
                        break;
                    }
                case Key.Down:
                    {
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            // Down from Done or Cancel jumps to the first recent color, the row
                            // below them.
                            foreach (Button bt in WrapPanel_ColorPallete_Done_Cancel.Children.OfType<Button>())
                            {
                                if (bt.IsFocused)
                                {
                                    e.Handled = true;
                                    Button_RecnetColor1.Focus();
                                    return;
                                }
                            }
                            if (Button_ColorPallete.IsFocused)
                            {
                                e.Handled = true;
                                // In edit mode Down moves the palette marker one unit down if
                                // ParseCirclePoint accepts the point.
                                if (Button_ColorPallete.Tag.ToString() == "Checked")
                                {
                                    double tempValue = Button_ColorPallete_Y + 1;
                                    if (!ParseCirclePoint(Button_ColorPallete_X, tempValue))
                                        return;
                                    Button_ColorPallete_Y++;
                                    // Y is clamped at Image_ColorPalette.Height, the bottom edge.
                                    Button_ColorPallete_Y = Button_ColorPallete_Y >= Image_ColorPalette.Height ? Image_ColorPalette.Height : Button_ColorPallete_Y;
                                    CreateBrightnessGradient();
                                }
                                else
                                {
                                    // Outside edit mode Down goes straight to the first color pick
                                    // instead of the next control.
                                    Button_ColorPick1.Focus();
                                }
                            }
                            else if (Button_ColorBrightness.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorBrightness.Tag.ToString() == "Checked")
                                {
                                    // On the brightness marker Down is one unit darker, clamped at
                                    // the bar height, where the color becomes black.
                                    BrightnessBar_Y++;
                                    BrightnessBar_Y = BrightnessBar_Y >= Border_BrightnessBar.Height ? Border_BrightnessBar.Height : BrightnessBar_Y;
                                    ParseBrightnessBar(BrightnessBar_Y);
                                }
                                else
                                {
                                    // Outside edit mode Down moves focus to the next control.
                                    Button_ColorBrightness.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                            else if (Slider_ColorPallete_R.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                // Sliders outside edit mode hand Down to focus traversal.
                                e.Handled = true;
                                Slider_ColorPallete_R.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                            else if (Slider_ColorPallete_G.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_G.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                            else if (Slider_ColorPallete_B.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_B.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            if (Button_DiscardChange_Discard.IsFocused)
                            {
                                // The prompt's focus flip is queued for Down as well.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Cancel.Focus();
                                }));
                            }
                            else if (Button_DiscardChange_Cancel.IsFocused)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Discard.Focus();
                                }));
                            }
                        }
                        break;
                    }
                case Key.Right:
                    {
                        if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                        {
                            // Right walks the picks and then the recent colors as one row. It
                            // wraps to the first pick at the first recent color whose button is
                            // disabled, meaning no saved color, or after the fifth. If the next
                            // recent color is enabled, the key is left to normal traversal.
                            if (Button_ColorPick4.IsFocused)
                            {
                                if (!Button_RecnetColor1.IsEnabled)
                                {
                                    #region Recent color 1無顏色情況下
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    #endregion
                                }
                            }
                            else if (Button_RecnetColor1.IsFocused)
                            {
                                if (!Button_RecnetColor2.IsEnabled)
                                {
                                    #region Recent color 2無顏色情況下
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    #endregion
                                }
                            }
                            else if (Button_RecnetColor2.IsFocused)
                            {
                                if (!Button_RecnetColor3.IsEnabled)
                                {
                                    #region Recent color 3無顏色情況下
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    #endregion
                                }
                            }
                            else if (Button_RecnetColor3.IsFocused)
                            {
                                if (!Button_RecnetColor4.IsEnabled)
                                {
                                    #region Recent color 4無顏色情況下
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    #endregion
                                }
                            }
                            else if (Button_RecnetColor4.IsFocused)
                            {
                                if (!Button_RecnetColor5.IsEnabled)
                                {
                                    #region Recent color 5無顏色情況下
                                    e.Handled = true;
                                    Button_ColorPick1.Focus();
                                    #endregion
                                }
                            }
                            else if (Button_RecnetColor5.IsFocused)
                            {
                                // After the fifth recent color Right wraps to the first pick in
                                // every case.
                                e.Handled = true;
                                Button_ColorPick1.Focus();
                            }
                            else if (Button_ColorPallete_Cancel.IsFocused)
                            {
                                // Right from Cancel goes to Done, the other button of that pair.
                                e.Handled = true;
                                Button_ColorPallete_Done.Focus();
                            }
                            else if (Button_ColorPallete.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorPallete.Tag.ToString() == "Checked")
                                {
                                    // In edit mode Right moves the palette marker one unit right
                                    // if ParseCirclePoint accepts the point.
                                    double tempValue = Button_ColorPallete_X + 1;
                                    if (!ParseCirclePoint(tempValue, Button_ColorPallete_Y))
                                        return;
                                    Button_ColorPallete_X++;
                                    Button_ColorPallete_X = Button_ColorPallete_X >= Image_ColorPalette.Height ? Image_ColorPalette.Height : Button_ColorPallete_X;
                                    CreateBrightnessGradient();
                                }
                                else
                                {
                                    // Outside edit mode Right moves focus from the palette marker
                                    // to the brightness marker beside it.
                                    Button_ColorBrightness.Focus();
                                }
                            }
                            else if (Button_ColorBrightness.IsFocused)
                            {
                                e.Handled = true;
                                if (Button_ColorBrightness.Tag.ToString() == "Checked")
                                {
                                    // On the brightness marker Right acts like Down: one unit
                                    // darker, clamped at the bar height.
                                    BrightnessBar_Y++;
                                    BrightnessBar_Y = BrightnessBar_Y >= Border_BrightnessBar.Height ? Border_BrightnessBar.Height : BrightnessBar_Y;
                                    ParseBrightnessBar(BrightnessBar_Y);
                                }
                                else
                                {
                                    Button_ColorBrightness.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                }
                            }
                            else if (Slider_ColorPallete_R.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                // Sliders outside edit mode hand Right to focus traversal; in edit
                                // mode the slider raises its value.
                                e.Handled = true;
                                Slider_ColorPallete_R.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                            else if (Slider_ColorPallete_G.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_G.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                            else if (Slider_ColorPallete_B.IsFocused && !bSlider_ColorPallete_Enter)
                            {
                                e.Handled = true;
                                Slider_ColorPallete_B.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                        }
                        else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
                        {
                            if (Button_DiscardChange_Discard.IsFocused)
                            {
                                // The prompt's focus flip is queued for Right as well.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Cancel.Focus();
                                }));
                            }
                            else if (Button_DiscardChange_Cancel.IsFocused)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Button_DiscardChange_Discard.Focus();
                                }));
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Clears the Shift flag on release of either Shift key, so only a held Shift makes Tab go
        /// backward.
        /// </summary>
        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.LeftShift:
                    {
                        bShiftKeyDown = false;
                        break;
                    }
                case Key.RightShift:
                    {
                        bShiftKeyDown = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Replaces DataCenter.List_Profile_Item with three profiles read from Profile_1.cfg to
        /// Profile_3.cfg. Each holds one device named DataCenter.MainDeviceName with one
        /// StyleSetting per EnumStyle member. Any key missing from a file falls back to the default
        /// given in its IniReadValue call, and in-memory edits of all profiles are lost.
        /// </summary>
        private void List_Profile_Init()
        {
            try
            {
                // The list is assigned before any file is read, so if a read throws, the catch
                // leaves the list partly filled.
                DataCenter.List_Profile_Item = new List<Profile_Item>()
                { new Profile_Item(){ List_Device_Item = new List<Device_Item>()},
                new Profile_Item(){ List_Device_Item = new List<Device_Item>()},
                new Profile_Item(){ List_Device_Item = new List<Device_Item>()}};

                for (int i = 0; i < DataCenter.List_Profile_Item.Count; i++)
                {
                    // Profile i is read from file i + 1; for example index 0 reads Profile_1.cfg.
                    // Profile_Save uses the same mapping when writing.
                    Class_INI _Class_INI = new Class_INI("Profile_" + (i + 1).ToString() + ".cfg");

                    // StyleSelectIndex defaults to the number of Wave when the key is absent, so a
                    // fresh profile starts on Wave.
                    Device_Item _Device_Item = new Device_Item()
                    {
                        DeviceName = DataCenter.MainDeviceName,
                        StyleSelectedIndex = Convert.ToInt32(_Class_INI.IniReadValue(DataCenter.MainDeviceName, "StyleSelectIndex", ((int)EnumStyle.Wave).ToString())),
                        List_StyleSetting = new List<StyleSetting>()
                    };

                    // Styles are added in the order Enum.GetValues returns them, sorted by
                    // underlying value, so List_StyleSetting follows the enum's numbering.
                    foreach (EnumStyle _enum in Enum.GetValues(typeof(EnumStyle))) //有幾種類型
                    {
                        // Every style starts with LEDEffect set to true. Only the styles with a
                        // case below get colors, speed or direction.
                        StyleSetting _StyleSetting = new StyleSetting()
                        {
                            Style = _enum,
                            LEDEffect = true
                        };

                        switch (_StyleSetting.Style)
                        {
                            case EnumStyle.Steady:
                                {
                                    // Enum.Parse accepts the stored number string, so "1" maps to
                                    // the member with value 1. A value that is neither a number
                                    // nor a member name throws, which ends the whole method in the
                                    // catch.
                                    _StyleSetting.RGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_RGBModeType", ((int)Enum_RGBModeType.Type1).ToString())));

                                    // Steady has one color slot. The number of default entries
                                    // fixes how many ColorN keys are read, so extra keys in the
                                    // file are ignored.
                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 0, G = 255, B = 255, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        // Each color is stored as "R,G,B,True" or "R,G,B,False";
                                        // the Steady default is "0,255,255,True". A channel above
                                        // 255 makes Convert.ToByte throw, and fewer than four
                                        // fields throw on the index. Only the exact text "True"
                                        // enables the color.
                                        string[] _ColorInfo = _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_Color" + (j + 1).ToString(), _List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    // The list built from the file replaces the defaults, and its
                                    // order follows the key numbers Color1, Color2 and so on.
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                }
                                break;
                            case EnumStyle.Breath:
                                {
                                    _StyleSetting.RGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_RGBModeType", ((int)Enum_RGBModeType.Type1).ToString())));

                                    // Breath has two color slots, each read the same way, plus a
                                    // speed.
                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 0, G = 255, B = 128, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 185, B = 15, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_Color" + (j + 1).ToString(), _List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    // LightSpeed is stored as a number and defaults to the number
                                    // of Medium.
                                    _StyleSetting.LightSpeed = ((Enum_LightSpeed)Enum.Parse(typeof(Enum_LightSpeed), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_LightSpeed", ((int)Enum_LightSpeed.Medium).ToString())));
                                }
                                break;
                            case EnumStyle.ColorCycle:
                                {
                                    _StyleSetting.RGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_RGBModeType", ((int)Enum_RGBModeType.Type1).ToString())));

                                    // ColorCycle has three color slots plus a speed.
                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 255, G = 0, B = 0, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 60, B = 60, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_Color" + (j + 1).ToString(), _List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    _StyleSetting.LightSpeed = ((Enum_LightSpeed)Enum.Parse(typeof(Enum_LightSpeed), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_LightSpeed", ((int)Enum_LightSpeed.Medium).ToString())));
                                }
                                break;
                            case EnumStyle.Wave:
                                {
                                    _StyleSetting.RGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_RGBModeType", ((int)Enum_RGBModeType.Type1).ToString())));

                                    // Wave has four color slots plus a speed and a direction.
                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 255, G = 0, B = 0, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 60, B = 60, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 255, B = 255, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_Color" + (j + 1).ToString(), _List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    _StyleSetting.LightSpeed = ((Enum_LightSpeed)Enum.Parse(typeof(Enum_LightSpeed), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_LightSpeed", ((int)Enum_LightSpeed.Medium).ToString())));
                                    // Direction defaults to the number of Clockwise when the key
                                    // is absent.
                                    _StyleSetting.Direction = ((Enum_Direction)Enum.Parse(typeof(Enum_Direction), _Class_INI.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + _StyleSetting.Style.ToString() + "_Direction", ((int)Enum_Direction.Clockwise).ToString())));
                                }
                                break;
                                // Off and Customize carry no options, so their StyleSetting keeps
                                // only Style and LEDEffect. Styles with no case here, such as
                                // InfoMode, get the same.
                                case EnumStyle.Off:
                                {
                                    break;
                                }
                                case EnumStyle.Customize:
                                {
                                    break;
                                }
                        }

                        _Device_Item.List_StyleSetting.Add(_StyleSetting);
                    }

                    // One device per profile; the whole list is what Set_Device_Light serializes.
                    DataCenter.List_Profile_Item[i].List_Device_Item.Add(_Device_Item);
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the same three-profile structure as List_Profile_Init from the built-in defaults
        /// only, without reading any file. ResetToDefault then writes it out.
        /// </summary>
        private void List_Profile_Init_Default()
        {
            try
            {
                // The new list replaces the old one at once, so every profile loses its current
                // settings.
                DataCenter.List_Profile_Item = new List<Profile_Item>()
                { new Profile_Item(){ List_Device_Item = new List<Device_Item>()},
                new Profile_Item(){ List_Device_Item = new List<Device_Item>()},
                new Profile_Item(){ List_Device_Item = new List<Device_Item>()}};

                for (int i = 0; i < DataCenter.List_Profile_Item.Count; i++)
                {
                    // Every profile starts on the number of Wave, matching the default
                    // List_Profile_Init uses for a missing key.
                    Device_Item _Device_Item = new Device_Item()
                    {
                        DeviceName = DataCenter.MainDeviceName,
                        StyleSelectedIndex = Convert.ToInt32(EnumStyle.Wave),
                        List_StyleSetting = new List<StyleSetting>()
                    };

                    foreach (EnumStyle _enum in Enum.GetValues(typeof(EnumStyle))) //有幾種類型
                    {
                        StyleSetting _StyleSetting = new StyleSetting()
                        {
                            Style = _enum,
                            LEDEffect = true
                        };

                        switch (_StyleSetting.Style)
                        {
                            case EnumStyle.Steady:
                                {
                                    _StyleSetting.RGBModeType = Enum_RGBModeType.Type1;

                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 0, G = 255, B = 255, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        // The defaults are turned into "R,G,B,True" text and
                                        // parsed back, the same path List_Profile_Init takes, so
                                        // both methods produce equal ColorSetting values. For
                                        // example, Steady gives 0,255,255 enabled.
                                        string[] _ColorInfo = (_List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                }
                                break;
                            case EnumStyle.Breath:
                                {
                                    _StyleSetting.RGBModeType = Enum_RGBModeType.Type1;

                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 0, G = 255, B = 128, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 185, B = 15, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = (_List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    // Default speed for Breath is Medium, as in the file fallback.
                                    _StyleSetting.LightSpeed = Enum_LightSpeed.Medium;
                                }
                                break;
                            case EnumStyle.ColorCycle:
                                {
                                    _StyleSetting.RGBModeType = Enum_RGBModeType.Type1;

                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 255, G = 0, B = 0, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 60, B = 60, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = (_List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    // ColorCycle also defaults to Medium.
                                    _StyleSetting.LightSpeed = Enum_LightSpeed.Medium;
                                }
                                break;
                            case EnumStyle.Wave:
                                {
                                    // Parsing the number of Type1 gives back Type1, the same value
                                    // the other styles assign directly.
                                    _StyleSetting.RGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), ((int)Enum_RGBModeType.Type1).ToString()));

                                    List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                                            new ColorSetting() { R = 255, G = 0, B = 0, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 60, B = 60, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true },
                                            new ColorSetting() { R = 255, G = 255, B = 255, IsEnable = true },
                                        };
                                    List<ColorSetting> _List_ColorSettings = new List<ColorSetting>();
                                    for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                                    {
                                        string[] _ColorInfo = (_List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                                        ColorSetting _ColorSetting_Temp = new ColorSetting()
                                        {
                                            R = Convert.ToByte(_ColorInfo[0]),
                                            G = Convert.ToByte(_ColorInfo[1]),
                                            B = Convert.ToByte(_ColorInfo[2]),
                                            IsEnable = (_ColorInfo[3] == "True") ? true : false
                                        };
                                        _List_ColorSettings.Add(_ColorSetting_Temp);
                                    }
                                    _StyleSetting.List_ColorSetting = _List_ColorSettings;
                                    _StyleSetting.LightSpeed = Enum_LightSpeed.Medium;
                                    // Wave defaults to Clockwise, matching the fallback used when
                                    // reading files.
                                    _StyleSetting.Direction = Enum_Direction.Clockwise;
                                }
                                break;
                                case EnumStyle.Off:
                                {
                                    break;
                                }
                                case EnumStyle.Customize:
                                {
                                    break;
                                }
                        }

                        _Device_Item.List_StyleSetting.Add(_StyleSetting);
                    }

                    DataCenter.List_Profile_Item[i].List_Device_Item.Add(_Device_Item);
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the style buttons from the enum each time it runs. Old buttons are cleared
        /// first, so repeated Loaded events do not add duplicates. Each new button's Click is wired
        /// to Button_Style_Click.
        /// </summary>
        private void SetStyleZone()
        {
            try
            {
                WrapPanel_Style.Children.Clear();
                foreach (Enum_StyleButton _enum in Enum.GetValues(typeof(Enum_StyleButton)))
                {
                    // Enum_StyleButton is an alias of EnumStyle, so this name round trip returns
                    // the same member.
                    EnumStyle _enumStyle = (EnumStyle)Enum.Parse(typeof(EnumStyle), _enum.ToString());
                    // On 8-inch models the Off style is not offered.
                    if (SharedData.API.Is8inchModel() && _enumStyle == EnumStyle.Off)
                    {
                        continue;
                    }

                    Button_Style bt = new Button_Style(_enumStyle);
                    // A handler is attached to each new button; the cleared buttons are dropped
                    // with their handlers.
                    bt.Click += Button_Style_Click;

                    if (_enumStyle == EnumStyle.Customize)
                    {
                        // Customize gets a button that is collapsed, so it takes no space, yet it
                        // still exists for lookups by style in WrapPanel_Style.
                        bt.Visibility = Visibility.Collapsed;
                    }

                    WrapPanel_Style.Children.Add(bt);
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        #endregion

        #region Profile Function
        /// <summary>
        /// The profile button clicked while edits were pending. The discard prompt switches to it
        /// on Discard and gives it focus on Cancel.
        /// </summary>
        public Button Button_Profile_Chosen { get; set; }
        /// <summary>
        /// Switches to the clicked profile, whose index is in the button's Uid. It reloads all
        /// profiles from their files, then clicks the style button for DataCenter.CurrentStyle,
        /// which refreshes the options and sends the lighting to the device.
        /// </summary>
        public void Button_Profile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button bt = sender as Button;
                // With unsaved edits the switch is put off: bModified_ML_Profile records that the
                // prompt was raised by a profile change, the button is remembered, and the prompt
                // is shown instead.
                if (DataCenter.bModified_ML)
                {
                    DataCenter.bModified_ML_Profile = true;
                    Button_Profile_Chosen = bt;
                    Grid_PopWindow_DiscardChange.Visibility = Visibility.Visible;
                    return;
                }

                foreach (Button _Button in WrapPanel_Profile.Children.OfType<Button>())
                {
                    // Only the clicked profile button is marked Checked; the Tag drives its look.
                    _Button.Tag = (_Button == bt) ? "Checked" : "UnChecked";
                }
                // Choosing a profile other than the current one counts as an edit. It enables
                // Apply and Cancel and locks the main UI, because the device shows the profile
                // before the index is saved.
                if (DataCenter.CurrentProfileIndex != Convert.ToInt32(bt.Uid))
                {
                    ML_LockUI();
                }

                DataCenter.CurrentProfileIndex = Convert.ToInt32(bt.Uid);

                // The reload from files drops in-memory edits of all profiles. That is why the
                // switch waits for the discard prompt while bModified_ML is set.
                List_Profile_Init();

                // The button matching DataCenter.CurrentStyle is clicked after the reload. If none
                // matches, for example Off on 8-inch models where SetStyleZone skips it, the
                // options and device are not refreshed here.
                foreach (Button_Style _Button in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                    {
                        Button_Style_Click(_Button, null);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Selects a style: marks its button, stores its number as DataCenter.CurrentStyleIndex,
        /// shows the options that style uses and sends the whole profile list to the device.
        /// </summary>
        private void Button_Style_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // sender must be a Button_Style. Any other sender gives null and the next use of
                // temp throws into the catch.
                Button_Style temp = sender as Button_Style;

                foreach (Button_Style _item in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    _item.Tag = _item == temp ? "Checked" : "UnChecked";
                }
                // Choosing a different style than the current one counts as an edit and enables
                // Apply and Cancel.
                if (DataCenter.CurrentStyle != temp.EnumStyle_Button)
                {
                    ML_LockUI();
                }

                // The enum's underlying number becomes the index that Profile_Save later writes as
                // StyleSelectIndex.
                DataCenter.CurrentStyleIndex = Convert.ToInt32(temp.EnumStyle_Button);

                // The option panels are filled before the device command goes out, so the UI and
                // the device change together.
                LoadUI_StyleSetting();

                // The device shows the new style at once as a preview; nothing is written to the
                // files until Apply.
                Set_Device_Light();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Button_Style_Click Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Resets every option panel to a base layout, then opens the panels the current style
        /// needs. Breath and ColorCycle add speed, Wave adds speed and direction, and Off and
        /// InfoMode replace the color panel with their own. Steady keeps the base color panel only.
        /// </summary>
        private void LoadUI_StyleSetting()
        {
            try
            {
                // The base layout shows the style and color panels and hides speed, direction, Off
                // and InfoMode. The switch below only changes what differs from this base.
                Grid_StyleSetting_Basic.Visibility = Visibility.Visible;
                Grid_ColorSetting_Basic.Visibility = Visibility.Visible;
                Button_ColorSetting_Basic_Type2.Content = string.Empty;
                Border_ColorPick1.Visibility = Visibility.Collapsed;
                Border_ColorPick2.Visibility = Visibility.Collapsed;
                Border_ColorPick3.Visibility = Visibility.Collapsed;
                Border_ColorPick4.Visibility = Visibility.Collapsed;
                Button_ColorSetting.Visibility = Visibility.Visible;
                Grid_LightSpeed_Basic.Visibility = Visibility.Collapsed;
                Grid_Direction_Basic.Visibility = Visibility.Collapsed;
                Grid_Off_Basic.Visibility = Visibility.Collapsed;
                Grid_InfoMode_Basic.Visibility = Visibility.Collapsed;
                switch (DataCenter.CurrentStyle)
                {
                    case EnumStyle.Off:
                        {
                            Grid_ColorSetting_Basic.Visibility = Visibility.Collapsed;
                            Grid_Off_Basic.Visibility = Visibility.Visible;
                            break;
                        }
                    case EnumStyle.Breath:
                        {
                            Grid_LightSpeed_Basic.Visibility = Visibility.Visible;
                            break;
                        }
                    case EnumStyle.ColorCycle:
                        {
                            Grid_LightSpeed_Basic.Visibility = Visibility.Visible;
                            break;
                        }
                    case EnumStyle.Wave:
                        {
                            Grid_LightSpeed_Basic.Visibility = Visibility.Visible;
                            Grid_Direction_Basic.Visibility = Visibility.Visible;
                            break;
                        }
                    case EnumStyle.InfoMode:
                        {
                            Grid_ColorSetting_Basic.Visibility = Visibility.Collapsed;
                            Grid_InfoMode_Basic.Visibility = Visibility.Visible;
                            break;
                        }
                }

                // A swatch border is shown only if its Uid is an index below the current style's
                // color count, and it then takes that color. For example Breath has two colors, so
                // Uids 0 and 1 show and the rest stay hidden. With a null color list the
                // comparison is false and every swatch stays hidden.
                foreach (Border bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Border>())
                {
                    bt.Visibility = Visibility.Collapsed;
                    for (int j = 0; j < DataCenter.CurrentList_ColorSetting?.Count; j++)
                    {
                        if (Convert.ToInt32(bt.Uid) == j)
                        {
                            bt.Visibility = Visibility.Visible;
                            bt.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(DataCenter.CurrentList_ColorSetting[j].R, DataCenter.CurrentList_ColorSetting[j].G, DataCenter.CurrentList_ColorSetting[j].B));
                            break;
                        }
                    }
                }
                // Each button in the color panel is marked Checked when its Uid equals the number
                // of the current RGB mode type. A non-numeric Uid throws into the catch.
                foreach (Button bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = (Convert.ToInt32(bt.Uid) == (int)DataCenter.CurrentRGBModeType) ? "Checked" : "UnChecked";
                }
                // The speed buttons are marked from DataCenter.CurrentLightspeed the same way, by
                // Uid.
                foreach (Button bt in WrapPanel_LightSpeed_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = (Convert.ToInt32(bt.Uid) == (int)DataCenter.CurrentLightspeed) ? "Checked" : "UnChecked";
                }
                // The direction buttons are marked from DataCenter.CurrentDirection by Uid.
                foreach (Button bt in WrapPanel_Direction_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = (Convert.ToInt32(bt.Uid) == (int)DataCenter.CurrentDirection) ? "Checked" : "UnChecked";
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("LoadUI_StyleSetting Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Selects an RGB mode type from the clicked button's Uid. It marks the button, flags an
        /// edit when the type changes and sends the lighting to the device.
        /// </summary>
        private void Button_ColorSetting_Basic_Type_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button _Button = sender as Button;

                foreach (Button bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = bt == _Button ? "Checked" : "UnChecked";
                }


                // Clicking the type that is already selected does not flag an edit, but the
                // lighting is still sent.
                if ((int)DataCenter.CurrentRGBModeType != Convert.ToInt32(_Button.Uid))
                {
                    ML_LockUI();
                }

                // Enum.Parse reads the Uid's number, so a Uid of "1" selects the member with value
                // 1.
                DataCenter.CurrentRGBModeType = ((Enum_RGBModeType)Enum.Parse(typeof(Enum_RGBModeType), _Button.Uid));

                Set_Device_Light();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the palette pop-up for the current style's colors. It switches the mode to Type2,
        /// fills the pick buttons, selects the first one, loads five recent colors from
        /// ProfileInfo.cfg and shows the pop-up.
        /// </summary>
        private void Button_ColorSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Editing colors switches to Type2 through the same handler as a click. That marks
                // the Type2 button, flags an edit and sends the lighting to the device.
                if (DataCenter.CurrentRGBModeType != Enum_RGBModeType.Type2)
                {
                    Button_ColorSetting_Basic_Type_Click(Button_ColorSetting_Basic_Type2, null);
                }

                // As with the swatches, a pick button shows only if its Uid is below the color
                // count, and it takes that slot's color.
                foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                {
                    bt.Visibility = Visibility.Collapsed;
                    for (int j = 0; j < DataCenter.CurrentList_ColorSetting?.Count; j++)
                    {
                        if (Convert.ToInt32(bt.Uid) == j)
                        {
                            bt.Visibility = Visibility.Visible;
                            bt.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(DataCenter.CurrentList_ColorSetting[j].R, DataCenter.CurrentList_ColorSetting[j].G, DataCenter.CurrentList_ColorSetting[j].B));
                            break;
                        }
                    }
                }

                // The first pick is selected while the pop-up is still hidden. The early return in
                // Button_ColorPick_Click needs the pop-up to be visible, so here the color is
                // loaded even if the same pick was selected last time.
                Button_ColorPick_Click(Button_ColorPick1, null);

                // Recent colors are reread on every opening. Missing keys default to gray
                // 112,112,112 disabled, the state of an empty recent slot.
                DataCenter.List_RecentColors = new List<ColorSetting>();
                List<ColorSetting> _List_ColorSettings_Temp = new List<ColorSetting>() {
                        new ColorSetting() { R = 112, G = 112, B = 112, IsEnable = false },
                        new ColorSetting() { R = 112, G = 112, B = 112, IsEnable = false },
                        new ColorSetting() { R = 112, G = 112, B = 112, IsEnable = false },
                        new ColorSetting() { R = 112, G = 112, B = 112, IsEnable = false },
                        new ColorSetting() { R = 112, G = 112, B = 112, IsEnable = false },
                    };
                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                for (int j = 0; j < _List_ColorSettings_Temp.Count; j++)
                {
                    // Same "R,G,B,True|False" format as the profile colors, read from the
                    // RecentColors section under keys RecnetColor1 to RecnetColor5.
                    string[] _RecnetColor = _Class_INI.IniReadValue("RecentColors", "RecnetColor" + (j + 1).ToString(), _List_ColorSettings_Temp[j].R.ToString() + "," + _List_ColorSettings_Temp[j].G.ToString() + "," + _List_ColorSettings_Temp[j].B.ToString() + "," + ((_List_ColorSettings_Temp[j].IsEnable == true) ? "True" : "False").ToString()).Split(',');
                    ColorSetting _ColorSetting_Temp = new ColorSetting()
                    {
                        R = Convert.ToByte(_RecnetColor[0]),
                        G = Convert.ToByte(_RecnetColor[1]),
                        B = Convert.ToByte(_RecnetColor[2]),
                        IsEnable = (_RecnetColor[3] == "True") ? true : false
                    };
                    DataCenter.List_RecentColors.Add(_ColorSetting_Temp);
                }

                foreach (Button bt in WrapPanel_RecnetColors.Children.OfType<Button>())
                {
                    for (int j = 0; j < DataCenter.List_RecentColors?.Count; j++)
                    {
                        if (Convert.ToInt32(bt.Uid) == j)
                        {
                            bt.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(DataCenter.List_RecentColors[j].R, DataCenter.List_RecentColors[j].G, DataCenter.List_RecentColors[j].B));
                            // A disabled recent color leaves its button disabled, so it cannot be
                            // clicked. The Right key's wrap also checks this.
                            bt.IsEnabled = DataCenter.List_RecentColors[j].IsEnable;
                            break;
                        }
                    }
                }

                // Making the grid visible raises Grid_PopWindow_ColorPallete_IsVisibleChanged,
                // which hides the header, takes focus from the main page and focuses the first
                // pick.
                Grid_PopWindow_ColorPallete.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Selects a light speed from the clicked button's Uid. It marks the button, flags an edit
        /// when the speed changes and sends the lighting to the device.
        /// </summary>
        private void Button_LightSpeed_Basic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button _Button = sender as Button;

                foreach (Button bt in WrapPanel_LightSpeed_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = bt == _Button ? "Checked" : "UnChecked";
                }

                if ((int)DataCenter.CurrentLightspeed != Convert.ToInt32(_Button.Uid))
                {
                    ML_LockUI();
                }

                // The Uid holds the number of an Enum_LightSpeed member, and Enum.Parse maps it
                // back.
                DataCenter.CurrentLightspeed = ((Enum_LightSpeed)Enum.Parse(typeof(Enum_LightSpeed), _Button.Uid));

                Set_Device_Light();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Selects a direction from the clicked button's Uid, with the same mark, edit flag and
        /// send steps as the speed buttons.
        /// </summary>
        private void Button_Direction_Basic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button _Button = sender as Button;

                foreach (Button bt in WrapPanel_Direction_Basic_Content.Children.OfType<Button>())
                {
                    bt.Tag = bt == _Button ? "Checked" : "UnChecked";
                }

                if ((int)DataCenter.CurrentDirection != Convert.ToInt32(_Button.Uid))
                {
                    ML_LockUI();
                }

                // The Uid holds the number of an Enum_Direction member.
                DataCenter.CurrentDirection = ((Enum_Direction)Enum.Parse(typeof(Enum_Direction), _Button.Uid));

                Set_Device_Light();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Saves the edits. The edit flags are cleared first, then the current profile and style
        /// are written to the files, the API is asked to store the lighting in ROM, and focus goes
        /// back to the current style button.
        /// </summary>
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlocking first disables Apply and Cancel, so the Apply button can no longer
                // hold focus. Focus is moved to the style button at the end.
                ML_UnlockUI();

                Profile_Save();
                // The ROM save is requested after the files are written. The device already shows
                // these settings from the last Set_Device_Light.
                SaveDeviceLightinROM();
                foreach (Button_Style _Button in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                    {
                        _Button.Focus();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Drops the edits. It clears the edit flags, rereads the saved profile index and clicks
        /// that profile. The click reloads the files, restores the saved settings and sends them to
        /// the device.
        /// </summary>
        public void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ML_UnlockUI must run first. While bModified_ML is still true,
                // Button_Profile_Click would show the discard prompt instead of reloading.
                ML_UnlockUI();

                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                DataCenter.CurrentProfileIndex = Convert.ToInt32(_Class_INI.IniReadValue("CurrentProfileIndex", "Index", "0"));

                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    if (Convert.ToInt32(bt.Uid) == DataCenter.CurrentProfileIndex)
                    {
                        Button_Profile_Click(bt, null);
                        break;
                    }
                }

                // After the reload, focus goes to the current style button so keyboard navigation
                // starts from a known place.
                foreach (Button_Style _Button in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                    {
                        _Button.Focus();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Acts as a confirm key by calling the focused control's click handler directly. It first
        /// checks the markers and sliders, then the main page groups, then the pop-up controls.
        /// Each match returns, so at most one handler runs per press.
        /// </summary>
        private void Button_A_Click(object sender, RoutedEventArgs e)
        {
            // On the palette marker, brightness marker or a slider, A toggles edit mode, as Enter
            // does in UserControl_PreviewKeyDown.
            if (Button_ColorPallete.IsFocused)
            {
                Button_ColorPallete.Tag = Button_ColorPallete.Tag.ToString() == "Checked" ? "UnChecked" : "Checked";
                return;
            }
            else if (Button_ColorBrightness.IsFocused)
            {
                Button_ColorBrightness.Tag = Button_ColorBrightness.Tag.ToString() == "Checked" ? "UnChecked" : "Checked";
                return;
            }
            else if (Slider_ColorPallete_R.IsFocused || Slider_ColorPallete_G.IsFocused || Slider_ColorPallete_B.IsFocused)
            {
                bSlider_ColorPallete_Enter = !bSlider_ColorPallete_Enter;
                return;
            }
            else
            {
                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        Button_Profile_Click(bt, null);
                        return;
                    }
                }
                // OfType<Button> returns any Button. The loop variable's type casts each one to
                // Button_Style, which holds because SetStyleZone fills WrapPanel_Style only with
                // Button_Style objects.
                foreach (Button_Style bt in WrapPanel_Style.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        Button_Style_Click(bt, null);
                        return;
                    }
                }
                foreach (Button bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        // The color-setting button shares its panel with the mode-type buttons, so
                        // it is told apart by Name. It opens the palette, while the others pick a
                        // mode type.
                        if (bt.Name == "Button_ColorSetting")
                        {
                            Button_ColorSetting_Click(bt, null);
                        }
                        else
                        {
                            Button_ColorSetting_Basic_Type_Click(bt, null);
                        }
                        return;
                    }
                }
                foreach (Button bt in WrapPanel_LightSpeed_Basic_Content.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        Button_LightSpeed_Basic_Click(bt, null);
                        return;
                    }
                }
                foreach (Button bt in WrapPanel_Direction_Basic_Content.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        Button_Direction_Basic_Click(bt, null);
                        return;
                    }
                }
                // Apply and Cancel are told apart by Name; any other button in that panel does
                // nothing.
                foreach (Button bt in WrapPanel_Apply_Cancel.Children.OfType<Button>())
                {
                    if (bt.IsFocused)
                    {
                        switch (bt.Name)
                        {
                            default:
                                {
                                    return;
                                }
                            case "Button_Apply":
                                {
                                    Button_Apply_Click(Button_Apply, null);
                                    return;
                                }
                            case "Button_Cancel":
                                {
                                    Button_Cancel_Click(Button_Cancel, null);
                                    return;
                                }
                        }
                    }
                }
            }
            // When none of the main-page checks matched, focus may be inside a pop-up, so the
            // pop-up controls are checked next.
            foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
            {
                if (bt.IsFocused)
                {
                    Button_ColorPick_Click(bt, null);
                    return;
                }
            }
            // A focused recent color is loaded into the working color.
            foreach (Button bt in WrapPanel_RecnetColors.Children.OfType<Button>())
            {
                if (bt.IsFocused)
                {
                    Button_RecnetColor_Click(bt, null);
                    return;
                }
            }
            foreach (Button bt in WrapPanel_ColorPallete_Done_Cancel.Children.OfType<Button>())
            {
                if (bt.IsFocused)
                {
                    switch (bt.Name)
                    {
                        default:
                            {
                                return;
                            }
                        case "Button_ColorPallete_Done":
                            {
                                Button_ColorPallete_Done_Click(Button_ColorPallete_Done, null);
                                return;
                            }
                        case "Button_ColorPallete_Cancel":
                            {
                                Button_ColorPallete_Cancel_Click(Button_ColorPallete_Cancel, null);
                                return;
                            }
                    }
                }
            }
            // The AI engine mask's Yes button turns the AI lighting control off and removes the
            // mask.
            if (Button_AIEngine_Yes.IsFocused)
            {
                Button_AIEngine_Yes_Click(Button_AIEngine_Yes, null);
                return;
            }
            // In the discard prompt, A confirms whichever of Discard or Cancel has focus.
            foreach (Button bt in WrapPanel_DiscardChange_Discard_Cancel.Children.OfType<Button>())
            {
                if (bt.IsFocused)
                {
                    switch (bt.Name)
                    {
                        default:
                            {
                                return;
                            }
                        case "Button_DiscardChange_Discard":
                            {
                                Button_DiscardChange_Discard_Click(Button_DiscardChange_Discard, null);
                                return;
                            }
                        case "Button_DiscardChange_Cancel":
                            {
                                Button_DiscardChange_Cancel_Click(Button_DiscardChange_Cancel, null);
                                return;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Back. With the palette open it cancels the palette, and with the prompt open it answers
        /// Cancel. Otherwise, with unsaved edits, it shows the prompt marked as a back request;
        /// with no edits it asks the main UI to go back.
        /// </summary>
        private void Button_B_Click(object sender, RoutedEventArgs e)
        {
            if (Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
            {
                Button_ColorPallete_Cancel_Click(Button_ColorPallete_Cancel, null);
            }
            else if (Grid_PopWindow_DiscardChange.Visibility == Visibility.Visible)
            {
                Button_DiscardChange_Cancel_Click(Button_DiscardChange_Cancel, null);
            }
            else
            {
                if (DataCenter.bModified_ML)
                {
                    // The flag tells Button_DiscardChange_Discard_Click to cancel the edits and
                    // then go back, once the user confirms.
                    DataCenter.bModified_ML_BackToPreviousComponent = true;
                    Grid_PopWindow_DiscardChange.Visibility = Visibility.Visible;
                    return;
                }
                // The command is the UTF-8 text BackToPreviousComponent sent to the main UI.
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
            }
        }

        /// <summary>
        /// The X of the palette commits like Done, and the X of the prompt confirms like Discard.
        /// Buttons are told apart by Name, so sender must be a Button or the cast throws.
        /// </summary>
        private void Button_X_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).Name)
            {
                case "Button_X_ColorPallete":
                    {
                        Button_ColorPallete_Done_Click(Button_ColorPallete_Done, null);
                        break;
                    }
                case "Button_X":
                    {
                        Button_DiscardChange_Discard_Click(Button_DiscardChange_Discard, null);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Reloads the saved profile as UserControl_Loaded does, without reapplying the theme or
        /// rebuilding the style buttons, then focuses the current style. If edits are pending,
        /// Button_Profile_Click shows the discard prompt instead of reloading.
        /// </summary>
        public void RefreshUI()
        {
            try
            {
                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                // The saved index is read again from ProfileInfo.cfg, so a save made elsewhere is
                // picked up.
                DataCenter.CurrentProfileIndex = Convert.ToInt32(_Class_INI.IniReadValue("CurrentProfileIndex", "Index", "0"));

                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    if (Convert.ToInt32(bt.Uid) == DataCenter.CurrentProfileIndex)
                    {
                        Button_Profile_Click(bt, null);
                        break;
                    }
                }

                foreach (Button_Style _Button in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                    {
                        _Button.Focus();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Replaces every profile with the built-in defaults and writes all of them to the files.
        /// It then selects profile 0, sends it to the device and asks the API to store it in ROM.
        /// The UI is not refreshed here.
        /// </summary>
        public void ResetToDefault()
        {
            try
            {
                List_Profile_Init_Default();

                // Profile_Save writes only the current style of the current profile, so every
                // style of every profile is written, then the profile's default style again.
                for (int i = 0; i < DataCenter.List_Profile_Item.Count; i++)
                {
                    // Setting CurrentProfileIndex makes Profile_Save write to file i + 1 and
                    // CurrentDevice_Item point to that profile's device.
                    DataCenter.CurrentProfileIndex = i;
                    // The style index read before the loop is written last, because each
                    // Profile_Save in the loop overwrites StyleSelectIndex with that step's j.
                    int _StyleSelectedIndex = DataCenter.CurrentStyleIndex;
                    // j runs over the List_StyleSetting positions and is used as the style index,
                    // so each position's options are written once.
                    for (int j = 0; j < DataCenter.CurrentDevice_Item.List_StyleSetting.Count; j++)
                    {
                        DataCenter.CurrentStyleIndex = j;
                        Profile_Save();
                    }
                    DataCenter.CurrentStyleIndex = _StyleSelectedIndex;
                    Profile_Save();
                }

                // After the loop profile 0 becomes current, and the Profile_Save below writes 0 as
                // the saved index in ProfileInfo.cfg.
                DataCenter.CurrentProfileIndex = 0;

                // The device is sent the default list for profile 0 before the final save and the
                // ROM request.
                Set_Device_Light();
                Profile_Save();
                SaveDeviceLightinROM();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the current profile index to ProfileInfo.cfg and the current style's options to
        /// Profile_(index + 1).cfg, under the device name section, with the same keys
        /// List_Profile_Init reads. Styles with no options write only StyleSelectIndex.
        /// </summary>
        private void Profile_Save()
        {
            try
            {
                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                // The index is written first, so the next load or Cancel opens this profile even
                // if a later write throws.
                _Class_INI.IniWriteValue("CurrentProfileIndex", "Index", DataCenter.CurrentProfileIndex.ToString());

                Class_INI _Class_INI_2 = new Class_INI("Profile_" + (DataCenter.CurrentProfileIndex + 1).ToString() + ".cfg");
                // StyleSelectIndex is written for every style, including Off and InfoMode.
                _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "StyleSelectIndex", DataCenter.CurrentStyleIndex.ToString());

                switch (DataCenter.CurrentStyle)
                {
                    case EnumStyle.Steady:
                        {
                            // Keys are "Button_Style_" plus the style's enum name plus a suffix;
                            // for Steady the mode key is Button_Style_Steady_RGBModeType, with the
                            // enum's number as value.
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());
                            // One key per color slot, numbered from 1. For example slot 0 of
                            // Steady, (0,255,255) enabled, is written as
                            // Button_Style_Steady_Color1 = "0,255,255,True". bool.ToString gives
                            // True or False, which the reader compares with "True".
                            for (int i = 0; i < DataCenter.CurrentList_ColorSetting.Count; i++)
                            {
                                _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (i + 1).ToString(),
                                DataCenter.CurrentList_ColorSetting[i].R.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].G.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].B.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].IsEnable.ToString());
                            }
                        }
                        break;
                    case EnumStyle.Breath:
                        {
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());
                            for (int i = 0; i < DataCenter.CurrentList_ColorSetting.Count; i++)
                            {
                                _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (i + 1).ToString(),
                                DataCenter.CurrentList_ColorSetting[i].R.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].G.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].B.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].IsEnable.ToString());
                            }
                            // The speed is written as its number, the form List_Profile_Init
                            // parses back with Enum.Parse.
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                        }
                        break;
                    case EnumStyle.ColorCycle:
                        {
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());
                            for (int i = 0; i < DataCenter.CurrentList_ColorSetting.Count; i++)
                            {
                                _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (i + 1).ToString(),
                                DataCenter.CurrentList_ColorSetting[i].R.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].G.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].B.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].IsEnable.ToString());
                            }
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                        }
                        break;
                    case EnumStyle.Wave:
                        {
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());
                            for (int i = 0; i < DataCenter.CurrentList_ColorSetting.Count; i++)
                            {
                                _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (i + 1).ToString(),
                                DataCenter.CurrentList_ColorSetting[i].R.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].G.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].B.ToString() + "," +
                                DataCenter.CurrentList_ColorSetting[i].IsEnable.ToString());
                            }
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                            // Wave is the only style that also saves a direction.
                            _Class_INI_2.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Direction", ((int)DataCenter.CurrentDirection).ToString());
                        }
                        break;
                    // Off, Customize and InfoMode keep no options in the file.
                    case EnumStyle.Off:
                        {
                            break;
                        }
                    case EnumStyle.Customize:
                        {
                            break;
                        }
                    case EnumStyle.InfoMode:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #endregion

        #region Color Picker Function
        /// <summary>
        /// The pick button the palette is editing. A second click on it while the pop-up is open is
        /// ignored, so the marker and bar keep their place.
        /// </summary>
        private Button button_ColorPick_Selected { get; set; }
        /// <summary>
        /// Makes the clicked pick the edited slot. Only this pick is marked Checked, which is the
        /// one SyncRGBtoColorPick paints. Its brush color is copied into the working color, the
        /// text and sliders follow, the palette marker moves to the color's hue and the brightness
        /// bar is rebuilt.
        /// </summary>
        private void Button_ColorPick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button _Button = sender as Button;
                if (button_ColorPick_Selected == _Button && Grid_PopWindow_ColorPallete.Visibility == Visibility.Visible)
                {
                    return;
                }

                button_ColorPick_Selected = _Button;
                foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                {
                    bt.Tag = bt == _Button ? "Checked" : "UnChecked";
                }

                // Background must be a SolidColorBrush; any other brush gives null and throws into
                // the catch.
                SolidColorBrush _SolidColorBrush = _Button.Background as SolidColorBrush;
                System.Windows.Media.Color _Color = _SolidColorBrush.Color;
                colorSetting_ColorPalette.R = _Color.R;
                colorSetting_ColorPalette.G = _Color.G;
                colorSetting_ColorPalette.B = _Color.B;
                // SyncRGBtoTextValue updates the text blocks, repaints the Checked pick and moves
                // the sliders to the copied values.
                SyncRGBtoTextValue();

                // Placing the marker does not change the working color. CreateBrightnessGradient
                // then keeps the color by putting the bar marker where it reproduces it.
                ColorPickerLocation_Init();

                CreateBrightnessGradient();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Loads a recent color into the working color the same way a pick click does. The pick
        /// marked Checked is repainted by SyncRGBtoTextValue, so the recent color becomes the
        /// edited slot's color.
        /// </summary>
        private void Button_RecnetColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button _Button = sender as Button;

                // The color comes from the button's brush, which Button_ColorSetting_Click set
                // from the recent list.
                SolidColorBrush _SolidColorBrush = _Button.Background as SolidColorBrush;
                System.Windows.Media.Color _Color = _SolidColorBrush.Color;
                colorSetting_ColorPalette.R = _Color.R;
                colorSetting_ColorPalette.G = _Color.G;
                colorSetting_ColorPalette.B = _Color.B;
                SyncRGBtoTextValue();

                ColorPickerLocation_Init();

                CreateBrightnessGradient();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #region ColorPalette
        /// <summary>
        /// A left press on the palette image starts a mouse drag, focuses the marker in edit mode
        /// and picks the color under the pointer.
        /// </summary>
        private void Image_ColorPalette_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ColorPalette_MouseFocus = true;
                Button_ColorPallete.Focus();
                Button_ColorPallete.Tag = "Checked";

                // The press point in image coordinates becomes the marker center.
                Button_ColorPallete_X = e.GetPosition(Image_ColorPalette).X;
                Button_ColorPallete_Y = e.GetPosition(Image_ColorPalette).Y;

                // The result is not checked. The gradient is rebuilt from whatever working color
                // ParseCirclePoint left.
                ParseCirclePoint(Button_ColorPallete_X, Button_ColorPallete_Y);
                CreateBrightnessGradient();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Image_ColorPalette_PreviewMouseLeftButtonDown Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Picks colors continuously while the mouse drag flag is set; each move samples the bitmap
        /// again and rebuilds the bar.
        /// </summary>
        private void Image_ColorPalette_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (ColorPalette_MouseFocus)
                {
                    Button_ColorPallete_X = e.GetPosition(Image_ColorPalette).X;
                    Button_ColorPallete_Y = e.GetPosition(Image_ColorPalette).Y;

                    ParseCirclePoint(Button_ColorPallete_X, Button_ColorPallete_Y);
                    CreateBrightnessGradient();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Image_ColorPalette_PreviewMouseMove Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ends both the marker's keyboard edit mode and the mouse drag. MouseLeave and LostFocus
        /// call it with null args, which it does not read.
        /// </summary>
        private void Image_ColorPalette_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Button_ColorPallete.Tag.ToString() == "Checked")
            {
                Button_ColorPallete.Tag = "UnChecked";
            }

            if (ColorPalette_MouseFocus)
            {
                ColorPalette_MouseFocus = false;
            }
        }

        /// <summary>
        /// Leaving the image ends the drag, so moving back in without a press does not pick colors.
        /// </summary>
        private void Image_ColorPalette_MouseLeave(object sender, MouseEventArgs e)
        {
            Image_ColorPalette_PreviewMouseUp(Image_ColorPalette, null);
        }

        /// <summary>
        /// Losing focus also ends edit mode, so arrow keys move focus on the next visit.
        /// </summary>
        private void Button_ColorPallete_LostFocus(object sender, RoutedEventArgs e)
        {
            Image_ColorPalette_PreviewMouseUp(Image_ColorPalette, null);
        }

        /// <summary>
        /// Places the palette marker at a point whose color matches the hue of the working color.
        /// The color is scaled so its largest channel is 255. Pure colors use fixed points, and any
        /// other color is found by scanning the palette bitmap; with no match the marker goes to
        /// the image center.
        /// </summary>
        private void ColorPickerLocation_Init()
        {
            try
            {
                ColorSetting _MaxColor = new ColorSetting() { R = 255, G = 255, B = 255 };
                // Example: working color (128,0,128) has maximum 128 and factor 255/128 =
                // 1.9921875, so the scaled color is (255,0,255) and the Magenta point is used.
                double _MaxDivide = Math.Max(colorSetting_ColorPalette.R, Math.Max(colorSetting_ColorPalette.G, colorSetting_ColorPalette.B));
                double _MaxDivide_mul = 255.0f / _MaxDivide;
                // For black the factor is infinite and _MaxColor keeps its white start value, so
                // black is placed on the White point.
                if (_MaxDivide == 0)
                {
                    colorSetting_BrightnesBar.R = 255;
                    colorSetting_BrightnesBar.G = 255;
                    colorSetting_BrightnesBar.B = 255;
                }
                else
                {
                    _MaxColor.R = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.R));
                    _MaxColor.G = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.G));
                    _MaxColor.B = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.B));
                }

                // The seven pure colors, named by the regions below, are compared exactly after
                // scaling. Each uses a fixed point on the palette image, and the margin centers
                // the marker there by subtracting half its size.
                if (_MaxColor.R == 255 && _MaxColor.G == 0 && _MaxColor.B == 0)
                {
                    #region Red
                    Button_ColorPallete_X = 34;
                    Button_ColorPallete_Y = 103.5;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 0 && _MaxColor.G == 255 && _MaxColor.B == 0)
                {
                    #region Green
                    Button_ColorPallete_X = 414;
                    Button_ColorPallete_Y = 113;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 0 && _MaxColor.G == 0 && _MaxColor.B == 255)
                {
                    #region Blue
                    Button_ColorPallete_X = 227;
                    Button_ColorPallete_Y = 427;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 255 && _MaxColor.G == 255 && _MaxColor.B == 255)
                {
                    #region White
                    Button_ColorPallete_X = 221;
                    Button_ColorPallete_Y = 221;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 255 && _MaxColor.G == 255 && _MaxColor.B == 0)
                {
                    #region Yellow
                    Button_ColorPallete_X = 221;
                    Button_ColorPallete_Y = 15;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 0 && _MaxColor.G == 255 && _MaxColor.B == 255)
                {
                    #region Cyan
                    Button_ColorPallete_X = 401;
                    Button_ColorPallete_Y = 347;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else if (_MaxColor.R == 255 && _MaxColor.G == 0 && _MaxColor.B == 255)
                {
                    #region Magenta
                    Button_ColorPallete_X = 47;
                    Button_ColorPallete_Y = 356;
                    Button_ColorPallete.Margin = new Thickness(Button_ColorPallete_X - Button_ColorPallete.Width / 2, Button_ColorPallete_Y - Button_ColorPallete.Height / 2, 0, 0);
                    #endregion
                }
                else
                {
                    //Bitmap兩座標RGB相減取絕對值，再相連，差值小表示該位置合猜測的RGB。
                    Bitmap _BitmapImage = ImageSourceToBitmap(TryFindResource("ML_PNG_img_palette") as BitmapImage);

                    // Scans column by column, top to bottom within each column, and stops at the
                    // first pixel whose channels are each within 6 of the scaled color. For
                    // example (255,128,0) accepts R 249 to 255, G 122 to 134 and B 0 to 6; byte
                    // sums are done in int, so 255 + 6 does not wrap.
                    ColorSetting _TempSum = new ColorSetting() { R = 0, G = 0, B = 0 };
                    for (double x = 0; x < Image_ColorPalette.Width; x++)
                    {
                        for (double y = 0; y < Image_ColorPalette.Height; y++)
                        {
                            if (x <= _BitmapImage.Size.Width)
                            {
                                if (y < _BitmapImage.Size.Height)
                                {
                                    System.Drawing.Color _ReferColor = _BitmapImage.GetPixel((int)x, (int)y);
                                    // Black pixels are never matched, the same rule
                                    // ParseCirclePoint uses to reject a point.
                                    if (_ReferColor.R != 0 || _ReferColor.G != 0 || _ReferColor.B != 0)
                                    {
                                        _TempSum = new ColorSetting() { R = _ReferColor.R, G = _ReferColor.G, B = _ReferColor.B };
                                        if ((_TempSum.R >= _MaxColor.R - 6 && _TempSum.R <= _MaxColor.R + 6) && (_TempSum.G >= _MaxColor.G - 6 && _TempSum.G <= _MaxColor.G + 6) && (_TempSum.B >= _MaxColor.B - 6 && _TempSum.B <= _MaxColor.B + 6))
                                        {
                                            // The margin is the point minus half the marker size,
                                            // clamped so the marker stays inside the image. The
                                            // stored X and Y keep the unclamped point for later
                                            // keyboard steps.
                                            double tempx = 0;
                                            if (x - Button_ColorPallete.Width / 2 < 0)
                                            {
                                                tempx = 0;
                                            }
                                            else if (x + Button_ColorPallete.Width / 2 >= Image_ColorPalette.Width)
                                            {
                                                tempx = Image_ColorPalette.Width - Button_ColorPallete.Width;
                                            }
                                            else
                                            {
                                                tempx = x - Button_ColorPallete.Width / 2;
                                            }
                                            double tempy = 0;
                                            if (y - Button_ColorPallete.Height / 2 < 0)
                                            {
                                                tempy = 0;
                                            }
                                            else if (y + Button_ColorPallete.Height / 2 > Image_ColorPalette.Height)
                                            {
                                                tempy = Image_ColorPalette.Height - Button_ColorPallete.Height;
                                            }
                                            else
                                            {
                                                tempy = y - Button_ColorPallete.Height / 2;
                                            }

                                            Button_ColorPallete_X = x;
                                            Button_ColorPallete_Y = y;
                                            Button_ColorPallete.Margin = new Thickness(tempx, tempy, 0, 0);

                                            // The bitmap is disposed before the early return,
                                            // since the method stops at the first match.
                                            _BitmapImage.Dispose();

                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // With no match the marker goes to the center of the image, both for the
                    // stored point and the margin.
                    Button_ColorPallete_X = Image_ColorPalette.Width / 2;
                    Button_ColorPallete_Y = Image_ColorPalette.Height / 2;
                    Button_ColorPallete.Margin = new Thickness(Image_ColorPalette.Width / 2 - Button_ColorPallete.Width / 2, Image_ColorPalette.Height / 2 - Button_ColorPallete.Height / 2, 0, 0);
                    _BitmapImage.Dispose();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        #endregion

        #region BrightnessBar
        /// <summary>
        /// A left press on the bar starts a mouse drag, focuses the brightness marker in edit mode
        /// and applies the brightness at the pointer's height.
        /// </summary>
        private void Border_BrightnessBar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BrightnessBar_MouseFocus = true;
                Button_ColorBrightness.Focus();
                Button_ColorBrightness.Tag = "Checked";

                // Only Y matters; the bar has one axis, and its marker's margin sets only the top
                // offset.
                BrightnessBar_Y = e.GetPosition(Border_BrightnessBar).Y;

                ParseBrightnessBar(BrightnessBar_Y);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Border_BrightnessBar_PreviewMouseLeftButtonDown Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Updates brightness on every move while the drag flag is set.
        /// </summary>
        private void Border_BrightnessBar_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (BrightnessBar_MouseFocus)
                {
                    BrightnessBar_Y = e.GetPosition(Border_BrightnessBar).Y;

                    ParseBrightnessBar(BrightnessBar_Y);
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Border_BrightnessBar_PreviewMouseMove Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ends both the brightness marker's keyboard edit mode and the mouse drag. The leave and
        /// lost-focus handlers call it with null args.
        /// </summary>
        private void Border_BrightnessBar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Button_ColorBrightness.Tag.ToString() == "Checked")
            {
                Button_ColorBrightness.Tag = "UnChecked";
            }

            if (BrightnessBar_MouseFocus)
            {
                BrightnessBar_MouseFocus = false;
            }
        }

        private void Border_BrightnessBar_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the bar ends the drag.
            Border_BrightnessBar_PreviewMouseUp(Border_BrightnessBar_ReactiveArea, null);
        }

        private void Button_ColorBrightness_LostFocus(object sender, RoutedEventArgs e)
        {
            Border_BrightnessBar_PreviewMouseUp(Border_BrightnessBar_ReactiveArea, null);
        }

        /// <summary>
        /// Rebuilds the brightness bar for the working color. The top stop is the color scaled to
        /// full brightness and the bottom is black. The marker is placed where the bar gives back
        /// the working color, and ParseBrightnessBar recomputes it, so it stays the same up to
        /// rounding.
        /// </summary>
        private void CreateBrightnessGradient()
        {
            try
            {
                // Example: (128,64,32) has maximum 128 and factor 1.9921875. The top stop becomes
                // (255,128,64), since 127.5 rounds to even 128 and 63.75 to 64.
                double _MaxDivide = Math.Max(colorSetting_ColorPalette.R, Math.Max(colorSetting_ColorPalette.G, colorSetting_ColorPalette.B));
                double _MaxDivide_mul = 255.0f / _MaxDivide;
                // For black the factor is infinite, so the top stop is white and the marker goes
                // to the bottom (1 - 1/infinity = 1), which keeps the color at (0,0,0).
                if (_MaxDivide == 0)
                {
                    colorSetting_BrightnesBar.R = 255;
                    colorSetting_BrightnesBar.G = 255;
                    colorSetting_BrightnesBar.B = 255;
                }
                else
                {
                    colorSetting_BrightnesBar.R = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.R));
                    colorSetting_BrightnesBar.G = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.G));
                    colorSetting_BrightnesBar.B = (byte)Convert.ToInt32((_MaxDivide_mul * colorSetting_ColorPalette.B));
                }

                LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
                linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, colorSetting_BrightnesBar.R, colorSetting_BrightnesBar.G, colorSetting_BrightnesBar.B), 0));
                linearGradientBrush.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, 0, 0, 0), 1));
                Border_BrightnessBar.Background = linearGradientBrush;
                // The marker sits at (1 - max/255) of the bar height. For the example it is about
                // 0.498 of the height, and ParseBrightnessBar then gives (128,64,32) again.
                double underY = (1 - (1 / _MaxDivide_mul)) * Border_BrightnessBar.Height;
                BrightnessBar_Y = underY;
                ParseBrightnessBar(BrightnessBar_Y);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turns a bar position into the working color. The factor 1 - Y / Height scales the
        /// full-brightness color, so Y 0 returns it unchanged and Y equal to the height gives
        /// black. For example at a quarter of the height, (255,128,64) becomes (191,96,48).
        /// </summary>
        private void ParseBrightnessBar(double Y)
        {
            try
            {
                double output = 1 - Y / Border_BrightnessBar.Height;

                double tempy = 0;
                // The marker's top margin is Y minus half its height, clamped so the marker stays
                // within the bar at both ends.
                if (Y - Button_ColorBrightness.Height / 2 < 0)
                {
                    tempy = 0;
                }
                else if (Y + Button_ColorBrightness.Height / 2 >= Border_BrightnessBar.Height)
                {
                    tempy = Border_BrightnessBar.Height - Button_ColorBrightness.Height;
                }
                else
                {
                    tempy = Y - Button_ColorBrightness.Height / 2;
                }
                Button_ColorBrightness.Margin = new Thickness(0, tempy, 0, 0);

                // Each channel is rounded with Convert.ToInt32 and then cast to byte.
                colorSetting_ColorPalette.R = (byte)Convert.ToInt32(output * colorSetting_BrightnesBar.R);
                colorSetting_ColorPalette.G = (byte)Convert.ToInt32(output * colorSetting_BrightnesBar.G);
                colorSetting_ColorPalette.B = (byte)Convert.ToInt32(output * colorSetting_BrightnesBar.B);

                // The new color repaints the Checked pick and moves the sliders.
                SyncRGBtoColorPick();
                SyncRGBtoSlider();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #endregion

        #region Slider_StyleSetting ValueChanged
        /// <summary>
        /// One handler for the three RGB sliders, told apart by Name. It writes the channel into
        /// the working color and resyncs the text, the Checked pick and the sliders. Convert.ToByte
        /// rounds the slider's double and throws outside 0 to 255, which the catch logs.
        /// </summary>
        private void Slider_StyleSetting_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                Slider_StyleSetting _Slider_StyleSetting = sender as Slider_StyleSetting;
                switch (_Slider_StyleSetting.Name)
                {
                    case "Slider_ColorPallete_R":
                        {
                            colorSetting_ColorPalette.R = Convert.ToByte(_Slider_StyleSetting.Value);
                        }
                        break;
                    case "Slider_ColorPallete_G":
                        {
                            colorSetting_ColorPalette.G = Convert.ToByte(_Slider_StyleSetting.Value);
                        }
                        break;
                    case "Slider_ColorPallete_B":
                        {
                            colorSetting_ColorPalette.B = Convert.ToByte(_Slider_StyleSetting.Value);
                        }
                        break;
                }

                // Only the text, pick and sliders follow a slider change; the palette marker and
                // brightness bar keep their place.
                SyncRGBtoTextValue();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Slider_StyleSetting_ValueChanged Error : " + ex.ToString());
            }
        }
        #endregion

        #region Parse
        /// <summary>
        /// Samples the palette bitmap at (X, Y). A black pixel, or a point at or past the right or
        /// bottom edge, returns false and leaves the color and marker unchanged. Otherwise the
        /// pixel becomes the working color, text and sliders follow, the marker moves there with
        /// clamping, and true is returned.
        /// </summary>
        private bool ParseCirclePoint(double X, double Y)
        {
            try
            {
                // A new Bitmap is built from the ML_PNG_img_palette resource on each call.
                Bitmap _BitmapImage = ImageSourceToBitmap(TryFindResource("ML_PNG_img_palette") as BitmapImage);
                if (X < _BitmapImage.Size.Width)
                {
                    if (Y < _BitmapImage.Size.Height)
                    {
                        // Coordinates are cut to whole pixels, so X 10.9 reads column 10. A
                        // negative coordinate makes GetPixel throw, which the catch logs and
                        // returns as false.
                        System.Drawing.Color _Color = _BitmapImage.GetPixel((int)X, (int)Y);
                        if (_Color.R == 0 && _Color.G == 0 && _Color.B == 0)
                        {
                            _BitmapImage.Dispose();
                            return false;
                        }
                        // The working color is replaced by a new object; the brightness values are
                        // recomputed by CreateBrightnessGradient afterward.
                        colorSetting_ColorPalette = new ColorSetting() { R = _Color.R, G = _Color.G, B = _Color.B };
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                _BitmapImage.Dispose();

                // The text, Checked pick and sliders follow the sampled color before the marker
                // moves.
                SyncRGBtoTextValue();

                double tempx = 0;
                // Same clamping as the scan in ColorPickerLocation_Init. For example, if the
                // marker were 20 wide, X 5 gives margin 0 and X 100 gives 90.
                if (X - Button_ColorPallete.Width / 2 < 0)
                {
                    tempx = 0;
                }
                else if (X + Button_ColorPallete.Width / 2 >= Image_ColorPalette.Width)
                {
                    tempx = Image_ColorPalette.Width - Button_ColorPallete.Width;
                }
                else
                {
                    tempx = X - Button_ColorPallete.Width / 2;
                }
                double tempy = 0;
                if (Y - Button_ColorPallete.Height / 2 < 0)
                {
                    tempy = 0;
                }
                else if (Y + Button_ColorPallete.Height / 2 > Image_ColorPalette.Height)
                {
                    tempy = Image_ColorPalette.Height - Button_ColorPallete.Height;
                }
                else
                {
                    tempy = Y - Button_ColorPallete.Height / 2;
                }
                // Only the margin is set here. Callers keep Button_ColorPallete_X and Y
                // themselves.
                Button_ColorPallete.Margin = new Thickness(tempx, tempy, 0, 0);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
                return false;
            }
            return true;
        }

        private bool ParseRGB(double X, double Y)
        {
            try
            {
                Bitmap _BitmapImage = ImageSourceToBitmap(TryFindResource("ML_PNG_img_palette") as BitmapImage);
                if (X <= _BitmapImage.Size.Width)
                {
                    if (Y < _BitmapImage.Size.Height)
                    {
                        System.Drawing.Color _Color = _BitmapImage.GetPixel((int)X, (int)Y);
                        if (_Color.R == 0 && _Color.G == 0 && _Color.B == 0)
                        {
                            _BitmapImage.Dispose();
                            return false;
                        }
                        colorSetting_ColorPalette = new ColorSetting() { R = _Color.R, G = _Color.G, B = _Color.B };
                    }
                }
                _BitmapImage.Dispose();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Copies a WPF bitmap into a new System.Drawing Bitmap of the same pixel size in 32bpp
        /// premultiplied ARGB, so GetPixel can read it. The caller owns the result and disposes it.
        /// If the source is null or not a BitmapSource, the error is logged and null is returned.
        /// </summary>
        public static Bitmap ImageSourceToBitmap(ImageSource imageSource)
        {
            Bitmap _Bitmap = null;

            try
            {
                BitmapSource _WriteableBitmap = (BitmapSource)imageSource;
                // The target's pixel format is fixed; CopyPixels writes the source bytes as they
                // are into this buffer.
                _Bitmap = new Bitmap(_WriteableBitmap.PixelWidth, _WriteableBitmap.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                // LockBits exposes the whole bitmap as a writable buffer of Height × Stride bytes.
                System.Drawing.Imaging.BitmapData _BitmapData = _Bitmap.LockBits(new Rectangle(System.Drawing.Point.Empty, _Bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                // Int32Rect.Empty copies the whole source, row by row, using the target's stride.
                _WriteableBitmap.CopyPixels(Int32Rect.Empty, _BitmapData.Scan0, _BitmapData.Height * _BitmapData.Stride, _BitmapData.Stride);
                // Unlocking commits the copied bytes to the Bitmap before GetPixel reads it.
                _Bitmap.UnlockBits(_BitmapData);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("ImageSourceToBitmap Error : " + ex.ToString());
                return _Bitmap;
            }

            return _Bitmap;
        }
        #endregion

        #region SyncRGBtoColorPick

        /// <summary>
        /// Fans the working color out to the three text blocks, then to the Checked pick and the
        /// sliders; every color change in the palette ends here or in its two callees.
        /// </summary>
        private void SyncRGBtoTextValue()
        {
            try
            {
                TextBlock_ColorPallete_R.Text = colorSetting_ColorPalette.R.ToString();
                TextBlock_ColorPallete_G.Text = colorSetting_ColorPalette.G.ToString();
                TextBlock_ColorPallete_B.Text = colorSetting_ColorPalette.B.ToString();

                SyncRGBtoColorPick();
                SyncRGBtoSlider();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("SyncRGBtoTextValue Error : " + ex.ToString());
            }
        }
        /// <summary>
        /// Only the pick whose Tag is "Checked" is painted, which is the slot
        /// Button_ColorPick_Click marked. Every pick needs a Tag, or ToString throws into the
        /// catch.
        /// </summary>
        private void SyncRGBtoColorPick()
        {
            try
            {
                foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                {
                    if (bt.Tag.ToString() == "Checked")
                    {
                        bt.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(colorSetting_ColorPalette.R, colorSetting_ColorPalette.G, colorSetting_ColorPalette.B));
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("SyncRGBtoColorPick Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the slider values from the working color; Slider_StyleSetting_ValueChanged handles
        /// value changes of these sliders.
        /// </summary>
        private void SyncRGBtoSlider()
        {
            try
            {
                Slider_ColorPallete_R.Value = colorSetting_ColorPalette.R;
                Slider_ColorPallete_G.Value = colorSetting_ColorPalette.G;
                Slider_ColorPallete_B.Value = colorSetting_ColorPalette.B;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("SyncRGBtoSlider Error : " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Commits the palette edits. It flags an edit, copies each visible pick's color into the
        /// current style's color list, repaints the main swatches, moves the edited color to the
        /// front of the recent list and saves it, sends the lighting to the device and closes the
        /// pop-up.
        /// </summary>
        private void Button_ColorPallete_Done_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ML_LockUI();

                // Picks are matched to color slots by Uid, which holds the slot index j.
                foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                {
                    for (int j = 0; j < DataCenter.CurrentList_ColorSetting?.Count; j++)
                    {
                        if (Convert.ToInt32(bt.Uid) == j)
                        {
                            SolidColorBrush _SolidColorBrush = bt.Background as SolidColorBrush;
                            System.Windows.Media.Color _Color = _SolidColorBrush.Color;
                            DataCenter.CurrentList_ColorSetting[j].R = _Color.R;
                            DataCenter.CurrentList_ColorSetting[j].G = _Color.G;
                            DataCenter.CurrentList_ColorSetting[j].B = _Color.B;
                            break;
                        }
                    }
                }
                // The swatches are reached through the instance held in DataCenter rather than
                // through this object.
                foreach (Border bt in DataCenter._Mystic_Light.WrapPanel_ColorSetting_Basic_Content.Children.OfType<Border>())
                {
                    for (int j = 0; j < DataCenter.CurrentList_ColorSetting?.Count; j++)
                    {
                        if (Convert.ToInt32(bt.Uid) == j)
                        {
                            bt.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(DataCenter.CurrentList_ColorSetting[j].R, DataCenter.CurrentList_ColorSetting[j].G, DataCenter.CurrentList_ColorSetting[j].B));
                            break;
                        }
                    }
                }

                #region Update DataCenter.List_RecentColors
                // Only the Checked pick, the slot being edited, enters the recent list.
                foreach (Button bt in WrapPanel_Button_ColorPick.Children.OfType<Button>())
                {
                    if(bt.Tag.ToString() == "Checked")
                    {
                        SolidColorBrush _SolidColorBrush = bt.Background as SolidColorBrush;
                        System.Windows.Media.Color _Color = _SolidColorBrush.Color;

                        // Keeps five colors, most recent first. If the color is already at i,
                        // entries 0 to i-1 shift right and it moves to slot 0, so [A,B,C,D,E] with
                        // C gives [C,A,B,D,E]. If it is new, all shift right, the last drops off,
                        // and a new F gives [F,A,B,C,D].
                        for (int i = 0; i < DataCenter.List_RecentColors.Count; i++)
                        {
                            if(_Color.R == DataCenter.List_RecentColors[i].R && _Color.G == DataCenter.List_RecentColors[i].G && _Color.B == DataCenter.List_RecentColors[i].B) //舊有的，橫移一個位置
                            {
                                for (int j = i; j > 0; j--)
                                {
                                    DataCenter.List_RecentColors[j] = DataCenter.List_RecentColors[j - 1];
                                }
                                // The new entry does not set IsEnable here; the check below
                                // enables it, so its button can be clicked when the pop-up opens
                                // next.
                                DataCenter.List_RecentColors[0] = new ColorSetting()
                                {
                                    R = _Color.R,
                                    G = _Color.G,
                                    B = _Color.B
                                }; //1號位置填入顏色

                                break;
                            }
                            else if(i == DataCenter.List_RecentColors.Count-1) //5有都沒有，新的，橫移一個位置
                            {
                                for (int j = i; j > 0; j--)
                                {
                                    DataCenter.List_RecentColors[j] = DataCenter.List_RecentColors[j - 1];
                                }
                                DataCenter.List_RecentColors[0] = new ColorSetting()
                                {
                                    R = _Color.R,
                                    G = _Color.G,
                                    B = _Color.B
                                }; //1號位置填入顏色

                                break;
                            }
                        }

                        if(DataCenter.List_RecentColors[0].IsEnable == false)
                        {
                            DataCenter.List_RecentColors[0].IsEnable = true;
                        }
                    }
                }

                // The list is saved to the RecentColors section in the same "R,G,B,True|False"
                // form that Button_ColorSetting_Click reads back.
                Class_INI _Class_INI = new Class_INI("ProfileInfo.cfg");
                for (int j = 0; j < DataCenter.List_RecentColors.Count; j++)
                {
                    _Class_INI.IniWriteValue("RecentColors", "RecnetColor" + (j + 1).ToString(),
                        DataCenter.List_RecentColors[j].R.ToString() + "," +
                        DataCenter.List_RecentColors[j].G.ToString() + "," +
                        DataCenter.List_RecentColors[j].B.ToString() + "," +
                        DataCenter.List_RecentColors[j].IsEnable.ToString());
                }

                #endregion

                // The device is sent the profile list after the color list was updated.
                Set_Device_Light();

                Button_ColorSetting.Focus();

                // Hiding the grid raises Grid_PopWindow_ColorPallete_IsVisibleChanged, which shows
                // the header again and restores focus on the main page.
                Grid_PopWindow_ColorPallete.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print("Button_ColorPallete_Done_Click Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the pop-up without copying anything. The picks may have been repainted while
        /// editing, but the style's color list is untouched, and the picks are refilled from it the
        /// next time the pop-up opens.
        /// </summary>
        private void Button_ColorPallete_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Grid_PopWindow_ColorPallete.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region PopWindow
        /// <summary>
        /// Runs on both show and hide. Showing asks the main UI to hide its header, makes the main
        /// page and the toggle unfocusable, relabels B as Cancel and queues focus to the first
        /// pick. Hiding reverses these and focuses the color-setting button.
        /// </summary>
        private void Grid_PopWindow_ColorPallete_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((sender as Grid).Visibility == System.Windows.Visibility.Visible)
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideHeader"));

                    Set_Grid_Main_FocusableToFalse();

                    ToggleButton_LightingBrightness.Focusable = false;

                    Button_B.SetResourceReference(ContentControl.ContentProperty, "ML_String_Cancel");

                    // Focus is queued on the dispatcher so it is set after the visibility change
                    // has been processed.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Button_ColorPick1.Focus();
                    }));
                }
                else
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));

                    // Set_Grid_Main_FocusableToTrue also makes the toggle focusable again.
                    Set_Grid_Main_FocusableToTrue();

                    Button_B.SetResourceReference(ContentControl.ContentProperty, "ML_String_Back");

                    DataCenter._Mystic_Light.Button_ColorSetting.Focus();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #endregion

        #region Lighting Brightness Mode
        /// <summary>
        /// On: hides the mask and restores focus. Off: shows the mask and blocks focus. While Apply
        /// or Cancel is enabled, the edit flag and the main UI lock follow the toggle, so pending
        /// edits hold the main UI only while lighting is on. The registry write waits for the
        /// debounce timer.
        /// </summary>
        private void ToggleButton_LightingBrightness_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ToggleButton_LightingBrightness.IsChecked == true)
                {
                    Grid_PopWindow_LightingBrightnessMask.Visibility = Visibility.Collapsed;
                    Set_Grid_Main_FocusableToTrue();

                    // The lock is raised again only if edits were pending, which Apply and Cancel
                    // being enabled shows.
                    if (Button_Apply.IsEnabled || Button_Cancel.IsEnabled)
                    {
                        DataCenter.bModified_ML = true;
                        SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_LockUI);
                    }
                }
                else
                {
                    Grid_PopWindow_LightingBrightnessMask.Visibility = Visibility.Visible;
                    Set_Grid_Main_FocusableToFalse();

                    if (Button_Apply.IsEnabled || Button_Cancel.IsEnabled)
                    {
                        // Turning lighting off clears the edit flag and unlocks the main UI, but
                        // Apply and Cancel stay enabled.
                        DataCenter.bModified_ML = false;
                        SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_ML);
                    }
                }

                // Apply debounce logic
                _debounceTimer.Stop();
                // Stop then Start restarts the 500 ms wait. For example, clicks at 0, 200 and 400
                // ms lead to one write at about 900 ms, with the state after the last click.
                _debounceTimer.Start();
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// 檢查硬體亮燈關燈功能狀態
        /// </summary>
        public void Check_LightingBrightness_Status()
        {
            // Reads LightingBrightness from the key at DataCenter.Path_Reg_OsdEditor, passing
            // Enum_LightingBrightness.On as the default, and sets the toggle and masks to match.
            // Only a value equal to 1 counts as on.
            try
            {
                if (((int)SharedData.API.GetRegValue(DataCenter.Path_Reg_OsdEditor, "LightingBrightness", Enum_LightingBrightness.On)) == 1)
                {
                    // Setting IsChecked from code does not raise Click, so the debounce timer is
                    // not started and nothing is written back.
                    ToggleButton_LightingBrightness.IsChecked = true;
                    Set_Grid_Main_FocusableToTrue();
                    Grid_PopWindow_LightingBrightnessMask.Visibility = Visibility.Collapsed;
                    if (Button_Apply.IsEnabled || Button_Cancel.IsEnabled)
                    {
                        DataCenter.bModified_ML = true;
                        SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_LockUI);
                    }

                    // Even with lighting on, the AI engine check can still mask the whole page and
                    // block focus.
                    if (Check_AIEngine_Status())
                    {
                        Set_Grid_Main_FocusableToFalse();
                        ToggleButton_LightingBrightness.Focusable = false;

                        Grid_PopWindow_AIEngineMask.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Set_Grid_Main_FocusableToTrue();

                        Grid_PopWindow_AIEngineMask.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // With lighting off, the main page is masked and unfocusable, and pending
                    // edits stop locking the main UI.
                    ToggleButton_LightingBrightness.IsChecked = false;
                    Set_Grid_Main_FocusableToFalse();
                    Grid_PopWindow_LightingBrightnessMask.Visibility = Visibility.Visible;
                    if (Button_Apply.IsEnabled || Button_Cancel.IsEnabled)
                    {
                        DataCenter.bModified_ML = false;
                        SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_ML);
                    }

                    // The lighting mask already covers the page, so the AI mask is hidden.
                    Grid_PopWindow_AIEngineMask.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// A DispatcherTimer created here ticks on the UI thread, so its handler can read the
        /// toggle directly.
        /// </summary>
        private void InitDebounceTimer()
        {
            _debounceTimer = new System.Windows.Threading.DispatcherTimer();
            _debounceTimer.Interval = TimeSpan.FromMilliseconds(500);
            _debounceTimer.Tick += DebounceTimer_Tick;
        }

        /// <summary>
        /// Stops first so each burst of clicks fires once, then writes the toggle's state at tick
        /// time, not at click time.
        /// </summary>
        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            _debounceTimer.Stop();
            try
            {
                Enum_LightingBrightness enum_LightingBrightness = ToggleButton_LightingBrightness.IsChecked == true ? Enum_LightingBrightness.On : Enum_LightingBrightness.Off;
                Set_LightingBrightness_Status(enum_LightingBrightness);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(String.Format("DebounceTimer_Tick Error : {0}", ex));
            }
        }

        /// <summary>
        /// Sends the enum's number as a DWORD through SetRegKey, so the write goes through the API.
        /// </summary>
        private void Set_LightingBrightness_Status(Enum_LightingBrightness enum_LightingBrightness)
        {
            try
            {
                SetRegKey(DataCenter.Path_Reg_OsdEditor, "LightingBrightness", (int)enum_LightingBrightness, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// True only when Mode under Path_Reg_UserScenario equals AIGAME_Gametime and Lighting
        /// under Path_Reg_AIEngine is 1. Missing values default to -1, which matches neither, and a
        /// read error yields false.
        /// </summary>
        private bool Check_AIEngine_Status()
        {
            bool Result = false;

            try
            {
                bool isMode_Now_Is_Game = ((int)SharedData.API.GetRegValue(DataCenter.Path_Reg_UserScenario, "Mode", -1) == (int)Enum_AIEngineStatus.AIGAME_Gametime) ? true : false;
                bool isAIEngine_Enabled = ((int)SharedData.API.GetRegValue(DataCenter.Path_Reg_AIEngine, "Lighting", -1) == 1) ? true : false;
                Result = isMode_Now_Is_Game && isAIEngine_Enabled;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }

            return Result;
        }

        /// <summary>
        /// Turns AI lighting control off by writing Lighting = 0 through the API, restores focus on
        /// the main page, resends the lighting only when InfoMode is current, focuses the current
        /// style and hides the mask.
        /// </summary>
        private void Button_AIEngine_Yes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The registry value is sent before the UI changes; the mask is hidden last.
                SetRegKey(DataCenter.Path_Reg_AIEngine, "Lighting", 0, RegistryValueKind.DWord);
                Set_Grid_Main_FocusableToTrue();
                foreach (Button_Style _Button in WrapPanel_Style.Children.OfType<Button_Style>())
                {
                    if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                    {
                        if (DataCenter.CurrentStyle == EnumStyle.InfoMode)
                        {
                            Set_Device_Light();
                        }
                        _Button.Focus();
                        break;
                    }
                }
                Grid_PopWindow_AIEngineMask.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #endregion

        #region Grid_PopWindow_DiscardChange
        /// <summary>
        /// Runs on both show and hide, with the same header, focus and B-label handling as the
        /// palette pop-up. Discard gets focus on show; on hide focus is left to the prompt's button
        /// handlers.
        /// </summary>
        private void Grid_PopWindow_DiscardChange_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((sender as Grid).Visibility == System.Windows.Visibility.Visible)
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideHeader"));

                    Set_Grid_Main_FocusableToFalse();

                    ToggleButton_LightingBrightness.Focusable = false;

                    Button_B.SetResourceReference(ContentControl.ContentProperty, "ML_String_Cancel");

                    // Focus is queued so it lands after the visibility change has been processed.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Button_DiscardChange_Discard.Focus();
                    }));
                }
                else
                {
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowHeader"));

                    Set_Grid_Main_FocusableToTrue();

                    Button_B.SetResourceReference(ContentControl.ContentProperty, "ML_String_Back");
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Hides the prompt, then carries out the pending action named by the first flag set in
        /// DataCenter, clearing that flag. For close, exit, other feature and back it sends the
        /// matching unlock command to the main UI and drops the edits through Button_Cancel_Click.
        /// </summary>
        private void Button_DiscardChange_Discard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Grid_PopWindow_DiscardChange.Visibility = Visibility.Collapsed;

                if (DataCenter.bModified_ML_Close)
                {
                    DataCenter.bModified_ML_Close = false;
                    SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_Close);
                    DataCenter._Mystic_Light.Button_Cancel_Click(DataCenter._Mystic_Light.Button_Cancel, null);
                }
                else if (DataCenter.bModified_ML_Exit)
                {
                    DataCenter.bModified_ML_Exit = false;
                    SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_Exit);
                    DataCenter._Mystic_Light.Button_Cancel_Click(DataCenter._Mystic_Light.Button_Cancel, null);
                }
                else if (DataCenter.bModified_ML_OtherFeature)
                {
                    DataCenter.bModified_ML_OtherFeature = false;
                    SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI);
                    DataCenter._Mystic_Light.Button_Cancel_Click(DataCenter._Mystic_Light.Button_Cancel, null);
                }
                else if (DataCenter.bModified_ML_BackToPreviousComponent)
                {
                    DataCenter.bModified_ML_BackToPreviousComponent = false;
                    SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_ML);
                    DataCenter._Mystic_Light.Button_Cancel_Click(DataCenter._Mystic_Light.Button_Cancel, null);
                    // Back is sent after the edits were dropped, so the page is left in its saved
                    // state.
                    SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BackToPreviousComponent"));
                }
                else if (DataCenter.bModified_ML_Profile)
                {
                    // For a profile switch, bModified_ML is cleared around the call so
                    // Button_Profile_Click switches instead of reopening the prompt, then set
                    // again. The switch reloads the files, so the edits are lost, and the new
                    // profile counts as modified until Apply or Cancel.
                    DataCenter.bModified_ML_Profile = false;
                    DataCenter.bModified_ML = false;
                    DataCenter._Mystic_Light.Button_Profile_Click(DataCenter._Mystic_Light.Button_Profile_Chosen, null);
                    DataCenter.bModified_ML = true;

                    Button_Profile_Chosen.Focus();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Hides the prompt and keeps the edits. It clears the flag that raised the prompt and puts
        /// focus back where the user was.
        /// </summary>
        private void Button_DiscardChange_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Grid_PopWindow_DiscardChange.Visibility = Visibility.Collapsed;
                // Cancel keeps the edits and returns focus to the current style.
                if (DataCenter.bModified_ML_Close)
                {
                    // The close, exit, other-feature and back cases all focus the current style
                    // button; they differ only in the flag they clear.
                    DataCenter.bModified_ML_Close = false;
                    foreach (Button_Style _Button in DataCenter._Mystic_Light.WrapPanel_Style.Children.OfType<Button_Style>())
                    {
                        if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                        {
                            _Button.Focus();
                            break;
                        }
                    }
                }
                else if (DataCenter.bModified_ML_Exit)
                {
                    DataCenter.bModified_ML_Exit = false;
                    foreach (Button_Style _Button in DataCenter._Mystic_Light.WrapPanel_Style.Children.OfType<Button_Style>())
                    {
                        if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                        {
                            _Button.Focus();
                            break;
                        }
                    }
                }
                else if (DataCenter.bModified_ML_OtherFeature)
                {
                    DataCenter.bModified_ML_OtherFeature = false;
                    foreach (Button_Style _Button in DataCenter._Mystic_Light.WrapPanel_Style.Children.OfType<Button_Style>())
                    {
                        if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                        {
                            _Button.Focus();
                            break;
                        }
                    }
                }
                else if (DataCenter.bModified_ML_BackToPreviousComponent)
                {
                    DataCenter.bModified_ML_BackToPreviousComponent = false;

                    foreach (Button_Style _Button in DataCenter._Mystic_Light.WrapPanel_Style.Children.OfType<Button_Style>())
                    {
                        if (_Button.EnumStyle_Button == DataCenter.CurrentStyle)
                        {
                            _Button.Focus();
                            break;
                        }
                    }
                }
                else if (DataCenter.bModified_ML_Profile)
                {
                    // For a profile switch the chosen profile button gets focus, but the profile
                    // is not changed.
                    DataCenter.bModified_ML_Profile = false;
                    Button_Profile_Chosen.Focus();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        #endregion

        #region 與api溝通
        /// <summary>
        /// Set_Device_Light
        /// 傳送設定Device Light Profile的指令到API
        /// </summary>
        public void Set_Device_Light()
        {
            // Sends SetDeviceLight|<profile index>|<JSON of all profiles> as UTF-8 under
            // DataCenter.ComponentName. The whole list goes every time, and the index says which
            // profile to show; index 1 gives text starting SetDeviceLight|1|.
            try
            {
                string CMD_Str = string.Format("SetDeviceLight|{0}|{1}", DataCenter.CurrentProfileIndex, Class_JSON<List<Profile_Item>>.Serialize(DataCenter.List_Profile_Item));
                SharedData.API.SendDataToAPI(DataCenter.ComponentName, Encoding.UTF8.GetBytes(CMD_Str));
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// SaveDeviceLightinROM
        /// 傳送將Device Light寫入ROM的指令到API
        /// </summary>
        public void SaveDeviceLightinROM()
        {
            // Sends the bare text SaveDeviceLightinROM with no arguments. Apply calls it after
            // Profile_Save, and ResetToDefault after sending the defaults.
            try
            {
                SharedData.API.SendDataToAPI(DataCenter.ComponentName, Encoding.UTF8.GetBytes("SaveDeviceLightinROM"));
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// SetRegKey
        /// 傳送設定註冊表的指令到API
        /// </summary>
        /// <param name="KeyPath"></param>
        /// <param name="KeyName"></param>
        /// <param name="KeyValue"></param>
        /// <param name="Kind"></param>
        public void SetRegKey(string KeyPath, string KeyName, object KeyValue, RegistryValueKind Kind)
        {
            // Fields are joined with | and the value kind is sent as its number, so no field may
            // contain |. For example, writing Lighting as 0 with DWord gives
            // SetRegKey|<path>|Lighting|0|4.
            try
            {
                string CMD_Str = "SetRegKey|" + KeyPath + "|" + KeyName + "|" + KeyValue.ToString() + "|" + ((int)Kind).ToString();
                SharedData.API.SendDataToAPI(DataCenter.ComponentName, Encoding.UTF8.GetBytes(CMD_Str));
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
        #endregion

        #region Lock and unlock UI
        /// <summary>
        /// ML_LockUI
        /// </summary>
        public void ML_LockUI()
        {
            // Marks the page as edited. It enables Apply and Cancel, sets DataCenter.bModified_ML,
            // which sends profile switches and Back through the discard prompt, and tells the main
            // UI to lock.
            Button_Apply.IsEnabled = true;
            Button_Cancel.IsEnabled = true;
            DataCenter.bModified_ML = true;

            SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_LockUI);
        }

        /// <summary>
        /// ML_UnlockUI
        /// </summary>
        public void ML_UnlockUI()
        {
            // Undoes ML_LockUI: disables Apply and Cancel, clears the edit flag and sends the
            // unlock command to the main UI.
            Button_Apply.IsEnabled = false;
            Button_Cancel.IsEnabled = false;
            DataCenter.bModified_ML = false;

            SharedData.API.SendDataToMainUI(DataCenter.CMD_MysticLight_UnLockUI_ML);
        }
        #endregion

        /// <summary>
        /// Set_Grid_Main_FocusableToFalse
        /// 控制component 的focus狀態為false
        /// </summary>
        public void Set_Grid_Main_FocusableToFalse()
        {
            // Makes every button on the main page unfocusable, so keyboard focus stays in a pop-up
            // or behind a mask. The toggle is not changed here; callers set its Focusable
            // themselves.
            try
            {
                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
                // The cast to Button_Style holds because SetStyleZone adds only Button_Style
                // objects to this panel.
                foreach (Button_Style bt in WrapPanel_Style.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
                foreach (Button bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
                foreach (Button bt in WrapPanel_LightSpeed_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
                foreach (Button bt in WrapPanel_Direction_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
                foreach (Button bt in WrapPanel_Apply_Cancel.Children.OfType<Button>())
                {
                    bt.Focusable = false;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Set_Grid_Main_FocusableToTrue
        /// 控制component 的focus狀態為true
        /// </summary>
        public void Set_Grid_Main_FocusableToTrue()
        {
            // Reverses Set_Grid_Main_FocusableToFalse and also makes the lighting toggle focusable
            // again.
            try
            {
                ToggleButton_LightingBrightness.Focusable = true;
                foreach (Button bt in WrapPanel_Profile.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
                foreach (Button_Style bt in WrapPanel_Style.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
                foreach (Button bt in WrapPanel_ColorSetting_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
                foreach (Button bt in WrapPanel_LightSpeed_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
                foreach (Button bt in WrapPanel_Direction_Basic_Content.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
                foreach (Button bt in WrapPanel_Apply_Cancel.Children.OfType<Button>())
                {
                    bt.Focusable = true;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
    }
}
