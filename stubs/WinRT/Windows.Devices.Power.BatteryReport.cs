// Stands for the Windows Runtime's Windows.Devices.Power.BatteryReport (a battery's state).
using Windows.System.Power;

namespace Windows.Devices.Power
{
    public sealed partial class BatteryReport
    {
        public BatteryStatus Status { get; internal set; }
    }
}
