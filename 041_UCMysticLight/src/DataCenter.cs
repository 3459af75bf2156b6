using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using API_MysticLight;

namespace UC_MysticLight
{
    /// <summary>
    /// State of the lighting screen. The Current* properties walk from profile to device to style,
    /// the same way as the service's API_MysticLight.DataCenter, over the list the screen loads.
    /// </summary>
    public static class DataCenter
    {
        // Lock handshake with the main window (its DataCenter holds the same bytes).
        public static byte[] CMD_MysticLight_LockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x6 };
        public static byte[] CMD_MysticLight_UnLockUI = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7 };
        public static byte[] CMD_MysticLight_UnLockUI_ML = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x1 };
        public static byte[] CMD_MysticLight_UnLockUI_Close = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x2 };
        public static byte[] CMD_MysticLight_UnLockUI_Exit = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x3 };
        public static byte[] CMD_MysticLight_LockUI_ML = new byte[] { 0x5, 0x3, 0x1, 0x8, 0x7, 0x1, 0x1, 0x7, 0x4 };

        public static string ComponentName = "MysticLight";
        public static ComponentLoader componentLoader;
        public static UC_Mystic_Light _Mystic_Light;

        public static int LCID_UI = CultureInfo.CurrentUICulture.LCID;
        public static SharedData.API.CustomTheme Current_CustomTheme = SharedData.API.CustomTheme.Unknown;
        public static ResourceDictionary ResourceDictionary_UI_Style;

        public static readonly string Path_PromgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public static readonly string Path_Log = Path_PromgramData + "\\PELRAVEL\\NormeLor\\Log\\UC\\MysticLight\\UC_MysticLight.txt";
        public static Class_API.Class_Log Log_Writer = new Class_API.Class_Log(Path_Log);

        public static readonly string Path_Reg_AIEngine = API_MysticLight.DataCenter.Path_Reg_AIEngine;
        public static readonly string Path_Reg_UserScenario = API_MysticLight.DataCenter.Path_Reg_UserScenario;
        public static readonly string Path_Reg_OsdEditor = API_MysticLight.DataCenter.Path_Reg_OsdEditor;

        /// <summary>
        /// Device name and INI section name of every profile file, as in the service.
        /// </summary>
        public static string MainDeviceName = API_MysticLight.DataCenter.MainDeviceName;

        // Pending edits, and which action waits for the discard dialog.
        public static bool bModified_ML = false;
        public static bool bModified_ML_Profile = false;
        public static bool bModified_ML_Close = false;
        public static bool bModified_ML_Exit = false;
        public static bool bModified_ML_OtherFeature = false;
        public static bool bModified_ML_BackToPreviousComponent = false;

        public static List<Profile_Item> List_Profile_Item { get; set; }
        public static List<ColorSetting> List_RecentColors { get; set; }
        public static int CurrentProfileIndex = 0;
        public static int CurrentDeviceIndex = 0;

        public static Profile_Item CurrentProfile_Item
        {
            get { return List_Profile_Item[CurrentProfileIndex]; }
        }
        public static Device_Item CurrentDevice_Item
        {
            get { return CurrentProfile_Item.List_Device_Item[CurrentDeviceIndex]; }
        }
        /// <summary>
        /// Writes through to the selected Device_Item, so the saved profile keeps the choice.
        /// </summary>
        public static int CurrentStyleIndex
        {
            get { return CurrentDevice_Item.StyleSelectedIndex; }
            set { CurrentDevice_Item.StyleSelectedIndex = value; }
        }
        public static StyleSetting CurrentStyleSetting
        {
            get { return CurrentDevice_Item.List_StyleSetting[CurrentStyleIndex]; }
        }
        public static EnumStyle CurrentStyle
        {
            get { return CurrentStyleSetting.Style; }
        }
        public static Enum_RGBModeType CurrentRGBModeType
        {
            get { return CurrentStyleSetting.RGBModeType; }
            set { CurrentStyleSetting.RGBModeType = value; }
        }
        public static List<ColorSetting> CurrentList_ColorSetting
        {
            get { return CurrentStyleSetting.List_ColorSetting; }
            set { CurrentStyleSetting.List_ColorSetting = value; }
        }
        public static Enum_LightSpeed CurrentLightspeed
        {
            get { return CurrentStyleSetting.LightSpeed; }
            set { CurrentStyleSetting.LightSpeed = value; }
        }
        public static Enum_Direction CurrentDirection
        {
            get { return CurrentStyleSetting.Direction; }
            set { CurrentStyleSetting.Direction = value; }
        }
    }
}
