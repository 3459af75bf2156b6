/*
 * Builds an interactive game-library control. The constructor applies the saved theme and UI
 * language, opens a size-capped log, registers itself in DataCenter and loads library data and
 * start-menu icons. It then wires visibility and selection handlers and groups buttons into lists
 * that later code walks in order. When the control loads, the Loaded handler runs
 * DoThingsWhenReadyToLoaded on the UI thread, which sets initial selection and focus, builds the
 * item source from GL_Items, asks the component loader for the sort mode and background setting,
 * and sizes buttons. It also starts two thread-pool tasks: one resolves launcher executable paths
 * from the registry, and one subscribes to WMI changes on the Uninstall key so each install or
 * uninstall re-runs that resolution. The launcher path fields are therefore written from
 * background threads while the UI thread may read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Windows.System;
using static SharedData.API;

using BitmapEncoder = System.Windows.Media.Imaging.BitmapEncoder;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        #region Variable
        private int last_focusIndex = 1;

        private int[] array_p1 = new int[] { 757, 164, 0, 0 };
        private int[] array_p2 = new int[] { 943, 164, 0, 0 };
        private int[] array_p3 = new int[] { 1129, 164, 0, 0 };
        private int[] array_p4 = new int[] { 1317, 164, 0, 0 };
        private int[] array_p5 = new int[] { 1504, 164, 0, 0 };
        private int[] array_p6 = new int[] { 1691, 164, 0, 0 };

        private int gPlatformFocusPosition = 1;

        private readonly int gLibraryItemFocusPosition = 1;
        /// <summary>
        /// Starts equal to its default of 1239, the second entry of the focus and unfocus location
        /// arrays; the loop default of 826 is their first entry.
        /// </summary>
        private double gLBLV1stPositionRecord = 1239;
        private double gLBLV1stPositionRecord_default = 1239;
        private double gLBLV1stPositionRecord_default_loop = 826;

        private readonly double sb_gl_animation_timer = 0.2;

        private readonly double sb_gl_animation_timer1 = 0.2;

        // Game Platform Data
        private readonly string programfilex86 = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
        private readonly string programfilex = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// Each launcher has a fallback executable path built from the Program Files folders when
        /// the field is initialised. CheckTheGamePlatformExePath replaces some of these with
        /// registry-derived paths, but only when the file it finds exists, so a missing launcher
        /// keeps the fallback.
        /// </summary>
        private string BattleNet_Url = "https://download.battle.net/";
        private string BattleNet_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Battle.net\\Battle.net.exe";
        private string BattleNetSetup_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\PELRAVEL\\PELRAVEL Center M\\Platform\\Battle.net\\Battle.net-Setup.exe";
        private string Steam_Url = "https://store.steampowered.com/about/";
        private string Steam_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Steam\\steam.exe";
        private string Epic_Url = "https://store.epicgames.com/en-US/download";
        private string Epic_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Epic Games\\Launcher\\Portal\\Binaries\\Win32\\EpicGamesLauncher.exe";
        /// <summary>
        /// Four fixed Epic candidates checked in this order by CheckTheGamePlatformExePath. The
        /// first one that exists overrides any path taken from the registry.
        /// </summary>
        private string Epic_Exe64 = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)}\\Epic Games\\Launcher\\Portal\\Binaries\\Win64\\EpicGamesLauncher.exe";
        private string Epic_Exe32 = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)}\\Epic Games\\Launcher\\Portal\\Binaries\\Win32\\EpicGamesLauncher.exe";
        private string Epic_86Exe64 = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Epic Games\\Launcher\\Portal\\Binaries\\Win32\\EpicGamesLauncher.exe";
        private string Epic_86Exe32 = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Epic Games\\Launcher\\Portal\\Binaries\\Win32\\EpicGamesLauncher.exe";
        private string EA_Url = "https://www.ea.com/ea-app";
        private string EA_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)}\\Electronic Arts\\EA Desktop\\EA Desktop\\EALauncher.exe";
        /// <summary>
        /// This path embeds one fixed package folder name, and CheckTheGamePlatformExePath has no
        /// registry lookup that replaces XBOX_Exe.
        /// </summary>
        private string XBOX_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)}\\WindowsApps\\Microsoft.GamingApp_2309.1001.3.0_x64__8wekyb3d8bbwe\\XboxPcApp.exe";
        private string XBOX_Url = "https://www.xbox.com";
        private string UbSoft_Url = "https://ubisoftconnect.com/";
        private string UbSoft_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\Ubisoft\\Ubisoft Game Launcher\\UbisoftConnect.exe";
        private string MSIAPP_Url = "https://www.vendor.example/Landing/appplayer";
        private string MSIAPP_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\BlueStacks X_pelravel5\\PELRAVEL App Player.exe";
        private string MSIAPP_Cn_Url = "https://www.vendor.example/Landing/appplayer";
        private string MSIAPP_Cn_Exe = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)}\\BlueStacks X_pelravel5_cn\\PELRAVEL App Player China.exe";

        /// <summary>
        /// All library data files sit in one folder under CommonApplicationData, which is shared by
        /// every user of the machine. The constructor reads pathOfDataFile as a UTF-8 JSON list of
        /// StarMenuData_Program entries.
        /// </summary>
        private readonly string pathOfDataFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofst.dat"}";
        private readonly string pathOfParseGameDataFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofpg.dat"}";
        private readonly string pathOfAPGDataFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofapg.dat"}";
        private readonly string pathOfRunTimeDataFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofabc.dat"}";
        private readonly string pathOfBSCloudFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofbsc.dat"}";
        private readonly string pathOfDeleteFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofdelete.dat"}";
        private readonly string pathOfRTDeleteFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"lofrtdelete.dat"}";

        /// <summary>
        /// The Screenshots and Captures subfolders of the current user's Pictures and Videos
        /// folders.
        /// </summary>
        private string userPicturePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)}\\Screenshots";
        private string userVideoPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyVideos)}\\Captures";

        private List<string> strtemplist = new List<string>();

        private List<Item> List_SaveGLData = new List<Item>();
        private BackgroundWorker save_worker = new BackgroundWorker();
        /// <summary>
        /// Configured and started in DoThingsWhenReadyToLoaded to run GetInstalledUWPList off the
        /// UI thread.
        /// </summary>
        private BackgroundWorker getUWPInstalled_worker = new BackgroundWorker();
        private BackgroundWorker save_adddelete_worker = new BackgroundWorker();
        private BackgroundWorker gameprofile_worker = new BackgroundWorker();
        private string xboxUWPFamilyName = "";
        private Key global_key = Key.Space;
        List<Item> manipulateItem = new List<Item>();
        /// <summary>
        /// Used when GL_Items has more than one entry; index 2 selects the third list item, and
        /// with one or no entries index 0 is used instead.
        /// </summary>
        private int lv_gl_default_focus_index = 2;
        private double animation_timer = 0.3;

        // Animation of sort moving to right
        private double[] array_gl_item_location_left = new double[] { 826, 1239, 1661.5, 2255, 2668, 3081, 3494, 3907 };
        // Animation of sort moving to left
        private double[] array_gl_item_location_right = new double[] { 413, 826, 1239, 1661.5, 2255, 2668, 3081, 3494 };
        // Default location
        private double[] array_gl_item_location_unfocus = new double[] { 826, 1239, 1652, 2065, 2478, 2891, 3304, 3717 };
        // Initial location
        private double[] array_gl_item_location_focus = new double[] { 826, 1239, 1661.5, 2255, 2668, 3081, 3494, 3907 };

        private double animation_moving_timer = 0.25;
        private double animation_moving_timer_BG = 0.2;

        private string pathOfDynamicBGLoopPlayFile = $"{Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\PELRAVEL\\NormeLor\\Game Library\\Data\\{"dbglp.dat"}";

        /// <summary>
        /// Flags and a saved id that coordinate background animation and reordering; each starts in
        /// its idle state.
        /// </summary>
        private bool bStartBGAnimation = true;
        private string strKeepOldSelectedId = "";
        private bool bBGAnimationCompleted = true;
        private string[] aryUIStyle = new string[] { "Resx_Skin_Dark", "Resx_Skin_Light" };
        private bool bReorderTheGameLibraryFinished = true;

        /// <summary>
        /// Both are re-entry guards: each is set false while its work runs and set back to true
        /// when the work finishes.
        /// </summary>
        private bool bInitialGLDone = true;
        private bool bLoadedDone = true;

        /// <summary>
        /// Starting at DateTime.MinValue means the time elapsed since this value is far larger than
        /// _scanCooldown, so nothing is held back before a first scan.
        /// </summary>
        private DateTime _lastScanTime = DateTime.MinValue;
        private readonly TimeSpan _scanCooldown = TimeSpan.FromSeconds(30); // 30 秒冷卻

        /// <summary>
        /// Same MinValue start, so any elapsed-time check against joystick input begins from a very
        /// large gap.
        /// </summary>
        private DateTime _lastJoystickInput = DateTime.MinValue;
        #endregion Variable
        public UserControl1()
        {
            // Must run first, because every later line reaches named XAML elements that
            // InitializeComponent creates.
            InitializeComponent();
            // UI initialization

            SharedData.Localization.ChangeToCurrentUILanguage(this);

            // Only the Dark value swaps layout resources. The Light branch only writes to the
            // console, and any other value keeps the XAML defaults.
            SharedData.API.CustomTheme m_lastTheme = SharedData.API.GetTheme();
            if (m_lastTheme == SharedData.API.CustomTheme.Light)
            {
                Console.WriteLine($"Dark UI.");
            }
            else if (m_lastTheme == SharedData.API.CustomTheme.Dark)
            {
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", $"Resx_Skin_{SharedData.API.GetTheme()}", this);
            }

            // Every method here writes through LoggerToFile, so it is assigned before
            // LoadingNecessaryData and before any handler can fire.
            LoggerToFile = new Logger($"PELRAVEL\\NormeLor\\Game Library", "PELRAVEL_GameLibrary.log", 20971520);//20MB

            // The returned task is discarded, so logging never blocks the constructor and any
            // write failure goes unobserved here.
            _ = LoggerToFile.WriteAsync($"Star to log...");

            // The main window creates this control itself; registering it here lets the loader's
            // commands (and MainEntry, which then creates no second control) reach the one shown.
            DataCenter.myUc1 = this;

            // There is no try block around this call. If LoadingNecessaryData throws, the flag
            // stays false and the exception leaves the constructor.
            if (bInitialGLDone)
            {
                bInitialGLDone = false;
                LoadingNecessaryData();
                _ = LoggerToFile.WriteAsync($"Finish the LoadingNecessaryData()");
                bInitialGLDone = true;
            }

            btn_pf_zoomout.GotFocus += Btn_pf_zoomout_GotFocus;
            uc_gl_itemcontrols.SelectionChanged += Uc_gl_itemcontrols_SelectionChanged;


            // A missing data file is skipped silently. A read error or malformed JSON is logged,
            // and the constructor carries on without icons.
            try
            {
                if (File.Exists(pathOfDataFile))
                {
                    List<StarMenuData_Program> r_object =
                                JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(pathOfDataFile, Encoding.UTF8));
                    GetIcon(r_object);
                }

            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"Get SM list failed: {ex.Message}");
            }

            // Handlers are attached after the data load, so visibility changes caused by loading
            // do not reach them.
            uc_gamelibrary.IsVisibleChanged += Uc_gamelibrary_IsVisibleChanged;
            uc_gameprofile.IsVisibleChanged += Uc_gameprofile_IsVisibleChanged;
            uc_gl_grid_sortby.IsVisibleChanged += Uc_gl_grid_sortby_IsVisibleChanged;
            uc_gl_grid_delete.IsVisibleChanged += Uc_gl_grid_delete_IsVisibleChanged;
            uc_gl_grid_addgame.IsVisibleChanged += Uc_gl_grid_addgame_IsVisibleChanged;
            uc_gp_grid_delete.IsVisibleChanged += Uc_gp_grid_delete_IsVisibleChanged;
            uc_gp_mg_grid_select_media.IsVisibleChanged += Uc_gp_mg_grid_select_media_IsVisibleChanged;
            uc_gp_mgallery.IsVisibleChanged += Uc_gp_mgallery_IsVisibleChanged;
            uc_gp_marco.IsVisibleChanged += Uc_gp_marco_IsVisibleChanged;
            uc_gl_grid_addgame_warning_message.IsVisibleChanged += Uc_gl_grid_addgame_warning_message_IsVisibleChanged;
            uc_gp_gi_gamecover_default_radiobtn.Click += Uc_gp_gi_gamecover_default_radiobtn_Click;
            uc_gp_gi_gamecover_custom_radiobtn.Click += Uc_gp_gi_gamecover_custom_radiobtn_Click;
            uc_gp_gi_bgsetting_default_radiobtn.Click += Uc_gp_gi_bgsetting_default_radiobtn_Click;
            uc_gp_gi_bgsetting_custom_radiobtn.Click += Uc_gp_gi_bgsetting_custom_radiobtn_Click;
            listView_GL.SelectionChanged += ListView_GL_SelectionChanged;
            listView_GL.IsKeyboardFocusWithinChanged += GL_LV_Container_IsKeyboardFocusWithinChanged;
            itemcontrol_m1.SelectionChanged += Itemcontrol_m1_SelectionChanged;
            itemcontrol_m2.SelectionChanged += Itemcontrol_m2_SelectionChanged;
            uc_gl_nogame_show_btn.Click += Uc_gl_nogame_show_btn_Click;

            // A DispatcherTimer ticks on the UI thread, so its handler can touch controls
            // directly. It is created here but not started; DoThingsWhenReadyToLoaded may stop it.
            dt_bg_dynamic_custom_timer = new DispatcherTimer();
            dt_bg_dynamic_custom_timer.Interval = TimeSpan.FromSeconds(30);
            dt_bg_dynamic_custom_timer.Tick += Dt_bg_dynamic_custom_timer_Tick;

            // 儲存多個 Platform 按鈕
            GPButtonList = new List<System.Windows.Controls.Button>()
            {
                btn_gp_steam,
                btn_gp_ubisoft,
                btn_gp_xbox,
                btn_gp_epic,
                btn_gp_battlenet,
                btn_gp_msiapp,
            };

            // Order matters: uc_gl_btn_delete must come before uc_gl_btn_delete_gl, because the
            // width loop copies the former's width into the latter.
            GLButtonList = new List<System.Windows.Controls.Button>()
            {
                uc_gl_btn_background,
                uc_gl_btn_delete,
                uc_gl_btn_addgame,
                uc_gl_btn_scan,
                uc_gl_btn_delete_gl
            };

            // List order follows the loader's sort-mode codes mapped in DoThingsWhenReadyToLoaded:
            // code 0 is rpg, 1 natz, 2 nzta, 3 radd and 4 gp.
            GLSortbyRadioBtnsList = new List<System.Windows.Controls.RadioButton>()
            {
                uc_gl_sortby_rpg,
                uc_gl_sortby_natz,
                uc_gl_sortby_nzta,
                uc_gl_sortby_radd,
                uc_gl_sortby_gp
            };

            GPMainRadioBtnsList = new List<System.Windows.Controls.RadioButton>()
            {
                radiobtn_gameinfo,
                radiobtn_marco,
                radiobtn_mgallery
            };

            // WPF raises Loaded each time the control enters the visual tree. bLoadedDone is
            // restored before the handler returns, so it only blocks re-entry during one call, and
            // a later Loaded event runs the whole sequence again.
            this.Loaded += (s, e) =>
            {
                try
                {
                    if (bLoadedDone)
                    {
                        bLoadedDone = false;
                        _ = LoggerToFile.WriteAsync($"Loaded event...");
                        DoThingsWhenReadyToLoaded();
                        _ = LoggerToFile.WriteAsync($"DoThingsWhenReadyToLoaded() done");

                        // Registry and file checks run on the thread pool and are not awaited, so
                        // Loaded returns before the launcher paths are resolved.
                        Task.Run(() =>
                        {
                            CheckTheGamePlatformExePath();
                        });

                        // Sets up the WMI subscription off the UI thread; creating a
                        // ManagementEventWatcher can take time.
                        Task.Run(() =>
                        {
                            RegistryWMIMonitoring();
                        });

                        bLoadedDone = true;
                    }

                }
                catch (Exception ex)
                {
                    // Resetting the flag here lets a later Loaded event retry after a failure.
                    _ = LoggerToFile.WriteAsync($"Loaded event failed: {ex.Message}");
                    bLoadedDone = true;
                }
            };
        }

        /// <summary>
        /// Subscribes to WMI notifications for the HKLM Uninstall key. Installers and uninstallers
        /// write under this key, so its changes serve as the signal to re-detect launchers.
        /// </summary>
        private void RegistryWMIMonitoring()
        {
            // Backslashes inside a WQL string literal must be escaped; the verbatim C# string
            // passes both characters of each pair through unchanged.
            string query = @"SELECT * FROM RegistryKeyChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall'";

            try
            {
                // The watcher is held only by this local variable. Once Start succeeds, events
                // arrive on a WMI thread until the process ends, since nothing here stops it.
                ManagementEventWatcher watcher = new ManagementEventWatcher(new WqlEventQuery(query));
                watcher.EventArrived += OnRegistryChange;
                watcher.Start();
            }
            catch (Exception e)
            {
                // A failure here, for example when WMI is unavailable, is only logged, and
                // launchers are then detected just once at load.
                _ = LoggerToFile.WriteAsync($"Error: {e.Message}");
            }
        }

        /// <summary>
        /// EventArrived is raised on a WMI worker thread, not the UI thread, so this handler only
        /// logs and passes the work on.
        /// </summary>
        private void OnRegistryChange(object sender, EventArrivedEventArgs e)
        {
            _ = LoggerToFile.WriteAsync($"Change detected in Installed Programs registry key!");
            // 在這裡執行您希望觸發的操作
            TriggerAction();
        }

        /// <summary>
        /// Every registry change queues a new scan. Bursts of changes can start scans that overlap,
        /// each writing the same path fields.
        /// </summary>
        private void TriggerAction()
        {
            Task.Run(() =>
            {
                CheckTheGamePlatformExePath();
            });


        }
        /// <summary>
        /// Reads one registry value per launcher and keeps the default path unless a file at the
        /// derived path exists. Each launcher has its own try block, so a missing key or bad value
        /// for one does not stop the rest. The GOG and Rockstar lookups only log; no field stores
        /// their paths.
        /// </summary>
        private void CheckTheGamePlatformExePath()
        {
            string strSteamPath = "";
            string strEpicPath = "";
            string strUBISOFTPath = "";
            string strEAPath = "";
            string strBattleNetPath = "";
            string strGOGPath = "";
            string strRockStarGamePath = "";

            // steam
            try
            {
                // The registry value can use forward slashes. For example,
                // c:/games/steam/steam.exe is turned into c:\games\steam\steam.exe before the
                // existence check.
                strSteamPath = SharedData.API.GetRegValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamExe", "").ToString();

                if (!string.IsNullOrEmpty(strSteamPath))
                {
                    strSteamPath = strSteamPath.Replace("/", "\\");
                }

                // File.Exists returns false for an empty string, so a missing registry value
                // leaves Steam_Exe unchanged.
                if (File.Exists(strSteamPath))
                {
                    Steam_Exe = strSteamPath;
                }

                _ = LoggerToFile.WriteAsync($"SteamPath install path: {Steam_Exe}.");

            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"SteamPath GetRegValue failed: {ex.Message}, default: {Steam_Exe}, registry: {strSteamPath}");
            }

            // epic
            try
            {
                // INSTALLDIR is the install root, so both binary folders are tried, with Win64
                // preferred over Win32.
                strEpicPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EpicGames\Unreal Engine", "INSTALLDIR", "").ToString();

                if (!string.IsNullOrEmpty(strEpicPath))
                {
                    string fullPath64 = Path.Combine(strEpicPath, @"Launcher\Portal\Binaries\Win64\EpicGamesLauncher.exe");
                    string fullPath32 = Path.Combine(strEpicPath, @"Launcher\Portal\Binaries\Win32\EpicGamesLauncher.exe");
                    if (File.Exists(fullPath64))
                    {
                        strEpicPath = fullPath64;
                        Epic_Exe = strEpicPath;
                    }
                    else if (File.Exists(fullPath32))
                    {
                        strEpicPath = fullPath32;
                        Epic_Exe = strEpicPath;
                    }

                    // These fixed candidates are checked after the registry-derived path. When one
                    // exists it replaces that path, and the whole block runs only when the
                    // registry value is non-empty.
                    if (File.Exists(Epic_Exe64))
                    {
                        Epic_Exe = Epic_Exe64;
                    }
                    else if (File.Exists(Epic_Exe32))
                    {
                        Epic_Exe = Epic_Exe32;
                    }
                    else if (File.Exists(Epic_86Exe64))
                    {
                        Epic_Exe = Epic_86Exe64;
                    }
                    else if (File.Exists(Epic_86Exe32))
                    {
                        Epic_Exe = Epic_86Exe32;
                    }

                    _ = LoggerToFile.WriteAsync($"strEpicPath install path: {Epic_Exe}.");

                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strEpicPath GetRegValue failed: {ex.Message}, default: {Epic_Exe}, registry: {strEpicPath}");
            }

            // UBISOFT
            try
            {
                // InstallDir is a folder, so the executable name is appended before the existence
                // check.
                strUBISOFTPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ubisoft\Launcher", "InstallDir", "").ToString();

                if (!string.IsNullOrEmpty(strUBISOFTPath))
                {
                    strUBISOFTPath = Path.Combine(strUBISOFTPath, "UbisoftGameLauncher.exe");

                    if (File.Exists(strUBISOFTPath))
                    {
                        UbSoft_Exe = strUBISOFTPath;
                    }

                    _ = LoggerToFile.WriteAsync($"strUBISOFTPath install path: {UbSoft_Exe}.");

                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strUBISOFTPath GetRegValue failed: {ex.Message}, default: {UbSoft_Exe}, registry: {strUBISOFTPath}");
            }

            // EA
            try
            {
                // ClientPath already holds the full executable path, so it is checked as is.
                strEAPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Electronic Arts\EA Desktop", "ClientPath", "").ToString();

                if (!string.IsNullOrEmpty(strEAPath))
                {

                    if (File.Exists(strEAPath))
                    {
                        EA_Exe = strEAPath;
                    }

                    _ = LoggerToFile.WriteAsync($"strEAPath install path: {EA_Exe}.");

                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strEAPath GetRegValue failed: {ex.Message}, default: {EA_Exe}, registry: {strEAPath}");
            }

            // BattleNet
            try
            {
                // ApplicationIcon holds an icon reference in the form "path",index. Splitting at
                // the first comma and trimming quotes turns "C:\BN\Battle.net.exe",0 into
                // C:\BN\Battle.net.exe.
                strBattleNetPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Blizzard Entertainment\Battle.net\Capabilities", "ApplicationIcon", "").ToString();

                if (!string.IsNullOrEmpty(strBattleNetPath))
                {
                    string exePath = strBattleNetPath.Split(',')[0].Trim('"');

                    if (File.Exists(exePath))
                    {
                        BattleNet_Exe = exePath;
                    }

                    _ = LoggerToFile.WriteAsync($"strBattleNetPath install path: {BattleNet_Exe}.");

                }

                // This second lookup runs after the icon-based one, so when both give existing
                // files the InstallPath result is what BattleNet_Exe ends up holding.
                strBattleNetPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Blizzard Entertainment\Battle.net", "InstallPath", "").ToString();

                if (!string.IsNullOrEmpty(strBattleNetPath))
                {
                    string fullPath = Path.Combine(strBattleNetPath, "Battle.net.exe");
                    if (File.Exists(fullPath))
                    {
                        BattleNet_Exe = fullPath;
                    }

                    _ = LoggerToFile.WriteAsync($"strBattleNetPath install path: {BattleNet_Exe}.");

                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strBattleNetPath GetRegValue failed: {ex.Message}, default: {BattleNet_Exe}, registry: {strBattleNetPath}");
            }

            // GOG Galaxy
            try
            {
                // Detection only: the result is logged and not stored.
                strGOGPath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\GOG.com\GalaxyClient\paths", "client", "").ToString();

                if (!string.IsNullOrEmpty(strGOGPath) && File.Exists(strGOGPath))
                {
                    _ = LoggerToFile.WriteAsync($"strGOGPath install path: {strGOGPath}.");
                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strGOGPath GetRegValue failed: {ex.Message}, default: null, registry: {strGOGPath}");
            }

            // Rockstar Games
            try
            {
                // The launcher file name is appended to InstallFolder, and only its existence is
                // logged.
                strRockStarGamePath = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Rockstar Games\Launcher", "InstallFolder", "").ToString();

                if (!string.IsNullOrEmpty(strRockStarGamePath))
                {
                    string fullPath = Path.Combine(strRockStarGamePath, "Launcher.exe");
                    if (File.Exists(fullPath))
                    {
                        _ = LoggerToFile.WriteAsync($"strRockStarGamePath install path: {fullPath}.");
                    }
                }
            }
            catch (Exception ex)
            {
                _ = LoggerToFile.WriteAsync($"strRockStarGamePath GetRegValue failed: {ex.Message}, default: null, registry: {strRockStarGamePath}");
            }
        }

        /// <summary>
        /// Runs on the UI thread from the Loaded handler, after the constructor has loaded GL_Items
        /// and set up the button lists.
        /// </summary>
        private void DoThingsWhenReadyToLoaded()
        {
            InitialControlHeightForHigherResolutionPanel();

            _ = LoggerToFile.WriteAsync($"InitialControlHeightForHigherResolutionPanel() done");

            // With zero or one library entry the first row is selected; otherwise the row at
            // lv_gl_default_focus_index (2) is selected.
            if (GL_Items.Count <= 1 && listView_GL != null)
            {
                // Give the 1st item the current focus
                listView_GL.SelectedIndex = 0;
            }
            else
            {
                // Give the 'default_focus_index' item the current focus
                listView_GL.SelectedIndex = lv_gl_default_focus_index;
            }

            // Add sound effect in item selection changed event
            InitialSelectedIndexLVItem();

            // The focus step repeats the same count test. ContainerFromIndex returns null when no
            // container has been generated yet for that row, and in that case focusing is skipped.
            if (GL_Items.Count <= 1 && listView_GL != null)
            {
                if (listView_GL.ItemContainerGenerator.ContainerFromIndex(0) is System.Windows.Controls.ListViewItem tempItem)
                {
                    tempItem.Focus();
                }
                // With one entry or none, the second-stage focus grids are hidden.
                grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
            }
            else
            {
                (listView_GL.ItemContainerGenerator.ContainerFromIndex(lv_gl_default_focus_index) as System.Windows.Controls.ListViewItem)?.Focus();
            }

            _ = LoggerToFile.WriteAsync($"InitialSelectedIndexLVItem() done");

            // Builds the item-control source from GL_Items without the placeholder entries. The
            // try block leaves glItems as it was if the filtering throws.
            if (GL_Items.Count > 1)
            {
                List<Item> tempitem = GL_Items.ToList();

                List<Item> distinctItems = GL_Items.ToList();

                try
                {
                    // With five or more entries, duplicates are removed through Distinct, and
                    // every entry coded "game library" or "add game" is dropped wherever it sits.
                    // With two to four entries, the first and last are dropped by position without
                    // checking codes; for example [game library, A, add game] becomes [A].
                    if (GL_Items.Count >= 5)
                    {
                        // Remove Duplicate
                        distinctItems = distinctItems.Distinct().ToList();

                        // Remove the game library and add game entries
                        distinctItems.RemoveAll(r => r.IdentificationCode == "game library" || r.IdentificationCode == "add game");

                        glItems = new ObservableCollection<Item>(distinctItems);
                    }
                    else
                    {
                        tempitem.RemoveAt(tempitem.Count - 1);
                        tempitem.RemoveAt(0);
                        glItems = new ObservableCollection<Item>(tempitem);
                    }
                }
                catch (Exception)
                {

                }

                // Items.Clear throws in WPF while ItemsSource is set, so the catch clears
                // ItemsSource instead before the new source is assigned.
                if (uc_gl_itemcontrols.Items != null)
                {
                    try
                    {
                        uc_gl_itemcontrols.Items.Clear();
                    }
                    catch (Exception r)
                    {
                        _ = LoggerToFile.WriteAsync($"{r.Message}.");
                        uc_gl_itemcontrols.ItemsSource = null;
                    }
                }
                uc_gl_itemcontrols.DataContext = glItems;
                uc_gl_itemcontrols.ItemsSource = glItems;

                // Calling to GL to get Sort Mode when loaded
                try
                {
                    // SendData is a synchronous round trip to the component loader. The reply "0"
                    // to "4" checks the matching sort radio button, any other reply checks the
                    // first, and an exception is logged and leaves the current checks as they are.
                    byte[] temp0 = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLSortMode"));
                    string temp1 = Encoding.UTF8.GetString(temp0);
                    _ = LoggerToFile.WriteAsync($"Sync the sort mode: {temp1}");

                    // Sync with GL ini file
                    switch (temp1)
                    {
                        case "0":
                            uc_gl_sortby_rpg.IsChecked = true;
                            break;
                        case "1":
                            uc_gl_sortby_natz.IsChecked = true;
                            break;
                        case "2":
                            uc_gl_sortby_nzta.IsChecked = true;
                            break;
                        case "3":
                            uc_gl_sortby_radd.IsChecked = true;
                            break;
                        case "4":
                            uc_gl_sortby_gp.IsChecked = true;
                            break;
                        default:
                            uc_gl_sortby_rpg.IsChecked = true;
                            break;
                    }
                }
                catch (Exception tex)
                {
                    _ = LoggerToFile.WriteAsync($"{tex.Message}.");
                }
            }

            // The add-game list binds to AddGameItems regardless of library size.
            listbox_addgame.DataContext = AddGameItems;
            listbox_addgame.ItemsSource = AddGameItems;

            #region Load
            // DoWork runs GetInstalledUWPList on a thread-pool thread. CancelAsync is called right
            // after RunWorkerAsync, so CancellationPending is normally already true when the list
            // call returns; the run is then marked cancelled, and RunWorkerCompleted sees
            // Cancelled and logs.
            getUWPInstalled_worker.WorkerSupportsCancellation = true;
            getUWPInstalled_worker.DoWork += (s, e) =>
            {
                try
                {
                    GetInstalledUWPList();
                    e.Result = true;

                    if (getUWPInstalled_worker.CancellationPending)
                    {
                        LoggerToFile.WriteAsync($"Get UWP installed worker cancelled.");
                        // Setting e.Cancel makes RunWorkerCompleted report Cancelled as true;
                        // reading e.Result in that case would throw.
                        e.Cancel = true;
                    }
                }
                catch (Exception tex)
                {
                    LoggerToFile.WriteAsync($"Get UWP installed worker failed: {tex.Message}");
                    e.Result = false;
                    e.Cancel = false;
                }
            };

            getUWPInstalled_worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Cancelled)
                {
                    LoggerToFile.WriteAsync($"Get UWP installed worker success.");
                }
            };

            // RunWorkerAsync throws InvalidOperationException if the worker is still busy from an
            // earlier Loaded, and the empty catch absorbs that.
            try
            {
                getUWPInstalled_worker.RunWorkerAsync();
                getUWPInstalled_worker.CancelAsync();
            }
            catch (Exception)
            {
            }
            #endregion Load

            #region MainWindowsCall
            // The pipe connection result is only logged; the sequence continues whether or not it
            // connected.
            bool connectedPipeSuccess = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            _ = LoggerToFile.WriteAsync($"NativeNamedPipeClient.ConnectNamedPipeServer: {connectedPipeSuccess.ToString()}");

            // MainWindow can be null at this point, and then the window state and visibility
            // handlers are not attached.
            var win = Application.Current.MainWindow;
            if (win != null)
            {
                win.StateChanged += MainWindows_StateChanged;
                win.IsVisibleChanged += MainWindows_IsVisibleChanged;
            }
            #endregion MainWindowsCall
            // Writes GameLaunch = "0" under the HKLM WOW6432Node key through the pipe client. The
            // result is only logged.
            bool bWritedRegistry = NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKey_Local_Machine,
                                                                                            @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "0");
            _ = LoggerToFile.WriteAsync($"Write registry GameLaunch: {bWritedRegistry.ToString()}");

            _ = LoggerToFile.WriteAsync($"AssignBackgroundPicture() done");

            // Calling to GL to get the individual background setting when loaded
            #region IndividualBGTemplate
            try
            {
                // Reply "0" selects individual backgrounds. Reply "1" selects universal
                // backgrounds only if the item control has entries; with none it falls back to
                // individual, stops the dynamic-background timer and sends
                // SetGLIndividualBGSetting :0 so the stored setting matches. Any other reply, or
                // an exception, leaves individual selected or unchanged.
                byte[] temp0 = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                string temp1 = Encoding.UTF8.GetString(temp0);
                _ = LoggerToFile.WriteAsync($"Sync the sort mode: {temp1}");

                // Sync with GL ini file
                if (temp1 == "0")
                {
                    IndividualBackgroundRadioButton.IsChecked = true;
                }
                else if (temp1 == "1")
                {
                    if (uc_gl_itemcontrols.Items.Count == 0)
                    {
                        dt_bg_dynamic_custom_timer.Stop();
                        IndividualBackgroundRadioButton.IsChecked = true;
                        DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes($"SetGLIndividualBGSetting :0"));
                    }
                    else
                    {
                        UniversalBackgroundRadioButton.IsChecked = true;
                    }
                }
                else
                {
                    IndividualBackgroundRadioButton.IsChecked = true;
                }
            }
            catch
                (Exception)
            {

            }
            #endregion IndividualBGTemplate

            // Runs after the background radio buttons are set, so it sees the chosen background
            // mode.
            AssignCustomBGPicture();

            _ = LoggerToFile.WriteAsync($"AssignCustomBGPicture() done");

            // 取得大按鈕的寬度
            double maxWidthKey = 0;

            try
            {
                // Measure and Arrange force a layout pass so ActualWidth is known before normal
                // layout. A button narrower than 220 gets Width 220, and uc_gl_btn_delete_gl then
                // copies uc_gl_btn_delete's Width. If delete measures 180, both become 220. If
                // delete measures 260, its Width stays unset (NaN), so delete_gl also gets NaN and
                // sizes to its content.
                foreach (System.Windows.Controls.Button button in GLButtonList)
                {
                    // 強制渲染
                    button.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    button.Arrange(new Rect(0, 0, button.DesiredSize.Width, button.DesiredSize.Height));
                    // ActualWidth is read before UpdateLayout, so the 220 check uses the width
                    // from the forced Arrange above.
                    double width = button.ActualWidth;

                    button.UpdateLayout();
                    if (width < 220)
                    {
                        button.Width = 220;
                    }

                    if (button.Name == "uc_gl_btn_delete")
                    {
                        maxWidthKey = button.Width;
                    }

                    if (button.Name == "uc_gl_btn_delete_gl")
                    {
                        button.Width = maxWidthKey;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any failure in the width loop is swallowed, so this line is always reached once the
            // earlier steps have not thrown.
            _ = LoggerToFile.WriteAsync($"Finish Loaded...");
        }
    }

}
