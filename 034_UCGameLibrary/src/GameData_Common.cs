namespace UC_GameLibrary
{
    /// <summary>
    /// The class for common game data.
    /// </summary>
    public class GameData_Common
    {
        /// <summary>
        /// The "Bit" for the game.
        /// </summary>
        public int Bit;

        /// <summary>
        /// The "KeyPath" for the game.
        /// </summary>
        public string KeyPath;

        /// <summary>
        /// The "DisplayIcon" for the game.
        /// </summary>
        public string DisplayIcon;

        /// <summary>
        /// The "DisplayName" for the game.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The "InstallLocation" for the game.
        /// </summary>
        public string InstallLocation;

        /// <summary>
        /// The "Publisher" for the game.
        /// </summary>
        public string Publisher;

        /// <summary>
        /// The "CompareData" for the game.
        /// </summary>
        public string CompareData;

        /// <summary>
        /// The "GameID" for the game.
        /// </summary>
        public string GameID;

        /// <summary>
        /// The "LaunchUri" for the game.
        /// </summary>
        public string LaunchUri;

        /// <summary>
        /// The "IconLocation" for the game.
        /// </summary>
        public string IconLocation;

        /// <summary>
        /// The "BgLocation" for the game.
        /// </summary>
        public string BgLocation;

        /// <summary>
        /// The "BigLVLocation" for the game.
        /// </summary>
        public string BigLVLocation;
    }
}
