/* Project: CalleRen.Core
 * Enum: CalibrationMode
 * Enum: GamepadMode
 * Enum: MKeysFunction
 */

namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    public enum MKeysFunction
    {
        Macro,
        Combination,
    }

    /// <summary>
    /// Backed by int with implicit values 0 through 6 in declared order, so reordering or inserting
    /// members changes each member's number.
    /// </summary>
    public enum GamepadMode : int
    {
        Offline,
        XInput,
        DInput,
        PELRAVEL,
        Desktop,
        BIOS,
        TESTING
    }

    /// <summary>
    /// Backed by int with implicit values 0 through 3 in declared order.
    /// </summary>
    public enum CalibrationMode : int
    {
        ENTER_CAL_MODE,
        CAL_COMPLETE,
        CAL_CANCEL,
        GET_CAL_STATUS
    }
}
