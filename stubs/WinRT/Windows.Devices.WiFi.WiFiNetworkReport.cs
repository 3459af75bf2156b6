// Stands for the Windows Runtime's Windows.Devices.WiFi.WiFiNetworkReport: the networks of a scan.
using System;
using System.Collections.Generic;

namespace Windows.Devices.WiFi
{
    public sealed partial class WiFiNetworkReport
    {
        public DateTimeOffset Timestamp { get; internal set; } = DateTimeOffset.Now;
        public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; internal set; } = new List<WiFiAvailableNetwork>();
    }
}
