/*
 * Byte bit helpers, a call that toggles airplane mode through a native named-pipe client, and
 * enums of control types, event codes and OSD types. SetWMIValue reads a data block, flips bit 5
 * of its first byte and writes the block back, retrying after exceptions. Only AirPlaneMode is
 * acted on, and the new state comes from the current bit, not from OnOff or int_value.
 */
using System;
using System.Management;
using System.Threading;

namespace MibeTo
{
    public static class WMIEventClass
    {
        /// <summary>
        /// Bit 0 is the least significant bit, so 0x20 has bit 5 set. Indices outside 0–7 throw.
        /// </summary>
        public static bool GetBit(this byte b, int index)
        {
            if (index < 0 || index > 7)
            {
                throw new ArgumentOutOfRangeException();
            }

            return (b & (1 << index)) != 0;
        }

        /// <summary>
        /// Returns a new byte and leaves the input unchanged; e.g. SetBit(0x00, 5, true) is 0x20
        /// and SetBit(0x21, 5, false) is 0x01.
        /// </summary>
        public static byte SetBit(this byte b, int index, bool value)
        {
            if (index < 0 || index > 7)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (value)
            {
                return (byte)(b | (1 << index));
            }
            else
            {
                return (byte)(b & ~(1 << index));
            }
        }

        /// <summary>
        /// The public overload always starts at attempt 0.
        /// </summary>
        public static void SetWMIValue(ControlType CT, bool OnOff, int int_value = 0)
        {
            SetWMIValue(CT, OnOff, int_value, 0);
        }

        /// <summary>
        /// Attempts run from 0 to 5, so a call that keeps throwing runs six times, with five 40 ms
        /// sleeps (200 ms) between them.
        /// </summary>
        private const int MaxSetRetries = 5;

        private static void SetWMIValue(ControlType CT, bool OnOff, int int_value, int attempt)
        {
            try
            {
                bool ok = false;

                if (CT == ControlType.AirPlaneMode)
                {
                    // When ok is false nothing is written and no retry happens; only an exception
                    // leads to a retry.
                    byte[] data = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_Data(217, out ok);
                    if (ok == true)
                    {
                        bool bOnOff;
                        if (data[0].GetBit(5) == true)
                        {
                            bOnOff = false; // current on, turn off
                        }
                        else
                        {
                            bOnOff = true;  // current is off, turn on
                        }
                        
                        // The new bit is the inverse of the old one, so each successful call
                        // toggles the state: set becomes clear and clear becomes set.
                        data[0] = data[0].SetBit(5, bOnOff);
                        // The same array goes back under the same id, with only bit 5 of byte 0
                        // changed.
                        NamedPipeClientLib.NativeNamedPipeClient.WMI2.Set_Data(217, data);
                    }
                    
                }
            }
            catch (Exception)
            {
                // Any exception waits 40 ms and repeats the whole call, up to MaxSetRetries times,
                // after which the call gives up without throwing.
                if (attempt >= MaxSetRetries)
                {
                    return;
                }
                Thread.Sleep(40);
                SetWMIValue(CT, OnOff, int_value, attempt + 1);
            }
        }

        public enum ControlType
        {
            AirPlaneMode,
            WebCam,
            WLAN,
            BlueTooth,
            SCM_Install,
            Graphics_switch,
            S5_Wakeup_time,
            Microphone,
            VolumeMute,
            WinFn,
            ShiftingSpeed,
            Tile,
            MonitorOff_ModernStandby
        }

        /// <summary>
        /// Values are explicit and not in order, so a new member needs its own explicit value.
        /// </summary>
        public enum WMIEventCode
        {
            TurnOnCameraAP = 3,
            MicrophoneMute = 25,
            Graphics_switch = 53,
            ScreenRotate = 57,
            MonitorOff_New = 75,
            Bluetooth = 86,
            Webcam = 87,
            Wifi = 95,
            USBDeviceAbnormal = 100,
            UserDefine = 111,
            UserDefine2 = 127,
            DeviceKey = 70,
            ShiftingSpeed = 29,
            ECO = 121,
            FnLock = 92,
            PD_on = 19,
            OnlineBrocasting = 44,
            MediaPlayer = 23,
            Webcam_lock = 15,
            TabletMode_recover = 123,
            TabletMode_off = 115,
            MonitorOff_ModernStandby = 7,
            FnKeyPress = 11,
            CallBTSetting = 120,
            CallPELRAVELCenter_X = 41,
            CallPELRAVELCenter_X_OSD = 88,
        }

        /// <summary>
        /// Values run consecutively from 0 to 18.
        /// </summary>
        public enum Type_OSD
        {
            OSD_Bluetooth_on = 0,
            OSD_Bluetooth_off = 1,
            OSD_Touchpad_on = 2,
            OSD_Touchpad_off = 3,
            OSD_Microphone_on = 4,
            OSD_Microphone_off = 5,
            OSD_Webcam_on = 6,
            OSD_Webcam_off = 7,
            OSD_Wlan_on = 8,
            OSD_Wlan_off = 9,
            OSD_fnlock_on = 10,
            OSD_fnlock_off = 11,
            OSD_PD_on = 12,
            OSD_Webcam_lock = 13,
            OSD_Fnkey = 14,
            OSD_mic_vol_0 = 15,
            OSD_mic_vol_30 = 16,
            OSD_mic_vol_60 = 17,
            OSD_mic_vol_100 = 18
        }
    }
}
