// Stand-in (see the csproj): WPF's Visibility, with WPF's values.
namespace System.Windows
{
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2,
    }
}
