/*
 * Starts and stops a WMI watcher that calls a caller-supplied handler whenever one value under a
 * HKEY_LOCAL_MACHINE registry key changes. StartWatcher picks which watcher to build by searching
 * the handler's method text for a marker name. It first calls StopWatcher with that same text, so
 * at most one such watcher runs at a time. Watchers live in static fields shared by all callers.
 */
using System;
using System.Management;

namespace UC_NoiseCancellation
{
    class C_Watcher
    {
        //當音訊裝置發生變化時執行(當有音訊裝置進行卸除或註冊時會執行) 
        private static ManagementEventWatcher SoundDeviceChangedEventWatcher;
        private static ManagementEventWatcher OverwolfChangedEventWatcher;
        private static ManagementEventWatcher RatingValueChangedEventWatcher;
        public delegate void Delegate_EventWatcher(object sender, EventArrivedEventArgs e);

        public static void StartWatcher(Delegate_EventWatcher In_CallbackFun)
        {
            // Convert.ToString of a MethodInfo gives its signature text, such as "Void
            // SoundDeviceChangedEventWatcher_EventArrived(System.Object, ...)", so the marker
            // search matches on the method name. A handler whose name lacks the marker starts
            // nothing.
            string mCB_FunName = Convert.ToString(In_CallbackFun.Method);
            StopWatcher(mCB_FunName);
            if (mCB_FunName.IndexOf("SoundDeviceChangedEventWatcher") > -1)
            {
                // Each "\\\\" in the C# literal becomes "\\" in the query string, which is how WQL
                // escapes one backslash in KeyPath.
                SoundDeviceChangedEventWatcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\NoiseCancellation' AND ValueName='DefaultAudioDeviceId'"));
                SoundDeviceChangedEventWatcher.EventArrived += new EventArrivedEventHandler(In_CallbackFun);
                SoundDeviceChangedEventWatcher.Start();
            }
        }

        public static void StopWatcher(string MethodName)
        {
            if (MethodName.IndexOf("SoundDeviceChangedEventWatcher") > -1) 
            {
                if(SoundDeviceChangedEventWatcher != null)
                {
                    // The watcher is stopped, disposed, then nulled, so a later Start or Stop
                    // finds no watcher left over.
                    SoundDeviceChangedEventWatcher.Stop();
                    SoundDeviceChangedEventWatcher.Dispose();
                    SoundDeviceChangedEventWatcher = null;
                }
            }
        }
    }
}
