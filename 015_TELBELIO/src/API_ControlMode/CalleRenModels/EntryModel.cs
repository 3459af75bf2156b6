/*
 * Tracks the gamepad's connection, mode and M-key function for the entry screen. On connect it
 * fills the shared DataCenter.gamepad with one model per feature, and it clears them again on
 * disconnect. The constructor initializes AppServices, subscribes to its property changes and to
 * the proxy's mode updates, and seeds CurrentMode, MKeysFunction and IsLoading from the current
 * state. Device mode updates come in through DeviceProxyService_OnGamepadModeUpdated, while
 * ChangeMode sends the values held in CurrentMode and MKeysFunction back to the device. Both mode
 * paths log to DataCenter.Log and catch their exceptions instead of throwing.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Services;
using TELBELIO.CalleRen.Core.Services.Configs;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace API_ControlMode.CalleRenModels
{
    public class EntryModel : BaseModel
    {
        /// <summary>
        /// Proxy, IsConnected and IsXInputDetected are looked up on the AppServices singleton on
        /// every read, so they report its current values; only their change notifications depend on
        /// the handler below.
        /// </summary>
        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;
        public bool IsConnected => AppServices.Instance.IsConnected;
        public bool IsXInputDetected => AppServices.Instance.IsXInputDetected;

        /// <summary>
        /// Mirrors AppServices.IsProfileLoading: it is copied at construction and refreshed
        /// whenever that property changes.
        /// </summary>
        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        private GamepadMode currentMode;
        public GamepadMode CurrentMode
        {
            get { return currentMode; }
            set { SetProperty(ref currentMode, value); }
        }

        private MKeysFunction mKeysFunction;
        public MKeysFunction MKeysFunction
        {
            get { return mKeysFunction; }
            set { SetProperty(ref mKeysFunction, value); }
        }

        public ICommand SaveCommand { get; }
        public ICommand GotoPS4ModeCommand { get; }
        public ICommand GoToXInputModeCommand { get; }

        public EntryModel()
        {
            // Initialize runs before anything below reads Proxy or the device state, so the
            // seeding reads the services after they are initialized.
            AppServices.Instance.Initialize();
            AppServices.Instance.PropertyChanged += Instance_PropertyChanged;

            // Save is enabled only while connected and is re-queried on each IsConnected change;
            // the PS4 command's condition always returns true, and the XInput command is given no
            // condition.
            SaveCommand = new RelayCommand(Save, () => IsConnected);
            GotoPS4ModeCommand = new RelayCommand(GotoPS4Mode, () => true);
            GoToXInputModeCommand = new RelayCommand(GoToXInputMode);

            Proxy.OnGamepadModeUpdated += DeviceProxyService_OnGamepadModeUpdated;
            // Seeds the mode from the proxy's current DeviceState; later changes arrive through
            // the handler attached just above.
            CurrentMode = Proxy.DeviceState.GamepadMode;
            MKeysFunction = Proxy.DeviceState.MKeysFunction;

            IsLoading = AppServices.Instance.IsProfileLoading;
        }

        /// <summary>
        /// Copies the reported mode into the bound properties, lets the gamepad switch its
        /// info-mode lights where needed, and logs both values by name. For example, XInput with
        /// Macro logs "Gamepad Mode Updated (XInput, Macro)", and a value outside the listed cases
        /// logs "null" for its part. Any exception, including one from SwitchInfoModeLights, is
        /// logged here and not passed back to the proxy's event.
        /// </summary>
        private void DeviceProxyService_OnGamepadModeUpdated(DeviceState DeviceState)
        {
            try
            {
                CurrentMode = DeviceState.GamepadMode;
                MKeysFunction = DeviceState.MKeysFunction;

                string GamepadModestr = "";
                string MkeyModestr = "";

                // Info-mode lights are switched only for XInput, PELRAVEL and Desktop; other modes
                // just log.
                switch (CurrentMode)
                {
                    case GamepadMode.Offline:
                        GamepadModestr = "Offline";
                        break;
                    case GamepadMode.XInput:
                        {
                            // The null-conditional call skips the lights when no gamepad object
                            // exists, while the mode and the log still update.
                            DataCenter.gamepad?.SwitchInfoModeLights();
                            GamepadModestr = "XInput";
                            break;
                        }
                    case GamepadMode.DInput:
                        GamepadModestr = "DInput";
                        break;
                    case GamepadMode.PELRAVEL:
                        DataCenter.gamepad?.SwitchInfoModeLights();
                        GamepadModestr = "PELRAVEL";
                        break;
                    case GamepadMode.Desktop:
                        DataCenter.gamepad?.SwitchInfoModeLights();
                        GamepadModestr = "Desktop";
                        break;
                    case GamepadMode.BIOS:
                        GamepadModestr = "BIOS";
                        break;
                    case GamepadMode.TESTING:
                        GamepadModestr = "TESTING";
                        break;
                    default:
                        GamepadModestr = "null";
                        break;
                }

                switch (MKeysFunction)
                {
                    case MKeysFunction.Macro:
                        MkeyModestr = "Macro";
                        break;
                    case MKeysFunction.Combination:
                        MkeyModestr = "Combination";
                        break;
                    case MKeysFunction.Disabled:
                        MkeyModestr = "Disabled";
                        break;
                    default:
                        MkeyModestr = "null";
                        break;
                }

                string dataInfo = "Gamepad Mode Updated (" + GamepadModestr + ", " + MkeyModestr + ")";
                DataCenter.Log(dataInfo);
            }
            catch (Exception ex)
            {
                string errorInfo = "An error occurred during the gamepad mode update event: " + ex.ToString();
                DataCenter.Log(errorInfo);
            }
        }

        /// <summary>
        /// Sends whatever CurrentMode and MKeysFunction hold at call time, so callers set those
        /// first. Values outside the listed cases leave their name empty: XInput with Disabled logs
        /// "Switch Gamepad Mode (XInput, )". The line goes to both DataCenter.Log and Logger before
        /// the switch request, and a throwing request is caught and logged.
        /// </summary>
        public void ChangeMode()
        {
            try
            {
                string GamepadModestr = "";
                string MkeyModestr = "";

                GamepadMode modeToBeChanged = CurrentMode;

                switch (modeToBeChanged)
                {
                    case GamepadMode.Offline:
                        GamepadModestr = "Offline";
                        break;
                    case GamepadMode.XInput:
                        GamepadModestr = "XInput";
                        break;
                    case GamepadMode.DInput:
                        GamepadModestr = "DInput";
                        break;
                    case GamepadMode.PELRAVEL:
                        GamepadModestr = "PELRAVEL";
                        break;
                    case GamepadMode.Desktop:
                        GamepadModestr = "Desktop";
                        break;
                    case GamepadMode.BIOS:
                        GamepadModestr = "BIOS";
                        break;
                    case GamepadMode.TESTING:
                        GamepadModestr = "TESTING";
                        break;
                }

                switch (MKeysFunction)
                {
                    case MKeysFunction.Macro:
                        MkeyModestr = "Macro";
                        break;
                    case MKeysFunction.Combination:
                        MkeyModestr = "Combination";
                        break;
                }

                string dataInfo = "Switch Gamepad Mode (" + GamepadModestr + ", " + MkeyModestr + ")";
                DataCenter.Log(dataInfo);

                Logger.Info("[PELRAVEL Center M] Switch Gamepad Mode (" + GamepadModestr + ", " + MkeyModestr + ")");
                // Reads the backing field, which holds the same value as CurrentMode.
                Proxy.SwitchGamepadMode(currentMode, MKeysFunction);
            }
            catch (Exception ex)
            {
                string errorInfo = "An error occurred during the gamepad mode change event: " + ex.ToString();
                DataCenter.Log(errorInfo);
            }
        }

        /// <summary>
        /// Reacts to three AppServices properties: connection, XInput detection and profile
        /// loading. Other names are ignored.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(AppServices.IsConnected):
                    {
                        // Re-raises the change under this model's name and has the Save command
                        // re-evaluate its IsConnected condition.
                        RaisePropertyChanged(nameof(IsConnected));
                        ((SaveCommand as RelayCommand)!).NotifyCanExecuteChanged();

                        // DataCenter.gamepad is expected to exist here. The null-forgiving
                        // operator only silences warnings, so a null would throw
                        // NullReferenceException out of this handler.
                        if (AppServices.Instance.IsConnected)
                        {
                            DataCenter.Log("Gamepad has been connected");
                            // Null checks keep existing models, so repeated connect notifications
                            // do not create duplicates.
                            // This model stays subscribed while disconnected, so it becomes the
                            // entry again; a new one would initialize the services once more.
                            if (DataCenter.gamepad!.entry == null)
                                DataCenter.gamepad!.entry = this;

                            // Each feature model is created only when missing. Its constructor may
                            // subscribe to the proxy or to AppServices, as LightsModel and
                            // CommandsModel do.
                            if (DataCenter.gamepad!.mappings == null)
                                DataCenter.gamepad!.mappings = new MappingsModel();

                            if (DataCenter.gamepad!.sticks == null)
                                DataCenter.gamepad!.sticks = new SticksModel();

                            if (DataCenter.gamepad!.triggers == null)
                                DataCenter.gamepad!.triggers = new TriggersModel();

                            if (DataCenter.gamepad!.motors == null)
                                DataCenter.gamepad!.motors = new MotorsModel();

                            if (DataCenter.gamepad!.macros == null)
                                DataCenter.gamepad!.macros = new MacroModel();

                            if (DataCenter.gamepad!.calibration == null)
                                DataCenter.gamepad!.calibration = new CalibrationModel();                          

                            if (DataCenter.gamepad!.commands == null)
                                DataCenter.gamepad!.commands = new CommandsModel();

                            if (DataCenter.gamepad!.motion == null)
                                DataCenter.gamepad!.motion = new MotionModel();

                            if (DataCenter.gamepad!.lights == null)
                                DataCenter.gamepad!.lights = new LightsModel();

                        }
                        else // if disconnected 
                        {
                            // Sets CurrentMode to Offline so it no longer reports the last device
                            // mode, then drops every feature model.
                            CurrentMode = GamepadMode.Offline;
                            DataCenter.Log("Gamepad has been disconnected");

                            if (DataCenter.gamepad!.entry != null)
                                DataCenter.gamepad.entry = null;

                            if (DataCenter.gamepad!.mappings != null)
                                DataCenter.gamepad.mappings = null;

                            if (DataCenter.gamepad!.sticks != null)
                                DataCenter.gamepad!.sticks = null;

                            if (DataCenter.gamepad!.triggers != null)
                                DataCenter.gamepad!.triggers = null;

                            if (DataCenter.gamepad!.motors != null)
                                DataCenter.gamepad!.motors = null;

                            if (DataCenter.gamepad!.macros != null)
                                DataCenter.gamepad!.macros = null;

                            if (DataCenter.gamepad!.calibration != null)
                            {
                                // A calibration still running is cancelled before its model is
                                // dropped; the null-conditional and ?? false treat a missing
                                // gamepad or calibration as not calibrating.
                                if (DataCenter.gamepad?.calibration.IsCalibrating ?? false)
                                    DataCenter.gamepad?.calibration.CancelCalibrate();

                                DataCenter.gamepad!.calibration = null;
                            }
                            if (DataCenter.gamepad!.commands != null)
                            {
                                // CommandsModel is disposed so its handler is removed from the
                                // AppServices singleton before the reference is cleared.
                                DataCenter.gamepad!.commands.Dispose();
                                DataCenter.gamepad!.commands = null;
                            }

                            if (DataCenter.gamepad!.motion != null)
                                DataCenter.gamepad!.motion = null;

                            if (DataCenter.gamepad!.lights != null)
                                DataCenter.gamepad!.lights = null;

                        }
                        break;
                    }
                case nameof(AppServices.IsXInputDetected):
                    {
                        RaisePropertyChanged(nameof(IsXInputDetected));
                        ((GotoPS4ModeCommand as RelayCommand)!).NotifyCanExecuteChanged();
                        break;
                    }
                case nameof(AppServices.IsProfileLoading):
                    {
                        // The mode and M-key function are re-read from DeviceState, so they follow
                        // the device after each change in loading state.
                        IsLoading = AppServices.Instance.IsProfileLoading;
                        CurrentMode = Proxy.DeviceState.GamepadMode;
                        MKeysFunction = Proxy.DeviceState.MKeysFunction;

                        break;
                    }
            }
        }

        public void Save()
        {
            // Delegates to AppServices.Save; the Save command only calls it while connected.
            AppServices.Instance.Save();
        }

        public void GoToXInputMode()
        {
            Proxy.GoToXInputMode();
        }

        public void GotoPS4Mode()
        {
            // Only asks XInputListener to try setting vibration; no mode request goes to the proxy
            // from here.
            XInputListener.Instance.TryToSetVibration();
        }
    }
}
