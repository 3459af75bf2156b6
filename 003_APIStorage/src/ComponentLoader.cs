/*
 * Connects the Storage component to a host through IComponentLoader. MainEntry must run first to
 * create the shared CommandProcessor. Until then, DataReceived returns incoming bytes unchanged.
 * Afterwards it answers GetTime itself and passes any other command to that processor. SendData
 * hands outgoing bytes to whichever handler is attached to SendDataEvent.
 */
using SharedData;
using System;
using System.Windows.Controls;

namespace API_Storage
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
            if (DataCenter.Processor == null)
                return data;
            else
            {
                string Command = System.Text.Encoding.UTF8.GetString(data);
                // The match is a case-insensitive prefix test, so "gettime please" also gets the
                // current local time.
                if (Command.StartsWith("GetTime", System.StringComparison.InvariantCultureIgnoreCase))
                    return System.Text.Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
                else
                {
                    return DataCenter.Processor?.ProcessCommand(data);
                }
            }
        }

        public string[] DisplayName()
        {
            return new string[] { "Storage" };
        }

        public int MainEntry()
        {
            DataCenter.Processor = new CommandProcessor();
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
            // With no subscriber, a one-byte zero array is returned instead of null.
            if (SendDataEvent is null)
                return new byte[1];
            else
                return SendDataEvent.Invoke(data);
        }
    }
}
