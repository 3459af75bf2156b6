using API_ControlMode.CalleRenModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Profiles;
using TELBELIO.CalleRen.Core.Services;
using static API_ControlMode.DataCenter;
using static API_ControlMode.DataCenter.ControlProfile;

namespace API_ControlMode
{
    /// <summary>
    /// The gamepad as the ControlMode component serves it: the view models over the TELBELIO core
    /// (made by MainEntry and, on connect and disconnect, by EntryModel), the host's control profile
    /// (kept as JSON in ProfilePath) and the answers to ComponentLoader's commands. A Sync command
    /// carries its JSON after the first '|', and changes the device's profile in memory;
    /// SaveToProfile writes it to the device.
    /// </summary>
    public class CalleRen
    {
        private const string OsdEditorRegistryPath = @"SOFTWARE\PELRAVEL\PELRAVEL Center M\OsdEditor";

        public EntryModel entry;
        public MappingsModel mappings;
        public SticksModel sticks;
        public TriggersModel triggers;
        public MotorsModel motors;
        public MacroModel macros;
        public CalibrationModel calibration;
        public CommandsModel commands;
        public MotionModel motion;
        public LightsModel lights;

        public string ProfilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "PELRAVEL", "NormeLor", "API", "ControlMode", "ControlProfile.json");

        private ControlProfile controlProfile;
        private DataCenter.LightProfile lightSetting;

        private DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;
        private ProfileInfo Profile => AppServices.Instance.CurrentProfile;

        /// <summary>
        /// EntryModel starts the core (device scan). A pad found by that scan is connected before
        /// EntryModel listens, so its models are made here.
        /// </summary>
        public int MainEntry()
        {
            if (entry == null)
            {
                entry = new EntryModel();
            }
            if (AppServices.Instance.IsConnected && mappings == null)
            {
                mappings = new MappingsModel();
                sticks = new SticksModel();
                triggers = new TriggersModel();
                motors = new MotorsModel();
                macros = new MacroModel();
                calibration = new CalibrationModel();
                commands = new CommandsModel();
                motion = new MotionModel();
                lights = new LightsModel();
            }
            return 0;
        }

        private ControlProfile StoredProfile
        {
            get
            {
                if (controlProfile == null && File.Exists(ProfilePath))
                {
                    try
                    {
                        controlProfile = API_JSON<ControlProfile>.Deserialize(File.ReadAllText(ProfilePath, Encoding.UTF8));
                    }
                    catch (Exception ex)
                    {
                        Log("Read control profile error: " + ex);
                    }
                }
                return controlProfile ?? (controlProfile = new ControlProfile
                {
                    List_MappingsProfile = new List<MappingsProfile>(),
                    List_MacroProfile = new List<MacroProfile>()
                });
            }
        }

        private static T Payload<T>(byte[] data) where T : class
        {
            var command = Encoding.UTF8.GetString(data);
            var separator = command.IndexOf('|');
            return API_JSON<T>.Deserialize(separator < 0 ? string.Empty : command.Substring(separator + 1));
        }

        private static byte[] Reply(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public byte[] GetFirmwareVersion() => Reply(AppServices.Instance.CurrentDevice?.Version);

        public byte[] GetControlMode() => Reply((entry?.CurrentMode ?? GamepadMode.Offline).ToString());

        public byte[] GetMKeysFunction() => Reply((entry?.MKeysFunction ?? MKeysFunction.Macro).ToString());

        public byte[] GetLightBrightness() => Reply(lights?.Brightness.ToString() ?? string.Empty);

        public byte[] GetControlProfile() => Reply(API_JSON<ControlProfile>.Serialize(StoredProfile));

        public byte[] GetMacroProfile() => Reply(API_JSON<List<MacroProfile>>.Serialize(StoredProfile.List_MacroProfile ?? new List<MacroProfile>()));

        /// <summary>
        /// A key mapped to pad keys (KeyMapDefine names, "NC" disables it) is mapped in the pad; a key
        /// mapped to anything else (keyboard, mouse, actions) keeps its own function in the pad, and
        /// the host translates it.
        /// </summary>
        public void SyncToMappings(byte[] data)
        {
            var list = Payload<List<MappingsProfile>>(data);
            StoredProfile.List_MappingsProfile = list;
            if (Profile == null)
                return;
            foreach (var mapping in list)
            {
                var source = mapping.KeyValueEntrys?.Key ?? mapping.KeyValuePairs.Key;
                var target = mapping.KeyValueEntrys?.Value ?? mapping.KeyValuePairs.Value;
                var key = source == null ? null : Profile[source];
                if (key == null)
                    continue;
                var padTarget = target != null && target.Split(',').All(x => KeyMapDefine.KeyIndexMappings.ContainsKey(x));
                key.Index = 1;
                key.MapKeyName = padTarget ? target : source;
                key.KeyBasicFlag.MapOrMacroEn = padTarget && source != target;
                key.KeyBasicFlag.KeyTurboEn = mapping.TurboEn;
                key.TurboSpeed = mapping.TurboSpeed;
            }
        }

        public void SyncToDesktopSticks(byte[] data)
        {
            StoredProfile.desktopSticks = Payload<SticksProfile>(data);
            if (entry?.CurrentMode == GamepadMode.Desktop)
                ApplySticks(StoredProfile.desktopSticks);
        }

        public void SyncToGamepadSticks(byte[] data)
        {
            StoredProfile.gamepadSticks = Payload<SticksProfile>(data);
            if (entry?.CurrentMode != GamepadMode.Desktop)
                ApplySticks(StoredProfile.gamepadSticks);
        }

        private void ApplySticks(SticksProfile profile)
        {
            if (sticks == null || Profile == null)
                return;
            sticks.LS = new StickModel { Deadzone = profile.LeftStickDeadZone, EdgeDeadzone = profile.LeftStickEdgeDeadzone, StickSwap = profile.LeftStickSwap };
            sticks.RS = new StickModel { Deadzone = profile.RightStickDeadZone, EdgeDeadzone = profile.RightStickEdgeDeadzone, StickSwap = profile.RightStickSwap };
            sticks.Instance_OnRequestToSave();
        }

        public void SyncToTriggers(byte[] data)
        {
            var profile = StoredProfile.gamepadTriggers = Payload<TriggersProfile>(data);
            if (triggers == null || Profile == null)
                return;
            triggers.LT = new TriggerModel { Deadzone = profile.LeftTriggerDeadZone, EdgeDeadzone = profile.LeftTriggerEdgeDeadzone };
            triggers.RT = profile.MirrorTriggers
                ? new TriggerModel { Deadzone = profile.LeftTriggerDeadZone, EdgeDeadzone = profile.LeftTriggerEdgeDeadzone }
                : new TriggerModel { Deadzone = profile.RightTriggerDeadZone, EdgeDeadzone = profile.RightTriggerEdgeDeadzone };
            triggers.Instance_OnRequestToSave();
        }

        public void SyncToMotors(byte[] data)
        {
            var profile = StoredProfile.gamepadMotors = Payload<MotorsProfile>(data);
            if (Profile == null)
                return;
            Profile.MotorModule.LeftMotorValue = profile.LeftMotorValue;
            Profile.MotorModule.RightMotorValue = profile.RightMotorValue;
            if (motors != null)
            {
                motors.LeftMotorValue = profile.LeftMotorValue;
                motors.RightMotorValue = profile.RightMotorValue;
            }
        }

        /// <summary>
        /// The macro marked M1 (M2) becomes the steps of the M1 (M2) key; a key no macro is marked
        /// for is left with none.
        /// </summary>
        public void SyncToMacros(byte[] data)
        {
            var list = StoredProfile.List_MacroProfile = Payload<List<MacroProfile>>(data);
            if (Profile == null)
                return;
            SetMacroSteps(Profile.M1, list.FirstOrDefault(x => x.State == MacroProfile.StateInfo.M1));
            SetMacroSteps(Profile.M2, list.FirstOrDefault(x => x.State == MacroProfile.StateInfo.M2));
        }

        private static void SetMacroSteps(FunctionKeyProfile key, MacroProfile macro)
        {
            var steps = macro?.Steps ?? new List<MacroProfile.MacroStepInfo>();
            var macroKey = key.MacroKeyProfile;
            macroKey.ActiveStepCount = Math.Min(steps.Count, MacroKeyProfile.MAX_AllOWED_STEPS);
            for (var i = 0; i < macroKey.ActiveStepCount; i++)
            {
                macroKey.Steps[i].KeyName = steps[i].KeyName;
                macroKey.Steps[i].HoldDurationInMs = steps[i].HoldDurationInMs;
                macroKey.Steps[i].DelayInMs = steps[i].DelayInMs;
            }
            key.BasicKeyProfile.Index = 1;
        }

        /// <summary>
        /// The reverse of MotionModel.SyncModel: dead zone and sensitivity are percentages of 254,
        /// stored with Sensitivity 4.
        /// </summary>
        public void SyncToMotion(byte[] data)
        {
            var profile = StoredProfile.gamepadMotion = Payload<MotionProfile>(data);
            if (Profile == null)
                return;
            var sensor = Profile.SensorModule;
            sensor.MotionEnable = profile.outputType != MotionProfile.OutputType.None;
            sensor.IsOutputAsMouse = profile.outputType == MotionProfile.OutputType.Mouse;
            if (profile.outputType == MotionProfile.OutputType.LeftStick || profile.outputType == MotionProfile.OutputType.RightStick)
                sensor.MapSelection = profile.outputType == MotionProfile.OutputType.LeftStick ? 0 : 1;
            sensor.SensorSwitch = profile.ActiveButton == "Always";
            if (!sensor.SensorSwitch && profile.ActiveButton != null)
                sensor.QuickKeyName = profile.ActiveButton;
            sensor.PressToEnable = profile.buttonAction == MotionProfile.ButtonAction.PressToEnable;
            sensor.PressToToggle = profile.buttonAction == MotionProfile.ButtonAction.PressToToggle;
            sensor.PressToDisable = profile.buttonAction == MotionProfile.ButtonAction.PressToDisable;
            sensor.Sensitivity = 4;
            sensor.OriginalData1 = (int)Math.Round(profile.DeadZone * 254d / 100d);
            sensor.TargetData1 = (int)Math.Round(profile.Sensitivity * 254d / 100d);
        }

        /// <summary>
        /// Takes the brightness the OSD stored (LightingBrightness, 0 = off, 1 = on) and writes it to
        /// the device.
        /// </summary>
        public void SyncToBrightness()
        {
            if (lights == null || Profile == null)
                return;
            using (var key = Registry.LocalMachine.OpenSubKey(OsdEditorRegistryPath))
            {
                if (!int.TryParse(key?.GetValue("LightingBrightness")?.ToString(), out var brightness))
                    return;
                lights.Brightness = brightness * 100;
                lights.Animation.Brightness = brightness * 100;
            }
            Proxy.SaveProfile();
        }

        /// <summary>
        /// A style from the lighting screen becomes the matching preset (type 1 or 2); Customize
        /// takes its colours for one steady frame. IsSave writes it to the device, otherwise it is
        /// previewed.
        /// </summary>
        public void SyncToLights(byte[] data)
        {
            var setting = lightSetting = Payload<DataCenter.LightProfile>(data);
            if (lights == null || Profile == null)
                return;
            var type1 = setting.CurrentRGBModeType == Enum_RGBModeType.Type1;
            var clockwise = setting.CurrentDirection == Enum_Direction.Clockwise;
            var presets = lights.presetServices;
            var light = Profile.Light;
            Enum.TryParse(setting.CurrentStyle, out EnumStyle style);
            switch (style)
            {
                case EnumStyle.Off: lights.LightsOff(); break;
                case EnumStyle.Steady: if (type1) presets.SetAsSteadyOp1(light); else presets.SetAsSteadyOp2(light); break;
                case EnumStyle.Breath: if (type1) presets.SetAsBreathOp1(light); else presets.SetAsBreathOp2(light); break;
                case EnumStyle.ColorCycle: if (type1) presets.SetAsColorCycleOp1(light); else presets.SetAsColorCycleOp2(light); break;
                case EnumStyle.Wave:
                    if (clockwise) { if (type1) presets.SetAsWaveOp1(light); else presets.SetAsWaveOp2(light); }
                    else { if (type1) presets.SetAsWaveCCWOp1(light); else presets.SetAsWaveCCWOp2(light); }
                    break;
                case EnumStyle.Customize: SetSteadyColors(setting.CurrentList_ColorSetting); break;
                case EnumStyle.InfoMode: SwitchInfoModeLights(); return;
            }
            lights.SyncModel();
            if (setting.IsSave)
                Proxy.SaveProfile();
            else
                Proxy.PreviewProfile();
        }

        private void SetSteadyColors(List<ColorSetting> colors)
        {
            var light = Profile.Light;
            light.ActiveAnimationIndex = 0;
            var animation = light.Animations.ElementAt(0);
            animation.ActiveKeyframeCount = 1;
            animation.Speed = 0;
            var rgbs = animation.Keyframes.ElementAt(0).RGBs.ToList();
            for (var i = 0; i < rgbs.Count && colors != null && i < colors.Count; i++)
            {
                rgbs[i] = colors[i].IsEnable ? KeyframeRGB.FromRGB(colors[i].R, colors[i].G, colors[i].B) : KeyframeRGB.FromRGB(0, 0, 0);
            }
            animation.Keyframes.ElementAt(0).RGBs = rgbs;
        }

        /// <summary>
        /// While the lighting style is InfoMode the pad shows its mode in one steady colour:
        /// XInput green, PELRAVEL red, Desktop blue.
        /// </summary>
        public void SwitchInfoModeLights()
        {
            if (lightSetting?.CurrentStyle != EnumStyle.InfoMode.ToString() || lights == null || Profile == null)
                return;
            var mode = entry?.CurrentMode ?? GamepadMode.Offline;
            var color = mode == GamepadMode.XInput ? new ColorSetting { G = 255, IsEnable = true }
                : mode == GamepadMode.PELRAVEL ? new ColorSetting { R = 255, IsEnable = true }
                : new ColorSetting { B = 255, IsEnable = true };
            SetSteadyColors(Enumerable.Repeat(color, KeyframeProfile.RGB_COUNT).ToList());
            lights.SyncModel();
            Proxy.SaveProfile();
        }

        public void ClearMacros()
        {
            macros?.ClearM1MacroCommand.Execute(null);
            macros?.ClearM2MacroCommand.Execute(null);
        }

        public void SetRegistryDWordValue(byte[] data) => SetRegistryValue(data, RegistryValueKind.DWord);

        public void SetRegistryStringValue(byte[] data) => SetRegistryValue(data, RegistryValueKind.String);

        /// <summary>
        /// "command|key path|value name|value", under HKEY_LOCAL_MACHINE; the registry turns the
        /// text into the kind.
        /// </summary>
        private static void SetRegistryValue(byte[] data, RegistryValueKind kind)
        {
            var parts = Encoding.UTF8.GetString(data).Split('|');
            using (var key = Registry.LocalMachine.CreateSubKey(parts[1]))
            {
                key.SetValue(parts[2], parts[3], kind);
            }
        }

        /// <summary>
        /// Keeps the host's control profile and writes the changed device profile to the pad.
        /// </summary>
        public void SaveToProfile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            File.WriteAllText(ProfilePath, API_JSON<ControlProfile>.Serialize(StoredProfile), Encoding.UTF8);
            if (Profile != null)
                Proxy.SaveProfile();
        }
    }
}
