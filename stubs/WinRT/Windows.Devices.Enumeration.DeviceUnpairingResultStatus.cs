// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceUnpairingResultStatus.
namespace Windows.Devices.Enumeration
{
    public enum DeviceUnpairingResultStatus { Unpaired = 0, AlreadyUnpaired = 1, OperationAlreadyInProgress = 2, AccessDenied = 3, Failed = 4 }
}
