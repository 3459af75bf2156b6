using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NamedPipeClientLib;
using SharedData;

namespace UC_GameLibrary
{
    public partial class UserControl1
    {
        private void Btn_gp_steam_Click(object sender, RoutedEventArgs e)
        {
            LaunchGamePlatform(Steam_Exe, Steam_Url, btn_gp_steam);
        }

        private void Btn_gp_xbox_Click(object sender, RoutedEventArgs e)
        {
            LaunchGamePlatform(XBOX_Exe, XBOX_Url, btn_gp_xbox);
        }

        private void Btn_gp_epic_Click(object sender, RoutedEventArgs e)
        {
            LaunchGamePlatform(Epic_Exe, Epic_Url, btn_gp_epic);
        }

        private void Btn_gp_battlenet_Click(object sender, RoutedEventArgs e)
        {
            LaunchGamePlatform(BattleNet_Exe, BattleNet_Url, btn_gp_battlenet);
        }

        /// <summary>
        /// Starts a game platform the way Btn_gp_ubisoft_Click does: the installed client when its
        /// exe exists, otherwise its download page; the red frame then moves to the button.
        /// </summary>
        private void LaunchGamePlatform(string exePath, string url, Button button)
        {
            string url_or_path = File.Exists(exePath) ? exePath : url;
            try
            {
                var curValue = "";
                try
                {
                    curValue = API.GetRegValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center M\\OsdEditor", "DeviceStatusUserSet", "1").ToString();
                }
                catch (Exception ex)
                {
                    LoggerToFile.WriteAsync($"GetRegValue failed:{ex.Message}.");
                }

                API.SendDataToMainUI(Encoding.UTF8.GetBytes("PlayGame"));
                API.SendDataToMainUI(Encoding.UTF8.GetBytes("Minimize"));
                bool setGameLaunchRetFlag = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\GameLibrary", "GameLaunch", "1");
                LoggerToFile.WriteAsync($"Set GameLaunch result: {setGameLaunchRetFlag}.");
                LaunchGamePlatformWithBigPicture(curValue, false);
                System.Diagnostics.Process.Start(url_or_path);
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("Launh gaming platom failed: " + ex.Message);
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                StartAnimationAction(last_focusIndex, button.TabIndex);
                last_focusIndex = button.TabIndex;
            });
        }

        /// <summary>
        /// Starts a Store (UWP) game by the application user model ID kept in its FileExePath.
        /// </summary>
        private void LaunchUWPGameByPackageName(string packageName)
        {
            API.LaunchAUMID(packageName, null, 0, out uint processId);
            LoggerToFile.WriteAsync($"LaunchUWPGameByPackageName({packageName}): process {processId}.");
        }
    }
}
