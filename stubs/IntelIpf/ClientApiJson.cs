// Stand-in for Intel Ipf's ClientApiJson: the JSON client of the Ipf service. Without that service
// only what the machine itself tells is answered; every other path gives a JSON null.
using System;
using Newtonsoft.Json.Linq;

namespace Ipf
{
    public partial class ClientApiJson : IIpfEfClient
    {
        public JToken GetValue(string path)
        {
            if (path == "Platform.SOC.Info.CoreCount")
            {
                return new JValue(Environment.ProcessorCount);
            }
            return JValue.CreateNull();
        }

        public void Dispose()
        {
        }
    }
}
