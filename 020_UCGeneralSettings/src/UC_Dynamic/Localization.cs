using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace UC_Dynamic
{
    /// <summary>
    /// Swaps the merged language dictionary of a WPF element according to a Windows LCID; any LCID
    /// not listed falls back to English.
    /// </summary>
    public static class Localization
    {
        const string ResxFileBaseName = "Resource_";
        const string DefaultLanguageResource = "Resource_en-US";

        /// <summary>
        /// Changes the form's language to the selected language.
        /// </summary>
        /// <param name="LCID">The selected language code.</param>
        public static void ChangeToSelectedLanguage(System.Windows.FrameworkElement frameworkElement ,uint LCID)
        {
            string selectedResourceFileName = ""; //To be used in ReplaceResourcesFile()

            //Select the appropriate resource file based on your chosen language 
            switch (LCID)
            {
                case 1028: //Chinese Traditional (Taiwan)
                    selectedResourceFileName = "Resource_zh-TW"; break;
                case 1031: //German
                    selectedResourceFileName = "Resource_de"; break;
                case 1036: //French
                    selectedResourceFileName = "Resource_fr"; break;
                case 1040: //Italian
                    selectedResourceFileName = "Resource_it"; break;
                case 1041: //Japanese
                    selectedResourceFileName = "Resource_ja"; break;
                case 1042: //Korea
                    selectedResourceFileName = "Resource_ko"; break;
                case 1043: //Dutch
                    selectedResourceFileName = "Resource_nl"; break;
                case 1045: //Polish
                    selectedResourceFileName = "Resource_pl"; break;
                case 1049: //Russian
                    selectedResourceFileName = "Resource_ru"; break;
                case 1055: //Turkish
                    selectedResourceFileName = "Resource_tr"; break;
                case 2052: //Chinese Simplified
                    selectedResourceFileName = "Resource_zh-CN"; break;
                case 2070: //Portuguese 
                    selectedResourceFileName = "Resource_pt"; break;
                case 3082: //Spanish
                    selectedResourceFileName = "Resource_es"; break;
                default: //Default language English
                    selectedResourceFileName = DefaultLanguageResource; break;
            }

            //Call ReplaceResourcesFile() to actually change the language
            try
            {
                // Failures are only written to the console, so the element keeps whichever
                // dictionary it had before.
                ReplaceResourcesFile(DefaultLanguageResource, selectedResourceFileName, ResxFileBaseName, frameworkElement);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Change language failed. " + ex.Message);
            }
        }
        
        /// <summary>
        /// Replaces a window's resources file by removing the original resources dictionary and adding a new one.
        /// </summary>
        /// <param name="originalResxFileName">The resources file to be replaced.</param>
        /// <param name="newResxFileName">The new resources file.</param>
        /// <param name="ResxFileNameKeyword">Use for in case the original resource file has been removed, to resolve the base URI.</param>
        internal static void ReplaceResourcesFile(string originalResxFileName, string newResxFileName, string ResxFileNameKeyword, System.Windows.FrameworkElement frameworkElement)
        {
            // Works only when the element still holds the English dictionary; after a switch to
            // another language, the name searched for no longer matches and this branch is
            // skipped.
            if (frameworkElement.Resources.MergedDictionaries.Any(x => x.Source.AbsoluteUri.Contains(originalResxFileName)))
            {
                foreach (System.Windows.ResourceDictionary resource in frameworkElement.Resources.MergedDictionaries)
                {
                    // Any dictionary whose URI contains the old name is repointed, so at most one
                    // merged dictionary should carry that name.
                    if (resource.Source.AbsoluteUri.Contains(originalResxFileName))
                        resource.Source = new Uri(resource.Source.AbsoluteUri.Replace(originalResxFileName, newResxFileName));
                }
            }
            else if (originalResxFileName.Contains(ResxFileNameKeyword))
            {
                foreach (System.Windows.ResourceDictionary resource in frameworkElement.Resources.MergedDictionaries)
                {
                    if (resource.Source.AbsoluteUri.Contains(ResxFileNameKeyword))
                    {
                        string mergedDictionaries = resource.Source.AbsoluteUri;
                        // IndexOf returns the first occurrence, so the keyword must not appear
                        // earlier in the path.
                        mergedDictionaries = mergedDictionaries.Substring(0, mergedDictionaries.IndexOf(ResxFileNameKeyword));
                        mergedDictionaries = mergedDictionaries + newResxFileName + ".xaml";
                        resource.Source = new Uri(mergedDictionaries);
                    }
                }
            }
        }
    } 
}
