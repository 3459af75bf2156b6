/*
 * Serves as the host's entry point to the GeneralSettings component. The constructor registers the
 * instance in the static DataCenter. The host then has it place the single UC_Main into a grid and
 * sends it text commands through DataReceived. DataCenter keeps the shared state: the UC_Main, the
 * reset dialog and the name of the applied skin layout, which both the theme command and the
 * dialog read.
 */
using System.Text;
using SharedData;
using System.Windows.Controls;
using UC_Dynamic;

namespace UC_GeneralSettings
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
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
            // Decodes the bytes as UTF-8 and switches on the text before the first ';', so
            // "ChangeThemeTo;x" runs the theme case; unknown commands do nothing and every path
            // returns a one-byte array.
            var str = System.Text.Encoding.UTF8.GetString(data);
            switch (str.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)[0])
            {

                case "HideByHotkey":

                    if (DataCenter.dialog == null)
                        break;
                    DataCenter.dialog.Close();
                    break;
                case "ChangeThemeTo":
                    if (DataCenter.myUc1 != null)
                    {
                        string newLayout = "Resx_Skin_" + SharedData.API.GetTheme().ToString();

                        // Swaps the layout only when the theme actually changed; the old name goes
                        // into the call first and the stored name is updated only afterwards.
                        if (newLayout != DataCenter.CurrentLayout)
                        {
                            SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, newLayout, DataCenter.myUc1);
                            DataCenter.CurrentLayout = newLayout;
                        }
                    }
                    break;
            }
            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new string[] { "GeneralSettings" };
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // Creates UC_Main once and reuses that instance on later calls.
            if (DataCenter.myUc1 == null)
            {
                DataCenter.myUc1 = new UC_Main();
            }
            Grid_Content.Children.Add(DataCenter.myUc1);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }
    }

    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static string ComponentName = "GeneralSettings";
        public static UC_Main myUc1;
        public static Wnd_ResetDialog dialog;
        public static string CurrentLayout = "Resx_Skin_Dark";
    }
}
