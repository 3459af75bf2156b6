using System;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;

namespace TELBELIO.CalleRen.Core.Services
{
    /// <summary>
    /// The feature and device switches, and the end of a profile load that the device never
    /// answers.
    /// </summary>
    public partial class DeviceProxyService
    {
        public event Action<string> OnProfileLoadFailed;

        public void SetFeatureState(bool enable)
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.SetFeatureState, (byte)(enable ? 1 : 0)));
        }

        public void SetDeviceState(bool disable)
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.DisableDevice, (byte)(disable ? 1 : 0)));
        }

        /// <summary>
        /// A read of the bound device's profile that ran out of resends ends the load: the rest of
        /// its reads are dropped from the queue and the failure is reported.
        /// </summary>
        private void CommandQueue_OnMessageFailed(DeviceInfo device, DeviceMessage message)
        {
            if (device == null || DeviceInfo == null || device.DeviceId != DeviceInfo.DeviceId)
                return;
            if (message?.Data == null || message.Data.Length <= 4 || ProfilePacketInfo.GetCommandType(message.Data[4]) != CommandType.ReadProfile)
                return;

            CommandQueue.Instance.RemoveMessages(device, x => x.Data.Length > 4 && ProfilePacketInfo.GetCommandType(x.Data[4]) == CommandType.ReadProfile);
            OnProfileLoadFailed?.Invoke($"Profile load failed: {message.DebugTag} was not answered");
        }
    }
}
