using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NamedPipeRpc;
using SharedData;

namespace NormeLor_Server
{
    /// <summary>
    /// The background service: creates each API component, runs its MainEntry and serves it on the
    /// pipe Data.NPS_NAME_PREFIX + its name; also serves the main service pipe, which writes
    /// registry values for the callers that may not.
    /// </summary>
    public static class Program
    {
        // The API components the service hosts, one line each (add a component here and a
        // ProjectReference to its csproj).
        public static readonly Func<IComponentLoader>[] Components =
        {
            () => new API_Storage.ComponentLoader(),
            () => new API_MediaGallery.ComponentLoader(),
            () => new API_Battery.ComponentLoader(),
            () => new API_Service.ComponentLoader(),
            () => new API_NoiseCancellation.ComponentLoader(),
            () => new API_Nahimic.ComponentLoader(),
            () => new API_UserScenario.ComponentLoader(),
            () => new API_MysticLight.ComponentLoader(),
            () => new API_LiveUpdate.ComponentLoader(),
            () => new API_GameLibrary.ComponentLoader(),
            () => new API_ControlMode.ComponentLoader(),
        };

        private static readonly LogWriter LogToFile = new LogWriter();

        public static void Main(string[] args)
        {
            foreach (var create in Components)
            {
                try
                {
                    Host(create());
                }
                catch (Exception e)
                {
                    Log("Exception on creating a component: " + e.Message);
                }
            }
            Serve(Data.NPS_NAME_MainSrv, MainSrvDataReceived);

            // The components' timers (DispatcherTimer) tick on the thread that ran their MainEntry.
            System.Windows.Threading.Dispatcher.Run();
        }

        /// <summary>
        /// What the component sends goes on to the main window; MainEntry runs before its pipe
        /// opens, and a component whose MainEntry throws is served all the same.
        /// </summary>
        public static TORVITRO_NPS Host(IComponentLoader component)
        {
            component.SendDataEvent += API.SendDataToMainUI;
            try
            {
                Log(component.ComponentName() + " MainEntry = " + component.MainEntry());
            }
            catch (Exception e)
            {
                Log("Exception on " + component.ComponentName() + " MainEntry: " + e.GetType().Name + " " + e.Message);
            }
            return Serve(Data.NPS_NAME_PREFIX + component.ComponentName(), component.DataReceived);
        }

        // Each request on the pipe goes to the handler, its reply back.
        private static TORVITRO_NPS Serve(string pipeName, TORVITRO_NPS.DataReceivedEventHandler handler)
        {
            var nps = new TORVITRO_NPS();
            nps.DataReceivedEvent += handler;
            try
            {
                nps.Start(pipeName);
                Log("Serving pipe " + pipeName);
            }
            catch (Exception e)
            {
                Log("Pipe " + pipeName + " can not open: " + e.Message);
            }
            return nps;
        }

        /// <summary>
        /// "caller;SetRegValue;key path;value name;kind;value" (sent by SharedData and the main
        /// window; kind "string" or "dword", the registry turns the text into the kind): the value is
        /// written, the reply tells whether the command was one.
        /// </summary>
        public static byte[] MainSrvDataReceived(byte[] data)
        {
            var fields = Encoding.UTF8.GetString(data).Split(';');
            bool done = false;
            if (fields.Length == 6 && fields[1] == "SetRegValue"
                && Enum.TryParse(fields[4], true, out RegistryValueKind kind))
            {
                API.SetRegValue(fields[2], fields[3], fields[5], kind);
                done = true;
            }
            Log("MainSrv: " + Encoding.UTF8.GetString(data) + " => " + done);
            return Encoding.UTF8.GetBytes(done.ToString());
        }

        private static void Log(string log)
        {
            Console.WriteLine(log);
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            try
            {
                if (!LogToFile.GetFilename().Contains(today))
                {
                    LogToFile.SetPath(Path.Combine(Data.Root_Folder_in_PData, "Log", "API", "NormeLor_Server"));
                    LogToFile.SetFilename(LogToFile.ExeFilename + "_" + today + ".log");
                }
                LogToFile.WriteLine(log);
            }
            catch (Exception) { }
        }
    }
}
