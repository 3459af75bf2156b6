/*
 * Holds a device's vendor id, product id and DeviceType mode, set by the constructor and
 * changeable afterwards.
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
