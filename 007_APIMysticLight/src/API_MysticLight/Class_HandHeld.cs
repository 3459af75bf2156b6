/*
 * Loads the three lighting profiles from their INI files into DataCenter, sends the currently
 * selected style to the lighting service as JSON, and writes that style back to its profile file.
 * List_Profile_Init must run, and DataCenter.CurrentProfileIndex must hold 0, 1 or 2, before
 * Set_LED_Style or Profile_Save, because both read every value through DataCenter's Current*
 * chain. Profile_Save writes keys named Button_Style_{Style}_{Field} under a section named after
 * DataCenter.MainDeviceName, and List_Profile_Init reads them back. Enums are stored as numbers
 * and colours as "R,G,B,True" or "R,G,B,False". Init, List_Profile_Init, Set_LED_Style and
 * Profile_Save catch their own exceptions and log them rather than throw.
 */
using Class_API;
using SharedData;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace API_MysticLight
{
    /// <summary>
    /// Holds no state of its own; everything it reads or changes lives in DataCenter's static
    /// members.
    /// </summary>
    public static class Class_HandHeld
    {
        private const string CYAN = "#00FFFF";
        private const string RED = "#FF0000";
        private const string YELLOW = "#FFFF00";
        private const string GREEN = "#00FF00";
        private const string BLUE = "#0000FF";
        private const string MAGENTA = "#FF00FF";

        public static bool Init()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(System.IO.Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()) + " " + MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }

            DataCenter.Log_Writer.Print("API_Init : false");

            return false;
        }

        /// <summary>
        /// Rebuilds DataCenter.List_Profile_Item from scratch, so in-memory edits not yet written
        /// by Profile_Save are lost if it is called again. Each of the three profiles gets exactly
        /// one Device_Item, which is why DataCenter.CurrentDeviceIndex 0 is the only valid device
        /// index afterwards.
        /// </summary>
        internal static void List_Profile_Init()
        {
            try
            {
                // The list is assigned before any file is read, so if a parse error aborts the
                // loop below, the profiles not yet reached keep an empty List_Device_Item and any
                // Current* access on them throws.
                DataCenter.List_Profile_Item = new List<Profile_Item>() { new Profile_Item() { List_Device_Item = new List<Device_Item>() }, new Profile_Item() { List_Device_Item = new List<Device_Item>() }, new Profile_Item() { List_Device_Item = new List<Device_Item>() } };

                // map 0 reads Profile_1.cfg, map 1 Profile_2.cfg and map 2 Profile_3.cfg; the +1
                // matches the file name Profile_Save builds from CurrentProfileIndex.
                for (int map = 0; map < DataCenter.List_Profile_Item.Count; map++)
                {
                    // Class_INI places the file under DataCenter.Path_Profile and creates that
                    // folder if needed; a missing file makes every read below fall back to its
                    // default.
                    Class_INI Profile_FileInfo = new Class_INI("Profile_" + (map + 1).ToString() + ".cfg");

                    // StyleSelectIndex is later used by DataCenter.CurrentStyleSetting as a
                    // position in List_StyleSetting, not as an enum value; the fallback is the
                    // number of EnumStyle.Off. Convert.ToInt32 throws on a non-numeric value,
                    // which ends the whole load through the outer catch.
                    Device_Item New_Device_Item = new Device_Item()
                    {
                        DeviceName = DataCenter.MainDeviceName,
                        StyleSelectedIndex = System.Convert.ToInt32(Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "StyleSelectIndex", ((int)EnumStyle.Off).ToString())),
                        List_StyleSetting = new List<StyleSetting>()
                    };

                    // One StyleSetting is built for every EnumStyle value, in the ascending order
                    // Enum.GetValues returns, so a saved StyleSelectIndex names the same style
                    // only while that order stays unchanged. Styles with no case below (Off,
                    // Customize and any other value) keep only Style and LEDEffect: their enums
                    // stay at default and List_ColorSetting stays null.
                    foreach (EnumStyle Style in Enum.GetValues(typeof(EnumStyle)))
                    {
                        API_MysticLight.StyleSetting StyleSetting = new API_MysticLight.StyleSetting
                        {
                            Style = Style,
                            LEDEffect = true,
                        };

                        // Each case reads the RGB mode, then one colour key per entry in its
                        // default list, then any speed or direction; the number of defaults sets
                        // how many Color keys are read, so extra colour keys in the file are
                        // ignored.
                        switch (StyleSetting.Style)
                        {
                            case API_MysticLight.EnumStyle.Steady:
                                // Enum.Parse accepts the numeric string Profile_Save writes as
                                // well as a member name; text that is neither throws and stops the
                                // load.
                                StyleSetting.RGBModeType = (API_MysticLight.Enum_RGBModeType)Enum.Parse(typeof(API_MysticLight.Enum_RGBModeType),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_RGBModeType", ((int)API_MysticLight.Enum_RGBModeType.Type1).ToString()));
                                // Steady reads a single colour key, Button_Style_Steady_Color1.
                                List<API_MysticLight.ColorSetting> Default_List_ColorSetting = new List<API_MysticLight.ColorSetting>() { new API_MysticLight.ColorSetting() { R = 00, G = 255, B = 255, IsEnable = true } };//Cyan
                                List<API_MysticLight.ColorSetting> List_ColorSetting = new List<API_MysticLight.ColorSetting>();

                                for (int indexColorSetting = 0; indexColorSetting < Default_List_ColorSetting.Count; indexColorSetting++)
                                {
                                    // The fallback string is built from the default in the same
                                    // layout Profile_Save writes, so a missing key and a saved one
                                    // go through the same parsing: the Steady default becomes
                                    // "0,255,255,True", which splits into four parts.
                                    string[] ColorCode = Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName
                                                                                        , "Button_Style_" + StyleSetting.Style.ToString() + "_Color" + (indexColorSetting + 1).ToString()
                                                                                        , Default_List_ColorSetting[indexColorSetting].R.ToString() + "," +
                                                                                          Default_List_ColorSetting[indexColorSetting].G.ToString() + "," +
                                                                                          Default_List_ColorSetting[indexColorSetting].B.ToString() + "," +
                                                                                          (Default_List_ColorSetting[indexColorSetting].IsEnable == true ? "True" : "False").ToString()).Split(',');

                                    // Convert.ToByte throws for a part that is not numeric or lies
                                    // outside 0–255, and fewer than four parts throws on the
                                    // index; either ends the whole load. IsEnable is true only for
                                    // the exact text "True", which is what bool.ToString produces
                                    // in Profile_Save; lowercase "true" reads as false.
                                    API_MysticLight.ColorSetting Color = new API_MysticLight.ColorSetting()
                                    {
                                        R = System.Convert.ToByte(ColorCode[0]),
                                        G = System.Convert.ToByte(ColorCode[1]),
                                        B = System.Convert.ToByte(ColorCode[2]),
                                        IsEnable = ColorCode[3] == "True" ? true : false
                                    };
                                    List_ColorSetting.Add(Color);
                                }
                                // The list is replaced rather than merged, so here it holds
                                // exactly one colour.
                                StyleSetting.List_ColorSetting = List_ColorSetting;
                                break;
                            // Breath reads two colour keys and a speed, but no direction.
                            case API_MysticLight.EnumStyle.Breath:
                                StyleSetting.RGBModeType = (API_MysticLight.Enum_RGBModeType)Enum.Parse(typeof(API_MysticLight.Enum_RGBModeType),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_RGBModeType", ((int)API_MysticLight.Enum_RGBModeType.Type1).ToString()));
                                List<API_MysticLight.ColorSetting> Default_List_ColorSetting2 = new List<API_MysticLight.ColorSetting>() { new API_MysticLight.ColorSetting() { R = 00, G = 255, B = 128, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 185, B = 15, IsEnable = true } };//MarineGreen, Yellow
                                List<API_MysticLight.ColorSetting> List_ColorSetting2 = new List<API_MysticLight.ColorSetting>();

                                for (int indexColorSetting = 0; indexColorSetting < Default_List_ColorSetting2.Count; indexColorSetting++)
                                {
                                    // Same four-part parsing as the Steady case, applied to Color1
                                    // and Color2.
                                    string[] ColorCode = Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName
                                                                                        , "Button_Style_" + StyleSetting.Style.ToString() + "_Color" + (indexColorSetting + 1).ToString()
                                                                                        , Default_List_ColorSetting2[indexColorSetting].R.ToString() + "," +
                                                                                          Default_List_ColorSetting2[indexColorSetting].G.ToString() + "," +
                                                                                          Default_List_ColorSetting2[indexColorSetting].B.ToString() + "," +
                                                                                          (Default_List_ColorSetting2[indexColorSetting].IsEnable == true ? "True" : "False").ToString()).Split(',');

                                    API_MysticLight.ColorSetting Color = new API_MysticLight.ColorSetting()
                                    {
                                        R = System.Convert.ToByte(ColorCode[0]),
                                        G = System.Convert.ToByte(ColorCode[1]),
                                        B = System.Convert.ToByte(ColorCode[2]),
                                        IsEnable = ColorCode[3] == "True" ? true : false
                                    };
                                    List_ColorSetting2.Add(Color);
                                }
                                StyleSetting.List_ColorSetting = List_ColorSetting2;
                                // The default speed is Medium, stored as its numeric value.
                                StyleSetting.LightSpeed = (API_MysticLight.Enum_LightSpeed)Enum.Parse(typeof(API_MysticLight.Enum_LightSpeed),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_LightSpeed",
                                                                                                        ((int)API_MysticLight.Enum_LightSpeed.Medium).ToString()));
                                break;
                            // ColorCycle matches Breath except that it reads three colour keys,
                            // Color1 to Color3.
                            case API_MysticLight.EnumStyle.ColorCycle:
                                StyleSetting.RGBModeType = (API_MysticLight.Enum_RGBModeType)Enum.Parse(typeof(API_MysticLight.Enum_RGBModeType),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_RGBModeType", ((int)API_MysticLight.Enum_RGBModeType.Type1).ToString()));
                                List<API_MysticLight.ColorSetting> Default_List_ColorSetting3 = new List<API_MysticLight.ColorSetting>() { new API_MysticLight.ColorSetting() { R = 255, G = 000, B = 00, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 060, B = 60, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true } };//Red, Rosy, Pink
                                List<API_MysticLight.ColorSetting> List_ColorSetting3 = new List<API_MysticLight.ColorSetting>();

                                for (int indexColorSetting = 0; indexColorSetting < Default_List_ColorSetting3.Count; indexColorSetting++)
                                {
                                    string[] ColorCode = Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName
                                                                                        , "Button_Style_" + StyleSetting.Style.ToString() + "_Color" + (indexColorSetting + 1).ToString()
                                                                                        , Default_List_ColorSetting3[indexColorSetting].R.ToString() + "," +
                                                                                          Default_List_ColorSetting3[indexColorSetting].G.ToString() + "," +
                                                                                          Default_List_ColorSetting3[indexColorSetting].B.ToString() + "," +
                                                                                          (Default_List_ColorSetting3[indexColorSetting].IsEnable == true ? "True" : "False").ToString()).Split(',');

                                    API_MysticLight.ColorSetting Color = new API_MysticLight.ColorSetting()
                                    {
                                        R = System.Convert.ToByte(ColorCode[0]),
                                        G = System.Convert.ToByte(ColorCode[1]),
                                        B = System.Convert.ToByte(ColorCode[2]),
                                        IsEnable = ColorCode[3] == "True" ? true : false
                                    };
                                    List_ColorSetting3.Add(Color);
                                }
                                StyleSetting.List_ColorSetting = List_ColorSetting3;
                                // As in Breath, speed falls back to Medium when the key is missing
                                // or blank.
                                StyleSetting.LightSpeed = (API_MysticLight.Enum_LightSpeed)Enum.Parse(typeof(API_MysticLight.Enum_LightSpeed),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_LightSpeed",
                                                                                                        ((int)API_MysticLight.Enum_LightSpeed.Medium).ToString()));
                                break;
                            // Key names use the enum member name, so here they begin with
                            // Button_Style_Wave_.
                            case API_MysticLight.EnumStyle.Wave:
                                StyleSetting.RGBModeType = (API_MysticLight.Enum_RGBModeType)Enum.Parse(typeof(API_MysticLight.Enum_RGBModeType),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_RGBModeType", ((int)API_MysticLight.Enum_RGBModeType.Type1).ToString()));
                                // Wave reads four colour keys. It is the only style that also
                                // loads a Direction, defaulting to Clockwise.
                                List<API_MysticLight.ColorSetting> Default_List_ColorSetting4 = new List<API_MysticLight.ColorSetting>() { new API_MysticLight.ColorSetting() { R = 255, G = 000, B = 00, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 060, B = 60, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 150, B = 150, IsEnable = true }, new API_MysticLight.ColorSetting() { R = 255, G = 255, B = 255, IsEnable = true } };//Red, Rosy, Pink, White
                                List<API_MysticLight.ColorSetting> List_ColorSetting4 = new List<API_MysticLight.ColorSetting>();

                                for (int indexColorSetting = 0; indexColorSetting < Default_List_ColorSetting4.Count; indexColorSetting++)
                                {
                                    // Same four-part parsing as above, over Color1 to Color4.
                                    string[] ColorCode = Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName
                                                                                        , "Button_Style_" + StyleSetting.Style.ToString() + "_Color" + (indexColorSetting + 1).ToString()
                                                                                        , Default_List_ColorSetting4[indexColorSetting].R.ToString() + "," +
                                                                                          Default_List_ColorSetting4[indexColorSetting].G.ToString() + "," +
                                                                                          Default_List_ColorSetting4[indexColorSetting].B.ToString() + "," +
                                                                                          (Default_List_ColorSetting4[indexColorSetting].IsEnable == true ? "True" : "False").ToString()).Split(',');

                                    API_MysticLight.ColorSetting Color = new API_MysticLight.ColorSetting()
                                    {
                                        R = System.Convert.ToByte(ColorCode[0]),
                                        G = System.Convert.ToByte(ColorCode[1]),
                                        B = System.Convert.ToByte(ColorCode[2]),
                                        IsEnable = ColorCode[3] == "True" ? true : false
                                    };
                                    List_ColorSetting4.Add(Color);
                                }
                                StyleSetting.List_ColorSetting = List_ColorSetting4;
                                StyleSetting.LightSpeed = (API_MysticLight.Enum_LightSpeed)Enum.Parse(typeof(API_MysticLight.Enum_LightSpeed),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_LightSpeed",
                                                                                                        ((int)API_MysticLight.Enum_LightSpeed.Medium).ToString()));
                                // Direction is read last and, like speed, is parsed from the
                                // number Profile_Save writes.
                                StyleSetting.Direction = (API_MysticLight.Enum_Direction)Enum.Parse(typeof(API_MysticLight.Enum_Direction),
                                                                                                        Profile_FileInfo.IniReadValue(DataCenter.MainDeviceName, "Button_Style_" + StyleSetting.Style.ToString() + "_Direction",
                                                                                                        ((int)API_MysticLight.Enum_Direction.Clockwise).ToString()));
                                break;
                            // Off and Customize read nothing from the file; only their Style and
                            // LEDEffect are set.
                            case API_MysticLight.EnumStyle.Off:
                            case API_MysticLight.EnumStyle.Customize:
                                break;
                        }

                        // Every style, including those with no settings, is appended so list
                        // positions stay aligned with the enum order that StyleSelectIndex depends
                        // on.
                        New_Device_Item.List_StyleSetting.Add(StyleSetting);
                    }

                    // The device joins the profile only after all its styles are built, so an
                    // exception part-way through leaves this profile with no device at all.
                    DataCenter.List_Profile_Item[map].List_Device_Item.Add(New_Device_Item);
                }
            }
            catch (Exception ex)
            {
                // Logging here means a malformed value leaves the load partial without the caller
                // being told.
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the current style's settings from DataCenter into a Class_SyncToLight, serialises
        /// it to JSON and sends it on the "ControlMode" channel. When bIsSave is true it then saves
        /// the same settings through Profile_Save. Which fields are filled depends on the style and
        /// the RGB mode, as traced below; fields left unset go out at their defaults.
        /// </summary>
        public static void Set_LED_Style(bool bIsSave = false)
        {
            try
            {
                // A new object is made for each call, so any field a case does not set keeps its
                // default: CurrentList_ColorSetting null and each enum at its zero value.
                Class_SyncToLight ClassStyle = new Class_SyncToLight();

                // The style travels by name (its ToString), unlike the other enums, which
                // DataContractJsonSerializer writes as numbers; this overwrites the Wave name the
                // class starts with.
                ClassStyle.CurrentStyle = DataCenter.CurrentStyle.ToString();

                switch (DataCenter.CurrentStyle)
                {
                    // Steady sends only the RGB mode, plus the colour list when the mode is Type2;
                    // with Type1 no colours are sent.
                    case EnumStyle.Steady:
                        ClassStyle.CurrentRGBModeType = DataCenter.CurrentRGBModeType;

                        switch (DataCenter.CurrentRGBModeType)
                        {
                            case Enum_RGBModeType.Type1:
                                break;
                            case Enum_RGBModeType.Type2:
                                ClassStyle.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Breath adds the speed to what Steady sends, whatever the RGB mode.
                    case EnumStyle.Breath:
                        ClassStyle.CurrentRGBModeType = DataCenter.CurrentRGBModeType;

                        switch (DataCenter.CurrentRGBModeType)
                        {
                            case Enum_RGBModeType.Type1:
                                break;
                            case Enum_RGBModeType.Type2:
                                ClassStyle.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                break;
                            default:
                                break;
                        }

                        ClassStyle.CurrentLightspeed = DataCenter.CurrentLightspeed;
                        break;
                    // ColorCycle sends exactly what Breath sends.
                    case EnumStyle.ColorCycle:
                        ClassStyle.CurrentRGBModeType = DataCenter.CurrentRGBModeType;

                        switch (DataCenter.CurrentRGBModeType)
                        {
                            case Enum_RGBModeType.Type1:
                                break;
                            case Enum_RGBModeType.Type2:
                                ClassStyle.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                break;
                            default:
                                break;
                        }

                        ClassStyle.CurrentLightspeed = DataCenter.CurrentLightspeed;
                        break;
                    // Wave sends the direction for both Type1 and Type2, colours only for Type2,
                    // and the speed for any mode; an RGB mode other than those two sends no
                    // direction.
                    case EnumStyle.Wave:
                        ClassStyle.CurrentRGBModeType = DataCenter.CurrentRGBModeType;

                        switch (DataCenter.CurrentRGBModeType)
                        {
                            case Enum_RGBModeType.Type1:
                                ClassStyle.CurrentDirection = DataCenter.CurrentDirection;
                                break;
                            case Enum_RGBModeType.Type2:
                                ClassStyle.CurrentDirection = DataCenter.CurrentDirection;
                                ClassStyle.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                break;
                            default:
                                break;
                        }

                        ClassStyle.CurrentLightspeed = DataCenter.CurrentLightspeed;
                        break;
                    // These styles send only the style name and the save flag.
                    case EnumStyle.Off:
                    case EnumStyle.Customize:
                    case EnumStyle.InfoMode:
                        break;
                    default:
                        break;
                }

                // The save flag is sent along with the settings and also decides below whether
                // Profile_Save runs.
                ClassStyle.IsSave = bIsSave;

                // For example, Breath with Type1 gives JSON with CurrentStyle "Breath", the RGB
                // mode and speed as numbers, and CurrentList_ColorSetting null.
                string JsonString = Class_JSON<Class_SyncToLight>.Serialize(ClassStyle);

                // The payload is the prefix "SyncToLights|" followed by the JSON, encoded as UTF-8
                // bytes.
                API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("SyncToLights|" + JsonString));

                // Saving comes after the send, so if the send throws, the profile file is not
                // written either.
                if (bIsSave == true)
                {
                    Profile_Save();
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()) + " " + MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }

        public static void SaveDeviceLightinROM()
        {

        }

        /// <summary>
        /// Writes the active profile's index to ProfileInfo.cfg. Into that profile's own file it
        /// then writes the selected style index and the current style's settings only; other styles
        /// keep whatever the file already holds. Values use the formats List_Profile_Init parses:
        /// enums as numbers and colours as "R,G,B,True" or "R,G,B,False".
        /// </summary>
        internal static void Profile_Save()
        {
            try
            {
                Class_INI ini = new Class_INI("ProfileInfo.cfg");
                // The index is written first, so it is stored even if a later write throws.
                ini.IniWriteValue("CurrentProfileIndex", "Index", DataCenter.CurrentProfileIndex.ToString());

                // CurrentProfileIndex 0 writes Profile_1.cfg, mirroring the +1 in
                // List_Profile_Init.
                Class_INI Profile_FileInfo = new Class_INI("Profile_" + (DataCenter.CurrentProfileIndex + 1).ToString() + ".cfg");
                // CurrentStyleIndex is a position in List_StyleSetting, which List_Profile_Init
                // reads back into StyleSelectedIndex.
                Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "StyleSelectIndex", DataCenter.CurrentStyleIndex.ToString());

                switch (DataCenter.CurrentStyle)
                {
                    // The RGB mode is saved as its number, which Enum.Parse reads back on load.
                    case EnumStyle.Steady:
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());

                        {
                            // One key is written per colour in the current list, numbered from 1;
                            // on load only as many are read as this style has defaults (one for
                            // Steady).
                            for (int index = 0; index < DataCenter.CurrentList_ColorSetting.Count; index++)
                            {
                                // For example, an enabled colour with R=0, G=255, B=128 is written
                                // as "0,255,128,True".
                                Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (index + 1).ToString(),
                                    DataCenter.CurrentList_ColorSetting[index].R.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].G.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].B.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].IsEnable.ToString());
                            }
                        }
                        break;
                    case EnumStyle.Breath:
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());

                        {
                            for (int index = 0; index < DataCenter.CurrentList_ColorSetting.Count; index++)
                            {
                                Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (index + 1).ToString(),
                                    DataCenter.CurrentList_ColorSetting[index].R.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].G.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].B.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].IsEnable.ToString());
                            }
                        }

                        // Breath and ColorCycle also save the speed as a number.
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                        break;
                    case EnumStyle.ColorCycle:
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());

                        {
                            for (int index = 0; index < DataCenter.CurrentList_ColorSetting.Count; index++)
                            {
                                Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (index + 1).ToString(),
                                    DataCenter.CurrentList_ColorSetting[index].R.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].G.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].B.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].IsEnable.ToString());
                            }
                        }

                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                        break;
                    case EnumStyle.Wave:
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_RGBModeType", ((int)DataCenter.CurrentRGBModeType).ToString());

                        {
                            for (int index = 0; index < DataCenter.CurrentList_ColorSetting.Count; index++)
                            {
                                Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Color" + (index + 1).ToString(),
                                    DataCenter.CurrentList_ColorSetting[index].R.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].G.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].B.ToString() + "," +
                                    DataCenter.CurrentList_ColorSetting[index].IsEnable.ToString());
                            }
                        }

                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_LightSpeed", ((int)DataCenter.CurrentLightspeed).ToString());
                        // This value is what the Wave case of List_Profile_Init reads back as
                        // Direction.
                        Profile_FileInfo.IniWriteValue(DataCenter.MainDeviceName, "Button_Style_" + DataCenter.CurrentStyle.ToString() + "_Direction", ((int)DataCenter.CurrentDirection).ToString());
                        break;
                    // These styles store nothing beyond StyleSelectIndex.
                    case EnumStyle.Off:
                    case EnumStyle.Customize:
                    case EnumStyle.InfoMode:
                        break;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
    }
}
