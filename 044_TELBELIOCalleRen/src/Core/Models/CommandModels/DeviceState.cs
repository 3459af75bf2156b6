/*
 * Pairs the controller's gamepad mode with its M-key function setting.
 */
namespace TELBELIO.CalleRen.Core.Models.CommandModels
{
    public class DeviceState
    {
        public GamepadMode GamepadMode { get; set; }
        public MKeysFunction MKeysFunction { get; set; }
    }
}
