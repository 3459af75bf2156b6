/*
 * Downloads images into a shared cache folder under common application data, naming each file
 * gameId_type.ext and reusing any file that already exists. Before a download it waits until the
 * OS reports an available network. A TaskCompletionSource shared under a lock holds waiting
 * callers and is completed by the NetworkAvailabilityChanged handler registered in the static
 * constructor. Download failures return null, and DownloadGameAssetsAsync fetches a background and
 * a logo at the same time.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace API_GameLibrary
{
    public class GogImageCacheManager
    {
        /// <summary>
        /// A timeout surfaces as TaskCanceledException and is caught in the download method.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private static readonly string CacheDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"PELRAVEL\NormeLor\Game Library\Icon");

        /// <summary>
        /// Pending network wait shared by all callers; replaced once completed so that a later
        /// outage gets a fresh, unfinished task.
        /// </summary>
        private static TaskCompletionSource<bool> _networkWaitTcs;
        private static readonly object _lockObj = new object();

        static GogImageCacheManager()
        {
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                lock (_lockObj)
                {
                    // TrySetResult tolerates repeated availability events; the reference is null
                    // if nobody has waited yet.
                    _networkWaitTcs?.TrySetResult(true);
                }
            }
        }

        private static Task WaitForNetworkAsync()
        {
            lock (_lockObj)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    return Task.CompletedTask;
                }

                // Concurrent callers during the same outage reuse one task and all resume on the
                // same event.
                if (_networkWaitTcs == null || _networkWaitTcs.Task.IsCompleted)
                {
                    _networkWaitTcs = new TaskCompletionSource<bool>();
                }
                return _networkWaitTcs.Task;
            }
        }

        public static async Task<string> DownloadAndCacheImageWithEventAsync(string imageUrl, string gameId, string imageType)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
                return null;

            if (!Directory.Exists(CacheDirectory))
                Directory.CreateDirectory(CacheDirectory);

            // The query string is not part of AbsolutePath, so ".../a.png?x=1" gives ".png". A
            // relative or malformed URL throws here, before the try block, and the exception
            // reaches the caller.
            string extension = Path.GetExtension(new Uri(imageUrl).AbsolutePath);
            if (string.IsNullOrEmpty(extension)) extension = ".jpg";

            // Example: gameId "123", type "bg", ".jpg" gives "123_bg.jpg"; an existing file is
            // returned without comparing it to the URL.
            string localFileName = $"{gameId}_{imageType}{extension}";
            string localFilePath = Path.Combine(CacheDirectory, localFileName);

            if (File.Exists(localFilePath))
                return localFilePath;

            // No timeout: this waits as long as the OS reports no network.
            await WaitForNetworkAsync();

            try
            {
                byte[] imageBytes = await _httpClient.GetByteArrayAsync(imageUrl);
                // The file is written only after the whole body has arrived, so a failed download
                // leaves no partial file.
                File.WriteAllBytes(localFilePath, imageBytes);
                return localFilePath;
            }
            catch (HttpRequestException)
            {
                // 伺服器回傳錯誤（如 404），靜默略過
                return null;
            }
            catch (TaskCanceledException)
            {
                // 網路超時/斷線，靜默略過
                return null;
            }
            catch (Exception)
            {
                // 處理其他未知的檔案 IO 錯誤
                return null;
            }
        }

        public static async Task<(string bg, string logo)> DownloadGameAssetsAsync(string bgUrl, string logoUrl, string gameId)
        {
            // Both tasks start before any await, so the two downloads run concurrently; a blank
            // URL finishes at once with null.
            var downloadBg = DownloadAndCacheImageWithEventAsync(bgUrl, gameId, "bg");
            var downloadLogo = DownloadAndCacheImageWithEventAsync(logoUrl, gameId, "logo");

            await Task.WhenAll(downloadBg, downloadLogo);

            // Result does not block here because WhenAll has already completed.
            return (downloadBg.Result, downloadLogo.Result);
        }
    }
}
