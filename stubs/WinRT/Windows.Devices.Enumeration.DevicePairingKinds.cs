// Stands for the Windows Runtime's Windows.Devices.Enumeration.DevicePairingKinds.
namespace Windows.Devices.Enumeration
{
    [global::System.Flags]
    public enum DevicePairingKinds : uint { None = 0, ConfirmOnly = 1, DisplayPin = 2, ProvidePin = 4, ConfirmPinMatch = 8, ProvidePasswordCredential = 16, ProvideAddress = 32 }
}
