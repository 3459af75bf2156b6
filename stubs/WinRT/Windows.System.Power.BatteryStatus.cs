// Stands for the Windows Runtime's Windows.System.Power.BatteryStatus (same values).
namespace Windows.System.Power
{
    public enum BatteryStatus
    {
        NotPresent = 0,
        Discharging = 1,
        Idle = 2,
        Charging = 3
    }
}
