// Stand-in for IWshRuntimeLibrary.IWshShortcut (COM): the properties of a .lnk shortcut.
namespace IWshRuntimeLibrary
{
    public partial interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
    }
}
