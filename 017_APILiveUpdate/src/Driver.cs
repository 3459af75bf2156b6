using System;
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;

namespace SharedData
{
    /// <summary>
    /// One update item: the fields the update server sends (Name, Version, Link, ...) and what the
    /// scan and the install add to them. Stored as JSON in the Live Update files that the service
    /// and the screen share.
    /// </summary>
    public partial class Driver
    {
        public enum DriverCategory
        {
            BIOS,
            Firmware,
            Driver,
            Utility
        }

        public enum DriverType
        {
            [Description("LAN")]
            LAN,
            [Description("Wireless LAN")]
            Wireless_LAN,
            [Description("Bluetooth")]
            Bluetooth,
            [Description("Graphics")]
            Graphics
        }

        public enum ProcessStatus
        {
            InWaitingList,
            Downloading,
            DownloadCompleted,
            DownloadFailed,
            Unzipping,
            Unzipped,
            UnzipFailed,
            Installing,
            InstallCompleted,
            InstallFailed
        }

        // Where the installed version was found on this machine.
        public enum FoundInLocalBy
        {
            NULL,
            Registry,
            HardWareID,
            BIOS,
            Name
        }

        public const string NotInstalled = "Not installed";

        #region The update server's fields
        public string Type { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Release_date { get; set; }
        public string Guid { get; set; }
        public string Crc { get; set; }
        public string DeviceID { get; set; }
        public string Upgrade_Guid { get; set; }
        public string Other { get; set; }
        public string packageVersion { get; set; }
        public string reboot { get; set; }
        public string Siparam { get; set; }
        public string Link { get; set; }
        public string File { get; set; }
        public string Description { get; set; }
        public string Size { get; set; }
        #endregion

        #region What the scan and the install add
        public string Category { get; set; }
        public string OS { get; set; }
        public string DisplayVersion { get; set; }
        public string InstalledVersion { get; set; } = NotInstalled;
        public string InstallDate { get; set; }
        public FoundInLocalBy FoundIn { get; set; }
        public bool ExistsInLocalMachine { get; set; }
        public string hardwareIdInLocal { get; set; }
        public string InstalledInfName { get; set; }
        public bool ServerHasNewerVersion { get; set; }
        public bool IsShowingDownloadButton { get; set; }
        public bool IsShowingProgressBar { get; set; }
        public bool IsDownloading { get; set; }
        public bool IsDownloadCompleted { get; set; }
        public bool IsVisibleCheckBox { get; set; }
        public ProcessStatus CurrentStatus { get; set; }
        public string TempFolderPath { get; set; }
        public string PathToDownloadedFile { get; set; }
        #endregion

        // Size in whole megabytes, rounded up ("12.3 MB" gives 13; "800 KB" gives 1); 0 when Size is not a size.
        public int SizeInt
        {
            get
            {
                Match m = Regex.Match(Size ?? "", @"^\s*([0-9]+(?:\.[0-9]+)?)\s*([KMGT]?B)\s*$", RegexOptions.IgnoreCase);
                if (!m.Success)
                    return 0;
                double value = double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                int exp = "BKMGT".IndexOf(char.ToUpperInvariant(m.Groups[2].Value[0]));
                return (int)Math.Ceiling(value * Math.Pow(1024, exp) / (1024 * 1024));
            }
        }

        // A store app (the server names it by the "UWP" guid) from AMD: it is got from the store, not installed here.
        public bool IsAmdSoftware
        {
            get { return "UWP".IgnoreCaseEquals(Guid) && Name.IgnoreCaseContains("AMD"); }
        }

        // The server's description is HTML; the screen's text box shows it as plain lines.
        public void ConvertHtmlToRtb()
        {
            if (string.IsNullOrEmpty(Description))
                return;
            string text = Regex.Replace(Description, @"<\s*(br|/p|/li|/div)\s*/?\s*>", Environment.NewLine, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            Description = WebUtility.HtmlDecode(text).Trim();
        }
    }
}
