using System;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;

namespace MibeTo
{
    /// <summary>
    /// State the toasts share with the main OSD window: its handle, the registry names of the OSD
    /// settings, whether a toast may show now, and the speaker volume watch.
    /// </summary>
    public class OSDMain
    {
        public enum ToastMessage
        {
            ScreenCapture
        }

        /// <summary>Posted to the main window when the speaker volume or the default speaker changes.</summary>
        public const uint WM_VOLUME_CHANGED = 16450u;

        public static IntPtr thishandle = IntPtr.Zero;
        public static string str_reg_ControlMode_ = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        public static string str_reg_EnableEmbeddedControllerToast_Value = "EnableEmbeddedControllerToast";

        public static MMDevice deviceSpeaker;
        private static MMDeviceEnumerator deviceEnumerator;
        private static NotificationClientImplementationVolume notificationClient;

        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int pquns);

        private const int QUNS_ACCEPTS_NOTIFICATIONS = 5;

        /// <summary>
        /// A toast shows only while the user accepts notifications (no full-screen game,
        /// presentation or quiet time). Where the shell cannot be asked, toasts show.
        /// </summary>
        public static bool showOSDToast()
        {
            try
            {
                int state;
                if (SHQueryUserNotificationState(out state) != 0)
                    return true;
                return state == QUNS_ACCEPTS_NOTIFICATIONS;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Watches the default speaker's volume, and the default speaker itself through
        /// NotificationClientImplementationVolume, which rebinds this handler to the new device.
        /// </summary>
        public static void InitialSpeakerVolumeNotification()
        {
            try
            {
                deviceEnumerator = new MMDeviceEnumerator();
                notificationClient = new NotificationClientImplementationVolume();
                deviceEnumerator.RegisterEndpointNotificationCallback(notificationClient);
                deviceSpeaker = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                deviceSpeaker.AudioEndpointVolume.OnVolumeNotification += SpeakerVolume_OnVolumeNotification;
                MibeTo.WriteLog("Speaker volume notification registered.");
            }
            catch (Exception ex)
            {
                MibeTo.WriteLog("InitialSpeakerVolumeNotification exception : " + ex.Message);
            }
        }

        public static void SpeakerVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
            if (MibeTo.bKeyMoveStopped == false)
            {
                PostMessage(thishandle, WM_VOLUME_CHANGED, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
