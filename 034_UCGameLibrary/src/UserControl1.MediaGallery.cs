using System.Windows;
using System.Windows.Controls;

namespace UC_GameLibrary
{
    public partial class UserControl1
    {
        /// <summary>
        /// One picture or video of the game's media gallery (uc_gp_mediaGallery_listbox).
        /// </summary>
        public class MediaCollectCapture
        {
            public string FilePath { get; set; }
            public int MediaIndex { get; set; }
        }

        /// <summary>
        /// Leaves the media delete mode without deleting: the check boxes are hidden and cleared and
        /// the delete popup closes (its IsVisibleChanged handler restores the navibar).
        /// </summary>
        private void Uc_gp_delete_cancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in uc_gp_mediaGallery_listbox.Items)
            {
                ListBoxItem lbi = (ListBoxItem)uc_gp_mediaGallery_listbox.ItemContainerGenerator.ContainerFromItem(item);
                var matched = FindVisualChild<ContentPresenter>(lbi);
                var dt = lbi.ContentTemplateSelector.SelectTemplate(lbi.Content, matched);
                var chkb = (CheckBox)dt.FindName("uc_gp_mediagallery_chkb", matched);
                if (chkb.IsVisible) { chkb.Visibility = Visibility.Hidden; }
                if (chkb.IsChecked == true) { chkb.IsChecked = false; }
            }
            uc_gp_grid_delete.Visibility = Visibility.Hidden;
        }
    }
}
