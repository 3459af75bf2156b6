/*
 * Pairs a USB vendor ID and product ID with the device type that decides how a matching HID device
 * is handled.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public class DeviceConfig
    {
        public DeviceConfig(int vid, int pid, DeviceType mode)
        {
            Vid = vid;
            Pid = pid;
            Mode = mode;
        }

        public int Vid { get; set; }
        public int Pid { get; set; }
        public DeviceType Mode { get; set; }
    }
}
