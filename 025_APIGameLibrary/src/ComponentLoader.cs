using SharedData;
using System;
using System.Windows.Controls;

namespace API_GameLibrary
{
    public class ComponentLoader : IComponentLoader
    {

        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public byte[] DataReceived(byte[] data)
        {
            // Before MainEntry has run there is no processor, so input is returned unchanged.
            if (DataCenter.Processor == null)
                return data;
            else
            {
                string Command = System.Text.Encoding.UTF8.GetString(data);
                // Only a leading "GetTime" counts, in any letter case; trailing text is ignored.
                if (Command.StartsWith("GetTime", System.StringComparison.InvariantCultureIgnoreCase))
                    return System.Text.Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
                else
                {
                    byte[] result = DataCenter.Processor?.ProcessCommand(data);
                    return result;
                }
            }
        }

        public string[] DisplayName()
        {
            return new string[] { "Game Library" };
        }

        public int MainEntry()
        {
            // Must run before DataReceived can answer commands; returns 1 to the host.
            DataCenter.Processor = new CommandProcessor();
            // The screen waits at its start for a scan it does not ask for (UserControl1.PanelVisibilityAndLoading.cs).
            DataCenter.Processor.ProcessCommand(System.Text.Encoding.UTF8.GetBytes("ScanAll"));
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // With no host handler attached, a single zero byte is returned instead of null.
            if (SendDataEvent is null)
                return new byte[1];
            else
                return SendDataEvent.Invoke(data);
        }
    }
}
