// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformation: no Windows device
// enumeration exists here, so a selector finds no device.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public partial class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }

        public static IAsyncOperation<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter)
        {
            return TaskAsyncOperation<IReadOnlyList<DeviceInformation>>.FromResult(new List<DeviceInformation>());
        }
    }
}
