using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Newtonsoft.Json;
using SharedData;
using UC_GameLibrary;

namespace API_GameLibrary
{
    /// <summary>
    /// ScanAll: the store games among the uninstall entries go to lofpg.dat and the Start-menu
    /// shortcuts to lofst.dat, where the screen reads them; then the flag it waits for is set.
    /// </summary>
    public static class GameScanner
    {
        private static readonly object scanning = new object();

        public static void ScanAll()
        {
            lock (scanning)
            {
                try
                {
                    List<GameData_Common> games = new List<GameData_Common>();
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        ReadUninstallEntries(hklm, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", 64, games);
                        ReadUninstallEntries(hklm, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", 32, games);
                    }
                    WriteData("lofpg.dat", JsonConvert.SerializeObject(games));
                    WriteData("lofst.dat", JsonConvert.SerializeObject(ReadStartMenu()));
                    DataCenter.RenewGameLibrary = true;
                }
                catch (Exception)
                {
                    // The data folder cannot be written: the screen reloads the files it has.
                }
                API.SetRegValue(DataCenter.Path_Reg_GameLibrary, "ScanAll", "1", RegistryValueKind.String);
            }
        }

        private static void ReadUninstallEntries(RegistryKey hklm, string path, int bit, List<GameData_Common> games)
        {
            using (RegistryKey uninstall = hklm.OpenSubKey(path))
            {
                if (uninstall == null)
                    return;
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name))
                    {
                        GameData_Common game = new GameData_Common
                        {
                            Bit = bit,
                            KeyPath = entry.Name,
                            DisplayName = entry.GetValue("DisplayName") as string,
                            // "C:\Game\game.exe",0 gives C:\Game\game.exe, which the screen launches
                            // when it ends in .exe.
                            DisplayIcon = (entry.GetValue("DisplayIcon") as string)?.Split(',')[0].Trim('"'),
                            InstallLocation = entry.GetValue("InstallLocation") as string,
                            Publisher = entry.GetValue("Publisher") as string
                        };
                        if (string.IsNullOrEmpty(game.DisplayName) || !IsStoreGame(game))
                            continue;

                        if (name.StartsWith("Steam App ", StringComparison.OrdinalIgnoreCase))
                        {
                            // Steam starts a game by the id its entry is named after.
                            game.GameID = name.Substring("Steam App ".Length);
                            game.LaunchUri = "steam://rungameid/" + game.GameID;
                        }
                        else if (game.DisplayIcon.IgnoreCaseContains("gog galaxy"))
                        {
                            // The installer names the entry after the game's id ("1207658924_is1").
                            // Offline, no pictures are found and the screen shows the icon.
                            game.GameID = name.Split('_')[0];
                            var urls = GogApiFetcher.GetImagesByGameIdAsync(game.GameID).Result;
                            var pictures = GogImageCacheManager.DownloadGameAssetsAsync(urls.iconBg, urls.iconLogo, game.GameID).Result;
                            game.BgLocation = pictures.bg;
                            game.BigLVLocation = pictures.logo;
                        }
                        else if (game.DisplayIcon.IgnoreCaseContains("ubisoft"))
                        {
                            // The launcher starts a game by the id its entry is named after ("Uplay Install 635").
                            game.GameID = name.Substring(name.LastIndexOf(' ') + 1);
                            game.LaunchUri = "uplay://launch/" + game.GameID + "/0";
                            // The launcher's icon file is named by the hash its cache keeps the
                            // splash picture under; that picture is the tile and the background.
                            game.BgLocation = game.BigLVLocation = UbisoftPerfectrDecoder.GetSplashImageByIconHash(Path.GetFileNameWithoutExtension(game.DisplayIcon));
                        }
                        game.IconLocation = SaveIcon(game.DisplayIcon, game.DisplayName);
                        games.Add(game);
                    }
                }
            }
        }

        /// <summary>
        /// The entries the screen tells apart as store games (UserControl1.LibraryLoadSave.cs,
        /// UpdateExistingGame).
        /// </summary>
        private static bool IsStoreGame(GameData_Common game)
        {
            // Registry names match in any letter case.
            return game.KeyPath.IgnoreCaseContains("Steam App")
                || "xbox".Equals(game.Publisher, StringComparison.OrdinalIgnoreCase)
                || game.DisplayIcon.IgnoreCaseContains("ubisoft")
                || game.DisplayIcon.IgnoreCaseContains("epic")
                || game.DisplayIcon.IgnoreCaseContains("gog galaxy");
        }

        /// <summary>
        /// Each shortcut as the screen takes one the user picks (UserControl1.AddGameOpenFile.cs): the
        /// arguments after the target, the target's folder as the work path.
        /// </summary>
        private static List<StarMenuData_Program> ReadStartMenu()
        {
            List<StarMenuData_Program> programs = new List<StarMenuData_Program>();
            if (!Directory.Exists(DataCenter.Path_StartMenu))
                return programs;
            WshShell shell = new WshShell();
            foreach (string link in Directory.GetFiles(DataCenter.Path_StartMenu, "*.lnk", SearchOption.AllDirectories))
            {
                try
                {
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(link);
                    string iconFile = shortcut.IconLocation.Split(',')[0];
                    StarMenuData_Program program = new StarMenuData_Program
                    {
                        AppName = Path.GetFileNameWithoutExtension(link),
                        NameWithExtension = Path.GetFileName(link),
                        ExecuteFile = string.IsNullOrWhiteSpace(shortcut.Arguments) ? shortcut.TargetPath : shortcut.TargetPath + " " + shortcut.Arguments,
                        WorkPath = Path.GetDirectoryName(shortcut.TargetPath),
                        IconLocation = SaveIcon(System.IO.File.Exists(iconFile) ? iconFile : shortcut.TargetPath, Path.GetFileNameWithoutExtension(link))
                    };
                    // The add-game list shows a picture for every entry.
                    if (program.IconLocation != null)
                        programs.Add(program);
                }
                catch (Exception)
                {
                    // A shortcut that cannot be read or has no target is left out.
                }
            }
            return programs;
        }

        /// <summary>
        /// Saves the icon of a file as a picture in the library's icon folder; null when there is
        /// none. The name ends in "XL.png", the picture the screen loads for an icon it asked for
        /// (GetIconPath) when the first one is small.
        /// </summary>
        public static string SaveIcon(string file, string name)
        {
            try
            {
                string picture = DataCenter.Path_Icon + string.Concat(name.Split(Path.GetInvalidFileNameChars())) + "XL.png";
                Directory.CreateDirectory(Path.GetDirectoryName(picture));
                using (Icon icon = Icon.ExtractAssociatedIcon(file))
                using (Bitmap bitmap = icon.ToBitmap())
                {
                    bitmap.Save(picture, ImageFormat.Png);
                }
                return picture;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void WriteData(string file, string json)
        {
            string path = DataCenter.Path_Data + file;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, json, Encoding.UTF8);
        }
    }
}
