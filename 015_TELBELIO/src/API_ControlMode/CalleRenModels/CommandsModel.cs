/*
 * Exposes four device commands that call DeviceProxyService to switch the feature state or the
 * device state, each enabled only while AppServices reports a connection. Proxy and IsConnected
 * are read from the AppServices singleton on every access. The model re-raises that singleton's
 * IsConnected change under its own name so bindings refresh.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using System.ComponentModel;

namespace API_ControlMode.CalleRenModels
{
    public class CommandsModel : BaseModel
    {
        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;
        public bool IsConnected => AppServices.Instance.IsConnected;
        public System.Windows.Input.ICommand DisableFeatureCommand { get; }
        public System.Windows.Input.ICommand EnableFeatureCommand { get; }
        public System.Windows.Input.ICommand DisableDeviceCommand { get; }
        public System.Windows.Input.ICommand SwitchToDesktopModeCommand { get; }

        public CommandsModel()
        {
            // Subscribing to the long-lived singleton keeps this instance reachable until Dispose
            // removes the handler; EntryModel calls Dispose when the gamepad disconnects.
            AppServices.Instance.PropertyChanged += Instance_PropertyChanged;

            this.DisableFeatureCommand = new RelayCommand(() => Proxy.SetFeatureState(false), () => IsConnected);
            this.EnableFeatureCommand = new RelayCommand(() => Proxy.SetFeatureState(true), () => IsConnected);
            this.DisableDeviceCommand = new RelayCommand(() => Proxy.SetDeviceState(true), () => IsConnected);
            this.SwitchToDesktopModeCommand = new RelayCommand(() => Proxy.SetDeviceState(false), () => IsConnected);
        }

        public void Dispose()
        {
            AppServices.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(AppServices.IsConnected): RaisePropertyChanged(nameof(IsConnected)); break;
            }
        }
    }
}
