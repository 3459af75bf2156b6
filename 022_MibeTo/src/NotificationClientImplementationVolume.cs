/*
 * Listens for audio endpoint notifications and reacts only to a change of default device. It moves
 * OSDMain's volume handler from the old speaker device to the new default render device, then
 * posts a volume-changed message to OSDMain's window unless MibeTo.bKeyMoveStopped is set. The
 * other callbacks are empty, and the constructor throws on OS major versions below 6.
 */
using System;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Runtime.InteropServices;

namespace MibeTo
{
    class NotificationClientImplementationVolume : IMMNotificationClient
    {
        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public void OnDefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
        {
            MMDeviceEnumerator deviceEnum = new MMDeviceEnumerator();

            try
            {
                // The handler is detached before OSDMain.deviceSpeaker is replaced so the old
                // device stops raising events into OSDMain. The new device is always the
                // Render/Multimedia default, whatever dataFlow and deviceRole were reported.
                OSDMain.deviceSpeaker.AudioEndpointVolume.OnVolumeNotification -= OSDMain.SpeakerVolume_OnVolumeNotification;
                OSDMain.deviceSpeaker = deviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                if (OSDMain.deviceSpeaker != null)
                {
                    OSDMain.deviceSpeaker.AudioEndpointVolume.OnVolumeNotification += OSDMain.SpeakerVolume_OnVolumeNotification;
                    float f = OSDMain.deviceSpeaker.AudioEndpointVolume.MasterVolumeLevel;

                    if (MibeTo.bKeyMoveStopped == false)
                    {
                        // PostMessage only queues the message, so OSDMain's window thread handles
                        // the change rather than this callback; any exception in the block is
                        // swallowed.
                        PostMessage(OSDMain.thishandle, OSDMain.WM_VOLUME_CHANGED, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            catch (Exception)
            { }
        }

        public void OnDeviceAdded(string deviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
        }

        public NotificationClientImplementationVolume()
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                throw new NotSupportedException("This functionality is only supported on Windows Vista or newer.");
            }
        }

        public void OnPropertyValueChanged(string deviceId, PropertyKey propertyKey)
        {
        }
    }
}
