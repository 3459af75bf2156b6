using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UC_ControlMode;
using Xunit;
using static UC_ControlMode.ControlProfile;

namespace Screens3.Tests
{
    public class ControlModeTests
    {
        // Runs before the tests' bodies are compiled: Mono starts DataCenter (which reads the theme) then.
        public ControlModeTests()
        {
            TestEnv.UseDarkTheme();
        }

        [Fact]
        public void Communicator_SendsQueuedCommandsToTheHostInOrder()
        {
            var sent = new List<string>();
            var loader = new ComponentLoader();
            loader.SendDataEvent += data => { lock (sent) sent.Add(Encoding.UTF8.GetString(data)); return new byte[1]; };

            DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes("SyncToTriggers|{}"));
            DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes("SyncToMotors|{}"));

            Assert.True(SpinWait.SpinUntil(() => { lock (sent) return sent.Count == 2; }, 5000));
            Assert.Equal(new[] { "SyncToTriggers|{}", "SyncToMotors|{}" }, sent);
        }

        [Fact]
        public void KeyMappings_FromAnOlderProfile_GetEntriesFromTheirPairs()
        {
            string json = "{\"MAP\":[" +
                "{\"KMT\":3,\"KVP\":{\"key\":\"A\",\"value\":\"KB_Q\"},\"TBE\":false,\"TBS\":0}," +
                "{\"KMT\":2,\"KVE\":{\"K\":\"B\",\"V\":\"B\"},\"KVP\":{\"key\":\"X\",\"value\":\"Y\"},\"TBE\":true,\"TBS\":2}," +
                "{\"KMT\":1,\"KVP\":{\"key\":null,\"value\":null},\"TBE\":false,\"TBS\":0}]}";

            ControlProfile profile = API_JSON<ControlProfile>.Deserialize(json);
            profile.MigrateKeyValuePairsToEntrys();

            var maps = profile.List_MappingsProfile;
            Assert.Equal(MappingsProfile.eKeyMappingType.Keyboard, maps[0].KeyMappingType);
            Assert.Equal("A", maps[0].KeyValueEntrys.Key);
            Assert.Equal("KB_Q", maps[0].KeyValueEntrys.Value);
            Assert.Equal("B", maps[1].KeyValueEntrys.Value);
            Assert.True(maps[1].TurboEn);
            Assert.Null(maps[2].KeyValueEntrys);
        }

        [Fact]
        public void MacroProfiles_WrittenForTheService_ReadBackWithTheirSteps()
        {
            var macros = new List<MacroProfile>
            {
                new MacroProfile
                {
                    Name = "Combo", State = MacroProfile.StateInfo.M2,
                    Steps = new List<MacroProfile.MacroStepInfo>
                    {
                        new MacroProfile.MacroStepInfo { KeyName = "CRO", HoldDurationInMs = 120, DelayInMs = 30, PressedTimestamp = 1700000000000 },
                        new MacroProfile.MacroStepInfo { KeyName = "LSUp", HoldDurationInMs = 80, DelayInMs = 0 },
                    }
                }
            };

            string json = API_JSON<List<MacroProfile>>.Serialize(macros);
            List<MacroProfile> back = API_JSON<List<MacroProfile>>.Deserialize(json);

            Assert.Contains("\"STATE\":2", json);
            Assert.Contains("\"KEY\":\"CRO\"", json);
            Assert.Equal("Combo", back[0].Name);
            Assert.Equal(MacroProfile.StateInfo.M2, back[0].State);
            Assert.Equal(new[] { "CRO", "LSUp" }, back[0].Steps.ConvertAll(s => s.KeyName));
            Assert.Equal(120, back[0].Steps[0].HoldDurationInMs);
            Assert.Equal(30, back[0].Steps[0].DelayInMs);
            Assert.Equal(1700000000000, back[0].Steps[0].PressedTimestamp);
        }

        [Fact]
        public void ProfileFromTheService_KeepsMotorAndMotionValues()
        {
            // The service's profile file and sync messages name these members by their property names.
            string json = "{\"MP\":{\"LeftMotorValue\":70,\"RightMotorValue\":30}," +
                "\"MTP\":{\"ActiveButton\":\"L1\",\"DeadZone\":15,\"Sensitivity\":60,\"buttonAction\":1,\"outputType\":2}}";

            ControlProfile profile = API_JSON<ControlProfile>.Deserialize(json);

            Assert.Equal(70, profile.gamepadMotors.LeftMotorValue);
            Assert.Equal(30, profile.gamepadMotors.RightMotorValue);
            Assert.Equal("L1", profile.gamepadMotion.ActiveButton);
            Assert.Equal(60, profile.gamepadMotion.Sensitivity);
            Assert.Equal(MotionProfile.OutputType.RightStick, profile.gamepadMotion.outputType);
            Assert.Contains("\"LeftMotorValue\":70", API_JSON<MotorsProfile>.Serialize(profile.gamepadMotors));
        }

        [Fact]
        public void ProfileJson_EmptyOrMalformed_IsRefused()
        {
            Assert.Throws<Exception>(() => API_JSON<ControlProfile>.Deserialize(""));
            Assert.Throws<Exception>(() => API_JSON<ControlProfile>.Deserialize("{\"MAP\":[{\"KMT\":"));
        }
    }
}
