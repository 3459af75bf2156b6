/*
 * Answers byte-array commands passed to it through the IComponentLoader interface. Incoming bytes
 * are decoded as UTF-8 and split on ';', and the first field selects a WinPE/UFD operation. These
 * operations run on a SollaNo instance that is created on first use and kept in _winpe, so
 * CheckUFDState reads the status left by an earlier MakeUFD. Other text gets the current time when
 * it starts with "GetTime"; otherwise it goes to DataCenter.ActiveProcessor, which MainEntry sets.
 * Outgoing data goes through SendDataEvent.
 */
using System;
using SOLLANO;
using SharedData;
using System.Text;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace API_Service
{
    public class ComponentLoader : IComponentLoader
    {
        private SOLLANO.SollaNo _winpe;
        private bool _isSupportWinPE;
        internal static class ComDef
        {
            internal const string Get = "Get";
            internal const string Set = "Set";
            internal const string IsSupport = "IsSupport";
            internal const string NotSupported = "NotSupported";
            internal const string Supported = "Supported";
            internal const string ExtremeFanCom = "ExtremeFanCom";

            internal const string MakeUFD = "MakeUFD";
            internal const string IsSupportWinPE = "IsSupportWinPE";
            internal const string CheckUFDState = "CheckUFDState";

        }

        public enum MakeUFDStstus
        {
            NONE,
            FAILED,
            SUCCESS,
            PROCESSING
        }


        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public byte[] DataReceived(byte[] data)
        {
            string str = Encoding.UTF8.GetString(data);

            string[] commands = Encoding.UTF8.GetString(data).Split(';');
            // Only input containing at least one ';' reaches the switch: "MakeUFD;2" splits into
            // ["MakeUFD","2"], while a bare "MakeUFD" has length 1 and falls through to the
            // GetTime/processor path.
            if (commands != null && commands.Length > 1)
            {
                switch (commands[0])
                {
                    case ComDef.IsSupportWinPE:
                        if (_winpe == null)
                        {
                            _winpe = new SOLLANO.SollaNo();
                        }
                        // The reply is one byte: 1 when supported, 0 otherwise.
                        _isSupportWinPE = _winpe.SupportCheckAndInitial();
                        if(_isSupportWinPE)
                        {
                            return new byte[] { 1 };
                        }
                        else
                        {
                            return new byte[1];
                        }
                    case ComDef.MakeUFD:
                        if(_winpe == null)
                        {
                            _winpe = new SOLLANO.SollaNo();
                        }
                        // The second field is passed on as the drive index, and any further fields
                        // are ignored.
                        string driveIndex = commands[1];
                        // MakeUFD runs in the background and its exceptions are swallowed, so the
                        // immediate reply of 1 only means the job was started; progress is polled
                        // with CheckUFDState.
                        Task.Run(() =>
                        {
                            try
                            {
                                _winpe.MakeUFD(driveIndex);
                            }
                            catch (Exception)
                            {
                            }
                        });

                        return new byte[] { 1 };
                    case ComDef.CheckUFDState:
                        {
                            // Reply codes are 1 for success, 2 for processing, 3 for none (also
                            // used when no instance exists yet), and 0 for any other status.
                            if (_winpe == null)
                            {
                                return new byte[] { 3 };
                            }
                            switch (_winpe._MakeUFDStatus)
                            {
                                case SOLLANO.SollaNo.MakeUFDStatus.SUCCESS:
                                    return new byte[] { 1 };
                                case SOLLANO.SollaNo.MakeUFDStatus.PROCESSING:
                                    return new byte[] { 2 };
                                case SOLLANO.SollaNo.MakeUFDStatus.NONE:
                                    return new byte[] { 3 };
                                default:
                                    return new byte[1];
                            }
                        }
                    default:
                        break;
                }
                
            }
            if (str.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
            {
                return Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            }
            else
            {
                // Returns null until MainEntry has set ActiveProcessor.
                return DataCenter.ActiveProcessor?.ProcessCommand(data);
            }
        }

        public string[] DisplayName()
        {
            return new string[] { "Service" };
        }

        public int MainEntry()
        {
            // Installs the processor for commands that neither the switch nor the GetTime check
            // handles.
            DataCenter.ActiveProcessor = new CommandProcessor();
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // With no subscriber, the reply is a single zero byte.
            if (SendDataEvent == null)
                return new byte[1];

            return SendDataEvent(data);
        }
    }
}
