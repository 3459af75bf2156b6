/*
 * Carries the product and vendor ID strings read from a firmware image or device.
 */
namespace TELBELIO.CalleRen.Core.DfuUtils
{
    public class HardwareInfo
    {
        public string Pid { get; set; }
        public string Vid { get; set; }
    }
}
