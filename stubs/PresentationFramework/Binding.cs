// Stand-in (see the csproj): empty shell of WPF's Binding with its DoNothing sentinel, which a converter returns.
namespace System.Windows.Data
{
    public partial class Binding
    {
        public static readonly object DoNothing = new object();
    }
}
