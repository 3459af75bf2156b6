// Stands for the Windows Runtime's Windows.Networking.Connectivity.LanIdentifier (a wired LAN port, by its adapter).
using System;

namespace Windows.Networking.Connectivity
{
    public sealed partial class LanIdentifier
    {
        public Guid NetworkAdapterId { get; internal set; }
    }
}
