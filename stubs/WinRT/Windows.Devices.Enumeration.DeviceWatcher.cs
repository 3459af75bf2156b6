// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceWatcher: no device is found
// here, so a started watcher completes its enumeration at once and stops when told.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed partial class DeviceWatcher
    {
        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            Status = DeviceWatcherStatus.EnumerationCompleted;
            EnumerationCompleted?.Invoke(this, null);
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
