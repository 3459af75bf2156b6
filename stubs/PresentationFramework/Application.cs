// Stand-in (see the csproj): shell of WPF's Application, so that Mono can load methods that name it.
namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; }
    }
}
