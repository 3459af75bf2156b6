// Stand-in for IWshRuntimeLibrary.IWshShortcut (Windows Script Host COM interface): a .lnk shortcut.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public partial interface IWshShortcut
    {
        string TargetPath { get; set; }
    }

    public partial class WshShortcut : IWshShortcut
    {
        public string TargetPath { get; set; } = "";

        public WshShortcut(string pathLink)
        {
            if (File.Exists(pathLink))
                TargetPath = ReadTarget(File.ReadAllBytes(pathLink));
        }

        // Shell Link format (MS-SHLLINK): a 0x4C-byte header, the optional item-ID list, then
        // LinkInfo, whose local base path plus common path suffix is the target.
        static string ReadTarget(byte[] lnk)
        {
            const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, VolumeIDAndLocalBasePath = 0x1;
            if (lnk.Length < 0x4C || BitConverter.ToInt32(lnk, 0) != 0x4C) return "";
            int flags = BitConverter.ToInt32(lnk, 0x14);
            int pos = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
                pos += 2 + BitConverter.ToUInt16(lnk, pos);
            if ((flags & HasLinkInfo) == 0) return "";
            int infoFlags = BitConverter.ToInt32(lnk, pos + 8);
            if ((infoFlags & VolumeIDAndLocalBasePath) == 0) return "";
            string basePath = ReadAnsi(lnk, pos + BitConverter.ToInt32(lnk, pos + 16));
            string suffix = ReadAnsi(lnk, pos + BitConverter.ToInt32(lnk, pos + 24));
            return basePath + suffix;
        }

        static string ReadAnsi(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            if (end < 0) end = data.Length;
            return Encoding.Default.GetString(data, start, end - start);
        }
    }
}
