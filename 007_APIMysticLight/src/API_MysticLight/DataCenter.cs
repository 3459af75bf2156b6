/*
 * Holds the component's shared state: the loaded profiles, the indexes that select the active
 * profile, device and style, and the fixed file and registry paths. The Current* properties walk
 * List_Profile_Item[CurrentProfileIndex], then List_Device_Item[CurrentDeviceIndex], then
 * List_StyleSetting[StyleSelectedIndex]. The whole chain is evaluated again on every access, so
 * changing an index at once changes what every later property returns. List_Profile_Init must fill
 * List_Profile_Item, and CurrentProfileIndex must be set to a valid profile, before any of them is
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharedData;

namespace API_MysticLight
{
    public static class DataCenter
    {
        public static System.Collections.Generic.List<API_MysticLight.Profile_Item> List_Profile_Item { get; set; }
        /// <summary>
        /// Throws while CurrentProfileIndex is at its starting value of -1 or beyond the three
        /// profiles List_Profile_Init creates.
        /// </summary>
        public static API_MysticLight.Profile_Item CurrentProfile_Item
        {
            get
            {
                return List_Profile_Item[CurrentProfileIndex];
            }
            set
            {

            }
        }
        public static System.Collections.Generic.List<API_MysticLight.Device_Item> CurrentList_Device_Item
        {
            get
            {
                return CurrentProfile_Item.List_Device_Item;
            }
            set
            {

            }
        }
        public static API_MysticLight.Device_Item CurrentDevice_Item
        {
            get
            {
                return CurrentList_Device_Item[CurrentDeviceIndex];
            }
            set
            {

            }
        }
        /// <summary>
        /// Writing this changes the device's StyleSelectedIndex and so switches
        /// CurrentStyleSetting, and every property below it, to another StyleSetting.
        /// </summary>
        public static int CurrentStyleIndex
        {
            get
            {
                return CurrentDevice_Item.StyleSelectedIndex;
            }
            set
            {
                CurrentDevice_Item.StyleSelectedIndex = value;
            }
        }
        public static System.Collections.Generic.List<API_MysticLight.StyleSetting> CurrentList_StyleSetting
        {
            get
            {
                return CurrentDevice_Item.List_StyleSetting;
            }
            set
            {

            }
        }
        public static API_MysticLight.StyleSetting CurrentStyleSetting
        {
            get
            {
                // Indexes by position, not by EnumStyle value; the list order comes from
                // Enum.GetValues in List_Profile_Init.
                return CurrentList_StyleSetting[CurrentStyleIndex];
            }
            set
            {

            }
        }
        public static API_MysticLight.EnumStyle CurrentStyle
        {
            get
            {
                return CurrentStyleSetting.Style;
            }
            set
            {

            }
        }
        /// <summary>
        /// The setters from here down change the selected StyleSetting in memory only; nothing
        /// reaches disk until Profile_Save.
        /// </summary>
        public static API_MysticLight.Enum_RGBModeType CurrentRGBModeType
        {
            get
            {
                return CurrentStyleSetting.RGBModeType;
            }
            set
            {
                CurrentStyleSetting.RGBModeType = value;
            }
        }
        public static System.Collections.Generic.List<API_MysticLight.ColorSetting> CurrentList_ColorSetting
        {
            get
            {
                return CurrentStyleSetting.List_ColorSetting;
            }
            set
            {
                CurrentStyleSetting.List_ColorSetting = value;
            }
        }
        public static API_MysticLight.Enum_LightSpeed CurrentLightspeed
        {
            get
            {
                return CurrentStyleSetting.LightSpeed;
            }
            set
            {
                CurrentStyleSetting.LightSpeed = value;
            }
        }
        public static API_MysticLight.Enum_Direction CurrentDirection
        {
            get
            {
                return CurrentStyleSetting.Direction;
            }
            set
            {
                CurrentStyleSetting.Direction = value;
            }
        }

        /// <summary>
        /// Inserted into the UI refresh command that Class_LightingBrightness sends.
        /// </summary>
        public static string ComponentName = "MysticLight";

        // current work path  
        public static readonly string AppName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        public static readonly string AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static readonly string CurrentWorkPath = System.AppDomain.CurrentDomain.BaseDirectory;
        // OS path C
        // Mono on Linux has no system directory (""), where GetPathRoot would throw: the file
        // system's root stands for the system drive there.
        public static readonly string Path_C_Drive = Path.GetPathRoot(String.IsNullOrEmpty(Environment.SystemDirectory) ? "/" : Environment.SystemDirectory);
        public static readonly string Path_PromgramData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// GetPathRoot returns the root with its trailing separator (for example "C:\"), so the
        /// folder can be appended without another separator.
        /// </summary>
        public static readonly string Path_Profile = Path_C_Drive + "PELRAVEL\\PELRAVEL Center M\\Mystic Light\\Profile";
        public static readonly string Path_Log = Path_PromgramData + "\\PELRAVEL\\NormeLor\\Log\\API\\MysticLight\\" + AppName + ".txt";

        /// <summary>
        /// Static fields are initialised in textual order, so this must stay below Path_Log or it
        /// would be built with a null path.
        /// </summary>
        public static Class_API.Class_Log Log_Writer = new Class_API.Class_Log(Path_Log);

        /// <summary>
        /// On 64-bit Windows the path includes Wow6432Node, for example
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\PELRAVEL Center M".
        /// </summary>
        public static readonly string Path_Reg_MCM = string.Format("HKEY_LOCAL_MACHINE\\SOFTWARE{0}\\PELRAVEL\\PELRAVEL Center M",
                                                                    System.Environment.Is64BitOperatingSystem ? "\\Wow6432Node" : "");
        public static readonly string Path_Reg_ML = Path_Reg_MCM + "\\MysticLight";
        /// <summary>
        /// Class_Watcher seeds the Apply value under ML_Control, and LightingBrightness under
        /// OsdEditor, when they are missing.
        /// </summary>
        public static readonly string Path_Reg_ML_Control = Path_Reg_ML + "\\ML_Control";
        public static readonly string Path_Reg_AIEngine = Path_Reg_MCM + "\\Component\\AI Engine";
        public static readonly string Path_Reg_UserScenario = Path_Reg_MCM + "\\Component\\User Scenario";
        public static readonly string Path_Reg_OsdEditor = Path_Reg_MCM + "\\OsdEditor";
        public static ComponentLoader componentLoader;

        /// <summary>
        /// Used as the INI section name in every profile file and as the DeviceName of each loaded
        /// device.
        /// </summary>
        public static string MainDeviceName = "VID_0DB0&PID_1901";
        /// <summary>
        /// Profile_Save also uses this index for the Index stored in ProfileInfo.cfg and to pick
        /// the Profile_N.cfg file.
        /// </summary>
        public static int CurrentProfileIndex = -1;
        /// <summary>
        /// Each profile holds exactly one device after List_Profile_Init, so 0 is the only valid
        /// value.
        /// </summary>
        public static int CurrentDeviceIndex = 0;
    }
}
