using System;
using System.Collections.Generic;
using System.Management;

namespace ExtensionDriverReader
{
    /// <summary>One driver of Device Manager's Extensions class.</summary>
    public class ExtensionDriverInfo
    {
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public string Date { get; set; }
        /// <summary>Every field read for the driver, joined, for the report's FullString line.</summary>
        public string FullString { get; set; }
    }

    public static class DeviceHelper
    {
        /// <summary>
        /// The signed drivers whose device class is Extension (extension INFs), with the driver
        /// date as yyyy/MM/dd. A WMI failure is thrown to the caller.
        /// </summary>
        public static List<ExtensionDriverInfo> GetExtensionDriverVersions()
        {
            List<ExtensionDriverInfo> drivers = new List<ExtensionDriverInfo>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
                "SELECT DeviceName, DriverVersion, DriverDate, InfName, DeviceID FROM Win32_PnPSignedDriver WHERE DeviceClass = 'EXTENSION'"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    string date = Convert.ToString(mo["DriverDate"]);
                    if (date.Length >= 8)
                        date = date.Substring(0, 8).Insert(6, "/").Insert(4, "/");
                    ExtensionDriverInfo info = new ExtensionDriverInfo
                    {
                        DeviceName = Convert.ToString(mo["DeviceName"]),
                        Version = Convert.ToString(mo["DriverVersion"]),
                        Date = date,
                    };
                    info.FullString = info.DeviceName + ", " + info.Version + ", " + info.Date + ", " + Convert.ToString(mo["InfName"]) + ", " + Convert.ToString(mo["DeviceID"]);
                    drivers.Add(info);
                }
            }
            return drivers;
        }
    }
}
