// Stands for the Windows Runtime's Windows.System.Launcher (the suite's files import Windows.System).
namespace Windows.System
{
    public static partial class Launcher
    {
    }
}
