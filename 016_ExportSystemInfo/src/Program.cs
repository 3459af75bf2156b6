/*
 * Collects hardware, firmware, OS, driver and vendor-setting details from WMI, DXGI, the registry,
 * INF files and several command-line tools. It writes them as one padded-text report into the
 * known folder returned by SHGetKnownFolderPath, then selects the file in Explorer. Main first
 * secures the named-pipe connection and picks the series name that later registry paths are built
 * from. It then holds a named mutex so a second instance exits, and fills the static fields that
 * exportInfo reads. exportInfo builds the report section by section, mostly each in its own try,
 * so one failing source drops only its own lines. Log appends progress and errors to a dated file
 * throughout.
 */
using System;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SharpDX.DXGI;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SharedData;
using UC_Dynamic;


namespace ExportSystemInfo
{
    /// <summary>
    /// All state is static: Main writes the report fields once, then calls exportInfo, which reads
    /// them, so exportInfo must run only after Main has filled them.
    /// </summary>
    class Program
    {

        /// <summary>
        /// Report values filled by Main from SysInfo, the registry and the pipe library; each
        /// starts empty, so a source that yields nothing leaves only its label in the report.
        /// </summary>
        private static string ProductSerialNumber = "";
        private static string ModelName = "";
        private static string OSName = "";
        private static string OSProductKey = "";
        private static string HDIVersion = "";
        private static string BiosReleaseVersion = "";
        private static string BiosReleaseDate = "";
        private static string ECVersion = "";
        /// <summary>
        /// Created by Main and kept here for the whole run; while this process holds the name, a
        /// second instance sees it already taken and exits.
        /// </summary>
        static System.Threading.Mutex mutex = null;

        /// <summary>
        /// Runs as part of the class's static initialization, so it makes a connection attempt of
        /// its own, separate from the one at the start of Main; CheckUWPSeriesFromRegistry and
        /// SetRegister reconnect while this flag is false.
        /// </summary>
        public static bool NamedPipeClientLib_Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
        /// <summary>
        /// Series name chosen by CheckUWPSeriesFromRegistry; Main and exportInfo splice it into
        /// registry paths and compare it with the S series name to enable S-only steps.
        /// </summary>
        public static string str_Series = "";
        /// <summary>
        /// Fixed S-series SystemInfo key that SetRegister writes to; unlike the paths in exportInfo
        /// it is not built from str_Series.
        /// </summary>
        public static string str__NB_registry = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\SystemInfo";
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        const int LOGPIXELSX = 88;
        /// <summary>
        /// Returns the system DPI; the panel section divides it by 96 to get a scaling percentage.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        // 使用 SHGetKnownFolderPath 获取 Known Folder 路径
        static Guid FOLDERID_PublicDesktop = new Guid("C4AA340D-F20F-4863-AFEF-F87EF2E6BA25");

        /// <summary>
        /// The string buffer this API returns belongs to the caller, which is why
        /// GetPublicDesktopPath frees it with FreeCoTaskMem after copying it.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);
        /// <summary>
        /// Picks which of three series names the rest of the program uses by probing registry
        /// values through the pipe server, after first making sure the pipe is connected. The
        /// connect loop makes up to 11 attempts (counts 0 through 10) with a 1 s pause between
        /// them, then carries on even if still disconnected. Each of up to 10 rounds probes M, then
        /// S, then base, and returns the first name whose value exists. After all rounds, or on an
        /// exception, the base name is returned, so the result is never empty.
        /// </summary>
        public static string CheckUWPSeriesFromRegistry()
        {
            try
            {
                int timeout_count = 0;
                while (!NamedPipeClientLib_Connected)
                {
                    NamedPipeClientLib_Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
                    if (timeout_count >= 10)
                    {
                        Log("[Error] CheckUWPSeriesFromRegistry() fails.");
                        break;
                    }
                    timeout_count++;
                    // SpinUntil with a predicate that is always false simply blocks for the whole
                    // timeout, here 1 s, before the next attempt.
                    System.Threading.SpinWait.SpinUntil(() => false, timeout: TimeSpan.FromMilliseconds(1000));
                }
                // Logs how many connect attempts this loop made, 0 when the flag was already true;
                // when the cap is hit it logs 10 although 11 attempts were made.
                Log("NamedPipeClientLib_Connect count = " + timeout_count.ToString());

                // Only the existence flag from ReadRegistry is checked; the value itself is not
                // used for the decision.
                bool bOnceExist = false;

                for (int i = 0; i < 10; i++)
                {


                    // The M series is probed with a different subkey layout (no Base Module level)
                    // and a different value name (Mode) than the S and base probes, which both
                    // look for OSD.
                    string subKeyPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";

                    NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, subKeyPath, "Mode", out bOnceExist);
                    if (bOnceExist == true)
                    {
                        return "PELRAVEL Center M";
                    }
                    Log("Not found: PELRAVEL Center M");

                    string str_SubKeyPath_S = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center S\Component\Base Module\User Scenario";
                    NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, str_SubKeyPath_S, "OSD", out bOnceExist);
                    if (bOnceExist == true)
                    {
                        return "PELRAVEL Center S";
                    }
                    Log("Not found: PELRAVEL Center S");

                    string str_SubKeyPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center\Component\Base Module\User Scenario";
                    NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, str_SubKeyPath, "OSD", out bOnceExist);
                    if (bOnceExist == true)
                    {
                        return "PELRAVEL Center";
                    }
                    Log("Not found: PELRAVEL Center");

                    Log("Didnt found any Center Retry :" + i);
                    // Ten full misses cost about 10 s of waiting here before the fallback below is
                    // returned.
                    System.Threading.SpinWait.SpinUntil(() => false, timeout: TimeSpan.FromMilliseconds(1000));
                }
            }
            catch (System.Exception ex)
            {
                Log(ex.ToString());
            }
            Log("Didnt found any Center, Use PELRAVEL Center");
            return "PELRAVEL Center";
        }



        /// <summary>
        /// Resolves the folder whose known-folder ID is FOLDERID_PublicDesktop, with default flags
        /// and no token (IntPtr.Zero). A failing HRESULT is turned into a managed exception; Main
        /// does not catch it, so the export stops at that point.
        /// </summary>
        private static string GetPublicDesktopPath()
        {
            IntPtr pathPtr;
            int hr = SHGetKnownFolderPath(ref FOLDERID_PublicDesktop, 0, IntPtr.Zero, out pathPtr);

            if (hr != 0)
            {
                // 如果失敗，拋出異常
                throw Marshal.GetExceptionForHR(hr);
            }

            string result = Marshal.PtrToStringUni(pathPtr);
            // The copy made by PtrToStringUni must happen before this free; reading the pointer
            // afterwards would use released memory.
            Marshal.FreeCoTaskMem(pathPtr);

            return result;
        }




        /// <summary>
        /// Order matters: the pipe must be up before the series probe and SetRegister, the series
        /// must be known before the NB and User Scenario paths are built, and every static field
        /// must be filled before exportInfo runs. If the first connect fails, up to 11 more
        /// attempts are made 1 s apart, and the program returns without writing anything once the
        /// counter reaches 10.
        /// </summary>
        static void Main(string[] args)
        {
            bool Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
            if (!Connected)
            {
                NamedPipeClientLib_Connected = Connected;

                int timeout_count = 0;
                while (!NamedPipeClientLib_Connected)
                {
                    NamedPipeClientLib_Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
                    if (timeout_count >= 10)
                    {
                        Log("[Error] CheckUWPSeriesFromRegistry() fails.");
                        return;
                    }
                    timeout_count++;
                    System.Threading.SpinWait.SpinUntil(() => false, timeout: TimeSpan.FromMilliseconds(1000));
                }
            }
            // str_Series feeds the NB path below, the S-only HDI write, and several report
            // sections.
            str_Series = CheckUWPSeriesFromRegistry();
            Log("str_Series =" + str_Series);

            int count = 0;
            // Keyed on the local Connected, not the static flag. When the first attempt failed and
            // the retry loop above succeeded, Connected is still false, so this loop calls
            // ConnectNamedPipeServer again every 1 s with no upper bound until one call returns
            // true; count is not read afterwards.
            while (!Connected)
            {
                count++;
                System.Threading.SpinWait.SpinUntil(() => false, timeout: TimeSpan.FromMilliseconds(1000));
                Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
            }

            Log("ExportSystemInfo Start");
            // Taken only after the pipe and series steps, so a second instance still performs them
            // before it sees createdNew false and exits; initialOwner true makes this process the
            // owner when the name is new.
            mutex = new System.Threading.Mutex(true, "ExportSystemInfo", out bool createdNew);
            if (!createdNew)
            {
                Log("ExportSystemInfo 已經在運行中。");
                return;
            }

            // Index 0 becomes the model name and index 1 the serial; with fewer than two entries
            // both stay empty, and the file name below then begins with just the timestamp.
            string[] productInfo = SysInfo.GetProductInfo();
            if (productInfo != null && productInfo.Length >= 2)
            {
                ModelName = productInfo[0];
                ProductSerialNumber = productInfo[1];

                string NB_Registry = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\" + str_Series + @"\NB";
                // When the series NB key holds a product_sn that differs from the serial just
                // read, both are kept, joined by a line break, so the Serial Number entry spans
                // two lines; an equal value is not repeated.
                if (Registry.GetValue(NB_Registry, "product_sn", null) != null)
                {
                    string tmpStr = Registry.GetValue(NB_Registry, "product_sn", "").ToString();
                    if (tmpStr != ProductSerialNumber)
                        ProductSerialNumber = ProductSerialNumber + "\r\n" + tmpStr;
                }
            }

            OSName = SysInfo.GetOsInfo();

            // The M series SystemInfo key is read here whichever series was detected; a value of
            // "ERROR" or an empty string falls back to SysInfo.GetPartialProductKey.
            OSProductKey = SharedData.API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\SystemInfo", "OS_Product_Key", "") as string;
            if (OSProductKey == "ERROR" || OSProductKey == "")
                OSProductKey = SysInfo.GetPartialProductKey();
            HDIVersion = SysInfo.GetHdiVersion();

            // Only for the S series is the HDI version also written through the pipe server into
            // the fixed S SystemInfo key.
            if (str_Series == "PELRAVEL Center S")
            {
                SetRegister(str__NB_registry, "HDIVersion", HDIVersion);

            }

            string[] biosInfo = SysInfo.GetBiosInfo();
            if (biosInfo != null && biosInfo.Length >= 3)
            {
                BiosReleaseVersion = biosInfo[0];
                BiosReleaseDate = biosInfo[2];

                // Keeps the first eight characters and inserts separators at 6 before 4, so the
                // first insert does not shift the second position. For example
                // "20230415120000.000000+000" becomes "20230415", then "202304/15", then
                // "2023/04/15". A value of eight characters or fewer is kept as it is.
                if (BiosReleaseDate.Length > 8)
                {
                    BiosReleaseDate = BiosReleaseDate.Substring(0, 8);
                    BiosReleaseDate = BiosReleaseDate.Insert(6, "/").Insert(4, "/");
                }
            }
            
            bool isSuccess = false;
            // Both the success flag and a non-null buffer are required before the EC version is
            // decoded.
            byte[]  data = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_EC(out isSuccess);
            if (isSuccess )
            {

                if (data != null)
                {
                    Log("ec_ram=" + data.ToString());
                    Console.WriteLine("ec_ram=" + data.ToString());
                    ECVersion = Encoding.UTF8.GetString(data);
                    // The bytes are decoded as UTF-8 and the first character is dropped, so a
                    // buffer decoding to "XABC" leaves "ABC".
                    ECVersion =  ECVersion.Substring(1,ECVersion.Length-1);
                }

            }
            string publicDesktopPath = GetPublicDesktopPath();
            // 構建完整的文件路徑
            Log("publicDesktopPath = " + publicDesktopPath);
            // Makes sure the folder exists; CreateFolder logs and returns false on failure, and
            // that result is not checked here.
            CreateFolder(publicDesktopPath);
            // Spaces in the model name become underscores and a 14-digit local timestamp goes in
            // parentheses; for example, model "Model X" gives "Model_X(", then the timestamp, then
            // ").txt " exactly as written here.
            string fileName = ModelName.Replace(" ", "_") + "(" + DateTime.Now.ToString("yyyyMMddHHmmss") + ").txt ";
            string filePath = Path.Combine(publicDesktopPath, fileName);
            Log("filePath = " + filePath);

            // 使用 StreamWriter 寫入文本文件
            Log("Start StreamWriter");
            // append false replaces any file of the same name. exportInfo runs inside the writer's
            // scope, so the file is created even when building the report throws; that exception
            // is logged, and the file is left without report text.
            using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                try
                {

                    writer.WriteLine(exportInfo());
                    Log("Finish Write Info");

                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }
            }

            // 檢查文件是否存在，然後打開檔案所在的文件夾並選中該文件
            if (File.Exists(filePath))
            {
                // Opens Explorer with the new file selected; the path is wrapped in quotes so that
                // spaces in it survive argument parsing.
                Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
            }




        }



        /// <summary>
        /// 輸出系統資訊
        /// </summary>
        /// <returns></returns>
        private static string exportInfo()
        {
            // Builds the whole report in one StringBuilder from the static fields and from live
            // queries. Every section except Windows Hotfix has its own try, so a failure drops
            // only that section or its remaining part. An exception from the hotfix query leaves
            // exportInfo entirely. ApplicationList_DisPlayName, set in the installed-programs
            // section, is the name column width for every later table.
            Log("Start exportInfo");
            string item = "";
            // Label column width: each "Label:" is right-padded with spaces to 30 characters so
            // that all values start in the same column.
            int padCnt = 30;
            StringBuilder info = new StringBuilder();
            info.Append("------------------" + Environment.NewLine + "System Information" + Environment.NewLine + "------------------" + Environment.NewLine);

            item = "Serial Number:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + ProductSerialNumber + Environment.NewLine);

            item = "Product Name:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + ModelName + Environment.NewLine);

            item = "OS:";
            item = item.PadRight(padCnt, ' ');
            item += OSName;
            // DisplayVersion (Win 10 20H2 以前的 OS 會沒有 DisplayVersion 這個值)
            if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "DisplayVersion", null) != null)
                item = item + " Ver." + Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "DisplayVersion", null).ToString();
            // OS build (Major.Minor)
            string build = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "CurrentBuild", "").ToString();
            // build is reused by the security-level section below; when CurrentBuild is empty, the
            // build suffix is left out. With DisplayVersion "21H2", build "22000" and UBR 1, the
            // OS line ends with " Ver.21H2(OS build 22000.1)".
            if (!"".Equals(build))
            {
                item = item + "(OS build " + build;
                // OS build (Revision)
                if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "UBR", null) != null)
                    item = item + "." + Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "UBR", null).ToString();

                item = item + ")";
            }
            info.Append(item + Environment.NewLine);

            item = "Windows Product Key:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + OSProductKey + Environment.NewLine);

            item = "HDI Build:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + HDIVersion + Environment.NewLine);

            item = "BIOS Version:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + BiosReleaseVersion + Environment.NewLine);

            item = "BIOS Release Date:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + BiosReleaseDate + Environment.NewLine);

            item = "EC Version:";
            item = item.PadRight(padCnt, ' ');
            info.Append(item + ECVersion + Environment.NewLine);

            Log("Start CUP");
            //cpu
            string cpu_info = "";
            try
            {
                // One CPU line is written for each Win32_Processor instance with a non-empty Name;
                // any WMI failure is swallowed silently and leaves no CPU line.
                using (ManagementObjectSearcher cpu_searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject mo in cpu_searcher.Get())
                    {
                        cpu_info = Convert.ToString(mo["Name"]);

                        if (!string.IsNullOrEmpty(cpu_info))
                        {
                            item = "CPU:";
                            item = item.PadRight(padCnt, ' ');

                            info.Append(item + cpu_info + Environment.NewLine);
                        }
                    }
                }
            }
            catch { }


            Log("Start Get Memory information");
            //memory
            item = "Memory:";
            item = item.PadRight(padCnt, ' ');
            try
            {
                // Per-module lines are collected first and appended after the total, because the
                // total line needs the sum over all modules.
                List<string> MemoryList = new List<string>();

                //byte
                ulong mem_capacity = 0;
                int mem_cnt = 0;
                using (ManagementObjectSearcher mem_searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementObject mo in mem_searcher.Get())
                    {
                        string tmpStr = "";
                        // Each module line starts with 30 spaces so it lines up under the value
                        // column of the Memory line.
                        tmpStr = tmpStr.PadRight(padCnt, ' ');

                        //CAPACITY
                        string tempCapacity = Convert.ToString(mo["Capacity"]);
                        ulong tmpMemCapacity = 0;
                        if (ulong.TryParse(tempCapacity, out tmpMemCapacity))
                        {
                            // Bytes become megabytes by integer division, so any remainder below
                            // one megabyte is dropped. For example, 17179869184 bytes gives 16384
                            // MB, which is at least 10240 and so prints as "16 GB", while
                            // 8589934592 bytes prints "8192 MB".
                            tmpMemCapacity = (ulong)Math.Ceiling((double)(tmpMemCapacity / 1048576));
                            if (tmpMemCapacity >= 10240)
                            {
                                ulong giga = (ulong)Math.Ceiling((double)(tmpMemCapacity / 1024));
                                tempCapacity = giga + " GB";
                            }
                            else
                            {
                                tempCapacity = tmpMemCapacity + " MB";
                            }

                            // Only modules whose Capacity parsed add to the total, which is kept
                            // in MB.
                            mem_capacity = mem_capacity + tmpMemCapacity;
                        }

                        //SMBIOSMemoryType
                        int memoryType = 0;
                        try
                        {
                            // SMBIOSMemoryType is preferred; MemoryType is read only when
                            // converting the first property throws, and a null property converts
                            // to 0 without throwing.
                            memoryType = Convert.ToInt32(mo["SMBIOSMemoryType"]);
                        }
                        catch
                        {
                            memoryType = Convert.ToInt32(mo["MemoryType"]);
                        }
                        string type = "";
                        // The listed codes from 20 to 35 map to DDR generation names. Other codes
                        // from 1 to 19, plus 23, 25, 27 and 28, print "non-DDR memory", and
                        // anything else, including 0, leaves the type empty.
                        switch (memoryType)
                        {
                            case 20:
                                type = "DDR";
                                break;
                            case 21:
                                type = "DDR2";
                                break;
                            case 22:
                                type = "DDR2 FB-DIMM";
                                break;
                            case 24:
                                type = "DDR3";
                                break;
                            case 26:
                                type = "DDR4";
                                break;
                            case 29:
                                type = "LPDDR3";
                                break;
                            case 30:
                                type = "LPDDR4";
                                break;
                            case 34:
                                type = "DDR5";
                                break;
                            case 35:
                                type = "LPDDR5";
                                break;
                            default:
                                if (memoryType >= 1 && memoryType <= 19 || memoryType == 23 || memoryType == 25 || memoryType == 27 || memoryType == 28)
                                    type = "non-DDR memory";
                                else
                                    type = "";
                                break;
                        }

                        //ConfiguredClockSpeed
                        mem_cnt = Convert.ToInt32(mo["ConfiguredClockSpeed"]);

                        //Manufacturer
                        string tempManufacturer = Convert.ToString(mo["Manufacturer"]);
                        //PartNumber
                        string tempPartNumber = Convert.ToString(mo["PartNumber"]);

                        // Example module line: 30 spaces, then " - 16 GB, DDR4-3200, " followed by
                        // manufacturer and part number; mem_cnt holds the configured clock speed
                        // read just above.
                        tmpStr = tmpStr + " - " + tempCapacity + ", " + type + "-" + mem_cnt + ", " + tempManufacturer + " " + tempPartNumber + Environment.NewLine;
                        MemoryList.Add(tmpStr);
                    }
                }

                string str_capacity = "";
                // The total uses the same 10240 MB threshold but real division with up to two
                // decimals: 12800 MB prints "12.5 GB", 16384 + 16384 MB prints "32 GB", and 8192
                // MB stays "8192 MB".
                if (mem_capacity >= 10240)
                {
                    double giga = (double)(mem_capacity) / 1024;
                    str_capacity = giga.ToString("0.##") + " GB";
                }
                else
                {
                    str_capacity = mem_capacity + " MB";
                }

                item = item + str_capacity + Environment.NewLine;

                // Each module line already ends in a line break, so the lines are joined with no
                // separator.
                item += string.Join("", MemoryList.ToArray());
            }
            catch { }
            info.Append(item);


            //GPU
            string adapterName = "";
            try
            {
                // Every DXGI adapter except the software Microsoft Basic Render Driver gets a
                // Graphics line with its dedicated video memory in MB; for example 4294967296
                // bytes prints "4096 MB", and fractional results keep their decimals.
                using (SharpDX.DXGI.Factory1 factory = new SharpDX.DXGI.Factory1())
                {
                    for (int i = 0; i < factory.Adapters.Length; i++)
                    {
                        AdapterDescription descri = factory.Adapters[i].Description;
                        if (!descri.Description.Contains("Microsoft Basic Render Driver"))
                        {
                            //raw value - byte
                            double val = (long)descri.DedicatedVideoMemory;
                            //MB
                            double val1 = val / 1024.0 / 1024.0;
                            // adapterName ends up holding the last listed adapter's description.
                            // The disk section below writes lines only when it is non-empty, so
                            // with no qualifying adapter, or when this block fails before any
                            // adapter, no Disk lines appear.
                            adapterName = descri.Description;
                            item = "Graphics:";
                            item = item.PadRight(padCnt, ' ') + adapterName;
                            item = item + ", " + val1.ToString() + " MB";

                            info.Append(item + Environment.NewLine);
                        }
                    }
                }
            }
            catch { }

            //Vbios
            item = "VBIOS Version:";
            item = item.PadRight(padCnt, ' ');
            string VBiosVersion = SysInfo.GetVBiosVersion();

            try
            {
                // Only the text before the first comma is shown; with no comma IndexOf returns -1,
                // Substring throws, and the catch appends the whole string instead.
                info.Append(item + VBiosVersion.Substring(0, VBiosVersion.IndexOf(',')) + Environment.NewLine);
            }
            catch
            {
                info.Append(item + VBiosVersion + Environment.NewLine);
            }

            //disk
            try
            {
                Log("Get Physical Disk Drive information");

                // MSFT_PhysicalDisk in the Storage namespace is tried first; any exception
                // switches to the MSFT_Disk query in the catch, and disk lines appended before the
                // failure remain in the report.
                using (ManagementObjectSearcher PhysicalDisk_searcher = new ManagementObjectSearcher("root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_PhysicalDisk"))
                {
                    foreach (ManagementObject mo in PhysicalDisk_searcher.Get())
                    {
                        string prefix = Convert.ToString(mo["Manufacturer"]).Trim();
                        string Model = Convert.ToString(mo["Model"]);
                        ushort BusType = Convert.ToUInt16(mo["BusType"]);
                        ushort MediaType = Convert.ToUInt16(mo["MediaType"]);
                        string MediaTypeStr = "HDD";
                        // MediaType 4 is the only value printed as SSD; every other value,
                        // including an absent one that converts to 0, prints HDD.
                        if (MediaType == 4) MediaTypeStr = "SSD";
                        string Size = Convert.ToString(mo["Size"]);
                        ulong tmpSize = 0;
                        if (ulong.TryParse(Size, out tmpSize))
                        {
                            tmpSize = (ulong)Math.Ceiling((double)(tmpSize / 1048576));
                        }
                        // Sizes follow the same MB and GB rule as the memory total: 512110190592
                        // bytes is 488386 MB, which is at least 10240, so it prints "476.94 GB". A
                        // Size that does not parse leaves tmpSize at 0 and prints "0 MB".
                        if (tmpSize >= 10240)
                        {
                            double giga = (double)(tmpSize) / 1024;
                            Size = giga.ToString("0.##") + " GB";
                        }
                        else
                        {
                            Size = tmpSize + " MB";
                        }

                        if (!string.IsNullOrEmpty(adapterName))
                        {
                            item = "Disk:";
                            item = item.PadRight(padCnt, ' ');
                            // The manufacturer and a trailing space are added only when the
                            // trimmed manufacturer is non-empty, so a blank one does not leave a
                            // double space before the model.
                            info.Append(item + MediaTypeStr + ", " + (String.IsNullOrEmpty(prefix) ? "" : prefix + " ") + Model + ", " + Size + Environment.NewLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                try
                {
                    Log("Get Disk Drive information");
                    using (ManagementObjectSearcher Disk_searcher = new ManagementObjectSearcher("root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_Disk"))
                    {
                        foreach (ManagementObject mo in Disk_searcher.Get())
                        {
                            string prefix = Convert.ToString(mo["Manufacturer"]).Trim();
                            string Model = Convert.ToString(mo["Model"]);
                            ushort BusType = Convert.ToUInt16(mo["BusType"]);
                            string Size = Convert.ToString(mo["Size"]);
                            ulong tmpSize = 0;
                            if (ulong.TryParse(Size, out tmpSize))
                            {
                                tmpSize = (ulong)Math.Ceiling((double)(tmpSize / 1048576));
                            }
                            if (tmpSize >= 10240)
                            {
                                double giga = (double)(tmpSize) / 1024;
                                Size = giga.ToString("0.##") + " GB";
                            }
                            else
                            {
                                Size = tmpSize + " MB";
                            }

                            if (!string.IsNullOrEmpty(adapterName))
                            {
                                item = "Disk:";
                                item = item.PadRight(padCnt, ' ');
                                // The fallback class gives no media type, so these lines have an
                                // empty first field right after the label.
                                info.Append(item + ", " + (String.IsNullOrEmpty(prefix) ? "" : prefix + " ") + Model + ", " + Size + Environment.NewLine);
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Log("Get Disk Drive information Fail");
                    // A second failure is logged and also written to the console; the report then
                    // has no Disk lines from the fallback.
                    Console.WriteLine("備用查詢也失敗: " + ex2.Message);
                }

            }

            //nic

            Log("Get Network adapter information");

            try
            {
                using (ManagementObjectSearcher nic_searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapter"))
                {
                    foreach (ManagementObject mo in nic_searcher.Get())
                    {
                        string PhysicalAdapter = Convert.ToString(mo["PhysicalAdapter"]);
                        string ProductName = Convert.ToString(mo["ProductName"]);
                        // An adapter is listed when WMI marks it physical (compared
                        // case-insensitively) or when its ProductName contains one of three vendor
                        // substrings. Null properties convert to empty strings and simply fail
                        // both tests.
                        if (PhysicalAdapter.Equals("True", StringComparison.OrdinalIgnoreCase) || ProductName.Contains("Intel") || ProductName.Contains("Killer") || ProductName.Contains("Qualcomm"))
                        {
                            item = "Network:";
                            item = item.PadRight(padCnt, ' ');
                            info.Append(item + ProductName + Environment.NewLine);
                        }
                    }
                }
            }
            catch (Exception nic_error)
            {
                Log(nic_error.ToString());
            }
            Log("Get ECO type information");




            try
            {
                //eco
                item = "Win32 SHIFT mode:";
                item = item.PadRight(padCnt, ' ');

                // A Shift value under a fixed vendor key is printed as it is; when the value is
                // missing, "Unsupportive" is printed instead.
                if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dragon Center\", "Shift", null) != null)
                    info.Append(item + Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dragon Center\", "Shift", null).ToString() + Environment.NewLine);
                else
                    info.Append(item + "Unsupportive" + Environment.NewLine);

                item = "Power Plan:";
                item = item.PadRight(padCnt, ' ');

                // Win32_PowerPlan lives in the root\CIMV2\power namespace; only the plan whose
                // IsActive is true is printed, as its InstanceID followed by its ElementName. A
                // failure here still keeps the Shift line already appended.
                ManagementObjectSearcher eco_searcher1 = new ManagementObjectSearcher("root\\CIMV2\\power", "SELECT * FROM Win32_PowerPlan");
                foreach (ManagementObject mo in eco_searcher1.Get())
                {
                    if (Convert.ToBoolean(mo["IsActive"].ToString()))
                    {
                        info.Append(item + mo["InstanceID"].ToString() + " " + mo["ElementName"].ToString() + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                Log("[ERROR]: " + ex.Message);
            }


            //user scenario
            Log("Get User Scenario information");


            try
            {
                item = "UWP User Scenario:";
                item = item.PadRight(padCnt, ' ');
                // Both paths depend on str_Series, so when that series key has no Mode value the
                // line reads "None".
                string path1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_Series + @"\Component\Base Module\User Scenario";
                string path2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\PELRAVEL\" + str_Series + @"\Component\Base Module";
                if (Registry.GetValue(path1, "Mode", null) != null)
                {
                    string mode = Registry.GetValue(path1, "Mode", "0").ToString();
                    string str = "";
                    switch (mode)
                    {
                        case "1":
                            str = "Extreme Performance";
                            break;
                        case "2":
                            str = "Balanced";
                            break;
                        case "3":
                            str = "Silent";
                            break;
                        case "4":
                            str = "Super Battery";
                            break;
                        case "5":
                            str = "User";
                            break;
                    }

                    // Example: Mode "2" with intelligent "1", plus Performance "2" and Fan "0"
                    // under 2_Scenario, produces "Balanced (Smart Auto), Performance: Medium, Fan:
                    // Auto". Codes not listed add nothing, so an unknown Mode can leave the text
                    // empty.
                    switch (Registry.GetValue(path1, "intelligent", "0").ToString())
                    {
                        case "1":
                            str += " (Smart Auto)";
                            break;
                        case "2":
                            str += " (ACA)";
                            break;
                    }

                    // The per-scenario subkey is named after the raw Mode string; for example,
                    // Mode "3" is read from the Base Module\3_Scenario subkey.
                    path2 = path2 + @"\" + mode + "_Scenario";

                    if (Registry.GetValue(path2, "Performance", null) != null)
                    {
                        string tmp = Registry.GetValue(path2, "Performance", "0").ToString();
                        switch (tmp)
                        {
                            case "0":
                                str += ", Performance: Turbo";
                                break;
                            case "1":
                                str += ", Performance: Hight";
                                break;
                            case "2":
                                str += ", Performance: Medium";
                                break;
                            case "3":
                                str += ", Performance: Low";
                                break;
                        }
                    }

                    if (Registry.GetValue(path2, "Fan", null) != null)
                    {
                        string tmp = Registry.GetValue(path2, "Fan", "0").ToString();
                        switch (tmp)
                        {
                            case "0":
                                str += ", Fan: Auto";
                                break;
                            case "1":
                                str += ", Fan: Advanced";
                                break;
                            case "2":
                                str += ", Fan: CoolerBoost";
                                break;
                        }
                    }

                    info.Append(item + str + Environment.NewLine);
                }
                else
                    info.Append(item + "None" + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            // gpu switch
            Log("Get Graphic Switch information");

            try
            {
                item = "Graphic Switch:";
                item = item.PadRight(padCnt, ' ');
                // Unlike the User Scenario section, this one always reads the base series key,
                // whatever str_Series is.
                string gpu_path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center\Component\Base Module\GeneralSetting";

                // GPUswitchSP "1" selects the newer scheme. It requires the NB key's
                // IsCurrentProcessAdmin to read "True" and GPU_Switch_Support to be "1";
                // GPUswitchST 0, 1 or 2 then names the mode, and any other value adds no line. A
                // missing value in this branch throws on ToString, which is logged, and no Graphic
                // Switch line is written.
                if (Registry.GetValue(gpu_path, "GPUswitchSP", null) != null && Registry.GetValue(gpu_path, "GPUswitchSP", null).ToString() == "1")
                {
                    if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center\NB", "IsCurrentProcessAdmin", null).ToString() != "True")
                        info.Append(item + "Unsupportive" + Environment.NewLine);
                    else
                    {
                        if (Registry.GetValue(gpu_path, "GPU_Switch_Support", null).ToString() == "1")
                        {
                            string gpumode = Registry.GetValue(gpu_path, "GPUswitchST", null).ToString();
                            switch (gpumode)
                            {
                                case "0":
                                    info.Append(item + "MSHybrid Graphics" + Environment.NewLine);
                                    break;
                                case "1":
                                    info.Append(item + "Discrete Graphics" + Environment.NewLine);
                                    break;
                                case "2":
                                    info.Append(item + "Integrated Graphics" + Environment.NewLine);
                                    break;
                            }
                        }
                        else
                            info.Append(item + "Unsupportive" + Environment.NewLine);
                    }

                }
                else
                {
                    // Older scheme: both values must exist and support must be "1"; then
                    // GPU_Switch "1" prints discrete, and any other value prints hybrid.
                    if (Registry.GetValue(gpu_path, "GPU_Switch", null) != null && Registry.GetValue(gpu_path, "GPU_Switch_Support", null) != null)
                    {
                        if (Registry.GetValue(gpu_path, "GPU_Switch_Support", null).ToString() == "1")
                        {
                            if (Registry.GetValue(gpu_path, "GPU_Switch", null).ToString() == "1")
                            {
                                info.Append(item + "Discrete Graphics" + Environment.NewLine);
                            }
                            else
                            {
                                info.Append(item + "MSHybrid Graphics" + Environment.NewLine);
                            }
                        }
                        else
                            info.Append(item + "Unsupportive" + Environment.NewLine);
                    }
                    else
                        info.Append(item + "Unsupportive" + Environment.NewLine);
                }

            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            //windows security level
            Log("Get Windows security level information");

            try
            {
                // Only two builds get a Security Level 2 line; any other build, or an empty one,
                // adds nothing.
                if (!"".Equals(build))
                {
                    switch (build)
                    {
                        case "22000"://win11 21H2
                            item = "Security Level 2:";
                            item = item.PadRight(padCnt, ' ');
                            string path_win11 = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity\";
                            // For build 22000, support is inferred from both values existing under
                            // that key; their contents are not checked.
                            if (Registry.GetValue(path_win11, "Enabled", null) != null && Registry.GetValue(path_win11, "WasEnabledBy", null) != null)
                                info.Append(item + "Supportive" + Environment.NewLine);
                            else
                                info.Append(item + "Unsupportive" + Environment.NewLine);
                            break;
                        case "22621":
                            // For build 22621, the answer comes from the HDI text split on '-': it
                            // is Unsupportive when the second field contains "M5" and the third
                            // starts with 'Z'. For example "AB-M5C-Z12" gives "AB", "M5C" and
                            // "Z12", so Unsupportive. With fewer than three fields an
                            // IndexOutOfRangeException is logged and no line is written.
                            string[] hdi = HDIVersion.Replace(Environment.NewLine, " ").Split('-');
                            item = "Security Level 2:";
                            item = item.PadRight(padCnt, ' ');

                            info.Append(item + ((hdi[1].Contains("M5") && hdi[2].IndexOf("Z") == 0) ? "Unsupportive" : "Supportive") + Environment.NewLine);
                            break;
                        default:

                            break;
                    }
                }


            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }





            Log("Get Installed application list");

            //Installed application
            int ApplicationList_DisPlayName = 0;
            try
            {
                // One pass finds the longest DisplayName and splits the list. Names accepted by
                // CompareFAEListDriverName go to installedAppFAE and are printed first, the rest
                // after, each block sorted by DisplayName.
                List<UC_SystemInfo.Resources.Driver> installedApp = new List<UC_SystemInfo.Resources.Driver>();
                List<UC_SystemInfo.Resources.Driver> installedAppFAE = new List<UC_SystemInfo.Resources.Driver>();
                foreach (UC_SystemInfo.Resources.Driver app in SysInfo.GetInstalledApplicationList())
                {
                    if (app.DisplayName.Length > ApplicationList_DisPlayName)
                        ApplicationList_DisPlayName = app.DisplayName.Length;
                    if (UC_SystemInfo.Resources.Cfunction.CompareFAEListDriverName(app.DisplayName))
                        installedAppFAE.Add(app);
                    else
                        installedApp.Add(app);
                }
                // Column width is the longest name plus 40, so a longest name of 35 characters
                // gives 75. The same width is reused by the Device Manager, hotfix, UWP and
                // extension-driver tables. If this section fails before this line, the width stays
                // at whatever the scan had reached, 0 at worst.
                ApplicationList_DisPlayName += 40;

                info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Programs and Features" + Environment.NewLine + "---------------------" + Environment.NewLine);
                //sort
                installedAppFAE.Sort((x, y) => x.DisplayName.CompareTo(y.DisplayName));
                foreach (UC_SystemInfo.Resources.Driver dri in installedAppFAE)
                {
                    // Each row holds the name padded to the shared width, the version padded to 25
                    // characters, and the install date.
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayName, false, ApplicationList_DisPlayName, ' '));
                    info.Append(" , ");
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayVersion, false, 25, ' '));
                    info.Append(" , ");
                    info.Append(dri.InstallDate + Environment.NewLine);
                }

                //sort
                installedApp.Sort((x, y) => x.DisplayName.CompareTo(y.DisplayName));
                foreach (UC_SystemInfo.Resources.Driver dri in installedApp)
                {
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayName, false, ApplicationList_DisPlayName, ' '));
                    info.Append(" , ");
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayVersion, false, 25, ' '));
                    info.Append(" , ");
                    info.Append(dri.InstallDate + Environment.NewLine);
                }

            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            //dm
            Log("Get Device Manager Info");

            try
            {
                List<PnPSignedDriver> _list_dri = SysInfo.GetPnPSignedDriverList(false);
                // The header and table are omitted entirely when the driver list is empty.
                if (_list_dri.Count > 0)
                {
                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Device Manager Info" + Environment.NewLine + "---------------------" + Environment.NewLine);

                    //sort
                    _list_dri.Sort((x, y) => x.DeviceClass.CompareTo(y.DeviceClass));
                    string device_class = "";
                    foreach (PnPSignedDriver dri in _list_dri)
                    {
                        if (!string.IsNullOrEmpty(dri.DriverVersion))
                        {
                            if (device_class != dri.DeviceClass)
                            {
                                device_class = dri.DeviceClass;
                                info.Append(dri.DeviceClass + Environment.NewLine);
                            }
                            // Rows are indented two spaces under their class header and show
                            // FriendlyName, or Description when FriendlyName is empty.
                            info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("  " + ((String.IsNullOrEmpty(dri.FriendlyName)) ? dri.Description : dri.FriendlyName), false, ApplicationList_DisPlayName, ' '));
                            info.Append(" , ");
                            info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DriverVersion, false, 25, ' '));
                            info.Append(" , ");
                            info.Append(dri.InstallDate + Environment.NewLine);

                            // ExtendedConfigurationIds adds an extra line only when it is not an
                            // empty string.
                            if (dri.ExtendedConfigurationIds != "")
                            {
                                info.Append("ExtendedConfigurationIds = " + dri.ExtendedConfigurationIds + Environment.NewLine);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            //Intel® Smart Sound Technology (Intel® SST) OED
            Log("Start Get Intel® Smart Sound Technology (Intel® SST) OED Libraries Extension");

            try
            {
                // 要尋找的關鍵字
                string searchKeyword = "Intel® Smart Sound Technology (Intel® SST) OED Libraries Extension";

                // 指定要搜尋的資料夾
                string[] allInfFiles = System.IO.Directory.GetFiles(@"C:\Windows\INF", "*.inf", SearchOption.AllDirectories);

                // 查找包含關鍵字的檔案
                string INFFile = null;
                // Every .inf under the folder and its subfolders is read in full until the first
                // one that contains the keyword; a read error anywhere ends this section silently
                // because its catch is empty.
                foreach (var file in allInfFiles)
                {
                    string content = File.ReadAllText(file);
                    if (content.Contains(searchKeyword))
                    {
                        INFFile = file;
                        break;
                    }
                }

                if (INFFile != null)
                {
                    // 讀取檔案內容
                    string fileContent = File.ReadAllText(INFFile);
                    // 使用正則表達式尋找 "DriverVer"
                    Match match = Regex.Match(fileContent, @"DriverVer\s*=\s*(.*?)(?:\r\n|\n)");

                    if (match.Success)
                    {
                        string driverVersion = match.Groups[1].Value.Trim();
                        info.Append(searchKeyword + " : " + driverVersion + Environment.NewLine);
                    }
                    else
                    {
                        Log("DriverVer not found in the .inf file.");
                    }
                }
                else
                {
                    Log("No .inf file found containing the keyword: " + searchKeyword);
                }
            }
            catch (Exception)
            {

            }

            //device problem
            Log("Get Device Manager problem list");

            try
            {
                List<PnPEntity> problemList = SysInfo.GetPnPEntity_ProblemList();
                if (problemList.Count > 0)
                {
                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Problem devices" + Environment.NewLine + "---------------------" + Environment.NewLine);
                    foreach (PnPEntity problem in problemList)
                    {
                        // Problem rows use fixed widths of 70 and 90 rather than the computed
                        // column width, followed by the ConfigManagerErrorCode; the section is
                        // omitted when the list is empty.
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("  " + problem.Caption, false, 70, ' '));
                        info.Append(" , ");
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(problem.DeviceID, false, 90, ' '));
                        info.Append(" , ");
                        info.Append(problem.ConfigManagerErrorCode + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            //win hotfix
            Log("Get Windows Hotfix");

            // Unlike the other sections, this header and query sit outside any try. A WMI failure,
            // or a null HotFixID or Description, leaves exportInfo, and Main's catch then logs it
            // without writing the report.
            info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Windows Hotfix" + Environment.NewLine + "---------------------" + Environment.NewLine);
            using (ManagementObjectSearcher winHot_searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_QuickFixEngineering"))
            {
                foreach (ManagementObject mo in winHot_searcher.Get())
                {
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(mo["HotFixID"].ToString(), false, ApplicationList_DisPlayName, ' '));
                    info.Append(" , ");
                    info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(mo["Description"].ToString(), false, 20, ' '));
                    info.Append(" , ");
                    try
                    {
                        info.Append(Convert.ToDateTime(mo["InstalledOn"]).ToString("yyyyMMdd") + Environment.NewLine);
                    }
                    catch
                    {

                    }
                }
            }

            //Windows Hotfix History
            Log("Get Windows Hotfix History");

            // The script comes from an embedded resource and is written next to the executable
            // under a System Info subfolder; if that folder is missing, the write throws and the
            // section is skipped after logging.
            string filepath = Application.StartupPath + "\\System Info\\WindowsHotfixHistory.ps1";
            try
            {
                if (File.Exists(filepath))
                {
                    // Deleted first because AppendAllText would otherwise add to an older copy of
                    // the script.
                    File.Delete(filepath);
                }
                File.AppendAllText(filepath, Properties.Resources.WindowsHotfixHistory);
                // ExecutionPolicy ByPass lets the script run whatever the machine's execution
                // policy is; the text returned by ProcessRun is what the parsing below works on.
                string result = UC_SystemInfo.Resources.Cfunction.ProcessRun("powershell.exe", "-ExecutionPolicy ByPass -File \"" + filepath + "\"");

                // Output is split on CRLF only, one element per output line.
                string[] lines = result.Split(new[] { "\r\n" }, StringSplitOptions.None);

                List<string> UpdateList = new List<string>();
                if (lines.Length > 0)
                {
                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Windows Hotfix History" + Environment.NewLine + "---------------------" + Environment.NewLine);

                    string tmpString = string.Empty;

                    // Lines starting with a space continue the current entry and are appended
                    // trimmed, with no separator; any other line starts a new entry and pushes the
                    // previous one into UpdateList. For example "A", "  b", "C" give the entry
                    // "Ab" and then start "C".
                    foreach (string line in lines)
                    {
                        if (line.IndexOf(' ') == 0)
                        {
                            tmpString += line.Trim();
                        }
                        else if (line.IndexOf(' ') != 0)
                        {
                            if (tmpString != "")
                            {
                                UpdateList.Add(tmpString);
                                tmpString = "";
                            }

                            tmpString = line.Trim();
                        }
                    }

                    tmpString = "";
                    // Only a repeat of the immediately preceding entry is skipped; the same text
                    // appearing further apart is printed again.
                    foreach (string s in UpdateList)
                        if (!tmpString.Equals(s))
                        {
                            info.Append(s + Environment.NewLine);
                            tmpString = s;
                        }


                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }
            finally
            {
                // The finally removes the script whether or not running it succeeded.
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }

            //OS Activation
            Log("Get OS activation status");

            info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "OS Activation" + Environment.NewLine + "---------------------" + Environment.NewLine);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "cscript.exe";
                // Runs slmgr.vbs /dli through cscript with //Nologo, working in the System folder,
                // and copies its standard output into the report unchanged.
                psi.Arguments = "//Nologo " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "slmgr.vbs") + " /dli";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
                psi.CreateNoWindow = true;

                using (Process process = Process.Start(psi))
                {
                    using (StreamReader streamReader = process.StandardOutput)
                    {
                        // ReadToEnd returns only once the script closes its output, so the whole
                        // text is captured before it is appended.
                        string output = streamReader.ReadToEnd();
                        info.Append(output + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            Log("Get UWP install list");
            //UWP install list
            try
            {
                List<UC_SystemInfo.Resources.Driver> UWPInstalledList = UC_SystemInfo.Resources.Cfunction.GetInstalledUWPList();
                if (UWPInstalledList.Count > 0)
                {
                    // Entries with an empty InstallDate print Cfunction.UWPInstallDate as
                    // yyyy/MM/dd instead.
                    string date = UC_SystemInfo.Resources.Cfunction.UWPInstallDate.ToString("yyyy/MM/dd");
                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "UWP" + Environment.NewLine + "---------------------" + Environment.NewLine);
                    foreach (UC_SystemInfo.Resources.Driver dri in UWPInstalledList)
                    {
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayName, false, ApplicationList_DisPlayName, ' '));
                        info.Append(" , ");
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(dri.DisplayVersion, false, 25, ' '));
                        info.Append(" , ");
                        if (dri.InstallDate == "")
                            info.Append(date + Environment.NewLine);
                        else
                            info.Append(dri.InstallDate + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
            }

            //FAE
            Log("Get monitor info for FAE");

            {//Panel
                // The panel line is built in one step, so a failure anywhere in it drops the whole
                // line. With no monitor found, panelname is empty and Remove(-3, 3) throws, which
                // the catch below turns into a log entry.
                try
                {
                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Panel Info" + Environment.NewLine + "---------------------" + Environment.NewLine);

                    // Called before the screen size and DPI are read, so those queries run in a
                    // DPI-aware process.
                    SetProcessDPIAware();
                    string panelResolution = PrimaryScreen.DESKTOP.Width.ToString() + " X " + PrimaryScreen.DESKTOP.Height.ToString();

                    string dpi_info = "";
                    try
                    {

                        // The system DPI over 96 is shown as a rounded percentage: 144 gives 150%
                        // and 120 gives 125%. If this call throws, the DpiX of a Graphics for the
                        // desktop window is used unrounded, so fractional values keep their
                        // decimals.
                        dpi_info = "DPI " + Math.Round(GetDpiForSystem() * 100.0000 / 96).ToString() + "%";

                    }
                    catch (Exception)
                    {
                        using (System.Drawing.Graphics dpi_info_g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                        {
                            dpi_info = "DPI " + (dpi_info_g.DpiX * 100.000f / 96).ToString() + "%";
                        }

                    }


                    //WMI screen refresh rate
                    System.Management.ManagementObjectSearcher search2 = null;
                    string pRR = "";
                    search2 = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController");
                    // When several controllers report a refresh rate, the last one read wins.
                    foreach (System.Management.ManagementObject mo2 in search2.Get())
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(mo2["CurrentRefreshRate"])))
                        {
                            pRR = Convert.ToString(mo2["CurrentRefreshRate"]) + "Hz";
                        }
                    }


                    //device name
                    {
                        string panelname = "";
                        search2 = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE pnpclass ='monitor'");
                        foreach (System.Management.ManagementObject mo in search2.Get())
                        {
                            // Each monitor adds its Caption plus the second backslash-separated
                            // part of its DeviceID, then " / ". For example DeviceID
                            // "DISPLAY\ABC1234\X" with caption "Generic Monitor" adds "Generic
                            // Monitor(ABC1234) / ", and the final separator is cut off before the
                            // line is appended.
                            panelname += Convert.ToString(mo["Caption"]) + "(" + Convert.ToString(mo["DeviceID"]).Split('\\')[1] + ")" + " / ";
                        }
                        search2.Dispose();
                        info.Append((panelname.Remove(panelname.Length - 3, 3) + ", " + panelResolution + ", " + pRR + ", " + dpi_info + Environment.NewLine));
                    }

                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }




                //HDR / True Color
                try
                {
                    // Only the S series reads TCPlus from its GeneralSetting key: 1, 2 or 3 prints
                    // the monitor profile, and anything else, including the "Null" default for a
                    // missing value, prints the not-supported line. Other series ask
                    // Cfunction.GetTrueColor instead. Any exception prints "True Color mode :
                    // Null" and is logged.
                    if (str_Series == "PELRAVEL Center S")
                    {
                        string True_Color_Mode = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center S\\Component\\Base Module\\GeneralSetting", "TCPlus", "Null").ToString();

                        if (True_Color_Mode == "1" || True_Color_Mode == "2" || True_Color_Mode == "3")
                        {

                            string colorSpace = UC_Main.MonitorProfile.GetMonitorProfile();

                            info.Append(("True Color mode:" + colorSpace + Environment.NewLine));
                        }
                        else
                        {
                            info.Append(("True Color mode not support" + Environment.NewLine));
                        }


                    }
                    else
                    {
                        info.Append(("True Color mode:" + UC_SystemInfo.Resources.Cfunction.GetTrueColor() + Environment.NewLine));
                    }
                }
                catch (Exception ex)
                {
                    info.Append(("True Color mode : Null" + Environment.NewLine));
                    Log("True color Error:" + ex.ToString());
                }

                Log("Start Check is Factory reset support");
                try
                {

                    // The echo is piped into diskpart so it runs list vol without an interactive
                    // prompt.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = "/c echo list vol | diskpart  ", // 使用 echo 命令并将其管道到 diskpart
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    Process process = new Process
                    {
                        StartInfo = startInfo
                    };

                    process.Start();
                    // Output is read to the end before WaitForExit, so the child cannot block on a
                    // full output pipe while this process waits for it.
                    string output1 = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();


                    item = "is Factory reset support : ";
                    item = item.PadRight(padCnt, ' ');
                    // Factory reset counts as supported when the volume list contains "bios_rvy"
                    // in any letter case; when diskpart lists nothing, the answer is N rather than
                    // an error.
                    if (Regex.IsMatch(output1, "bios_rvy", RegexOptions.IgnoreCase))
                    {
                        info.Append(item + "Y" + Environment.NewLine);
                        Log("Factory reset support : Y");
                    }
                    else
                    {
                        info.Append(item + "N" + Environment.NewLine);
                        Log("Factory reset support : N");
                    }
                }
                catch (Exception ex)
                {
                    Log("ex:" + ex.Message);
                }
                Log("Start Get Extension Driver Versions");
                try
                {
                    // Each extension driver gets a row in the shared column layout plus a
                    // FullString line; AppendLine followed by the extra NewLine leaves a blank
                    // line after it.
                    var drivers = ExtensionDriverReader.DeviceHelper.GetExtensionDriverVersions();

                    info.Append(Environment.NewLine + "---------------------" + Environment.NewLine + "Extension Driver List" + Environment.NewLine + "---------------------" + Environment.NewLine);
                    foreach (var driver in drivers)
                    {
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(driver.DeviceName, false, ApplicationList_DisPlayName, ' '));
                        info.Append(" , ");
                        info.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(driver.Version, false, 25, ' '));
                        info.Append(" , ");
                        info.Append(driver.Date + Environment.NewLine);

                        info.AppendLine("FullString: " + driver.FullString + Environment.NewLine);
                    }

                }
                catch (Exception ex)
                {
                    Log("ex:" + ex.Message);
                }
                Log("Finish Get Info");

                // The method's only return, placed inside the panel block's braces after the last
                // section.
                return info.ToString();
            }
        }
        /// <summary>
        /// 從 list 中取出配置文件(含GUID)的名稱
        /// </summary>
        /// <param name="output">list 功能的輸出</param>
        /// <param name="guid">方案的 GUID</param>
        /// <returns>如果有找到, 則回傳名稱; 否則回傳 null</returns>
        private static string GetSchemeNameFromList(string output, string guid)
        {
            // 正則表達式來匹配配置文件的 GUID 和名稱
            string pattern = @"\s*" + guid + @"\s*\(.*?\)";
            Match match = Regex.Match(output, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);

            if (match.Success)
            {
                // 提取配置文件名稱
                string schemeNamePattern = @"\((.*?)\)";
                Match schemeNameMatch = Regex.Match(match.Value, schemeNamePattern);
                if (schemeNameMatch.Success)
                {
                    return schemeNameMatch.Groups[1].Value.Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Appends one line, holding the local long time and then the text, to a per-day file named
        /// yyyy_MM_dd_Log.txt in a fixed folder under CommonApplicationData, using
        /// Encoding.Default. Each call reopens the file, and errors are swallowed so a failed write
        /// does not interrupt the caller.
        /// </summary>
        public static void Log(string str_text)
        {

            try
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                folder = folder + @"\MSI\NoteBook\ExportSystemInfo";
                CreateFolder(folder);
                File.AppendAllText(folder + @"\" + DateTime.Now.ToString("yyyy_MM_dd") + "_Log.txt", DateTime.Now.ToLongTimeString() + ",  " + str_text + Environment.NewLine, Encoding.Default);

            }
            catch
            {

            }
        }
        /// <summary>
        /// Returns true when the folder already exists or was created, and false after logging when
        /// creation throws.
        /// </summary>
        public static bool CreateFolder(string FolderPath)
        {
            try
            {
                // 若路径不存在，则创建文件夹
                if (Directory.Exists(FolderPath) == false)
                {
                    Directory.CreateDirectory(FolderPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log("CreateFolder :" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes a string value under HKEY_LOCAL_MACHINE through the pipe server. The root prefix
        /// is stripped because WriteRegistry takes the root as a separate argument, so
        /// str__NB_registry becomes a path starting with SOFTWARE\WOW6432Node. While disconnected
        /// it makes up to 6 connect attempts 100 ms apart, then attempts the write whether or not
        /// the connection came up. Any exception is only logged.
        /// </summary>
        public static void SetRegister(string Registry_Path, string Registry_Name, string Registry_Value)
        {
            try
            {
                Registry_Path = Registry_Path.Replace(@"HKEY_LOCAL_MACHINE\", "");
                int times = 0;
                while (!NamedPipeClientLib_Connected)
                {
                    NamedPipeClientLib_Connected = NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer();
                    if (times >= 5)
                    {
                        Log("[Error] SetRegister() fails.");
                        break;
                    }
                    times++;
                    Log("[Error] SetRegister() error, reconnect count: " + times.ToString());
                    System.Threading.SpinWait.SpinUntil(() => false, timeout: TimeSpan.FromMilliseconds(100));
                }
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, Registry_Path, Registry_Name, Registry_Value);
            }
            catch (Exception ex)
            {
                Log("[Error] Connect NamedPipeClientLib fails, Exception: " + ex.Message.ToString());
            }
        }



    }
}
