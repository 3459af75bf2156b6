// Stand-in (see the csproj): shell of WPF's ToggleButton, so that Mono can load methods that name it.
namespace System.Windows.Controls.Primitives
{
    public class ToggleButton
    {
        public bool? IsChecked { get; set; }
    }
}
