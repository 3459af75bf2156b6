namespace SharedData.enumCommand
{
    /// <summary>
    /// The command names the ControlMode service component answers in DataReceived (matched by
    /// prefix; "Verion" is the spelling the host sends).
    /// </summary>
    public enum ControlModeCommand
    {
        GetFirmwareVerion, GetControlMode, GetMKeysFunction, GetLightBrightness,
        GoToPS4Mode, GoToXInputMode, GoToPELRAVELMode, GoToDesktopMode, GoToMacroKeys, GoToCombinationKeys,
        GetControlProfile, GetMacroProfile,
        SyncToMappings, SyncToDesktopSticks, SyncToGamepadSticks, SyncToTriggers, SyncToMotors, SyncToMacros, SyncToMotion,
        SyncToBrightness, SyncToLights, ClearMacros, SetRegistryDWordValue, SetRegistryStringValue,
        StartCalibrate, CancelCalibrate, DisableFeature, EnableFeature, DisableDevice, EnableDevice
    }
}
