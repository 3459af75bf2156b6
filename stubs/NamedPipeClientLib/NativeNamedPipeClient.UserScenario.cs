// Stand-in for NamedPipeClientLib.NativeNamedPipeClient.WMI2's interface version (members API_UserScenario calls).
namespace NamedPipeClientLib
{
    public static partial class NativeNamedPipeClient
    {
        public static partial class WMI2
        {
            // The board's WMI/ACPI interface version; 0: there is none here (as MSIWMIACPI2's stand-in reports).
            public static int WmiMajorVersion
            {
                get { return 0; }
            }
        }
    }
}
