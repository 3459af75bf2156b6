// Stands for the Windows Runtime's Windows.Devices.Power.Battery: the aggregate battery's status is read from Linux's /sys/class/power_supply.
using System.IO;
using Windows.System.Power;

namespace Windows.Devices.Power
{
    public sealed partial class Battery
    {
        private const string PowerSupplyRoot = "/sys/class/power_supply";

        public static Battery AggregateBattery { get; } = new Battery();

        /// <summary>
        /// Charging if any battery charges, else Discharging if any discharges, else Idle;
        /// NotPresent when there is no battery.
        /// </summary>
        public BatteryReport GetReport()
        {
            var report = new BatteryReport { Status = BatteryStatus.NotPresent };
            try
            {
                if (!Directory.Exists(PowerSupplyRoot))
                    return report;
                foreach (string dir in Directory.GetDirectories(PowerSupplyRoot))
                {
                    string typeFile = Path.Combine(dir, "type");
                    string statusFile = Path.Combine(dir, "status");
                    if (!File.Exists(typeFile) || File.ReadAllText(typeFile).Trim() != "Battery" || !File.Exists(statusFile))
                        continue;
                    string status = File.ReadAllText(statusFile).Trim();
                    BatteryStatus one = status == "Charging" ? BatteryStatus.Charging
                        : status == "Discharging" ? BatteryStatus.Discharging
                        : BatteryStatus.Idle;
                    if (Rank(one) > Rank(report.Status))
                        report.Status = one;
                }
            }
            catch (IOException)
            {
            }
            return report;
        }

        private static int Rank(BatteryStatus status)
        {
            return status == BatteryStatus.Charging ? 3 : status == BatteryStatus.Discharging ? 2 : status == BatteryStatus.Idle ? 1 : 0;
        }
    }
}
