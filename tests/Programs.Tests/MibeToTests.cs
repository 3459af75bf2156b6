using System;
using System.Collections.Generic;
using System.Threading;
using MibeTo;
using Xunit;

namespace Programs.Tests
{
    public class MibeToTests
    {
        private class Radio : IRadioInstance
        {
            public DEVICE_RADIO_STATE State;
            public int SetResult;
            public int GetRadioManagerSignature(out Guid pguidSignature) { pguidSignature = Guid.Empty; return 0; }
            public int GetInstanceSignature(out string pbstrId) { pbstrId = ""; return 0; }
            public int GetFriendlyName(uint lcid, out string pbstrName) { pbstrName = ""; return 0; }
            public int GetRadioState(out DEVICE_RADIO_STATE pRadioState) { pRadioState = State; return 0; }
            public int SetRadioState(DEVICE_RADIO_STATE radioState, uint uTimeoutSec)
            {
                if (SetResult == 0) State = radioState;
                return SetResult;
            }
        }

        private class Radios : IMediaRadioManager, IRadioInstanceCollection
        {
            public List<Radio> List = new List<Radio>();
            public int GetRadioInstances(out IRadioInstanceCollection ppCollection) { ppCollection = this; return 0; }
            public int GetCount(out uint pcInstance) { pcInstance = (uint)List.Count; return 0; }
            public int GetAt(uint uIndex, out IRadioInstance ppRadioInstance) { ppRadioInstance = List[(int)uIndex]; return 0; }
        }

        [Fact]
        public void RadioManagerTurnsEveryRadioOffAndReportsTheLastOne()
        {
            var radios = new Radios();
            radios.List.Add(new Radio { State = DEVICE_RADIO_STATE.DRS_RADIO_ON });
            radios.List.Add(new Radio { State = DEVICE_RADIO_STATE.DRS_RADIO_ON });

            Assert.Equal(0, RadioManager.SetRadioStatus(radios, DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF));
            Assert.All(radios.List, r => Assert.Equal(DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF, r.State));

            radios.List[1].State = DEVICE_RADIO_STATE.DRS_HW_RADIO_OFF;
            Assert.Equal(0, RadioManager.GetRadioStatus(radios, out DEVICE_RADIO_STATE state));
            Assert.Equal(DEVICE_RADIO_STATE.DRS_HW_RADIO_OFF, state);
        }

        [Fact]
        public void RadioManagerStopsAtTheFirstFailingRadio()
        {
            var radios = new Radios();
            radios.List.Add(new Radio { State = DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF, SetResult = unchecked((int)0x80070005) });
            radios.List.Add(new Radio { State = DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF });

            Assert.Equal(unchecked((int)0x80070005), RadioManager.SetRadioStatus(radios, DEVICE_RADIO_STATE.DRS_RADIO_ON));
            Assert.Equal(DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF, radios.List[1].State);

            // No radios: success, and the state reads as off.
            Assert.Equal(0, RadioManager.GetRadioStatus(new Radios(), out DEVICE_RADIO_STATE none));
            Assert.Equal(DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF, none);
            // A manager that throws gives -1.
            Assert.Equal(-1, RadioManager.SetRadioStatus(null, DEVICE_RADIO_STATE.DRS_RADIO_ON));
        }

        [Fact]
        public void ScreenshotToastShowsOnlyItsItemForTwoSeconds()
        {
            var toast = new OSDScreenShotToast(IntPtr.Zero);
            toast._window.IsVisible = false;
            var showing = new Thread(toast.ToastShowAndHide);
            showing.Start(OSDMain.ToastMessage.ScreenCapture);

            Thread.Sleep(1000);
            Assert.True(toast.IsOSDVisible);
            Assert.True(toast.lstOSDItems[0].visible);
            Assert.Equal(MibeTo.MibeTo.sScreenShotSaved, toast.lstOSDItems[0].osdDisplayName);

            Assert.True(showing.Join(3000));
            Assert.False(toast.IsOSDVisible);
            toast.Dispose();
        }

        [Fact]
        public void ControllerToastLaysOutItsTwoButtons()
        {
            OSDEmbeddedControllerToast.width = 800;
            OSDEmbeddedControllerToast.height = 400;
            var toast = new OSDEmbeddedControllerToast(IntPtr.Zero);

            OSDItem disable = toast.lstOSDItems[1], keep = toast.lstOSDItems[2];
            Assert.Equal(new[] { 100, 300, 260, 66 }, new[] { disable.OSDX, disable.OSDY, disable.Width, disable.Height });
            Assert.Equal(new[] { 440, 300, 260, 66 }, new[] { keep.OSDX, keep.OSDY, keep.Width, keep.Height });
            Assert.Equal(MibeTo.MibeTo.sKeepDisable, disable.osdDisplayName);
            Assert.Equal(MibeTo.MibeTo.sKeepEnabled, keep.osdDisplayName);
            Assert.Equal(OSDItemType.OSDEmbeddedControllerToastKeepEnabled, disable.focusRight);
            Assert.Equal(OSDItemType.OSDEmbeddedControllerToastDisable, keep.focusLeft);
            toast.Dispose();
        }

        // The wrap width fits every word but the last, so the last word starts a line of its own.
        [Fact]
        public void ToastTextWrapKeepsTheLastWord()
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var gfx = new GameOverlay.Drawing.Graphics();
            var font = gfx.CreateFont(MibeTo.MibeTo.fontName, 20, true);
            Func<string, int> widthAllButLast = text => (int)gfx.MeasureString(font, text.Substring(0, text.LastIndexOf(' ') + 1)).X + 1;

            var controller = new OSDEmbeddedControllerToast(IntPtr.Zero);
            string message = MibeTo.MibeTo.sDisableBuiltInController;
            typeof(OSDEmbeddedControllerToast).GetMethod("GetNewFontEmbeddedControllerToastInfo", flags)
                .Invoke(controller, new object[] { gfx, widthAllButLast(message), 1000 });
            var lines = (string[])typeof(OSDEmbeddedControllerToast).GetField("sStatus", flags).GetValue(controller);
            Assert.Equal(new[] { message.Substring(0, message.LastIndexOf(' ') + 1), message.Substring(message.LastIndexOf(' ') + 1) + " ", "", "" }, lines);
            controller.Dispose();

            // Its constructor reads the power status, which needs a display: only the wrap is run.
            var battery = (OSDToastMessage)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(OSDToastMessage));
            GC.SuppressFinalize(battery);
            typeof(OSDToastMessage).GetField("sStatus", flags).SetValue(battery, new string[3]);
            message = MibeTo.MibeTo.sLowBatteryInfo;
            typeof(OSDToastMessage).GetMethod("GetNewFontLowBatteryInfo", flags)
                .Invoke(battery, new object[] { gfx, widthAllButLast(message), 1000 });
            lines = (string[])typeof(OSDToastMessage).GetField("sStatus", flags).GetValue(battery);
            Assert.Equal(new[] { message.Substring(0, message.LastIndexOf(' ') + 1), message.Substring(message.LastIndexOf(' ') + 1) + " ", "" }, lines);
        }

        [Fact]
        public void SliderLengthMapsOntoTheValueRangeAndClamps()
        {
            MibeTo.MibeTo.sliderWidth = 200;
            var slider = new OSDDragRegion { sliderValueMin = 0, sliderValueMax = 100 };

            slider.sliderValueLength = 3;
            Assert.Equal(1, slider.sliderValue);
            slider.sliderValueLength = -5;
            Assert.Equal(0, slider.sliderValueLength);
            Assert.Equal(0, slider.sliderValue);
            slider.sliderValueLength = 300;
            Assert.Equal(200, slider.sliderValueLength);
            Assert.Equal(100, slider.sliderValue);
        }

        [Fact]
        public void BitHelpersRejectAnIndexOutsideTheByte()
        {
            Assert.Equal(0x20, ((byte)0x00).SetBit(5, true));
            Assert.True(((byte)0x20).GetBit(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((byte)0).GetBit(8));
            Assert.Throws<ArgumentOutOfRangeException>(() => ((byte)0).SetBit(-1, true));
        }
    }
}
