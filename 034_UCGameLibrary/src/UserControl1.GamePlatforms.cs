using System.Windows;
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
        /// Starts a Store (UWP) game by the application user model ID kept in its FileExePath.
        /// </summary>
        private void LaunchUWPGameByPackageName(string packageName)
        {
            API.LaunchAUMID(packageName, null, 0, out uint processId);
            LoggerToFile.WriteAsync($"LaunchUWPGameByPackageName({packageName}): process {processId}.");
        }
    }
}
