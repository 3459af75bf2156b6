/*
 * Speaks the controller's vendor-specific HID protocol for one bound device: it builds command
 * packets, pushes them through CommandQueue, and parses 64-byte replies handed in through
 * ReceiveData. A profile is read in 55-byte chunks reassembled in ProfileBytes; when the chunk
 * reaching the last byte arrives, the bytes become both the loaded ProfileInfo and the baseline in
 * WriteProfileRecord. Later writes compare a fresh serialization against that baseline and send
 * only the span that changed. BindDevice must run before other calls, since every command targets
 * DeviceInfo.
 */
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Services
{
    public partial class DeviceProxyService
    {
        /// <summary>
        /// Payload bytes per packet for profile reads and writes; a write packet carries a 9-byte
        /// header plus up to 55 bytes, filling exactly 64.
        /// </summary>
        public const int SINGLE_HID_PACKET_LENGTH = 55;
        /// <summary>The profile that WriteProfileToRAM writes and keeps its baseline under.</summary>
        private const int WRITE_PROFILE_NUM = 1;
        public event Action<KeyframeProfile> OnRgbUpdated;
        public event Action<DeviceState> OnGamepadModeUpdated;
        public event Action<CalibrationInfo> OnCalibrationInfoChanged;
        public event Action OnProfileLoaded;
        public DeviceInfo DeviceInfo { get; set; }
        /// <summary>
        /// Reassembly buffer sized to one full profile; each ReadProfileAck copies its chunk in at
        /// the chunk's offset.
        /// </summary>
        private byte[] ProfileBytes = new byte[ProfileInfo.GetProfilePacketLength()];
        public DeviceState DeviceState { get; set; } = new DeviceState();

        public DeviceProxyService()
        {
        }

        public void BindDevice(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public void LoadProfile()
        {
            // Removing before adding keeps repeated loads from attaching the failure handler more
            // than once.
            CommandQueue.Instance.OnMessageFailed -= CommandQueue_OnMessageFailed;
            CommandQueue.Instance.OnMessageFailed += CommandQueue_OnMessageFailed;
            CommandQueue.Instance.Push(DeviceInfo, GetReadProfileCommand());
        }


        /// <summary>
        /// For set loaded Profile
        /// </summary>
        public void SaveProfile()
        {
            Logger.Debug("SaveProfile next to execute PreviewProfile");
            // The changed bytes are queued for RAM first, so the SyncToROM command queued next
            // comes after that write.
            PreviewProfile();
            Logger.Debug("SaveProfile next to execute SyncToROM");
            SyncToROM();
        }


        /// <summary>
        /// For preview My Profile
        /// </summary>
        public void PreviewProfile()
        {
            Logger.Debug("PreviewProfile next to execute WriteProfileToRAM");
            // Passing false lets WriteProfileToRAM skip the send when the serialized profile
            // matches the stored baseline.
            WriteProfileToRAM(DeviceInfo.Profile.Serialize(), @override: false);
        }

        /// <summary>
        /// For execute SetAllLED command
        /// </summary>
        public void SyncToROM()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Build(CommandType.SyncToROM));
        }

        /// <summary>
        /// Reset to default profile
        /// </summary>
        public void RestoreFromROM()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Build(CommandType.RestoreFromROM));
        }



        public void SyncRGB()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.SyncRGB));
        }

        //Start or Pause to Play the key light
        /// <summary>
        /// Preview function
        /// </summary>
        /// <param name="isPlay"></param>
        /// <param name="playFrameIndex"></param>
        public void SetLightState(bool isPlay, int playFrameIndex)
        {
            // The frame index is cast to one byte, so only its low 8 bits are sent.
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.RGBControl, isPlay ? (byte)1 : (byte)0, (byte)playFrameIndex));
        }

        public void GoToXInputMode()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.ExitProfileConfig));
            Logger.Info();
        }

        #region Write Profile

        public void WriteProfileToRAM(IEnumerable<byte> bytes, bool @override = false)
        {
            Logger.Debug((@override ? "[Override]" : string.Empty) + BitConverter.ToString(bytes.ToArray()));

            var lastWrittenBytes = WriteProfileRecord.Instance.Get(DeviceInfo.DeviceId, WRITE_PROFILE_NUM);
            Logger.Debug("lastWrittenBytes:" + BitConverter.ToString(lastWrittenBytes));
            if (!@override && bytes.SequenceEqual(lastWrittenBytes))
            {
                Logger.Debug("Noting to change");
                return;
            }
            // Diff yields the first and last differing indices and only that inclusive span is
            // sent; a start of 4 and end of 9 gives a 6-byte payload written at profile offset 4.
            var compareResult = BytesCompare.Diff(bytes, lastWrittenBytes);
            var diffBytes = new byte[compareResult.EndDiffIndex + 1 - compareResult.StartDiffIndex];
            Array.Copy(bytes.ToArray(), compareResult.StartDiffIndex, diffBytes, 0, diffBytes.Length);
            var command = GetWriteProfileCommand(diffBytes, WRITE_PROFILE_NUM, compareResult.StartDiffIndex);
            CommandQueue.Instance.Push(DeviceInfo, command);
            // The baseline moves to the full new bytes as soon as the write is queued, so the next
            // preview diffs against what was just sent.
            WriteProfileRecord.Instance.Update(DeviceInfo.DeviceId, WRITE_PROFILE_NUM, bytes.ToArray());
            lastWriteTicks = Environment.TickCount;
        }
        #endregion
        int? lastWriteTicks;
        public static CommandType Analysis(ProfilePacketInfo profilePacketInfo)
        {
            return profilePacketInfo.CommandType;
        }

        private void PutDataToProfile(ProfilePacketInfo packetInfo)
        {
            // Each chunk lands at the offset carried in its packet, so its place in the buffer
            // comes from the reply rather than from arrival order.
            Array.Copy(packetInfo.ExtraData, 0, ProfileBytes, packetInfo.Offset, packetInfo.PacketLength);
        }

        private static bool IsReadProfileComplete(ProfilePacketInfo packetInfo)
        {
            // Completion is judged only by whether this packet ends at the profile's last byte,
            // not by counting the chunks received.
            return packetInfo.LastByteIndexOfProfile == (ProfileInfo.GetProfilePacketLength() - 1);
        }

        /// <summary>
        /// Receives data from device
        /// </summary>
        /// <param name="data"></param>
        public void ReceiveData(byte[] data)
        {
            // Only full 64-byte reports are parsed; anything else is dropped without notice.
            if (data.Length != 64) return;

            var packetInfo = new ProfilePacketInfo(data);
            var cmd = Analysis(packetInfo);
            if (cmd == CommandType.ReadProfileAck)
            {
                PutDataToProfile(packetInfo);
                if (IsReadProfileComplete(packetInfo))
                {
                    // The read bytes also become the write baseline, so a preview straight after
                    // loading sends nothing unless something was edited. They are kept under the
                    // profile number WriteProfileToRAM writes, not the read ack's 0.
                    WriteProfileRecord.Instance.Update(DeviceInfo.DeviceId, WRITE_PROFILE_NUM, ProfileBytes);
                    DeviceInfo.Profile = new ProfileInfo(ProfileBytes);
                    DeviceInfo.IsLoadingProfile = false;
                    OnProfileLoaded?.Invoke();
                    return;
                }
            }
            else if (cmd == CommandType.ReadRGBStatusAck)
            {
                var frame = ParseLightFrame(packetInfo.ExtraData);
                OnRgbUpdated?.Invoke(frame);
                return;
            }
            else if (cmd == CommandType.CalibrationAck)
            {
                // Calibration is read from the raw report: byte 5 equal to 1 means calibration
                // mode, and byte 6 is a flag set whose bit positions 0 to 4 give the LT, RT, LS,
                // RS and Motion flags.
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
            else if (cmd == CommandType.GamepadModeAck)
            {
                // Payload byte 0 is the mode and byte 1 the MKeysFunction value, both parsed from
                // their decimal text; if either parse fails, DeviceState stays unchanged and no
                // event fires.
                if (!Enum.TryParse<GamepadMode>(packetInfo.ExtraData[0].ToString(), out var gamepadMode))
                {
                    Logger.Warn(string.Format("Unkown gamepad mode: ${0}", packetInfo.ExtraData[0]));
                    return;
                }
                if (!Enum.TryParse<MKeysFunction>(packetInfo.ExtraData[1].ToString(), out var mKeysFunction))
                {
                    Logger.Warn(string.Format("Unkown MKeysFunction: ${0}", packetInfo.ExtraData[1]));
                    return;
                }
                Logger.Info(string.Format("Device state changed: {0}, {1}", gamepadMode, mKeysFunction));
                DeviceState.GamepadMode = gamepadMode;
                DeviceState.MKeysFunction = mKeysFunction;
                OnGamepadModeUpdated?.Invoke(DeviceState);
            }
        }

        private KeyframeProfile ParseLightFrame(byte[] bytes)
        {
            var frame = new KeyframeProfile();
            var list = new List<KeyframeRGB>();
            var readCount = 0;
            // The payload holds RGB_COUNT entries back to back, each KeyframeRGB.PACKET_LENGTH
            // bytes long, read in order.
            for (var i = 0; i < KeyframeProfile.RGB_COUNT; i++)
            {
                list.Add(new KeyframeRGB(bytes.Skip(readCount).Take(KeyframeRGB.PACKET_LENGTH)));
                readCount += KeyframeRGB.PACKET_LENGTH;
            }
            frame.RGBs = list;
            return frame;
        }

        /// <summary>
        /// Get commands that sync app profile to device
        /// Write profile to device
        /// 0f 00 00 3c 21 01 data(55)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="profileNum"></param>
        private List<byte[]> GetWriteProfileCommand(byte[] data, int profileNum, int offset)
        {
            var commands = new List<byte[]>();
            var FileSize = SINGLE_HID_PACKET_LENGTH;
            var allFilesSize = data.Count();
            // Worked example: 120 changed bytes at offset 300 need 3 packets, sent to addresses
            // 300, 355 and 410 with sizes 55, 55 and 10.
            var numOfFiles = (int)Math.Ceiling((double)allFilesSize / FileSize);
            for (var i = 0; i < numOfFiles; i++)
            {
                var thisFileStartAddr = offset + i * FileSize;
                var thisFileData = new byte[64];
                var thisFileSize = (allFilesSize > FileSize) ? FileSize : allFilesSize;
                thisFileData[0] = 0x0f; // report id
                thisFileData[1] = 0x00;
                thisFileData[2] = 0x00;
                thisFileData[3] = 0x3c;
                thisFileData[4] = 0x21; // writecmd
                thisFileData[5] = (byte)(profileNum); // profile
                // The start address is split high byte first, so 300 becomes 1 then 44.
                thisFileData[6] = (byte)(thisFileStartAddr / 256); // Localtion.H
                thisFileData[7] = (byte)(thisFileStartAddr % 256); // Localtion.L
                thisFileData[8] = (byte)(thisFileSize); // data size
                // allFilesSize counts what is still unsent, so data.Length - allFilesSize is where
                // the unsent part begins: 0, 55, then 110 in the example above.
                Array.Copy(data, data.Length - allFilesSize, thisFileData, 9, thisFileSize); // copy file data
                allFilesSize -= SINGLE_HID_PACKET_LENGTH;
                commands.Add(thisFileData);
            }
            return commands;
        }
        #region ReadCommand

        public List<byte[]> GetReadProfileCommand()
        {
            // Reads the whole profile, indices 0 through length - 1, from profile number 0.
            return GetReadProfileCommand(0, ProfileInfo.GetProfilePacketLength() - 1);
        }

        public List<byte[]> GetReadProfileCommand(int start, int end)
        {
            var commands = new List<byte[]>();
            var FileSize = SINGLE_HID_PACKET_LENGTH;
            var allFilesSize = end - start + 1;
            var numOfFiles = (int)Math.Ceiling((double)allFilesSize / FileSize);
            for (var i = 0; i < numOfFiles; i++)
            {
                var thisFileSize = (allFilesSize > FileSize) ? FileSize : allFilesSize;
                // Each read packet asks for up to 55 bytes, starting 55 further on than the last;
                // a 130-byte range from 0 becomes requests for 0..54, 55..109 and 110..129.
                var cmd = ProfilePacketInfo.GetBytes(CommandType.ReadProfile, 0, start + i * FileSize, thisFileSize, new byte[] { });
                allFilesSize -= SINGLE_HID_PACKET_LENGTH;
                commands.Add(cmd);
            }
            return commands;
        }


        #endregion
        #region CalibrateCommand
        public void SetCalibrationState(CalibrationMode calibrationState)
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.CalibrationControl, (byte)calibrationState));
        }

        public void ReadCurrentMode()
        {
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.ReadGamepadMode));
        }

        public void SwitchGamepadMode(GamepadMode mode, MKeysFunction mKeysFunction)
        {
            Logger.Info(string.Format("{0},{1}", mode, mKeysFunction));
            CommandQueue.Instance.Push(DeviceInfo, DeviceMessage.Immediate(CommandType.SwitchMode, (byte)mode, (byte)mKeysFunction));
            // The mode is read back right away so the GamepadModeAck updates DeviceState and
            // raises OnGamepadModeUpdated.
            ReadCurrentMode();
        }
        #endregion
    }
}
