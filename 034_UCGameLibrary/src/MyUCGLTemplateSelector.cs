/*
 * Picks the game-library grid template for an Item. Image type "1" or a game cover gives the large
 * image template, and any other item gives the icon template. The templates are looked up from the
 * container on each call. A null item or a container that is not a FrameworkElement gives null.
 */
using System.Windows;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public class MyUCGLTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UCGL_BigDataTemplate { get; set; }

        public DataTemplate UCGL_BigDataTemplate_Icon { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item == null)
                return null;

            //item:图片类型1，纯icon类型0
            if (element != null)
            {
                if (((Item)item).ImageType == "1" || ((Item)item).GameCover == true)
                {
                    UCGL_BigDataTemplate = element.FindResource("uCGL_BigDataTemplate") as DataTemplate;
                    return UCGL_BigDataTemplate;
                }
                else
                {
                    UCGL_BigDataTemplate_Icon = element.FindResource("uCGL_BigDataTemplate_Icon") as DataTemplate;
                    return UCGL_BigDataTemplate_Icon;
                }

            }

            return null;
        }
    }
}
