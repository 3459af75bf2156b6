using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace NormeLor
{
    /// <summary>
    /// Reads two identities for the current process, the package app user model ID and any
    /// explicitly set one, and formats them for diagnostics.
    /// </summary>
    public static class AppIdChecker
    {
        // 引入必要的 API
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern int GetApplicationUserModelId(IntPtr hProcess, ref uint applicationUserModelIdLength, IntPtr applicationUserModelId);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GetCurrentProcessExplicitAppUserModelID([Out] out IntPtr AppID);

        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Never throws: any failure while building the report comes back as the returned text
        /// instead.
        /// </summary>
        public static string ShowDiagnostics(bool showMessageBox)
        {
            try
            {
                // 1. 取得系統分配的真實 ID (Package User Model ID)
                string pkgId = GetPackageAUMID_Safe();

                // 2. 取得程式強制設定的 ID (Explicit User Model ID)
                string explicitId = GetExplicitAUMID_Safe();

                string msg = "";
                msg += "--- 系統分配的 Package ID (MSIX) ---\n";
                
                if (string.IsNullOrEmpty(pkgId))
                {
                    msg += "未偵測到 (非 UWP 環境或讀取失敗)\n"; 
                }
                else
                {
                    msg += $"ID: {pkgId}\n";
                }

                msg += "\n--- 顯式設定的 ID (Explicit AUMID) ---\n";
                // Only null means no explicit ID here; the reader returns null both when none is
                // set and when the call fails.
                if (explicitId == null)
                {
                    msg += "無 (正常，無程式碼干擾)\n"; 
                }
                else
                {
                    msg += $"警告！偵測到顯式 ID: {explicitId}\n這是導致圖示分離的主因。\n";
                }

                if (showMessageBox)
                {
                    MessageBox.Show(msg, "AppID 診斷 (安全模式)"); 
                }
                
                // The returned text is the same report with a separator line appended, whether or
                // not the box was shown.
                string diag = msg;
                diag += "------------------------------------";

                return diag;
            }
            catch (Exception ex)
            {
                return "診斷工具發生錯誤: " + ex.Message;
            }
        }

        
        /// <summary>
        /// Returns null when the process has no package identity, the size probe reports zero, or
        /// the second call fails.
        /// </summary>
        private static string GetPackageAUMID_Safe()
        {
            try
            {
                uint bufferSize = 0;
                IntPtr hProcess = Process.GetCurrentProcess().Handle;

                // The first call passes no buffer only to learn the required length in characters,
                // written into bufferSize.
                GetApplicationUserModelId(hProcess, ref bufferSize, IntPtr.Zero);

                if (bufferSize <= 0) return null;

                // The length is in UTF-16 characters, so it is doubled to get bytes; for example
                // 40 characters needs 80 bytes.
                IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize * 2); 
                try
                {
                    int result = GetApplicationUserModelId(hProcess, ref bufferSize, buffer);
                    if (result == ERROR_SUCCESS)
                    {
                        return Marshal.PtrToStringUni(buffer);
                    }
                }
                finally
                {
                    // Freed in finally so the unmanaged buffer is released even when the second
                    // call fails.
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch { }
            return null;
        }

        // 使用 shell32.dll 的方法
        private static string GetExplicitAUMID_Safe()
        {
            try
            {
                IntPtr pAppId = IntPtr.Zero;
                int result = GetCurrentProcessExplicitAppUserModelID(out pAppId);

                // 0 (S_OK) 代表有設定
                if (result == 0 && pAppId != IntPtr.Zero)
                {
                    string appId = Marshal.PtrToStringUni(pAppId);
                    // The string is copied to managed memory first, because the shell allocates it
                    // with the COM allocator and it must be freed with the matching call.
                    Marshal.FreeCoTaskMem(pAppId); // 釋放 COM 記憶體
                    return appId;
                }
            }
            catch { }
            return null; // 沒設定或讀不到都回傳 null
        }
    }
}
