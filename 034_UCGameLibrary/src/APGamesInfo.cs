namespace UC_GameLibrary
{
    using System;

    /// <summary>
    /// Represents detailed information about installed games, including identification, launcher details, installation specifics, execution environment, and regional localization data.
    /// </summary>
    public class APGamesInfo
    {
        /// <summary>
        /// Gets or sets the unique identifier for the entity.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the launcher associated with this instance.
        /// </summary>
        public Guid? LauncherId { get; set; }

        /// <summary>
        /// Gets or sets the name associated with the current item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the directory path where the application or game is installed.
        /// </summary>
        public string InstallDir { get; set; }

        /// <summary>
        /// Gets or sets the path to the executable file that launches the game.
        /// </summary>
        public string Executable { get; set; }

        /// <summary>
        /// Gets or sets the file path or name of the executable icon associated with the current entity.
        /// </summary>
        public string ExecutableIcon { get; set; }

        /// <summary>
        /// Gets or sets the list of executable files associated with the process or application.
        /// </summary>
        public string Executables { get; set; }

        /// <summary>
        /// Gets or sets the file path or directory to be used as the working directory for the current operation.
        /// </summary>
        public string WorkingDir { get; set; }

        /// <summary>
        /// Gets or sets the command used to initiate the game.
        /// </summary>
        public string LaunchString { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the software was installed.
        /// </summary>
        public DateTime InstallDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the service or process is currently running.
        /// </summary>
        public bool? IsRunning { get; set; }

        /// <summary>
        /// Gets or sets the product code associated with the game.
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Gets or sets the spoken language of the item.
        /// </summary>
        public string SpeechLanguage { get; set; }

        /// <summary>
        /// Gets or sets the language used for displaying text.
        /// </summary>
        public string TextLanguage { get; set; }

        /// <summary>
        /// Gets or sets the playback region for the item.
        /// </summary>
        public string PlayRegion { get; set; }

        /// <summary>
        /// Gets or sets the version identifier of the associated resource or component.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the name of the platform or operating system on which the software is designed to run.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the total disk space required for the game installation.
        /// </summary>
        public string InstallSize { get; set; }

        /// <summary>
        /// Gets or sets the language code used for localization or internationalization purposes.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the language of the installer language.
        /// </summary>
        public string InstallerLanguage { get; set; }

        /// <summary>
        /// Gets or sets the language code associated with a service or game.
        /// </summary>
        public string LangCode { get; set; }
    }
}
