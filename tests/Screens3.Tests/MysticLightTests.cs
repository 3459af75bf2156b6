using System.Collections.Generic;
using System.Text;
using API_MysticLight;
using Class_API;
using UC_MysticLight;
using Xunit;
using DataCenter = UC_MysticLight.DataCenter;

namespace Screens3.Tests
{
    public class MysticLightTests
    {
        [Fact]
        public void LockHandshake_FreeWithoutEdits_HeldWhileTheDiscardDialogIsOpen()
        {
            var loader = new UC_MysticLight.ComponentLoader();
            try
            {
                DataCenter.bModified_ML = false;
                Assert.Equal(DataCenter.CMD_MysticLight_UnLockUI_ML, loader.DataReceived(DataCenter.CMD_MysticLight_UnLockUI_Close));

                DataCenter.bModified_ML = true;
                DataCenter.bModified_ML_Profile = true;
                Assert.Equal(DataCenter.CMD_MysticLight_LockUI_ML, loader.DataReceived(DataCenter.CMD_MysticLight_LockUI));
            }
            finally
            {
                DataCenter.bModified_ML = false;
                DataCenter.bModified_ML_Profile = false;
            }
        }

        [Fact]
        public void StyleChosenOnTheScreen_IsTheOneTheServiceLights()
        {
            DataCenter.List_Profile_Item = new List<Profile_Item>();
            for (int p = 0; p < 3; p++)
            {
                var device = new Device_Item { DeviceName = DataCenter.MainDeviceName, StyleSelectedIndex = (int)EnumStyle.Wave, List_StyleSetting = new List<StyleSetting>() };
                foreach (EnumStyle style in System.Enum.GetValues(typeof(EnumStyle)))
                {
                    device.List_StyleSetting.Add(new StyleSetting
                    {
                        Style = style,
                        List_ColorSetting = new List<ColorSetting> { new ColorSetting { R = 255, G = 0, B = 0, IsEnable = true } }
                    });
                }
                DataCenter.List_Profile_Item.Add(new Profile_Item { List_Device_Item = new List<Device_Item> { device } });
            }

            DataCenter.CurrentProfileIndex = 2;
            DataCenter.CurrentStyleIndex = (int)EnumStyle.Breath;
            DataCenter.CurrentRGBModeType = Enum_RGBModeType.Type2;
            DataCenter.CurrentLightspeed = Enum_LightSpeed.Fast;
            DataCenter.CurrentList_ColorSetting[0].G = 128;

            Assert.Equal(EnumStyle.Breath, DataCenter.CurrentStyle);
            Assert.Equal((int)EnumStyle.Wave, DataCenter.List_Profile_Item[0].List_Device_Item[0].StyleSelectedIndex);

            // What Set_Device_Light sends ("SetDeviceLight|index|json"), as the service takes it.
            API_MysticLight.DataCenter.List_Profile_Item = Class_JSON<List<Profile_Item>>.Deserialize(Class_JSON<List<Profile_Item>>.Serialize(DataCenter.List_Profile_Item));
            API_MysticLight.DataCenter.CurrentProfileIndex = DataCenter.CurrentProfileIndex;
            string reply = Encoding.UTF8.GetString(new API_MysticLight.ComponentLoader().DataReceived(Encoding.UTF8.GetBytes("GetLightProfile")));

            var light = Class_JSON<Class_SyncToLight>.Deserialize(reply.Substring("GetLightProfile|".Length));
            Assert.Equal("Breath", light.CurrentStyle);
            Assert.Equal(Enum_RGBModeType.Type2, light.CurrentRGBModeType);
            Assert.Equal(Enum_LightSpeed.Fast, light.CurrentLightspeed);
            Assert.Equal(128, light.CurrentList_ColorSetting[0].G);
        }
    }
}
