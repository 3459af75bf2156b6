/*
 * Reads and writes key-value pairs in INI files kept in DataCenter.Path_Profile, using the Win32
 * private-profile functions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Class_API
{
    public class Class_INI
    {
        public string path;

        private const UInt32 INFINITE = 0xFFFFFFFF;
        private const UInt32 WAIT_ABANDONED = 0x00000080;
        private const uint WAIT_OBJECT_0 = 0x00000000;
        private const uint WAIT_TIMEOUT = 0x00000102;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll")]
        private static extern bool ReleaseMutex(IntPtr hMutex);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);

        /// <summary>
        /// Creates the profile folder if it is missing, so every INI name, such as "Profile_2.cfg",
        /// resolves inside it; the file itself is not created here.
        /// </summary>
        public Class_INI(string INIPath)
        {
            string tmp = API_MysticLight.DataCenter.Path_Profile;

            if (!System.IO.Directory.Exists(tmp))
            {
                System.IO.Directory.CreateDirectory(tmp);
            }
            path = tmp + "\\" + INIPath;
        }

        /// <summary>
        /// Win32 creates the file on the first write if it does not exist yet.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Values longer than the 10240-character buffer come back truncated.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(10240);
            GetPrivateProfileString(Section, Key, "", temp, 10240, this.path);
            return temp.ToString();

        }
        /// <summary>
        /// Win32 is given an empty default, and DefaultValue is substituted only when the result is
        /// empty, so a key that is present but blank also yields DefaultValue.
        /// </summary>
        public string IniReadValue(string Section, string Key, string DefaultValue)
        {
            StringBuilder temp = null;

            try
            {
                temp = new StringBuilder(10240);
                GetPrivateProfileString(Section, Key, "", temp, 10240, this.path);
                return (temp.Length > 0 ? temp.ToString() : DefaultValue);
            }
            catch
            {
                return String.Empty;
            }
        }
    }
}
