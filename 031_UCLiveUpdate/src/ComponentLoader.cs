using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using SharedData;

namespace UC_LiveUpdate
{
    /// <summary>
    /// Entry point for the Live Update screen, which the News and Update and the Settings screens
    /// show. What the screen sends (SendData) goes to its API_LiveUpdate counterpart.
    /// </summary>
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

        public event SendDataEventHandler SendDataEvent;

        /// <summary>
        /// "Scan" starts a scan on the shown screen; "ChangeThemeTo" re-skins it with the host's
        /// theme. The reply is always one byte.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            try
            {
                // Before the screen exists there is nothing to scan or re-skin.
                if (DataCenter.UC_LiveUpdate1 != null)
                    Deliver(Encoding.UTF8.GetString(data));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return new byte[1];
        }

        private static void Deliver(string message)
        {
            UC_LiveUpdate1 uc = DataCenter.UC_LiveUpdate1;
            if (message.Equals("Scan"))
                uc.Dispatcher.BeginInvoke(new Action(uc.Button_X_Event), DispatcherPriority.Input);
            else if (message.Contains("ChangeThemeTo"))
                uc.Dispatcher.BeginInvoke(new Action(() => uc.ChangeUITheme(API.GetTheme().ToString())), DispatcherPriority.Input);
        }

        public string[] DisplayName()
        {
            return new string[] { "LiveUpdate" };
        }

        public int MainEntry()
        {
            return 1;
        }

        /// <summary>
        /// One control instance is reused. A name ending in "Scan" (the Settings screen asks for
        /// "LiveUpdateScan") also starts a scan once the screen is shown.
        /// </summary>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.UC_LiveUpdate1 == null)
                DataCenter.UC_LiveUpdate1 = new UC_LiveUpdate1();
            Grid_Content.Children.Add(DataCenter.UC_LiveUpdate1);
            if (DisplayName != null && DisplayName.EndsWith("Scan"))
            {
                UC_LiveUpdate1 uc = DataCenter.UC_LiveUpdate1;
                uc.Dispatcher.BeginInvoke(new Action(uc.Button_X_Event), DispatcherPriority.Input);
            }
        }

        public void Release()
        {
        }

        /// <summary>Throws if no handler is subscribed to SendDataEvent.</summary>
        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }
    }
}
