/*
 * Holds references to the named WPF elements of the game library control, grouped under the
 * existing headings, and attaches their event handlers in ConnectNamedElements. The method only
 * reads these fields, so each element it touches must already be non-null when it runs. Otherwise
 * the first null one throws NullReferenceException and every subscription after it stays
 * unattached. Each subscription uses +=, so a second call attaches every handler again and each
 * event then runs its handler twice. Within a group, related controls often share one key handler,
 * and navigation bar buttons usually pair a mouse handler with a touch handler.
 */
using LogManager;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using UOLC;
using Windows.Devices.Bluetooth.Advertisement;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Self reference to this instance; it stays null until ConnectNamedElements runs and is
        /// set there before any handler is attached.
        /// </summary>
        internal UserControl1 userControl;

        // Main background
        internal Grid gl_main;
        internal Grid gl_main_bg;
        /// <summary>
        /// Neither dynamic background image, nor any other element in this background group, gets a
        /// handler in ConnectNamedElements; these fields are plain references with no event wiring.
        /// </summary>
        internal Image gl_dynamic_bg1;
        internal Image gl_dynamic_bg2;
        internal Image gl_fixed_bg;
        internal Grid gl_main_bg_icon;
        internal Image gl_dynamic_bg1_icon;
        internal Image gl_dynamic_bg2_icon;
        internal Image gl_fixed_bg_icon;
        internal Image gl_fixed_bgForTransparentBG;
        /// <summary>
        /// ContentControl rather than Image, so these two can hold any content.
        /// ConnectNamedElements attaches nothing to them.
        /// </summary>
        internal ContentControl BgImageOld;
        internal ContentControl BgImageNew;
        internal Image gl_fixed_bgF2;
        internal Image gl_pf_red_rec;

        // Platform buttons
        internal Button btn_pf_zoomout;
        /// <summary>
        /// Keyboard focus entering or leaving this grid or any element inside it raises
        /// IsKeyboardFocusWithinChanged on the grid. For a focus move from outside into a platform
        /// button, both this grid's handler and nothing on the button itself fire.
        /// </summary>
        internal Grid grid_pf_zoomin;
        /// <summary>
        /// Each of the six btn_gp_ buttons below gets the same three events: the shared
        /// GL_PF_ZoomIn_PreviewKeyDown, its own PreviewTouchDown handler and its own Click handler.
        /// </summary>
        internal Button btn_gp_steam;
        internal Button btn_gp_ubisoft;
        internal Button btn_gp_xbox;
        internal Button btn_gp_epic;
        internal Button btn_gp_battlenet;
        internal Button btn_gp_msiapp;

        // Game list
        internal Grid grid_gl_listView_bigF2;
        internal Image gl_focus_big_game_imgF2;
        /// <summary>
        /// The game list ListView itself has no handler here; input on the list is wired through
        /// the surrounding grids below.
        /// </summary>
        internal ListView listView_GL;
        internal Grid lV_GL_All;
        /// <summary>
        /// This grid and grid_gl_listView_bigF2 receive the same two handlers, so a change to
        /// either handler alters both grids alike.
        /// </summary>
        internal Grid grid_gl_listView_bigF2_second_part;
        internal Grid grid_gl_listView_bigF2_second_part_for_manipulate;
        internal Image gl_listview_big_game_imgF2_second_part;
        internal TextBlock gl_listview_big_game_txtF2_second_part;
        internal Grid lV_GL_Left;
        internal Grid lV_GL_Right;
        internal Grid gl_navibar;
        /// <summary>
        /// The two game list navigation buttons react on PreviewMouseDown and PreviewTouchDown
        /// instead of Click, so they act on press rather than on release.
        /// </summary>
        internal Button gl_btn_navi_gameprofile;
        internal Button gl_btn_navi_play;

        // Game library page
        internal Grid uc_gamelibrary;
        /// <summary>
        /// An effect object, not a control; it is declared for access from code and has no events
        /// wired.
        /// </summary>
        internal DropShadowEffect txt_gl_big_content_bur_gl_hl;
        internal StackPanel uc_gl_grid_btns_collections;
        /// <summary>
        /// The five uc_gl_btn_ buttons in this group share uc_gl_btns_collection as their
        /// PreviewKeyDown handler, each with its own Click handler.
        /// </summary>
        internal Button uc_gl_btn_background;
        internal Button uc_gl_btn_delete;
        internal Button uc_gl_btn_addgame;
        internal Button uc_gl_btn_scan;
        internal Button uc_gl_btn_delete_gl;
        internal Grid uc_gl_no_gameadd_show;
        internal Button uc_gl_nogame_show_btn;
        internal Grid uc_gl_itemcontrols_grid;
        /// <summary>
        /// Only the list box's keyboard focus change is wired here; selection and key input on it
        /// have no handler attached in ConnectNamedElements.
        /// </summary>
        internal ListBox uc_gl_itemcontrols;
        internal StackPanel uc_gl_navibar;
        internal Button uc_gl_btn_navi_sort;
        internal Button uc_gl_btn_navi_gp;
        internal Button uc_gl_btn_navi_back;
        internal Button uc_gl_btn_navi_play;

        // Delete popup
        internal Grid uc_gl_grid_delete;
        /// <summary>
        /// The delete popup grids carry no events; only the buttons inside them are wired.
        /// </summary>
        internal Grid uc_gl_grid_delete_height_by_model;
        internal Button uc_gl_delete_apply;
        internal Button uc_gl_delete_cancel;
        internal StackPanel uc_gl_popup_delete_navibar;
        /// <summary>
        /// Delete popup and delete done popup each have their own three-button navigation bar with
        /// separate handler pairs, so changing one bar's behavior leaves the other unchanged.
        /// </summary>
        internal Button uc_gl_popup_delete_navi_delete;
        internal Button uc_gl_popup_delete_navi_back;
        internal Button uc_gl_popup_delete_navi_select;
        internal StackPanel uc_gl_popup_delete_done_navibar;
        internal Button uc_gl_popup_delete_done_navi_done;
        internal Button uc_gl_popup_delete_done_navi_back;
        internal Button uc_gl_popup_delete_done_navi_select;

        // Sort popup
        internal Grid uc_gl_grid_sortby;
        internal Grid uc_gl_grid_sortby_height_by_model;
        /// <summary>
        /// Each of the five sort radio buttons shares Uc_gl_radiobtns_collection_PreviewKeyDown and
        /// has its own Click handler.
        /// </summary>
        internal RadioButton uc_gl_sortby_rpg;
        internal RadioButton uc_gl_sortby_natz;
        internal RadioButton uc_gl_sortby_nzta;
        internal RadioButton uc_gl_sortby_radd;
        internal RadioButton uc_gl_sortby_gp;
        internal StackPanel uc_gl_popup_sortby_navibar;
        internal Button uc_gl_popup_sortby_navi_back;
        internal Button uc_gl_popup_sortby_navi_select;

        // Add game popup
        internal Grid uc_gl_grid_addgame;
        internal Grid uc_gl_grid_addgame_height_by_model;
        /// <summary>
        /// Focus entering or leaving this list box or its items raises its
        /// IsKeyboardFocusWithinChanged handler.
        /// </summary>
        internal ListBox listbox_addgame;
        internal Grid uc_gl_grid_addgame_popup;
        internal Button uc_gl_btn_addgame_openfolder1;
        internal Button uc_gl_btn_addgame_apply1;
        internal Button uc_gl_btn_addgame_cancel1;
        /// <summary>
        /// The warning grid and text block get no events; only the warning button is wired, with
        /// its own key and click handlers.
        /// </summary>
        internal Grid uc_gl_grid_addgame_warning_message;
        internal TextBlock uc_gl_grid_addgame_warning_tb;
        internal Button uc_gl_grid_addgame_warning_btn;
        internal StackPanel uc_gl_popup_addgame_navibar;
        internal Button uc_gl_popup_addgame_navi_apply;
        internal Button uc_gl_popup_addgame_navi_back;
        internal Button uc_gl_popup_addgame_navi_select;

        // Game background popup
        internal Grid uc_gamebackground;
        internal Grid uc_gl_gamebackground_height_by_model;
        /// <summary>
        /// Both background radio buttons get KeyDown, PreviewKeyDown and Click. PreviewKeyDown
        /// tunnels and runs first; if its handler marks the key handled, the KeyDown handler for
        /// that key is skipped.
        /// </summary>
        internal RadioButton IndividualBackgroundRadioButton;
        internal RadioButton UniversalBackgroundRadioButton;
        internal WrapPanel photoManager;
        /// <summary>
        /// This button is wired to five events: focus gain and loss, key down in both phases, and
        /// Click, which goes to the handler named Add_photo_btn_MouseDown.
        /// </summary>
        internal Button add_photo_btn;
        internal Button uc_btn_background_apply;
        internal Button uc_btn_background_cancel;
        internal StackPanel uc_gl_popup_gamebackground_navibar;
        /// <summary>
        /// Unlike every other navigation bar in this control, these three buttons get only
        /// PreviewMouseDown; touch reaches them only when WPF promotes an unhandled touch to mouse
        /// input.
        /// </summary>
        internal Button uc_gl_popup_gamebackground_navi_apply;
        internal Button uc_gl_popup_gamebackground_navi_back;
        internal Button uc_gl_popup_gamebackground_navi_select;

        // Game profile page
        internal Grid uc_gameprofile;
        internal TextBlock uc_gp_game_name;
        /// <summary>
        /// Second drop shadow effect, declared like the one on the library page and likewise not
        /// wired.
        /// </summary>
        internal DropShadowEffect txt_gl_big_content_bur_gl_hl1;
        internal StackPanel uc_gp_main_radiobtns;
        /// <summary>
        /// The three tab radio buttons share one PreviewKeyDown handler and each has its own Click
        /// handler.
        /// </summary>
        internal RadioButton radiobtn_gameinfo;
        internal RadioButton radiobtn_marco;
        internal RadioButton radiobtn_mgallery;

        // Game info
        internal Grid uc_gp_gameinfo;
        internal TextBlock uc_gp_gameinfo_gameName;
        internal Grid uc_gp_gameinfo_grid_location;
        internal Rectangle rectangle;
        /// <summary>
        /// The location button gets only a Click handler; it has no PreviewKeyDown handler like the
        /// cover and background buttons below.
        /// </summary>
        internal Button uc_gp_gameinfo_btn_location;
        internal TextBlock uc_gp_gameinfo_date;
        internal Grid uc_gp_gameinfo_grid_gamecover;
        internal Image uc_gp_gi_gameCover_img_for_transparent;
        internal Image uc_gp_gi_gameCover_img;
        internal Grid uc_gp_gi_gameCover_icon_img_bg;
        internal Image uc_gp_gi_gameCover_icon_img;
        /// <summary>
        /// The default and custom cover radio buttons get only the shared PreviewKeyDown handler;
        /// no Click or Checked handler is attached to them here.
        /// </summary>
        internal RadioButton uc_gp_gi_gamecover_default_radiobtn;
        internal RadioButton uc_gp_gi_gamecover_custom_radiobtn;
        internal TextBlock uc_gp_gi_gamecover_custom_txt;
        internal Button uc_gp_gi_gamecover_custom_btn_openfolder;
        /// <summary>
        /// The background setting group mirrors the cover group: container focus handler, shared
        /// key handler on both radio buttons and the folder button, and Click on the folder button
        /// only.
        /// </summary>
        internal Grid uc_gp_gameinfo_grid_bgsetting;
        internal Image uc_gp_gi_backingSetting_img_for_transparent;
        internal Image uc_gp_gi_backingSetting_img;
        internal Grid uc_gp_gi_backingSetting_icon_img_bg;
        internal Image uc_gp_gi_backingSetting_icon_img;
        internal RadioButton uc_gp_gi_bgsetting_default_radiobtn;
        internal RadioButton uc_gp_gi_bgsetting_custom_radiobtn;
        internal TextBlock uc_gp_gi_bgsetting_custom_txt;
        internal Button uc_gp_gi_bgsetting_custom_btn_openfolder;
        internal StackPanel uc_gp_gameinfo_navibar;
        internal Button uc_gp_gameinfo_navi_ogl;
        internal Button uc_gp_gameinfo_navi_back;
        internal Button uc_gp_gameinfo_select;

        // Macro
        internal Grid uc_gp_marco;
        internal Grid uc_gp_grid_btn_gamePadMode;
        /// <summary>
        /// The gamepad mode button has both Click and its own PreviewKeyDown, and its parent grid
        /// tracks focus within.
        /// </summary>
        internal Button uc_gp_btn_gamePadMode;
        internal Grid uc_gp_marco_grid_m1;
        /// <summary>
        /// Each macro checkbox gets three handlers. Focus moving onto it from outside its grid
        /// raises IsKeyboardFocusWithinChanged on both the checkbox and its grid.
        /// </summary>
        internal CheckBox checkBoxm1;
        /// <summary>
        /// Both macro list boxes share Itemcontrol_mlistbox_PreviewKeyDown but have separate focus
        /// change handlers, one per list.
        /// </summary>
        internal ListBox itemcontrol_m1;
        internal Grid uc_gp_marco_grid_m2;
        internal CheckBox checkBoxm2;
        internal ListBox itemcontrol_m2;
        internal StackPanel uc_gp_marco_navibar;
        internal Button uc_gp_marco_navi_back;
        internal Button uc_gp_marco_select;

        // Media gallery
        internal Grid uc_gp_mgallery;
        internal Grid uc_gp_mg_grid_btns;
        /// <summary>
        /// The two delete buttons share one PreviewKeyDown handler and have separate Click
        /// handlers.
        /// </summary>
        internal Button uc_gp_mediaGallery_btn_delete;
        internal Button uc_gp_mediaGallery_btn_delete_popup;
        internal ListBox uc_gp_mediaGallery_listbox;
        /// <summary>
        /// The media gallery delete confirmation grid itself has no events; its apply and cancel
        /// buttons share one key handler.
        /// </summary>
        internal Grid uc_gp_grid_delete;
        internal Button uc_gp_delete_apply;
        internal Button uc_gp_delete_cancel;
        internal StackPanel uc_gp_mgallery_navibar;
        internal Button uc_gp_mgallery_navi_ogl;
        internal Button uc_gp_mgallery_navi_back;
        internal Button uc_gp_mgallery_select;
        internal Grid uc_gp_mg_grid_select_media;
        /// <summary>
        /// The selected media preview image and media element both get the same PreviewKeyDown
        /// handler as their grid.
        /// </summary>
        internal Image uc_gp_mGallery_img_select;
        internal MediaElement uc_gp_mGallery_media_select;
        internal StackPanel uc_gp_mgallery_select_navibar;
        /// <summary>
        /// Both back buttons in this last navigation bar get a mouse and touch handler pair, like
        /// the other bars.
        /// </summary>
        internal Button uc_gp_mgallery_ofl_navi_back;
        internal Button uc_gp_mgallery_select_navi_back;

        /// <summary>
        /// Attaches the event handlers for every named element that needs one, grouped in the same
        /// order as the field declarations. It must run after the fields hold their elements and
        /// only once per instance, because += stacks duplicates.
        /// </summary>
        private void ConnectNamedElements()
        {
            // Set before any subscription, so userControl is already assigned when the first
            // handler is attached.
            userControl = this;

            // Platform buttons
            btn_pf_zoomout.IsKeyboardFocusWithinChanged += btn_pf_zoomout_IsKeyboardFocusWithinChanged;
            // The zoom-out button and zoom-in grid both subscribe to IsKeyboardFocusWithinChanged,
            // so moving focus from one to the other raises a lost-focus-within change on one and a
            // gained change on the other.
            grid_pf_zoomin.IsKeyboardFocusWithinChanged += GL_PF_ZoomIn_Container_IsKeyboardFocusWithinChanged;

            // One key handler serves all six platform buttons, so any per-button behavior inside
            // it has to come from its sender argument.
            btn_gp_steam.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            // If this touch handler leaves the touch unhandled, WPF promotes it to mouse input,
            // and the button can then also raise Click.
            btn_gp_steam.PreviewTouchDown += Btn_gp_steam_PreviewTouchDown;
            btn_gp_steam.Click += Btn_gp_steam_Click;

            btn_gp_ubisoft.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            btn_gp_ubisoft.PreviewTouchDown += Btn_gp_ubisoft_PreviewTouchDown;
            btn_gp_ubisoft.Click += Btn_gp_ubisoft_Click;

            btn_gp_xbox.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            btn_gp_xbox.PreviewTouchDown += Btn_gp_xbox_PreviewTouchDown;
            btn_gp_xbox.Click += Btn_gp_xbox_Click;

            btn_gp_epic.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            btn_gp_epic.PreviewTouchDown += Btn_gp_epic_PreviewTouchDown;
            btn_gp_epic.Click += Btn_gp_epic_Click;

            btn_gp_battlenet.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            btn_gp_battlenet.PreviewTouchDown += Btn_gp_battlenet_PreviewTouchDown;
            btn_gp_battlenet.Click += Btn_gp_battlenet_Click;

            btn_gp_msiapp.PreviewKeyDown += GL_PF_ZoomIn_PreviewKeyDown;
            btn_gp_msiapp.PreviewTouchDown += Btn_gp_msiapp_PreviewTouchDown;
            btn_gp_msiapp.Click += Btn_gp_msiapp_Click;

            // Game list
            grid_gl_listView_bigF2.PreviewTouchDown += Grid_gl_listView_big_PreviewTouchDown;
            // PreviewMouseLeftButtonDown tunnels from the window down, so it reaches this grid
            // before any child element sees the press.
            grid_gl_listView_bigF2.PreviewMouseLeftButtonDown += Grid_gl_listView_big_MouseLeftButtonDown;
            // The all, left and right list regions get only a left-button handler; touch reaches
            // them only through WPF's touch to mouse promotion.
            lV_GL_All.PreviewMouseLeftButtonDown += LV_GL_All_PreviewMouseLeftButtonDown;
            grid_gl_listView_bigF2_second_part.PreviewTouchDown += Grid_gl_listView_big_PreviewTouchDown;
            grid_gl_listView_bigF2_second_part.PreviewMouseLeftButtonDown += Grid_gl_listView_big_MouseLeftButtonDown;
            lV_GL_Left.PreviewMouseLeftButtonDown += LV_GL_Left_PreviewMouseLeftButtonDown;
            lV_GL_Right.PreviewMouseLeftButtonDown += LV_GL_Right_PreviewMouseLeftButtonDown;

            // Each navigation button pairs PreviewMouseDown with PreviewTouchDown. An unhandled
            // touch is promoted to mouse input, so both handlers can run for one tap unless the
            // touch handler marks it handled.
            gl_btn_navi_gameprofile.PreviewMouseDown += Gl_btn_navi_gameprofile_PreviewMouseDown;
            gl_btn_navi_gameprofile.PreviewTouchDown += Gl_btn_navi_gameprofile_PreviewTouchDown;
            gl_btn_navi_play.PreviewMouseDown += Gl_btn_navi_play_PreviewMouseDown;
            gl_btn_navi_play.PreviewTouchDown += Gl_btn_navi_play_PreviewTouchDown;

            // Game library page
            uc_gl_grid_btns_collections.IsKeyboardFocusWithinChanged += Uc_gl_grid_btns_collections_IsKeyboardFocusWithinChanged;
            // Click and the shared uc_gl_btns_collection key handler are paired on each of the
            // five buttons; the key handler runs in the preview phase, before Click.
            uc_gl_btn_background.Click += Uc_gl_btn_background_Click;
            uc_gl_btn_background.PreviewKeyDown += uc_gl_btns_collection;
            uc_gl_btn_delete.Click += Uc_gl_btn_delete_Click;
            uc_gl_btn_delete.PreviewKeyDown += uc_gl_btns_collection;
            uc_gl_btn_addgame.Click += Uc_gl_btn_addgame_Click;
            uc_gl_btn_addgame.PreviewKeyDown += uc_gl_btns_collection;
            uc_gl_btn_scan.Click += Uc_gl_btn_scan_Click;
            uc_gl_btn_scan.PreviewKeyDown += uc_gl_btns_collection;
            uc_gl_btn_delete_gl.Click += Uc_gl_btn_delete_gl_Click;
            uc_gl_btn_delete_gl.PreviewKeyDown += uc_gl_btns_collection;

            // The empty library placeholder grid tracks focus within, while its button handles
            // only keys.
            uc_gl_no_gameadd_show.IsKeyboardFocusWithinChanged += Uc_gl_no_gameadd_show_IsKeyboardFocusWithinChanged;
            uc_gl_nogame_show_btn.PreviewKeyDown += uc_gl_nogame_show_btn_PreviewKeyDown;
            uc_gl_itemcontrols.IsKeyboardFocusWithinChanged += Uc_gl_itemcontrols_IsKeyboardFocusWithinChanged;

            uc_gl_btn_navi_sort.PreviewMouseDown += Uc_gl_btn_navi_sort_PreviewMouseDown;
            uc_gl_btn_navi_sort.PreviewTouchDown += Uc_gl_btn_navi_sort_PreviewTouchDown;
            uc_gl_btn_navi_gp.PreviewMouseDown += Uc_gl_btn_navi_gp_PreviewMouseDown;
            uc_gl_btn_navi_gp.PreviewTouchDown += Uc_gl_btn_navi_gp_PreviewTouchDown;
            uc_gl_btn_navi_back.PreviewMouseDown += Uc_gl_btn_navi_back_PreviewMouseDown;
            uc_gl_btn_navi_back.PreviewTouchDown += Uc_gl_btn_navi_back_PreviewTouchDown;
            uc_gl_btn_navi_play.PreviewMouseDown += Uc_gl_btn_navi_play_PreviewMouseDown;
            uc_gl_btn_navi_play.PreviewTouchDown += Uc_gl_btn_navi_play_PreviewTouchDown;

            // Delete popup
            uc_gl_delete_apply.Click += Uc_gl_delete_apply_Click;
            // Apply and cancel share one PreviewKeyDown handler, so keyboard movement between them
            // is governed by a single method.
            uc_gl_delete_apply.PreviewKeyDown += Uc_gl_delete_popup_PreviewKeyDown;
            uc_gl_delete_cancel.Click += Uc_gl_delete_cancel_Click;
            uc_gl_delete_cancel.PreviewKeyDown += Uc_gl_delete_popup_PreviewKeyDown;

            // The mouse handler for the select button carries the name ending in "selet" and the
            // touch one "select"; both are separate methods wired to the same button.
            uc_gl_popup_delete_navi_delete.PreviewMouseDown += Uc_gl_popup_delete_delete_PreviewMouseDown;
            uc_gl_popup_delete_navi_delete.PreviewTouchDown += Uc_gl_popup_delete_delete_PreviewTouchDown;
            uc_gl_popup_delete_navi_back.PreviewMouseDown += Uc_gl_popup_delete_back_PreviewMouseDown;
            uc_gl_popup_delete_navi_back.PreviewTouchDown += Uc_gl_popup_delete_back_PreviewTouchDown;
            uc_gl_popup_delete_navi_select.PreviewMouseDown += Uc_gl_popup_delete_selet_PreviewMouseDown;
            uc_gl_popup_delete_navi_select.PreviewTouchDown += Uc_gl_popup_delete_select_PreviewTouchDown;

            uc_gl_popup_delete_done_navi_done.PreviewMouseDown += Uc_gl_popup_delete_done_PreviewMouseDown;
            uc_gl_popup_delete_done_navi_done.PreviewTouchDown += Uc_gl_popup_delete_done_PreviewTouchDown;
            uc_gl_popup_delete_done_navi_back.PreviewMouseDown += Uc_gl_popup_delete_done_back_PreviewMouseDown;
            uc_gl_popup_delete_done_navi_back.PreviewTouchDown += Uc_gl_popup_delete_done_back_PreviewTouchDown;
            uc_gl_popup_delete_done_navi_select.PreviewMouseDown += Uc_gl_popup_delete_done_selet_PreviewMouseDown;
            uc_gl_popup_delete_done_navi_select.PreviewTouchDown += Uc_gl_popup_delete_done_select_PreviewTouchDown;

            // Sort popup
            uc_gl_sortby_rpg.PreviewKeyDown += Uc_gl_radiobtns_collection_PreviewKeyDown;
            // RadioButton raises Click when it is checked by mouse, touch or keyboard activation,
            // so this handler runs for each of those inputs.
            uc_gl_sortby_rpg.Click += Uc_gl_sortby_rpg_Click;
            uc_gl_sortby_natz.PreviewKeyDown += Uc_gl_radiobtns_collection_PreviewKeyDown;
            uc_gl_sortby_natz.Click += Uc_gl_sortby_natz_Click;
            uc_gl_sortby_nzta.PreviewKeyDown += Uc_gl_radiobtns_collection_PreviewKeyDown;
            uc_gl_sortby_nzta.Click += Uc_gl_sortby_nzta_Click;
            uc_gl_sortby_radd.PreviewKeyDown += Uc_gl_radiobtns_collection_PreviewKeyDown;
            uc_gl_sortby_radd.Click += Uc_gl_sortby_radd_Click;
            uc_gl_sortby_gp.PreviewKeyDown += Uc_gl_radiobtns_collection_PreviewKeyDown;
            uc_gl_sortby_gp.Click += Uc_gl_sortby_gp_Click;

            uc_gl_popup_sortby_navi_back.PreviewMouseDown += Uc_gl_popup_sortby_back_PreviewMouseDown;
            uc_gl_popup_sortby_navi_back.PreviewTouchDown += Uc_gl_popup_sortby_back_PreviewTouchDown;
            uc_gl_popup_sortby_navi_select.PreviewMouseDown += Uc_gl_popup_sortby_selet_PreviewMouseDown;
            uc_gl_popup_sortby_navi_select.PreviewTouchDown += Uc_gl_popup_sortby_select_PreviewTouchDown;

            // Add game popup
            listbox_addgame.IsKeyboardFocusWithinChanged += Listbox_addgame_IsKeyboardFocusWithinChanged;
            // The three add game buttons share one PreviewKeyDown handler and each has its own
            // Click.
            uc_gl_btn_addgame_openfolder1.Click += Uc_gl_btn_addgame_openfolder_Click;
            uc_gl_btn_addgame_openfolder1.PreviewKeyDown += Uc_gl_btn_addgame_btns_PreviewKeyDown;
            uc_gl_btn_addgame_apply1.Click += Uc_gl_btn_addgame_apply_Click;
            uc_gl_btn_addgame_apply1.PreviewKeyDown += Uc_gl_btn_addgame_btns_PreviewKeyDown;
            uc_gl_btn_addgame_cancel1.Click += Uc_gl_btn_addgame_cancel_Click;
            uc_gl_btn_addgame_cancel1.PreviewKeyDown += Uc_gl_btn_addgame_btns_PreviewKeyDown;
            uc_gl_grid_addgame_warning_btn.PreviewKeyDown += Uc_gl_grid_addgame_warning_btn_PreviewKeyDown;
            uc_gl_grid_addgame_warning_btn.Click += Uc_gl_grid_addgame_warning_btn_Click;

            uc_gl_popup_addgame_navi_apply.PreviewMouseDown += Uc_gl_popup_addgame_apply_PreviewMouseDown;
            uc_gl_popup_addgame_navi_apply.PreviewTouchDown += Uc_gl_popup_addgame_apply_PreviewTouchDown;
            uc_gl_popup_addgame_navi_back.PreviewMouseDown += Uc_gl_popup_addgame_back_PreviewMouseDown;
            uc_gl_popup_addgame_navi_back.PreviewTouchDown += Uc_gl_popup_addgame_back_PreviewTouchDown;
            uc_gl_popup_addgame_navi_select.PreviewMouseDown += Uc_gl_popup_addgame_selet_PreviewMouseDown;
            uc_gl_popup_addgame_navi_select.PreviewTouchDown += Uc_gl_popup_addgame_select_PreviewTouchDown;

            // Game background popup
            IndividualBackgroundRadioButton.KeyDown += Individual_RadioButton_KeyDown;
            IndividualBackgroundRadioButton.PreviewKeyDown += IndividualBackgroundRadioButton_PreviewKeyDown;
            IndividualBackgroundRadioButton.Click += IndividualBackgroundRadioButton_Click;
            UniversalBackgroundRadioButton.KeyDown += UniversalBackgroundRadioButton_KeyDown;
            UniversalBackgroundRadioButton.PreviewKeyDown += UniversalBackgroundRadioButton_PreviewKeyDown;
            UniversalBackgroundRadioButton.Click += UniversalBackgroundRadioButton_Click;

            // LostFocus and GotFocus on this button are routed events that also fire when focus
            // moves among its content.
            add_photo_btn.LostFocus += Add_photo_btn_LostFocus;
            // Wired to Click, so the handler named Add_photo_btn_MouseDown runs on any click,
            // including activation from the keyboard.
            add_photo_btn.Click += Add_photo_btn_MouseDown;
            add_photo_btn.KeyDown += Add_photo_btn_KeyDown;
            add_photo_btn.PreviewKeyDown += Add_photo_btn_PreviewKeyDown;
            add_photo_btn.GotFocus += Add_photo_btn_GotFocus;

            // Apply and cancel each have their own PreviewKeyDown handler, unlike the other
            // popups, where the pair shares one.
            uc_btn_background_apply.Click += Uc_gl_btn_background_Apply_Click;
            uc_btn_background_apply.PreviewKeyDown += Uc_btn_background_apply_PreviewKeyDown;
            uc_btn_background_cancel.Click += Uc_gl_btn_background_Cancel_Click;
            uc_btn_background_cancel.PreviewKeyDown += Uc_btn_background_cancel_PreviewKeyDown;

            // Only mouse press handlers are attached to this bar; no touch handler is wired for
            // any of its three buttons.
            uc_gl_popup_gamebackground_navi_apply.PreviewMouseDown += Uc_gl_popup_gamebackground_apply_PreviewMouseDown;
            uc_gl_popup_gamebackground_navi_back.PreviewMouseDown += Uc_gl_popup_gamebackground_back_PreviewMouseDown;
            uc_gl_popup_gamebackground_navi_select.PreviewMouseDown += Uc_gl_popup_gamebackground_selet_PreviewMouseDown;

            // Game profile page
            uc_gp_main_radiobtns.IsKeyboardFocusWithinChanged += Uc_gp_main_radiobtns_IsKeyboardFocusWithinChanged;
            // The same key handler serves all three tabs; the tab content changes happen in the
            // separate Click handlers.
            radiobtn_gameinfo.PreviewKeyDown += Uc_gp_main_radiobtns_PreviewKeyDown;
            radiobtn_gameinfo.Click += Radiobtn_gameinfo_Click;
            radiobtn_marco.PreviewKeyDown += Uc_gp_main_radiobtns_PreviewKeyDown;
            radiobtn_marco.Click += Radiobtn_marco_Click;
            radiobtn_mgallery.PreviewKeyDown += Uc_gp_main_radiobtns_PreviewKeyDown;
            radiobtn_mgallery.Click += Radiobtn_mgallery_Click;

            // Game info
            uc_gp_gameinfo_btn_location.Click += Uc_gp_gameinfo_btn_location_Click;
            // Cover and background setting containers each track focus within, independently of
            // their buttons' key handlers.
            uc_gp_gameinfo_grid_gamecover.IsKeyboardFocusWithinChanged += Uc_gp_gameinfo_grid_ganecover_IsKeyboardFocusWithinChanged;
            uc_gp_gi_gamecover_default_radiobtn.PreviewKeyDown += Uc_gp_gi_gamecover_radiobtns_PreviewKeyDown;
            uc_gp_gi_gamecover_custom_radiobtn.PreviewKeyDown += Uc_gp_gi_gamecover_radiobtns_PreviewKeyDown;
            uc_gp_gi_gamecover_custom_btn_openfolder.Click += Uc_gp_gi_gamecover_custom_btn_openfolder_Click;
            uc_gp_gi_gamecover_custom_btn_openfolder.PreviewKeyDown += Uc_gp_gi_gamecover_radiobtns_PreviewKeyDown;

            uc_gp_gameinfo_grid_bgsetting.IsKeyboardFocusWithinChanged += Uc_gp_gameinfo_grid_bgsetting_IsKeyboardFocusWithinChanged;
            uc_gp_gi_bgsetting_default_radiobtn.PreviewKeyDown += Uc_gp_gi_bgsetting_radiobtns_PreviewKeyDown;
            uc_gp_gi_bgsetting_custom_radiobtn.PreviewKeyDown += Uc_gp_gi_bgsetting_radiobtns_PreviewKeyDown;
            uc_gp_gi_bgsetting_custom_btn_openfolder.Click += Uc_gp_gi_bgsetting_custom_btn_openfolder_Click;
            uc_gp_gi_bgsetting_custom_btn_openfolder.PreviewKeyDown += Uc_gp_gi_bgsetting_radiobtns_PreviewKeyDown;

            uc_gp_gameinfo_navi_ogl.PreviewMouseDown += Uc_gp_gameinfo_ogl_PreviewMouseDown;
            uc_gp_gameinfo_navi_ogl.PreviewTouchDown += Uc_gp_gameinfo_ogl_PreviewTouchDown;
            uc_gp_gameinfo_navi_back.PreviewMouseDown += Uc_gp_gameinfo_back_PreviewMouseDown;
            uc_gp_gameinfo_navi_back.PreviewTouchDown += Uc_gp_gameinfo_back_PreviewTouchDown;
            uc_gp_gameinfo_select.PreviewMouseDown += Uc_gp_gameinfo_selet_PreviewMouseDown;
            uc_gp_gameinfo_select.PreviewTouchDown += Uc_gp_gameinfo_select_PreviewTouchDown;

            // Macro
            uc_gp_grid_btn_gamePadMode.IsKeyboardFocusWithinChanged += Uc_gp_grid_btn_gamePadMode_IsKeyboardFocusWithinChanged;
            // Click and PreviewKeyDown on the gamepad mode button use separate handlers, so a key
            // that triggers Click reaches both.
            uc_gp_btn_gamePadMode.Click += Uc_gp_btn_gamePadMode_Click;
            uc_gp_btn_gamePadMode.PreviewKeyDown += Uc_gp_btn_gamePadMode_PreviewKeyDown;

            uc_gp_marco_grid_m1.IsKeyboardFocusWithinChanged += Uc_gp_marco_grid_m1_IsKeyboardFocusWithinChanged;
            // Both macro checkboxes share one PreviewKeyDown handler and have separate Click
            // handlers.
            checkBoxm1.PreviewKeyDown += CheckBoxsmbtns_PreviewKeyDown;
            checkBoxm1.Click += CheckBoxm1_Click;
            checkBoxm1.IsKeyboardFocusWithinChanged += CheckBoxm1_IsKeyboardFocusWithinChanged;
            itemcontrol_m1.PreviewKeyDown += Itemcontrol_mlistbox_PreviewKeyDown;
            itemcontrol_m1.IsKeyboardFocusWithinChanged += Itemcontrol_m1_IsKeyboardFocusWithinChanged;

            uc_gp_marco_grid_m2.IsKeyboardFocusWithinChanged += Uc_gp_marco_grid_m2_IsKeyboardFocusWithinChanged;
            checkBoxm2.PreviewKeyDown += CheckBoxsmbtns_PreviewKeyDown;
            checkBoxm2.Click += CheckBoxm2_Click;
            checkBoxm2.IsKeyboardFocusWithinChanged += CheckBoxm2_IsKeyboardFocusWithinChanged;
            itemcontrol_m2.PreviewKeyDown += Itemcontrol_mlistbox_PreviewKeyDown;
            itemcontrol_m2.IsKeyboardFocusWithinChanged += Itemcontrol_m2_IsKeyboardFocusWithinChanged;

            uc_gp_marco_navi_back.PreviewMouseDown += Uc_gp_marco_back_PreviewMouseDown;
            uc_gp_marco_navi_back.PreviewTouchDown += Uc_gp_marco_back_PreviewTouchDown;
            uc_gp_marco_select.PreviewMouseDown += Uc_gp_marco_selet_PreviewMouseDown;
            uc_gp_marco_select.PreviewTouchDown += Uc_gp_marco_select_PreviewTouchDown;

            // Media gallery
            uc_gp_mg_grid_btns.IsKeyboardFocusWithinChanged += Uc_gp_mg_grid_btns_IsKeyboardFocusWithinChanged;
            // The delete and delete popup buttons share one PreviewKeyDown handler; their Click
            // handlers differ.
            uc_gp_mediaGallery_btn_delete.Click += Uc_gp_mediaGallery_btn_delete_Click;
            uc_gp_mediaGallery_btn_delete.PreviewKeyDown += Uc_gp_mediaGallery_btns_delete_PreviewKeyDown;
            uc_gp_mediaGallery_btn_delete_popup.Click += Uc_gp_mediaGallery_btn_delete_popup_Click;
            uc_gp_mediaGallery_btn_delete_popup.PreviewKeyDown += Uc_gp_mediaGallery_btns_delete_PreviewKeyDown;
            uc_gp_mediaGallery_listbox.IsKeyboardFocusWithinChanged += Uc_gp_mediaGallery_listbox_IsKeyboardFocusWithinChanged;

            // Apply and cancel in the media gallery delete confirmation share
            // Uc_gp_delete_grid_btn_action_PreviewKeyDown.
            uc_gp_delete_apply.Click += Uc_gp_delete_apply_Click;
            uc_gp_delete_apply.PreviewKeyDown += Uc_gp_delete_grid_btn_action_PreviewKeyDown;
            uc_gp_delete_cancel.Click += Uc_gp_delete_cancel_Click;
            uc_gp_delete_cancel.PreviewKeyDown += Uc_gp_delete_grid_btn_action_PreviewKeyDown;

            // The "ogl" button's handlers carry "ofl" in their names; they are still the ones
            // attached to uc_gp_mgallery_navi_ogl.
            uc_gp_mgallery_navi_ogl.PreviewMouseDown += Uc_gp_mgallery_ofl_PreviewMouseDown;
            uc_gp_mgallery_navi_ogl.PreviewTouchDown += Uc_gp_mgallery_ofl_PreviewTouchDown;
            uc_gp_mgallery_navi_back.PreviewMouseDown += Uc_gp_mgallery_back_PreviewMouseDown;
            uc_gp_mgallery_navi_back.PreviewTouchDown += Uc_gp_mgallery_back_PreviewTouchDown;
            uc_gp_mgallery_select.PreviewMouseDown += Uc_gp_mgallery_selet_PreviewMouseDown;
            uc_gp_mgallery_select.PreviewTouchDown += Uc_gp_mgallery_select_PreviewTouchDown;

            // If the image or media element sits inside this grid, a key press tunneling to it
            // reaches this handler once per element unless the handler marks the event handled.
            uc_gp_mg_grid_select_media.PreviewKeyDown += Uc_gp_mGallery_media_select_PreviewKeyDown;
            uc_gp_mGallery_img_select.PreviewKeyDown += Uc_gp_mGallery_media_select_PreviewKeyDown;
            uc_gp_mGallery_media_select.PreviewKeyDown += Uc_gp_mGallery_media_select_PreviewKeyDown;

            // Both back buttons of the media selection view get a full mouse and touch handler
            // pair.
            uc_gp_mgallery_ofl_navi_back.PreviewMouseDown += Uc_gp_mgallery_ofl_navi_back_PreviewMouseDown;
            uc_gp_mgallery_ofl_navi_back.PreviewTouchDown += Uc_gp_mgallery_ofl_navi_back_PreviewTouchDown;
            uc_gp_mgallery_select_navi_back.PreviewMouseDown += Uc_gp_mgallery_select_navi_back_PreviewMouseDown;
            uc_gp_mgallery_select_navi_back.PreviewTouchDown += Uc_gp_mgallery_select_navi_back_PreviewTouchDown;
        }
    }
}
