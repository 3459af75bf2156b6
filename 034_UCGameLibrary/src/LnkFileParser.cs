/*
 * Reads a Windows shell link (.lnk) file into an LnkInfo. The fixed header comes first, then the
 * optional target ID list is skipped, then the local path is taken from LinkInfo, and then the
 * string-data fields are read in the order the link flags define. A missing file or a bad header
 * throws. Errors inside LinkInfo or the string data are swallowed, so the result may be only
 * partly filled, with untouched properties left null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UC_GameLibrary
{
    /// <summary>
    /// LNK 文件解析器
    /// </summary>
    internal class LnkFileParser
    {
        /// <summary>
        /// LNK 文件信息
        /// </summary>
        public class LnkInfo
        {
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string WorkingDirectory { get; set; }
            public string IconLocation { get; set; }
            public string Description { get; set; }
            public string RelativePath { get; set; }
            public int WindowStyle { get; set; }
            public string Hotkey { get; set; }
            public int IconIndex { get; set; }
            public DateTime CreationTime { get; set; }
            public DateTime AccessTime { get; set; }
            public DateTime WriteTime { get; set; }
            public uint FileSize { get; set; }
            public uint FileAttributes { get; set; }
        }

        /// <summary>
        /// 解析 LNK 文件
        /// </summary>
        /// <param name="lnkPath">LNK 文件路径</param>
        /// <returns>LNK 文件信息</returns>
        public static LnkInfo ParseLnkFile(string lnkPath)
        {
            // A missing file throws before anything is opened. A file that cannot be read still
            // throws from the FileStream constructor, outside any catch.
            if (!File.Exists(lnkPath))
            {
                throw new FileNotFoundException("LNK file not found", lnkPath);
            }

            LnkInfo info = new LnkInfo();

            using (FileStream fs = new FileStream(lnkPath, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // 读取 LNK 文件头
                uint signature = br.ReadUInt32();
                // The first four bytes must equal this header value; anything else is rejected
                // with InvalidDataException.
                if (signature != 0x0000004C) // "L" in little endian
                {
                    throw new InvalidDataException("Not a valid LNK file");
                }

                // 读取 GUID (16 字节)
                br.ReadBytes(16);

                // 读取链接标志
                uint linkFlags = br.ReadUInt32();

                // 读取文件属性
                info.FileAttributes = br.ReadUInt32();

                // 读取时间戳
                info.CreationTime = DateTime.FromFileTime(br.ReadInt64());
                info.AccessTime = DateTime.FromFileTime(br.ReadInt64());
                info.WriteTime = DateTime.FromFileTime(br.ReadInt64());

                // 读取文件大小
                info.FileSize = br.ReadUInt32();

                // 读取图标索引
                info.IconIndex = (int)br.ReadUInt32();

                // 读取窗口样式
                info.WindowStyle = (int)br.ReadUInt32();

                // 读取热键 (16位)
                ushort hotkeyValue = br.ReadUInt16();
                info.Hotkey = FormatHotkey(hotkeyValue);

                // 读取保留字段
                br.ReadUInt16(); // Reserved
                // The header fields read so far total 4+16+4+4+24+4+4+4+2+2+8 = 76 bytes, so the
                // stream now sits at the end of the fixed header.
                br.ReadBytes(8); // Reserved

                // 解析扩展数据（如果有）
                if ((linkFlags & 0x00000001) != 0) // HasLinkTargetIDList
                {
                    // 跳过 ID List（简化处理）
                    uint idListSize = br.ReadUInt16();
                    br.ReadBytes((int)idListSize);
                }

                // 有 LinkInfo
                if ((linkFlags & 0x00000002) != 0)
                {
                    try
                    {
                        uint infoSize = br.ReadUInt32();
                        // The offsets inside LinkInfo count from its start, so that start is
                        // recorded here and each offset is added to it.
                        long linkInfoStartPos = br.BaseStream.Position - 4;  // LinkInfo 起始位置（减去已读的 4 字节）
                        
                        br.ReadUInt32(); // HeaderSize
                        uint infoFlags = br.ReadUInt32();  // LinkInfoFlags
                        br.ReadUInt32(); // VolumeIDOffset
                        uint localBasePathOffset = br.ReadUInt32();  // LocalBasePathOffset
                        br.ReadUInt32(); // CommonNetworkRelativeLinkOffset
                        uint commonPathSuffixOffset = br.ReadUInt32(); // CommonPathSuffixOffset

                        // 位0: VolumeIDAndLocalBasePath
                        if ((infoFlags & 0x00000001) != 0 && localBasePathOffset > 0)
                        {
                            // 移动到 LocalBasePath
                            br.BaseStream.Position = linkInfoStartPos + localBasePathOffset;
                            info.TargetPath = ReadNullTerminatedString(br);
                            
                            // 添加公共路径后缀
                            if (commonPathSuffixOffset > 0)
                            {
                                br.BaseStream.Position = linkInfoStartPos + commonPathSuffixOffset;
                                string commonSuffix = ReadNullTerminatedString(br);
                                if (!string.IsNullOrEmpty(commonSuffix))
                                {
                                    // Path.Combine joins the base path and suffix. If the suffix
                                    // is rooted, it replaces the base.
                                    info.TargetPath = Path.Combine(info.TargetPath, commonSuffix);
                                }
                            }
                        }
                        
                        // 跳过 LinkInfo
                        br.BaseStream.Position = linkInfoStartPos + infoSize;
                    }
                    catch { }
                }

                // 读取 StringData (Description, RelativePath, WorkingDirectory, Arguments, IconLocation)

                // 读取 Description
                try
                {
                    // The string-data entries sit back to back with no markers, so they must be
                    // read in exactly this flag order. Reading one out of order would shift every
                    // later field.
                    if ((linkFlags & 0x00000004) != 0) // HasName (Description)
                    {
                        info.Description = ReadStringData(br, linkFlags);
                    }
                    
                    // 读取 RelativePath
                    if ((linkFlags & 0x00000008) != 0) // HasRelativePath
                    {
                        info.RelativePath = ReadStringData(br, linkFlags);
                    }

                    // 读取 WorkingDirectory
                    if ((linkFlags & 0x00000010) != 0) // HasWorkingDir
                    {
                        info.WorkingDirectory = ReadStringData(br, linkFlags);
                    }

                    // 读取 Arguments
                    if ((linkFlags & 0x00000020) != 0) // HasArguments
                    {
                        info.Arguments = ReadStringData(br, linkFlags);
                    }

                    // 读取 IconLocation
                    if ((linkFlags & 0x00000040) != 0) // HasIconLocation
                    {
                        info.IconLocation = ReadStringData(br, linkFlags);
                    }
                }
                catch
                {
                    // 忽略字符串解析错误
                }
            }

            return info;
        }

        /// <summary>
        /// 格式化热键
        /// </summary>
        private static string FormatHotkey(ushort hotkeyValue)
        {
            // Zero means no hotkey and gives an empty string.
            if (hotkeyValue == 0)
                return "";

            // The low byte is the virtual-key code and the high byte holds the modifier bits. For
            // 0x0641 this gives key 0x41 and modifiers 0x06, which formats as "Ctrl+Alt+A".
            byte virtualKey = (byte)(hotkeyValue & 0xFF);
            byte modifiers = (byte)((hotkeyValue >> 8) & 0xFF);

            string result = "";

            // 修饰键
            if ((modifiers & 0x01) != 0) result += "Shift+";
            if ((modifiers & 0x02) != 0) result += "Ctrl+";
            if ((modifiers & 0x04) != 0) result += "Alt+";

            // 虚拟键代码
            string keyName = "";
            if (virtualKey >= 0x30 && virtualKey <= 0x39) // 0-9
                keyName = ((char)virtualKey).ToString();
            else if (virtualKey >= 0x41 && virtualKey <= 0x5A) // A-Z
                keyName = ((char)virtualKey).ToString();
            else if (virtualKey >= 0x70 && virtualKey <= 0x87) // F1-F24
                keyName = "F" + (virtualKey - 0x6F);
            else
                keyName = $"Key{virtualKey}";

            return result + keyName;
        }

        /// <summary>
        /// 读取 null 结束的 ASCII 字符串
        /// </summary>
        private static string ReadNullTerminatedString(BinaryReader br)
        {
            List<byte> bytes = new List<byte>();
            try
            {
                // Reading stops at the first zero byte or at the end of the stream. Running out of
                // data yields whatever bytes were collected.
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    byte b = br.ReadByte();
                    if (b == 0) break;
                    bytes.Add(b);
                }
            }
            catch { }

            if (bytes.Count == 0)
                return "";

            try
            {
                // Encoding.Default depends on the runtime and the system code page, so non-ASCII
                // paths decode according to the machine.
                return Encoding.Default.GetString(bytes.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 读取 StringData (可能是 Unicode 或 ASCII)
        /// </summary>
        private static string ReadStringData(BinaryReader br, uint flags)
        {
            ushort count;
            string result;
            try
            {
                // The 16-bit count is in characters, not bytes.
                count = br.ReadUInt16();
                
                if (count == 0)
                    return "";

                // 检查是否为 Unicode (IsUnicode 标志)
                if ((flags & 0x00000080) != 0) // Unicode flag
                {
                    // With the Unicode flag set, each character takes two bytes, so a count of 5
                    // reads 10 bytes as UTF-16LE. Trailing nulls are trimmed in both branches.
                    byte[] data = br.ReadBytes(count * 2);
                    result = System.Text.Encoding.Unicode.GetString(data).TrimEnd('\0');
                }
                else
                {
                    byte[] data = br.ReadBytes(count);
                    result = System.Text.Encoding.Default.GetString(data).TrimEnd('\0');
                }
            }
            catch
            {
                // On a read error the field becomes empty, and the stream may already have moved
                // past part of the entry.
                result = "";
            }

            return result;
        }
    }
}
