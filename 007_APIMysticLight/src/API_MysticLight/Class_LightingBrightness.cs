/*
 * Relays a lighting-brightness registry change to the main UI as a refresh command for this
 * component.
 */
using System;
using Microsoft.Win32;
using System.Management;
using SharedData;
using System.Reflection;
using Class_API;
using System.Text;

namespace API_MysticLight
{
    public class Class_LightingBrightness
    {
        /// <summary>
        /// LightingBrightness = 0 Off, LightingBrightness = 1 On
        /// </summary>
        public enum Enum_LightingBrightness
        {
            Off = 0 ,
            On,
        }

        /// <summary>
        /// Class_Watcher picks the registry query by finding "LightingBrightness_EventWatcher" in
        /// this method's signature, so renaming the method stops the watcher from starting.
        /// </summary>
        public static void LightingBrightness_EventWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;" + DataCenter.ComponentName + ";Refresh_LightingBrightness"));
            }
            catch (Exception ex)
            {
                DataCenter.Log_Writer.Print(MethodBase.GetCurrentMethod().Name + " Error : " + ex.ToString());
            }
        }
    }
}
