using System;
using System.Windows;

namespace UC_Dynamic
{
    /// <summary>
    /// Language and colour switching of the screens that merge a "Resx_Lang_&lt;culture&gt;.xaml"
    /// string dictionary and a "Resx_Skin_&lt;theme&gt;.xaml" colour dictionary (SharedData.Localization's names).
    /// </summary>
    public static partial class C_Localization
    {
        const string LanguageKeyword = "Resx_Lang_";
        const string SkinKeyword = "Resx_Skin_";

        /// <summary>The language dictionary of the current UI culture, as SharedData names it ("Resx_Lang_en-US").</summary>
        public static string GetCurrentUILanguageResourceName()
        {
            return SharedData.Localization.GetCurrentUILanguageResourceName();
        }

        /// <summary>The same name, for the AI Engine Lite window that runs outside the main program.</summary>
        public static string GetCurrentUILanguageResourceNameLite()
        {
            return GetCurrentUILanguageResourceName();
        }

        public static void ChangeToSelectedLanguage(string languageName, FrameworkElement frameworkElement)
        {
            ReplaceDictionary(LanguageKeyword, languageName, frameworkElement);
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
