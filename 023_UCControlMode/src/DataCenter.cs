/*
 * Shared state for a control-mode UI component: one static class holds the screen and window
 * references, device communicator, the current profile and mode, editing flags and key-image
 * tables, and loads the model name, screen size, language and theme resources. Logging writes to a
 * file named after the component and the current day. Registry lookups under the local machine
 * hive can override the display language and theme before their XAML dictionaries are merged into
 * the application resources. The data-contract classes describe a control profile whose short
 * member names are its serialized keys, and API_JSON converts any such type to and from UTF-8
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;
using System.IO;
using System.Management;
using Microsoft.Win32;
using SharedData;
using System.Text;
using System.Runtime.InteropServices;

namespace UC_ControlMode
{
    /// <summary>
    /// Static members are initialized in textual order when the class is first touched, so the
    /// communicator, the mode holder and the theme string exist before any screen reads them.
    /// </summary>
    public static class DataCenter
    {
        /// <summary>
        /// Prefix of each log file name, as in "ControlMode_&lt;yyyy-MM-dd&gt;.log".
        /// </summary>
        public static string ComponentName = "ControlMode";

        public static ComponentLoader componentLoader;

        /// <summary>
        /// GEOCLASS_NATION asks GetUserGeoID for a nation-level geo id, and GEO_ISO2 asks
        /// GetGeoInfo for that id's two-letter code.
        /// </summary>
        internal const int GEOCLASS_NATION = 16;
        internal const int GEO_FRIENDLYNAME = 8;
        internal const int GEO_ISO2 = 4;
        [DllImport("kernel32.dll")]
        internal static extern int GetUserGeoID(int GeoClass);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);

        /// <summary>
        /// Rolls over to a new file on the first entry of each day, then appends the line through
        /// the shared writer.
        /// </summary>
        public static void Log(string log)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // The date is matched as a substring of the current file name, so a file from an
            // earlier day, or any name without today's date, causes a switch before writing.
            if (!LogToFile.GetFilename().Contains(today))
            {
                LogToFile.SetFilename($"{ComponentName}_{today}.log");
            }
            LogToFile.WriteLine(log);
        }

        /// <summary>
        /// Tries the user's geo id first, then the "Nation" value under the current user's
        /// International\Geo key. Returns the two-letter code from whichever works first, "Unknown"
        /// when neither yields a code, or an error message string when an exception is thrown.
        /// </summary>
        internal static string GetWindowsCountryCode()
        {
            try
            {
                // Method 1: Using the user's geo ID (Primary Method)
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                if (geoId != 0)
                {
                    // Ten characters leave room for a two-letter code and its terminator.
                    // GetGeoInfo returns the number of characters written, and zero when it fails.
                    StringBuilder countryCode = new StringBuilder(10);
                    if (GetGeoInfo(geoId, GEO_ISO2, countryCode, countryCode.Capacity, 0) != 0)
                    {
                        return countryCode.ToString(); // Two-letter ISO country code
                    }
                }

                // Method 2: Fallback using Registry
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
                {
                    // The key or the value may be absent. In either case, or when the value does
                    // not parse as an integer, the method falls through to "Unknown".
                    if (key != null)
                    {
                        var value = key.GetValue("Nation");
                        if (value != null && int.TryParse(value.ToString(), out int nationId))
                        {
                            StringBuilder countryCode = new StringBuilder(10);
                            if (GetGeoInfo(nationId, GEO_ISO2, countryCode, countryCode.Capacity, 0) != 0)
                            {
                                return countryCode.ToString(); // Two-letter ISO country code
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive this text, not an exception, so a returned value is not always a
                // two-letter code.
                return "An error occurred: " + ex.ToString();
            }

            return "Unknown"; // Return unknown if no method succeeds
        }

        /// <summary>
        /// Created when the class is initialized, so every screen shares this one instance.
        /// </summary>
        public static DeviceCommunicator _communicator = new DeviceCommunicator();

        /// <summary>
        /// References to the control screens and editor windows start as null. Code that reaches
        /// another screen through them must handle the case where that screen has not been created
        /// yet.
        /// </summary>
        public static UC_Entry _UC_Entry = null;
        public static UC_KeyMapping _UC_KeyMapping = null;
        public static UC_Stick _UC_Stick = null;
        public static UC_Trigger _UC_Trigger = null;
        public static UC_Vibration _UC_Vibration = null;
        public static UC_Macro _UC_Macro = null;
        public static UC_CombinationKeys _UC_CombinationKeys = null;
        public static UC_Calibration _UC_Calibration = null;
        public static UC_Gyro _UC_Gyro = null;
        public static Window_KeyMappingSettings _KeyMappingSettings = null;
        public static Window_KeyMappingSettingsV2 _KeyMappingSettingsV2 = null;
        public static Window_MacroEditor _MacroEditor = null;
        public static Window_MacroSettings _MacroSettings = null;
        public static Window_MacroDelete _MacroDelete = null;

        /// <summary>
        /// Stays null until a profile is assigned, so readers must check it before use.
        /// </summary>
        public static ControlProfile controlProfile = null;
        /// <summary>
        /// Created at initialization so bindings can subscribe to its PropertyChanged event before
        /// any mode is set.
        /// </summary>
        public static ControlModeValue controlMode = new ControlModeValue();

        /// <summary>
        /// WMI event watchers, null until created and started.
        /// </summary>
        public static ManagementEventWatcher Watcher_ControlModeUserSet = null;
        public static ManagementEventWatcher Watcher_AutoSwitchMode = null;
        public static ManagementEventWatcher Watcher_MKeysFunctionUserSet = null;

        /// <summary>
        /// Starts from the UI culture's LCID, for example 1033 for en-US. LoadResourceDictionary
        /// may replace it with the DisplayLCID registry value.
        /// </summary>
        public static int CurrentLCID = System.Globalization.CultureInfo.CurrentUICulture.LCID;
        /// <summary>
        /// Computed once at initialization, then computed again and possibly overridden from the
        /// registry in LoadResourceDictionary.
        /// </summary>
        public static string str_CurrentTheme = SharedData.API.GetTheme() == SharedData.API.CustomTheme.Light ? "Light" : "Dark";
        /// <summary>
        /// The values str_CurrentTheme holds, compared by name.
        /// </summary>
        public enum Theme { Light, Dark }

        #region Flags - KeyMapping V2
        /// <summary>
        /// Process-wide progress flags for recording and calibration. The *_Done flags track which
        /// input parts have finished.
        /// </summary>
        public static bool isRecording = false;
        public static bool isCalibrating = false;
        public static bool isCalibratiionFinish = false;
        public static bool isMotion_Done = false;
        public static bool isLS_Done = false;
        public static bool isRS_Done = false;
        public static bool isLT_Done = false;
        public static bool isRT_Done = false;
        /// <summary>
        /// -1 lies outside every list index, so it serves as the initial "nothing selected" value
        /// for the edit and delete targets.
        /// </summary>
        public static int editIndex = -1;
        public static int deleteIndex = -1;
        /// <summary>
        /// Defaults to 7 until LoadScreenSize sets it to 7 or 8.
        /// </summary>
        public static int screenSize = 7;
        /// <summary>
        /// Values of screenSize (diagonal in inches) under the names the screens compare with.
        /// </summary>
        public static class ScreenSize
        {
            public const int Inch8 = 8;
            public const int Display8Inch = Inch8;
        }
        /// <summary>
        /// Negative until a firmware version is stored.
        /// </summary>
        public static double firmwareVerion = -1.0;
        #endregion

        #region Flags - Reset Command
        /// <summary>
        /// Details of the key chosen for the reset command, empty until one is selected.
        /// </summary>
        public static string str_SelectKey = string.Empty;
        public static string str_SelectKeyName = string.Empty;
        public static string str_SelectKeyStatus = string.Empty;
        public static string str_SelectKeyImg = string.Empty;
        #endregion
        /// <summary>
        /// Stays Unknown until LoadModelName finds a known model code.
        /// </summary>
        public static eModelName currentModel = eModelName.Unknown;

        #region Key Mapping Images
        /// <summary>
        /// Maps key codes to image file names. Keys are typed as object but every entry is a
        /// string, so only an equal string finds an image, and an enum or other type with the same
        /// text does not.
        /// </summary>
        public static readonly Dictionary<object, string> KeyImageMaps = new Dictionary<object, string>()
        {
            { "CRO", "ic_key_A.png" },
            { "CIR", "ic_key_B.png" },
            { "SQU", "ic_key_X.png" },
            { "TRI", "ic_key_Y.png" },
            { "L1", "ic_key_L1.png" },
            { "R1", "ic_key_R1.png" },
            { "L3", "ic_key_stick_click_L.png" },
            { "R3", "ic_key_stick_click_R.png" },
            { "Up", "ic_key_dpad_up.png" },
            { "Down", "ic_key_dpad_down.png" },
            { "Left", "ic_key_dpad_left.png" },
            { "Right", "ic_key_dpad_right.png" },
            { "LSUp", "ic_key_stick_L_up.png" },
            { "LSDown", "ic_key_stick_L_down.png" },
            { "LSLeft", "ic_key_stick_L_left.png" },
            { "LSRight", "ic_key_stick_L_right.png" },
            { "LSUpLeft", "ic_key_stick_L_up_left.png" },
            { "LSUpRight", "ic_key_stick_L_up_right.png" },
            { "LSDownLeft", "ic_key_stick_L_down_left.png" },
            { "LSDownRight", "ic_key_stick_L_down_right.png" },
            { "RSUp", "ic_key_stick_R_up.png" },
            { "RSDown", "ic_key_stick_R_down.png" },
            { "RSLeft", "ic_key_stick_R_left.png" },
            { "RSRight", "ic_key_stick_R_right.png" },
            { "RSUpLeft", "ic_key_stick_R_up_left.png" },
            { "RSUpRight", "ic_key_stick_R_up_right.png" },
            { "RSDownLeft", "ic_key_stick_R_down_left.png" },
            { "RSDownRight", "ic_key_stick_R_down_right.png" },
            { "L2", "ic_key_L2.png" },
            { "R2", "ic_key_R2.png" },
            { "STA", "ic_key_menu.png" },
            { "SEL", "ic_key_viewkey.png" },
        };

        /// <summary>
        /// Matches KeyImageMaps except for STA and SEL, which point to the "_8" menu and view
        /// images.
        /// </summary>
        public static readonly Dictionary<object, string> KeyImageMaps_8inch = new Dictionary<object, string>()
        {
            { "CRO", "ic_key_A.png" },
            { "CIR", "ic_key_B.png" },
            { "SQU", "ic_key_X.png" },
            { "TRI", "ic_key_Y.png" },
            { "L1", "ic_key_L1.png" },
            { "R1", "ic_key_R1.png" },
            { "L3", "ic_key_stick_click_L.png" },
            { "R3", "ic_key_stick_click_R.png" },
            { "Up", "ic_key_dpad_up.png" },
            { "Down", "ic_key_dpad_down.png" },
            { "Left", "ic_key_dpad_left.png" },
            { "Right", "ic_key_dpad_right.png" },
            { "LSUp", "ic_key_stick_L_up.png" },
            { "LSDown", "ic_key_stick_L_down.png" },
            { "LSLeft", "ic_key_stick_L_left.png" },
            { "LSRight", "ic_key_stick_L_right.png" },
            { "LSUpLeft", "ic_key_stick_L_up_left.png" },
            { "LSUpRight", "ic_key_stick_L_up_right.png" },
            { "LSDownLeft", "ic_key_stick_L_down_left.png" },
            { "LSDownRight", "ic_key_stick_L_down_right.png" },
            { "RSUp", "ic_key_stick_R_up.png" },
            { "RSDown", "ic_key_stick_R_down.png" },
            { "RSLeft", "ic_key_stick_R_left.png" },
            { "RSRight", "ic_key_stick_R_right.png" },
            { "RSUpLeft", "ic_key_stick_R_up_left.png" },
            { "RSUpRight", "ic_key_stick_R_up_right.png" },
            { "RSDownLeft", "ic_key_stick_R_down_left.png" },
            { "RSDownRight", "ic_key_stick_R_down_right.png" },
            { "L2", "ic_key_L2.png" },
            { "R2", "ic_key_R2.png" },
            { "STA", "ic_key_menu_8.png" },
            { "SEL", "ic_key_viewkey_8.png" },
        };
        #endregion

        /// <summary>
        /// Log reads and changes this writer's file name, so every component log line goes through
        /// this one instance.
        /// </summary>
        public static readonly LogWriter LogToFile = new LogWriter();

        /// <summary>
        /// Matches the platform model name against known codes, case-insensitively and in a fixed
        /// order, and stops at the first hit. For example, "XY-1T42-B" skips the 1T41 test and sets
        /// _1T42, while a name with none of the five codes leaves Unknown.
        /// </summary>
        public static void LoadModelName()
        {
            string model = SharedData.API.GetModelName();
            Log("Load model name: " + model);

            // Check for specific model names and set the current model accordingly
            if (model.IndexOf("1T41", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentModel = eModelName._1T41;
            }
            else if (model.IndexOf("1T42", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentModel = eModelName._1T42;
            }
            else if (model.IndexOf("1T52", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentModel = eModelName._1T52;
            }
            else if (model.IndexOf("1T8K", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentModel = eModelName._1T8K;
            }
            else if (model.IndexOf("1T91", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentModel = eModelName._1T91;
            }
            else
            {
                currentModel = eModelName.Unknown;
            }

            Log($"Enum model label: {currentModel}");
        }
        /// <summary>
        /// Derives the diagonal from the platform's 8-inch check: 8 when it is true, otherwise 7.
        /// </summary>
        public static void LoadScreenSize()
        {
            screenSize = SharedData.API.Is8inchModel() ? 8 : 7;
            Log($"Load screen size: {screenSize}-inch");
        }
        /// <summary>
        /// Removes every merged dictionary previously loaded from this assembly. It then picks the
        /// LCID and theme, with registry values taking precedence, and merges the language
        /// dictionary followed by the theme dictionaries. Calling it again swaps language or theme
        /// without stacking duplicates.
        /// </summary>
        public static void LoadResourceDictionary()
        {
            #region Remove UC_ControlMode.xaml ResourceDictionary
            // Only dictionaries whose Source begins with this assembly's pack URI are removed. The
            // filter drops dictionaries without a Source and those from other assemblies, and
            // ToList takes a snapshot so the collection can be changed inside the loop.
            var dictionariesToRemove = Application.Current.Resources.MergedDictionaries
            .Where(rd => rd.Source != null && rd.Source.OriginalString.StartsWith("pack://application:,,,/UC_ControlMode;Component/"))
            .ToList();

            foreach (var dict in dictionariesToRemove)
            {
                Application.Current.Resources.MergedDictionaries.Remove(dict);
            }
            #endregion

            #region Set CurrentLCID by registry
            string controlRegistryPath = "SOFTWARE\\PELRAVEL\\PELRAVEL Center M\\ControlMode";
            string lcidTag = "DisplayLCID";
            if (RegistryValueExists(controlRegistryPath, lcidTag))
            {
                var value = GetRegistryValue(controlRegistryPath, lcidTag);

                if (value != null)
                {
                    try
                    {
                        // A DWORD such as 1041 converts directly. A value that cannot be converted
                        // throws here and leaves the culture-derived LCID in place.
                        CurrentLCID = System.Convert.ToInt32(value);
                    }
                    catch (Exception ex)
                    {
                        //escape mechanism
                    }
                }
            }
            #endregion

            #region Load language by Xaml
            Log($"Load {CurrentLCID.ToString()} language.");

            try
            {
                var languageDict = new ResourceDictionary();
                // WPF loads the file when Source is set, so an LCID with no matching XAML throws
                // at this point and the catch below loads 1033.xaml instead.
                languageDict.Source = new Uri($"pack://application:,,,/UC_ControlMode;Component/MultiLang/{CurrentLCID}.xaml", UriKind.RelativeOrAbsolute);

                Application.Current.Resources.MergedDictionaries.Add(languageDict);
            }
            catch (Exception ex)
            {
                var languageDict = new ResourceDictionary();
                languageDict.Source = new Uri($"pack://application:,,,/UC_ControlMode;Component/MultiLang/1033.xaml", UriKind.RelativeOrAbsolute);

                Application.Current.Resources.MergedDictionaries.Add(languageDict);
            }
            #endregion

            #region Set CurrentTheme by registry
            // The theme is first reset from the platform setting, so a registry value removed
            // since the last call no longer applies.
            str_CurrentTheme = SharedData.API.GetTheme() == SharedData.API.CustomTheme.Light ? "Light" : "Dark";
            string themeRegistryPath = "SOFTWARE\\PELRAVEL\\PELRAVEL Center M\\ControlMode";
            string themeTag = "DisplayTheme";
            if (RegistryValueExists(themeRegistryPath, themeTag))
            {
                var value = GetRegistryValue(themeRegistryPath, themeTag);

                // Any non-blank string is taken as is, even one outside the Theme names. A name
                // with no resource folder then fails in the loading block below.
                if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    try
                    {
                        str_CurrentTheme = value.ToString();
                    }
                    catch (Exception ex)
                    {
                        //escape mechanism
                    }
                }
            }
            #endregion

            #region Load Theme by Xaml
            Log($"Load {str_CurrentTheme} theme.");

            try
            {
                // The base theme file comes first, followed by the per-screen dictionaries. Later
                // merged dictionaries win on duplicate keys, so these override anything in the
                // language dictionary.
                string baseUri = $"pack://application:,,,/UC_ControlMode;Component/Resources/{str_CurrentTheme}/";
                string[] resources = { $"{str_CurrentTheme}.xaml", "KeyMapping.xaml", "KeyMappingV2.xaml", "Stick.xaml", "Trigger.xaml", "Vibration.xaml", "Gyro.xaml" };

                foreach (var resource in resources)
                {
                    var themeDict = new ResourceDictionary
                    {
                        Source = new Uri(baseUri + resource, UriKind.RelativeOrAbsolute)
                    };
                    Application.Current.Resources.MergedDictionaries.Add(themeDict);
                }
            }
            catch (Exception ex)
            {
                // Any failure loads the Dark set. Dictionaries merged before the failure remain
                // merged.
                string baseUri = $"pack://application:,,,/UC_ControlMode;Component/Resources/Dark/";
                string[] resources = { $"Dark.xaml", "KeyMapping.xaml", "KeyMappingV2.xaml", "Stick.xaml", "Trigger.xaml", "Vibration.xaml", "Gyro.xaml" };

                foreach (var resource in resources)
                {
                    var themeDict = new ResourceDictionary
                    {
                        Source = new Uri(baseUri + resource, UriKind.RelativeOrAbsolute)
                    };
                    Application.Current.Resources.MergedDictionaries.Add(themeDict);
                }
            }
            #endregion
        }
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE through the 32-bit registry view. Returns true
        /// only when the key opens and the value is non-null, and false on any exception, such as a
        /// lack of access.
        /// </summary>
        public static bool RegistryValueExists(string registryPath, string valueName)
        {
            try
            {
                // Open registry key as read-only
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath, false))
                {
                    if (key == null)
                    {
                        using (RegistryKey key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath, false))
                        {
                            return key32 != null && key32.GetValue(valueName) != null;
                        }
                    }

                    return key != null && key.GetValue(valueName) != null; // Return true if value exists
                }
            }
            catch (Exception ex)
            {
                return false; // Return false if error
            }
        }
        /// <summary>
        /// Same lookup as RegistryValueExists, but returns the raw value, which is an int for a
        /// DWORD or a string for a string value. Returns null when the key or value is absent, or
        /// on any exception.
        /// </summary>
        public static object GetRegistryValue(string registryPath, string valueName)
        {
            try
            {
                // Open registry key as read-only
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath, false))
                {
                    if (key == null)
                    {
                        using (RegistryKey key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath, false))
                        {
                            return key32?.GetValue(valueName);
                        }
                    }

                    return key?.GetValue(valueName);
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies an object by writing it with DataContractSerializer and reading it back, so only
        /// members the serializer handles are copied and the clone shares no references with the
        /// source.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(ms, obj);
                // The stream must be rewound after writing, or ReadObject would start at its end.
                ms.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(ms);
            }
        }
    }

    #region Class - ControlModeValue
    /// <summary>
    /// Wraps the active control mode so WPF bindings and other subscribers learn of changes through
    /// PropertyChanged.
    /// </summary>
    public class ControlModeValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Writing this public field directly changes the mode without raising PropertyChanged.
        /// Only the currMode setter notifies.
        /// </summary>
        public eControlMode _mode;
        public eControlMode currMode
        {
            get
            {
                return _mode;
            }
            set
            {
                // Setting the same value again raises no event, which keeps handlers from running
                // on repeated assignments.
                if (_mode != value)
                {
                    _mode = value;
                    NotifyPropertyChanged("currMode");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    #endregion

    #region Class - ControlProfile
    /// <summary>
    /// Serialized profile. Each DataMember Name is the key in stored data, so a C# property can be
    /// renamed freely, but changing a Name stops existing data from loading into that member.
    /// </summary>
    [DataContract]
    public class ControlProfile
    {
        [DataMember(Name = "MAP")]
        public List<MappingsProfile> List_MappingsProfile { get; set; }

        [DataMember(Name = "DS")]
        public SticksProfile desktopSticks { get; set; }

        [DataMember(Name = "GS")]
        public SticksProfile gamepadSticks { get; set; }

        [DataMember(Name = "MP")]
        public MotorsProfile gamepadMotors { get; set; }

        [DataMember(Name = "TP")]
        public TriggersProfile gamepadTriggers { get; set; }

        [DataMember(Name = "LMP")]
        public List<MacroProfile> List_MacroProfile { get; set; }

        [DataMember(Name = "MTP")]
        public MotionProfile gamepadMotion { get; set; }      

        /// <summary>
        /// Fills KeyValueEntrys from KeyValuePairs for mappings that have no entry yet. Existing
        /// entries are never overwritten, and a null list does nothing.
        /// </summary>
        public void MigrateKeyValuePairsToEntrys()
        {
            if (List_MappingsProfile != null)
            {
                foreach (var mapping in List_MappingsProfile)
                {
                    if (mapping.KeyValueEntrys == null)
                    {
                        // KeyValuePair is a struct, so a mapping stored without a KVP has a
                        // default pair whose Key is null. This check skips such mappings.
                        if (mapping.KeyValuePairs.Key != null)
                        {
                            mapping.KeyValueEntrys = new MappingsProfile.KeyValueEntry(mapping.KeyValuePairs.Key, mapping.KeyValuePairs.Value);
                        }
                    }
                }
            }
        }

        #region SubClass - MappingsProfile
        /// <summary>
        /// One mapping, with its kind, its key and value in either the pair form or the entry form,
        /// and its turbo settings.
        /// </summary>
        [DataContract]
        public class MappingsProfile
        {
            [DataMember(Name = "KMT")]
            public eKeyMappingType KeyMappingType { get; set; }

            [DataMember(Name = "KVP")]
            public KeyValuePair<string, string> KeyValuePairs { get; set; }

            /// <summary>
            /// Entry form that MigrateKeyValuePairsToEntrys fills from KeyValuePairs when it is
            /// missing.
            /// </summary>
            [DataMember(Name = "KVE")]
            public KeyValueEntry KeyValueEntrys { get; set; }

            [DataMember(Name = "TBE")]
            public bool TurboEn { get; set; }

            [DataMember(Name = "TBS")]
            public int TurboSpeed { get; set; }

            /// <summary>
            /// Members are numbered from NULL = 0. DataContractJsonSerializer writes enums as
            /// numbers, so inserting or reordering members changes the meaning of stored JSON.
            /// </summary>
            [DataContract]
            public enum eKeyMappingType
            {
                [EnumMember]
                NULL = 0,
                [EnumMember]
                Unassigned,
                [EnumMember]
                GamePad,
                [EnumMember]
                Keyboard,
                [EnumMember]
                NumberKeys,
                [EnumMember]
                Mouse,
                [EnumMember]
                Actions,
                [EnumMember]
                Macro
            }

            #region SubClass - KeyValueEntry
            [DataContract]
            public class KeyValueEntry
            {
                /// <summary>
                /// The parameterless constructor lets code create an empty entry and set Key and
                /// Value afterwards.
                /// </summary>
                public KeyValueEntry() { }
                public KeyValueEntry(string key, string value)
                {
                    Key = key;
                    Value = value;
                }
                [DataMember(Name = "K")]
                public string Key { get; set; }

                [DataMember(Name = "V")]
                public string Value { get; set; }
            }
            #endregion
        }
        #endregion

        #region SubClass - SticksProfile
        /// <summary>
        /// Dead-zone, edge dead-zone and swap settings for each stick. ControlProfile keeps one set
        /// for the desktop and one for the gamepad.
        /// </summary>
        [DataContract]
        public class SticksProfile
        {
            [DataMember(Name = "LSDZ")]
            public int LeftStickDeadZone { get; set; }

            [DataMember(Name = "LSEDZ")]
            public int LeftStickEdgeDeadzone { get; set; }

            [DataMember(Name = "LSS")]
            public bool LeftStickSwap { get; set; }

            [DataMember(Name = "RSDZ")]
            public int RightStickDeadZone { get; set; }

            [DataMember(Name = "RSEDZ")]
            public int RightStickEdgeDeadzone { get; set; }

            [DataMember(Name = "RSS")]
            public bool RightStickSwap { get; set; }
        }
        #endregion

        #region SubClass - MotorsProfile
        /// <summary>
        /// Motor values for the left and right side.
        /// </summary>
        public class MotorsProfile
        {
            [DataMember(Name = "LM")]
            public int LeftMotorValue { get; set; }

            [DataMember(Name = "RM")]
            public int RightMotorValue { get; set; }
        }
        #endregion

        #region SubClass - TriggersProfile
        /// <summary>
        /// Dead-zone and edge dead-zone for each trigger, plus a flag that mirrors them.
        /// </summary>
        [DataContract]
        public class TriggersProfile
        {
            [DataMember(Name = "LTDZ")]
            public int LeftTriggerDeadZone { get; set; }

            [DataMember(Name = "LTEDZ")]
            public int LeftTriggerEdgeDeadzone { get; set; }

            [DataMember(Name = "RTDZ")]
            public int RightTriggerDeadZone { get; set; }

            [DataMember(Name = "RTEDZ")]
            public int RightTriggerEdgeDeadzone { get; set; }

            [DataMember(Name = "MT")]
            public bool MirrorTriggers { get; set; }
        }
        #endregion

        #region SubClass - MacroProfile
        /// <summary>
        /// A named macro, the state it is assigned to, and its ordered steps.
        /// </summary>
        [DataContract]
        public class MacroProfile
        {
            [DataMember(Name = "STATE")]
            public StateInfo State { get; set; }

            [DataMember(Name = "NAME")]
            public string Name { get; set; }

            [DataMember(Name = "STEP")]
            public List<MacroStepInfo> Steps { get; set; }

            /// <summary>
            /// None is 0, so a macro stored without STATE reads as None.
            /// </summary>
            [DataContract]
            public enum StateInfo
            {
                [EnumMember]
                None = 0,
                [EnumMember]
                M1,
                [EnumMember]
                M2
            }

            /// <summary>
            /// One step: the key, how long it is held and the delay in milliseconds, plus a
            /// recorded press timestamp.
            /// </summary>
            [DataContract]
            public class MacroStepInfo
            {
                [DataMember(Name = "KEY")]
                public string KeyName { get; set; }

                [DataMember(Name = "DUR")]
                public int HoldDurationInMs { get; set; }

                [DataMember(Name = "DLY")]
                public int DelayInMs { get; set; }

                [DataMember(Name = "PTS")]
                public long PressedTimestamp { get; set; }
            }
        }
        #endregion

        #region SubClass - MotionProfile
        /// <summary>
        /// Motion settings: how the activating button behaves, where motion output goes, and dead
        /// zone, sensitivity and the active button name.
        /// </summary>
        public class MotionProfile
        {
            [DataContract]
            public enum ButtonAction
            {
                [EnumMember]
                PressToEnable,
                [EnumMember]
                PressToToggle,
                [EnumMember]
                PressToDisable
            }
            [DataContract]
            public enum OutputType
            {
                [EnumMember]
                None,
                [EnumMember]
                LeftStick,
                [EnumMember]
                RightStick,
                [EnumMember]
                Mouse
            }

            [DataMember(Name = "BA")]
            public ButtonAction buttonAction { get; set; }

            [DataMember(Name = "OT")]
            public OutputType outputType { get; set; }

            [DataMember(Name = "DZ")]
            public int DeadZone { get; set; }

            [DataMember(Name = "SEN")]
            public int Sensitivity { get; set; }

            [DataMember(Name = "AB")]
            public string ActiveButton { get; set; }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Converts data-contract types to and from JSON text with DataContractJsonSerializer. The
    /// class constraint lets Deserialize use "as T".
    /// </summary>
    public class API_JSON<T> where T : class
    {
        public static string Serialize(T instance)
        {
            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, instance);
                // The serializer writes UTF-8 bytes, which are decoded into a string here.
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T Deserialize(string json)
        {
            // Null and empty input are rejected before parsing.
            if (string.IsNullOrEmpty(json)) throw new Exception("Json can't empty");

            try
            {
                using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                    return serializer.ReadObject(ms) as T;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading is rethrown as a plain Exception with this fixed
                // message, so callers catch Exception rather than serializer-specific types.
                throw new Exception("Json can't convert to Object because it isn't correct format.");
            }
        }
    }
}
