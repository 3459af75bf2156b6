/*
 * Picks the large list-view template for an Item. The "game library" and "add game" identification
 * codes take priority. After that, image type "1" or a game cover selects the image template, and
 * everything else selects the icon template. Each call looks the template up again from the
 * container's resources.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public class MyLvTemplateSelector : DataTemplateSelector
    {

        public DataTemplate ListView_BigDataForGLTemplate { get; set; }

        public DataTemplate ListView_BigDataTemplate { get; set; }

        public DataTemplate ListView_BigDataTemplate_Icon { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item == null)
                return null;

            //item:图片类型1，纯icon类型0
            if (element != null)
            {
                // This check runs first, so a special entry with a cover or image type "1" still
                // uses the GL template.
                if (((Item)item).IdentificationCode == "game library" || ((Item)item).IdentificationCode == "add game")
                {
                    ListView_BigDataForGLTemplate = element.FindResource("listView_BigDataForGLTemplate") as DataTemplate;
                    return ListView_BigDataForGLTemplate;
                }
                else if (((Item)item).ImageType == "1" || ((Item)item).GameCover==true)
                {
                    ListView_BigDataTemplate = element.FindResource("listView_BigDataTemplate") as DataTemplate;
                    return ListView_BigDataTemplate;
                }
                else
                {
                    ListView_BigDataTemplate_Icon = element.FindResource("listView_BigDataTemplate_Icon") as DataTemplate;
                    return ListView_BigDataTemplate_Icon;
                }

            }
            return null;
        }
    }
}
