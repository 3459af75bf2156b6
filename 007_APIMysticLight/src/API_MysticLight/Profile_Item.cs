/*
 * Data model for a loaded profile: a Profile_Item holds Device_Items, each Device_Item holds one
 * StyleSetting per style, and each StyleSetting holds its ColorSettings. Class_SyncToLight is the
 * flat snapshot that Set_LED_Style serialises to JSON.
 */
using System;
using System.Collections.Generic;

namespace API_MysticLight
{ 
    public class Profile_Item
    {
        public List<Device_Item> List_Device_Item { get; set; }
    }

    public class Device_Item
    {
        public string DeviceName { get; set; }
        /// <summary>
        /// A position in List_StyleSetting, read from and written to the StyleSelectIndex key.
        /// </summary>
        public int StyleSelectedIndex { get; set; }
        public List<StyleSetting> List_StyleSetting { get; set; }
    }

    public class StyleSetting
    {
        public EnumStyle Style { get; set; }
        public bool LEDEffect { get; set; }
        public Enum_RGBModeType RGBModeType { get; set; }     //Type1,Type2
        public List<ColorSetting> List_ColorSetting { get; set; }
        public Enum_LightSpeed LightSpeed { get; set; }
        public Enum_Direction Direction { get; set; }
    }

    public class ColorSetting
    {
        /// <summary>
        /// Bytes limit each channel to 0–255, matching the Convert.ToByte parsing on load.
        /// </summary>
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public Boolean IsEnable { get; set; }
    }

    public class Class_SyncToLight
    {
        /// <summary>
        /// Set_LED_Style always overwrites this default.
        /// </summary>
        public string CurrentStyle { get; set; } = EnumStyle.Wave.ToString();
        public Enum_RGBModeType CurrentRGBModeType { get; set; }
        public Enum_LightSpeed CurrentLightspeed { get; set; }
        public Enum_Direction CurrentDirection { get; set; }
        public System.Collections.Generic.List<ColorSetting> CurrentList_ColorSetting { get; set; }
        public bool IsSave { get; set; }
    }
}
