// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceWatcherStatus.
namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus { Created = 0, Started = 1, EnumerationCompleted = 2, Stopping = 3, Stopped = 4, Aborted = 5 }
}
