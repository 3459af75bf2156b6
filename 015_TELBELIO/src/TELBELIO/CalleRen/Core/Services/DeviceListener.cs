/*
 * Keeps a live view of the attached HID devices whose vendor and product IDs appear in
 * IncludeVidPid. One scan runs at start and again on every change of HidSharp's local device list.
 * Each scan sorts matches into XInput paths or devices with a vendor-specific output report,
 * records newcomers keyed by DevicePath and raises an added event for them. It then raises a
 * removed event for each stored path the scan no longer found. Nothing is announced twice for a
 * path while it stays present.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using HidSharp;
using HidSharp.Reports;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceListener
    {
        private const short VendorSpecificOutputReportId = 0x0F;
        private const short GamepadOutputReportId = 0x05;

        public ConcurrentDictionary<string, DeviceInfo> Devices { get; private set; } = new ConcurrentDictionary<string, DeviceInfo>();
        public List<string> XInputPaths { get; private set; } = new List<string>();

        public delegate void AddedEventHandler(DeviceInfo addedDevice);
        public event AddedEventHandler Added;

        public delegate void RemovedEventHandler(DeviceInfo removedDevice);
        public event RemovedEventHandler Removed;

        public delegate void XInputDeviceAddedEventHandler(string path);
        public event XInputDeviceAddedEventHandler XInputDeviceAdded;

        public delegate void XInputDeviceRemovedEventHandler(string path);
        public event XInputDeviceRemovedEventHandler XInputDeviceRemoved;

        /// <summary>
        /// A device is considered only if both IDs match an entry here, and the first matching
        /// entry decides how it is handled.
        /// </summary>
        private readonly IEnumerable<DeviceConfig> IncludeVidPid = new List<DeviceConfig>
        {
            new DeviceConfig(0x0DB0, 0x1902, DeviceType.PS4),
            new DeviceConfig(0x0DB0, 0x1901, DeviceType.PS4)
        };
        /// <summary>
        /// Optional filter set by Initial; when null, every vendor-specific device is accepted.
        /// </summary>
        private Func<DeviceInfo, bool> DeviceCondition;
        public static DeviceListener Instance = new DeviceListener();
        private DeviceListener()
        {
            
        }
        /// <summary>
        /// Runs the first scan before returning, so handlers must be attached before this call to
        /// see devices already plugged in.
        /// </summary>
        public void Initial(Func<DeviceInfo, bool> deviceCondition = null)
        {
            DeviceCondition = deviceCondition;
            DeviceList.Local.Changed += Local_Changed;
            FindDevices();
        }
        private void Local_Changed(object sender, DeviceListChangedEventArgs e)
        {
            FindDevices();
        }

        private void FindDevices()
        {
            // Materialized once because both removal passes below use this array as the set of
            // paths present now.
            var devices = DeviceList.Local.GetHidDevices().Where(x => IncludeVidPid.Any(y => y.Vid == x.VendorID && y.Pid == x.ProductID)).ToArray();
            foreach(var device in devices)
            {
                var config = IncludeVidPid.First(x => x.Vid == device.VendorID && x.Pid == device.ProductID);
                // XInput entries are tracked by path only, and no report descriptor is read for
                // them.
                if (config.Mode == DeviceMode.XInput)
                {
                    if (!XInputPaths.Contains(device.DevicePath))
                    {
                        XInputPaths.Add(device.DevicePath);
                        XInputDeviceAdded?.Invoke(device.DevicePath);
                    }
                }
                else
                {
                    ReportDescriptor descriptor;
                    try
                    {
                        // A failure skips this device for this scan only. It stays in the devices
                        // array, so an earlier entry for its path is not removed.
                        descriptor = device.GetReportDescriptor();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"GetReportDescriptor Error, Device: {device}, {ex}");
                        continue;
                    }
                    if (descriptor != null)
                    {
                        if (IsVendorSpecificDescriptor(descriptor))
                        {
                            var info = new DeviceInfo(device, descriptor);
                            // Comparing with false lets a null filter through:
                            // DeviceCondition?.Invoke yields null, and null == false is false.
                            if (DeviceCondition?.Invoke(info) == false)
                            {
                                continue;
                            }
                            // Presence is checked and stored by DevicePath, and
                            // removal below compares paths.
                            if (!Devices.ContainsKey(device.DevicePath))
                            {
                                // The key was just found absent, so this acts as an add, and Added
                                // fires only on a path's first appearance.
                                Devices.AddOrUpdate(device.DevicePath, info, (path, oldDeviceInfo) => info);
                                Added?.Invoke(info);
                            }
                        }
                        else if (IsGamepadDescriptor(descriptor))
                        {
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            // ConcurrentDictionary's enumerator allows removal during the loop, so no copy is
            // taken here. XInputPaths below is copied with ToList because removing from a List
            // while enumerating it throws.
            foreach(var device in Devices.Where(x => !devices.Any(y => y.DevicePath == x.Key)))
            {
                // deviceInfo is null if the entry was already gone, and Removed is still raised
                // with it; AppServices ignores a null device.
                Devices.TryRemove(device.Key, out var deviceInfo);
                this.Removed?.Invoke(deviceInfo);
            }

            foreach (var path in XInputPaths.Where(x => !devices.Any(y => y.DevicePath == x)).ToList())
            {
                XInputPaths.Remove(path);
                XInputDeviceRemoved?.Invoke(path);
            }
        }

        private bool IsGamepadDescriptor(ReportDescriptor descriptor)
        {
            return descriptor.OutputReports.Any(x => x.ReportID == GamepadOutputReportId);
        }

        /// <summary>
        /// A device qualifies when its descriptor declares any output report with ID 0x0F, whatever
        /// its other reports are.
        /// </summary>
        private bool IsVendorSpecificDescriptor(ReportDescriptor descriptor)
        {
            return descriptor.OutputReports.Any(x => x.ReportID == VendorSpecificOutputReportId);
        }
    }
}
