// Stand-in for IWshRuntimeLibrary.WshShell (Windows Script Host COM object): opens .lnk shortcuts.
namespace IWshRuntimeLibrary
{
    public partial class WshShell
    {
        /// <summary>The shortcut at that path, its target read from the file when it exists.</summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }
}
