/*
 * Shows a machine's system details in a WPF control and can build a long plain-text report of
 * hardware, software and settings. When the control loads it fills its text boxes from system
 * helpers, the registry, WMI and a named-pipe service, and it keeps the OS, key, model, serial,
 * BIOS, EC and HDI values in fields so the report can reuse them without asking again. The export
 * button sets a registry flag through the pipe service and polls it until another party clears it,
 * while the main UI shows a waiting screen. The Back button and the Escape key both send the same
 * return message to the main UI. The report builder runs section by section; each section catches
 * its own errors, so one failure only drops that part.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UC_Interface;
using System.Threading;
using SharedData;
using System.Windows.Media;
using Microsoft.Win32;
using System.Management;
using System.IO;
using UC_SystemInfo.Properties;
using UC_SystemInfo.Resources;
using System.Linq;
using System.Xml;
using UC_Dynamic;
using NamedPipeClientLib;
using System.Drawing;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using Windows.Management.Deployment;
using System.Globalization;


namespace UC_SystemInfo
{
    /// <summary>
    /// Interaction logic for uc_main.xaml
    /// </summary>
    public partial class UC_Main : UserControl
    {
        /// <summary>
        /// Cached values set in UC_Main_Loaded and read again by exportInfo, so exportInfo gives
        /// empty fields for these if it runs before the control has loaded.
        /// </summary>
        private string ProductSerialNumber = "";
        private string ModelName = "";
        private string OSName = "";
        private string OSProductKey = "";
        private string HDIVersion = "";
        private string BiosReleaseVersion = "";
        private string BiosReleaseDate = "";
        private string ECVersion = "";
        /// <summary>
        /// Registry path for the version values (UWP_Version, SDK_Version) read directly with
        /// Registry.GetValue; it is written with the HKEY_LOCAL_MACHINE prefix that
        /// Registry.GetValue needs.
        /// </summary>
        private const string str_reg_NormeLor_Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";
        /// <summary>
        /// Subkey for the OS key cache and the Export_context flag; it is reached through
        /// SetRegister and GetRegister, which remove the root prefix before they send it over the
        /// pipe.
        /// </summary>
        private const string str_reg_SystemInfo_Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\SystemInfo";
        /// <summary>
        /// Static, so every instance of the control shares one listener; GetFWVversion asks it to
        /// search for devices and then reads its m_Version.
        /// </summary>
        private static TELBELIO.CalleRen.Core.Services.DeviceListener deviceListener = new TELBELIO.CalleRen.Core.Services.DeviceListener();
        public UC_Main()
        {
            LogWriter Log1 = new LogWriter();
            Log1.SetFilename("TTT.txt");
            Log1.WriteLine("Test");
            InitializeComponent();
            // The data work waits for Loaded, not the constructor, because it fills named XAML
            // elements and needs the theme and language resources in place.
            this.Loaded += new RoutedEventHandler(UC_Main_Loaded);
            this.IsKeyboardFocusWithinChanged += UC_Main_IsKeyboardFocusWithinChanged;
        }
        /// <summary>
        /// Shows the control button grid only while keyboard focus is inside this control. It uses
        /// Hidden, not Collapsed, so the grid keeps its layout space and the page does not move
        /// when focus leaves.
        /// </summary>
        private void UC_Main_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsKeyboardFocusWithin)
            {
                grid_control_button.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grid_control_button.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Fills every text box once per load and stores the values the report reuses. Order
        /// matters here: language and theme come first so the text boxes are already styled, and
        /// the cached fields must be set before exportInfo reads them.
        /// </summary>
        void UC_Main_Loaded(object sender, RoutedEventArgs e)
        {
            //語系判斷
            uint currentLCID = (uint)CultureInfo.CurrentUICulture.LCID;
            // The LCID is the numeric id of the current UI culture and picks the UC_Dynamic
            // resource set; the SharedData call after it localizes the shared resources
            // separately.
            UC_Dynamic.Localization.ChangeToSelectedLanguage(this, currentLCID);
            //SharedData的語系判斷
            SharedData.Localization.ChangeToCurrentUILanguage(this);

            string layoutPrefix = "Resx_Skin_";
            SharedData.API.CustomTheme theme = SharedData.API.GetTheme();
            // The layout name is the prefix plus the theme enum's name. It is switched only when
            // it differs from DataCenter.CurrentLayout, and that shared value is then updated so
            // later loads skip the work.
            string layout = layoutPrefix + theme.ToString();
            if (layout != DataCenter.CurrentLayout)
            {
                SharedData.Localization.ChangeToSelectedLayout(DataCenter.CurrentLayout, layout, this);
                DataCenter.CurrentLayout = layout;
            }

            //Windows OS賣的名稱，而不是build list的數字
            txt_OS.Text = OSName = UC_Dynamic.SysInfo.GetOsInfo();

            //Win key
            OSProductKey = GetRegister(str_reg_SystemInfo_Path, "OS_Product_Key");
            // GetRegister returns "" when the pipe call throws, and the check also covers the text
            // "ERROR". In either case the partial key comes from the OS and is written back, so
            // later loads read the cached copy.
            if (OSProductKey == "ERROR" || OSProductKey == "")
            {
                OSProductKey = UC_Dynamic.SysInfo.GetPartialProductKey();
                txt_WinKey.Text = OSProductKey;
                SetRegister(str_reg_SystemInfo_Path, "OS_Product_Key", OSProductKey);
            }
            else
            {
                txt_WinKey.Text = OSProductKey;
            }

            //EC Version
            bool bOK = false;
            // bOK reports success from the pipe-based WMI call. A null buffer is also rejected, so
            // the EC text box keeps its XAML default when the read fails.
            byte[] pData = NamedPipeClientLib.NativeNamedPipeClient.WMI2.Get_EC(out bOK);
            if (bOK && pData != null)
            {
                ECVersion = System.Text.Encoding.UTF8.GetString(pData);
                // Drops the first character of the decoded EC string; for example "Xabc" becomes
                // "abc". An empty decoded string would make Substring throw, because its length
                // would be -1.
                ECVersion = ECVersion.Substring(1, ECVersion.Length - 1);
                txt_EC_Version.Text = ECVersion;
            }

            //Model Name / Serial Number
            string[] sstemp = UC_Dynamic.SysInfo.GetProductInfo();
            // The helper's array is used as index 0 for model and index 1 for serial; neither its
            // length nor null is checked here.
            txt_Model_Name.Text = ModelName = sstemp[0];//Model name
            txt_ProductKey.Text = ProductSerialNumber = sstemp[1];//Sywtem sn(SerialNumber)

            //Bios Info            
            string[] ssBiosInfo = UC_Dynamic.SysInfo.GetBiosInfo();
            // Index 0 is the BIOS version and index 2 the release date, so three entries are
            // needed. A shorter or null array leaves both BIOS boxes and their cached fields
            // unchanged.
            if (ssBiosInfo != null && ssBiosInfo.Length >= 3)
            {
                txt_BIOS_Version.Text = BiosReleaseVersion = ssBiosInfo[0];
                BiosReleaseDate = ssBiosInfo[2];
                // Only a date string longer than 8 characters is reformatted. The first 8 digits
                // are kept, then slashes go in at index 6 first and index 4 second, so the earlier
                // insert does not shift the later one. Trace: "12345678xyz" becomes "12345678",
                // then "123456/78", then "1234/56/78". A string of 8 characters or fewer is shown
                // as is.
                if (BiosReleaseDate.Length > 8)
                {
                    BiosReleaseDate = BiosReleaseDate.Substring(0, 8);
                    BiosReleaseDate = BiosReleaseDate.Insert(6, "/").Insert(4, "/");
                }
                txt_Release_BIOS_Date.Text = BiosReleaseDate;
            }

            //HDI Build
            txt_HDI_Version.Text = HDIVersion = UC_Dynamic.SysInfo.GetHdiVersion();

            //UWP Build
            if (Registry.GetValue(str_reg_NormeLor_Path, "UWP_Version", null) != null)//PELRAVEL Center M Version
            {
                // The value is read a second time after the null check; a missing value leaves the
                // text box as it was.
                txt_UWP_Version.Text = Registry.GetValue(str_reg_NormeLor_Path, "UWP_Version", null).ToString();
            }

            //SDK Build
            if (Registry.GetValue(str_reg_NormeLor_Path, "SDK_Version", null) != null)//PELRAVEL Center M Version
            {
                // Same pattern as UWP_Version: read, check for null, then read again and convert
                // to text.
                txt_SDK_Version.Text = Registry.GetValue(str_reg_NormeLor_Path, "SDK_Version", null).ToString();
            }

            //FW version
            GetFWVversion();

            //Settings Build
            string str_tmp2 = GetInstalledGameBarWidgetVersion();
            // Shows either a four-part package version or the not-found message from
            // GetInstalledGameBarWidgetVersion.
            txt_QuickSettings_Version.Text = str_tmp2;

            // On the 8-inch model the control and its main grid are fixed at 1200 units high, as
            // the inline note explains.
            if (SharedData.API.Is8inchModel())
            {
                this.Height = 1200;//遊戲機的解析度有2400x1200，但因為文字說明太多，所以使用1200的解析度即可
                grid_SystemInfo_Main.Height = this.Height;
            }

            //清掉匯出註冊機碼
            if (GetRegister(str_reg_SystemInfo_Path, "Export_context") != "0")
                SetRegister(str_reg_SystemInfo_Path, "Export_context", "0");

        }
        /// <summary>
        /// Asks the shared device listener only while the firmware box is empty, so once a version
        /// is shown, later calls do no device search. An empty m_Version leaves the box empty, and
        /// the next call searches again.
        /// </summary>
        public bool GetFWVversion()
        {
            if (txt_FW_Version.Text == "")
            {
                deviceListener.FindDevices();
                txt_FW_Version.Text = deviceListener.m_Version;
            }
            return false;
        }
        /// <summary>
        /// Both this button and Escape in Object_PreviewKeyUp send the same UTF-8 message, leaving
        /// navigation to the main UI.
        /// </summary>
        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));

        }
        #region 共用函數
        /// <summary>
        /// Writes an HKLM value through the named-pipe service rather than the Registry API. The
        /// path must include the "HKEY_LOCAL_MACHINE\" prefix, because the root is passed
        /// separately as an enum and the prefix is removed here. It connects again on every call,
        /// and any exception is swallowed, so a failed write goes unreported.
        /// </summary>
        public static void SetRegister(string Registry_Path, string Registry_Name, string Registry_Value)
        {
            try
            {
                Registry_Path = Registry_Path.Replace("HKEY_LOCAL_MACHINE\\", "");
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                    Registry_Path, Registry_Name, Registry_Value);
            }
            catch { }
        }
        /// <summary>
        /// Read counterpart of SetRegister with the same prefix removal and a new connection each
        /// call. The result starts as "" and stays "" if anything throws; bOK is received but not
        /// checked, so the caller gets whatever ReadRegistry returned.
        /// </summary>
        public static string GetRegister(string Registry_Path, string Registry_Name)
        {
            string str = "";
            try
            {
                bool bOK = false;
                Registry_Path = Registry_Path.Replace("HKEY_LOCAL_MACHINE\\", "");
                NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
                str = NamedPipeClientLib.NativeNamedPipeClient.ReadRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE,
                    Registry_Path, Registry_Name, out bOK);
            }
            catch { }
            return str;
        }
        #endregion
        /// <summary>
        /// PreviewKeyUp is a tunneling event, so Escape is caught here even when a child element
        /// has focus.
        /// </summary>
        private void Object_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ReturnToMainUI"));
            }
        }

        /// <summary>
        /// Shows the main UI's waiting overlay first, then does the slow polling on a
        /// BackgroundWorker so the UI thread stays responsive. The completed handler hides the
        /// overlay again.
        /// </summary>
        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("ShowWaiting;;Scanning;"));
            BackgroundWorker bw_Export = new BackgroundWorker();
            bw_Export.DoWork += new DoWorkEventHandler(Bw_Export_DoWork);
            bw_Export.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bw_Export_RunWorkerCompleted);
            bw_Export.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on the thread that called RunWorkerAsync and hides the overlay whether the polling
        /// ended by a cleared flag or by the iteration limit.
        /// </summary>
        private void Bw_Export_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("HideWaiting"));
        }
        /// <summary>
        /// Handshake: sets Export_context to "1", then polls the same value every 3 seconds until
        /// it reads "0". At most 100 reads are made, so the worker gives up after about 300 seconds
        /// (100 × 3 s). A read that fails returns "", which is not "0", so polling goes on.
        /// </summary>
        private void Bw_Export_DoWork(object sender, DoWorkEventArgs e)
        {
            SetRegister(str_reg_SystemInfo_Path, "Export_context", "1");
            for (int i = 0; ; i++)
            {
                if (i == 100)
                {
                    break;
                }

                string str_temp = GetRegister(str_reg_SystemInfo_Path, "Export_context");
                if (str_temp == "0")
                    break;
                Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// Builds the full report text. Header fields come first from the cached values, then come
        /// WMI hardware queries, registry settings, and output from dxdiag, powercfg, PowerShell
        /// and cscript. Each label is padded to 30 columns, for example "OS:" plus 27 spaces, so
        /// the values line up. Sections sit in their own try blocks, so a failure drops only that
        /// section's lines.
        /// </summary>
        private string exportInfo()
        {
            string tmp_str = "";
            int padTotalNum = 30;
            StringBuilder sb = new StringBuilder();

            sb.Append("------------------" + System.Environment.NewLine +
                "System Information" + System.Environment.NewLine +
                "------------------" + System.Environment.NewLine);

            tmp_str = "Serial Number:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + ProductSerialNumber + System.Environment.NewLine);

            tmp_str = "Product Name:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + ModelName + System.Environment.NewLine);

            // The OS line is built in parts: the cached name, then " Ver." plus ReleaseId if it
            // exists, then "(OS build " plus CurrentBuild, plus "." and UBR when present, then
            // ")".
            tmp_str = "OS:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            tmp_str += OSName;

            //Windows 11 Pro, version 22H2 (OS build 22621.2361)
            if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "ReleaseId", null) != null)
            {
                tmp_str = tmp_str + " Ver." + Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "ReleaseId", null).ToString();
            }
            // The default "" makes a missing CurrentBuild yield an empty string instead of null.
            // The empty check then skips the build part, and the security section later depends on
            // this same value.
            string CurrentBuild = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "CurrentBuild", "").ToString();
            if (!"".Equals(CurrentBuild))
            {

                tmp_str = tmp_str + "(OS build " + CurrentBuild;
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "UBR", null) != null)
                {
                    tmp_str = tmp_str + "." + Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "UBR", null).ToString();
                }
                tmp_str += ")";
            }

            sb.Append(tmp_str + System.Environment.NewLine);

            tmp_str = "Windows Product Key:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + OSProductKey + System.Environment.NewLine);

            tmp_str = "HDI Build:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + HDIVersion + System.Environment.NewLine);

            tmp_str = "BIOS Version:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + BiosReleaseVersion + System.Environment.NewLine);

            tmp_str = "BIOS Release Date:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + BiosReleaseDate + System.Environment.NewLine);

            tmp_str = "EC Version:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            sb.Append(tmp_str + ECVersion + System.Environment.NewLine);

            // One CPU line for each Win32_Processor instance with a non-empty Name, so a machine
            // reporting several processors gets several lines.
            string cpu = "";
            try
            {
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2",
            "SELECT * FROM Win32_Processor"))
                {
                    foreach (var share in searcher.Get())
                    {
                        cpu = Convert.ToString(share["Name"]);
                        if (!string.IsNullOrEmpty(cpu))
                        {
                            tmp_str = "CPU:";
                            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                            sb.Append(tmp_str + cpu + System.Environment.NewLine);
                        }
                    }
                }
            }
            catch { }
            // The memory block writes one total line ("<total> @ <MHz> MHz") and then one line per
            // module. If any query step throws, only the "Memory:" label is appended, with no
            // newline.
            tmp_str = "Memory:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            try
            {
                List<string> memoryList = new List<string>();
                ulong sysinfotmp = 0;
                int memoryFreq = 0;
                using (var searcher =
                    new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                {
                    ulong tmpint64;
                    foreach (var share in searcher.Get())
                    {
                        string memory_line = "";
                        memory_line = memory_line.PadRight(padTotalNum, ' ');

                        string memory_size = Convert.ToString(share["Capacity"]);
                        tmpint64 = 0;
                        // Capacity in bytes is turned to MB by two integer divisions. Modules of
                        // 10240 MB or more are shown in whole GB. Traces: 8589934592 bytes gives
                        // 8192 MB and shows "8192 MB"; 17179869184 gives 16384 MB and shows "16
                        // GB". Only modules that parse are added to the total.
                        if (UInt64.TryParse(memory_size, out tmpint64))
                        {
                            tmpint64 = (ulong)Math.Ceiling((Decimal)(tmpint64 / 1024 / 1024));
                            if (tmpint64 >= 1024 * 10)
                            {
                                ulong memory_gb = (ulong)Math.Ceiling((Decimal)(tmpint64 / 1024));
                                memory_size = memory_gb.ToString() + " GB";
                            }
                            else
                            {
                                memory_size = tmpint64.ToString() + " MB";
                            }
                            sysinfotmp = sysinfotmp + tmpint64;
                        }
                        int SMBIOSMemoryType = 0;
                        try
                        {
                            // SMBIOSMemoryType is preferred; if reading or converting it throws,
                            // the older MemoryType property is used as the fallback code.
                            SMBIOSMemoryType = Convert.ToInt32(share["SMBIOSMemoryType"]);
                        }
                        catch (Exception ex)
                        {
                            SMBIOSMemoryType = Convert.ToInt32(share["MemoryType"]);
                        }
                        string memory_type = ""; // "20" -> DDR, "21" -> DDR2, "24" -> DDR3, "26" -> DDR4
                        // Known DDR codes map to names. Codes 1 to 19, 23, 25, 27 and 28 become
                        // "non-DDR memory", and any other value leaves the type empty.
                        switch (SMBIOSMemoryType)
                        {
                            case 20:
                                memory_type = "DDR"; break;
                            case 21:
                                memory_type = "DDR2"; break;
                            case 22:
                                memory_type = "DDR2 FB-DIMM"; break;
                            case 24:
                                memory_type = "DDR3"; break;
                            case 26:
                                memory_type = "DDR4"; break;
                            case 29:
                                memory_type = "LPDDR3"; break;
                            case 30:
                                memory_type = "LPDDR4"; break;
                            case 34:
                                memory_type = "DDR5"; break;
                            case 35:
                                memory_type = "LPDDR5"; break;
                            default:
                                if ((SMBIOSMemoryType >= 1 && SMBIOSMemoryType <= 19) ||
                                    SMBIOSMemoryType == 23 || SMBIOSMemoryType == 25 ||
                                    SMBIOSMemoryType == 27 || SMBIOSMemoryType == 28)
                                {
                                    memory_type = "non-DDR memory";
                                }
                                break;
                        }
                        string memory_frequency = Convert.ToString(share["ConfiguredClockSpeed"]);
                        // memoryFreq is overwritten for each module, so the total line uses the
                        // last module's configured speed, halved by integer division (for example
                        // 3200 becomes 1600).
                        memoryFreq = Convert.ToInt32(share["ConfiguredClockSpeed"]);
                        string memory_manufacturer = Convert.ToString(share["Manufacturer"]);
                        string memory_partnumber = Convert.ToString(share["PartNumber"]);

                        memory_line = memory_line + " - " + memory_size + ", " + memory_type + "-" + memory_frequency + ", " +
                            memory_manufacturer + " " + memory_partnumber + System.Environment.NewLine;
                        memoryList.Add(memory_line);
                    }
                }

                string memory_systemSize;
                // The total uses the same 10240 MB threshold but keeps up to two decimals: 24576
                // MB gives "24 GB" and 12800 MB gives "12.5 GB".
                if (sysinfotmp >= 1024 * 10)
                {
                    Double memory_tt = (Double)sysinfotmp / 1024;
                    memory_systemSize = memory_tt.ToString("0.##") + " GB";
                }
                else
                {
                    memory_systemSize = sysinfotmp.ToString() + " MB";
                }

                tmp_str = tmp_str + memory_systemSize + " @ " + (memoryFreq / 2).ToString() + " MHz" + System.Environment.NewLine;
                tmp_str = tmp_str + string.Join("", memoryList.ToArray());
            }
            catch { }

            sb.Append(tmp_str);

            string gpu = "";
            ProcessStartInfo psi = new ProcessStartInfo();
            // A 32-bit process (IntPtr.Size 4) on 64-bit Windows is redirected by WOW64 from
            // System32, so it goes through the sysnative alias to start the 64-bit dxdiag; other
            // cases use the system directory directly.
            if (IntPtr.Size == 4 && Environment.Is64BitOperatingSystem)
            {
                psi.FileName = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                    @"sysnative\dxdiag.exe"
                );
            }
            else
            {
                psi.FileName = Path.Combine(
                    Environment.SystemDirectory, @"dxdiag.exe"
                );
            }

            string fileName = System.Windows.Forms.Application.StartupPath + "\\dxdinfo.xml";
            try
            {
                // dxdiag /x writes its report as XML to the given file beside the executable.
                // WaitForExit blocks until it is done, and the file is read only on exit code 0.
                psi.Arguments = "/x \"" + fileName + "\"";
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    if (p.ExitCode == 0)
                    {
                        var settings = new XmlReaderSettings
                        {
                            IgnoreComments = true,
                            IgnoreWhitespace = true
                        };
                        try
                        {
                            using (var reader = XmlReader.Create(fileName, settings))
                            {
                                // Scans the whole document. Each CardName starts a new "Graphics:"
                                // line in tmp_str, and each DedicatedMemory after it appends ",
                                // <memory>" and writes the line. A card without a DedicatedMemory
                                // entry is never appended. gpu keeps the last card name read.
                                while (reader.Read())
                                {
                                    if (reader.Name.ToLower() == "cardname")
                                    {
                                        gpu = reader.ReadInnerXml();
                                        tmp_str = "Graphics:";
                                        tmp_str = tmp_str.PadRight(padTotalNum, ' ') + gpu;
                                    }
                                    else if (reader.Name.ToLower() == "dedicatedmemory")
                                    {
                                        tmp_str = tmp_str + ", " + reader.ReadInnerXml();
                                        sb.Append(tmp_str + System.Environment.NewLine);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The XML file is deleted even when reading fails, so no dxdiag output
                            // stays in the startup folder.
                            System.IO.File.Delete(fileName);
                        }
                    }
                }
            }
            catch { }

            tmp_str = "VBIOS Version:";
            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
            String vBiosVersion = UC_Dynamic.SysInfo.GetVBiosVersion();
            try
            {
                // Keeps only the text before the first comma. Without a comma, IndexOf returns -1
                // and Substring throws, so the catch appends the whole string instead.
                sb.Append(tmp_str + vBiosVersion.Substring(0, vBiosVersion.IndexOf(',')) + System.Environment.NewLine);
            }
            catch
            {
                sb.Append(tmp_str + vBiosVersion + System.Environment.NewLine);
            }

            #region Disk

            try
            {

                using (var searcher =
                    new ManagementObjectSearcher("root\\Microsoft\\Windows\\Storage", "SELECT * FROM MSFT_PhysicalDisk"))
                {
                    foreach (ManagementObject share in searcher.Get())
                    {
                        string disk_manufacturer = Convert.ToString(share["Manufacturer"]).Trim();
                        string disk_model = Convert.ToString(share["Model"]);
                        // BusType is read but not used in the output. MediaType 4 is labelled SSD,
                        // and any other value keeps the HDD default.
                        UInt16 disk_bustype = Convert.ToUInt16(share["BusType"]);
                        UInt16 disk_mediaType = Convert.ToUInt16(share["MediaType"]);
                        string disk_type = "HDD";
                        if (disk_mediaType == 4)
                        {
                            disk_type = "SSD";
                        }

                        string disk_size = Convert.ToString(share["Size"]);
                        UInt64 tmpint64 = 0;
                        // Same MB arithmetic and 10240 MB threshold as the memory total, with up
                        // to two decimals in GB. A size that does not parse stays 0 and shows "0
                        // MB".
                        if (UInt64.TryParse(disk_size, out tmpint64))
                        {
                            tmpint64 = (ulong)Math.Ceiling((Decimal)(tmpint64 / 1024 / 1024));
                        }
                        if (tmpint64 >= 1024 * 10)
                        {
                            Double disk_tt = (Double)tmpint64 / 1024;
                            disk_size = disk_tt.ToString("0.##") + " GB";
                        }
                        else
                        {
                            disk_size = tmpint64.ToString() + " MB";
                        }
                        // Disk lines are written only when the dxdiag step found a graphics card
                        // name; with an empty gpu the loop still runs but appends nothing.
                        if (!string.IsNullOrEmpty(gpu))
                        {
                            tmp_str = "Disk:";
                            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                            sb.Append(tmp_str + disk_type + ", " +
                                (string.IsNullOrEmpty(disk_manufacturer) ? "" : disk_manufacturer + " ") + disk_model + ", " +
                                disk_size
                                + System.Environment.NewLine);
                        }
                    }
                }
            }
            catch { }
            #endregion

            #region NetworkCard
            try
            {
                using (var searcher =
                          new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapter"))
                {
                    foreach (var share in searcher.Get())
                    {
                        string network_caption = Convert.ToString(share["PhysicalAdapter"]);
                        string network_productName = Convert.ToString(share["ProductName"]);

                        // An adapter is listed if WMI marks it as physical, or if its product name
                        // contains one of the three vendor strings. A null ProductName makes
                        // Contains throw, which ends the section for any adapters still unread.
                        if (network_caption.Equals("True", StringComparison.OrdinalIgnoreCase) || 
                            network_productName.Contains("Intel") || network_productName.Contains("Killer") ||
                            network_productName.Contains("Qualcomm"))
                        {
                            tmp_str = "Network:";
                            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                            sb.Append(tmp_str + network_productName + System.Environment.NewLine);
                        }
                    }
                }
            }
            catch { }
            #endregion

            #region Shift Mode
            try
            {
                tmp_str = "Win32 SHIFT mode:";
                tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                // Reads the Shift value from a separate registry path and falls back to
                // "Unsupportive" when it is missing.
                if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Dragon Center\\", "Shift", null) != null)
                {
                    sb.Append(tmp_str + Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Dragon Center\\", "Shift", null).ToString() + System.Environment.NewLine);
                }
                else
                {
                    sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                }

                tmp_str = "Power Plan:";
                tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                // Appends the raw output of powercfg's active-scheme query as the power plan text.
                sb.Append(tmp_str + UC_SystemInfo.Resources.Cfunction.ProcessRun("powercfg.exe", "/getactivescheme") + System.Environment.NewLine);
            }
            catch { }
            #endregion

            #region UWP User Scenario
            try
            {
                tmp_str = "UWP User Scenario:";
                tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                string reg_path_scenario = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center\\Component\\Base Module\\User Scenario";
                string reg_path_scenario_current = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center\\Component\\Base Module";
                // Mode selects a scenario name for values 1 to 5, and other values leave the name
                // empty. The intelligent value adds a suffix for 1 or 2. Then the
                // "<Mode>_Scenario" subkey gives Performance (0 to 3) and Fan (0 to 2) text.
                // Example: Mode "2", intelligent "1", Performance "2", Fan "0" gives "Balanced
                // (Smart Auto), Performance: Medium, Fan: Auto".
                if (Registry.GetValue(reg_path_scenario, "Mode", null) != null)
                {
                    string tmpint = Registry.GetValue(reg_path_scenario, "Mode","0").ToString();
                    string str = "";
                    switch (tmpint)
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
                    string tmpint1 = Registry.GetValue(reg_path_scenario, "intelligent","0").ToString();
                    switch (tmpint1)
                    {
                        case "1":
                            str = str + " (Smart Auto)";
                            break;
                        case "2":
                            str = str + " (ACA)";
                            break;
                    }
                    reg_path_scenario_current = reg_path_scenario_current + "\\" + tmpint + "_Scenario";
                    if (Registry.GetValue(reg_path_scenario_current, "Performance", null) != null)
                    {
                        switch (Registry.GetValue(reg_path_scenario_current, "Performance", "0").ToString())
                        {
                            case "0":
                                str = str + ", " + "Performance: Turbo";
                                break;
                            case "1":
                                str = str + ", " + "Performance: Hight";
                                break;
                            case "2":
                                str = str + ", " + "Performance: Medium";
                                break;
                            case "3":
                                str = str + ", " + "Performance: Low";
                                break;
                        }

                    }
                    if (Registry.GetValue(reg_path_scenario_current, "Fan", null) != null)
                    {
                        switch (Registry.GetValue(reg_path_scenario_current, "Fan", "0").ToString())
                        {
                            case "0":
                                str = str + ", " + "Fan: Auto";
                                break;
                            case "1":
                                str = str + ", " + "Fan: Advanced";
                                break;
                            case "2":
                                str = str + ", " + "Fan: CoolerBoost";
                                break;
                        }

                    }
                    sb.Append(tmp_str + str + System.Environment.NewLine);
                }
                else
                {
                    sb.Append(tmp_str + "None" + System.Environment.NewLine);
                }
            }
            catch { }
            #endregion
            #region Graphic Switch
            try
            {
                tmp_str = "Graphic Switch:";
                tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                string reg_path = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center\\Component\\Base Module\\GeneralSetting";
                // When GPUswitchSP is "1", the newer path is used. It prints "Unsupportive" unless
                // the stored admin flag is "True" and GPU_Switch_Support is "1", and then
                // GPUswitchST 0, 1 or 2 picks the mode text; any other value appends nothing. A
                // missing value there returns null, ToString throws, and the catch drops the line.
                if (Registry.GetValue(reg_path, "GPUswitchSP", null) != null && Registry.GetValue(reg_path, "GPUswitchSP", null).ToString() == "1")
                {
                    if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\PELRAVEL\\PELRAVEL Center\\NB", "IsCurrentProcessAdmin", null).ToString() != "True")
                    {
                        sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                    }
                    else
                    {
                        if (Registry.GetValue(reg_path, "GPU_Switch_Support", null).ToString() == "1")
                        {
                            switch (Registry.GetValue(reg_path, "GPUswitchST", null).ToString())
                            {
                                case "0":
                                    sb.Append(tmp_str + "MSHybrid Graphics" + System.Environment.NewLine);
                                    break;
                                case "1":
                                    sb.Append(tmp_str + "Discrete Graphics" + System.Environment.NewLine);
                                    break;
                                case "2":
                                    sb.Append(tmp_str + "Integrated Graphics" + System.Environment.NewLine);
                                    break;
                            }
                        }
                        else
                        {
                            sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                        }
                    }
                }
                else if (Registry.GetValue(reg_path, "GPU_Switch", null) != null && Registry.GetValue(reg_path, "GPU_Switch_Support", null) != null)
                {
                    if (Registry.GetValue(reg_path, "GPU_Switch_Support", null).ToString() == "1")
                    {
                        if (Registry.GetValue(reg_path, "GPU_Switch", null).ToString() == "1")
                        {
                            sb.Append(tmp_str + "Discrete Graphics" + System.Environment.NewLine);
                        }
                        else
                        sb.Append(tmp_str + "MSHybrid Graphics" + System.Environment.NewLine);
                    }
                    else
                    {
                        sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                    }
                }
                else
                {
                    sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                }
            }
            catch { }
            #endregion
            #region Security修正
            try
            {
                // Adds a "Security Level 2" line only for the two build numbers handled below; any
                // other build writes nothing in this section.
                if (!"".Equals(CurrentBuild))
                {
                    switch (CurrentBuild)
                    {
                        case "22000":
                            tmp_str = "Security Level 2:";
                            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                            // For build "22000", the line reads "Supportive" only when both the
                            // Enabled and WasEnabledBy values exist under the code-integrity
                            // scenario key; their contents are not checked.
                            string reg_path2 = "HKEY_LOCAL_MACHINE\\System\\CurrentControlSet\\Control\\DeviceGuard\\Scenarios\\HypervisorEnforcedCodeIntegrity\\";
                            if (Registry.GetValue(reg_path2, "Enabled", null) != null && Registry.GetValue(reg_path2, "WasEnabledBy", null) != null)
                            {
                                sb.Append(tmp_str + "Supportive" + System.Environment.NewLine);
                            }
                            else
                                sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                            break;
                        case "22621":
                            // For build "22621", the HDI text is split on '-' after newlines
                            // become spaces. "Unsupportive" is chosen when part 1 contains "M5"
                            // and part 2 starts with "Z". Example: "x-M5A-Z1" gives ["x", "M5A",
                            // "Z1"], so the line reads Unsupportive. With fewer than three parts,
                            // indexing throws, and the catch leaves no line.
                            string[] tmp_array = txt_HDI_Version.Text.Replace(Environment.NewLine, " ").Split('-');
                            tmp_str = "Security Level 2:";
                            tmp_str = tmp_str.PadRight(padTotalNum, ' ');
                            if (tmp_array[1].Contains("M5") && tmp_array[2].IndexOf("Z") == 0)
                                sb.Append(tmp_str + "Unsupportive" + System.Environment.NewLine);
                            else
                                sb.Append(tmp_str + "Supportive" + System.Environment.NewLine);
                            break;
                    }

                }
            }
            catch
            {

            }
            #endregion

            #region Application and Driver
            List<Driver> drivers = new List<Driver>();
            List<Driver> faes = new List<Driver>();
            int MaxStringLength = 0;
            // Splits installed programs into a list matched by CompareFAEListDriverName and a list
            // of all others, while tracking the longest display name.
            foreach (var drv in UC_Dynamic.SysInfo.GetInstalledApplicationList())
            {
                if (drv.DisplayName.Length > MaxStringLength) { MaxStringLength = drv.DisplayName.Length; }
                if (UC_SystemInfo.Resources.Cfunction.CompareFAEListDriverName(drv.DisplayName))
                {
                    faes.Add(drv);
                }
                else
                    drivers.Add(drv);
            }
            // Name column width is the longest display name plus 40, so 30 characters gives 70.
            // The same width is reused for the device, hotfix and UWP name columns.
            MaxStringLength = MaxStringLength + 40;
            sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "Programs and Features" + Environment.NewLine +
                "---------------------" + Environment.NewLine);
            // Matched programs are sorted by name with the default culture-aware string comparison
            // and printed first; the other programs follow in their own sorted block.
            faes.Sort(delegate (Driver x, Driver y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            });
            foreach (var drv in faes)
            {
                sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(drv.DisplayName, false, MaxStringLength, ' '));
                sb.Append(" , ");
                sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(drv.DisplayVersion, false, 25, ' '));
                sb.Append(" , ");
                sb.Append(drv.InstallDate + System.Environment.NewLine);
            }

            drivers.Sort(delegate (Driver x, Driver y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            });
            foreach (var drv in drivers)
            {
                sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(drv.DisplayName, false, MaxStringLength, ' '));
                sb.Append(" , ");
                sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(drv.DisplayVersion, false, 25, ' '));
                sb.Append(" , ");
                sb.Append(drv.InstallDate + System.Environment.NewLine);
            }
            #endregion

            #region PnPEntity
            // Sorting by DeviceClass groups devices so each class heading is printed once, when
            // the class changes in the loop. Devices with an empty DriverVersion are skipped, and
            // a device without a FriendlyName shows its Description.
            List<PnPSignedDriver> PSD = UC_Dynamic.SysInfo.GetPnPSignedDriverList(false);
            if (PSD.Count > 0)
            {
                sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "Device Manager Info" + Environment.NewLine +
                "---------------------" + Environment.NewLine);
                PSD.Sort(delegate (PnPSignedDriver x, PnPSignedDriver y)
                {
                    return x.DeviceClass.CompareTo(y.DeviceClass);
                });
                string deviceClass = "";
                foreach (PnPSignedDriver pnps in PSD)
                {
                    if (!string.IsNullOrEmpty(pnps.DriverVersion))
                    {
                        if (deviceClass != pnps.DeviceClass)
                        {
                            deviceClass = pnps.DeviceClass;
                            sb.Append(pnps.DeviceClass + System.Environment.NewLine);
                        }
                        sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("  " + (string.IsNullOrEmpty(pnps.FriendlyName) ?
                            pnps.Description : pnps.FriendlyName), false, MaxStringLength, ' '));
                        sb.Append(" , ");
                        sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(pnps.DriverVersion, false, 25, ' '));
                        sb.Append(" , ");
                        sb.Append(pnps.InstallDate + System.Environment.NewLine);
                    }
                }
            }
            // Problem devices use fixed widths of 70 and 90 for caption and device id, not the
            // computed width, followed by the ConfigManagerErrorCode.
            List<PnPEntity> PNP = UC_Dynamic.SysInfo.GetPnPEntity_ProblemList();
            if (PNP.Count > 0)
            {
                sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "Problem devices" + Environment.NewLine +
                "---------------------" + Environment.NewLine);

                foreach (var share in PNP)
                {
                    sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight("  " + share.Caption, false, 70, ' '));
                    sb.Append(" , ");
                    sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(share.DeviceID, false, 90, ' '));
                    sb.Append(" , ");
                    sb.Append(share.ConfigManagerErrorCode + System.Environment.NewLine);
                }
            }

            #endregion

            #region Hotfix
            sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "Windows Hotfix" + Environment.NewLine +
                "---------------------" + Environment.NewLine);
            try
            {
                using (var searcher =
                    new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_QuickFixEngineering"))
                {
                    // Each hotfix row has the id, the description padded to 20 and the install
                    // date as yyyyMMdd. If the date cannot be converted, the row gets no date and
                    // no newline, so the next hotfix continues on the same line.
                    foreach (ManagementObject share in searcher.Get())
                    {
                        sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(share["HotFixID"].ToString(), false, MaxStringLength, ' '));
                        sb.Append(" , ");
                        sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(share["Description"].ToString(), false, 20, ' '));
                        sb.Append(" , ");
                        try
                        {
                            sb.Append(Convert.ToDateTime(share["InstalledOn"]).ToString("yyyyMMdd") + System.Environment.NewLine);
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
            // The embedded PowerShell script is written next to the executable, run with a
            // bypassed execution policy, and deleted in finally whether or not it succeeded. Any
            // old copy is deleted first because AppendAllText would otherwise add to it.
            string WindowsHotfixHistoryPs = System.Windows.Forms.Application.StartupPath + "\\System Info\\WindowsHotfixHistory.ps1";

            try
            {
                if (System.IO.File.Exists(WindowsHotfixHistoryPs))
                {
                    System.IO.File.Delete(WindowsHotfixHistoryPs);
                }
                System.IO.File.AppendAllText(WindowsHotfixHistoryPs, Properties.Resources.WindowsHotfixHistory);
                string tmpp1 = UC_SystemInfo.Resources.Cfunction.ProcessRun("powershell.exe", "-ExecutionPolicy ByPass -File \"" + WindowsHotfixHistoryPs + "\"");
                // The output is split on CRLF. Split returns at least one element, so the history
                // heading is written whenever the script ran.
                String[] tmpp2 = tmpp1.Split(new[] { "\r\n" }, StringSplitOptions.None);
                var tmp_hotfixHistory = new List<String>();
                if (tmpp2.Length > 0)
                {
                    sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                    "Windows Hotfix History" + Environment.NewLine +
                    "---------------------" + Environment.NewLine);

                    string tmp_hotfixHistory1 = "";
                    // A line starting with a space continues the current entry and is appended
                    // trimmed with no separator. Any other line starts a new entry after storing
                    // the previous one. Trace: "KB1 a", "  b", "KB2" stores "KB1 ab" when "KB2"
                    // arrives.
                    for (int i = 0; i < tmpp2.Length; i++)
                    {
                        if (tmpp2[i].IndexOf(" ") == 0)
                        {
                            tmp_hotfixHistory1 += tmpp2[i].Trim();
                        }
                        else if (tmpp2[i].IndexOf(" ") != 0)
                        {
                            if (tmp_hotfixHistory1 != "")
                            {
                                tmp_hotfixHistory.Add(tmp_hotfixHistory1);
                                tmp_hotfixHistory1 = "";
                            }
                            tmp_hotfixHistory1 = tmpp2[i].Trim();
                        }

                    }
                    // Prints entries in order, skipping an entry only when it equals the one
                    // printed just before it, so only runs of identical entries in a row collapse.
                    tmp_hotfixHistory1 = "";
                    foreach (var h in tmp_hotfixHistory)
                    {
                        if (!tmp_hotfixHistory1.Equals(h))
                        {
                            sb.Append(h + System.Environment.NewLine);
                            tmp_hotfixHistory1 = h;
                        }
                    }
                }

            }
            catch { }
            finally
            {
                if (System.IO.File.Exists(WindowsHotfixHistoryPs))
                {
                    System.IO.File.Delete(WindowsHotfixHistoryPs);
                }
            }
            #endregion

            #region OS activation
            sb.Append(System.Environment.NewLine + "---------------------" + System.Environment.NewLine +
            "OS Activation" + System.Environment.NewLine +
            "---------------------" + System.Environment.NewLine);
            try
            {
                // Runs slmgr.vbs with /dli through cscript with no window and redirected standard
                // output. The output is read to the end before disposal, so the report holds the
                // full licensing text.
                ProcessStartInfo processStartInfo2 = new ProcessStartInfo()
                {
                    FileName = @"cscript.exe",
                    Arguments = "//Nologo " + System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "slmgr.vbs") + " /dli",
                    UseShellExecute = false, // 不是用系統外殼程式啟動程序
                    RedirectStandardOutput = true,// 重新導向標準輸出
                    WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(processStartInfo2))
                using (System.IO.StreamReader streamReader = process.StandardOutput)
                {
                    sb.Append(streamReader.ReadToEnd() + System.Environment.NewLine);// 使用 StandardOutput 的 ReadToEnd 接收輸出。
                }
            }
            catch { }
            #endregion

            #region UWP
            // UWPInstallDate is formatted once as yyyy/MM/dd and used for every package whose own
            // InstallDate is empty.
            List<Driver> UWPs = UC_SystemInfo.Resources.Cfunction.GetInstalledUWPList();
            string strTempUWPInstallDate = UC_SystemInfo.Resources.Cfunction.UWPInstallDate.ToString("yyyy/MM/dd");
            if (UWPs.Count > 0)
            {
                sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "UWP" + Environment.NewLine +
                "---------------------" + Environment.NewLine);
                foreach (var uwp in UWPs)
                {
                    sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(uwp.DisplayName, false, MaxStringLength, ' '));
                    sb.Append(" , ");
                    sb.Append(UC_SystemInfo.Resources.Cfunction.CHT_WordPadLeftRight(uwp.DisplayVersion, false, 25, ' '));
                    sb.Append(" , ");
                    if (uwp.InstallDate == "")
                    {
                        sb.Append(strTempUWPInstallDate + System.Environment.NewLine);//上面取得不到，顯示空白，所以改抓ＵＡＰ安裝時間
                    }
                    else
                        sb.Append(uwp.InstallDate + System.Environment.NewLine);
                }
            }
            #endregion

            #region Panel Info

            try
            {
                sb.Append(Environment.NewLine + "---------------------" + Environment.NewLine +
                "Panel Info" + Environment.NewLine +
                "---------------------" + Environment.NewLine);
                // Builds one panel line: monitor names with their device-id model part, the
                // desktop resolution, the refresh rate and the DPI scale.
                string resolution = UC_Dynamic.PrimaryScreen.DESKTOP.Width + " X " + UC_Dynamic.PrimaryScreen.DESKTOP.Height;
                string pnDPI = null;
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // Scale is the horizontal DPI against the 96 DPI baseline; 144 DPI gives "DPI
                    // 150%".
                    pnDPI = "DPI " + (g.DpiX * 100 / 96).ToString() + "%";
                }
                ManagementObjectSearcher mos = null;
                string refreshRate = "";
                mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController");
                // Each video controller with a non-empty refresh rate overwrites the last one, so
                // the final such controller decides the value.
                foreach (ManagementObject item in mos.Get())
                {
                    if (!String.IsNullOrEmpty(Convert.ToString(item["CurrentRefreshRate"])))
                    {
                        refreshRate = Convert.ToString(item["CurrentRefreshRate"]) + "Hz";
                    }
                }

                string monitorName = "";
                mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE pnpclass ='monitor'");
                foreach (var candidate in mos.Get())
                {
                    // Each monitor adds "Caption(part)" where part is the second
                    // backslash-separated piece of DeviceID, followed by " / ". The last three
                    // characters are removed afterwards to drop the trailing separator. With no
                    // monitors, Remove gets a negative index and throws, and the catch drops the
                    // panel line and the True Color line; the heading is already written.
                    monitorName += Convert.ToString(candidate["Caption"]) + "(" + Convert.ToString(candidate["DeviceID"]).Split('\\')[1] + ") / ";
                }
                mos.Dispose();
                sb.Append(monitorName.Remove(monitorName.Length - 3, 3) + ", " + resolution + ", " + refreshRate + ", " + pnDPI + System.Environment.NewLine);
                sb.Append("True Color mode:" + UC_SystemInfo.Resources.Cfunction.GetTrueColor() + System.Environment.NewLine);
            }
            catch { }
            #endregion


            return sb.ToString();
        }

        /// <summary>
        /// Searches the current user's installed packages (FindPackagesForUser with an empty SID)
        /// for the first one whose name contains the widget name, ignoring case. It returns the
        /// version as Major.Minor.Build.Revision, or a not-found message that is shown in place of
        /// a version.
        /// </summary>
        private string GetInstalledGameBarWidgetVersion()
        {
            var packageManager = new PackageManager();
            var package = packageManager.FindPackagesForUser(string.Empty).FirstOrDefault(p => p.Id.Name.IgnoreCaseContains("PELRAVELQuickSettings"));

            if (package == null)
            {
                return "GameBar Widget PELRAVELQuickSettings not found.";
            }
            var version = package.Id.Version;
            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
