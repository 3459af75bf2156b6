// Stand-in (see the csproj): empty shells of WPF types, so that Mono can load classes that name them.
namespace System.Windows.Controls
{
    public class Grid { }
}
