using System;
using System.IO;
using System.Text;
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

    public class LnkFileParserTests
    {
        // A shell link as Windows writes it: header, LinkInfo with the local path, then the
        // Unicode string data (arguments, icon location).
        private static string WriteLnk(string localBasePath, string arguments, string icon, ushort hotkey)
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
}
