/*
 * Keeps the single connected controller for the app: it binds the first matching HID device to one
 * DeviceProxyService and forwards that device's reports both to OnReceiveMessage subscribers and
 * to the proxy for parsing. Outgoing commands go through CommandQueue against CurrentDevice.
 * Initialize must run once before device events can be handled, and a second device is ignored
 * until the bound one is removed. XInput arrivals only toggle IsXInputDetected and, during a
 * firmware update, arm a one-second timer.
 */
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using System;

namespace TELBELIO.CalleRen.Core.Services
{

    public class AppServices : TELBELIO.CalleRen.Core.Models.BaseModel
    {
        public static readonly AppServices Instance = new AppServices();
        public delegate void OnReceiveMessageHandle(DeviceInfo deviceInfo, byte[] data);
        public event OnReceiveMessageHandle OnReceiveMessage;
        public delegate void RequestToSaveHandle();
        public event RequestToSaveHandle OnRequestToSave;
        public DeviceProxyService DeviceProxyService { get => deviceProxyService; private set => deviceProxyService = value; }


        private DeviceInfo currentDevice;
        private DeviceProxyService deviceProxyService;

        private bool isXInputDetected;
        private bool isProfileLoading;
        public bool IsProfileLoading { get => isProfileLoading; set => SetProperty(ref isProfileLoading, value); }
        public bool IsXInputDetected { get => isXInputDetected; private set { isXInputDetected = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Raises IsConnected too, because that property is computed from CurrentDevice and has no
        /// field of its own to notify from.
        /// </summary>
        public DeviceInfo CurrentDevice { get => currentDevice; private set { currentDevice = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(IsConnected)); } }
        public ProfileInfo CurrentProfile => CurrentDevice?.Profile;
        public bool IsConnected => CurrentDevice != null;

        private AppServices()
        {
            DeviceProxyService = new DeviceProxyService();
        }

        public void Initialize()
        {
            // Handlers are attached before Initial because Initial runs the first scan at once;
            // devices already plugged in would otherwise raise Added with nobody listening.
            DeviceListener.Instance.Added += Instance_Added;
            DeviceListener.Instance.Removed += Instance_Removed;
            DeviceListener.Instance.XInputDeviceAdded += Instance_XInputDeviceAdded;
            DeviceListener.Instance.XInputDeviceRemoved += Instance_XInputDeviceRemoved;
            DeviceListener.Instance.Initial();

            LoadUpgradeUtilityLib();
        }

        private void LoadUpgradeUtilityLib()
        {
        }

        public FirmwarePackageInfo GetUpdatePackage()
        {
            return new FirmwarePackageInfo() { Version = "1.27", FwPath = "Assets\\FirmwarePackages\\PELRAVEL_V127_Key.ufw" };
        }

        private void Instance_XInputDeviceRemoved(string path)
        {
            IsXInputDetected = false;
        }

        #region Device management
        private void Instance_XInputDeviceAdded(string path)
        {
            IsXInputDetected = true;
            Logger.Debug(DeviceUpdateService.Instance.IsDeviceUpdating);
            if (DeviceUpdateService.Instance.IsDeviceUpdating)
            {
                // Clearing the previous timer first means a burst of arrivals during an update
                // leaves just one pending callback.
                JsStyleTimeout.Clear(timer);
                timer = JsStyleTimeout.Set(() =>
                {
                    Logger.Debug("IsDeviceUpdating, Go to PS4 Mode");
                }, 1000);
            }
        }

        private void Instance_Removed(DeviceInfo removedDevice)
        {
            Logger.Info(removedDevice.DeviceId);

            // Removals of any device other than the bound one are ignored, as is any removal while
            // nothing is bound.
            if (currentDevice == null || removedDevice.DeviceId != currentDevice.DeviceId)
                return;

            // Teardown marks the mode offline, then drops the binding so IsConnected turns false,
            // and finally discards commands still queued for the removed device.
            DeviceProxyService.DeviceState.GamepadMode = Models.CommandModels.GamepadMode.Offline;
            CurrentDevice = null;
            IsProfileLoading = false;
            CommandQueue.Instance.RemoveDevice(removedDevice.DeviceId);
        }

        private void Instance_Added(DeviceInfo device)
        {
            Logger.Info(device.DeviceId);

            // Only one device is bound at a time; later arrivals are skipped until
            // Instance_Removed clears CurrentDevice.
            if (IsConnected)
                return;

            CurrentDevice = device;
            DeviceProxyService.BindDevice(device);
            // The data handler is attached before Listen, so replies that come in once listening
            // starts reach Device_DataReceived, including the profile read queued just after.
            device.DataReceived += Device_DataReceived;
            device.Listen();
            LoadProfile();
            DeviceProxyService.ReadCurrentMode();
        }

        public void LoadProfile()
        {
            Logger.Info();
            // Set before the read is queued, so observers see the loading state before any
            // ReadProfileAck can come back.
            IsProfileLoading = true;
            DeviceProxyService.LoadProfile();
        }

        #endregion

        private void Device_DataReceived(DeviceInfo device, byte[] data)
        {
            // Raw subscribers see every report before the proxy parses it, including reports the
            // proxy drops for not being 64 bytes.
            OnReceiveMessage?.Invoke(device, data);
            DeviceProxyService.ReceiveData(data);
        }

        public void Push(System.Collections.Generic.IEnumerable<byte[]> data)
        {
            CommandQueue.Instance.Push(CurrentDevice, data);
        }

        public void Push(params byte[] data)
        {
            CommandQueue.Instance.Push(CurrentDevice, data);
        }

        public void Save()
        {
            OnRequestToSave?.Invoke();
            Logger.Info("RequestToSave");
        }

        #region Tools
        /// <summary>
        /// Handle from JsStyleTimeout.Set; -1 is its starting value before any timer has been set.
        /// </summary>
        int timer = -1;

        #endregion
    }
}
