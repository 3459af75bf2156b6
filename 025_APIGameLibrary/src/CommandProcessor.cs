/*
 * Turns a UTF-8 command from the screen into a game library action and a byte reply. The text is
 * split at its first colon into a trimmed name and value. The name then selects one action: start
 * a background scan, report or clear the DataCenter.RenewGameLibrary flag, read or write registry
 * values under the game library key, save an icon, or write a data file. Queries answer with UTF-8
 * text, other known commands with one zero byte, and unknown ones with an echo.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Windows.Storage;
using System.Security.Cryptography;
using Windows.System;
using System.Management;
using SharedData;
using Microsoft.Win32;
using System.IO;
using System.Threading;

namespace API_GameLibrary
{
    public class CommandProcessor
    {
        public CommandProcessor()
        {
        }
        public byte[] ProcessCommand(byte[] data)
        {
            // The screen sends "Name", "Name :value" or "Name:json" (UserControl1*.cs).
            string command = Encoding.UTF8.GetString(data, 0, data.Length);
            // Only the first colon splits, so JSON values with their own colons stay whole, e.g.
            // "SetDynamicBGData:{"a":1}" gives value {"a":1}.
            int colon = command.IndexOf(':');
            string name = (colon < 0 ? command : command.Substring(0, colon)).Trim();
            string value = colon < 0 ? "" : command.Substring(colon + 1).Trim();
            switch (name)
            {
                case "ScanAll":
                    // The screen reloads once the flag reads "1" again.
                    API.SetRegValue(DataCenter.Path_Reg_GameLibrary, "ScanAll", "0", RegistryValueKind.String);
                    // A background thread lets the reply return at once without waiting for the
                    // scan, and does not keep the process alive.
                    new Thread(GameScanner.ScanAll) { IsBackground = true }.Start();
                    break;
                case "RenewGameLibrary":
                    return Encoding.UTF8.GetBytes(DataCenter.RenewGameLibrary ? "true" : "false");
                // Clears the flag that RenewGameLibrary reports, so a later query answers "false"
                // unless something sets it again.
                case "SetRenewFlag":
                    DataCenter.RenewGameLibrary = false;
                    break;
                // Kept under the name without Get/Set: the screen reads GLSortMode there itself.
                case "GetGLSortMode":
                case "GetGLIndividualBGSetting":
                    // Substring(3) drops the three-letter prefix, e.g. "SetGLSortMode" becomes
                    // "GLSortMode"; a missing value reads as "0".
                    return Encoding.UTF8.GetBytes(API.GetRegValue(DataCenter.Path_Reg_GameLibrary, name.Substring(3), "0").ToString());
                case "SetGLSortMode":
                case "SetGLIndividualBGSetting":
                    API.SetRegValue(DataCenter.Path_Reg_GameLibrary, name.Substring(3), value, RegistryValueKind.String);
                    break;
                case "GetIconPath":
                    // The screen polls GetIconResult for "1", then loads IconPath.
                    string icon = GameScanner.SaveIcon(value, Path.GetFileNameWithoutExtension(value));
                    // When SaveIcon returns null nothing is written, so the polled flag keeps its
                    // earlier value.
                    if (icon != null)
                    {
                        API.SetRegValue(DataCenter.Path_Reg_GameLibrary, "IconPath", icon, RegistryValueKind.String);
                        API.SetRegValue(DataCenter.Path_Reg_GameLibrary, "GetIconResult", "1", RegistryValueKind.String);
                    }
                    break;
                // The screen hands over the files it could not write itself, then reads them back.
                case "SetRunTimeData":
                    GameScanner.WriteData("lofabc.dat", value);
                    break;
                case "SetRunTimeDeleteData":
                    GameScanner.WriteData("lofrtdelete.dat", value);
                    break;
                case "SetDeleteData":
                    GameScanner.WriteData("lofdelete.dat", value);
                    break;
                case "SetDynamicBGData":
                    GameScanner.WriteData("dbglp.dat", value);
                    break;
                default:
                    // Echoes the whole original text, value included, prefixed with the component
                    // name.
                    return Encoding.UTF8.GetBytes(("After Process in API_" + DataCenter.ComponentName + ":" + command).ToCharArray());
            }
            // One zero byte acknowledges every known command that has no result to return.
            return new byte[1];
        }
    }
}
