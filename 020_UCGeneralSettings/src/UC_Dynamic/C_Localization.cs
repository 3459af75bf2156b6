using System;
using System.Globalization;
using System.Windows;

namespace UC_Dynamic
{
    /// <summary>
    /// Language and colour switching of the screens that merge a "Lang_&lt;name&gt;.xaml" string
    /// dictionary and a "Resx_Skin_&lt;theme&gt;.xaml" colour dictionary.
    /// </summary>
    public static partial class C_Localization
    {
        const string LanguageKeyword = "Lang_";
        const string SkinKeyword = "Resx_Skin_";

        /// <summary>
        /// The name of the string dictionary for the current UI culture (Localization's LCID list;
        /// any other culture is English).
        /// </summary>
        public static string GetCurrentUILanguageResourceName()
        {
            switch (CultureInfo.CurrentUICulture.LCID)
            {
                case 1028: return "TW";
                case 1031: return "DE";
                case 1036: return "FR";
                case 1040: return "IT";
                case 1041: return "JA";
                case 1042: return "KO";
                case 1043: return "NL";
                case 1045: return "PL";
                case 1049: return "RU";
                case 1055: return "TR";
                case 2052: return "CN";
                case 2070: return "PT";
                case 3082: return "ES";
                default: return "EN";
            }
        }

        /// <summary>The same name, for the AI Engine Lite window that runs outside the main program.</summary>
        public static string GetCurrentUILanguageResourceNameLite()
        {
            return GetCurrentUILanguageResourceName();
        }

        public static void ChangeToSelectedLanguage(string languageName, FrameworkElement frameworkElement)
        {
            ReplaceDictionary(LanguageKeyword, LanguageKeyword + languageName, frameworkElement);
        }

        /// <summary>LayoutIndex is a SharedData.API.CustomTheme value.</summary>
        public static void ChangeUI_Color(int LayoutIndex, FrameworkElement frameworkElement)
        {
            ReplaceDictionary(SkinKeyword, SkinKeyword + (SharedData.API.CustomTheme)LayoutIndex, frameworkElement);
        }

        /// <summary>The Lite window's theme: 1 light, 2 dark, 3 dark with Ukiyoe.</summary>
        public static void ChangeUI_Color_S(int theme, FrameworkElement frameworkElement)
        {
            ReplaceDictionary(SkinKeyword, SkinKeyword + theme, frameworkElement);
        }

        /// <summary>
        /// Repoints every merged dictionary whose file name starts with the keyword to newName;
        /// an element without such a dictionary is left as it is.
        /// </summary>
        static void ReplaceDictionary(string keyword, string newName, FrameworkElement frameworkElement)
        {
            try
            {
                foreach (ResourceDictionary resource in frameworkElement.Resources.MergedDictionaries)
                {
                    if (resource.Source == null)
                        continue;
                    string source = resource.Source.OriginalString;
                    int index = source.LastIndexOf(keyword, StringComparison.Ordinal);
                    if (index < 0)
                        continue;
                    resource.Source = new Uri(source.Substring(0, index) + newName + ".xaml", resource.Source.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Change resource dictionary failed. " + ex.Message);
            }
        }
    }
}
