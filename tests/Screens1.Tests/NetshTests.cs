using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using NetshHelper = UC_Wifi.NetshHelper;

namespace Screens1.Tests
{
    // NetshHelper parses netsh's English output. Here the command shell it starts (ComSpec) is a
    // script that echoes each command as cmd does and answers with the text the test gives; a
    // ".late" answer comes a second later, after the shell itself has exited.
    public class NetshTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "Screens1.Netsh." + Guid.NewGuid().ToString("N"));
        readonly string oldComSpec = Environment.GetEnvironmentVariable("ComSpec");
        int count;

        public NetshTests()
        {
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "cmd.sh");
            File.WriteAllText(script,
                "#!/bin/sh\nd=$(dirname \"$0\")\nwhile IFS= read -r line; do\n  echo \"C:\\>$line\"\n" +
                "  for c in \"$d\"/*.cmd; do [ -e \"$c\" ] && [ \"$(cat \"$c\")\" = \"$line\" ] && cat \"${c%.cmd}.out\"; done\n" +
                "  for c in \"$d\"/*.late; do [ -e \"$c\" ] && [ \"$(cat \"${c%.late}.cmd\")\" = \"$line\" ] && (sleep 1; cat \"$c\") & done\n" +
                "  [ \"$line\" = \"exit\" ] && exit 0\ndone\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("ComSpec", script);
            NetshHelper.LogToFile = new SharedData.LogWriter();
            NetshHelper.LogToFile.SetPath(dir);
            NetshHelper.LogToFile.SetFilename("Wifi_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ComSpec", oldComSpec);
            Directory.Delete(dir, true);
        }

        void Answer(string command, params string[] output)
        {
            count++;
            File.WriteAllText(Path.Combine(dir, count + ".cmd"), command);
            File.WriteAllLines(Path.Combine(dir, count + ".out"), output);
        }

        static string[] Profile(string name, string mode, string key) => new[]
        {
            "Profile " + name + " on interface Wi-Fi:",
            "Applied: All User Profile",
            "    Name                   : " + name,
            "    Control options        :",
            "        Connection mode    : " + mode,
            "Security settings",
            "    Security key           : " + key,
        };

        [Fact]
        public async Task GetProfiles_ReadsModeAndKeyOfEachProfileOnItsInterface()
        {
            Answer("netsh wlan show profile",
                "    All User Profile     : Stray",
                "Profiles on interface Wi-Fi:",
                "User profiles",
                "-------------",
                "    All User Profile     : Home",
                "    All User Profile     : Cafe",
                "    All User Profile     : NoKey",
                "    All User Profile     : Bad\"Name",
                "",
                "Profiles on interface Wi-Fi 2:",
                "    All User Profile     : Office");
            Answer("netsh wlan show profile name=\"Home\" interface=\"Wi-Fi\"", Profile("Home", "Connect automatically", "Present"));
            Answer("netsh wlan show profile name=\"Cafe\" interface=\"Wi-Fi\"", Profile("Cafe", "Connect manually", "Absent"));
            Answer("netsh wlan show profile name=\"NoKey\" interface=\"Wi-Fi\"", Profile("NoKey", "Connect manually", "Present").Take(5).ToArray());
            Answer("netsh wlan show profile name=\"Office\" interface=\"Wi-Fi 2\"", Profile("Office", "Connect manually", "Present"));

            List<NetshHelper.Profile_Short> profiles = (await NetshHelper.GetProfilesAsync()).ToList();

            Assert.Equal(new[] { "Home|Wi-Fi|True|True", "Cafe|Wi-Fi|False|False", "Office|Wi-Fi 2|False|True" },
                profiles.Select(p => $"{p.Name}|{p.InterfaceName}|{p.IsAutoConnectEnabled}|{p.IsSecuritykeyPresent}"));
        }

        [Fact]
        public async Task SetProfileConnectionMode_TrueOnlyForNetshsSuccessLine()
        {
            Answer("netsh wlan set profileparameter name=\"Home\" interface=\"Wi-Fi\" ConnectionMode=auto ",
                "Profile \"Home\" on interface \"Wi-Fi\" updated successfully.");
            Answer("netsh wlan set profileparameter name=\"Cafe\" interface=\"Wi-Fi\" ConnectionMode=manual ",
                "Profile \"Cafe\" is not found on any interface.");

            Assert.True(await NetshHelper.SetProfileConnectionModeAsync("Wi-Fi", "Home", true));
            Assert.False(await NetshHelper.SetProfileConnectionModeAsync("Wi-Fi", "Cafe", false));
            Assert.False(await NetshHelper.SetProfileConnectionModeAsync("Wi-Fi", "50%", true));
            await Assert.ThrowsAsync<ArgumentNullException>(() => NetshHelper.SetProfileConnectionModeAsync(" ", "Home", true));
        }

        [Fact]
        public async Task SetProfileConnectionMode_ReadsOutputThatEndsAfterTheShellExits()
        {
            Answer("netsh wlan set profileparameter name=\"Home\" interface=\"Wi-Fi\" ConnectionMode=auto ");
            File.WriteAllText(Path.Combine(dir, count + ".late"), "Profile \"Home\" on interface \"Wi-Fi\" updated successfully.\n");

            Assert.True(await NetshHelper.SetProfileConnectionModeAsync("Wi-Fi", "Home", true));
        }

        [Fact]
        public void FindElement_TakesTheTextAfterAColonThatFollowsTheName()
        {
            Assert.Equal("Connect automatically", NetshHelper.FindElement("  Connection mode  : Connect automatically", "Connection mode"));
            Assert.Null(NetshHelper.FindElement("Time: 10 Connection mode", "Connection mode"));
            Assert.Null(NetshHelper.FindElement("  Security key : Present", "Connection mode"));
            Assert.Null(NetshHelper.FindElement("  ", "Connection mode"));
            Assert.True(NetshHelper.FindBoolean("Present and Absent", "Present", "Absent"));
            Assert.False(NetshHelper.FindBoolean("Absent", "Present", "Absent"));
            Assert.Null(NetshHelper.FindBoolean("present", "Present", "Absent"));
        }
    }
}
