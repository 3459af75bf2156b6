namespace UC_GameLibrary
{
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Represents dynamic background information.
    /// </summary>
    public class DynamicBackgroundInfo
    {
        /// <summary>
        /// The LinearGradientBrush for the dynamic background.
        /// </summary>
        public LinearGradientBrush DynamicBgLGBrush { get; set; }

        /// <summary>
        /// The DynamicBgImageSource for the dynamic background.
        /// </summary>
        public BitmapImage DynamicBgImageSource { get; set; }

        /// <summary>
        /// Indicates if the value is an icon.
        /// </summary>
        public bool IsIcon { get; set; }

        /// <summary>
        /// Indicates if the value is default.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
