using System;
using System.IO;
using System.Text;
using System.Threading;
using SharedData;
using Xunit;

// The components keep their state in static DataCenter classes and share LogWriter.GlobalInstance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Service.Tests
{
    public class ComponentTests
    {
        internal static string Send(IComponentLoader component, string command)
        {
            var reply = component.DataReceived(Encoding.UTF8.GetBytes(command));
            return reply == null ? null : Encoding.UTF8.GetString(reply);
        }

        // MainEntry as the service runs it. NoiseCancellation's MainEntry ends by registering with
        // its native audio library API_Sound.dll, which is not here.
        internal static IComponentLoader Started(IComponentLoader component)
        {
            try { component.MainEntry(); }
            catch (DllNotFoundException) { }
            return component;
        }

        [Fact]
        public void StorageAnswersGetTime()
        {
            Assert.StartsWith("Return Current DateTime from Storage : ", Send(Started(new API_Storage.ComponentLoader()), "gettime now"));
        }

        [Fact]
        public void BatteryAnswersGetTime()
        {
            Assert.StartsWith("Return Current DateTime from Battery : ", Send(Started(new API_Battery.ComponentLoader()), "GetTime"));
        }

        [Fact]
        public void MediaGalleryDeletesTheListedFiles()
        {
            var component = Started(new API_MediaGallery.ComponentLoader());
            // MainEntry names the log file on its own thread; the delete logs before it starts.
            SpinWait.SpinUntil(() => LogWriter.GlobalInstance.GetFilename().Length > 0, 5000);
            var a = Path.GetTempFileName();
            var b = Path.GetTempFileName();

            Assert.Equal("True", Send(component, "MGDeleteFiles: " + a + "," + b));
            Assert.False(File.Exists(a) || File.Exists(b));
        }

        [Fact]
        public void ServiceReportsNoRecoveryImageAndUfdStateNone()
        {
            var component = Started(new API_Service.ComponentLoader());

            Assert.Equal(new byte[] { 0 }, component.DataReceived(Encoding.UTF8.GetBytes("IsSupportWinPE;0")));
            Assert.Equal(new byte[] { 3 }, component.DataReceived(Encoding.UTF8.GetBytes("CheckUFDState;0")));
        }

        [Fact]
        public void ServiceReportsUfdStateNoneBeforeAnyOtherCommand()
        {
            Assert.Equal(new byte[] { 3 }, Started(new API_Service.ComponentLoader()).DataReceived(Encoding.UTF8.GetBytes("CheckUFDState;0")));
        }

        [Fact]
        public void NoiseCancellationWritesTheStateAndTheCommandToTheRegistry()
        {
            var component = Started(new API_NoiseCancellation.ComponentLoader());
            const string regPath = API_NoiseCancellation.ComponentLoader.RegPath;
            API.SetRegValue(regPath, "CMD", "", Microsoft.Win32.RegistryValueKind.String);

            Assert.Equal("", Send(component, "EnabledDL"));
            Assert.Equal("true", API.GetRegValue(regPath, "EnabledDL", null));
            Assert.Equal("DL_On", API.GetRegValue(regPath, "CMD", null));
        }

        [Fact]
        public void NahimicStartComAnswersTheDataFolder()
        {
            // Not through MainEntry: it creates the audio COM control, and Debian's Mono 6.8 aborts
            // the process when a COM activation fails instead of throwing. StartCom needs no state.
            var component = new API_Nahimic.ComponentLoader();

            Assert.Equal(System.Windows.Forms.Application.StartupPath + "\\Data", Send(component, "Nahimic;StartCom"));
        }

        [Fact]
        public void BeforeMainEntryFourEchoTheInputAndServiceAndNahimicAnswerNull()
        {
            API_Storage.DataCenter.Processor = null;
            API_MediaGallery.DataCenter.CommandProcessor = null;
            API_Battery.DataCenter.Processor = null;
            API_NoiseCancellation.DataCenter.launcher = null;
            API_Service.DataCenter.ActiveProcessor = null;
            API_Nahimic.DataCenter.Processor = null;

            Assert.Equal("GetTime", Send(new API_Storage.ComponentLoader(), "GetTime"));
            Assert.Equal("GetTime", Send(new API_MediaGallery.ComponentLoader(), "GetTime"));
            Assert.Equal("GetTime", Send(new API_Battery.ComponentLoader(), "GetTime"));
            Assert.Equal("EnabledDL", Send(new API_NoiseCancellation.ComponentLoader(), "EnabledDL"));
            Assert.Null(Send(new API_Service.ComponentLoader(), "Hello"));
            Assert.Null(Send(new API_Nahimic.ComponentLoader(), "Hello"));
        }

        [Fact]
        public void UnknownCommandsComeBackTaggedExceptInNoiseCancellation()
        {
            Assert.Equal("After Process in API_MediaGallery:Hello", Send(Started(new API_MediaGallery.ComponentLoader()), "Hello"));
            Assert.Equal("After Process in API_Battery:Hello", Send(Started(new API_Battery.ComponentLoader()), "Hello"));
            Assert.Equal("After Process in API_Service:Hello;1", Send(Started(new API_Service.ComponentLoader()), "Hello;1"));
            // MainEntry's first step, without its COM activation (see above).
            API_Nahimic.DataCenter.Processor = new API_Nahimic.CommandProcessor();
            Assert.Equal("After Process in API_Nahimic:Hello", Send(new API_Nahimic.ComponentLoader(), "Hello"));
            Assert.Equal("", Send(Started(new API_NoiseCancellation.ComponentLoader()), "Hello"));
        }

        [Fact]
        public void SendDataGoesToTheHandlerOrAnswersOneZeroByte()
        {
            var component = new API_Storage.ComponentLoader();
            Assert.Equal(new byte[] { 0 }, component.SendData(new byte[] { 7 }));

            component.SendDataEvent += data => new byte[] { (byte)(data[0] + 1) };
            Assert.Equal(new byte[] { 8 }, component.SendData(new byte[] { 7 }));
        }
    }
}
