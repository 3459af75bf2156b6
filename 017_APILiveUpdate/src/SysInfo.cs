using KnownFolderPaths;
using SharedData;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace API_LiveUpdate
{
    // The machine facts Live Update's install asks for.
    internal static class SysInfo
    {
        // The Intel Core generation in a processor's marketing name: "i7-12700H" gives 12, "i5-8250U" gives 8; 0 when there is none.
        public static int GetIntelGenByMarketingName(string marketingName)
        {
            Match m = Regex.Match(marketingName ?? "", @"i[3579]-(\d{4,5})", RegexOptions.IgnoreCase);
            if (!m.Success)
                return 0;
            string model = m.Groups[1].Value;
            return int.Parse(model.Length == 5 ? model.Substring(0, 2) : model.Substring(0, 1));
        }

        /// <summary>
        /// The folder downloads go to: the one the screen recorded (the user's Downloads), else
        /// Downloads itself. "" when its drive has less free room than the items' total size (MB).
        /// </summary>
        public static string GetTempFolderPath(int totalSizeInMB)
        {
            try
            {
                string record = Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, Constants.__FN_DAT_TEMP_FOLDER_PATH__);
                string folder = File.Exists(record) ? File.ReadAllText(record).Trim() : "";
                if (folder.Length == 0)
                    folder = KnownFolders.GetPath(KnownFolder.Downloads);
                Directory.CreateDirectory(folder);
                long free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace;
                return free >= (long)totalSizeInMB * 1024 * 1024 ? folder : "";
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to find the download folder. " + e.Message);
                return "";
            }
        }
    }
}
