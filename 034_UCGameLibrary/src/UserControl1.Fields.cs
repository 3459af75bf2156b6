/*
 * Holds the state of the game library control as fields only. Its item and background collections
 * are ObservableCollection instances, which raise change notifications when items are added or
 * removed. Boolean flags and the two storyboards track animation, focus and scanning status, and
 * two kernel32 imports read the user's geographic location.
 */
using Newtonsoft.Json;
using SharedData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public ObservableCollection<Item> GL_Items = new ObservableCollection<Item>();


        bool bActioning_Move = false;
        bool bActioning_FadeInOut = false;
        bool bLeftGridClick = false;
        bool bRightGridClick = false;
        List<Button> GPButtonList = new List<Button>();
        List<Button> GLButtonList = new List<Button>();
        List<RadioButton> GLSortbyRadioBtnsList = new List<RadioButton>();
        List<RadioButton> GPMainRadioBtnsList = new List<RadioButton>();

 
        /// <summary>
        /// Unlike GL_Items, this starts as null and must be assigned before any member is read from
        /// it.
        /// </summary>
        ObservableCollection<Item> glItems = null;

        public ObservableCollection<AddGameItem> AddGameItems = new ObservableCollection<AddGameItem>();
        public ObservableCollection<MarcoItem> MarcoItems = new ObservableCollection<MarcoItem>();

        public ObservableCollection<MarcoItem> MarcoItems1 = new ObservableCollection<MarcoItem>();

        /// <summary>
        /// This auto-property has no initializer, so it is null until something sets it.
        /// </summary>
        public List<MediaCollectCapture> MediaCollectList { get; set; }

        int bFormPage = 0;

        public WndOpenDialog _wnd_openDialog;
        bool bLaunchReloadGamesTimer = false;
        bool _isZoomedIn = false;
        public ObservableCollection<DynamicBGItem> gl_dynamicBG_Iitems = new ObservableCollection<DynamicBGItem>();
        public ObservableCollection<CustomBGItem> gl_customBG_Items = new ObservableCollection<CustomBGItem>();

        /// <summary>
        /// Also starts as null rather than as an empty collection.
        /// </summary>
        ObservableCollection<Item> Manipulate_GL_Items = null;

        public bool bRunGLMovingAnimation = false;
        bool bBtn_PF_ZoomOut_GotFocus = false;
        bool bAnimationGLFocusChanging = false;

        /// <summary>
        /// Starts as null; once created, a DispatcherTimer raises its Tick events on the dispatcher
        /// thread it belongs to.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dt_bg_dynamic_custom_timer = null;
        bool bg_reverse = false;

        bool bSaveGameLibraryFinished = true;
        
        public bool bMoveFocusToHeader;
        public bool bMoveFocusToMainMenu;

        private DynamicBGItem dbg_keep = null;

        bool bRunShowHotkey = false;

        /// <summary>
        /// GEOCLASS_NATION selects the nation-level class for GetUserGeoID, and the other two pick
        /// which piece of text GetGeoInfo returns: a friendly name or a two-letter ISO code.
        /// </summary>
        private const int GEOCLASS_NATION = 16;
        private const int GEO_FRIENDLYNAME = 8;
        private const int GEO_ISO2 = 4;

        Storyboard sb_lv_focus_changing = null;
        Storyboard sb_lv = null;

        public Logger LoggerToFile;

        bool _isInitialLayoutDone = false;
        bool _isUsingBgNew = false;
        List<CustomBGItem> _customBgPaths;
        int _currentCustomBgIndex = 0;
        bool _isScanning = false;
        int _initialCounter;
        bool _btnClickScanning;

        /// <summary>
        /// Returns the user's geographic location ID for the given geo class.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int GeoClass);

        /// <summary>
        /// CharSet.Unicode binds to the wide-character entry point, so lpGeoData receives UTF-16
        /// text of at most cchData characters; the return value is the character count written, or
        /// 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int
        GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData,
        int cchData, int langid);

        bool _isMoveAnimationRunning = false;

    }
}
