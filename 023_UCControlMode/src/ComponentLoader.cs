/*
 * Implements the host's component interface for a control-mode page and routes all traffic between
 * the host and this page's shared state in DataCenter. The host calls MainEntry to start a
 * background fetch of the control profile and firmware version, then MapToContent to place the
 * entry view in a host grid. Incoming commands arrive as UTF-8 text in DataReceived, which matches
 * them by prefix, updates static views and flags, and replies "done". Outgoing requests go through
 * SendData to whatever handler the host attached to SendDataEvent, either directly or through
 * DeviceCommunicator's queue.
 */
using SharedData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xaml.Schema;
using static UC_ControlMode.ControlProfile;
using static UC_ControlMode.ControlProfile.MacroProfile;
using static UC_ControlMode.ControlProfile.MappingsProfile;
using static UC_ControlMode.DataCenter;

namespace UC_ControlMode
{
    /// <summary>
    /// The host drives this class through IComponentLoader; every handler works on static
    /// DataCenter members, so state persists across calls and across instances.
    /// </summary>
    public class ComponentLoader : IComponentLoader
    {
        /// <summary>
        /// Publishing the instance here lets DataCenter code and DeviceCommunicator reach SendData,
        /// so the loader must be constructed before MainEntry or any queued send runs.
        /// </summary>
        public ComponentLoader()
        {
            componentLoader = this;
        }
        public string ComponentName()
        {
            return DataCenter.ComponentName;
        }
        /// <summary>
        /// The host's handler is the only channel for outgoing requests; SendData calls it
        /// synchronously and returns its reply bytes.
        /// </summary>
        public event SharedData.SendDataEventHandler SendDataEvent;
        /// <summary>
        /// Decodes the payload as UTF-8 and matches it case-insensitively by prefix against a fixed
        /// set of commands. Each of them replies with the bytes of "done", apart from the paths
        /// that fall through to a single zero byte at the end.
        /// </summary>
        public byte[] DataReceived(byte[] data)
        {
            string receivedString = Encoding.UTF8.GetString(data);
            Log($"Data Received. ({receivedString})");

            // When no calibration view exists, this branch returns nothing itself and control
            // reaches the single zero byte reply at the end.
            if (receivedString.StartsWith("PowerSuspend", StringComparison.InvariantCultureIgnoreCase))
            {
                if (_UC_Calibration != null)
                {
                    // The calibration view is put back to its Ready step before being detached, so
                    // it starts from the beginning when it is shown again.
                    _UC_Calibration.SwitchTo(eCalibrationStep.Ready);
                    if (_UC_Entry.grid_content.Children.Contains(_UC_Calibration))
                    {
                        _UC_Entry.grid_content.Children.Remove(_UC_Calibration);
                    }
                    // Tells the host UI to leave this page and go back to its main screen.
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes($"ReturnToMainUI"));
                    return Encoding.UTF8.GetBytes("done");
                }
            }
            else if (receivedString.StartsWith("PowerResume", StringComparison.InvariantCultureIgnoreCase))
            {
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("CalibrationInfoChanged", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only the segment after the pipe picks a flag, e.g.
                // "CalibrationInfoChanged|LS..." sets isLS_Done; a suffix that matches none of the
                // five sets nothing but still gets "done".
                if (receivedString.StartsWith("CalibrationInfoChanged|Motion", StringComparison.InvariantCultureIgnoreCase))
                {
                    isMotion_Done = true;
                }  
                else if (receivedString.StartsWith("CalibrationInfoChanged|LS", StringComparison.InvariantCultureIgnoreCase))
                {
                    isLS_Done = true;
                }
                else if (receivedString.StartsWith("CalibrationInfoChanged|RS", StringComparison.InvariantCultureIgnoreCase))
                {
                    isRS_Done = true;
                }
                else if (receivedString.StartsWith("CalibrationInfoChanged|LT", StringComparison.InvariantCultureIgnoreCase))
                {
                    isLT_Done = true;
                }
                else if (receivedString.StartsWith("CalibrationInfoChanged|RT", StringComparison.InvariantCultureIgnoreCase))
                {
                    isRT_Done = true;
                }
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("CalibrationFinished", StringComparison.InvariantCultureIgnoreCase))
            {
                // Acts only while a calibration is running, so a repeated finish message just
                // replies "done" without sending CalibrationOFF again.
                if (DataCenter.isCalibrating == true)
                {
                    API.SendDataToMainUI(Encoding.UTF8.GetBytes($"CalibrationOFF"));
                    isCalibratiionFinish = true;
                    isCalibrating = false;
                }
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("SwitchToControlModeMacroPage", StringComparison.InvariantCultureIgnoreCase))
            {
                _UC_Entry.GoToMacroPage();

                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("SwitchToNonXInputMode", StringComparison.InvariantCultureIgnoreCase))
            {
                // Any macro recording in progress is stopped when this mode switch arrives.
                if (isRecording)
                {
                    isRecording = false;
                }
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("HideByHotkey", StringComparison.InvariantCultureIgnoreCase) || receivedString.StartsWith("ShowByHotkey", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both hotkey commands tear down the same way: every open dialog is closed, every
                // sub-view is detached from the entry grid, and the host is sent back to its main
                // UI.
                if (_MacroEditor != null)
                {
                    _MacroEditor.Close();
                }
                if (_KeyMappingSettings != null)
                {
                    // The selected key text is cleared before closing, so a reopened mapping
                    // dialog shows no leftover selection.
                    _KeyMappingSettings.str_SelectKeyContent = "";
                    _KeyMappingSettings.Close();
                }
                if (_KeyMappingSettingsV2 != null)
                {
                    _KeyMappingSettingsV2.str_SelectKeyContent = "";
                    _KeyMappingSettingsV2.Close();
                }
                if (_MacroSettings != null)
                {
                    _MacroSettings.Close();
                }
                if (_MacroDelete != null)
                {
                    _MacroDelete.Close();
                }
                // Each sub-view is removed only when it is currently a child, so views that are
                // not shown are left as they are.
                if (_UC_KeyMapping != null && _UC_Entry.grid_content.Children.Contains(_UC_KeyMapping))
                {
                    _UC_Entry.grid_content.Children.Remove(_UC_KeyMapping);
                }
                if (_UC_Stick != null && _UC_Entry.grid_content.Children.Contains(_UC_Stick))
                {
                    _UC_Entry.grid_content.Children.Remove(_UC_Stick);
                }
                if (_UC_Trigger != null && _UC_Entry.grid_content.Children.Contains(_UC_Trigger))
                {
                    _UC_Entry.grid_content.Children.Remove(_UC_Trigger);
                }
                if (_UC_Vibration != null && _UC_Entry.grid_content.Children.Contains(_UC_Vibration))
                {
                    _UC_Entry.grid_content.Children.Remove(_UC_Vibration);
                }
                // Calibration also gets reset to Ready, the same as on PowerSuspend.
                if (_UC_Calibration != null)
                {
                        _UC_Calibration.SwitchTo(eCalibrationStep.Ready);
                        if (_UC_Entry.grid_content.Children.Contains(_UC_Calibration))
                        {
                            _UC_Entry.grid_content.Children.Remove(_UC_Calibration);
                        }
                }
                if (_UC_Gyro != null && _UC_Entry.grid_content.Children.Contains(_UC_Gyro))
                {
                    _UC_Entry.grid_content.Children.Remove(_UC_Gyro);
                }
                // The host is sent ReturnToMainUI after every view is gone, so it never switches
                // back while one of them is still attached.
                API.SendDataToMainUI(Encoding.UTF8.GetBytes($"ReturnToMainUI"));
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("ResetToDefault", StringComparison.InvariantCultureIgnoreCase))
            {
                // Rewrites each profile section to fixed defaults, then queues one "SyncTo...|"
                // command per section, carrying its JSON, in this order: mappings, macros, gamepad
                // sticks, desktop sticks, triggers, motors, motion. Each sync has its own try, so
                // a failure in one is logged and the later sections are still reset and sent.
                if (controlProfile != null)
                {
                    try
                    {
                        if(controlProfile != null && controlProfile.List_MappingsProfile != null)
                        {
                            try
                            {
                                foreach (var profile in controlProfile.List_MappingsProfile)
                                {
                                    // Each mapping starts out Unassigned; only the M1/M2 case
                                    // below can change that.
                                    profile.KeyMappingType = MappingsProfile.eKeyMappingType.Unassigned;
                                    // M1 and M2 are the only keys that get special defaults; any
                                    // other key is mapped to its own name, e.g. key "A" becomes
                                    // the entry ("A", "A").
                                    if (profile.KeyValueEntrys.Key == "M1" || profile.KeyValueEntrys.Key == "M2")
                                    {
                                        // On the _1T91 model the two keys become Actions: M1 sends
                                        // "KB_F22" and M2 sends the pair "KB_LCTRL,KB_1". On any
                                        // other model both get "NC".
                                        if (currentModel == eModelName._1T91)
                                        {
                                            profile.KeyMappingType = MappingsProfile.eKeyMappingType.Actions;
                                            profile.KeyValueEntrys = (profile.KeyValueEntrys.Key == "M1")
                                                ? new MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "KB_F22")
                                                : new MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "KB_LCTRL,KB_1");
                                        }
                                        else
                                        {
                                            profile.KeyValueEntrys = new MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, "NC");
                                        }
                                    }
                                    else
                                    {
                                        profile.KeyValueEntrys = new MappingsProfile.KeyValueEntry(profile.KeyValueEntrys.Key, profile.KeyValueEntrys.Key);
                                    }
                                }
                                Log("Sync To Mappings");
                                // The queue keeps enqueue order, so the device gets the mappings
                                // before the macros and the sections that follow.
                                string Command_SyncToMappings = $"SyncToMappings|" + API_JSON<List<MappingsProfile>>.Serialize(DataCenter.controlProfile.List_MappingsProfile);
                                _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToMappings));
                                // If List_MacroProfile is null this loop throws after the mappings
                                // sync has been queued; the catch below logs it and macro sync is
                                // skipped.
                                foreach (var profile in controlProfile.List_MacroProfile)
                                {
                                    profile.State = MacroProfile.StateInfo.None;
                                }
                                Log("Sync To Macros");
                                string Command_SyncToMacros = $"SyncToMacros|" + API_JSON<List<MacroProfile>>.Serialize(DataCenter.controlProfile.List_MacroProfile);
                                _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToMacros));
                            }
                            catch (Exception ex)
                            {
                                Log($"An error occurred: {ex}");
                            }
                        }
                        
                        // Any missing section is created before it is reset, so the sync that
                        // follows always has an object to serialize.
                        if(controlProfile.gamepadSticks == null)
                        {
                            controlProfile.gamepadSticks = new SticksProfile();
                        }
                        // Values for each stick are 10 for the dead zone and 100 for the edge dead
                        // zone, and swapping is turned off.
                        controlProfile.gamepadSticks.LeftStickDeadZone = 10;
                        controlProfile.gamepadSticks.LeftStickEdgeDeadzone = 100;
                        controlProfile.gamepadSticks.LeftStickSwap = false;
                        controlProfile.gamepadSticks.RightStickDeadZone = 10;
                        controlProfile.gamepadSticks.RightStickEdgeDeadzone = 100;
                        controlProfile.gamepadSticks.RightStickSwap = false;

                        if(controlProfile.desktopSticks == null)
                        {
                            controlProfile.desktopSticks = new SticksProfile();
                        }
                        // Desktop sticks get the same dead zone values, but their swap settings
                        // are left as they were.
                        controlProfile.desktopSticks.LeftStickDeadZone = 10;
                        controlProfile.desktopSticks.LeftStickEdgeDeadzone = 100;
                        controlProfile.desktopSticks.RightStickDeadZone = 10;
                        controlProfile.desktopSticks.RightStickEdgeDeadzone = 100;

                        try
                        {
                            Log("Sync To Gamepad Sticks");
                            string Command_SyncToGamepadSticks = $"SyncToGamepadSticks|" + API_JSON<SticksProfile>.Serialize(DataCenter.controlProfile.gamepadSticks);
                            _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToGamepadSticks));
                            Log("Sync To Desktop Sticks");
                            string Command_SyncToDesktopSticks = $"SyncToDesktopSticks|" + API_JSON<SticksProfile>.Serialize(DataCenter.controlProfile.desktopSticks);
                            _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToDesktopSticks));
                        }
                        catch (Exception ex)
                        {
                            Log($"An error occurred: {ex}");
                        }

                        if(controlProfile.gamepadTriggers == null)
                        {
                            controlProfile.gamepadTriggers = new TriggersProfile();
                        }
                        // Trigger dead zones go to 0 with the edge at 100, and triggers are no
                        // longer mirrored.
                        controlProfile.gamepadTriggers.LeftTriggerDeadZone = 0;
                        controlProfile.gamepadTriggers.LeftTriggerEdgeDeadzone = 100;
                        controlProfile.gamepadTriggers.RightTriggerDeadZone = 0;
                        controlProfile.gamepadTriggers.RightTriggerEdgeDeadzone = 100;
                        controlProfile.gamepadTriggers.MirrorTriggers = false;

                        try
                        {
                            Log("Sync To Triggers");
                            string Command_SyncToGamepadTriggers = $"SyncToTriggers|" + API_JSON<TriggersProfile>.Serialize(DataCenter.controlProfile.gamepadTriggers);
                            _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToGamepadTriggers));
                        }
                        catch (Exception ex)
                        {
                            Log($"An error occurred: {ex}");
                        }

                        if (controlProfile.gamepadMotors == null)
                        {
                            controlProfile.gamepadMotors = new MotorsProfile();
                        }
                        // Both motors are set to the same value of 50.
                        controlProfile.gamepadMotors.LeftMotorValue = 50;
                        controlProfile.gamepadMotors.RightMotorValue = 50;
                        try
                        {
                            Log("Sync To Motors");
                            string Command_SyncToMotors = $"SyncToMotors|" + API_JSON<MotorsProfile>.Serialize(DataCenter.controlProfile.gamepadMotors);
                            _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToMotors));
                        }
                        catch (Exception ex)
                        {
                            Log($"An error occurred: {ex}");
                        }
                        if (controlProfile.gamepadMotion == null)
                        {
                            controlProfile.gamepadMotion = new MotionProfile();
                        }
                        // Motion output is turned off, but its sensitivity, dead zone and
                        // activation button ("Always", press to enable) are also reset so they
                        // start from known values if it is turned on again.
                        controlProfile.gamepadMotion.outputType = MotionProfile.OutputType.None;
                        controlProfile.gamepadMotion.Sensitivity = 20;
                        controlProfile.gamepadMotion.DeadZone = 10;
                        controlProfile.gamepadMotion.ActiveButton = "Always";
                        controlProfile.gamepadMotion.buttonAction = MotionProfile.ButtonAction.PressToEnable;
                        try
                        {
                            Log("Sync To Motion");
                            string Command_SyncToMotion = $"SyncToMotion|" + API_JSON<MotionProfile>.Serialize(DataCenter.controlProfile.gamepadMotion);
                            _communicator.EnqueueData(Encoding.UTF8.GetBytes(Command_SyncToMotion));
                        }
                        catch (Exception ex)
                        {
                            Log($"An error occurred: {ex}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log($"An error occurred: {ex}");
                    }
                }
                return Encoding.UTF8.GetBytes("done");
            }
            else if (receivedString.StartsWith("ChangeThemeTo", StringComparison.InvariantCultureIgnoreCase))
            {
                // Invoke blocks until the theme work has run on the UI thread at Render priority,
                // so "done" is only returned after the new resources are loaded.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    // Records whether the key mapping view was shown, so only a view that was
                    // already on screen is detached and attached again.
                    bool isKeyMappingVisible = _UC_KeyMapping != null && _UC_Entry?.grid_content.Children.Contains(_UC_KeyMapping) == true;

                    if (isKeyMappingVisible)
                    {
                        _UC_Entry.grid_content.Children.Remove(_UC_KeyMapping);
                    }

                    // The new dictionary is loaded while the key mapping view is detached; after
                    // it is added back, RefreshKeyStatus is called on it.
                    LoadResourceDictionary();

                    if (isKeyMappingVisible)
                    {
                        _UC_Entry.grid_content.Children.Add(_UC_KeyMapping);
                        _UC_KeyMapping.RefreshKeyStatus();
                    }

                }, System.Windows.Threading.DispatcherPriority.Render);

                return Encoding.UTF8.GetBytes("done");
            }

            // Any command that matched nothing, or a PowerSuspend with no calibration view, gets a
            // single zero byte reply instead of "done".
            return new byte[1];
        }

        public string[] DisplayName()
        {
            return new[] { "Control Mode" };
        }

        public int MainEntry()
        {
            // Log output goes to a fixed folder under the machine-wide application data directory.
            DataCenter.LogToFile.SetPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PELRAVEL", "NormeLor", "Log", "UI", "ControlMode"));

            // The profile and firmware fetch runs on a pool thread, so MainEntry returns without
            // waiting for the device. The loop ends only after both a profile is held and a
            // non-empty firmware string arrives, or after five exceptions.
            Task.Run(() =>
            {
                int retryCount = 0;
                int baseDelay = 500;
                while (true)
                {
                    try
                    {
                        // Calls the host synchronously through SendDataEvent; an empty or null
                        // reply leaves the current profile as it is and the loop tries again.
                        byte[] jsonBytes = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetControlProfile"));
                        if (jsonBytes != null && jsonBytes.Length > 0)
                        {
                            string json = Encoding.UTF8.GetString(jsonBytes);
                            if (!string.IsNullOrEmpty(json))
                            {
                                DataCenter.controlProfile = API_JSON<ControlProfile>.Deserialize(json);
                                // Right after deserializing, older key/value data is migrated into
                                // the entry form that the rest of this code reads.
                                DataCenter.controlProfile.MigrateKeyValuePairsToEntrys();
                            }
                        }

                        byte[] firmwareVersionBytes = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetFirmwareVerion"));
                        if (firmwareVersionBytes != null && firmwareVersionBytes.Length > 0)
                        {
                            // Commas become dots so the invariant parse accepts either separator,
                            // e.g. "1,25" becomes "1.25" and parses to 1.25. If the parse fails,
                            // TryParse stores 0.
                            string firmwareVersion = Encoding.UTF8.GetString(firmwareVersionBytes).Replace(',', '.');
                            Log($"Gamepad Firmware Verion: {firmwareVersion}");
                            if (!string.IsNullOrEmpty(firmwareVersion))
                            {
                                double.TryParse(firmwareVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out DataCenter.firmwareVerion);
                            }
                            // The loop ends only after a profile is held and a firmware string has
                            // arrived; the key mapping view is then refreshed on the UI thread at
                            // Background priority, so this thread does not wait for it.
                            if (DataCenter.controlProfile != null && !string.IsNullOrEmpty(firmwareVersion))
                            {
                                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    DataCenter._UC_KeyMapping?.RefreshKeyStatus();
                                }), DispatcherPriority.Background);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        retryCount++;
                        Log($"An error occurred: {ex}");
                        // Only thrown exceptions count as retries; the fifth one stops the loop
                        // without a final wait.
                        if (retryCount >= 5)
                        {
                            Log($"Retry timeout");
                            break;
                        }
                        // The wait doubles on each retry: 500 ms after the first exception, then
                        // 1000, 2000 and 4000 ms.
                        Thread.Sleep(baseDelay * (int)Math.Pow(2, retryCount - 1));
                    }
                }
            });

            // These loads run at once on the caller's thread and do not wait for the background
            // fetch.
            DataCenter.LoadModelName();
            DataCenter.LoadScreenSize();
            // Always returns 1, whatever the background fetch does later.
            return 1;
        }

        public void MapToContent(string DisplayName, Grid Grid_Content)
        {
            // The resource dictionary is reloaded on every call, even when the entry view already
            // exists.
            DataCenter.LoadResourceDictionary();
            // The entry view is created only once, so these locale layout changes apply only on
            // first creation; a later change to CurrentLCID does not run them again.
            if (_UC_Entry == null)
            {
                _UC_Entry = new UC_Entry();
                // Thickness takes left, top, right, bottom; e.g. the default case puts the gamepad
                // title 636 from the top and the desktop title at 1501 from the left and 636 from
                // the top.
                switch (CurrentLCID)
                {
                    // These four locales share one layout: a taller title border (140) moved to 76
                    // from the left and 150 from the top, with the other titles kept where the
                    // view places them.
                    case 1031:
                    case 1040:
                    case 1045:
                    case 1049:
                        {
                            _UC_Entry.Border_Title.Height = 140;
                            _UC_Entry.Border_Title.Margin = new System.Windows.Thickness(76, 150, 0, 0);
                            break;
                        }
                    case 1036:
                        {
                            _UC_Entry.Border_Title.Height = 140;
                            _UC_Entry.Border_Title.Margin = new System.Windows.Thickness(76, 150, 0, 0);
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 510, 0, 0);
                            break;
                        }
                    case 1041:
                        {
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 510, 0, 0);
                            break;
                        }
                    case 1055:
                        {
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 616, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 550, 0, 0);
                            break;
                        }
                    case 3082:
                        {
                            _UC_Entry.Border_Title.Height = 140;
                            _UC_Entry.Border_Title.Margin = new System.Windows.Thickness(76, 150, 0, 0);
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 616, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 510, 0, 0);
                            break;
                        }
                    case 2070:
                        {
                            _UC_Entry.Border_Title.Height = 140;
                            _UC_Entry.Border_Title.Margin = new System.Windows.Thickness(76, 150, 0, 0);
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 612, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 616, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 510, 0, 0);
                            break;
                        }
                    default:
                        {
                            _UC_Entry.Border_GamePad_Title.Margin = new System.Windows.Thickness(0, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Title.Margin = new System.Windows.Thickness(1501, 636, 0, 0);
                            _UC_Entry.Border_Desktop_Desc.Margin = new System.Windows.Thickness(1501, 550, 0, 0);
                            break;
                        }
                }
            }
            // Adding only when absent means repeated calls with the same grid never add the view
            // twice.
            if(!Grid_Content.Children.Contains(_UC_Entry))
            {
                Grid_Content.Children.Add(_UC_Entry);
            }
        }

        public void Release()
        {
        }

        public byte[] SendData(byte[] data)
        {
            // The reply comes straight from the host handler; with more than one handler attached,
            // the delegate returns the last handler's result.
            return SendDataEvent.Invoke(data);
        }
    }
}
