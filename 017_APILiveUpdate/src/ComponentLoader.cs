using SharedData;
using System;
using System.Text;
using System.Windows.Controls;

namespace API_LiveUpdate
{
    /// <summary>
    /// Serves UC_LiveUpdate's commands: "Scan[;culture]" and "GetScanResult" ("Scanning" while the
    /// scan runs, then "Succeed", "Failed" or the reason), "Install" ("Installing") and
    /// "GetProgress" ("Phase;percent;item" while installing, then "100" or "-1").
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        public event SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }

        public byte[] DataReceived(byte[] data)
        {
            // Before MainEntry has run there is no processor, so input is returned unchanged.
            if (DataCenter.Processor == null)
                return data;

            string command = Encoding.UTF8.GetString(data);
            string[] parts = command.Split(';');
            switch (parts[0])
            {
                case "Scan":
                    lock (C_Update.SyncObject)
                    {
                        if (!DataCenter.IsScanThreadBusy)
                        {
                            // The engine's Init (its thread) makes the data set the scan works on.
                            DataCenter._update.Thread_Init?.Join();
                            DataCenter.ResultCode = "";
                            DataCenter.ResultCode_Reason = "";
                            DataCenter._update.Process_Scan(parts.Length > 1 ? parts[1] : null);
                        }
                    }
                    return Encoding.UTF8.GetBytes("Scanning");
                case "GetScanResult":
                    lock (C_Update.SyncObject)
                    {
                        if (DataCenter.IsScanThreadBusy)
                            return Encoding.UTF8.GetBytes("Scanning");
                        if (!String.IsNullOrEmpty(DataCenter.ResultCode))
                            return Encoding.UTF8.GetBytes(DataCenter.ResultCode);
                        return Encoding.UTF8.GetBytes(String.IsNullOrEmpty(DataCenter.ResultCode_Reason) ? "Failed" : DataCenter.ResultCode_Reason);
                    }
                case "Install":
                    lock (C_Update.SyncObject)
                    {
                        if (!DataCenter.IsInstallThreadBusy)
                        {
                            DataCenter._update.Thread_Init?.Join();
                            DataCenter.InstallResultCode = "";
                            DataCenter.InstallResultCode_Reason = "";
                            DataCenter.TotalProgress = 0;
                            DataCenter.IsInstalling = true;
                            DataCenter._update.Process_Install();
                        }
                    }
                    return Encoding.UTF8.GetBytes("Installing");
                case "GetProgress":
                    lock (C_Update.SyncObject)
                    {
                        if (DataCenter.IsInstallThreadBusy)
                            return Encoding.UTF8.GetBytes((DataCenter.IsDownloading ? "Downloading" : "Installing") + ";"
                                + Math.Max(0, Math.Min(99, DataCenter.TotalProgress)) + ";" + (DataCenter._update.SelectedDrv?.Name ?? ""));
                        // Less than zero means failed, 100 means finished.
                        return Encoding.UTF8.GetBytes(DataCenter.InstallResultCode.StartsWith("Succeed") ? "100" : "-1");
                    }
            }

            // Only a leading "GetTime" counts, in any letter case; trailing text is ignored.
            if (command.StartsWith("GetTime", StringComparison.InvariantCultureIgnoreCase))
                return Encoding.UTF8.GetBytes("Return Current DateTime from " + DataCenter.ComponentName + " : " + DateTime.Now.ToString());
            return DataCenter.Processor.ProcessCommand(data);
        }

        public string[] DisplayName()
        {
            return new string[] { "Live Update" };
        }

        public int MainEntry()
        {
            // Must run before DataReceived can answer commands; returns 1 to the host.
            DataCenter._update = new C_Update();
            DataCenter._update.Process_Main();
            DataCenter.Processor = new CommandProcessor();
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }

        public void Release()
        {
            DataCenter._update?.ReleaseRegWatcher();
        }

        public byte[] SendData(byte[] data)
        {
            // With no host handler attached, a single zero byte is returned instead of null.
            if (SendDataEvent is null)
                return new byte[1];
            else
                return SendDataEvent.Invoke(data);
        }
    }
}
