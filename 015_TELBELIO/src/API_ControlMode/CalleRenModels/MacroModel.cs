/*
 * Offers commands that clear the M1 or M2 macro in the current profile and save it through the
 * proxy. Profile is read from AppServices on each access.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Services;
using System.Windows.Input;

namespace API_ControlMode.CalleRenModels
{
    public class MacroModel : BaseModel
    {
        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public ProfileInfo Profile => AppServices.Instance.CurrentProfile!;

        public ICommand ClearM1MacroCommand { get; }

        public ICommand ClearM2MacroCommand { get; }


        public MacroModel()
        {
            this.ClearM1MacroCommand = new RelayCommand(ClearM1Macro);
            this.ClearM2MacroCommand = new RelayCommand(ClearM2Macro);
        }

        /// <summary>
        /// Saves the current profile through the proxy without changing it.
        /// </summary>
        public void Instance_OnRequestToSave() => Proxy.SaveProfile();

        public void Dispose()
        {
        }

        /// <summary>
        /// Clearing resets the basic key index to 1 and the active step count to 0, then saves the
        /// whole profile.
        /// </summary>
        private void ClearM1Macro()
        {
            Profile.M1.BasicKeyProfile.Index = 1;
            Profile.M1.MacroKeyProfile.ActiveStepCount = 0;
            Proxy.SaveProfile();
        }

        private void ClearM2Macro()
        {
            Profile.M2.BasicKeyProfile.Index = 1;
            Profile.M2.MacroKeyProfile.ActiveStepCount = 0;
            Proxy.SaveProfile();
        }

       
    }
}
