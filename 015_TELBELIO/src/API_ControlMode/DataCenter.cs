/*
 * Holds state shared across the component as static members: the component name, the single
 * gamepad instance, a component loader reference and a file logger. It also defines the data types
 * used to exchange profiles. Log writes through the logger after making sure the file name carries
 * today's date, so output moves to a new file each day. ControlProfile and most of its nested
 * types are data contracts whose short member names are the JSON keys. The lighting enums and
 * classes at the end carry no contract attributes.
 */
using SharedData;
using System;
using System.Runtime.Serialization;

namespace API_ControlMode
{
    public static class DataCenter
    {
        /// <summary>
        /// ComponentLoader.ComponentName returns this field, so assigning it changes the name the
        /// component reports.
        /// </summary>
        public static string ComponentName = "ControlMode";
        /// <summary>
        /// ComponentLoader.MainEntry creates this and DataReceived reads it; it is null until then,
        /// which DataReceived treats as the blocked state.
        /// </summary>
        public static CalleRen gamepad = null;
        public static ComponentLoader componentLoader;

        /// <summary>
        /// ComponentLoader.MainEntry sets the folder; Log only adjusts the file name inside it.
        /// </summary>
        public static readonly LogWriter LogToFile = new LogWriter();

        public static void Log(string log)
        {
            // Uses local time in year-month-day form, and the check below is a substring match, so
            // any current file name that already contains today's text is kept.
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            if (!LogToFile.GetFilename().Contains(date))
            {
                // The new name is ExeFilename, an underscore, the date text and ".log"; the first
                // Log call of each day switches to it.
                LogToFile.SetFilename(LogToFile.ExeFilename + "_" + date + ".log");
            }

            LogToFile.WriteLine(log);
        }

        public enum EnumControlMode
        {
            /// <summary>
            /// Values are numbered by position: Desktop 0, XInput 1, PELRAVEL 2.
            /// </summary>
            Desktop, XInput, PELRAVEL
        }

        /// <summary>
        /// Each DataMember Name is the JSON key, so renaming one breaks reading of JSON written
        /// with the old key. A key missing from the input leaves that member at its default after
        /// deserialization.
        /// </summary>
        [DataContract]
        public class ControlProfile
        {
            [DataMember(Name = "MAP")]
            public System.Collections.Generic.List<MappingsProfile> List_MappingsProfile { get; set; }   //Key mappings
            [DataMember(Name = "DS")]
            public SticksProfile desktopSticks { get; set; }    //Sticks mappings
            [DataMember(Name = "GS")]
            public SticksProfile gamepadSticks { get; set; }    //Sticks mappings
            [DataMember(Name = "MP")]
            public MotorsProfile gamepadMotors { get; set; } //Motors
            [DataMember(Name = "TP")]
            public TriggersProfile gamepadTriggers { get; set; } //Triggers
            [DataMember(Name = "LMP")]
            public System.Collections.Generic.List<MacroProfile> List_MacroProfile { get; set; } //Macros
            [DataMember(Name = "MTP")]
            public MotionProfile gamepadMotion { get; set; } // Motion


            [DataContract]
            public class MappingsProfile
            {
                /// <summary>
                /// DataContractJsonSerializer writes enum values as numbers, so inserting or
                /// reordering members here or in the other enums changes what stored JSON means.
                /// </summary>
                [DataContract]
                public enum eKeyMappingType
                {
                    [EnumMember]
                    NULL,
                    [EnumMember]
                    Unassigned,
                    [EnumMember]
                    GamePad,
                    [EnumMember]
                    Keyboard,
                    [EnumMember]
                    NumberKeys,
                    [EnumMember]
                    Mouse,
                    [EnumMember]
                    Actions,
                    [EnumMember]
                    Macro
                }

                [DataMember(Name = "KMT")]
                public eKeyMappingType KeyMappingType { get; set; }

                [DataContract]
                public class KeyValueEntry
                {
                    public KeyValueEntry() { }
                    public KeyValueEntry(string key, string value)
                    {
                        Key = key;
                        Value = value;
                    }

                    [DataMember(Name = "K")]
                    public string Key { get; set; }
                    [DataMember(Name = "V")]
                    public string Value { get; set; }
                }

                [DataMember(Name = "KVP")]
                public System.Collections.Generic.KeyValuePair<string, string> KeyValuePairs { get; set; }
                [DataMember(Name = "KVE")]
                public KeyValueEntry KeyValueEntrys { get; set; }
                [DataMember(Name = "TBE")]
                public bool TurboEn { get; set; }
                [DataMember(Name = "TBS")]
                public int TurboSpeed { get; set; }
            }

            [DataContract]
            public class SticksProfile
            {
                // the StickDeadZone of GameProfile.dll has been converted to a nominal value
                [DataMember(Name = "LSDZ")]
                public int LeftStickDeadZone { get; set; }
                [DataMember(Name = "LSEDZ")]
                public int LeftStickEdgeDeadzone { get; set; }
                [DataMember(Name = "LSS")]
                public bool LeftStickSwap { get; set; }
                // a nominal value
                [DataMember(Name = "RSDZ")]
                public int RightStickDeadZone { get; set; }
                [DataMember(Name = "RSEDZ")]
                public int RightStickEdgeDeadzone { get; set; }
                [DataMember(Name = "RSS")]
                public bool RightStickSwap { get; set; }
            }

            public class MotorsProfile
            {
                // a percentage value
                [DataMember(Name = "LM")]
                public int LeftMotorValue { get; set; }
                // a percentage value
                [DataMember(Name = "RM")]
                public int RightMotorValue { get; set; }
            }

            [DataContract]
            public class TriggersProfile
            {
                // a nominal value
                [DataMember(Name = "LTDZ")]
                public int LeftTriggerDeadZone { get; set; }
                [DataMember(Name = "LTEDZ")]
                public int LeftTriggerEdgeDeadzone { get; set; }
                // a nominal value
                [DataMember(Name = "RTDZ")]
                public int RightTriggerDeadZone { get; set; }
                [DataMember(Name = "RTEDZ")]
                public int RightTriggerEdgeDeadzone { get; set; }
                [DataMember(Name = "MT")]
                public bool MirrorTriggers { get; set; }
            }

            [DataContract]
            public class MacroProfile
            {
                [DataContract]
                public enum StateInfo
                {
                    [EnumMember]
                    None,
                    [EnumMember]
                    M1,
                    [EnumMember]
                    M2
                }

                [DataMember(Name = "STATE")]
                public StateInfo State { get; set; }
                [DataMember(Name = "NAME")]
                public string Name { get; set; }
                [DataMember(Name = "STEP")]
                public System.Collections.Generic.List<MacroStepInfo> Steps { get; set; }

                [DataContract]
                public class MacroStepInfo
                {
                    [DataMember(Name = "KEY")]
                    public string KeyName { get; set; }
                    [DataMember(Name = "DUR")]
                    public int HoldDurationInMs { get; set; }
                    [DataMember(Name = "DLY")]
                    public int DelayInMs { get; set; }
                    [DataMember(Name = "PTS")]
                    public long PressedTimestamp { get; set; }
                }
            }


            public class MotionProfile
            {
                [DataContract]
                public enum ButtonAction
                {
                    [EnumMember]
                    PressToEnable,
                    [EnumMember]
                    PressToToggle,
                    [EnumMember]
                    PressToDisable
                }

                [DataContract]
                public enum OutputType
                {
                    [EnumMember]
                    None,
                    [EnumMember]
                    LeftStick,
                    [EnumMember]
                    RightStick,
                    [EnumMember]
                    Mouse
                }

                [DataMember(Name = "BA")]
                public ButtonAction buttonAction { get; set; }

                [DataMember(Name = "OT")]
                public OutputType outputType { get; set; }   

                // a percentage value
                [DataMember(Name = "DZ")]
                public int DeadZone { get; set; }

                // a percentage value
                [DataMember(Name = "SEN")]
                public int Sensitivity { get; set; }

                [DataMember(Name = "AB")]
                public string ActiveButton { get; set; }
            }
        }

        public enum Enum_RGBModeType
        {
            Type1,
            Type2
        }

        public enum Enum_LightSpeed
        {
            Slow,
            Medium,
            Fast,
        }

        public enum Enum_Direction
        {
            Clockwise, //順時針
            Counterclockwise //逆時針
        }

        public enum EnumStyle
        {
            Off,
            Steady,
            Breath,
            ColorCycle,
            Wave,
            Customize,
            InfoMode
        }

        public class ColorSetting
        {
            /// <summary>
            /// Each colour channel is a byte, so it holds 0 to 255.
            /// </summary>
            public byte R { get; set; }
            public byte G { get; set; }
            public byte B { get; set; }
            public bool IsEnable { get; set; }
        }

        public class LightProfile
        {
            public Enum_RGBModeType CurrentRGBModeType { get; set; }
            /// <summary>
            /// The style is stored as text rather than as an EnumStyle and defaults to "Wave";
            /// comparing it with EnumStyle values needs ToString or Enum.Parse.
            /// </summary>
            public string CurrentStyle { get; set; } = EnumStyle.Wave.ToString();
            public Enum_LightSpeed CurrentLightspeed { get; set; }
            public Enum_Direction CurrentDirection { get; set; }
            public System.Collections.Generic.List<ColorSetting> CurrentList_ColorSetting { get; set; }
            public bool IsSave { get; set; }
        }
    }
}
