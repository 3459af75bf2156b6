/*
 * Implements the host's component interface for the control-mode component. MainEntry sets up
 * logging and the shared gamepad object. DataReceived takes UTF-8 text commands and dispatches
 * them by prefix to the gamepad, its calibration model or its device proxy. Actions reply "done",
 * queries reply with the gamepad's own bytes, and a command that is unknown, blocked or throws
 * gets its input back unchanged. While there is no gamepad, a calibration runs or a profile is
 * loading, only CancelCalibrate is acted on. SendData passes outgoing data to the SendDataEvent
 * handler and returns its reply.
 */
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Services;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using SharedData;
using System;
using System.IO;
using System.Text;
using API_ControlMode.CalleRenModels;
using SharedData.enumCommand;
using System.Windows.Controls;

namespace API_ControlMode
{
    public class ComponentLoader : SharedData.IComponentLoader
    {
        /// <summary>
        /// SendData raises this event, and the handler's return value becomes SendData's result.
        /// </summary>
        public event SharedData.SendDataEventHandler SendDataEvent;

        public string ComponentName()
        {
            // Reads the shared DataCenter field, which starts as "ControlMode" but is writable.
            return DataCenter.ComponentName;
        }

        public byte[] DataReceived(byte[] data)
        {
            // Both are read once, so the gate and the dispatch below use the same instances even
            // if the shared field changes in between.
            var gamepad = DataCenter.gamepad;
            var services = AppServices.Instance;
            // The == true comparisons treat a missing calibration model or services instance as
            // not busy, so only a null gamepad or a real busy flag blocks commands.
            if (gamepad == null || gamepad.calibration?.IsCalibrating == true || services?.IsProfileLoading == true)
            {
                // To cancel the calibration when "gamepad == null". Because if gamepad is not connected, we cannot cancel it through the tool bar.
                // Or if the calibration is in progress, it should be canceled when the profile is loading and additional operations should be ignored.
                try
                {
                    // Decoding happens inside the try, so a failure while cancelling is logged and
                    // the caller still gets its own data back.
                    var command = Encoding.UTF8.GetString(data);
                    Console.WriteLine(command);
                    if (command.StartsWith("CancelCalibrate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        DataCenter.Log("Cancel Calibrate");
                        gamepad?.calibration?.CancelCalibrate();
                        return Encoding.UTF8.GetBytes("done");
                    }
                }
                catch (Exception ex)
                {
                    DataCenter.Log("Data Received error occurred: " + ex.ToString());
                }
                // In the blocked state, any command other than CancelCalibrate is ignored and
                // echoed back instead of answered with "done".
                return data;
            }

            try
            {
                // Commands match by prefix, case-insensitively and in this order. The Sync and
                // SetRegistry calls receive the whole message, including any payload after the
                // command word. No command word here is a prefix of another, so the order only
                // matters if one that is gets added.
                var command = Encoding.UTF8.GetString(data);
                Console.WriteLine(command);
                var entry = gamepad?.entry;
                var calibration = gamepad?.calibration;

                var proxy = gamepad?.commands?.Proxy;

                // Query commands return the bytes the gamepad builds, with no "done".
                if (command.StartsWith("GetFirmwareVerion", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetFirmwareVersion();
                }
                else if (command.StartsWith("GetControlMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetControlMode();
                }
                else if (command.StartsWith("GetMKeysFunction", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetMKeysFunction();
                }
                else if (command.StartsWith("GetLightBrightness", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetLightBrightness();

                }
                else if (command.StartsWith("GoToPS4Mode", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A mode switch calls ChangeMode only when the requested mode differs from the
                    // current one. "done" is returned even when entry is null and nothing changed.
                    if (entry != null && entry.CurrentMode != GamepadMode.DInput)
                    {
                        entry.CurrentMode = GamepadMode.DInput;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GoToXInputMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entry != null && entry.CurrentMode != GamepadMode.XInput)
                    {
                        entry.CurrentMode = GamepadMode.XInput;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GoToPELRAVELMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entry != null && entry.CurrentMode != GamepadMode.PELRAVEL)
                    {
                        entry.CurrentMode = GamepadMode.PELRAVEL;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GoToDesktopMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entry != null && entry.CurrentMode != GamepadMode.Desktop)
                    {
                        entry.CurrentMode = GamepadMode.Desktop;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GoToMacroKeys", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The two M-key commands set MKeysFunction and then apply it through the same
                    // ChangeMode call as the mode switches.
                    if (entry != null && entry.MKeysFunction != MKeysFunction.Macro)
                    {
                        entry.MKeysFunction = MKeysFunction.Macro;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GoToCombinationKeys", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (entry != null && entry.MKeysFunction != MKeysFunction.Combination)
                    {
                        entry.MKeysFunction = MKeysFunction.Combination;
                        entry.ChangeMode();
                    }

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("GetControlProfile", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetControlProfile();
                }
                else if (command.StartsWith("GetMacroProfile", StringComparison.InvariantCultureIgnoreCase))
                {
                    return gamepad.GetMacroProfile();
                }
                else if (command.StartsWith("SyncToMappings", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Each Sync command from mappings through motion applies the payload and then
                    // persists it with SaveToProfile. If the sync throws, the save is skipped and
                    // the catch below echoes the input.
                    gamepad.SyncToMappings(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToDesktopSticks", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToDesktopSticks(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToGamepadSticks", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToGamepadSticks(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToTriggers", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToTriggers(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToMotors", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToMotors(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToMacros", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToMacros(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToMotion", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToMotion(data);
                    gamepad.SaveToProfile();

                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToBrightness", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Brightness and lights are applied without SaveToProfile, and the brightness
                    // call takes no payload.
                    gamepad.SyncToBrightness();
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SyncToLights", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SyncToLights(data);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("ClearMacros", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.ClearMacros();
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SetRegistryDWordValue", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SetRegistryDWordValue(data);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("SetRegistryStringValue", StringComparison.InvariantCultureIgnoreCase))
                {
                    gamepad.SetRegistryStringValue(data);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("StartCalibrate", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Start Calibrate");
                    // Because of the null-conditional calls, a gamepad with no calibration model
                    // still answers "done" with nothing done.
                    calibration?.Calibrate();
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("CancelCalibrate", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Cancel Calibrate");
                    calibration?.CancelCalibrate();
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("DisableFeature", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Disable Feature");
					// proxy is null when the gamepad has no commands object; the reply is still
					// "done".
					proxy?.SetFeatureState(false);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("EnableFeature", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Enable Feature");
					proxy?.SetFeatureState(true);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("DisableDevice", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Disable Device");
					// NOTE: Due to the hardware design issues, the logical meaning is opposite to the internal logical implementation here.
					proxy?.SetDeviceState(true);
                    return Encoding.UTF8.GetBytes("done");
                }
                else if (command.StartsWith("EnableDevice", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataCenter.Log("Enable Device");
					// NOTE: Due to the hardware design issues, the logical meaning is opposite to the internal logical implementation here.
					proxy?.SetDeviceState(false);
                    return Encoding.UTF8.GetBytes("done");
                }
            }
            catch (Exception ex) 
            {
                // An exception from any handler is logged, and the request is answered with its
                // own input, as for an unknown command.
                DataCenter.Log("Data Received error occurred: " + ex.ToString());
            }

            return data;
        }

        public string[] DisplayName()
        {
            return new string[] { "Control Mode" };
        }

        public int MainEntry()
        {
            // Logs are written under the common application data folder, in
            // PELRAVEL\NormeLor\Log\API\ControlMode.
            DataCenter.LogToFile.SetPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
             "PELRAVEL", "NormeLor", "Log", "API", "ControlMode"));

            // The gamepad is created only once and shared through DataCenter, so a second
            // MainEntry reuses it and returns whatever the gamepad's own MainEntry returns.
            if (DataCenter.gamepad == null)
            {
                DataCenter.gamepad = new CalleRen();
            }

            return DataCenter.gamepad.MainEntry();
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
        }

        public void Release()
        {
        }
        public byte[] SendData(byte[] data)
        {
            if (null == SendDataEvent)
            {
                // With no handler attached, the caller gets a single zero byte instead of null.
                return new byte[1];
            }

            return SendDataEvent(data);
        }
    }
}
