using System.Collections.ObjectModel;

namespace UC_Battery
{
    /// <summary>
    /// One entry of the charging-limit list. The list order is the mode code that SetBatteryMode
    /// sends and the registry's BatteryLevel stores: 0 = "100%", 1 = "80%", 2 = "60%".
    /// </summary>
    public class BatteryLevelItem
    {
        public string BatteryLevel { get; set; }

        static readonly string[] Levels = { "100%", "80%", "60%" };

        /// <summary>The charging-limit items, in mode-code order. Every model has the same three, so the argument is not read.</summary>
        public static ObservableCollection<BatteryLevelItem> GetBatteryItems(string model)
        {
            ObservableCollection<BatteryLevelItem> items = new ObservableCollection<BatteryLevelItem>();
            foreach (string level in Levels)
                items.Add(new BatteryLevelItem { BatteryLevel = level });
            return items;
        }
    }
}
