/*
 * Lists the Wi-Fi networks visible to every wireless adapter by calling the native WLAN API
 * through P/Invoke. ScanNetworks opens a client handle, enumerates the adapters, asks each one for
 * its available-network list, and reads the raw native arrays with the struct layouts declared
 * here. Each native entry becomes one WifiNetworkInfo holding the SSID, signal quality, security
 * flag and a readable authentication name. Native buffers are freed with WlanFreeMemory and the
 * handle is closed before returning. Networks seen by several adapters appear once per adapter,
 * since nothing merges them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using static UC_Wifi.NewDisplayHelper;

namespace UC_Wifi
{
    internal class WifiScannerHelper
    {
        /// <summary>
        /// Each WLAN call returns a Win32 error code, where 0 means success; ScanNetworks checks
        /// for exactly 0.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanOpenHandle")]
        public static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("Wlanapi.dll", EntryPoint = "WlanEnumInterfaces")]
        public static extern int WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("Wlanapi.dll", EntryPoint = "WlanGetAvailableNetworkList")]
        public static extern int WlanGetAvailableNetworkList(IntPtr hClientHandle, ref Guid pInterfaceGuid, uint dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

        /// <summary>
        /// Buffers returned by WlanEnumInterfaces and WlanGetAvailableNetworkList must be released
        /// through this call, not through Marshal helpers.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanFreeMemory")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("Wlanapi.dll", EntryPoint = "WlanCloseHandle")]
        public static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);
        /// <summary>
        /// The SSID sits in a fixed 32-byte buffer; only the first uSSIDLength bytes are
        /// meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DOT11_SSID
        {
            public uint uSSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] ucSSID;
        }

        /// <summary>
        /// Field order and sizes must match the native record, because PtrToStructure copies by
        /// position; the bool fields marshal as 4-byte Win32 BOOLs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_AVAILABLE_NETWORK
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strProfileName;
            public DOT11_SSID dot11Ssid;
            public Dot11BssType dot11BssType;
            public uint uNumberOfBssids;
            public bool bNetworkConnectable;
            public uint wlanNotConnectableReason;
            public uint uNumberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Dot11PhyType[] dot11PhyTypes;
            public bool bMorePhyTypes;
            public uint wlanSignalQuality;
            public bool bSecurityEnabled;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
            public uint dwFlags;
            public uint dwReserved;
        }
        /// <summary>
        /// Values mirror the native BSS type codes so the marshaled integer maps straight to a
        /// name.
        /// </summary>
        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        public enum Dot11PhyType : uint
        {
            Unknown = 0,
            Any = 0,
            FHSS = 1,
            DSSS = 2,
            IRBaseband = 3,
            OFDM = 4,
            HRDSSS = 5,
            ERP = 6,
            HT = 7,
            VHT = 8,
            Dmg = 9,
            HE = 10,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        /// <summary>
        /// Values match the native authentication codes; ScanNetworks turns the common ones into
        /// display names.
        /// </summary>
        public enum Dot11AuthAlgorithm : uint
        {
            Open = 1,
            SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        public enum Dot11CipherAlgorithm : uint
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            WPA_UseGroup = 0x100,
            RSN_UseGroup = 0x100,
            WEP = 0x101,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        // 狀態定義：使用標準且明確的方式定義列舉值
        public enum WLAN_INTERFACE_STATE
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        /// <summary>
        /// Laid out as a 16-byte GUID, 256 UTF-16 characters (512 bytes) and a 4-byte state, which
        /// gives 532 bytes per entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO
        {
            // 網卡的唯一識別碼 (GUID)
            public Guid InterfaceGuid;

            // 網卡的描述名稱 (例如 "Intel(R) Dual Band..." 或 "Realtek PCIe...")
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;

            // 當前這張網卡的連線狀態 (已連線 / 已斷開...)
            public WLAN_INTERFACE_STATE isState;
        }

        /// <summary>
        /// Returns an empty list when the client cannot be opened or the adapters cannot be
        /// enumerated; an adapter whose network list call fails is skipped, and scanning continues
        /// with the next one.
        /// </summary>
        public static List<WifiNetworkInfo> ScanNetworks()
        {
            List<WifiNetworkInfo> results = new List<WifiNetworkInfo>();
            // Version 2 asks for the client API used from Windows Vista onward.
            uint clientVersion = 2;
            IntPtr clientHandle, interfaceList, networkList;

            if (WlanOpenHandle(clientVersion, IntPtr.Zero, out uint negotiatedVersion, out clientHandle) != 0)
                return results;

            if (WlanEnumInterfaces(clientHandle, IntPtr.Zero, out interfaceList) != 0)
            {
                // The interface list was never allocated on this path, so only the handle needs
                // closing.
                WlanCloseHandle(clientHandle, IntPtr.Zero);
                return results;
            }
            int interfaceCount = Marshal.ReadInt32(interfaceList);
            // The native interface list begins with two 4-byte counters (item count and current
            // index), so its array starts 8 bytes past the base pointer.
            IntPtr interfacePtr = new IntPtr(interfaceList.ToInt64() + 8); 

            for (int i = 0; i < interfaceCount; i++)
            {
                // Entries are read at a stride of the marshaled struct size, e.g. entry 1 starts
                // 532 bytes after entry 0.
                var interfaceInfo = Marshal.PtrToStructure<WifiScannerHelper.WLAN_INTERFACE_INFO>(interfacePtr + i * Marshal.SizeOf(typeof(WifiScannerHelper.WLAN_INTERFACE_INFO)));
                Guid interfaceGuid = interfaceInfo.InterfaceGuid;

                if (WlanGetAvailableNetworkList(clientHandle, ref interfaceGuid, 0, IntPtr.Zero, out networkList) == 0)
                {
                    int networkCount = Marshal.ReadInt32(networkList);
                    // The network list has the same 8-byte header of count and index before its
                    // array.
                    IntPtr ptr = new IntPtr(networkList.ToInt64() + 8);

                    for (int j = 0; j < networkCount; j++)
                    {
                        var network = Marshal.PtrToStructure<WifiScannerHelper.WLAN_AVAILABLE_NETWORK>(ptr + j * Marshal.SizeOf(typeof(WifiScannerHelper.WLAN_AVAILABLE_NETWORK)));

                        int ssidLength = (int)network.dot11Ssid.uSSIDLength;
                        // Only the reported length is decoded, e.g. a length of 4 reads the first
                        // 4 of the 32 buffer bytes; a length of 0 or over 32 yields the
                        // placeholder label.
                        string ssid = (ssidLength > 0 && ssidLength <= network.dot11Ssid.ucSSID.Length) ? Encoding.UTF8.GetString(network.dot11Ssid.ucSSID, 0, ssidLength) : "(隱藏網路)";

                        string authType;
                        switch (network.dot11DefaultAuthAlgorithm)
                        {
                            case WifiScannerHelper.Dot11AuthAlgorithm.RSNA_PSK:
                                authType = "WPA2-Personal";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.WPA_PSK:
                                authType = "WPA-Personal";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.WPA:
                                authType = "WPA-Enterprise";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.RSNA:
                                authType = "WPA2-Enterprise";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.Open:
                                authType = "Open";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.SharedKey:
                                authType = "WEP";
                                break;
                            case WifiScannerHelper.Dot11AuthAlgorithm.WPA_None:
                                authType = "WPA-None";
                                break;
                            default:
                                // Codes without a case keep their enum name, such as IHV_Start,
                                // and a code not in the enum prints as its number.
                                authType = network.dot11DefaultAuthAlgorithm.ToString();
                                break;
                        }

                        // 映射詳細資訊 (轉換為 UI 需要的 WifiNetworkInfo 結構)
                        results.Add(new WifiNetworkInfo
                        {
                            Ssid = ssid,
                            SignalStrength = (int)network.wlanSignalQuality, // 信號百分比 (0-100)
                            IsSecure = network.bSecurityEnabled,
                            AuthType = authType,
                            FrequencyInKHz = 0, // 網卡掃描 API 不直接提供頻率，若需要需從 BSS List 獲取
                            RssiInDbm = 0,      // 網卡掃描 API 不直接提供 dBm，
                            Bssid = "",         // 目前使用的 API 摘要未提供 BSSID，可預留空白
                            IsConnected = false,
                            IpAddress = null
                        });
                    }
                    // Freed inside the success branch, because only a successful call hands back a
                    // buffer.
                    WlanFreeMemory(networkList);
                }
            }
            // The interface list is freed only after every entry has been read from it, and the
            // handle is closed last.
            WlanFreeMemory(interfaceList);
            WlanCloseHandle(clientHandle, IntPtr.Zero);
            return results;
        }
    }
}
