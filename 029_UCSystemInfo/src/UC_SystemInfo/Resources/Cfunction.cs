using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SharedData;
using Windows.Management.Deployment;

namespace UC_SystemInfo.Resources
{
    /// <summary>
    /// Helpers of the System Info report: running a tool for its output, column padding, the
    /// maker's programs, installed app packages and the colour depth.
    /// </summary>
    public static partial class Cfunction
    {
        /// <summary>Set by GetInstalledUWPList: when app packages were first installed here (the WindowsApps folder's creation).</summary>
        public static DateTime UWPInstallDate = DateTime.MinValue;

        /// <summary>Runs a program hidden and returns what it wrote to standard output; "" when it cannot run.</summary>
        public static string ProcessRun(string fileName, string arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>True for the maker's own programs (a name holding a MANUFACTURER_LIST entry), which the report lists first.</summary>
        public static bool CompareFAEListDriverName(string displayName)
        {
            return !string.IsNullOrEmpty(displayName) && displayName.IgnoreCaseContains(Data.MANUFACTURER_LIST);
        }

        /// <summary>
        /// Pads text with padChar to totalWidth screen columns, a full-width (CJK) character taking
        /// two; padLeft puts the padding before the text, else after it. Longer text is left whole.
        /// </summary>
        public static string CHT_WordPadLeftRight(string text, bool padLeft, int totalWidth, char padChar)
        {
            text = text ?? "";
            int width = text.Sum(c => IsFullWidth(c) ? 2 : 1);
            if (width >= totalWidth) return text;
            string padding = new string(padChar, totalWidth - width);
            return padLeft ? padding + text : text + padding;
        }

        static bool IsFullWidth(char c)
        {
            return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3)
                || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60)
                || (c >= 0xFFE0 && c <= 0xFFE6);
        }

        /// <summary>The current user's app packages (name and version; no per-package date).</summary>
        public static List<Driver> GetInstalledUWPList()
        {
            List<Driver> list = new List<Driver>();
            try
            {
                string windowsApps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WindowsApps");
                if (Directory.Exists(windowsApps))
                    UWPInstallDate = Directory.GetCreationTime(windowsApps);
                foreach (var package in new PackageManager().FindPackagesForUser(string.Empty))
                {
                    var version = package.Id.Version;
                    list.Add(new Driver
                    {
                        DisplayName = package.Id.Name,
                        DisplayVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}",
                        InstallDate = "",
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetInstalledUWPList: " + ex.Message);
            }
            list.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture));
            return list;
        }

        /// <summary>"True" when the primary screen shows 24 bits per pixel or more, else "False".</summary>
        public static string GetTrueColor()
        {
            return (System.Windows.Forms.Screen.PrimaryScreen.BitsPerPixel >= 24).ToString();
        }
    }
}
