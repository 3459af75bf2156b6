using SharedData;
using System;
using System.IO;

namespace API_LiveUpdate
{
    // The download folders and files of Live Update's install.
    internal static class FileProcess
    {
        public static string CombinePath(string folder, string name)
        {
            return Path.Combine(folder ?? "", name ?? "");
        }

        public static long GetFileSize(string path)
        {
            try
            {
                return new FileInfo(path).Length;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // The file's CRC-32 as "0x" and 8 hex digits (the server's form, e.g. "0xeb48eca9"), compared in any letter case.
        public static bool IsCrc32Match(string path, string crc, out string computedCrc32)
        {
            computedCrc32 = "";
            try
            {
                using (var stream = File.OpenRead(path))
                    computedCrc32 = "0x" + ((uint)new Ionic.Crc.CRC32().GetCrc32(stream)).ToString("x8");
                return computedCrc32.IgnoreCaseEquals(crc?.Trim());
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to compute CRC of \"" + path + "\". " + e.Message);
                return false;
            }
        }

        public static void DeleteFolder(string folder)
        {
            try
            {
                if (!String.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to delete \"" + folder + "\". " + e.Message);
            }
        }

        // Deletes the item's download folder, never the root that holds every item's folder.
        public static void DeleteFolder(Driver drv, string root, string folder)
        {
            if (String.IsNullOrEmpty(folder) || Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar).Equals(Path.GetFullPath(root ?? "").TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return;
            Helpers.Log("Delete the download folder of \"" + drv.Name + "\"");
            DeleteFolder(folder);
        }

        // The item's download folder under the root ("" when it cannot be made or the drive has no room for the item).
        public static string CreateTempFolder(Driver drv, string root)
        {
            try
            {
                string folder = CombinePath(root, drv.Name.Replace(" ", ""));
                Directory.CreateDirectory(folder);
                if (new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace < (long)drv.SizeInt * 1024 * 1024)
                    return "";
                return folder;
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to create the download folder of \"" + drv.Name + "\". " + e.Message);
                return "";
            }
        }
    }
}
