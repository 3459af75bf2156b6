namespace UC_GameLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using SharedData;
    using BitmapImage = System.Windows.Media.Imaging.BitmapImage;

    /// <summary>
    /// Represents an item that can be added to a game, encapsulating its visual assets, execution details, and associated metadata.
    /// </summary>
    /// <remarks>The AddGameItem class holds a game's visual components (icon, background, gradient brush),
    /// execution paths, and metadata. It builds game items from start menu program data and from saved
    /// entries, and extracts a gradient brush from the icon colors.</remarks>
    public class AddGameItem
    {
        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string NameWithExtension { get; set; } = string.Empty;

        /// <summary>
        /// The game icon image.
        /// </summary>
        public BitmapImage GameIconImage { get; set; }

        /// <summary>
        /// The LinearGradientBrush for the game.
        /// </summary>
        public LinearGradientBrush LGBrush { get; set; }

        /// <summary>
        /// The game background image.
        /// </summary>
        public BitmapImage GameBGImage { get; set; }

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string FileExecutionPath { get; set; } = string.Empty;

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string FileWorkPath { get; set; } = string.Empty;

        /// <summary>
        /// Property for default iamge.
        /// </summary>
        public BitmapImage Default_GameIconImage { get; set; }

        /// <summary>
        /// Property for default background iamge.
        /// </summary>
        public BitmapImage Default_GameBGImage { get; set; }

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string ImageType { get; set; } = "0";

        /// <summary>
        /// Property for binding in Xaml
        /// </summary>
        public string Publisher { get; set; } = string.Empty;

        /// <summary>
        /// Retrieves a collection of game items based on the provided list of program data.
        /// </summary>
        /// <remarks>This method processes the provided program data, including paths and icons, to
        /// generate a list of game items. If any errors occur during processing, the method continues with the next
        /// item and logs the error. The method also checks for the existence of certain files, such as
        /// icons and delete data files, to ensure robustness.</remarks>
        /// <param name="jsonsList">A list of <see cref="StarMenuData_Program"/> objects containing metadata about the game programs, including
        /// application names, working paths, and file locations.</param>
        /// <param name="imgList">A list of strings representing the file paths to the icons corresponding to each game program.</param>
        /// <returns>An <see cref="ObservableCollection{T}"/> of <see cref="AddGameItem"/> objects, where each item contains detailed information
        /// about a game, including its name, execution path, work path, icons, and background image.</returns>
        public static ObservableCollection<AddGameItem> GetGameItems(List<StarMenuData_Program> jsonsList, List<string> imgList)
        {
            ObservableCollection<AddGameItem> items = new ObservableCollection<AddGameItem>();

            // count keeps imgList aligned with jsonsList by position. It advances even when an
            // entry fails, so one bad entry does not shift the icons of later ones. imgList must
            // be at least as long as jsonsList; a shorter list throws inside the try and skips
            // those entries.
            int count = 0;

            foreach (var item in jsonsList)
            {
                try
                {
                    AddGameItem game = new AddGameItem
                    {
                        Name = item.AppName,
                        NameWithExtension = item.NameWithExtension,
                        FileExecutionPath = item.ExecuteFile,
                        GameIconImage = new BitmapImage(new Uri(imgList[count])),
                        Default_GameIconImage = new BitmapImage(new Uri(imgList[count])),
                        FileWorkPath = item.WorkPath,
                        ImageType = "0",
                    };

                    try
                    {
                        string imageFilesLocationStr = "";

                        if (imgList[count].Contains("file:///"))
                        {
                            imageFilesLocationStr = imgList[count].Replace("file:///", "");
                        }
                        else
                        {
                            imageFilesLocationStr = imgList[count];
                        }

                        // If colour extraction fails, the game keeps a null brush and is still
                        // added.
                        game.LGBrush = CalculateIconColorInsideClass(imageFilesLocationStr);
                    }
                    catch (Exception)
                    {
                    }

                    items.Add(game);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                count++;
            }

            // Saved entries are read from this file and added only when no start menu program has
            // the same name.
            var deleteJsonLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\PELRAVEL\\NormeLor\\Game Library\\Data\\lofdelete.dat";

            if (File.Exists(deleteJsonLocation))
            {
                var contents = File.ReadAllText(deleteJsonLocation, Encoding.UTF8);
                var datas = JsonConvert.DeserializeObject<List<ItemSave>>(contents);
                string imageFilesLocationStr = "";
                bool isExist = false;

                foreach (var item in datas)
                {
                    foreach (var item1 in jsonsList)
                    {
                        // Matching is by exact, case-sensitive name equality between the saved Id
                        // and AppName.
                        if (item.Id == item1.AppName)
                        {
                            isExist = true;
                            break;
                        }
                    }

                    // isExist is shared across the outer loop and reset to false below on every
                    // matched entry, so each saved entry starts its search unset.
                    if (!isExist)
                    {
                        try
                        {
                            AddGameItem game = new AddGameItem
                            {
                                Name = item.Id,
                                NameWithExtension = string.Empty,
                                FileExecutionPath = item.FileExePath,
                                FileWorkPath = item.WorkPath,
                                ImageType = item.ImageType,
                                Publisher = item.Publisher
                            };

                            if (item.Default_ImageSource != null)
                            {
                                try
                                {
                                    game.GameIconImage = new BitmapImage(new Uri(item.Default_ImageSource));
                                    game.Default_GameIconImage = new BitmapImage(new Uri(item.Default_ImageSource));
                                }
                                catch (Exception e)
                                {
                                    if (DataCenter.myUc1 != null)
                                    {
                                        DataCenter.myUc1.LoggerToFile.WriteAsync("AddGameItem assign Default_ImageSource failed: " + e.Message);
                                    }
                                }
                            }

                            if (item.Default_BgImageSource != null)
                            {
                                try
                                {
                                    game.GameBGImage = new BitmapImage(new Uri(item.Default_BgImageSource));
                                    game.Default_GameBGImage = new BitmapImage(new Uri(item.Default_BgImageSource));
                                }
                                catch (Exception e)
                                {
                                    if (DataCenter.myUc1 != null)
                                    {
                                        DataCenter.myUc1.LoggerToFile.WriteAsync("AddGameItem assign Default_BgImageSource failed: " + e.Message);
                                    }
                                }
                            }
                            
                            if (game.GameIconImage != null)
                            {
                                // The icon's file URI is unescaped so paths with spaces, such as
                                // "%20", match the file on disk.
                                if (File.Exists(Uri.UnescapeDataString(game.GameIconImage.UriSource.AbsolutePath)))
                                {
                                    try
                                    {
                                        // The colour comes from ImageSource, not from the loaded
                                        // default icon. A null ImageSource throws and leaves the
                                        // brush null.
                                        if (item.ImageSource.Contains("file:///"))
                                        {
                                            imageFilesLocationStr = item.ImageSource.Replace("file:///", "");
                                        }
                                        else
                                        {
                                            imageFilesLocationStr = item.ImageSource;
                                        }

                                        game.LGBrush = CalculateIconColorInsideClass(imageFilesLocationStr);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    // When the icon file is gone, both the image and the colour
                                    // fall back to Default_ImageSource.
                                    try
                                    {
                                        game.GameIconImage = new BitmapImage(new Uri(item.Default_ImageSource));

                                        if (item.Default_ImageSource.Contains("file:///"))
                                        {
                                            imageFilesLocationStr = item.Default_ImageSource.Replace("file:///", "");
                                        }
                                        else
                                        {
                                            imageFilesLocationStr = item.Default_ImageSource;
                                        }

                                        game.LGBrush = CalculateIconColorInsideClass(imageFilesLocationStr);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    game.GameIconImage = new BitmapImage(new Uri(item.Default_ImageSource));

                                    if (item.Default_ImageSource.Contains("file:///"))
                                    {
                                        imageFilesLocationStr = item.Default_ImageSource.Replace("file:///", "");
                                    }
                                    else
                                    {
                                        imageFilesLocationStr = item.Default_ImageSource;
                                    }

                                    game.LGBrush = CalculateIconColorInsideClass(imageFilesLocationStr);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (game.GameBGImage != null)
                            {
                                if (!File.Exists(Uri.UnescapeDataString(game.GameBGImage.UriSource.AbsolutePath)))
                                {
                                    try
                                    {
                                        game.GameBGImage = new BitmapImage(new Uri(item.Default_BgImageSource));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    game.GameBGImage = new BitmapImage(new Uri(item.Default_BgImageSource));
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // An entry with a missing file is dropped only when its path ends in
                            // ".exe". Any other launch target, such as a URI, is kept even though
                            // no file exists. A null path throws and the entry is logged and
                            // skipped.
                            if (File.Exists(game.FileExecutionPath))
                            {
                                items.Add(game);
                            }
                            else if (!game.FileExecutionPath.EndsWith(".exe"))
                            {
                                items.Add(game);
                            }
                        }
                        catch (Exception e)
                        {
                            if (DataCenter.myUc1 != null)
                            {
                                DataCenter.myUc1.LoggerToFile.WriteAsync("New AddGameItem failed: " + e.Message);
                            }
                        }
                    }
                    else
                    {
                        isExist = false;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Calculates the dominant color from an image and generates a LinearGradientBrush based on the color data.
        /// </summary>
        /// <remarks>This method analyzes an image to extract the most prominent color by grouping
        /// similar colors within defined intervals. It then creates a gradient effect using the most frequent color
        /// data.</remarks>
        /// <param name="imagePath">The file path of the image from which to extract color data.</param>
        /// <returns>LinearGradientBrush, a gradient brush constructed from the most prominent color and its variations found in
        /// the specified image.</returns>
        private static LinearGradientBrush CalculateIconColorInsideClass(string imagePath)
        {
            // Every pixel is stored, so memory grows with width times height. Alpha is ignored, so
            // fully transparent pixels count by their RGB values.
            List<Tuple<int, int, int>> rgbs = new List<Tuple<int, int, int>>();
            using (Bitmap bitmap = new Bitmap(imagePath))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        System.Drawing.Color pixel = bitmap.GetPixel(x, y);

                        rgbs.Add(Tuple.Create<int, int, int>(pixel.R, pixel.G, pixel.B));
                    }
                }
            }

            // Each channel is floored to a multiple of 20. For example, (205, 47, 19) falls in the
            // bucket (200, 40, 0). The five largest buckets are kept, with the most frequent
            // first.
            var rgbData = rgbs
              .GroupBy(x => new { R = (x.Item1 / 20 * 20), G = (x.Item2 / 20 * 20), B = (x.Item3 / 20 * 20) })
              .OrderByDescending(g => g.Count())
              .Take(5);

            List<Tuple<int, int, int, int>> rgbCounts = new List<Tuple<int, int, int, int>>();

            foreach (var data in rgbData)
            {
                int count = data.Count();

                int r = data.Key.R;
                int g = data.Key.G;
                int b = data.Key.B;

                var rgbData1 = Tuple.Create<int, int, int, int>(count, r, g, b);
                rgbCounts.Add(rgbData1);
            }

            LinearGradientBrush gb = new LinearGradientBrush();
            gb.StartPoint = new System.Windows.Point(0, 0);
            gb.EndPoint = new System.Windows.Point(0, 1);

            double d = 0.8;
            int totalCount = 0;

            // Adds up the counts of buckets 2 to 5, leaving out the top bucket.
            for (int i = 1; i <= rgbCounts.Count - 1; i++)
            {
                totalCount += rgbCounts[i].Item1;
            }

            // The top bucket is used only when it holds more pixels than the other four together.
            // Otherwise the second bucket is used. With a single bucket the total is 0, so the top
            // bucket always wins. A single-colour image never reaches index 1.
            if (rgbCounts[0].Item1 > totalCount)
            {
                gb.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, Convert.ToByte(rgbCounts[0].Item2), Convert.ToByte(rgbCounts[0].Item3), Convert.ToByte(rgbCounts[0].Item4)), 0));
                // The bottom stop is the same colour scaled to 0.8. Bucket (200, 40, 0) becomes
                // (160, 32, 0). Convert.ToByte rounds the doubles, and the largest bucket, 240,
                // only reaches 192, so nothing overflows.
                gb.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, Convert.ToByte(rgbCounts[0].Item2 * d), Convert.ToByte(rgbCounts[0].Item3 * d), Convert.ToByte(rgbCounts[0].Item4 * d)), 1));
            }
            else
            {
                gb.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, Convert.ToByte(rgbCounts[1].Item2), Convert.ToByte(rgbCounts[1].Item3), Convert.ToByte(rgbCounts[1].Item4)), 0));
                gb.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(255, Convert.ToByte(rgbCounts[1].Item2 * d), Convert.ToByte(rgbCounts[1].Item3 * d), Convert.ToByte(rgbCounts[1].Item4 * d)), 1));
            }

            return gb;
        }
    }
}
