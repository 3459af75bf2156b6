/*
 * Exposes connection state, gamepad mode, M-key function and a profile-loading flag from
 * AppServices and its DeviceProxyService to the entry view, and routes page navigation, save and
 * mode-switch commands. The constructor subscribes to AppServices.PropertyChanged and the proxy's
 * OnGamepadModeUpdated, then copies the current device state so the view has values before any
 * event arrives. Each later change from those sources is applied inside Executor.Invoke. There the
 * matching property is updated or re-raised, and dependent commands re-query whether they can run.
 */
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.ComponentModel;
using System.Windows.Input;
using static TELBELIO.CalleRen.Core.Services.AppServices;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Models.ProfileModels;

namespace TELBELIO.CalleRen.Demo.ViewModels
{
    public class EntryViewModel : BaseModel, IDisposable
    {
        private Uri frameSource;
        private GamepadMode currentMode;
        private MKeysFunction mKeysFunction;
        private bool isLoading;

        /// <summary>
        /// Resolved on every access rather than cached, so it always uses the DeviceProxyService
        /// that AppServices.Instance holds at that moment.
        /// </summary>
        private DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        /// <summary>
        /// Pass-through with no backing field; the view sees changes only because
        /// Instance_PropertyChanged re-raises this name.
        /// </summary>
        public bool IsConnected => AppServices.Instance.IsConnected;

        public bool IsXInputDetected => AppServices.Instance.IsXInputDetected;

        public bool IsLoading
        { 
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }

        public GamepadMode CurrentMode
        {
            get => currentMode;
            set => SetProperty(ref currentMode, value);
        }

        public MKeysFunction MKeysFunction
        {
            get => mKeysFunction;
            set => SetProperty(ref mKeysFunction, value);
        }

        public ICommand SaveCommand { get; }
        public ICommand NavigateCommand { get; }
        public ICommand GotoPS4ModeCommand { get; }
        public ICommand GoToXInputModeCommand { get; }

        public Uri FrameSource
        {
            get => frameSource;
            set { SetProperty(ref frameSource, value); }
        }


        public EntryViewModel()
        {
            AppServices.Instance.PropertyChanged += Instance_PropertyChanged;

            // Save is enabled only while connected; the IsConnected branch of
            // Instance_PropertyChanged calls NotifyCanExecuteChanged so bound buttons re-evaluate
            // this.
            SaveCommand = new RelayCommand(Save, () => IsConnected);
            GotoPS4ModeCommand = new RelayCommand(GotoPS4Mode, () => true);
            NavigateCommand = new RelayCommand(Navigate);
            GoToXInputModeCommand = new RelayCommand(GoToXInputMode);

            // The Mappings page is shown first; Navigate later replaces this relative URI.
            FrameSource = new Uri("Settings/Mappings.xaml", UriKind.Relative);

            Proxy.OnGamepadModeUpdated += DeviceProxyService_OnGamepadModeUpdated;

            // The snapshot is taken after subscribing, so an update raised from here on still
            // reaches the handler.
            CurrentMode = Proxy.DeviceState.GamepadMode;
            MKeysFunction = Proxy.DeviceState.MKeysFunction;
            IsLoading = AppServices.Instance.IsProfileLoading;
        }

        private void DeviceProxyService_OnGamepadModeUpdated(DeviceState DeviceState)
        {
            Executor.Invoke(() =>
            {
                CurrentMode = DeviceState.GamepadMode;
                MKeysFunction = DeviceState.MKeysFunction;
            });
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(AppServices.Instance.IsConnected):
                    Executor.Invoke(() =>
                    {
                        RaisePropertyChanged(nameof(IsConnected));
                        (SaveCommand as RelayCommand).NotifyCanExecuteChanged();

                        // On disconnect CurrentMode is overwritten with Offline; after a reconnect
                        // it stays Offline until the next OnGamepadModeUpdated arrives.
                        if (AppServices.Instance.IsConnected == false)
                        { 
                            CurrentMode = GamepadMode.Offline;
                        }
                    });
                    break;

                case nameof(AppServices.Instance.IsXInputDetected):
                    Executor.Invoke(() =>
                    {
                        RaisePropertyChanged(nameof(IsXInputDetected));
                        (GotoPS4ModeCommand as RelayCommand).NotifyCanExecuteChanged();
                    });
                    break;

                case nameof(AppServices.Instance.IsProfileLoading):
                    Executor.Invoke(() =>
                    {
                        IsLoading = AppServices.Instance.IsProfileLoading;
                    });
                    break;
            }
        }
    

        /// <summary>
        /// pageName becomes the XAML file name under Settings, e.g. "Lights" gives
        /// Settings/Lights.xaml; the request is dropped while DeviceUpdateService reports an update
        /// in progress.
        /// </summary>
        private void Navigate(object pageName)
        {
            if (DeviceUpdateService.Instance.IsDeviceUpdating)
            {
                return;
            }
            FrameSource = new Uri($"Settings/{pageName}.xaml", UriKind.Relative);
        }

        public void Save()
        {
            AppServices.Instance.Save();
        }

        public void GoToXInputMode()
        {
            Proxy.GoToXInputMode();
        }

        public void GotoPS4Mode()
        {
            Logger.Info();
        }

        public void Dispose()
        {
        }
    }
}
