namespace UC_GameLibrary
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a custom background item that contains information about an image source for the custom background.
    /// </summary>
    public class CustomBGItem
    {   
        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string CustomBGAutoPlayImageSource { get; set; } = string.Empty;

        /// <summary>
        /// Function for getting data
        /// </summary>
        public static ObservableCollection<CustomBGItem> GetItems()
        {
            ObservableCollection<CustomBGItem> items = new ObservableCollection<CustomBGItem>();

            // Always returns a single entry with an empty image source, so a bound list always has
            // one row.
            CustomBGItem item = new CustomBGItem
            {
                CustomBGAutoPlayImageSource = string.Empty,
            };

            items.Add(item);

            return items;
        }
    }
}
