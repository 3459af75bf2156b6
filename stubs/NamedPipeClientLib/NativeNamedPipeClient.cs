// Stand-in for NamedPipeClientLib.NativeNamedPipeClient, the vendor's client of its elevated service.
// Registry reads/writes and starting programs are done here in-process for real; the EC, memory
// and WMI/ACPI reads reach hardware that is not here, so they report failure.
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace NamedPipeClientLib
{
    public static partial class NativeNamedPipeClient
    {
        // The callers name the same hive in several spellings.
        public enum RegistryRoot
        {
            HKEY_LOCAL_MACHINE = 0,
            HKLM = HKEY_LOCAL_MACHINE,
            HKey_Local_Machine = HKEY_LOCAL_MACHINE,
            LM = HKEY_LOCAL_MACHINE,
            LOCAL_MACHINE = HKEY_LOCAL_MACHINE,
            Local = HKEY_LOCAL_MACHINE,
            LocalMachine = HKEY_LOCAL_MACHINE,
        }

        private static RegistryKey OpenRoot(RegistryRoot root)
        {
            return Registry.LocalMachine;
        }

        // The service runs in this process in the stand-in, so it is always reachable.
        public static bool ConnectNamedPipeServer()
        {
            return true;
        }

        public static bool ConnectNamedPipeServer(IntPtr hWnd)
        {
            return ConnectNamedPipeServer();
        }

        public static bool WriteRegistry(RegistryRoot root, string subKey, string valueName, string value)
        {
            try
            {
                using (var key = OpenRoot(root).CreateSubKey(subKey))
                {
                    key.SetValue(valueName, value ?? "");
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The value as text; exist tells whether the value was there.
        public static string ReadRegistry(RegistryRoot root, string subKey, string valueName, out bool exist)
        {
            exist = false;
            try
            {
                using (var key = OpenRoot(root).OpenSubKey(subKey))
                {
                    var value = key?.GetValue(valueName);
                    exist = value != null;
                    return value?.ToString() ?? "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string RunExecutableByService(ProcessStartInfo startInfo, ref int processID, ref bool runResult)
        {
            try
            {
                var process = Process.Start(startInfo);
                processID = process?.Id ?? -1;
                runResult = process != null;
                return runResult ? "Success" : "Failed: no process was started";
            }
            catch (Exception e)
            {
                runResult = false;
                return "Failed: " + e.Message;
            }
        }

        // The EC's memory is hardware: nothing to read or write here.
        public static uint ReadMemory(ulong address, out bool success)
        {
            success = false;
            return 0;
        }

        public static bool WriteMemory(ulong address, uint value)
        {
            return false;
        }

        public static void ControlEcoQoS(bool enable)
        {
        }

        // The vendor's WMI/ACPI interface of the board: hardware, so every read fails with no data.
        public static partial class WMI2
        {
            public static byte[] Get_Data(ushort id, out bool success)
            {
                success = false;
                return new byte[0];
            }

            public static bool Set_Data(ushort id, byte[] data)
            {
                return false;
            }

            public static byte[] Get_EC(out bool success)
            {
                success = false;
                return new byte[0];
            }

            public static byte[] Get_AP(int index, out bool success)
            {
                success = false;
                return new byte[0];
            }

            public static byte[] Get_Fan(int index, out bool success)
            {
                success = false;
                return new byte[0];
            }

            public static bool Set_Fan(int index, byte[] data)
            {
                return false;
            }

            public static byte[] Get_Temperature(int index, out bool success)
            {
                success = false;
                return new byte[0];
            }
        }
    }
}
