// Stand-in (see the csproj): empty shell of WPF's UniformGrid, so that Mono can load classes that name it.
namespace System.Windows.Controls.Primitives
{
    public class UniformGrid { }
}
