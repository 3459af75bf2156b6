// Stand-in (see the csproj): shell of WPF's Window, so that Mono can load classes that name it.
namespace System.Windows
{
    public class Window
    {
        public void Close() { }
    }
}
