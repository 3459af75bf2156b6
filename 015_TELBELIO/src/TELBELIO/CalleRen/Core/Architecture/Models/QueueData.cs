/*
 * Pairs a device's DeviceInfo with its pending DeviceMessage queue; Device reads the HidStream
 * from DeviceInfo on each access.
 */
using TELBELIO.CalleRen.Core.Models;
using HidSharp;
using System.Collections.Concurrent;

namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public class QueueData
    {
        public DeviceInfo DeviceInfo { get; set; }
        public HidStream Device => DeviceInfo.HidStream;
        public ConcurrentQueue<DeviceMessage> DeviceMessageQueue { get; set; }

    }
}
