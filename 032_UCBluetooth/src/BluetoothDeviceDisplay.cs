using System.ComponentModel;
using Windows.Devices.Enumeration;

namespace UC_Bluetooth
{
    /// <summary>
    /// One row of the device list: a device the watcher reported, with its pairing and connection
    /// state. Update takes a watcher update and tells the list which values changed.
    /// </summary>
    public partial class BluetoothDeviceDisplay : INotifyPropertyChanged
    {
        public BluetoothDeviceDisplay(DeviceInformation deviceInfoIn)
        {
            DeviceInformation = deviceInfoIn;
        }

        public DeviceInformation DeviceInformation { get; private set; }

        public string Id => DeviceInformation.Id;
        public string Name => DeviceInformation.Name;
        public bool IsPaired => DeviceInformation.Pairing.IsPaired;

        /// <summary>The "System.Devices.Aep.IsConnected" property the watcher was asked for.</summary>
        public bool IsConnected
        {
            get
            {
                object value;
                return DeviceInformation.Properties.TryGetValue("System.Devices.Aep.IsConnected", out value) && value is bool connected && connected;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation.Update(deviceInfoUpdate);
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsPaired));
            OnPropertyChanged(nameof(IsConnected));
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
