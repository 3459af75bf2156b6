/*
 * View model for the motion sensor settings of the current profile. On each profile load reported
 * by the device proxy, SyncModel reads the profile's sensor module and reduces its flags to one
 * output type, one activation button and one button action. When the module's Sensitivity field
 * equals 4 it also converts two raw values into deadzone and sensitivity percentages. The two
 * enums after the class give the choices that OutputType and ButtonAction take.
 */
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.Collections.ObjectModel;

namespace API_ControlMode.CalleRenModels
{
    public class MotionModel : BaseModel
    {
        #region Properties

        /// <summary>
        /// Choices for the activation button; "Always" comes first and is the value SyncModel sets
        /// when the sensor switch flag is on.
        /// </summary>
        public ObservableCollection<KeyInfo> SourceKeys { get; set; }

        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        public ButtonAction buttonAction;

        /// <summary>
        /// Set from the first true flag among PressToEnable, PressToToggle and PressToDisable; if
        /// none is true it keeps its previous value.
        /// </summary>
        public ButtonAction ButtonAction
        {
            get { return buttonAction; }
            set
            {
                this.SetProperty(ref buttonAction, value, nameof(ButtonAction));
            }
        }

        public int deadzone;

        /// <summary>
        /// Percentage computed from the sensor's OriginalData1 as a share of 254, rounded to a
        /// whole number.
        /// </summary>
        public int Deadzone
        {
            get { return deadzone; }
            set
            {
                this.SetProperty(ref deadzone, value, nameof(Deadzone));
            }
        }

        public int sensitivity;

        /// <summary>
        /// Percentage computed from the sensor's TargetData1 as a share of 254, rounded to a whole
        /// number.
        /// </summary>
        public int Sensitivity
        {
            get { return sensitivity; }
            set
            {
                this.SetProperty(ref sensitivity, value, nameof(Sensitivity));
            }
        }

        public string activeButton;

        /// <summary>
        /// Either "Always" or the profile's QuickKeyName.
        /// </summary>
        public string ActiveButton
        {
            get { return activeButton; }
            set
            {
                this.SetProperty(ref activeButton, value, nameof(ActiveButton));
            }
        }

        public OutputType outputType;

        public OutputType OutputType
        {
            get { return outputType; }
            set
            {
                this.SetProperty(ref outputType, value, nameof(OutputType));
            }
        }
        #endregion

        #region Commands


        /// <summary>
        /// Created in the constructor around SourceItemChanged.
        /// </summary>
        public System.Windows.Input.ICommand SourceItemChangedCommand;

        #endregion

        #region Constructors

        public MotionModel()
        {
            SourceItemChangedCommand = new RelayCommand(SourceItemChanged);
            SourceKeys = new ObservableCollection<KeyInfo>()
            {
                new KeyInfo("Always","Always"),
                new KeyInfo("Up","Up"),
                new KeyInfo("Down","Down"),
                new KeyInfo("Left","Left"),
                new KeyInfo("Right","Right"),
                new KeyInfo("L1","LB"),
                new KeyInfo("R1","RB"),
                new KeyInfo("L2","LT"),
                new KeyInfo("R2","RT"),
                new KeyInfo("L3","LSB"),
                new KeyInfo("R3","RSB"),
                new KeyInfo("CRO","A"),
                new KeyInfo("CIR","B"),
                new KeyInfo("SQU","X"),
                new KeyInfo("TRI","Y"),
                new KeyInfo("FL1","M1"),
                new KeyInfo("FR1","M2"),
            };
            // Each later profile load re-runs SyncModel through this handler.
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;
        }

        /// <summary>
        /// Logs a warning and leaves every property unchanged when no profile is loaded.
        /// </summary>
        private void SyncModel()
        {
            if (this.Profile == null)
            {
                Logger.Warn($"Profile is null, skip");
                return;
            }

            var profile = Profile.SensorModule;

            // Checked in order: a disabled sensor wins, then mouse output, then MapSelection 0 or
            // 1; any other MapSelection leaves OutputType as it was.
            if (profile.MotionEnable == false)
                this.OutputType = OutputType.None;

            else if (profile.IsOutputAsMouse)
                this.OutputType = OutputType.Mouse;

            else if (profile.MapSelection == 0)
                this.OutputType = OutputType.LeftStick;

            else if (profile.MapSelection == 1)
                this.OutputType = OutputType.RightStick;


            // The sensor switch flag takes precedence over the quick key name.
            if (profile.SensorSwitch)
                this.ActiveButton = "Always";

            else this.ActiveButton = profile.QuickKeyName;


            if (profile.PressToEnable)
                this.ButtonAction = ButtonAction.PressToEnable;

            else if (profile.PressToToggle)
                this.ButtonAction = ButtonAction.PressToToggle;

            else if (profile.PressToDisable)
                this.ButtonAction = ButtonAction.PressToDisable;


            // Both values are scaled from a divisor of 254 to percent; with any other Sensitivity
            // value they keep their previous values. Example: OriginalData1 = 127 gives 127 / 254
            // × 100 = 50.
            if (profile.Sensitivity == 4)
            {
                this.Deadzone = (int)Math.Round((profile.OriginalData1 / 254d) * 100d);
                this.Sensitivity = (int)Math.Round((profile.TargetData1 / 254d) * 100d);
            }
        }

        private void Proxy_OnProfileLoaded()
        {
            SyncModel();
        }

        private void SourceItemChanged(object selectedValue)
        {

        }

        #endregion
    }

    /// <summary>
    /// How the activation button controls the sensor, numbered 0 to 2 in the order SyncModel checks
    /// the profile flags.
    /// </summary>
    public enum ButtonAction
    {
        PressToEnable = 0,
        PressToToggle = 1,
        PressToDisable = 2
    }

    /// <summary>
    /// Destination of motion output; SyncModel picks None whenever motion is disabled in the
    /// profile.
    /// </summary>
    public enum OutputType
    {
        None = 0,
        LeftStick = 1,
        RightStick = 2,
        Mouse = 3,
    }
}
