using System;
using System.IO;
using System.Linq;

namespace UC_MediaGallery
{
    /// <summary>
    /// The captures the gallery shows: the pictures and videos of the Game Bar Captures folder,
    /// newest first.
    /// </summary>
    public static class MediaFiles
    {
        static readonly string[] MediaExtensions = { ".png", ".jpg", ".jpeg", ".jxr", ".gif", ".mp4" };

        public static string CapturesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "Captures"); }
        }

        public static string[] GetMediaFiles(string folder)
        {
            if (!Directory.Exists(folder)) return new string[0];
            return new DirectoryInfo(folder).GetFiles()
                .Where(f => MediaExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTime)
                .Select(f => f.FullName)
                .ToArray();
        }
    }
}
