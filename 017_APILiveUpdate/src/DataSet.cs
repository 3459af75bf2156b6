using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;

namespace API_LiveUpdate
{
    /// <summary>
    /// What Live Update knows: this machine's installed applications, device drivers and BIOS, the
    /// update server's items matched against them (DrvLst_NeedToBeUpdated), and the lists it keeps
    /// in files for the screen (stored updates, install progress, history).
    /// </summary>
    public class DataSet
    {
        // One installed application (an Uninstall key of the registry).
        public class InstalledApplication
        {
            public string KeyName;
            public string DisplayName;
            public string DisplayVersion;
        }

        public List<Driver> DrvLst_NeedToBeUpdated = new List<Driver>();
        public List<Driver> DrvLst_InHistory;
        public List<PnPSignedDriver> DrvLst_InPnPSignedDriver = new List<PnPSignedDriver>();
        public List<InstalledApplication> InstalledApplications = new List<InstalledApplication>();
        public string BiosVersion = "";

        public string MarketingName;
        // The language the server's texts come in: a country code, "tw"/"cn" for Chinese, or "global".
        public string UiLanguage;
        public bool IsDebugging;

        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        public DataSet()
        {
            try
            {
                MarketingName = API.GetMarketingName();
            }
            catch (Exception e)
            {
                // WMI is missing (Mono has none).
                Helpers.Log("Failed to read the marketing name. " + e.Message);
                MarketingName = "";
            }
            string[] names = CultureInfo.CurrentUICulture.Name.Split('-');
            UiLanguage = names.Length > 1 ? (names[0] == "zh" ? (names[1] == "TW" || names[1] == "HK" || names[1] == "Hant" ? "tw" : "cn") : names[1].ToLower())
                       : (names[0].Length > 0 ? names[0].ToLower() : "global");
            DrvLst_InHistory = LoadListFromFile(Constants.__FN_DAT_UPDATE_HISTORY_LIST__);
        }

        #region This machine

        // Reads again what is installed: applications, signed device drivers and the BIOS version.
        public void RefreshApAndDrvList(string caller)
        {
            Helpers.Log("Refresh installed applications and drivers (" + caller + ")");
            var apps = new List<InstalledApplication>();
            foreach (string uninstallKey in UninstallKeys)
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallKey))
                    {
                        if (key == null)
                            continue;
                        foreach (string sub in key.GetSubKeyNames())
                        {
                            using (RegistryKey app = key.OpenSubKey(sub))
                            {
                                string name = app?.GetValue("DisplayName") as string;
                                if (!String.IsNullOrEmpty(name))
                                    apps.Add(new InstalledApplication { KeyName = sub, DisplayName = name, DisplayVersion = app.GetValue("DisplayVersion") as string ?? "" });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Helpers.Log("Failed to read installed applications. " + e.Message);
                }
            }
            InstalledApplications = apps;

            var drivers = new List<PnPSignedDriver>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT DeviceName, DeviceClass, DriverVersion, HardWareID, InfName FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        drivers.Add(new PnPSignedDriver
                        {
                            DeviceName = mo["DeviceName"]?.ToString() ?? "",
                            DeviceClass = mo["DeviceClass"]?.ToString() ?? "",
                            DriverVersion = mo["DriverVersion"]?.ToString() ?? "",
                            HardWareID = mo["HardWareID"]?.ToString() ?? "",
                            InfName = mo["InfName"]?.ToString() ?? "",
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to read signed drivers. " + e.Message);
            }
            DrvLst_InPnPSignedDriver = drivers;

            BiosVersion = API.GetRegValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion", "") as string ?? "";
        }

        // Finds the item's installed version: the BIOS for BIOS items, the device's driver by its
        // hardware ID, the application by its uninstall key (Guid or Upgrade_Guid), else by name.
        private void FindInstalled(Driver drv)
        {
            drv.InstalledVersion = Driver.NotInstalled;
            drv.FoundIn = Driver.FoundInLocalBy.NULL;
            drv.ExistsInLocalMachine = false;

            if (isMatched(drv, Driver.DriverCategory.BIOS))
            {
                if (!String.IsNullOrEmpty(BiosVersion))
                    SetInstalled(drv, BiosVersion, Driver.FoundInLocalBy.BIOS);
                return;
            }
            if (!String.IsNullOrEmpty(drv.DeviceID))
            {
                PnPSignedDriver device = DrvLst_InPnPSignedDriver.FirstOrDefault(d => drv.DeviceID.SplitRemoveEmptyEntries(';', ',').Any(id => d.HardWareID.IgnoreCaseContains(id)));
                if (device != null)
                {
                    SetInstalled(drv, device.DriverVersion, Driver.FoundInLocalBy.HardWareID);
                    drv.hardwareIdInLocal = device.HardWareID;
                    drv.InstalledInfName = device.InfName;
                    return;
                }
            }
            InstalledApplication app = InstalledApplications.FirstOrDefault(a => !String.IsNullOrEmpty(drv.Guid) && a.KeyName.IgnoreCaseEquals(drv.Guid))
                                    ?? InstalledApplications.FirstOrDefault(a => !String.IsNullOrEmpty(drv.Upgrade_Guid) && a.KeyName.IgnoreCaseEquals(drv.Upgrade_Guid));
            if (app != null)
            {
                SetInstalled(drv, app.DisplayVersion, Driver.FoundInLocalBy.Registry);
                return;
            }
            app = InstalledApplications.FirstOrDefault(a => !String.IsNullOrEmpty(drv.Name) && a.DisplayName.IgnoreCaseEquals(drv.Name));
            if (app != null)
                SetInstalled(drv, app.DisplayVersion, Driver.FoundInLocalBy.Name);
        }

        private static void SetInstalled(Driver drv, string version, Driver.FoundInLocalBy foundIn)
        {
            drv.InstalledVersion = version;
            drv.FoundIn = foundIn;
            drv.ExistsInLocalMachine = true;
        }

        #endregion

        #region The server's items

        /// <summary>
        /// Takes the server's reply for one category: every item in it (a JSON object with a Name,
        /// at any depth) replaces the earlier items of that category and OS. Each is matched
        /// against this machine; the server has a newer version when the item is not installed
        /// or its version is higher than the installed one.
        /// </summary>
        public void CheckForDriverAndAppUpdates(string json, Driver.DriverCategory category, string os)
        {
            var items = new List<Driver>();
            try
            {
                var root = JToken.Parse(json) as JContainer;
                foreach (JObject obj in root?.DescendantsAndSelf().OfType<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    if (obj["Name"]?.Type != JTokenType.String)
                        continue;
                    Driver drv = obj.ToObject<Driver>();
                    drv.Category = category.ToString();
                    drv.OS = os;
                    drv.DisplayVersion = drv.Version;
                    FindInstalled(drv);
                    drv.ServerHasNewerVersion = !drv.ExistsInLocalMachine
                        || CompareVersion(drv.InstalledVersion.SplitRemoveEmptyEntries('.'), (drv.DisplayVersion ?? "").SplitRemoveEmptyEntries('.')) == true;
                    drv.IsShowingDownloadButton = drv.ServerHasNewerVersion;
                    items.Add(drv);
                }
            }
            catch (JsonException e)
            {
                Helpers.Log("The server's " + category + " list is not JSON. " + e.Message);
                return;
            }

            DrvLst_NeedToBeUpdated.RemoveAll(d => d.Category.IgnoreCaseEquals(category.ToString()) && d.OS.IgnoreCaseEquals(os));
            DrvLst_NeedToBeUpdated.AddRange(items);
            Helpers.Log($"{items.Count} {category} item(s) from the server, {items.Count(d => d.ServerHasNewerVersion)} newer than installed.");
        }

        // Updates of gear devices (peripherals) come from the devices' own tools; none reports here.
        public List<Driver> CheckGearDeviceUpdate(string os)
        {
            return new List<Driver>();
        }

        // true: the second version is newer; false: older, or not comparable; null: the same.
        public bool? CompareVersion(string[] version, string[] laterVersion)
        {
            return API.CompareVersion(version, laterVersion);
        }

        public bool isMatched(Driver drv, Driver.DriverCategory category)
        {
            return drv.Category.IgnoreCaseEquals(category.ToString());
        }

        // After an install: the machine now reports the item's version (or a newer one).
        public bool IsSuccessfullyInstalled(Driver drv)
        {
            var check = JObject.FromObject(drv).ToObject<Driver>();
            RefreshApAndDrvList("IsSuccessfullyInstalled");
            FindInstalled(check);
            if (!check.ExistsInLocalMachine)
                return false;
            drv.FoundIn = check.FoundIn;
            return check.InstalledVersion == drv.DisplayVersion
                || CompareVersion(drv.DisplayVersion.SplitRemoveEmptyEntries('.'), check.InstalledVersion.SplitRemoveEmptyEntries('.')) == true;
        }

        #endregion

        #region Files shared with the screen

        public List<Driver> LoadStoredUpdatesFromFile() { return LoadListFromFile(Constants.__FN_DAT_STORED_UPDATE_LIST__); }
        public void SaveStoredUpdatesToFile(List<Driver> list) { SaveListToFile(list, Constants.__FN_DAT_STORED_UPDATE_LIST__); }
        public List<Driver> LoadUpdateProgressFromFile() { return LoadListFromFile(Constants.__FN_DAT_UPDATE_PROGRESS__); }
        public void SaveUpdateProgressToFile(List<Driver> list) { SaveListToFile(list, Constants.__FN_DAT_UPDATE_PROGRESS__); }
        public void SaveUpdateHistoryToFile(List<Driver> list) { SaveListToFile(list, Constants.__FN_DAT_UPDATE_HISTORY_LIST__); }

        // A missing or unreadable file gives an empty list.
        private static List<Driver> LoadListFromFile(string filename)
        {
            try
            {
                string path = Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, filename);
                if (File.Exists(path))
                    return JsonConvert.DeserializeObject<List<Driver>>(File.ReadAllText(path)) ?? new List<Driver>();
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to read " + filename + ". " + e.Message);
            }
            return new List<Driver>();
        }

        private static void SaveListToFile(List<Driver> list, string filename)
        {
            try
            {
                Directory.CreateDirectory(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
                File.WriteAllText(Path.Combine(Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__, filename), JsonConvert.SerializeObject(list));
            }
            catch (Exception e)
            {
                Helpers.Log("Failed to write " + filename + ". " + e.Message);
            }
        }

        #endregion
    }

    // One row of WMI's Win32_PnPSignedDriver.
    public class PnPSignedDriver
    {
        public string DeviceName;
        public string DeviceClass;
        public string DriverVersion;
        public string HardWareID;
        public string InfName;
    }
}
