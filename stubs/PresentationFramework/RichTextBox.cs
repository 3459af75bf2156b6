// Stand-in (see the csproj): an empty shell of WPF's RichTextBox, named by API_LiveUpdate's Driver.
namespace System.Windows.Controls
{
    public class RichTextBox { }
}
