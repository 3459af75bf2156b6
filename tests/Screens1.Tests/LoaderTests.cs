using System;
using System.Text;
using Xunit;

namespace Screens1.Tests
{
    // What the main window sends the screens of this part before any of them was shown.
    public class LoaderTests
    {
        static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

        [Fact]
        public void Settings_LockCommandsSetAndClearTheLock_UnlockDropsTheHeldAction()
        {
            var loader = new UC_Settings.ComponentLoader();
            Assert.Equal(new byte[1], loader.DataReceived(loader.CMD_MysticLight_LockUI));
            Assert.True(loader.mFlag_LockUI);

            loader.mTriggerLockUiFrom = UC_Settings.ComponentLoader.SourceToTriggerLockUi.rbtn_Storage;
            loader.DataReceived(loader.CMD_MysticLight_UnLockUI);
            Assert.False(loader.mFlag_LockUI);
            Assert.Equal(UC_Settings.ComponentLoader.SourceToTriggerLockUi.None, loader.mTriggerLockUiFrom);

            loader.DataReceived(loader.CMD_MysticLight_LockUI_ML);
            Assert.True(loader.mFlag_LockUI);
            loader.DataReceived(loader.CMD_MysticLight_UnLockUI_ML);
            Assert.False(loader.mFlag_LockUI);
        }

        [Fact]
        public void Settings_ChangeComponentBeforeTheScreenExists_BecomesItsStartPage()
        {
            var loader = new UC_Settings.ComponentLoader();
            UC_Settings.DataCenter.SwitchToComponent = "";
            loader.DataReceived(Bytes("ChangeComponent"));
            Assert.Equal("", UC_Settings.DataCenter.SwitchToComponent);
            Assert.Equal(new byte[1], loader.DataReceived(Bytes("ChangeComponent;Battery")));
            Assert.Equal("Battery", UC_Settings.DataCenter.SwitchToComponent);
            UC_Settings.DataCenter.SwitchToComponent = "";
        }

        [Fact]
        public void ScreensNotShownYet_ReplyOneZeroByte()
        {
            Assert.Equal(new byte[1], new UC_Connection.ComponentLoader().DataReceived(Bytes("ChangeComponent")));
            Assert.Null(UC_Connection.DataCenter.UC_Connection1);
            Assert.Equal(new byte[1], new UC_Bluetooth.ComponentLoader().DataReceived(Bytes("UserCancelWaiting")));
            Assert.Equal(new byte[1], new UC_NewsAndUpdate.ComponentLoader().DataReceived(Bytes("ChangeComponent;NEWS")));
            Assert.Equal(new byte[1], new UC_LiveUpdate.ComponentLoader().DataReceived(Bytes("Scan")));
            Assert.Equal(new byte[1], new UC_GeneralSettings.ComponentLoader().DataReceived(Bytes("HideByHotkey")));
        }

        [Fact]
        public void GeneralSettings_EmptyMessage_Throws()
        {
            Assert.Throws<IndexOutOfRangeException>(() => new UC_GeneralSettings.ComponentLoader().DataReceived(new byte[0]));
        }
    }
}
