// Stands for the Windows Runtime's Windows.Networking.HostName (the suite's files import Windows.Networking; none of its members is called).
namespace Windows.Networking
{
    public sealed partial class HostName
    {
    }
}
