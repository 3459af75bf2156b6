// Stands for the Windows Runtime's Windows.Devices.Enumeration.DevicePairingProtectionLevel.
namespace Windows.Devices.Enumeration
{
    public enum DevicePairingProtectionLevel { Default = 0, None = 1, Encryption = 2, EncryptionAndAuthentication = 3 }
}
