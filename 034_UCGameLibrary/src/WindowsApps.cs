namespace UC_GameLibrary
{
    using System;
    using System.Management;

    /// <summary>
    /// Provides information about installed Windows applications, including application name, version, installation date, publisher, icon, and install location.
    /// </summary>
    public class WindowsApps
    {
        /// <summary>
        /// Gets or sets the display name of the game.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the display version ofthe game.
        /// </summary>
        public string DisplayVersion { get; set; }

        /// <summary>
        /// Gets or sets the install date of the game.
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        /// Gets or sets the game publisher information.
        /// </summary>
        public string Publisher { get; set; }

        /// <summary>
        /// Gets or sets the game logo picture.
        /// </summary>
        public Uri Logo { get; set; }

        /// <summary>
        /// Gets or sets the game install location.
        /// </summary>
        public string InstallLocation { get; set; }
    }
}
