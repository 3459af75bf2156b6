/*
 * Picks a template for a MediaCollectCapture by the extension of its file path. A path ending in
 * ".png", matched without regard to case, uses standardTemplate, and any other path, such as a
 * video file, uses mediaTemplate. The template is looked up from the container's resources on each
 * call.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using static UC_GameLibrary.UserControl1;
using System.Drawing.Printing;

namespace UC_GameLibrary
{
    public class MyTemplateSelector : DataTemplateSelector
    {

        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate MediaTemplate { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (item == null)
                return null;

            if (element != null)
            {
                // The ignore-case invariant match treats "shot.PNG" as PNG. A name like "clip.mp4"
                // falls to the media template.
                if (((UserControl1.MediaCollectCapture)item).FilePath.EndsWith(".png", true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    StandardTemplate = element.FindResource("standardTemplate") as DataTemplate;
                    return StandardTemplate;
                }
                else
                {
                    MediaTemplate = element.FindResource("mediaTemplate") as DataTemplate;
                    return MediaTemplate;
                }

            }

            return null;

        }
    }
}
