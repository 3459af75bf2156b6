/*
 * Picks the small list-view template by image type: exactly "1" gives the image template, and any
 * other value, including Item's default "0", gives the icon template. The template is looked up
 * from the container's resources on each call. A null item or a container that is not a
 * FrameworkElement gives null.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public class MyLvSmallTemplateSelector : DataTemplateSelector
    {

        public DataTemplate ListView_SmallDataTemplate { get; set; }

        public DataTemplate ListView_SmallDataTemplate_Icon { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item == null)
                return null;

            //item:图片类型1，纯icon类型0
            if (element != null)
            {
                // The item must be an Item, or the cast throws.
                if (((Item)item).ImageType == "1")
                {
                    ListView_SmallDataTemplate = element.FindResource("listView_SmallDataTemplate") as DataTemplate;
                    return ListView_SmallDataTemplate;
                }
                else
                {
                    ListView_SmallDataTemplate_Icon = element.FindResource("listView_SmallDataTemplate_Icon") as DataTemplate;
                    return ListView_SmallDataTemplate_Icon;
                }
            }
            return null;
        }
    }
}
