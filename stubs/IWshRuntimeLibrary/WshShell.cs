// Stand-in for IWshRuntimeLibrary.WshShell (COM): CreateShortcut opens a .lnk file as an IWshShortcut.
namespace IWshRuntimeLibrary
{
    public partial class WshShell
    {
        // As in COM, the file is read when the shortcut is created; a missing file gives an empty shortcut.
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }
}
