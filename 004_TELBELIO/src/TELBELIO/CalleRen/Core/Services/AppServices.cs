/*
 * Holds the single application-wide connection to a gamepad. Initialize subscribes to
 * DeviceListener and starts its scan. When a device is added and none is current, it becomes
 * CurrentDevice, is bound to the DeviceProxyService, has its incoming data routed through
 * ReceiveData, and gets profile and mode reads queued. Outgoing bytes go through CommandQueue for
 * CurrentDevice. IsProfileLoading is raised while a profile read is pending and cleared when the
 * proxy reports the profile loaded or the device goes away.
 */
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.DfuUtils;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using System;
using System.Collections.Generic;
using System.Windows;

namespace TELBELIO.CalleRen.Core.Services
{
    public class AppServices : BaseModel
    {
        /// <summary>
        /// Created once at type initialization; the constructor is private, so every caller shares
        /// this instance and its DeviceProxyService.
        /// </summary>
        public static readonly AppServices Instance = new AppServices();

        DeviceInfo currentDevice;
        DeviceProxyService deviceProxyService;
        public DeviceProxyService DeviceProxyService
        {
            get { return deviceProxyService; }
            private set { deviceProxyService = value; }
        }

        bool isXInputDetected;
        bool isProfileLoading;
        public bool IsProfileLoading
        {
            get { return isProfileLoading; }
            set { SetProperty(ref isProfileLoading, value); }
        }

        public bool IsXInputDetected
        {
            get { return isXInputDetected; }
            private set
            {
                isXInputDetected = value;
                RaisePropertyChanged(nameof(IsXInputDetected));
            }
        }

        public DeviceInfo CurrentDevice
        {
            get { return currentDevice; }
            private set
            {
                currentDevice = value;
                RaisePropertyChanged(nameof(CurrentDevice));
                // IsConnected is computed from CurrentDevice, so its change is announced here
                // alongside it.
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        public bool IsConnected => CurrentDevice != null;

        public delegate void OnReceiveMessageHandle(DeviceInfo deviceInfo, byte[] data);
        public event OnReceiveMessageHandle OnReceiveMessage;

        public delegate void RequestToSaveHandle();
        public event RequestToSaveHandle OnRequestToSave;

        private int timer = -1;

        private AppServices()
        {
            DeviceProxyService = new DeviceProxyService();
            // Clears IsProfileLoading once the proxy has received the final chunk of a profile
            // read.
            DeviceProxyService.OnProfileLoaded += DeviceProxyService_OnProfileLoaded;
        }

        private void DeviceProxyService_OnProfileLoaded()
        {
            IsProfileLoading = false;
        }

        public void Initialize()
        {
            Logger.DisableLog();

            // Handlers must be attached before Initial, because Initial scans right away and
            // devices already present raise Added during that call.
            DeviceListener.Instance.Added += Instance_Added;
            DeviceListener.Instance.Removed += Instance_Removed;
            DeviceListener.Instance.XInputDeviceAdded += Instance_XInputDeviceAdded;
            DeviceListener.Instance.XInputDeviceRemoved += Instance_XInputDeviceRemoved;
            DeviceListener.Instance.Initial();
        }

        private void Instance_XInputDeviceRemoved(string path)
        {
            IsXInputDetected = false;
        }

        private void Instance_XInputDeviceAdded(string path)
        {
            IsXInputDetected = true;
            Logger.Debug(DeviceUpdateService.Instance.IsDeviceUpdating);
            if (DeviceUpdateService.Instance.IsDeviceUpdating)
            {
                return;
            }
        }

        private void Instance_Removed(DeviceInfo removedDevice)
        {
            try
            {
                Logger.Info(removedDevice.DeviceId);
                // Marks the mode offline, drops the current device and discards commands still
                // queued for the removed device's id.
                DeviceProxyService.DeviceState.GamepadMode = GamepadMode.Offline;
                CurrentDevice = null;
                IsProfileLoading = false;
                CommandQueue.Instance.RemoveDevice(removedDevice.DeviceId);
            }
            catch (Exception ex)
            {

            }
        }

        private void Instance_Added(DeviceInfo device)
        {
            Logger.Info(device.DeviceId);
            // Only the first device is adopted; further devices are ignored while one is
            // connected.
            if (IsConnected)
            {
                return;
            }

            CurrentDevice = device;
            DeviceProxyService.BindDevice(device);
            device.DataReceived += Device_DataReceived;
            // The data handler is attached before listening starts, so no early packet goes
            // unhandled; then the profile read and the mode read are queued, in that order.
            device.Listen();
            LoadProfile();
            DeviceProxyService.ReadCurrentMode();
        }

        public void LoadProfile()
        {
            Logger.Info();
            IsProfileLoading = true;
            DeviceProxyService.LoadProfile();
        }

        private void Device_DataReceived(DeviceInfo device, byte[] data)
        {
            // Outside subscribers see the raw bytes before the proxy parses them.
            OnReceiveMessage?.Invoke(device, data);
            DeviceProxyService.ReceiveData(data);
        }

        public void Push(IEnumerable<byte[]> data)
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
    }
}
