using System;
using System.IO;
using System.Threading;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models.ProfileModels;

namespace TELBELIO.CalleRen.Core.Models
{
    /// <summary>
    /// The profile read from the device, and the reading of its input reports.
    /// </summary>
    public partial class DeviceInfo
    {
        private Thread listenThread;

        public ProfileInfo Profile { get; set; }

        /// <summary>
        /// Opens the device (the stream CommandQueue writes to) and raises DataReceived for each
        /// report it sends, on a background thread, until the device is gone.
        /// </summary>
        public void Listen()
        {
            if (listenThread != null)
                return;

            HidStream = HidDevice.Open();
            HidStream.ReadTimeout = Timeout.Infinite;
            var stream = HidStream;
            listenThread = new Thread(() =>
            {
                var buffer = new byte[HidDevice.GetMaxInputReportLength()];
                try
                {
                    while (true)
                    {
                        var count = stream.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                            break;
                        var data = new byte[count];
                        Array.Copy(buffer, data, count);
                        DataReceived?.Invoke(this, data);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    Logger.Warn($"Stop listening {DeviceId}: {ex.Message}");
                }
            })
            { IsBackground = true, Name = "DeviceInfo.Listen" };
            listenThread.Start();
        }
    }
}
