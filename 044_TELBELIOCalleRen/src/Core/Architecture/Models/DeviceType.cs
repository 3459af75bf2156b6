/* Project   : CalleRen.BIOS
 * Enum type : DeviceType
 */

namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    /// <summary>
    /// Kinds of controller a device can report itself as.
    /// </summary>
    public enum DeviceType
    {
        XInput,
        PS4
    }
}
