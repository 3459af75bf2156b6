using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using UC_SystemInfo.Resources;

namespace UC_Dynamic
{
    /// <summary>
    /// The system facts the System Info screen shows and exports, read from WMI and the registry.
    /// A value that cannot be read is "" (an array keeps its length), never an exception.
    /// </summary>
    public static partial class SysInfo
    {
        const string OemInformationKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";
        const string DisplayClassKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000";
        static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        /// <summary>The first object's properties of a WMI query; "" for each one that is missing.</summary>
        static string[] QueryFirst(string query, params string[] properties)
        {
            string[] values = new string[properties.Length];
            for (int i = 0; i < values.Length; i++) values[i] = "";
            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject mo in mos.Get())
                    {
                        for (int i = 0; i < properties.Length; i++)
                            values[i] = mo[properties[i]]?.ToString() ?? "";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SysInfo: " + query + " failed. " + ex.Message);
            }
            return values;
        }

        /// <summary>The marketing name of Windows, e.g. "Microsoft Windows 11 Home".</summary>
        public static string GetOsInfo()
        {
            return QueryFirst("SELECT Caption FROM Win32_OperatingSystem", "Caption")[0];
        }

        /// <summary>The last five characters of the Windows product key.</summary>
        public static string GetPartialProductKey()
        {
            return QueryFirst("SELECT PartialProductKey FROM SoftwareLicensingProduct WHERE PartialProductKey <> null AND ApplicationID = '55c92734-d682-4d71-983e-d6ec3f16059f'", "PartialProductKey")[0];
        }

        /// <summary>[0] model name, [1] serial number.</summary>
        public static string[] GetProductInfo()
        {
            return QueryFirst("SELECT Name, IdentifyingNumber FROM Win32_ComputerSystemProduct", "Name", "IdentifyingNumber");
        }

        /// <summary>[0] BIOS version, [1] manufacturer, [2] release date (CIM datetime).</summary>
        public static string[] GetBiosInfo()
        {
            return QueryFirst("SELECT SMBIOSBIOSVersion, Manufacturer, ReleaseDate FROM Win32_BIOS", "SMBIOSBIOSVersion", "Manufacturer", "ReleaseDate");
        }

        /// <summary>The build of the factory image, as the OEM information records it.</summary>
        public static string GetHdiVersion()
        {
            try
            {
                return Registry.GetValue(OemInformationKey, "HDIVersion", "")?.ToString() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>The graphics adapter's BIOS string (a comma may follow the version).</summary>
        public static string GetVBiosVersion()
        {
            try
            {
                object value = Registry.GetValue(DisplayClassKey, "HardwareInformation.BiosString", "");
                if (value is byte[] bytes)
                    return System.Text.Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                if (value is string[] lines)
                    return string.Join(",", lines);
                return value?.ToString() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>"Programs and Features": every uninstall entry that has a display name, 64- and 32-bit.</summary>
        public static List<Driver> GetInstalledApplicationList()
        {
            List<Driver> list = new List<Driver>();
            foreach (string keyPath in UninstallKeys)
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                    {
                        if (key == null) continue;
                        foreach (string subName in key.GetSubKeyNames())
                        {
                            using (RegistryKey sub = key.OpenSubKey(subName))
                            {
                                string name = sub?.GetValue("DisplayName") as string;
                                if (string.IsNullOrEmpty(name)) continue;
                                list.Add(new Driver
                                {
                                    DisplayName = name,
                                    DisplayVersion = sub.GetValue("DisplayVersion", "").ToString(),
                                    InstallDate = sub.GetValue("InstallDate", "").ToString(),
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SysInfo: reading " + keyPath + " failed. " + ex.Message);
                }
            }
            return list;
        }

        /// <summary>The signed drivers of Device Manager; log writes each one to the console.</summary>
        public static List<PnPSignedDriver> GetPnPSignedDriverList(bool log)
        {
            List<PnPSignedDriver> list = new List<PnPSignedDriver>();
            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT DeviceClass, DriverVersion, FriendlyName, Description, InstallDate, DeviceID FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementBaseObject mo in mos.Get())
                    {
                        PnPSignedDriver d = new PnPSignedDriver
                        {
                            DeviceClass = mo["DeviceClass"]?.ToString() ?? "",
                            DriverVersion = mo["DriverVersion"]?.ToString() ?? "",
                            FriendlyName = mo["FriendlyName"]?.ToString() ?? "",
                            Description = mo["Description"]?.ToString() ?? "",
                            InstallDate = mo["InstallDate"]?.ToString() ?? "",
                            ExtendedConfigurationIds = GetExtendedConfigurationIds(mo["DeviceID"]?.ToString()),
                        };
                        if (log)
                            Console.WriteLine($"SysInfo: {d.DeviceClass} {d.Description} {d.DriverVersion}");
                        list.Add(d);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SysInfo: Win32_PnPSignedDriver failed. " + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// The extension INFs applied to a device: its driver's class key (named by the device's
        /// "Driver" value) lists them in "ExtendedConfigurationIds"; "" when there are none.
        /// </summary>
        static string GetExtendedConfigurationIds(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return "";
            try
            {
                string driverKey = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceId, "Driver", null) as string;
                if (string.IsNullOrEmpty(driverKey))
                    return "";
                object ids = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\" + driverKey, "ExtendedConfigurationIds", null);
                if (ids is string[] list)
                    return string.Join(",", list);
                return ids?.ToString() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>The devices that Device Manager flags with a problem code.</summary>
        public static List<PnPEntity> GetPnPEntity_ProblemList()
        {
            List<PnPEntity> list = new List<PnPEntity>();
            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption, DeviceID, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0"))
                {
                    foreach (ManagementBaseObject mo in mos.Get())
                    {
                        list.Add(new PnPEntity
                        {
                            Caption = mo["Caption"]?.ToString() ?? "",
                            DeviceID = mo["DeviceID"]?.ToString() ?? "",
                            ConfigManagerErrorCode = Convert.ToUInt32(mo["ConfigManagerErrorCode"] ?? 0u),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SysInfo: Win32_PnPEntity failed. " + ex.Message);
            }
            return list;
        }
    }

    /// <summary>One row of Win32_PnPSignedDriver.</summary>
    public partial class PnPSignedDriver
    {
        public string DeviceClass { get; set; }
        public string DriverVersion { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public string InstallDate { get; set; }
        public string ExtendedConfigurationIds { get; set; } = "";
    }

    /// <summary>One row of Win32_PnPEntity.</summary>
    public partial class PnPEntity
    {
        public string Caption { get; set; }
        public string DeviceID { get; set; }
        public uint ConfigManagerErrorCode { get; set; }
    }

    /// <summary>The primary screen's desktop resolution in physical pixels (not DPI-scaled).</summary>
    public static partial class PrimaryScreen
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);
        const int DESKTOPVERTRES = 117;
        const int DESKTOPHORZRES = 118;

        public static System.Drawing.Size DESKTOP
        {
            get
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                try
                {
                    return new System.Drawing.Size(GetDeviceCaps(hdc, DESKTOPHORZRES), GetDeviceCaps(hdc, DESKTOPVERTRES));
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, hdc);
                }
            }
        }
    }
}

namespace UC_SystemInfo.Resources
{
    /// <summary>An installed program or driver as the System Info report lists it.</summary>
    public partial class Driver
    {
        public string DisplayName { get; set; }
        public string DisplayVersion { get; set; }
        public string InstallDate { get; set; }
    }
}

namespace UC_Interface
{
    // The namespace the System Info screen imports; the interface it named is SharedData.IComponentLoader.
    internal static class NamespaceMarker { }
}
