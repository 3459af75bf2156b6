// Stands for the Windows Runtime's Windows.Networking.Sockets.StreamSocket (the suite's files import Windows.Networking.Sockets; none of its members is called).
namespace Windows.Networking.Sockets
{
    public sealed partial class StreamSocket
    {
    }
}
