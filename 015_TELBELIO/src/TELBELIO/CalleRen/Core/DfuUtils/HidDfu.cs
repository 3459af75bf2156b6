using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.App;
using System.Collections;
using System.IO;

namespace TELBELIO.CalleRen.Core.DfuUtils
{
    /// <summary>
    /// Controller DFU Firmware Upgrade
    /// </summary>
    public class HidDfu
    {
        // device operation
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate nint JL_DEVICE_OPEN_FUNC([MarshalAs(UnmanagedType.LPStr)] string pDevice);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate int JL_DEVICE_WRITE_FUNC(nint handle, byte* pData, uint u32DataLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate int JL_DEVICE_READ_FUNC(nint handle, byte* pData, uint u32DataLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int JL_DEVICE_CLOSE_FUNC(nint handle);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_registerDeviceOperations(JL_DEVICE_OPEN_FUNC open, JL_DEVICE_CLOSE_FUNC close, JL_DEVICE_WRITE_FUNC write, JL_DEVICE_READ_FUNC read);
        // upgrade operation
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void UpgradeCallbackFunc(int ret, int progress, byte* msg);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void JL_setSdkAndToolId(uint u32SdkId, ushort u16ToolId);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_loadFirmwareData(byte[] firmwareData, uint firmwareDataLength);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_getFirmwarePidVid(byte[] pid, uint pidLen, byte[] vid, uint vidLen);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern int JL_getFirmwareDataCRC(ushort* pu16Crc, uint* pu32Crc);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern nint JL_openDevice(byte[] devicePath);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_resetDevice(nint handle);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_closeDevice(nint handle);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_getDevicePidVid(nint handle, byte[] pid, uint pidLen, byte[] vid, uint vidLen);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_upgradeDeviceByHandle(nint handle, UpgradeCallbackFunc func);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_setDualUbootEnabled(uint u32Enabled);
        [DllImport(@"JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_setDualBackupBurning(uint u32Enabled);
        private const string UFW_PATH_SUFFIX_WITH_KEY = "_Key";
        private const string UFW_PATH_SUFFIX_WITH_NO_KEY = "_No_Key";
        private const int KEY_NOT_MATCH_ERROR_CODE = -3;
        private static int? lastVid;
        private static int? lastPid;
        private static JL_DEVICE_OPEN_FUNC openFunc;
        private static JL_DEVICE_CLOSE_FUNC closeFunc;
        private static JL_DEVICE_WRITE_FUNC writeFunc;
        private static JL_DEVICE_READ_FUNC readFunc;
        //HIDSharp device management
        private static Dictionary<nint, HidStream> _hidStreams = new Dictionary<nint, HidStream>();
        private static int _handleCounter = 1;
        private static readonly object _lockObject = new object();
        private static bool _isInitialized = false;

        private static HidDevice GetDevice(string path)
        {
            var device = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == path);
            if (device is null && lastVid.HasValue && lastPid.HasValue)
            {
                Logger.Info($"get device by path returns null, retry by vid/pid");
                device = GetDeviceByPidVid(DeviceList.Local.GetHidDevices(lastVid, lastPid));
            }
            return device;
        }

        private static HidDevice? GetDeviceByPidVid(IEnumerable<HidDevice> devices)
        {
            foreach (var device in devices)
            {
#if DEBUG
                Logger.Debug($"Device, Path: {device.DevicePath}, VendorID: {device.VendorID}, ProductID: {device.ProductID}");
#endif
                HidSharp.Reports.ReportDescriptor? descriptor = null;
                try
                {           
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
                        return device;
                    }
                }
            }
            return null;
        }

        private static bool IsVendorSpecificDescriptor(HidSharp.Reports.ReportDescriptor descriptor)
        {
            return descriptor.OutputReports.Any(x => x.ReportID == 0xf);
        }

        /// <summary>
        /// Open HID device with HIDSharp (replaces JL_openDevice)
        /// </summary>
        static nint HidDeviceOpen(string path)
        {
            try
            {
                Logger.Debug("HidDeviceOpen: " + path);
                
                // Find and open the HID device directly (no need for JL_openDevice)
                var device = GetDevice(path);
                
                if (device == null)
                {
                    Logger.Error("Device not found: " + path);
                    return IntPtr.Zero;
                }
                
                lastVid = device.VendorID;
                lastPid = device.ProductID;
                var hidStream = device.Open();
                if (hidStream is null)
                {
                    Logger.Error("Failed to open device: " + path);
                    return IntPtr.Zero;
                }
                
                // Generate unique handle
                lock (_lockObject)
                {
                    nint handle = new IntPtr(_handleCounter++);
                    _hidStreams[handle] = hidStream;
                    
                    Logger.Debug($"Device opened successfully, handle: {handle}");
                    return handle;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"HidDeviceOpen error: {ex}");
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// close HID device with HIDSharp
        /// </summary>
        static int HidDeviceClose(nint handle)
        {
            try
            {
                Logger.Debug($"HidDeviceClose: {handle}");
                
                lock (_lockObject)
                {
                    if (_hidStreams.TryGetValue(handle, out var hidStream))
                    {
                        hidStream?.Close();
                        hidStream?.Dispose();
                        _hidStreams.Remove(handle);
                        
                        Logger.Debug($"Device closed successfully, handle: {handle}");
                        return 0; // Success
                    }
                }
                
                Logger.Error($"Handle not found: {handle}");
                return -1; // Error
            }
            catch (Exception ex)
            {
                Logger.Error($"HidDeviceClose error: {ex}");
                return -1; // Error
            }
        }

        /// <summary>
        /// write data to HID device with HIDSharp
        /// </summary>
        unsafe static int HidDeviceWrite(nint handle, byte* data, uint u32DataLength)
        {
            try
            {
                // Convert unsafe pointer to byte array
                byte[] dataBytes = new byte[u32DataLength];
                for (int i = 0; i < u32DataLength; i++)
                {
                    dataBytes[i] = data[i];
                }

                lock (_lockObject)
                {
                    if (!_hidStreams.TryGetValue(handle, out var hidStream))
                    {
                        Logger.Error($"Handle not found: {handle}");
                        return -1; // Error
                    }
                    // header data structure
                    byte[] reportData = new byte[64];
                    reportData[0] = 15;    // Report ID
                    reportData[1] = 0x00;  // SequenceID
                    reportData[2] = 0x00;  // Empty
                    reportData[3] = 0x3C;  // data Length
                    reportData[4] = 0xF0;  // MAGIC_ID[0]
                    reportData[5] = 0x00;  // MAGIC_ID[1]
                    reportData[6] = 0x00;  // PayLoadType
                    reportData[7] = 0x00;  // SecuenceCount
                    dataBytes = [.. dataBytes, .. Enumerable.Repeat((byte)0, (int)u32DataLength - dataBytes.Length)];
                    Array.Copy(dataBytes, 0, reportData, reportData.Length - (int)u32DataLength, (int)u32DataLength);
                    hidStream.Write([.. reportData]);
                    return 0; // Success
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"HidDeviceWrite error: {ex}");
                return -1; // Error
            }
        }

        /// <summary>
        /// read data from HID device with HIDSharp
        /// </summary>
        unsafe public static int HidDeviceRead(nint handle, byte* data, uint u32DataLength)
        {
            try
            {
                lock (_lockObject)
                {
                    if (!_hidStreams.TryGetValue(handle, out var hidStream))
                    {
                        Logger.Error($"Handle not found: {handle}");
                        return -1; // Error
                    }

                    var bufferToCopy = new byte[64];
                    int bytesRead = hidStream.Read(bufferToCopy);
                    if (bytesRead <= 0)
                    {
                        Logger.Error("Failed to read data from device");
                        return -1;
                    }
                    
                    // Copy data
                    for (int i = 0; i < u32DataLength; i++)
                    {
                        data[i] = bufferToCopy[bufferToCopy.Length - (int)u32DataLength + i];
                    }
                    
                    return 0; // Success
                }
            }
            catch (TimeoutException)
            {
                return -1;
            }
            catch (Exception ex)
            {
                Logger.Error($"HidDeviceRead error: {ex}");
                return -1; // Error
            }
        }

        /// <summary>
        /// Register HIDSharp device operation functions
        /// </summary>
        unsafe public static void InitializeHidSharpOperations()
        {
            if (_isInitialized)
            {
                return;
            }
            
            try
            {   
                Logger.Debug("Initializing HIDSharp device operations");
                
                // Create delegate instances
                openFunc = new JL_DEVICE_OPEN_FUNC(HidDeviceOpen);
                closeFunc = new JL_DEVICE_CLOSE_FUNC(HidDeviceClose);
                writeFunc = new JL_DEVICE_WRITE_FUNC(HidDeviceWrite);
                readFunc = new JL_DEVICE_READ_FUNC(HidDeviceRead);
                
                // Register device operations
                int result = JL_registerDeviceOperations(
                    openFunc,
                    closeFunc,
                    writeFunc,
                    readFunc);
                
                Logger.Debug($"JL_registerDeviceOperations result: {result}");
                
                if (result != 0)
                {
                    Logger.Error($"Failed to register device operations, error code: {result}");
                    return;
                }
                
                Logger.Info("HIDSharp device operations registered successfully");
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"InitializeHidSharpOperations error: {ex}");
            }
        }

        /// <summary>
        /// Cleanup all HID devices
        /// </summary>
        public static void CleanupAllDevices()
        {
            lock (_lockObject)
            {
                foreach (var kvp in _hidStreams)
                {
                    try
                    {
                        kvp.Value?.Close();
                        kvp.Value?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Error disposing device stream: {ex}");
                    }
                }
                _hidStreams.Clear();
                
                Logger.Debug("All device streams cleaned up");
            }
        }

        public event Action<int, int, string>? OnProgressChange;
        unsafe void CallBackFunction(int ret, int progress, byte* msg) {
            var message = Marshal.PtrToStringAnsi((IntPtr)msg);
            Logger.Debug($"ret: {ret}, progress: {progress}, msg: {message}");
            OnProgressChange?.Invoke(ret, progress, message!);
        }

        public event Action<HardwareInfo>? OnUfwLoaded;
        public bool LoadUfwData(string ufwPath) {
            try {
                Logger.Debug($"JL_loadUfwData IN ufwPath: {ufwPath}");
                            
                byte[] buffer;
                if (Path.IsPathRooted(ufwPath))
                {
                    buffer = File.ReadAllBytes(ufwPath);
                }
                else
                {
                    buffer = EmbeddedResourceUtil.LoadBytesFromResource(ufwPath, false);
                }
                if (buffer.Length == 0) {
                    return false;
                }
                
                var ret = JL_loadFirmwareData(buffer, (uint)buffer.Length);
                Logger.Debug($"JL_loadUfwData OUT ret: {ret}");
                return ret == 0;
            }
            catch (Exception ex) {
                Logger.Error($"JL_loadUfwData ERROR: {ex}");
            }
            return false;
        }

        public string ByteArrayToHexString(byte[] data) {
            StringBuilder sb = new StringBuilder(data.Length * 3);

            foreach (byte b in data) {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }

        public unsafe HardwareInfo? GetUfwInfo() {
            byte[] pid = new byte[16];
            byte[] vid = new byte[16];
            Logger.Debug("JL_getUfwPidVid IN");
            var ret = JL_getFirmwarePidVid(pid, (uint)pid.Length, vid, (uint)vid.Length);
            Logger.Debug($"JL_getUfwPidVid OUT ret: {ret}");
            ushort crc;
            uint lenCrc;
            JL_getFirmwareDataCRC(&crc, &lenCrc);
            var ufwChecksum = $"{ByteArrayToHexString(new byte[2] {
                                                                    (byte)((crc >> 8) & 0xFF),
                                                                    (byte)(crc & 0xFF)
                                                                    })}-{ByteArrayToHexString(new byte[4] {
                                                                    (byte)((lenCrc >> 24) & 0xFF),
                                                                    (byte)((lenCrc >> 16) & 0xFF),
                                                                    (byte)((lenCrc >> 8) & 0xFF),
                                                                    (byte)(lenCrc & 0xFF)
                                                                    })}";
            if (ret != 0)
            {
                return null;
            } 
                       
            string pidNumber = FormatId(pid);
            string vidNumber = FormatId(vid);
            Logger.Debug($"JL_getUfwPidVid pid: {pidNumber}, vid: {vidNumber}, UfwChecksum: {ufwChecksum}");
            return new HardwareInfo()
            {
                Pid = pidNumber,
                Vid = vidNumber,
            };
        }

        public async Task<int> UpgradeDevice(nint handle, bool autoReset) {
            try {
                Logger.Debug($"JL_upgradeDevice disk: {handle}, autoReset: {autoReset}");
                // handle device upgrade
                var ret = await Task.Run(() => {
                    int ret1;
                    unsafe
                    {
                        ret1 = JL_upgradeDeviceByHandle(handle, CallBackFunction);
                    }
                    Logger.Debug($"JL_upgradeDevice ret: {ret1}");
                    if (ret1 >= 0 & autoReset) {
                        JL_resetDevice(handle);
                    }
                    JL_closeDevice(handle);
                    return ret1;
                });
                return ret;
            }            
            catch (Exception ex) {
                Logger.Error($"JL_upgradeDevice ERROR: {ex}");                
            }
            return -99;
        }

        public bool QueryDevice(nint handle, out HardwareInfo? hwInfo) {
            hwInfo = null;
            byte[] pid = new byte[16];
            byte[] vid = new byte[16];
            Logger.Debug($"JL_queryDevicePidVid IN handle: {handle}");
            var ret = JL_getDevicePidVid(handle, pid, (uint)pid.Length, vid, (uint)vid.Length);
            Logger.Debug($"JL_queryDevicePidVid OUT ret: {ret}");
            if (ret == KEY_NOT_MATCH_ERROR_CODE) {
                return true;
            }
            else if (ret != 0) {
                return false;
            }

            hwInfo = new HardwareInfo()
            {
                Pid = FormatId(pid),
                Vid = FormatId(vid),
            };
            Logger.Debug("JL_queryDevicePidVid pid: " + hwInfo.Pid + ", vid: " + hwInfo.Vid);            
            return true;
        }

        public async Task<bool> Upgrade(string devicePath, string ufwPath, bool autoReset = true, bool isReMatchUfw = false) {
            try {
                InitializeHidSharpOperations();

                JL_setSdkAndToolId(Convert.ToUInt32("55aa55aa", 16), Convert.ToUInt16("5a5a", 16));
                if (!LoadUfwData(ufwPath)) {
                    return false;
                }
                var hwInfo = GetUfwInfo();
                if (hwInfo is null) {
                    return false;
                }
                OnUfwLoaded?.Invoke(hwInfo);

                var handle = JL_openDevice(Encoding.Default.GetBytes(devicePath));
                Logger.Debug($"JL_openDevice: {handle} => {devicePath}");
                if (IntPtr.Zero == handle) {
                    Logger.Error($"JL_openDevice returns 0");
                    return false;
                }
                if (!QueryDevice(handle, out hwInfo)) {
                    return false;
                }
                var ret = await UpgradeDevice(handle, autoReset);

                // if key is not match, try to upgrade with other ufw
                if (ret == KEY_NOT_MATCH_ERROR_CODE && !isReMatchUfw)
                {                 
                    if (ufwPath.Contains(UFW_PATH_SUFFIX_WITH_NO_KEY))
                    {
                        ufwPath = ufwPath.Replace(UFW_PATH_SUFFIX_WITH_NO_KEY, UFW_PATH_SUFFIX_WITH_KEY);
                    }
                    else
                    {
                        ufwPath = ufwPath.Replace(UFW_PATH_SUFFIX_WITH_KEY, UFW_PATH_SUFFIX_WITH_NO_KEY);
                    }
                    return await Upgrade(devicePath, ufwPath, autoReset, true);
                }                
                return ret == 0;
            }            
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                return false;
            }
            finally
            {
                // Ensure device cleanup
                CleanupAllDevices();
            }
        }

 

        private string FormatId(byte[] id)
        {
            return System.Text.RegularExpressions.Regex.Replace(Encoding.Default.GetString(id), @"\0", string.Empty);
        }
    }
}
