/*
 * Declares three enums with explicit integer values: calibration steps from Ready to Finish, three
 * control modes, and model names with Unknown as zero.
 */
namespace UC_ControlMode
{
    public enum eCalibrationStep
    {
        Ready = 0,
        Horizontal = 1,
        Stick = 2,
        Trigger = 3,
        Complete = 4,
        Finish = 5,
    }

    public enum eControlMode
    {
        Entrance = 0,
        GamePad = 1,
        Desktop = 2,
    }

    public enum eModelName
    {
        Unknown = 0,
        _1T41 = 1,
        _1T42 = 2,
        _1T52 = 3,
        _1T8K = 4,
        _1T91 = 5,
    }
}
