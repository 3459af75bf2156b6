/*
 * Reads and sets the Windows user-configured power mode for AC and DC power through Powrprof.dll.
 * It translates between three fixed GUIDs and the PowerMode enum. Getters return Unknown on a
 * nonzero status or an unmatched GUID. Setters map the enum back to a GUID, defaulting to the
 * balanced one, and report success as a zero status.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PowerModeLib
{
    public static class PowerModeHelper
    {
        /// <summary>
        /// Sequential layout of a 4-byte, two 2-byte and an 8-byte array field, matching the native
        /// GUID structure so it can be passed by out or ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GUID
        {
            public uint Data1;
            public ushort Data2;
            public ushort Data3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Data4;
            /// <summary>
            /// Compares field by field, with Data4 compared element by element, because the array
            /// field would otherwise be compared by reference.
            /// </summary>
            public bool Equals(GUID input)
            {
                return (this.Data1 == input.Data1
                && this.Data2 == input.Data2
                && this.Data3 == input.Data3
                && Data4.SequenceEqual(input.Data4)
                );
            }
        };
        /// <summary>
        /// Unknown is only a result of the getters; passing it to a setter selects Balanced through
        /// ModeToGuid.
        /// </summary>
        public enum PowerMode
        {
            Unknown = 0,
            Balanced = 1,
            Performance = 2,
            Effective = 3
        }

        /// <summary>
        /// The fixed GUIDs that identify each mode; both the getters and ModeToGuid use them.
        /// </summary>
        public static readonly GUID Balanced_GUID = new GUID() { Data1 = 0, Data2 = 0, Data3 = 0, Data4 = new byte[8] };
        public static readonly GUID Performance_GUID = new GUID() { Data1 = 0xDED574B5, Data2 = 0x45A0, Data3=0x4F42, Data4=new byte[8] { 0x87, 0x37, 0x46, 0x34, 0x5C, 0x09, 0xC2, 0x38 } };
        public static readonly GUID Effective_GUID = new GUID() { Data1 = 0x961CC777, Data2 = 0x2547, Data3 = 0x4F9D, Data4 = new byte[8] { 0x81, 0x74, 0x7D, 0x86, 0x18, 0x1B, 0x8A, 0x7A } };

        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerGetUserConfiguredACPowerMode(out GUID PowerModeGuid);
        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerSetUserConfiguredACPowerMode(ref GUID PowerModeGuid);
        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerGetUserConfiguredDCPowerMode(out GUID PowerModeGuid);
        [DllImport("Powrprof.dll", SetLastError = true)]
        private static extern UInt32 PowerSetUserConfiguredDCPowerMode(ref GUID PowerModeGuid);

        /// <summary>
        /// A nonzero native status means the read failed, so no comparison is attempted.
        /// </summary>
        public static PowerMode GetACPowerMode()
        {
            GUID PowerModeGuid;
            if (PowerGetUserConfiguredACPowerMode(out PowerModeGuid) != 0)
                return PowerMode.Unknown;

            if (PowerModeGuid.Equals(Effective_GUID))
                return PowerMode.Effective;
            else if (PowerModeGuid.Equals(Balanced_GUID))
                return PowerMode.Balanced;
            else if (PowerModeGuid.Equals(Performance_GUID))
                return PowerMode.Performance;
            return PowerMode.Unknown;
        }

        /// <summary>
        /// Same lookup as GetACPowerMode but for the DC (battery) setting.
        /// </summary>
        public static PowerMode GetDCPowerMode()
        {
            GUID PowerModeGuid;
            if (PowerGetUserConfiguredDCPowerMode(out PowerModeGuid) != 0)
                return PowerMode.Unknown;

            if (PowerModeGuid.Equals(Effective_GUID))
                return PowerMode.Effective;
            else if (PowerModeGuid.Equals(Balanced_GUID))
                return PowerMode.Balanced;
            else if (PowerModeGuid.Equals(Performance_GUID))
                return PowerMode.Performance;
            return PowerMode.Unknown;
        }

        /// <summary>
        /// Returns true only when the native call reports status 0.
        /// </summary>
        public static bool SetACPowerMode(PowerMode mode)
        {
            GUID modeGuid = ModeToGuid(mode);
            var result = PowerSetUserConfiguredACPowerMode(ref modeGuid);
            return result == 0;
        }

        /// <summary>
        /// Same as SetACPowerMode but applies to the DC setting.
        /// </summary>
        public static bool SetDCPowerMode(PowerMode mode)
        {
            GUID modeGuid = ModeToGuid(mode);
            var result = PowerSetUserConfiguredDCPowerMode(ref modeGuid);
            return result == 0;
        }

        /// <summary>
        /// Inverse of the lookup in the getters.
        /// </summary>
        private static GUID ModeToGuid(PowerMode mode)
        {
            switch (mode)
            {
                case PowerMode.Balanced:
                    return Balanced_GUID;
                case PowerMode.Performance:
                    return Performance_GUID;
                case PowerMode.Effective:
                    return Effective_GUID;
                // Unknown and any unlisted value fall back to the balanced GUID, so a setter never
                // passes an undefined GUID.
                default:
                    return Balanced_GUID;
            }
        }
    }
}
