using System;
using System.IO;
using System.Text;
using OmApSvcBroker.CS;
using ValreVel;
using Xunit;

namespace Programs.Tests
{
    public class ToolTests
    {
        [Fact]
        public void Crc32OfKnownInputIsTheStandardChecksum()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "123456789", Encoding.ASCII);
                Assert.Equal(0xCBF43926u, Crc32.ComputeFile(file));
                File.WriteAllBytes(file, new byte[0]);
                Assert.Equal(0u, Crc32.ComputeFile(file));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Throws<FileNotFoundException>(() => Crc32.ComputeFile(file));
        }

        // The firmware variable library (UEFIVaribleDll.dll) is Windows-only: every read fails,
        // so the guarded methods report an unsupported model and the unguarded one throws.
        [Fact]
        public void WithoutTheFirmwareVariableTheKeySwapReportsUnsupported()
        {
            Assert.False(WinAndFnChange.IsSupport_WinAndFnKeyTurnOff_Function());
            Assert.False(WinAndFnChange.IsSupport_WinAndFnKeyChange_Function(1, out bool current));
            Assert.False(current);
            string list = "";
            WinAndFnChange.IsSupport_WinAndFnKeyRead_Function(ref list);
            Assert.Equal("Fall", list);
            Assert.Throws<DllNotFoundException>(() => WinAndFnChange.Set_BIOS_Flag_Of_Tile(true));
        }

        [Fact]
        public void OsdInfoLabelsFollowTheUiLanguage()
        {
            var pick = typeof(DalveZo.DalveZo).GetMethod("GetMultiLanguageString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            int lcid = DalveZo.DalveZo.iUILCID;
            try
            {
                DalveZo.DalveZo.iUILCID = 1031;
                pick.Invoke(null, null);
                Assert.Equal("Einzelbildrate", DalveZo.DalveZo.sFPS);
                DalveZo.DalveZo.iUILCID = 9999;
                pick.Invoke(null, null);
                Assert.Equal("Frame rate", DalveZo.DalveZo.sFPS);
            }
            finally
            {
                DalveZo.DalveZo.iUILCID = lcid;
            }
        }

        [Fact]
        public void OsdInfoReadsTheRegistryOnlyUnderLmOrCu()
        {
            const string key = @"SOFTWARE\NormeLorProgramsTests";
            using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                k.SetValue("Mode", "3.2");
            try
            {
                Assert.Equal("3.2", DalveZo.DalveZo.ReadRegistry("CU", key, "Mode"));
                Assert.Equal("ReadRegistryERROR", DalveZo.DalveZo.ReadRegistry("HKCU", key, "Mode"));
                Assert.Equal("ReadRegistryERROR", DalveZo.DalveZo.ReadRegistry("CU", key, "Missing"));
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
