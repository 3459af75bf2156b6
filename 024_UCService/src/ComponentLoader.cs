/*
 * Host-facing entry point of the Service component. The constructor stores the instance in
 * DataCenter.componentLoader, so classes such as CheckDialog can send commands through SendData to
 * whatever handler the host attached to SendDataEvent. MapToContent creates the shared UC_Service1
 * once and re-themes it on later calls, and DataReceived reacts to theme and hotkey messages; both
 * keep DataCenter.CurrentLayout in step with the applied skin.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using SharedData;

namespace UC_Service
{
    public class ComponentLoader : IComponentLoader
    {
        static object syncLockObj = new object();
        public ComponentLoader() 
        {
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        public event SharedData.SendDataEventHandler SendDataEvent;
        public byte[] DataReceived(byte[] data)
        {
            // The reply is a single zero byte whatever the message was.
            byte[] result = new byte[1];
            try
            {
                string strdata = Encoding.UTF8.GetString(data);
                // Messages are matched by substring. The new skin comes from API.GetTheme, not
                // from the message text, and it is applied only when it differs from
                // CurrentLayout.
                if (strdata.Contains("ChangeThemeTo"))
                {
                    if (DataCenter.myUc1 != null)
                    {
                        string layout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
                        if (layout != DataCenter.CurrentLayout)
                        {
                            SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layout, DataCenter.myUc1);
                            DataCenter.CurrentLayout = layout;
                        }
                    }
                }
                else if (strdata.Contains("ShowByHotkey"))
                {
                    UC_Service1.Logger.WriteLog("ShowByHotkey Received");
                    // Both hotkey messages close an open check dialog.
                    if (DataCenter.myUc1 != null && DataCenter.myUc1.m_CheckDialog != null)
                    {
                        DataCenter.myUc1.m_CheckDialog.Close();
                        UC_Service1.Logger.WriteLog("m_CheckDialog Closed");
                    }
                }
                else if (strdata.Contains("HideByHotkey"))
                {
                    UC_Service1.Logger.WriteLog("HideByHotkey Received");
                    if (DataCenter.myUc1 != null && DataCenter.myUc1.m_CheckDialog != null)
                    {
                        DataCenter.myUc1.m_CheckDialog.Close();
                        UC_Service1.Logger.WriteLog("m_CheckDialog Closed");
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return result;
        }
        public string[] DisplayName()
        {
            return new string[] { "Service" };
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UC_Service1();
            }
            else
            {
                string layout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();
                if (layout != DataCenter.CurrentLayout)
                {
                    SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layout, DataCenter.myUc1);
                    DataCenter.CurrentLayout = layout;
                }
            }

            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // Returns the reply of the host's handler; with no subscriber, invoking the null event
            // throws NullReferenceException.
            return this.SendDataEvent.Invoke(data);
        }
    }
}
