// Stands for the Windows Runtime's Windows.Devices.Power.Battery: its report-updated event (no battery watcher runs here, so it is never raised).
using Windows.Foundation;

namespace Windows.Devices.Power
{
    public sealed partial class Battery
    {
        public event TypedEventHandler<Battery, object> ReportUpdated;
    }
}
