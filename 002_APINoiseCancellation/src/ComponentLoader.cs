/*
 * Connects a host to a separate noise-cancellation program through registry values. MainEntry
 * creates the shared launcher, starts the program when its executable exists and registers the
 * native sound notification client. DataReceived then turns UTF-8 text commands into a status
 * value plus a CMD value under RegPath. Release sends a Close command and unregisters the client.
 * Errors during command handling go to a daily log file instead of propagating.
 */
using Microsoft.Win32;
using SharedData;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace API_NoiseCancellation
{
    public class ComponentLoader : IComponentLoader
    {
        /// <summary>
        /// Full hive-prefixed key used with API.SetRegValue; the native client is registered with
        /// the same key minus the hive prefix and trailing backslash.
        /// </summary>
        public const string RegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\NoiseCancellation\";
        private string str_ExePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\PELRAVEL\\PELRAVEL Center M\\NoiseCancellation\\Noise Cancellation M.exe";
        private readonly LogWriter LogToFile = new LogWriter();
        public event SendDataEventHandler SendDataEvent;
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        /// <summary>
        /// Rolls the log over daily: when the current file name lacks today's yyyy-MM-dd text, it
        /// becomes ExeFilename, an underscore, that text and .log, so each day writes to its own
        /// file.
        /// </summary>
        private void Log(string log)
        {
            string FolderDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (LogToFile.GetFilename().Contains(FolderDate) == false)
            {
                LogToFile.SetFilename(LogToFile.ExeFilename + "_" + FolderDate + ".log");
            }
            LogToFile.WriteLine(log);
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and runs the first command whose token appears anywhere in
        /// the text, so the order of the checks decides which token wins when several are present.
        /// Each handled command writes its status value before CMD, and every path past the
        /// launcher check returns an empty array, including unmatched text and failures.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            try
            {
                // Until MainEntry has created the launcher, input is echoed back unchanged and
                // nothing is written.
                if (DataCenter.launcher == null)
                {
                    return data;
                }
                string tempstr = System.Text.Encoding.UTF8.GetString(data);
                if (tempstr.Contains("EnabledDL"))
                {
                    API.SetRegValue(RegPath, "EnabledDL", "true", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "DL_On", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("DisabledDL"))
                {
                    API.SetRegValue(RegPath, "EnabledDL", "false", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "DL_Off", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("EnabledAutoVolume"))
                {
                    API.SetRegValue(RegPath, "AutoVolumeStatus", "true", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "ListenNormalize_On", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("DisabledAutoVolume"))
                {
                    API.SetRegValue(RegPath, "AutoVolumeStatus", "false", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "ListenNormalize_Off", RegistryValueKind.String);
                    return new byte[0];
                }

                // Splits on commas and stores the second field as a DWord, while CMD gets the
                // whole text: "Spe_Change,2" stores 2 and sets CMD to "Spe_Change,2". Without a
                // comma, reading the second field throws and the catch returns an empty array.
                if (tempstr.Contains("Spe_Change"))
                {
                    string[] Datastr = tempstr.Split(new char[] { ',' }); ;
                    API.SetRegValue(RegPath, "Spe_SelectIdx", Datastr[1], RegistryValueKind.DWord);
                    API.SetRegValue(RegPath, "CMD", tempstr, RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("EnabledUL"))
                {
                    API.SetRegValue(RegPath, "EnabledUL", "true", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "UL_On", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("DisabledUL"))
                {
                    API.SetRegValue(RegPath, "EnabledUL", "false", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "UL_Off", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("EnabledVoiceAmplify"))
                {
                    API.SetRegValue(RegPath, "VoiceAmplifyStatus", "true", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "Wisper_On", RegistryValueKind.String);
                    return new byte[0];
                }
                if (tempstr.Contains("DisabledVoiceAmplify"))
                {
                    API.SetRegValue(RegPath, "VoiceAmplifyStatus", "false", RegistryValueKind.String);
                    API.SetRegValue(RegPath, "CMD", "Wisper_Off", RegistryValueKind.String);
                    return new byte[0];
                }

                // Same comma format as Spe_Change, stored under Mic_SelectIdx.
                if (tempstr.Contains("Mic_Change"))
                {
                    string[] Datastr = tempstr.Split(new char[] { ',' }); ;
                    API.SetRegValue(RegPath, "Mic_SelectIdx", Datastr[1], RegistryValueKind.DWord);
                    API.SetRegValue(RegPath, "CMD", tempstr, RegistryValueKind.String);
                    return new byte[0];
                }
                return new byte[0];
            }
            catch (Exception ex)
            {
                // Only the message is logged; registry writes finished before the throw stay in
                // place.
                Log(ex.Message);
                return new byte[0];
            }
        }

        public string[] DisplayName()
        {
            return new string[] { "Noise Cancellation" };
        }

        /// <summary>
        /// The launcher is assigned first, so DataReceived handles commands even when the
        /// executable is missing and no program is started. Returns 1 in every case.
        /// </summary>
        public int MainEntry()
        {
            DataCenter.launcher = new NoiseCancellationLauncher();
            if (File.Exists(str_ExePath))
            {
                DataCenter.launcher.ExcuteNoiseCancellationMExe(str_ExePath);
            }
            // Audio Control 시작(등록)
            Class_Sound.RegisterNotificationClient(@"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\NoiseCancellation");
           
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {

        }

        /// <summary>
        /// CMD is set to Close before the native client is unregistered.
        /// </summary>
        public void Release()
        {
            API.SetRegValue(RegPath, "CMD", "Close", RegistryValueKind.String);
            // Audio Control 종료(해지)
            Class_Sound.UnregisterNotificationClient();
        }

        /// <summary>
        /// Returns the subscribed handler's reply; with no subscriber the result is a single zero
        /// byte rather than an empty array.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            if (this.SendDataEvent != null)
            {
                return this.SendDataEvent(data);
            }
            return new byte[1];
        }
    }
}
