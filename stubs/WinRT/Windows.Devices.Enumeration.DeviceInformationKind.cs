// Stands for the Windows Runtime's Windows.Devices.Enumeration.DeviceInformationKind.
namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind { Unknown = 0, DeviceInterface = 1, DeviceContainer = 2, Device = 3, DeviceInterfaceClass = 4, AssociationEndpoint = 5, AssociationEndpointContainer = 6, AssociationEndpointService = 7, DevicePanel = 8 }
}
