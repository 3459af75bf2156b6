// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformationUpdate: the changed properties of one device.
using System.Collections.Generic;

namespace Windows.Devices.Enumeration
{
    public sealed partial class DeviceInformationUpdate
    {
        public string Id { get; internal set; }
        public IReadOnlyDictionary<string, object> Properties { get; internal set; } = new Dictionary<string, object>();
    }
}
