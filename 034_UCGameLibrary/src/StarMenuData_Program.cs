namespace UC_GameLibrary
{
    /// <summary>
    /// Represents a start menu program entry.
    /// </summary>
    public class StarMenuData_Program
    {
        /// <summary>
        /// The application's name.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// The name of the application with extension.
        /// </summary>
        public string NameWithExtension { get; set; }

        /// <summary>
        /// The work path for the game.
        /// </summary>
        public string WorkPath { get; set; }

        /// <summary>
        /// The icon location for the game.
        /// </summary>
        public string IconLocation { get; set; }

        /// <summary>
        /// The game execution path.
        /// </summary>
        public string ExecuteFile { get; set; }

        /// <summary>
        /// The image type.
        /// </summary>
        public string ImageType { get; set; }
    }
}
