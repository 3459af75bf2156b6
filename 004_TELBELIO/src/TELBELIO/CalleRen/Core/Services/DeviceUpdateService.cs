/*
 * Wraps one HidDfu instance behind a shared singleton, forwarding its UFW-loaded notification and
 * its progress reports to subscribers. IsDeviceUpdating is a plain flag set by callers;
 * AppServices reads it when an XInput device appears.
 */
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.DfuUtils;
using System;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceUpdateService
    {
        public static DeviceUpdateService Instance = new DeviceUpdateService();
        private HidDfu HidDfu;

        public bool IsDeviceUpdating { get; set; }


        public delegate void ProgressChangedHandler(int ret, int progress, string msg);
        public event ProgressChangedHandler ProgressChanged;

        public event Action UpdateStarted;

        public delegate void UpdateFinishedHandler(bool updateStatus);
        public event UpdateFinishedHandler UpdateFinished;

        public delegate void OnUfwLoadedHandler(HardwareInfo ufwInfo);
        public event OnUfwLoadedHandler OnUfwLoaded;
        private DeviceUpdateService()
        {
            HidDfu = new HidDfu();
            HidDfu.OnProgressChange += HidDfu_OnProgressChange;
            HidDfu.OnUfwLoaded += HidDfu_OnUfwLoaded;
        }

        private void HidDfu_OnUfwLoaded(HardwareInfo ufwInfo)
        {
            OnUfwLoaded?.Invoke(ufwInfo);
        }

        public int Progress { get; set; }
        private void HidDfu_OnProgressChange(int ret, int progress, string msg)
        {
            // Repeated progress values are dropped, so reports of 10, 10 and 11 raise
            // ProgressChanged twice; the ret and msg of a repeated value are discarded too.
            if (Progress == progress)
                return;

            Progress = progress;
            ProgressChanged?.Invoke(ret, progress, msg);
        }

    }
}
