/*
 * Wraps one HidDfu instance in a singleton that runs firmware upgrades and re-raises its progress
 * and file-loaded events. Update sets IsDeviceUpdating for the run and clears it one second after
 * the upgrade returns or throws; AppServices reads that flag when an XInput device appears.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.DfuUtils;
using System.Threading.Tasks;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceUpdateService
    {
        public delegate void ProgressChangedHandler(int ret, int progress, string msg);
        public delegate void UpdateFinishedHandler(bool updateStatus);
        public delegate void OnUfwLoadedHandler(HardwareInfo ufwInfo);
        public static DeviceUpdateService Instance = new DeviceUpdateService();
        private HidDfu HidDfu;
        public bool IsDeviceUpdating { get; set; }
        public event ProgressChangedHandler ProgressChanged;
        public event System.Action UpdateStarted;
        public event UpdateFinishedHandler UpdateFinished;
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
        public int Progress { get; set; } = 0;

        private void HidDfu_OnProgressChange(int ret, int progress, string msg)
        {
            // Only changes pass through: with Progress reset to 0, reports of 0, 0, 5, 5, 10 raise
            // events for 5 and 10 only.
            if (Progress == progress)
                return;

            Progress = progress;
            ProgressChanged?.Invoke(ret, progress, msg);
        }

        public async Task<bool> Update(string devicePath, string ufwPath)
        {
            try
            {
                IsDeviceUpdating = true;
                Progress = 0;
                UpdateStarted?.Invoke();
                var result = await HidDfu.Upgrade(devicePath, ufwPath, true, false);
                UpdateFinished?.Invoke(result);
                return result;
            }
            finally
            {
                // Runs whether Upgrade returns or throws; on a throw UpdateFinished is not raised,
                // but the flag is still cleared after the delay.
                JsStyleTimeout.Set(() =>
                {
                    IsDeviceUpdating = false;
                }, 1000);
            }
        }
    }
}
