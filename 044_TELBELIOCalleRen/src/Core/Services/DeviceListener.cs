/*
 * Watches the local HID device list and turns changes into add and remove events for controllers
 * whose vendor and product IDs are on a fixed list. Each change triggers a full rescan: matching
 * devices are sorted into XInput paths or, when their report descriptor has the vendor-specific
 * output report, into DeviceInfo entries keyed by device path. After the scan, tracked entries
 * whose path is no longer present are dropped and reported as removed. Initial must be called once
 * to subscribe to changes and run the first scan.
 */
using HidSharp;
using HidSharp.Reports;
using TELBELIO.CalleRen.Core.Architecture;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Models;
using TELBELIO.CalleRen.Core.Models;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceListener
    {
        public static DeviceListener Instance = new DeviceListener();
        public delegate void AddedEventHandler(DeviceInfo addedDevice);
        public delegate void RemovedEventHandler(DeviceInfo removedDevice);
        public delegate void XInputDeviceAddedEventHandler(string path);
        public delegate void XInputDeviceRemovedEventHandler(string path);

        public event AddedEventHandler Added;
        public event RemovedEventHandler Removed;
        public event XInputDeviceAddedEventHandler XInputDeviceAdded;
        public event XInputDeviceRemovedEventHandler XInputDeviceRemoved;
        /// <summary>
        /// Optional filter from Initial; when null, every vendor-specific device is accepted.
        /// </summary>
        private Func<DeviceInfo, bool> DeviceCondition;
        public ConcurrentDictionary<string, DeviceInfo> Devices { get; private set; } = new ConcurrentDictionary<string, DeviceInfo>();
        public List<string> XInputPaths { get; private set; } = new List<string>();
        private readonly IEnumerable<DeviceConfig> IncludeVidPid = new List<DeviceConfig> {
            new DeviceConfig(0x0DB0, 0x1902,DeviceType.PS4),
            new DeviceConfig(0x0DB0, 0x1901,DeviceType.PS4),
        };
        /// <summary>
        /// Output report IDs used to tell the device's interfaces apart; the write packets built in
        /// DeviceProxyService also begin with 0x0f.
        /// </summary>
        private const short VendorSpecificOutputReportId = 0x000f;
        private const short GamepadOutputReportId = 0x0005;

        private DeviceListener() { }

        public void Initial(Func<DeviceInfo, bool> deviceCondition = null)
        {
            DeviceCondition = deviceCondition;
            // Every later change in the system's device list reruns the whole scan rather than
            // applying just that change.
            DeviceList.Local.Changed += Local_Changed;
            FindDevices();
        }

        private void Local_Changed(object sender, DeviceListChangedEventArgs e)
        {
            FindDevices();
        }

        private void FindDevices()
        {
            var devices = DeviceList.Local.GetHidDevices().Where(x => IncludeVidPid.Any(y => y.Vid == x.VendorID && y.Pid == x.ProductID)).ToArray();
            foreach (var device in devices)
            {
                // First cannot fail here, since the Where above kept only devices that match some
                // entry.
                var deviceConfig = IncludeVidPid.First(x => x.Vid == device.VendorID && x.Pid == device.ProductID);

                if (deviceConfig.Mode == DeviceMode.Xinput)
                {
                    if (!XInputPaths.Contains(device.DevicePath))
                    {
                        XInputPaths.Add(device.DevicePath);
                        XInputDeviceAdded?.Invoke(device.DevicePath);
                    }
                    continue;
                }
                ReportDescriptor descriptor;
                // A device whose descriptor can't be read is logged and skipped for this scan
                // only; the next list change retries it.
                try
                {
                    descriptor = device.GetReportDescriptor();
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("GetReportDescriptor Error, Device: {0}, {1}", device, ex));
                    continue;
                }

                if (descriptor == null)
                    continue;

                if (IsVendorSpecificDescriptor(descriptor))//with proprietary
                {
                    var info = new DeviceInfo(device, descriptor);
                    // With no filter the invocation yields null, and null == false is false, so
                    // nothing is rejected by the filter.
                    if (DeviceCondition?.Invoke(info) == false || Devices.ContainsKey(info.DeviceId))
                        continue;
                    Devices.AddOrUpdate(device.DevicePath, info, (path, oldDeviceInfo) => info);
                    Added?.Invoke(info);
                }
                else
                {
                    IsGamepadDescriptor(descriptor);
                }
            }

            // Anything tracked whose path was absent from this scan counts as unplugged; its
            // stored DeviceInfo is what Removed receives.
            foreach (var device in Devices.Where(x => !devices.Any(y => y.DevicePath == x.Key)))
            {
                DeviceInfo o;
                Devices.TryRemove(device.Key, out o);
                Removed?.Invoke(o);
            }

            // ToList copies the stale paths first, because removing from XInputPaths while
            // enumerating it directly would throw.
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
