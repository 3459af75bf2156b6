using System;
using System.Globalization;
using System.Windows;

namespace SharedData
{
    /// <summary>
    /// Swaps the merged dictionaries of a window or control: the language dictionary
    /// (Resx_Lang_&lt;culture&gt;) and the skin dictionary (Resx_Skin_&lt;theme&gt;).
    /// </summary>
    public static partial class Localization
    {
        const string LanguagePrefix = "Resx_Lang_";
        const string DefaultLanguage = "en-US";

        /// <summary>The language dictionary name of an LCID; an LCID not listed gives English.</summary>
        static string GetLanguageResourceName(uint LCID)
        {
            switch (LCID)
            {
                case 1028: return LanguagePrefix + "zh-TW";
                case 1031: return LanguagePrefix + "de";
                case 1036: return LanguagePrefix + "fr";
                case 1040: return LanguagePrefix + "it";
                case 1041: return LanguagePrefix + "ja";
                case 1042: return LanguagePrefix + "ko";
                case 1043: return LanguagePrefix + "nl";
                case 1045: return LanguagePrefix + "pl";
                case 1049: return LanguagePrefix + "ru";
                case 1055: return LanguagePrefix + "tr";
                case 2052: return LanguagePrefix + "zh-CN";
                case 2070: return LanguagePrefix + "pt";
                case 3082: return LanguagePrefix + "es";
                default: return LanguagePrefix + DefaultLanguage;
            }
        }

        public static string GetCurrentUILanguageResourceName()
        {
            return GetLanguageResourceName((uint)CultureInfo.CurrentUICulture.LCID);
        }

        public static void ChangeToCurrentUILanguage(FrameworkElement frameworkElement)
        {
            ChangeToSelectedLanguage(frameworkElement, (uint)CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>Points the element's language dictionary at the one of the LCID.</summary>
        public static void ChangeToSelectedLanguage(FrameworkElement frameworkElement, uint LCID)
        {
            string newName = GetLanguageResourceName(LCID);
            foreach (ResourceDictionary dictionary in frameworkElement.Resources.MergedDictionaries)
            {
                if (dictionary.Source == null) continue;
                string source = dictionary.Source.OriginalString;
                int start = source.IndexOf(LanguagePrefix, StringComparison.Ordinal);
                if (start < 0) continue;
                int end = source.LastIndexOf(".xaml", StringComparison.OrdinalIgnoreCase);
                if (end < start) end = source.Length;
                string oldName = source.Substring(start, end - start);
                if (oldName != newName)
                    dictionary.Source = new Uri(source.Substring(0, start) + newName + source.Substring(end), UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>Points every merged dictionary whose source names the old layout at the new one.</summary>
        public static void ChangeToSelectedLayout(string oldLayout, string newLayout, FrameworkElement frameworkElement)
        {
            if (string.IsNullOrEmpty(oldLayout) || oldLayout == newLayout) return;
            foreach (ResourceDictionary dictionary in frameworkElement.Resources.MergedDictionaries)
            {
                if (dictionary.Source != null && dictionary.Source.OriginalString.Contains(oldLayout))
                    dictionary.Source = new Uri(dictionary.Source.OriginalString.Replace(oldLayout, newLayout), UriKind.RelativeOrAbsolute);
            }
        }
    }
}
