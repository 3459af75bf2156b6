/*
 * Picks one of three templates for a DynamicBGItem. The two special identification codes come
 * first, then the large-image case for image type "1" or an item with a background setting, and
 * otherwise the small icon template. Each template is looked up from the container's resources on
 * every call and stored in its property, which overwrites any value set in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public class MainGLLVDynamicBGTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BigForLargePngBGForGLTemplate { get; set; }

        public DataTemplate BigForLargePngBGTemplate { get; set; }

        public DataTemplate SmallForIconBGTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item == null)
                return null;

            //item:图片类型1，纯icon类型0
            if (element != null)
            {
                // The cast requires every item to be a DynamicBGItem; any other type throws
                // InvalidCastException. Because this test runs first, a "game library" item with
                // image type "1" still gets the GL template.
                if (((DynamicBGItem)item).DynamicBgIdentificationCode == "game library" || ((DynamicBGItem)item).DynamicBgIdentificationCode == "add game")
                {
                    // FindResource searches up from the container and throws if the key is not
                    // found.
                    BigForLargePngBGForGLTemplate = element.FindResource("bigForLargePngBGForGLTemplate") as DataTemplate;
                    return BigForLargePngBGForGLTemplate;
                }
                else if (((DynamicBGItem)item).DynamicBgImageType == "1" || ((DynamicBGItem)item).DynamicBackgroundSetting == true)
                {
                    BigForLargePngBGTemplate = element.FindResource("bigForLargePngBGTemplate") as DataTemplate;
                    return BigForLargePngBGTemplate;
                }
                else
                {
                    SmallForIconBGTemplate = element.FindResource("smallForIconBGTemplate") as DataTemplate;
                    return SmallForIconBGTemplate;
                }
            }
            return null;
        }
    }
}
