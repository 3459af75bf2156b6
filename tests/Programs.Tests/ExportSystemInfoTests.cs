using Microsoft.Win32;
using Xunit;

namespace Programs.Tests
{
    public class ExportSystemInfoTests
    {
        [Fact]
        public void RegisterWriteDropsTheHivePrefixBeforeThePipeWrite()
        {
            const string key = @"SOFTWARE\NormeLorProgramsTests";
            try
            {
                ExportSystemInfo.Program.SetRegister(@"HKEY_LOCAL_MACHINE\" + key, "HDIVersion", "HDI-M5-Z01");
                using (RegistryKey written = Registry.LocalMachine.OpenSubKey(key))
                    Assert.Equal("HDI-M5-Z01", written?.GetValue("HDIVersion"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }
    }
}
