/*
 * Holds one process-wide device session. It takes the first vendor-specific pad that
 * DeviceListener announces and binds it to a DeviceProxyService. It forwards that pad's incoming
 * bytes to OnReceiveMessage subscribers and to the proxy, and it clears the session when that same
 * device is removed. Initialize subscribes to the listener's events before it starts enumeration,
 * which lets pads already plugged in be caught. IsProfileLoading is set when a load starts and is
 * cleared by the proxy's loaded or failed events or by removal. Outgoing commands go through
 * CommandQueue, addressed to CurrentDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using Microsoft.Win32;

namespace TELBELIO.CalleRen.Core.Services
{
    public class AppServices : BaseModel
    { 
        /// <summary>
        /// Created once at type initialization, and the private constructor means no second session
        /// can be made.
        /// </summary>
        public static readonly AppServices Instance = new AppServices();
        public delegate void OnReceiveMessageHandle(DeviceInfo deviceInfo, byte[] data);
        public event OnReceiveMessageHandle OnReceiveMessage;

        public delegate void RequestToSaveHandle();
        public event RequestToSaveHandle OnRequestToSave;

        public DeviceProxyService DeviceProxyService { get; private set; }
        public ComputerStatusService ComputerStatusService { get; private set; }

        public bool AutoLoadProfile { get; set; } = true;
        public bool AutoLoadUpgradeUtilityLib { get; set; } = true;

        private bool isProfileLoading;
        public bool IsProfileLoading
        {
            get => isProfileLoading;
            set => SetProperty(ref isProfileLoading, value);
        }

        private DeviceInfo currentDevice;
        private bool isXInputDetected;

        public bool IsXInputDetected
        {
            get => isXInputDetected;
            private set
            {
                isXInputDetected = value;
                RaisePropertyChanged(nameof(IsXInputDetected));
            }
        }
        public DeviceInfo CurrentDevice
        {
            get => currentDevice;
            // IsConnected is derived from this field, so its change notification is raised here
            // too and bindings on both update together.
            private set
            {
                currentDevice = value;
                RaisePropertyChanged(nameof(CurrentDevice));
                RaisePropertyChanged(nameof(IsConnected));
            }
        }
        public ProfileInfo CurrentProfile => CurrentDevice?.Profile;
        public bool IsConnected => CurrentDevice != null;
        
        /// <summary>
        /// The proxy is owned by this instance, while the status service is the shared singleton.
        /// Subscribing here puts the load-finished handlers in place before any LoadProfile call
        /// can clear IsProfileLoading.
        /// </summary>
        private AppServices()
        {
            DeviceProxyService = new DeviceProxyService();
            ComputerStatusService = ComputerStatusService.Instance;
            DeviceProxyService.OnProfileLoaded += DeviceProxyService_OnProfileLoaded;
            DeviceProxyService.OnProfileLoadFailed += DeviceProxyService_OnProfileLoadFailed;
        }

        private void DeviceProxyService_OnProfileLoaded()
        {
            IsProfileLoading = false;
        }

        private void DeviceProxyService_OnProfileLoadFailed(string reason)
        {
            IsProfileLoading = false;
            Logger.Warn(reason);
        }

        /// <summary>
        /// Handlers are attached first because DeviceListener.Initial runs its first scan
        /// synchronously and raises Added for pads already present during that call. Those pads
        /// would be missed if subscription came later.
        /// </summary>
        public void Initialize()
        {
            DeviceListener.Instance.Added += Instance_Added;
            DeviceListener.Instance.Removed += Instance_Removed;
            DeviceListener.Instance.XInputDeviceAdded += Instance_XInputDeviceAdded;
            DeviceListener.Instance.XInputDeviceRemoved += Instance_XInputDeviceRemoved;
            ComputerStatusService.Initialize();

            DeviceListener.Instance.Initial();
        }


        private void Instance_XInputDeviceRemoved(string path)
        {
            IsXInputDetected = false;
        }

        private void Instance_XInputDeviceAdded(string path)
        {
            IsXInputDetected = true;
        }

        /// <summary>
        /// Removal of any device other than the bound one is ignored. removedDevice can be null
        /// when the listener's TryRemove found no entry.
        /// </summary>
        private void Instance_Removed(DeviceInfo removedDevice)
        {
            if (removedDevice == null || currentDevice == null)
            {
                return;
            }

            if (removedDevice.DeviceId != currentDevice.DeviceId)
            {
                return;
            }

            // The proxy state is marked Offline first; then the session is cleared, so IsConnected
            // turns false, and any queued commands for this DeviceId are dropped.
            if (DeviceProxyService?.DeviceState != null)
            {
                DeviceProxyService.DeviceState.GamepadMode = GamepadMode.Offline;
            }

            CurrentDevice = null;
            IsProfileLoading = false;
            CommandQueue.Instance?.RemoveDevice(removedDevice.DeviceId);
        }

        /// <summary>
        /// Only the first announced device is bound. A device ignored here stays in
        /// DeviceListener.Devices, which announces each path once, so it is not offered again until
        /// it is unplugged and replugged.
        /// </summary>
        private void Instance_Added(DeviceInfo device)
        {
            Logger.Info(device.DeviceId);
            if (IsConnected)
            {
                return;
            }

            // Binding happens before subscribing and listening so incoming data always finds the
            // proxy already attached to this device. A queue entry left at this path (a command sent
            // while the pad was out) still holds the old pad's stream, so it is dropped first.
            CurrentDevice = device;
            CommandQueue.Instance?.RemoveDevice(device.DeviceId);
            DeviceProxyService.BindDevice(device);
            device.DataReceived += Device_DataReceived;
            device.Listen();

            DeviceProxyService.ReadCurrentMode();

            if (AutoLoadProfile)
            {
                LoadProfile();
            }
        }

        /// <summary>
        /// Marks the profile as loading and starts loading it from the current device.
        /// </summary>
        public void LoadProfile()
        {
            Logger.Info();
            IsProfileLoading = true;
            DeviceProxyService.LoadProfile();
        }

        /// <summary>
        /// OnReceiveMessage subscribers get the raw bytes before DeviceProxyService.ReceiveData
        /// handles them.
        /// </summary>
        private void Device_DataReceived(DeviceInfo device, byte[] data)
        {
            OnReceiveMessage?.Invoke(device, data);
            DeviceProxyService.ReceiveData(data);
        }

        /// <summary>
        /// Both overloads address the queue by whatever CurrentDevice is at call time, which is
        /// null when no device is bound.
        /// </summary>
        public void Push(IEnumerable<byte[]> data)
        {
            CommandQueue.Instance.Push(CurrentDevice, data);
        }

        public void Push(params byte[] data)
        {
            CommandQueue.Instance.Push(CurrentDevice, data);
        }

        /// <summary>
        /// Only raises the event: the saving itself is done by OnRequestToSave subscribers, and
        /// with none attached nothing is saved.
        /// </summary>
        public void Save()
        {
            OnRequestToSave?.Invoke();
            Logger.Info("RequestToSave");
        }
        public delegate FirmwarePackageInfo GetUpdatePackageDelegate(string curVersion);
        /// <summary>
        /// A public delegate field rather than an event: one assigned function, given the current
        /// version string, returns the package to offer.
        /// </summary>
        public GetUpdatePackageDelegate GetUpdatePackageHandle;

        /// <summary>
        /// Writes IsProfileLoading status to registry for external listeners.
        /// Uses the 64-bit registry view when the key exists there, otherwise the 32-bit view.
        /// </summary>
        /// <param name="isLoading">True if loading, False if idle.</param>
        public void SetProfileLoadingRegistry(bool isLoading)
        {
            const string RegistryPath = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor";
            const string ValueName = "IsProfileLoading";

            // If the key is missing from both views, nothing is written and no error is raised.
            // Opening it for writing under HKEY_LOCAL_MACHINE needs write access; without it
            // OpenSubKey throws rather than returning null.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                        .OpenSubKey(RegistryPath, true))
            {
                if (key != null)
                {
                    if (isLoading)
                    {
                        key.SetValue(ValueName, 1, RegistryValueKind.String);
                    }
                    else
                    {
                        key.SetValue(ValueName, 0, RegistryValueKind.String);
                    }
                    return;
                }
            }

            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                        .OpenSubKey(RegistryPath, true))
            {
                if (key != null)
                {
                    if (isLoading)
                    {
                        key.SetValue(ValueName, 1, RegistryValueKind.DWord);
                    }
                    else
                    {
                        key.SetValue(ValueName, 0, RegistryValueKind.DWord);
                    }
                }
            }
        }
    }
}
