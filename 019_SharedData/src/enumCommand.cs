namespace SharedData.enumCommand
{
    // The namespace API_ControlMode's ComponentLoader imports; it matches its commands by their names as strings.
    internal static class NamespaceMarker { }
}
