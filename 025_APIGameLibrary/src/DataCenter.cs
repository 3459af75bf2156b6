using System;

namespace API_GameLibrary
{
    public static class DataCenter
    {
        /// <summary>
        /// Shared static state for the whole component.
        /// </summary>
        public static CommandProcessor Processor;
        public static string ComponentName = "GameLibrary";

        /// <summary>
        /// The screen's key: the scan-done flag ScanAll, the sort mode GLSortMode, the icon asked
        /// for (GetIconResult, IconPath).
        /// </summary>
        public static readonly string Path_Reg_GameLibrary = SharedData.Data.MCM_REG_PATH + "\\GameLibrary";
        /// <summary>
        /// The folders the screen reads its data files and icons from, spelled as the screen
        /// spells them (UserControl1.xaml.cs).
        /// </summary>
        public static readonly string Path_Data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\NormeLor\\Game Library\\Data\\";
        public static readonly string Path_Icon = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\NormeLor\\Game Library\\Icon\\";
        /// <summary>
        /// The Start menu whose shortcuts the scan lists for the add-game page.
        /// </summary>
        public static string Path_StartMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
        /// <summary>
        /// Set when a scan has renewed the data files, cleared when the screen has reloaded them
        /// (SetRenewFlag).
        /// </summary>
        public static bool RenewGameLibrary;
    }
}
