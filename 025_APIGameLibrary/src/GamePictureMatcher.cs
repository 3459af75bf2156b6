/*
 * Decides whether an image file name belongs to a game title by keyword overlap. The title is
 * lowercased, every character other than an ASCII letter or digit becomes a space, and it is split
 * into words with filler words removed. The picture name is lowercased and stripped down to
 * letters and digits. The result is true when at least 66% of the kept words appear as substrings
 * of that stripped name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace API_GameLibrary
{
    public class GamePictureMatcher
    {
        // 遊戲名稱雜訊過濾清單
        private static readonly HashSet<string> StopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "the", "of", "and", "a", "an", "in", "on", "for", "with",
            "edition", "definitive", "goty", "deluxe", "premium", "standard",
            "game", "year"
        };

        /// <summary>
        /// 極致淨化關鍵字匹配演算法
        /// </summary>
        public static bool IsKeywordMatch(string gameTitle, string pictureName)
        {
            if (string.IsNullOrEmpty(gameTitle) || string.IsNullOrEmpty(pictureName))
                return false;

            // 1. 圖片檔名移除所有特殊符號與空白
            string cleanPic = Regex.Replace(pictureName.ToLowerInvariant(), @"[^a-z0-9]", "");

            // 2. 遊戲名字分解成詞彙，並濾除虛詞
            var rawKeywords = Regex.Replace(gameTitle.ToLowerInvariant(), @"[^a-z0-9\s]", " ")
                                   .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Example: "The Witcher 3: Wild Hunt" keeps witcher, 3, wild and hunt;
            // "witcher3_wildhunt.jpg" becomes "witcher3wildhuntjpg", so all 4 match. Matching is
            // by substring, so a short word such as "3" matches any 3 in the name.
            var gameKeywords = rawKeywords.Where(k => !StopWords.Contains(k)).ToList();

            // Titles made only of filler words or non-ASCII text leave no keywords; returning here
            // also avoids a division by zero.
            if (gameKeywords.Count == 0) return false;

            // 3. 統計命中率
            int matchCount = gameKeywords.Count(keyword => cleanPic.Contains(keyword));

            // 4. 決策規則：只要命中率 >= 66% (如 3 個字命中 2 個以上)，即判定為一致
            return (double)matchCount / gameKeywords.Count >= 0.66;
        }
    }
}
