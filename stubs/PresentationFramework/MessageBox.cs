// Stand-in (see the csproj): shell of WPF's MessageBox, so that Mono can load classes that name it;
// Show is there only for the methods that call it to compile under Mono's JIT (no behaviour).
namespace System.Windows
{
    public class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            throw new NotSupportedException("WPF does not run on Mono.");
        }
    }
}
