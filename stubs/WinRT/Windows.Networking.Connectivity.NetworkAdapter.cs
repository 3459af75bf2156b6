// Stands for the Windows Runtime's Windows.Networking.Connectivity.NetworkAdapter (the adapter behind a connection profile).
using System;

namespace Windows.Networking.Connectivity
{
    public sealed partial class NetworkAdapter
    {
        public Guid NetworkAdapterId { get; internal set; }

        // Windows names an interface by its adapter GUID; an interface named otherwise gets Guid.Empty.
        internal static NetworkAdapter FromInterfaceId(string interfaceId)
        {
            Guid id;
            Guid.TryParse(interfaceId, out id);
            return new NetworkAdapter { NetworkAdapterId = id };
        }
    }
}
