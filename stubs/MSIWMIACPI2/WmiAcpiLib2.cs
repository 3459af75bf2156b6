// Stand-in for the vendor's WmiAcpiLib2 (WMI/ACPI calls into the embedded controller); no device here.
namespace MSIWMIACPI2
{
    public partial class WmiAcpiLib2
    {
        public enum Methods { GET }

        public class InvokeResults
        {
            // 1 when the method ran; Data holds what it returned.
            public int Flag;
            public byte[] Data = new byte[32];
        }

        // The WMI interface's major version; 0: the machine has none.
        public int WmiMajorVersion { get; private set; }

        public InvokeResults InvokeWmiMethod(Methods method, byte command, byte[] data)
        {
            return new InvokeResults { Flag = 0 };
        }
    }
}
