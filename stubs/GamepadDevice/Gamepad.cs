// Stand-in for the gamepad: a HidSharp HidDevice with the vendor-specific interface (report 0x0F).
using HidSharp;

namespace GamepadDevice
{
    public partial class Gamepad : HidDevice
    {
        // Vendor page, output and input report 0x0F of 63 bytes.
        private static readonly byte[] VendorReportDescriptor =
        {
            0x06, 0x00, 0xFF, 0x09, 0x01, 0xA1, 0x01, 0x85, 0x0F, 0x15, 0x00, 0x26, 0xFF, 0x00,
            0x75, 0x08, 0x95, 0x3F, 0x09, 0x01, 0x91, 0x02, 0x09, 0x01, 0x81, 0x02, 0xC0
        };

        public Gamepad(string path = "gamepad-stand-in")
        {
            DevicePath = path;
        }

        /// <summary>The profile memory, read and written by offset.</summary>
        public byte[] Memory { get; } = new byte[4096];

        public byte Mode { get; set; } = 1;
        public byte MKeysFunction { get; set; }
        public int ReleaseNumber { get; set; } = 0x0131;

        /// <summary>When set, the pad takes every packet and answers none.</summary>
        public bool Silent { get; set; }

        public GamepadStream Stream { get; private set; }

        public override string DevicePath { get; }
        public override int VendorID => 0x0DB0;
        public override int ProductID => 0x1901;
        public override int ReleaseNumberBcd => ReleaseNumber;

        public override string GetFileSystemName() => DevicePath;
        public override int GetMaxInputReportLength() => 64;
        public override int GetMaxOutputReportLength() => 64;
        public override int GetMaxFeatureReportLength() => 0;
        public override byte[] GetRawReportDescriptor() => (byte[])VendorReportDescriptor.Clone();

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return Stream = new GamepadStream(this);
        }

        public override bool HasImplementationDetail(System.Guid detail) => false;
    }
}
