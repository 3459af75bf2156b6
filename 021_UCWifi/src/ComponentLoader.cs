/*
 * Connects the Wifi user control to a host through IComponentLoader, keeping the single control
 * instance and the current skin name in the static DataCenter. The host calls MapToContent to
 * place the control in a grid, creating it on first use, and sends text commands through
 * DataReceived to switch skin or cancel a wait. SendData passes outgoing bytes to whatever handler
 * the host attached to SendDataEvent. The constructor publishes this instance in
 * DataCenter.componentLoader, so other code can reach it only after construction.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SharedData;
using Localization = SharedData.Localization;

namespace UC_Wifi
{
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

        //實作 DataReceived from IComponentLoader
        public byte[] DataReceived(byte[] data)
        {
            string StringReceive;
            StringReceive = Encoding.UTF8.GetString(data);

            // Matching is by substring, so any message containing the phrase takes this branch,
            // e.g. "ChangeThemeToDark"; the new theme is read again from API.GetTheme, not parsed
            // from the message.
            if (StringReceive.Contains("ChangeThemeTo"))
            {
                if (DataCenter.myUc1 != null)
                {
                    // If GetTheme() prints as Light the name becomes Resx_Skin_Light; when it
                    // equals CurrentLayout no swap runs.
                    string _ChangeToLayout = "Resx_Skin_" + API.GetTheme().ToString();
                    if (_ChangeToLayout != DataCenter.CurrentLayout)
                    {
                        Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, _ChangeToLayout, DataCenter.myUc1);
                        DataCenter.CurrentLayout = _ChangeToLayout;
                    }
                }
            }
            else if (StringReceive.Contains("UserCancelWaiting"))
            {
                DataCenter.myUc1.userCancelWaiting = true;
            }

            // Every message gets the same one-byte zero reply, whether or not it matched a
            // command.
            return new byte[1] { 0 };
        }

        //實作 DisplayName from IComponentLoader..
        public string[] DisplayName()
        {
            return new string[] { "Wifi" };
        }

        //實作 MainEntry from IComponentLoader
        public int MainEntry()
        {
            return 1;
        }

        //實作 MapToContent from IComponentLoader
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUc1 == null)
            {
                // The first call creates the instance with the default CurrentLayout, so no skin
                // swap runs here.
                DataCenter.myUc1 = new UC_Wifi1();
            }
            else
            {
                // Later calls apply any theme change made while the control was off screen before
                // it is shown again.
                string _ChangeToLayout = "Resx_Skin_" + API.GetTheme().ToString();
                if (_ChangeToLayout != DataCenter.CurrentLayout)
                {
                    Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, _ChangeToLayout, DataCenter.myUc1);
                    DataCenter.CurrentLayout = _ChangeToLayout;
                }
            }
            // WPF allows one parent per element, so the same instance must be removed from any
            // earlier grid before it is added again.
            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        //實作 Release from IComponentLoader
        public void Release()
        {
            UC_Wifi1 Uc = DataCenter.myUc1;
        }

        //實作 SendData from IComponentLoader
        public byte[] SendData(byte[] data)
        {
            // Returns whatever reply the subscribed handler gives for the data.
            return this.SendDataEvent(data);
        }

        //實作 SendDataEvent from IComponentLoader
        public event SendDataEventHandler SendDataEvent;
    }
}
