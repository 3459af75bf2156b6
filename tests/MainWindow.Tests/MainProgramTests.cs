using System.Collections.Generic;
using System.Linq;
using NormeLor;
using Xunit;

namespace MainWindow.Tests
{
    public class GamePadListenerV2Tests
    {
        // The main window calls Start on every focus retry and window-state change: only the first
        // call may start the polling loop, and a Stop lets the next Start run it again.
        [Fact]
        public void Start_RunsOneLoopUntilStopped()
        {
            var messages = new List<string>();
            using (var listener = new GamePadListenerV2())
            {
                listener.OnDebugMessage += (player, message) => { lock (messages) messages.Add(message); };

                listener.Start();
                listener.Start();
                listener.Stop();
                listener.Stop();
                listener.Start();
            }

            // A Stop during the loop's delay may also log the cancellation ("錯誤: ..."), on the loop's thread.
            lock (messages)
                Assert.Equal(new[] { "GamePadListener started", "GamePadListener stopped", "GamePadListener started", "GamePadListener stopped" }, messages.Where(m => m.StartsWith("GamePadListener")));
        }
    }

    public class AppIdCheckerTests
    {
        // Outside an app package and with no explicit AppUserModelID, the startup diagnosis reports
        // both as absent (no warning) and still ends with its separator line.
        [Fact]
        public void ShowDiagnostics_WithoutPackageOrExplicitId_ReportsNeither()
        {
            string report = AppIdChecker.ShowDiagnostics(false);

            Assert.Contains("未偵測到", report);
            Assert.Contains("無 (正常，無程式碼干擾)", report);
            Assert.DoesNotContain("警告", report);
            Assert.EndsWith("------------------------------------", report);
        }
    }
}
