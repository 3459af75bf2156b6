/*
 * Finds supported HID devices by vendor and product ID, keeps the current set, and raises events
 * as devices appear and disappear. Initial stores an optional filter, subscribes to change
 * notifications from the local device list and runs a first scan; every later change reruns the
 * same full scan. Each scan sorts matches by their configured mode and by the output report IDs in
 * their descriptor. It adds new devices keyed by path, then compares the tracked collections with
 * the devices found to announce removals.
 */
using TELBELIO.CalleRen.Core.Architecture.Models;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using TELBELIO.CalleRen.Core.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TELBELIO.CalleRen.Core.Services
{
    public class DeviceListener
    {
        /// <summary>
        /// A descriptor with an output report of this ID counts as the vendor-specific interface
        /// that gets tracked.
        /// </summary>
        private const short VendorSpecificOutputReportId = 0x0F;
        private const short GamepadOutputReportId = 0x05;
        public delegate void AddedEventHandler(DeviceInfo addedDevice);
        public event AddedEventHandler? Added;
        public delegate void RemovedEventHandler(DeviceInfo removedDevice);
        public event RemovedEventHandler? Removed;
        public delegate void XInputDeviceAddedEventHandler(string path);
        public event XInputDeviceAddedEventHandler? XInputDeviceAdded;
        public delegate void XInputDeviceRemovedEventHandler(string path);
        public event XInputDeviceRemovedEventHandler? XInputDeviceRemoved;

        /// <summary>
        /// Shared instance; the public constructor still lets other instances exist, each with its
        /// own subscriptions and collections.
        /// </summary>
        public static DeviceListener Instance = new DeviceListener();

        /// <summary>
        /// Filter applied to each newly built DeviceInfo; null accepts every device.
        /// </summary>
        private Func<DeviceInfo, bool>? DeviceCondition;

        /// <summary>
        /// Version of the most recently added device; removing that device does not clear it.
        /// </summary>
        public string m_Version = "";

        /// <summary>
        /// Only devices matching one of these pairs are considered, and the first matching entry
        /// decides the mode.
        /// </summary>
        readonly IEnumerable<DeviceConfig> IncludeVidPid = new List<DeviceConfig>()
        {
            new DeviceConfig(vid: 0x0DB0, pid: 0x1902, mode: DeviceType.PS4),
            new DeviceConfig(vid: 0x0DB0, pid: 0x1901, mode: DeviceType.PS4)
        };

        public ConcurrentDictionary<string, DeviceInfo> Devices { get; private set; } = new ConcurrentDictionary<string, DeviceInfo>();
        public List<string> XInputPaths { get; private set; } = new List<string>();

        public DeviceListener()
        {
        }

        /// <summary>
        /// Call this to start listening; calling it again adds a second Changed subscription, so
        /// each change is scanned twice.
        /// </summary>
        public void Initial(Func<DeviceInfo, bool>? deviceCondition = null)
        {
            DeviceCondition = deviceCondition;
            DeviceList.Local.Changed += Local_Changed;
            FindDevices();
        }

        private void Local_Changed(object? sender, DeviceListChangedEventArgs e)
        {
            FindDevices();
        }

        public void FindDevices()
        {
            // Enumerates all local HID devices and keeps those whose vendor and product pair
            // appears in the list.
            HidDevice[] devices =
                DeviceList.Local.GetHidDevices()
                .Where(x => IncludeVidPid.Any(y => y.Vid == x.VendorID && y.Pid == x.ProductID))
                .ToArray();

            foreach (HidDevice device in devices)
            {
                if (IncludeVidPid.First(x => x.Vid == device.VendorID && x.Pid == device.ProductID).Mode == DeviceType.XInput)
                {
                    if (!XInputPaths.Contains(device.DevicePath))
                    {
                        XInputPaths.Add(device.DevicePath);
                        XInputDeviceAdded?.Invoke(device.DevicePath);
                    }
                }
                else
                {
                    ReportDescriptor reportDescriptor;

                    try
                    {
                        // A device whose descriptor cannot be read is skipped for this scan, but
                        // it is still in devices, so it is not treated as removed.
                        reportDescriptor = device.GetReportDescriptor();
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (reportDescriptor != null)
                    {
                        if (IsVendorSpecificDescriptor(reportDescriptor))
                        {
                            DeviceInfo info = new DeviceInfo(hidDevice: device, descriptor: reportDescriptor);

                            if (DeviceCondition?.Invoke(info) == false) continue;

                            // Keyed by device path, so a device that is already tracked is not
                            // added or announced again; the freshly built DeviceInfo is discarded.
                            if (!Devices.ContainsKey(info.DeviceId))
                            {
                                Devices.AddOrUpdate(device.DevicePath, info, (path, oldDeviceInfo) => info);

                                Added?.Invoke(info);

                                m_Version = info.Version;
                            }
                        }
                        else if (IsGamepadDescriptor(reportDescriptor))
                        {
                        }
                    }
                }
            }

            // Removes tracked devices whose path no longer appears in the enumeration; a
            // ConcurrentDictionary allows removal while it is being enumerated.
            foreach(var removed in Devices.Where(x => !devices.Any(y => y.DevicePath == x.Key)))
            {
                Devices.TryRemove(removed.Key, out DeviceInfo? removedDevice);

                Removed?.Invoke(removedDevice);
            }

            // ToList takes a snapshot of the paths, because removing from a List while enumerating
            // it would throw.
            foreach(var removed in XInputPaths.Where(x => !devices.Any(y => y.DevicePath == x)).ToList())
            {
                XInputPaths.Remove(removed);

                XInputDeviceRemoved?.Invoke(removed);
            }
        }

        /// <summary>
        /// Devices that match here are recognised by the scan but not tracked.
        /// </summary>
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
