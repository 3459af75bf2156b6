/*
 * View model for the left and right trigger deadzones, read from and written to the basic key
 * profiles of the profile's L2 and R2 entries. Each profile load rebuilds the two TriggerModel
 * objects from DeadRange and EdgeDeadRange. Instance_OnRequestToSave copies the edited values
 * back, sets the dead range flag and saves through the proxy. Dispose removes the load handler
 * added in the constructor.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using System;

namespace API_ControlMode.CalleRenModels
{
    public class TriggersModel : BaseModel
    {
        #region Properties

        private TriggerModel lT;

        /// <summary>
        /// Replaced by a new object on each profile load.
        /// </summary>
        public TriggerModel LT
        {
            get { return lT; }
            set
            {
                this.SetProperty(ref lT, value, nameof(LT));
            }
        }

        private TriggerModel rT;

        public TriggerModel RT
        {
            get { return rT; }
            set
            {
                this.SetProperty(ref rT, value, nameof(RT));
            }
        }

        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public TELBELIO.CalleRen.Core.Models.ProfileModels.ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        #endregion


        #region Constructors

        public TriggersModel()
        {
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;
        }


        /// <summary>
        /// The profile's DeadRange and EdgeDeadRange become Deadzone and EdgeDeadzone here, and the
        /// save path maps them back.
        /// </summary>
        private void SyncModel()
        {
            var lt = Profile.L2.BasicKeyProfile;
            var rt = Profile.R2.BasicKeyProfile;

            this.LT = new TriggerModel
            {
                Deadzone = lt.DeadRange,
                EdgeDeadzone = lt.EdgeDeadRange,
            };

            this.RT = new TriggerModel
            {
                Deadzone = rt.DeadRange,
                EdgeDeadzone = rt.EdgeDeadRange,
            };
        }

        private void Proxy_OnProfileLoaded()
        {
            SyncModel();
        }


        /// <summary>
        /// LT and RT are null until the first profile load, so a save needs a prior SyncModel.
        /// </summary>
        public void Instance_OnRequestToSave()
        {
            if (this.Profile == null) return;

            var lt = Profile.L2.BasicKeyProfile;
            var rt = Profile.R2.BasicKeyProfile;

            // Index is set to 1 and KeyDeadEn to true on each save, so the dead ranges are marked
            // enabled after every save.
            lt.Index = 1;
            lt.KeyBasicFlag.KeyDeadEn = true;
            lt.DeadRange = this.LT.Deadzone;
            lt.EdgeDeadRange = this.LT.EdgeDeadzone;

            rt.Index = 1;
            rt.KeyBasicFlag.KeyDeadEn = true;
            rt.DeadRange = this.RT.Deadzone;
            rt.EdgeDeadRange = this.RT.EdgeDeadzone;

            Proxy.SaveProfile();
        }


        /// <summary>
        /// Undoes the constructor's subscription so later loads no longer rebuild LT and RT.
        /// </summary>
        public void Dispose()
        {
            Proxy.OnProfileLoaded -= Proxy_OnProfileLoaded;
        }

        #endregion
    }

    /// <summary>
    /// Bindable deadzone pair for one trigger.
    /// </summary>
    public class TriggerModel : BaseModel
    {
        #region Properties

        private int deadzone;

        public int Deadzone
        {
            get { return deadzone; }
            set
            {
                this.SetProperty(ref deadzone, value, nameof(Deadzone));
            }
        }

        private int edgeDeadzone;

        public int EdgeDeadzone
        {
            get { return edgeDeadzone; }
            set
            {
                this.SetProperty(ref edgeDeadzone, value, nameof(EdgeDeadzone));
            }
        }
        #endregion
    }
}
