/*
 * Numeric codes for calibration steps, device commands, gamepad modes and M key functions.
 */
namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    /// <summary>
    /// ENTER_CAL_MODE is zero, the default value of an unset field of this type.
    /// </summary>
    public enum CalibrationMode
    {
        ENTER_CAL_MODE = 0,
        CAL_COMPLETE = 0x01,
        CAL_CANCEL = 0x02,
        GET_CAL_STATUS = 0x03
    }

    /// <summary>
    /// Every code is distinct. Several requests have a matching Ack code, such as ReadProfile 0x04
    /// with ReadProfileAck 0x05; ReadRGBStatusAck 0x0A sits below its request ReadRGBStatus 0x0D.
    /// </summary>
    public enum CommandType
    {
        EnterProfileConfig = 0x01,
        ExitProfileConfig = 0x02,
        WriteProfile = 0x03,
        ReadProfile = 0x04,
        ReadProfileAck = 0x05,        
        Ack = 0x06,
        SwitchProfile = 0x07,
        WriteProfileToEEPRom = 0x08,
        SyncRGB = 0x09,
        ReadCurrentProfile = 0x0B,
        ReadCurrentProfileAck = 0x0C,
        ReadRGBStatus = 0x0D,
        ReadRGBStatusAck = 0x0A,
        RGBControl = 0xE0,
        CalibrationControl = 0xFD,  // 253
        CalibrationAck = 0xFE,  //254

        SyncToROM = 0x22,
        RestoreFromROM = 0x23,
        SwitchMode = 0x24,

        ReadGamepadMode = 0x26,
        GamepadModeAck = 0x27,
        ResetDevice = 0x28,        
        SetFeatureState = 0x2C,
        DisableDevice = 0x2D,
        SetMotionStatus = 0x2F,
        MotionDataAck = 0x30,
    }

    /// <summary>
    /// Offline is zero, so an unset mode reads as Offline.
    /// </summary>
    public enum GamepadMode
    {
        Offline = 0,
        XInput = 1,
        DInput = 2,
        PELRAVEL = 3,
        Desktop = 4,
        BIOS = 5,
        TESTING = 6,
    }

    /// <summary>
    /// Functions an M key can take; Macro is zero.
    /// </summary>
    public enum MKeysFunction
    {
        Macro = 0,
        Combination = 1,
        Disabled = 2
    }
}
