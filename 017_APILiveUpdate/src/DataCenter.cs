using System;

namespace API_LiveUpdate
{
    public static class DataCenter
    {
        /// <summary>
        /// Shared static state for the whole component: the update engine and what its scan and
        /// install threads report to DataReceived.
        /// </summary>
        public static CommandProcessor Processor;
        public static string ComponentName = "LiveUpdate";
        internal static C_Update _update;

        // Scan
        public static bool IsScanThreadBusy;
        public static bool IsCheckingUpdate;
        public static string ResultCode = "";
        public static string ResultCode_Reason = "";
        public static TimeSpan Timeout_Start;
        public static TimeSpan Timeout_End;

        // Download and install
        public static bool IsPreInstallThreadBusy;
        public static bool IsInstallThreadBusy;
        public static bool IsDownloading;
        public static bool IsInstalling;
        public static bool IsTimeOut;
        public static string InstallResultCode = "";
        public static string InstallResultCode_Reason = "";
        public static int TotalItemCount;
        public static int CurrentIndex;
        public static int CurrentDownloadIndex;
        public static int CurrentUnzipAndInstallIndex;
        public static int DownloadProgress;
        public static int TotalProgress;
    }
}
