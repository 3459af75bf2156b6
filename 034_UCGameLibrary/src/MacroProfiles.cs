namespace UC_GameLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    /// <summary>
    /// Macro's data contract
    /// </summary>
    [DataContract]
    public class MacroProfiles
    {
        /// <summary>
        /// Property for mapping with JSON File's name
        /// </summary>
        [DataMember(Name = "STATE")]
        public StateInfo State { get; set; }

        /// <summary>
        /// Property for mapping with JSON File's name
        /// </summary>
        [DataMember(Name = "NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Property for mapping with JSON File's name
        /// </summary>
        [DataMember(Name = "STEP")]
        public List<MacroStepInfo> Steps { get; set; }

        /// <summary>
        /// Represents a step that will be executed by the macro profile, containing
        /// the key name, hold duration in milliseconds, delay in milliseconds, and a
        /// timestamp for when the key was pressed.
        /// </summary>
        /// <remarks>The <see cref="MacroStepInfo"/> class is used to define individual steps within a
        /// macro profile. Each step specifies a key to be pressed, the duration to hold the key, and any delay before
        /// the next step.</remarks>
        [DataContract]
        public class MacroStepInfo
        {
            /// <summary>
            /// Gets or sets the name of the keyboard key associated with this action.
            /// </summary>
            [DataMember(Name = "KEY")]
            public string KeyName { get; set; }

            /// <summary>
            /// Property for mapping with JSON File's name
            /// </summary>
            [DataMember(Name = "DUR")]
            public int HoldDurationInMs { get; set; }

            /// <summary>
            /// Property for mapping with JSON File's name
            /// </summary>
            [DataMember(Name = "DLY")]
            public int DelayInMs { get; set; }

            /// <summary>
            /// Gets or sets the timestamp indicating when the key was pressed.
            /// </summary>
            [DataMember(Name = "PTS")]
            public long PressedTimestamp { get; set; }
        }

        /// <summary>
        /// Enum for mapping with JSON File's Value
        /// </summary>
        [DataContract]
        public enum StateInfo
        {
            /// <summary>
            /// Enum for deafult value.
            /// </summary>
            [EnumMember]
            None = 0,

            /// <summary>
            /// Enum for mapping with JSON File's Value
            /// </summary>
            [EnumMember]
            M1 = 1,

            /// <summary>
            /// Enum for mapping with JSON File's Value
            /// </summary>
            [EnumMember]
            M2 = 2,
        }
    }
}
