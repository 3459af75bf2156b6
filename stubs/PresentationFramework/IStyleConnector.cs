// Stand-in (see the csproj): empty shell of WPF's IStyleConnector, so that Mono can load classes that name it.
namespace System.Windows.Markup
{
    public interface IStyleConnector { }
}
