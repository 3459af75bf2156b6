/*
 * Implements a plug-in component that connects to a named-pipe server, reacts to pipe messages and
 * registry changes, and forwards power events to the UserScenarioX helper. MainEntry stores a
 * ScenarioProcessor in DataCenter and runs Init, which connects, seeds registry values, calls
 * UserScenarioX.init and then starts two WMI registry watchers and a power-event handler.
 * DataCenter holds static state shared by all these types. DataReceived parses semicolon-separated
 * messages to pick an action. If the text starts with "GetTime" it answers with the current time;
 * otherwise it returns the processor's echoed reply.
 */
using System;
using System.Threading;
using NamedPipeClientLib;
using System.Text;
using SharedData;
using Dragon_Center.Controls.TuneMgr.SetFunction;
using Dragon_Center.Controls.TuneMgr;
using PowerModeLib;
using System.Timers;
using Microsoft.Win32;
using System.Management;
using System.Windows;
using System.Linq;
using System.Windows.Forms;

namespace API_UserScenario
{
    /// <summary>
    /// Default reply builder used by ComponentLoader.DataReceived for any message that is not a
    /// "GetTime" request.
    /// </summary>
    public class ScenarioProcessor
    {
        /// <summary>
        /// Decodes the bytes as UTF-8 and adds a prefix. For example, "abc" becomes "After Process
        /// in API_UserScenario:abc" while ComponentName keeps its value "UserScenario".
        /// </summary>
        public byte[] ProcessCommand(byte[] data)
        {
            return Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + Encoding.UTF8.GetString(data, 0, data.Length)).ToCharArray());
        }
        
        
    }
    /// <summary>
    /// Entry object for the component host: MainEntry starts it, DataReceived handles incoming
    /// messages, SendData sends outgoing ones and Release tears it down.
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        #region Basic Interface
        
        

        /// <summary>
        /// Outgoing channel used by SendData; a multicast delegate returns only the last handler's
        /// result.
        /// </summary>
        public event SendDataEventHandler SendDataEvent;
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        /// <summary>
        /// Decodes the payload twice: once for the field-based command switch and once for the
        /// "GetTime" prefix test. The command actions run first and do not end the method, so a
        /// command message still gets the processor's echo as its reply.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            string receivedString = Encoding.UTF8.GetString(data);

            // The second field, index 1, selects the action. For example, "X;ManualCom" runs
            // setPowerLimit_DCAC, while a message with no ';' skips the switch.
            string[] encapsure = Encoding.UTF8.GetString(data).Split(';');//To communicate with other Components, encapsure the message by standard format

            if (encapsure != null && encapsure.Length > 1)
            {
                // Any value not matched by a case is ignored by the switch.
                string ComponentFunction = encapsure[1];//Component Functions
                switch (ComponentFunction)
                {
                    case ComDef.ExtremeFanCom:
                        int FAN_MODE = 1;
                        // int.TryParse sets FAN_MODE to 0 when the registry text is not a number,
                        // so the initial 1 is never used.
                        int.TryParse(UserScenarioX.getReg("Fan"), out FAN_MODE);
                        UserScenarioX.setFan(FAN_MODE, true);
                        break;
                    case ComDef.ExtremeAdvancedCom:
                        UserScenarioX.setFan(3, true);
                        break;
                    case ComDef.ManualCom:
                        UserScenarioX.Log("ManualCom get");
                        UserScenarioX.setPowerLimit_DCAC();
                        break;
                    case ComDef.OverBoostOn:
                        UserScenarioX.SetOverBoost_Off();
                        break;
                    case ComDef.OverBoostOff:
                        UserScenarioX.SetOverBoost_On();
                        break;
                    case ComDef.PowerPlaneChange:
                        // This case reads a third field, so the message must look like
                        // "X;PowerPlaneChange;value". A message with only two fields throws
                        // IndexOutOfRangeException.
                        UserScenarioX.SetManualModePowerMode(encapsure[2]);
                        break;
                }
            }

            // The match ignores case and looks only at the start of the whole message, not at the
            // split fields.
            if (receivedString.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
            {
                return Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            }
            // Returns null if MainEntry has not yet set DataCenter.Processor.
            return DataCenter.Processor?.ProcessCommand(data);
        }
        public string[] DisplayName()
        {
            return new string[] { "User Scenario" };
        }

        /// <summary>
        /// Must run before DataReceived can echo through the processor. If Init fails it waits
        /// about 3 seconds and tries exactly once more. A second failure leaves this method as an
        /// exception, and the method returns 1 only on success.
        /// </summary>
        public int MainEntry()
        {
            DataCenter.Processor = new ScenarioProcessor();
            try
            {
                Init();
            }
            catch
            {
                // SpinUntil with a condition that is never true works as a 3000 ms wait.
                SpinWait.SpinUntil(() => false, 3000);
                Init();
            }

            return 1;
        }

        /// <summary>
        /// Blocks until the pipe server accepts a connection, polling once a second with no upper
        /// limit. The registry writes, UserScenarioX.init and the watchers all run only after a
        /// connection exists.
        /// </summary>
        private void Init()
        {
            bool isConnected = NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            while (!isConnected)
            {
                SpinWait.SpinUntil(() => false, 1000);
                isConnected = NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            }

            // The three initial values are written through the pipe client before either watcher
            // is started.
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "Intelligent", "0");
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegString, "MSI_CH", "0");
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.HKEY_LOCAL_MACHINE, DataCenter.RegAIString, "AIModeM", "5");
            UserScenarioX.init();
            
            // WMI RegistryValueChangeEvent query on the 'Mode' value of the User Scenario key;
            // each change raises WatcherWolf_EventArrived.
            ManagementEventWatcher watcherWolf = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
                    "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                    @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\User Scenario' " +
                    "AND ValueName='Mode'")
            );
            watcherWolf.EventArrived += new EventArrivedEventHandler(WatcherWolf_EventArrived);
            watcherWolf.Start();


            // Second watcher on the 'AIModeM' value under the AI Engine key, the same value Init
            // seeds with "5" above.
            ManagementEventWatcher watcherWolfAI = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent " +
                    "WHERE Hive = 'HKEY_LOCAL_MACHINE'" +
                    @"AND KeyPath = 'SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL Center M\\Component\\AI Engine' " +
                    "AND ValueName='AIModeM'")
            );
            watcherWolfAI.EventArrived += new EventArrivedEventHandler(WatcherWolfAI_EventArrived);
            watcherWolfAI.Start();

            // Subscribes to the static SystemEvents, so the handler stays attached for the life of
            // the process.
            SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
        }
        /// <summary>
        /// Only Resume is handled; Suspend and StatusChange are ignored.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
             if(e.Mode == PowerModes.Resume)
            {
                UserScenarioX.ResumeAutomatic();
            }
        }
        /// <summary>
        /// Both watchers stop and then start UserScenarioX.shiftTimer, so a registry change on
        /// either value triggers the same handling.
        /// </summary>
        private void WatcherWolfAI_EventArrived(object sender, EventArrivedEventArgs e)
        {
            UserScenarioX.shiftTimer.Stop();
            UserScenarioX.shiftTimer.Start();
        }

        private void WatcherWolf_EventArrived(object sender, EventArrivedEventArgs e)
        {
            UserScenarioX.shiftTimer.Stop();
            UserScenarioX.shiftTimer.Start();
        }

        /// <summary>
        /// Command names compared against the second ';' field in DataReceived.
        /// </summary>
        internal static class ComDef
        {
            internal const string Get = @"Get";
            internal const string Set = @"Set";
            internal const string IsSupport = @"IsSupport";
            internal const string NotSupported = @"NotSupported";
            internal const string Supported = @"Supported";
            internal const string ExtremeFanCom = @"ExtremeFanCom";
            internal const string ExtremeAdvancedCom = @"ExtremeAdvancedCom";
            internal const string ManualCom = @"ManualCom";
            internal const string ManualPowerCom = @"ManualPowerCom";
            internal const string ManualPLCom = @"ManualPLCom";
            internal const string FpsBalanced = @"FpsBalanced";
            internal const string FpsSuperBattery = @"FpsSuperBattery";
            internal const string OverBoostOn = @"OverBoostOn";
            internal const string OverBoostOff = @"OverBoostOff";
            internal const string PowerPlaneChange = @"PowerPlaneChange";
            internal const string PowerPlaneChange_AC = @"PowerPlaneChange_AC";
            internal const string PowerPlaneChange_DC = @"PowerPlaneChange_DC";
        }
        #endregion
        #region my method
        public void MapToContent(string DisplayName, System.Windows.Controls.Grid Grid_Content)
        {
            //this component does not support UI
        }
        /// <summary>
        /// Host-called teardown that delegates to UserScenarioX.DestoryAMDObjects.
        /// </summary>
        public void Release()
        {
            UserScenarioX.DestoryAMDObjects();
        }
        #endregion

        #region Default interface

        /// <summary>
        /// Returns the subscribed handler's reply, or a one-byte zero array when nobody is
        /// subscribed.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            if (SendDataEvent == null)
            {
                return new byte[1];//Just have someone to handle it, or we will get exception
            }

            return SendDataEvent(data);
        }
        #endregion
    }

    /// <summary>
    /// Process-wide static state shared by ComponentLoader, ScenarioProcessor and the registry
    /// code.
    /// </summary>
    public static class DataCenter
    {
        //Save all needed Object as Singleton here.
        public static ComponentLoader componentLoader;
        /// <summary>
        /// Set in MainEntry; DataReceived uses it with ?. so it tolerates null.
        /// </summary>
        public static ScenarioProcessor Processor;


        internal static Dragon_Center.Controls.TuneMgr.SetFunction.Shift Shift_Data;

        public static string ComponentName = "UserScenario";

        public static string RegString = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        /// <summary>
        /// The _Get variants include the "HKEY_LOCAL_MACHINE\" hive prefix; RegString and
        /// RegAIString are relative paths that Init passes together with the HKEY_LOCAL_MACHINE
        /// root.
        /// </summary>
        public static string RegStging_Get = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\User Scenario";
        public static string RegAIString = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine";
        public static string RegStgingAI_Get = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\AI Engine";

        public static string RegStringLightingBrightness = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor";

        public static bool isNew_EC = false;
    }
}
