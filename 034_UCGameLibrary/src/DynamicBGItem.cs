namespace UC_GameLibrary
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Represents a dynamic background item.
    /// </summary>
    public class DynamicBGItem
    {
        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public BitmapImage DynamicBgImageSource { get; set; } = new BitmapImage();

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public System.Windows.Media.LinearGradientBrush DynamicBgLGBrush { get; set; }

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public bool DynamicBackgroundSetting { get; set; }

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string DynamicBgImageType { get; set; } = "0";

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string DynamicBgIdentificationCode { get; set; } = string.Empty;

        /// <summary>
        /// Function for getting data
        /// </summary>
        public static ObservableCollection<DynamicBGItem> GetItems()
        {
            ObservableCollection<DynamicBGItem> items = new ObservableCollection<DynamicBGItem>();

            // Always returns exactly one entry: the packaged default background with no brush and
            // the dynamic setting off.
            DynamicBGItem item = new DynamicBGItem
            {
                DynamicBgImageSource = new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")),
                DynamicBgLGBrush = null,
                DynamicBackgroundSetting =false,
                DynamicBgImageType = "0",
            };

            items.Add(item);

            return items;
        }
    }
}
