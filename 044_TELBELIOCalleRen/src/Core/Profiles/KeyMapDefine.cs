/*
 * Translates between the controller input names used in profiles and the integer indices stored
 * for them, in both directions. The dictionary is built from the constants declared below it.
 * GetKeyIndex looks a name up directly, while GetKey scans the values to find the name for an
 * index. Unknown names map to 255, the same index as "NC", and unknown indices map to an empty
 * string.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Profiles
{
    /// <summary>
    /// Holds no instance state: every member is static or constant, so it is used only through the
    /// type name.
    /// </summary>
    public class KeyMapDefine
    {
        /// <summary>
        /// Each constant below appears exactly once as a value here, so reversing the map by value
        /// is unambiguous. The plain "Up", "Left", "Down" and "Right" keys have no "DPad" prefix,
        /// and index 13 is keyed "Home" rather than "PS". Lookups use the default case-sensitive
        /// comparer, so "up" is not found.
        /// </summary>
        public static readonly Dictionary<string, int> KeyIndexMappings = new Dictionary<string, int>
        {
            { "Up", PROFILE_INDEX_UP },
            { "Left", PROFILE_INDEX_LEFT },
            { "Down", PROFILE_INDEX_DOWN },
            { "Right", PROFILE_INDEX_RIGHT },
            { "L1", PROFILE_INDEX_L1 },
            { "R1", PROFILE_INDEX_R1 },
            { "L3", PROFILE_INDEX_L3 },
            { "R3", PROFILE_INDEX_R3 },
            { "CRO", PROFILE_INDEX_CRO },
            { "CIR", PROFILE_INDEX_CIR },
            { "SQU", PROFILE_INDEX_SQU },
            { "TRI", PROFILE_INDEX_TRI },
            { "Home", PROFILE_INDEX_PS },
            { "SEL", PROFILE_INDEX_SEL },
            { "STA", PROFILE_INDEX_STA },
            { "Camera", PROFILE_INDEX_CAMERA },
            { "FL1", PROFILE_INDEX_FL1 },
            { "FR1", PROFILE_INDEX_FR1 },
            { "L2", PROFILE_INDEX_L2 },
            { "R2", PROFILE_INDEX_R2 },
            { "LSDown", PROFILE_INDEX_LSTICK_DOWN },
            { "LSUp", PROFILE_INDEX_LSTICK_UP },
            { "LSLeft", PROFILE_INDEX_LSTICK_LEFT },
            { "LSRight", PROFILE_INDEX_LSTICK_RIGHT },
            { "RSDown", PROFILE_INDEX_RSTICK_DOWN },
            { "RSUp", PROFILE_INDEX_RSTICK_UP },
            { "RSLeft", PROFILE_INDEX_RSTICK_LEFT },
            { "RSRight", PROFILE_INDEX_RSTICK_RIGHT },
            { "DPadUpLeft", PROFILE_INDEX_DPAD_UP_LEFT },
            { "DPadUpRight", PROFILE_INDEX_DPAD_UP_RIGHT },
            { "DPadDownLeft", PROFILE_INDEX_DPAD_DOWN_LEFT },
            { "DPadDownRight", PROFILE_INDEX_DPAD_DOWN_RIGHT },
            { "LSUpLeft", PROFILE_INDEX_LSTICK_UP_LEFT },
            { "LSUpRight", PROFILE_INDEX_LSTICK_UP_RIGHT },
            { "LSDownLeft", PROFILE_INDEX_LSTICK_DOWN_LEFT },
            { "LSDownRight", PROFILE_INDEX_LSTICK_DOWN_RIGHT },
            { "RSUpLeft", PROFILE_INDEX_RSTICK_UP_LEFT },
            { "RSUpRight", PROFILE_INDEX_RSTICK_UP_RIGHT },
            { "RSDownLeft", PROFILE_INDEX_RSTICK_DOWN_LEFT },
            { "RSDownRight", PROFILE_INDEX_RSTICK_DOWN_RIGHT },
            { "NC", PROFILE_INDEX_NC }
        };

        /// <summary>
        /// Indices 1 to 40 are contiguous, and 255 sits apart for "NC". A new input needs both a
        /// unique constant here and an entry in KeyIndexMappings, or neither lookup method will see
        /// it.
        /// </summary>
        public const int PROFILE_INDEX_UP = 1;
        public const int PROFILE_INDEX_DOWN = 2;
        public const int PROFILE_INDEX_LEFT = 3;
        public const int PROFILE_INDEX_RIGHT = 4;
        public const int PROFILE_INDEX_L1 = 5;
        public const int PROFILE_INDEX_R1 = 6;
        public const int PROFILE_INDEX_L3 = 7;
        public const int PROFILE_INDEX_R3 = 8;
        public const int PROFILE_INDEX_CRO = 9;
        public const int PROFILE_INDEX_CIR = 10;
        public const int PROFILE_INDEX_SQU = 11;
        public const int PROFILE_INDEX_TRI = 12;
        public const int PROFILE_INDEX_PS = 13;
        public const int PROFILE_INDEX_SEL = 14;
        public const int PROFILE_INDEX_STA = 15;
        public const int PROFILE_INDEX_CAMERA = 16;
        public const int PROFILE_INDEX_FL1 = 17;
        public const int PROFILE_INDEX_FR1 = 18;
        public const int PROFILE_INDEX_L2 = 19;
        public const int PROFILE_INDEX_R2 = 20;
        public const int PROFILE_INDEX_LSTICK_UP = 21;
        public const int PROFILE_INDEX_LSTICK_DOWN = 22;
        public const int PROFILE_INDEX_LSTICK_LEFT = 23;
        public const int PROFILE_INDEX_LSTICK_RIGHT = 24;
        public const int PROFILE_INDEX_RSTICK_UP = 25;
        public const int PROFILE_INDEX_RSTICK_DOWN = 26;
        public const int PROFILE_INDEX_RSTICK_LEFT = 27;
        public const int PROFILE_INDEX_RSTICK_RIGHT = 28;
        public const int PROFILE_INDEX_DPAD_UP_LEFT = 29;
        public const int PROFILE_INDEX_DPAD_UP_RIGHT = 30;
        public const int PROFILE_INDEX_DPAD_DOWN_LEFT = 31;
        public const int PROFILE_INDEX_DPAD_DOWN_RIGHT = 32;
        public const int PROFILE_INDEX_LSTICK_UP_LEFT = 33;
        public const int PROFILE_INDEX_LSTICK_UP_RIGHT = 34;
        public const int PROFILE_INDEX_LSTICK_DOWN_LEFT = 35;
        public const int PROFILE_INDEX_LSTICK_DOWN_RIGHT = 36;
        public const int PROFILE_INDEX_RSTICK_UP_LEFT = 37;
        public const int PROFILE_INDEX_RSTICK_UP_RIGHT = 38;
        public const int PROFILE_INDEX_RSTICK_DOWN_LEFT = 39;
        public const int PROFILE_INDEX_RSTICK_DOWN_RIGHT = 40;
        public const int PROFILE_INDEX_NC = 255;
        /// <summary>
        /// Gets the key by the given keyData index.
        /// </summary>
        /// <param name="keyData">The keyData to retrieve the key for.</param>
        /// <returns>The key corresponding to the given keyData, or an empty string if not found.</returns>
        public static string GetKey(int keyData)
        {
            // Linear scan over all 41 entries, done twice when a match exists. For example,
            // GetKey(13) walks the entries to the one whose value is 13 and returns "Home".
            if (KeyIndexMappings.Any(x => x.Value == keyData))
            {
                return KeyIndexMappings.First(x => x.Value == keyData).Key;
            }
            // Reached when no entry has this value, e.g. GetKey(0), so callers get an empty string
            // rather than null.
            return "";
        }
        /// <summary>
        /// Retrieves the key index for a given key.
        /// </summary>
        /// <param name="key">The key to retrieve the index for.</param>
        /// <returns>The index of the key, or PROFILE_INDEX_NC if the key is not found.</returns>
        public static int GetKeyIndex(string key)
        {
            // A null key makes ContainsKey throw ArgumentNullException. Any other unmatched name,
            // such as "PS", falls back to 255, which GetKey turns back into "NC".
            if (!KeyIndexMappings.ContainsKey(key))
            {
                return PROFILE_INDEX_NC;
            }
            return KeyIndexMappings[key];
        }
    }
}
