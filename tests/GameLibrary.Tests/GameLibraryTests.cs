using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using UC_GameLibrary;
using Xunit;

namespace GameLibrary.Tests
{
    public class ComponentLoaderTests
    {
        // The screen asks its host (sort mode, background setting, rescan) through SendData, which
        // the loader registered in DataCenter hands to whoever subscribed to SendDataEvent.
        [Fact]
        public void HostQueriesGoThroughTheRegisteredLoader()
        {
            var loader = new ComponentLoader();
            loader.SendDataEvent += data => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data) == "GetGLSortMode" ? "3" : "?");

            Assert.Equal("GameLibrary", loader.ComponentName());
            Assert.Equal("3", Encoding.UTF8.GetString(DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLSortMode"))));
        }
    }

    public class MacroProfilesTests
    {
        // The control-mode service answers "GetMacroProfile" with its data-contract JSON; the
        // screen sets the M1/M2 slots and sends the whole list back with "SyncToMacros".
        [Fact]
        public void ServiceMacroStepsSurviveTheSlotAssignment()
        {
            const string fromService = "[{\"NAME\":\"Combo\",\"STATE\":0,\"STEP\":[{\"DLY\":30,\"DUR\":120,\"KEY\":\"CRO\",\"PTS\":1700000000000}]}]";
            var macros = API_JSON<List<MacroProfiles>>.Deserialize(fromService);
            var step = Assert.Single(Assert.Single(macros).Steps);
            Assert.Equal(("CRO", 120, 30, 1700000000000L), (step.KeyName, step.HoldDurationInMs, step.DelayInMs, step.PressedTimestamp));

            macros[0].State = MacroProfiles.StateInfo.M1;
            Assert.Equal(fromService.Replace("\"STATE\":0", "\"STATE\":1"), API_JSON<List<MacroProfiles>>.Serialize(macros));
        }
    }

    public class LnkFileParserTests
    {
        // A shell link as Windows writes it: header, LinkInfo with the local path, then the
        // Unicode string data (arguments, icon location).
        internal static string WriteLnk(string localBasePath, string arguments, string icon, ushort hotkey)
        {
            const uint HasLinkInfo = 0x02, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0x4Cu);
            w.Write(new byte[16]);
            w.Write(HasLinkInfo | HasArguments | HasIconLocation | IsUnicode);
            w.Write(0x20u);                                   // FILE_ATTRIBUTE_ARCHIVE
            w.Write(0L); w.Write(0L); w.Write(0L);
            w.Write(1234u);                                   // file size
            w.Write(3);                                       // icon index
            w.Write(1u);                                      // show normal
            w.Write(hotkey);
            w.Write((ushort)0); w.Write(0u); w.Write(0u);
            byte[] path = Encoding.Default.GetBytes(localBasePath + "\0");
            w.Write((uint)(28 + path.Length + 1));            // LinkInfoSize
            w.Write(28u);                                     // LinkInfoHeaderSize
            w.Write(1u);                                      // VolumeIDAndLocalBasePath
            w.Write(0u);                                      // VolumeIDOffset
            w.Write(28u);                                     // LocalBasePathOffset
            w.Write(0u);                                      // CommonNetworkRelativeLinkOffset
            w.Write((uint)(28 + path.Length));                // CommonPathSuffixOffset
            w.Write(path);
            w.Write((byte)0);                                 // empty suffix
            foreach (string s in new[] { arguments, icon })
            {
                w.Write((ushort)s.Length);
                w.Write(Encoding.Unicode.GetBytes(s));
            }
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lnk");
            File.WriteAllBytes(file, ms.ToArray());
            return file;
        }

        [Fact]
        public void ReadsTargetArgumentsIconAndHotkey()
        {
            string file = WriteLnk(@"C:\Games\Game.exe", "-fullscreen", @"C:\Games\Game.ico", 0x0241);
            try
            {
                var info = LnkFileParser.ParseLnkFile(file);
                Assert.Equal(@"C:\Games\Game.exe", info.TargetPath);
                Assert.Equal("-fullscreen", info.Arguments);
                Assert.Equal(@"C:\Games\Game.ico", info.IconLocation);
                Assert.Equal(3, info.IconIndex);
                Assert.Equal("Ctrl+A", info.Hotkey);
                Assert.Null(info.WorkingDirectory);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void RejectsMissingAndForeignFiles()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lnk");
            Assert.Throws<FileNotFoundException>(() => LnkFileParser.ParseLnkFile(file));
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("MZ not a shortcut at all........"));
            try
            {
                Assert.Throws<InvalidDataException>(() => LnkFileParser.ParseLnkFile(file));
            }
            finally { File.Delete(file); }
        }
    }

    public class ScanTests
    {
        // The service's scan at its start, as ScanAll runs it: the flag the screen polls, then
        // both files read back from the screen's paths with the screen's own deserialisation.
        [Fact]
        public void StartUpScanListsTheStoreGamesOfBothRegistryViewsAndTheStartMenuShortcuts()
        {
            const string native = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            const string wow = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
            string[] keys = { native + "Steam App 570", wow + "Uplay Install 635", native + "NormeLorTextEditor" };
            string dir = Path.Combine(Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N"));
            string steamIcon = Path.Combine(dir, "steam", "570.ico"), ubisoftIcon = Path.Combine(dir, "Ubisoft Game Launcher", "0123abcd.ico"), exe = Path.Combine(dir, "game", "game.exe");
            string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\NormeLor\\Game Library\\Data\\";
            void Entry(string key, string name, string icon)
            {
                using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(key))
                {
                    entry.SetValue("DisplayName", name);
                    entry.SetValue("DisplayIcon", icon);
                }
            }
            try
            {
                foreach (string file in new[] { steamIcon, ubisoftIcon, exe })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, "icon");
                }
                Entry(keys[0], "Dota 2", "\"" + steamIcon + "\",0");
                Entry(keys[1], "Far Cry 3", ubisoftIcon);
                Entry(keys[2], "Text Editor", exe);   // not a store game
                Directory.CreateDirectory(Path.Combine(dir, "Start Menu", "Games"));
                File.Move(LnkFileParserTests.WriteLnk(exe, "-fullscreen", "", 0), Path.Combine(dir, "Start Menu", "Games", "Game X.lnk"));
                API_GameLibrary.DataCenter.Path_StartMenu = Path.Combine(dir, "Start Menu");

                var loader = new API_GameLibrary.ComponentLoader();
                loader.MainEntry();   // scans at start, as ScanAll does
                object flag = null;
                for (int i = 0; i < 20 && !"1".Equals(flag); i++)
                {
                    Thread.Sleep(500);
                    flag = Registry.GetValue(SharedData.Data.MCM_REG_PATH + "\\GameLibrary", "ScanAll", null);
                }
                Assert.Equal("1", flag);

                var games = JsonConvert.DeserializeObject<List<GameData_Common>>(File.ReadAllText(data + "lofpg.dat", Encoding.UTF8));
                Assert.Equal(new[] { "Dota 2 64 570 steam://rungameid/570", "Far Cry 3 32 635 uplay://launch/635/0" }, games.Select(g => $"{g.DisplayName} {g.Bit} {g.GameID} {g.LaunchUri}"));
                Assert.Equal(steamIcon, games[0].DisplayIcon);
                Assert.EndsWith(@"\Uninstall\Steam App 570", games[0].KeyPath, StringComparison.OrdinalIgnoreCase);   // Mono keeps key names in lower case
                Assert.All(games, g => Assert.True(File.Exists(g.IconLocation)));
                var program = Assert.Single(JsonConvert.DeserializeObject<List<StarMenuData_Program>>(File.ReadAllText(data + "lofst.dat", Encoding.UTF8)));
                Assert.Equal(("Game X", exe + " -fullscreen", Path.GetDirectoryName(exe)), (program.AppName, program.ExecuteFile, program.WorkPath));
                Assert.True(File.Exists(program.IconLocation));
                Assert.Equal("true", Encoding.UTF8.GetString(loader.DataReceived(Encoding.UTF8.GetBytes("RenewGameLibrary"))));
            }
            finally
            {
                foreach (string key in keys)
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                Directory.Delete(dir, true);
            }
        }
    }
}
