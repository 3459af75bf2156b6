/*
 * Plugs the sound-profile page into a host shell through IComponentLoader. The constructor stores
 * this instance in DataCenter so the page can reach SendData. MainEntry reads the registry to
 * decide whether the component is offered. MapToContent builds the page once and reuses it, and
 * DataReceived handles text commands sent by the host.
 */
using System;
using System.Windows.Controls;
using System.Text;
using NamedPipeClientLib;
using Microsoft.Win32;
using SharedData;


namespace UC_Nahimic
{
    public class ComponentLoader : IComponentLoader
    {
        public ComponentLoader()
        {
            // PlayStatus sends its request through this reference, so the loader must exist before
            // the page is built.
            DataCenter.componentLoader = this;
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public event SendDataEventHandler SendDataEvent;

        public byte[] DataReceived(byte[] data)
        {
            var text = Encoding.UTF8.GetString(data);
            // Commands are UTF-8 text matched exactly; any other text falls through to the
            // single-byte reply.
            switch (text)
            {
                case "ResetToDefault":
                    if (DataCenter.nahUC != null)
                    {
                        DataCenter.nahUC.uxGamRB.IsChecked = true;
                        // Choosing gaming through the page's own handler keeps the registry write,
                        // the stopped playback and the play box in step.
                        DataCenter.nahUC.UxGamRB_Click(null, null);
                    }
                    else
                    {
                        // With no page built yet, the profile-set value is written straight
                        // through the pipe client.
                        NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                        NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "NahimicProfileSet", "2");
                    }
                    break;

                case "ChangeThemeTo;Light":
                case "ChangeThemeTo;Dark":
                    if (DataCenter.nahUC != null)
                        DataCenter.nahUC.ChangeUI_Layout((int)API.GetTheme());
                    break;
            }

            if (text.Contains("ResetToDefault"))
            {
                return new byte[1] { 0 };
            }

            return new byte[1] { 0 };
        }

        public string[] DisplayName()
        {
            return new string[] { "Nahimic" };
        }

        public int MainEntry()
        {
            DataCenter.CurrentUICultureName = UC_Dynamic.C_Localization.GetCurrentUILanguageResourceName();
            try
            {
                var ret = "1";
                try
                {
                    // For a missing key GetValue returns null and ToString throws; the empty catch
                    // keeps ret at "1", so the component is offered by default.
                    ret = Registry.GetValue(DataCenter.NahimicString, "NahimicSupport", "1").ToString();
                }
                catch
                {
                }

                if (ret == "1")
                    return 1;
                else
                    return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(DataCenter.ComponentName + " - MainEntry - " + e.Message);
            }
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            if (DataCenter.nahUC == null)
            {
                // Built only on first display; CheckLocation starts the background request for the
                // sample folder, and later displays just reapply the theme.
                DataCenter.nahUC = new NahimicUC();
                DataCenter.nahUC.CheckLocation();
            }
            else
                DataCenter.nahUC.ChangeUI_Layout((int)API.GetTheme());

            Grid_Content.Children.Add(DataCenter.nahUC);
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
