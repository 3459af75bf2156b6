/*
 * Holds the Vid, Pid and DeviceType Mode passed to the constructor; all three remain settable
 * afterwards.
 */
using System;

namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public class DeviceConfig
    {
        public DeviceConfig(Int32 vid, Int32 pid, DeviceType mode)
        {
            Vid = vid; Pid = pid; Mode = mode;
        }

        public Int32 Vid { get; set; }
        public Int32 Pid { get; set; }
        public DeviceType Mode { get; set; }
    }

}
