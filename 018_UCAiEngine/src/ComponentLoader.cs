/*
 * Plugs the AI Engine panel into a host through IComponentLoader. MainEntry caches the UI culture
 * and board product that AiUC reads, so it runs before MapToContent places one shared AiUC from
 * DataCenter into the host grid. DataReceived handles text commands for reset and theme changes,
 * and SendData raises SendDataEvent toward the host.
 */
using System;
using System.Text;
using System.Windows.Controls;
using SharedData;
using NamedPipeClientLib;
using Microsoft.Win32;
using UC_Dynamic;

namespace UC_AiEngine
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
        public byte[] DataReceived(byte[] data)
        {
            // Commands arrive as UTF-8 text. Theme commands reread API.GetTheme instead of parsing
            // the suffix. The reply is always a single zero byte.
            string IndexStr;
            byte[] SendData = new byte[1];
            IndexStr = Encoding.UTF8.GetString(data);

            if (IndexStr== "ResetToDefault")
            {
                // Without a panel, the defaults are written directly. With a panel, the three
                // boxes are checked so their handlers write "1", but only for boxes whose state
                // actually changes.
                if (DataCenter.aiUC == null)
                {
                    // Connects here because otherwise the pipe is opened only by the AiUC
                    // constructor.
                    NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Lighting", "1");
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Audio", "1");
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "Performance", "1");
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine", "SmartAuoOSD", "1");
                }
                else
                {
                    DataCenter.aiUC.uxLightCB.IsChecked = true;
                    DataCenter.aiUC.uxAudioCB.IsChecked = true;
                    DataCenter.aiUC.uxPerCB.IsChecked = true;
                }
            }
            else if(IndexStr == "ChangeThemeTo;Light" || IndexStr == "ChangeThemeTo;Dark")
            {
                if(DataCenter.aiUC!=null)
                    DataCenter.aiUC.ChangeUI_Layout((int)API.GetTheme());
            }
            return SendData;
        }

        public string[] DisplayName()
        {
            return new string[1] { "AI Engine" };
        }
        public int MainEntry()
        {
            DataCenter.CurrentUICultureName = C_Localization.GetCurrentUILanguageResourceName();
            DataCenter.BaseBoardProduct = Registry.GetValue("HKEY_LOCAL_MACHINE\\HARDWARE\\\\DESCRIPTION\\\\System\\\\BIOS", "BaseBoardProduct", "").ToString();

            return 1;
        }
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // One AiUC is created and reused for every display. On reuse the current theme is
            // reapplied, since the constructor applies it only on first creation.
            if (DataCenter.aiUC == null)
                DataCenter.aiUC = new AiUC();
            else
                DataCenter.aiUC.ChangeUI_Layout((int)API.GetTheme());

            Grid_Content.Children.Add(DataCenter.aiUC);
        }

        public void Release()
        {
        }
        public byte[] SendData(Byte[] data)
        {
            return this.SendDataEvent(data);
        }
        public event SendDataEventHandler SendDataEvent;

    }
}
