using System;
using System.IO;

namespace SharedData
{
    // Live Update's shared names: the folder and files where the service and the screen keep the
    // update lists (JSON lists of Driver), and the vendor tools that the scan leaves out.
    public static partial class Constants
    {
        public static readonly string __FOLDER_PATH_TO_APPLICATION_SETTINGS__ = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRAVEL", "NoteBook", "Live Update");

        public const string __FN_DAT_STORED_UPDATE_LIST__ = "StoredUpdates.json";
        public const string __FN_DAT_UPDATE_PROGRESS__ = "UpdateProgress.dat";
        public const string __FN_DAT_UPDATE_HISTORY_LIST__ = "UpdateHistoryList.dat";
        public const string __FN_DAT_TEMP_FOLDER_PATH__ = "TempFolderPath.dat";

        public const string __WINDOW_TITLE_OF_DRAGON_CENTER__ = "Dragon Center";
        public const string __WINDOW_TITLE_OF_CREATOR_CENTER__ = "Creator Center";
        public const string __WINDOW_TITLE_OF_HELP_DESK__ = "Help Desk";
        public const string __WINDOW_TITLE_OF_DRIVER_AND_APP_CENTER__ = "Driver and App Center";
        public const string __WINDOW_TITLE_OF_BATTERY_CALIBRATION__ = "Battery Calibration";
        public const string __WINDOW_TITLE_OF_BURN_RECOVERY__ = "Burn Recovery";
    }
}
