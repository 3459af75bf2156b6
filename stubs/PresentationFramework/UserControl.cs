// Stand-in (see the csproj): empty shell of WPF's UserControl, so that Mono can load classes that name it.
namespace System.Windows.Controls
{
    public class UserControl { }
}
