using System;
using System.Text;
using System.Windows.Controls;
using SharedData;

namespace UC_MediaGallery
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
            return new string[] { "Media Gallery" };
        }

        /// <summary>The screen has no command of its own; every message gets a one-byte reply.</summary>
        public byte[] DataReceived(byte[] data)
        {
            return new byte[1];
        }

        public int MainEntry()
        {
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.myUcMain == null)
                DataCenter.myUcMain = new UC_Main();
            Grid_Content.Children.Add(DataCenter.myUcMain);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }

        /// <summary>
        /// Asks API_MediaGallery to delete the files ("MGDeleteFiles: " and the paths joined by ',');
        /// true when it answered that it did.
        /// </summary>
        public bool DeleteFiles(string[] filePaths)
        {
            if (filePaths.Length == 0) return false;
            byte[] reply = SendData(Encoding.UTF8.GetBytes("MGDeleteFiles: " + string.Join(",", filePaths)));
            return reply != null && Encoding.UTF8.GetString(reply) == bool.TrueString;
        }
    }
}
