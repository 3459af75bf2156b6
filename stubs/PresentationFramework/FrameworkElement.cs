// Stand-in (see the csproj): empty shell of WPF's FrameworkElement, so that Mono can load classes that name it.
namespace System.Windows
{
    public class FrameworkElement { }
}
