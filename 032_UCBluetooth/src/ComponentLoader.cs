using System.Text;
using System.Windows.Controls;
using SharedData;
using Localization = SharedData.Localization;

namespace UC_Bluetooth
{
    /// <summary>
    /// Entry object the host loads (the Connection screen shows it); the constructor registers
    /// this instance in DataCenter.
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        public ComponentLoader()
        {
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        /// <summary>
        /// Messages are matched by substring: "ChangeThemeTo" reloads the skin when it differs,
        /// "UserCancelWaiting" tells a running scan or pairing that the user gave up waiting. The
        /// reply is always a single zero byte.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            string message = Encoding.UTF8.GetString(data);
            if (message.Contains("ChangeThemeTo"))
            {
                if (DataCenter.myUc1 != null)
                    ApplyCurrentTheme();
            }
            else if (message.Contains("UserCancelWaiting"))
            {
                if (DataCenter.myUc1 != null)
                    CancelWaiting();
            }
            return new byte[1] { 0 };
        }

        public string[] DisplayName()
        {
            return new string[] { "Bluetooth" };
        }

        public int MainEntry()
        {
            return 1;
        }

        /// <summary>The panel is created once and reused; on reuse only its skin is refreshed.</summary>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UC_Bluetooth1();
            }
            else
            {
                ApplyCurrentTheme();
            }
            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        // The steps that reach the panel itself (only once it exists).
        private static void ApplyCurrentTheme()
        {
            string layoutName = "Resx_Skin_" + API.GetTheme().ToString();
            if (layoutName != DataCenter.CurrentLayout)
            {
                Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layoutName, DataCenter.myUc1);
                DataCenter.CurrentLayout = layoutName;
            }
        }

        private static void CancelWaiting()
        {
            DataCenter.myUc1.userCancelWaiting = true;
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }

        public event SendDataEventHandler SendDataEvent;
    }
}
