// Stand-in for the shortcut object behind IWshShortcut: reads a Shell Link (.lnk) file ([MS-SHLLINK]).
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public partial class WshShortcut : IWshShortcut
    {
        const uint HasLinkTargetIDList = 0x01, HasLinkInfo = 0x02, HasName = 0x04, HasRelativePath = 0x08,
            HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;

        public string FullName { get; }
        public string TargetPath { get; set; } = "";
        public string Arguments { get; set; } = "";
        public string IconLocation { get; set; } = ",0";

        public WshShortcut(string pathLink)
        {
            FullName = Path.GetFullPath(pathLink);
            if (File.Exists(FullName))
            {
                Read(File.ReadAllBytes(FullName));
            }
        }

        void Read(byte[] data)
        {
            var br = new BinaryReader(new MemoryStream(data));
            if (br.ReadUInt32() != 0x4C)
            {
                throw new InvalidDataException("Not a shell link: " + FullName);
            }
            br.BaseStream.Position = 0x14;
            uint flags = br.ReadUInt32();
            br.BaseStream.Position = 0x38;
            int iconIndex = br.ReadInt32();
            br.BaseStream.Position = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
            {
                br.BaseStream.Position += br.ReadUInt16();
            }
            if ((flags & HasLinkInfo) != 0)
            {
                long start = br.BaseStream.Position;
                uint size = br.ReadUInt32();
                br.ReadUInt32();
                uint infoFlags = br.ReadUInt32();
                br.ReadUInt32();
                uint basePath = br.ReadUInt32();
                br.ReadUInt32();
                uint suffix = br.ReadUInt32();
                if ((infoFlags & 1) != 0)
                {
                    TargetPath = Ansi(data, start + basePath) + Ansi(data, start + suffix);
                }
                br.BaseStream.Position = start + size;
            }
            string relativePath = null;
            if ((flags & HasName) != 0) StringData(br, flags);
            if ((flags & HasRelativePath) != 0) relativePath = StringData(br, flags);
            if ((flags & HasWorkingDir) != 0) StringData(br, flags);
            if ((flags & HasArguments) != 0) Arguments = StringData(br, flags);
            string icon = (flags & HasIconLocation) != 0 ? StringData(br, flags) : "";
            IconLocation = icon + "," + iconIndex;
            if (TargetPath.Length == 0 && !string.IsNullOrEmpty(relativePath))
            {
                TargetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FullName), relativePath));
            }
        }

        static string Ansi(byte[] data, long offset)
        {
            int end = (int)offset;
            while (end < data.Length && data[end] != 0) end++;
            return Encoding.Default.GetString(data, (int)offset, end - (int)offset);
        }

        static string StringData(BinaryReader br, uint flags)
        {
            int count = br.ReadUInt16();
            return (flags & IsUnicode) != 0
                ? Encoding.Unicode.GetString(br.ReadBytes(count * 2))
                : Encoding.Default.GetString(br.ReadBytes(count));
        }
    }
}
