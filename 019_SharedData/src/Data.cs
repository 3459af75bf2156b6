using System;
using System.Collections.Generic;
using System.IO;

namespace SharedData
{
    // Names, folders and registry paths that every part of the suite agrees on.
    public static partial class Data
    {
        public const string PROGNAME_UWP = "PELRAVEL Center M";
        public const string PROTOCOL_NAME = "pelravel-mcm";
        public const string MCM_REG_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";

        public static readonly string Root_Folder_in_PData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRAVEL", "NormeLor");
        public static readonly string Root_Folder_in_LocalData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELRAVEL", "NormeLor");
        public static readonly string Root_Folder_in_PFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "PELRAVEL", "NormeLor");

        // Pipe names: each component listens on NPS_NAME_PREFIX + its component name.
        public const string NPS_NAME_PREFIX = "MCXNPS_";
        public const string NPS_NAME_MainUI = NPS_NAME_PREFIX + "_MainUI";
        public const string NPS_NAME_MainSrv = NPS_NAME_PREFIX + "_MainSrv";

        // Command-line arguments of the main window; the same words arrive as pipe commands.
        public const string MAIN_UI_ARGUMENT_AUTORUN = "AutoRun";
        public const string MAIN_UI_ARGUMENT_MINIMIZE = "Minimize";
        public const string MAIN_UI_ARGUMENT_MAXIMIZE = "Maximize";
        public const string MAIN_UI_ARGUMENT_SHOWMAINUI = "ShowMainUI";
        public const string MAIN_UI_ARGUMENT_HOTKEY_MAINUI = "Hotkey_MainUI";

        public const int SW_SHOWNORMAL = 1;

        public static readonly string[] MANUFACTURER_LIST = { "PELRAVEL" };
        public const string PELRAVEL_DEVICE_FAMILY = "Claw";
        public const string PELRAVEL_DEVICE_MODEL_A_1T41 = "1T41";
        public const string PELRAVEL_DEVICE_MODEL_A_1T42 = "1T42";
        public const string PELRAVEL_DEVICE_MODEL_A_1T52 = "1T52";
        public const string PELRAVEL_DEVICE_MODEL_A_1T7K = "1T7K";
        public const string PELRAVEL_DEVICE_MODEL_A_1T8K = "1T8K";
        public const string PELRAVEL_DEVICE_MODEL_A_1T91 = "1T91";

        // The components the main window loads and joins to a pipe, by the key it registers them under.
        public static class CmptNames
        {
            public const string Settings = "Settings";
            public const string UserScenario = "UserScenario";
            public const string ControlMode = "ControlMode";
            public const string OsdEditor = "OsdEditor";
            public const string Bluetooth = "Bluetooth";
            public const string Wifi = "Wifi";
            public const string Connection = "Connection";
            public const string NewsAndUpdate = "NewsAndUpdate";
            public const string AiEngine = "AiEngine";
            public const string MysticLight = "MysticLight";
            public const string Nahimic = "Nahimic";
            public const string NoiseCancellation = "NoiseCancellation";
            public const string MediaGallery = "MediaGallery";
            public const string SystemInfo = "SystemInfo";
            public const string Storage = "Storage";
            public const string LiveUpdate = "LiveUpdate";
            public const string Battery = "Battery";
            public const string Service = "Service";
            public const string GeneralSettings = "GeneralSettings";
            public const string GameLibrary = "GameLibrary";
        }

        public static List<MonitorBasicDisplayParams> MonitorBasicDisplayParamsList;

        // One row of WMI's WmiMonitorBasicDisplayParams (sizes in cm), plus the diagonal in inches.
        public class MonitorBasicDisplayParams
        {
            public bool Active;
            public byte DisplayTransferCharacteristic;
            public string InstanceName;
            public byte MaxHorizontalImageSize;
            public byte MaxVerticalImageSize;
            public SupportedDisplayFeaturesDescriptor SupportedDisplayFeatures;
            public byte VideoInputType;
            public byte Diagonal;
        }

        public class SupportedDisplayFeaturesDescriptor
        {
            public bool ActiveOffSupported;
            public byte DisplayType;
            public bool GTFSupported;
            public bool HasPreferredTimingMode;
            public bool sRGBSupported;
            public bool StandbySupported;
            public bool SuspendSupported;
        }
    }
}
