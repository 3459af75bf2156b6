/*
 * Plug-in entry point for the System Info page. The host asks it for names, has it place the
 * single shared UC_Main into a grid, and forwards theme messages to it. The skin layout is
 * switched only when the current theme differs from the stored one.
 */
using System.Text;
using System.Windows.Controls;

namespace UC_SystemInfo
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
        public ComponentLoader()
        {
            // Registers itself so other parts of the component can reach the loader through
            // DataCenter.
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public event SharedData.SendDataEventHandler? SendDataEvent;

        public byte[] DataReceived(byte[] data)
        {
            // Any message whose UTF-8 text contains this marker triggers a theme check; other
            // messages only get the one-byte reply.
            if (Encoding.UTF8.GetString(data).Contains("ChangeThemeTo"))
            {
                if (DataCenter.myUcMain != null)
                {
                    string currentLayout = "Resx_Skin_" + SharedData.API.GetTheme();
                    // Only a real change is applied: theme "Dark" yields "Resx_Skin_Dark", which
                    // matches the default and skips the switch.
                    if (currentLayout != DataCenter.CurrentLayout)
                    {
                        SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, currentLayout, DataCenter.myUcMain);
                        DataCenter.CurrentLayout = currentLayout;
                    }
                }
            }

            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new string[] { "System Info" };
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // The first call creates the view, which starts with the default layout; later calls
            // reuse it, apply any theme change and refresh the firmware version.
            if (DataCenter.myUcMain == null)
                DataCenter.myUcMain = new UC_Main();
            else
            {
                string currentLayout = "Resx_Skin_" + SharedData.API.GetTheme();
                if (currentLayout != DataCenter.CurrentLayout)
                {
                    SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, currentLayout, DataCenter.myUcMain);
                    DataCenter.CurrentLayout = currentLayout;
                }

                DataCenter.myUcMain.GetFWVversion();
            }
            Grid_Content.Children.Add(DataCenter.myUcMain);
        }

        public void Release()
        {
            
        }

        public byte[]? SendData(byte[] data)
        {
            // A handler must be subscribed to SendDataEvent before this is called, or invoking it
            // throws a NullReferenceException.
            return SendDataEvent!.Invoke(data);
        }
    }
}
