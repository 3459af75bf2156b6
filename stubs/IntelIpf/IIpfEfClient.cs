// Stand-in for Intel Ipf's IIpfEfClient: a client of the Ipf telemetry service, read by path.
using System;
using Newtonsoft.Json.Linq;

namespace Ipf
{
    public partial interface IIpfEfClient : IDisposable
    {
        JToken GetValue(string path);
    }
}
