using System;
using System.IO;

namespace Class_API
{
    /// <summary>
    /// Appends timestamped lines to a single log file. Once it passes Log_MaxSize the file is
    /// deleted and starts over, so no history is kept.
    /// </summary>
    public class Class_Log
    {
        private string Path_Log_File = string.Empty;
        /// <summary>
        /// 5242880 = 5 * 1024 * 1024 bytes.
        /// </summary>
        private int Log_MaxSize = 5242880; //5MB

        /// <summary>
        /// 記錄訊息至紀錄檔
        /// </summary>
        public Class_Log(string _Path_Log_File)
        {
            Path_Log_File = _Path_Log_File;
        }

        /// <summary>
        /// 列印訊息到Log檔
        /// </summary>
        /// <param name="Content">log內容</param>
        public void Print(string Content)
        {
            //Create folder if it doesn't exist
            if (!Directory.Exists(Directory.GetParent(Path_Log_File).FullName))
            {
                Directory.CreateDirectory(Directory.GetParent(Path_Log_File).FullName);
            }

            //Remove the old log file if it's size become too long.
            if (File.Exists(Path_Log_File))
            {
                // The size check runs before each write, so the file can grow one line past 5 MB
                // before it is removed.
                FileInfo FileInfo = new FileInfo(Path_Log_File);

                //If log file size bigger than maximum size , delete it.
                if (FileInfo.Length > Log_MaxSize)
                {
                    // A failed delete is ignored and the next write simply appends to the large
                    // file.
                    try
                    {
                        File.Delete(Path_Log_File);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // Write failures are swallowed so that logging never throws into the caller.
            try
            {
                using (var Log_Writer = new StreamWriter(Path_Log_File, true))
                {
                    Log_Writer.WriteLine(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss:fff tt") + "        " + Content + "\r");
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
