/*
 * Bridges a registry-based command channel to the lights view model for the connected device. The
 * constructor clears the command and result values, starts the app services and waits for a
 * profile to load. On that event, work moves to the dispatcher thread. It builds LightsModel,
 * records a 0/1 brightness flag in the registry if no numeric one is stored, and watches the
 * command value through WMI. It then starts two threads: one logs brightness periodically, and one
 * replays the stored flag as a "set:" command. Commands are "read", which reports the on/off
 * state, and "set:N", which sets brightness to N*100.
 */
using NamedPipeClientLib;
using System;
using System.Management;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core;
using System.IO;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Services;
using TELBELIO.CalleRen.Demo.ViewModels;

namespace LightBrightnessControl
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared static model, null until a profile loads; it is read by the dispatcher thread,
        /// the WMI event thread and both worker threads.
        /// </summary>
        public static LightsViewModel LightsModel = null;
        private static EntryViewModel ViewModel = new EntryViewModel();
        /// <summary>
        /// All four value names below live under this key; writes go through NativeNamedPipeClient,
        /// while SetBrightness and MonitorRegistryLightingBrightnessCommand read it directly with
        /// Registry.GetValue.
        /// </summary>
        public static string str_reg_ControlMode_ = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";
        private const string str_reg_LightingBrightness_keyname = "LightingBrightness";
        private const string str_reg_LightingBrightness_keyname_user_set = "LightingBrightnessUserSet";
        /// <summary>
        /// Inbox that others write ("read" or "set:N"); the watcher reacts to changes of this value
        /// only.
        /// </summary>
        private const string str_reg_LightingBrightness_keyname_command = "LightingBrightnessCommand";
        /// <summary>
        /// Reply slot: the 0/1 state after "read", the number after "set:N", or "-1" if dispatching
        /// the profile handler fails.
        /// </summary>
        private const string str_reg_LightingBrightness_keyname_result = "LightingBrightnessResult";
        private ManagementEventWatcher Reg_LightingBrightness_Command_Watcher = null;
        public MainWindow()
        {
            InitializeComponent();
            InitializeLightingBrightness();
        }

        /// <summary>
        /// Runs forever on its own thread. SpinUntil with a predicate that is never true acts as a
        /// plain 10-second wait. An exception is logged and the loop carries on.
        /// </summary>
        private void LogBrightness()
        { 
            while(true)
            {
                try
                {
                    WriteLog("LogBrightness Brightness:" + LightsModel.Brightness.ToString() + " ,Speed:" + LightsModel.Speed.ToString());
                    SpinWait.SpinUntil(() => false, 10000);
                }
                catch(Exception ex)
                {
                    WriteLog("LogBrightness exception:" + ex.ToString());
                }
            }
        }
       
        public void InitializeLightingBrightness()
        {
            try
            {
                // Both values start empty, so a command or result left from before is not acted on
                // once the watcher starts.
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, "");
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_result, "");


                Executor.InitializeWithDispatcher();
                // Subscribing before Initialize means the handler is already attached if the event
                // is raised during initialization; any failure here is swallowed with no log.
                AppServices.Instance.DeviceProxyService.OnProfileLoaded += DeviceProxyService_OnProfileLoaded;
                AppServices.Instance.Initialize();
                
            }
            catch (Exception ex)
            {
            }
        }

        private void DeviceProxyService_OnProfileLoaded()
        { 
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Unsubscribing first makes the rest run only once, so the watcher and the two
                    // threads are never started twice.
                    AppServices.Instance.DeviceProxyService.OnProfileLoaded -= DeviceProxyService_OnProfileLoaded;

                    WriteLog("Enter DeviceProxyService_OnProfileLoaded");
                    int iLoopCount = 0;

                    // Counter checked before increment, so there are at most 21 passes; every wait
                    // in them runs on the dispatcher thread.
                    for (; iLoopCount <= 20;)
                    {
                        try
                        {
                            iLoopCount++;

                            if (LightsModel == null)
                            {
                                LightsModel = new LightsViewModel();
                            }

                            SpinWait.SpinUntil(() => false, 200);

                            if (LightsModel == null)
                            {
                                WriteLog("LightsModel == null, loop time : " + iLoopCount.ToString());
                                continue;
                            }

                            WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString());

                            bool bIsExist = false;
                            string sBrightness = NativeNamedPipeClient.ReadRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname, out bIsExist);

                            int iBrightnessForRegistry = 0;
                            // Only a missing or non-numeric stored flag is replaced by the current
                            // brightness; a valid one is kept for SetBrightness to replay.
                            if (!bIsExist || (bIsExist && !int.TryParse(sBrightness, out _)))
                            {
                                // Samples brightness, waits one second and writes only if it has
                                // not changed, so a value still settling is not recorded;
                                // otherwise the loop tries again.
                                iBrightnessForRegistry = LightsModel.Brightness;
                                WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString() + " iBrightnessForRegistry = " + iBrightnessForRegistry.ToString());
                                System.Threading.SpinWait.SpinUntil(() => false, 1000);
                                WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString() + " LightsModel.Brightness = " + LightsModel.Brightness.ToString());

                                if (iBrightnessForRegistry == LightsModel.Brightness)
                                {
                                    WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString() + " Write registry = " + LightsModel.Brightness.ToString());

                                    // Collapses any positive brightness to 1, e.g. 75 is stored as
                                    // "1" and 0 stays "0".
                                    if (iBrightnessForRegistry > 0)
                                    {
                                        iBrightnessForRegistry = 1;
                                    }
                                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname, iBrightnessForRegistry.ToString());
                                    break;
                                }
                                else
                                {
                                    WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString() + " iBrightnessForRegistry != LightsModel.Brightness => continue");
                                    
                                }
                            }
                            else
                            {
                                // A numeric flag already exists, so it is left untouched for
                                // SetBrightness to replay.
                                break;
                            }
                        }
                        catch
                        {
                            // Any exception in a pass waits 300 ms and retries, still counting
                            // toward the 21 passes.
                            WriteLog("LightsModel != null, loop time : " + iLoopCount.ToString() + " SpinWait.SpinUntil(() => false, 300)");
                            SpinWait.SpinUntil(() => false, 300);
                        }
                    }

                    if (LightsModel != null)
                    {
                        MonitorRegistryLightingBrightnessCommand();
                    }

                    // The second assignment replaces the first, so the title shows only the count:
                    // "Loop times : 1" if the first pass succeeded, "Loop times : 21" if every
                    // pass was used.
                    string sLightsModel = LightsModel == null ? "null" : LightsModel.ToString();
                    sLightsModel = "Loop times : " + iLoopCount.ToString();
                    Title = sLightsModel;

                    Thread log_thread = new Thread(LogBrightness);
                    log_thread.Start();

                    Thread setbrightness_thread = new Thread(SetBrightness);
                    setbrightness_thread.Start();
                }));
            }
            catch(Exception ex)
            {
                WriteLog("DeviceProxyService_OnProfileLoaded exception : " + ex.ToString());
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_result, "-1");
            }

        }

        public static bool IsNumber(object value)
        {
            return value is sbyte
                || value is byte
                || value is short
                || value is ushort
                || value is int
                || value is uint
                || value is long
                || value is ulong
                || value is float
                || value is double
                || value is decimal;
        }


        /// <summary>
        /// Replays the stored flag as a command to the watcher set up just before. Stored "1"
        /// becomes "set:1", which sets brightness to 100. Nothing happens if the value is absent.
        /// </summary>
        private void SetBrightness()
        {
            if (LightsModel != null)
            {
                object value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + str_reg_ControlMode_, str_reg_LightingBrightness_keyname, null);
                if (value == null)
                {
                    return;
                }

                // Clearing first makes the set command a separate change. The empty value also
                // fires the watcher, but it fails TryParse there and is ignored.
                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, "");

                NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, "set:" + value.ToString());

                // Waits three seconds so the log lines below show brightness after the watcher has
                // handled the command.
                SpinWait.SpinUntil(() => false, 3000);

                WriteLog("SetBrightness , registry value : " + value.ToString());
                WriteLog("SetBrightness , LightsModel.Brightness : " + LightsModel.Brightness.ToString());
            }
        }


        private void MonitorRegistryLightingBrightnessCommand()
        {
            try 
            {
                // The value is created empty when absent before the watcher is created on it.
                object value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, null);
                if(value == null)
                {
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, "");
                }

                Reg_LightingBrightness_Command_Watcher = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' AND KeyPath = '" + str_reg_ControlMode_.Replace("\\", "\\\\") + "' AND ValueName = 'LightingBrightnessCommand'"));
                Reg_LightingBrightness_Command_Watcher.EventArrived += new EventArrivedEventHandler(Reg_LightingBrightnessCommand_Watcher_EventArrived);
                Reg_LightingBrightness_Command_Watcher.Start();
            }
            catch(Exception ex){ }
        }

        /// <summary>
        /// Runs on a WMI event thread for every change of the command value, including the writes
        /// this class makes itself.
        /// </summary>
        private void Reg_LightingBrightnessCommand_Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                WriteLog("Enter Reg_LightingBrightnessCommand_Watcher_EventArrived");
                bool bIsExist = false;
                string sValue = NativeNamedPipeClient.ReadRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_command, out bIsExist);
               
                if (sValue == "read")
                {
                    // Reports only on/off: any positive brightness gives "1", and the stored flag
                    // is updated to match.
                    int iRegistryValue = LightsModel.Brightness > 0 ? 1 : 0;
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_result, iRegistryValue.ToString());
                    NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname, iRegistryValue.ToString());
                }
                else
                {
                    // Removes every "set:" occurrence. "set:1" gives "1", and brightness becomes
                    // 100. Text that is still not an integer, such as an empty value, is ignored
                    // without writing a result.
                    string sNewBrightness = sValue.Replace("set:", "");

                    int iNewBrightness = 0;
                    if (int.TryParse(sNewBrightness, out iNewBrightness))
                    {
                        // The parsed text is written back as-is, so "set:2" stores "2" and sets
                        // brightness to 200.
                        NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname_result, sNewBrightness);
                        NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.HKLM, str_reg_ControlMode_, str_reg_LightingBrightness_keyname, sNewBrightness);

                        LightsModel.Brightness = iNewBrightness * 100;

                        // Called after the property is set, so the sync uses the new value;
                        // exceptions below are swallowed and no result is written.
                        LightsModel.SyncBrightnessValueToROM();
                    }
                }
                
            }
            catch (Exception ex)
            { 
                
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (LightsModel != null)
            {
                // Sets the model directly; none of the registry values are updated by these
                // buttons.
                LightsModel.Brightness = 0;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (LightsModel != null)
            {
                LightsModel.Brightness = 100;
            }
        }

        /// <summary>
        /// Each line is prefixed with a millisecond timestamp and appended to one file, creating
        /// the folder on first use. Empty text is skipped, and any I/O error is swallowed.
        /// </summary>
        public static void WriteLog(string sLog)
        {
            try
            {
                if (sLog != "")
                {
                    sLog = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "," + sLog;

                    string sSaveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MSI\NormeLor\OSD");
                    if (!Directory.Exists(sSaveFolder))
                    {
                        Directory.CreateDirectory(sSaveFolder);
                    }

                    using (StreamWriter sw = new StreamWriter(sSaveFolder + @"\LightingBrightness.txt", true))
                    {
                        sw.WriteLine(sLog);
                    }
                }
            }
            catch
            {

            }
        }
    }
}
