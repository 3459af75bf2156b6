/*
 * Mirrors the left and right motor values of the current profile's motor module into two bindable
 * properties, refreshing them each time the device proxy reports a loaded profile.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Profiles;
using TELBELIO.CalleRen.Core.Services;

namespace API_ControlMode.CalleRenModels
{
    public class MotorsModel : BaseModel
    {
        #region Properties

        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public TELBELIO.CalleRen.Core.Models.ProfileModels.ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        private int leftMotorValue;

        public int LeftMotorValue
        {
            get { return leftMotorValue; }
            set
            {
                this.SetProperty(ref leftMotorValue, value, nameof(LeftMotorValue));
            }
        }

        private int rightMotorValue;

        public int RightMotorValue
        {
            get { return rightMotorValue; }
            set
            {
                this.SetProperty(ref rightMotorValue, value, nameof(RightMotorValue));
            }
        }

        #endregion


        #region Constructors

        public MotorsModel()
        {
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;
        }

        /// <summary>
        /// Reads Profile.MotorModule without a null check, so a profile must be present when the
        /// load event fires.
        /// </summary>
        private void SyncModel()
        {
            var profile = Profile.MotorModule;

            this.LeftMotorValue = profile.LeftMotorValue;

            this.RightMotorValue = profile.RightMotorValue;

        }

        private void Proxy_OnProfileLoaded()
        {
            SyncModel();
        }

        #endregion
    }

    /// <summary>
    /// Default is zero, so an unset field of this type reads as Default.
    /// </summary>
    public enum Stick
    {
        Default = 0,
        Left = 1,
        Right = 2
    }
}
