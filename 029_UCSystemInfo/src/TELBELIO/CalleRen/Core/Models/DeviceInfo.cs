/*
 * Wraps one HID device and reads its identity strings once, in the constructor. Vid, Pid and
 * DeviceId are read live from the HidDevice. Serial, Manufacturer and ProductName stay null if the
 * device refuses the request, and Version becomes "000" when it cannot be formatted.
 */
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using System;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Models
{
    public partial class DeviceInfo
    {
        public bool IsLoadingProfile { get; set; } = true;
        public delegate void KeyChangedEventHandler(DeviceInfo deviceInfo, string keyName, double oldValue, double newValue);
        public event KeyChangedEventHandler? KeyChanged;

        public delegate void DataReceivedEventHandler(DeviceInfo deviceInfo, byte[] data);
        public event DataReceivedEventHandler? DataReceived;

        private ReportDescriptor _reportDescriptor;

        public DeviceInfo(HidDevice hidDevice, ReportDescriptor descriptor)
        {
            HidDevice = hidDevice;

            _reportDescriptor = descriptor;

            // Picks the first device item whose usages include either of the two listed values;
            // stays null when none match.
            DeviceItem = _reportDescriptor.DeviceItems.FirstOrDefault(x => x.Usages.GetAllValues().Any(y => y == 0x00010005 || y == 0x00010004));

            // Each identity query is wrapped on its own, so one failing request does not block the
            // others or the constructor.
            try
            {
                Serial = HidDevice.GetSerialNumber();
            }
            catch
            {
            }

            try
            {
                Manufacturer = HidDevice.GetManufacturer();
            }
            catch
            {
            }

            try
            {
                // The BCD release number is printed in hex and split after its first digit: 0x0102
                // gives "102", which becomes "1.02". 0x1234 gives "1.23", because only three
                // digits are used. A value under 0x100 gives fewer than three digits, so indexing
                // throws and the catch applies.
                string hexValue = Convert.ToString(HidDevice.ReleaseNumberBcd, 16);
                Version = $"{hexValue[0]}.{hexValue[1]}{hexValue[2]}";
            }
            catch
            {
                Version = "000";
            }

            try
            {
                ProductName = HidDevice.GetProductName();
            }
            catch
            {

            }
        }

        public string DeviceId => HidDevice.DevicePath;
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public int Vid => HidDevice.VendorID;
        public int Pid => HidDevice.ProductID;
        public string Serial { get; set; }
        public string Version { get; set; }
        public HidDevice HidDevice { get; set; }
        public HidStream HidStream { get; set; }
        public DeviceItem DeviceItem { get; set; }
    }
}
