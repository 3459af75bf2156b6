// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformation: its properties,
// pairing state and watcher (no Windows device enumeration exists here).
using System.Collections.Generic;

namespace Windows.Devices.Enumeration
{
    public partial class DeviceInformation
    {
        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();
        public IReadOnlyDictionary<string, object> Properties => properties;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>Takes over the changed properties; "System.ItemNameDisplay" renames the device.</summary>
        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (KeyValuePair<string, object> p in updateInfo.Properties)
            {
                properties[p.Key] = p.Value;
                if (p.Key == "System.ItemNameDisplay" && p.Value is string name)
                    Name = name;
                if (p.Key == "System.Devices.Aep.IsPaired" && p.Value is bool paired)
                    Pairing.IsPaired = paired;
            }
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }
}
