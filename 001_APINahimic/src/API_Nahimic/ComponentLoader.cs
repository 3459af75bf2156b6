/*
 * Hosts a Nahimic control inside a loader that exchanges byte messages, and mirrors the control's
 * profile and effects state through registry values. MainEntry must run first: it creates the
 * shared CommandProcessor and the single Nahimic3 kept in DataCenter, then publishes the current
 * state to the Get values. It also starts WMI watchers on the two Set values. A write to a Set
 * value is applied to the device, and the device's notifications then write the new state to the
 * Get value and reset the Set value to 10, which the watchers ignore.
 */
using NahimicAPILib;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Forms;

namespace API_Nahimic
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
        internal Thread Thread_Set;
        /// <summary>
        /// Command names matched against the second ';'-separated field of a DataReceived message.
        /// </summary>
        static class ComDef
        {
            internal const string StartCom = "StartCom";
            internal const string StopCom = "StopCom";
        }

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        /// <summary>
        /// Reads the second ';' field as a command, so "id;StartCom" returns the Data folder under
        /// the startup path. StopCom, unknown commands and text without ';' fall through to a
        /// case-insensitive GetTime prefix test on the whole text, then to DataCenter.Processor,
        /// which gives null until MainEntry has set it.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            string s = Encoding.UTF8.GetString(data);
            string[] ss = Encoding.UTF8.GetString(data).Split(';');
            if (ss != null && ss.Length > 1)
            {
                string Com = ss[1];
                switch (Com)
                {
                    case ComDef.StartCom:
                        string data_path = global::System.Windows.Forms.Application.StartupPath + "\\Data";
                        return Encoding.UTF8.GetBytes(data_path);
                    case ComDef.StopCom:
                        break;

                    default:
                        break;
                }
            }
            if (s.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
                return Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            return DataCenter.Processor?.ProcessCommand(data);
        }
        public string[] DisplayName()
        {
            return new string[] { "Nahimic" };
        }

        public event SharedData.SendDataEventHandler SendDataEvent;
        /// <summary>
        /// Returns 0 when the Nahimic control failed to initialise, and in that case starts no
        /// watchers; returns 1 once both watchers are running. The pipe connection is made before
        /// any setReg call, since setReg writes through that pipe client.
        /// </summary>
        public int MainEntry()
        {
            DataCenter.Processor = new CommandProcessor();
            NamedPipeClientLib.NativeNamedPipeClient.ConnectNamedPipeServer(IntPtr.Zero);
            // The device wrapper is created only once; a later call reuses it and skips publishing
            // state and subscribing to its events.
            if (DataCenter.nahimic3 == null)
            {
                DataCenter.nahimic3 = new Dragon_Center.Controls.TuneMgr.SetFunction.Nahimic3();
                if (DataCenter.nahimic3.InitNahimic)
                {
                    setReg("NahimicProfileGet", DataCenter.nahimic3.CurrentPorfileIndex.ToString());
                    setReg("NahimicProfileSet", "10");
                    if (DataCenter.nahimic3.CurrentFxStatus==true)
                    {

                        setReg("NahimicStatusGet", "1");
                        setReg("NahimicStatusSet", "10");
                    }
                    else
                    {
                        setReg("NahimicStatusGet", "0");
                        setReg("NahimicStatusSet", "10");
                    }


                    setReg("NahimicSupport", "1");
                    DataCenter.nahimic3.OnProfileChagne += Nahimic3_OnProfileChagne;
                    DataCenter.nahimic3.OnFxChagne += Nahimic3_OnFxChagne;
                }
                else
                {
                    setReg("NahimicSupport", "0");
                    return 0;
                }
            }


            // WQL needs doubled backslashes in KeyPath. This watcher fires on every write to
            // NahimicProfileSet, including the resets to 10.
            String sTempQuery = "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\Nahimic' AND ValueName='NahimicProfileSet'";
            System.Management.WqlEventQuery oEventQuery = new System.Management.WqlEventQuery(sTempQuery);
            System.Management.ManagementEventWatcher watcherWolf = new System.Management.ManagementEventWatcher(oEventQuery);
            watcherWolf.EventArrived += new System.Management.EventArrivedEventHandler(watcherWolf_EventArrived);
            watcherWolf.Start();


            String sTempQueryCurrent = "SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\\\Wow6432Node\\\\PELRAVEL\\\\PELRAVEL Center M\\\\Component\\\\Nahimic' AND ValueName='NahimicStatusSet'";
            System.Management.WqlEventQuery oEventQueryCurrent = new System.Management.WqlEventQuery(sTempQueryCurrent);
            System.Management.ManagementEventWatcher watcherWolfCurrent = new System.Management.ManagementEventWatcher(oEventQueryCurrent);

            watcherWolfCurrent.EventArrived += new System.Management.EventArrivedEventHandler(watcherWolfCurrent_EventArrived);
            watcherWolfCurrent.Start();

            return 1;
        }

        /// <summary>
        /// Resets the Set value first so its watcher reads 10 and does nothing, then publishes the
        /// new state as 1 or 0.
        /// </summary>
        private void Nahimic3_OnFxChagne(bool sender)
        {
            setReg("NahimicStatusSet", "10");
            if (sender==true)
            {
                setReg("NahimicStatusGet", "1");
            }
            else
            {
                setReg("NahimicStatusGet", "0");
            }
        }

        private void watcherWolfCurrent_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            int Index = 1;
            // A value that won't parse, such as the empty string getReg returns on failure, sets
            // Index to 0 and switches effects off, as does any value other than 10 and 1.
            Int32.TryParse(getReg("NahimicStatusSet"), out Index);
            if (Index == 10)
            {
                return;
            }
            if (Index == 1)
            {
                DataCenter.nahimic3.SetFxStatus(true);
            }
            else
            {
                DataCenter.nahimic3.SetFxStatus(false);
            }
            return;

        }

        private void Nahimic3_OnProfileChagne(int sender)
        {
            setReg("NahimicProfileSet", "10");
            setReg("NahimicProfileGet", sender.ToString());
        }

        /// <summary>
        /// Writes through the named pipe client under RegString in HKLM, while getReg reads the
        /// same key directly through the full NahimicString path.
        /// </summary>
        static void setReg(string Key, string Value)
        {
            NamedPipeClientLib.NativeNamedPipeClient.WriteRegistry(NamedPipeClientLib.NativeNamedPipeClient.RegistryRoot.LocalMachine, DataCenter.RegString, Key, Value);
        }
        /// <summary>
        /// Returns the empty string when the read throws, e.g. when the key is missing and GetValue
        /// yields null.
        /// </summary>
        public static string getReg(string Key)
        {
            string Value = "";
            try
            {
                Value = Microsoft.Win32.Registry.GetValue(DataCenter.NahimicString, Key, "").ToString();
            }
            catch
            {


            }
            return Value;


        }
        private void watcherWolf_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            int Index = 1;
            // An unparsable value gives Index 0 and selects the first profile; SetProfile ignores
            // an index that is out of range.
            Int32.TryParse(getReg("NahimicProfileSet"), out Index);
            if (Index == 10)
            {

                return;

            }
            DataCenter.nahimic3.SetProfile(Index);
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }
        public void Release()
        {
        }
        /// <summary>
        /// Returns the reply of whoever handles SendDataEvent; with no subscriber it returns a
        /// one-byte array holding 0.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            if (SendDataEvent == null)
                return new byte[1];
            else
                return SendDataEvent.Invoke(data);
        }
    }

    /// <summary>
    /// Process-wide state shared by the loader and the command processor; nahimic3 stays null until
    /// MainEntry creates it.
    /// </summary>
    public static class DataCenter
    {
        public static ComponentLoader componentLoader;
        public static CommandProcessor Processor;
        public static string ComponentName = "Nahimic";
        public static string NahimicString = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\Nahimic";
        public static string RegString = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\Component\Nahimic";
        public static Dragon_Center.Controls.TuneMgr.SetFunction.Nahimic3 nahimic3 = null;
    }

}
