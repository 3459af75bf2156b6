using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;

namespace SharedData
{
    // The string and process helpers that Live Update (API_LiveUpdate's C_Update, UC_LiveUpdate) calls.
    public static partial class LiveUpdateExtensions
    {
        // Split on any of the separators, dropping empty parts: "1..2".SplitRemoveEmptyEntries('.') gives {"1", "2"}.
        public static string[] SplitRemoveEmptyEntries(this string source, params char[] separators)
        {
            return source.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string RegexReplace(this string source, string pattern, string replacement, RegexOptions options = RegexOptions.None)
        {
            return Regex.Replace(source, pattern, replacement, options);
        }

        // The processes the given one started (WMI's ParentProcessId); empty when WMI cannot tell.
        public static List<Process> GetChildProcesses(this Process process)
        {
            var children = new List<Process>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId=" + process.Id))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        try
                        {
                            children.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessId"])));
                        }
                        catch (ArgumentException)
                        {
                            // The child has exited meanwhile.
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return children;
        }
    }
}
