/*
 * Looks up a game's splash image by its icon hash in a launcher's binary configuration cache, then
 * copies the image into a local game library folder and returns the copy's path. The whole cache
 * file is read as text with unprintable bytes masked. The hash is located, and a window of up to
 * 2000 characters around it is searched for a "splash_image" entry naming a 32-hex-digit jpg or
 * png. A missing file, no match or any exception gives null, while a failed copy gives an empty
 * string.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace API_GameLibrary
{
    public static class UbisoftPerfectrDecoder
    {
        public static string GetSplashImageByIconHash(string iconHash)
        {
            string cachePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Ubisoft Game Launcher\cache\configuration\configurations");

            if (!File.Exists(cachePath)) return null;

            try
            {
                byte[] allBytes = File.ReadAllBytes(cachePath);
                StringBuilder sb = new StringBuilder(allBytes.Length);

                foreach (byte b in allBytes)
                {
                    // One char per byte keeps text offsets equal to byte offsets; newlines also
                    // become '_', so the regex '.' can span the whole window.
                    sb.Append((b >= 32 && b <= 126) ? (char)b : '_');
                }

                string text = sb.ToString();

                // A null hash makes IndexOf throw, which the empty catch turns into null.
                int hashIndex = text.IndexOf(iconHash, StringComparison.OrdinalIgnoreCase);
                if (hashIndex != -1)
                {
                    int chunkRadius = 1000;
                    // Example: hashIndex 5000 gives the window 4000–5999; hashIndex 300 starts at
                    // 0. Length is clipped at the end of the text.
                    int chunkStart = Math.Max(0, hashIndex - chunkRadius);
                    int chunkLength = Math.Min(text.Length - chunkStart, chunkRadius * 2);
                    string localChunk = text.Substring(chunkStart, chunkLength);

                    // Lazy matching takes the first hex file name after the first "splash_image"
                    // in the window, which may come before the hash itself.
                    string splashPattern = @"splash_image.*?([a-fA-F0-9]{32}\.(?:jpg|png))";
                    Match splashMatch = Regex.Match(localChunk, splashPattern);

                    if (splashMatch.Success)
                    {
                        string splashFileName = splashMatch.Groups[1].Value;
                        string fullStaticPath = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            @"Ubisoft\Ubisoft Game Launcher\cache\assets",
                            splashFileName);

                        // The name is used only if the asset file actually exists in the
                        // launcher's asset cache.
                        if (File.Exists(fullStaticPath))
                        {
                            // 回傳之前，先把圖片拷貝到遊戲庫的指定目錄中
                            fullStaticPath = CopyToGameLibraryDirectory(fullStaticPath, splashFileName);
                            // Returns an empty string, not null, when the copy fails and no
                            // earlier copy exists.
                            return fullStaticPath;
                        }
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        // 底層複製方法
        private static string CopyToGameLibraryDirectory(string bgLocation, string displayName)
        {
            // Empty string is the failure value; fileSecondName stays empty until the target path
            // is built.
            string result = "";
            string fileSecondName = "";

            // 1. 拼裝目標資料夾
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Target folder under common application data, built by string concatenation.
            string mainPath = commonAppData + @"\MSI\NormeLor\Game Library\Icon";

            try
            {
                // 2. 判斷原始圖片是否有效存在
                if (!File.Exists(bgLocation))
                    return result;

                // 3. 確保目標資料夾存在（如果沒有，就地建立）
                if (!Directory.Exists(mainPath))
                {
                    Directory.CreateDirectory(mainPath);
                }

                // 4. 抓取原始圖片名稱 (例如: 45420994249b1e3e61e97ee7d7b81031.jpg)
                string originalFileName = Path.GetFileName(bgLocation);

                // 5. 拼裝複製後的目標完整路徑
                fileSecondName = Path.Combine(mainPath, originalFileName);

                // 6. 同步檢測：如果目標資料夾下沒有這張圖，或是原始圖片更新過，才執行複製
                if (!File.Exists(fileSecondName) || File.GetLastWriteTimeUtc(bgLocation) != File.GetLastWriteTimeUtc(fileSecondName))
                {
                    // Copies when the target is missing or either UTC write time differs;
                    // overwrite replaces the stale copy.
                    File.Copy(bgLocation, fileSecondName, true);
                    result = fileSecondName;
                }
                else
                {
                    result = fileSecondName;
                }

                return result;
            }
            catch (Exception)
            {
                // 如果複製失敗，但目標圖片已存在，則回傳目標路徑
                if (File.Exists(fileSecondName))
                {
                    // If the failure came before the target path was set, File.Exists("") is false
                    // and "" is returned.
                    result = fileSecondName;
                }
                return result;
            }
        }
    }
}
