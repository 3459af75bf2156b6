/*
 * Defines the bindable model for one library entry: paths, dates, publisher, flags and the bitmaps
 * that the template selectors and XAML display. GetNewItem builds an entry whose current and
 * default images come from two static single-image lists, and GetItems builds a numbered
 * collection of such entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace UC_GameLibrary
{
    public class Item
    {
        /// <summary>
        /// Loaded once per process from the assembly's pack URI and shared by every item, so all
        /// default entries reference the same BitmapImage objects.
        /// </summary>
        static List<BitmapImage> sources = new List<BitmapImage>()
        {
            new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/ic_ico_gamelibrary.png")), //System or shortcut
	    };

        static List<BitmapImage> bg_sources = new List<BitmapImage>()
        {
            new BitmapImage(new Uri("pack://application:,,,/UC_GameLibrary;component/Images/bg_default.png")), //System or shortcut
	    };
        public bool GameCover { get; set; }//标识该游戏图片是否从文件夹媒介获取的
        public bool BackgroundSetting { get; set; }//标识该背景图片是否从文件夹媒介获取的
        public BitmapSource ImageSourceIcon { get; set; }

        /// <summary>
        /// Starts as an empty BitmapImage rather than null, so a binding has an object even before
        /// a real image is assigned.
        /// </summary>
        public BitmapImage ImageSource { get; set; } = new BitmapImage();
        public BitmapImage BgImageSource { get; set; } = new BitmapImage();
        public BitmapImage Default_ImageSource { get; set; }
        public BitmapImage Default_BgImageSource { get; set; }
        public String Id { get; set; } = string.Empty;
        public uint Index { get; set; }
        public string FileExePath { get; set; } = string.Empty;
        public string WorkPath { get; set; } = string.Empty;
        public String CreateDate { get; set; } = string.Empty;
        public String LastExecuteDate { get; set; } = string.Empty;
        public String Publisher { get; set; } = string.Empty;
        public LinearGradientBrush LGBrush { get; set; }

        //冗余字段
        public String Macro1 { get; set; } = string.Empty;
        public String Macro2 { get; set; } = string.Empty;

        //增加一个媒介类型，此处用于标识是否是应用程序类的图标，还是用于标识媒介性质的大背景图
        public String ImageType { get; set; } = "0";//0是表示为应用程序类图标，  1表示是媒介类的大背景图 
        public String IdentificationCode { get; set; } = string.Empty;

        /// <summary>
        /// The index j is used in both image lists, which hold one entry each, so j must be 0; any
        /// other index throws ArgumentOutOfRangeException. The dates use the en-US format whatever
        /// the user's culture is. For i = 3 the result is Id "3" and Index 3.
        /// </summary>
        public static Item GetNewItem(int i, int j)
        {
            return new Item() { FileExePath = string.Empty, ImageSource = GenerateImageSource(j), BgImageSource = GenerateBgImageSource(j), Default_ImageSource = GenerateImageSource(j), 
                Default_BgImageSource = GenerateBgImageSource(j), CreateDate = DateTime.Now.ToString(new CultureInfo("en-US")), 
                LastExecuteDate = DateTime.Now.ToString(new CultureInfo("en-US")), Publisher = string.Empty,  
                ImageSourceIcon = null, Id = i.ToString(), Index = (uint)i, ImageType = "0" };
        }

        /// <summary>
        /// Item i uses image index i, so the size of the single-entry image lists bounds how many
        /// items this loop can build.
        /// </summary>
        public static ObservableCollection<Item> GetItems(int count)
        {
            var ObCol = new ObservableCollection<Item>();
            for (int i = 0; i < count; i++)
            {
                ObCol.Add(GetNewItem(i, i));
            }
            return ObCol;
        }

        private static BitmapImage GenerateImageSource(int i)
        {
            return sources[i];
        }
        private static BitmapImage GenerateBgImageSource(int i)
        {
            return bg_sources[i];
        }
    }
}
