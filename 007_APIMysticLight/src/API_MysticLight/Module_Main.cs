/*
 * Connects the Mystic Light lighting module to a host through IComponentLoader. MainEntry
 * initializes the hardware layer and restores the current profile from ProfileInfo.cfg. It also
 * starts the event watchers, with the brightness watcher only on 8-inch models, and returns 1 on
 * success or 0 otherwise. After that, the host drives the module through DataReceived. It takes
 * UTF-8 text commands split on '|' and dispatches on the command prefix to registry reads and
 * writes, applying or saving lighting, or reporting the current style as JSON. State lives in
 * static DataCenter members, which this class and the watcher handlers in Class_AIEngine both read
 * and write.
 */
using SharedData;
using System;
using System.Collections.Generic;
using Class_API;
using System.Text;
using Microsoft.Win32;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;

namespace API_MysticLight
{
    public class ComponentLoader : IComponentLoader
    {
        #region ===========Override Init/Exec/Control/Report function===========

        public event SendDataEventHandler SendDataEvent;
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public string[] DisplayName()
        {
            string[] rtnval = new string[1];
            rtnval[0] = "Mystic Light";
            return rtnval;
        }

        /// <summary>
        /// If Class_HandHeld.Init returns false, no watcher starts and 0 is returned. A failure
        /// while restoring the profile index is only logged, so watchers still start and 1 is
        /// returned with whatever index DataCenter already held.
        /// </summary>
        public int MainEntry()
        {
            DataCenter.Log_Writer.Print(DataCenter.AppName + " Initialization Begin");
            DataCenter.Log_Writer.Print(DataCenter.AppName + " Version : " + DataCenter.AppVersion);
            try
            {
                if (Class_HandHeld.Init())
                {
                    //*****Syncing CurrentProfileIndex*****
                    try
                    {
                        Class_API.Class_INI Ini_CurrentProfileIndex = new Class_API.Class_INI("ProfileInfo.cfg");
                        DataCenter.CurrentProfileIndex = Convert.ToInt32(Ini_CurrentProfileIndex.IniReadValue("CurrentProfileIndex", "Index", "0"));
                        Class_HandHeld.List_Profile_Init();
                        DataCenter.Log_Writer.Print("MainEntry CurrentStyle : " + DataCenter.CurrentStyle);
                    }
                    catch (Exception ex)
                    {
                        DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Reset all devices led styles Error : " + ex.ToString());
                    }

                    #region ===========EventWatcher===========

                    //Class_AIEngine
                    Class_Watcher.StartWatcher(new Class_Watcher.Delegate_EventWatcher(Class_AIEngine.AIEngine_EventWatcher_EventArrived));

                    //Class_LightingBrightness
                    if (SharedData.API.Is8inchModel())
                    {
                        // The brightness watcher is registered only when Is8inchModel is true. The
                        // AI engine watcher above is registered on every successful start.
                        Class_Watcher.StartWatcher(new Class_Watcher.Delegate_EventWatcher(Class_LightingBrightness.LightingBrightness_EventWatcher_EventArrived));
                    }

                    #endregion

                    DataCenter.Log_Writer.Print(DataCenter.AppName + " Initialization Finish");
                    return 1;
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
            DataCenter.Log_Writer.Print(DataCenter.AppName + " Initialization Fail");
            return 0;
        }

        /// <summary>
        /// Only GetRegKey and GetLightProfile return a real reply. Every other command returns a
        /// single zero byte, as do empty input, an unknown prefix and any exception, including the
        /// NullReferenceException from null data. Prefixes are matched case-insensitively in the
        /// order written.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            try
            {
                if (data.Length != 0)
                {
                    String Data_Received = Encoding.UTF8.GetString(data);

                    #region ===========RegKey===========

                    if (Data_Received.StartsWith("SetRegKey", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The layout is SetRegKey|path|name|value|kind, where kind is the numeric
                        // RegistryValueKind: 1 for String, 4 for DWord. For example,
                        // "SetRegKey|p|Apply|1|4" writes DWORD 1. Other kinds write nothing. Fewer
                        // than five fields throws IndexOutOfRangeException, which the outer catch
                        // logs.
                        String[] content = Data_Received.Split('|');
                        switch ((Microsoft.Win32.RegistryValueKind)Convert.ToInt32(content[4]))
                        {
                            case Microsoft.Win32.RegistryValueKind.String:
                                SharedData.API.SetRegValue(content[1], content[2], content[3], Microsoft.Win32.RegistryValueKind.String);
                                break;
                            case Microsoft.Win32.RegistryValueKind.DWord:
                                SharedData.API.SetRegValue(content[1], content[2], Convert.ToInt32(content[3]), Microsoft.Win32.RegistryValueKind.DWord);
                                break;
                        }
                    }
                    else if (Data_Received.StartsWith("GetRegKey", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Uses the same layout as SetRegKey, but field 3 is the default returned
                        // when the value is missing. The reply is "GetRegKey|" followed by the
                        // value. An unsupported kind leaves the switch and ends with the
                        // single-byte reply.
                        String[] content = Data_Received.Split('|');
                        switch ((Microsoft.Win32.RegistryValueKind)Convert.ToInt32(content[4]))
                        {
                            case Microsoft.Win32.RegistryValueKind.String:
                                String RegKey_Value_string = (string)SharedData.API.GetRegValue(content[1], content[2], content[3]);

                                return Encoding.UTF8.GetBytes("GetRegKey|" + RegKey_Value_string);
                            case Microsoft.Win32.RegistryValueKind.DWord:
                                Int32 RegKey_Value_int = (Int32)SharedData.API.GetRegValue(content[1], content[2], Convert.ToInt32(content[3]));

                                return Encoding.UTF8.GetBytes("GetRegKey|" + RegKey_Value_int.ToString());
                        }
                    }
                    #endregion

                    #region ===========SetDeviceLight===========
                    else if (Data_Received.StartsWith("SetDeviceLight", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // The layout is SetDeviceLight|profileIndex|json, where the JSON is a
                            // list of Profile_Item that replaces DataCenter.List_Profile_Item
                            // entirely.
                            String[] Data_Split = Data_Received.Split('|');

                            DataCenter.CurrentProfileIndex = Convert.ToInt32(Data_Split[1]);//*****20230320 hot fix : Recovery CurrentProfileIndex*****

                            DataCenter.List_Profile_Item = Class_JSON<List<Profile_Item>>.Deserialize(Data_Split[2]);

                            // While the AI engine check passes and the style is InfoMode, the LEDs
                            // are not driven here. The index and profile list are still updated
                            // above.
                            if (Class_AIEngine.Check_AIEngine_Status() && DataCenter.CurrentStyle == EnumStyle.InfoMode)
                            {
                                //The color Data to light will from AI engine.
                            }
                            else
                            {
                                DataCenter.Log_Writer.Print("SetDeviceLight CurrentStyle : " + DataCenter.CurrentStyle);
                                // Passes false, while SaveDeviceLightinROM passes true. An
                                // exception here is logged by the inner catch, and the caller
                                // still gets the single zero byte.
                                Class_HandHeld.Set_LED_Style(false);
                            }

                        }
                        catch (Exception ex)
                        {
                            DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " SetDeviceLight Error : " + ex.ToString());
                        }
                    }
                    #endregion

                    #region ===========SaveDeviceLightinROM===========
                    else if (Data_Received.StartsWith("SaveDeviceLightinROM", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // Takes no payload, so it applies whatever profile state DataCenter
                            // currently holds, usually from an earlier SetDeviceLight.
                            Class_HandHeld.Set_LED_Style(true);
                        }
                        catch (Exception ex)
                        {
                            DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " SaveDeviceLightinROM Error : " + ex.ToString());
                        }
                    }
                    #endregion

                    #region ===========GetLightProfile===========
                    else if (Data_Received.StartsWith("GetLightProfile", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Builds a snapshot with only the fields that matter for the current
                        // style. Off, Customize and InfoMode send just the style name. For Wave
                        // with Type1, the snapshot holds the style, mode type, direction and
                        // speed, but not colors.
                        Class_SyncToLight Class_SyncToLight = new Class_SyncToLight();
                        Class_SyncToLight.CurrentStyle = DataCenter.CurrentStyle.ToString();

                        switch (DataCenter.CurrentStyle)
                        {
                            case EnumStyle.Off:
                                break;
                            case EnumStyle.Steady:
                                Class_SyncToLight.CurrentRGBModeType = DataCenter.CurrentRGBModeType;

                                // Colors are copied only for Type2, here and in the Breath,
                                // ColorCycle and Wave cases. Type1 leaves CurrentList_ColorSetting
                                // unset.
                                switch (DataCenter.CurrentRGBModeType)
                                {
                                    case Enum_RGBModeType.Type1:
                                        break;
                                    case Enum_RGBModeType.Type2:
                                        Class_SyncToLight.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                        break;
                                }
                                break;
                            case EnumStyle.Breath:
                                Class_SyncToLight.CurrentRGBModeType = DataCenter.CurrentRGBModeType;
                                switch (DataCenter.CurrentRGBModeType)
                                {
                                    case Enum_RGBModeType.Type1:
                                        break;
                                    case Enum_RGBModeType.Type2:
                                        Class_SyncToLight.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                        break;
                                }
                                // Speed is sent for Breath, ColorCycle and Wave, but not for
                                // Steady.
                                Class_SyncToLight.CurrentLightspeed = DataCenter.CurrentLightspeed;
                                break;
                            case EnumStyle.ColorCycle:
                                Class_SyncToLight.CurrentRGBModeType = DataCenter.CurrentRGBModeType;
                                switch (DataCenter.CurrentRGBModeType)
                                {
                                    case Enum_RGBModeType.Type1:
                                        break;
                                    case Enum_RGBModeType.Type2:
                                        Class_SyncToLight.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                        break;
                                }
                                Class_SyncToLight.CurrentLightspeed = DataCenter.CurrentLightspeed;
                                break;
                            case EnumStyle.Wave:
                                Class_SyncToLight.CurrentRGBModeType = DataCenter.CurrentRGBModeType;
                                switch (DataCenter.CurrentRGBModeType)
                                {
                                    case Enum_RGBModeType.Type1:
                                        // Direction is sent only for Wave, in both RGB mode types.
                                        Class_SyncToLight.CurrentDirection = DataCenter.CurrentDirection;
                                        break;
                                    case Enum_RGBModeType.Type2:
                                        Class_SyncToLight.CurrentDirection = DataCenter.CurrentDirection;
                                        Class_SyncToLight.CurrentList_ColorSetting = DataCenter.CurrentList_ColorSetting;
                                        break;
                                }
                                Class_SyncToLight.CurrentLightspeed = DataCenter.CurrentLightspeed;
                                break;
                            case EnumStyle.Customize:
                                break;
                            case EnumStyle.InfoMode:
                                break;
                        }
                        String jsonString = Class_JSON<Class_SyncToLight>.Serialize(Class_SyncToLight);
                        // The reply uses the same "prefix|payload" framing as the incoming
                        // commands.
                        return Encoding.UTF8.GetBytes("GetLightProfile|" + jsonString);
                    }
                    #endregion
                    else
                    {
                        DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " receive unknown byte.");
                    }
                }
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
            // The single zero byte is the shared "no reply" value for every path that does not
            // return earlier.
            return new byte[1];
        }

        public void MapToContent(string DisplayName, System.Windows.Controls.Grid Grid_Content)
        {
        }

        public void Release()
        {
        }

        /// <summary>
        /// Hands outgoing data to the host's subscriber. With no subscriber, it returns the same
        /// single zero byte used for "no reply". With several subscribers, the delegate returns the
        /// last one's result.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            if (this.SendDataEvent == null)
            {
                return new byte[1];
            }
            return this.SendDataEvent.Invoke(data);
        }
        #endregion
    }

    public enum Enum_ProfileLoadingStatus
    {
        Off,
        On
    }

    /// <summary>
    /// The numbers are 0 to 6 in declaration order. Class_AIEngine parses registry style names
    /// against these members and stores the number, for example "Breath" becomes 2, so renaming or
    /// reordering members changes which style a stored name or index selects.
    /// </summary>
    public enum EnumStyle
    {
        /* Show in UI & cfg */
        Off,
        Steady,
        Breath,
        ColorCycle,
        Wave,
        Customize,
        InfoMode
    }

    public enum EnumControlMode
    {
        Desktop,
        XInput,
        PELRAVEL
    }

    /// <summary>
    /// GetLightProfile reports a direction only for the Wave style.
    /// </summary>
    public enum Enum_Direction
    {
        Clockwise,
        Counterclockwise
    }

    public enum Enum_LightSpeed
    {
        Slow,
        Medium,
        Fast
    }

    /// <summary>
    /// GetLightProfile sends the color list only for Type2. Type1 sends the mode type without
    /// colors.
    /// </summary>
    public enum Enum_RGBModeType
    {
        Type1,
        Type2
    }
}
