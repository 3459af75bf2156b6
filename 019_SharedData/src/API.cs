/*
 * A static helper shared by several processes. It reads machine identity from WMI and the registry
 * to decide whether the device is supported and whether debug, OOBE or SDK states apply, checks
 * Authenticode signatures of calling assemblies, and relays byte commands to named-pipe servers
 * through cached TORVITRO_NPC clients or an in-process handler. It also launches or brings forward
 * the main UI window, reports process owners, measures monitor diagonals and stores a theme
 * preference. Hardware strings, the admin flag and the theme are cached in static fields, and pipe
 * sends and theme writes are serialized on syncLockObj. SetThemeReg writes the registry directly
 * only after IsCurrentProcessAdmin has cached true, and a handler registered through
 * SetupMainUiDataReceivedEvent takes over SendDataToMainUI from the pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.Management;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using NamedPipeRpc;

namespace SharedData
{
    public static partial class API
    {
        /// <summary>
        /// One pipe client per value listed by Data.CmptNames, keyed by component name and built on
        /// the first SendDataToAPI call. A name outside that list throws KeyNotFoundException,
        /// which SendDataToAPI turns into the exception message bytes.
        /// </summary>
        private static Dictionary<string, TORVITRO_NPC> mCmptNpcPair;
        /// <summary>
        /// Created on the first SendDataToMainUI call and reused afterwards; each call reconnects
        /// it to Data.NPS_NAME_MainUI before sending.
        /// </summary>
        private static TORVITRO_NPC mNPC_MainUI;
        /// <summary>
        /// Created and connected only once, inside SetThemeReg, when the process is not known to be
        /// admin; later theme writes reuse it as it is.
        /// </summary>
        private static TORVITRO_NPC mNPC_MainSrv;
        //=============================================

        #region "---- Import DLL ----"

        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(out int conState, int reder);

        /// <summary>
        /// Private token opener used by GetProcessUser(IntPtr); the Process overload calls the
        /// NativeMethods version instead.
        /// </summary>
        [DllImport("advapi32", SetLastError=true)]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);

        /// <summary>
        /// Used by GetProcessWithUsers once per snapshot entry; a zero result makes
        /// GetProcessUser(IntPtr) return null for that entry.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Takes the process snapshot that GetProcessWithUsers walks; the handle is closed after
        /// the walk.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr CreateToolhelp32Snapshot(int dwFlags, int th32ProcessID);

        /// <summary>
        /// Unicode entry points match PROCESSENTRY32, whose CharSet.Auto marshals as Unicode on
        /// Windows, so szExeFile reads correctly.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError=true)]
        static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError=true)]
        static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        /// <summary>
        /// Marshalled record filled by Process32First/Next; its field order must stay as declared
        /// because LayoutKind.Sequential maps fields by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PROCESSENTRY32
        {
            /// <summary>
            /// Must hold the marshalled size of the struct before Process32First is called, as
            /// GetProcessWithUsers does with Marshal.SizeOf.
            /// </summary>
            public int dwSize;
            public int cntUsage;
            public int th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public int th32ModuleID;
            public int cntThreads;
            public int th32ParentProcessID;
            public int pcPriClassBase;
            public int dwFlags;
            /// <summary>
            /// Fixed 260-character buffer holding the executable file name of the entry; longer
            /// names cannot be represented.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// COM activation interface obtained by casting a new ApplicationActivationManager in
        /// LaunchAUMID; as an IUnknown interface its calls bind by vtable position, so declared
        /// method order matters.
        /// </summary>
        [ComImport]
        [Guid("2e941141-7f97-4756-ba1d-9decde894a3d")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationActivationManager
        {
            uint ActivateApplication([In] string appUserModelId, [In] string arguments, [In] uint options, out uint processId);
        }
        #endregion "---- Import DLL ----"

        #region "---- Define CONST value ----"

        #endregion "---- Define CONST value ----"

        #region "---- Define NPS name ----"
        /// <summary>
        /// Shared global writer; Log retargets its folder and file name whenever the current name
        /// lacks today's date.
        /// </summary>
        private static readonly LogWriter LogToFile = LogWriter.GlobalInstance;

        /// <summary>
        /// Writes one line to a per-day file under Root_Folder_in_PData\Log\API\SharedData. A
        /// process running past midnight moves to the new day's file on its first log of that day.
        /// Write failures are swallowed so logging does not break the caller.
        /// </summary>
        private static void Log(string log)
        {
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            // The file name is built as ExeFilename_yyyy-MM-dd.log, so a missing date means either
            // the first log of the process or a new day.
            if (!LogToFile.GetFilename().Contains(today))
            {
                LogToFile.SetPath(Path.Combine(Data.Root_Folder_in_PData, "Log", "API", "SharedData"));
                LogToFile.SetFilename(LogToFile.ExeFilename + "_" + today + ".log");
            }

            try
            {
                LogToFile.WriteLine(log);
            }
            catch (Exception) { }
        }
        #endregion "---- Define NPS name ----"

        #region "---- Define Event ----"
        /// <summary>
        /// When at least one handler is subscribed, SendDataToMainUI invokes it instead of the
        /// pipe; with several handlers the multicast call returns only the last handler's reply.
        /// </summary>
        private static event MainUiDataReceivedEventHandler MainUiDataReceivedEvent;

        /// <summary>
        /// Handlers receive the "callerName;payload" bytes built by SendDataToMainUI and return the
        /// reply bytes.
        /// </summary>
        public delegate byte[] MainUiDataReceivedEventHandler(byte[] data);
        #endregion "---- Define Event ----"

        #region "----- Launch external processes -----"
        #endregion "----- Launch external processes -----"

        //=============================================
        #region "---- Miscellaneous CHECKING using API ----"
        //-----
        public static X509Certificate GetCert(Assembly assembly)
        {
            // Reads the signer certificate of the assembly's first module; First() throws if the
            // assembly reports no modules.
            return assembly.GetModules().First().GetSignerCertificate();
        }
        //-----
        private static bool IsConnectedToInternet()
        {
            // Only the boolean result of InternetGetConnectedState is used; the connection flags
            // it outputs are discarded.
            int con_state = 0;
            bool ConnectionState = InternetGetConnectedState(out con_state, 0);
            return ConnectionState;
        }
        //-----
        private static uint __WM_MCX_DUPLICATE__ = 0x3309;//13065
        /// <summary>
        /// Application-defined window messages posted by LaunchMainUiEx to an existing main window:
        /// the duplicate message for the maximize argument and this one for the show-main-UI
        /// argument.
        /// </summary>
        private static uint __WM_MCX_SHOWMAINUI__ = 0x3409;
        //-----

        #endregion "---- Miscellaneous CHECKING using API ----"

        //=============================================
        #region "---- isDebugMode ----"
        static object syncLockObj = new object();
        /// <summary>
        /// Null until IsDebugMode finds a matching key; IsDebugMode only ever sets it to true, so a
        /// false result is read again from the registry on each call.
        /// </summary>
        static bool? _isDebugMode = null;
        /// <summary>
        /// IsDebugMode compares the registry value under DBKW_Key with DBKW_Value using
        /// case-sensitive string equality.
        /// </summary>
        const string DBKW_Key = "DBKW";
        const string DBKW_Value = "+15550100199";
        #endregion "---- isDebugMode ----"

        //=============================================
        #region "---- Check whehter file is properly signed ----"
        //-----
        public static bool IsLegalFile(string sFilePath)
        {
            // Calls IsDebugMode first while the debug flag is unset; the result is not used here,
            // only cached. Returns the validator's verdict for the file path, and any exception
            // yields false.
            try
            {
                if (!_isDebugMode.HasValue)
                    IsDebugMode();

                string subjectName;
                // The signer subject name is received but discarded; only the boolean verdict is
                // returned.
                return AuthenticodeValidator.IsTrustedSignature(sFilePath, out subjectName, true);
            }
            catch
            {
                return false;
            }
        }
        //-----
        public static bool IsLegalFile(Assembly assembly)
        {
            // Checks the file at assembly.Location. Callers in this class only log a false result
            // and then carry on, so this check does not block any operation.
            try
            {
                if (!_isDebugMode.HasValue)
                    IsDebugMode();

                string subjectName;
                return AuthenticodeValidator.IsTrustedSignature(assembly.Location, out subjectName, true);
            }
            catch(Exception) { }

            return false;
        }
        //-----
        public static bool IsAllowedCert(string certHashString)
        {
            // Delegates to AuthenticodeValidator with the certificate hash string unchanged.
            return AuthenticodeValidator.IsAllowedCert(certHashString);
        }
        //-----
        #endregion "---- Check whehter file is properly signed ----"

        //=============================================
        #region "---- isDebugMode ----"
        public static bool IsDebugMode()
        {
            // Reads the DBKW value from the 32-bit registry view. GetRegValue gives "" when the
            // value is missing, and "as string" gives null for a non-string value; both fail the
            // test below, so only an exact match turns debug mode on.
            var kwString = GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\NB",
                                        DBKW_Key, "") as string;

            if (!string.IsNullOrEmpty(kwString) && kwString.Equals(DBKW_Value))
            {
                _isDebugMode = true;
                return true;
            }

            return false;
        }
        //-----
        #endregion "---- isDevelopMode ----"
 
        //=============================================
        #region "---- isOobeMode ----"
        public static bool IsOobeMode()
        {
            // True when the setup ImageState value equals IMAGE_STATE_COMPLETE ignoring case; a
            // missing value comes back as "" and yields false.
            var imageState = GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State",
                                        "ImageState", "") as string;

            if (imageState.IgnoreCaseEquals("IMAGE_STATE_COMPLETE"))
            {
                return true;
            }

            return false;
        }
        //-----
        #endregion "---- isOobeMode ----"

        //=============================================
        #region "---- isSdkInstalled ----"
        //-----
        public static bool IsSdkInstalled()
        {
            // Requires both the server executable under Root_Folder_in_PFile and a non-empty
            // DisplayVersion in the uninstall key; either missing gives false.
            var toolExe = Path.Combine(Data.Root_Folder_in_PFile, "NormeLor_Server.exe");
            if (File.Exists(toolExe))
            {
                var installedVer = GetInstalledSdkVersion();
                if (!string.IsNullOrEmpty(installedVer))
                    return true;
                else
                    return false;
            }

            return false;
        }
        //-----
        private static string GetInstalledSdkVersion()
        {
            // The (string) cast is applied to GetRegValue's result outside its try block, so a
            // non-string DisplayVersion would throw InvalidCastException to the caller.
            return (string)GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0DA6126A-8430-4367-B282-AA285AFC2F10}}_is1", "DisplayVersion", "");
        }
        //-----
        public static bool IsSdkNeedUpdate(string newSdkVersion)
        {
            bool needUpdate = true;

            var toolExe = Path.Combine(Data.Root_Folder_in_PFile, "NormeLor_Server.exe");
            if (File.Exists(toolExe))
            {
                var installedVersion = GetInstalledSdkVersion();
                if (!string.IsNullOrEmpty(installedVersion))
                {
                    var result = CompareVersion(installedVersion.Split('.'), newSdkVersion.Split('.'));
                    if (result.HasValue)
                        needUpdate = result.Value;
                    else
                        needUpdate = false;
                }
            }

            return needUpdate;
        }
        //-----
        public static bool? CompareVersion(string[] currentVersion, string[] newVersion)
        {
            // Compares dot-separated segments numerically from left to right, and the first
            // unequal pair decides: true if the new segment is larger, false if smaller. Both
            // arrays must have the same length and every segment must parse as int, otherwise
            // false. Null means every segment matched. Example: ["2","10"] against ["2","9"]
            // returns false, because 9 < 10 numerically even though "9" sorts after "10" as text.
            bool identical = true;
            if (currentVersion.Length == newVersion.Length)
            {
                for (int i = 0; i < currentVersion.Length; i++)
                {
                    int curr, next;
                    if(int.TryParse(currentVersion[i], out curr) && int.TryParse(newVersion[i], out next))
                    {
                        if (next > curr) { return true; }
                        else if (next < curr)   { return false; }
                    }
                    else
                    {
                        return false;
                    }
                }

                if(identical)
                    return null;
            }
            else
            {
                Log($"installed version({string.Join(".", currentVersion)}) length({currentVersion.Length}) != online version({string.Join(".", newVersion)}) length({newVersion.Length})");
            }

            return false;
        }
        #endregion "---- isSdkInstalled ----"

        //=============================================
        #region "---- CompabilityCheck ----"
        public static bool IsCompatibleMachine(bool showMessageBox)
        {

            // All five readers cache their values after the first non-empty read, so repeated
            // checks skip WMI and the registry. A device passes only when the manufacturer
            // matches, the enclosure type is 30, and at least one family, marketing-name or model
            // test matches.
            var isMadeByPELRAVEL = IsMadeByPELRAVEL();
            var enclosureType = GetEnclosureType();
            var family = GetSystemFamily();
            var marketingName = GetMarketingName();
            var modelName = GetModelName();

            // The enclosure type is printed as two hex digits, so 30 is logged as "0x1E".
            Log($"IsMadeByPELRAVEL={isMadeByPELRAVEL} ; EnclosureType=0x{enclosureType.ToString("X2")} ; Family={family} ; MarketingName={marketingName} ; Model={modelName}");

            if (isMadeByPELRAVEL && (enclosureType == 30))
            {
                // Any single match among the family, marketing-name and model checks is enough to
                // accept the device.
                if (family.IgnoreCaseContains(Data.PELRAVEL_DEVICE_FAMILY)
                    || marketingName.IgnoreCaseEquals("Claw A1M")
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T41)
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T42)
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T52)
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T7K)
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T8K)
                    || modelName.IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T91)
                    || marketingName.IgnoreCaseContains("Claw")
                    )
                {
                    return true;
                }
            }


            Log("This machine is not supported.");
            // Unsupported devices are still accepted when the debug registry value is present;
            // showMessageBox only affects this path.
            if (IsDebugMode())
            {
                Log("DEBUG code installed.");
                if(showMessageBox)
                    System.Windows.MessageBox.Show("This machine is not supported.   " + Environment.NewLine
                                                                + Environment.NewLine
                                                                + Environment.NewLine
                                                                + "It's in TEST MODE to test PELRAVEL Center M", "Warning!");
                return true;
            }

            return false;
        }

        #endregion "---- CompabilityCheck ----"

        //=============================================
        #region "---- Registry & Devices ----"
        public static object GetRegValue(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key is missing and defaultValue when the
            // value is missing; a null result and any exception both come back as defaultValue.
            // The value is returned with its registry type, so callers that cast it depend on that
            // type.
            try
            {
                var result = Registry.GetValue(keyName, valueName, defaultValue);
                if (result == null)
                    return defaultValue;

                return result;
            }
            catch (Exception) {  }
            return defaultValue;
        }

        /// <summary>
        /// Writes one registry value and only logs failures. HKLM paths normally need elevation,
        /// which is why SetThemeReg calls this only for an admin process.
        /// </summary>
        public static void SetRegValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            try
            {
                Registry.SetValue(keyName, valueName, value, valueKind);
            }
            catch (Exception e)
            {
                Log("Exception on SetRegValue via Win32 API:" + e.Message);
            }
        }

        /// <summary>
        /// Cached marketing name; an empty result is not treated as cached, so WMI is queried again
        /// on the next call.
        /// </summary>
        private static string _marketingName = null;
        /// <summary>
        /// Reads Name from Win32_ComputerSystemProduct and falls back to the BIOS SystemProductName
        /// when WMI yields nothing. Only ManagementException is swallowed; other WMI errors reach
        /// the caller.
        /// </summary>
        public static string GetMarketingName()
        {
            if (!string.IsNullOrEmpty(_marketingName))
                return _marketingName;

            try
            {
                using (var mos = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct"))
                {
                    foreach (var mo in mos.Get().Cast<ManagementObject>())
                    {
                        // When WMI returns several objects, the last one's Name wins.
                        _marketingName = Convert.ToString(mo["Name"]);
                    }
                }
            }
            catch (ManagementException) { }
            //-----
            if (string.IsNullOrEmpty(_marketingName))
                _marketingName = (string)GetRegValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", "");
            //-----

            return _marketingName;
        }

        private static string _modelName = null;
        /// <summary>
        /// Same pattern as GetMarketingName, but reads Product from Win32_BaseBoard and falls back
        /// to the BIOS BaseBoardProduct value.
        /// </summary>
        public static string GetModelName()
        {
            if (!string.IsNullOrEmpty(_modelName))
                return _modelName;

            try
            {
                using (var mos = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_BaseBoard"))
                {
                    foreach (var mo in mos.Get().Cast<ManagementObject>())
                    {
                        _modelName = Convert.ToString(mo["Product"]);
                    }
                }
            }
            catch (ManagementException) { }
            //-----
            if (string.IsNullOrEmpty(_modelName))
                _modelName = (string)GetRegValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", "");
            //-----

            return _modelName;
        }

        private static string _systemFamily = null;
        /// <summary>
        /// Read from the BIOS registry key only; an empty value is read again on every call.
        /// </summary>
        public static string GetSystemFamily()
        {
            if (!string.IsNullOrEmpty(_systemFamily))
                return _systemFamily;

            _systemFamily = (string)GetRegValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemFamily", "");
            //-----

            return _systemFamily;
        }

        private static int _enclosureType = -1;
        /// <summary>
        /// Only positive values count as cached. A missing value returns 0 and is read again next
        /// time. The (int) cast needs a DWORD value; any other type throws InvalidCastException to
        /// the caller.
        /// </summary>
        public static int GetEnclosureType()
        {
            if (_enclosureType > 0x00)
                return _enclosureType;
            //-----

            _enclosureType = (int)GetRegValue(@"HKEY_LOCAL_MACHINE\SYSTEM\HardwareConfig\Current", "EnclosureType", 0x00);
            //-----

            return _enclosureType;
        }

        private static string _manufacturer = null;
        /// <summary>
        /// Reads the system and baseboard manufacturers. When they match ignoring case, that value
        /// is returned directly and not stored in the cache. Otherwise the system value is chosen
        /// when it starts with "M" (case-sensitive), else the board value. Example: system "Abc"
        /// and board "Xyz" give "Xyz".
        /// </summary>
        public static string GetManufacturer()
        {
            if (!string.IsNullOrEmpty(_manufacturer))
                return _manufacturer;


            var systemManufacturer = (string)GetRegValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer", ""); //not always PELRAVEL
            var boardManufacturer = (string)GetRegValue(@"HKEY_LOCAL_MACHINE\SYSTEM\HardwareConfig\Current", "BaseBoardManufacturer", "");   //not always PELRAVEL

            if(systemManufacturer.IgnoreCaseEquals(boardManufacturer))
            {
                return systemManufacturer;
            }
            if(systemManufacturer.StartsWith("M"))
            {
                _manufacturer = systemManufacturer;
            }
            else
            {
                _manufacturer = boardManufacturer;
            }

            return _manufacturer;
        }

        /// <summary>
        /// True when the chosen manufacturer contains any entry of Data.MANUFACTURER_LIST, tested
        /// case-insensitively through the method-group call.
        /// </summary>
        public static bool IsMadeByPELRAVEL()
        {
            return Data.MANUFACTURER_LIST.Any(GetManufacturer().IgnoreCaseContains);
        }
        #endregion "---- Registry & Devices ----"

        //=============================================
        #region "---- NPS / NPC ----"
        private static string GetNpsName(string componentName)
        {
            // Pipe server name is the shared prefix followed by the component name.
            return Data.NPS_NAME_PREFIX + componentName;
        }

        /// <summary>
        /// Sends raw bytes to the pipe server of one component and returns its reply. The default
        /// is the single byte 0x00, an exception yields its message as UTF-8, and a null reply
        /// becomes the bytes of "null", so callers never receive null.
        /// </summary>
        public static byte[] SendDataToAPI(string cmptName, byte[] data)
        {
            byte[] result = new byte[] { 0x00 };
            try
            {
                // Checks the process entry assembly, not the direct caller. If the entry assembly
                // is null, the resulting exception lands in the catch and its message is returned.
                Assembly callingAssembly = Assembly.GetEntryAssembly();
                if (!IsLegalFile(callingAssembly))
                {
                    Log("SendDataToAPI:Illegal file:\"" + callingAssembly.Location + "\" ; " + callingAssembly.FullName);
                }

                //--------
                if (mCmptNpcPair == null)
                {
                    mCmptNpcPair = new Dictionary<string, TORVITRO_NPC>();
                    // The map is filled once; later calls only look up existing clients.
                    foreach (var npsName in typeof(Data.CmptNames).GetAllValues())
                    {
                        mCmptNpcPair.Add(npsName, new TORVITRO_NPC());
                    }
                }
                //--------
                mCmptNpcPair[cmptName].Connect(GetNpsName(cmptName));
                lock (syncLockObj)
                {
                    result = mCmptNpcPair[cmptName].Send(data);
                }
                // Both the command and the reply are decoded as UTF-8 for the log, so binary
                // payloads appear garbled there.
                Log("Sends command \"" + Encoding.UTF8.GetString(data) + "\" to \"" + cmptName + "\", result = " + Encoding.UTF8.GetString(result));
            }
            catch (Exception e)
            {
                lock (syncLockObj)
                {
                    result = Encoding.UTF8.GetBytes(e.Message);
                }
                Log("Exception when sends command \"" + Encoding.UTF8.GetString(data) + "\" to \"" + cmptName + "\". " + e.Message);
            }

            if (result == null)
            {
                lock (syncLockObj)
                {
                    result = Encoding.UTF8.GetBytes("null");
                }
            }
            return result;
        }

        /// <summary>
        /// Prefixes the payload with the direct caller's assembly name and ";", so caller "Foo"
        /// sending "Cmd" produces "Foo;Cmd". A registered handler gets these bytes; otherwise they
        /// go over the main UI pipe, with one retry if the first Send throws. Failures return the
        /// exception message bytes.
        /// </summary>
        public static byte[] SendDataToMainUI(byte[] data)
        {
            byte[] result = new byte[] { 0x00 };
            try
            {
                // GetCallingAssembly must be read here, in this method's own frame, to name the
                // assembly that called SendDataToMainUI; moving it into a helper would change the
                // result.
                Assembly callingAssembly = Assembly.GetCallingAssembly();
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (!IsLegalFile(entryAssembly))
                {
                    Log("SendDataToMainUI(" + Encoding.UTF8.GetString(data) + "):Illegal file:\"" + entryAssembly.Location + "\" ; " + entryAssembly.FullName);
                }

                // Payloads that pass the two-argument IgnoreCaseContains test for ChangeComponent
                // with LiveUpdate or MediaGallery first make sure the main window is running.
                if(Encoding.UTF8.GetString(data).IgnoreCaseContains("ChangeComponent", "LiveUpdate")
                    || Encoding.UTF8.GetString(data).IgnoreCaseContains("ChangeComponent", "MediaGallery"))
                {
                    RunMainWindowIfNotRunning();
                }

                if (mNPC_MainUI == null)
                {
                    mNPC_MainUI = new TORVITRO_NPC();
                }
                // Connects on every call, even when a handler will take the data instead.
                mNPC_MainUI.Connect(Data.NPS_NAME_MainUI);

                //---
                var dataArr = Encoding.UTF8.GetBytes(callingAssembly.GetName().Name + ";" + Encoding.UTF8.GetString(data));

                // No handler subscribed, so the pipe path is used.
                if (MainUiDataReceivedEvent == null)
                {
                    if (!mNPC_MainUI.IsConnected())
                        mNPC_MainUI.Connect(Data.NPS_NAME_MainUI);

                    try
                    {
                        lock (syncLockObj)
                        {
                            result = mNPC_MainUI.Send(dataArr);
                        }
                    }
                    catch (Exception)
                    {
                        // Single retry; a second failure propagates to the outer catch and its
                        // message becomes the result.
                        lock (syncLockObj)
                        {
                            result = mNPC_MainUI.Send(dataArr);
                        }
                    }
                }
                else
                {
                    lock (syncLockObj)
                    {
                        result = MainUiDataReceivedEvent.Invoke(dataArr);
                    }
                }
                // Calls made from within the main UI process are logged under the direct caller's
                // short name; calls from other processes are logged under the entry assembly's
                // full name.
                if (entryAssembly.FullName.StartsWith("PELRAVEL Center M", StringComparison.InvariantCultureIgnoreCase))
                {                    
                    Log(callingAssembly.GetName().Name + " SendDataToMainUI(" + Encoding.UTF8.GetString(data) + ")= " + Encoding.UTF8.GetString(result));
                }
                else
                {
                    Log(entryAssembly.FullName + " SendDataToMainUI(" + Encoding.UTF8.GetString(data) + ")= " + Encoding.UTF8.GetString(result));
                }
            
            }
            catch (Exception e)
            {
                lock (syncLockObj)
                {
                    result = Encoding.UTF8.GetBytes(e.Message);
                }
                Log("Exception: SendDataToMainUI(" + Encoding.UTF8.GetString(data) + ")= " + Encoding.UTF8.GetString(result));
            }

            return result;
        }

        /// <summary>
        /// Lists \\.\pipe\ with pipeName as a search pattern, so * and ? act as wildcards; any
        /// match gives true. Exceptions are logged and give false.
        /// </summary>
        public static bool ExistNamedPipe(string pipeName)
        {
            try
            {
                var existNamedPipe = Directory.GetFiles(@"\\.\pipe\", pipeName);
                if (existNamedPipe != null && existNamedPipe.Length > 0)
                    return true;
            }
            catch(Exception e)
            {
                Log("Exception when checking namedpipe \"" + pipeName + "\" existence. " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// When no process named PROGNAME_UWP exists, launches the UI through its protocol and
        /// polls FindWindow by window title. Returns false if the launch or the window search
        /// fails, and true if the window appears or the process was already running.
        /// </summary>
        public static bool RunMainWindowIfNotRunning()
        {
            try
            {
                var prosByName = Process.GetProcessesByName(Data.PROGNAME_UWP);
                if (prosByName == null || (prosByName.Length == 0))
                {
                    var result = ExecuteMainUiViaProtocol();
                    if (!result)
                        return false;

                    var counter = 0;
                    var mHandle = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);
                    // Up to 10 polls 500 ms apart, so the search gives up after about 5 seconds.
                    while ((mHandle == IntPtr.Zero) && (counter < 10))
                    {
                        counter++;
                        // A predicate that always returns false makes SpinUntil a plain 500 ms
                        // blocking wait.
                        SpinWait.SpinUntil(() =>
                        {
                            return false;
                        }, 500);
                        mHandle = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);
                    }

                    if (mHandle == IntPtr.Zero)
                    {
                        Log($"Execute main window via protocol, but can not FindWindow in 5 seconds.");
                        return false;
                    }

                }
                else
                {
                    Log(Data.PROGNAME_UWP + " is already running.");
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

 
        /// <summary>
        /// Shell-executes "PROTOCOL_NAME:argu"; with the default empty argument the target is
        /// "PROTOCOL_NAME:". When a process object comes back, it is raised to RealTime for 10
        /// seconds and then set to Normal if still RealTime, which blocks the caller for that time.
        /// Priority errors are only logged and the method still returns true; a null process
        /// returns false.
        /// </summary>
        static bool ExecuteMainUiViaProtocol(string argu = "")
        {
            try
            {
                // With UseShellExecute, Process.Start can return null when no new process object
                // is produced, which leads to the false branch below.
                var mcmProcess = Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = Data.PROTOCOL_NAME + ":" + argu, });
                if (mcmProcess != null)
                {
                        try
                        {
                            mcmProcess.PriorityClass = ProcessPriorityClass.RealTime;
                            Log("Set MCM's process priority to RealTime");
                            SpinWait.SpinUntil(() =>
                            {
                                return false;
                            }, 10000);
                            if (mcmProcess.PriorityClass == ProcessPriorityClass.RealTime)
                            {
                                mcmProcess.PriorityClass = ProcessPriorityClass.Normal;
                                Log("Set MCM's process priority to Normal");
                            }
                        }
                        catch (Exception e)
                        {
                            Log($"Exception on setting MCM's process priority : {e.Message}");
                        }

                    return true;
                }
                else
                {
                    Log(Data.PROGNAME_UWP + " is not available.");
                }

            }
            catch (Exception e)
            {
                Log($"Exception on calling protocol : {e.Message}");
            }
            return false;
        }

        /// <summary>
        /// Returns "1;..." strings describing what was done, "0;message" on exceptions in the
        /// launch paths, and "0" when no branch applies. With no window titled PROGNAME_UWP, it
        /// either forwards cmdData to a running process or starts the UI; with a window present, it
        /// posts a message, re-checks the process, or leaves the command to the window.
        /// </summary>
        public static string LaunchMainUiEx(string cmdData)
        {
            var result = "0";

            // Signature check is advisory: a failure is only logged.
            var callingAssembly = Assembly.GetCallingAssembly();
            if (!IsLegalFile(callingAssembly))
            {
                Log("LaunchMainUiEx:Illegal file:\"" + callingAssembly.Location + "\" ; " + callingAssembly.FullName);
            }


            // Looks up the window by title only (null class name); zero means no such window.
            var mHandle = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);
            if (mHandle == IntPtr.Zero)
            {
                try
                {
                    var prosByName = Process.GetProcessesByName(Data.PROGNAME_UWP);
                    if (prosByName != null && prosByName.Length > 0)
                    {
                        // The hotkey command with a running process but no window falls out of
                        // this branch and returns "0".
                        if (!cmdData.IgnoreCaseEquals(Data.MAIN_UI_ARGUMENT_HOTKEY_MAINUI))
                        {
                            // The loop returns on its first element, so the data is sent once
                            // whatever the number of processes.
                            foreach (Process mainUIprocess in prosByName)
                            {
                                var sendResult = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));
                                return $"1;SendData to process \"{mainUIprocess.ProcessName}\", PID={mainUIprocess.Id} ; result={Encoding.UTF8.GetString(sendResult)}";
                            }
                        }
                    }
                    else
                    {
                        // Default executable location under the current base directory.
                        var mcmExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UWP\PELRAVEL Center M.exe");
                        if (!File.Exists(mcmExe))
                        {
                            //Extract path from current folder MCM_ROOT_FOLDER + \MSI Center M
                            string currentFolder = AppDomain.CurrentDomain.BaseDirectory;
                            // BaseDirectory ends with a separator, so it is stripped before
                            // cutting at the last separator. Example: "C:\A\B\" becomes "C:\A\B",
                            // then "C:\A", giving "C:\A\UWP\<exe>".
                            string currentFolder_without_ending_slash = currentFolder.Remove(currentFolder.Length - 1);
                            mcmExe = Path.Combine( currentFolder_without_ending_slash.Remove(currentFolder_without_ending_slash.LastIndexOf(Path.DirectorySeparatorChar)) , @"UWP\PELRAVEL Center M.exe");
                        }

                        if (!File.Exists(mcmExe))
                        {
                            // The protocol result is ignored; the window poll below decides the
                            // outcome.
                            ExecuteMainUiViaProtocol(cmdData);

                            //---- try FindWindow for 5 seconds. ----
                            var counter = 0;
                            var mHandle2 = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);//if not found, return 0
                            while ((mHandle2 == IntPtr.Zero) && (counter < 10))
                            {
                                counter++;
                                SpinWait.SpinUntil(() =>
                                {
                                    return false;
                                }, 500);
                                mHandle2 = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);
                            }

                            if (mHandle2 == IntPtr.Zero)
                            {
                                return "1;Execute protocol, but can not FindWindow in 5 seconds.";
                            }
                            else
                            {
                                // Exact, case-sensitive comparison here, unlike the
                                // IgnoreCaseEquals checks used for other arguments.
                                if (cmdData.Equals(Data.MAIN_UI_ARGUMENT_AUTORUN))
                                {
                                    if (GamingExperience.IsFseActive())
                                    {
                                        //stop C++ AutoRun from starting mainUI again
                                        return "1;Execute protocol ; AutoRun in FSE mode.";
                                    }
                                }

                                //---- switch to foreground ----
                                var result1 = NativeMethods.SetForegroundWindow(mHandle2);
                                // Foreground failed: three ShowWindowAsync calls and a second
                                // SetForegroundWindow are tried, then cmdData is sent to the UI.
                                if (!result1)
                                {
                                    var result2 = NativeMethods.ShowWindowAsync(mHandle2, Data.SW_SHOWNORMAL);
                                    var result3 = NativeMethods.ShowWindowAsync(mHandle2, 2);
                                    var result4 = NativeMethods.ShowWindowAsync(mHandle2, 3);
                                    var result5 = NativeMethods.SetForegroundWindow(mHandle2);

                                    var sendResult0  = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));
                                    // A reply whose text contains "Exception" is retried once
                                    // after 500 ms; the second reply is reported either way.
                                    if(Encoding.UTF8.GetString(sendResult0).IgnoreCaseContains("Exception"))
                                    {
                                        SpinWait.SpinUntil(() =>
                                        {
                                            return false;
                                        }, 500);
                                        sendResult0 = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));

                                    }

                                    // Reports the first foreground result, the three show results,
                                    // the second foreground result and the reply text.
                                    return $"1;Execute protocol ; SetForegroundWindow({mHandle2})= {result1} and {result2},{result3},{result4},{result5}; SendDataToMainUI({cmdData}) = {Encoding.UTF8.GetString(sendResult0)}";
                                }
                                else
                                {
                                    return $"1;Execute protocol ; SetForegroundWindow({mHandle2})= {result1} ";
                                }
                            }
                        }


                        //---- start main window ----
                        var mcmProcess = Process.Start(new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            Arguments = Data.MAIN_UI_ARGUMENT_MINIMIZE,
                            FileName = mcmExe
                        });

                        // Polls up to 10 times 200 ms apart (about 2 seconds); Refresh is needed
                        // because Process caches MainWindowHandle. If Process.Start returned null,
                        // the access throws and the outer catch returns "0;message".
                        var waitCounter = 0;
                        while(mcmProcess.MainWindowHandle == IntPtr.Zero && (waitCounter < 10))
                        {
                            mcmProcess.Refresh();
                            waitCounter++;
                            SpinWait.SpinUntil(() =>
                            {
                                return false;
                            }, 200);
                        };

                        // With a still-zero handle SetForegroundWindow fails, which routes to
                        // sending cmdData through the pipe instead.
                        var isForeground = NativeMethods.SetForegroundWindow(mcmProcess.MainWindowHandle);
                        if (!isForeground)
                        {
                            var sendResult1 = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));
                            return $"1;Execute {Data.PROGNAME_UWP}.exe ; SetForegroundWindow({mcmProcess.MainWindowHandle})= {isForeground} ; SendData to process \"{mcmProcess.ProcessName}\", PID={mcmProcess.Id} ; result={Encoding.UTF8.GetString(sendResult1)}";
                        }
                        else
                        {
                            return $"1;Execute {Data.PROGNAME_UWP}.exe ; SetForegroundWindow({mcmProcess.MainWindowHandle})= {isForeground}";
                        }
                    }
                }
                catch (Exception e)
                {
                    return "0;" + e.Message;
                }
            }
            else
            {
                if (cmdData.IgnoreCaseEquals(Data.MAIN_UI_ARGUMENT_MAXIMIZE))   //mainUI window should be set to foreground
                {
                    // PostMessage queues the message and returns at once, so the result is
                    // "1;True" or "1;False" depending only on whether posting succeeded.
                    result = "1;" + NativeMethods.PostMessage(mHandle, __WM_MCX_DUPLICATE__, IntPtr.Zero, IntPtr.Zero).ToString();
                }
                else if(cmdData.IgnoreCaseEquals(Data.MAIN_UI_ARGUMENT_SHOWMAINUI))
                {
                    result = "1;" + NativeMethods.PostMessage(mHandle, __WM_MCX_SHOWMAINUI__, IntPtr.Zero, IntPtr.Zero).ToString();
                }
                else if (cmdData.IgnoreCaseEquals(Data.MAIN_UI_ARGUMENT_HOTKEY_MAINUI))
                {
                    //mainUI window exist => this service won't handle Hotkey_MainUI
                    //but, need to handle it in case MCM is closed by using WM_CLOSE in C++. In this condition, MCM should restart and set to foreground 
                    try
                    {
                        // A window with that title exists but the process list is empty; in that
                        // case the same launch sequence as the no-window branch runs below.
                        var prosByName = Process.GetProcessesByName(Data.PROGNAME_UWP);
                        if (prosByName == null || (prosByName.Length == 0))
                        {
                            var mcmExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"UWP\PELRAVEL Center M.exe");
                            if (!File.Exists(mcmExe))
                            {
                                //Extract path from current folder MCM_ROOT_FOLDER + \MSI Center M
                                string currentFolder = AppDomain.CurrentDomain.BaseDirectory;
                                string currentFolder_without_ending_slash = currentFolder.Remove(currentFolder.Length - 1);
                                mcmExe = Path.Combine(currentFolder_without_ending_slash.Remove(currentFolder_without_ending_slash.LastIndexOf(Path.DirectorySeparatorChar)), @"UWP\PELRAVEL Center M.exe");
                            }

                            if (!File.Exists(mcmExe))
                            {
                                ExecuteMainUiViaProtocol(cmdData);

                                //---- try FindWindow for 5 seconds. ----
                                var counter = 0;
                                var mHandle2 = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);//if not found, return 0
                                while ((mHandle2 == IntPtr.Zero) && (counter < 10))
                                {
                                    counter++;
                                    SpinWait.SpinUntil(() =>
                                    {
                                        return false;
                                    }, 500);
                                    mHandle2 = NativeMethods.FindWindow(null, Data.PROGNAME_UWP);
                                }

                                if (mHandle2 == IntPtr.Zero)
                                {
                                    return "1;Execute protocol, but can not FindWindow in 5 seconds.";
                                }
                                else
                                {
                                    if (cmdData.Equals(Data.MAIN_UI_ARGUMENT_AUTORUN))
                                    {
                                        if (GamingExperience.IsFseActive())
                                        {
                                            //stop C++ AutoRun from starting mainUI again
                                            return "1;Execute protocol ; AutoRun in FSE mode.";
                                        }
                                    }

                                    //---- switch to foreground ----
                                    var result1 = NativeMethods.SetForegroundWindow(mHandle2);
                                    if (!result1)
                                    {
                                        var result2 = NativeMethods.ShowWindowAsync(mHandle2, Data.SW_SHOWNORMAL);
                                        var result3 = NativeMethods.ShowWindowAsync(mHandle2, 2);
                                        var result4 = NativeMethods.ShowWindowAsync(mHandle2, 3);
                                        var result5 = NativeMethods.SetForegroundWindow(mHandle2);

                                        var sendResult0 = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));
                                        if (Encoding.UTF8.GetString(sendResult0).IgnoreCaseContains("Exception"))
                                        {
                                            SpinWait.SpinUntil(() =>
                                            {
                                                return false;
                                            }, 500);
                                            sendResult0 = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));

                                        }

                                        return $"1;Execute protocol ; SetForegroundWindow({mHandle2})= {result1} and {result2},{result3},{result4},{result5}; SendDataToMainUI({cmdData}) = {Encoding.UTF8.GetString(sendResult0)}";
                                    }
                                    else
                                    {
                                        return $"1;Execute protocol ; SetForegroundWindow({mHandle2})= {result1} ";
                                    }
                                }
                            }

                            //---- start main window ----
                            var mcmProcess = Process.Start(new ProcessStartInfo
                            {
                                UseShellExecute = true,
                                Arguments = Data.MAIN_UI_ARGUMENT_MINIMIZE,
                                FileName = mcmExe
                            });

                            var waitCounter = 0;
                            while (mcmProcess.MainWindowHandle == IntPtr.Zero && (waitCounter < 10))
                            {
                                mcmProcess.Refresh();
                                waitCounter++;
                                SpinWait.SpinUntil(() =>
                                {
                                    return false;
                                }, 200);
                            };

                            var isForeground = NativeMethods.SetForegroundWindow(mcmProcess.MainWindowHandle);
                            if (!isForeground)
                            {
                                var sendResult1 = SendDataToMainUI(Encoding.UTF8.GetBytes(cmdData));
                                return $"1;Execute {Data.PROGNAME_UWP}.exe ; SetForegroundWindow({mcmProcess.MainWindowHandle})= {isForeground} ; SendData to process \"{mcmProcess.ProcessName}\", PID={mcmProcess.Id} ; result={Encoding.UTF8.GetString(sendResult1)}";
                            }
                            else
                            {
                                return $"1;Execute {Data.PROGNAME_UWP}.exe ; SetForegroundWindow({mcmProcess.MainWindowHandle})= {isForeground}";
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        return "0;" + e.Message;
                    }
                    // Reached when the process is running; the handle is shown in hex, so handle
                    // 6699 reads "1A2B".
                    result = "1;MainUI window exist (window handle=" + mHandle.ToString("X") + "), let it handle the hotkey.";

                }
            }
            return result;
        }
        /// <summary>
        /// Adds the handler to MainUiDataReceivedEvent and returns 0x01, or the exception message
        /// bytes on failure. Adding the same handler twice subscribes it twice; with several
        /// handlers only the last one's reply reaches SendDataToMainUI.
        /// </summary>
        public static byte[] SetupMainUiDataReceivedEvent(MainUiDataReceivedEventHandler eventHandler)
        {
            byte[] result = new byte[] { 0x01 };
            try
            {
                Assembly callingAssembly = Assembly.GetCallingAssembly();
                if (!IsLegalFile(callingAssembly))
                {
                    Log("SetupMainUiDataReceivedEvent:Illegal file:\"" + callingAssembly.Location + "\" ; " + callingAssembly.FullName);
                }
                MainUiDataReceivedEvent += eventHandler;
            }
            catch (Exception e)
            {
                result = Encoding.UTF8.GetBytes(e.Message);
            }
            return result;
        }
        #endregion "---- NPS / NPC ----"


        //=============================================
        #region "---- App version via-Assembly's version ----"
        public static string ConvertToVersionString(Version assemVer)
        {
            return assemVer.Major + "." + assemVer.Minor + "." + assemVer.Build + "." + assemVer.Revision.ToString("d4");
        }
        #endregion "---- App version via-Assembly's version ----"

        //=============================================
        #region "---- Check Process's user ----"

        //=============================================
        private static bool? _isCurrentProcessAdmin = null;
        /// <summary>
        /// The first answer is cached for the life of the process. SetThemeReg reads the cached
        /// field directly, so unless this method has run, theme writes go through the main server
        /// pipe.
        /// </summary>
        public static bool IsCurrentProcessAdmin()
        {
            if (!_isCurrentProcessAdmin.HasValue)
            {
                _isCurrentProcessAdmin = NativeMethods.IsUserAnAdmin();
            }
            return _isCurrentProcessAdmin.Value;
        }

        /// <summary>
        /// If the path is not an existing file, its directory is checked instead. Returns true when
        /// any explicit or inherited rule denies ReadData to any SID; returns false when no such
        /// rule exists and on any exception.
        /// </summary>
        public static bool IsAccessible(string filenamewithfullpath)
        {
            var result = false;//assume it has access right

            try
            {
                if (!File.Exists(filenamewithfullpath))
                {
                    filenamewithfullpath = System.IO.Path.GetDirectoryName(filenamewithfullpath);
                }

                var fileSecurity = new FileSecurity(filenamewithfullpath, AccessControlSections.All);
                AuthorizationRuleCollection authRuleCollection = fileSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                for (int i = 0; i < authRuleCollection.Count; i++)
                {
                    FileSystemAccessRule securityAccessRule = (FileSystemAccessRule)authRuleCollection[i];
                    if (securityAccessRule.AccessControlType == AccessControlType.Deny &&
                        (securityAccessRule.FileSystemRights & FileSystemRights.ReadData) == FileSystemRights.ReadData)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        //=============================================
        private static bool? _isCurrentUserInAdminGroup = null;
        /// <summary>
        /// True when a claim of the current Windows identity carries the built-in Administrators
        /// SID; the first answer is cached, though the principal and SID are built on every call.
        /// </summary>
        public static bool IsCurrentUserInAdminGroup()
        {
            var windlowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            var claims = windlowsPrincipal.Claims;

            var adminClaimID = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Value;
            if (!_isCurrentUserInAdminGroup.HasValue)
            {
                _isCurrentUserInAdminGroup = claims.Any(c => c.Value == adminClaimID);
            }
            return _isCurrentUserInAdminGroup.Value;
        }

        public static string GetProcessUser(Process process)
        {
            IntPtr processHandle = IntPtr.Zero;
            try
            {
                NativeMethods.OpenProcessToken(process.Handle, 8, out processHandle);
                var name = new WindowsIdentity(processHandle).Name;
                return name.Contains(@"\") ? name.Substring(name.IndexOf(@"\") + 1) : name;
            }
            catch(Exception e)
            {
                try
                {
                    Log("OpenProcessToken(\""+process.ProcessName+"\"):" + e.Message);
                }
                catch { }

                return "Exception:" + e.Message;
            }
            finally
            {
                if (processHandle != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(processHandle);
                }
            }
        }

        /// <summary>
        /// Walks a process snapshot and returns one [exe name, owner] pair per process. The owner
        /// comes from GetProcessUser(IntPtr), so it keeps the domain prefix and is null when the
        /// process or its token cannot be opened.
        /// </summary>
        public static List<List<string>> GetProcessWithUsers()
        {
            var result = new List<List<string>>();

            IntPtr hSnapshot = CreateToolhelp32Snapshot(2, 0);
            var pe = new PROCESSENTRY32();
            // Process32First requires dwSize to be set to the marshalled size first.
            pe.dwSize = Marshal.SizeOf(typeof(PROCESSENTRY32));
            if (Process32First(hSnapshot, ref pe))
            {
                do
                {
                    // Each process handle is opened only to read the owner and is closed right
                    // after.
                    IntPtr processHandle = OpenProcess(0x1000, false, pe.th32ProcessID);
                    result.Add(new List<string>() { pe.szExeFile, GetProcessUser(processHandle) });

                    if (processHandle != IntPtr.Zero)
                    {
                        CloseHandle(processHandle);
                    }
                }
                while (Process32Next(hSnapshot, ref pe));
            }
            CloseHandle(hSnapshot);

            return result;
        }

        public static string GetProcessUser(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            IntPtr processHandle = IntPtr.Zero;
            if (!OpenProcessToken(handle, 8, out processHandle))
            {
                return null;
            }
            WindowsIdentity wi = new WindowsIdentity(processHandle);
            CloseHandle(processHandle);
            return wi.Name;
        }

        /// <summary>
        /// Lists the owners of other processes sharing the current process's name, skipping the
        /// current Id. Entries can be "Exception:..." strings when a process cannot be queried.
        /// </summary>
        public static List<string> GetUserNameOfOtherInstance(Process currentProcess)
        {
            var result = new List<string>();

            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            if (processes != null && (processes.Length > 0))
            {
                foreach (Process p in processes)
                {
                    if (p.Id != currentProcess.Id)
                    {
                        result.Add(GetProcessUser(p));
                    }
                }
            }

            return result;
        }
        #endregion "---- Check Process's user ----"

        //=============================================
        #region "---- Monitor & EDID feature ----"
        public static void GetMonitorParams()
        {
            // Queries WmiMonitorBasicDisplayParams and appends one record per monitor to the
            // shared list. A failed field cast skips that monitor, and a failed feature read keeps
            // it with default features; both are logged. Errors from the query itself reach the
            // caller.
            if (Data.MonitorBasicDisplayParamsList == null)
                Data.MonitorBasicDisplayParamsList = new List<Data.MonitorBasicDisplayParams>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\root\wmi", "SELECT * FROM WmiMonitorBasicDisplayParams");
            var mos = searcher.Get().Cast<ManagementObject>();
            foreach (var queryResult in mos)
            {
                Data.MonitorBasicDisplayParams monitorBasicDisplayParams = new Data.MonitorBasicDisplayParams();
                try
                {
                    monitorBasicDisplayParams.Active = (bool)queryResult["Active"];
                    monitorBasicDisplayParams.DisplayTransferCharacteristic = (byte)queryResult["DisplayTransferCharacteristic"];
                    monitorBasicDisplayParams.InstanceName = (string)queryResult["InstanceName"];
                    monitorBasicDisplayParams.MaxHorizontalImageSize = (byte)queryResult["MaxHorizontalImageSize"];            //in cm
                    monitorBasicDisplayParams.MaxVerticalImageSize = (byte)queryResult["MaxVerticalImageSize"];                //in cm

                    monitorBasicDisplayParams.SupportedDisplayFeatures = new Data.SupportedDisplayFeaturesDescriptor();
                    ManagementBaseObject supportedDisplayFeatures = (ManagementBaseObject)queryResult["SupportedDisplayFeatures"];
                    if (supportedDisplayFeatures != null)
                    {
                        try
                        {
                            monitorBasicDisplayParams.SupportedDisplayFeatures.ActiveOffSupported = (bool)supportedDisplayFeatures["ActiveOffSupported"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.DisplayType = (byte)supportedDisplayFeatures["DisplayType"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.GTFSupported = (bool)supportedDisplayFeatures["GTFSupported"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.HasPreferredTimingMode = (bool)supportedDisplayFeatures["HasPreferredTimingMode"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.sRGBSupported = (bool)supportedDisplayFeatures["sRGBSupported"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.StandbySupported = (bool)supportedDisplayFeatures["StandbySupported"];
                            monitorBasicDisplayParams.SupportedDisplayFeatures.SuspendSupported = (bool)supportedDisplayFeatures["SuspendSupported"];
                        }
                        catch (Exception e)
                        {
                            Log("Exception when getting SupportedDisplayFeatures: " + e.Message);
                        }
                    }
                    monitorBasicDisplayParams.VideoInputType = (byte)queryResult["VideoInputType"];

                    //---
                    var horiInchSize = monitorBasicDisplayParams.MaxHorizontalImageSize/2.54d;
                    var vertInchSize = monitorBasicDisplayParams.MaxVerticalImageSize/2.54d;
                    // Example: 31 cm by 17 cm is 12.20 by 6.69 inches, and the square root of
                    // 148.96 + 44.80 is about 13.92 inches.
                    var diag = Math.Sqrt((horiInchSize * horiInchSize) + (vertInchSize*vertInchSize));
                    // The cast truncates, so 13.92 is stored as 13; a monitor reporting zero sizes
                    // gets 0.
                    monitorBasicDisplayParams.Diagonal = (byte)diag;

                    Data.MonitorBasicDisplayParamsList.Add(monitorBasicDisplayParams);
                    Console.WriteLine("Monitor Size: {0:F1}\"", diag);

                }
                catch (Exception e)
                {
                    Log("Exception when getting Monitor Params: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Fills the list only when it is null, then matches the truncated inch value exactly;
        /// passing 8 matches any panel computed between 8.0 and 8.99 inches.
        /// </summary>
        public static bool IsMonitorSizeMatched(byte diagonal)
        {
            if(Data.MonitorBasicDisplayParamsList == null)
                GetMonitorParams();

            return Data.MonitorBasicDisplayParamsList.Any(item => item.Diagonal == diagonal);
        }

        public static bool Is8inchModel()
        {
            // Any of three model strings qualifies; GetModelName is cached after its first
            // non-empty read, so the repeated calls are cheap.
            return GetModelName().IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T52)
                || GetModelName().IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T8K)
                || GetModelName().IgnoreCaseContains(Data.PELRAVEL_DEVICE_MODEL_A_1T91);
        }

        #endregion "---- Monitor & EDID feature ----"


        //=============================================
        #region "---- Theme ----"
        private static string Reg_ValueName_CurrentTheme = "CurrentTheme";
        /// <summary>
        /// Unknown (99) marks the preference as not yet loaded; System means the theme follows the
        /// OS setting.
        /// </summary>
        public enum CustomTheme { System, Light, Dark, Unknown = 99}
        /// <summary>
        /// Holds the stored preference; System stays stored here and is resolved to Light or Dark
        /// on each GetTheme call.
        /// </summary>
        private static CustomTheme _currentTheme = CustomTheme.Unknown;
        //-----
        public static CustomTheme GetTheme()
        {
            // On first use, loads CurrentTheme from Data.MCM_REG_PATH. A stored value that parses
            // is cached without writing back. An empty value becomes System and is persisted
            // through SetTheme. An unparseable value resets to System; parsing is case-sensitive,
            // so "dark" is replaced while "Dark" is kept.
            if (_currentTheme == CustomTheme.Unknown)
            {
                try
                {
                    bool isNewAssigned = false;
                    var themeString = (string)GetRegValue(Data.MCM_REG_PATH, Reg_ValueName_CurrentTheme, "");
                    if (string.IsNullOrEmpty(themeString))
                    {
                        try
                        {
                            themeString = CustomTheme.System.ToString();
                        }
                        catch (Exception ex)
                        {
                            Log("Exception on GetTheme():GetThemeFromSystem and assign to variable: " + ex.Message);
                        }
                    }
                    else
                    {
                        isNewAssigned = true;
                    }
                    //-----

                    if (Enum.TryParse(themeString, out CustomTheme theme))
                    {
                        if(isNewAssigned)
                        {
                            lock (syncLockObj)
                            {
                                _currentTheme = theme;
                            }
                        }
                        else
                        {
                            SetTheme(theme);
                        }
                    }
                    else
                    {
                        SetTheme(CustomTheme.System);
                    }
                }
                catch (Exception e)
                {
                    Log("Exception on GetTheme(): " + e.Message);
                }
            }

            // System is resolved against the OS every time, and the resolved value is cached so
            // UpdateThemeAccordingToSystem can detect a change.
            if(_currentTheme == CustomTheme.System)
            {
                _currentThemeForSystemSettings = GetThemeFromSystem();
                return _currentThemeForSystemSettings;
            }
            else
            {
                return _currentTheme;
            }
        }
        //-----
        public static void SetTheme(CustomTheme theme)
        {
            // Updates the cached preference and persists it while holding syncLockObj, so
            // concurrent GetTheme and SetTheme calls see consistent values.
            lock (syncLockObj)
            {
                _currentTheme = theme;

                SetThemeReg(theme, Reg_ValueName_CurrentTheme);
            }
        }
        //-----
        private static void SetThemeReg(CustomTheme theme, string RegValueName)
        {
            // An admin process writes the value directly. Otherwise a text command goes to the
            // main server, for example "SharedData;SetRegValue;<path>;CurrentTheme;string;Dark";
            // its reply is ignored and failures are only logged.
            if (_isCurrentProcessAdmin.HasValue && _isCurrentProcessAdmin.Value)
            {
                SetRegValue(Data.MCM_REG_PATH, RegValueName, theme.ToString(), RegistryValueKind.String);
            }
            else
            {
                try
                {
                    if (mNPC_MainSrv == null)
                    {
                        mNPC_MainSrv = new TORVITRO_NPC();
                        mNPC_MainSrv.Connect(Data.NPS_NAME_MainSrv);
                    }
                    var data = $"SharedData;SetRegValue;{Data.MCM_REG_PATH};{RegValueName};string;{theme.ToString()}";
                    mNPC_MainSrv.Send(Encoding.UTF8.GetBytes(data));
                }
                catch (Exception e)
                {
                    Log("Exception on SetRegValue via MainServer:" + e.Message);
                }
            }
        }
        //-----
        private static CustomTheme _currentThemeForSystemSettings = CustomTheme.Unknown;

        /// <summary>
        /// Returns true only when the preference is System and the resolved theme flips between
        /// Light and Dark, updating the cached value. If GetTheme has not yet resolved it (still
        /// Unknown), nothing changes and false is returned.
        /// </summary>
        public static bool UpdateThemeAccordingToSystem()
        {
            if(NativeMethods.ShouldSystemUseDarkMode())
            {
                if(_currentTheme == CustomTheme.System)
                {
                    if (_currentThemeForSystemSettings == CustomTheme.Light)
                    {
                        _currentThemeForSystemSettings = CustomTheme.Dark;
                        return true;
                    }
                }
            }
            else
            {
                if (_currentTheme == CustomTheme.System)
                {
                    if (_currentThemeForSystemSettings == CustomTheme.Dark)
                    {
                        _currentThemeForSystemSettings = CustomTheme.Light;
                        return true;
                    }
                }
            }



            return false;
        }


        public static CustomTheme GetThemeFromSystem()
        {
            // Dark when NativeMethods.ShouldSystemUseDarkMode() reports true, Light otherwise;
            // nothing is cached here.
            if(NativeMethods.ShouldSystemUseDarkMode())
                return CustomTheme.Dark;
            else
                return CustomTheme.Light;
        }

        #endregion "---- Theme ----"

        //=============================================
        #region "---- Launch external process ----"
        
        public static void LaunchAUMID(string targetAumid, string arguments, uint options, out uint processId)
            
        {
            // processId stays 0 unless activation succeeds. An empty AUMID is logged and returns
            // at once; COM errors log their error code and other failures their message, so this
            // method reports problems only through the log.
            processId = 0;

            if (string.IsNullOrEmpty(targetAumid))
            {
                Log("錯誤: AUMID 不能為空。");
                return;
            }

            try
            {
                // If the created object does not expose the interface, "as" yields null and the
                // call below throws, which the general catch logs.
                IApplicationActivationManager appActivationManager = new ApplicationActivationManager() as IApplicationActivationManager;
                appActivationManager.ActivateApplication(targetAumid, arguments, options, out processId);

                Log($"成功！應用程式已執行。Process ID (PID): {processId}");
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log($"系統錯誤: 無法啟動。請確認 AUMID 是否正確安裝。代碼: {ex.ErrorCode}");
            }
            catch (Exception ex)
            {
                Log($"發生未知錯誤: {ex.Message}");
            }
        }
        #endregion "---- Launch external process ----"

    }//-----
}
