using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.IO;
using System.Management;
using System.Text;
using System.Threading.Tasks;

namespace NormeLor
{
    // What the main window sends to its components besides navigation: the lighting lock
    // handshake, the theme, and the state it reads for the header and the menu.
    public partial class MainWindow
    {
        // The lighting screen answers the lock commands of DataCenter (LockUI_ML, UnLockUI_ML, UnLockUI).
        private byte[] SendDataToMysticLight(byte[] command)
        {
            try
            {
                return mCmptLoaderPair["MysticLight"].DataReceived(command);
            }
            catch (Exception ex)
            {
                Log("Exception on sending data to MysticLight. " + ex.Message, false);
                return new byte[1];
            }
        }

        private void TransferChangeThemeCommandToComponent(string theme)
        {
            if (mCmptLoaderPair == null)
            {
                return;
            }

            // One failing component does not keep the others on the old theme.
            foreach (var item in mCmptLoaderPair)
            {
                try
                {
                    item.Value.DataReceived(Encoding.UTF8.GetBytes("ChangeThemeTo;" + theme));
                }
                catch (Exception ex)
                {
                    Log("Exception on sending ChangeThemeTo to component '" + item.Key + "' : " + ex.Message, false);
                }
            }
        }

        // Follows the system's light/dark setting: the window, the game library and every
        // component switch skin when the shared theme changed.
        private void UpdateThemeAndBroadcastToComponent()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(UpdateThemeAndBroadcastToComponent), System.Windows.Threading.DispatcherPriority.Input);
                return;
            }

            if (SharedData.API.UpdateThemeAccordingToSystem())
            {
                string skinName = SharedData.API.GetTheme().ToString();
                SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + skinName, this);
                ChangeHeaderBarToDarkThemeInLightThemeSetting();
                if (uc_gameLib != null)
                {
                    SharedData.Localization.ChangeToSelectedLayout("Resx_Skin_Dark", "Resx_Skin_" + skinName, uc_gameLib);
                }
                TransferChangeThemeCommandToComponent(skinName);
                Log("Change current theme to " + skinName + " according to the system setting.", false);
            }
        }

        // The News & Update button gets its red dot while Live Update has stored updates to install.
        private async void CheckIfUpdateExistAsync()
        {
            int count = await Task.Run(() =>
            {
                try
                {
                    string path = Path.Combine(__FOLDER_PATH_TO_APPLICATION_SETTINGS__, __FN_DAT_STORED_UPDATE_LIST__);
                    if (File.Exists(path))
                    {
                        return JArray.Parse(File.ReadAllText(path)).Count;
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception on reading the stored update list. " + ex.Message, false);
                }
                return 0;
            });

            Log(string.Format("Stored updates : {0}", count), false);
            if (count > 0)
            {
                btn_NewsAndUpdate.ShowRedDot = true;
            }
        }

        // Logs the graphics adapters, as the model lines of the log's header.
        private void InitGpuModel()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, DriverVersion FROM Win32_VideoController"))
                {
                    foreach (ManagementBaseObject gpu in searcher.Get())
                    {
                        Log(string.Format("GPU : {0} ; DriverVersion={1}", gpu["Name"], gpu["DriverVersion"]), false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Exception on getting the GPU model. " + ex.Message, false);
            }
        }
    }
}
