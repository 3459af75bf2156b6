using System;
using System.IO;
using System.Runtime.InteropServices;

namespace KnownFolderPaths
{
    public enum KnownFolder
    {
        Downloads
    }

    // The shell's known folders (SHGetKnownFolderPath), which Environment.SpecialFolder lacks.
    public static class KnownFolders
    {
        private static readonly Guid[] Guids = { new Guid("374DE290-123F-4565-9164-39C4925E467B") };

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        public static string GetPath(KnownFolder knownFolder)
        {
            try
            {
                if (SHGetKnownFolderPath(Guids[(int)knownFolder], 0, IntPtr.Zero, out string path) == 0)
                    return path;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No Windows shell (Mono on Linux): the folder of that name in the user's home.
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), knownFolder.ToString());
        }
    }
}
