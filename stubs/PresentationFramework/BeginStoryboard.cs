// Stand-in (see the csproj): empty shell of WPF's BeginStoryboard, so that Mono can load classes that name it.
namespace System.Windows.Media.Animation
{
    public class BeginStoryboard { }
}
