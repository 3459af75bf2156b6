/*
 * Wraps a native x86 upgrade library through P/Invoke so that firmware can be pushed to a device
 * over HID. Firmware data is held inside the native library. GetUfwInfo reads the PID, VID and
 * CRCs of that loaded firmware. QueryDevice reads the IDs of an opened device handle.
 * UpgradeDevice runs the blocking native upgrade on a pool thread, then optionally resets the
 * device and closes the handle. While the upgrade runs, the library reports progress through
 * CallBackFunction, which logs each report and raises OnProgressChange.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace TELBELIO.CalleRen.Core.DfuUtils
{
    /// <summary>
    /// JieLi HId升级方式接口类
    /// </summary>
    public class HidDfu
    {
        const string UFW_PATH_SUFFIX_WITH_KEY = "_Key";
        const string UFW_PATH_SUFFIX_WITH_NO_KEY = "_No_Key";

        /// <summary>
        /// QueryDevice returns true when JL_getDevicePidVid gives this code, but it leaves hwInfo
        /// null, so callers must check hwInfo even on a true result.
        /// </summary>
        const int KEY_NOT_MATCH_ERROR_CODE = -3;

        /// <summary>
        /// 设置SDKid和ToolId（如果要更新，传入新的值，这个函数必须运行在main函数的最前面，在其它线程会还是用旧值）
        /// </summary>
        /// <param name="u32SdkId">SDKId</param>
        /// <param name="u16ToolId">ToolId</param>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void JL_setSdkAndToolId(UInt32 u32SdkId, UInt16 u16ToolId);

        /// <summary>
        /// 加载Ufw文件数据
        /// </summary>
        /// <param name="firmwareData">固件数据</param>
        /// <returns>
        /// 0:成功，非0失败
        /// -1：文件不存在
        /// -2：加密错误
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_loadFirmwareData(byte[] firmwareData, UInt32 firmwareDataLength);

        /// <summary>
        /// 取Ufw文件的Vid和Pid信息
        /// </summary>
        /// <param name="pid">返回的pid,以“\0”结尾</param>
        /// <param name="pidLen">pid的缓存长度，规定16字节</param>
        /// <param name="vid">返回的vid，以“\0”结尾</param>
        /// <param name="vidLen">vid的缓存长度，规定16字节</param>
        /// <returns>
        /// 0：成功
        /// 非0：失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_getFirmwarePidVid(byte[] pid, UInt32 pidLen, byte[] vid, UInt32 vidLen);

        /// <summary>
        /// 取Ufw文件的CRC值信息
        /// </summary>
        /// <param name="pu16crc">PBulkUpgrade的CRC</param>
        /// <param name="pu32crc">BRDupgrade的CRC</param>
        /// <returns>
        /// 0：成功
        /// 非0：失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int JL_getFirmwareDataCRC(UInt16* pu16Crc, UInt32* pu32Crc);


        /// <summary>
        /// 打开升级设备
        /// </summary>
        /// <param name="devicePath">设备路径</param>
        /// <returns>
        /// 0：打开失败
        /// 非0：设备句柄
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr JL_openDevice(byte[] devicePath);

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="handle">设备句柄</param>
        /// <returns>
        /// 0：操作成功
        /// 非0：操作失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_resetDevice(IntPtr handle);

        /// <summary>
        /// 关闭升级设备
        /// </summary>
        /// <param name="handle">设备句柄</param>
        /// <returns>
        /// 0：操作成功
        /// 非0：操作失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_closeDevice(IntPtr handle);

        /// <summary>
        /// 取升级设备的Vid和Pid信息
        /// </summary>
        /// <param name="handle">设备句柄</param>
        /// <param name="pid">返回的pid,以“\0”结尾</param>
        /// <param name="pidLen">pid的缓存长度，规定16字节</param>
        /// <param name="vid">返回的vid，以“\0”结尾</param>
        /// <param name="vidLen">vid的缓存长度，规定16字节</param>
        /// <returns></returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_getDevicePidVid(IntPtr handle, byte[] pid, UInt32 pidLen, byte[] vid, UInt32 vidLen);

        /// <summary>
        /// Marshalled as a cdecl function pointer for JL_upgradeDeviceByHandle. msg points to a
        /// null-terminated ANSI string, which CallBackFunction reads up to the first zero byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void UpgradeCallbackFunc(int ret, int progress, byte* msg);

        /// <summary>
        /// 升级Ufw文件
        /// </summary>
        /// <param name="handle">设备句柄</param>
        /// <param name="func">回调函数</param>
        /// <returns>
        /// >= 0：完成升级
        /// < 0：升级失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_upgradeDeviceByHandle(IntPtr handle, UpgradeCallbackFunc func);

        /// <summary>
        /// 使能双备份升级方式
        /// </summary>
        /// <param name="u32Enabled">0禁能，非0使能</param>
        /// <returns>返回值表示与旧模式，高16bit表示旧模式，低16bit表示使能状态
        /// 0：非双备份方式
        /// 1：双备份方式
        /// -1：打开升级库工具失败
        /// 高位为值意义都不变，仅低位有效：
        /// 0：禁能时升级失败
        /// 1：使能时升级且升级成功
        /// -9：禁能并由于回到升级失败
        /// -10：使能并由于回到升级失败
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_setDualUbootEnabled(UInt32 u32Enabled);

        /// <summary>
        /// 设置双备份模式单bank升级
        /// </summary>
        /// <param name="u32Enabled">0：进行备份区升级；非0进行擦写区升级</param>
        /// <returns>
        /// 0：设置成功
        /// -1：升级库工具未初始化
        /// </returns>
        [DllImport("JL_upgradeUtility_x86.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int JL_setDualBackupBurning(UInt32 u32Enabled);

        /// <summary>
        /// Arguments are the native return code, the progress value and the decoded message text,
        /// passed as reported by the library.
        /// </summary>
        public event Action<int, int, string> OnProgressChange;
        public event Action<HardwareInfo> OnUfwLoaded;

        /// <summary>
        /// Subscribers run synchronously on whichever thread the native code invokes this callback
        /// from, so UI handlers must marshal back themselves.
        /// </summary>
        private unsafe void CallBackFunction(int ret, int progress, byte* msg)
        {
            // A null msg pointer gives a null string rather than throwing.
            string msg_ = Marshal.PtrToStringAnsi((IntPtr)msg);
            Logger.Debug($"ret: {ret}, progress: {progress}, msg: {msg_}");
            OnProgressChange?.Invoke(ret, progress, msg_);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separator, for example {0x0A, 0xFF}
        /// gives "0AFF". A null array throws NullReferenceException.
        /// </summary>
        public string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Reads the IDs of the firmware already loaded into the native library. Returns null when
        /// that read fails. The CRC pair is fetched only to be logged.
        /// </summary>
        public unsafe HardwareInfo GetUfwInfo()
        {
            // The native API expects 16-byte buffers and fills them with null-terminated text, and
            // FormatId strips those nulls.
            byte[] pid = new byte[16], vid = new byte[16];
            Logger.Debug("JL_getUfwPidVid IN");
            int ret = JL_getFirmwarePidVid(pid, (uint)pid.Length, vid, (uint)vid.Length);
            Logger.Debug($"JL_getUfwPidVid OUT ret: {ret}");
            //crc值，和log中串口返回的值一样
            ushort crc1; uint crc2;
            JL_getFirmwareDataCRC(&crc1, &crc2);
            //log格式要求，要与apk一致
            string UfwChecksum = $"{ByteArrayToHexString(new byte[2] { (byte)((crc1 >> 8) & 0xff), (byte)(crc1 & 0xff) })}-{ByteArrayToHexString(new byte[4] { (byte)((crc2 >> 24) & 0xff), (byte)((crc2 >> 16) & 0xff), (byte)((crc2 >> 8) & 0xff), (byte)(crc2 & 0xff) })}";

            // The checksum string is built before this check, but it reaches the log only on
            // success.
            if (ret != 0)
            {
                return null;
            }
            string pid_ = FormatId(pid),
                vid_ = FormatId(vid);
            Logger.Debug("JL_getUfwPidVid pid: " + pid_ +
                ", vid: " + vid_ +
                ", UfwChecksum: " + UfwChecksum);
            return new()
            {
                Pid = pid_,
                Vid = vid_
            };
        }

        /// <summary>
        /// 升级设备上已插入的设备，调用前应保证loadUfwData函数被调用
        /// </summary>
        /// <param name="handle">设备指针</param>
        /// <param name="autoReset">是否自动重置设备</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> UpgradeDevice(IntPtr handle, bool autoReset)
        {
            try
            {
                Logger.Debug($"JL_upgradeDevice disk: {handle}, autoReset: {autoReset}");
                // The native upgrade call blocks until it finishes, so it is moved off the
                // caller's thread, and progress arrives through CallBackFunction meanwhile.
                int ret = await Task.Run(() =>
                {
                    int ret;
                    unsafe
                    {
                        ret = JL_upgradeDeviceByHandle(handle, CallBackFunction);
                    }
                    Logger.Debug($"JL_upgradeDevice ret: {ret}");
                    // The device is reset only when the upgrade returned a non-negative code and
                    // autoReset is set. Here `&` gives the same result as `&&` because both
                    // operands are plain bools.
                    if (ret >= 0 & autoReset)
                    {
                        JL_resetDevice(handle);
                    }
                    // The handle is closed after every upgrade call that returns, whether it
                    // succeeded or was reset, so the caller must not reuse it.
                    JL_closeDevice(handle);
                    return ret;
                });
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Error($"JL_upgradeDevice ERROR: {ex}");
                // -99 marks a managed exception and is kept apart from the codes the native
                // library returns.
                return -99;
            }
        }

        /// <summary>
        /// Three outcomes: true with filled IDs on success, true with a null hwInfo on the
        /// key-mismatch code, and false on any other non-zero code.
        /// </summary>
        public bool QueryDevice(IntPtr handle, out HardwareInfo hwInfo)
        {
            hwInfo = null;
            byte[] pid = new byte[16], vid = new byte[16];
            Logger.Debug($"JL_queryDevicePidVid IN handle: {handle}");
            var ret = JL_getDevicePidVid(handle, pid, (uint)pid.Length, vid, (uint)vid.Length);
            Logger.Debug($"JL_queryDevicePidVid OUT ret: {ret}");
            if (ret == KEY_NOT_MATCH_ERROR_CODE) return true;
            if (ret != 0) return false;

            hwInfo = new()
            {
                Pid = FormatId(pid),
                Vid = FormatId(vid)
            };
            Logger.Debug("JL_queryDevicePidVid pid: " + hwInfo.Pid +
                ", vid: " + hwInfo.Vid);
            return true;
        }

        private string FormatId(byte[] id)
        {
            // Decodes with Encoding.Default and removes every NUL character, not just the trailing
            // ones. For example, "ABCD" followed by twelve zero bytes gives "ABCD".
            return Regex.Replace(Encoding.Default.GetString(id), @"\0", string.Empty);
        }
    }
}
