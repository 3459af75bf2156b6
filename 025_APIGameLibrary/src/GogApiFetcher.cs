/*
 * Queries the public GOG products endpoint for one game id and extracts a background URL and a
 * logo URL from its "images" object. Protocol-relative URLs are given an https: prefix. A blank
 * id, any request or parse exception, or a response without "images" all yield (null, null), so
 * callers only need to check for null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace API_GameLibrary
{
    public class GogApiFetcher
    {
        /// <summary>
        /// One client is shared by every call, with the default timeout.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// 向官方 GOG API 抓取背景大圖與清晰遊戲 Logo
        /// </summary>
        public static async Task<(string iconBg, string iconLogo)> GetImagesByGameIdAsync(string gameId)
        {
            if (string.IsNullOrWhiteSpace(gameId))
                return (null, null);

            string apiUrl = $"https://api.gog.com/products/{gameId}";

            try
            {
                string response = await _httpClient.GetStringAsync(apiUrl);
                var jsonObj = JObject.Parse(response);

                var imagesNode = jsonObj["images"];
                if (imagesNode != null)
                {
                    string bg = NormalizeGogUrl(imagesNode["background"]?.ToString());
                    // Uses "logo2x" when that key is present and falls back to "logo" otherwise;
                    // either URL may still be null.
                    string logo = NormalizeGogUrl(imagesNode["logo2x"]?.ToString() ?? imagesNode["logo"]?.ToString());

                    return (bg, logo);
                }
            }
            catch
            {
                // API 異常（如 404 或網路錯誤），靜默略過
            }

            // Reached when the id is blank, when "images" is absent, or after a swallowed
            // exception.
            return (null, null);
        }

        /// <summary>
        /// 標準化 GOG 影像網址 (補上 https: 協定前綴)
        /// </summary>
        private static string NormalizeGogUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;

            if (url.StartsWith("//"))
                return "https:" + url;

            return url;
        }
    }
}
