/*
 * Translates between the bound gamepad and the application. Outgoing requests are built as 64-byte
 * packets or DeviceMessage objects and pushed to CommandQueue for DeviceInfo, and ReceiveData
 * parses each 64-byte reply by its command type. Profile reads are split into chunks of at most
 * SINGLE_HID_PACKET_LENGTH bytes. Each reply chunk is copied into ProfileBytes at its offset, and
 * the packet covering the last byte turns the buffer into a ProfileInfo and raises
 * OnProfileLoaded. BindDevice must run before any send, since every push targets DeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models.ProfileModels;

namespace TELBELIO.CalleRen.Core.Services
{
    /// <summary>
    /// 和裝置互動的接口
    /// </summary>
    public class DeviceProxyService
    {
        private int? lastWriteTicks;
        public DeviceInfo DeviceInfo { get; set; }
        public DeviceState DeviceState { get; set; } = new DeviceState();
        /// <summary>
        /// Reassembly buffer sized to the full profile; it is reused across reads, so new chunks
        /// overwrite the previous profile in place.
        /// </summary>
        byte[] ProfileBytes = new byte[ProfileInfo.GetProfilePacketLength()];
        /// <summary>
        /// Maximum number of profile bytes carried by one read or write packet.
        /// </summary>
        public const int SINGLE_HID_PACKET_LENGTH = 55;

        public event Action<KeyframeProfile> OnRgbUpdated;
        public event Action<DeviceState> OnGamepadModeUpdated;
        public event Action<CalibrationInfo> OnCalibrationInfoChanged;
        public event Action OnProfileLoaded;

        public void BindDevice(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public void LoadProfile()
        {
            CommandQueue.Instance.Push(DeviceInfo, GetReadProfileCommand());
        }

        public void SaveProfile()
        {
            PreviewProfile();
            SyncToROM();
        }

        public void PreviewProfile()
        {
        }

        public void SyncToROM()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Build(CommandType.SyncToROM));
        }

        public void RestoreFromROM()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Build(CommandType.RestoreFromROM));
        }

        public void SyncRGB()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.SyncRGB));
        }

        public void SetLightState(bool isPlay, int playFrameIndex)
        {
            // The play flag becomes 1 or 0, and the frame index is truncated to one byte, so index
            // 260 is sent as 4.
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.RGBControl, new[] { (byte)(isPlay ? 1 : 0), (byte)playFrameIndex }));
        }

        public void GoToXInputMode()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.ExitProfileConfig));
            Logger.Info();
        }

        public static CommandType Analysis(ProfilePacketInfo profilePacketInfo)
        {
            return profilePacketInfo.CommandType;
        }

        private void PutDataToProfile(ProfilePacketInfo packetInfo)
        {
            // PacketLength bytes of the chunk's payload land at the chunk's Offset in the profile
            // buffer.
            Array.Copy(packetInfo.ExtraData, 0, ProfileBytes, packetInfo.Offset, packetInfo.PacketLength);
        }

        private static bool IsReadProfileComplete(ProfilePacketInfo packetInfo)
        {
            // Completion is decided only by the chunk whose last byte is the profile's final byte;
            // for example, a 120-byte profile completes on the chunk ending at index 119.
            return packetInfo.LastByteIndexOfProfile == (ProfileInfo.GetProfilePacketLength() - 1);
        }

        public void ReceiveData(byte[] data)
        {
            // Replies shorter or longer than 64 bytes are dropped without parsing.
            if (data.Length != 64)
            {
                return;
            }

            var packetInfo = new ProfilePacketInfo(data);
            var command = Analysis(packetInfo);
            if (command == CommandType.ReadProfileAck)
            {
                PutDataToProfile(packetInfo);
                if (IsReadProfileComplete(packetInfo))
                {
                    var profileIndex = packetInfo.ProfileIndex;
                    var rawProfile = new ProfileInfo(ProfileBytes);
                    // Stores the assembled profile on the bound device before subscribers are told
                    // it is loaded.
                    DeviceInfo.Profile = rawProfile;
                    DeviceInfo.IsLoadingProfile = false;
                    OnProfileLoaded?.Invoke();
                }
                return;
            }
            else if (command == CommandType.ReadRGBStatusAck)
            {
                var lightFrame = ParseLightFrame(packetInfo.ExtraData);
                OnRgbUpdated?.Invoke(lightFrame);
                return;
            }
            else if (command == CommandType.CalibrationAck)
            {
                // Byte 5 equal to 1 means calibration mode; bits 0 to 4 of byte 6 give the LT, RT,
                // LS, RS and Motion flags, and the whole byte is kept as CalStatus.
                OnCalibrationInfoChanged?.Invoke(new CalibrationInfo()
                {
                    IsCalibrationMode = data[5] == 1,
                    CalStatus = data[6],
                    LT = BitCalc.IsBitSet(data[6], 0),
                    RT = BitCalc.IsBitSet(data[6], 1),
                    LS = BitCalc.IsBitSet(data[6], 2),
                    RS = BitCalc.IsBitSet(data[6], 3),
                    Motion = BitCalc.IsBitSet(data[6], 4)
                });
                return;
            }
            else if (command == CommandType.GamepadModeAck)
            {
                // Mode and M-key function come from the first two payload bytes, parsed through
                // their decimal text; if either parse fails, DeviceState is left unchanged and no
                // event fires.
                if (!Enum.TryParse(packetInfo.ExtraData[0].ToString(), out GamepadMode gamepadMode))
                {
                    Logger.Warn($"Unkown gamepad mode: ${packetInfo.ExtraData[0]}");
                    return;
                }
                if (!Enum.TryParse(packetInfo.ExtraData[1].ToString(), out MKeysFunction mKeysFunction))
                {
                    Logger.Warn($"Unkown MKeysFunction: ${packetInfo.ExtraData[1]}");
                    return;
                }

                Logger.Info($"Device state changed: {gamepadMode}, {mKeysFunction}");
                DeviceState.GamepadMode = gamepadMode;
                DeviceState.MKeysFunction = mKeysFunction;
                OnGamepadModeUpdated?.Invoke(DeviceState);
            }
        }

        private KeyframeProfile ParseLightFrame(byte[] bytes)
        {
            var lightFrame = new KeyframeProfile();
            var rgbs = new List<KeyframeRGB>();

            int index = 0;
            // Builds nine RGB triples from the first 27 payload bytes; for example, keyframe 2
            // uses bytes 6, 7 and 8.
            for (int i = 0; i < 9; i++)
            {
                rgbs.Add(new KeyframeRGB(bytes.Skip(index).Take(3)));
                index += 3;
            }
            lightFrame.RGBs = rgbs;
            return lightFrame;
        }

        List<byte[]> GetWriteProfileCommand(byte[] data, int profileNum, int offset)
        {
            var results = new List<byte[]>();
            var singlePacketLength = SINGLE_HID_PACKET_LENGTH;
            int remainingLength = data.Length;
            // The packet count is the data length divided by 55, rounded up, so 120 bytes give 3
            // packets carrying 55, 55 and 10 bytes.
            int repeatTime = (int)Math.Ceiling((double)remainingLength / (double)singlePacketLength);
            for (int i = 0; i < repeatTime; i++)
            {
                var offsetOfProfile = offset + i * singlePacketLength;
                var message = new byte[64];
                var dataLength = remainingLength > singlePacketLength ? singlePacketLength : remainingLength;
                message[0] = 0x0F;
                message[1] = 0x00;
                message[2] = 0x00;
                message[3] = 0x3C;
                message[4] = 0x21;
                message[5] = (byte)profileNum;
                // This chunk's offset in the profile, split into high and low bytes; offset 300 is
                // sent as 1 and 44.
                message[6] = (byte)(offsetOfProfile / 0x100);
                message[7] = (byte)(offsetOfProfile % 0x100);
                message[8] = (byte)dataLength;
                // data.Length - remainingLength is how much of data the earlier packets already
                // carried, so each packet copies the next slice.
                Array.Copy(data, data.Length - remainingLength, message, 9, dataLength);
                // Goes negative after the final, shorter packet, but the loop count was fixed
                // beforehand, so no extra packet is built.
                remainingLength -= SINGLE_HID_PACKET_LENGTH;
                results.Add(message);
            }
            return results;
        }

        public List<byte[]> GetReadProfileCommand()
        {
            // Requests the whole profile, from byte 0 through its last index.
            return GetReadProfileCommand(0, ProfileInfo.GetProfilePacketLength() - 1);
        }

        public List<byte[]> GetReadProfileCommand(int start, int end)
        {
            var results = new List<byte[]>();
            var singlePacketLength = SINGLE_HID_PACKET_LENGTH;
            // end is inclusive, so start 0 and end 119 request 120 bytes in packets at offsets 0,
            // 55 and 110, with lengths 55, 55 and 10.
            var remainingLength = end - start + 1;
            var repeatTime = (int)Math.Ceiling((double)remainingLength / (double)singlePacketLength);
            for (int i = 0; i < repeatTime; i++)
            {
                var dataLength = remainingLength > singlePacketLength ? singlePacketLength : remainingLength;
                var message = ProfilePacketInfo.GetBytes(CommandType.ReadProfile, 0, (start + i * singlePacketLength), dataLength);
                remainingLength -= SINGLE_HID_PACKET_LENGTH;
                results.Add(message);
            }
            return results;
        }

        public void SetCalibrationState(CalibrationMode calibrationState)
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.CalibrationControl, new byte[] { (byte)calibrationState }));
        }

        public void ReadCurrentMode()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.ReadGamepadMode));
        }

        public void SwitchGamepadMode(GamepadMode mode, MKeysFunction mKeysFunction)
        {
            Logger.Info($"{mode},{mKeysFunction}");
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.SwitchMode, new byte[] { (byte)mode, (byte)mKeysFunction }));
            // Queues a mode read right after the switch, so the device's reply, parsed as
            // GamepadModeAck in ReceiveData, can update DeviceState.
            ReadCurrentMode();
        }
    }
}
