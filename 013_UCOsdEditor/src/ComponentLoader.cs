/*
 * Plugs the OSD editor into a host through IComponentLoader. The host gets the editor's name and
 * menu label from it, mounts one shared UC_Main into a grid it supplies, sends text commands in as
 * UTF-8 bytes, and receives outgoing bytes through SendDataEvent. DataCenter holds the static
 * references that let these calls and the editor windows reach one another.
 */
using SharedData;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace UC_OsdEditor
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

        public event SendDataEventHandler SendDataEvent;

        /// <summary>
        /// Decodes the bytes as UTF-8 text, and on HideByHotkey closes any open item picker. Every
        /// input, known or not, gets back a one-byte zero array.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            switch (Encoding.UTF8.GetString(data))
            {
                case "HideByHotkey":
                    if (DataCenter._wnd_selectitems != null)
                    {
                        DataCenter._wnd_selectitems.Close();
                    }
                    break;
                case "ShowByHotkey":

                    break;
            }
            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new string[] {"OSD Editor"};
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.uc_main == null)
            {
                DataCenter.uc_main = new UC_Main();
            }
            Grid_Content.Children.Add(DataCenter.uc_main);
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

        public static UC_Main uc_main;
        public static Wnd_SelectItems _wnd_selectitems;

        public static string ComponentName = "OsdEditor";

    }

}
