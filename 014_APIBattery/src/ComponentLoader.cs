/*
 * Serves as the battery component behind IComponentLoader: MainEntry installs the command
 * processor and starts a thread that opens the named pipe, creates the WMI library and pushes the
 * registry's battery mode to the EC when the two differ. DataReceived then answers host commands;
 * SetBatteryMode stores the requested mode in the registry, writes it to the EC, reads it back and
 * starts a retry thread on a mismatch. A mode is an index 0, 1 or 2 in the registry and in
 * RecordECBatteryMode, and a value 100, 80 or 60 in the low seven bits of one EC byte, reached
 * through WMI major version 2 or else direct memory access over the pipe.
 */
using SharedData;
using System.Windows.Controls;
using NamedPipeClientLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Linq;
using MSIWMIACPI2;
using Microsoft.Win32;
namespace API_Battery
{
    public class ComponentLoader : IComponentLoader
    {
        readonly LogWriter logtofile = LogWriter.GlobalInstance;
        /// <summary>
        /// Path of the calibration program under Data.Root_Folder_in_PFile; both launch routes in
        /// DataReceived use it, and the LaunchBatteryCalibration reply returns it.
        /// </summary>
        private string MSIBatteryCalibration_Exe = System.IO.Path.Combine(Data.Root_Folder_in_PFile, "MSIBatteryCalibration.exe");
        /// <summary>
        /// Mode index read from the registry at startup, kept as text; it stays "0" if the registry
        /// read throws, and Process_BatteryInitial parses it to compare with the EC.
        /// </summary>
        private string BatteryLevel = "0";
        /// <summary>
        /// Created by Process_BatteryInitial on the startup thread; the read and write helpers
        /// consult its WmiMajorVersion to choose between the WMI call and pipe memory access, so
        /// writes need it to exist first.
        /// </summary>
        private WmiAcpiLib2 _wmiAcpiLib = null;

        /// <summary>
        /// True while no retry thread is running; DataReceived starts a new retry thread only while
        /// it is true, clearing it first, and Process_ReSyncECBatteryMode sets it again when it
        /// ends.
        /// </summary>
        private bool bDoneThread = true;
        public bool bSupportWMI20 = false;


        public event SendDataEventHandler SendDataEvent;
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        #region  IAPLoader 
        /// <summary>
        /// Dispatches on a case-insensitive prefix of the UTF-8 text; before MainEntry has set
        /// DataCenter.Processor the input is returned unchanged, and text matching none of the
        /// three prefixes goes to CommandProcessor.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            if (DataCenter.Processor == null) return data;

            String strMsg = System.Text.Encoding.UTF8.GetString(data);

            // DateTime.Now.ToString() gives local time formatted by the current culture.
            if (strMsg.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
                return Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            else if (strMsg.StartsWith("LaunchBatteryCalibration", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Stays empty if the dark-mode query throws, so the launch argument then ends
                    // in a bare hyphen, e.g. "1033-".
                    string CurrentTheme = "";
                    var registry_CustomTheme = (string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M", "CurrentTheme", "");
                    // An empty or missing CurrentTheme value and the stored value "System" both
                    // follow the system dark-mode setting; any other stored value is passed to the
                    // program as it is.
                    if (string.IsNullOrEmpty(registry_CustomTheme)) // Without Registry Value
                    {
                        try
                        {
                            if (NativeMethods.ShouldSystemUseDarkMode())
                            {
                                CurrentTheme = API.CustomTheme.Dark.ToString();
                                logtofile.WriteLine("CurrentTheme from system: " + CurrentTheme);
                            }
                            else
                            {
                                CurrentTheme = API.CustomTheme.Light.ToString(); ;
                                logtofile.WriteLine("CurrentTheme from system: " + CurrentTheme);
                            }
                        }
                        catch (Exception ex)
                        {
                            logtofile.WriteLine("Exception on GetTheme():GetThemeFromSystem and assign to variable: " + ex.Message);
                        }
                    }
                    else
                    {
                        CurrentTheme = registry_CustomTheme.ToString();
                        logtofile.WriteLine("CurrentTheme from registry: " + CurrentTheme);
                        if (CurrentTheme == "System")
                        {
                            try
                            {
                                if (NativeMethods.ShouldSystemUseDarkMode())
                                {
                                    CurrentTheme = API.CustomTheme.Dark.ToString();
                                    logtofile.WriteLine("CurrentTheme from system: " + CurrentTheme);
                                }
                                else
                                {
                                    CurrentTheme = API.CustomTheme.Light.ToString(); ;
                                    logtofile.WriteLine("CurrentTheme from system: " + CurrentTheme);
                                }
                            }
                            catch (Exception ex)
                            {
                                logtofile.WriteLine("Exception on GetTheme():GetThemeFromSystem and assign to variable: " + ex.Message);
                            }
                        }
                    }

                    // The culture name is split on '-' so that only the language part picks the
                    // code, e.g. "de-AT" and "de-DE" both give "1031".
                    string[] Culture = CultureInfo.CurrentUICulture.Name.Split('-');
                    string CurrentLang = "Resx_Lang_en-US";
                    if (Culture == null || Culture.Length < 1)
                        CurrentLang = "1033"; //English


                    // An empty culture name, as with the invariant culture, leaves an empty first
                    // segment and falls to the default "1033".
                    switch (Culture[0])
                    {
                        case "de":
                            CurrentLang = "1031";
                            break;
                        case "es":
                            CurrentLang = "3082";
                            break;
                        case "fr":
                            CurrentLang = "1036";
                            break;
                        case "it":
                            CurrentLang = "1040";
                            break;
                        case "ja":
                            CurrentLang = "1041";
                            break;
                        case "ko":
                            CurrentLang = "1042";
                            break;
                        case "pl":
                            CurrentLang = "1045";
                            break;
                        case "pt":
                            CurrentLang = "2070";
                            break;
                        case "tr":
                            CurrentLang = "1055";
                            break;
                        case "ru":
                            CurrentLang = "1049";
                            break;
                        case "zh":
                            // Chinese is decided by the second segment, compared with
                            // IgnoreCaseEquals against the listed entries: "zh-TW" or "zh-Hant-HK"
                            // give "1028", while "zh-CN" or "zh-Hans" give "2052".
                            if (Culture.Length > 1)
                                CurrentLang = new string[] { "TW", "Hant", "HK", "MO", "CHT" }.Any(
                                    s => s.IgnoreCaseEquals(Culture[1])) ? "1028" : "2052";
                            break;
                        default:
                            CurrentLang = "1033";//English
                            break;
                    }

                    // The program receives one argument "<code>-<theme>", e.g. "1041-Dark" for a
                    // Japanese UI in dark mode.
                    string Launch_Calibration_Settings = CurrentLang + "-" + CurrentTheme;
                    logtofile.WriteLine("Launch BatteryCalibration with: " + Launch_Calibration_Settings);
                    Process BatteryCalibration_Exe = new Process()
                    {
                        StartInfo =
                        {
                            FileName = MSIBatteryCalibration_Exe,
                            Arguments = Launch_Calibration_Settings,
                            UseShellExecute=false,
                        }
                    };

                    BatteryCalibration_Exe.Start();
                    // A zero timeout returns at once, so the command does not wait for the
                    // calibration program to finish.
                    BatteryCalibration_Exe.WaitForExit(0);
                    logtofile.WriteLine("Launch done...");
                }
                catch (Exception) // Just in case not setting arguments when launching exe
                {
                    // Any failure above falls back to starting the program with no arguments; an
                    // exception from this fallback leaves DataReceived.
                    Process.Start(MSIBatteryCalibration_Exe);
                }
                // The reply is the program path in UTF-8 on both the normal and the fallback
                // route.
                return Encoding.UTF8.GetBytes(this.MSIBatteryCalibration_Exe ?? String.Empty);
            }
            else if (strMsg.StartsWith("SetBatteryMode:", StringComparison.InvariantCultureIgnoreCase))
            {
                // Drops the 15-character "SetBatteryMode:" prefix, so "SetBatteryMode:2" leaves
                // "2".
                strMsg = strMsg.Remove(0, 15);
                // The raw text is stored before it is parsed; a non-numeric value makes
                // Convert.ToInt32 below throw out of DataReceived with the registry already
                // written.
                API.SetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Battery", "BatteryLevel", strMsg, RegistryValueKind.String);
                RecordECBatteryMode = Convert.ToInt32(strMsg);
                // While an earlier request is still being synced, later ones only update the
                // registry and RecordECBatteryMode and return "1"; a running retry thread picks
                // the new value up from the registry on its next attempt.
                if (!bReceiveSyncECBatterymode)
                {
                    bReceiveSyncECBatterymode = true;
                    try
                    {
                        ResumeAIBatteryMode();
                        logtofile.WriteLine("API: DataReceived, SetBatteryMode done!!! dataStr: " + strMsg);

                        // The read-back overwrites RecordECBatteryMode with the mode the EC now
                        // reports, so the comparison checks the write; e.g. a request "1" that
                        // left 100 in the EC reads back as 0 and starts the retry thread.
                        GetBatteryModeInEC();
                        if (RecordECBatteryMode != Convert.ToInt32(strMsg))
                        {
                            logtofile.WriteLine(string.Format("API: DataReceived, if RecordECBatteryMode:{0} != {1}",RecordECBatteryMode, strMsg));
                            if (bDoneThread)
                            {
                                bDoneThread = false;
                                Thread _Process_ReSyncECBatteryMode = new Thread(Process_ReSyncECBatteryMode);
                                _Process_ReSyncECBatteryMode.Start();
                            }
                        }
                        else
                        {
                            // The read-back matched, so the next request takes the sync path
                            // again.
                            bReceiveSyncECBatterymode = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        logtofile.WriteLine("API: DataReceived" + ex.Message);
                        bReceiveSyncECBatterymode = false;
                        // A failure in the write or read-back replies "False" instead of "1" and
                        // clears the flag so a later request can try again.
                        return Encoding.UTF8.GetBytes(bool.FalseString);
                    }
                }
                return Encoding.UTF8.GetBytes("1");
            }
            else
            {
                return DataCenter.Processor?.ProcessCommand(data);
            }
        }
        /// <summary>
        /// Returns the raw EC byte holding the mode; after a failed WMI call or a logged exception
        /// it returns the previous ECBatteryMemory value, which is 0 before any successful read.
        /// </summary>
        private uint ReadECBatteryMemory()
        {
            try
            {
                bool result = false;
                // Major version 2 or higher fetches the byte with a WMI GET call for item 0xD7 and
                // a single zero argument, where Flag 1 marks success and Data[0] holds the byte;
                // lower versions read it from a fixed EC memory address through the named pipe.
                if (_wmiAcpiLib.WmiMajorVersion >= 2)
                {
                    const byte Get_BatteryLevel = 0xd7;
                    WmiAcpiLib2.InvokeResults invokeResults = _wmiAcpiLib.InvokeWmiMethod(WmiAcpiLib2.Methods.GET, Get_BatteryLevel, new byte[1] { 0x00 });
                    result = invokeResults.Flag == 1;
                    if (result)
                        ECBatteryMemory = invokeResults.Data[0];

                }
                else
                    ECBatteryMemory = NativeNamedPipeClient.ReadMemory(0xFC0008EFul, out result);
            }
            catch (Exception ex)
            {
                logtofile.WriteLine(ex.Message);
            }
            return ECBatteryMemory;
        }

        /// <summary>
        /// Runs on its own thread for up to 19 attempts (i from 1 to 19), each reloading the
        /// requested mode from the registry, writing it, waiting and reading the EC back; it stops
        /// early on a match, so the worst case lasts about 19 × 6 = 114 s.
        /// </summary>
        private void Process_ReSyncECBatteryMode()
        {
            string value = "";
            for (int i = 1; i < 20; i++)
            {
                try
                {
                    // Each attempt starts with a 3 s pause, so the first rewrite happens 3 s after
                    // the mismatch was seen.
                    Thread.Sleep(3000);
                    // A missing value yields "false", which Convert.ToInt32 rejects; the exception
                    // is swallowed and the attempt is used up without writing.
                    value = (string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Battery", "BatteryLevel", "false");
                    RecordECBatteryMode = Convert.ToInt32(value);
                    ResumeAIBatteryMode();
                    Thread.Sleep(3000);
                    GetBatteryModeInEC();
                    value = (string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Battery", "BatteryLevel", "false");
                    // The registry is read again so that a newer request stored by DataReceived
                    // during the attempt is what gets compared with the EC.
                    if (Convert.ToInt32(value) == RecordECBatteryMode)
                        break;

                }
                catch (Exception) { }
            }
            // Both flags are reset however the loop ends, reopening the sync path in DataReceived.
            bDoneThread = true;
            bReceiveSyncECBatterymode = false;
        }

        public string[] DisplayName()
        {
            return new string[] { "Battery" }; ;
        }

        /// <summary>
        /// Processor is set before the startup thread runs, so DataReceived handles commands at
        /// once, even while the EC is still being initialized; returns 1 without waiting.
        /// </summary>
        public int MainEntry()
        {
            DataCenter.Processor = new CommandProcessor();
            Thread _Process_BatteryInitial = new Thread(Process_BatteryInitial);
            _Process_BatteryInitial.Start();
            return 1;
        }
        /// <summary>
        /// Order matters: pipe connection, library creation, log location, registry default, then
        /// the EC check, because GetBatteryModeInEC and ResumeAIBatteryMode rely on the pipe and on
        /// _wmiAcpiLib.
        /// </summary>
        private void Process_BatteryInitial()
        {
            if (NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero))
            {
                logtofile.SetPath("Connect to pipe server success!!!");
            }
            else
            {
                logtofile.SetPath("Connect to pipe server failed!!!");
            }
            _wmiAcpiLib = new WmiAcpiLib2();

            logtofile.SetPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MSI\\NormeLor\\Battery\\");
            logtofile.SetFilename("Battery.log");

            try
            {
                string registryLevel = (string)API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Battery", "BatteryLevel", "false");

                // "false" is the default returned when the value is absent, so the first run
                // stores "0" and treats the mode as index 0.
                if (("false" == registryLevel))
                {
                    API.SetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Battery", "BatteryLevel", "0", RegistryValueKind.String);
                    BatteryLevel = "0";
                }
                else
                {
                    BatteryLevel = registryLevel;
                }
            }
            catch (Exception e)
            {
                logtofile.WriteLine("Get registry battery level errors: " + e.Message);
            }
            // If the EC's mode differs from the stored one, the stored index is written to the EC;
            // e.g. registry "2" with the EC reporting 100 (index 0) rewrites the EC to 60.
            GetBatteryModeInEC();
            if (RecordECBatteryMode != Convert.ToInt32(BatteryLevel))
            {
                RecordECBatteryMode = Convert.ToInt32(BatteryLevel);
                ResumeAIBatteryMode();
            }
            else
            {
                logtofile.WriteLine("RecordECBatteryMode == BatteryLevel from registry");
            }


        }
        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }


        public void Release()
        {
        }

        /// <summary>
        /// Forwards to the host's SendDataEvent handler; with no subscriber it returns a one-byte
        /// array holding 0.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            return SendDataEvent != null ? SendDataEvent(data) : new byte[1];
        }
        #endregion

        #region API_IAPLoader private methods
        /// <summary>
        /// Ordinal values 0, 1 and 2 are the indexes kept in the registry and in
        /// RecordECBatteryMode; GetBatteryModeInEC and the writers pair them with EC values 100, 80
        /// and 60.
        /// </summary>
        private enum BatteryMode
        {
            BestForMobility,
            Balanced,
            BestForBattery
        }

        /// <summary>
        /// Mode index shared by DataReceived, the startup thread and the retry thread; set from
        /// requests, then overwritten by each EC read-back.
        /// </summary>
        private int RecordECBatteryMode;
        /// <summary>
        /// Last raw EC byte read, handed back again when a later read fails.
        /// </summary>
        private UInt32 ECBatteryMemory;
        /// <summary>
        /// True while a SetBatteryMode sync, including its retry thread, is in progress.
        /// </summary>
        private bool bReceiveSyncECBatterymode = false;

        /// <summary>
        /// Masks off bit 7 and maps what remains: 100 → 0, 80 → 1, 60 → 2, anything else or any
        /// exception → 0; e.g. a raw 0xD0 gives 0x50 = 80 and index 1.
        /// </summary>
        private void GetBatteryModeInEC()
        {
            try
            {
                UInt32 ECBatteryMode_read = ReadECBatteryMemory();
                UInt32 ECBatteryMode = ECBatteryMode_read & 0x7F;
                if (ECBatteryMode == 100)
                {
                    RecordECBatteryMode = 0;
                }
                else if (ECBatteryMode == 80)
                {
                    RecordECBatteryMode = 1;
                }
                else if (ECBatteryMode == 60)
                {
                    RecordECBatteryMode = 2;
                }
                else
                {
                    RecordECBatteryMode = 0;
                }
                logtofile.WriteLine(string.Format("GetBatteryModeInEC, RecordECBatteryMode = {0}. EC Value = {1}.",RecordECBatteryMode,ECBatteryMode) );
            }
            catch (Exception e)
            {
                logtofile.WriteLine("GetBatteryModeInEC errors: " + e.Message + ", RecordECBatteryMode = 0");
                RecordECBatteryMode = 0;
                logtofile.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Picks the writer by WMI major version, the same split ReadECBatteryMemory makes for
        /// reads.
        /// </summary>
        private bool WriteECBatteryMode(BatteryMode batteryMode)
        {
            if (_wmiAcpiLib.WmiMajorVersion >= 2)
            {
                return WriteECBatteryMode_WMIACPI_2(batteryMode);
            }
            else
            {
                return WriteECBatteryMode_WMIACPI_1(batteryMode);
            }
        }
        /// <summary>
        /// Reads item 0xD7 and, when bit 7 is set, replaces the byte with a fixed pattern per mode
        /// before writing it back; with bit 7 clear the byte is written back unchanged.
        /// </summary>
        private bool WriteECBatteryMode_WMIACPI_2(BatteryMode batteryMode)
        {
            bool bSuccess = false;
            byte[] ReadData = NativeNamedPipeClient.WMI2.Get_Data(0xD7, out bSuccess);
            if (!bSuccess)
            {
                logtofile.WriteLine("NativeNamedPipeClient.ReadMemory(0xFC0008EF) failed");
                return false;
            }
            else
            {
                // The patterns are 0xE4, 0xD0 and 0xBC: bit 7 stays set and the low seven bits
                // become 0x64 = 100, 0x50 = 80 and 0x3C = 60, the values GetBatteryModeInEC maps
                // to indexes 0, 1 and 2.
                if ((ReadData[0].GetBit(7) == true))
                {
                    switch (batteryMode)
                    {
                        case BatteryMode.BestForMobility:
                            ReadData[0] = ReadData[0].SetBit(7, true);
                            ReadData[0] = ReadData[0].SetBit(6, true);
                            ReadData[0] = ReadData[0].SetBit(5, true);
                            ReadData[0] = ReadData[0].SetBit(4, false);
                            ReadData[0] = ReadData[0].SetBit(3, false);
                            ReadData[0] = ReadData[0].SetBit(2, true);
                            ReadData[0] = ReadData[0].SetBit(1, false);
                            ReadData[0] = ReadData[0].SetBit(0, false);
                            break;
                        case BatteryMode.Balanced:
                            ReadData[0] = ReadData[0].SetBit(7, true);
                            ReadData[0] = ReadData[0].SetBit(6, true);
                            ReadData[0] = ReadData[0].SetBit(5, false);
                            ReadData[0] = ReadData[0].SetBit(4, true);
                            ReadData[0] = ReadData[0].SetBit(3, false);
                            ReadData[0] = ReadData[0].SetBit(2, false);
                            ReadData[0] = ReadData[0].SetBit(1, false);
                            ReadData[0] = ReadData[0].SetBit(0, false);
                            break;
                        case BatteryMode.BestForBattery:
                            ReadData[0] = ReadData[0].SetBit(7, true);
                            ReadData[0] = ReadData[0].SetBit(6, false);
                            ReadData[0] = ReadData[0].SetBit(5, true);
                            ReadData[0] = ReadData[0].SetBit(4, true);
                            ReadData[0] = ReadData[0].SetBit(3, true);
                            ReadData[0] = ReadData[0].SetBit(2, true);
                            ReadData[0] = ReadData[0].SetBit(1, false);
                            ReadData[0] = ReadData[0].SetBit(0, false);
                            break;
                    }


                }
            }
            bSuccess = NativeNamedPipeClient.WMI2.Set_Data(0xD7, ReadData);
            logtofile.WriteLine(string.Format("BatteryMode :  {0}, bSetSuccess: {1}.", batteryMode, bSuccess));
            return bSuccess;
        }
        /// <summary>
        /// Keeps every bit above the low seven and replaces those seven with the mode value; e.g. a
        /// read of 0xD0 in mobility mode gives 0xD0 − 0x50 + 0x64 = 0xE4, whose low seven bits are
        /// 100.
        /// </summary>
        private bool WriteECBatteryMode_WMIACPI_1(BatteryMode batteryMode)
        {
            bool bSuccess = false;
            uint EC_ReadData = NativeNamedPipeClient.ReadMemory(0xFC0008EFul, out bSuccess);
            UInt32 Bit7654_data = EC_ReadData & 0x7F;
            bool bWriteResult = false;
            // On a failed read nothing is written and false is returned.
            if (!bSuccess)
            {
                logtofile.WriteLine("NativeNamedPipeClient.ReadMemory(0xFC0008EF) failed");
                return false;
            }
            else
            {
                switch (batteryMode)
                {
                    case BatteryMode.BestForMobility:
                        bWriteResult = NamedPipeClientLib.NativeNamedPipeClient.WriteMemory(0xFC0008EFul, (EC_ReadData - Bit7654_data + 0x64));
                        break;
                    case BatteryMode.Balanced:
                        bWriteResult = NamedPipeClientLib.NativeNamedPipeClient.WriteMemory(0xFC0008EFul, (EC_ReadData - Bit7654_data + 0x50));
                        break;
                    case BatteryMode.BestForBattery:
                        bWriteResult = NamedPipeClientLib.NativeNamedPipeClient.WriteMemory(0xFC0008EFul, (EC_ReadData - Bit7654_data + 0x3C));
                        break;
                }
            }
            return bWriteResult;
        }
        /// <summary>
        /// Writes the mode held in RecordECBatteryMode to the EC; an index other than 0, 1 or 2
        /// writes nothing, and the writer's result is discarded, so callers learn of a failure only
        /// by reading the EC back.
        /// </summary>
        private void ResumeAIBatteryMode()
        {

            switch (RecordECBatteryMode)
            {
                case (Int32)BatteryMode.BestForMobility:
                    WriteECBatteryMode(BatteryMode.BestForMobility);
                    break;
                case (int)BatteryMode.Balanced:
                    WriteECBatteryMode(BatteryMode.Balanced);
                    break;
                case (int)BatteryMode.BestForBattery:
                    WriteECBatteryMode(BatteryMode.BestForBattery);
                    break;
            }
        }
        #endregion
    }
}
