using System.Collections.Generic;
using System.Text;
using API_MysticLight;
using Class_API;
using Xunit;

namespace ServiceComponents.Tests
{
    // Each service component as the service runs it: MainEntry, then a command through DataReceived.
    public class ComponentTests
    {
        private static string Send(SharedData.IComponentLoader loader, string command)
        {
            return Encoding.UTF8.GetString(loader.DataReceived(Encoding.UTF8.GetBytes(command)));
        }

        [Fact]
        public void GameLibrary_EchoesCommandsAfterMainEntry()
        {
            var loader = new API_GameLibrary.ComponentLoader();
            Assert.Equal("GameLibrary", loader.ComponentName());
            Assert.Equal(1, loader.MainEntry());
            Assert.Equal("After Process in API_GameLibrary:Refresh", Send(loader, "Refresh"));
            Assert.StartsWith("Return Current DateTime from GameLibrary", Send(loader, "gettime"));
        }

        [Fact]
        public void UserScenario_AnswersAfterMainEntry()
        {
            var loader = new API_UserScenario.ComponentLoader();
            try
            {
                loader.MainEntry();
            }
            catch (System.Exception)
            {
                // The machine part of MainEntry (WMI, the EC, drivers) is not there under Mono.
            }
            Assert.Equal("After Process in API_UserScenario:UI;Unknown", Send(loader, "UI;Unknown"));
        }

        [Fact]
        public void Battery_SetBatteryModeReachesTheScreensKey()
        {
            // UC_Battery1 reads and writes BatteryLevel under the suite's folder.
            string screenKey = SharedData.Data.MCM_REG_PATH + @"\Battery";
            Microsoft.Win32.Registry.SetValue(screenKey, "BatteryLevel", "2");
            var loader = new API_Battery.ComponentLoader();
            loader.MainEntry();
            // MainEntry's start-up thread sets the log file that DataReceived writes to.
            for (int i = 0; i < 100 && SharedData.LogWriter.GlobalInstance.GetFilename() == ""; i++)
                System.Threading.Thread.Sleep(100);

            Send(loader, "SetBatteryMode:0");
            Assert.Equal("0", Microsoft.Win32.Registry.GetValue(screenKey, "BatteryLevel", null));
        }

        [Fact]
        public void Battery_AFailedSetBatteryModeDoesNotBlockTheNextOne()
        {
            new API_Battery.ComponentLoader().MainEntry();
            // This loader's start-up has not opened the EC library, so writing the mode fails:
            // the request is answered False, and the next one is tried again, not answered 1 unwritten.
            var loader = new API_Battery.ComponentLoader();
            Assert.Equal("False", Send(loader, "SetBatteryMode:1"));
            Assert.Equal("False", Send(loader, "SetBatteryMode:1"));
        }

        [Fact]
        public void MysticLight_SetsAndReportsTheLightProfile()
        {
            var loader = new API_MysticLight.ComponentLoader();
            loader.MainEntry();
            var steady = new StyleSetting { Style = EnumStyle.Steady, RGBModeType = Enum_RGBModeType.Type2,
                List_ColorSetting = new List<ColorSetting> { new ColorSetting { R = 12, G = 34, B = 56, IsEnable = true } } };
            var device = new Device_Item { DeviceName = API_MysticLight.DataCenter.MainDeviceName, StyleSelectedIndex = 0,
                List_StyleSetting = new List<StyleSetting> { steady } };
            var profiles = new List<Profile_Item> { new Profile_Item { List_Device_Item = new List<Device_Item> { device } } };

            Send(loader, "SetDeviceLight|0|" + Class_JSON<List<Profile_Item>>.Serialize(profiles));
            // A profile list that is not JSON is refused and the one set before stays.
            Send(loader, "SetDeviceLight|0|{not json");

            string reply = Send(loader, "GetLightProfile");
            Assert.StartsWith("GetLightProfile|", reply);
            var synced = Class_JSON<Class_SyncToLight>.Deserialize(reply.Substring("GetLightProfile|".Length));
            Assert.Equal("Steady", synced.CurrentStyle);
            Assert.Equal(Enum_RGBModeType.Type2, synced.CurrentRGBModeType);
            Assert.Equal(new byte[] { 12, 34, 56 }, new[] { synced.CurrentList_ColorSetting[0].R, synced.CurrentList_ColorSetting[0].G, synced.CurrentList_ColorSetting[0].B });
        }
    }
}
