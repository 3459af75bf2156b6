/*
 * View model for remapping one controller button to another in the current profile. The
 * constructor fills two fixed key lists for the pickers and subscribes to the device proxy's
 * profile-loaded event. When a profile loads, the selection resets to "Up" and SourceItemChanged
 * copies that key's map name, turbo flag, turbo speed and raw map values from the profile into the
 * bindable properties. Instance_OnRequestToSave writes the edited values back into the profile
 * entry for the selected source key and asks the proxy to save. MapTo turns the stored numeric map
 * values into a comma-separated name string, and Dispose removes the subscription made in the
 * constructor.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Profiles;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace API_ControlMode.CalleRenModels
{
    public class MappingsModel : BaseModel
    {
        #region Properties

        /// <summary>
        /// Raw numeric map values copied from the profile entry of the selected source key; MapTo
        /// converts each one with KeyMapDefine.GetKey.
        /// </summary>
        public int[] MapValue { get; set; }

        /// <summary>
        /// Keys that can be chosen as the source of a mapping; each KeyInfo pairs a key value with
        /// the name shown for it.
        /// </summary>
        public ObservableCollection<KeyInfo> SourceKeys { get; set; }

        /// <summary>
        /// Possible targets: all sixteen source keys plus the stick directions and "NC".
        /// </summary>
        public ObservableCollection<KeyInfo> TargetKeys { get; set; }

        private string selectedSource;

        /// <summary>
        /// Key value of the button being edited; it is the index into Profile both when loading and
        /// when saving.
        /// </summary>
        public string SelectedSource
        {
            get { return selectedSource; }
            set
            {
                this.SetProperty(ref selectedSource, value, nameof(SelectedSource));
            }
        }

        private string selectedTarget;

        /// <summary>
        /// Key value the source is mapped to; when it equals SelectedSource, saving clears the map
        /// flag.
        /// </summary>
        public string SelectedTarget
        {
            get { return selectedTarget; }
            set
            {
                this.SetProperty(ref selectedTarget, value, nameof(SelectedTarget));
            }
        }

        /// <summary>
        /// Bound command that loads the profile data for a newly selected source key;
        /// SourceItemChanged casts its parameter to a string key.
        /// </summary>
        public ICommand SourceItemChangedCommand;

        public string mapKeyName;

        /// <summary>
        /// Shown mapping text; set from the profile's map name when a key is selected, or built
        /// from MapValue by MapTo.
        /// </summary>
        public string MapKeyName
        {
            get { return mapKeyName; }
            set
            {
                this.SetProperty(ref mapKeyName, value, nameof(MapKeyName));
            }
        }

        private bool turboEn;

        public bool TurboEn
        {
            get { return turboEn; }
            set
            {
                this.SetProperty(ref turboEn, value, nameof(TurboEn));
            }
        }

        private int turboSpeed;

        public int TurboSpeed
        {
            get { return turboSpeed; }
            set
            {
                this.SetProperty(ref turboSpeed, value, nameof(TurboSpeed));
            }
        }

        /// <summary>
        /// Expression-bodied, so AppServices is asked for the proxy on every access.
        /// </summary>
        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        /// <summary>
        /// Read on every access, so loads and saves act on the profile current at that moment; the
        /// save path checks it for null.
        /// </summary>
        public TELBELIO.CalleRen.Core.Models.ProfileModels.ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        public ICommand MapToCommand { get; }

        #endregion

        #region Commands
        #endregion

        #region Constructors

        public MappingsModel()
        {
            SourceItemChangedCommand = new RelayCommand(SourceItemChanged);
            MapToCommand = new RelayCommand(MapTo);
            SourceKeys = new ObservableCollection<KeyInfo>()
            {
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
                new KeyInfo("M1","M1"),
                new KeyInfo("M2","M2"),
            };
            TargetKeys = new ObservableCollection<KeyInfo>()
            {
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
                new KeyInfo("M1","M1"),
                new KeyInfo("M2","M2"),
                new KeyInfo("LSDown","LSDown"),
                new KeyInfo("LSUp","LSUp"),
                new KeyInfo("LSLeft","LSLeft"),
                new KeyInfo("LSRight","LSRight"),
                new KeyInfo("RSDown","RSDown"),
                new KeyInfo("RSUp","RSUp"),
                new KeyInfo("RSLeft","RSLeft"),
                new KeyInfo("RSRight","RSRight"),
                new KeyInfo("NC","NC"),
            };
            // The handler stays attached until Dispose is called, and the proxy holds a reference
            // to this model while it is attached.
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;
        }

        /// <summary>
        /// Does nothing until a key has been loaded into MapValue. Example: MapValue {a, b} becomes
        /// "GetKey(a),GetKey(b)".
        /// </summary>
        private void MapTo()
        {
            if (this.MapValue == null) return;

            this.MapKeyName = string.Join(",", this.MapValue.Select(x => { return KeyMapDefine.GetKey(x); }));
        }

        /// <summary>
        /// Resets the editor to the "Up" key after each profile load and pulls that key's settings,
        /// so the shown values match the new profile.
        /// </summary>
        private void Proxy_OnProfileLoaded()
        {
            this.SelectedSource = "Up";
            SourceItemChanged(this.SelectedSource);
        }

        /// <summary>
        /// Skips when there is no profile or no selected source. A target equal to the source means
        /// no remap, so MapOrMacroEn is false; source "L1" with target "R1" gives true. Index is
        /// set to 1 on every save.
        /// </summary>
        public void Instance_OnRequestToSave()
        {
            if (this.Profile == null) return;
            if (this.SelectedSource == null) return;

            var mapEn = this.SelectedSource == this.SelectedTarget ? false : true;

            this.Profile[this.SelectedSource].Index = 1;
            this.Profile[this.SelectedSource].MapKeyName = this.SelectedTarget;
            this.Profile[this.SelectedSource].KeyBasicFlag.MapOrMacroEn = mapEn;
            this.Profile[this.SelectedSource].KeyBasicFlag.KeyTurboEn = this.TurboEn;
            this.Profile[this.SelectedSource].TurboSpeed = this.TurboSpeed;
            // Runs after all fields of the entry are set, so the saved profile holds the complete
            // edit.
            Proxy.SaveProfile();
        }

        /// <summary>
        /// A null selection is ignored. MapKeyName and SelectedTarget both start as the stored map
        /// name, so saving without edits writes the same target back.
        /// </summary>
        private void SourceItemChanged(object selectedValue)
        {
            if (selectedValue == null) return;

            var key = selectedValue as string;

            this.MapKeyName = this.Profile[key]?.MapKeyName;
            this.SelectedTarget = this.Profile[key]?.MapKeyName;

            this.TurboEn = this.Profile[key].KeyBasicFlag.KeyTurboEn;
            this.TurboSpeed = this.Profile[key].TurboSpeed;

            this.MapValue = this.Profile[key].MapValue; // Display purpose only
        }

        /// <summary>
        /// Undoes the constructor's subscription; after this, profile loads no longer reset this
        /// model.
        /// </summary>
        public void Dispose()
        {
            Proxy.OnProfileLoaded -= Proxy_OnProfileLoaded;
        }

        #endregion
    }

    /// <summary>
    /// Pairs a key value with the name shown for it, for example value "CRO" with name "A".
    /// </summary>
    public class KeyInfo
    {
        public KeyInfo(string keyValue, string keyName)
        {
            this.KeyValue = keyValue;
            this.KeyName = keyName;
        }

        public string KeyValue { get; set; }

        public string KeyName { get; set; }
    }

    /// <summary>
    /// Pairs a source key with the key it maps to; ToString gives "source=&gt;target".
    /// </summary>
    public class MappingInfo
    {
        public string OriginalKey { get; set; }

        public string VirtureKey { get; set; }

        public override string ToString()
        {
            return OriginalKey + "=>" + VirtureKey;
        }
    }
}
