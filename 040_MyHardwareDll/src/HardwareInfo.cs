/*
 * Reads GPU frequency, SoC core count and per-core CPU frequency by passing dotted path strings to
 * one IIpfEfClient, created as ClientApiJson in the constructor, and returns each result as a
 * JToken. Dispose releases that client when it implements IDisposable.
 */
using Ipf;
using Newtonsoft.Json.Linq;
using System;

namespace MyHardwareDll
{
    public class HardwareInfo
    {
        private IIpfEfClient ipf;

        public HardwareInfo()
        {
            ipf = new ClientApiJson();
        }

        /// <summary>
        /// GPU周波数
        /// </summary>
        public JToken GetGpuFrequency()
        {
            return ipf.GetValue("Platform.Graphics.IGfx.Performance.Frequency.ActualFrequency");
        }

        /// <summary>
        /// コアカウント
        /// </summary>
        public JToken GetCoreCount()
        {
            return ipf.GetValue("Platform.SOC.Info.CoreCount");
        }

        /// <summary>
        /// コア周波数
        /// </summary>
        public JToken GetCoreFrequency(int coreId)
        {
            // The id goes into the path as given, so coreId 2 reads
            // "Platform.CPU.Performance.Core.2.Frequency".
            string path = $"Platform.CPU.Performance.Core.{coreId}.Frequency";
            return ipf.GetValue(path);
        }

        public void Dispose()
        {
            (ipf as IDisposable)?.Dispose();
        }
    }
}
