/*
 * Two device types, XInput and PS4, numbered 0 and 1 by default.
 */
namespace TELBELIO.CalleRen.Core.Architecture.Models
{
    public enum DeviceType
    {
        XInput,
        PS4
    }
}
