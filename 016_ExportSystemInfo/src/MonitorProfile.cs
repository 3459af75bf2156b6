using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UC_Main
{
    /// <summary>The colour profile (ICC) that the primary display uses, which names its True Color mode.</summary>
    public static class MonitorProfile
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetICMProfile(IntPtr hdc, ref uint lpcbName, StringBuilder lpszFilename);

        /// <summary>The profile's file name without its extension, e.g. "sRGB Color Space Profile".</summary>
        public static string GetMonitorProfile()
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            try
            {
                uint size = 260;
                StringBuilder path = new StringBuilder((int)size);
                if (!GetICMProfile(hdc, ref size, path))
                    throw new InvalidOperationException("The display has no colour profile.");
                return Path.GetFileNameWithoutExtension(path.ToString());
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
            }
        }
    }
}
