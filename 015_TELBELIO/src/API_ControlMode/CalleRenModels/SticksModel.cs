/*
 * View model for the left and right analog stick settings of the current profile. On every profile
 * load it builds new StickModel objects from the profile's stick entries. Instance_OnRequestToSave
 * copies their deadzone, edge deadzone and swap choice back and asks the proxy to save. The swap
 * is stored as a map flag plus a map value, 2 for the left stick and 1 for the right, and the load
 * and save paths use the same numbers. Dispose detaches the load handler.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;

namespace API_ControlMode.CalleRenModels
{
    public class SticksModel : BaseModel
    {
        #region Properties

        private StickModel lS;

        /// <summary>
        /// Replaced by a new object on each load, so bindings must follow this property rather than
        /// keep the old instance.
        /// </summary>
        public StickModel LS
        {
            get { return lS; }
            set
            {
                this.SetProperty(ref lS, value, nameof(LS));
            }
        }

        private StickModel rS;

        public StickModel RS
        {
            get { return rS; }
            set
            {
                this.SetProperty(ref rS, value, nameof(RS));
            }
        }

        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public TELBELIO.CalleRen.Core.Models.ProfileModels.ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        #endregion


        #region Constructors

        public SticksModel()
        {
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;
        }

        /// <summary>
        /// StickSwap is true only when the map flag is on and the map value matches that stick's
        /// number; for example, a left stick with MapEn true and MapValue 1 reads as false.
        /// </summary>
        private void SyncModel()
        {
            var ls = Profile.LeftStick;
            var rs = Profile.RightStick;

            this.LS = new StickModel
            {
                Deadzone = ls.Deadzone,
                EdgeDeadzone = ls.EdgeDeadzone,
                StickSwap = ls.MapEn && ls.MapValue == 2
            };

            this.RS = new StickModel
            {
                Deadzone = rs.Deadzone,
                EdgeDeadzone = rs.EdgeDeadzone,
                StickSwap = rs.MapEn && rs.MapValue == 1
            };
        }

        private void Proxy_OnProfileLoaded()
        {
            SyncModel();
        }


        /// <summary>
        /// LS and RS stay null until SyncModel has run, so a save needs a prior profile load.
        /// </summary>
        public void Instance_OnRequestToSave()
        {
            if (this.Profile == null) return;

            var ls = Profile.LeftStick;
            var rs = Profile.RightStick;

            // These enable flags are set to true on every save, whatever the profile held before.
            ls.StickEn = true;
            ls.DeadzoneEn = true;
            ls.EdgeDeadzoneEn = true;
            ls.Deadzone = this.LS.Deadzone;
            ls.EdgeDeadzone = this.LS.EdgeDeadzone;
            ls.MapEn = this.LS.StickSwap;
            // Turning the swap off writes MapValue 0 along with a cleared MapEn, which SyncModel
            // reads back as no swap.
            ls.MapValue = this.LS.StickSwap ? 2 : 0;

            rs.StickEn = true;
            rs.DeadzoneEn = true;
            rs.EdgeDeadzoneEn = true;
            rs.Deadzone = this.RS.Deadzone;
            rs.EdgeDeadzone = this.RS.EdgeDeadzone;
            rs.MapEn = this.RS.StickSwap;
            // The right stick uses map value 1 where the left uses 2.
            rs.MapValue = this.RS.StickSwap ? 1 : 0;

            Proxy.SaveProfile();
        }


        /// <summary>
        /// Undoes the constructor's subscription so profile loads stop rebuilding LS and RS.
        /// </summary>
        public void Dispose()
        {
            Proxy.OnProfileLoaded -= Proxy_OnProfileLoaded;
        }

        #endregion
    }

    /// <summary>
    /// Bindable settings for one stick; SyncModel fills it and Instance_OnRequestToSave reads it
    /// back.
    /// </summary>
    public class StickModel : BaseModel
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

        private bool flipX;

        public bool FlipX
        {
            get { return flipX; }
            set
            {
                this.SetProperty(ref flipX, value, nameof(FlipX));
            }
        }

        private bool flipY;

        public bool FlipY
        {
            get { return flipY; }
            set
            {
                this.SetProperty(ref flipY, value, nameof(FlipY));
            }
        }

        private bool stickSwap;

        public bool StickSwap
        {
            get { return stickSwap; }
            set
            {
                this.SetProperty(ref stickSwap, value, nameof(StickSwap));
            }
        }
        #endregion
    }
}
