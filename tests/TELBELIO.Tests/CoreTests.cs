using System;
using System.Linq;
using GetCurrentGamePadFwVersion_DLL;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Services;
using Xunit;

namespace TELBELIO.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Connecting_the_pad_sends_the_queued_reads_and_parses_its_profile_and_mode()
        {
            Pad.Connect();
            Pad.Device.Mode = (byte)GamepadMode.PELRAVEL;
            Pad.Device.Memory[58] = 7; // index byte of the first key, "Up"
            AppServices.Instance.DeviceProxyService.ReadCurrentMode();
            AppServices.Instance.LoadProfile();
            Assert.True(Pad.WaitUntil(() => !AppServices.Instance.IsProfileLoading, 5000));

            var reads = Pad.Written((byte)CommandType.ReadProfile);
            Assert.Equal((int)Math.Ceiling(ProfileInfo.GetProfilePacketLength() / 55.0), reads.Select(x => x[6] * 256 + x[7]).Distinct().Count());
            Assert.Equal(7, AppServices.Instance.CurrentProfile["Up"].Index);
            Assert.True(Pad.WaitUntil(() => AppServices.Instance.DeviceProxyService.DeviceState.GamepadMode == GamepadMode.PELRAVEL, 2000));
        }

        [Fact]
        public void A_preview_right_after_the_profile_loads_sends_no_profile_bytes()
        {
            Pad.Connect();
            Pad.Device.Memory[34] += 1; // differs from anything written to the pad before
            AppServices.Instance.LoadProfile();
            Assert.True(Pad.WaitUntil(() => !AppServices.Instance.IsProfileLoading, 5000));
            var writes = Pad.Written(0x21).Length;
            var syncs = Pad.Written((byte)CommandType.SyncToROM).Length;

            AppServices.Instance.DeviceProxyService.PreviewProfile();
            AppServices.Instance.DeviceProxyService.SyncToROM(); // queued behind any profile write
            Assert.True(Pad.WaitUntil(() => Pad.Written((byte)CommandType.SyncToROM).Length > syncs, 5000));
            Assert.Equal(writes, Pad.Written(0x21).Length);
        }

        [Fact]
        public void A_pad_plugged_back_at_the_same_path_after_a_command_sent_while_it_was_out_loads_its_profile()
        {
            Pad.Connect();
            var gone = Pad.Device;
            Pad.Disconnect();
            gone.Stream.Dispose(); // the OS closes the handle of a gone device
            AppServices.Instance.DeviceProxyService.SetFeatureState(true); // the proxy is still bound to it

            Pad.Connect(gone.DevicePath); // waits for the profile load to end
            Assert.NotEmpty(Pad.Written((byte)CommandType.ReadProfile));
        }

        [Fact]
        public void A_read_the_pad_never_answers_is_resent_five_times_then_the_pad_is_reset_and_the_load_fails()
        {
            Pad.Connect();
            var failed = "";
            AppServices.Instance.DeviceProxyService.OnProfileLoadFailed += reason => failed = reason;
            var before = Pad.Written((byte)CommandType.ReadProfile).Length;
            Pad.Device.Silent = true;
            try
            {
                AppServices.Instance.LoadProfile();
                Assert.True(Pad.WaitUntil(() => failed != "" && !AppServices.Instance.IsProfileLoading, 9000));
            }
            finally
            {
                Pad.Device.Silent = false;
            }

            Assert.Contains("offset=0", failed);
            Assert.Equal(6, Pad.Written((byte)CommandType.ReadProfile).Length - before);
            // The failure is reported just before the reset is pushed, on the queue's timer thread.
            Assert.True(Pad.WaitUntil(() => Pad.Written((byte)CommandType.ResetDevice).Length > 0, 2000));
        }

        [Fact]
        public void A_resend_the_pad_no_longer_takes_still_counts_toward_the_reset()
        {
            Pad.Connect();
            var message = DeviceMessage.Build(CommandType.SyncToROM);
            Pad.Device.Silent = true;
            try
            {
                CommandQueue.Instance.Push(AppServices.Instance.CurrentDevice, message);
                Assert.True(Pad.WaitUntil(() => message.MessageStatus == MessageStatus.Sent, 5000));
                Pad.Device.Stream.Dispose(); // every write now fails
                Assert.True(Pad.WaitUntil(() => message.ResendCount == 1, 3000));
            }
            finally
            {
                Pad.Disconnect();
            }
        }

        [Fact]
        public void A_profile_change_is_written_as_the_diff_and_reverting_it_gives_the_original_bytes()
        {
            var original = new byte[ProfileInfo.GetProfilePacketLength()];
            var profile = new ProfileInfo(original);
            Assert.Equal(original, profile.Serialize());

            profile["CRO"].MapKeyName = "CIR";
            profile["CRO"].KeyBasicFlag.KeyTurboEn = true;
            profile.L2.BasicKeyProfile.DeadRange = 9;
            var changed = profile.Serialize().ToArray();
            var reread = new ProfileInfo(changed);
            Assert.Equal("CIR", reread["CRO"].MapKeyName.Split(',')[0]);
            Assert.True(reread["CRO"].KeyBasicFlag.KeyTurboEn);
            Assert.Equal(9, reread.L2.BasicKeyProfile.DeadRange);
            var diff = BytesCompare.Diff(changed, original);
            Assert.Equal(58 + 8 * 8 + 1, diff.StartDiffIndex); // CRO is the ninth key; its flag byte

            reread["CRO"].MapKeyName = "";
            reread["CRO"].KeyBasicFlag.KeyTurboEn = false;
            reread.L2.BasicKeyProfile.DeadRange = 0;
            Assert.Equal(original, reread.Serialize());
        }

        [Fact]
        public void A_device_message_is_packed_with_the_header_and_a_reply_is_parsed_back()
        {
            var request = ProfilePacketInfo.GetBytes(CommandType.ReadProfile, 0, 300, 55, new byte[0]);
            Assert.Equal(new byte[] { 0x0F, 0, 0, 0x3C, 0x04, 0, 1, 44, 55 }, request);
            Assert.Equal("ReadProfile, offset=300, len=55", DeviceMessage.CreateDebugTag(request));

            var reply = new byte[64];
            Array.Copy(new byte[] { 0x0F, 0, 0, 0x3C, 0x05, 0, 1, 44, 3, 0xAA, 0xBB, 0xCC }, reply, 12);
            var parsed = new ProfilePacketInfo(reply);
            Assert.Equal(CommandType.ReadProfileAck, parsed.CommandType);
            Assert.Equal(300, parsed.Offset);
            Assert.Equal(302, parsed.LastByteIndexOfProfile);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, parsed.ExtraData);
            Assert.Equal(new byte[] { 0x0F, 0, 0, 0x3C, 0x24, 3, 1 }, DeviceMessage.Build(CommandType.SwitchMode, 3, 1).Data);
        }

        [Fact]
        public void Ack_rules_match_a_read_only_to_its_own_reply_and_skip_unsolicited_reports()
        {
            var read = DeviceMessage.Raw(ProfilePacketInfo.GetBytes(CommandType.ReadProfile, 0, 55, 55, new byte[0]));
            var reply = ProfilePacketInfo.GetBytes(CommandType.ReadProfileAck, 0, 55, 55, new byte[0]);
            Assert.True(read.IsAckMatched(reply));
            Assert.False(read.IsAckMatched(ProfilePacketInfo.GetBytes(CommandType.ReadProfileAck, 0, 0, 55, new byte[0])));

            var build = DeviceMessage.Build(CommandType.SyncToROM);
            Assert.True(build.IsAckMatched(new byte[] { 0x0F, 0, 0, 0x3C, 0x06 }));
            Assert.False(build.IsAckMatched(new byte[] { 0x0F, 0, 0, 0x3C, 0x27 }));
            Assert.False(build.IsAckMatched(new byte[] { 0x0F, 0, 0 }));
            build.NeedAck = false;
            Assert.True(build.IsAckMatched(null));
        }

        [Fact]
        public void Bad_input_is_refused_before_it_reaches_the_device()
        {
            Assert.Throws<ArgumentNullException>(() => CommandQueue.Instance.Push(null, DeviceMessage.Build(CommandType.SyncToROM)));
            Assert.Throws<ArgumentException>(() => CommandQueue.Instance.Push(null, new byte[0]));
            Assert.Throws<ArgumentException>(() => new ProfilePacketInfo(new byte[63]));
            var key = new ProfileInfo(new byte[ProfileInfo.GetProfilePacketLength()])["Up"];
            Assert.Throws<ArgumentException>(() => key.MapTo(new[] { 1, 2, 3, 4, 5, 6 }));
            Assert.Throws<ArgumentException>(() => key.MapTo(new[] { 99 }));
        }

        [Fact]
        public void The_firmware_version_is_read_from_the_connected_pad()
        {
            Pad.Connect();
            var reader = new GetCurrentGamePadFwVersion();
            Assert.True(reader.GetIsConnected());
            Assert.Equal("2.05", reader.GetCurrentVersion());
        }
    }
}
