/*
 * Mirrors Item for XML saving and loading. It replaces each bitmap with a string and has no brush
 * or macro fields. ImageSourceIcon has no initializer, so it stays null when unset, and ImageType
 * defaults to empty text rather than the "0" that Item uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public class ItemSave//方便XML读取保存写入的另外类
    {
        public string ImageSource { get; set; } = string.Empty; 
        public string BgImageSource { get; set; } = string.Empty;
        public string Default_ImageSource { get; set; } = string.Empty;
        public string Default_BgImageSource { get; set; } = string.Empty;

        public string Id { get; set; } = string.Empty;
        public string FileExePath { get; set; } = string.Empty;//搜索时以FileExePath为判断设备是否存在的依据
        public string WorkPath { get; set; } = string.Empty;
        public String CreateDate { get; set; } = string.Empty;
        public String LastExecuteDate { get; set; } = string.Empty;
        public String Publisher { get; set; } = string.Empty;
        public String ImageType { get; set; } = string.Empty;
        public String ImageSourceIcon { get; set; }
        public uint Index { get; set; }
        public bool GameCover { get; set; }//标识该游戏图片是否从文件夹媒介获取的
        public bool BackgroundSetting { get; set; }//标识该背景图片是否从文件夹媒介获取的
    }
}
