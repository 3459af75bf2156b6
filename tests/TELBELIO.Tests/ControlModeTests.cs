using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using API_ControlMode;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using Xunit;
using static API_ControlMode.DataCenter.ControlProfile;

namespace TELBELIO.Tests
{
    public class ControlModeTests
    {
        private static string Send(ComponentLoader loader, string command)
        {
            return Encoding.UTF8.GetString(loader.DataReceived(Encoding.UTF8.GetBytes(command)));
        }

        private static ComponentLoader StartComponent()
        {
            Pad.Connect();
            var loader = new ComponentLoader();
            Assert.Equal(0, loader.MainEntry());
            DataCenter.gamepad.ProfilePath = Path.Combine(Path.GetTempPath(), "TELBELIO.Tests", "ControlProfile.json");
            return loader;
        }

        [Fact]
        public void Commands_after_MainEntry_go_through_DataReceived_to_the_pad()
        {
            var loader = StartComponent();
            Assert.Equal("done", Send(loader, "GoToXInputMode"));
            Assert.Equal("done", Send(loader, "GoToDesktopMode"));
            Assert.True(Pad.WaitUntil(() => Pad.Device.Mode == 4, 2000));
            Assert.True(Pad.WaitUntil(() => Send(loader, "GetControlMode") == "Desktop", 2000));
            Assert.Equal("2.05", Send(loader, "GetFirmwareVerion"));
        }

        [Fact]
        public void While_a_profile_loads_only_CancelCalibrate_is_taken_and_unknown_commands_are_echoed()
        {
            var loader = StartComponent();
            AppServices.Instance.IsProfileLoading = true;
            try
            {
                Assert.Equal("GoToXInputMode", Send(loader, "GoToXInputMode"));
                Assert.Equal("done", Send(loader, "CancelCalibrate"));
            }
            finally
            {
                AppServices.Instance.IsProfileLoading = false;
            }
            Assert.Equal("NoSuchCommand", Send(loader, "NoSuchCommand"));
        }

        [Fact]
        public void A_mapping_synced_through_DataReceived_is_written_to_the_pad_and_reverted()
        {
            var loader = StartComponent();
            const int cro = 58 + 8 * 8; // the ninth key block: index, flags, turbo speed, map values

            Func<string, bool, string> mapping = (target, turbo) => "SyncToMappings|" + API_JSON<List<MappingsProfile>>.Serialize(new List<MappingsProfile>
            {
                new MappingsProfile { KeyMappingType = MappingsProfile.eKeyMappingType.GamePad, KeyValueEntrys = new MappingsProfile.KeyValueEntry("CRO", target), TurboEn = turbo, TurboSpeed = turbo ? 3 : 0 }
            });

            Assert.Equal("done", Send(loader, mapping("CIR", true)));
            Assert.True(Pad.WaitUntil(() => Pad.Device.Memory[cro + 1] == 0b101 && Pad.Device.Memory[cro + 3] == 10, 5000));
            Assert.Equal(3, Pad.Device.Memory[cro + 2]);
            Assert.Contains("\"CIR\"", Send(loader, "GetControlProfile"));

            Assert.Equal("done", Send(loader, mapping("CRO", false)));
            Assert.True(Pad.WaitUntil(() => Pad.Device.Memory[cro + 1] == 0 && Pad.Device.Memory[cro + 2] == 0, 5000));
            Assert.NotEmpty(Pad.Written(0x22)); // SyncToROM after the writes

            var mappings = DataCenter.gamepad.mappings;
            mappings.SelectedSource = "CRO";
            mappings.SelectedTarget = "SQU";
            mappings.Instance_OnRequestToSave();
            Assert.True(Pad.WaitUntil(() => Pad.Device.Memory[cro + 3] == 11, 5000));
        }

        [Fact]
        public void Plugging_the_pad_out_and_in_again_adds_no_handlers()
        {
            StartComponent();
            Func<int> handlers = () => Pad.Handlers(AppServices.Instance, typeof(BaseModel), "PropertyChanged")
                + Pad.Handlers(DeviceListener.Instance, typeof(DeviceListener), "Added");
            var before = handlers();
            for (var i = 0; i < 2; i++)
            {
                Pad.Disconnect();
                Pad.Connect();
            }
            Assert.Equal(before, handlers());
            Assert.NotNull(DataCenter.gamepad.entry);
        }
    }
}
