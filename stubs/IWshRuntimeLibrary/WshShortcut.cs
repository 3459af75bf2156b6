// Stand-in for the shortcut object behind IWshShortcut: reads a Shell Link (.lnk) file with the suite's own LnkFileParser.
using System.IO;
using UC_GameLibrary;

namespace IWshRuntimeLibrary
{
    public partial class WshShortcut : IWshShortcut
    {
        public string FullName { get; }
        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string IconLocation { get; set; } = ",0";

        public WshShortcut(string pathLink)
        {
            FullName = Path.GetFullPath(pathLink);
            if (File.Exists(FullName))
            {
                LnkFileParser.LnkInfo info = LnkFileParser.ParseLnkFile(FullName);
                TargetPath = info.TargetPath ?? "";
                Arguments = info.Arguments ?? "";
                IconLocation = info.IconLocation + "," + info.IconIndex;
                if (TargetPath.Length == 0 && !string.IsNullOrEmpty(info.RelativePath))
                {
                    TargetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FullName), info.RelativePath));
                }
            }
        }
    }
}
