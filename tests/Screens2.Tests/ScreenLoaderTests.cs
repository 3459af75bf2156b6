using System;
using System.Text;
using NamedPipeClientLib;
using Xunit;

namespace Screens2.Tests
{
    // The commands the main window sends every screen (theme, reset, hotkeys) reach DataReceived
    // before the screen was ever shown; each must answer its one-byte reply without a screen.
    public class ScreenLoaderTests
    {
        static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

        [Fact]
        public void Battery_ThemeChangeBeforeScreen_RepliesOneByte()
        {
            Assert.Equal(new byte[1], new UC_Battery.ComponentLoader().DataReceived(Bytes("ChangeThemeTo;Light")));
        }

        [Fact]
        public void Storage_RepliesOneByteToAnything()
        {
            var loader = new UC_Storage.ComponentLoader();
            Assert.Equal(new byte[1], loader.DataReceived(Bytes("ResetToDefault")));
            Assert.Equal(new byte[1], loader.DataReceived(null));
        }

        [Fact]
        public void SystemInfo_ThemeChangeBeforePage_RepliesOneByte()
        {
            Assert.Equal(new byte[1], new UC_SystemInfo.ComponentLoader().DataReceived(Bytes("ChangeThemeTo;Dark")));
        }

        [Fact]
        public void Service_ThemeAndHotkeysBeforeScreen_ReplyOneByte_NullIsRethrown()
        {
            var loader = new UC_Service.ComponentLoader();
            Assert.Equal(new byte[1], loader.DataReceived(Bytes("ChangeThemeTo;Dark")));
            Assert.Equal(new byte[1], loader.DataReceived(Bytes("HideByHotkey")));
            Assert.Throws<ArgumentNullException>(() => loader.DataReceived(null));
        }

        [Fact]
        public void NoiseCancellation_UnknownCommand_RepliesOneByte()
        {
            Assert.Equal(new byte[1], new UC_NoiseCancellation.ComponentLoader().DataReceived(Bytes("ShowByHotkey")));
        }

        [Fact]
        public void OsdEditor_HideByHotkeyWithoutPicker_RepliesOneByte()
        {
            Assert.Equal(new byte[1], new UC_OsdEditor.ComponentLoader().DataReceived(Bytes("HideByHotkey")));
        }

        [Fact]
        public void AiEngine_ThemeChangeBeforePanel_RepliesOneByte()
        {
            Assert.Equal(new byte[1], new UC_AiEngine.ComponentLoader().DataReceived(Bytes("ChangeThemeTo;Dark")));
        }

        [Fact]
        public void AiEngine_ResetToDefaultBeforePanel_WritesTheDefaultsThroughThePipeService()
        {
            const string key = "SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine";
            string[] names = { "Lighting", "Audio", "Performance", "SmartAuoOSD" };
            foreach (string name in names)
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.Local, key, name, "0");

            Assert.Equal(new byte[1], new UC_AiEngine.ComponentLoader().DataReceived(Bytes("ResetToDefault")));

            foreach (string name in names)
                Assert.Equal("1", NativeNamedPipeClient.ReadRegistry(NativeNamedPipeClient.RegistryRoot.Local, key, name, out bool exist));
        }
    }
}
