/*
 * Appends timestamped lines to a text file under the user's LocalApplicationData folder. A static
 * semaphore lets only one write run at a time across all Logger instances. Before each write, a
 * file larger than the size limit is renamed to a timestamped backup, so the next append starts a
 * new file.
 */
using System.Diagnostics;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace UC_GameLibrary
{
    public class Logger
    {
        private readonly string logDirectory;
        private readonly string logFilePath;
        private readonly long maxFileSizeBytes; // 自动轮转阈值（可选）
        private readonly string mCallerName;

        public Logger(
            string folderName = "MyAppLogs",
            string fileName = "log.txt",
            long maxFileSizeBytes = 10 * 1024 * 1024) // 10MB
        {
            logDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                folderName);

            logFilePath = Path.Combine(logDirectory, fileName);
            this.maxFileSizeBytes = maxFileSizeBytes;
            try
            {
                // 方法1: 获取当前程序集名称
                AssemblyName an = Assembly.GetExecutingAssembly().GetName();
                // The caller tag becomes the assembly name plus the file version of
                // UC_GameLibrary.dll found beside the executing assembly. Any failure leaves the
                // tag empty instead of throwing.
                mCallerName = an.Name.Replace("PELRAVEL ", "");

                // 读取程序集所在目录下 UC_GameLibrary.dll 的版本号
                string dllpath = Assembly.GetExecutingAssembly().Location;
                string Apps_path = System.IO.Path.GetDirectoryName(dllpath);//这个目录可以拼接字符串了，得到完整路径
                FileVersionInfo myFileVersionInfo;

                string filepath = System.IO.Path.Combine(Apps_path, "UC_GameLibrary.dll");
                myFileVersionInfo = FileVersionInfo.GetVersionInfo(filepath);
                mCallerName = mCallerName + " " + myFileVersionInfo.FileVersion;
            }
            catch
            {
                mCallerName = ""; 
            }

            // This call is outside the try, so if the directory cannot be created the constructor
            // throws.
            Directory.CreateDirectory(logDirectory);
        }

        public async Task WriteAsync(string message)
        {
            // 等待信号量（异步等待，不阻塞线程）
            await _writeLock.WaitAsync();
            try
            {
                await RotateIfNeededAsync();

                // Each entry has the form "[yyyy-MM-dd HH:mm:ss][tag] message" followed by a
                // newline.
                string logContent = $@"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}][{mCallerName}] {message}{Environment.NewLine}";
                using (var fs = new FileStream(
                    logFilePath, FileMode.Append, FileAccess.Write,
                    FileShare.None,  // 无其他进程访问
                    bufferSize: 4096,
                    useAsync: true))  // 启用异步 I/O
                using (var writer = new StreamWriter(fs, Encoding.UTF8))
                {
                    await writer.WriteAsync(logContent);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _writeLock.Release(); // 必须释放！
            }
        }

        private async Task RotateIfNeededAsync()
        {
            await Task.Run(bw);
        }

        /// <summary>
        /// The semaphore is static, so it serializes writes from every Logger instance, even those
        /// writing to different files.
        /// </summary>
        private static readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        void bw()
        {
            try {
                if (File.Exists(logFilePath))
                {
                    var fileInfo = new FileInfo(logFilePath);
                    // Only a file strictly larger than the limit is rotated. The backup always
                    // uses the "log_" prefix with a second-resolution timestamp, whatever fileName
                    // was configured. A second rotation within the same second fails on the
                    // existing name, and that failure is swallowed.
                    if (fileInfo.Length > maxFileSizeBytes)
                    {
                        string backupName = $"log_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                        string backupPath = Path.Combine(logDirectory, backupName);
                        File.Move(logFilePath, backupPath);
                    }
                }
            } 
            catch (Exception)
            {
                // 轮转失败不应影响主流程
            }
        }


    }
}
