/*
 * Starts and stops WMI watchers on two registry values and routes each change to a callback chosen
 * by its method name. StartWatcher first seeds missing registry values and stops any watcher
 * already running for the same callback. It then builds a RegistryValueChangeEvent query for the
 * key that the callback's name selects. StopWatcher uses the same name test to tear a watcher
 * down. Each watcher is held in its own static field, so at most one of each kind runs at a time.
 */
using System;
using System.Management;
using System.Reflection;
using SharedData;
using Microsoft.Win32;

namespace Class_API
{
    public static class Class_Watcher
    {
        public delegate void Delegate_EventWatcher(object sender, EventArrivedEventArgs e);

        private static ManagementEventWatcher AIEngine_EventWatcher = null;
        private static ManagementEventWatcher LightingBrightness_EventWatcher = null;

        public static void StartWatcher(Delegate_EventWatcher In_CallbackFun)
        {
            try
            {
                // Both defaults are written on every call, whatever the callback: Apply becomes 0
                // and LightingBrightness becomes 1, but only where the read returns the -1
                // fallback.
                if ((int)API.GetRegValue(API_MysticLight.DataCenter.Path_Reg_ML_Control, "Apply", -1) == -1)
                {
                    API.SetRegValue(API_MysticLight.DataCenter.Path_Reg_ML_Control, "Apply", 0, RegistryValueKind.DWord);
                }

                if ((int)API.GetRegValue(API_MysticLight.DataCenter.Path_Reg_OsdEditor, "LightingBrightness", -1) == -1)
                {
                    API.SetRegValue(API_MysticLight.DataCenter.Path_Reg_OsdEditor, "LightingBrightness", 1, RegistryValueKind.DWord);
                }

                // MethodInfo's text is the signature, such as "Void
                // LightingBrightness_EventWatcher_EventArrived(System.Object,
                // System.Management.EventArrivedEventArgs)", so the substring tests below match on
                // the method's name. A callback whose name contains neither substring starts
                // nothing and logs nothing.
                string Key = Convert.ToString(In_CallbackFun.Method);
                // Stopping first disposes any watcher left from an earlier start, so a repeated
                // call replaces it instead of running two.
                StopWatcher(Key);

                if (Key.IndexOf("AIEngine_EventWatcher", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    AIEngine_EventWatcher = new ManagementEventWatcher();
                    // Backslashes are doubled because WQL string literals escape them: a path such
                    // as SOFTWARE\WOW6432Node becomes SOFTWARE\\WOW6432Node in the query.
                    AIEngine_EventWatcher.Query = new WqlEventQuery(
                        "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' " +
                        "AND KeyPath = '" + "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\MysticLight\\ML_Control".Replace("\\", "\\\\") + "' " //雙反斜線取代成四反斜線
                        + "AND ValueName = 'Apply'");

                    AIEngine_EventWatcher.EventArrived += new EventArrivedEventHandler(In_CallbackFun);
                    // From Start on, each change to the value raises EventArrived and calls the
                    // callback.
                    AIEngine_EventWatcher.Start();
                }
                else if (Key.IndexOf("LightingBrightness_EventWatcher", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    LightingBrightness_EventWatcher = new ManagementEventWatcher();
                    LightingBrightness_EventWatcher.Query = new WqlEventQuery(
                        "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' " +
                        "AND KeyPath = '" + "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor".Replace("\\", "\\\\") + "' " //雙反斜線取代成四反斜線
                        + "AND ValueName = 'LightingBrightness'");

                    LightingBrightness_EventWatcher.EventArrived += new EventArrivedEventHandler(In_CallbackFun);
                    LightingBrightness_EventWatcher.Start();
                }
            }
            catch (Exception ex_insert)
            {
                API_MysticLight.DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex_insert.ToString());
            }
        }

        /// <summary>
        /// Matches on the same substrings as StartWatcher; the matching watcher is stopped,
        /// disposed and cleared so that a later StartWatcher can create a fresh one.
        /// </summary>
        public static void StopWatcher(string MethodName)
        {
            try
            {
                if (AIEngine_EventWatcher != null
                     && MethodName.IndexOf("AIEngine_EventWatcher", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    AIEngine_EventWatcher.Stop();
                    AIEngine_EventWatcher.Dispose();
                    AIEngine_EventWatcher = null;
                }
                else if (LightingBrightness_EventWatcher != null
                                     && MethodName.IndexOf("LightingBrightness_EventWatcher", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    LightingBrightness_EventWatcher.Stop();
                    LightingBrightness_EventWatcher.Dispose();
                    LightingBrightness_EventWatcher = null;
                }
            }
            catch (Exception ex_insert)
            {
                API_MysticLight.DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex_insert.ToString());
            }

        }
    }
}
