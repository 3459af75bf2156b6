/*
 * Watches the local HID device list for gamepads whose vendor and product IDs appear in
 * IncludeVidPid and turns changes into events. Each change triggers a full rescan. XInput-mode
 * matches are tracked by path in XInputPaths; other matches are classified by their report
 * descriptor, and those with the vendor-specific output report become DeviceInfo entries in
 * Devices and raise Added. After each scan, entries whose path is no longer present are removed
 * and raise Removed or XInputDeviceRemoved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using TELBELIO.CalleRen.Core.Models;
using HidSharp;
using HidSharp.Reports;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceListener
    {
        const short VendorSpecificOutputReportId = 15;
        const short GamepadOutputReportId = 5;
        public static DeviceListener Instance = new DeviceListener();
        public ConcurrentDictionary<string, DeviceInfo> Devices { get; private set; } = new ConcurrentDictionary<string, DeviceInfo>();
        public List<string> XInputPaths { get; private set; } = new List<string>();
        /// <summary>
        /// Optional filter set by Initial; when it is null, every vendor-specific device is
        /// accepted.
        /// </summary>
        private Func<DeviceInfo, bool> DeviceCondition;

        /// <summary>
        /// Two accepted vendor/product pairs; a HID device matching neither is ignored by
        /// FindDevices.
        /// </summary>
        readonly IEnumerable<DeviceConfig> IncludeVidPid = new List<DeviceConfig>
        {
             new DeviceConfig(0x0DB0,0x1902, DeviceType.PS4),
             new DeviceConfig(0x0DB0,0x1901, DeviceType.PS4),
        };

        private DeviceListener()
        {
        }

        public void Initial(Func<DeviceInfo, bool> deviceCondition = null)
        {
            DeviceCondition = deviceCondition;
            // Subscribing before the first scan means later plug and unplug events also rescan,
            // while the initial FindDevices reports devices already present.
            DeviceList.Local.Changed += Local_Changed;
            FindDevices();
        }

        #region event

        public delegate void AddedEventHandler(DeviceInfo addedDevice);
        public event AddedEventHandler Added;

        public delegate void RemovedEventHandler(DeviceInfo removedDevice);
        public event RemovedEventHandler Removed;

        public delegate void XInputDeviceAddedEventHandler(string path);
        public event XInputDeviceAddedEventHandler XInputDeviceAdded;

        public delegate void XInputDeviceRemovedEventHandler(string path);
        public event XInputDeviceRemovedEventHandler XInputDeviceRemoved;

        #endregion

        private void Local_Changed(object sender, DeviceListChangedEventArgs e)
        {
            FindDevices();
        }

        private void FindDevices()
        {
            var devices = DeviceList.Local.GetHidDevices()
                                 .Where(x => IncludeVidPid.Any(y => y.Vid == x.VendorID && y.Pid == x.ProductID))
                                 .ToArray();

            foreach (var device in devices)
            {
                // First cannot throw here, because the Where above kept only devices that match
                // some entry.
                var matchedConfig = IncludeVidPid.First(x => x.Vid == device.VendorID && x.Pid == device.ProductID);
                if (matchedConfig.Mode == ConnectMode.XInput)
                {
                    // The path check limits XInputDeviceAdded to one event per path across
                    // repeated rescans.
                    if (!XInputPaths.Contains(device.DevicePath))
                    {
                        XInputPaths.Add(device.DevicePath);
                        XInputDeviceAdded?.Invoke(device.DevicePath);
                    }
                    continue;
                }
                else
                {
                    ReportDescriptor descriptor;
                    try
                    {
                        descriptor = device.GetReportDescriptor();
                    }
                    catch (Exception ex)
                    {
                        // A device whose descriptor cannot be read is logged and skipped for this
                        // scan; the next list change rescans it.
                        Logger.Error($"GetReportDescriptor Error, Device: {device}, {ex}");
                        continue;
                    }

                    if (descriptor == null)
                        continue;

                    if (IsVendorSpecificDescriptor(descriptor))
                    {
                        var info = new DeviceInfo(device, descriptor);
                        // Comparing with false lets a null condition pass, since null?.Invoke
                        // yields null, not false.
                        if (DeviceCondition?.Invoke(info) == false)
                            continue;

                        if (Devices.ContainsKey(info.DeviceId))
                            continue;

                        // Stored under the device path, which the removal pass below compares with
                        // the current HID list.
                        Devices.AddOrUpdate(device.DevicePath, info, (path, oldDeviceInfo) => info);
                        Added?.Invoke(info);
                        continue;
                    }

                    if (IsGamepadDescriptor(descriptor))
                    {
                        continue;
                    }
                }
            }

            // Enumerating a ConcurrentDictionary while removing from it is allowed, so no copy is
            // needed here.
            foreach (var item in Devices.Where(x => !devices.Any(y => y.DevicePath == x.Key)))
            {
                Devices.TryRemove(item.Key, out var removedDevice);
                Removed?.Invoke(removedDevice);
            }

            // ToList copies the stale paths first, since removing from a List during its
            // enumeration would throw.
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

        private bool IsVendorSpecificDescriptor(ReportDescriptor descriptor)
        {
            return descriptor.OutputReports.Any(x => x.ReportID == VendorSpecificOutputReportId);
        }
    }
}
