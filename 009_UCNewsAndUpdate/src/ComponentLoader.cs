using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using SharedData;

namespace UC_NewsAndUpdate
{
    /// <summary>
    /// Entry point the host UI uses for the News and Update screen. The host hands it the Live
    /// Update screen (CmptLoaderPair) that its "LiveUpdate" tab shows.
    /// </summary>
    public class ComponentLoader : SharedData.IComponentLoader
    {
        public Dictionary<string, IComponentLoader> CmptLoaderPair;
        public Dictionary<string, int> CmptMainEntryRstPair;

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
        /// "ChangeComponent;&lt;tab&gt;" shows that tab (LiveUpdate, NEWS or Forum) once the screen
        /// exists; "ChangeThemeTo" re-skins it with the host's theme; "UserCancelWaiting" stops a
        /// page load the user gave up on (the host closes its waiting screen itself). The reply is
        /// always one byte.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            try
            {
                // Before the screen exists there is nothing to switch, re-skin or cancel.
                if (DataCenter.UC_NewsAndUpdate1 != null)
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
            UC_NewsAndUpdate1 uc = DataCenter.UC_NewsAndUpdate1;
            if (message.StartsWith("ChangeComponent"))
            {
                string[] strArray = message.Split(';');
                if (strArray.Length >= 2)
                    uc.ChangeComponent(strArray[1]);
            }
            else if (message.Contains("ChangeThemeTo"))
            {
                uc.Dispatcher.BeginInvoke(new Action(() => uc.ChangeUITheme(API.GetTheme().ToString())), DispatcherPriority.Input);
            }
            else if (message.Contains("UserCancelWaiting"))
            {
                uc.Dispatcher.BeginInvoke(new Action(() => uc.CancelWaiting(false)), DispatcherPriority.Input);
            }
        }

        public string[] DisplayName()
        {
            return new string[] { "NewsAndUpdate" };
        }

        public int MainEntry()
        {
            return 1;
        }

        /// <summary>One control instance is created and reused.</summary>
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.UC_NewsAndUpdate1 == null)
                DataCenter.UC_NewsAndUpdate1 = new UC_NewsAndUpdate1();
            Grid_Content.Children.Add(DataCenter.UC_NewsAndUpdate1);
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            return SendDataEvent(data);
        }
    }
}
