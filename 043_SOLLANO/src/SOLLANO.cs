/*
 * Prepares a Windows recovery folder and runs an external BurnRecovery.exe, passing it a drive
 * index through the registry. SupportCheckAndInitial points the shared log at a ProgramData folder
 * and renames RE_DRIVE-C to RE_DRIVE when present. It then treats RE_DRIVE\RECOVERYCD_ISO as the
 * support test: it deletes leftover scripts, refreshes two executables when the installed copies
 * are newer, and sets bNSupprot, which RunPELRAVELRecovery only reads to choose a log line.
 * MakeUFD and the static TMakeUFD both clear HKLM\SOFTWARE\WOW6432Node\BurnRecovery, write
 * UFDIndex there, run the executable and read BurnSuccess back. MakeUFD reports through the
 * _MakeUFDStatus field, and TMakeUFD through the static BurnRecovery_Result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using SharedData;

namespace SOLLANO
{

    public class SollaNo
    {
        /// <summary>
        /// MakeUFD sets PROCESSING on entry and normally ends at SUCCESS or FAILED. If BurnSuccess
        /// holds any text other than "True", "False" or "Failed" after the run, the status stays
        /// PROCESSING.
        /// </summary>
        public enum MakeUFDStatus
        {
            NONE,
            FAILED,
            SUCCESS,
            PROCESSING
        }


        /// <summary>
        /// Shared logger instance. SupportCheckAndInitial sets its folder and file name, and every
        /// method in this class writes through it.
        /// </summary>
        private readonly LogWriter logtofile = LogWriter.GlobalInstance;

        /// <summary>
        /// Used as a folder segment in the log path and tested with Contains in
        /// SupportCheckAndInitial. With this initial value, the "PELRAVEL Center M" branch is the
        /// one taken.
        /// </summary>
        private string str_app_under_line_name = "NormeLor";


        /// <summary>
        /// Folder name under Program Files (x86)\PELRAVEL that holds the source copies of
        /// BurnRecovery.exe and pelravelRecovery.exe.
        /// </summary>
        private string str_app_space_name = "PELRAVEL Center M";

        /// <summary>
        /// Becomes true only when SupportCheckAndInitial finds RECOVERYCD_ISO. No shown code sets
        /// it back to false.
        /// </summary>
        private bool bNSupprot;

        /// <summary>
        /// Result of TMakeUFD: -1 while BurnRecovery.exe runs, 1 for "True", and 0 for "False",
        /// "Failed" or an exception. If the executable is missing, the previous value is kept.
        /// </summary>
        public static int BurnRecovery_Result;

        /// <summary>
        /// Public so callers can read progress while MakeUFD runs. It is reset to PROCESSING on
        /// every call.
        /// </summary>
        public MakeUFDStatus _MakeUFDStatus;


        /// <summary>
        /// Returns true only when Windows\RE_DRIVE\RECOVERYCD_ISO exists after the optional move,
        /// and records this in bNSupprot for RunPELRAVELRecovery.
        /// </summary>
        public bool SupportCheckAndInitial()
        {
            bool bResult = false;

            // Resolves to something like C:\ProgramData\PELRAVEL\NormeLor\Log\API\PELRAVEL
            // Recovery\, with the file name set on the next line.
            logtofile.SetPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\" + str_app_under_line_name + "\\Log\\API\\PELRAVEL Recovery\\");
            logtofile.SetFilename("PELRAVEL_Recovery.log");


            string path = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERYCD_ISO";
            string sourcePath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE-C";
            string destinationPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE";

            try
            {
                //若存在RE_DRIVE-C資料夾
                if (Directory.Exists(sourcePath))
                {
                    // Directory.Move throws if RE_DRIVE already exists. That failure is only
                    // logged, and the check goes on with whatever RE_DRIVE is present.
                    try
                    {
                        // Rename RE_DRIVE-C to RE_DRIVE
                        Directory.Move(sourcePath, destinationPath);
                    }
                    catch (Exception renameEx)
                    {
                        logtofile.WriteLine("Rename failed: " + renameEx.Message);

                    }
                }
                // Checked after the rename, so a folder that just moved from RE_DRIVE-C still
                // counts as support.
                if (Directory.Exists(path))
                {
                    logtofile.WriteLine("SupportWinPEBR: TRUE");
                    // Leftover scripts are removed before the executables are refreshed. This runs
                    // on every successful check.
                    DeleteAllRecoveryFiles();
                    if (str_app_under_line_name.Contains("NormeLor"))
                    {
                        logtofile.WriteLine("Project: PELRAVEL Center M...");
                    }
                    else if (str_app_under_line_name.Contains("PELRAVEL_Center_S") || str_app_under_line_name.Contains("PELRAVEL_Center_Lite"))
                    {
                        logtofile.WriteLine("Project: PELRAVEL Center S...");
                    }
                    string destPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERY\\BurnRecovery.exe";
                    string sourceBRPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\PELRAVEL\\" + str_app_space_name + "\\BurnRecovery.exe";
                    string destPathMR = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERYCD_ISO\\pelravelRecovery.exe";
                    string sourceMRPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\PELRAVEL\\" + str_app_space_name + "\\pelravelRecovery.exe";
                    logtofile.WriteLine("BR exe path: " + destPath + " and " + sourceBRPath);
                    logtofile.WriteLine("MR exe path: " + destPathMR + " and " + sourceMRPath);
                    try
                    {
                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(destPath);
                        FileVersionInfo burnRecoveryVersionInfo = FileVersionInfo.GetVersionInfo(sourceBRPath);
                        Version v1 = new Version(myFileVersionInfo.FileVersion);
                        Version v2 = new Version(burnRecoveryVersionInfo.FileVersion);
                        if (v2 > v1)
                        {
                            logtofile.WriteLine("Newer version, copy burnRecovery in x86 folder to RE folder.");
                            File.Copy(sourceBRPath, destPath, overwrite: true);
                            logtofile.WriteLine("Finish to copy burnRecovery...");
                        }
                        else
                        {
                            logtofile.WriteLine("Not Newer version, don't copy burnRecovery...");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The fallback copy ignores versions and overwrites. If it fails, that is
                        // logged, but the next log line still reports "Finish to copy" together
                        // with the first exception's message.
                        try
                        {
                            File.Copy(sourceBRPath, destPath, overwrite: true);
                        }
                        catch (Exception copyException)
                        {
                            logtofile.WriteLine("Copy failed and exception: " + copyException.Message);
                        }

                        logtofile.WriteLine("Finish to copy burnRecovery in x86 folder to RE folder and exception: " + ex.Message);
                    }
                    // Same compare-then-copy logic for pelravelRecovery.exe into RECOVERYCD_ISO.
                    // It runs whether or not the BurnRecovery copy worked.
                    try
                    {
                        FileVersionInfo myFileVersionInfoMR = FileVersionInfo.GetVersionInfo(destPathMR);
                        FileVersionInfo pelravelRecoveryVersionInfo = FileVersionInfo.GetVersionInfo(sourceMRPath);
                        Version v1MR = new Version(myFileVersionInfoMR.FileVersion);
                        Version v2MR = new Version(pelravelRecoveryVersionInfo.FileVersion);
                        if (v2MR > v1MR)
                        {
                            logtofile.WriteLine("Newer version, copy pelravelRecovery in x86 folder to RE folder.");
                            File.Copy(sourceMRPath, destPathMR, overwrite: true);
                            logtofile.WriteLine("Finish to copy pelravelRecovery...");
                        }
                        else
                        {
                            logtofile.WriteLine("Not Newer version, don't copy pelravelRecovery...");
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            File.Copy(sourceMRPath, destPathMR, overwrite: true);
                        }
                        catch (Exception copyException)
                        {
                            logtofile.WriteLine("Copy failed and exception: " + copyException.Message);
                        }
                        logtofile.WriteLine("Finish to copy pelravelRecovery in x86 folder to RE folder and exception: " + ex.Message);
                    }

                    // Reached even when both copies failed, because copy errors never change the
                    // result.
                    bNSupprot = true;
                    return true;
                }

                bResult = false;
            }
            catch
            {
                // Exceptions that reach this catch return false without writing the
                // "SupportWinPEBR: FALSE" line.
                return bResult;
            }
            // Reached only when RECOVERYCD_ISO does not exist.
            logtofile.WriteLine("SupportWinPEBR: FALSE");
            return bResult;
        }

        /// <summary>
        /// Deletes up to three script files: two at the system drive root (GetPathRoot of the
        /// system directory, e.g. "C:\") and one in RECOVERYCD_ISO. They share one try, so a failed
        /// deletion skips the files after it.
        /// </summary>
        private void DeleteAllRecoveryFiles()
        {
            string filePath = "";
            try
            {
                filePath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "boot-to-pelravel-winpe.cmd");
                if (File.Exists(filePath))
                {
                    logtofile.WriteLine("boot-to-pelravel-winpe.cmd exist, delete it.");
                    File.Delete(filePath);
                }
                filePath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "ReadGUID.vbs");
                if (File.Exists(filePath))
                {
                    logtofile.WriteLine("ReadGUID.vbs exist, delete it.");
                    File.Delete(filePath);
                }
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERYCD_ISO\\delete-boot-entry.cmd";
                if (File.Exists(filePath))
                {
                    logtofile.WriteLine("RECOVERYCD_ISO\\delete-boot-entry.cmd exist, delete it.");
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                logtofile.WriteLine(ex.Message);
            }
        }

        private void Process_WinPEBRTimer()
        {
            RunReAgentCmd();
        }

        /// <summary>
        /// Runs ReAgentcCmd.exe only when CustomizeRecovery.txt or BCDRepair.txt exists under
        /// oobe\OEM\Log.
        /// </summary>
        private void RunReAgentCmd()
        {
            string reAgentCmdPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERY\\ReAgentcCmd.exe";
            bool customizeRecoveryLogExists = false;
            bool bcdRepairLogExists = false;
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\oobe\\OEM\\Log\\CustomizeRecovery.txt"))
            {
                customizeRecoveryLogExists = true;
            }
            else if (File.Exists(Environment.GetEnvironmentVariable("windir") + "\\Sysnative\\oobe\\OEM\\Log\\CustomizeRecovery.txt"))
            {
                customizeRecoveryLogExists = true;
            }
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\oobe\\OEM\\Log\\BCDRepair.txt"))
            {
                bcdRepairLogExists = true;
            }
            else if (File.Exists(Environment.GetEnvironmentVariable("windir") + "\\Sysnative\\oobe\\OEM\\Log\\BCDRepair.txt"))
            {
                bcdRepairLogExists = true;
            }
            if (customizeRecoveryLogExists || bcdRepairLogExists)
            {
                logtofile.WriteLine("oobe\\OEM\\Log\\CustomizeRecovery.txt || BCDRepair.txt exist, run ReAgentcCmd.exe");
                try
                {
                    if (File.Exists(reAgentCmdPath))
                    {
                        logtofile.WriteLine("Run ReAgentcCmd.exe...");
                        Process process = new Process();
                        process.StartInfo.FileName = reAgentCmdPath;
                        process.StartInfo.UseShellExecute = false;
                        process.Start();
                        // Waits at most 120,000 ms (2 minutes). The process is not killed on
                        // timeout, and Close only releases this handle while the program keeps
                        // running.
                        process.WaitForExit(120000);
                        if (!process.HasExited)
                        {
                            logtofile.WriteLine("ReAgentcCmd.exe still running after 120s.");
                        }
                        else if (process.HasExited)
                        {
                            logtofile.WriteLine("ReAgentcCmd.exe finish during 120s.");
                        }
                        process.Close();
                    }
                    else
                    {
                        logtofile.WriteLine("ReAgentcCmd.exe doesn't exist.");
                    }
                }
                catch (Exception ex)
                {
                    logtofile.WriteLine(ex.Message);
                }
            }
            else
            {
                logtofile.WriteLine("oobe\\OEM\\Log\\CustomizeRecovery.txt || BCDRepair.txt doesn't exist, doesn't run ReAgentcCmd.exe");
            }
        }

        /// <summary>
        /// Returns false in both branches. bNSupprot only decides which message is logged.
        /// </summary>
        public bool RunPELRAVELRecovery()
        {
            if (bNSupprot)
            {
                logtofile.WriteLine("RunPELRAVELRecovery() not support PELRAVEL Center M, PELRAVEL Center Lite and PELRAVEL Center S");
            }
            else
            {
                logtofile.WriteLine("RunPELRAVELRecovery failed, since the SupportWinPEBR: False of initialCheck()");
            }
            return false;
        }

        /// <summary>
        /// Order matters: kill any running BurnRecovery, clear its registry key, validate the
        /// index, write UFDIndex, run the executable, then read BurnSuccess. The index is expected
        /// to be a numeric string.
        /// </summary>
        public void MakeUFD(string index)
        {

            string processName = "BurnRecovery";
            _MakeUFDStatus = MakeUFDStatus.NONE;
            _MakeUFDStatus = MakeUFDStatus.PROCESSING;
            try
            {
                // GetProcessesByName takes the name without ".exe". Every matching process in the
                // session list is returned.
                Process[] processes = Process.GetProcessesByName(processName);

                if (processes.Length > 0)
                {
                    foreach (var proc in processes)
                    {
                        logtofile.WriteLine($"Killing process ID: {proc.Id}");
                        proc.Kill();
                    }
                    logtofile.WriteLine("All instances of '" + processName + "' killed.");
                    // Process.Kill returns without waiting for exit. The 1.5 s pause comes before
                    // the registry reset and the new launch.
                    Thread.Sleep(1500);
                }
                else
                {
                    logtofile.WriteLine("No instances of '" + processName + "' found.");
                }

            }
            catch (Exception)
            {
                // Any exception while listing or killing processes is logged with the same "not
                // found" text and does not stop the method.
                logtofile.WriteLine("No instances of '" + processName + "' found.");
            }
            logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus}");

            try
            {
                string subkeyPath = @"SOFTWARE\WOW6432Node\BurnRecovery";

                // Opening the key is only an existence test (null when absent). Deleting the whole
                // tree removes any BurnSuccess left by an earlier run, so the value read after
                // this run comes from this run.
                using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(subkeyPath, true))
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                        using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\", true))
                        {
                            if (localMachineKey.OpenSubKey("BurnRecovery") != null)
                            {
                                localMachineKey.DeleteSubKeyTree("BurnRecovery");
                                logtofile.WriteLine("Success to delete BurnRecovery registry");

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logtofile.WriteLine("Failed to delete BurnRecovery registry: " + ex.Message);
            }
            try
            {
                // Convert.ToInt32 turns null into 0, which passes. "-1" sets FAILED and returns
                // before any registry write. "abc" or an out-of-range number throws, and the outer
                // catch sets FAILED.
                if (Convert.ToInt32(index) < 0)
                {
                    _MakeUFDStatus = MakeUFDStatus.FAILED;
                    logtofile.WriteLine($"Index: {index}, Passing index < 0 and _MakeUFDStatus: {_MakeUFDStatus}");
                    return;
                }
                // SetValue creates the key again. The index is stored as the original string, not
                // the parsed number.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\BurnRecovery", "UFDIndex", index, RegistryValueKind.String);

                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERY\\BurnRecovery.exe";

                if (File.Exists(fileName))
                {
                    string burnresult = "";

                    try
                    {
                        Process process = new Process
                        {
                            StartInfo =
                        {
                            FileName = fileName,
                            UseShellExecute = false
                        }
                        };
                        process.Start();
                        // 70 × 60 × 1000 = 4,200,000 ms, which is 70 minutes.
                        int timeoutMilliseconds = 70 * 60 * 1000;
                        if (process.WaitForExit(timeoutMilliseconds))
                        {

                            logtofile.WriteLine("Process exited within timeout.");
                        }
                        else
                        {
                            // A timed-out process is not killed, and BurnSuccess is still read
                            // below, so it may give "Failed" or a value from an unfinished run.
                            logtofile.WriteLine("Process did not exit within timeout.");

                        }
                        // Gives the default "Failed" when BurnSuccess is missing. If the key
                        // itself is gone, GetValue returns null, ToString throws, and the catch
                        // sets FAILED.
                        burnresult = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\BurnRecovery", "BurnSuccess", "Failed").ToString();
                        // Cuts the text at the first null character, e.g. "True\0\0" becomes
                        // "True".
                        if (burnresult.Contains("\0"))
                        {
                            burnresult = burnresult.Substring(0, burnresult.IndexOf("\0"));
                            logtofile.WriteLine("Registry get value: " + burnresult);
                        }

                        // The comparisons are exact and case-sensitive, so "true" matches neither
                        // branch.
                        if (burnresult == "True")
                        {
                            _MakeUFDStatus = MakeUFDStatus.SUCCESS;
                            logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus}");
                        }
                        else if (burnresult == "False" || burnresult == "Failed")
                        {
                            _MakeUFDStatus = MakeUFDStatus.FAILED;
                            logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _MakeUFDStatus = MakeUFDStatus.FAILED;
                        logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus} and exception: {ex.Message}");


                    }


                }
                else
                {
                    // A missing executable sets FAILED after UFDIndex has already been written.
                    _MakeUFDStatus = MakeUFDStatus.FAILED;
                    logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus}");
                }


            }
            catch (Exception ex)
            {
                _MakeUFDStatus = MakeUFDStatus.FAILED;
                logtofile.WriteLine($"_MakeUFDStatus: {_MakeUFDStatus} and exception: {ex.Message}");

            }

        }

        /// <summary>
        /// Static variant with the same registry hand-off. It writes no log, does not kill running
        /// instances, does not check for negative indexes and sets no timeout, and errors while
        /// clearing the key are ignored.
        /// </summary>
        public static async Task TMakeUFD(string index)
        {
            try
            {
                string subkeyPath = @"SOFTWARE\WOW6432Node\BurnRecovery";

                using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(subkeyPath, true))
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                        using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\", true))
                        {
                            if (localMachineKey.OpenSubKey("BurnRecovery") != null)
                            {
                                localMachineKey.DeleteSubKeyTree("BurnRecovery");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }


            try
            {
                // The index is written as given, including negative or non-numeric text. An
                // exception here sets the result to 0 in the outer catch.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\BurnRecovery", "UFDIndex", index, RegistryValueKind.String);
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\RE_DRIVE\\RECOVERY\\BurnRecovery.exe";
                if (!File.Exists(fileName))
                {
                    // Returns before BurnRecovery_Result is touched, so callers see the value left
                    // by the previous run.
                    return;
                }
                // -1 marks a run in progress until one of the later assignments replaces it.
                BurnRecovery_Result = -1;
                try
                {
                    Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = fileName,
                            UseShellExecute = false
                        }
                    };
                    process.Start();
                    // No timeout. This part runs synchronously before the first await, so the
                    // caller's thread is blocked until BurnRecovery.exe exits.
                    process.WaitForExit();
                    string BurnResult = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\BurnRecovery", "BurnSuccess", "Failed").ToString();
                    if (BurnResult.Contains("\0"))
                    {
                        BurnResult = BurnResult.Substring(0, BurnResult.IndexOf("\0"));
                    }


                    // Adds a one-second delay on a thread-pool thread. Because of
                    // ConfigureAwait(false), the result assignments below run on a pool thread,
                    // not the caller's context.
                    await Task.Factory.StartNew(delegate
                    {
                        Thread.Sleep(1000);
                    }).ConfigureAwait(continueOnCapturedContext: false);
                    // A missing value reads as "Failed", which is treated like "False", so the
                    // result becomes 0.
                    if (BurnResult == "True")
                    {
                        BurnRecovery_Result = 1;
                    }
                    else if (BurnResult == "False" || BurnResult == "Failed")
                    {
                        BurnRecovery_Result = 0;
                    }
                }
                catch (Exception)
                {
                    // An exception while starting the process or reading the registry counts the
                    // same as a failed burn.
                    BurnRecovery_Result = 0;

                }
            }
            catch (Exception)
            {
                BurnRecovery_Result = 0;

            }
        }
    }
}
