/*
 * Runs netsh commands through a hidden cmd process and parses their text output to list saved
 * Wi-Fi profiles and switch a profile between automatic and manual connection. GetProfilesAsync
 * runs the profile list command, tracks which interface header the lines fall under, and for each
 * profile runs a second show command whose lines FindElement parses. SetProfileConnectionModeAsync
 * builds a set command and checks the output for netsh's confirmation line. Both routes pass names
 * through IsSafeArgument before quoting them into a command line, and every command goes through
 * ExecuteNetshAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UC_Wifi
{
    internal static class NetshHelper
    {
        /// <summary>
        /// One profile's name, its interface and two parsed flags; only IsAutoConnectEnabled can
        /// change after construction.
        /// </summary>
        internal class Profile_Short
        {
            public string Name { get; }
            public string InterfaceName { get; }
            public bool IsAutoConnectEnabled { get; set; }
            public bool IsSecuritykeyPresent { get; }
            public Profile_Short(string name, string interfaceName, bool isAutoConnectEnabled, bool isSecuritykeyPresent)
            {
                Name = name;
                InterfaceName = interfaceName;
                IsAutoConnectEnabled = isAutoConnectEnabled;
                IsSecuritykeyPresent = isSecuritykeyPresent;
            }
        }
        /// <summary>
        /// Log dereferences this writer outside its try block, so it must be assigned before any
        /// logging path runs.
        /// </summary>
        internal static SharedData.LogWriter LogToFile;
        private static void Log(string log)
        {
            // Rolls the log daily: when the current file name lacks today's yyyy-MM-dd stamp, the
            // writer is pointed at component name, underscore, stamp and ".log". Write failures
            // are swallowed.
            string logname = DateTime.Now.ToString("yyyy-MM-dd");
            if (LogToFile.GetFilename().Contains(logname) == false)
            {
                LogToFile.SetFilename(DataCenter.ComponentName + "_" + logname + ".log");
            }
            try
            {
                LogToFile.WriteLine(log);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rejects double quotes, percent signs and line breaks because the value is placed inside
        /// a double-quoted argument on a line written to cmd: a quote would end the argument, a
        /// percent sign starts cmd variable expansion, and a line break would begin another
        /// command.
        /// </summary>
        private static bool IsSafeArgument(string value)
        {
            return value.IndexOfAny(new[] { '"', '%', '\r', '\n' }) < 0;
        }
        internal static async Task<IEnumerable<Profile_Short>> GetProfilesAsync()
        {
            var output = await ExecuteNetshAsync("netsh wlan show profile").ConfigureAwait(false);

            // Matches lines such as "    All User Profile     : Home", capturing "Home", from the
            // first non-space character after the colon.
            var profilePattern = new Regex(@".*\bUser Profile\b *: *(?<value>\S.*)");

            string interfaceName = null;
            var resultList = new List<Profile_Short>();

            foreach (var line in output.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                // A header like "Profiles on interface Wi-Fi:" yields "Wi-Fi"; profile lines seen
                // before any header are ignored because interfaceName is still null.
                if (line.StartsWith("Profiles on interface", StringComparison.Ordinal))
                {
                    interfaceName = line.Substring("Profiles on interface".Length).Trim().TrimEnd(':');
                }
                if (interfaceName != null)
                {
                    var profileMatch = profilePattern.Match(line);
                    if (profileMatch.Success)
                    {
                        var profileName = profileMatch.Groups["value"].Value.Trim();
                        // A profile whose name or interface holds a rejected character is skipped
                        // and never appears in the result.
                        if (!IsSafeArgument(profileName) || !IsSafeArgument(interfaceName))
                        {
                            continue;
                        }
                        // Starts one more cmd process per profile, one after another.
                        var profile_ShowOutput = await ExecuteNetshAsync($@"netsh wlan show profile name=""{profileName}"" interface=""{interfaceName}""").ConfigureAwait(false);

                        bool? isAutoConnectEnabled = null;
                        // https://www.microsoft.com/en-us/download/details.aspx?id=56639
                        // connectionMode
                        // Settings for when a profile is able to connect
                        // Connect manually
                        // Connect automatically
                        bool? isSecuritykeyPresent = null;

                        foreach (var propertyLine in profile_ShowOutput.Where(x => !string.IsNullOrWhiteSpace(x)))
                        {
                            try
                            {
                                // Security key is searched for only on lines after Connection mode
                                // has been found; once a value is set, later matching lines are
                                // ignored.
                                if (!isAutoConnectEnabled.HasValue)
                                {
                                    var value = FindElement(propertyLine, "Connection mode");
                                    if (value != null)
                                        isAutoConnectEnabled = value.Equals("Connect automatically", StringComparison.OrdinalIgnoreCase);
                                }
                                else if (!isSecuritykeyPresent.HasValue)
                                {
                                    var value = FindElement(propertyLine, "Security key");
                                    if (value != null)
                                        isSecuritykeyPresent = value.Equals("Present", StringComparison.OrdinalIgnoreCase);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log("Failed to enumerate profiles." + Environment.NewLine + ex);
                            }
                        }
                        // Profiles where either value was not found are left out of the result.
                        if (isAutoConnectEnabled.HasValue && isSecuritykeyPresent.HasValue)
                        {
                             resultList.Add(new Profile_Short(profileName, interfaceName, isAutoConnectEnabled.Value, isSecuritykeyPresent.Value));
                        }
                    }
                }
            }
            return resultList;
        }
        /// <summary>
        /// Blank or null names throw ArgumentNullException, but a name with a rejected character
        /// returns false without running netsh.
        /// </summary>
        internal static async Task<bool> SetProfileConnectionModeAsync(string interfaceName, string profileName, bool isAutoConnectEnabled)
        {
            if (string.IsNullOrWhiteSpace(interfaceName))
            {
                throw new ArgumentNullException(nameof(interfaceName));
            }
            if (string.IsNullOrWhiteSpace(profileName))
            {
                throw new ArgumentNullException(nameof(profileName));
            }
            if (!IsSafeArgument(profileName) || !IsSafeArgument(interfaceName))
            {
                return false;
            }
            var connectionMode = isAutoConnectEnabled ? "auto" : "manual";
            var command = $@"netsh wlan set profileparameter name=""{profileName}"" interface=""{interfaceName}"" ConnectionMode={connectionMode} ";
            // Success means this exact text is one whole output line; for profile Home on
            // interface Wi-Fi it is: Profile "Home" on interface "Wi-Fi" updated successfully.
            var expected = $@"Profile ""{profileName}"" on interface ""{interfaceName}"" updated successfully.";
            var output = await ExecuteNetshAsync(command).ConfigureAwait(false);
            Log("Set WLAN Profile ConnectionMode to " + connectionMode + ", result=");
            // Only lines starting with "Profile" in any case are logged, after the header line.
            for (int i = 0; i < output.Length; i++)
            {
                if (output[i].StartsWith("Profile", StringComparison.InvariantCultureIgnoreCase))
                    Log(output[i]);
            }
            return output.Contains(expected);
        }
        /// <summary>
        /// Returns the trimmed text after the first colon in the line when the element name occurs
        /// and that colon is at or after the name's end; "  Connection mode : Connect
        /// automatically" gives "Connect automatically", while a line whose first colon precedes
        /// the name gives null.
        /// </summary>
        internal static string FindElement(string source, string elementName)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return null;
            }
            var index = source.IndexOf(elementName, StringComparison.Ordinal);
            if (index < 0)
            {
                return null;
            }
            var lastIndex = source.IndexOf(':');
            if (lastIndex < index + elementName.Length)
            {
                return null;
            }
            return source.Substring(lastIndex + 1).Trim();
        }
        /// <summary>
        /// The true text is tested first, so a line containing both texts gives true; blank lines
        /// or lines with neither give null.
        /// </summary>
        internal static bool? FindBoolean(string source, string trueValue, string falseValue)
        {
            if (string.IsNullOrWhiteSpace(source))
                return null;
            if (0 <= source.IndexOf(trueValue, StringComparison.Ordinal))
            {
                return true;
            }
            if (0 <= source.IndexOf(falseValue, StringComparison.Ordinal))
            {
                return false;
            }
            return null;
        }
        /// <summary>
        /// Writes the code-page switch, the command and exit to cmd's standard input and returns
        /// every non-null output line, including cmd's own echo. Completes only when the process
        /// raises Exited and its output has ended; there is no timeout here.
        /// </summary>
        internal static async Task<string[]> ExecuteNetshAsync(string command)
        {
            const string FLUSH = "chcp 437"; // Avoid garbled in outputLines
            // The final exit makes cmd terminate, which is what raises Exited.
            var commands = new string[] { FLUSH, command, "exit" };
            using (var proc = new Process { StartInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec")) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true }, EnableRaisingEvents = true })
            {
                var outputLines = new List<string>();
                var tcs = new TaskCompletionSource<bool>();
                var outputDone = new TaskCompletionSource<bool>();
                // A null Data marks the end of redirected output, so outputDone completes only
                // after every line has been added.
                DataReceivedEventHandler outputHandler = (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        outputLines.Add(e.Data);
                    }
                    else
                    {
                        outputDone.TrySetResult(true);
                    }
                };
                EventHandler exitedHandler = (sender, e) =>
                {
                    tcs.SetResult(true);
                };
                try
                {
                    proc.OutputDataReceived += outputHandler;
                    proc.Exited += exitedHandler;
                    proc.Start();
                    proc.BeginOutputReadLine();
                    // Disposing the writer closes cmd's standard input after the three lines are
                    // sent.
                    using (var writer = proc.StandardInput)
                    {
                        if (writer.BaseStream.CanWrite)
                        {
                            foreach (var c in commands)
                            {
                                writer.WriteLine(c);
                            }
                        }
                    }
                    // Both signals are awaited because Exited can be raised before all
                    // OutputDataReceived events have been delivered.
                    await Task.WhenAll(tcs.Task, outputDone.Task);
                    return outputLines.ToArray();
                }
                finally
                {
                    // Handlers are detached before the process is disposed at the end of the using
                    // block.
                    proc.OutputDataReceived -= outputHandler;
                    proc.Exited -= exitedHandler;
                }
            }
        }
    }
}
