// Stands for the Windows Runtime's Windows.Devices.Power.BatteryReport: the capacities (null when the battery does not report them).
namespace Windows.Devices.Power
{
    public sealed partial class BatteryReport
    {
        public int? RemainingCapacityInMilliwattHours { get; internal set; }
        public int? FullChargeCapacityInMilliwattHours { get; internal set; }
    }
}
