using System;
using System.Text;
using System.Windows.Controls;
using SharedData;

namespace UC_Battery
{
    public class ComponentLoader : IComponentLoader
    {
        public ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }

        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public string[] DisplayName()
        {
            return new string[] { "Battery" };
        }

        /// <summary>
        /// "ChangeThemeTo;..." re-skins the screen once it exists; every command gets a one-byte reply.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            string strData = Encoding.UTF8.GetString(data);
            if (strData.StartsWith("ChangeThemeTo", StringComparison.InvariantCultureIgnoreCase) && DataCenter.myUc1 != null)
            {
                DataCenter.myUc1.ChangeToSelectedLayout(CurrentUIStyle());
            }
            return new byte[1];
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUc1 == null)
                DataCenter.myUc1 = new UC_Battery1(CurrentUIStyle());
            else
                DataCenter.myUc1.ChangeToSelectedLayout(CurrentUIStyle());
            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }

        /// <summary>The skin of the host's theme: Light gives the light skin, any other the dark one.</summary>
        static int CurrentUIStyle()
        {
            return API.GetTheme() == API.CustomTheme.Light ? (int)UIStyle.Light : (int)UIStyle.Dark;
        }
    }
}
